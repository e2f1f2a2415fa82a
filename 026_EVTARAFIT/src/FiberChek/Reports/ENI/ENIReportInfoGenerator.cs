/*
 * Turns stored test data into report objects, JSON header strings and DataTables. The data covers
 * microscope inspections, broadband power, PON, loss and return-loss readings, Tier1 measurements
 * and captured images. Each BuildXReportInfo method fills a report-info object and then calls its
 * matching BuildXJSONData method, which writes the shared user and device fields, a timestamp and
 * a pass/fail summary into a PropertyMap and serializes it. The BuildXDataTable methods read that
 * JSONData to make the header XML, so JSONData must be set before a table is built. Inspection
 * results are rebuilt by parsing each image's stored InspectionXml, and the Tier1 totals re-parse
 * that XML for every linked inspection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports.Inspection;
using EVTARA.FIT.ENI;
using EVTARA.FIT.SST;
using log4net;

namespace EVTARA.FIT.FiberChek.Reports.ENI
{
	/// <summary>
	/// Static helpers only; the class holds no state besides the logger and the three column-name
	/// arrays, so every method can be called in any order.
	/// </summary>
	public class ENIReportInfoGenerator {

		/// <summary>
		/// Used by the inspection-XML paths to log warnings and errors, so bad or missing XML is
		/// reported without throwing.
		/// </summary>
		static readonly ILog Logger = LogManager.GetLogger(typeof(ENIReportInfoGenerator));

		/// <summary>
		/// Header order must match the order of the values added in BuildBBPowDataTable, because
		/// rows are added by position: 19 names here, 19 values there. Passing more values than
		/// there are columns makes DataTable.Rows.Add throw.
		/// </summary>
		public static readonly string[] BBPOWColumnNames = new string[] { "Project", "Fiber ID", "Wlen(nm)", "Unit",
			"Measurement Mode", "Ref(dBm)", "AutoLambda", "AutoLambdaDetect", "Pow(dBm)", "Pow(dBm) In Range",
			"Pow(Watt)", "Pow(Watt) In Range", "Pow(dB)", "Pow(dB) In Range", "Tone(Hz)", "Tone In Range", "Result",
			"Wavelength Threshold", "TimeStamp" };

		/// <summary>
		/// Matches BuildPONDataTable position by position (19 each); the three threshold-boundary
		/// columns receive Thresholds.Over, Thresholds.Pass and Thresholds.Warn in that order.
		/// </summary>
		public static readonly string[] PONColumnNames = new string[] { "Project", "Fiber ID", "Wlen(nm)", "Unit",
			"Measurement Mode", "Ref(dBm)", "Threshold Set", "Over Pass", "Pass Warn", "Warn Fail", "Pow(dBm)",
			"Pow(dBm) In Range", "Pow(Watt)", "Pow(Watt) In Range", "Pow(dB)", "Pow(dB) In Range", "Result", "Status",
			"TimeStamp" };

		/// <summary>
		/// Loss tables have no "Unit" column, so this has 15 names against the 15 values added in
		/// BuildLossDataTable.
		/// </summary>
		public static readonly string[] LossColumnNames = new string[] { "Project", "Fiber ID", "Wlen(nm)",
			"Measurement Mode", "Ref(dBm)", "Threshold Pass", "Pow(dBm)", "Pow(dBm) In Range", "Pow(Watt)",
			"Pow(Watt) In Range", "Pow(dB)", "Pow(dB) In Range", "Result", "Status", "TimeStamp" };

		/// <summary>
		/// Rebuilds a two-magnification inspection result from stored images and XML. It returns
		/// null and logs a warning when the XML or its InspectionSummary element is missing, and
		/// returns null after logging any exception. It also writes into the caller's userInfo.
		/// </summary>
		public static CombinedInspectionResult BuildInspectionResult(MScopeTestedImageData imageData, IUserInfo userInfo) {
			var imageInfo = imageData.ImageInfo;

			// Project, fiber and internal ID joined with dots; it is used only in log messages.
			var imageInfoID = string.Format("{0}.{1}.{2}", imageInfo.ProjectName, imageInfo.FiberID, imageInfo.InternalID);

			try {
				if (string.IsNullOrWhiteSpace(imageData.InspectionXml)) {
					Logger.WarnFormat("\"{0}\" does not contain an XML file.", imageInfoID);
					return null;
				}

				var xml = new XmlDocument();
				// With no resolver, the document loads without fetching any external resources it
				// refers to.
				xml.XmlResolver = null;
				xml.LoadXml(imageData.InspectionXml);
				var summaryNode = xml.SelectSingleNode("/PassFail_Result/InspectionSummary");
				if (summaryNode == null) {
					Logger.WarnFormat("\"{0}\" inspection XML does not contain an InspectionSummary element.", imageInfoID);
					return null;
				}
				// Reloads the same XmlDocument with only the InspectionSummary element as its
				// root, so every parser below reads that subtree and not the full PassFail_Result
				// document.
				xml.LoadXml(summaryNode.OuterXml);

				// Changes the caller's object: the fiber ID name is replaced by the image's fiber
				// ID, and the caller sees this after the method returns.
				userInfo.FiberID.Name = imageInfo.FiberID;

				// Image bytes are decoded through a MemoryStream; a null byte array throws here,
				// which the catch below turns into a logged null result.
				var lowMagImage = new FCProImage(GraphicsEngine.Current.FromStream(new MemoryStream(imageData.LowMagImage)));
				var highMagImage = new FCProImage(GraphicsEngine.Current.FromStream(new MemoryStream(imageData.HighMagImage)));

				// Only the low result gets the feature map; the (PGMFile)null cast picks the
				// constructor overload for the second one. Both are parsed with
				// MagnificationType.Low from the same summary XML.
				var lowRawResult = new RawInspectionResult(xml, MagnificationType.Low, imageData.FeatureMap);
				var highRawResult = new RawInspectionResult(xml, MagnificationType.Low, (PGMFile)null);

				// Every feature label in both lists is lowered by one, so a label 3 from the XML
				// becomes 2. The loops must run once per parse, or the labels shift again.
				foreach (Feature f in lowRawResult.Features) {
					f.Label--;
				}
				foreach (Feature f in highRawResult.Features) {
					f.Label--;
				}

				// Evaluation and profile are built from the same summary XML; the profile name
				// comes from the test info rather than from the XML.
				var evaluation = new EvaluationResult(xml);
				var profile = new InspectionProfile(evaluation, xml) { Name = imageData.TestImageInfo.ProfileName };

				// With criteria present, the limit is taken from the low result and the saturation
				// verdict is recomputed with a strict less-than. For example, core 4.9 against a
				// maximum of 5 passes, and 5.0 fails. Without criteria, the parsed evaluation
				// keeps its own verdict.
				if (profile.Criteria != null) {
					profile.Criteria.MaxCoreSaturationPercent = lowRawResult.MaxCoreSaturationPercent;
					evaluation.PassesCoreSaturation = lowRawResult.CoreSaturationPercent < profile.Criteria.MaxCoreSaturationPercent;
				}

				var combinedResult = new CombinedInspectionResult();
				combinedResult.InspectionTimeStamp = imageData.TestImageInfo.TestTimestamp;

				// Camera type, serial number and firmware are kept in the persistent auxiliary
				// info of the result.
				combinedResult.AuxInfoPersistent.Set("CameraType", imageData.TestImageInfo.CameraType);
				combinedResult.AuxInfoPersistent.Set("CameraSerialNumber", imageData.TestImageInfo.CameraSerialNumber);
				combinedResult.AuxInfoPersistent.Set("CameraFirmware", imageData.TestImageInfo.CameraFirmware);

				combinedResult.LowMagResult = new SingleInspectionResult();
				combinedResult.LowMagResult.Image = lowMagImage;
				// Low-magnification scale is copied unchanged from the low raw result, and the
				// image is tagged with the FBPi microscope type.
				combinedResult.LowMagResult.Image.Metadata.MicronsPerPixel = lowRawResult.UMPerPixel;
				combinedResult.LowMagResult.Image.Metadata.MicroscopeType = MicroscopeType.FBPi;
				combinedResult.LowMagResult.RawResult = lowRawResult;
				combinedResult.LowMagResult.Profile = profile;

				combinedResult.CombinedEvaluation = evaluation;

				combinedResult.HighMagResult = new SingleInspectionResult();
				combinedResult.HighMagResult.Image = highMagImage;
				// High-magnification scale is half the value read from the raw result, so 0.5
				// becomes 0.25 microns per pixel.
				combinedResult.HighMagResult.Image.Metadata.MicronsPerPixel = highRawResult.UMPerPixel / 2.0;
				combinedResult.HighMagResult.Image.Metadata.MicroscopeType = MicroscopeType.FBPi;
				combinedResult.HighMagResult.RawResult = highRawResult;
				// Both magnifications hold the same profile object, so a change to it shows in
				// both.
				combinedResult.HighMagResult.Profile = profile;

				// A second parse with MagnificationType.High is used only to copy the glass-center
				// coordinates into the high result. All other fields of highRawResult keep the
				// values from the Low parse.
				var tmpRaw = new RawInspectionResult(xml, MagnificationType.High, (PGMFile)null);
				combinedResult.HighMagResult.RawResult.XGlassCenterPix = tmpRaw.XGlassCenterPix;
				combinedResult.HighMagResult.RawResult.YGlassCenterPix = tmpRaw.YGlassCenterPix;

				combinedResult.CombinedEvaluation = evaluation;

				// Overlays are built last because each call receives the other magnification's
				// result, so both results must already be fully filled in.
				combinedResult.LowMagResult.Image.BuildOverlays(combinedResult.LowMagResult, combinedResult.HighMagResult);
				combinedResult.HighMagResult.Image.BuildOverlays(combinedResult.HighMagResult, combinedResult.LowMagResult);

				return combinedResult;
			}
			catch (Exception ex) {
				// Any failure is logged with the image ID and the method falls through to return
				// null, so callers must check for null.
				Logger.Error(string.Format("An unknown error occured while converting image info named \"{0}\" to inspection result.", imageInfoID), ex);
			}
			return null;
		}

		/// <summary>
		/// Builds the report object for one inspected image. Result may be null when its XML can't
		/// be used.
		/// </summary>
		public static InspectionReportInfo BuildInspectionReportInfo(MScopeTestedImageData imageData, IENIDeviceInfo deviceInfo, IUserInfo userInfo) {
			var reportInfo = new InspectionReportInfo();

			// Copies the device info and overrides model and serial with the camera's, so the
			// report's DeviceInfo describes the camera. The JSON below is given the original
			// deviceInfo instead.
			var deviceInfo2 = new ENIDeviceInfo(deviceInfo);
			deviceInfo2.Model = imageData.TestImageInfo.CameraType;
			deviceInfo2.SerialNumber = imageData.TestImageInfo.CameraSerialNumber;
			reportInfo.DeviceInfo = deviceInfo2;

			reportInfo.UserInfo = userInfo;
			reportInfo.Timestamp = imageData.TestImageInfo.TestTimestamp;

			// Runs before the JSON is built, so the userInfo fiber name it sets is already in
			// place when BuildInspectionJSONData reads UserInfo.FiberID.
			reportInfo.Result = BuildInspectionResult(imageData, userInfo);

			reportInfo.CalibrationName = imageData.TestImageInfo.TipName;
			// Label text comes from the localization key, so it depends on the current UI
			// language.
			reportInfo.CalibrationLabel = "Report/OpticalSettingTitle".Localize();

			reportInfo.ProjectName = imageData.ImageInfo.ProjectName;

			// Must come after Result, CalibrationName and ProjectName are set, because the JSON
			// reads all three from reportInfo.
			reportInfo.JSONData = BuildInspectionJSONData(reportInfo, imageData.TestImageInfo, deviceInfo);

			return reportInfo;
		}

		/// <summary>
		/// JSON header for an inspection record. The timestamp comes from the image info's
		/// Timestamp, and the result fields are written only when a result and its parts exist.
		/// </summary>
		public static string BuildInspectionJSONData(IInspectionReportInfo info, MScopeTestedImageInfo imageInfo, IENIDeviceInfo deviceInfo) {
			var bag = new PropertyMap();

			// Version and FileType are fixed; each builder in this class writes its own FileType
			// string, which names the kind of record.
			bag.SetString("Version", "1.0.0.0");
			bag.SetString("FileType", "TESTDATA.Inspection Report");
			bag.SetString("CompanyName", info.UserInfo.Company);
			bag.SetString("CompanyAddress", info.UserInfo.Address);
			bag.SetString("Customer", info.UserInfo.Customer);
			bag.SetString("Location", info.UserInfo.Location);
			bag.SetString("OperatorName", info.UserInfo.Operator);
			bag.SetString("OperatorID", info.UserInfo.OperatorID);
			bag.SetString("JobID", info.UserInfo.JobID);
			bag.SetString("CableID", info.UserInfo.CableID);
			bag.SetString("ConnectorID", info.UserInfo.ConnectorID);
			bag.SetString("FiberID", info.UserInfo.FiberID.ToString());
			bag.SetString("JobComments", info.UserInfo.JobComments);

			bag.SetDate("Timestamp", imageInfo.Timestamp.ToDateTimeOffset());
			// No location is available, so every builder writes the same placeholder.
			bag.SetString("GPSLocation", "NA,NA,NA");

			bag.SetString("DeviceModel", deviceInfo.Model);
			bag.SetString("DeviceSerialNo", deviceInfo.SerialNumber);
			// Model and serial joined by an underscore; model M with serial 42 gives "M_42".
			bag.SetString("DeviceUniqueID", deviceInfo.Model + "_" + deviceInfo.SerialNumber);

			bag.SetString("DeviceHardwareAsm", deviceInfo.HardwareAssembly);
			bag.SetString("DeviceHardwareVer", deviceInfo.HardwareVersion);
			// "NA" stands in when the firmware version is null.
			bag.SetString("DeviceFirmwareVer", deviceInfo.FirmwareVersion != null ? deviceInfo.FirmwareVersion.ToString() : "NA");

			// When the result is null, OverallResult, ResultDetails, Passes and ProfileName are
			// left out of the JSON entirely. One inspection gives at most one count, hence the
			// fixed "1 passed" or "1 failed".
			if (info.Result != null) {
				var evalResult = info.Result.GetEvaluationResult();
				if (evalResult != null) {
					bag.SetString("OverallResult", evalResult.PassesAll ? "pass" : "fail");
					bag.SetString("ResultDetails", evalResult.PassesAll ? "1 passed" : "1 failed");
					bag.SetBool("Passes", evalResult.PassesAll);
				}

				var profile = info.Result.GetProfile();
				if (profile != null) {
					bag.SetString("ProfileName", profile.Name);
				}
			}

			bag.SetString("TipName", info.CalibrationName);
			bag.SetString("ProjectName", info.ProjectName);

			return bag.ToJSONString(false);
		}

		/// <summary>
		/// Fills a broadband power report and then builds its JSON from that same object.
		/// </summary>
		public static BBPowReportInfo BuildBBPowReportInfo(string projectName, IList<BBPowReading> readings, IENIDeviceInfo deviceInfo, IUserInfo userInfo) {
			var reportInfo = new BBPowReportInfo {
				DeviceInfo = deviceInfo,
				UserInfo = userInfo,
				Readings = readings,
				ProjectName = projectName,
			};

			reportInfo.JSONData = BuildBBPowJSONData(reportInfo);

			return reportInfo;
		}

		/// <summary>
		/// JSON header for broadband power readings. The overall result is worked out from
		/// per-reading pass flags.
		/// </summary>
		public static string BuildBBPowJSONData(IBBPowReportInfo info) {
			var bag = new PropertyMap();

			bag.SetString("Version", "1.0.0.0");
			bag.SetString("FileType", "TESTDATA.Power");
			bag.SetString("CompanyName", info.UserInfo.Company);
			bag.SetString("CompanyAddress", info.UserInfo.Address);
			bag.SetString("Customer", info.UserInfo.Customer);
			bag.SetString("Location", info.UserInfo.Location);
			bag.SetString("OperatorName", info.UserInfo.Operator);
			bag.SetString("OperatorID", info.UserInfo.OperatorID);
			bag.SetString("JobID", info.UserInfo.JobID);
			bag.SetString("CableID", info.UserInfo.CableID);
			bag.SetString("ConnectorID", info.UserInfo.ConnectorID);
			bag.SetString("FiberID", info.UserInfo.FiberID.ToString());
			bag.SetString("JobComments", info.UserInfo.JobComments);

			// Takes the newest reading time by sorting ascending and taking the last one. An empty
			// list yields DateTime's default, which is DateTime.MinValue.
			var timestamp = info.Readings.Select(r => r.Timestamp).OrderBy(t => t).LastOrDefault();
			bag.SetDate("Timestamp", timestamp.ToDateTimeOffset());
			bag.SetString("GPSLocation", "NA,NA,NA");

			bag.SetString("DeviceModel", info.DeviceInfo.Model);
			bag.SetString("DeviceSerialNo", info.DeviceInfo.SerialNumber);
			bag.SetString("DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);

			// DeviceInfo is converted to IENIDeviceInfo to read HardwareVersion. Unlike the
			// inspection JSON, no hardware assembly field is written.
			bag.SetString("DeviceHardwareVer", info.DeviceInfo.Cast<IENIDeviceInfo>().HardwareVersion);
			bag.SetString("DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null ?
				info.DeviceInfo.FirmwareVersion.ToString() : "NA");

			// Written as true whatever the readings are; the pass/fail outcome is carried by
			// OverallResult and ResultDetails.
			bag.SetBool("Passes", true);

			// Bug #15394: For legacy reasons, RL can have measurements in range that are marked
			// as failure, so infer fail count from pass count.
			var passCount = info.Readings.Count(r => r.Passes);
			// With 5 readings and 3 passing, failCount is 2.
			var failCount = info.Readings.Count - passCount;

			// Any failure makes the record "fail". With no readings, both counts are 0, so the
			// result is "pass" and ResultDetails is an empty string.
			bag.SetString("OverallResult", failCount == 0 ? "pass" : "fail");
			var resultDetails = new List<string>();
			if (passCount > 0)
				resultDetails.Add(string.Format("{0} passed", passCount));
			if (failCount > 0)
				resultDetails.Add(string.Format("{0} failed", failCount));

			// Counts that are zero are left out: 3 passed and 2 failed gives "3 passed + 2
			// failed", while all passing gives just "5 passed".
			bag.SetString("ResultDetails", string.Join(" + ", resultDetails));

			bag.SetString("ProjectName", info.ProjectName);

			return bag.ToJSONString(false);
		}

		/// <summary>
		/// Fills a PON report from grouped reading tuples and then builds its JSON.
		/// </summary>
		public static PONReportInfo BuildPONReportInfo(string projectName, IList<PONReadingTuple> readings, IENIDeviceInfo deviceInfo, IUserInfo userInfo) {
			var reportInfo = new PONReportInfo {
				DeviceInfo = deviceInfo,
				UserInfo = userInfo,
				Readings = readings,
				ProjectName = projectName,
			};

			reportInfo.JSONData = BuildPONJSONData(reportInfo);

			return reportInfo;
		}

		/// <summary>
		/// JSON header for PON readings. It has a three-level outcome: pass, marginal or fail.
		/// </summary>
		public static string BuildPONJSONData(IPONReportInfo info) {
			var bag = new PropertyMap();

			bag.SetString("Version", "1.0.0.0");
			bag.SetString("FileType", "TESTDATA.PON");
			bag.SetString("CompanyName", info.UserInfo.Company);
			bag.SetString("CompanyAddress", info.UserInfo.Address);
			bag.SetString("Customer", info.UserInfo.Customer);
			bag.SetString("Location", info.UserInfo.Location);
			bag.SetString("OperatorName", info.UserInfo.Operator);
			bag.SetString("OperatorID", info.UserInfo.OperatorID);
			bag.SetString("JobID", info.UserInfo.JobID);
			bag.SetString("CableID", info.UserInfo.CableID);
			bag.SetString("ConnectorID", info.UserInfo.ConnectorID);
			bag.SetString("FiberID", info.UserInfo.FiberID.ToString());
			bag.SetString("JobComments", info.UserInfo.JobComments);

			// The timestamp is the newest tuple-level Timestamp, not one from the inner readings.
			var timestamp = info.Readings.Select(r => r.Timestamp).OrderBy(t => t).LastOrDefault();
			bag.SetDate("Timestamp", timestamp.ToDateTimeOffset());
			bag.SetString("GPSLocation", "NA,NA,NA");

			bag.SetString("DeviceModel", info.DeviceInfo.Model);
			bag.SetString("DeviceSerialNo", info.DeviceInfo.SerialNumber);
			bag.SetString("DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);

			bag.SetString("DeviceHardwareVer", info.DeviceInfo.Cast<IENIDeviceInfo>().HardwareVersion);
			bag.SetString("DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null ?
				info.DeviceInfo.FirmwareVersion.ToString() : "NA");

			bag.SetBool("Passes", true);

			// Flattens every tuple's inner readings and groups them by evaluation. A lookup
			// returns an empty sequence for a missing key, so absent categories count as zero.
			var grouped = info.Readings.SelectMany(r => r.Readings).ToLookup(r => r.ThresholdEval);
			var overCount = grouped[PONThresholdEval.Over].Count();
			var passCount = grouped[PONThresholdEval.Pass].Count();
			var warnCount = grouped[PONThresholdEval.Warn].Count();
			var failCount = grouped[PONThresholdEval.Fail].Count();

			// PWRVIS-693: Mark test as failed if any reading is over or failed.
			var status = "pass";
			// Over-threshold readings count as failures, and failure outranks warning. For
			// example, 4 pass, 1 warn and 1 over gives "fail".
			if (failCount > 0 || overCount > 0) {
				status = "fail";
			}
			else if (warnCount > 0) {
				status = "marginal";
			}
			bag.SetString("OverallResult", status);

			var resultDetails = new List<string>();
			if (passCount > 0)
				resultDetails.Add(string.Format("{0} passed", passCount));
			if (warnCount > 0)
				resultDetails.Add(string.Format("{0} marginal", warnCount));
			// Over and fail are merged into one "failed" figure, for example "4 passed + 1
			// marginal + 1 failed". A reading whose evaluation is none of the four values is
			// counted nowhere.
			if (failCount > 0 || overCount > 0)
				resultDetails.Add(string.Format("{0} failed", failCount + overCount));

			bag.SetString("ResultDetails", string.Join(" + ", resultDetails));

			bag.SetString("ProjectName", info.ProjectName);

			return bag.ToJSONString(false);
		}

		/// <summary>
		/// appName only chooses the JSON FileType; everything else matches the other reading
		/// reports.
		/// </summary>
		public static LossReportInfo BuildLossReportInfo(string appName, string projectName, IList<LossReading> readings,
		  IENIDeviceInfo deviceInfo, IUserInfo userInfo) {
			var reportInfo = new LossReportInfo {
				DeviceInfo = deviceInfo,
				UserInfo = userInfo,
				Readings = readings,
				ProjectName = projectName,
			};

			reportInfo.JSONData = BuildLossJSONData(reportInfo, appName);

			return reportInfo;
		}

		public static string BuildLossJSONData(ILossReportInfo info, string appName) {
			var bag = new PropertyMap();

			bag.SetString("Version", "1.0.0.0");
			// A case-insensitive match on "LOSS" gives the Loss file type, and any other name
			// gives the Return Loss file type.
			if (appName.EqualsIgnoreCase("LOSS"))
				bag.SetString("FileType", "TESTDATA.Loss");
			else
				bag.SetString("FileType", "TESTDATA.Return Loss");
			bag.SetString("CompanyName", info.UserInfo.Company);
			bag.SetString("CompanyAddress", info.UserInfo.Address);
			bag.SetString("Customer", info.UserInfo.Customer);
			bag.SetString("Location", info.UserInfo.Location);
			bag.SetString("OperatorName", info.UserInfo.Operator);
			bag.SetString("OperatorID", info.UserInfo.OperatorID);
			bag.SetString("JobID", info.UserInfo.JobID);
			bag.SetString("CableID", info.UserInfo.CableID);
			bag.SetString("ConnectorID", info.UserInfo.ConnectorID);
			bag.SetString("FiberID", info.UserInfo.FiberID.ToString());
			bag.SetString("JobComments", info.UserInfo.JobComments);

			var timestamp = info.Readings.Select(r => r.Timestamp).OrderBy(t => t).LastOrDefault();
			bag.SetDate("Timestamp", timestamp.ToDateTimeOffset());
			bag.SetString("GPSLocation", "NA,NA,NA");

			bag.SetString("DeviceModel", info.DeviceInfo.Model);
			bag.SetString("DeviceSerialNo", info.DeviceInfo.SerialNumber);
			bag.SetString("DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);

			bag.SetString("DeviceHardwareVer", info.DeviceInfo.Cast<IENIDeviceInfo>().HardwareVersion);
			bag.SetString("DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null ?
				info.DeviceInfo.FirmwareVersion.ToString() : "NA");

			bag.SetBool("Passes", true);

			// Same counting as broadband power: failures are total readings minus passing
			// readings, and an empty list gives "pass" with empty details.
			var passCount = info.Readings.Count(r => r.Passes);
			var failCount = info.Readings.Count - passCount;

			bag.SetString("OverallResult", failCount == 0 ? "pass" : "fail");
			var resultDetails = new List<string>();
			if (passCount > 0)
				resultDetails.Add(string.Format("{0} passed", passCount));
			if (failCount > 0)
				resultDetails.Add(string.Format("{0} failed", failCount));
			bag.SetString("ResultDetails", string.Join(" + ", resultDetails));

			bag.SetString("ProjectName", info.ProjectName);

			return bag.ToJSONString(false);
		}

		/// <summary>
		/// Needs info.JSONData to be set already, as BuildBBPowReportInfo does, because the header
		/// XML is made from it. The record type is set to "BBPOW" only if the header has a
		/// RecordDataType element.
		/// </summary>
		public static DataTable BuildBBPowDataTable(IBBPowReportInfo info) {
			var reportTable = new DataTable();
			var headerXml = FCProRecords.CreateDefaultHeaderXml(info.JSONData, info.FCProAppVersion);
			var recordDataType = headerXml.Root.Element("RecordDataType");
			if (recordDataType != null) {
				recordDataType.Value = "BBPOW";
			}
			// Header XML and field separator travel with the table under these string keys. The
			// separator is the setting current when the table is built.
			reportTable.ExtendedProperties["HeaderXml"] = headerXml;

			reportTable.ExtendedProperties["FieldSeparator"] = FCProRecords.GetCurrentFieldSepartor();

			// Every column is a string, so each value is formatted here before it is stored.
			foreach (var columnName in BBPOWColumnNames) {
				reportTable.Columns.Add(columnName, typeof(string));
			}

			foreach (var reading in info.Readings) {
				var values = new List<string>();
				values.Add(reading.ProjectName);
				values.Add(reading.FiberID);
				values.Add(reading.Wavelength.ToString());
				values.Add(reading.Units.ToString());
				values.Add(reading.MeasurementMode.ToString());
				// "{0,6:##.00}" gives two decimals with the current culture's separator,
				// right-aligned to width 6. For example, -3.456 becomes " -3.46", and 0.5 becomes
				// "   .50" because # drops the leading zero. Wider numbers are not cut.
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reference));
				values.Add(reading.AutoLambda.ToString());
				// A detected wavelength shows "Detected", and anything else shows "--".
				values.Add(reading.AutoLambdaDetected ? "Detected" : "--");
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerdBm.Power));
				values.Add(FormatStatus(reading.PowerdBm.Status));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerWatts.Power));
				values.Add(FormatStatus(reading.PowerWatts.Status));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerdB.Power));
				values.Add(FormatStatus(reading.PowerdB.Status));
				values.Add(reading.Tone.Frequency.ToString());
				values.Add(FormatStatus(reading.Tone.Status));
				values.Add(reading.Passes ? "PASS" : "FAIL");
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PassFailThreshold));
				// A real time is written in the sortable "s" pattern, and an unset
				// DateTime.MinValue shows as "--".
				values.Add(reading.Timestamp > DateTime.MinValue ? reading.Timestamp.ToString("s", CultureInfo.CurrentCulture) : "--");

				// Values are matched to columns by position only, so their order must follow
				// BBPOWColumnNames.
				reportTable.Rows.Add(values.ToArray());
			}
			return reportTable;
		}

		/// <summary>
		/// Like the broadband table, but it takes one row per inner PON reading across all tuples
		/// and sets the record type to "PON".
		/// </summary>
		public static DataTable BuildPONDataTable(IPONReportInfo info) {
			var reportTable = new DataTable();
			var headerXml = FCProRecords.CreateDefaultHeaderXml(info.JSONData, info.FCProAppVersion);
			var recordDataType = headerXml.Root.Element("RecordDataType");
			if (recordDataType != null) {
				recordDataType.Value = "PON";
			}
			reportTable.ExtendedProperties["HeaderXml"] = headerXml;

			reportTable.ExtendedProperties["FieldSeparator"] = FCProRecords.GetCurrentFieldSepartor();

			foreach (var columnName in PONColumnNames) {
				reportTable.Columns.Add(columnName, typeof(string));
			}

			// Sorts flattened readings by fiber ID as strings, so "F10" comes before "F2". OrderBy
			// is stable, so readings with the same fiber ID keep their original order.
			foreach (var reading in info.Readings.SelectMany(r => r.Readings).OrderBy(e => e.FiberID)) {
				var values = new List<string>();
				values.Add(reading.ProjectName);
				values.Add(reading.FiberID);
				values.Add(reading.Wavelength.ToString());
				values.Add(reading.Units.ToString());
				values.Add(reading.MeasurementMode.ToString());
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reference));
				values.Add(reading.ThresholdSetName);
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Thresholds.Over));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Thresholds.Pass));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Thresholds.Warn));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerdBm.Power));
				values.Add(FormatStatus(reading.PowerdBm.Status));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerWatts.Power));
				values.Add(FormatStatus(reading.PowerWatts.Status));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerdB.Power));
				values.Add(FormatStatus(reading.PowerdB.Status));
				// The evaluation's enum name in upper case, so Warn is written as "WARN".
				values.Add(reading.ThresholdEval.ToString().ToUpperInvariant());
				values.Add(""); // status
				values.Add(reading.Timestamp > DateTime.MinValue ? reading.Timestamp.ToString("s", CultureInfo.CurrentCulture) : "--");

				reportTable.Rows.Add(values.ToArray());
			}
			return reportTable;
		}

		/// <summary>
		/// Loss and return-loss tables both use the record type "LOSS", whatever FileType the JSON
		/// has.
		/// </summary>
		public static DataTable BuildLossDataTable(ILossReportInfo info) {
			var reportTable = new DataTable();
			var headerXml = FCProRecords.CreateDefaultHeaderXml(info.JSONData, info.FCProAppVersion);
			var recordDataType = headerXml.Root.Element("RecordDataType");
			if (recordDataType != null) {
				recordDataType.Value = "LOSS";
			}
			reportTable.ExtendedProperties["HeaderXml"] = headerXml;

			reportTable.ExtendedProperties["FieldSeparator"] = FCProRecords.GetCurrentFieldSepartor();

			foreach (var columnName in LossColumnNames) {
				reportTable.Columns.Add(columnName, typeof(string));
			}


			// Rows keep the order the readings were given in, with no sorting unlike the PON
			// table.
			foreach (var reading in info.Readings) {
				var values = new List<string>();
				values.Add(reading.ProjectName);
				values.Add(reading.FiberID);
				values.Add(reading.Wavelength.ToString());
				values.Add(reading.MeasurementMode.ToString());
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reference));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PassFailThreshold));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerdBm.Power));
				values.Add(FormatStatus(reading.PowerdBm.Status));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerWatts.Power));
				values.Add(FormatStatus(reading.PowerWatts.Status));
				values.Add(string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.PowerdB.Power));
				values.Add(FormatStatus(reading.PowerdB.Status));
				values.Add(reading.Passes ? "PASS" : "FAIL");
				values.Add(""); // status
				values.Add(reading.Timestamp > DateTime.MinValue ? reading.Timestamp.ToString("s", CultureInfo.CurrentCulture) : "--");

				reportTable.Rows.Add(values.ToArray());
			}
			return reportTable;
		}

		/// <summary>
		/// Maps the four known statuses to upper-case tokens; any other value gives an empty cell.
		/// </summary>
		private static string FormatStatus(ReadingStatus status) {
			switch (status) {
				case ReadingStatus.Invalid:
					return "INVALID";
				case ReadingStatus.InRange:
					return "IN_RANGE";
				case ReadingStatus.UnderRange:
					return "UNDER_RANGE";
				case ReadingStatus.OverRange:
					return "OVER_RANGE";
			}
			return "";
		}

		/// <summary>
		/// JSON header for a captured image that has no evaluation, so the result fields are "none"
		/// and Passes is true. Fiber ID and TestComments come from the image info rather than from
		/// userInfo, and this is the only builder that writes TestComments.
		/// </summary>
		public static string BuildCapturedImageJSONData(MScopeCapturedImageInfo imageInfo, IUserInfo userInfo, IENIDeviceInfo deviceInfo) {
			var bag = new PropertyMap();

			bag.SetString("Version", "1.0.0.0");
			bag.SetString("FileType", "TESTDATA.Image");
			bag.SetString("CompanyName", userInfo.Company);
			bag.SetString("CompanyAddress", userInfo.Address);
			bag.SetString("Customer", userInfo.Customer);
			bag.SetString("Location", userInfo.Location);
			bag.SetString("OperatorName", userInfo.Operator);
			bag.SetString("OperatorID", userInfo.OperatorID);
			bag.SetString("JobID", userInfo.JobID);
			bag.SetString("CableID", userInfo.CableID);
			bag.SetString("ConnectorID", userInfo.ConnectorID);
			bag.SetString("FiberID", imageInfo.FiberID);
			bag.SetString("TestComments", imageInfo.Note);
			bag.SetString("JobComments", userInfo.JobComments);

			bag.SetDate("Timestamp", imageInfo.Timestamp.ToDateTimeOffset());
			bag.SetString("GPSLocation", "NA,NA,NA");

			bag.SetString("DeviceModel", deviceInfo.Model);
			bag.SetString("DeviceSerialNo", deviceInfo.SerialNumber);
			bag.SetString("DeviceUniqueID", deviceInfo.Model + "_" + deviceInfo.SerialNumber);

			bag.SetString("DeviceHardwareAsm", deviceInfo.HardwareAssembly);
			bag.SetString("DeviceHardwareVer", deviceInfo.HardwareVersion);
			bag.SetString("DeviceFirmwareVer", deviceInfo.FirmwareVersion != null ? deviceInfo.FirmwareVersion.ToString() : "NA");

			bag.SetString("OverallResult", "none");
			bag.SetString("ResultDetails", "none");
			bag.SetBool("Passes", true);

			bag.SetString("ProfileName", imageInfo.ProfileName);
			bag.SetString("TipName", imageInfo.TipName);

			bag.SetString("ProjectName", imageInfo.ProjectName);

			return bag.ToJSONString(false);
		}

		/// <summary>
		/// The report's Timestamp is the build time, while its JSON uses the measurement's time.
		/// Each of the three helpers re-parses every linked inspection's XML, so each one is parsed
		/// three times.
		/// </summary>
		public static Tier1ReportInfo BuildTier1ReportInfo(string projectName, Tier1Measurement measurement, IList<MScopeTestedImageData> linkedInspections, IENIDeviceInfo deviceInfo, IUserInfo userInfo) {
			var reportInfo = new Tier1ReportInfo {
				DeviceInfo = deviceInfo,
				UserInfo = userInfo,
				Measurement = measurement,
				LinkedInspections = linkedInspections,
				ProjectName = projectName,
				Timestamp = DateTime.Now,
				OverallPassFail = GetOverallPassFail(measurement, linkedInspections),
				PassCount = GetPassCount(measurement, linkedInspections),
				FailCount = GetFailCount(measurement, linkedInspections),
			};

			reportInfo.JSONData = BuildTier1JSONData(reportInfo);

			return reportInfo;
		}

		/// <summary>
		/// The totals come only from the measurement's per-wavelength readings; linked inspections
		/// are stored but not counted. Two wavelengths, each with 3 true and 1 false reading, give
		/// PassCount 6 and FailCount 2. Unlike the Tier1 path, measurement must not be null here.
		/// </summary>
		public static Tier1MFRReportInfo BuildTier1MFRReportInfo(string projectName, Tier1MFRMeasurement measurement, IList<MScopeTestedImageData> linkedInspections, IENIDeviceInfo deviceInfo, IUserInfo userInfo) {
			var reportInfo = new Tier1MFRReportInfo();
			reportInfo.DeviceInfo = deviceInfo;
			reportInfo.UserInfo = userInfo;
			reportInfo.Measurement = measurement;
			reportInfo.LinkedInspections = linkedInspections;
			reportInfo.ProjectName = projectName;
			reportInfo.Timestamp = DateTime.Now;
			reportInfo.OverallPassFail = measurement.OverallPassFail;
			// Walks the dictionary keys and looks each entry up again, adding every wavelength's
			// pass and fail readings to the running totals.
			foreach (var wavelength in measurement.WavelengthResults.Fibers.Keys) {
				reportInfo.PassCount += measurement.WavelengthResults.Fibers[wavelength].Readings.Count(e => e.Result);
				reportInfo.FailCount += measurement.WavelengthResults.Fibers[wavelength].Readings.Count(e => !e.Result);
			}

			reportInfo.JSONData = BuildTier1MFOJSONData(reportInfo);

			return reportInfo;
		}

		/// <summary>
		/// Same layout and FileType as BuildTier1JSONData, but for the multi-fiber report
		/// interface. No hardware fields or Passes flag are written.
		/// </summary>
		public static string BuildTier1MFOJSONData(ITier1MFRReportInfo info) {
			var bag = new PropertyMap();

			bag.SetString("Version", "1.0.0.0");
			bag.SetString("FileType", "TESTDATA.Tier1 Report");
			bag.SetString("CompanyName", info.UserInfo.Company);
			bag.SetString("CompanyAddress", info.UserInfo.Address);
			bag.SetString("Customer", info.UserInfo.Customer);
			bag.SetString("Location", info.UserInfo.Location);
			bag.SetString("OperatorName", info.UserInfo.Operator);
			bag.SetString("OperatorID", info.UserInfo.OperatorID);
			bag.SetString("JobID", info.UserInfo.JobID);
			bag.SetString("CableID", info.UserInfo.CableID);
			bag.SetString("ConnectorID", info.UserInfo.ConnectorID);
			bag.SetString("FiberID", info.UserInfo.FiberID.ToString());
			bag.SetString("JobComments", info.UserInfo.JobComments);

			// The timestamp comes from the measurement, not from the report's build time.
			bag.SetDate("Timestamp", info.Measurement.Timestamp.ToDateTimeOffset());
			bag.SetString("GPSLocation", "NA,NA,NA");

			bag.SetString("DeviceModel", info.DeviceInfo.Model);
			bag.SetString("DeviceSerialNo", info.DeviceInfo.SerialNumber);
			bag.SetString("DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);
			bag.SetString("DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null ? info.DeviceInfo.FirmwareVersion.ToString() : "NA");

			// The outcome is the stored flag; the counts below only build the details text, so the
			// two can disagree.
			bag.SetString("OverallResult", info.OverallPassFail ? "pass" : "fail");

			var passCount = info.PassCount;
			var failCount = info.FailCount;

			var resultDetails = new List<string>();
			if (passCount > 0)
				resultDetails.Add(string.Format("{0} passed", passCount));
			if (failCount > 0)
				resultDetails.Add(string.Format("{0} failed", failCount));
			bag.SetString("ResultDetails", string.Join(" + ", resultDetails));

			bag.SetString("ProjectName", info.ProjectName);

			return bag.ToJSONString(false);
		}

		/// <summary>
		/// Writes the precomputed OverallPassFail, PassCount and FailCount, so those must be set on
		/// info before this is called.
		/// </summary>
		public static string BuildTier1JSONData(ITier1ReportInfo info) {
			var bag = new PropertyMap();

			bag.SetString("Version", "1.0.0.0");
			bag.SetString("FileType", "TESTDATA.Tier1 Report");
			bag.SetString("CompanyName", info.UserInfo.Company);
			bag.SetString("CompanyAddress", info.UserInfo.Address);
			bag.SetString("Customer", info.UserInfo.Customer);
			bag.SetString("Location", info.UserInfo.Location);
			bag.SetString("OperatorName", info.UserInfo.Operator);
			bag.SetString("OperatorID", info.UserInfo.OperatorID);
			bag.SetString("JobID", info.UserInfo.JobID);
			bag.SetString("CableID", info.UserInfo.CableID);
			bag.SetString("ConnectorID", info.UserInfo.ConnectorID);
			bag.SetString("FiberID", info.UserInfo.FiberID.ToString());
			bag.SetString("JobComments", info.UserInfo.JobComments);

			bag.SetDate("Timestamp", info.Measurement.Timestamp.ToDateTimeOffset());
			bag.SetString("GPSLocation", "NA,NA,NA");

			bag.SetString("DeviceModel", info.DeviceInfo.Model);
			bag.SetString("DeviceSerialNo", info.DeviceInfo.SerialNumber);
			bag.SetString("DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);
			bag.SetString("DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null ? info.DeviceInfo.FirmwareVersion.ToString() : "NA");

			bag.SetString("OverallResult", info.OverallPassFail ? "pass" : "fail");

			var passCount = info.PassCount;
			var failCount = info.FailCount;

			var resultDetails = new List<string>();
			if (passCount > 0)
				resultDetails.Add(string.Format("{0} passed", passCount));
			if (failCount > 0)
				resultDetails.Add(string.Format("{0} failed", failCount));
			bag.SetString("ResultDetails", string.Join(" + ", resultDetails));

			bag.SetString("ProjectName", info.ProjectName);

			return bag.ToJSONString(false);
		}

		/// <summary>
		/// A null measurement or a null list does not cause a failure. The first failing part
		/// returns false at once, so later inspections are not parsed.
		/// </summary>
		private static bool GetOverallPassFail(Tier1Measurement measurement, IList<MScopeTestedImageData> linkedInspections) {
			if (measurement != null) {
				if (!measurement.OverallPassFail) {
					return false;
				}
			}

			if (linkedInspections != null) {
				foreach (var imageData in linkedInspections) {
					if (!GetPassFailResult(imageData)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Treats missing XML and a missing Passes node as a pass. Malformed XML is not caught
		/// here, so LoadXml's exception reaches the Tier1 builder's caller.
		/// </summary>
		private static bool GetPassFailResult(MScopeTestedImageData imageData) {
			var imageInfo = imageData.ImageInfo;
			var imageInfoID = string.Format("{0}.{1}.{2}", imageInfo.ProjectName, imageInfo.FiberID, imageInfo.InternalID);

			if (string.IsNullOrWhiteSpace(imageData.InspectionXml)) {
				Logger.WarnFormat("\"{0}\" does not contain an XML file.", imageInfoID);
				return true;
			}

			var xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml(imageData.InspectionXml);
			// Reads the full document path, unlike BuildInspectionResult, which reloads only the
			// summary.
			var resultNode = xml.SelectSingleNode("/PassFail_Result/InspectionSummary/DetailedInspectionResult/Passes");
			// The node's text is handed to MiscUtils.TryParseBool with true as the second
			// argument.
			return resultNode == null || MiscUtils.TryParseBool(resultNode.InnerText, true);
		}

		/// <summary>
		/// A measurement reporting 10 passes plus 3 linked inspections, 2 of them passing, gives
		/// 12.
		/// </summary>
		private static int GetPassCount(Tier1Measurement measurement, IList<MScopeTestedImageData> linkedInspections) {
			int passCount = 0;
			if (measurement != null) {
				passCount = measurement.PassCount;
			}

			if (linkedInspections != null) {
				foreach (var imageData in linkedInspections) {
					if (GetPassFailResult(imageData)) {
						passCount++;
					}
				}
			}
			return passCount;
		}

		/// <summary>
		/// Uses the same per-inspection test as GetPassCount, so passing plus failing inspections
		/// add up to the list length; the example above gives the measurement's FailCount plus 1.
		/// </summary>
		private static int GetFailCount(Tier1Measurement measurement, IList<MScopeTestedImageData> linkedInspections) {
			int failCount = 0;
			if (measurement != null) {
				failCount = measurement.FailCount;
			}

			if (linkedInspections != null) {
				foreach (var imageData in linkedInspections) {
					if (!GetPassFailResult(imageData)) {
						failCount++;
					}
				}
			}
			return failCount;
		}
	}
}
