/*
 * Builds an MPO inspection report as a Word document from two templates: a cover page and a
 * results page. GenerateReportDoc fills the cover first, adjusting its layout (GPS, pass/fail,
 * profile, connector grid, empty header rows) before the shared text and image replacement pass.
 * It then clones results-page tables, four viewable connectors per table, and stamps each slot
 * with connector-numbered placeholders that the same replacement pass fills. The filled results
 * are appended to the cover and saved. Connector states in ReportData drive both the cover grid
 * icons and which connectors get a results slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;

using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Reporting {
    public class MPODocReportGenerator : DocReportGeneratorBase {
        /// <summary>
        /// Both templates are disposed when the using blocks end, so the results content must be
        /// imported into the cover before the block closes.
        /// </summary>
        public override void GenerateReportDoc(ReportData data, String reportPath, ReportOptions options) {
            String coverPageTemplatePath = GetTemplatePath("MPOCoverPage", options);
            String resultsPageTemplatePath = GetTemplatePath("MPOResultsPage", options);

            using (WordDocument docCover = DocIOUtils.OpenDoc(coverPageTemplatePath))
            using (WordDocument docResults = DocIOUtils.OpenDoc(resultsPageTemplatePath)) {
                //
                // make cover page replacements
                //
                String gpsLocation = data.Strings.Get("gps_location_value");

                // Layout edits run before the text replacements so that rows and cells removed
                // here are not filled first.
                FormatGPSLocation(docCover, gpsLocation);
                FormatPassFailResult(docCover, data.PassFailResult);
                AddProfileCriteria(docCover, data.ZoneCount, true, false);
                FormatConnectorResultTable(docCover, data.ConnectorColCount, data.ConnectorRowCount, data.ConnectorResults);
                RemoveEmptyFields(docCover, data.Strings);

                DocIOUtils.DoTextReplacements(docCover, data.Strings);
                DocIOUtils.DoImageReplacements(docCover, data.Images);

                DoDeletions(docCover);

                //
                // make results page replacements
                //
                FormatResultPages(docResults, data.ConnectorResults, data.ImageIndexOffset, options.Format);

                // The placeholders written per slot by FormatResultPages are resolved here from
                // the same string table as the cover.
                DocIOUtils.DoTextReplacements(docResults, data.Strings);
                DocIOUtils.DoImageReplacements(docResults, data.Images);

                //
                // now append the results page after all the cover page replacements
                //
                docCover.ImportContent(docResults, ImportOptions.UseDestinationStyles);
                // Runs on the combined document, so it also covers the imported results pages.
                SanitizeDoc(docCover);
                docCover.Save(reportPath);
            }
        }

        /// <summary>
        /// Trims the template table titled connector_result_table to rowCount rows and colCount
        /// columns and assigns icons in row-major order. For example, with 12 columns the cell at
        /// row 1, column 3 gets results[15]. Results must hold at least rowCount times colCount
        /// entries, and each kept cell needs a picture.
        /// </summary>
        protected virtual void FormatConnectorResultTable(WordDocument doc, Int32 colCount, Int32 rowCount, RibbonConnectorCellState[] results) {
            IWTable table = doc.Sections[0]
                .Descendants().OfType<IWTable>()
                .FirstOrDefault(t => t.Title == "connector_result_table");

            // Columns share the table width equally; a width of 480 across 12 columns gives 40 per
            // cell.
            Single cellWidth = table.Width / colCount;

            // remove extra rows
            for (Int32 i = table.Rows.Count - 1; i >= rowCount; i--) {
                // Counting down from the last row keeps the remaining indices valid while rows at
                // rowCount and above are dropped.
                table.Rows.RemoveAt(i);
            }

            Int32 j = 0;
            
            foreach(WTableRow tableRow in table.Rows) {
                // remove extra columns
                for (Int32 i = tableRow.Cells.Count - 1; i >= colCount; i--) {
                    tableRow.Cells.RemoveAt(i);
                }

                // format pictures inside results
                var resultPictures = tableRow.Descendants().OfType<WPicture>().ToArray();

                // Pictures are collected after the extra columns are gone, so resultPictures[i]
                // lines up with column i.
                for (Int32 i = 0; i < colCount; i++) {
                    tableRow.Cells[i].Width = cellWidth;

                    // j carries on across rows and is not reset per row, giving a running
                    // connector index.
                    var result = results[j];
                    FormatConnectorResultImage(resultPictures[i], j, result);
                    j++;
                }
            }
        }

        /// <summary>
        /// Maps the state to a three-letter prefix and loads a PNG named by the 1-based, two-digit
        /// index. For example, index 4 with Fail loads 05-fai.png from ReportTemplates/Images under
        /// the install directory. Any state not listed uses the err prefix. A missing file makes
        /// File.ReadAllBytes throw.
        /// </summary>
        protected virtual void FormatConnectorResultImage(WPicture picture, Int32 index, RibbonConnectorCellState result) {
            String prefix = "";

            switch (result) {
                case RibbonConnectorCellState.Pass:     prefix = "pas"; break;
                case RibbonConnectorCellState.Fail:     prefix = "fai"; break;
                case RibbonConnectorCellState.Captured: prefix = "cap"; break;
                case RibbonConnectorCellState.Ignored:  prefix = "ign"; break;
                default:                                prefix = "err"; break;
            }

            String imagePath = Path.Combine(FCProEnvironment.InstallDirectory, "ReportTemplates", "Images", String.Format("{0:d2}-{1}.png", index + 1, prefix));
            Byte[] imageData = File.ReadAllBytes(imagePath);
            picture.LoadImage(imageData);
        }

        protected virtual void RemoveEmptyFields(WordDocument doc, IDictionary<String, String> dataStrings) {
            IWTable table = doc.Sections[0].Tables.OfType<IWTable>().FirstOrDefault(t => t.Title == "header_info_table");

            // A key counts as empty when MiscUtils.IsNullOrWhiteSpace is true for its value in the
            // string table.
            Func<String, Boolean> isEmpty = key => MiscUtils.IsNullOrWhiteSpace(dataStrings.Get(key));

            // Header rows are addressed by fixed index and removed from the highest index down, so
            // one removal never shifts a row that a later check still needs.
            if (isEmpty("comments_value")) {
                DocIOUtils.RemoveFromParent(table.Rows[19]);
            }

            if (isEmpty("connector_id_value")) {
                DocIOUtils.RemoveFromParent(table.Rows[17]);
            }

            if (isEmpty("cable_id_value")) {
                DocIOUtils.RemoveFromParent(table.Rows[16]);
            }

            if (isEmpty("job_id_value")) {
                // Row 16's last paragraphs are saved before that row is deleted, then replace the
                // contents of row 15's two cells, keeping row 15's cell formatting.
                IWParagraph jobIdNameParagraph = ((WTextBody)table[16, 0]).LastParagraph;
                IWParagraph jobIdValueParagraph = ((WTextBody)table[16, 1]).LastParagraph;

                DocIOUtils.RemoveFromParent(table.Rows[16]);

                ((WTextBody)table[15, 0]).ChildEntities.Clear();
                ((WTextBody)table[15, 0]).ChildEntities.Add(jobIdNameParagraph);

                ((WTextBody)table[15, 1]).ChildEntities.Clear();
                ((WTextBody)table[15, 1]).ChildEntities.Add(jobIdValueParagraph);
            }

            if (isEmpty("custom_field2_name")) {
                DocIOUtils.RemoveFromParent(table.Rows[9]);
            }

            if (isEmpty("custom_field1_name")) {
                DocIOUtils.RemoveFromParent(table.Rows[8]);
            }

            if (isEmpty("gps_location_value")) {
                DocIOUtils.RemoveFromParent(table.Rows[7]);
            }

            if (isEmpty("operator_id_value")) {
                DocIOUtils.RemoveFromParent(table.Rows[6]);
            }

            // The second table is looked up by title in the same first section.
            table = doc.Sections[0].Tables.OfType<IWTable>().FirstOrDefault(t => t.Title == "profile_table");

            // Only the cell contents in columns 2 and 3 of row 1 are cleared; the cells stay, so
            // the table's grid is unchanged.
            if (isEmpty("find_dark_scratches_value")) {
                ((WTextBody)table[1, 2]).ChildEntities.Clear();
                ((WTextBody)table[1, 3]).ChildEntities.Clear();
            }
        }

        /// <summary>
        /// Page count is the number of viewable connectors divided by four, rounded up; 9 viewable
        /// gives 3 tables. With none viewable, no slot is formatted and the prototype table is left
        /// as it is.
        /// </summary>
        protected virtual void FormatResultPages(WordDocument doc, RibbonConnectorCellState[] results, Int32 indexOffset, ReportFormat format) {
            Int32 connectorCount = results.Length;
            Int32 pagesRequired = (Int32) Math.Ceiling((Double) results.Count(s => s.IsViewable()) / 4);

            List<WTable> pageTables = new List<WTable>();

            // create proper number of results pages to fit data
            WTable prototypePage = (WTable) doc.Sections[0].Tables[0];
            // The first table in the template is both page one and the source for every clone.
            pageTables.Add(prototypePage);

            WTextBody textBody = doc.Sections[0].Body;
            // A copy of the template's last paragraph follows each added table, keeping the tables
            // separated in the body.
            IWParagraph paragraphSpacer = textBody.LastParagraph;

            for (Int32 i = 1; i < pagesRequired; i++) {
                // Cloning happens before any slot is filled, so every copy starts with the
                // template's unfilled placeholders.
                WTable newPage = prototypePage.Clone();

                pageTables.Add(newPage);
                textBody.ChildEntities.Add(newPage);
                textBody.ChildEntities.Add(paragraphSpacer.Clone());
            }

            // format results pages with proper info
            Int32 r = 0;

            // The four slots form a 2x2 grid. Each slot spans three rows: image, overlay, and
            // pass/fail. The second pair of slots starts at row 3.
            Int32[] cellColumns = { 0, 1, 0, 1 };
            Int32[] cellRowOffsets = { 0, 0, 3, 3 };

            // Reused for every slot; the focus and details values are overwritten before each use.
            Dictionary<String, String> replacementPairs = new Dictionary<String, String>();

            for (Int32 p = 0; p < pagesRequired; p++) {
                WTable currentPage = pageTables[p];
                
                for (Int32 c = 0; c < 4; c++) {
                    Int32 cellCol = cellColumns[c];
                    Int32 cellRow = cellRowOffsets[c];

                    // skip to next viewable connector
                    while (r < connectorCount && !results[r].IsViewable()) {
                        // r indexes all results, including non-viewable ones, so titles keep the
                        // connector's real number: if results[1] is skipped, the second slot shows
                        // connector 3.
                        r++;
                    }

                    // detect when we need to stop placing connectors
                    if (r < connectorCount) {
                        // The overlay row has four columns, so its checkbox sits at cellCol*2 and
                        // its text at cellCol*2+1, while the image and pass/fail rows use cellCol
                        // directly.
                        WTableCell connectorImageCell = currentPage[cellRow, cellCol];

                        // title
                        WParagraph connectorTitleParagraph = connectorImageCell.Paragraphs[0];
                        WCharacterFormat connectorTitleCharacterFormat = connectorTitleParagraph
                            .ChildEntities
                            .OfType<WTextRange>()
                            .First()
                            .CharacterFormat;

                        connectorTitleParagraph.Text = ""; // so old text does not reappear when this template reused
                        // The first text range's formatting is captured before the clear and
                        // reapplied to each new run.
                        connectorTitleParagraph.AppendText(String.Format("{0}  ", r + 1)).ApplyCharacterFormat(connectorTitleCharacterFormat);

                        var isPass = results[r] == RibbonConnectorCellState.Pass;
                        // Every state other than Pass is titled FAIL.
                        var connectorTitleTextRange = connectorTitleParagraph.AppendText(isPass ? "PASS".Localize() : "FAIL".Localize());
                        connectorTitleTextRange.ApplyCharacterFormat(connectorTitleCharacterFormat);

                        // The same color is reused for the pass/fail text further down.
                        var connectorTitleTextRangeColor = isPass ? PassGreen : FailRed;
                        connectorTitleTextRange.CharacterFormat.TextColor = connectorTitleTextRangeColor;


                        // image
                        WPicture connectorImage = connectorImageCell.Descendants().OfType<WPicture>().First();
                        // The title uses the local index, while the alternative text and checkbox
                        // name add indexOffset.
                        connectorImage.Title = String.Format("Image_{0}", r);
                        connectorImage.AlternativeText = String.Format("Image_{0}", r + indexOffset); // use alt text to find image in the next step

                        // overlay checkbox
                        WCheckBox overlayCheckbox = currentPage[cellRow + 1, cellCol * 2].Descendants().OfType<WCheckBox>().First();
                        overlayCheckbox.Name = String.Format("OverlaysCheckbox_{0}", r + indexOffset);
                        
                        // overlay text
                        WTableCell overlayTextCell = currentPage[cellRow + 1, cellCol * 2+1];
                        // Turns the cell's generic focus placeholder into one numbered for this
                        // connector, which the document-wide replacement later fills.
                        replacementPairs["focus"] = String.Format("<focus_{0}>", r);
                        overlayTextCell.DoTextReplacements(replacementPairs);

                        // pass/fail text/lines
                        WTableCell passFailCell = currentPage[cellRow + 2, cellCol];
                        replacementPairs["details"] = String.Format("<details_{0}>", r);
                        passFailCell.DoTextReplacements(replacementPairs);

                        var passFailTextRange = ((WTextBody)passFailCell).LastParagraph
                            .ChildEntities.OfType<WTextRange>()
                            .Last();

                        // Colors only the final text run of the pass/fail cell.
                        passFailTextRange.CharacterFormat.TextColor = connectorTitleTextRangeColor;
                    } else {
                        // remove rows from page after connectors
                        currentPage[cellRow, cellCol].ChildEntities.Clear();
                        // Slots past the last connector have their contents cleared but keep their
                        // cells.
                        currentPage[cellRow + 1, cellCol * 2].ChildEntities.Clear();
                        currentPage[cellRow + 1, cellCol * 2 + 1].ChildEntities.Clear();
                        currentPage[cellRow + 2, cellCol].ChildEntities.Clear();
                    }

                    // Moves past the connector just placed; in the empty-slot branch r simply
                    // grows beyond the count.
                    r++;
                }

                // remove checkboxes if for non-interactive PDFs only
                if (format == ReportFormat.PDF) {
                    // PDF output gets no checkboxes; their cells are merged away per page.
                    RemoveCheckboxes(currentPage);
                }
            }

            // clean up end of last page if needed
            Int32 lastPageCount = results.Count(s => s.IsViewable()) % 4;
            // With 1 or 2 connectors on the last table, the lower slot pair is unused, so rows 5
            // down to 3 are removed. For example, 6 viewable leaves 2 on page two. A remainder of
            // 3 keeps those rows for the third slot.
            if (lastPageCount == 1 || lastPageCount == 2) {
                WTable lastPage = pageTables.Last();

                for (int i = 5; i >= 3; i--) {
                    lastPage.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Overlay rows sit at 1 and 4, one row below each slot pair's image row.
        /// </summary>
        private void RemoveCheckboxes(WTable table) {
            RemoveCheckboxes(table, 0);
            RemoveCheckboxes(table, 3);
        }

        /// <summary>
        /// Clears the checkbox cells 0 and 2 and saves the last paragraph of text cells 1 and 3. It
        /// then merges columns 2–3 and 0–1 and puts each saved paragraph into the merged cell,
        /// indented by 5.4.
        /// </summary>
        private void RemoveCheckboxes(WTable table, Int32 offset) {
            ((WTextBody)table[1 + offset, 0]).ChildEntities.Clear();
            ((WTextBody)table[1 + offset, 2]).ChildEntities.Clear();

            IWParagraph p1 = ((WTextBody)table[1 + offset, 1]).LastParagraph;
            IWParagraph p2 = ((WTextBody)table[1 + offset, 3]).LastParagraph;

            // The right pair is merged first so that merging columns 0–1 cannot shift the indices
            // of columns 2 and 3.
            table.ApplyHorizontalMerge(1 + offset, 2, 3);
            table.ApplyHorizontalMerge(1 + offset, 0, 1);

            if (p1 != null) {
                ((WTextBody)table[1 + offset, 0]).ChildEntities.Add(p1);
                p1.ParagraphFormat.LeftIndent = 1.8f * 3;
            }

            if (p2 != null) {
                ((WTextBody)table[1 + offset, 2]).ChildEntities.Add(p2);
                p2.ParagraphFormat.LeftIndent = 1.8f * 3;
            }
        }
    }
}
