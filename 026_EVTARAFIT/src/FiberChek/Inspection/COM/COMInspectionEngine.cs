/*
 * Runs a fiber-end inspection through COM inspection components on up to two frames, one
 * low-magnification and one high-magnification. Execute builds a configured inspector for each
 * frame that is a ComMicroscopeFrameData. It passes both inspectors, their images and their
 * summed-image counts to one FiberInspectionClass that runs them together, then logs the timings.
 * Afterwards it wraps each inspector's result for the base class. For the high-mag frame it also
 * locates the glass circle and keeps its center, radius and the scratch sensitivity that was used.
 * CreateInspector picks the inspector class from the profile's fiber type, and scratch detection
 * is switched on only at high magnification.
 */
using System;
using BallLens2Lib;
using InspectFiberLib;
using EVTARA.FIT.FiberChek.Inspection.COM;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using WSIFiber2Lib;
using JalneTra;

namespace EVTARA.FIT.FiberChek.Inspection.COM
{
    /// <summary>
    /// Results are published through the base-class properties (LowMagResult, HighMagResult, the
    /// glass circle and ScratchSensitivity), which stay unset for any magnification that has no COM
    /// frame or no result.
    /// </summary>
    internal class ComInspectionEngine
        : RawInspectionEngineBase
    {
        /// <summary>
        /// Static so that the static CreateInspector can log through it as well as instance code.
        /// </summary>
        public static readonly ILogger Logger = LoggingService.GetLogger("COMInspectionEngine");

        public ComInspectionEngine(InspectionProfile profile,
            MicroscopeFrameData lowMagImage,
            MicroscopeFrameData highMagImage)
            : base(profile, lowMagImage, highMagImage) { }

        /// <summary>
        /// The order is fixed: both inspectors are configured before the single concurrent run, and
        /// results are read only after that call has returned.
        /// </summary>
        public override void Execute()
        {
            IInspectFiber2 lowMagInspector = null;
            IInspectFiber2 highMagInspector = null;

            // With `as`, a frame of any other MicroscopeFrameData type gives null instead of
            // throwing, so that magnification is simply not inspected.
            ComMicroscopeFrameData lowMag =
                LowMagImage as ComMicroscopeFrameData;
            ComMicroscopeFrameData highMag =
                HighMagImage as ComMicroscopeFrameData;

            if (lowMag != null)
            {
                lowMagInspector = CreateInspector(
                    MicroscopeUtils.GetFC2ShortName(lowMag.Metadata.
                    MicroscopeType),
                    MagnificationType.Low,
                    lowMag.Metadata.MicronsPerPixel,
                    lowMag.Metadata.MicroscopeSensor,
                    Profile);
            }
            if (highMag != null)
            {
                highMagInspector = CreateInspector(
                    MicroscopeUtils.GetFC2ShortName(highMag.Metadata.MicroscopeType),
                    MagnificationType.High,
                    highMag.Metadata.MicronsPerPixel,
                    highMag.Metadata.MicroscopeSensor,
                    Profile);
            }

            IFiberInspection fiberInspector = new FiberInspectionClass();
            if (fiberInspector != null)
            {
                fiberInspector.Initialize();
                // A missing magnification is passed as a null inspector, a null image and a
                // summed-image count of 0, so a single call covers low-only, high-only or both.
                fiberInspector.RunConcurrentInspections(
                    lowMagInspector,
                    lowMag != null ? lowMag.ComImage : null,
                    highMagInspector,
                    highMag != null ? highMag.ComImage : null,
                    lowMag != null ? lowMag.Metadata.NumImagesSummed : 0,
                    highMag != null ? highMag.Metadata.NumImagesSummed : 0);
                LogInpectionStatistics(fiberInspector);
            }

            // The cast to JalneTra.IInspectionResult throws InvalidCastException if the COM result
            // does not implement that interface.
            if (lowMagInspector != null &&
                lowMagInspector.InspectionResult != null)
            {
                LowMagResult = new RawInspectionResult(
                    (JalneTra.IInspectionResult)lowMagInspector.InspectionResult);
            }
            if (highMagInspector != null &&
                highMagInspector.InspectionResult != null)
            {
                HighMagResult = new RawInspectionResult(
                    (JalneTra.IInspectionResult)highMagInspector.InspectionResult);
                // Zeros are only the starting values for the ref outputs that LocateGlass fills
                // in. highMag cannot be null here, because highMagInspector is only created when
                // highMag is non-null.
                double xCenter = 0;
                double yCenter = 0;
                double radius = 0;
                highMagInspector.LocateGlass(highMag.ComImage as FiberLib.IImageVPA, highMag.Metadata.NumImagesSummed, ref xCenter, ref yCenter, ref radius);
                HighMagGlassXCenter = xCenter;
                HighMagGlassYCenter = yCenter;
                HighMagGlassRadius = radius;
                // This reads back the value that CreateInspector copied from the profile for the
                // high-mag inspector.
                ScratchSensitivity = highMagInspector.ScratchSensitivity;
            }
        }

        /// <summary>
        /// Times are multiplied by 1000 and logged as milliseconds. The total is the sum of the two
        /// separately rounded values: 0.2345 and 0.1004 give 235 + 100 = 335. The empty catch
        /// swallows any failure, including Convert.ToInt32 overflow, so logging can never break an
        /// inspection.
        /// </summary>
        static void LogInpectionStatistics(IFiberInspection fiberInspector)
        {
            try
            {
                Logger.Trace("Low Mag Inspection {0} ms", Convert.ToInt32(
                    Math.Round(fiberInspector.LowMagInspectionTime * 1000)));
                Logger.Trace("High Mag Inspection {0} ms", Convert.ToInt32(
                    Math.Round(fiberInspector.HighMagInspectionTime * 1000)));
                Logger.Trace("Total Inspection Time {0} ms", Convert.ToInt32(
                    Math.Round(fiberInspector.HighMagInspectionTime * 1000)
                    + Math.Round(fiberInspector.LowMagInspectionTime * 1000)));
            }
            catch { }
        }

        static IInspectFiber2 CreateInspector(
            string microscope,
            MagnificationType magType,
            double micronsPerPixel,
            string sensor,
            InspectionProfile profile)
        {
            // Ball-lens and flat-lens profiles get InspectBallLensClass. Every other fiber type
            // gets InspectFiber2Class.
            IInspectFiber2 inspector = 
                (profile.FiberType == FiberType.BallLens || 
                profile.FiberType == FiberType.FlatLens) ? 
                new InspectBallLensClass() as IInspectFiber2 :
                new InspectFiber2Class();

            // First configure COM object based on known acquisition device
            // and microscope type and configuration
            inspector.AcquisitionDevice = "USB2";
            inspector.Microscope = microscope;
            inspector.FiberKind = FiberTypeUtils.GetName(profile.FiberType);
            // The enum name is passed as text, for example "High" or "Low".
            inspector.Magnification = magType.ToString();
            inspector.Sensor = sensor;

            // Now configure it to the profile so we know we are using
            // valid fiber and inspection parameters
            inspector.CoreDiameterUM = profile.CoreDiameter;
            inspector.CladdingDiameterUM = profile.CladdingDiameter;
            inspector.UMPerPixel = micronsPerPixel;

            // At low magnification scratch finding is turned off, and MaximumScratches and
            // ScratchSensitivity are left at whatever the COM object already holds.
            if (magType == MagnificationType.High)
            {
                // The COM properties take integers, so the booleans become 1 or 0.
                inspector.FindScratches = profile.FindScratches ? 1 : 0;
                inspector.FindDarkScratches = profile.FindDarkScratches ? 1 : 0;
                inspector.MaximumScratches = profile.MaximumNumScratches;
                inspector.ScratchSensitivity = profile.ScratchSensitivity;
            }
            else
            {
                inspector.FindScratches = 0;
                inspector.FindDarkScratches = 0;
            }
            inspector.CladdingDirtSensitivity = profile.CladdingDirtSensitivity;
            inspector.CladdingChipSensitivity = profile.CladdingChipSensitivity;
            inspector.FerruleDirtSensitivity = profile.FerruleDirtSensitivity;
            // Some inspector objects may reject this property. The exception is logged and the
            // inspector is still returned with everything else configured.
            try
            {
                inspector.CatastropheFindMore = 0; // no "catastrophe" go/nogo thresholds
            }
            catch (Exception ex)
            {
                Logger.Error("Catastrophe mode not supported by COM object", ex);
            }

            return inspector;
        }
    }
}
