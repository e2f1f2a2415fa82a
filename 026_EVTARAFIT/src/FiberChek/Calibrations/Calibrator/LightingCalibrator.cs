/*
 * Tunes microscope exposure for fiber inspection and records the results in the microscope's
 * Calibration object. Each pass first captures a frame and looks for the fiber ring in its
 * metadata. It then runs an ExposureFinder to adjust exposure for a live or still mode, and the
 * low-magnification and high-magnification finders both forward their progress through
 * ProgressUpdated. StartCalibration runs low then high passes when the microscope supports all
 * lighting values; otherwise it runs one pass whose exposure fills all four calibration slots.
 * Handlers cancel by setting Abort, and an exposure of -1 coming back from a finder also counts as
 * a user abort.
 */
using System;
using System.Diagnostics;
using System.Linq;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Calibrations.Calibrator
{
    public class LightingCalibrator : IDisposable
    {
        public event Action<ProgressEventArgs> ProgressUpdated;

        /// <summary>
        /// Each overload raises ProgressUpdated and returns false when Abort is set after all
        /// handlers have returned; callers treat false as a user cancel and stop.
        /// </summary>
        private bool NotifyProgressUpdated( double? value )
        {
            var e = new ProgressEventArgs( value, ProgressType.Exposure );

            if( ProgressUpdated != null )
                ProgressUpdated( e );

            return !e.Abort;
        }

        private bool NotifyProgressUpdated( ProgressType type )
        {
            var e = new ProgressEventArgs( null, type );

            if( ProgressUpdated != null )
                ProgressUpdated( e );

            return !e.Abort;
        }
        
        /// <summary>
        /// Reuses the caller's args, so an Abort set here is seen by whoever created them.
        /// </summary>
        private bool NotifyProgressUpdated( ProgressEventArgs e )
        {
            if( ProgressUpdated != null )
                ProgressUpdated( e );

            return !e.Abort;
        }

        /// <summary>
        /// Handlers change Abort on the same instance the raiser holds. Value is null from the
        /// type-only overload and carries a number for Exposure events built from a value.
        /// </summary>
        public class ProgressEventArgs
        {
            public ProgressEventArgs()
            {
            }

            public ProgressEventArgs( double? value, ProgressType type )
            {
                this.Value = value;
                this.Type = type;
            }

            public double? Value { get; set; }
            public ProgressType Type { get; set; }
            public bool Abort { get; set; }
        }

        public enum ProgressType
        {
            InitialEstimate,

            LowMagLiveStarted,
            LowMagLiveFinished,

            HighMagLiveStarted,
            HighMagLiveFinished,

            LowMagStillStarted,
            LowMagStillFinished,

            HighMagStillStarted,
            HighMagStillFinished,

            SingleLightCalStarted,

            Exposure,

            FinishedAll,
            AUTOFOCUS_FIBER,
            DOING_FINAL_LIGHTING_TUNE,
            DOING_FINE_TUNE_PASS_1,
            DOING_FINE_TUNE_PASS_2,
            DOING_SPATIAL,
            FOUND_SOME_LIGHT,
            ApplyingPreset,
            /// <summary>
            /// Has the same value as InitialEstimate, so the two compare equal and a switch cannot
            /// list both.
            /// </summary>
            CALIBRATING_INITIAL_ESTIMATE = InitialEstimate
        }

        /// <summary>
        /// There is a separate finder for each magnification; both report through
        /// this_ProgressUpdated and are disposed in Dispose.
        /// </summary>
        private ExposureFinder LowAdjustExposure;
        private ExposureFinder HighAdjustExposure;

        public Calibration Calibration { get; set; }

        public IMicroscope Microscope { get; set; }

        public FiberCircle LowMagFiberRing { get; private set; }
        public FiberCircle HighMagFiberRing { get; private set; }

        public LightingCalibrator( MicroscopeBase camera )
            : this( camera as IMicroscope )
        {
        }

        /// <summary>
        /// Calibration is taken from the camera once here and every pass writes its exposures into
        /// that object, so assigning Microscope later does not redirect them.
        /// </summary>
        public LightingCalibrator( IMicroscope camera )
        {
            this.Microscope = camera;
            this.Calibration = Microscope.Calibration;

            LowAdjustExposure = new ExposureFinder( camera );
            LowAdjustExposure.ProgressUpdated += new Action<ProgressEventArgs>( this_ProgressUpdated );

            HighAdjustExposure = new ExposureFinder( camera );
            HighAdjustExposure.ProgressUpdated += new Action<ProgressEventArgs>( this_ProgressUpdated );
        }

        /// <summary>
        /// The bool result is dropped; an abort reaches the finder only because the finder's own
        /// args object is passed through with its Abort flag set.
        /// </summary>
        void this_ProgressUpdated( ProgressEventArgs e )
        {
            NotifyProgressUpdated( e );
        }

        /// <summary>
        /// Tries High first. If no ring is found or the ring is too large, it switches to Low,
        /// centers the view on the Low ring and retries High, keeping Low when that retry fails. If
        /// Low also fails, it returns at once with Low's results as the outputs. The microscope is
        /// left at bestMag.
        /// </summary>
        public void FindBestSpatialCalMag( out bool foundHole, out MagnificationType bestMag )
        {
            FCProCore.Logger.Debug( "" );
            bestMag = MagnificationType.High;

            this.Microscope.Magnification = MagnificationType.High;
            bool magOkay;
            MicroscopeFrameData captured = null;
            FiberCircle fiberCenter;
            this.IsMagOkay( out foundHole, out magOkay, out fiberCenter, out captured );

            if( !foundHole || !magOkay )
            {
                bestMag = MagnificationType.Low;
                this.Microscope.Magnification = MagnificationType.Low;
                this.IsMagOkay( out foundHole, out magOkay, out fiberCenter );

                if( !foundHole || !magOkay )
                    return;

                this.Microscope.SetViewCenter( fiberCenter );

                bestMag = MagnificationType.High;
                this.Microscope.Magnification = MagnificationType.High;

                this.IsMagOkay( out foundHole, out magOkay, out fiberCenter );

                if( !foundHole || !magOkay )
                {
                    // Low found a usable ring but High did not after centering, so the hole is
                    // reported as found and Low is kept.
                    foundHole = true;
                    bestMag = MagnificationType.Low;
                    this.Microscope.Magnification = MagnificationType.Low;
                    return;
                }
            }
            else
            {
                // High worked at once, so the view is centered and checked again; this second
                // check sets the outputs while bestMag stays High.
                this.Microscope.SetViewCenter( fiberCenter );

                this.IsMagOkay( out foundHole, out magOkay, out fiberCenter );
            }
        }

        private void IsMagOkay( out bool foundHole, out bool magOkay, out FiberCircle fiberCenter )
        {
            MicroscopeFrameData captured = null;

            IsMagOkay( out foundHole, out magOkay, out fiberCenter, out captured );
        }

        /// <summary>
        /// Captures one frame and takes its fiber circle only when the microscope supports spatial
        /// calibration, stores the ring under the current magnification and restarts video. magOkay
        /// holds when the ring's diameter is below the shorter frame side plus 10. In a 640x480
        /// frame, a radius of 240 gives 480 &lt; 490 (true), while 246 gives 492 (false).
        /// </summary>
        private void IsMagOkay( out bool foundHole, out bool magOkay, out FiberCircle fiberCenter, out MicroscopeFrameData captured )
        {
            foundHole = magOkay = false;
            MicroscopeFrameData frame = this.Microscope.Capture();

            fiberCenter = null;

            if( this.Microscope.SupportsSpatialCalibration && frame != null )
                fiberCenter = frame.Metadata.FiberCircle;

            // For SCF fiber on an MSnst microscope, a frame whose histogram mean exceeds 250 is
            // treated as white and its ring is ignored.
            bool isSCFWhite = false;

            // SCF
            if( this.Calibration.FiberType.ToString() == "SCF" && this.Microscope.MicroscopeType.ToString() == "MSnst" )
                isSCFWhite = frame.Histogram.Mean > 250;

            if( fiberCenter != null && !isSCFWhite )
            {
                var d = Math.Min( frame.Width, frame.Height );
                magOkay = fiberCenter.Radius * 2 < d + 10;
                if( this.Microscope.Magnification == MagnificationType.High )
                    HighMagFiberRing = fiberCenter;
                else
                    LowMagFiberRing = fiberCenter;
                foundHole = true;
            }

            captured = frame;

            // fiberCenter is non-null whenever foundHole is true, so its fields can be logged.
            if( foundHole )
                FCProCore.Logger.DebugFormat( "foundHole {0}, magOkay {1}, xCenter {2}, yCenter {3}, radius {4}", foundHole, magOkay, fiberCenter.XCenter, fiberCenter.YCenter, fiberCenter.Radius );
            else
                FCProCore.Logger.DebugFormat( "foundHole {0}, magOkay {1}", foundHole, magOkay );

            this.Microscope.StartVideo();
        }

        /// <summary>
        /// Takes one capture at the current magnification and stores any ring found under that
        /// magnification. When there is no frame or no ring, it returns null and leaves both stored
        /// rings as they were.
        /// </summary>
        public FiberCircle TrySetFiberRing()
        {
            var captured = this.Microscope.Capture();
            this.Microscope.StartVideo();

            var fiberCenter = captured != null ? captured.Metadata.FiberCircle : null;

            if( fiberCenter != null )
            {
                if( this.Microscope.Magnification == MagnificationType.Low )
                    LowMagFiberRing = fiberCenter;
                else
                    HighMagFiberRing = fiberCenter;
            }

            return fiberCenter;
        }

        /// <summary>
        /// Returns -1 when a handler aborts the InitialEstimate event. Otherwise it switches to
        /// Low, starts video and lets the low finder adjust from the current exposure, returning
        /// the value it leaves in exposure.
        /// </summary>
        public double FindInitialLighting()
        {
            if( !NotifyProgressUpdated( ProgressType.InitialEstimate ) )
                return -1;

            double exposure = Microscope.Exposure;

            this.Microscope.Magnification = MagnificationType.Low;
            this.Microscope.StartVideo();
            LowAdjustExposure.StartAdjustExposure( ref exposure );

            return exposure;
        }

        public enum LightingResult
        {
            Undefined,
            Success,
            HighMagFindHoleFail,
            LowMagFindHoleFail,
            ExposureFail,
            UnknownFailure,
            UserAborted,
            NEEDS_LIGHTING,
            SUCCESS = Success
        }

        /// <summary>
        /// The high pass runs only after the low pass succeeds; an early failure returns without
        /// raising FinishedAll, and FinishedAll's Abort flag is ignored.
        /// </summary>
        public LightingResult StartCalibration()
        {
            LightingResult result = LightingResult.Success;

            this.Microscope.StartVideo();

            if( this.Microscope.LightingCalSupport == LightingCalSupport.AllLightingValues )
            {
                result = RunLowMagLiveCalibration();

                if( result != LightingResult.Success )
                    return result;

                result = RunHighMagLiveCalibration();
            }
            else
            {
                result = RunSingleLiveCalibration();
            }

            NotifyProgressUpdated( LightingCalibrator.ProgressType.FinishedAll );
            return result;
        }

        /// <summary>
        /// Makes up to two attempts to set initial lighting and find a ring at Low; a microscope
        /// without spatial calibration stops after the first. It then goes on if a ring was found,
        /// or if the microscope supports lighting but not spatial calibration, tuning one exposure
        /// and copying it to all four calibration slots.
        /// </summary>
        public LightingResult RunSingleLiveCalibration()
        {
            var result = LightingResult.Success;

            if( !NotifyProgressUpdated( ProgressType.SingleLightCalStarted ) )
                return LightingResult.UserAborted;

            this.Microscope.StopVideo();
            this.Microscope.StartVideo();

            Microscope.Magnification = MagnificationType.Low;
            double exposure = this.Microscope.Exposure;

            FiberCircle fiberCenter = null;

            for( int i = 0; i < 2; i++ )
            {
                FindInitialLighting();
                exposure = this.Microscope.Exposure;

                MicroscopeFrameData captured = this.Microscope.Capture();

                if( !this.Microscope.SupportsSpatialCalibration )
                    break;

                fiberCenter = captured != null ? captured.Metadata.FiberCircle : null;

                if( fiberCenter != null )
                    break;
            }

            if( fiberCenter != null || ( this.Microscope.SupportsLightingCalibration && !this.Microscope.SupportsSpatialCalibration ) )
            {
                // The adjustment starts from 0, not from the exposure reached in the loop.
                exposure = 0;

                // SingleLightCalStarted is raised a second time here, giving handlers another
                // chance to abort.
                if( !NotifyProgressUpdated( ProgressType.SingleLightCalStarted ) )
                    return LightingResult.UserAborted;

                if( this.Microscope.SupportsSpatialCalibration )
                    LowMagFiberRing = fiberCenter;
                else
                    LowMagFiberRing = null;

                this.Microscope.StartVideo();

                this.Microscope.LightingCalMode = Microscopes.LightingCalMode.LowLive;

                double percentSaturation = 0.5;

                LowAdjustExposure.StartAdjustExposure( percentSaturation, ref exposure );

                if( exposure == -1 )
                    return LightingResult.UserAborted;

                // A microscope on this path gets one exposure for low and high magnification, live
                // and still.
                Calibration.LowMagExposureLive = Calibration.LowMagExposureStill = Calibration.HighMagExposureLive = Calibration.HighMagExposureStill = exposure;
            }
            else
            {
                LowMagFiberRing = null;
                result = LightingResult.LowMagFindHoleFail;

            }

            return result;
        }

        /// <summary>
        /// One capture at Low decides whether to go on. The live pass passes 0.5 and the still pass
        /// 1, and the still pass starts from the live result because exposure is passed by ref. Any
        /// abort returns at once and leaves values already written into Calibration in place.
        /// </summary>
        public LightingResult RunLowMagLiveCalibration()
        {
            var result = LightingResult.Success;

            if( !NotifyProgressUpdated( ProgressType.LowMagLiveStarted ) )
                return LightingResult.UserAborted;

            this.Microscope.StartVideo();
            Microscope.Magnification = MagnificationType.Low;
            double exposure = this.Microscope.Exposure;
            var captured = this.Microscope.Capture();
            this.Microscope.StartVideo();

            var fiberCenter = captured != null ? captured.Metadata.FiberCircle : null;

            if( fiberCenter != null )
            {
                result = LightingResult.Success;
                LowMagFiberRing = fiberCenter;

                this.Microscope.StartVideo();

                this.Microscope.LightingCalMode = Microscopes.LightingCalMode.LowLive;

                double percentSaturation = 0.5;

                LowAdjustExposure.StartAdjustExposure( percentSaturation, ref exposure );

                if( exposure == -1 )
                    return LightingResult.UserAborted;

                Calibration.LowMagExposureLive = exposure;

                if( !NotifyProgressUpdated( ProgressType.LowMagLiveFinished ) )
                    return LightingResult.UserAborted;

                if( !NotifyProgressUpdated( ProgressType.LowMagStillStarted ) )
                    return LightingResult.UserAborted;

                this.Microscope.LightingCalMode = Microscopes.LightingCalMode.LowStill;

                percentSaturation = 1;

                LowAdjustExposure.StartAdjustExposure( percentSaturation, ref exposure );

                if( exposure == -1 )
                    return LightingResult.UserAborted;

                Calibration.LowMagExposureStill = exposure;

                // SCF microscopes also receive the still exposure directly.
                if( this.Microscope is SCFMicroscope )
                    ( (SCFMicroscope)this.Microscope ).ExposureStill = exposure;

                if( !NotifyProgressUpdated( ProgressType.LowMagStillFinished ) )
                    return LightingResult.UserAborted;
            }
            else
            {
                LowMagFiberRing = null;
                result = LightingResult.LowMagFindHoleFail;
            }

            return result;
        }

        /// <summary>
        /// Any exception becomes UnknownFailure and is logged as a warning; both ring-not-found
        /// paths clear HighMagFiberRing and return HighMagFindHoleFail.
        /// </summary>
        public LightingResult RunHighMagLiveCalibration()
        {
            LightingResult result = LightingResult.Success;

            try
            {
                if( !NotifyProgressUpdated( ProgressType.HighMagLiveStarted ) )
                    return LightingResult.UserAborted;

                // This is only logged, and the pass carries on.
                if( FCProCore.App.ThreadMarshaller.IsInvokeRequired() )
                    FCProCore.Logger.Debug( "WRONG THREAD" );

                // The ring is first found at Low and the view centered on it, so the fiber is in
                // the field once the capture runs again at High.
                this.Microscope.Magnification = MagnificationType.Low;
                var captured = this.Microscope.Capture();
                this.Microscope.StartVideo();

                var fiberCenter = captured != null ? captured.Metadata.FiberCircle : null;

                if( fiberCenter != null )
                {
                    result = LightingResult.Success;
                    Microscope.SetViewCenter( fiberCenter );
                    this.Microscope.Magnification = MagnificationType.High;

                    captured = this.Microscope.Capture();
                    this.Microscope.StartVideo();

                    fiberCenter = captured != null ? captured.Metadata.FiberCircle : null;

                    if( fiberCenter != null )
                    {
                        HighMagFiberRing = fiberCenter;
                        // Starts from the exposure the microscope reports now, not from the
                        // low-mag values stored in Calibration.
                        double exposure = this.Microscope.Exposure;

                        this.Microscope.StartVideo();

                        Microscope.LightingCalMode = Microscopes.LightingCalMode.HighLive;

                        double percentSaturation = 0.5;

                        HighAdjustExposure.StartAdjustExposure( percentSaturation, ref exposure );

                        if( exposure == -1 )
                            return LightingResult.UserAborted;

                        this.Microscope.StartVideo();

                        Calibration.HighMagExposureLive = exposure;

                        if( !NotifyProgressUpdated( ProgressType.HighMagLiveFinished ) )
                            return LightingResult.UserAborted;

                        if( !NotifyProgressUpdated( ProgressType.HighMagStillStarted ) )
                            return LightingResult.UserAborted;

                        this.Microscope.LightingCalMode = Microscopes.LightingCalMode.HighStill;

                        // FV-family microscopes pass 175 to the finder in place of the 1 used by
                        // others.
                        if( this.Microscope.MicroscopeType.IsFVFamily() )
                        {
                            HighAdjustExposure.StartAdjustExposure( 175, ref exposure );
                        }
                        else
                        {
                            percentSaturation = 1;

                            HighAdjustExposure.StartAdjustExposure( percentSaturation, ref exposure );
                        }

                        if( exposure == -1 )
                            return LightingResult.UserAborted;

                        Calibration.HighMagExposureStill = exposure;

                        if( this.Microscope is SCFMicroscope )
                            ( (SCFMicroscope)this.Microscope ).ExposureStill = exposure;

                        if( !NotifyProgressUpdated( ProgressType.HighMagStillFinished ) )
                            return LightingResult.UserAborted;
                    }
                    else
                    {
                        HighMagFiberRing = null;
                        result = LightingResult.HighMagFindHoleFail;
                    }
                }
                else
                {
                    HighMagFiberRing = null;
                    result = LightingResult.HighMagFindHoleFail;
                }
            }
            catch( Exception ex )
            {
                result = LightingResult.UnknownFailure;
                FCProCore.Logger.Warn( "Unknown Failure:", ex );
            }

            return result;
        }

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegates with the same target
        /// and method compare equal.
        /// </summary>
        public void Dispose()
        {
            if( LowAdjustExposure != null )
            {
                LowAdjustExposure.ProgressUpdated -= new Action<ProgressEventArgs>( this_ProgressUpdated );
                LowAdjustExposure.Dispose();
            }

            if( HighAdjustExposure != null )
            {
                HighAdjustExposure.ProgressUpdated -= new Action<ProgressEventArgs>( this_ProgressUpdated );
                HighAdjustExposure.Dispose();
            }
        }
    }
}
