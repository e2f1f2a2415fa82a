/*
 * Shared base for report data generators. It turns measurement pieces into the strings, images and
 * byte arrays a ReportData holds: evaluation choice, logo loading and scaling, PASS/FAIL
 * summaries, criteria text for the profile and each zone, power meter rows, image encoding and
 * analysis text for failures. Most helpers write into a string dictionary with Add, so each key
 * can be written only once per dictionary. Subclasses override the virtual steps and call them
 * from Generate.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;

namespace EVTARA.FIT.FiberChek.Reporting
{
    using Graphix = EVTARA.FIT.FiberChek.Graphix;
    using DotNetCommons;
    using EVTARA.FIT.SmartClassFiber;
    using Logging;
    using Database;
    using Profiles;
    using Measurement;
    using Inspection;
    using Evaluation;
    using Inspection.PInvokeSupport;
    using Inspection.Reports;
    using Graphix;
    using Evaluation;
    using SST.MCOSST;
    using System.Linq;
using USBPowerMeter;
using Analytics;

    public abstract class ReportDataGeneratorBase
    {
        /// <summary>
        /// Logo bounding box in pixels. The report size is three quarters of the pixel size, so a
        /// 120x90 logo is shown at 90x67.5.
        /// </summary>
        protected const int MAX_LOGO_HEIGHT = 90;
        protected const int MAX_LOGO_WIDTH = 120;
        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof (ReportDataGeneratorBase));

        public abstract ReportData Generate(IEndfaceMeasurement result, IUserInfo userInfo, ISCFDeviceInfo deviceInfo,
                                            ReportOptions options);

        /// <summary>
        /// Prefers the combined evaluation, then high magnification, then low. Returns null when
        /// none exists.
        /// </summary>
        protected static EvaluationResult GetEvaluationResult(CombinedInspectionResult result)
        {
            EvaluationResult evalResult = null;
            if (result.CombinedEvaluation != null)
            {
                evalResult = result.CombinedEvaluation;
            }
            else if (result.HighMagResult != null)
            {
                evalResult = result.HighMagResult.Evaluation;
            }
            else if (result.LowMagResult != null)
            {
                evalResult = result.LowMagResult.Evaluation;
            }
            return evalResult;
        }

        /// <summary>
        /// Returns null for a blank path or a missing file. Any load or encode error is logged and
        /// also gives null.
        /// </summary>
        protected virtual ImageInfo GetCompanyLogo(string filePath)
        {
            ImageInfo info = null;
            if (!filePath.IsNullOrWhiteSpace())
            {
                try
                {
                    var fi = new FileInfo(filePath);

                    if (fi.Exists)
                    {
                        var logo = Graphix.GraphicsEngine.Current.FromFile(fi.FullName);
                        int width = logo.Width;
                        int height = logo.Height;

                        //resize the logo if it is to big
                        if (logo.Width > MAX_LOGO_WIDTH || logo.Height > MAX_LOGO_HEIGHT)
                        {
                            // Taller images get height 90 and a proportional width, computed with
                            // integer division; for example, 100x200 becomes 45x90. Square images
                            // become 90x90.
                            if (logo.Height > logo.Width)
                            {
                                height = MAX_LOGO_HEIGHT;
                                width = logo.Width*MAX_LOGO_HEIGHT/logo.Height;
                            }
                            else if (logo.Width > logo.Height)
                            {
                                width = MAX_LOGO_WIDTH;
                                // For example, a 300x150 logo gives width 120 and height
                                // 150*90/300 = 45.
                                height = logo.Height*MAX_LOGO_HEIGHT/logo.Width;
                            }
                            else
                            {
                                height = width = MAX_LOGO_HEIGHT;
                            }
                        }

                        using (var image = new MemoryStream())
                        {
                            // The logo is always re-encoded as JPEG at the computed size, even
                            // when it was not resized.
                            Graphix.GraphicsEngine.Current.Save(logo, image, Graphix.ImageFormat.Jpg, width, height);

                            float logoWidth = (float) (width*.75);
                            float logoHeight = (float) (height*.75);
                            info = new ImageInfo(image.ToArray(), logoWidth, logoHeight);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to create logo for report", ex);
                }
            }
            return info;
        }

        /// <summary>
        /// Adds four localized PASS/FAIL keys per evaluated zone: zone{i}_defects, _contam,
        /// _pitchips and _scratches, with i starting at 0.
        /// </summary>
        protected virtual void PopulateInspectionSummary(IDictionary<string, string> strings, EvaluationResult result)
        {
            for (int i = 0; i < result.Zones.Count; i++)
            {
                strings.Add(string.Format("zone{0}_defects", i),
                            result.Zones[i].PassesDefects
                                ? LocalizationExtensions.Localize("PASS")
                                : LocalizationExtensions.Localize("FAIL"));
                strings.Add(string.Format("zone{0}_contam", i),
                            result.Zones[i].PassesDirt
                                ? LocalizationExtensions.Localize("PASS")
                                : LocalizationExtensions.Localize("FAIL"));
                strings.Add(string.Format("zone{0}_pitchips", i),
                            result.Zones[i].PassesChips
                                ? LocalizationExtensions.Localize("PASS")
                                : LocalizationExtensions.Localize("FAIL"));
                strings.Add(string.Format("zone{0}_scratches", i),
                            result.Zones[i].PassesScratches
                                ? LocalizationExtensions.Localize("PASS")
                                : LocalizationExtensions.Localize("FAIL"));
            }
        }

        /// <summary>
        /// Writes profile-wide settings, then criteria for each zone. Flags that are off give an
        /// empty string, except find scratches, which shows a localized False. A ferrule diameter
        /// of 0 or less is left empty.
        /// </summary>
        protected virtual void PopulateInspectionCriteria(IDictionary<string, string> strings,
                                                          InspectionProfile profile,
                                                          bool isAdvancedProfile)
        {
            InspectionCriteria criteria = profile.Criteria;

            strings.Add("find_scratches_value",
                        profile.FindScratches
                            ? LocalizationExtensions.Localize("True")
                            : LocalizationExtensions.Localize("False"));
            strings.Add("find_dark_scratches_value",
                        profile.FindDarkScratches ? LocalizationExtensions.Localize("True") : string.Empty);
            strings.Add("cladding_diam_value", profile.CladdingDiameter.ToInvariantString());
            strings.Add("core_diam_value", profile.CoreDiameter.ToInvariantString());
            strings.Add("ferrule_diam_value",
                        profile.FerruleDiameter > 0.0 ? profile.FerruleDiameter.ToString() : string.Empty);
            strings.Add("auto_polish_detect_value",
                        profile.EnableEndfaceDetection ? LocalizationExtensions.Localize("True") : string.Empty);

            var auxCriteria = new ReportCriteriaItem(profile.Criteria.MaxCoreSaturationPercent,
                                              TranslationTables.Lookup("MaxCoreSaturationPercent"));
            var ecoStatus = new ReportCriteriaItem(profile.Criteria.MaxEpoxyRingGap, TranslationTables.Lookup("MaxEpoxyRingGap"));

            // The epoxy ring gap text goes to aux_criteria_0 and core saturation to
            // aux_criteria_1. If the gap text is empty but saturation is not, saturation moves up
            // to slot 0.
            string eco = ecoStatus.ToString();

            string ecoEpoxyRing = auxCriteria.ToString();
            if (eco == "" && ecoEpoxyRing != "")
            {
                eco = ecoEpoxyRing;
                ecoEpoxyRing = "";
            }

            strings.Add("aux_criteria_0", eco);
            strings.Add("aux_criteria_1", ecoEpoxyRing);

            for (int zoneCriteria = 0; zoneCriteria < criteria.Zones.Count; zoneCriteria++)
            {
                InspectionZone zone = criteria.Zones[zoneCriteria];
                PopulateZoneCriteria(strings, zone, zoneCriteria, isAdvancedProfile);
            }
        }

        /// <summary>
        /// zone{n}_name_size is the name followed by the inner and outer diameters; for example,
        /// zone Z with 0 and 25 gives "Z (0 - 25)". Each criteria list keeps only items not at
        /// their default value and joins them with newlines.
        /// </summary>
        protected virtual void PopulateZoneCriteria(IDictionary<string, string> strings, InspectionZone zone,
                                                    int zoneIndex, bool isAdvancedProfile)
        {
            strings.Add(string.Format("zone{0}_name_size", zoneIndex.ToInvariantString()),
                        string.Format("{0} ({1} - {2})", zone.Name, zone.InnerDiameter.ToInvariantString(),
                                      zone.OuterDiameter.ToInvariantString()));

            var defectCriteria = new[]
                                     {
                                         new ReportCriteriaItem(zone.MaximumDefectDiameter,
                                                                TranslationTables.Lookup("MaximumDefectDiameter")),
                                         new ReportCriteriaItem(zone.MaximumNumDefectParticles,
                                                                TranslationTables.Lookup("MaximumNumDefectParticles"),
                                                                ReportCriteriaItem.NumericType.Integer),
                                         new ReportCriteriaItem(zone.MinimumDefectDiameter,
                                                                TranslationTables.Lookup("MinimumDefectDiameter"),
                                                                ReportCriteriaItem.DefaultType.Zero),
                                         new ReportCriteriaItem(zone.MaximumDefectAreaSum,
                                                                TranslationTables.Lookup(
                                                                    (zone.MaxDefectAreaSumUnitType ==
                                                                     UnitType.Absolute
                                                                         ? "MaximumDefectAreaSumA"
                                                                         : "MaximumDefectAreaSumB")),
                                                                ReportCriteriaItem.NumericType.Decimal,
                                                                ReportCriteriaItem.DefaultType.Infinity, 4),
                                     };
            // If no item differs from its default, the value is an empty string, not a missing
            // key.
            strings.Add(string.Format("zone{0}_defect_criteria", zoneIndex.ToInvariantString()),
                        string.Join(Environment.NewLine, defectCriteria.Where(d => !d.IsDefaultValue).Select(d => d.ToString())));

            var scratchCriteria = new[]
                                      {
                                          new ReportCriteriaItem(zone.MaximumNumScratches,
                                                                 TranslationTables.Lookup(
                                                                     "Zone Criteria/MaximumNumScratches"),
                                                                 ReportCriteriaItem.NumericType.Integer),
                                          new ReportCriteriaItem(zone.MaximumScratchWidth,
                                                                 TranslationTables.Lookup("MaximumScratchWidth")),
                                          new ReportCriteriaItem(zone.MinimumScratchWidth,
                                                                 TranslationTables.Lookup("MinimumScratchWidth"),
                                                                 ReportCriteriaItem.DefaultType.Zero),
                                      };
            strings.Add(string.Format("zone{0}_scratch_criteria", zoneIndex.ToInvariantString()),
                        string.Join(Environment.NewLine, scratchCriteria.Where(d => !d.IsDefaultValue).Select(d => d.ToString())));

            // Contamination and pit/chip criteria keys exist only for advanced profiles.
            if (isAdvancedProfile)
            {
                var contaminCriteria = new[]
                                           {
                                               new ReportCriteriaItem(zone.MaximumDirtDiameter,
                                                                      TranslationTables.Lookup("MaximumDirtDiameter")),
                                               new ReportCriteriaItem(zone.MaximumDirtArea,
                                                                      TranslationTables.Lookup("MaximumDirtArea")),
                                               new ReportCriteriaItem(zone.MaximumDirtDiameterSum,
                                                                      TranslationTables.Lookup(
                                                                          "MaximumDirtDiameterSum")),
                                               new ReportCriteriaItem(zone.MaximumDirtAreaSum,
                                                                      TranslationTables.Lookup(
                                                                          (zone.MaxDirtAreaSumUnitType ==
                                                                           UnitType.Absolute
                                                                               ? "MaximumDirtAreaSumA"
                                                                               : "MaximumDirtAreaSumB")),
                                                                      ReportCriteriaItem.NumericType.Decimal,
                                                                      ReportCriteriaItem.DefaultType.Infinity, 4),
                                               new ReportCriteriaItem(zone.MaximumNumDirtParticles,
                                                                      TranslationTables.Lookup(
                                                                          "MaximumNumDirtParticles"),
                                                                      ReportCriteriaItem.NumericType.Integer),
                                               new ReportCriteriaItem(zone.MinimumDirtDiameter,
                                                                      TranslationTables.Lookup("MinimumDirtDiameter"),
                                                                      ReportCriteriaItem.DefaultType.Zero),
                                               new ReportCriteriaItem(zone.MinimumDirtArea,
                                                                      TranslationTables.Lookup("MinimumDirtArea"),
                                                                      ReportCriteriaItem.DefaultType.Zero)
                                           };
                strings.Add(string.Format("zone{0}_contam_criteria", zoneIndex.ToInvariantString()),
                            string.Join(Environment.NewLine, contaminCriteria.Where(d => !d.IsDefaultValue).Select(d => d.ToString())));

                var pitcCriteria = new[]
                                       {
                                           new ReportCriteriaItem(zone.MaximumChipRadialExtent,
                                                                  TranslationTables.Lookup("MaximumChipRadialExtent")),
                                           new ReportCriteriaItem(zone.MaximumChipDiameter,
                                                                  TranslationTables.Lookup("MaximumChipDiameter")),
                                           new ReportCriteriaItem(zone.MaximumChipArea,
                                                                  TranslationTables.Lookup("MaximumChipArea")),
                                           new ReportCriteriaItem(zone.MaximumChipRadialExtentSum,
                                                                  TranslationTables.Lookup(
                                                                      "MaximumChipRadialExtentSum")),
                                           new ReportCriteriaItem(zone.MaximumChipDiameterSum,
                                                                  TranslationTables.Lookup("MaximumChipDiameterSum")),
                                           new ReportCriteriaItem(zone.MaximumChipAreaSum,
                                                                  TranslationTables.Lookup(
                                                                      (zone.MaxChipAreaSumUnitType ==
                                                                       UnitType.Absolute
                                                                           ? "MaximumChipAreaSumA"
                                                                           : "MaximumChipAreaSumB")),
                                                                  ReportCriteriaItem.NumericType.Decimal,
                                                                  ReportCriteriaItem.DefaultType.Infinity, 4),
                                           new ReportCriteriaItem(zone.MaximumNumChipParticles,
                                                                  TranslationTables.Lookup("MaximumNumChipParticles"),
                                                                  ReportCriteriaItem.NumericType.Integer),
                                           new ReportCriteriaItem(zone.MinimumChipRadialExtent,
                                                                  TranslationTables.Lookup("MinimumChipRadialExtent"),
                                                                  ReportCriteriaItem.DefaultType.Zero),
                                           new ReportCriteriaItem(zone.MinimumChipDiameter,
                                                                  TranslationTables.Lookup("MinimumChipDiameter"),
                                                                  ReportCriteriaItem.DefaultType.Zero),
                                           new ReportCriteriaItem(zone.MinimumChipArea,
                                                                  TranslationTables.Lookup("MinimumChipArea"),
                                                                  ReportCriteriaItem.DefaultType.Zero)
                                       };
                strings.Add(string.Format("zone{0}_pitchips_criteria", zoneIndex.ToInvariantString()),
                            string.Join(Environment.NewLine, pitcCriteria.Where(d => !d.IsDefaultValue).Select(d => d.ToString())));
            }
        }

        /// <summary>
        /// Adds opm{i}_level, _unit, _ref, _wave, _freq, _limit, _res and _notes for each reading,
        /// then an overall opm_res. Levels use three decimals. The reference is shown only in
        /// reference mode and is "--" otherwise.
        /// </summary>
        protected virtual void PopulateOPMReadings(IDictionary<string, string> strings, IList<OPMRecord> opmReadings)
        {
            bool? fullPass = null;
            for (int i = 0; i < opmReadings.Count; i++)
            {
                OPMRecord record = opmReadings[i];

                strings.Add(string.Format("opm{0}_level", i), record.Reading.ToString("F3"));
                strings.Add(string.Format("opm{0}_unit", i), record.Units);
                strings.Add(string.Format("opm{0}_ref", i),
                            record.IsRefMode ? record.Reference.ToString("F3") : "--");
                strings.Add(string.Format("opm{0}_wave", i), record.Wavelength.ToString());
                strings.Add(string.Format("opm{0}_freq", i), FormatFrequency(record.Frequency));

                if (record.Pass != null)
                {
                    strings.Add(string.Format("opm{0}_limit", i), record.Limit.ToString("F2"));
                    strings.Add(string.Format("opm{0}_res", i),
                                record.Pass.Value ? LocalizationExtensions.Localize("PASS") : LocalizationExtensions.Localize("FAIL"));

                    // fullPass starts as null and becomes true at the first reading that has a
                    // result. Any failure sets it to false, and no later pass resets it. For
                    // example, results null, true, false give FAIL.
                    if (fullPass == null)
                    {
                        fullPass = true;
                    }

                    if (!record.Pass.Value)
                    {
                        fullPass = false;
                    }
                }
                else
                {
                       // A reading with no pass value gets an empty limit and result and does not
                       // count toward opm_res.
                       strings.Add(string.Format("opm{0}_limit", i), "");
                       strings.Add(string.Format("opm{0}_res", i), "");
                }
                strings.Add(string.Format("opm{0}_notes", i), record.Notes ?? string.Empty);
            }

            // If no reading had a result, opm_res is empty.
            if (fullPass != null)
            {
                strings.Add("opm_res",
                            fullPass.Value ? LocalizationExtensions.Localize("PASS") : LocalizationExtensions.Localize("FAIL"));
            }
            else
            {
                strings.Add("opm_res", "");
            }
        }

		/// <summary>
		/// Zero or negative gives an empty string. 270 and 330 are shown in Hz, and anything else
		/// is divided by 1000 and shown in kHz; for example, 2000 gives "2 kHz" and 1500 gives "1.5
		/// kHz", using the current culture's separator.
		/// </summary>
		protected string FormatFrequency(int frequency)
		{
			
			if (frequency > 0)
			{
				switch (frequency)
				{
					case 270: //270Hz
					case 330: //330Hz
						return frequency.ToString() + " Hz";
					default:
						return ((double)frequency / 1000.0).ToString() + " kHz";
				}
			}
			return String.Empty;
		}

        protected virtual FiberImageData GetFiberImageData(FCProImage image, ReportOptions options)
        {
            var fid = new FiberImageData();

            // Only the HTML (FCReport) format also carries the full image and the compressed
            // overlay data; other formats get just the flattened overlay.
            if (options.Format == ReportFormat.HTML)
            {
                var overImg = image;
                // With transparent overlays, flattening uses a new image of the same size in place
                // of the fiber picture. fid.Image still encodes the real picture.
                if (options.AuxInfo.GetBool("TransparentOverlayImage"))
                {
                    overImg = new FCProImage();
                    overImg.Overlay = image.Overlay;
                    overImg.Image = new Image32BitColor(image.Image.Width, image.Image.Height);
                }
                // Half size uses integer division, so a 641x481 image flattens to 320x240.
                fid.OverlayImage = GetFlattenedImageBytes(overImg, overImg.Width / 2, overImg.Height / 2);
                fid.Image = GetImageBytes(image.Image);
                fid.OverlayData = GetOverlayData(image);
            }
            else
            {
                fid.OverlayImage = GetFlattenedImageBytes(image, image.Width / 2, image.Height / 2);
            }

            fid.ScratchViewImage = new byte[0];

            // Images taller than wide are marked Portrait. Otherwise AspectRatio keeps its default
            // enum value.
            if (image.Height > image.Width)
            {
                fid.AspectRatio = ImageAspectRatio.Portrait;
            }
            return fid;
        }

        /// <summary>
        /// Encodes the image as JPEG at its own size.
        /// </summary>
        protected virtual byte[] GetImageBytes(Graphix.Image image)
        {
            using (var imageStream = new MemoryStream())
            {
                GraphicsEngine.Current.Save(image, imageStream, Graphix.ImageFormat.Jpg);

                return imageStream.ToArray();
            }
        }

        protected virtual byte[] GetImageBytes(Graphix.Image image, int width, int height)
        {
            using (var imageStream = new MemoryStream())
            {
                GraphicsEngine.Current.Save(image, imageStream, Graphix.ImageFormat.Jpg, width, height);

                return imageStream.ToArray();
            }
        }

        /// <summary>
        /// Encodes the FCProImage through its own Save method as a JPEG of the given size.
        /// </summary>
        protected virtual byte[] GetFlattenedImageBytes(FCProImage image, int width, int height)
        {
            using (var imageStream = new MemoryStream())
            {
                image.Save(imageStream, Graphix.ImageFormat.Jpg, width, height, true);

                return imageStream.ToArray();
            }
        }

        /// <summary>
        /// Serializes the overlay to JSON, encodes it as UTF-8 and gzip-compresses it. These bytes
        /// end up base64 encoded in the HTML overlayData array.
        /// </summary>
        protected virtual byte[] GetOverlayData(FCProImage image)
        {
            var sstSerializer = new MCOSSTSerializer();
            sstSerializer.Serialize(image.Overlay, FrameworkTypeMappers.Mappers);

            string json = sstSerializer.GetRawJSON(false);
            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);

            using (var compressed = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the GZipStream is disposed.
                // Disposing it first flushes the final block and footer before ToArray is called.
                using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                {
                    gzip.Write(jsonBytes, 0, jsonBytes.Length);
                }

                return compressed.ToArray();
            }
        }

        /// <summary>
        /// Decodes any image bytes GDI+ can read and re-encodes them as JPEG with the given quality
        /// parameter, such as 75.
        /// </summary>
        protected virtual byte[] ConvertToJpg(byte[] pngImage, int jpgQuality)
        {
            using (var bmp = new Bitmap(new MemoryStream(pngImage)))
            {
                ImageCodecInfo codec = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

                var qual = System.Drawing.Imaging.Encoder.Quality;
                var encoderParams = new EncoderParameters(1);
                var encoderParm = new EncoderParameter(qual, jpgQuality);
                encoderParams.Param[0] = encoderParm;

                var stream = new MemoryStream();
                bmp.Save(stream, codec, encoderParams);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns the first codec whose format GUID matches, or null if none does.
        /// </summary>
        private static ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one line per failing zone, then adds core saturation and epoxy ring gap failure
        /// sentences, each ending with a period. Lines are joined with Environment.NewLine.
        /// evalResult.Zones needs at least as many entries as the profile has zones.
        /// </summary>
        protected virtual string GetAnalysisDetails(EvaluationResult evalResult, InspectionProfile profile)
        {
            var lines = new List<string>();
            for (int i = 0; i < profile.Criteria.Zones.Count; i++)
            {
                ZoneEvaluationResult zoneResult = evalResult.Zones[i];
                InspectionZone zoneCriteria = profile.Criteria.Zones[i];
                BuildAnalysisDetails(zoneResult, zoneCriteria, lines);
            }

            //add failures
            string coreSatReason = FailureTextProvider.GetCoreSaturationFailure(evalResult, profile.Criteria);
            if (!coreSatReason.IsNullOrWhiteSpace())
            {
                lines.Add(coreSatReason + ".");
            }

            string epoxyReason = FailureTextProvider.GetEpoxyRingGapFailure(evalResult, profile.Criteria);
            if (!epoxyReason.IsNullOrWhiteSpace())
            {
                lines.Add(epoxyReason + ".");
            }

            // If nothing failed, the result is the localized Passes All.
            if (lines.Count == 0)
            {
                lines.Add(LocalizationExtensions.Localize("Passes All"));
            }

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Zones that pass everything add nothing. Otherwise the line is the zone name, a colon,
        /// then an upper-case bracketed tag for each failing category followed by its items. For
        /// example, defects x and y plus scratch z give "Z: [DEFECTS] x, y. [SCRATCHES] z". A
        /// category with no items is left out, but the line is still added.
        /// </summary>
        protected virtual void BuildAnalysisDetails(ZoneEvaluationResult zoneResult, InspectionZone zoneCriteria,
                                                    IList<string> lines)
        {
            if (zoneResult.PassesAll)
            {
                return;
            }

            var builder = new StringBuilder();
            builder.AppendFormat("{0}: ", zoneCriteria.Name);

            var reasons = new List<string>();
            //defects
            if (!zoneResult.PassesDefects)
            {
				zoneCriteria.CorrectMinimums();
                IList<string> items = FailureTextProvider.GetDefects(zoneCriteria, zoneResult);
                if (items.Count > 0)
                {
                    reasons.Add(string.Format("[{0}] {1}", LocalizationExtensions.Localize("Report/Defects").ToUpper(), JoinList(items)));
                }
            }

            //contaminatin
            if (!zoneResult.PassesDirt)
            {
                IList<string> items = FailureTextProvider.GetContamination(zoneCriteria, zoneResult);
                if (items.Count > 0)
                {
                    reasons.Add(string.Format("[{0}] {1}", LocalizationExtensions.Localize("Report/Contamination").ToUpper(), JoinList(items)));
                }
            }

            //chips and pits
            if (!zoneResult.PassesChips)
            {
                IList<string> items = FailureTextProvider.GetPitsAndChips(zoneCriteria, zoneResult);
                if (items.Count > 0)
                {
                    reasons.Add(string.Format("[{0}] {1}", LocalizationExtensions.Localize("Report/Pit/Chips").ToUpper(), JoinList(items)));
                }
            }

            //scratches
            if (!zoneResult.PassesScratches)
            {
				zoneCriteria.CorrectMinimums();
                IList<string> items = FailureTextProvider.GetScratches(zoneCriteria, zoneResult);
                if (items.Count > 0)
                {
                    reasons.Add(string.Format("[{0}] {1}", LocalizationExtensions.Localize("Report/Scratches").ToUpper(), JoinList(items)));
                }
            }

            builder.Append(string.Join(" ", reasons));

            lines.Add(builder.ToString());
        }

        /// <summary>
        /// Comma-joins the items and adds a period only when there are two or more. For example,
        /// [a] gives "a" and [a, b] gives "a, b."; an empty list gives "".
        /// </summary>
        protected static string JoinList(IList<string> items)
        {
            string finalString = string.Join(", ", items);
            if (items.Count > 1)
            {
                finalString += ".";
            }
            return finalString;
        }

        /// <summary>
        /// Puts any existing DebugInfo text before the engine version lines and skips blank eval
        /// and focus versions. The result is stored back without trailing line breaks.
        /// </summary>
        protected virtual void BuildDebugInfo(IDictionary<string, string> strings)
        {
            var builder = new StringBuilder();

            string debugInfo;
            if (strings.TryGetValue("DebugInfo", out debugInfo))
            {
                builder.AppendLine(debugInfo);
            }

            builder.AppendLine("ImageEngineVersion = " + CLibSupport.ImageEngineVersion);
            if (!CLibSupport.EvalEngineVersion.IsNullOrWhiteSpace())
            {
                builder.AppendLine("EvalEngineVersion = " + CLibSupport.EvalEngineVersion);
            }

            if (!CLibSupport.SharedFocusVersion.IsNullOrWhiteSpace())
            {
                builder.AppendLine("SharedFocusVersion = " + CLibSupport.SharedFocusVersion);
            }

            strings["DebugInfo"] = builder.ToString().TrimEnd('\r', '\n');
        }
    }
}
