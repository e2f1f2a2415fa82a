// Stand-in for System.Windows.Media.Color and Colors of WPF's PresentationCore (tests under Mono only): the
// members the log viewer's view models call.
namespace System.Windows.Media
{
    /// <summary>
    /// Equality compares all four channels, and the == and != operators go through the same Equals.
    /// Two colors built by FromArgb from the same bytes are therefore equal.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public bool Equals(Color other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed Color is unboxed and compared; null or any other type gives false.
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            // Packs the channels as 0xAARRGGBB, so distinct colors get distinct hashes. Black
            // (255, 0, 0, 0) gives 0xFF000000, which is negative as an int.
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Color a, Color b)
        {
            return !a.Equals(b);
        }
    }

    public static class Colors
    {
        public static Color Black
        {
            // Builds a new value on each get: opaque alpha 0xFF with zero red, green and blue.
            get { return Color.FromArgb(0xFF, 0, 0, 0); }
        }
    }
}
