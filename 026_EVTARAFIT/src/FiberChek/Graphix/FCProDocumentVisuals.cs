namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Defines the visuals for an FCP document
    /// </summary>
    public class FCProDocumentVisuals
    {
        public FCProDocumentVisuals()
        {}

        /// <summary>
        /// Instantiate the visuals from a FIC file
        /// </summary>
        public FCProDocumentVisuals(string filePath)
        {
            LoadVisualsFromFile(filePath);
        }

        /// <summary>
        /// Get the magnification of this document's visuals specified by an old .ffi inspection
        /// </summary>
        public DocumentMagType Magnification
        {
            get; internal set;
        }

        /// <summary>
        /// Get the test result of this document specified by an old .ffi inspection
        /// </summary>
        public Inspection.TestResult TestResult
        {
            get; internal set;
        }

        /// <summary>
        /// Get an image for a .ffi image where mag is undefined
        /// </summary>
        public FCProImage UndefinedMagImage
        {
            get; internal set;
        }

        /// <summary>
        /// Get the low magnification inspection
        /// </summary>
        public FCProImage LowMagImage
        {
            get; internal set;
        }

        /// <summary>
        /// Get the high magnification inspection
        /// </summary>
        public FCProImage HighMagImage
        {
            get; internal set;
        }

        /// <summary>
        /// Get the high scratch inspection
        /// </summary>
        public FCProImage HighMagScratchImage
        {
            get; internal set;
        }

        /// <summary>
        /// Gets a value indicating that if the document has an low magnification inspection
        /// </summary>
        public bool HasLowMagImage
        {
            get { return LowMagImage != null; }
        }

        /// <summary>
        /// Gets a value indicating that if the document has an high magnification inspection
        /// </summary>
        public bool HasHighMagImage
        {
            get { return HighMagImage != null; }
        }

        /// <summary>
        /// Gets a value indicating that if the document has an high scratch inspection
        /// </summary>
        public bool HasHighMagScratchImage
        {
            get { return HighMagScratchImage != null; }

        }

        /// <summary>
        /// Gets a value indicating if the specified magnification was included in the document.
        /// </summary>
        /// <param name="mag">Output magnification</param>
        /// <returns>True if included, false otherwise</returns>
        public bool HasMagnification(DocumentMagType mag)
        {
            // Undefined magnification always reports false, even when an UndefinedMagImage exists.
            switch (mag)
            {
                case DocumentMagType.Low:
                    return HasLowMagImage;
                case DocumentMagType.High:
                    return HasHighMagImage;
                case DocumentMagType.HighScratchView:
                    return HasHighMagScratchImage;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Loads data from the specified file. If the document has three different image versions this
        /// method will attempt to load all of them.
        /// </summary>
        /// <param name="filePath">File to load</param>
        public void LoadVisualsFromFile(string filePath)
        {
            // Clears the earlier results so nothing from a previously loaded file remains when the
            // new file lacks some magnification.
            LowMagImage = null;
            HighMagImage = null;
            HighMagScratchImage = null;
            UndefinedMagImage = null;

            Magnification = DocumentMagType.Undefined;
            TestResult = Inspection.TestResult.Undefined;

            // This call fills Magnification, the images and TestResult through the internal
            // setters.
            COMInspectionImageConverter.LoadImagesFromFile(filePath, this);
        }
    }
}
