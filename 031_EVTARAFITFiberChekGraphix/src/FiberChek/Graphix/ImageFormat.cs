namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// The file formats an <see cref="Image"/> is saved in. The upper case and long names are the
    /// same formats under the names that older callers use.
    /// </summary>
    public enum ImageFormat
    {
        Unknown,
        Png,
        Jpeg,
        Bmp,
        Gif,
        /// <summary>The bare pixel bytes, row by row.</summary>
        Raw,
        /// <summary>A PNG that carries text tags beside the pixels (see <see cref="PngImageBase"/>).</summary>
        PNGWithMetadata,

        PNG = Png,
        Jpg = Jpeg,
        JPG = Jpeg,
        BMP = Bmp,
        Bitmap = Bmp
    }
}
