/*
 * Builds the table-of-contents page of a grouped MPO report: it opens the TOC template, grows and
 * colors the results table, fills the tokens, removes template markers and saves a .docx.
 * FormatResultsTable has to run before DoTextReplacements because the rows it clones carry
 * numbered tokens.
 */
using System.Collections.Generic;
using System.Linq;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Reporting
{
	public class GroupedMPODocReportGenerator : MPODocReportGenerator
	{
		public void GenerateTOCDoc(ReportData data, string filePath, ReportOptions options)
		{
			using (var doc = DocIOUtils.OpenDoc(GetTemplatePath("GroupedMPO_TOCPage", options)))
			{
				FormatResultsTable(doc, data.PassFailResults);
				DocIOUtils.DoTextReplacements(doc, data.Strings);
				SanitizeDoc(doc);
				doc.Save(filePath);
			}
		}

		private void FormatResultsTable(WordDocument doc, IList<bool?> passFailResults)
		{
			IWTable table = doc.Sections[0].Descendants().OfType<IWTable>().FirstOrDefault(t => t.Title == "results_table");

			for (int i = 0; i < passFailResults.Count; i++)
			{
				WTableRow row;
				// Row 1 is the template row for connector 0. Each later connector clones the last
				// row and renumbers its tokens, for example "<result_2>".
				if (i == 0)
				{
					row = table.Rows[1];
				}
				else
				{
					row = (WTableRow) table.Rows.LastItem.Clone();
					row.Cells[0].LastParagraph.Text = string.Format("<conn_name_{0}>", i);
					row.Cells[1].LastParagraph.Text = string.Format("<result_{0}>", i);
					row.Cells[2].LastParagraph.Text = string.Format("<page_{0}>", i);
					table.Rows.Add(row);
				}

				var result = passFailResults[i];
				// Null results keep the template's text color.
				if (result != null)
				{
					foreach (var range in row.Cells[1].LastParagraph.ChildEntities.OfType<WTextRange>())
					{
						range.CharacterFormat.TextColor = (result.Value ? PassGreen : FailRed);
					}
				}
			}
		}
	}
}
