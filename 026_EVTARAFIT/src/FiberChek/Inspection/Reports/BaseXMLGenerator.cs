/*
 * Turns inspection results into XML report data: header details, profile criteria, optical power
 * readings, per-zone pass/fail results, localized label text and base64-encoded images. Subclasses
 * implement CreateXMLReportSource and call the protected writers while their own XmlTextWriter
 * sits inside an open element. The caller sets the public properties before generating, and
 * ReportManager must be assigned first because FormatDate, GenerateProfileCriteria and
 * GenerateHeaderInformation read it directly. GenerateZones writes each zone's verdicts and also
 * fills a caller-supplied StringBuilder with failure text. It does this one zone at a time through
 * BuildAnalysisDetails, then adds core saturation and epoxy ring text through
 * BuildCoreSaturationEpoxyRingDetails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;

using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST.MCOSST;
using Newtonsoft.Json;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
	/// <summary>
	/// Holds the per-report settings shared by every writer method. Subclasses supply the report
	/// assembly in CreateXMLReportSource.
	/// </summary>
	public abstract class BaseXMLGenerator
	{
		#region Public/Internal Member Variables
		/// <summary>
		/// Set by the constructor. GenerateHeaderInformation may write a different, stored user
		/// info for imported inspections, but it leaves this property unchanged.
		/// </summary>
		public IUserInfo UserInfo
		{
			get;
			set;
		}

		public ReportFormat Format
		{
			get;
			set;
		}

		/// <summary>
		/// When non-empty, the header writes this value as both FiberId and ShowFiberHeader.
		/// Otherwise the header falls back to the user info's fiber ID.
		/// </summary>
		public string FiberName
		{
			get;
			set;
		}

		/// <summary>
		/// DateTime.MinValue means no calibration date, and the header then leaves out the
		/// CalibrationDate element.
		/// </summary>
		public DateTime CalibrationDate
		{
			get;
			set;
		}

		/// <summary>
		/// A null value leaves out the DeviceType element from the header.
		/// </summary>
		public string DeviceType
		{
			get;
			set;
		}

		/// <summary>
		/// Supplies the report culture, the profile-criteria switch, the selected microscope and
		/// the connector comments. Any method that reads it throws if it is left unassigned.
		/// </summary>
		public InspectionReport ReportManager
		{
			get;
			set;
		}

		/// <summary>
		/// Unicode micron strings and their HTML character-reference forms. BuildAnalysisDetails
		/// uses them to rewrite failure text held in the analysis-details builder.
		/// </summary>
		public const string UNICODE_MICRON = "µm";
		public const string HTML_MICRON = "&#181;m";
		public const string UNICODE_MICRON2 = "µm²";
		public const string HTML_MICRON2 = "&#181;m&#178;";

		protected const string HIDE_ELEMENT = "display:none;";
		/// <summary>
		/// Pixel bounds that WriteLogoToXml scales oversized logos down to.
		/// </summary>
		protected const int MAX_LOGO_HEIGHT = 90;
		protected const int MAX_LOGO_WIDTH = 120;
		#endregion


		#region Public Static Methods

		/// <summary>
		/// Renders the image at its own width and height through GetImageStream. ToArray copies
		/// only the bytes written, so the base64 text covers exactly the saved image.
		/// </summary>
		public static string GetBase64ImageAsJpg(FCProImage image)
		{
			using (MemoryStream stream = GetImageStream(image, image.Width, image.Height, "JPG"))
			{
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Writes the rendered image as base64 element text. GetBuffer returns the whole backing
		/// array, which can be longer than the data, so the stream's Length bounds what gets
		/// encoded.
		/// </summary>
		public static void WriteImageToBase64Xml(FCProImage image, int width, int height, XmlWriter writer, string element)
		{
			using (MemoryStream stream = GetImageStream(image, width, height, "PNG"))
			{
				string tag = Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length); 
				writer.WriteElementString(element, tag);
			}
		}

		/// <summary>
		/// Saves image.Image directly through the graphics engine, with none of the width, height
		/// or flag arguments GetImageStream passes. WriteBase64 then encodes the bytes straight
		/// into the element.
		/// </summary>
		public static void WriteImageToBase64Xml(FCProImage image, XmlWriter writer, string element)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				GraphicsEngine.Current.Save(image.Image, stream, ImageFormat.Png);

				writer.WriteStartElement(element);
				writer.WriteBase64(stream.GetBuffer(), 0, (int)stream.Length);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Serializes the image's overlay with the framework type mappers. The result is written as
		/// compressed base64 JSON text, not as image bytes.
		/// </summary>
		public static void WriteOverlayToBase64Xml(FCProImage image, XmlWriter writer, string element)
		{
			var serializer = new MCOSSTSerializer();
			serializer.Serialize(image.Overlay, FrameworkTypeMappers.Mappers);

			writer.WriteStartElement(element);
			writer.WriteString(serializer.GetCompressedBase64JSON());
			writer.WriteEndElement();
		}

		/// <summary>
		/// The caller owns and must dispose the returned stream. If saving throws, the error is
		/// logged and the stream comes back anyway, possibly empty or partial, so callers encode
		/// whatever bytes it holds instead of failing.
		/// </summary>
		public static MemoryStream GetImageStream(FCProImage image, int width, int height, string format)
		{
			var stream = new MemoryStream();

			try
			{
				image.Save(stream, ImageFormat.Png, width, height, true);
			}
			catch (Exception ex)
			{
				FCProCore.Logger.Error("Error flattening overlays into image.", ex);
			}
			return stream;
		}
		#endregion


		#region Constructors

		public BaseXMLGenerator(IUserInfo userinfo, ReportFormat format)
		{
			this.UserInfo = userinfo;
			this.Format = format;
		}
		#endregion


		#region Public Methods

		/// <summary>
		/// Subclasses build the complete report source here, using the protected writers below.
		/// </summary>
		public abstract Stream CreateXMLReportSource(CombinedInspectionResult result, 
													  string reportName, 
													  bool saveSupportFiles,
													  string reportFolder);

		#endregion


		#region Protected Methods

		/// <summary>
		/// DateTime.ToString with only a format provider uses the general date/time pattern of
		/// ReportManager.ReportCulture.
		/// </summary>
		protected string FormatDate(DateTime timeStamp)
		{
			return timeStamp.ToString(ReportManager.ReportCulture);
		}

		/// <summary>
		/// Picks the combined evaluation first, then the high-magnification result, then the
		/// low-magnification result, and returns null when none exist. If HighMagResult exists, its
		/// Evaluation is returned even when that is null, and the low-magnification result is not
		/// consulted.
		/// </summary>
		protected EvaluationResult GetEvaluationResult(CombinedInspectionResult result)
		{
			EvaluationResult eval = null;

			if (result.CombinedEvaluation != null)
			{
				eval = result.CombinedEvaluation;
			}
			else
			{
				if (result.HighMagResult != null)
				{
					eval = result.HighMagResult.Evaluation;
				}
				else
				{
					if (result.LowMagResult != null)
					{
						eval = result.LowMagResult.Evaluation;
					}
				}
			}
			return eval;
		}

		/// <summary>
		/// Maps a focus region to one of the fixed base64 strings written as FocusBarColor. Any
		/// region other than the three named cases gets the default string.
		/// </summary>
		protected static string GetXMLReportFocusColor(FocusRegion region)
		{
			string imageData;
			switch (region)
			{
				case FocusRegion.RED:
					imageData = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY/gxcSJW/NlAFRMbqAIAKbwUTQt+HmAAAAAASUVORK5CYII=";
					break;
				case FocusRegion.YELLOW:
					imageData = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAYAAACji9dXAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsIAAA7CARUoSoAAAAAbSURBVBhXY/j/fsJ/JgYgwEYw/H+kikuWgQEAHs4Gl/qjrDIAAAAASUVORK5CYII=";
					break;
				case FocusRegion.GREEN:
					imageData = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY5jwdgJWbHVfFxPf1wUAF0QT85j9k+EAAAAASUVORK5CYII=";
					break;
				default:
					imageData = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY5g4/wlWbOB1EBN7HQQAFG4T2ysqMKUAAAAASUVORK5CYII=";
					break;
			}
			return imageData;
		}

		/// <summary>
		/// Fixed base64 string that the header always writes as FocusBarBackground, even when no
		/// image supplies focus data.
		/// </summary>
		protected static string GetXMLReportFocusBackground()
		{
			return "iVBORw0KGgoAAAANSUhEUgAAAAEAAAAMCAIAAAAs6UAAAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAAVSURBVBhXY3j27BlWfO/ePUx87x4AAd0fyejUhQkAAAAASUVORK5CYII=";
		}

		/// <summary>
		/// Writes a CompanyLogo element only when the logo path exists. Any load or save error is
		/// logged and swallowed, so a bad logo file just leaves the element out.
		/// </summary>
		public static void WriteLogoToXml(IUserInfo userInfo, XmlTextWriter xmlWriter)
		{
			if (File.Exists(userInfo.CompanyLogo))
			{
				try
				{
					FileInfo logo = new FileInfo(userInfo.CompanyLogo);
					if (logo.Exists)
					{
						Image image = GraphicsEngine.Current.FromFile(logo.FullName);

						//Resize image if necessary
						int newWidth = image.Width;
						int newHeight = image.Height;
						// Scaling applies only when a side exceeds its bound. Products are
						// computed before dividing, so integer division truncates once. Portrait
						// 100x200 becomes 45x90. Landscape 300x150 becomes min(120, 180)=120 wide
						// and 150*120/300=60 high. Landscape 200x180 becomes min(120, 100)=100
						// wide and 90 high. A square of any oversized size becomes 90x90, below
						// the 120 width bound.
						if (image.Width > MAX_LOGO_WIDTH || image.Height > MAX_LOGO_HEIGHT)
						{
							if (image.Height > image.Width) //Is profile
							{
								newHeight = MAX_LOGO_HEIGHT;
								newWidth = image.Width * MAX_LOGO_HEIGHT/image.Height;
							}
							else if (image.Width > image.Height) //Is landscape
							{
								newWidth = Math.Min(MAX_LOGO_WIDTH, image.Width * MAX_LOGO_HEIGHT/image.Height);
								newHeight = image.Height * newWidth/image.Width;
							}
							else //Is square	
							{
								newHeight = newWidth = MAX_LOGO_HEIGHT;
							}
						}

						//Create base64-encoded image and write it out.
						using (MemoryStream stream = new MemoryStream())
						{
							// Re-encodes the logo as PNG at the computed size. Images within
							// bounds keep their original dimensions.
							GraphicsEngine.Current.Save(image, stream, ImageFormat.Png, newWidth, newHeight);
							xmlWriter.WriteElementString("CompanyLogo", Convert.ToBase64String(stream.ToArray()));
						}
					}
				}
				catch (Exception ex)
				{
					FCProCore.Logger.Error("Unable to create logo for report", ex);
				}
			}
		}

		/// <summary>
		/// Returns true if the values represent a non-default profile
		/// </summary>
		/// <param name="profile"></param>
		/// <returns>Returns true if the values represent a non-default profile</returns>
		protected bool IsProfileAdvanced(InspectionProfile profile)
		{
			// A criterion counts as unset when it holds its type's maximum (for maxima) or 0 (for
			// minima). A profile is advanced as soon as any zone sets any listed dirt, chip or
			// defect-area-sum criterion. Only the first NumberOfZones zones are checked, the loop
			// stops at the first advanced zone, and zero zones gives false.
			bool isAdvanced = false;

			for (int index = 0; index < profile.Criteria.NumberOfZones; index++)
			{
				InspectionZone criteriaZone = profile.Criteria.Zones[index];

				// any advanced values set?
				isAdvanced |= criteriaZone.MaximumDefectAreaSum < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumDirtArea < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumDirtAreaSum < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumDirtDiameter < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumDirtDiameterSum < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumNumDirtParticles < Int32.MaxValue;
				isAdvanced |= criteriaZone.MinimumDirtArea > 0;
				isAdvanced |= criteriaZone.MinimumDirtDiameter > 0;
				isAdvanced |= criteriaZone.MaximumChipArea < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumChipAreaSum < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumChipDiameter < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumChipDiameterSum < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumChipRadialExtent < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumChipRadialExtentSum < Double.MaxValue;
				isAdvanced |= criteriaZone.MaximumNumChipParticles < Int32.MaxValue;
				isAdvanced |= criteriaZone.MinimumChipArea > 0;
				isAdvanced |= criteriaZone.MinimumChipDiameter > 0;
				isAdvanced |= criteriaZone.MinimumChipRadialExtent > 0;
				if (isAdvanced)
				{
					break;
				}
			}
			return isAdvanced;
		}

		/// <summary>
		/// Writes nothing unless ReportManager.IncludeProfileCriteria is set. Otherwise it writes a
		/// ProfileCriteria element with profile-level values, then one Zone element per entry in
		/// Criteria.Zones. Numbers use invariant formatting here, unlike the zone results in
		/// GenerateZones.
		/// </summary>
		protected void GenerateProfileCriteria(InspectionProfile inspectionProfile, XmlTextWriter xmlWriter)
		{
			if (ReportManager.IncludeProfileCriteria) 
			{
				xmlWriter.WriteStartElement("ProfileCriteria");
				xmlWriter.WriteElementString("NumberOfZones", inspectionProfile.Criteria.NumberOfZones.ToInvariantString());
				xmlWriter.WriteElementString("FindScratches", inspectionProfile.FindScratches.ToInvariantString());
				xmlWriter.WriteElementString("FindDarkScratches", inspectionProfile.FindDarkScratches.ToInvariantString());
				xmlWriter.WriteElementString("CladdingDiameter", inspectionProfile.CladdingDiameter.ToInvariantString());
				xmlWriter.WriteElementString("CoreDiameter", inspectionProfile.CoreDiameter.ToInvariantString());
				xmlWriter.WriteElementString("FiberType", inspectionProfile.FiberType.ToInvariantString());

				// The epoxy ring gap and core saturation limits are written only when their
				// ReportCriteriaItem reports a non-default value.
				ReportCriteriaItem maxEpoxy = new ReportCriteriaItem(inspectionProfile.Criteria.MaxEpoxyRingGap, TranslationTables.Lookup("MaxEpoxyRingGap"));
				ReportCriteriaItem maxCoreSat = new ReportCriteriaItem(inspectionProfile.Criteria.MaxCoreSaturationPercent, TranslationTables.Lookup("MaxCoreSaturationPercent"));

				if (!maxEpoxy.IsDefaultValue)
					xmlWriter.WriteElementString("MaxEpoxyRingGap", maxEpoxy.ToString());
				if (!maxCoreSat.IsDefaultValue)
					xmlWriter.WriteElementString("MaxCoreSaturationPercent", maxCoreSat.ToString());

				// This loop walks the whole Zones collection, while IsProfileAdvanced and
				// GenerateZones go by NumberOfZones.
				foreach (InspectionZone zone in inspectionProfile.Criteria.Zones)
				{
					xmlWriter.WriteStartElement("Zone");

					xmlWriter.WriteElementString("Name", zone.Name);
					xmlWriter.WriteElementString("InnerDiam", zone.InnerDiameter.ToInvariantString());
					xmlWriter.WriteElementString("OuterDiam", zone.OuterDiameter.ToInvariantString());

					// Minimum criteria pass DefaultType.Zero, so a zero minimum counts as default
					// and is left out of the ScratchData group.
					ReportCriteriaItem[] scratchCriteria = {
						new ReportCriteriaItem(zone.MaximumNumScratches, TranslationTables.Lookup("Zone Criteria/MaximumNumScratches"), ReportCriteriaItem.NumericType.Integer),
						new ReportCriteriaItem(zone.MaximumScratchWidth, TranslationTables.Lookup("MaximumScratchWidth")),
						new ReportCriteriaItem(zone.MinimumScratchWidth, TranslationTables.Lookup("MinimumScratchWidth"), ReportCriteriaItem.DefaultType.Zero),
					};

					WriteCriteria(xmlWriter, scratchCriteria, "ScratchData");

					// For each area-sum criterion, the label key ends in A for absolute units and
					// B otherwise. These entries are built with the Decimal type and the Infinity
					// default, unlike the other items.
					ReportCriteriaItem[] defectCriteria = {
						new ReportCriteriaItem(zone.MaximumDefectDiameter, TranslationTables.Lookup("MaximumDefectDiameter")),
						new ReportCriteriaItem(zone.MaximumNumDefectParticles, TranslationTables.Lookup("MaximumNumDefectParticles"), ReportCriteriaItem.NumericType.Integer),
						new ReportCriteriaItem(zone.MinimumDefectDiameter, TranslationTables.Lookup("MinimumDefectDiameter"), ReportCriteriaItem.DefaultType.Zero),
						new ReportCriteriaItem(zone.MaximumDefectAreaSum, TranslationTables.Lookup(zone.MaxDefectAreaSumUnitType == UnitType.Absolute ? "MaximumDefectAreaSumA" : "MaximumDefectAreaSumB"), ReportCriteriaItem.NumericType.Decimal, ReportCriteriaItem.DefaultType.Infinity, 4),

					};
					WriteCriteria(xmlWriter, defectCriteria, "DefectData");

					// The result does not depend on the zone, so the DirtData and PitChipData
					// groups appear for every zone or for none.
					if (IsProfileAdvanced(inspectionProfile))
					{
						ReportCriteriaItem[] dirtCriteria = {
							new ReportCriteriaItem(zone.MaximumDirtDiameter, TranslationTables.Lookup("MaximumDirtDiameter")),
							new ReportCriteriaItem(zone.MaximumDirtArea, TranslationTables.Lookup("MaximumDirtArea")),
							new ReportCriteriaItem(zone.MaximumDirtDiameterSum, TranslationTables.Lookup("MaximumDirtDiameterSum")),
							new ReportCriteriaItem(zone.MaximumDirtAreaSum, TranslationTables.Lookup(zone.MaxDirtAreaSumUnitType == UnitType.Absolute ? "MaximumDirtAreaSumA" : "MaximumDirtAreaSumB"), ReportCriteriaItem.NumericType.Decimal, ReportCriteriaItem.DefaultType.Infinity, 4),
							new ReportCriteriaItem(zone.MaximumNumDirtParticles, TranslationTables.Lookup("MaximumNumDirtParticles"), ReportCriteriaItem.NumericType.Integer),
							new ReportCriteriaItem(zone.MinimumDirtDiameter, TranslationTables.Lookup("MinimumDirtDiameter"), ReportCriteriaItem.DefaultType.Zero),
							new ReportCriteriaItem(zone.MinimumDirtArea, TranslationTables.Lookup("MinimumDirtArea"), ReportCriteriaItem.DefaultType.Zero),										   
						};
						WriteCriteria(xmlWriter, dirtCriteria, "DirtData");

						ReportCriteriaItem[] pitChipCriteria = {
							new ReportCriteriaItem(zone.MaximumChipRadialExtent, TranslationTables.Lookup("MaximumChipRadialExtent")),
							new ReportCriteriaItem(zone.MaximumChipDiameter, TranslationTables.Lookup("MaximumChipDiameter")),
							new ReportCriteriaItem(zone.MaximumChipArea, TranslationTables.Lookup("MaximumChipArea")),
							new ReportCriteriaItem(zone.MaximumChipRadialExtentSum, TranslationTables.Lookup("MaximumChipRadialExtentSum")),
							new ReportCriteriaItem(zone.MaximumChipDiameterSum, TranslationTables.Lookup("MaximumChipDiameterSum")),
							new ReportCriteriaItem(zone.MaximumChipAreaSum, TranslationTables.Lookup(zone.MaxChipAreaSumUnitType == UnitType.Absolute ? "MaximumChipAreaSumA" : "MaximumChipAreaSumB"), ReportCriteriaItem.NumericType.Decimal, ReportCriteriaItem.DefaultType.Infinity, 4),
							new ReportCriteriaItem(zone.MaximumNumChipParticles, TranslationTables.Lookup("MaximumNumChipParticles"), ReportCriteriaItem.NumericType.Integer),
							new ReportCriteriaItem(zone.MinimumChipRadialExtent, TranslationTables.Lookup("MinimumChipRadialExtent"), ReportCriteriaItem.DefaultType.Zero),
							new ReportCriteriaItem(zone.MinimumChipDiameter, TranslationTables.Lookup("MinimumChipDiameter"), ReportCriteriaItem.DefaultType.Zero),
							new ReportCriteriaItem(zone.MinimumChipArea, TranslationTables.Lookup("MinimumChipArea"), ReportCriteriaItem.DefaultType.Zero),
						};
						WriteCriteria(xmlWriter, pitChipCriteria, "PitChipData");
					}

					// Closes this zone. The outer WriteEndElement after the loop closes
					// ProfileCriteria.
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Used for every criteria group despite the parameter name. The parent element is always
		/// written, so a group whose items are all default still appears as an empty element.
		/// </summary>
		private static void WriteCriteria(XmlTextWriter xmlWriter, ReportCriteriaItem[] scratchCriteria, string parentElement)
		{
			xmlWriter.WriteStartElement(parentElement);
			foreach (ReportCriteriaItem item in scratchCriteria)
			{
				if (!item.IsDefaultValue)
					xmlWriter.WriteElementString("Criteria", item.ToString());
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes one PowerReading per non-null linked OPM record, then an overall Result.
		/// final_result turns false on any failing reading, and sd records that at least one
		/// reading had a verdict. For example, Pass values true, null and false give an overall
		/// FAIL. If every Pass is null, no overall Result is written at all.
		/// </summary>
		protected void GeneratePowerReadings(CombinedInspectionResult result, XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("PowerReadings");

			bool final_result = true;
			bool sd = false;

			// Write xml here
			if (result.LinkedOPMReadings.Count > 0)
			{
				foreach (OPMRecord readingRecord in result.LinkedOPMReadings)
				{
					if (readingRecord != null)
					{
						xmlWriter.WriteStartElement("PowerReading");
						xmlWriter.WriteElementString("Units", readingRecord.Units);
						// The reference column shows "--" unless the reading was taken in
						// reference mode. "F3" and "F2" format with the current culture.
						xmlWriter.WriteElementString("Reference", readingRecord.IsRefMode ? readingRecord.Reference.ToString("F3") : "--");
						xmlWriter.WriteElementString("Level", readingRecord.Reading.ToString("F3"));
						xmlWriter.WriteElementString("Wave", readingRecord.Wavelength.ToString());
						xmlWriter.WriteElementString("Freq", FormatFrequency(readingRecord.Frequency));
						// Limit, colour and result are written only when the reading has a
						// pass/fail verdict. Pass is blue (#0000FF) and fail is red (#FF0000).
						if (readingRecord.Pass.HasValue)
						{
							xmlWriter.WriteElementString("Limit", readingRecord.Limit.ToString("F2"));
							xmlWriter.WriteElementString("PassFailColor", readingRecord.Pass.Value ? "#0000FF" : "#FF0000");
							xmlWriter.WriteElementString("Result", readingRecord.Pass.Value ? "PASS".Localize() : "FAIL".Localize());
							if (!readingRecord.Pass.Value)
							{
								final_result = false;
							}
							sd = true;
						}
						xmlWriter.WriteElementString("Notes", readingRecord.Notes);
						xmlWriter.WriteEndElement();
					}
				}
			}
			// write the overall result here
			if (sd)
			{
				xmlWriter.WriteElementString("Result", final_result ? "PASS".Localize() : "FAIL".Localize());
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Zero or negative frequencies give an empty string. 270 and 330 are shown as whole hertz,
		/// for example "270 Hz". Any other value is divided by 1000 and shown in kHz, so 2000 gives
		/// "2 kHz" and 1500 gives "1.5 kHz", using the current culture's decimal separator.
		/// </summary>
		protected string FormatFrequency(int frequency)
		{
			if (frequency > 0)
			{
				switch (frequency)
				{
					case 270:
					case 330:
						return frequency + " Hz";

					default:
						return (frequency/1000.0).ToString() + " kHz";
				}
			}

			return String.Empty;
		}

		protected void GenerateHeaderInformation(CombinedInspectionResult result, // Need extended inspection result info
										   InspectionProfile inspectionProfile,
										   XmlTextWriter xmlWriter,
										   string reportName,
										   bool includeDetailComments)
		{
			// Works on a local copy of the reference so that a substituted user info affects only
			// this header.
			IUserInfo userInfo = UserInfo;

			if (result.AuxInfoPersistent.HasProperty("INSPECTIONSOURCE"))
			{
				SCFMicroscope.INSPECTION_SOURCE inspSource = (SCFMicroscope.INSPECTION_SOURCE) result.AuxInfoPersistent.Get("INSPECTIONSOURCE");
				if (result.AuxInfoPersistent.HasProperty("USERINFO"))
				{
					// For imported inspections with a stored USERINFO, the stored object is merged
					// with the current user info and written in its place.
					if (inspSource == SCFMicroscope.INSPECTION_SOURCE.Import)
					{
						var storedUserInfo = result.AuxInfoPersistent.Get("USERINFO") as UserInfo;
						storedUserInfo.MergeFrom(userInfo);
						userInfo = storedUserInfo;
					}
				}
			}

			// ReportDate is the generation time and Date is the inspection time, both formatted in
			// the report culture.
			xmlWriter.WriteElementString("ReportDate", FormatDate(DateTime.Now)); // Should be the current time
			xmlWriter.WriteElementString("Date", FormatDate(result.InspectionTimeStamp));

			// All further header fields are written only when user info is available. The two
			// dates above are always written.
			if (userInfo != null)
			{
				xmlWriter.WriteElementString("CompanyName", userInfo.Company);
				xmlWriter.WriteElementString("Customer", userInfo.Customer);
				xmlWriter.WriteElementString("CompanyLocation", userInfo.Location);
				xmlWriter.WriteElementString("CompanyOperator", userInfo.Operator);
				xmlWriter.WriteElementString("CompanyOperatorID", userInfo.OperatorID);
				// The EIN field exists only on the concrete UserInfo type, so it is written only
				// for that type and only in the BT edition.
				if (FCProEnvironment.IsBTEdition && userInfo is UserInfo)
				{
					xmlWriter.WriteElementString("CompanyEIN", ((UserInfo)userInfo).EINField.Value);
				}
				WriteLogoToXml(userInfo, xmlWriter);
				xmlWriter.WriteElementString("FileName", reportName);
				xmlWriter.WriteElementString("FiberType", FiberTypeUtils.GetName(inspectionProfile.FiberType));
				xmlWriter.WriteElementString("JobNo", userInfo.JobID);
				xmlWriter.WriteElementString("CableId", userInfo.CableID);

				// A device type saved with the result wins. Otherwise a case-insensitive match on
				// the selected microscope's full name against a fixed name marks the result as the
				// side probe type. That type omits ConnectorNo.
				var deviceType = SCFDeviceType.UNKNOWN;
				if (result.AuxInfoPersistent.HasProperty("OrcaDeviceType"))
				{
					deviceType = (SCFDeviceType)result.AuxInfoPersistent.Get("OrcaDeviceType");
				}
				else
				{
					if (ReportManager.SelectedMicroscope != null && string.Compare(ReportManager.SelectedMicroscope.FullName, "Sidewinder", true) == 0)
					{
						deviceType = SCFDeviceType.SIDEWINDER_PROBE;
					}
				}
				if (deviceType != SCFDeviceType.SIDEWINDER_PROBE)
				{
					xmlWriter.WriteElementString("ConnectorNo", userInfo.ConnectorID);
				}

				// Focus data comes from the low-magnification image if present, otherwise from the
				// high-magnification image. The region is written as its integer enum value.
				// Quality is scaled to a percentage and rounded away from zero, so 0.875 gives 88.
				SingleInspectionResult sinResult = null;
				if (result.LowMagResult != null && result.LowMagResult.Image != null)
				{
					sinResult = result.LowMagResult;
				}
				else if (result.HighMagResult != null && result.HighMagResult.Image != null)
				{
					sinResult = result.HighMagResult;
				}
				if (sinResult != null)
				{
					xmlWriter.WriteElementString("FocusRegion", ((int)sinResult.Image.Metadata.FocusRegion).ToString());
					xmlWriter.WriteElementString("FocusValue", Math.Round(sinResult.Image.Metadata.FocusQuality * 100, MidpointRounding.AwayFromZero).ToString());
					xmlWriter.WriteElementString("FocusBarColor", GetXMLReportFocusColor(sinResult.Image.Metadata.FocusRegion));
				}
				xmlWriter.WriteElementString("FocusBarBackground", GetXMLReportFocusBackground());
				if (CalibrationDate != DateTime.MinValue)
				{
					// Unlike the other dates, the calibration date uses the short date pattern of
					// the current culture, not ReportCulture.
					xmlWriter.WriteElementString("CalibrationDate", CalibrationDate.ToString("d", CultureInfo.CurrentCulture));
				}

				if (result.AuxInfoPersistent.HasProperty("MicroscopeSerialNo"))
				{
					xmlWriter.WriteElementString("SerialNumber", result.AuxInfoPersistent.GetString("MicroscopeSerialNo"));
				}

				if (DeviceType != null)
				{
					xmlWriter.WriteElementString("DeviceType", DeviceType);
				}
				// Holds the separator-plus-name suffix appended to the user info's fiber ID. It
				// stays empty unless the else branch below sets it.
				string fieldSeparator = "";

				if (FiberName != null && FiberName.Length > 0)
				{
					xmlWriter.WriteElementString("FiberId", FiberName);
					xmlWriter.WriteElementString("ShowFiberHeader", FiberName);
				}
				else
				{
					// Without a fiber name, FiberId comes from the user info. ShowFiberHeader is
					// written only when userInfo is the concrete UserInfo type.
					if (!MiscUtils.IsNullOrEmpty(FiberName) && userInfo is UserInfo)
					{
						fieldSeparator = ((UserInfo)userInfo).FieldSeparatorField.Value + FiberName;
					}
					xmlWriter.WriteElementString("FiberId", userInfo.FiberID + fieldSeparator);
					if (userInfo is UserInfo) xmlWriter.WriteElementString("ShowFiberHeader", ((UserInfo)userInfo).FiberIDNameField.Value);
				}

				// GPS data is left out when it is blank or exactly "NA,NA,NA".
				if (result.AuxInfoPersistent.HasProperty("GPSData"))
				{
					var location = result.AuxInfoPersistent.GetString("GPSData");
					if (!string.IsNullOrWhiteSpace(location) && !location.Equals("NA,NA,NA"))
						xmlWriter.WriteElementString("GPSData", location);
				}

				// ATT edition only: a non-empty tray/slot from user info takes precedence over one
				// saved with the result.
				if (FCProEnvironment.IsATTEdition)
				{
					if (userInfo is UserInfo && !String.IsNullOrEmpty(((UserInfo)userInfo).TraySlotField.Value))
					{
						xmlWriter.WriteElementString("TraySlot", ((UserInfo)userInfo).TraySlotField.Value);
					}
					else if (result.AuxInfoPersistent.HasProperty("TraySlot"))
					{
						xmlWriter.WriteElementString("TraySlot", result.AuxInfoPersistent.GetString("TraySlot"));
					}
				}

				// Only the first two custom fields are written, as UserField1 and UserField2. The
				// loop breaks once the count passes 1.
				int customFieldCount = 0;
				if (userInfo is UserInfo)
				{
					foreach (InfoField customField in ((UserInfo)userInfo).CustomFields)
					{
						switch (customFieldCount)
						{
							case 0:
								xmlWriter.WriteElementString("UserField1Name", customField.Name);
								xmlWriter.WriteElementString("UserField1Value", customField.Value);

								break;

							case 1:
								xmlWriter.WriteElementString("UserField2Name", customField.Name);
								xmlWriter.WriteElementString("UserField2Value", customField.Value);
								break;
						}
						customFieldCount++;

						if (customFieldCount > 1)
						{
							break;
						}
					}
				}

				// Joins job comments, result comments and connector comments, putting "<br/>" only
				// between non-empty parts. Job "A" and result "B" give "A<br/>B". A null job
				// comment plus "B" gives "B", because C# concatenation treats null as empty. The
				// writer escapes the markup as element text.
				string mergedComments = userInfo.JobComments;
				if (includeDetailComments)
				{
					if (!MiscUtils.IsNullOrEmpty(result.Comments))
					{
						if (mergedComments != null && mergedComments.Length > 0)
						{
							mergedComments += "<br/>";
						}
						mergedComments += result.Comments;
					}
					if (!MiscUtils.IsNullOrEmpty(ReportManager.ConnectorComments))
					{
						if (mergedComments != null && mergedComments.Length > 0)
						{
							mergedComments += "<br/>";
						}
						mergedComments += ReportManager.ConnectorComments;
					}
				}
				xmlWriter.WriteElementString("Comments", mergedComments);
			}
		}

		#endregion


		#region Static Helper Methods

		/// <summary>
		/// Pairs a localization key with a label token. GenerateLocalizedLabels strips the brackets
		/// to form XML element names, so bracketed and bare tokens produce the same kind of name.
		/// Some keys appear more than once with different tokens, giving several label elements
		/// with the same text. Entries are emitted in array order.
		/// </summary>
		protected static StaticTextMap[] STATIC_TEXTMAP = {
            new StaticTextMap("Report/Fiber Inspection","[LBL_FIBER_INSPECTION]"),
            new StaticTextMap("Report/Report Date","[LBL_REPORT_DATE]"),
            new StaticTextMap("Report/Inspection Date","[LBL_INSPECTION_DATE]"),
            new StaticTextMap("Report/Customer","[LBL_CUSTOMER_NAME]"),
            new StaticTextMap("Report/Company Name","[LBL_COMPANY_NAME]"),
            new StaticTextMap("Report/Company Location","[LBL_COMPANY_LOCATION]"),
            new StaticTextMap("Report/Operator","[LBL_OPERATOR]"),
            new StaticTextMap("Report/Operator ID","[LBL_OPERATOR_ID]"),
            new StaticTextMap("Report/Fiber Information","[LBL_FIBER_INFORMATION]"),
            new StaticTextMap("Report/Project Information","[LBL_PROJECT_INFORMATION]"),
            new StaticTextMap("Report/File Name","[LBL_FILE_NAME]"),
            new StaticTextMap("Report/Fiber Type","[LBL_FIBER_TYPE]"),
            new StaticTextMap("Report/Job ID","[LBL_JOB_NO]"),
            new StaticTextMap("Report/Cable ID","[LBL_CABLE_NO]"),
            new StaticTextMap("Report/Connector ID","[LBL_CONNECTOR_NO]"),
            new StaticTextMap("Report/Fiber ID","[LBL_FIBER_ID]"),
            new StaticTextMap("Report/Comments","[LBL_COMMENTS]"),
            new StaticTextMap("Report/Inspection Summary","[LBL_INSPECTION_SUMMARY]"),
            new StaticTextMap("Report/Test Summary","[LBL_TEST_SUMMARY]"),
			new StaticTextMap("Report/Summary","[LBL_SUMMARY]"),
            new StaticTextMap("Report/ProfileName","[LBL_PROFILE_NAME]"),
            new StaticTextMap("Report/Zone","[LBL_ZONE]"),
            new StaticTextMap("Report/Defects","[LBL_DEFECTS]"),
            new StaticTextMap("Report/Contamination","[LBL_CONTAMINATION]"),
            new StaticTextMap("Report/Pit/Chips","[LBL_PIT_CHIPS]"),
            new StaticTextMap("Report/Scratches","[LBL_SCRATCHES]"),
            new StaticTextMap("Report/Power Measurement","[LBL_POWER_MEASUREMENT]"),
            new StaticTextMap("Report/Level","[LBL_LEVEL]"),
            new StaticTextMap("Report/Unit","[LBL_UNIT]"),
            new StaticTextMap("Report/Wavelength","[LBL_WAVELENGTH]"),
            new StaticTextMap("Report/Frequency","[LBL_FREQUENCY]"),
            new StaticTextMap("Report/Notes","[LBL_NOTES]"),
            new StaticTextMap("Report/Low Magnification","[LBL_LOW_MAG]"),
            new StaticTextMap("Report/High Magnification","[LBL_HIGH_MAG]"),
            new StaticTextMap("Report/Show Overlays","[LBL_SHOW_OVERLAYS1]"),
            new StaticTextMap("Report/Show Overlays","[LBL_SHOW_OVERLAYS2]"),
            new StaticTextMap("Report/Scratch View","[LBL_SCRATCH_VIEW]"),
            new StaticTextMap("Report/Analysis Details","[LBL_ANALYSIS_DETAILS]"),
            new StaticTextMap("Report/Page #","[LBL_PAGE_NO]"),
			new StaticTextMap("AboutCopyright","[LBL_COPYRIGHT]"),
            new StaticTextMap("PASS","[LBL_PASS]"),
            new StaticTextMap("FAIL", "[LBL_FAIL]"),
			// OPtical Report
			new StaticTextMap("Report/Title","[LBL_TITLE]"),
			new StaticTextMap("Report/Fiber","[LBL_FIBER]"),
			new StaticTextMap("Report/ViewDetails","[LBL_VIEW_DETAILS]"),
			new StaticTextMap("Result","[LBL_RESULT]"),
			new StaticTextMap("Limit","[LBL_LIMIT]"),
			new StaticTextMap("Report/OpticalRptAbsolute","[LBL_OPTICALRPT_ABSOLUTEPOWER]"),
			new StaticTextMap("Report/OpticalRptRelative","[LBL_OPTICALRPT_RELATIVEPOWER]"),
			new StaticTextMap("Report/OpticalRptCriteria","[LBL_OPTICALRPT_CRITERIA]"),
			new StaticTextMap("Report/Fiber ID","[LBL_OPTICALRPT_FIBERID]"),
			new StaticTextMap("Report/MeasurementMode","[LBL_OPTICALRPT_MEASUREMENTMODE]"),
			new StaticTextMap("Reference","[LBL_OPTICALRPT_REF]"),
			new StaticTextMap("Report/OpticalRptAuto","[LBL_OPTICALRPT_AUTO]"),
			new StaticTextMap("Report/OpticalRptTone","[LBL_OPTICALRPT_TONE]"),
			new StaticTextMap("Result","[LBL_OPTICALRPT_RESULT]"),
			new StaticTextMap("Report/OpticalRptThresholdSet","[LBL_THRESHOLDSET]"),
			new StaticTextMap("Report/OpticalRptThresholdOver","[LBL_THRESHOLDOVER]"),
			new StaticTextMap("Report/OpticalRptThresholdPass","[LBL_THRESHOLDPASS]"),
			new StaticTextMap("Report/OpticalRptThresholdWarn","[LBL_THRESHOLDWARN]"),
			new StaticTextMap("Report/OpticalRptTimestamp","[LBL_OPTICALRPT_TIMESTAMP]"),
			new StaticTextMap("Report/OpticalRptProjectName","[LBL_OPTICALRPT_PROJECTNAME]"),
			new StaticTextMap("Report/DeviceType","[LBL_DEVICE_TYPE]"),
			new StaticTextMap("Serial Number","[LBL_SERIAL_NUMBER]"),
			new StaticTextMap("Report/OpticalRptCalibrationDate","[LBL_CALIBRATION_DATE]"),
			new StaticTextMap("Report/GPSData","[LBL_GPS_DATA]"),
			new StaticTextMap("Focus:","[LBL_FOCUS]"),
            // OLTS-85Report
            new StaticTextMap("Report/OLTS85/ReportName","LBL_OLTS85RPT_RPTNAME"),
            new StaticTextMap("Report/OLTS85/Site","LBL_OLTS85RPT_SITE"),
            new StaticTextMap("Report/OLTS85/CableLabel","LBL_OLTS85RPT_CABLE_LABEL"),
            new StaticTextMap("Report/OLTS85/CableName","LBL_OLTS85RPT_CABLE_NAME"),
            new StaticTextMap("Report/OLTS85/TimeStamp","LBL_OLTS85RPT_TIMESTAMP"),
            new StaticTextMap("Report/OLTS85/LocalSerNo","LBL_OLTS85RPT_LOCALSERNO"),
            new StaticTextMap("Report/OLTS85/Limit","LBL_OLTS85RPT_LIMIT"),
            new StaticTextMap("Report/OLTS85/RemoteSerNo","LBL_OLTS85RPT_REMOTESERNO"),
            new StaticTextMap("Report/OLTS85/CableType","LBL_OLTS85RPT_CABLETYPE"),
            new StaticTextMap("Report/OLTS85/LocalAdapter","LBL_OLTS85RPT_LOCALADAPTER"),
            new StaticTextMap("Report/OLTS85/OperName","LBL_OLTS85RPT_OPERNAME"),
            new StaticTextMap("Report/OLTS85/RemoteAdapter","LBL_OLTS85RPT_REMOTEADAPTER"),
            new StaticTextMap("Report/OLTS85/ConnectorName","LBL_OLTS85RPT_CONNECTORNAME"),
            new StaticTextMap("Report/OLTS85/Length","LBL_OLTS85RPT_LENGTH"),
            new StaticTextMap("Report/OLTS85/Connectors","LBL_OLTS85RPT_CONNECTORS"),
            new StaticTextMap("Report/OLTS85/LengthLimit","LBL_OLTS85RPT_LENGTHLIMIT"),
            new StaticTextMap("Report/OLTS85/Splices","LBL_OLTS85RPT_SPLICES"),
            new StaticTextMap("Report/OLTS85/PropagationDelay","LBL_OLTS85RPT_PROPAGATIONDELAY"),
            new StaticTextMap("Report/OLTS85/LocalCalDate","LBL_OLTS85RPT_LOCALCALDATE"),
            new StaticTextMap("Report/OLTS85/RefractionIndex","LBL_OLTS85RPT_REFRACTIONINDEX"),
            new StaticTextMap("Report/OLTS85/RemoteCalDate","LBL_OLTS85RPT_REMOTECALDATE"),
            new StaticTextMap("Report/OLTS85/RefScheme","LBL_OLTS85RPT_REFSCHEME"),
            new StaticTextMap("Report/OLTS85/Measurement","LBL_OLTS85RPT_MEASUREMENT"),
            new StaticTextMap("Report/OLTS85/Wavelength","LBL_OLTS85RPT_WAVELENGTH"),
            new StaticTextMap("Report/OLTS85/Fiber1","LBL_OLTS85RPT_FIBER1"),
            new StaticTextMap("Report/OLTS85/Fiber2","LBL_OLTS85RPT_FIBER2"),
            new StaticTextMap("Report/OLTS85/LR","LBL_OLTS85RPT_LR"),
            new StaticTextMap("Report/OLTS85/RL","LBL_OLTS85RPT_RL"),
            new StaticTextMap("Report/OLTS85/Result","LBL_OLTS85RPT_RESULT"),
            new StaticTextMap("Report/OLTS85/LossdB","LBL_OLTS85RPT_LOSSDB"),
            new StaticTextMap("Report/OLTS85/LimitdB","LBL_OLTS85RPT_LIMITDB"),
            new StaticTextMap("Report/OLTS85/MargindB","LBL_OLTS85RPT_MARGINDB"),
            new StaticTextMap("Report/OLTS85/AbsdBm","LBL_OLTS85RPT_ABSDBM"),
			new StaticTextMap("Report/OLTS85/NetworkLimits","LBL_OLTS85RPT_NETWORKLIMITS"),
            new StaticTextMap("Report/OLTS85/Results","LBL_OLTS85RPT_RESULTS"),
            new StaticTextMap("Report/OLTS85/CompNetworks","LBL_OLTS85RPT_COMPNETWORKS"),
            new StaticTextMap("Report/OLTS85/Printed","LBL_OLTS85RPT_PRINTED"),
            new StaticTextMap("Report/OLTS85/Signature","LBL_OLTS85RPT_SIGNATURE"),
            new StaticTextMap("Report/OLTS85/DeviceName","LBL_OLTS85RPT_DEVICENAME"),
            new StaticTextMap("Report/OLTS85/DeviceSoftware","LBL_OLTS85RPT_DEVICESOFTWARE"),
            new StaticTextMap("Report/OLTS85/ReportingSoftware","LBL_OLTS85RPT_REPORTINGSOFTWARE"),
            new StaticTextMap("Report/OLTS85/FiberEndFaces","LBL_OLTS85RPT_FIBERENDFACES"),
            new StaticTextMap("Report/OLTS85/Tier1Inspection","LBL_OLTS85RPT_TIER1INSPECTION"),
            new StaticTextMap("Report/OLTS85/FiberNum","LBL_OLTS85RPT_FIBERNUM"),
            new StaticTextMap("Report/OLTS85/ConsiderPF","LBL_OLTS85RPT_CONSIDERPF"),
            new StaticTextMap("Report/OLTS85/Polarity","LBL_OLTS85RPT_POLARITY"),
            // Profile
            new StaticTextMap("Report/ConnectorName","LBL_INSPECTION_CONNECTORNAME"),
            new StaticTextMap("Report/Analysis Profile Criteria","LBL_INSPECTION_CRITERIA"),
            new StaticTextMap("Number of Zones:","LBL_NUMBER_OF_ZONES"),
            new StaticTextMap("Find scratches","LBL_FIND_SCRATCHES"),
            new StaticTextMap("Find dark scratches","LBL_FIND_DARKSCRATCHES"),
            new StaticTextMap("Cladding Diameter (µm):","LBL_CLADDING_DIAMETER"),
            new StaticTextMap("Core Diameter (µm):","LBL_CORE_DIAMETER"),
            new StaticTextMap("MaxEpoxyRingGap","LBL_MAX_EPOXYRINGGAP"),
            new StaticTextMap("MaxCoreSaturationPercent","LBL_CORE_SATURATION"),
        };

		/// <summary>
		/// Key and label are fixed at construction because the setters are private.
		/// </summary>
		public class StaticTextMap
		{
			public StaticTextMap(string key, string lbl)
			{
				this.HtmlKey = key;
				this.HtmlLbl = lbl;
			}
			public string HtmlKey
			{
				get;
				private set;
			}
			public string HtmlLbl
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Writes one element per map entry under Labels, named by the label token without brackets
		/// and holding the localized key. Every token must therefore be a valid XML name once its
		/// brackets are removed.
		/// </summary>
		public static void GenerateLocalizedLabels(XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Labels");
			foreach (StaticTextMap item in STATIC_TEXTMAP)
			{
				if (item.HtmlKey == "AboutCopyright")
				{
					xmlWriter.WriteElementString(item.HtmlLbl.Replace("[", string.Empty).Replace("]", string.Empty), String.Format(item.HtmlKey.Localize(), DateTime.Now.Year.ToString()));
				}
				else
				{
					xmlWriter.WriteElementString(item.HtmlLbl.Replace("[", string.Empty).Replace("]", string.Empty), item.HtmlKey.Localize());
				}
			}

			// The tray/slot label exists only in the ATT edition, matching the TraySlot header
			// field.
			if (FCProEnvironment.IsATTEdition)
			{
				xmlWriter.WriteElementString("LBL_TRAY_SLOT", "Tray/Slot".Localize());
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Lower-cases the current UI culture name before matching. Japanese gets its own font, and
		/// every other culture, including en-US, gets the quoted family name. The quotes let a CSS
		/// font-family value contain a space.
		/// </summary>
		public static string GetLocalizedFont()
		{
			switch (Thread.CurrentThread.CurrentUICulture.Name.ToLower())
			{ 
				case "ja-jp":
					return "Meiryo";
				case "en-us":
				default:
					return "\"Segoe UI\"";
			}
		}

		#endregion

		/// <summary>
		/// evalResult.Zones and the profile's zones are indexed in parallel, so both must hold at
		/// least NumberOfZones entries in the same order. ZoneName comes from the evaluation, and
		/// the diameters come from the profile, formatted with the current culture.
		/// </summary>
		protected void GenerateZones(CombinedInspectionResult result,
									InspectionProfile inspectionProfile,
									XmlTextWriter xmlWriter,
									EvaluationResult evalResult,
									bool isAdvancedProfile,
									StringBuilder analysisDetails)
		{
			xmlWriter.WriteStartElement("Zones");

			for (int index=0; index<inspectionProfile.Criteria.NumberOfZones; index++)
			{
				xmlWriter.WriteStartElement("Zone");
				
				ZoneEvaluationResult zoneResult = evalResult.Zones[index];
				InspectionZone zoneInfo = inspectionProfile.Criteria.Zones[index];

				xmlWriter.WriteElementString("ZoneName", zoneResult.Name);
				xmlWriter.WriteElementString("ZoneInner", zoneInfo.InnerDiameter.ToString());
				xmlWriter.WriteElementString("ZoneOuter", zoneInfo.OuterDiameter.ToString());

                xmlWriter.WriteElementString("DefectsPassFailColor", zoneResult.PassesDefects ? "#0000FF" : "#FF0000");
				xmlWriter.WriteElementString("DefectsResult", zoneResult.PassesDefects ? "PASS".Localize() : "FAIL".Localize());
				// Contamination and pit/chip verdicts appear only for advanced profiles. Defects
				// and scratches are always written.
				if (isAdvancedProfile)
				{
					xmlWriter.WriteElementString("ContaminationPassFailColor", zoneResult.PassesDirt ? "#0000FF" : "#FF0000");
					xmlWriter.WriteElementString("ContaminationResult", zoneResult.PassesDirt ? "PASS".Localize() : "FAIL".Localize());

					xmlWriter.WriteElementString("PitChipPassFailColor", zoneResult.PassesChips ? "#0000FF" : "#FF0000");
					xmlWriter.WriteElementString("PitChipResult", zoneResult.PassesChips ? "PASS".Localize() : "FAIL".Localize());
				}

				xmlWriter.WriteElementString("ScratchPassFailColor", zoneResult.PassesScratches ? "#0000FF" : "#FF0000");
				xmlWriter.WriteElementString("ScratchResult", zoneResult.PassesScratches ? "PASS".Localize() : "FAIL".Localize());

				// Appends this zone's failure text to analysisDetails while the zone element is
				// still open. The text is not written to the XML here.
				BuildAnalysisDetails(result, inspectionProfile, analysisDetails, isAdvancedProfile, zoneResult, zoneInfo);
				xmlWriter.WriteEndElement();
			}

			// Core saturation and epoxy ring text is added once, after all zone lines.
			BuildCoreSaturationEpoxyRingDetails(result, inspectionProfile, analysisDetails);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Builds one line per failing zone, shaped like "Name:
		/// &lt;strong&gt;[DEFECTS]&lt;/strong&gt; a, b, &lt;strong&gt;[SCRATCHES]&lt;/strong&gt;
		/// c.&lt;br/&gt;". Pit/chip and contamination lists are gathered only when defects fail and
		/// the profile is advanced.
		/// </summary>
		private void BuildAnalysisDetails(CombinedInspectionResult result, InspectionProfile inspectionProfile, 
			StringBuilder analysisDetails, bool isAdvancedProfile, ZoneEvaluationResult zoneResult, InspectionZone zoneInfo)
		{
			StringBuilder zoneDetailFailures = new StringBuilder();

			// The zone-name prefix is added only when the zone fails some check. Its length is the
			// yardstick used further down.
			if (!zoneResult.PassesAll)
				zoneDetailFailures.AppendFormat("{0}: ", zoneInfo.Name);
					
			// Detail failures
			if (!zoneResult.PassesDefects)
			{
				// CorrectMinimums is called on the zone before each FailureTextProvider query.
				zoneInfo.CorrectMinimums();
				IList<string> defects = FailureTextProvider.GetDefects(zoneInfo, zoneResult);
				if (defects.Count > 0)
				{
					zoneDetailFailures.AppendFormat("<strong>[{0}]</strong> ", "Report/Defects".Localize().ToUpper());
				}
				foreach (string defect in defects)
				{
					zoneDetailFailures.Append(defect);
					zoneDetailFailures.Append(", ");
				}

				if (isAdvancedProfile)
				{
					IList<string> chips = FailureTextProvider.GetPitsAndChips(zoneInfo, zoneResult);
					if (chips.Count > 0)
					{
						zoneDetailFailures.AppendFormat("<strong>[{0}]</strong> ", "Report/Pit/Chips".Localize().ToUpper());
					}
					foreach (string chip in chips)
					{
						zoneDetailFailures.Append(chip);
						zoneDetailFailures.Append(", ");
					}

					IList<string> dirt = FailureTextProvider.GetContamination(zoneInfo, zoneResult);
					if (dirt.Count > 0)
					{
						zoneDetailFailures.AppendFormat("<strong>[{0}]</strong> ", "Report/Contamination".Localize().ToUpper());
					}
					foreach (string dirtEntry in dirt)
					{
						zoneDetailFailures.Append(dirtEntry);
						zoneDetailFailures.Append(", ");
					}
				}
			}
			if (!zoneResult.PassesScratches)
			{
				zoneInfo.CorrectMinimums();
				IList<string> scratches = FailureTextProvider.GetScratches(zoneInfo, zoneResult);
				if (scratches.Count > 0)
				{
					zoneDetailFailures.AppendFormat("<strong>[{0}]</strong> ", "Report/Scratches".Localize().ToUpper());
				}
				foreach (string scratch in scratches)
				{
					zoneDetailFailures.Append(scratch);
					zoneDetailFailures.Append(", ");
				}
			}

			// Appends only if text beyond the "Name: " prefix was added. A zone that fails but
			// yields no failure strings adds nothing. For zone "Core" with defect "x", the builder
			// holds "Core: <strong>[DEFECTS]</strong> x, ", which is trimmed and finished as
			// "Core: <strong>[DEFECTS]</strong> x.<br/>".
			if (zoneDetailFailures.ToString().Length > String.Format("{0}: ", zoneInfo.Name).Length)
			{
				if (zoneDetailFailures.ToString().EndsWith(", "))
					zoneDetailFailures.Length -= 2;
				if (zoneDetailFailures.Length > 0)
					zoneDetailFailures.Append(".<br/>");

				// The micron replacements below run over the whole accumulated builder, not just
				// this zone's line. Earlier lines already hold character references with no µ, so
				// they are unaffected.
				analysisDetails.Append(zoneDetailFailures.ToString());
                // The squared form must be replaced before the plain one, because "µm" is a prefix
                // of "µm²"; reversed, "µm²" would become "&#181;m²" and the squared entity would
                // never match.
                analysisDetails.Replace(UNICODE_MICRON2, HTML_MICRON2);
                analysisDetails.Replace(UNICODE_MICRON, HTML_MICRON);
			}
		}

		/// <summary>
		/// Reads result.CombinedEvaluation directly rather than going through GetEvaluationResult.
		/// An empty string from the provider means no failure and adds nothing.
		/// </summary>
		private void BuildCoreSaturationEpoxyRingDetails(CombinedInspectionResult result, InspectionProfile inspectionProfile, StringBuilder analysisDetails)
		{
			// Core Saturation Evaluation
			string coreSatFailures = FailureTextProvider.GetCoreSaturationFailure(result.CombinedEvaluation, inspectionProfile.Criteria);
			if (coreSatFailures.Length > 0)
			{
				// Core saturation text ends with ".<br/>" so that epoxy ring text can follow on a
				// new line. The epoxy ring text is last and ends with "." only.
				analysisDetails.Append(coreSatFailures + ".<br/>");
			}

			string epoxyRingGapFailure = FailureTextProvider.GetEpoxyRingGapFailure(result.CombinedEvaluation, inspectionProfile.Criteria);
			if (epoxyRingGapFailure.Length > 0)
			{
				analysisDetails.Append(epoxyRingGapFailure + ".");
			}
		}
	}
}
