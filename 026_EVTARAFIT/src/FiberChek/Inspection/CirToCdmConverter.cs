using System;
using System.IO;
using File = System.IO.File;
using CIR = EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Graphix;
using System.Linq;
using CDM = EVTARA.FIT.Zalronex.Cdm;
using EVTARA.FIT.FiberChek.Measurement;
using static EVTARA.FIT.FiberChek.FCProCore;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Zalronex;
using EVTARA.FIT.Zalronex.Cdm;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// Converter to transform CIR-internal data structures to FitCdmXXXX documents which are used for 
    /// FiberChek result submission to the cloud
    /// </summary>
    public class CirToCdmConverter
    {
        /// <summary>
        /// Cnverts the given fcpImage (CIR) to an equivalent FitCdmEndfaceImage (CDM) 
        /// </summary>
        /// <param name="fcpImage"></param>
        /// <returns></returns>
        public static FitCdmEndfaceImage ToEndfaceImage(FCProImageBase fcpImage, int width, int height)
        {
            // Memory streams and copyStream to create individual byte arrays for the endface and overlay content
            byte[] endfaceArray, overlaysArray;
            using (var imageStream = new MemoryStream())
            {
                fcpImage.Save(imageStream, ImageFormat.PNG, width, height, false);
                endfaceArray = imageStream.ToArray();
            }
            using (var overlaysStream = new MemoryStream())
            {
                // The blank image separates the overlay graphics from the endface pixels.
                var overlaysImage = new FCProImageBase()
                {
                    Overlay = fcpImage.Overlay,
                    Image = new Image32BitColor(fcpImage.Width, fcpImage.Height)
                };

                overlaysImage.Save(overlaysStream, ImageFormat.PNG, width, height, true);
                overlaysArray = overlaysStream.ToArray();
            }
            // translate into CDM structures and return
            var result = new FitCdmEndfaceImage();
            FitCdmBitmap bitMap;

            bitMap = new FitCdmBitmap();
            bitMap.Width = width;
            bitMap.Height = height;
            bitMap.Encoding = "png";
            bitMap.Data = endfaceArray;
            result.FiberImage = bitMap;

            bitMap = new FitCdmBitmap();
            bitMap.Width = width;
            bitMap.Height = height;
            bitMap.Encoding = "png";
            bitMap.Data = overlaysArray;
            result.OverlaysImage = bitMap;

            return result;
        }

        /// <summary>
        /// Converts the given CIR ZoneEvaluationResult to an equivalent FitCdmEvaluazionResultZone
        /// </summary>
        /// <param name="zone"></param>
        /// <returns></returns>
        public static FitCdmEvaluationResultZone ToEvaluationResultZone(CIR.Evaluation.ZoneEvaluationResult zone)
        {
            var result = new FitCdmEvaluationResultZone()
            {
                Name = zone.Name,
                InnerDiameterUM = zone.InnerDiameter,
                OuterDiameterUM = zone.OuterDiameter,
                PassesAll = zone.PassesAll,
                PassesDefects = zone.PassesDefects,
                PassesScratches = zone.PassesScratches
            };
            return result;
        }

        /// <summary>
        /// Converts the given CIR EvaluationResult to an equivalent FitCdmEvaluationResult
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static FitCdmEvaluationResult ToEvaluationResult(CIR.Evaluation.EvaluationResult result)
        {
            var cdmResult = new FitCdmEvaluationResult();
            cdmResult.PassesAll = result.PassesAll;
            foreach (var zone in result.Zones)
            {
                cdmResult.Zones.Add(ToEvaluationResultZone(zone));
            }
            return cdmResult;
        }

        /// <summary>
        /// Converts the given CirResult to an equivalent FitCdmEndface
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static FitCdmEndface ToEndface(CombinedInspectionResult result, int imageWidth, int imageHeight)
        {
            var endface = new FitCdmEndface();
            var evaluation = result.CombinedEvaluation;
            if (evaluation != null)
            {
                // Status and the overall result stay unset when there is no combined evaluation.
                endface.Status = evaluation.PassesAll ? RibbonConnectorCellState.Pass : RibbonConnectorCellState.Fail;
                endface.OverallEvaluationResult = ToEvaluationResult(evaluation);
            }
            // Each magnification image is included only when that result and its image exist.
            if (result.LowMagResult != null && result.LowMagResult.Image != null)
            {
                endface.LowMagImage = ToEndfaceImage(result.LowMagResult.Image, imageWidth, imageHeight);
            }
            if (result.HighMagResult != null && result.HighMagResult.Image != null)
            {
                endface.HighMagImage = ToEndfaceImage(result.HighMagResult.Image, imageWidth, imageHeight);
            }

            return endface;
        }

        /// <summary>
        /// Converts the given CIR CirInspectionResult to an equivalent FitCdmResults
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static FitCdmResults ToResults(CombinedInspectionResult result, int imageWidth, int imageHeight)
        {
            var cdmResult = new FitCdmResults();
            // None is kept when there is no combined evaluation, marking the result as neither
            // pass nor fail.
            cdmResult.Status = CdmResultStatus.None;    // default, will be set below
            if (result.CombinedEvaluation != null)
            {
                cdmResult.Status = result.CombinedEvaluation.PassesAll ? CdmResultStatus.Pass : CdmResultStatus.Fail;
            }
            cdmResult.TestTime = MiscUtils.ToDateTimeOffset(result.InspectionTimeStamp);
            cdmResult.Comment = result.Comments;
            cdmResult.GeoLocation = GetGeolocationInfo(result);
            cdmResult.Data = new FitCdmResultsData();
            cdmResult.Data.Endfaces.Add(ToEndface(result, imageWidth, imageHeight));

            return cdmResult;
        }

        /// <summary>
        /// Extracts CDM Geolocation info from the given result object 
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static GeolocationInfo GetGeolocationInfo(CombinedInspectionResult result)
        {
            // GPSData is expected as "latitude,longitude[,...]"; extra fields are ignored.
            string gpsData = null;
            if (result.AuxInfoPersistent.HasProperty("GPSData"))
            {
                gpsData = result.AuxInfoPersistent.GetString("GPSData");
            }

            if (!MiscUtils.IsNullOrWhiteSpace(gpsData))
            {
                string[] parts = gpsData.Split(',');
                double latitude, longitude;
                // Parsed with the invariant culture, as the values use dot decimals. Any parse
                // failure gives null instead of an exception.
                if (parts.Length >= 2 && MiscUtils.TryParseDouble(parts[0], out latitude) && MiscUtils.TryParseDouble(parts[1], out longitude))
                {
                    return new GeolocationInfo(latitude, longitude);
                }
            }
            return null;    // no geolocation available
        }


        /// <summary>
        /// Converts the given CIR InspectionResult to an equivalent FitCdmTestConfig
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static FitCdmTestConfig ToTestConfig(CombinedInspectionResult result)
        {
            var config = new FitCdmTestConfig();
            InspectionProfile profile = null;
            // The low-magnification profile takes precedence over the high-magnification one.
            if (result.LowMagResult != null && result.LowMagResult.Profile != null)
            {
                profile = result.LowMagResult.Profile;
            }
            else if (result.HighMagResult != null && result.HighMagResult.Profile != null)
            {
                profile = result.HighMagResult.Profile;
            }

            if (profile != null)
            {
                config.ProfileName = profile.Name;
                config.FiberInfo.FiberKind = profile.FiberType;
            }
            if (result.AuxInfoPersistent.HasProperty("OpticalSetting"))
            { 
                // Optical Setting (a.k.a. Inspection Standard) - "GR-326-CORE / IEC-61300-3-35"
                config.OpticalSettingName = (string)result.AuxInfoPersistent.GetString("OpticalSetting");
            }
            return config;
        }

        /// <summary>
        /// Converts the given CIR CirInspectionResult to an equivalent FitCdmTest
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static FitCdmTest ToTest(CombinedInspectionResult result, int imageWidth, int imageHeight)
        {
            var test = new FitCdmTest()
            {
                Configuration = ToTestConfig(result),
                FiberLabel = result.FiberName,
                Results = ToResults(result, imageWidth, imageHeight)
            };
            return test;
        }

        /// <summary>
        /// Converts the given CIR CirInspectionResult to an equivalent FitCdmDocument 
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static FitCdmDocument ToDocument(CombinedInspectionResult result, int imageWidth, int imageHeight, ISCFDeviceInfo deviceInfo)
        {
            var doc = new FitCdmDocument()
            {
                Test = ToTest(result, imageWidth, imageHeight)
            };
            var assetInfo = (AssetInfo)new AssetInfo()
            {
                AssetType = "FiberChek",
                Model = deviceInfo.Model,
                FirmwareVersion = deviceInfo.FirmwareVersion.ToString(),
                UniqueId = deviceInfo.SerialNumber
            };
            doc.AssetInfo = assetInfo;
            return doc;
        }
    }
}
