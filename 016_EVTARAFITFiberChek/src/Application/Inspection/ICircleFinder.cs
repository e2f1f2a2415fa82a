using System;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;
using System.ComponentModel;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// An interface for an object that attempts to locate circles in source images
    /// using computer vision algorithms.
    /// </summary>
    public interface ICircleFinder : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The device type to simulate.  For devices other than
        /// <see cref="SCFDeviceType.SmartInspector" />, all other settings are
        /// ignored as the system uses a single center detection algorithm and
        /// settings optimized specifically for the microscope type.
        /// Default is <see cref="SCFDeviceType.SmartInspector" /> which allows
        /// control over the other settings.
        /// </summary>
        SCFDeviceType MicroscopeType { get; set; }

        /// <summary>
        /// Type of fiber to perform the search for.
        /// </summary>
        FiberType FiberType { get; set; }

        /// <summary>
        /// Approximate microns per pixel setting for determining the search region.
        /// </summary>
        double ApproximateUMPP { get; set; }

        /// <summary>
        /// Minimum microns per pixel setting for determining the search region.  This
        /// value overrides the ApproximateUMPP setting.
        /// </summary>
        double MinimumUMPP { get; set; }

        /// <summary>
        /// Maximum microns per pixel setting for determining the search region.  This
        /// value overrides the ApproximateUMPP and MinimumUMPP settings.
        /// </summary>
        double MaximumUMPP { get; set; }

        /// <summary>
        /// Primary parameter that controls the number of circles found by
        /// varying the threshold in Hough circle detection.
        /// </summary>
        double Sensitivity { get; set; }

        /// <summary>
        /// The cladding diameter in microns.
        /// </summary>
        double CladdingDiameterUM { get; set; }

        /// <summary>
        /// Finds the circle.
        /// <para>NOTE: The frame is assumed to be a ROW-MAJOR and
        /// contain GREYSCALE data.</para>
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns>The circle found, or null if unable to locate a circle</returns>
        FiberCircle FindCircle(MicroscopeFrameData frame);

        /// <summary>
        /// Finds the circle only within a single blob, and within the mean´size
        /// neighborhood of a single blob in the frame.
        /// </summary>
        FiberCircle FindCircleInRange(MicroscopeFrameData frame);

        /// <summary>
        /// Gets the last known location of the circle.
        /// </summary>
        FiberCircle LastKnownLocation { get; }

        /// <summary>
        /// Gets a value indicating whether the last find succeeded.
        /// </summary>
        bool LastFindSucceeded { get; }
    }
}
