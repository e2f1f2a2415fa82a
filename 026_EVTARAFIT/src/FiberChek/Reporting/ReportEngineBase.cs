/*
 * Builds the shared base for report generators, which write one report file to a path given to
 * GenerateReport. Every engine starts with a ReportOptions from its constructor; UserInfo and
 * DeviceInfo are set by the caller before generation. The protected helpers do three jobs: they
 * fix up the output path and extension for the chosen format, fill option defaults from the option
 * bag and environment settings, and, after a PDF exists, reopen it to embed attachments and apply
 * encryption. SaveSupportFiles writes XML and PNG files next to the report, named from the report
 * path.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.SmartClassFiber;
using Syncfusion.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using Syncfusion.Pdf.Security;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Interactive;

namespace EVTARA.FIT.FiberChek.Reporting
{
	/// <summary>
	/// Subclasses supply GenerateReport and can override any helper, since each helper is virtual.
	/// </summary>
	public abstract class ReportEngineBase
	{
		#region Properties

		/// <summary>
		/// Only subclasses can swap the whole object; callers change its properties instead, as the
		/// sample code does with Options.Culture.
		/// </summary>
		public ReportOptions Options
		{
			get;
			protected set;
		}

		public IUserInfo UserInfo
		{
			get;
			set;
		}

		public ISCFDeviceInfo DeviceInfo
		{
			get;
			set;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Options is created here, so it is never null before a subclass or caller touches it.
		/// </summary>
		public ReportEngineBase()
		{
			Options = new ReportOptions();
		}

		#endregion

		#region Public Methods

		public abstract void GenerateReport(string filePath);

		#endregion

		#region Helper Methods

		/// <summary>
		/// Rebuilds the path from its directory and a name passed through
		/// MiscUtils.MakeValidFileNameWithPath, forces the extension to match Options.Format, and
		/// creates the directory; for example "out\report.doc" with Format PDF becomes
		/// "out\report.pdf", while any other format leaves the extension as given.
		/// </summary>
		protected virtual string SanitizeFilePath(string path)
		{
			string dirName = Path.GetDirectoryName(path);
			string filename = Path.GetFileName(path);
			filename = MiscUtils.MakeValidFileNameWithPath(dirName, filename, "_");
			path = Path.Combine(dirName, filename);
			// The extension is compared in lower case, so "Report.PDF" already counts as a PDF
			// path and is not renamed.
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (Options.Format == ReportFormat.HTML && ext != ".html")
			{
				path = Path.ChangeExtension(path, ".html");
			}
			else if (Options.Format == ReportFormat.PDF && ext != ".pdf")
			{
				path = Path.ChangeExtension(path, ".pdf");
			}
			// Directory.CreateDirectory does nothing if the folder already exists, so this is safe
			// to call on every run.
			Directory.CreateDirectory(dirName);

			return path;
		}

		/// <summary>
		/// An attachment is added only if it has a non-empty name and at least one byte. The
		/// password is still passed on even when the dictionary stays empty.
		/// </summary>
		protected virtual void AddPdfAttachmentAndPassword(string pdfFilePath, string attachmentName, byte[] attachment, string password)
		{
			var dict = new Dictionary<string, byte[]>();
			if (!attachmentName.IsNullOrEmpty() && attachment != null && attachment.Length > 0)
				dict.Add(attachmentName, attachment);

			AddPdfAttachmentAndPassword(pdfFilePath, dict, password);
		}

		/// <summary>
		/// When there are no attachments and the password is null or blank, the file is left
		/// untouched. Otherwise it is loaded, changed and saved over the same path. The attachments
		/// dictionary must not be null, because Count is read at once.
		/// </summary>
		protected virtual void AddPdfAttachmentAndPassword(string pdfFilePath, IDictionary<string, byte[]> attachments, string password)
		{
			bool haveAttachments = (attachments.Count > 0);
			bool havePassword = !password.IsNullOrWhiteSpace();
			if (haveAttachments || havePassword)
			{
				using (var loadedDoc = new PdfLoadedDocument(pdfFilePath))
				{
					//
					// create attachments
					//
					if (haveAttachments)
					{
						// The attachment collection is created first, so the Attachments.Add calls
						// below have a collection to add to.
						loadedDoc.CreateAttachment();

						foreach (var kvp in attachments)
						{
							var filename = kvp.Key;
							var bytes = kvp.Value;

							PdfAttachment attachment = new PdfAttachment(filename, bytes);
							loadedDoc.Attachments.Add(attachment);
						}
					}

					//
					// set password
					//
					if (havePassword)
					{
						// Only an owner password is set, with 256-bit AES. Under PDF rules the
						// file then opens without a password, and these flags govern what it
						// allows: printing, full-quality printing and copying content.
						PdfSecurity security = loadedDoc.Security;
						security.KeySize = PdfEncryptionKeySize.Key256Bit;
						security.Algorithm = PdfEncryptionAlgorithm.AES;
						security.OwnerPassword = password;
						security.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.CopyContent | PdfPermissionsFlags.AccessibilityCopyContent | PdfPermissionsFlags.FullQualityPrint;
					}

					// This overwrites the PDF that was loaded from the same path.
					loadedDoc.Save(pdfFilePath);
				}
			}
		}

		/// <summary>
		/// Fills defaults into Options.AuxInfo without replacing keys a caller already set.
		/// KeepDocFile and FixVariableFields are the exception: each is forced to true whenever its
		/// environment condition holds. Because the PDF branch depends on Options.Format, Format
		/// should be set before this runs.
		/// </summary>
		protected virtual void SetDefaultOptions()
		{
			var auxInfo = Options.AuxInfo;

			// JPG quality is a general option so we should have a default all contexts
			if (!auxInfo.HasProperty("JPGQuality"))
				auxInfo.Set("JPGQuality", 95);

			// compression level is specific to PDF conversion
			if (Options.Format == ReportFormat.PDF)
			{
				if (!auxInfo.HasProperty("PDFCompressionLevel"))
					auxInfo.Set("PDFCompressionLevel", PdfCompressionLevel.Best);
			}
			// otherwise use transparent overlay images
			else
			{
				if (!auxInfo.HasProperty("TransparentOverlayImage"))
					auxInfo.Set("TransparentOverlayImage", true);
			}

			// set AuxInfo properties from settings
			if (FCProEnvironment.GetBool("Reports.NewEngine.KeepDocFiles"))
				auxInfo.Set("KeepDocFile", true);

			if (!auxInfo.HasProperty("PdfFontEmbedding"))
			{
				// Stays None unless the environment setting is non-blank; a non-blank value is
				// passed to TryParseEnum with true as its second argument.
				var fontEmbedding = PdfFontEmbedding.None;

				var fontEmbeddingStng = FCProEnvironment.GetString("Reports.NewEngine.PdfFontEmbedding");
				if (!fontEmbeddingStng.IsNullOrWhiteSpace())
					fontEmbedding = MiscUtils.TryParseEnum<PdfFontEmbedding>(fontEmbeddingStng, true);

				auxInfo.Set("PdfFontEmbedding", fontEmbedding);
			}

			// handle remaining AuxInfo properties from settings
			if (!auxInfo.HasProperty("IsolatePdfConversion"))
			{
				if (FCProEnvironment.GetBool("Reports.NewEngine.IsolatePdfConversion"))
					auxInfo.Set("IsolatePdfConversion", true);
			}

			// Both conditions must hold: an internal machine and the setting turned on.
			if (Diagnostics.FCProAppInfo.IsInternalMachine && FCProEnvironment.GetBool("Reports.NewEngine.FixVariableFields"))
				auxInfo.Set("FixVariableFields", true);
		}

		/// <summary>
		/// Writes four files beside the report, using its path without the extension: "out\r1.pdf"
		/// gives "out\r1.xml", "out\r1[lowmag].png", "out\r1[highmag].png" and
		/// "out\r1[highmag-scratchview].png". The serialized XML includes UserInfo.
		/// File.WriteAllText replaces any existing XML file of that name.
		/// </summary>
		protected virtual void SaveSupportFiles(CombinedInspectionResult result, string reportFilePath)
		{
			var fcirXml = result.SerializeAsFC2XML(UserInfo);

			// remove the report extension since we're appending a suffix in the following code
			var filenameStub = Path.Combine(Path.GetDirectoryName(reportFilePath), Path.GetFileNameWithoutExtension(reportFilePath));

			File.WriteAllText(filenameStub + ".xml", fcirXml);
			var size = CombinedInspectionResult.SerializationType.LowMag;
			CombinedInspectionResult.SaveToPngFile(result, size, filenameStub + "[lowmag].png");

			size = CombinedInspectionResult.SerializationType.HighMag;
			CombinedInspectionResult.SaveToPngFile(result, size, filenameStub + "[highmag].png");

			size = CombinedInspectionResult.SerializationType.HighMagScratch;
			CombinedInspectionResult.SaveToPngFile(result, size, filenameStub + "[highmag-scratchview].png");
		}

		#endregion
	}
}
