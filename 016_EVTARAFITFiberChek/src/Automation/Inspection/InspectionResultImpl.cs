/*
 * Wraps a combined inspection result for automation clients, fixing a pass/fail/edit verdict when
 * it is constructed. Gives access to the underlying result, serializes its details as XML (with
 * user info from an optional store or from the caller), and saves a low- or high-magnification
 * image, or the high-magnification scratch view, to a file or a stream.
 */
using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Graphix;
using System.IO;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Application;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    public class InspectionResultImpl : MarshalByRefObject, IInspectionResult
    {
        private CombinedInspectionResult _inspectionResult;

        private IUserInfoStore _userInfoStore;

        public InspectionResultImpl(CombinedInspectionResult source)
            : this(source, null)
        {
        }

        /// <summary>
        /// The verdict is computed once: any InspectionCode other than ErrorCode.None gives Fail
        /// even if the evaluation passes; otherwise PassesAll gives Pass and anything else gives
        /// Edit.
        /// </summary>
        public InspectionResultImpl(CombinedInspectionResult source, IUserInfoStore userInfoStore)
        {
            _inspectionResult = source;
            _userInfoStore = userInfoStore;
            
            if (_inspectionResult.InspectionCode != ErrorCode.None)
            {
                TestResult = TestResult.Fail;
            }
            else if (_inspectionResult.CombinedEvaluation.PassesAll)
            {
                TestResult = TestResult.Pass;
            }
            else
            {
                TestResult = TestResult.Edit;
            }
        }

        public CombinedInspectionResult Source { get { return _inspectionResult; } }

        public TestResult TestResult { get; private set; }

        /// <summary>
        /// With a user info store, the call goes through the overload and records a second API
        /// call; without one, the result is serialized with null user info.
        /// </summary>
        public string GetDetailsXml()
        {
            AutomationUstats.RecordAPICall();

            if (_userInfoStore != null)
                return GetDetailsXml(_userInfoStore.GetUserInfo());
            else
                return Source.SerializeAsFC2XML(null);
        }

        public string GetDetailsXml(IUserInfo userInfo)
        {
            AutomationUstats.RecordAPICall("IUserInfo");

            return Source.SerializeAsFC2XML((Database.IUserInfo)userInfo);
        }

        /// <summary>
        /// The image is chosen first, so a missing image throws before the path is changed or the
        /// call is recorded. A path without an extension gets ".png" (for example "scan" becomes
        /// "scan.png"), and the save format is chosen from the final path.
        /// </summary>
        public void SaveImage(string filePath, Magnification magnification, bool scratchView, bool includeOverlays, int width, int height)
        {
            FCProImage imageToSave = GetImageToSave(magnification, scratchView);

            if (!Path.HasExtension(filePath))
                filePath += ".png";
            string fileExt = "NA"; // NA for Not available
            // If GetExtension throws, the recorded extension stays "NA"; that failure affects only
            // what is recorded.
            try
            {
                fileExt = Path.GetExtension(filePath).TrimStart('.');
            }
            catch { }
            AutomationUstats.RecordAPICall("File", fileExt, magnification, scratchView,
                                            includeOverlays, width, height);
            
            var imgFormat = ImageFileDialogParams.GetImageFormat(filePath);
            imageToSave.Save(filePath, imgFormat, width, height, includeOverlays);
        }

        public void SaveImage(Stream stream, ImageFormat format, Magnification magnification, bool scratchView, bool includeOverlays, int width, int height)
        {
            AutomationUstats.RecordAPICall("Stream", format, magnification, scratchView,
                                            includeOverlays, width, height);
            FCProImage imageToSave = GetImageToSave(magnification, scratchView);
            // Converts the automation ImageFormat to the Graphix ImageFormat by member name, so a
            // value without a same-named Graphix member makes Enum.Parse throw.
            var imgFormat = (global::EVTARA.FIT.FiberChek.Graphix.ImageFormat)Enum.Parse(typeof(global::EVTARA.FIT.FiberChek.Graphix.ImageFormat), format.ToString());
            imageToSave.Save(stream, imgFormat, width, height, includeOverlays);
        }

        /// <summary>
        /// Low with scratchView throws at once, because only high magnification has a scratch view.
        /// A missing result, or a magnification value matched by neither case, leaves imageToSave
        /// null and ends in the ArgumentException below.
        /// </summary>
        private FCProImage GetImageToSave(Magnification magnification, bool scratchView)
		{
            FCProImage imageToSave = null;
            switch (magnification)
            {
                case Magnification.Low:
                    if (scratchView)
                        throw new ArgumentException(@"The inspection result does not have a Low Magnification ScratchView image.");
                    if (Source.LowMagResult != null)
                    {
                        imageToSave = Source.LowMagResult.Image;
                    }
                    break;
                case Magnification.High:
                    if (Source.HighMagResult != null)
                    {
                        if (scratchView)
                        {
                            imageToSave = Source.HighMagScratchView;
                        }
                        else
                        {
                            imageToSave = Source.HighMagResult.Image;
                        }
                    }
                    break;
            }

            if (imageToSave == null)
            {
                string msg;
                if (scratchView)
                    msg = @"The inspection result does not have a High Magnification ScratchView.";
                else
                    msg = @"The inspection result does not have an image with the specified magnification: " + magnification.ToString();
                throw new ArgumentException(msg);
            }
            return imageToSave;
		}
    }
}
