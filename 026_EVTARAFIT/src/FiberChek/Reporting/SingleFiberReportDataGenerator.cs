/*
 * Builds the ReportData for one fiber inspection. This holds placeholder strings keyed by names
 * the Word template uses, image entries, and the counts and flags the doc generator reads to shape
 * tables: zone count, advanced profile, OPM reading count and scratch-view presence. The profile
 * comes from the low-magnification result, falling back to the high one. Image handling depends on
 * the output format. For HTML, fiber image bytes go into FiberImages and the template images keep
 * only their size. JPEG conversion is controlled by JPGQuality and TransparentOverlayImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;

namespace EVTARA.FIT.FiberChek.Reporting
{
    public class SingleFiberReportDataGenerator : ReportDataGeneratorBase
    {
        public override ReportData Generate(Measurement.IEndfaceMeasurement measurement, Database.IUserInfo userInfo,
                                            EVTARA.FIT.SmartClassFiber.ISCFDeviceInfo deviceInfo, ReportOptions options)
        {
            var data = new ReportData
            {
                ReportType = ReportType.SingleFiber
            };

            // The measurement must be an IFiberInspection, or the cast throws.
            var inspection = ((Measurement.IFiberInspection)measurement).Inspection;

            var result = GetEvaluationResult(inspection);

            // Later code reads profile.Criteria and the image of whichever result exists, so the
            // inspection needs at least one of the two results.
            InspectionProfile profile = null;
            if (inspection.LowMagResult != null)
            {
                profile = inspection.LowMagResult.Profile;
            }
            else if (inspection.HighMagResult != null)
            {
                profile = inspection.HighMagResult.Profile;
            }

            bool fixVariableFields = options.AuxInfo.GetBool("FixVariableFields");

            #region String Data

            PerfTimer.Start("Gen string data");

            data.Strings.Add("fcpro_ver_value", FCProEnvironment.AppVersion.ToString(4));
            // Left empty here; the report engine overwrites it with the output file name.
            data.Strings.Add("report_name_value", "");

            // Formatted with the report culture.
            string timestamp = inspection.InspectionTimeStamp.ToString(options.Culture);
            //Fixed value for variable fields in automated testing
            if (fixVariableFields)
            {
                timestamp = "1/1/2020 12:00:00 AM";
            }
            data.Strings.Add("timestamp_value", timestamp);

            data.Strings.Add("company_name_value", userInfo.Company);
            data.Strings.Add("customer_value", userInfo.Customer);
            data.Strings.Add("location_value", userInfo.Location);
            data.Strings.Add("operator_value", userInfo.Operator);
            data.Strings.Add("operator_id_value", userInfo.OperatorID);

            data.Images.Add("company_logo", GetCompanyLogo(userInfo.CompanyLogo));

            string gpsLocation = "";
            // GPS data saved with the inspection takes priority over GPS data passed in the
            // options.
            if (inspection.AuxInfoPersistent.HasProperty("GPSData"))
            {
                gpsLocation = inspection.AuxInfoPersistent.GetString("GPSData");
            }
            else if (options.AuxInfo.HasProperty("GPSData"))
            {
                gpsLocation = options.AuxInfo.GetString("GPSData");
            }

            // When the location is blank, "NA,NA,NA", or fixed-field mode is on, the key is left
            // out entirely rather than set to an empty string.
            if (!MiscUtils.IsNullOrWhiteSpace(gpsLocation) && gpsLocation != "NA,NA,NA" && !fixVariableFields)
            {
                data.Strings.Add("gps_location_value", gpsLocation);
            }

            // Both custom-field pairs are added empty first, so the keys exist even with fewer
            // than two fields. Only the first two names are used, and an empty name lets
            // RemoveEmptyFields drop that header row.
            data.Strings.Add("custom_field1_name", "");
            data.Strings.Add("custom_field1_value", "");

            data.Strings.Add("custom_field2_name", "");
            data.Strings.Add("custom_field2_value", "");

            string[] customFieldNames = userInfo.GetCustomFieldNames().ToArray();

            if (customFieldNames.Length > 0)
            {
                data.Strings["custom_field1_name"] = customFieldNames[0];
                data.Strings["custom_field1_value"] = userInfo.GetCustomFieldValue(customFieldNames[0]);
            }

            if (customFieldNames.Length > 1)
            {
                data.Strings["custom_field2_name"] = customFieldNames[1];
                data.Strings["custom_field2_value"] = userInfo.GetCustomFieldValue(customFieldNames[1]);
            }

            data.Strings.Add("model_value", deviceInfo.Model);
            data.Strings.Add("serial_no_value", deviceInfo.SerialNumber);
            data.Strings.Add("firmware_ver_value", deviceInfo.FirmwareVersion.ToString());
            data.Strings.Add("job_id_value", userInfo.JobID);
            data.Strings.Add("cable_id_value", userInfo.CableID);
            data.Strings.Add("connector_id_value", userInfo.ConnectorID);

            //Skipping "pass_fail" for later
            //Skipping "focus" for later

            //20 Fiber ID
            data.Strings.Add("fiber_id_value", userInfo.FiberID.ToString());

            //21 (Profile type)
            data.Strings.Add("fiber_type_value", profile != null ? profile.FiberType.ToString() : "");
            //22 (Profile name)
            data.Strings.Add("profile_name_value", profile != null ? profile.Name : "");

            string opticalSetting = "";
            if (inspection.AuxInfoPersistent.HasProperty("OpticalSetting"))
            {
                opticalSetting = inspection.AuxInfoPersistent.GetString("OpticalSetting") ?? "";
                // Spaces and single or double quotes are stripped from both ends, e.g. "\"Filter
                // 1\"" becomes Filter 1.
                if (!MiscUtils.IsNullOrEmpty(opticalSetting))
                {
                    opticalSetting = opticalSetting.Trim(new[] {' ', '"', '\''});
                }
            }
            data.Strings.Add("optical_setting_value", opticalSetting);

            //Comments (2 multiline)
            List<string> comments = new List<string>();

            if (!MiscUtils.IsNullOrWhiteSpace(userInfo.JobComments))
            {
                comments.Add(userInfo.JobComments);
            }

            if (!MiscUtils.IsNullOrWhiteSpace(inspection.Comments))
            {
                comments.Add(inspection.Comments);
            }

            // Job comments come before inspection comments, one per line. If both are blank, the
            // value is an empty string and the comments row is removed later.
            data.Strings.Add("comments_value", string.Join(Environment.NewLine, comments));
            

            //30 Inspection Result (Inspection Summary)
            data.PassFailResult = measurement.PassFailResult;
            
            // A null PassFailResult means not evaluated, which the doc generator treats as
            // possible; it gives an empty value.
            var passFail = !measurement.PassFailResult.HasValue ? "" : (measurement.PassFailResult.Value ? "PASS".Localize() : "FAIL".Localize());
            data.Strings.Add("passfail", passFail);

            //Skipping "analysis_details" for later

            PopulateInspectionSummary(data.Strings, result);

            //16 Profile Table
            data.ZoneCount = profile.Criteria.Zones.Count;
            // Decides which criteria and summary table titles the doc generator works on.
            data.IsAdvancedProfile = ReportUtils.IsProfileAdvanced(profile);
            PopulateInspectionCriteria(data.Strings, profile, data.IsAdvancedProfile);

            // A count above zero makes the doc generator color the OPM readings table.
            data.OPMReadingCount = inspection.LinkedOPMReadings.Count;
            PopulateOPMReadings(data.Strings, inspection.LinkedOPMReadings);

            PerfTimer.Stop("Gen string data");


            #endregion String Data

            #region Image Data

            PerfTimer.Start("Gen image data");

            // Zero means no JPEG conversion. The PDF engine sets JPGQuality to 0 when it is
            // missing.
            int jpgQuality = 0;
            if (options.AuxInfo.HasProperty("JPGQuality"))
            {
                jpgQuality = options.AuxInfo.GetInt32("JPGQuality");
            }

            bool transparentOverlayImage = options.AuxInfo.GetBool("TransparentOverlayImage");

            // An inspection may hold only one of the two results: the missing one's slot takes the
            // other image, and its picture is removed from the report below.
            var lowMagData = GetFiberImageData((inspection.LowMagResult ?? inspection.HighMagResult).Image, options);
            var highMagData = GetFiberImageData((inspection.HighMagResult ?? inspection.LowMagResult).Image, options);

            // Overlay images are converted only when they need not keep transparency, because JPEG
            // has no alpha channel.
            if (jpgQuality > 0 && !transparentOverlayImage)
            {
                lowMagData.OverlayImage = ConvertToJpg(lowMagData.OverlayImage, jpgQuality);
                highMagData.OverlayImage = ConvertToJpg(highMagData.OverlayImage, jpgQuality);
            }

            //HTML only
            if (options.Format == ReportFormat.HTML)
            {
                if (jpgQuality > 0)
                {
                    lowMagData.Image = ConvertToJpg(lowMagData.Image, jpgQuality);
                    highMagData.Image = ConvertToJpg(highMagData.Image, jpgQuality);
                }

                // The scratch view is attached only for HTML, so HasScratchViewImage stays false
                // for PDF. This has no effect there, since the PDF results-table path returns
                // before checking it.
                if (inspection.HighMagScratchView != null)
                {
                    highMagData.ScratchViewImage = GetImageBytes(inspection.HighMagScratchView.Image);
                    data.HasScratchViewImage = true;
                }

                data.FiberImages.Add(lowMagData);
                data.FiberImages.Add(highMagData);
                // The collection takes the high-magnification image's aspect ratio.
                data.FiberImages.AspectRatio = highMagData.AspectRatio;
            }


            // Default size is 240×180 in landscape. Portrait swaps it to 180×240, and the
            // high-magnification image's ratio (the low one's when there is none) decides it for
            // both.
            var fiberImageInfo = new ImageInfo(lowMagData.OverlayImage, 240.0f, 180.0f);
            var fiberImageInfo2 = new ImageInfo(highMagData.OverlayImage, 240.0f, 180.0f);
            if (highMagData.AspectRatio == ImageAspectRatio.Portrait)
            {
                fiberImageInfo.Width = fiberImageInfo2.Width = 180.0f;
                fiberImageInfo.Height = fiberImageInfo2.Height = 240.0f;
            }

            //HTML only
            if (options.Format == ReportFormat.HTML)
            {
                // For HTML the template images keep their size but carry empty bytes, since the
                // picture data travels in FiberImages.
                fiberImageInfo.ImageData = new byte[] { };
                fiberImageInfo2.ImageData = new byte[] { };
            }

            // Both keys are always added, with null for a missing result.
            data.Images.Add("Image_0", inspection.LowMagResult != null ? fiberImageInfo : null);
            data.Images.Add("Image_1", inspection.HighMagResult != null ? fiberImageInfo2 : null);

            PerfTimer.Stop("Gen image data");

            #endregion Image Data


            //25 Focus Quality
            var focus = Math.Round((inspection.LowMagResult ?? inspection.HighMagResult).Image.Metadata.FocusQuality * 100.0, MidpointRounding.AwayFromZero).ToString();
            // The focus value above is the image's focus quality times 100, rounded half away from
            // zero: 0.875 gives 87.5, then 88. Fixed-field mode always uses 88.
            if (fixVariableFields)
            {
                focus = "88";
            }
            data.Strings.Add("focus_value", focus);

            //30 Analysis Details
            string analysisDetails = GetAnalysisDetails(result, profile); 
            data.Strings.Add("analysis_details_value", analysisDetails);

            //XML Data Island
            if (options.Format == ReportFormat.HTML)
            {
                // The XML data island is produced only for HTML output.
                data.Strings.Add("xmlDataIsland", inspection.SerializeAsFC2XML(userInfo));
            }

            string jsonData = "";
            if (inspection.AuxInfoPersistent.HasProperty("JSONData"))
            {
                jsonData = inspection.AuxInfoPersistent.GetString("JSONData");
            }
            // Always added, empty when absent. The PDF engine attaches it only when it is
            // non-blank.
            data.Strings.Add("JSONData", jsonData);

            // Comes from the system clock and is not fixed by FixVariableFields.
            data.Strings.Add("cr_year", DateTime.Now.Year.ToString());

            BuildDebugInfo(data.Strings);

            return data;
        }
    }
}
