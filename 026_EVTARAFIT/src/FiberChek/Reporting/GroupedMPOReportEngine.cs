/*
 * Builds a grouped MPO report by rendering each part to its own temporary .docx and merging the
 * parts. The TOC page is built first from all Results. Then each connector gets a report document
 * with a running image index offset, and these are appended in order to the TOC document. The
 * merged document is either converted to HTML and post-processed, or converted to PDF with an
 * optional JSON attachment and password, and the result is written to the target path. All
 * intermediate files live in a per-call GUID folder under the temp directory, which is deleted at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.DotNetCommons;
using System.Text;

namespace EVTARA.FIT.FiberChek.Reporting
{
	public class GroupedMPOReportEngine : ReportEngineBase
	{
		private GroupedMPODocReportGenerator _docGenerator;
		private GroupedMPOReportDataGenerator _dataGenerator;

		public GroupedMPOReportEngine()
			: base()
		{
			_docGenerator = new GroupedMPODocReportGenerator();
			_dataGenerator = new GroupedMPOReportDataGenerator();
			Results = new List<IConnectorTest>();
		}

		public IList<IConnectorTest> Results { get; private set; }

		public string JSONData { get; set; }

		public override void GenerateReport(string filePath)
		{
			SetDefaultOptions();

			filePath = SanitizeFilePath(filePath);

			var reportName = Path.GetFileNameWithoutExtension(filePath);
			var tempFolder = Path.Combine(FCProEnvironment.TempDir, Guid.NewGuid().ToString("D"));

			Directory.CreateDirectory(tempFolder);
			var tempDocPath = Path.Combine(tempFolder, reportName + ".docx");

			// Generate TOC Page
			
			var tocData = _dataGenerator.GenerateTOCData(Results, DeviceInfo, Options);
			// The TOC shows the output file name, while each connector document shows its
			// ConnectorID instead.
			tocData.Strings["report_name_value"] = Path.GetFileName(filePath);

			string tempDocPath_TOC = Path.Combine(tempFolder, reportName + ".toc.docx");
			_docGenerator.GenerateTOCDoc(tocData, tempDocPath_TOC, Options);

			// Generate MPO Report Pages

			int imageIndexOffset = 0;

			// The image cache lives inside the per-call folder, and any leftover one is removed
			// first.
			Options.ImageDataCacheDir = Path.Combine(tempFolder, "ImageCache");
            if (Directory.Exists(Options.ImageDataCacheDir))
                EVTARA.FIT.DotNetCommons.MiscUtils.DeleteDirectory(Options.ImageDataCacheDir);

			for (int i = 0; i < Results.Count; i++)
			{
				FCProCore.Logger.Debug("Generating word doc for index " + i);
				var result = Results[i];
				var data = _dataGenerator.Generate(result, UserInfo, DeviceInfo, Options);
				// Fibers are unloaded once this connector's data is built; FiberStates.Count is
				// still read below.
				result.UnloadAllFibers();
				data.Strings["report_name_value"] = result.ConnectorID;
				data.ImageIndexOffset = imageIndexOffset;
				
				string tempDocPath_N = Path.Combine(tempFolder, reportName + "." + i + ".docx");
				_docGenerator.GenerateReportDoc(data, tempDocPath_N, Options);
				// The offset counts every fiber state, not only viewable ones. For example,
				// connectors with 12 and 24 fibers get offsets 0 and 12, and a third would get 36.
				imageIndexOffset += result.FiberStates.Count;
			}

			// Merge TOC and Result pages

			using (var tocDoc = DocIOUtils.OpenDoc(tempDocPath_TOC))
			{
				// The documents are reopened by the same index-based names they were written
				// under, so the merged order follows Results.
				for (int i = 0; i < Results.Count; i++)
				{
					FCProCore.Logger.Debug("Merging word doc for index " + i);
					using (var resultDoc = DocIOUtils.OpenDoc(Path.Combine(tempFolder, reportName + "." + i + ".docx")))
					{
						tocDoc.ImportContent(resultDoc, Syncfusion.DocIO.DLS.ImportOptions.KeepSourceFormatting);
					}
				}
				tocDoc.Save(tempDocPath);
			}

			// With KeepDocFile set, the merged .docx is also kept next to the output file.
			if (Options.AuxInfo.GetBool("KeepDocFile"))
				File.Copy(tempDocPath, Path.ChangeExtension(filePath, "docx"), true);

			// Generate Report file
			if (Options.Format == ReportFormat.HTML)
			{
                FCProCore.Logger.Debug("Converting to html...");
				DocIOUtils.ConvertDocToHtml(tempDocPath);

				// Built over the image cache directory, with the JSON payload injected and the
				// report type set to GroupedMPO.
				var processData = new ReportData(Options.ImageDataCacheDir);
				processData.Strings["JSONData"] = JSONData;

                //clear the xmlDataIsland
                processData.Strings["xmlDataIsland"] = String.Empty;

                //overwrite report data island with the correct report type
                processData.ReportType = ReportType.GroupedMPO;

                FCProCore.Logger.Debug("Post processing html...");
                HtmlPostProcessor.TransformHtml(processData, Path.ChangeExtension(tempDocPath, "html"), filePath, Options);
			}
			else
			{
                FCProCore.Logger.Debug("Converting to pdf...");
				// JPG quality 0 and Normal compression apply unless AuxInfo supplies values;
				// PdfFontEmbedding is always read from AuxInfo.
				int pdfJpgQuality = 0;
				Syncfusion.Pdf.PdfCompressionLevel pdfCompressionLevel = Syncfusion.Pdf.PdfCompressionLevel.Normal;
				if (Options.AuxInfo.HasProperty("PDFJPGQuality"))
					pdfJpgQuality = Options.AuxInfo.GetInt32("PDFJPGQuality");
				if (Options.AuxInfo.HasProperty("PDFCompressionLevel"))
					pdfCompressionLevel = (Syncfusion.Pdf.PdfCompressionLevel)Options.AuxInfo.Get("PDFCompressionLevel");

				PdfFontEmbedding pdfFontEmbedding = (PdfFontEmbedding)Options.AuxInfo.Get("PdfFontEmbedding");

				var tempPdfPath = Path.ChangeExtension(tempDocPath, "pdf");
				if (Options.AuxInfo.GetBool("IsolatePdfConversion"))
					DocIOUtilsIsolator.ConvertDocToPDF(tempDocPath, tempPdfPath, pdfJpgQuality, pdfCompressionLevel, pdfFontEmbedding);
				else 
					DocIOUtils.ConvertDocToPDF(tempDocPath, tempPdfPath, pdfJpgQuality, pdfCompressionLevel, pdfFontEmbedding);

				// Process temp pdf
				byte[] jsonBytes = null;
				// Blank JSON leaves jsonBytes null for the attachment step.
				if (!MiscUtils.IsNullOrWhiteSpace(JSONData))
					jsonBytes = Encoding.UTF8.GetBytes(JSONData);
				AddPdfAttachmentAndPassword(tempPdfPath, "JSONData", jsonBytes, Options.PDFPassword);

				File.Copy(tempPdfPath, filePath, true);
			}

			// Removes the whole per-call folder, including the image cache and every intermediate
			// document.
			MiscUtils.DeleteDirectory(tempFolder);
		}
	}
}
