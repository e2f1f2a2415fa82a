/*
 * Fills Word report templates through Syncfusion DocIO, and stores fiber image data either in
 * memory or in numbered cache files. The template helpers find tables by their Title. They grow a
 * table by cloning its last row once per extra zone or reading, writing numbered placeholder
 * tokens into each clone, and they remove the table variant that does not apply. The tokens are
 * left for a later text-replacement pass, so rows must be cloned before replacement runs, and
 * every Title lookup must run before SanitizeDoc blanks the titles. FiberImageDataCollection
 * numbers its entries by a running count, and its enumerator fetches each entry through Get when
 * it is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.SmartClassFiber;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;

namespace EVTARA.FIT.FiberChek.Reporting
{
    using ImageWidthInfos = List<Tuple<string, float, float>>;
    using Color = System.Drawing.Color;

    public abstract class DocReportGeneratorBase
    {
	    /// <summary>
	    /// Text colors for pass and fail results, reused by subclasses such as the grouped TOC
	    /// generator.
	    /// </summary>
	    public static readonly Color PassGreen = Color.FromArgb(51, 165, 68);
	    public static readonly Color FailRed = Color.FromArgb(255, 0, 0);

	    /// <summary>
	    /// Receives the .docx path to write; the grouped engine later reopens that file and merges
	    /// it.
	    /// </summary>
	    public abstract void GenerateReportDoc(ReportData reportData, string reportPath, ReportOptions options);

	    protected virtual void FormatGPSLocation(WordDocument doc, string gps)
	    {
			// With no GPS value the bookmark paragraph keeps its template text.
			if(gps == null)
				return;
		    var bm1 = doc.Bookmarks.FindByName("gps_location");
		    if (bm1 != null)
		    {
			    // The paragraph holding the bookmark end is cleared, so the hyperlink becomes its
			    // only content.
			    WParagraph gpsPara = ((ParagraphItem) bm1.BookmarkEnd).OwnerParagraph;
			    gpsPara.Text = "";
			    // The GPS string is appended to the map URL unchanged, and the same string is used
			    // as the link text.
			    string uri = "http://www.google.com/maps/place/" + gps;
			    gpsPara.AppendHyperlink(uri, gps, HyperlinkType.WebLink);
		    }
	    }

		protected virtual void FormatPassFailResult(WordDocument doc, bool? result)
	    {
			// Cell [0,1] of this table holds two paragraphs. On pass, paragraph 1 is removed and
			// paragraph 0 stays, so the template must hold the pass text first and the fail text
			// second.
			var resultTable = doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == "overall_result_table");

		    if (result != null)
		    {
				// Only the first text range in the table is colored.
				var range = resultTable.Descendants().OfType<WTextRange>().FirstOrDefault();
			    if (result == true)
			    {
				    range.CharacterFormat.TextColor = PassGreen;
					resultTable[0, 1].Paragraphs.RemoveAt(1);
			    }
			    else
			    {
				    range.CharacterFormat.TextColor = FailRed;
					resultTable[0, 1].Paragraphs.RemoveAt(0);
			    }
		    }
		    else
		    {
			    // An unknown result removes the whole table rather than showing an empty cell.
			    resultTable.RemoveFromParent();
		    }
	    }

	    /// <summary>
	    /// The template row stands for zone 0, so the loops start at 1. For example, zoneCount 3
	    /// clones two rows, for zones 1 and 2, while a zoneCount of 0 or 1 adds none. Each clone
	    /// copies the row appended just before it, so all rows share the template's formatting.
	    /// </summary>
	    protected virtual void AddZoneResults(WordDocument doc, int zoneCount, bool isAdvancedProfile)
	    {
		    var normalTable = doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == "inspection_summary_table");
			var advancedTable = doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == "inspection_summary_table_adv");

		    if (!isAdvancedProfile)
		    {
				for (int zone = 1; zone < zoneCount; zone++)
				{
					var newRow = (WTableRow)normalTable.Rows.LastItem.Clone();
					newRow.Cells[0].LastParagraph.Text = string.Format("<zone{0}_name_size>", zone);
					newRow.Cells[1].LastParagraph.Text = string.Format("<zone{0}_defects>", zone);
					newRow.Cells[2].LastParagraph.Text = string.Format("<zone{0}_scratches>", zone);

					normalTable.Rows.Add(newRow);
				}
			    // Only one summary table variant survives, matching the profile type.
			    advancedTable.RemoveFromParent();
		    }
		    else
		    {
				for (int zone = 1; zone < zoneCount; zone++)
				{
					var newRow = (WTableRow)advancedTable.Rows.LastItem.Clone();
					newRow.Cells[0].LastParagraph.Text = string.Format("<zone{0}_name_size>", zone);
					newRow.Cells[1].LastParagraph.Text = string.Format("<zone{0}_defects>", zone);
					newRow.Cells[2].LastParagraph.Text = string.Format("<zone{0}_contam>", zone);
					newRow.Cells[3].LastParagraph.Text = string.Format("<zone{0}_pitchips>", zone);
					newRow.Cells[4].LastParagraph.Text = string.Format("<zone{0}_scratches>", zone);
					
					advancedTable.Rows.Add(newRow);
				}

				normalTable.RemoveFromParent();
		    }
	    }

	    /// <summary>
	    /// Uses the same row-cloning scheme as AddZoneResults. The advanced table is null-checked
	    /// before removal, so a template may omit it.
	    /// </summary>
	    protected virtual void AddProfileCriteria(WordDocument doc, int zoneCount, bool includeProfileCriteria, bool isAdvancedProfile)
	    {
			var profileTable = doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == "profile_table");
			var profileTableAdvanced = doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == "profile_table_adv");
		    if (!includeProfileCriteria)
		    {
			    profileTable.RemoveFromParent();
			    if (profileTableAdvanced != null)
					profileTableAdvanced.RemoveFromParent();
			    return;
		    }

			if (!isAdvancedProfile)
			{
				for (int zone = 1; zone < zoneCount; zone++)
				{
					var newRow = (WTableRow)profileTable.Rows.LastItem.Clone();
					newRow.Cells[0].LastParagraph.Text = string.Format("<zone{0}_name_size>", zone);
					newRow.Cells[1].LastParagraph.Text = string.Format("<zone{0}_defect_criteria>", zone);
					newRow.Cells[2].LastParagraph.Text = string.Format("<zone{0}_scratch_criteria>", zone);

					profileTable.Rows.Add(newRow);
				}
				if (profileTableAdvanced != null)
					profileTableAdvanced.RemoveFromParent();
			}
			else
			{
				for (int zone = 1; zone < zoneCount; zone++)
				{
					var newRow = (WTableRow)profileTableAdvanced.Rows.LastItem.Clone();
					newRow.Cells[0].LastParagraph.Text = string.Format("<zone{0}_name_size>", zone);
					newRow.Cells[1].LastParagraph.Text = string.Format("<zone{0}_defect_criteria>", zone);
					newRow.Cells[2].LastParagraph.Text = string.Format("<zone{0}_contam_criteria>", zone);
					newRow.Cells[3].LastParagraph.Text = string.Format("<zone{0}_pitchips_criteria>", zone);
					newRow.Cells[4].LastParagraph.Text = string.Format("<zone{0}_scratch_criteria>", zone);

					profileTableAdvanced.Rows.Add(newRow);
				}
				profileTable.RemoveFromParent();
			}
	    }

		protected virtual void AddOPMResults(WordDocument doc, int opmReadingCount)
	    {
			var opmTable = doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == "opm_readings_table");
		    if (opmTable == null)
			    return;

		    if (opmReadingCount > 0)
		    {
			    // Row 2 is the template row for reading 0, and rows before it are left untouched.
			    // Each clone has "opm0" in its cells' last paragraph replaced, so reading 2 gets
			    // "opm2" tokens.
			    var templateRow = opmTable.Rows[2];
			    for (int opm = 1; opm < opmReadingCount; opm++)
			    {
				    var newRow = templateRow.Clone();
				    foreach (WTableCell cell in newRow.Cells)
				    {
					    cell.LastParagraph.Text = cell.LastParagraph.Text.Replace("opm0", string.Format("opm{0}", opm));
				    }
				    opmTable.Rows.Add(newRow);
			    }

			    // Removes the inner borders so the readings form one boxed block. For example,
			    // with three readings in rows 2 to 4, only row 2 keeps its top border and only row
			    // 4 keeps its bottom border.
			    for (int row = 2; row < opmTable.Rows.Count; row++)
			    {
				    if (row != 2)
				    {
					    foreach (WTableCell cell in opmTable.Rows[row].Cells)
					    {
						    cell.CellFormat.Borders.Top.BorderType = BorderStyle.None;
					    }
				    }

				    if (row != opmTable.Rows.Count - 1)
				    {
					    foreach (WTableCell cell in opmTable.Rows[row].Cells)
					    {
						    cell.CellFormat.Borders.Bottom.BorderType = BorderStyle.None;
					    }
				    }
			    }
		    }
		    else
		    {
			    opmTable.RemoveFromParent();
		    }
	    }

	    /// <summary>
	    /// Colors only text ranges whose whole text equals passText or failText; a range that
	    /// merely contains the word is left as is.
	    /// </summary>
	    protected virtual void ColorPassFail(WordDocument doc, string tableName, string passText, string failText)
	    {
		    foreach (var range in doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == tableName).Descendants().OfType<WTextRange>())
		    {
			    ColorPassFail(range, passText, failText);
		    }
			
	    }

		protected virtual void ColorPassFail(WTextRange range, string passText, string failText)
		{
			if (range.Text == passText)
			{
				range.CharacterFormat.TextColor = PassGreen;
			}
			else if (range.Text == failText)
			{
				range.CharacterFormat.TextColor = FailRed;
			}
		}

		protected virtual void DoDeletions(WordDocument doc)
		{
			foreach (WSection sec in doc.Sections)
			{
				var topBody = sec.Body;
				var childEntities = topBody.ChildEntities;
				// Runs backwards so RemoveAt does not shift indexes that are still to be visited.
				// Only top-level body paragraphs are checked, so markers inside tables stay.
				for (var i = childEntities.Count - 1; i >= 0; --i)
				{
					WParagraph para = childEntities[i] as WParagraph;
					if (para != null && para.Text == "doc_delete")
						childEntities.RemoveAt(i);
				}
			}
		}

	    protected virtual string GetTemplatePath(string baseTemplateName, ReportOptions options)
	    {
		    // A TemplatePath entry in AuxInfo overrides everything and is returned whatever
		    // baseTemplateName is.
		    if (options.AuxInfo.HasProperty("TemplatePath")) return options.AuxInfo.GetString("TemplatePath");

		    // Language wins over Culture, and en-US is the default. For example,
		    // "GroupedMPO_TOCPage" with language de-DE resolves to
		    // ReportTemplates/Localized/GroupedMPO_TOCPage.de-DE.docx, while en-US resolves to
		    // ReportTemplates/GroupedMPO_TOCPage.docx.
		    var language = "en-US";
		    if (options.Language != null)
			    language = options.Language.Name;
		    else if (options.Culture != null)
			    language = options.Culture.Name;

		    if (language != "en-US")
			    return Path.Combine(FCProEnvironment.InstallDirectory, "ReportTemplates", "Localized", baseTemplateName + "." + language + ".docx");
			else
				return Path.Combine(FCProEnvironment.InstallDirectory, "ReportTemplates", baseTemplateName + ".docx");
	    }

		protected void SanitizeDoc(WordDocument doc)
		{
			// Table titles serve only as lookup keys, so they are blanked once all lookups are
			// done.
			foreach (var table in doc.Descendants().OfType<WTable>())
			{
				table.Title = "";
			}

			// Walks backwards so that removing a bookmark does not skip the next one; any bookmark
			// whose name starts with "doc_delete" is removed.
			for (var i = doc.Bookmarks.Count - 1; i >= 0; --i)
			{
				var name = doc.Bookmarks[i].Name;
				if (name != null && name.StartsWith("doc_delete"))
					doc.Bookmarks.RemoveAt(i);
			}
		}
	}


	// Wrapper class to cache a fiber image in a file to preserve memory.
	//   - If cache directory is not specified, the image data will be stored in memory
	public class FiberImageDataCollection : IEnumerable<FiberImageData>
	{
		/// <summary>
		/// Null for an in-memory collection.
		/// </summary>
		private string _cacheDir;
		/// <summary>
		/// Count in both modes, and also the file number the next Add writes.
		/// </summary>
		private int _count;
		private bool _useCache;
		/// <summary>
		/// Stays null in cache mode, where entries exist only as files.
		/// </summary>
		private List<FiberImageData> _memList;

		public FiberImageDataCollection()
		{
			_memList = new List<FiberImageData>();
		}

		public FiberImageDataCollection(string cacheDir)
		{
			_cacheDir = cacheDir;
			Directory.CreateDirectory(_cacheDir);
			// Counting existing .bin files lets a reused directory keep its earlier entries. For
			// example, a directory holding 0.bin and 1.bin starts with Count 2, and the next Add
			// writes 2.bin.
			_count = Directory.GetFiles(_cacheDir, "*.bin").Length;
			_useCache = true;
		}

		public string CacheDir
		{ get { return _cacheDir; } }
		
		public void Add(FiberImageData imageData)
		{
			if (_useCache)
			{
				// The invariant number format keeps file names identical to the ones Get builds.
				Serialize(imageData, Path.Combine(_cacheDir, MiscUtils.ToInvariantString(_count) + ".bin"));
			}
			else
			{
				_memList.Add(imageData);
			}
			_count++;
		}

		public void AddRange(IEnumerable<FiberImageData> imageDatas)
		{
			foreach (var imageData in imageDatas)
			{
				Add(imageData);
			}
		}

		public int Count
		{ get { return _count; } }

		public FiberImageData Get(int i)
		{
			// In cache mode every call reads and deserializes the file again, returning a new
			// object each time.
			return _useCache ? Deserialize(Path.Combine(_cacheDir, MiscUtils.ToInvariantString(i) + ".bin")) : _memList[i];
		}

		public ImageAspectRatio AspectRatio { get; set; }

		/// <summary>
		/// The file layout is, for each of Image, OverlayImage, OverlayData and ScratchViewImage in
		/// that order, an Int32 length followed by its bytes. Deserialize reads the arrays in the
		/// same order, and all four must be non-null because their Length is read.
		/// </summary>
		private void Serialize(FiberImageData data, string filePath)
		{
			using (var fs = File.OpenWrite(filePath))
			using (var writer = new BinaryWriter(fs))
			{
				writer.Write(data.Image.Length);
				writer.Write(data.Image);
				writer.Write(data.OverlayImage.Length);
				writer.Write(data.OverlayImage);
				writer.Write(data.OverlayData.Length);
				writer.Write(data.OverlayData);
				writer.Write(data.ScratchViewImage.Length);
				writer.Write(data.ScratchViewImage);
			}
		}

		private FiberImageData Deserialize(string filePath)
		{
			using (var fs = File.OpenRead(filePath))
			using (var reader = new BinaryReader(fs))
			{
				var data = new FiberImageData();
				data.Image = new byte[reader.ReadInt32()];
				reader.Read(data.Image, 0, data.Image.Length);
				data.OverlayImage = new byte[reader.ReadInt32()];
				reader.Read(data.OverlayImage, 0, data.OverlayImage.Length);
				data.OverlayData = new byte[reader.ReadInt32()];
				reader.Read(data.OverlayData, 0, data.OverlayData.Length);
				data.ScratchViewImage = new byte[reader.ReadInt32()];
				reader.Read(data.ScratchViewImage, 0, data.ScratchViewImage.Length);
				return data;
			}
		}

		#region IEnumerable Members

		public IEnumerator<FiberImageData> GetEnumerator()
		{
			return new MyEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new MyEnumerator(this);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// An index-based enumerator that starts at -1, so the first MoveNext moves to entry 0.
		/// Count is read on every MoveNext, so entries added during enumeration are also visited.
		/// </summary>
		private class MyEnumerator : IEnumerator<FiberImageData>
		{	
			private FiberImageDataCollection _parent;
			private int _index = -1;

			public MyEnumerator(FiberImageDataCollection parent)
			{
				_parent = parent;
			}

			public FiberImageData Current
			{
				// Each read of Current calls Get, which in cache mode means another file read.
				get { return _parent.Get(_index); }
			}

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				_index++;
				return _index < _parent.Count;
			}

			public void Reset()
			{
				_index = -1;
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}
		}

		#endregion

	}
}
