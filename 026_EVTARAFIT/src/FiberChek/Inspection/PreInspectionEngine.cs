/*
 * Prepares the low and high magnification frames for an inspection and rates their focus before
 * the inspection itself runs. Execute picks the source. With a live microscope it grabs both
 * frames through BuildImagesFromSmartMicroscope, which reads sensitivities and calibration, checks
 * that both frames and their fiber circles exist, then stamps device details onto each frame.
 * Without a microscope it loads the frames from the given files. The microscope's focus reading is
 * blended with the focus stored in each frame and written back to every frame. The outcome is
 * cached, so Execute does its work once per instance.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Evaluation;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Inspection
{
    public partial class PreInspectionEngine : InspectionInputs
    {
        // Cached low mag sensitivity, high mag sensitivity and High/Low Microns Per Pixel values
        private SensitivityInfo lowMagSensitivity;
        /// <summary>
        /// Both sensitivities are set in BuildImagesFromSmartMicroscope and read later by
        /// WritePropertiesToImage for NumImagesSummed, so that order must be kept.
        /// </summary>
        private SensitivityInfo highMagSensitivity;
        /// <summary>
        /// Once set by Execute, later calls return _processResult without grabbing or loading
        /// again.
        /// </summary>
        private bool _processingComplete = false;
        private ErrorCode _processResult;

        /// <summary>
        /// Filled from the microscope calibration in BuildImagesFromSmartMicroscope; zero until
        /// then, and for file or frame inputs.
        /// </summary>
        private double lowMagMicronsPerPixel;
        private double highMagMicronsPerPixel;
        public double LowMagMicronsPerPixel
        {
            get { return lowMagMicronsPerPixel; }
        }

        /// <summary>
        /// CTOR
        /// </summary>
        public PreInspectionEngine(InspectionProfile profile, IMicroscope microscope, InspectionMagType magType)
            : base(profile, microscope, magType)
        {
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="profile">The inspection profile to use with this inspection</param>
        /// <param name="microscope">The microscope to use for acquiring both low and high magnification images</param>
        public PreInspectionEngine(InspectionProfile profile, IMicroscope microscope)
            : base(profile, microscope)
        {
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="profile">The inspection profile to use with this inspection</param>
        /// <param name="lowMagImage">The low magnification image to be used with this inspection</param>
        /// <param name="highMagImage">The high magnification image to be used with this inspection</param>
        public PreInspectionEngine(InspectionProfile profile, MicroscopeFrameData lowMagImage, MicroscopeFrameData highMagImage)
            : base(profile, lowMagImage, highMagImage)
        {
            // Only this constructor presets the result; Execute overwrites it before it is ever
            // returned.
            _processResult = ErrorCode.None;
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="profile">The inspection profile to use with the inspection</param>
        /// <param name="lowMagFile">The low magnification images input file</param>
        /// <param name="highMagFile">The high magnification images input file</param>
        public PreInspectionEngine(InspectionProfile profile, string lowMagFile, string highMagFile)
            : base(profile, lowMagFile, highMagFile)
        {
        }

        /// <summary>
        /// Copies each input setting one by one, so a setting added to InspectionInputs is lost
        /// here unless it is also copied.
        /// </summary>
        public PreInspectionEngine(InspectionInputs inputs)
        {
            Profile = inputs.Profile;
            Microscope = inputs.Microscope;
            LowMagImage = inputs.LowMagImage;
            HighMagImage = inputs.HighMagImage;
            LowMagFile = inputs.LowMagFile;
            HighMagFile = inputs.HighMagFile;
            GenerateScratchView = inputs.GenerateScratchView;
            P5000iDoEntireFOV = inputs.P5000iDoEntireFOV;
            MagType = inputs.MagType;
            EnableCentrationTest = inputs.EnableCentrationTest;
            VerticalCentrationLimit = inputs.VerticalCentrationLimit;
            HorizontalCentrationLimit = inputs.HorizontalCentrationLimit;
            MicroscopeType = inputs.MicroscopeType;
            RadialCentrationLimitUM = inputs.RadialCentrationLimitUM;
        }

        /// <summary>
        /// Returns ErrorCode.None when there is neither a microscope nor a file, leaving any frames
        /// given to a constructor as they are.
        /// </summary>
        public ErrorCode Execute()
        {
            // Repeat calls return the first result, even if inputs were changed in between.
            if (_processingComplete) return _processResult;
            ErrorCode result = ErrorCode.None;

            if (Microscope != null)
            {
                // The live reading is taken before any grab and is one term of the blended score
                // below.
                double focusQuality = Microscope.FocusQuality;
                FocusRegion region = Microscope.FocusQualityRegion;

                // A RED live reading skips the grab and drops through to the focus error below.
                if (region != FocusRegion.RED)
                {
                    // For any other microscope type result stays None and the frames already held
                    // are scored.
                    if (Microscope is SCFMicroscope)
                    {
                        result = BuildImagesFromSmartMicroscope();
                    }
                    if (result == ErrorCode.None)
                    {
                        // Only frames that exist add a term, so the blend adapts to one or two
                        // frames.
                        List<double> fQList = new List<double>();
                        if (LowMagImage != null) fQList.Add(LowMagImage.Metadata.FocusQuality);
                        if (HighMagImage != null) fQList.Add(HighMagImage.Metadata.FocusQuality);
                        // Sorting puts the better frame first so it gets the larger weight.
                        double[] sortedfQ = fQList.OrderByDescending(d => d).ToArray();
                        if (sortedfQ.Length == 2)
                        {
                            // Example: live 0.8, frames 0.9 and 0.7 give 0.32 + 0.315 + 0.175 =
                            // 0.81.
                            focusQuality = (0.4 * focusQuality) + (0.35 * sortedfQ[0]) + (0.25 * sortedfQ[1]);
                        }
                        else if (sortedfQ.Length == 1)
                        {
                            // Example: live 0.8 and one frame at 0.9 give 0.48 + 0.36 = 0.84. With
                            // no frames the live value is used as is.
                            focusQuality = (0.6 * focusQuality) + (0.4 * sortedfQ[0]);
                        }
                        // The region is recomputed from the blended value, so a good live reading
                        // can still become RED here.
                        region = Microscope.GetFocusRegion(focusQuality);
                        // Both frames get the same blended score and region, not their own values.
                        if (LowMagImage != null)
                        {
                            LowMagImage.Metadata.FocusQuality = focusQuality;
                            LowMagImage.Metadata.FocusRegion = region;
                        }
                        if (HighMagImage != null)
                        {
                            HighMagImage.Metadata.FocusQuality = focusQuality;
                            HighMagImage.Metadata.FocusRegion = region;
                        }
                    }
                }
                // This check also catches a live reading that was RED from the start. A grab
                // failure leaves the region unchanged, so that error code is kept.
                if (region == FocusRegion.RED)
                {
                    result = ErrorCode.Inspection_HighMagFocusTooLow;
                }
            }
            else if (LowMagFile != null || HighMagFile != null)
            {
                // File loading happens only when no microscope is set; a microscope takes
                // precedence over files.
                result = BuildImagesFromFile();
            }

            // Failures are cached too, so a failed run is not retried by calling Execute again.
            _processingComplete = true;
            _processResult = result;
            return result;
        }

        /// <summary>
        /// Reads sensitivities and calibration, grabs both images, checks they exist and have a
        /// fiber circle, then stamps device properties. Each stage runs only if the previous one
        /// returned None.
        /// </summary>
        /// <summary>
        /// Loads the low and high magnification images given as files (saved inspection images or
        /// plain image files) as 8-bit gray frames with the metadata the files hold.
        /// </summary>
        private ErrorCode BuildImagesFromFile()
        {
            // The low file is loaded first; if it fails, the high file is not read at all.
            if (LowMagFile != null)
            {
                LowMagImage = LoadFrameFromFile(LowMagFile, MagnificationType.Low);
                if (LowMagImage == null) return ErrorCode.Inspection_NoLowMagImage;
            }
            // A null file name keeps whatever frame was already held for that magnification.
            if (HighMagFile != null)
            {
                HighMagImage = LoadFrameFromFile(HighMagFile, MagnificationType.High);
                if (HighMagImage == null) return ErrorCode.Inspection_NoHighMagImage;
            }
            return ErrorCode.None;
        }

        /// <summary>
        /// Returns null when the file yields no image, so the caller can report which magnification
        /// is missing.
        /// </summary>
        private static MicroscopeFrameData LoadFrameFromFile(string filePath, MagnificationType magnification)
        {
            FCProImage image = FCProImage.TryGetFromFile(filePath);
            if (image == null || image.Image == null)
                return null;

            // An 8-bit gray image is used directly; any other image is cast to 32-bit color and
            // converted to gray.
            Image gray = image.Image as Image8BitGrayscale ?? GraphicsEngine.Current.ToGrayscale((Image32BitColor)image.Image);

            MicroscopeFrameData frame = new MicroscopeFrameData();
            frame.ImageBytes = gray.Data;
            frame.Width = gray.Width;
            frame.Height = gray.Height;
            // Stride equals width because a gray pixel takes one byte and rows are packed.
            frame.Stride = gray.Width;
            frame.PixelFormat = PixelFormat.Gray;
            // Metadata is copied only when the file carries it; otherwise the frame keeps its
            // defaults.
            if (image.Metadata != null)
            {
                frame.Metadata.MicronsPerPixel = image.Metadata.MicronsPerPixel;
                frame.Metadata.MicroscopeType = image.Metadata.MicroscopeType;
                frame.Metadata.MicroscopeFullName = image.Metadata.MicroscopeFullName;
                frame.Metadata.FiberCircle = image.Metadata.FiberCircle;
                frame.Metadata.FocusQuality = image.Metadata.FocusQuality;
                frame.Metadata.TimeStamp = image.Metadata.TimeStamp;
            }
            // The magnification is always set from the argument, whatever the file's metadata
            // says.
            frame.Metadata.Magnification = magnification;
            return frame;
        }

        /// <summary>
        /// Each stage runs only if the previous one left result at None, and the frames are
        /// replaced only after a successful grab.
        /// </summary>
        private ErrorCode BuildImagesFromSmartMicroscope()
        {
            Stopwatch stopWatch = new Stopwatch();
            long milliseconds;

            ErrorCode result = ErrorCode.None;

            // Both lookups use the same device, sensor, microscope and fiber keys and differ only
            // in the magnification name.
            lowMagSensitivity = SensitivityUtils.GetSensitivity("USB2",
                                                        Microscope.Sensor,
                                                        MicroscopeUtils.GetFC2ShortName(Microscope.MicroscopeType),
                                                        FiberTypeUtils.GetName(Profile.FiberType),
                                                        MagnificationType.Low.ToString());

            highMagSensitivity = SensitivityUtils.GetSensitivity("USB2",
                                                        Microscope.Sensor,
                                                        MicroscopeUtils.GetFC2ShortName(Microscope.MicroscopeType),
                                                        FiberTypeUtils.GetName(Profile.FiberType),
                                                        MagnificationType.High.ToString());

            // Perform high sensitivity and low sensitivity sensor calibrations
            lowMagMicronsPerPixel = Microscope.GetMicronsPerPixel(MagnificationType.Low, false);
            // Calibration is read before the grab, so the values stamped onto the frames come from
            // before acquisition.
            highMagMicronsPerPixel = Microscope.GetMicronsPerPixel(MagnificationType.High, false);

            MicroscopeFrameData lowMag = null;
            MicroscopeFrameData highMag = null;

            stopWatch.Start();
            if (Microscope is SCFMicroscope)
            {
                // Both frames are returned through ref arguments; either one may come back null
                // even when the call reports success.
                result = ((SCFMicroscope)Microscope).GrabInspectionImages(ref lowMag, ref highMag, Profile);
            }
            stopWatch.Stop();

            milliseconds = stopWatch.ElapsedMilliseconds;
            Console.WriteLine("PreInspectionImage::BuildImagesFromSmartMicroscope::GrabInspectionImages: " + milliseconds.ToString());

 
            if (result == ErrorCode.None)
            {
                LowMagImage = lowMag;
                HighMagImage = highMag;


                // Both missing, low missing and high missing each give their own error code,
                // checked in that order.
                if ((LowMagImage == null) && (HighMagImage == null))
                {
                    result = ErrorCode.Inspection_NoImages;
                }
                else if (LowMagImage == null)
                {
                    result = ErrorCode.Inspection_NoLowMagImage;
                }
                else if (HighMagImage == null)
                {
                    result = ErrorCode.Inspection_NoHighMagImage;
                }

                // The fiber circle is only checked once both frames are known to exist.
                if (result == ErrorCode.None)
                {
                    result = CheckFiberCircles();
                }
            }

            // Restart clears the grab time, so the second log line measures only the property
            // writing.
            stopWatch.Restart();
            if (result == ErrorCode.None)
            {
                // With dynamic microns per pixel the frames keep their own values instead of the
                // calibration values.
                bool dynamicMicrosPerPixel = false;
                if (Microscope.Calibration != null) dynamicMicrosPerPixel = Microscope.Calibration.DynamicMPP;
                WritePropertiesToImage(LowMagImage, lowMagMicronsPerPixel, dynamicMicrosPerPixel, MagnificationType.Low);
                WritePropertiesToImage(HighMagImage, highMagMicronsPerPixel, dynamicMicrosPerPixel, MagnificationType.High);
            }
            stopWatch.Stop();

            milliseconds = stopWatch.ElapsedMilliseconds;
            Console.WriteLine("PreInspectionImage::BuildImagesFromSmartMicroscope::WritePropertiesToImage: " + milliseconds.ToString());

            return result;
        }

        /// <summary>
        /// Returns Inspection_FindHole if either frame lacks a fiber circle; the low frame is
        /// checked first and a null frame is skipped.
        /// </summary>
        private ErrorCode CheckFiberCircles()
        {
            ErrorCode result = ErrorCode.None;

            // cannot go any further if fiber circle(s) weren't found
            if (LowMagImage != null && LowMagImage.Metadata.FiberCircle == null)
            {
                result = ErrorCode.Inspection_FindHole;
                return result;
            }

            if (HighMagImage != null && HighMagImage.Metadata.FiberCircle == null)
            {
                result = ErrorCode.Inspection_FindHole;
            }

            return result;
        }

        /// <summary>
        /// The property bag is written only for COM-backed frames, while the managed metadata below
        /// is written for every frame.
        /// </summary>
        private void WritePropertiesToImage(MicroscopeFrameData image, double micronsPerPixel, bool dynamicMPP, MagnificationType magnification)
        {
            if (image == null) return;

            // A COM frame whose image is not a property bag skips the bag writes but still gets
            // its metadata set.
            if (image is ComMicroscopeFrameData)
            {
                var bag = ((ComMicroscopeFrameData) image).ComImage as FiberLib.IPropertyBag;
                if (bag != null)
                {
                    object writeValue = micronsPerPixel;
                    bag.Write("Microns Per Pixel", ref writeValue);
                    writeValue = "USB2";
                    bag.Write("AcquisitionDevice", ref writeValue);
                    writeValue = MicroscopeUtils.GetFC2ShortName(Microscope.MicroscopeType);
                    bag.Write("Microscope", ref writeValue);
                    writeValue = Microscope.FullName;
                    bag.Write("Camera Name", ref writeValue);
                    writeValue = magnification.ToString();
                    bag.Write("Magnification", ref writeValue);
                    writeValue = FiberTypeUtils.GetName(Profile.FiberType);
                    bag.Write("FiberKind", ref writeValue);
                    writeValue = Microscope.Sensor;
                    bag.Write("Sensor", ref writeValue);
                    writeValue = Profile.Name;
                    bag.Write("ProfileName", ref writeValue);
                }
            }
            

            // When dynamicMPP is true, the microns per pixel already in the frame's metadata is
            // left as it is.
            if (dynamicMPP == false)
            {
                image.Metadata.MicronsPerPixel = micronsPerPixel;
            }

            image.Metadata.Magnification = magnification;

            image.Metadata.MicroscopeSensor = Microscope.Sensor;
            image.Metadata.MicroscopeType = Microscope.MicroscopeType;
            image.Metadata.MicroscopeFullName = Microscope.FullName;



            // Picks the summed-image count from the sensitivity matching this frame's
            // magnification.
            image.Metadata.NumImagesSummed = (magnification == MagnificationType.High) ? highMagSensitivity.NumberToAdd : lowMagSensitivity.NumberToAdd;
            // Local time of stamping, not of acquisition; it replaces any earlier timestamp.
            image.Metadata.TimeStamp = DateTime.Now;


        }
    }
}
