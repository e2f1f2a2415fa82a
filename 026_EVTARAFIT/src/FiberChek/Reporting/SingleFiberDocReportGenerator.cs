/*
 * Fills a Word template for a single-fiber report and saves it. GenerateReportDoc opens the
 * template and reshapes tables from the report data: it removes empty header rows, blanks or drops
 * criteria cells, and merges result-table cells. It then substitutes text and images, colors
 * pass/fail cells, and saves the document. Text replacement runs only after rows are removed, so
 * placeholders in deleted rows are never filled. The row and cell indexes are fixed positions in
 * the template's layout. The table methods are virtual and can be overridden.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;
using Syncfusion.DocIO.DLS;

namespace EVTARA.FIT.FiberChek.Reporting
{
    public class SingleFiberDocReportGenerator : DocReportGeneratorBase
    {
        public override void GenerateReportDoc(ReportData reportData, string reportPath, ReportOptions options)
        {
            // The template is found by the base helper from the name "SingleFiber" and the
            // options.
            string templatePath = GetTemplatePath("SingleFiber", options);
            using (WordDocument doc = DocIOUtils.OpenDoc(templatePath))
            {
                FormatGPSLocation(doc, reportData.Strings.Get("gps_location_value"));
                FormatPassFailResult(doc, reportData.PassFailResult);
                AddZoneResults(doc, reportData.ZoneCount, reportData.IsAdvancedProfile);
                AddProfileCriteria(doc, reportData.ZoneCount, options.IncludeProfileCriteria, reportData.IsAdvancedProfile);
                FormatResultsTable(doc, reportData.PassFailResult, options.Format, reportData.HasScratchViewImage);
                RemoveEmptyFields(doc, reportData.Strings);
                // Advanced profiles use a differently titled criteria table, so IsAdvancedProfile
                // picks the title passed on. The same choice is made again for the summary table
                // below.
                string table = reportData.IsAdvancedProfile ? "profile_table_adv" : "profile_table";
                RemoveEmptyCriteriaFields(doc, reportData.Strings, table);
                AddOPMResults(doc, reportData.OPMReadingCount);
                DocIOUtils.DoTextReplacements(doc, reportData.Strings);
                DocIOUtils.DoImageReplacements(doc, reportData.Images);

                table = reportData.IsAdvancedProfile ? "inspection_summary_table_adv" : "inspection_summary_table";
                ColorPassFail(doc, table, "PASS".Localize(), "FAIL".Localize());
                // The OPM table is colored only when readings exist, because otherwise
                // AddOPMResults has no rows to fill.
                if (reportData.OPMReadingCount > 0)
                {
                    ColorPassFail(doc, "opm_readings_table", "PASS".Localize(), "FAIL".Localize());
                    // This needs a table titled opm_readings_table. If none exists, FirstOrDefault
                    // gives null and the cell indexer throws.
                    var resultCell = doc.Sections[0].Tables.OfType<IWTable>().FirstOrDefault(t => t.Title == "opm_readings_table")[0, 1];
                    resultCell.Descendants().OfType<WTextRange>().First().CharacterFormat.TextColor = Color.White;
                }

                // Deletions and sanitizing run after all replacements, just before the save, so
                // they see the finished content.
                DoDeletions(doc);
                SanitizeDoc(doc);
                doc.Save(reportPath);
            }
        }

        /// <summary>
        /// Header rows are removed from the highest index to the lowest (20, 17, 16, then 9, 8, 7,
        /// 6), so each removal leaves the lower indexes used later pointing at the same rows. The
        /// header_info_table must exist, or the first access to headerTable throws.
        /// </summary>
        protected virtual void RemoveEmptyFields(WordDocument doc, IDictionary<string, string> dataStrings)
        {
            var headerTable = doc.Sections[0].Tables.OfType<IWTable>().FirstOrDefault(t => t.Title == "header_info_table");

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("comments_value")))
            {
                headerTable.Rows[20].RemoveFromParent();
            }

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("connector_id_value")))
            {
                headerTable.Rows[17].RemoveFromParent();
            }

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("cable_id_value")))
            {
                headerTable.Rows[16].RemoveFromParent();
            }

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("job_id_value")))
            {
                // Row 15 is not deleted. Instead the last paragraphs of both cells of the current
                // row 16 replace row 15's contents, and row 16 is removed. Which row sits at index
                // 16 depends on whether the cable or connector rows were already removed above.
                IWParagraph paragraph16 = headerTable[16, 0].LastParagraph;
                IWParagraph paragraph17 = headerTable[16, 1].LastParagraph;

                headerTable.Rows[16].RemoveFromParent();

                headerTable[15, 0].ChildEntities.Clear();
                headerTable[15, 0].ChildEntities.Add(paragraph16);

                headerTable[15, 1].ChildEntities.Clear();
                headerTable[15, 1].ChildEntities.Add(paragraph17);
            }

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("custom_field2_name")))
            {
                headerTable.Rows[9].RemoveFromParent();
            }

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("custom_field1_name")))
            {
                headerTable.Rows[8].RemoveFromParent();
            }

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("gps_location_value")))
            {
                headerTable.Rows[7].RemoveFromParent();
            }

            if (MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("operator_id_value")))
            {
                headerTable.Rows[6].RemoveFromParent();
            }
        }

        /// <summary>
        /// Does nothing when no table has the given title. Each criterion occupies a pair of cells
        /// (label and value): dark scratches in row 1, cells 2–3; ferrule diameter in row 3, cells
        /// 0–1; auto polish in row 3, cells 2–3.
        /// </summary>
        protected virtual void RemoveEmptyCriteriaFields(WordDocument doc, IDictionary<string, string> dataStrings, string tableName)
        {
            var profileTable = doc.Sections[0].Tables.OfType<IWTable>().FirstOrDefault(t => t.Title == tableName);

            if (profileTable != null)
            {
                bool noDarkScratches = MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("find_dark_scratches_value"));
                bool noFerruleDiam = MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("ferrule_diam_value"));
                bool noAutoPolish = MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("auto_polish_detect_value"));
                bool noAuxCriteria0 = MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("aux_criteria_0"));
                bool noAuxCriteria1 = MiscUtils.IsNullOrWhiteSpace(dataStrings.Get("aux_criteria_1"));

                if (noDarkScratches)
                {
                    profileTable[1, 2].ChildEntities.Clear();
                    profileTable[1, 3].ChildEntities.Clear();
                }

                if (noFerruleDiam)
                {
                    profileTable[3, 0].ChildEntities.Clear();
                    profileTable[3, 1].ChildEntities.Clear();
                }

                if (noAutoPolish)
                {
                    profileTable[3, 2].ChildEntities.Clear();
                    profileTable[3, 3].ChildEntities.Clear();
                }

                // Row 4 holds both aux criteria, so it is dropped only when both are blank.
                if (noAuxCriteria0 && noAuxCriteria1)
                {
                    profileTable.Rows[4].RemoveFromParent();
                }

                // Row 4 is removed before row 3, so index 3 still points at the ferrule/polish row
                // at this point. That row goes only when both of its halves were blanked.
                if (noFerruleDiam && noAutoPolish)
                {
                    profileTable.Rows[3].RemoveFromParent();
                }
            }
        }

        /// <summary>
        /// Colors the last text run of cell [3,1] green for a pass and red for a fail; a null
        /// result keeps the template's color. The PDF branch returns early, so scratch-view
        /// handling applies to HTML only.
        /// </summary>
        protected virtual void FormatResultsTable(WordDocument doc, bool? result, ReportFormat format, bool hasScratchViewImage)
        {
            var resultsTable = doc.Sections[0].Tables.OfType<IWTable>().FirstOrDefault(t => t.Title == "results_table");

            var resultRun = resultsTable[3, 1].LastParagraph.ChildEntities.OfType<WTextRange>().Last();

            if (result != null)
            {
                if (result == true)
                {
                    resultRun.CharacterFormat.TextColor = PassGreen;
                }
                else
                {
                    resultRun.CharacterFormat.TextColor = FailRed;
                }
            }

            //Handle styling based on the format
            if (format == ReportFormat.PDF)
            {
                //Extend the title bar to the whole horizontal width
                resultsTable[2, 0].ChildEntities.Clear();
                // Cells 0, 2 and 3 of row 2 are emptied. The text paragraphs of cells 1 and 4 are
                // detached so they survive the merges and can be put back into the merged cells.
                resultsTable[2, 2].ChildEntities.Clear();
                resultsTable[2, 3].ChildEntities.Clear();

                var paragraph = resultsTable[2, 1].LastParagraph;
                var paragraph2 = resultsTable[2, 4].LastParagraph;

                paragraph.RemoveFromParent();
                paragraph2.RemoveFromParent();

                // After merging cells 2–4 and 0–1, cells 0 and 2 start the two merged spans. The
                // saved paragraphs go there, centered with no right indent.
                resultsTable.ApplyHorizontalMerge(2, 2, 4);
                resultsTable.ApplyHorizontalMerge(2, 0, 1);

                resultsTable[2, 0].ChildEntities.Add(paragraph);
                resultsTable[2, 2].ChildEntities.Add(paragraph2);

                paragraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
                paragraph2.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

                paragraph.ParagraphFormat.RightIndent = 0;
                paragraph2.ParagraphFormat.RightIndent = 0;

                return;
            }


            //HTML Format handling
            if (!hasScratchViewImage)
            {
                // Without a scratch-view image, cell 3 is emptied and merged into cell 2, so the
                // remaining picture area spans both cells.
                resultsTable[2, 3].ChildEntities.Clear();
                resultsTable.ApplyHorizontalMerge(2, 2, 3);
            }
        }
    }
}
