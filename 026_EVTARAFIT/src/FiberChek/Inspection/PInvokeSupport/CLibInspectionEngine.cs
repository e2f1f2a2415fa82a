/*
 * Runs a fiber end-face inspection by giving the profile settings and each microscope image to the
 * native image engine, then turning its output into raw inspection results. Execute analyzes the
 * low-magnification image first and the high-magnification image second. When the low pass
 * succeeds, it sets a shared cladding circle to the measured hole diameter, and the high pass then
 * uses that circle. For each image, AnalyzeImage fills an ANALYSIS_CONTROL, creates a native
 * context, loads the pixels, runs the analysis, reads the feature list on success and releases the
 * context. The native return code is stored in InspectionCode, so the last pass that runs decides
 * its value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    using Feature = EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature;
    /// <summary>
    /// Inspection engine wrapper for the C-Library inspection engine.
    /// </summary>
    internal class CLibInspectionEngine : RawInspectionEngineBase
    {
        /// <summary>
        /// Sent as MaxZoneDiamUM when the engine is told to include the entire field of view, in
        /// place of the diameter derived from the profile zones.
        /// </summary>
        public static readonly int LowMagFOVDiameterUM = 1000; // changes depnding on the optical system, but this is base on mt200 and is alialsed anyway
        public static readonly ILogger Logger = LoggingService.GetLogger("CLibInspectionEngine");

        /// <summary>
        /// Chooses between the fixed field-of-view diameter and CalculateMaxZoneDiameter when the
        /// control structure is filled.
        /// </summary>
        private bool IncludeEntireFOV = true;
        /// <summary>
        /// Stays NaN unless the constructor is given a value, and is passed unchanged to the native
        /// control structure.
        /// </summary>
        private float MinCentrationUM = float.NaN;
        private MicroscopeType MicroscopeType = MicroscopeType.DOLPHIN;
        /// <summary>
        /// Keeps IMAGE_FAIL if Execute finds neither image to analyze.
        /// </summary>
        public ErrorCode InspectionCode = ErrorCode.IMAGE_FAIL;

        #region Constructor
        public CLibInspectionEngine(InspectionProfile profile, MicroscopeFrameData lowMagImage, MicroscopeFrameData highMagImage, bool includeEntireFOV, MicroscopeType microscopeType, int? minCentrationUM)
            : base(profile, lowMagImage, highMagImage)
        {
            IncludeEntireFOV = includeEntireFOV;
            MicroscopeType = microscopeType;

            if (minCentrationUM != null)
            {
                // The nullable int is unwrapped and then widened to float for the field.
                MinCentrationUM = (int)minCentrationUM;
            }
        }
        #endregion

        /// <summary>
        /// The cladding circle starts at the profile diameter. For example, 125 µm gives a radius
        /// of 62.5, so the low pass sends a CladdingDiamUM of 125.
        /// </summary>
        public override void Execute()
        {
            FiberCircle cladding = new FiberCircle(0, 0, Profile.CladdingDiameter / 2.0d);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            long duration;

            // First analyze the low magnification connector face image
            if (LowMagImage != null)
            {
                InspectionCode = AnalyzeImage(LowMagImage, cladding, false);
                // A failed centration check ends the inspection before the high pass, and the
                // timing is not logged. Other low-pass codes let the high pass run and overwrite
                // InspectionCode.
                if (InspectionCode == ErrorCode.CENTRATION_EXCEEDED)
                {
                    // source MUST BE on the connector tip
                    return;
                }
            }

            // Then analyze the high magnification end face image
            if (HighMagImage != null)
            {
                // Uses the cladding as the low pass left it. If the low pass measured a hole
                // diameter of 126, this pass sends a CladdingDiamUM of 126.
                InspectionCode = AnalyzeImage(HighMagImage, cladding, true);
            }

            sw.Stop();
            duration = sw.ElapsedMilliseconds;
            Logger.Trace("CLibInspectionEngine.Execute: {0} ms", duration);
        }

        /// <summary>
        /// isHighMag only picks which debug-capture slots receive the map and results. The image's
        /// Magnification metadata chooses the result fields and the low- or high-mag settings.
        /// </summary>
        private ErrorCode AnalyzeImage(MicroscopeFrameData image, FiberCircle cladding, bool isHighMag)
        {
            Stopwatch stopWatch = new Stopwatch();
            long duration;

            // set up analysis control structure...
            ANALYSIS_CONTROL Control = new ANALYSIS_CONTROL();

            // set up sensitivity values
            Control.DirtSensitivity = (float)Profile.CladdingDirtSensitivity;
            Control.ChipSensitivity = (float)Profile.CladdingChipSensitivity;
            Control.FerruleSensitivity = (float)Profile.FerruleDirtSensitivity;
            Control.ScratchSensitivity = (float)Profile.ScratchSensitivity;
            Control.CoreDiamUM = (float)Profile.CoreDiameter;
            // Doubles the shared radius back to a diameter, so the value reflects any update that
            // an earlier low pass made.
            Control.CladdingDiamUM = (float)cladding.Radius * 2.0f;
            Control.MinCentrationUM = MinCentrationUM;
            Control.MicroscopeType = (int)MicroscopeType;

            Control.MaxZoneDiamUM = IncludeEntireFOV
                ? LowMagFOVDiameterUM
                : CalculateMaxZoneDiameter();

            // The profile's fiber type is converted to the integer kind the native structure
            // expects.
            Control.FiberKind = (int)CLibSupport.ConvertFiberTypeToFiberKind(Profile.FiberType);

            // if optical system is low-mag, we only want to find the cladding
            if (image.Metadata.Magnification == MagnificationType.Low)
            {
                // low-mag connector image
                Control.FindScratches = 0;
                Control.FindDarkScratches = 0;
                // The low pass only locates the fiber center, so scratch searches are turned off.
                Control.IsLowMagPass = 1; // true
                Control.FindCenter = 1;  
            }
            else
            {
                // high-mag end-face image
                Control.FindScratches = Profile.FindScratches ? 1 : 0;
                Control.FindDarkScratches = Profile.FindDarkScratches ? 1 : 0;
                Control.IsLowMagPass = 0; // false
                // The high pass needs a fiber center already stored in the image metadata. It uses
                // that center instead of searching for one.
                if (image.Metadata.FiberCircle != null)
                {
                    Control.XCenterPix = (float)image.Metadata.FiberCircle.XCenter; 
                    Control.YCenterPix = (float)image.Metadata.FiberCircle.YCenter;
                }
                else
                {
                    // Returns before any native context is created, so there is nothing to release
                    // on this path.
                    return ErrorCode.FIBER_NOT_FOUND;
                }
            }

            // set the max number of allowable scratches
            Control.MaxScratches = Profile.MaximumNumScratches;
            
            // prepare the results structure...
            ANALYSIS_RESULTS Results = new ANALYSIS_RESULTS();
            
            // get the feature map
            int[] featureMap = new Int32[image.Width * image.Height];

            stopWatch.Start();
            // The context is sized to the pixel count. For example, a 640 by 480 image gives
            // 307200.
            UInt32 pProcContext = CLibEvaluationAPI.NewProcContext(image.Width * image.Height);
            stopWatch.Stop();
            duration = stopWatch.ElapsedMilliseconds;
            Logger.Trace("CLibInspectionEngine.AnalyzeImage.NewProcContext: {0} ms", duration);

            // Multiplying microns per pixel by 1000 gives nanometers per pixel. For example, 0.25
            // µm per pixel becomes 250, which is later passed on as NMPerPixel.
            IMAGE ImageInfo = new IMAGE(Convert.ToUInt32(image.Width), Convert.ToUInt32(image.Height), (float)(image.Metadata.MicronsPerPixel * 1000), 0);
            ImageInfo.Data = image.ImageBytes;

            // Load the image
            stopWatch.Restart();
            // Loads the pixels into the context, which must happen before AnalyzeFiber can analyze
            // them.
            CLibEvaluationAPI.LoadInputImage(pProcContext, ref ImageInfo, ImageInfo.Data);
            stopWatch.Stop();
            duration = stopWatch.ElapsedMilliseconds;
            Logger.Trace("CLibInspectionEngine.AnalyzeImage.LoadInputImage: {0} ms", duration);

            // analyze the fiber image
            stopWatch.Restart();
            // Fills Results and featureMap, which has one entry per pixel. The int it returns
            // becomes this method's result.
            int retVal = CLibEvaluationAPI.AnalyzeFiber(pProcContext, Control, out Results, featureMap);
            // The feature map and results are captured before the return code is checked, so a
            // failed analysis is captured too. The array reference is stored, not a copy.
            if (DigFilesGenerator.IsEnabled)
            {
                if (isHighMag)
                {
                    DigFilesGenerator.HighFeatureMap = featureMap;
                    DigFilesGenerator.HighAnalysisResults = Results;
                }
                else
                {
                    DigFilesGenerator.LowFeatureMap = featureMap;
                    DigFilesGenerator.LowAnalysisResults = Results;
                }
            }

            // Only a successful analysis reads features and stores results. Any other code skips
            // straight to releasing the context.
            if (retVal == (int)ErrorCode.IMAGE_SUCCESS)
            {
                stopWatch.Stop();
                duration = stopWatch.ElapsedMilliseconds;
                Logger.Trace("CLibInspectionEngine.AnalyzeImage.AnalyzeFiber: {0} ms", duration);

                // get the feature list
                stopWatch.Restart();
                // The array is sized to the feature count reported by the analysis, and the same
                // count is passed as the maximum to fill.
                int numFeatures = Results.NumFeatures;
                Feature[] FeatureList = new Feature[numFeatures];
                CLibEvaluationAPI.GetFeatureList(pProcContext, numFeatures, FeatureList);
                stopWatch.Stop();
                duration = stopWatch.ElapsedMilliseconds;
                Logger.Trace("CLibInspectionEngine.AnalyzeImage.GetFeatureList: {0} ms", duration);


                // refine the inspection results...
                stopWatch.Restart();
                switch (image.Metadata.Magnification)
                {
                    case MagnificationType.Low:
                        LowMagResult = new RawInspectionResult(FeatureList, Results, ImageInfo.Width, ImageInfo.Height, featureMap, ImageInfo.NMPerPixel);
                        // Updates the shared cladding circle, so a following high pass sends this
                        // measured diameter.
                        cladding.Radius = LowMagResult.HoleDiameter / 2.0d;
                        // An environment flag writes the feature map image and a text feature list
                        // to the desktop for inspection.
                        if (FCProEnvironment.GetBool("DebugFeatureMap"))
                        {
                            FCProImage featureMapDbgImage = FCProImage.BuildFeatureMapDebugImage(featureMap, (int)ImageInfo.Width, (int)ImageInfo.Height);
                            var filePath = Path.Combine(Folders.Desktop, "featuremap_low.fcpi");
                            FCProImage.SerializeToFile(featureMapDbgImage, filePath);

                            filePath = Path.Combine(Folders.Desktop, "featurelist_low.txt");
                            File.WriteAllLines(filePath, GetRawFeatureListInfo(FeatureList));
                        }
                        break;
                    case MagnificationType.High:
                        HighMagResult = new RawInspectionResult(FeatureList, Results, ImageInfo.Width, ImageInfo.Height, featureMap, ImageInfo.NMPerPixel);
                        // The center and radius come from the native results in pixel units. The
                        // radius is half of FiberDiameterPix.
                        HighMagGlassXCenter = Results.XCenterPix;
                        HighMagGlassYCenter = Results.YCenterPix;
                        HighMagGlassRadius = Results.FiberDiameterPix / 2.0d;
                        ScratchSensitivity = Profile.ScratchSensitivity;
                        if (FCProEnvironment.GetBool("DebugFeatureMap"))
                        {
                            FCProImage featureMapDbgImage = FCProImage.BuildFeatureMapDebugImage(featureMap, (int)ImageInfo.Width, (int)ImageInfo.Height);
                            var filePath = Path.Combine(Folders.Desktop, "featuremap_high.fcpi");
                            FCProImage.SerializeToFile(featureMapDbgImage, filePath);

                            filePath = Path.Combine(Folders.Desktop, "featurelist_high.txt");
                            File.WriteAllLines(filePath, GetRawFeatureListInfo(FeatureList));
                        }
                        break;
                }
                stopWatch.Stop();
                duration = stopWatch.ElapsedMilliseconds;
                Logger.Trace("CLibInspectionEngine.AnalyzeImage.RawInspectionResult: {0} ms", duration);
            }
            stopWatch.Restart();
            // Runs after both a successful and a failed analysis, so the context created above is
            // released on both of these paths.
            CLibEvaluationAPI.ReleaseProcContext(pProcContext);
            stopWatch.Stop();
            duration = stopWatch.ElapsedMilliseconds;
            Logger.Trace("CLibInspectionEngine.AnalyzeImage.ReleaseProcContext: {0} ms", duration);

            // The native int is cast directly to ErrorCode. Execute compares it against
            // CENTRATION_EXCEEDED.
            return (ErrorCode)retVal;
        }

        // Meant for helping with our feature map/feature list debugging. Takes the detected features and it puts a one-line human-readable description into the collection.        
        private static IList<string> GetRawFeatureListInfo(Feature[] featureList)
        {
            // Writes one line per feature, prefixed with its index. For example, a scratch at
            // index 3 with a length of 12.5 gives "3: Scratch 12.5".
            var result = new List<string>();
            for (int n = 0; n < featureList.Length; n++)
            {
                var feature = featureList[n];
                if (feature.type == FeatureType.PARTICLE)
                {
                    result.Add(string.Format("{0}: Particle {1}, {2}", n, feature.particleData.DiameterUM, feature.particleData.AreaUM2));
                }
                else if (feature.type == FeatureType.SCRATCH)
                {
                    result.Add(string.Format("{0}: Scratch {1}", n, feature.scratchData.LengthUM));
                }
                else
                {
                    // Any feature type other than particle or scratch is listed without data.
                    result.Add(string.Format("{0}: Undefined", n));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the largest outer diameter among the profile zones, with 250 as the floor. Zones
        /// of 25, 120 and 300 give 300. Zones that are all 250 or less, or no zones at all, give
        /// 250.
        /// </summary>
        private float CalculateMaxZoneDiameter()
        {
            var sizeDefault = 250f; // use the max FOV for an EJ optical system

            float zoneDiameter = sizeDefault;

            foreach (var zone in Profile.Criteria.Zones)
            {
                // if the zone is larger than the minimum feasible size, then use that as the maxZoneSize
                if (zone.OuterDiameter > zoneDiameter)
                {
                    zoneDiameter = (float)zone.OuterDiameter;
                }
            }
            return zoneDiameter;
        }
    } // end CLibInspectionEngine
} // end namespace ie
