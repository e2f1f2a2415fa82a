using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SmartClassFiber;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// This is the default fiber inspection, which runs the inspection and evaluation engines on the inputs.
    /// </summary>
    public class DefaultFiberInspection
    {
        /// <summary>
        /// Notifies that the image capture aspect of the inspection has completed.
        /// </summary>
        public event Action ImageCaptureCompleted;

        /// <summary>
        /// Fires <see cref="ImageCaptureCompleted"/> event.
        /// </summary>
        protected void FireImageCaptureCompleted()
        {
            // Copying the delegate to a local first means a handler unsubscribing between the null
            // check and the call cannot cause a null invocation.
            var evt = ImageCaptureCompleted;
            if (evt != null)
            {
                evt();
            }
        }

        /// <summary>
        /// Gets the Evaluation Inputs
        /// </summary>
        public InspectionInputs Inputs { get; protected set; }

        /// <summary>
        /// Gets the Inspection Engine
        /// </summary>
        public RawInspectionEngineBase InspectionEngine { get; protected set; }

        /// <summary>
        /// Gets Evaluation Engine
        /// </summary>
        public EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.CLibEvaluationEngine EvaluationEngine { get; protected set; }

        /// <summary>
        /// Gets result for the inspection
        /// </summary>
        public CombinedInspectionResult InspectionResult { get; protected set; }

        /// <summary>
        /// Initializes a new instance of <see cref="DefaultFiberInspection"/>
        /// </summary>
        /// <param name="inputs">The inputs to perform the inspection and evaluation.</param>
        public DefaultFiberInspection(InspectionInputs inputs)
        {
            // Inputs is always wrapped in a PreInspectionEngine here, which is why Execute and
            // RunCentrationTest can cast Inputs back to PreInspectionEngine without a type check.
            Inputs = new PreInspectionEngine(inputs);
        }

        /// <summary>
        /// Execute inspection on the microscope
        /// </summary>
        /// <param name="inputs">The inputs to perform the inspection and evaluation.</param>
        public void ExecuteInspectionOnDevice(InspectionInputs inputs)
        {
            // This cast throws if the microscope is not an SCFMicroscope, so the method must only
            // be called for SCF devices; Execute only calls it after an SCFMicroscope type check.
            SCFMicroscope scfMicroscope = (SCFMicroscope)Inputs.Microscope;
            scfMicroscope.InspectOutsideZones = inputs.P5000iDoEntireFOV;
            scfMicroscope.StillImageCapture = StillImageCaptureType.Onboard;

            CombinedInspectionResult result = new CombinedInspectionResult();
            // The initial CombinedInspectionResult is replaced by whatever RunInspection returns
            // through the out parameter.
            scfMicroscope.RunInspection(out result);
            InspectionResult = result;

            // Adding optical setting type to the inspection context
            InspectionResult.AuxInfoPersistent.Set("OpticalSetting", Inputs.Microscope.Calibration.Name);
        }

        /// <summary>
        /// Fires up the inspection and evaluation engines in a serial fashion so that the inputs to the evaluation engines
        /// are the results of the inspection engines.
        /// </summary>
        public void Execute()
        {
            Stopwatch stopWatch = new Stopwatch();
            InspectionResult = new CombinedInspectionResult();

            // On-device inspection returns early, so none of the PC-side steps below run for it:
            // no focus checks, no overlays, no serialized images, no microscope label and no error
            // determination.
            if ((Inputs.Microscope is SCFMicroscope) &&
                (Inputs.Microscope as SCFMicroscope).PerformInspectionOnDevice)
            {
                ExecuteInspectionOnDevice(Inputs);

                if (Inputs.GenerateScratchView &&
                    InspectionResult.HighMagResult != null)
                {
                    // The scratch view is built through the thread marshaller, as on the PC path,
                    // and here uses the profile's scratch sensitivity rather than the engine's.
                    FCProCore.App.ThreadMarshaller.Invoke(new Action(() =>
                        InspectionResult.HighMagScratchView =
                            FCProImage.CreateScratchViewImage(InspectionResult.HighMagResult.Image,
                                                                Inputs.Profile.ScratchSensitivity,
                                                                Inputs.Microscope.MicroscopeType)));
                }

                return;
            }

            try
            {
                FCProCore.Logger.DebugFormat("Calling {0}.Execute()...", Inputs.GetType());
                // The pre-inspection code becomes the starting result code; every later check only
                // runs while it is still ErrorCode.None.
                InspectionResult.InspectionCode = ((PreInspectionEngine)Inputs).Execute();
                if (Inputs.Microscope != null)
                {
                    FireImageCaptureCompleted();
                }

                /*
                 * A note about focus quality - the Inspection Plotform really makes no
                 *  attempt to determine the focus quality - dirty pass through hack...
                 */
                long time;
                // The focus values stay 0.0 and NONE for an image that is missing; the minimum
                // below only takes the values of the images that are present.
                double lowMagFocusQuality = 0.0;
                double highMagFocusQuality = 0.0;
                FocusRegion lowMagFocusRegion = FocusRegion.NONE;
                FocusRegion highMagFocusRegion = FocusRegion.NONE;
                if (Inputs.LowMagImage != null)
                {
                    lowMagFocusQuality = Inputs.LowMagImage.Metadata.FocusQuality;
                    lowMagFocusRegion = Inputs.LowMagImage.Metadata.FocusRegion;
                }
                if (Inputs.HighMagImage != null)
                {
                    highMagFocusQuality = Inputs.HighMagImage.Metadata.FocusQuality;
                    highMagFocusRegion = Inputs.HighMagImage.Metadata.FocusRegion;
                }
                // Both images are later stamped with this minimum, so a report shows the worse
                // focus of the two. For example, low mag 0.8 and high mag 0.6 store 0.6 on both.
                var minFocusQuality = Inputs.LowMagImage == null ? highMagFocusQuality
                    : Inputs.HighMagImage == null ? lowMagFocusQuality
                    : Math.Min(lowMagFocusQuality, highMagFocusQuality);
                // a focus region value of zero is used to indicate the algorithm is unable to determine
                // the region due to excessive defect density in the center of image; in this case
                // we take the lowest focus region of the two images
                FocusRegion minFocusRegion = Inputs.LowMagImage == null ? highMagFocusRegion
                    : Inputs.HighMagImage == null ? lowMagFocusRegion
                    : (FocusRegion)Math.Min((int)highMagFocusRegion, (int)lowMagFocusRegion);

                // A region of NONE from either image fails the inspection as high mag focus too
                // low, even when the low mag image is the one that produced it.
                if (minFocusRegion == FocusRegion.NONE)
                {
                    InspectionResult.InspectionCode = ErrorCode.Inspection_HighMagFocusTooLow;
                }

                if (InspectionResult.InspectionCode == ErrorCode.None)
                {
                    // The microscope name is taken from the first available source: the live
                    // microscope, then the low mag metadata, then the high mag metadata, and
                    // finally an empty string.
                    string microscopeFullName = null;
                    if (Inputs.Microscope != null)
                    {
                        microscopeFullName = Inputs.Microscope.FullName;
                    }
                    if (microscopeFullName == null && Inputs.LowMagImage != null)
                    {
                        microscopeFullName = Inputs.LowMagImage.Metadata.MicroscopeFullName;
                    }
                    if (microscopeFullName == null && Inputs.HighMagImage != null)
                    {
                        microscopeFullName = Inputs.HighMagImage.Metadata.MicroscopeFullName;
                    }
                    if (microscopeFullName == null)
                    {
                        microscopeFullName = "";
                    }

                    if (DigFilesGenerator.IsEnabled)
                    {
                        DigFilesGenerator.LowImageInput = Inputs.LowMagImage;
                        DigFilesGenerator.HighImageInput = Inputs.HighMagImage;
                    }

                    InspectionEngine = new CLibInspectionEngine(
                        Inputs.Profile,
                        Inputs.LowMagImage,
                        Inputs.HighMagImage,
                        Inputs.P5000iDoEntireFOV,
                        Inputs.MicroscopeType,
                        Inputs.RadialCentrationLimitUM);

                    stopWatch.Start();
                    FCProCore.Logger.DebugFormat("Calling {0}.Execute()...", InspectionEngine.GetType());
                    InspectionEngine.Execute();
                    var lowMagEngine = InspectionEngine as CLibInspectionEngine;
                    // A centration failure from the inspection engine ends Execute at once, so no
                    // evaluation, overlays, images or microscope label are produced for that run.
                    if (lowMagEngine != null && lowMagEngine.InspectionCode == PInvokeSupport.ErrorCode.CENTRATION_EXCEEDED)
                    {
                        InspectionResult.InspectionCode = ErrorCode.Inspection_LowMagCentration;
                        return;
                    }

                    stopWatch.Stop();
                    time = stopWatch.ElapsedMilliseconds;
                    Console.WriteLine("DefaultFiberInspection::Execute::InspectionEngine: " + time.ToString());

                    stopWatch.Restart();
                    // Image enhancement runs only after the inspection engine has finished, so the
                    // engine works on the images before enhancement.
                    if (Inputs.LowMagImage != null &&
                        Inputs.Microscope != null)
                        Inputs.Microscope.ApplyImageEnhancement(Inputs.LowMagImage);
                    if (Inputs.HighMagImage != null &&
                        Inputs.Microscope != null)
                        Inputs.Microscope.ApplyImageEnhancement(Inputs.HighMagImage);
                    stopWatch.Stop();
                    time = stopWatch.ElapsedMilliseconds;
                    Console.WriteLine("DefaultFiberInspection::Execute::ApplyImageEnhancement: " + time.ToString());
                    stopWatch.Restart();

                    RawInspectionResult lowMagRawInspectionResults = InspectionEngine.LowMagResult;
                    RawInspectionResult highMagRawInspectionResults = InspectionEngine.HighMagResult;

                    EvaluationEngine = new EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.CLibEvaluationEngine();
                    FCProCore.Logger.DebugFormat("Calling {0}.Execute()...", EvaluationEngine.GetType());
                    InspectionResult.CombinedEvaluation = EvaluationEngine.Execute(Inputs.Profile, lowMagRawInspectionResults, highMagRawInspectionResults);

                    stopWatch.Stop();
                    time = stopWatch.ElapsedMilliseconds;
                    Console.WriteLine("DefaultFiberInspection::Execute::EvalEngine: " + time.ToString());
                    stopWatch.Restart();

                    //renumber the particles
                    if (lowMagRawInspectionResults != null)
                    {
                        // Labels are renumbered from 1 in list order after evaluation, so a
                        // feature's label is its position plus one. For example, the third feature
                        // gets label 3.
                        for (int i = 0; i < lowMagRawInspectionResults.Features.Count; i++)
                        {
                            lowMagRawInspectionResults.Features[i].Label = i + 1;
                        }
                    }
                    if (highMagRawInspectionResults != null)
                    {
                        for (int i = 0; i < highMagRawInspectionResults.Features.Count; i++)
                        {
                            highMagRawInspectionResults.Features[i].Label = i + 1;
                        }
                    }

                    if (Inputs.LowMagImage != null)
                    {
                        InspectionResult.LowMagResult = new SingleInspectionResult();
                        // The input image metadata is overwritten with the combined focus values
                        // before it is copied into the result image.
                        Inputs.LowMagImage.Metadata.FocusQuality = minFocusQuality;
                        Inputs.LowMagImage.Metadata.FocusRegion = minFocusRegion;
                        InspectionResult.LowMagResult.Image = new FCProImage(Inputs.LowMagImage);                        
                        InspectionResult.LowMagResult.Profile = Inputs.Profile;
                        InspectionResult.LowMagResult.RawResult = lowMagRawInspectionResults;
                        InspectionResult.LowMagResult.Evaluation = EvaluationEngine.LowMagEvalResult;
                    }
                    if (Inputs.HighMagImage != null)
                    {
                        InspectionResult.HighMagResult = new SingleInspectionResult();
                        Inputs.HighMagImage.Metadata.FocusQuality = minFocusQuality;
                        Inputs.HighMagImage.Metadata.FocusRegion = minFocusRegion;
                        InspectionResult.HighMagResult.Image = new FCProImage(Inputs.HighMagImage);                        
                        InspectionResult.HighMagResult.Profile = Inputs.Profile;
                        InspectionResult.HighMagResult.RawResult = highMagRawInspectionResults;
                        InspectionResult.HighMagResult.Evaluation = EvaluationEngine.HighMagEvalResult;
                    }

                    stopWatch.Stop();
                    time = stopWatch.ElapsedMilliseconds;
                    Console.WriteLine("DefaultFiberInspection::Execute::CreateReport: " + time.ToString());
                    if (Inputs.Microscope != null)
                    {
                        InspectionResult.AuxInfoPersistent.Set("OpticalSetting", Inputs.Microscope.Calibration.Name);
                    }

                    if (FCProEnvironment.IsScratchArtifactEdition)
                    {
                        // This dereferences HighMagResult and its raw result and evaluation
                        // without null checks, so it needs a high mag image and a completed
                        // evaluation to run.
                        EvaluateScratchArtifact(Inputs.Profile, InspectionResult);
                    }

                    stopWatch.Restart();
                    FCProImage lowMagImageWithOverlaysCopy = null;
                    FCProImage highMagImageWithOverlaysCopy = null;
                    try
                    {
                        // Each magnification builds its overlays in its own try block, so a
                        // failure on one still lets the other finish and only sets that
                        // magnification's error code.
                        if (InspectionResult.LowMagResult != null)
                        {
                            InspectionResult.LowMagResult.Image.BuildOverlays(InspectionResult.LowMagResult, InspectionResult.HighMagResult);
                            // A separate copy is taken so the background serializer below works on
                            // its own image rather than the one still held by the result.
                            lowMagImageWithOverlaysCopy = new FCProImage(InspectionResult.LowMagResult.Image);
                        }
                    }
                    catch (Exception ex)
                    {
                        FCProCore.Logger.Error(ex);
                        InspectionResult.InspectionCode = ErrorCode.Inspection_LowMag;
                    }
                    try
                    {
                        if (InspectionResult.HighMagResult != null)
                        {
                            InspectionResult.HighMagResult.Image.BuildOverlays(InspectionResult.HighMagResult, InspectionResult.LowMagResult);
                            highMagImageWithOverlaysCopy = new FCProImage(InspectionResult.HighMagResult.Image);
                        }
                    }
                    catch (Exception ex)
                    {
                        FCProCore.Logger.Error(ex);
                        InspectionResult.InspectionCode = ErrorCode.Inspection_HighMag;
                    }

                    stopWatch.Stop();
                    time = stopWatch.ElapsedMilliseconds;
                    Console.WriteLine("DefaultFiberInspection::Execute::BuildOverlays: " + time.ToString());
                    stopWatch.Restart();

                    if (Inputs.GenerateScratchView &&
                        InspectionEngine.HighMagImage != null)
                    {
                        // Invoke is required because the image is being manipulated through a non thread-safe copy
                        FCProCore.App.ThreadMarshaller.Invoke(new Action(() =>
                            InspectionResult.HighMagScratchView =
                                FCProImage.CreateScratchViewImage(InspectionResult.HighMagResult.Image,
                                                                    InspectionEngine.ScratchSensitivity,
                                                                    Inputs.Microscope != null ? Inputs.Microscope.MicroscopeType
                                                                        : InspectionResult.HighMagResult.Image.Metadata.MicroscopeType)));
                    }

                    stopWatch.Stop();
                    time = stopWatch.ElapsedMilliseconds;
                    Console.WriteLine("DefaultFiberInspection::Execute::ScratchView: " + time.ToString());
                    stopWatch.Restart();

                    /*
                     * time to serialize the images in the inspection result... this is a standard write operation
                     *  from a raw memory buffer.
                     * be sure to signal when we're done...
                     */
                    EventWaitHandle serializedImages = new EventWaitHandle(false, EventResetMode.ManualReset);
                    /*
                     * the low and high mag images with overlays are written to the AuxInfoPersistent as base64 PNGs
                     * at half their width and height; the high mag image is also written at a quarter of its size:
                     * - HighMagBase64
                     * - HighMagImageWithOverlayBase64
                     * - LowMagImageWithOverlayBase64
                     */
                    ThreadPool.QueueUserWorkItem(delegate(object state)
                    {
                        // write the high mag image
                        if (highMagImageWithOverlaysCopy != null)
                        {
                            // The high mag thumbnail is a quarter of each dimension. For example,
                            // a 1280 by 960 image gives 640 by 480 for the overlay and 320 by 240
                            // for HighMagBase64.
                            int highMagWidth = highMagImageWithOverlaysCopy.Width / 2;
                            int highMagHeight = highMagImageWithOverlaysCopy.Height / 2;
                            using (MemoryStream stream = BaseXMLGenerator.GetImageStream(highMagImageWithOverlaysCopy, highMagWidth / 2, highMagHeight / 2, "PNG"))
                            {
                                InspectionResult.AuxInfoPersistent.Set("HighMagBase64", Convert.ToBase64String(stream.ToArray()));
                            }
                            using (MemoryStream stream = BaseXMLGenerator.GetImageStream(highMagImageWithOverlaysCopy, highMagWidth, highMagHeight, "PNG"))
                            {
                                InspectionResult.AuxInfoPersistent.Set("HighMagImageWithOverlayBase64", Convert.ToBase64String(stream.ToArray()));
                            }
                            highMagImageWithOverlaysCopy = null;
                        }
                        // write the low mag image
                        if (lowMagImageWithOverlaysCopy != null)
                        {
                            int lowMagWidth = lowMagImageWithOverlaysCopy.Width / 2;
                            int lowMagHeight = lowMagImageWithOverlaysCopy.Height / 2;
                            using (MemoryStream stream = BaseXMLGenerator.GetImageStream(lowMagImageWithOverlaysCopy, lowMagWidth, lowMagHeight, "PNG"))
                            {
                                InspectionResult.AuxInfoPersistent.Set("LowMagImageWithOverlayBase64", Convert.ToBase64String(stream.ToArray()));
                            }
                            lowMagImageWithOverlaysCopy = null;
                        }
                        // The handle is manual-reset, so once set it stays signalled for every
                        // later waiter.
                        serializedImages.Set();
                    });
                    InspectionResult.AuxInfo.Set("SerializeImagesWaitHandle", serializedImages);

                    // populate the CIR with the microscope label to later include in the XML...
                    StoreMicroscopeLabel();

                    // Error determination runs after the serializer has been queued, so images are
                    // still produced for a run that ends up flagged here.
                    DetermineInspectionErrors();

                    stopWatch.Stop();
                    time = stopWatch.ElapsedMilliseconds;
                    Console.WriteLine("DefaultFiberInspection::Execute::BuildImages: " + time.ToString());

                    if (DigFilesGenerator.IsEnabled)
                    {
                        DigFilesGenerator.Cir = InspectionResult;
                        DigFilesGenerator.Generate();
                    }
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex);
                InspectionResult.InspectionCode = ErrorCode.Inspection_UnknownError;
            }
        }

        private void StoreMicroscopeLabel()
        {
            if ((Inputs.Microscope != null) &&
                (Inputs.Microscope is SCFMicroscope))
            {
                SCFMicroscope scfMicroscope = Inputs.Microscope as SCFMicroscope;
                if ((scfMicroscope != null) &&
                        !string.IsNullOrEmpty(scfMicroscope.Label))
                {
                    InspectionResult.AuxInfoPersistent.Set("MicroscopeSerialNo", scfMicroscope.Label);
                }
            }
        }

        /// <summary>
        /// This method is used to determine whether the inspection had any errors. For instance, if the evaluation result is null,
        /// then there must have been an error with the inspection.
        /// </summary>
        private void DetermineInspectionErrors()
        {
            // FIT-199:
            //   Set the inspection error code if either (a) the evaluation engine returns a null result or (b) the inspection engine did!

            // high mag
            if (Inputs.MagType == InspectionMagType.Both || Inputs.MagType == InspectionMagType.High)
            {
                // Each check runs only while the code is still ErrorCode.None, so the first
                // error found, high mag before low mag, is the one that is kept.
                if (InspectionResult.InspectionCode == ErrorCode.None)
                {
                    if ((InspectionResult.HighMagResult == null)
                        || (InspectionResult.HighMagResult != null
                            && InspectionResult.HighMagResult.Evaluation == null))
                    {
                        InspectionResult.InspectionCode = ErrorCode.Inspection_HighMag;
                    }
                }
            }

            // low mag
            if (Inputs.MagType == InspectionMagType.Both || Inputs.MagType == InspectionMagType.Low)
            {
                if (InspectionResult.InspectionCode == ErrorCode.None)
                {
                    if ((InspectionResult.LowMagResult == null)
                        || (InspectionResult.LowMagResult != null
                            && InspectionResult.LowMagResult.Evaluation == null))
                    {
                        InspectionResult.InspectionCode = ErrorCode.Inspection_LowMag;
                    }
                }
            }

            // centration error
            if (InspectionResult.InspectionCode == ErrorCode.None
                && Inputs.Microscope != null
                && EVTARA.FIT.FiberChek.Microscopes.MicroscopeUtils.IsFVFamily(Inputs.Microscope.MicroscopeType)
                && Inputs.LowMagImage != null)
            {
                // The centration test only runs when no earlier error has been set.
                RunCentrationTest();
            }
        }

        /// <summary>
        /// Runs the test for centration limits
        /// </summary>
        public void RunCentrationTest()
        {
            // Perform low mag centration test:
            // Get the fiber circle from the low mag image.  Perform a simple pixel test.  If the
            // distance from the center of the fiber circle to the center of the image is greater
            // than desired threshold (in microns), bail out with an error.
            // FIT-196: Legacy behavior on FODs only.
            if (EVTARA.FIT.FiberChek.Microscopes.MicroscopeUtils.IsFVFamily(Inputs.Microscope.MicroscopeType)
                && Inputs.Profile.FiberType == FiberType.Simplex
                && Inputs.EnableCentrationTest)
            {
                // A missing fiber circle counts as a centration failure, not as a pass.
                FiberCircle fiberCircle = Inputs.LowMagImage != null ? Inputs.LowMagImage.Metadata.FiberCircle : null;
                if (fiberCircle != null)
                {
                    // remember X is horizontal, Y is vertical
                    double imageXCenter = Inputs.LowMagImage.Width / 2;
                    double imageYCenter = Inputs.LowMagImage.Height / 2;

                    // calculate limits in pixels
                    double limitXInPixels = Inputs.HorizontalCentrationLimit / ((PreInspectionEngine)Inputs).LowMagMicronsPerPixel;
                    // Micron limits are turned into pixels. For example, a 10 µm limit at 0.5 µm
                    // per pixel becomes 20 pixels.
                    double limitYInPixels = Inputs.VerticalCentrationLimit / ((PreInspectionEngine)Inputs).LowMagMicronsPerPixel;

                    // test each dimension
                    if (Math.Abs(fiberCircle.XCenter - imageXCenter) > limitXInPixels)
                    {
                        InspectionResult.InspectionCode = ErrorCode.Inspection_LowMagCentration;
                        return;
                    }

                    if (Math.Abs(fiberCircle.YCenter - imageYCenter) > limitYInPixels)
                    {
                        InspectionResult.InspectionCode = ErrorCode.Inspection_LowMagCentration;
                        return;
                    }
                }
                else
                {
                    InspectionResult.InspectionCode = ErrorCode.Inspection_LowMagCentration;
                }
            }
        }

        private void EvaluateScratchArtifact(EVTARA.FIT.FiberChek.Profiles.InspectionProfile profile, CombinedInspectionResult result)
        {
            // When the profile has no StrengthThreshold, the per-scratch strength check is skipped
            // and only the count and angle tests apply.
            object scratchStrengthThreshold = profile.GetFromPropertyBag("StrengthThreshold");
            List<Scratch> scratches = result.HighMagResult.RawResult.Features.OfType<Scratch>().ToList();

            Scratch hScratch = null;
            Scratch vScratch = null;

            bool engineeringIDPasses = true;

            if (scratchStrengthThreshold != null)
            {
                double strengthThreshold = Convert.ToDouble(scratchStrengthThreshold);

                foreach (var scratch in scratches)
                {
                    // SR-1901: The Evaluation Engine is resposnible for setting the Pass/Fail attribute.  By performing boolean
                    // operations we can ensure that we don't lose prior fail conditions from the LLD
                    scratch.Passes &= scratch.Quality < strengthThreshold;
                    engineeringIDPasses &= scratch.Passes;
                }
            }
            // the requirements are that the # of scratched detected is 2.  The scratches must be perpindicular to one another.
            // SR-1888: The Evaluation Engine is resposnible for setting the Pass/Fail attribute.  By performing boolean
            // operations we can ensure that we don't lose prior fail conditions from the LLD
            engineeringIDPasses &= scratches.Count == 2;

            if (scratches.Count == 2)
            {
                double angle0 = Math.Atan2(scratches[0].Y2 - scratches[0].Y1, scratches[0].X2 - scratches[0].X1) * 180/Math.PI;
                double angle1 = Math.Atan2(scratches[1].Y2 - scratches[1].Y1, scratches[1].X2 - scratches[1].X1) * 180/Math.PI;

                // The angles come from Atan2 and lie in (-180, 180], so only a raw difference
                // between 85 and 95 degrees passes. For example, 0 and 90 pass, but 0 and -90 give
                // 90 and also pass, while 10 and 280 equivalents are not wrapped.
                double deltaAngle = Math.Abs(angle0 - angle1); // SR-1897: Should support [85, 95]
                engineeringIDPasses &= 85 <= deltaAngle && deltaAngle <= 95;

                if (85 <= deltaAngle && deltaAngle <= 95)
                {
                    // Within a perpendicular pair, the first scratch is taken as horizontal only
                    // when its angle is within 5 degrees of zero; otherwise the second scratch is
                    // assumed to be the horizontal one.
                    if (Math.Abs(angle0) <= 5)
                    {
                        hScratch = scratches[0];
                        vScratch = scratches[1];
                    }
                    else
                    {
                        hScratch = scratches[1];
                        vScratch = scratches[0];
                    }
                }
            }
            // SR-1898: Do not force fail the low mag result when Engineering ID test fails!

            // SR-1901: The Evaluation Engine is resposnible for setting the Pass/Fail attribute.  By performing boolean
            // operations we can ensure that we don't lose prior fail conditions from the LLD
            //
            // SR-1899:  The FOS Inspection Pass/Fail needs to reflect the Engineering ID results in FC2.
            result.HighMagResult.Evaluation.PassesAll &= engineeringIDPasses;
            // SR-1900
            if (result.CombinedEvaluation != null)
            {
                result.CombinedEvaluation.PassesAll &= engineeringIDPasses;
            }

            // SR-1901:  Pass along enough information, in the AuxInfo structure, such that the Engineering ID image can be
            // generated in post-processing.
            string message = MiscUtils.FormatAux("Scratch Count: {0}", scratches.Count);
            if (scratches.Count == 2 && hScratch != null && vScratch != null)
            {
                // Zone 0 is read as zone A in the messages below.
                if (hScratch.Zones.Contains(0) == true && vScratch.Zones.Contains(0) == false)
                {
                    message = message + ".  Horizontal Scratch Intersects Zone A.";
                }
                if (vScratch.Zones.Contains(0) == true && hScratch.Zones.Contains(0) == false)
                {
                    message = message + ".  Vertical Scratch Intersects Zone A.";
                }
                if (hScratch.Zones.Contains(0) == true && vScratch.Zones.Contains(0) == true)
                {
                    message = message + ".  Both Horizontal and Vertical Scratches Intersect Zone A.";
                }
            }
            InspectionResult.AuxInfo.Set("ScratchArtifactMessage", message);
        }

        private static bool IsHorizontal(double angle)
        {
            return Math.Abs(angle) <= 5;
        }

        private static bool IntersectsCoreZone(double x1, double y1, double x2, double y2, double r)
        {
            //{ (x2 - x1)^2 + (y2 - y1)^2 } { r^2 } - { x1*y1 - x2*y2}^2 >= 0
            double X2MINUSX1SQ = (x2 - x1) * (x2 - x1);
            double Y2MINUSY1SQ = (y2 - y1) * (y2 - y1);
            double x1timesy1MINUSx2timesy2 = x1 * y1 - x2 * y2;

            // The line through the two points meets a circle of radius r centred on the origin
            // when this expression is not negative.
            double LHS = r * r * (X2MINUSX1SQ + Y2MINUSY1SQ) - x1timesy1MINUSx2timesy2 * x1timesy1MINUSx2timesy2;

            return LHS >= 0;
        }
    }
}
