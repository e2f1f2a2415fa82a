namespace EVTARA.FIT.FiberChek.Reporting
{
    /// <summary>
    /// The kind of a report.
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// The indeterminate kind of report.
        /// </summary>
        Unknown,
        /// <summary>
        /// An inspection report for a single-fiber connector.
        /// </summary>
        SingleFiber,
        /// <summary>
        /// An inspection report for an MPO connector.
        /// </summary>
        MPO,
        /// <summary>
        /// An inspection report for a simultaneously tested MPO connector.  (Requires C200i.)
        /// </summary>
        GroupedMPO
    }

    /// <summary>
    /// The kind of aspect ratio an image has.
    /// </summary>
    public enum ImageAspectRatio
    {
        /// <summary>
        /// Names the orientation chosen from an image's width and height.
        /// </summary>
        Landscape,
        Portrait,
        Square
    }

    /// <summary>
    /// Controls how fonts go into generated PDFs. EmbedComplete gives bigger files than Embed, and
    /// None relies on fonts the viewer has installed.
    /// </summary>
    public enum PdfFontEmbedding
    {
        /// <summary>
        /// Do not embed any fonts
        /// </summary>
        None,

        /// <summary>
        /// Embed all fonts that are used at least once regardless of glyph usage
        /// </summary>
        Embed,

        /// <summary>
        /// Embed all fonts and all glyphs regardless of usage
        /// </summary>
        EmbedComplete,
    }
}
