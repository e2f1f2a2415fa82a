/*
 * A gray image of one byte per pixel. The two-argument constructor passes null, so the base
 * allocates width × height zeroed bytes, while the other wraps the given bytes.
 */
using System;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// An image with one gray byte per pixel.
    /// </summary>
    [Serializable]
    public class Image8BitGrayscale : Image
    {
        public Image8BitGrayscale(int width, int height)
            : this(width, height, null)
        {
        }

        public Image8BitGrayscale(int width, int height, byte[] data)
            : base(width, height, GdiPixelFormat.Format8bppIndexed, data)
        {
        }
    }
}
