/*
 * Converts an imported image package into a combined inspection result. The package's test XML is
 * loaded first, with a line-based repair pass if the first parse fails. User info, raw low- and
 * high-magnification results, the evaluation and a profile are then read from that XML, and
 * images, focus values, metadata, linked OPM readings and an error code are attached.
 * BuildInspectionResult creates each single result through CreateSingleInspectionResult before any
 * overlay is drawn, because each overlay call takes both results. Any exception during the build
 * is logged, and the method returns false with both outputs set to null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using log4net;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Inspection
{
    public class SCFInspectionConverter
    {
        /// <summary>
        /// Shared by XMLSupport and the converter; both the failed XML repair and a failed
        /// conversion are logged here.
        /// </summary>
        internal static ILog Logger = LogManager.GetLogger("MicroscopeBase");

        public class XMLSupport
        {
            /// <summary>
            /// Repairs the text of a fixed set of free-text elements line by line, so a parse
            /// failure caused by stray characters in those values can be retried.
            /// </summary>
            private static string FixXMLErrors(string xmlData)
            {
                var elementsToFix = new List<string>
                {
                    "<Company>",
                    "<Address>",
                    "<Customer>",
                    "<Location>",
                    "<JobID>",
                    "<Operator>",
                    "<OperatorID>",
                    "<CableID>",
                    "<Connector>",
                    "<FiberID>",
                    "<JobComments>",
                    "<ProfileName>",
                };

                // Lines are split on '\n' only; a trailing '\r' on each line is removed later by
                // Trim.
                var splittedXML = new List<string>(xmlData.Split('\n'));

                var sb = new System.Text.StringBuilder();
                foreach (var splittedItem in splittedXML)
                {
                    var item = string.Empty;
                    // Every listed tag is checked against the same line, so a line that holds
                    // several of these elements gets each of them rebuilt and concatenated into
                    // item.
                    foreach (var elementToFix in elementsToFix)
                    {
                        if (splittedItem.Contains(elementToFix))
                        {
                            var closeTag = elementToFix.Replace("<", "</");

                            // Only the first open tag and the first close tag are used. For
                            // "<JobID>A<B</JobID>", start is 7 and end is 10, so val is "A<B".
                            // When the close tag is missing, IndexOf returns -1 and end - start is
                            // negative. An empty value gives 0. Neither case adds anything to
                            // item.
                            var start = splittedItem.IndexOf(elementToFix) + elementToFix.Length;
                            var end = splittedItem.IndexOf(closeTag);
                            if (end - start > 0)
                            {
                                var val = splittedItem.Substring(start, end - start);
                                val = MiscUtils.RemoveInvalidXmlChars(val);


                                // SecurityElement.Escape turns &, <, >, " and ' into entities. For
                                // example "A&B" is stored as "A&amp;B", so stray markup characters
                                // in user-entered text no longer break parsing.
                                item += string.Format("{0}{1}{2}", elementToFix, System.Security.SecurityElement.Escape(val), closeTag);
                            }
                        }
                    }

                    // When at least one element was rebuilt, only the rebuilt elements are kept
                    // and any other text on the line is dropped. Otherwise the original line is
                    // kept, trimmed.
                    sb.AppendLine((item.Length > 0) ? item.Trim() : splittedItem.Trim());
                }

                return sb.ToString();
            }

            /// <summary>
            /// Returns true if the raw text or the repaired text loads into doc. Only an
            /// XmlException from the first load triggers the repair pass; any other exception from
            /// the first load propagates to the caller. Returns false, after logging, only when the
            /// repaired text also fails to load.
            /// </summary>
            public static bool SafeXmlLoad(XmlDocument doc, string xmlData)
            {
                try
                {
                    doc.LoadXml(xmlData);
                }
                catch (XmlException)
                {
                    try
                    {
                        doc.LoadXml(FixXMLErrors(xmlData));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unable to fix XML Errors", ex);
                        return false;
                    }
                }

                return true;
            }
        };

        /// <summary>
        /// Delegates to the full overload with double.MinValue and FocusRegion.NONE as the focus
        /// fallbacks. These are used only when the package has no metadata.
        /// </summary>
        public static bool BuildInspectionResult(ImportedImagePackage package, out UserInfo userInfo, out CombinedInspectionResult combinedResult, DateTime correctedTimestamp)
        {
            return BuildInspectionResult(package, out userInfo, out combinedResult, correctedTimestamp, double.MinValue, FocusRegion.NONE);
        }

        /// <summary>
        /// Returns true only when the test XML exists, loads, and the whole build finishes without
        /// an exception. In every other case both out parameters are null. focusVal and focusReg
        /// are used only when package.Metadata is null. label is used only when the XML has no
        /// Label node. curProfile, when passed, is used as-is for the core saturation check.
        /// </summary>
        public static bool BuildInspectionResult(ImportedImagePackage package, out UserInfo userInfo, out CombinedInspectionResult combinedResult, DateTime correctedTimestamp, double focusVal, FocusRegion focusReg, string label = null, InspectionProfile curProfile = null)
        {
            var ret = false;

            try
            {
                // The out parameters are assigned first, so the early-false path and the catch
                // block both leave them null.
                userInfo = null;
                combinedResult = null;

                var doc = new XmlDocument();

                if (package.TestResultXML != null && XMLSupport.SafeXmlLoad(doc, package.TestResultXML))
                {
                    userInfo = new UserInfo(doc);

                    combinedResult = null;

                    var lowMagImage = package.LowMagImage;
                    var highMagImage = package.HighMagImage;
                    var lowMagFeatures = package.LowMagFeatures;
                    var highMagFeatures = package.HighMagFeatures;

                    // A feature map whose size differs from its image is discarded, so features
                    // are never paired with an image of a different size.
                    if (highMagImage != null && highMagFeatures != null)
                    {
                        if (highMagFeatures.Width != highMagImage.Width ||
                            highMagImage.Height != highMagFeatures.Height)
                        {
                            highMagFeatures = null;
                        }
                    }
                    if (lowMagImage != null && lowMagFeatures != null)
                    {
                        if (lowMagFeatures.Width != lowMagImage.Width ||
                            lowMagImage.Height != lowMagFeatures.Height)
                        {
                            lowMagFeatures = null;
                        }
                    }

                    var lowMagResult = new RawInspectionResult(doc, MagnificationType.Low, lowMagFeatures);

                    // When low-magnification features are present, the high-magnification result
                    // is built with no features.
                    if (lowMagFeatures != null) highMagFeatures = null;

                    var highMagResult = new RawInspectionResult(doc, MagnificationType.Low, highMagFeatures);
                    // Every feature label from both raw results is decremented by one.
                    foreach (var f in lowMagResult.Features)
                        f.Label--;
                    foreach (var f in highMagResult.Features)
                        f.Label--;

                    if (lowMagResult != null && highMagResult != null)
                    {
                        var combinedEvaluation = new EvaluationResult(doc);

                        // A profile is built from the XML only when the caller passed none. Its
                        // name and fiber type are set only when a ProfileName node exists.
                        if (curProfile == null)
                        {
                            curProfile = new InspectionProfile(combinedEvaluation, doc);
                            var profileName = doc.SelectSingleNode("/InspectionSummary/ProfileName");
                            if (profileName != null)
                            {
                                curProfile.Name = profileName.InnerText;
                                var fiberType = doc.SelectSingleNode("/InspectionSummary/FiberKind");
                                if (fiberType != null)
                                {
                                    var test = fiberType.InnerText;
                                    // A FiberKind node that is blank or whitespace is read as
                                    // "RIBBON".
                                    if (String.IsNullOrWhiteSpace(test))
                                        test = "RIBBON";
                                    // The parse ignores case, and an unknown name throws. That
                                    // exception is caught below and the method returns false.
                                    curProfile.FiberType = (FiberType) Enum.Parse(typeof (FiberType), test, true);
                                }
                            }

                            // Only a profile built here takes its maximum core saturation from the
                            // low-magnification result. A caller's profile keeps its own limit.
                            if (curProfile.Criteria != null)
                            {
                                curProfile.Criteria.MaxCoreSaturationPercent = lowMagResult.MaxCoreSaturationPercent;
                            }
                        }

                        if (curProfile.Criteria != null)
                        {
                            // The comparison is strict: a saturation equal to the limit fails.
                            combinedEvaluation.PassesCoreSaturation = (lowMagResult.CoreSaturationPercent < curProfile.Criteria.MaxCoreSaturationPercent);
                        }

                        combinedResult = new CombinedInspectionResult();

                        // In this edition, the fiber ID from the user info is stored persistently
                        // as the tray slot, together with an import marker.
                        if (FCProEnvironment.IsATTEdition)
                        {
                            combinedResult.AuxInfoPersistent.Set("TraySlot", userInfo.FiberIDNameField.Value);
                            combinedResult.AuxInfoPersistent.Set("OLP82IMPORT-ATT", true);
                        }

                        // Timestamp priority: a corrected timestamp other than DateTime.MinValue
                        // wins over the metadata time, and the metadata time wins over the current
                        // time.
                        var ts = DateTime.Now;
                        if (package.Metadata != null) ts = package.Metadata.TimeStamp;
                        if (correctedTimestamp != DateTime.MinValue) ts = correctedTimestamp;
                        combinedResult.InspectionTimeStamp = ts;

                        double fval = 0;
                        var fregion = FocusRegion.NONE;
                        // Focus quality and region come from the package metadata when it exists,
                        // and otherwise from the caller's arguments.
                        if (package.Metadata != null)
                        {
                            if (package.Metadata.DisplayName != null)
                                combinedResult.FiberName = package.Metadata.DisplayName;
                            combinedResult.InspectionTimeStamp = ts;
                            fval = package.Metadata.FocusValue;
                            fregion = (FocusRegion) package.Metadata.FocusRegion;
                            combinedResult.AuxInfoPersistent.Set("OpticalSetting", package.Metadata.OpticalSetting);
                        }
                        else
                        {
                            fval = focusVal;
                            fregion = focusReg;
                        }

                        // The same EvaluationResult instance is shared by the combined result and
                        // by each single result that exists.
                        if (lowMagImage != null)
                        {
                            combinedResult.LowMagResult = CreateSingleInspectionResult(lowMagImage, lowMagResult, curProfile);
                            combinedResult.CombinedEvaluation = combinedEvaluation;
                            combinedResult.LowMagResult.Evaluation = combinedEvaluation;
                        }
                        if (highMagImage != null)
                        {
                            combinedResult.HighMagResult = CreateSingleInspectionResult(highMagImage, highMagResult, curProfile);
                            // The image's fiber centre is divided by 10 to give the glass centre
                            // in pixels.
                            combinedResult.HighMagResult.RawResult.XGlassCenterPix = highMagImage.FiberCenterX/10.0;
                            combinedResult.HighMagResult.RawResult.YGlassCenterPix = highMagImage.FiberCenterY/10.0;

                            var hightMagXGlass = combinedResult.HighMagResult.RawResult.XGlassCenterPix;
                            var hightMagYGlass = combinedResult.HighMagResult.RawResult.YGlassCenterPix;
                            // HoleDiameter is divided by 2, then by the image's microns per pixel,
                            // to give the radius in pixels. For example, a diameter of 125 with
                            // NMPerPixel 500 (0.5 µm per pixel) gives 62.5 / 0.5 = 125 pixels.
                            var highmagRadiusPixels = combinedResult.HighMagResult.RawResult.HoleDiameter / 2.0 / (highMagImage.NMPerPixel / 1000.0);
                            combinedResult.HighMagResult.Image.Metadata.FiberCircle = new FiberCircle(hightMagXGlass, hightMagYGlass, highmagRadiusPixels);

                            //if we got endface in the high mag result, we should RETRANSLATE its value to account for different glass centers.
                            if (combinedResult.HighMagResult.RawResult.EndfaceCenterX != null && lowMagImage != null)
                            {
                                // This reads lowMagImage, so the endface centre is only
                                // retranslated when the low magnification image exists.
                                double highMagRatio = lowMagImage.NMPerPixel / 1000.0;
                                double lowMagRatio = highMagImage.NMPerPixel / 1000.0;

                                // The endface offset is kept while the glass centre is swapped.
                                // Example with low-magnification NMPerPixel 1000 and
                                // high-magnification NMPerPixel 500: a low glass X of 200 pixels
                                // becomes 200. An endface X of 210 gives xTranslate 10. A high
                                // glass X of 300 pixels becomes 150, so newX is 160. Y is handled
                                // the same way.
                                var lowMagXGlass = lowMagResult.XGlassCenterPix * highMagRatio;
                                var xTranslate = combinedResult.HighMagResult.RawResult.EndfaceCenterX.Value - lowMagXGlass;
                                
                                var highMagXGlass2 = hightMagXGlass * lowMagRatio;
                                var newX = highMagXGlass2 + xTranslate;
                                
                                var lowMagYGlass = lowMagResult.YGlassCenterPix * highMagRatio;
                                var yTranslate = combinedResult.HighMagResult.RawResult.EndfaceCenterY.Value - lowMagYGlass;
                                
                                var highMagYGlass2 = hightMagYGlass * lowMagRatio;
                                var newY = highMagYGlass2 + yTranslate;

                                combinedResult.HighMagResult.RawResult.EndfaceCenterX = newX;
                                combinedResult.HighMagResult.RawResult.EndfaceCenterY = newY;
                            }

                            combinedResult.CombinedEvaluation = combinedEvaluation;
                            combinedResult.HighMagResult.Evaluation = combinedEvaluation;
                        }
                        // Overlays are built only after both results are assigned, because each
                        // image's overlay call receives the other result, which may be null.
                        if (combinedResult.LowMagResult != null)
                        {
                            combinedResult.LowMagResult.Image.BuildOverlays(combinedResult.LowMagResult, combinedResult.HighMagResult);
                            combinedResult.LowMagResult.Image.Metadata.FocusQuality = fval;
                            combinedResult.LowMagResult.Image.Metadata.FocusRegion = fregion;
                        }
                        if (combinedResult.HighMagResult != null)
                        {
                            combinedResult.HighMagResult.Image.BuildOverlays(combinedResult.HighMagResult, combinedResult.LowMagResult);
                            combinedResult.HighMagResult.Image.Metadata.FocusQuality = fval;
                            combinedResult.HighMagResult.Image.Metadata.FocusRegion = fregion;
                        }
                        // Readings are appended to combinedResult.LinkedOPMReadings one by one, in
                        // record order.
                        if (package.LinkedOPMData != null)
                        {
                            foreach (var rec in package.LinkedOPMData.Records)
                                combinedResult.LinkedOPMReadings.Add(rec);
                        }

                        var projName = doc.SelectSingleNode("/InspectionSummary/ProjectName");
                        if (projName != null)
                        {
                            combinedResult.AuxInfo.Set("ProjectName", (object)projName.InnerText);
                        }
                        // A Label node in the XML takes priority over the label argument. A null
                        // or empty argument sets nothing.
                        var serialNode = doc.SelectSingleNode("/InspectionSummary/Label");
                        if (serialNode != null)
                        {
                            combinedResult.AuxInfoPersistent.Set("MicroscopeSerialNo", (object)serialNode.InnerText);
                        }
                        else if (!string.IsNullOrEmpty(label))
                        {
                            combinedResult.AuxInfoPersistent.Set("MicroscopeSerialNo", (object)label);
                        }

                        // AccessDenied and AccessToken both map to the same inspection code, and
                        // any unlisted value is reported as an unknown error.
                        switch (package.TestErrorCode)
                        {
                            case TestErrorCode.UserCanceled:
                                combinedResult.InspectionCode = ErrorCode.Inspection_UserCanceled;
                                break;
                            case TestErrorCode.YAxisAlignment:
                                combinedResult.InspectionCode = ErrorCode.Inspection_YAxisAlignment;
                                break;
                            case TestErrorCode.UnknownError:
                                combinedResult.InspectionCode = ErrorCode.Inspection_UnknownError;
                                break;
                            case TestErrorCode.HighMagFocusTooLow:
                                combinedResult.InspectionCode = ErrorCode.Inspection_HighMagFocusTooLow;
                                break;
                            case TestErrorCode.LowMagCentration:
                                combinedResult.InspectionCode = ErrorCode.Inspection_LowMagCentration;
                                break;
                            case TestErrorCode.AccessDenied:
                            case TestErrorCode.AccessToken:
                                combinedResult.InspectionCode = ErrorCode.Inspection_AccessDenied;
                                break;
                            case TestErrorCode.FindHole:
                                combinedResult.InspectionCode = ErrorCode.Inspection_FindHole;
                                break;
                            case TestErrorCode.ImageFail:
                                combinedResult.InspectionCode = ErrorCode.Inspection_ImageFail;
                                break;
                            case TestErrorCode.NoError:
                                combinedResult.InspectionCode = ErrorCode.None;
                                break;
                            default:
                                combinedResult.InspectionCode = ErrorCode.Inspection_UnknownError;
                                break;
                        }

                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The log names the package by its display name when metadata exists, and
                // otherwise by "<no-name>".
                var fileName = "<no-name>";
                if (package.Metadata != null)
                {
                    fileName = package.Metadata.DisplayName;
                }

                Logger.Error(
                    string.Format("An unknown error occured while converting image package named \"{0}\" to inspection result.",
                        fileName), ex);
                ret = false;
                userInfo = null;
                combinedResult = null;
            }

            return ret;
        }

        /// <summary>
        /// A null image gives an empty result with no image, raw result or profile. Otherwise the
        /// image's nanometres per pixel are converted to microns, for example 500 becomes 0.5, and
        /// the microscope type is always set to FBPi.
        /// </summary>
        private static SingleInspectionResult CreateSingleInspectionResult(VideoImage image, RawInspectionResult rawResult, InspectionProfile curProfile)
        {
            var result = new SingleInspectionResult();
            if (image != null)
            {
                result.Image = new FCProImage(SCFMicroscope.CreateBitmap(image));
                result.Image.Metadata.MicronsPerPixel = image.NMPerPixel/1000.0;
                result.Image.Metadata.MicroscopeType = MicroscopeType.FBPi;
                result.RawResult = rawResult;
                result.Profile = curProfile;
            }

            return result;
        }
    }
}
