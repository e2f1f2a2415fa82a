/*
 * Builds the ReportData for a multi-fiber connector test. It fills header, user, device, profile
 * and comment strings, a company logo, per-fiber images with focus and failure details, the
 * connector grid state and an optional stitched connector image. Header and profile values come
 * from the first fiber that is an IFiberInspection. Per-fiber keys such as focus_i, details_i and
 * Image_i use the fiber's position. HTML output puts fiber images into FiberImages, and other
 * formats put the overlay image into Images. Placeholders for the report name, xmlDataIsland and
 * JSONData are left for the caller to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Reporting {
    public class MPOReportDataGenerator : ReportDataGeneratorBase {
        public override ReportData Generate(IEndfaceMeasurement measurement, IUserInfo userInfo, ISCFDeviceInfo deviceInfo, ReportOptions options) {
            // A cache directory, when given, is passed on to the fiber image collection.
            ReportData reportData = options.ImageDataCacheDir == null ? new ReportData() : new ReportData(options.ImageDataCacheDir);
            // you always have to set this
            reportData.ReportType = ReportType.MPO;
            // The cast throws if the measurement is not a connector test.
            IConnectorTest connTest = (IConnectorTest) measurement;
            // This one result supplies the timestamp, GPS, optical setting, comments and profile
            // for the whole report. Keys are added with Add, so each key may be written only once.
            CombinedInspectionResult firstResult = GetFirstResult(connTest);
            InspectionProfile profile = null;
            // Low magnification is preferred, then high. profile is dereferenced later for zone
            // count and criteria, so one of the two results must be present.
            if (firstResult.LowMagResult != null) {
                profile = firstResult.LowMagResult.Profile;
            } else if (firstResult.HighMagResult != null) {
                profile = firstResult.HighMagResult.Profile;
            }
            // FixVariableFields replaces the timestamp, GPS and focus values with constants, so
            // the output does not depend on when or where it was made.
            bool fixVariableFields = options.AuxInfo.GetBool(("FixVariableFields"));
            reportData.Strings.Add("fcpro_ver_value", FCProEnvironment.AppVersion.ToString(4));
            // Report Name is filled in by caller
            reportData.Strings.Add("report_name_value", "");
            // The timestamp is formatted in the report culture. Either fixed-value option replaces
            // it, and FixVariableFields takes precedence.
            string timeStampValue = firstResult.InspectionTimeStamp.ToString(options.Culture);
            if (fixVariableFields) {
                timeStampValue = "1/1/2020 12:00:00 AM";
            } else if (FCProEnvironment.GetBool("Reports.NewEngine.FixTimestamp")) {
                timeStampValue = DateTime.Parse("1/15/2022 12:30:15 PM", System.Globalization.CultureInfo.InvariantCulture).ToString(options.Culture);
            }
            reportData.Strings.Add("timestamp_value", timeStampValue);
            reportData.Strings.Add("company_name_value", userInfo.Company);
            reportData.Strings.Add("customer_value", userInfo.Customer);
            reportData.Strings.Add("location_value", userInfo.Location);
            reportData.Strings.Add("operator_value", userInfo.Operator);
            reportData.Strings.Add("operator_id_value", userInfo.OperatorID);
            reportData.Images.Add("company_logo", GetCompanyLogo(userInfo.CompanyLogo));

            // A GPS value in the report options overrides the one stored with the result. The
            // field is omitted when it is blank, equal to NA,NA,NA, or when fields are fixed.
            string gpsLocation = "";
            if (firstResult.AuxInfoPersistent.HasProperty("GPSData")) {
                gpsLocation = firstResult.AuxInfoPersistent.GetString("GPSData");
            }
            if (options.AuxInfo.HasProperty("GPSData")) {
                gpsLocation = options.AuxInfo.GetString("GPSData");
            }
            if (!MiscUtils.IsNullOrWhiteSpace(gpsLocation) && (gpsLocation != "NA,NA,NA") && !fixVariableFields) {
                reportData.Strings.Add("gps_location_value", gpsLocation);
            }

            // Both custom field slots always exist with empty defaults. Only the first two names
            // from the user info are used.
            reportData.Strings.Add("custom_field1_name", "");
            reportData.Strings.Add("custom_field1_value", "");
            reportData.Strings.Add("custom_field2_name", "");
            reportData.Strings.Add("custom_field2_value", "");
            var customFieldNames = userInfo.GetCustomFieldNames().ToArray();
            if (customFieldNames.Length > 0) {
                reportData.Strings["custom_field1_name"] = customFieldNames[0];
                reportData.Strings["custom_field1_value"] = userInfo.GetCustomFieldValue(customFieldNames[0]);
            }
            if (customFieldNames.Length > 1) {
                reportData.Strings["custom_field2_name"] = customFieldNames[1];
                reportData.Strings["custom_field2_value"] = userInfo.GetCustomFieldValue(customFieldNames[1]);
            }
            reportData.Strings.Add("model_value", deviceInfo.Model);
            reportData.Strings.Add("serial_no_value", deviceInfo.SerialNumber);
            reportData.Strings.Add("firmware_ver_value", deviceInfo.FirmwareVersion.ToString());
            reportData.Strings.Add("job_id_value", userInfo.JobID);
            reportData.Strings.Add("cable_id_value", userInfo.CableID);
            reportData.Strings.Add("connector_id_value", userInfo.ConnectorID);
            reportData.Strings.Add("fiber_type_value", profile != null ? profile.FiberType.ToString() : "");
            reportData.Strings.Add("profile_name_value", profile != null ? profile.Name : "");
            reportData.Strings.Add("connector_type_value", connTest.ConnectorDefinition.Name);
            string opticalSetting = "";
            if (firstResult.AuxInfoPersistent.HasProperty("OpticalSetting")) {
                opticalSetting = firstResult.AuxInfoPersistent.GetString("OpticalSetting");
            }
            reportData.Strings.Add("optical_setting_value", opticalSetting);

            // Job comments and result comments are joined by CRLF, and blank ones are skipped.
            List<string> commentsStrings = new List<string>();
            if (!userInfo.JobComments.IsNullOrWhiteSpace()) {
                commentsStrings.Add(userInfo.JobComments);
            }
            if (!firstResult.Comments.IsNullOrWhiteSpace()) {
                commentsStrings.Add(firstResult.Comments);
            }
            reportData.Strings.Add("comments_value", string.Join("\r\n", commentsStrings));
            reportData.Strings.Add("connector_name", connTest.ConnectorID ?? "");
            reportData.PassFailResult = measurement.PassFailResult;
            // PassFailResult must have a value here, because .Value on a null nullable throws.
            string passFail = measurement.PassFailResult.Value ? "PASS".Localize() : "FAIL".Localize();
            reportData.Strings.Add("passfail", passFail);
            reportData.ZoneCount = profile.Criteria.Zones.Count;
            reportData.IsAdvancedProfile = ReportUtils.IsProfileAdvanced(profile);
            PopulateInspectionCriteria(reportData.Strings, profile, reportData.IsAdvancedProfile);
            // place holder for stitched image
            reportData.Images.Add("stitched_image", null);
            // A JPGQuality of 0 means no JPEG re-encoding. A positive value re-encodes the overlay
            // unless transparent overlays are on, and also re-encodes the main image for HTML.
            int jpgQuality = 0;
            if (options.AuxInfo.HasProperty("JPGQuality")) {
                jpgQuality = options.AuxInfo.GetInt32("JPGQuality");
            }
            bool transparentOverlayImage = options.AuxInfo.GetBool("TransparentOverlayImage");
            for (int i = 0; i < connTest.FiberCount; i++) {
                IFiberInspection fiber = connTest.GetFiber(i) as IFiberInspection;
                if (fiber != null) {
                    CombinedInspectionResult inspResult = fiber.Inspection;
                    // The high magnification image is preferred. Otherwise LowMagResult must be
                    // set.
                    FCProImage fiberImage = inspResult.HighMagResult != null ? inspResult.HighMagResult.Image : inspResult.LowMagResult.Image;
                    FiberImageData imgData = GetFiberImageData(fiberImage, options);
                    if (jpgQuality > 0 && !transparentOverlayImage) {
                        imgData.OverlayImage = ConvertToJpg(imgData.OverlayImage, jpgQuality);
                    }
                    if (options.Format == ReportFormat.HTML) {
                        if (jpgQuality > 0) {
                            imgData.Image = ConvertToJpg(imgData.Image, jpgQuality);
                        }
                        reportData.FiberImages.Add(imgData);
                    } else {
                        // Non-HTML formats store the flattened overlay as a 256 by 256 image,
                        // keyed by fiber index.
                        reportData.Images.Add("Image_" + i, new ImageInfo(imgData.OverlayImage, 256f, 256f));
                    }
                    // Focus quality becomes a percentage rounded half away from zero. For example,
                    // 0.875 gives 88.
                    string focus = Math.Round(fiberImage.Metadata.FocusQuality * 100.0, MidpointRounding.AwayFromZero).ToString();
                    if (fixVariableFields) {
                        focus = 88.ToString();
                    }
                    reportData.Strings.Add("focus_" + i, focus);
                    EvaluationResult evalResult = GetEvaluationResult(inspResult);
                    string details = GetAnalysisDetails(evalResult, profile);
                    reportData.Strings.Add("details_" + i, details);
                } else {
                        reportData.FiberImages.Add(FiberImageData.Empty);
                    }
            }
            // Square matches the 480 by 480 crop made in GetFiberImageData.
            reportData.FiberImages.AspectRatio = ImageAspectRatio.Square;
            reportData.ConnectorResults = connTest.FiberStates.ToArray();
            reportData.ConnectorColCount = connTest.ConnectorDefinition.ColumnCount;
            reportData.ConnectorRowCount = connTest.ConnectorDefinition.RowCount;
            
            // Rendered 720 pixels wide times StitchedImageScale (default 2), with height from the
            // native aspect, and shown 540 wide. For example, a 2000x1000 image at scale 2 renders
            // at 1440x720 and is shown at 540x270.
            if (connTest.ConnectorImage != null && !options.AuxInfo.GetBool("HideStitchedImage")) {
                Image nativeStitchedImage = connTest.ConnectorImage.Image;
                float aspectRatio = (float) nativeStitchedImage.Width / (float) nativeStitchedImage.Height;
                int scaleFactor = 2;
                if (options.AuxInfo.HasProperty("StitchedImageScale")) {
                    scaleFactor = options.AuxInfo.GetInt32("StitchedImageScale");
                }
                int imgWidth = 720 * scaleFactor;
                int imgHeight = (int) Math.Round(imgWidth / aspectRatio);
                float imgHtmlWidth = 540f;
                float imgHtmlHeight = imgHtmlWidth / aspectRatio;
                byte[] stitchedImageBytes = GetImageBytes(nativeStitchedImage, imgWidth, imgHeight);
                // The JPEG quality defaults to JPGQuality but can be set separately. A value of 0
                // keeps the bytes from GetImageBytes.
                int stitchedJPGQuality = jpgQuality;
                if (options.AuxInfo.HasProperty("StitchedImageJPGQuality")) {
                    stitchedJPGQuality = options.AuxInfo.GetInt32("StitchedImageJPGQuality");
                }
                if (stitchedJPGQuality > 0) {
                    stitchedImageBytes = ConvertToJpg(stitchedImageBytes, stitchedJPGQuality);
                }
                reportData.Images["stitched_image"] = new ImageInfo(stitchedImageBytes, imgHtmlWidth, imgHtmlHeight);
            }

            // JSONData is replaced by the engine. HtmlPostProcessor skips the JSON block when it
            // is blank.
            reportData.Strings.Add("xmlDataIsland", "");
            reportData.Strings.Add("JSONData", "");
            return reportData;
        }

        /// <summary>
        /// Returns the inspection of the lowest-indexed fiber that is an IFiberInspection, or null
        /// when there is none.
        /// </summary>
        protected static CombinedInspectionResult GetFirstResult(IConnectorTest connTest) {
            CombinedInspectionResult firstResult = null;
            for (int i = 0; i < connTest.FiberCount; i++) {
                IFiberInspection fiber = connTest.GetFiber(i) as IFiberInspection;
                if (fiber != null) {
                    firstResult = fiber.Inspection;
                    break;
                }
            }
            return firstResult;
        }

        /// <summary>
        /// Crops the native image and its overlay to the same 480x480 region, starting 80 rows
        /// down. It then encodes the plain image, a 341x341 flattened overlay and compressed
        /// overlay data.
        /// </summary>
        protected override FiberImageData GetFiberImageData(FCProImage image, ReportOptions options) {
            FiberImageData imgData = new FiberImageData();
            // first crop image to get rid of blank part at top and bottom of native image
            FCProImage croppedImage = new FCProImage {
                    Image = GraphicsEngine.Current.Crop(image.Image, 0, 80, 480, 480),
                    Overlay = GraphicsEngine.Current.Crop(image.Overlay, 0, 80, 480, 480)
            };
            // The plain image is encoded before the transparent-overlay swap below, so it always
            // keeps the real picture.
            imgData.Image = GetImageBytes(croppedImage.Image);
            if (options.AuxInfo.GetBool("TransparentOverlayImage")) {
                croppedImage.Image = new Image32BitColor(480, 480);
            }
            imgData.OverlayImage = GetFlattenedImageBytes(croppedImage, 341, 341);
            imgData.OverlayData = GetOverlayData(croppedImage);
            // MPO has no scratch view; an empty array encodes to an empty base64 string.
            imgData.ScratchViewImage = new byte[] {};
            imgData.AspectRatio = ImageAspectRatio.Square;
            return imgData;
        }
    }
}
