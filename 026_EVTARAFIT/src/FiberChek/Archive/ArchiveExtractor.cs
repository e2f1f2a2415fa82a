/*
 * Turns a folder of archived inspection reports into an Excel workbook. ExtractArchives checks the
 * folder and picks one of three exports. Each export lists the *.html files and finds a line
 * holding the XML data island. It strips that line with CleanupXml, deserializes it into an
 * InspectionSummary with DeserializeXMLSummary, and writes cells through EPPlus before saving to
 * the given path, which is deleted first. The complete export also keeps running sums in static
 * fields and in the per-zone dictionary. It resets them when it starts and turns them into means
 * and standard deviations after the last file. CreateHeaders and AutoColumnsSize supply bold
 * labels and column widths for all three exports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARA.FIT.FiberChek.Graphix;
using System.Xml;
using System.Xml.Serialization;
using OfficeOpenXml;
using MovingAverage = System.Collections.Generic.Queue<double>;
namespace EVTARA.FIT.FiberChek.Archive
{
    /// <summary>
    /// Fiber Chek 4.5 feature.
    /// Allows the operator to extract archives of the report data from each inspection.
    /// There are two extracts that can take place, one being the full data contained in each archive_x file
    /// and the other being the extraction of the report data in each archive_x file
    /// </summary>
    public static class ArchiveExtractor
    {
        /// <summary>
        /// Marker that comes before the XML in an archived page line. A line is treated as a report
        /// only if it contains this text, and CleanupXml removes it before parsing.
        /// </summary>
        private static String XMLStartToken = "var sXmlDataIsland = ";

        /// <summary>
        /// Dispatches on the export kind. A null, empty or missing directory returns without
        /// creating or deleting any file, and a value the switch does not match does nothing.
        /// Exceptions from the chosen export are not caught here.
        /// </summary>
        public static void ExtractArchives( ExtractArchiveType eExtractArchive, String directory, String saveFilePath)
        {
            if(string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return;
            }

            switch(eExtractArchive)
            {
                case ExtractArchiveType.EA_CompleteData:

                    ExtractCompleteData(directory, saveFilePath);

                    break;

                case ExtractArchiveType.EA_ReportData:

                    ExtractReportData(directory, saveFilePath);

                    break;

                case ExtractArchiveType.EA_PassFailData:

                    ExtractPassFailData(directory, saveFilePath);

                    break;
            }
        }

        /// <summary>
        /// Statistics per zone, built up by XmlToXLSXComplete and cleared at the start of each
        /// complete export. The key is the zone object itself, so lookups depend on how
        /// InspectionZoneXml defines equality.
        /// </summary>
        private static Dictionary<InspectionZoneXml, ZoneStatistics> _mZoneStatistics;
        /// <summary>
        /// Created on first use and then reused for the life of the process, so entries from one
        /// complete export stay until the next one clears them.
        /// </summary>
        private static Dictionary<InspectionZoneXml, ZoneStatistics> mZoneStatistics
        {
            get 
            { 
                if(_mZoneStatistics == null)
                {
                    _mZoneStatistics = new Dictionary<InspectionZoneXml,ZoneStatistics>();
                }

                return _mZoneStatistics; 
            }
        }

        #region Complete extract

        /// <summary>
        /// Running totals of one complete export, reset when it starts. Each pair of a sum and a
        /// sum of squares gives a population standard deviation as sqrt(E[x²] − mean²).
        /// </summary>
        private static Int64 lTotalNumberOfSamples = 0;
        private static Int64 lTotalNumberOfFailures = 0;

        private static double dParticleCountSum = 0;
        private static double dParticleCountSum2 = 0;

        private static double dScratchCountSum = 0;
        private static double dScratchCountSum2 = 0;
        private static Int64 lTotalNumberOfScratches = 0;
        /// <summary>
        /// The diameter and width sums cover the same particles and scratches as the totals that
        /// divide them: those of the first raw result of each report.
        /// </summary>
        private static double dScratchWidthSum = 0;
        private static double dScratchWidthSum2 = 0;

        private static double dParticleDiameterSum = 0;
        private static double dParticleDiameterSum2 = 0;
        private static Int64 lTotalNumberOfParticles = 0;

        /// <summary>
        /// Builds the complete workbook. Rows 1 and 2 hold the totals headers and values, row 3 the
        /// detail headers, and detail rows start at row 4. nRow is passed by reference, so each
        /// report's block follows the previous one. Statistics are gathered while the files are
        /// read and are written to row 2 only after the loop.
        /// </summary>
        private static void ExtractCompleteData(String directory, String saveFilePath)
        {
            String[] htmlFiles = Directory.GetFiles(directory, "*.html");
            // Every running total is static and is reset here, otherwise sums from an earlier
            // complete export would carry over into this one.
            lTotalNumberOfSamples = lTotalNumberOfFailures = lTotalNumberOfScratches = lTotalNumberOfParticles = 0;
            dParticleCountSum = dParticleCountSum2 = dScratchCountSum = dScratchCountSum2 = 0;
            dScratchWidthSum = dScratchWidthSum2 = dParticleDiameterSum = dParticleDiameterSum2 = 0;
            mZoneStatistics.Clear();

            // Deleting first means the package starts from an empty workbook instead of loading
            // whatever file is already at that path.
            File.Delete(saveFilePath);
            ExcelPackage xlsxPackage = new ExcelPackage(new FileInfo(saveFilePath));
            ExcelWorksheet worksheet = xlsxPackage.Workbook.Worksheets.Add("archive");
            CreateHeaders(worksheet, 1, 1, new String[] {   "Samples", 
                                                            "Failures", 
                                                            "Failures (%)", 
                                                            "Particle Count (Mean)", 
                                                            "Particle Count (SD)",
                                                            "Particle Diameter (Mean)", 
                                                            "Particle Diameter (SD)",
                                                            "Scratch Count (Mean)", 
                                                            "Scratch Count (SD)",
                                                            "Scratch Width (Mean)", 
                                                            "Scratch Width (SD)"});

            CreateHeaders(worksheet, 3, 3, new String[] {   "Profile Name", 
                                                            "Inspection Result", 
                                                            "Microscope", 
                                                            "Fiber Kind", 
                                                            "Time Stamp",
                                                            "Failures Summary", 
                                                            "Serial Number", 
                                                            "Lot Number"}); ;
            

            int nRow = 4;
            foreach(String htmlFile in htmlFiles)
            {
                // Each file is read whole, but only the first line containing the marker is used,
                // because the break at the end of this block leaves the line loop.
                foreach (String line in File.ReadAllLines(htmlFile))
                {
                    if (line.Contains(XMLStartToken))
                    {
                        InspectionSummary inspection = DeserializeXMLSummary(CleanupXml(line));

                        // The file name without its extension labels every row of this report in
                        // column 1.
                        bool bPass = XmlToXLSXComplete(    Path.GetFileNameWithoutExtension(htmlFile),
                                            inspection,
                                            worksheet,
                                            ref nRow);
                            
                        lTotalNumberOfSamples ++;
                        // A report counts as failed when XmlToXLSXComplete returns false. That
                        // happens when any zone's Passes text parses as false, or when its input
                        // check fails.
                        if(!bPass)
                        {
                            lTotalNumberOfFailures ++;
                        }

                        // Counts, diameters and widths come from the first raw result only.
                        // XmlToXLSXComplete writes rows for every raw result, so the counts in row 2
                        // can differ from the number of detail rows.
                        Int64 nParticles = inspection.RawInspectionResult[0].Particles.Length;
                        dParticleCountSum += nParticles;
                        // Sum of squares for the standard deviation. For example, two reports with
                        // 2 and 4 particles give sums 6 and 20, a mean of 3, and sqrt(20/2 − 9) =
                        // 1.
                        dParticleCountSum2 += nParticles * nParticles;

                        Int64 nScratches = inspection.RawInspectionResult[0].Scratches.Length;
                        dScratchCountSum += nScratches;
                        dScratchCountSum2 += nScratches * nScratches;

                        // These totals divide the diameter and width sums, so those means are per
                        // particle or per scratch, not per report.
                        lTotalNumberOfScratches += inspection.RawInspectionResult[0].Scratches.Length;
                        lTotalNumberOfParticles += inspection.RawInspectionResult[0].Particles.Length;

                        foreach (Particle particle in inspection.RawInspectionResult[0].Particles)
                        {
                            dParticleDiameterSum += particle.DiameterUM;
                            dParticleDiameterSum2 += particle.DiameterUM * particle.DiameterUM;
                        }

                        foreach (Scratch scratch in inspection.RawInspectionResult[0].Scratches)
                        {
                            dScratchWidthSum += scratch.WidthUM;
                            dScratchWidthSum2 += scratch.WidthUM * scratch.WidthUM;
                        }

                        break;
                    }
                }
            }

            worksheet.Cells[2, 1].Value = lTotalNumberOfSamples;
            worksheet.Cells[2, 2].Value = lTotalNumberOfFailures;

            double dFailedPerc = 0;
            if(lTotalNumberOfSamples > 0)
            {
                // For example, 3 failures out of 8 samples give 37.5, stored as a percentage
                // number rather than a fraction.
                dFailedPerc = (lTotalNumberOfFailures * 100.0 ) / lTotalNumberOfSamples;
            }

            worksheet.Cells[2, 3].Value = dFailedPerc;


            double dParticlMean = 0;
            double dParticlStd = 0;
            double dScratchMean = 0;
            double dScratchStd = 0;
            // The count means divide by the number of reports. With no reports every figure stays
            // 0 instead of dividing by zero.
            if(lTotalNumberOfSamples > 0)
            {
                dParticlMean = dParticleCountSum / lTotalNumberOfSamples;
                dParticlStd = Math.Sqrt( dParticleCountSum2 / lTotalNumberOfSamples  - dParticlMean*dParticlMean);
                dScratchMean = dScratchCountSum / lTotalNumberOfSamples;
                dScratchStd = Math.Sqrt( dScratchCountSum2 / lTotalNumberOfSamples - dScratchMean*dScratchMean);
            }

            double dParticlDiameterMean = 0;
            double dParticlDiameterStd = 0;
            // Diameter statistics divide by the particle total, so reports without particles add
            // nothing. If no particle was found at all, both values stay 0.
            if(lTotalNumberOfParticles > 0)
            {
                dParticlDiameterMean = dParticleDiameterSum / lTotalNumberOfParticles;
                dParticlDiameterStd = Math.Sqrt( dParticleDiameterSum2 / lTotalNumberOfParticles - dParticlDiameterMean*dParticlDiameterMean);
            }

            worksheet.Cells[2, 4].Value = dParticlMean;
            worksheet.Cells[2, 5].Value = dParticlStd;
            worksheet.Cells[2, 6].Value = dParticlDiameterMean;
            worksheet.Cells[2, 7].Value = dParticlDiameterStd;
            worksheet.Cells[2, 8].Value = dScratchMean;
            worksheet.Cells[2, 9].Value = dScratchStd;

            double dScratchWidthMean = 0;
            double dScratchWidthStd = 0;
            // Same rule for widths: they divide by the scratch total and stay 0 when there were no
            // scratches.
            if(lTotalNumberOfScratches > 0)
            {
                dScratchWidthMean = dScratchWidthSum / lTotalNumberOfScratches;
                dScratchWidthStd = Math.Sqrt( dScratchWidthSum2 / lTotalNumberOfScratches - dScratchWidthMean*dScratchWidthMean);
            }

            worksheet.Cells[2, 10].Value = dScratchWidthMean;
            worksheet.Cells[2, 11].Value = dScratchWidthStd;

            // nColOffet counts the zones written so far. For example, the second zone in the
            // dictionary (offset 1) gets its headers in row 1 and its values in row 2, at columns
            // 16 to 19.
            int nColOffet = 0;
            // Each zone gets four columns starting at column 12, values under their headers.
            foreach(KeyValuePair<InspectionZoneXml, ZoneStatistics> pair in mZoneStatistics)
            {
                worksheet.Cells[1, 12 + (4 * nColOffet) + 0].Value = pair.Key.ZoneName + " Particle Count (Mean)";

                worksheet.Cells[1, 12 + (4 * nColOffet) + 1].Value = pair.Key.ZoneName + " Particle Count (SD)";
                worksheet.Cells[1, 12 + (4 * nColOffet) + 2].Value = pair.Key.ZoneName + " Scratch Count (Mean)";
                worksheet.Cells[1, 12 + (4 * nColOffet) + 3].Value = pair.Key.ZoneName + " Scratch Count (SD)";

                dParticlMean = 0;
                dParticlStd = 0;
                dScratchMean = 0;
                dScratchStd = 0;
                // Same population formula as the totals, taken over the reports that contained
                // this zone.
                if(pair.Value.m_lTotalCount > 0)
                {
                    dParticlMean = pair.Value.m_dParticleCountSum / pair.Value.m_lTotalCount;
                    dParticlStd = Math.Sqrt( pair.Value.m_dParticleCountSum2 / pair.Value.m_lTotalCount  - dParticlMean*dParticlMean);
                    dScratchMean = pair.Value.m_dScratchCountSum / pair.Value.m_lTotalCount;
                    dScratchStd = Math.Sqrt( pair.Value.m_dScratchCountSum2 / pair.Value.m_lTotalCount - dScratchMean*dScratchMean);
                }

                worksheet.Cells[2, 12 + (4 * nColOffet) + 0].Value = dParticlMean;
                worksheet.Cells[2, 13 + (4 * nColOffet) + 0].Value = dParticlStd;
                worksheet.Cells[2, 14 + (4 * nColOffet) + 0].Value = dScratchMean;
                worksheet.Cells[2, 15 + (4 * nColOffet) + 0].Value = dScratchStd;

                ++nColOffet;
            }

            // Columns 1 to 14 are resized from rows 1 to nRow − 1, which by now covers every row
            // written.
            for (int nColIndex = 1; nColIndex < 15; nColIndex++)
            {
                AutoColumnsSize( worksheet, nColIndex, nRow);
            }

            // Any error during save is passed on, so the caller can tell that no file was
            // written.
            try
            {
                xlsxPackage.Save();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes one report's block and returns whether every zone passed. The block is a Summary
        /// row, then a zone header and one Zone row per zone if the first detailed result has
        /// zones. After that come Particle and Scratch rows for every raw result, each kind with
        /// its header written once before its first row. nRow is moved past everything written, and
        /// each zone's counts are added to mZoneStatistics along the way. Invalid arguments return
        /// false before anything is written.
        /// </summary>
        private static bool XmlToXLSXComplete(string filename, InspectionSummary inspect, ExcelWorksheet worksheet, ref int nRow)
        {
            // Input checking
            if (String.IsNullOrEmpty(filename) || inspect == null || worksheet == null)
            {
                return false;
            }

            // Stays true unless a zone fails, so a report with no zones counts as passed.
            bool bPass = true;



            worksheet.Cells[nRow, 1].Value = filename;
            worksheet.Cells[nRow, 2].Value = "Summary";
            worksheet.Cells[nRow, 3].Value = inspect.ProfileName; 
            worksheet.Cells[nRow, 4].Value = inspect.InspectionResult;
            worksheet.Cells[nRow, 5].Value = inspect.Microscope;
            worksheet.Cells[nRow, 6].Value = inspect.FiberKind;
            worksheet.Cells[nRow, 7].Value = inspect.TimeStamp;
            worksheet.Cells[nRow, 8].Value = inspect.FailuresSummary;
            worksheet.Cells[nRow, 9].Value = inspect.SerialNumber;
            worksheet.Cells[nRow, 10].Value = inspect.LotNumber;

            nRow++;

            if (inspect.DetailedInspectionResult[0].InspectionZones.Length > 0)
            {
                
                // The header starts at column 3 because columns 1 and 2 of each zone row hold the
                // file name and the type tag.
                CreateHeaders(  worksheet, nRow, 3, 
                                new String[]{   "Name",
                                                "Passes",
                                                "Passes Dirt",
                                                "Passes Chips",
                                                "Passes Scratches",
                                                "Inner Diameter (UM)",
                                                "Outer Diameter (UM)",
                                                "Particle Count",
                                                "Scratch Count"});

                nRow++;

                for (int iter = 0; iter < inspect.DetailedInspectionResult[0].InspectionZones.Length; iter++ )
                {
                    InspectionZoneXml zone = inspect.DetailedInspectionResult[0].InspectionZones[iter];

                    worksheet.Cells[nRow, 1].Value = filename;
                    worksheet.Cells[nRow, 2].Value = "Zone";
                    worksheet.Cells[nRow, 3].Value = zone.ZoneName;
                    worksheet.Cells[nRow, 4].Value = zone.Passes;
                    worksheet.Cells[nRow, 5].Value = zone.PassesDirt;
                    worksheet.Cells[nRow, 6].Value = zone.PassesChips;
                    worksheet.Cells[nRow, 7].Value = zone.PassesScratches;
                    worksheet.Cells[nRow, 8].Value = zone.InnerDiameterUM;
                    worksheet.Cells[nRow, 9].Value = zone.OuterDiameterUM;
                    worksheet.Cells[nRow, 10].Value = zone.DefectParticleCount;
                    worksheet.Cells[nRow, 11].Value = zone.ScratchCount;

                    nRow++;

                    // Boolean.Parse accepts only true or false text, ignoring case and surrounding
                    // white space. Any other value throws, and nothing in this class catches it,
                    // so the export stops before saving.
                    if(!Boolean.Parse(zone.Passes))
                    {
                        bPass = false;
                    }

                    // A zone seen for the first time gets a new ZoneStatistics, stored under it.
                    ZoneStatistics zoneStatistics = null;
                    if(mZoneStatistics.ContainsKey(zone))
                    {
                        zoneStatistics = mZoneStatistics[zone];
                    }
                    else
                    {
                        zoneStatistics = mZoneStatistics[zone] = new ZoneStatistics();
                    }

                    // This report's counts feed the zone's sums. For example, zone counts 1 and 3
                    // over two reports give sum 4 and sum of squares 10, so the mean is 2 and the
                    // SD is sqrt(5 − 4) = 1.
                    zoneStatistics.m_dParticleCountSum  += zone.DefectParticleCount;
                    zoneStatistics.m_dParticleCountSum2 += zone.DefectParticleCount * zone.DefectParticleCount;
                    zoneStatistics.m_dScratchCountSum   += zone.ScratchCount;
                    zoneStatistics.m_dScratchCountSum2  += zone.ScratchCount * zone.ScratchCount;
                    zoneStatistics.m_lTotalCount ++;       
                }
            }

            // The flags make each of the particle and scratch headers appear at most once per
            // report, even when several raw results have defects.
            bool bParticleHeader = false, bScratchHeader = false;
            foreach(InspectionSummaryRawInspectionResult raw in inspect.RawInspectionResult)
            {
                if(raw.Particles.Length > 0)
                {
                    // nCol starts at 3 for the header so the labels sit over the values, which are
                    // written from column 3 after the file name and the Particle tag. nCol is
                    // reset to 1 for each data row.
                    int nCol = 3;
                    if (!bParticleHeader)
                    {
                        CreateHeaders(  worksheet, nRow, nCol, 
                                        new String[]{   "Magnification",
                                                        "Kind",
                                                        "MinRadius (UM)",
                                                        "MaxRadius (UM)",
                                                        "Diameter (UM)",
                                                        "Area (UM2)",
                                                        "XCentroid (UM)",
                                                        "YCentroid (UM)",
                                                        "Contrast",
                                                        "Passes"});
                        bParticleHeader = true;
                        nRow++;
                    }

                    for (int iter = 0; iter < raw.Particles.Length; iter++)
                    {
                        nCol = 1;
                        Particle particle = raw.Particles[iter];

                        worksheet.Cells[nRow, nCol++].Value = filename;
                        worksheet.Cells[nRow, nCol++].Value = "Particle";
                        worksheet.Cells[nRow, nCol++].Value = raw.Magnification;
                        worksheet.Cells[nRow, nCol++].Value = particle.Kind;
                        worksheet.Cells[nRow, nCol++].Value = particle.MinRadiusHoleUM;
                        worksheet.Cells[nRow, nCol++].Value = particle.MaxRadiusUM;
                        worksheet.Cells[nRow, nCol++].Value = particle.DiameterUM;
                        worksheet.Cells[nRow, nCol++].Value = particle.AreaUM2;
                        worksheet.Cells[nRow, nCol++].Value = particle.XCentroidUM;
                        worksheet.Cells[nRow, nCol++].Value = particle.YCentroidUM;
                        worksheet.Cells[nRow, nCol++].Value = particle.Contrast;
                        worksheet.Cells[nRow, nCol++].Value = particle.Passes;

                        nRow++;
                    }
                }

                if(raw.Scratches.Length > 0)
                {
                    // Same layout as the particles: header labels from column 3, data rows from
                    // column 1 with the file name and the Scratch tag first.
                    int nCol = 3;
                    if(!bScratchHeader)
                    {
                        CreateHeaders(  worksheet, nRow , nCol, 
                                        new String[]{   "Magnification",
                                                        "Polarity",
                                                        "MinRadius (UM)",
                                                        "MaxRadius (UM)",
                                                        "X1 (UM)",
                                                        "Y1 (UM)",
                                                        "X2 (UM)",
                                                        "Y2 (UM)",
                                                        "Length (UM)",
                                                        "Width (UM)",
                                                        "Quality",
                                                        "Intersects Core",
                                                        "Passes",
                                                        "Passes",
                                                        "Zones"});
                        bScratchHeader = true;
                        nRow++;
                    }
                    for (int iter = 0; iter < raw.Scratches.Length; iter++)
                    {
                        nCol = 1;
                        Scratch scratch = raw.Scratches[iter];

                        worksheet.Cells[nRow, nCol++].Value = filename;
                        worksheet.Cells[nRow, nCol++].Value = "Scratch";
                        worksheet.Cells[nRow, nCol++].Value = raw.Magnification;
                        worksheet.Cells[nRow, nCol++].Value = scratch.Polarity;
                        worksheet.Cells[nRow, nCol++].Value = scratch.MinRadiusUM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.MaxRadiusUM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.X1UM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.Y1UM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.X2UM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.Y2UM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.LengthUM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.WidthUM;
                        worksheet.Cells[nRow, nCol++].Value = scratch.Quality;
                        worksheet.Cells[nRow, nCol++].Value = scratch.IntersectsCore;
                        worksheet.Cells[nRow, nCol++].Value = scratch.Passes;
                        worksheet.Cells[nRow, nCol++].Value = scratch.Zones;

                        nRow++;
                    }
                }
            }

            return bPass;            
        }

        /// <summary>
        /// Writes the labels from startCol across curRow, makes the range bold and centred, then
        /// resizes every column from 1 to the last label. The widths come only from rows above
        /// curRow, so later calls with a larger row count size these columns again.
        /// </summary>
        private static void CreateHeaders(ExcelWorksheet worksheet,  int curRow, int startCol, String[] columns)
        {
            for(int iter = 0; iter < columns.Length; iter++)
            {
                worksheet.Cells[curRow, iter + startCol].Value = columns[iter];
            }
            worksheet.Cells[curRow, startCol, curRow, startCol + columns.Length].Style.Font.Bold = true;
            worksheet.Cells[curRow, startCol, curRow, startCol + columns.Length].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            for(int iter = 1; iter < startCol + columns.Length; iter++)
            {
                AutoColumnsSize( worksheet, iter, curRow);
            }
        }

        #endregion

        #region Report extract

        /// <summary>
        /// Writes one row per report, with fixed columns 1 to 12 followed by nine columns for each
        /// zone of the first detailed result. Reports with more zones therefore produce wider rows.
        /// The sheet is named unknown.
        /// </summary>
        private static void ExtractReportData(String directory, String saveFilePath)
        {
            String[] htmlFiles = Directory.GetFiles(directory, "*.html");

            File.Delete(saveFilePath);
            ExcelPackage xlsxPackage = new ExcelPackage(new FileInfo(saveFilePath));
            ExcelWorksheet worksheet = xlsxPackage.Workbook.Worksheets.Add("unknown");
            int nRow = 1;
            int nCol = 1;

            CreateHeaders(  worksheet, nRow, nCol, 
                            new String[]{   "File Name", 
                                            "Inspection Result", 
                                            "Serial Number", 
                                            "Lot Number",
                                            "IL", 
                                            "RL", 
                                            "Profile", 
                                            "Time Stamp", 
                                            "Epoxy Gap", 
                                            "Fiber Type", 
                                            "Core Size", 
                                            "Failures Summary"}); 
            nRow++;

            foreach(String htmlFile in htmlFiles)
            {
                foreach (String line in File.ReadAllLines(htmlFile))
                {
                    if (line.Contains(XMLStartToken))
                    {
                        InspectionSummary inspection = DeserializeXMLSummary(CleanupXml(line));

                        worksheet.Cells[nRow, 1].Value = Path.GetFileNameWithoutExtension(htmlFile); // File Name
                        worksheet.Cells[nRow, 2].Value = inspection.InspectionResult; //InspectionResult
                        worksheet.Cells[nRow, 3].Value = inspection.SerialNumber; //SerialNumber
                        worksheet.Cells[nRow, 4].Value = inspection.LotNumber; //LotNumber
                        worksheet.Cells[nRow, 5].Value = inspection.IL;
                        worksheet.Cells[nRow, 6].Value = inspection.RL; //RL
                        worksheet.Cells[nRow, 7].Value = inspection.ProfileName;//Profilname
                        worksheet.Cells[nRow, 8].Value = inspection.TimeStamp;  //TimeStamp
                        worksheet.Cells[nRow, 10].Value = inspection.FiberKind; // FiberKind
                        worksheet.Cells[nRow, 11].Value = inspection.RawInspectionResult[0].CoreDiameterUM; //CoreDiameter
                        worksheet.Cells[nRow, 12].Value = inspection.FailuresSummary; //FailuresSummary

                        // Every report gets its row, even one without zones. The header row then
                        // only has the fixed labels, unless another report adds zone labels.
                        if (inspection.DetailedInspectionResult[0].InspectionZones.Length > 0)
                        {
                            for (int iter = 0; iter < inspection.DetailedInspectionResult[0].InspectionZones.Length; iter ++)
                            {
                                InspectionZoneXml zone = inspection.DetailedInspectionResult[0].InspectionZones[iter];
                                // Zone blocks begin after column 12. For example, the zone at
                                // index 0 fills columns 13 to 21 and the zone at index 1 fills
                                // columns 22 to 30.
                                int nColOffset = 12 + iter * 9;

                                worksheet.Cells[nRow, nColOffset + 1].Value = zone.ZoneName;
                                
                                worksheet.Cells[nRow, nColOffset + 2].Value = zone.InnerDiameterUM;
                                worksheet.Cells[nRow, nColOffset + 3].Value = zone.OuterDiameterUM;
                                
                                worksheet.Cells[nRow, nColOffset + 4].Value = zone.PassesDirt;
                                worksheet.Cells[nRow, nColOffset + 5].Value = zone.DirtParticleCount;
                                worksheet.Cells[nRow, nColOffset + 6].Value = zone.DirtParticleAreaUM2;
                                
                                worksheet.Cells[nRow, nColOffset + 7].Value = zone.PassesScratches;
                                worksheet.Cells[nRow, nColOffset + 8].Value = zone.ScratchCount;
                                
                                worksheet.Cells[nRow, nColOffset + 9].Value = zone.PassesChips;

                                // Zone labels go into row 1 over the block each time a zone is
                                // written. The labels are the same for every index, so the header
                                // row grows to match the report with the most zones.
                                CreateHeaders(  worksheet, 1, nColOffset + 1,
                                                new String[]{   "Zone", 
                                                                "Inner Diameter (UM)", 
                                                                "Outer Diameter (UM)", 
                                                                "Passes Dirt", 
                                                                "Dirt Particle Count", 
                                                                "Dirt Particle Area (UM2)",
                                                                "Passes Scratches", 
                                                                "Scratch Count", 
                                                                "Passes Chips" });

                                // Sized from the rows above the current report.
                                for (int nIter = 1; nIter < 10; nIter++)
                                {
                                    AutoColumnsSize( worksheet, nColOffset + nIter, nRow);
                                }
                            }
                        }

                        // Every report gets its own row, with or without zones.
                        nRow ++;

                        // Runs after nRow has advanced, so the row just written counts toward the
                        // widths of columns 1 to 12.
                        for (int nIter = 1; nIter < 13; nIter++)
                        {
                            AutoColumnsSize( worksheet, nIter, nRow);
                        }
                    }
                }
            }

            // As in the complete export, an error on save reaches the caller.
            xlsxPackage.Save();
        }

        #endregion

        #region Pass/Fail

        /// <summary>
        /// Parses the cleaned XML text into an InspectionSummary with XmlSerializer. DTD
        /// declarations are skipped and no external resources are resolved. Malformed text makes
        /// Deserialize throw, and no method in this class catches that, so one bad report ends the
        /// export without saving.
        /// </summary>
        private static InspectionSummary DeserializeXMLSummary(String xmlOnly)
        {
            using (StringReader stringReader = new StringReader(xmlOnly))
            {
                if (xmlOnly.EndsWith("\""))
                {
                    xmlOnly = xmlOnly.Substring(0, xmlOnly.Length - 1);
                }

                XmlSerializer myXMLSerializer = new System.Xml.Serialization.XmlSerializer(typeof(InspectionSummary));

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;

                using (XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings))
                {
                    return (InspectionSummary)myXMLSerializer.Deserialize(xmlReader);
                }
            }
        }

        /// <summary>
        /// Writes only the file name and the result for each report. Unlike the other two exports,
        /// the line loop does not stop at the first marker, so a file with several matching lines
        /// gives several rows.
        /// </summary>
        private static void ExtractPassFailData(String directory, String saveFilePath)
        {
            String[] htmlFiles = Directory.GetFiles(directory, "*.html");

            File.Delete(saveFilePath);
            ExcelPackage xlsxPackage = new ExcelPackage(new FileInfo(saveFilePath));
            ExcelWorksheet worksheet = xlsxPackage.Workbook.Worksheets.Add("unknown");
            int nRow = 1;

            CreateHeaders(  worksheet, nRow, 1, 
                            new String[]{   "File Name", 
                                            "Inspection Result" }); 
            nRow++;

            foreach(String htmlFile in htmlFiles)
            {
                foreach (String line in File.ReadAllLines(htmlFile))
                {
                    if (line.Contains(XMLStartToken))
                    {
                        InspectionSummary inspection = DeserializeXMLSummary(CleanupXml(line));

                        worksheet.Cells[nRow, 1].Value = Path.GetFileNameWithoutExtension(htmlFile); // File Name
                        worksheet.Cells[nRow, 2].Value = inspection.InspectionResult; //InspectionResult

                        nRow++;
                    }
                }
            }

            worksheet.Cells[1, 1, 1, 2].Style.Font.Bold = true;

            // nRow is one past the last row written, so every data row counts toward both widths.
            AutoColumnsSize( worksheet, 1, nRow);
            AutoColumnsSize( worksheet, 2, nRow);

            xlsxPackage.Save();
        }

        #endregion

        #region xml cleanup

        /// <summary>
        /// Turns a marker line into bare XML. For example, a line ending in the marker followed by
        /// "&lt;a b=\"1\"/&gt;"; first loses its outer white space, then the marker. Next it loses
        /// the quote at the start and the semicolon and quote at the end, since single quotes,
        /// double quotes and semicolons are trimmed from both ends. Finally each \" becomes ",
        /// leaving &lt;a b="1"/&gt;. The marker is removed wherever it occurs, not only at the
        /// start.
        /// </summary>
        private static String CleanupXml(String line)
        {
            return line
                        .Trim()
                        .Replace(          
                            XMLStartToken, 
                            "")
                        .Trim( new char[] {'\'', '"', ';'})
                        .Replace(      
                            "\\\"",
                            "\"");
        }

        #endregion

        #region Working with XLSX

        /// <summary>
        /// Extension method that sets a column's width from the longest text in rows 1 to
        /// nRowsToCheck − 1, at 1.1 width units per character. For example, a longest value of
        /// Summary (7 characters) gives 7.7. Empty cells are skipped, and with no values at all the
        /// width is set to 0.
        /// </summary>
        public static void AutoColumnsSize(this ExcelWorksheet ws, int nColumn, int nRowsToCheck)
        {
            double maxWidth = 0;
            for (var rowNum = 1; rowNum < nRowsToCheck; rowNum++)
            {
                if(ws.Cells[rowNum, nColumn].Value != null)
                {
                    var nLength = ws.Cells[rowNum, nColumn].Value.ToString().Length * 1.1;
                    maxWidth = Math.Max( maxWidth, nLength);
                }
            }
            ws.Column(nColumn).Width = maxWidth;
        }

        #endregion

    }
}
