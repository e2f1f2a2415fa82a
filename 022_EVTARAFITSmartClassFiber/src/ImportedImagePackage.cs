/*
 * Gathers what one import produced: a low-magnification and a high-magnification result, each an
 * image plus a feature map, along with test XML, an error code, raw metadata, linked OPM data and
 * a status. The four image properties read through the two result objects, and Metadata parses the
 * raw metadata bytes as UTF-8 on each get.
 */
using EVTARA.FIT.DotNetCommons;
using System.Text;

namespace EVTARA.FIT.SmartClassFiber
{
    public class ImportedImagePackage
    {
        public class SingleTestResult
        {
            public VideoImage Image { get; set; }
            public VideoImage FeatureMap { get; set; }
        }

        /// <summary>
        /// Both results start non-null with null images, so the image getters return null instead
        /// of throwing; the status defaults to Success.
        /// </summary>
        public ImportedImagePackage()
        {
            LowMagResult = new SingleTestResult();
            HighMagResult = new SingleTestResult();
            ImportStatus = SmartFiberFileStatus.Success;
        }

        public VideoImage LowMagImage
        {
            get
            {
                return LowMagResult.Image;
            }
        }

        public VideoImage HighMagImage
        {
            get
            {
                return HighMagResult.Image;
            }
        }

        public VideoImage LowMagFeatures
        {
            get
            {
                return LowMagResult.FeatureMap;
            }
        }

        public VideoImage HighMagFeatures
        {
            get
            {
                return HighMagResult.FeatureMap;
            }
        }

        public SingleTestResult LowMagResult { get; set; }
        public SingleTestResult HighMagResult { get; set; }

        /// <summary>
        /// Parses anew on every get, and returns null when there is no raw metadata or its data is
        /// null.
        /// </summary>
        public StorageMetadata Metadata
        {
            get
            {
                if(RawMetadata != null && RawMetadata.Data != null)
                {
                    return StorageMetadata.Parse(Encoding.UTF8.GetString(RawMetadata.Data));
                }
                return null;
            }
        }

        public string TestResultXML { get; set; }
        public TestErrorCode TestErrorCode { get; set; }

        public SmartFiberFile RawMetadata { get; set; }

        public SmartFiberFileStatus ImportStatus { get; set; }

        public VideoImage SingleImage { get; set; }

        /// <summary>
        /// Gets/Sets the OPM data linked to the imported images file
        /// </summary>
        public StoredOPMData LinkedOPMData { get; set; }
    }
}
