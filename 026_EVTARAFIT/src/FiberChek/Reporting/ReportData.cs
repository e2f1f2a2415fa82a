/*
 * Holds everything a report needs. Strings and Images are keyed by template names, FiberImages
 * holds per-fiber byte arrays, and the rest are summary and connector grid values. The MPO
 * generator fills it, and HtmlPostProcessor reads Strings and FiberImages.
 */
using System.Collections.Generic;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.SmartClassFiber;

using Newtonsoft.Json;

namespace EVTARA.FIT.FiberChek.Reporting
{
    public class ReportData
    {
        // Constructors
        public ReportData() {
            Strings = new Dictionary<string, string>();
            Images = new Dictionary<string, ImageInfo>();
            FiberImages = new FiberImageDataCollection();
            PassFailResults = new List<bool?>();
        }
        /// <summary>
        /// Same as the default constructor, except the fiber image collection gets a cache
        /// directory.
        /// </summary>
        public ReportData(string imageDataCacheDir) {
            Strings = new Dictionary<string, string>();
            Images = new Dictionary<string, ImageInfo>();
            FiberImages = new FiberImageDataCollection(imageDataCacheDir);
            PassFailResults = new List<bool?>();
        }
        // General
        public IDictionary<string, string> Strings { get; private set; }
        public IDictionary<string, ImageInfo> Images { get; private set; }
        public FiberImageDataCollection FiberImages { get; private set; }
        public bool HasScratchViewImage { get; set; }
        public bool? PassFailResult { get; set; }
        public int ZoneCount { get; set; }
        public bool IsAdvancedProfile { get; set; }
        // SmartClassOptics
        public int OPMReadingCount { get; set; }
        // Connector
        public int ConnectorColCount { get; set; }
        public int ConnectorRowCount { get; set; }
        public RibbonConnectorCellState[] ConnectorResults { get; set; }
        /// <summary>
        /// The collections are created once and have private setters, so callers change their
        /// contents instead of replacing them.
        /// </summary>
        public IList<bool?> PassFailResults { get; private set; }
        public int ImageIndexOffset { get; set; }
        public ReportType ReportType { get; set; }
    }

    public class FiberImageData
    {
        public FiberImageData() { }
        /// <summary>
        /// A shared instance with zero-length arrays in every byte field, so base64 encoding gives
        /// empty strings instead of failing on null.
        /// </summary>
        public static readonly FiberImageData Empty = new FiberImageData() { Image = new byte[0], ScratchViewImage = new byte[0], OverlayImage = new byte[0], OverlayData = new byte[0] };
        public byte[] Image { get; set; }
        public byte[] ScratchViewImage { get; set; }
        public byte[] OverlayImage { get; set; }
        public byte[] OverlayData { get; set; }
        public ImageAspectRatio AspectRatio { get; set; }
    }
}
