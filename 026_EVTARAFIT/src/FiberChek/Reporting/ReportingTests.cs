/*
 * Runs sample report jobs by hand from data files in the install directory's SampleReportData and
 * ReportTemplates folders. The document-based samples first build a .docx with a doc generator fed
 * by SampleData, then convert that same file to HTML or PDF. Two P5000i samples load the same
 * stored inspection result and user fields into a new engine and an older engine. Each of those
 * generates its report five times and prints the mean time of the last four runs.
 * TransformSampleHtml applies the single-fiber sample data to an HTML template directly.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.SmartClassFiber;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Reporting
{
	public class ReportingTests
	{
		/// <summary>
		/// This has to run the Doc method first, because the conversion reads the .docx that call
		/// writes at the same path. Any format other than HTML is converted to PDF.
		/// </summary>
		public static void GenerateSampleSingleFiberReport(ReportFormat format)
		{
			GenerateSampleSingleFiberReportDoc(format);
			var docPath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "SingleFiber Sample.docx");

			if (format == ReportFormat.HTML)
				DocIOUtils.ConvertDocToHtml(docPath);
			else
				DocIOUtils.ConvertDocToPDF(docPath);
		}

		public static void GenerateSampleSingleFiberReportDoc(ReportFormat format)
		{
			var reportData = SampleData.GenerateSingleFiberReportData(format);
			var docPath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "SingleFiber Sample.docx");

			var engine = new SingleFiberDocReportGenerator();
			engine.GenerateReportDoc(reportData, docPath, new ReportOptions { Format = format });
		}

		/// <summary>
		/// Builds the MPO .docx and then always converts it to HTML, since
		/// GenerateSampleMPOReportDoc fixes the format to HTML.
		/// </summary>
		public static void GeneratorSampleMPOReport()
		{
			GenerateSampleMPOReportDoc();
			var docPath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "SingleConnectorMPO Sample.docx");
			DocIOUtils.ConvertDocToHtml(docPath);
		}

		public static void GenerateSampleMPOReportDoc()
		{
			var reportData = SampleData.GenerateMPOReportData();
			var docPath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "SingleConnectorMPO Sample.docx");

			var engine = new MPODocReportGenerator();
			engine.GenerateReportDoc(reportData, docPath, new ReportOptions { Format = ReportFormat.HTML});
		}

		/// <summary>
		/// Loads the stored result and turns each child element of the UserInfo.xml root into an
		/// InfoField. It then builds the user and device info, hands all three to
		/// SingleFiberReportEngine and times five HTML report runs.
		/// </summary>
		public static void GenerateSampleP5000iReport()
		{
			CombinedInspectionResult serializeableResult;

			var resultFilePath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailResult.fcir");
			CombinedInspectionResult.Deserialize(resultFilePath, out serializeableResult, false);

			var userInfoXML = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "UserInfo.xml");
			var doc = XDocument.Load(userInfoXML);
			var customFieldNodes = doc.Root.Elements().Select(k =>
			{
				var infoField = new InfoField();
				infoField.FromXElement(k);
				return infoField;
			}).ToList();

			// need to make custom field names distinct - engine requirement
			var nameFixer = new DuplicateNameFixer();
			// Only fields marked IsCustom are renamed, and this happens before UserInfo is built
			// from the list, so the engine only ever sees the fixed names.
			foreach (var field in customFieldNodes.Where(f => f.IsCustom))
				field.Name = nameFixer.Fix(field.Name);

			var userInfo = new UserInfo(customFieldNodes);
			userInfo.CompanyLogo = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "Rhodium.jpg");

			var deviceInfo = new SCFDeviceInfo();
			deviceInfo.Model = "P5000i";
			deviceInfo.FirmwareVersion = new Version("2.0.1213.3264");
			deviceInfo.SerialNumber = "F0711-8740-008";

			var engine = new SingleFiberReportEngine();
			engine.Result = new FiberInspection(serializeableResult);
			engine.UserInfo = userInfo;
			engine.DeviceInfo = deviceInfo;
			// Only Culture is set here; Format keeps the value the ReportOptions constructor gave
			// it.
			engine.Options.Culture = new System.Globalization.CultureInfo("en-US");

			var reportFilePath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFail_Report.html");

			var timings = new List<double>();
			// The same engine and output path are reused, so each run overwrites the previous
			// report file.
			for (int i = 0; i < 5; i++)
			{
				var start = DateTime.Now;
				engine.GenerateReport(reportFilePath);
				timings.Add((DateTime.Now - start).TotalMilliseconds);
			}

			// Skip(1) drops the first run from both the sum and the divisor. For example, timings
			// of 500, 100, 110, 90 and 100 ms print 400 / 4 = 100.
			Console.WriteLine(timings.Skip(1).Sum() / 4);
		}

		/// <summary>
		/// Feeds the same result and user fields to the older InspectionReport engine and times it
		/// the same way. It writes to a separate "-old" file, so both outputs can be compared side
		/// by side.
		/// </summary>
		public static void GenerateSampleP5000iReport_Old()
		{
			CombinedInspectionResult serializeableResult;

			var resultFilePath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFailResult.fcir");
			CombinedInspectionResult.Deserialize(resultFilePath, out serializeableResult, false);

			var userInfoXML = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "UserInfo.xml");
			var doc = XDocument.Load(userInfoXML);
			var customFieldNodes = doc.Root.Elements().Select(k =>
			{
				var infoField = new InfoField();
				infoField.FromXElement(k);
				return infoField;
			}).ToList();

			// need to make custom field names distinct - engine requirement
			var nameFixer = new DuplicateNameFixer();
			foreach (var field in customFieldNodes.Where(f => f.IsCustom))
				field.Name = nameFixer.Fix(field.Name);

			var userInfo = new UserInfo(customFieldNodes);
			userInfo.CompanyLogo = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "Rhodium.jpg");

            var reportEngine = new InspectionReport();
            reportEngine.CombinedInspectionResult = serializeableResult;
            reportEngine.UserInfo = userInfo;
            reportEngine.ReportLayout = ReportLayout.Standard;
            reportEngine.IncludeProfileCriteria = true;

			var reportFilePath = Path.Combine(FCProEnvironment.InstallDirectory, "SampleReportData", "P5000iFail_Report-old.html");

			var timings = new List<double>();
			for (int i = 0; i < 5; i++)
			{
				var start = DateTime.Now;
                // The format is passed per call here rather than through a ReportOptions object.
                reportEngine.WriteToDisk(reportFilePath, ReportFormat.HTML, false);
				timings.Add((DateTime.Now - start).TotalMilliseconds);
			}

			Console.WriteLine(timings.Skip(1).Sum() / 4);
		}

		/// <summary>
		/// Reads the HTML template and writes the transformed copy beside it in ReportTemplates,
		/// using HTML-flavoured sample data.
		/// </summary>
		public static void TransformSampleHtml()
		{
			var templatePath = Path.Combine(FCProEnvironment.InstallDirectory, "ReportTemplates", "SingleFiber Sample.html");
			var reportFilePath = Path.Combine(FCProEnvironment.InstallDirectory, "ReportTemplates", "SingleFiber Sample transform test.html");

			var reportData = SampleData.GenerateSingleFiberReportData(ReportFormat.HTML);
			HtmlPostProcessor.TransformHtml(reportData, templatePath, reportFilePath);
		}
	}
}
