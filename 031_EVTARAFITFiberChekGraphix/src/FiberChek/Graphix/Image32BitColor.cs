using System;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// An image with four bytes per pixel in A, R, G, B order. A new one is fully transparent.
    /// </summary>
    [Serializable]
    public class Image32BitColor : Image
    {
        public Image32BitColor(int width, int height)
            : this(width, height, null)
        {
        }

        public Image32BitColor(int width, int height, byte[] data)
            : base(width, height, GdiPixelFormat.Format32bppArgb, data)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
            int i = (x + y * Width) * 4;
            Data[i] = color.A;
            Data[i + 1] = color.R;
            Data[i + 2] = color.G;
            Data[i + 3] = color.B;
        }

        public Color GetPixel(int x, int y)
        {
            int i = (x + y * Width) * 4;
            return Color.FromArgb(Data[i], Data[i + 1], Data[i + 2], Data[i + 3]);
        }
    }
}
