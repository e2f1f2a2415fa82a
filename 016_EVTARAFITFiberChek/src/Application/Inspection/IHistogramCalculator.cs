using System.ComponentModel;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Creates a histogram of a ROI in a frame given
    /// a <see cref="RegionOfInterestData" /> definition.
    /// </summary>
    public interface IHistogramCalculator : INotifyPropertyChanged
    {
        /// <summary>
        /// The type of ROI to use.
        /// </summary>
        RegionOfInterestType ROIType { get; set; }

        /// <summary>
        /// The ROI polarity
        /// </summary>
        RegionOfInterestPolarity ROIPolarity { get; set; }

        /// <summary>
        /// Additional radius if desired to add to the circle that was found.
        /// </summary>
        double AddedRadiusUM { get; set; }

        /// <summary>
        /// An explicit FiberCircle if you don't want a circle detected per frame.
        /// </summary>
        FiberCircle FixedCircle { get; set; }

        /// <summary>
        /// Bins the pixels inside the ROI around the circle; imageData holds width times height
        /// greyscale bytes.
        /// </summary>
        uint[] ComputeBins(byte[] imageData,
            int width, int height, FiberCircle circle);
    }
}
