/*
 * Stores a colour as four bytes and packs them into one 32-bit ARGB integer. That integer drives
 * equality, hashing, the hex text form and the GDI+ conversion, and it is the single value written
 * to and read back from an object map.
 */
using System;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// An ARGB colour of the overlays, independent of GDI+ and WPF.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>, IObjectMappable
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        /// <summary>
        /// Transparent is white with alpha 0, so it equals none of the other named colours, which
        /// are all opaque.
        /// </summary>
        public static Color Transparent { get { return FromArgb(0, 255, 255, 255); } }
        public static Color Black { get { return FromArgb(0, 0, 0); } }
        public static Color White { get { return FromArgb(255, 255, 255); } }
        public static Color Red { get { return FromArgb(255, 0, 0); } }
        public static Color Green { get { return FromArgb(0, 128, 0); } }
        public static Color Blue { get { return FromArgb(0, 0, 255); } }
        public static Color Yellow { get { return FromArgb(255, 255, 0); } }

        /// <summary>
        /// Creates an opaque colour.
        /// </summary>
        public static Color FromArgb(int r, int g, int b)
        {
            return FromArgb(255, r, g, b);
        }

        public static Color FromArgb(int a, int r, int g, int b)
        {
            // Each value is cast to byte, keeping only its low eight bits: 256 becomes 0 and 300
            // becomes 44.
            return new Color { A = (byte)a, R = (byte)r, G = (byte)g, B = (byte)b };
        }

        /// <summary>
        /// Creates a colour from a 32 bit value holding A, R, G and B from the high to the low byte.
        /// </summary>
        public static Color FromArgb(int argb)
        {
            // For example, 0x80FF4000 gives A 128, R 255, G 64 and B 0. The mask after each shift
            // drops the sign bits of a negative input.
            return FromArgb((argb >> 24) & 0xFF, (argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF);
        }

        public int ToArgb()
        {
            // An alpha of 128 or more sets the sign bit, so opaque black packs to -16777216
            // (0xFF000000).
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        internal System.Drawing.Color ToGdiColor()
        {
            return System.Drawing.Color.FromArgb(ToArgb());
        }

        public bool Equals(Color other)
        {
            // The packing is one-to-one, so two colours are equal exactly when all four bytes
            // match.
            return ToArgb() == other.ToArgb();
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return ToArgb();
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return string.Format("#{0:X8}", ToArgb());
        }

        #region IObjectMappable

        private Color(IObjectMap map)
            : this()
        {
            // Replaces the whole struct with the colour decoded from the ARGB integer that MapTo
            // writes.
            this = FromArgb(map.GetInt("ARGB"));
        }

        public void MapTo(IObjectMap map)
        {
            map.SetInt("ARGB", ToArgb());
        }

        #endregion
    }
}
