/*
 * Holds the image results assembled by MScopeApp.GetImageData. A common base keeps the info, and
 * the captured and tested subclasses add image bytes; the tested form also carries the feature map
 * and inspection XML. Setters are internal, so only this assembly fills them.
 */
using System.Xml.XPath;

namespace EVTARA.FIT.ENI
{
    public abstract class MScopeImageData
    {
        public MScopeImageInfo ImageInfo { get; internal set; }

        protected MScopeImageData()
        {
            // Nothing to do here.
        }
    }

    public class MScopeCapturedImageData : MScopeImageData
    {
        public byte[] LowMagImage { get; internal set; }
        public byte[] HighMagImage { get; internal set; }

        public MScopeCapturedImageData()
        {
            // Nothing to do here.
        }
    }

    public class MScopeTestedImageData : MScopeImageData
    {
        public byte[] LowMagImage { get; internal set; }
        public byte[] HighMagImage { get; internal set; }
        public byte[] LowMagImageWithOverlay { get; internal set; }
        public byte[] HighMagImageWithOverlay { get; internal set; }

        public PGMFile FeatureMap { get; internal set; }
        public string InspectionXml { get; internal set; }

        /// <summary>
        /// A direct cast, so it throws InvalidCastException if ImageInfo is not a tested info.
        /// </summary>
        public MScopeTestedImageInfo TestImageInfo { get { return (MScopeTestedImageInfo)ImageInfo; } }

        public MScopeTestedImageData()
        {
            // Nothing to do here.
        }
    }
}
