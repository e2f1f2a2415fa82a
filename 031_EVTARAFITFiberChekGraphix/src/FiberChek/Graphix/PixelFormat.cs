namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// The layout of the pixels of a captured frame.
    /// </summary>
    public enum PixelFormat
    {
        Undefined,
        /// <summary>One byte of gray per pixel.</summary>
        Gray,
        /// <summary>Three bytes per pixel in blue, green, red order.</summary>
        Bgr24,
        Format8bppIndexed,
        /// <summary>One byte per pixel from a monochrome sensor.</summary>
        Format8bppIndexedMonochrom,
        Format24bppRgb,
        Format32bppArgb
    }
}
