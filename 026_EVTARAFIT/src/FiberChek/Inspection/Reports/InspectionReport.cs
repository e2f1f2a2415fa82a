/*
 * Builds inspection reports by turning inspection results into XML, running that XML through XSLT
 * templates, and saving HTML with a byte order mark, which PDFEngine can then convert to PDF. A
 * Standard report renders CombinedInspectionResult directly. A Consolidated report renders a
 * primary page from the result cache, then one detail page per item on thread-pool threads, and
 * then converts and optionally merges them into PDF, possibly on a separate foreground thread. The
 * backGroundThreadRunning flag and the backgroundThreadComplete event coordinate that thread with
 * ClearResultCache and Dispose. Progress and completion events are marshalled to the UI thread
 * when raised from worker code. A static path recovers a CombinedInspectionResult and its images
 * from the JavaScript variables of a previously generated HTML report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Archive;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Properties;
using System.Linq;

using EVTARA.FIT.SmartClassFiber;

using System.Windows.Threading;


namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    /// <summary>
    /// This class represents the an HTML report of one or more
    /// inspection results
    /// </summary>
    public class InspectionReport : IDisposable
    {
        #region Constants
        /// <summary>
        /// Folder name under the system temp path whose top-level files Dispose deletes; it is
        /// independent of the cache directory given to the constructors.
        /// </summary>
        private const string ReportCache = "FCProCache";
        #endregion

        #region Member Fields
        /// <summary>
        /// Set by CreateMultiFiberReport just before the merge thread starts and cleared when that
        /// thread finishes; ClearResultCache and Dispose read it to decide whether they must wait
        /// on backgroundThreadComplete first.
        /// </summary>
        private bool backGroundThreadRunning = false;
        /// <summary>
        /// Recorded from the calling thread at the start of WriteToDisk and
        /// WriteOpticalReportToDisk.
        /// </summary>
        private System.Globalization.CultureInfo mainThreadUICulture;
        /// <summary>
        /// Starts unsignalled; it is reset before a background merge starts and set when the merge
        /// ends, so waiters block only while a merge is in progress or, for a fresh instance, until
        /// one has run.
        /// </summary>
        private ManualResetEvent backgroundThreadComplete = new ManualResetEvent(false);
        /// <summary>
        /// Result cache walked by the consolidated report; it stays null after the parameterless
        /// constructor, so RemoveLast and the Consolidated layout need InspectionResults assigned
        /// first.
        /// </summary>
        private InspectionResultCollection _results;
        /// <summary>
        /// Used to raise exceptions caught on worker threads again on the dispatcher thread.
        /// </summary>
        private IThreadMarshaller _threadMarshaller;
        #endregion

        #region Properties
        /// <summary>
        /// Culture used when generating the report
        /// </summary>
        public CultureInfo ReportCulture { get; set; }

        /// <summary>
        /// Supported report formats.
        /// </summary>
        public static ReportFormat[] AvailableFormats
        {
            get
            {
                // A new array is built on every read, so a caller that changes its copy does not
                // affect later reads.
                return new ReportFormat[] { ReportFormat.HTML, ReportFormat.PDF };
            }
        }

        /// <summary>
        /// This property gets or sets the report format
        /// </summary>
        public ReportFormat ReportFormat { get; private set; }
         
        /// <summary>
        /// This event is triggered when the system has finished writing the report to the disk
        /// </summary>
        public event EventHandler<WriteToDiskCompletedEventArgs> WriteToDiskCompleted;

        /// <summary>
        /// Provides progress update for the consolidated report
        /// </summary>
        public event EventHandler<ConsolidatedReportEventArgs> ConsolidatedReportProgressUpdated;


        #endregion


        #region Constructors
        /// <summary>
        /// This constructor instantiates an InspectionReport instance without a result
        /// </summary>
        public InspectionReport()
        {
            // Defaults: PDFs merged into one file, merging done on a background thread, detail
            // reports generated, and the report culture taken from the calling thread's current
            // culture.
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            MergePDFs = true;
            MergePDFsInBackground = true;
            GenerateDetails = true;
            ConnectorItemJsonStrings = new List<string>();
            ReportCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        
        /// <summary>
        /// Runs the default constructor first, so its defaults stay in force, then roots the result
        /// cache at cacheDir.
        /// </summary>
        public InspectionReport(string cacheDir)
            : this()
        {
            _results = new InspectionResultCollection(cacheDir);
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            ConnectorItemJsonStrings = new List<string>();
        }


        /// <summary>
        /// Runs the cacheDir constructor and then overrides the merge and detail flags;
        /// MergePDFsInBackground keeps its default of true.
        /// </summary>
        public InspectionReport(string cacheDir, bool mergePDFs, bool generateDetails)
            : this(cacheDir)
        {
            MergePDFs = mergePDFs;
            GenerateDetails = generateDetails;
            ConnectorItemJsonStrings = new List<string>();
        }
        #endregion

        #region Report Settings
        /// <summary>
        /// Should the profile criteria be included in the report?
        /// </summary>
        public bool IncludeProfileCriteria { get; set; }

        /// <summary>
        /// Calibration date of the device
        /// </summary>
        public DateTime CalibrationDate { get; set; }

        /// <summary>
        /// Type of the device
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// Information about the user creating the report
        /// </summary>
        public IUserInfo UserInfo { get; set; }

        /// <summary>
        /// The microscope used for the inspection
        /// </summary>
        public IMicroscope SelectedMicroscope { get; set; }

        /// <summary>
        /// The result used for single fiber reports
        /// </summary>
        public CombinedInspectionResult CombinedInspectionResult { get; set; }

        /// <summary>
        /// The layout of the report
        /// </summary>
        public ReportLayout ReportLayout { get; set; }

        /// <summary>
        /// Password applied to generated PDF files
        /// </summary>
        public string PDFPassword { get; set; }

        /// <summary>
        /// Should the consolidated PDF reports be merged into one file?
        /// </summary>
        public bool MergePDFs { get; set; }

        /// <summary>
        /// Should the PDF merge run on a background thread?
        /// </summary>
        public bool MergePDFsInBackground { get; set; }

        /// <summary>
        /// Should the detail reports be generated?
        /// </summary>
        public bool GenerateDetails { get; set; }

        /// <summary>
        /// JSON data attached to the consolidated report
        /// </summary>
        public string ConsolidatedJSONData { get; set; }

        /// <summary>
        /// JSON data for each connector item, by cache index
        /// </summary>
        public List<string> ConnectorItemJsonStrings { get; set; }

        /// <summary>
        /// Comments for the connector
        /// </summary>
        public string ConnectorComments { get; set; }

        /// <summary>
        /// The cached inspection results
        /// </summary>
        public InspectionResultCollection InspectionResults
        {
            get
            {
                return _results;
            }
            set
            {
                // Rejecting null keeps the cache usable for RemoveLast and CreateMultiFiberReport;
                // only an instance made with the parameterless constructor and never assigned can
                // still return null from the getter.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _results = value;
            }
        }
        #endregion

        /// <summary>
        /// This method  removes the last item from the result cache
        /// </summary>
        public void RemoveLast()
        {
            // Deletes the entry with the greatest index currently held by the cache.
            _results.Delete(_results.GreatestIndex);
        }
      

        /// <summary>
        /// This method clears the result cache
        /// </summary>
        public void ClearResultCache()
        {
            // Returns quietly when no cache exists, for example after the parameterless
            // constructor.
            if (_results == null)
            {
                return; //nothing to delete
            }

            //Marshall the deletion to the background thread so the UI thread isn't tied up
            if (!backGroundThreadRunning)
            {
                // With no merge thread running, the cache is deleted synchronously on the calling
                // thread.
                DoClearResultCache();
            }
            else
            {
                // While a PDF merge may still be reading cached results, the deletion is moved to
                // a pool thread that blocks until the merge signals completion, so this method
                // returns at once and the files are not removed under the merge.
                ThreadPool.QueueUserWorkItem((o) =>
                    {
                        backgroundThreadComplete.WaitOne();
                        DoClearResultCache();
                    });
            }
        }
        

        /// <summary>
        /// Failures are logged as warnings and not rethrown, so a failure on the deferred
        /// pool-thread path does not escape as an unhandled exception.
        /// </summary>
        private void DoClearResultCache()
        {
            try
            {                
                _results.DeleteAll();
                // Cached entries are deleted before the cache folder itself is removed.
                MiscUtils.DeleteDirectory(_results.CacheDirectory);
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Warn("Error clearing result cache.", ex);
            }
        }

        /// <summary>
        /// Creates the inspection details from the given template
        /// </summary>
        /// <param name="reportTemplate"></param>
        /// <returns></returns>
        public string CreateInspectionDetails(string reportTemplate)
        {
            // Renders the current CombinedInspectionResult through the given template as HTML with
            // no output name, no support files and no folder, and returns the whole transform
            // output decoded as UTF-8 text.
            XSLTReportGenerator generator = new XSLTReportGenerator();
            InspectionDetailsXMLGenerator xmlGenerator = new InspectionDetailsXMLGenerator(this.UserInfo, ReportFormat.HTML);
            using (Stream stream = generator.CreateXSLTReport(this.CombinedInspectionResult, xmlGenerator, reportTemplate, string.Empty, false, string.Empty))
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(memStream, Encoding.UTF8))
                    {
                        // The transform output is copied into memory so it can be turned into a
                        // string after the source stream is disposed.
                        stream.CopyTo(memStream);
                    }

                    // ToArray still returns the buffered bytes after the wrapping writer has been
                    // disposed and the memory stream closed.
                    return Encoding.UTF8.GetString(memStream.ToArray());
                }
            }
        }

        /// <summary>
        /// This method writes the HTML report to the disk
        /// </summary>
        /// <param name="fileFullPath">The full path to the file to be created</param>
        /// <param name="format">The type of report to generate</param>
        /// <param name="saveSupportFiles">Should the support files be created?</param>
        public void WriteToDisk(string fileFullPath, ReportFormat format, bool saveSupportFiles)
        {
            try
            {
                // Stored on the instance so the XML generators and CreateMultiFiberReport read the
                // same format for this write.
                this.ReportFormat = format;

                mainThreadUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

                // Both template paths are resolved before anything is written; the single-fiber
                // lookup throws if its file is missing, while the consolidated lookup throws only
                // for the Consolidated layout.
                string singleReportTemplate = GetSingleFiberTemplate();
                string multiReportTemplate = GetConsolidatedTemplate();

                string fileName = Path.GetFileNameWithoutExtension(fileFullPath);
                // Checks the bare name against invalid file-name characters and the full path
                // against invalid path characters; the exception is turned into an Error status by
                // the catch block below and then rethrown.
                if ((fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) || (fileFullPath.IndexOfAny(Path.GetInvalidPathChars()) != -1))
                {
                    throw new Exception(string.Format("Filename contains invalid characters [{0}]", fileFullPath));
                }

                string folderPath = Path.GetDirectoryName(fileFullPath);
                // A missing output folder is created and given full-control access before any file
                // is written into it.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    MiscUtils.SetDirectoryAccessFullControl(folderPath);
                }

                // The extension always comes from the format and replaces whatever the caller
                // supplied, so "C:\out\r1.txt" with PDF becomes "C:\out\r1.pdf".
                string ext = "." + format.ToString().ToLower();
                // In the BT edition the EldeLor XML layout always gets an .xml extension, whatever
                // format was requested.
                if (EVTARA.FIT.FiberChek.ReportLayout.EldeLorXml == this.ReportLayout && FCProEnvironment.IsBTEdition)
                {
                    ext = ".xml";
                }

                StringBuilder filenameConstructor = new StringBuilder();
                fileFullPath = Path.Combine(folderPath, fileName + ext);

                // Only Standard, Consolidated and EldeLorXml are handled; any other layout writes
                // nothing and raises no events.
                switch (this.ReportLayout)
                {
                    case ReportLayout.Standard:
                        XSLTReportGenerator xltGenerator = new XSLTReportGenerator();
                        // The generator gets this instance as ReportManager and the device
                        // details, so the single-fiber XML can draw on report settings.
                        SingleFiberXMLGenerator xmlGenerator = new SingleFiberXMLGenerator(this.UserInfo, this.ReportFormat);
                        xmlGenerator.CalibrationDate = this.CalibrationDate;
                        xmlGenerator.DeviceType = this.DeviceType;
                        xmlGenerator.ReportManager = this;
                        xmlGenerator.FiberName = this.CombinedInspectionResult.FiberName;
                        using (Stream inputStream = xltGenerator.CreateXSLTReport(this.CombinedInspectionResult, xmlGenerator, singleReportTemplate, Path.GetFileName(fileFullPath), saveSupportFiles, folderPath))
                        {
                            // The JSONData entry of the result's persistent aux info is passed on
                            // and attached to the file only when the format is PDF and the text is
                            // not blank.
                            SaveFile(fileFullPath, format, inputStream, CombinedInspectionResult.AuxInfoPersistent.GetString("JSONData"));
                        }
                        break;
                    case ReportLayout.Consolidated:
                        CreateMultiFiberReport(format, multiReportTemplate, singleReportTemplate, saveSupportFiles, folderPath, fileName, fileFullPath);
                        break;

                    case ReportLayout.EldeLorXml:
                        // Outside the BT edition, or with no selected microscope, this layout
                        // writes nothing and raises no events.
                        if (FCProEnvironment.IsBTEdition)
                        {
                            if (this.SelectedMicroscope != null)
                            {
                                // A microscope whose FullName matches this fixed name, ignoring
                                // case, gets an Error status instead of an XML file.
                                if (string.Compare(this.SelectedMicroscope.FullName, "Sidewinder", true) == 0)
                                {
                                    RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.Error, 0, 0, "", format);
                                }
                                else
                                {
                                    // The EldeLor template path is the install directory combined
                                    // with the configured setting.
                                    this.CreateEldeLorXML(fileFullPath, Path.Combine(FCProCore.App.InstallDirectory, Settings.Default.Reporting_EldeLorTemplate));
                                }
                            }
                        }
                        break;
                }
            }
            catch
            {
                // Any failure, including invalid names and missing templates, is reported to
                // progress listeners as Error before being rethrown to the caller.
                RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.Error, 0, 0, "", format);
                throw;
            }
        }

        /// <summary>
        /// This method writes the HTML report to the disk
        /// </summary>
        /// <param name="fileFullPath">The full path to the file to be created</param>
        /// <param name="format">The type of report to generate</param>
        public void WriteOpticalReportToDisk(MemoryStream xmlData, string fileFullPath, ReportFormat format, string jsonData, string opticalReportTemplate)
        {
            // Same name checks and folder handling as WriteToDisk, but the XML source is passed in
            // ready-made and errors are only logged, so the caller gets neither an exception nor
            // an Error status.
            try
            {
                this.ReportFormat = format;

                mainThreadUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

                string fileName = Path.GetFileNameWithoutExtension(fileFullPath);
                if ((fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) || (fileFullPath.IndexOfAny(Path.GetInvalidPathChars()) != -1))
                {
                    throw new Exception(string.Format("Filename contains invalid characters [{0}]", fileFullPath));
                }

                string folderPath = Path.GetDirectoryName(fileFullPath);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    MiscUtils.SetDirectoryAccessFullControl(folderPath);
                }

                // The extension is always taken from the format here; there is no XML case.
                string ext = "." + format.ToString().ToLower();                

                StringBuilder filenameConstructor = new StringBuilder();
                fileFullPath = Path.Combine(folderPath, fileName + ext);

                XSLTReportGenerator xltGenerator = new XSLTReportGenerator();

                // Transforms the supplied XML with the optical template; SaveFile then writes the
                // HTML and, for PDF, converts it and attaches jsonData when it is not blank.
                using (Stream inputStream = xltGenerator.CreateXSLTReport(xmlData, opticalReportTemplate))
                {
                    SaveFile(fileFullPath, format, inputStream, jsonData);
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex);
            }
        }
        
        /// <summary>
        /// Reverse engineers a <see cref="CombinedInspectionResult"/> from a provided FiberChek Pro HTML generated report
        /// </summary>
        /// <param name="htmlFile">FiberChek Pro Report</param>
        /// <returns>CombinedInspectionResult</returns>
        public static CombinedInspectionResult ExtractCIRFromFile(string htmlFile)
        {
            // Reads the HTML report line by line, captures the text of six JavaScript string
            // variables, deserializes the result from one of them and rebuilds the three images
            // from the rest; anything not found is left at its default.
            CombinedInspectionResult result = null;

            int nonEmptyMatchCount = 0;
            string line;

            string cirData =null;
            string lsFileData =null;
            string liOverlayData =null;
            string hiImageData =null;
            string hiOverlayData =null;
            string scratchViewData =null;

            // Each pattern matches a line that begins, after optional whitespace, with a var
            // declaration of the named variable and an opening double quote; the text after the
            // match is taken as the value.
            Regex rgxCIR = new Regex(@"^\s*var\s+sCombinedInspectionResult\s*=\s*""");
            Regex rgxLI = new Regex(@"^\s*var\s+sLowMagFile\s*=\s*""");
            Regex rgxLIOv = new Regex(@"^\s*var\s+sLowMagOverlay\s*=\s*""");
            Regex rgxHI = new Regex(@"^\s*var\s+sHighMagFile\s*=\s*""");
            Regex rgxHIOv = new Regex(@"^\s*var\s+sHighMagOverlay\s*=\s*""");
            Regex rgxHISV = new Regex(@"^\s*var\s+sHighMagScratchView\s*=\s*""");
            
            using (StreamReader sr = File.OpenText(htmlFile))
            {
                // Each slot stays null until the first matching line that continues past the
                // opening quote, so later duplicates of a variable are ignored.
                while ((line = sr.ReadLine()) != null)
                {
                    // we only care about the js variable lines
                    // the js variables are followed by a double-quoted string
                    // Regex makes sure we are actually looking at a variable instance

                    if (cirData == null)
                    {
                        cirData = TryGetBase64String(rgxCIR, line, ref nonEmptyMatchCount);
                    }

                    if (lsFileData == null)
                    {
                        lsFileData = TryGetBase64String(rgxLI, line, ref nonEmptyMatchCount);
                    }

                    if (liOverlayData == null)
                    {
                        liOverlayData = TryGetBase64String(rgxLIOv, line, ref nonEmptyMatchCount);
                    }

                    if (hiImageData == null)
                    {
                        hiImageData = TryGetBase64String(rgxHI, line, ref nonEmptyMatchCount);
                    }

                    if (hiOverlayData == null)
                    {
                        hiOverlayData = TryGetBase64String(rgxHIOv, line, ref nonEmptyMatchCount);
                    }

                    if (scratchViewData == null)
                    {
                        scratchViewData = TryGetBase64String(rgxHISV, line, ref nonEmptyMatchCount);
                    }


                    // Each slot is captured at most once, so six captures means every variable has
                    // been found and the rest of the file is skipped; with fewer captures the
                    // whole file is read.
                    if (nonEmptyMatchCount >= 6)
                    {
                        break; // of our 6 elements that we're interested in
                    }
                }
            }

            // recover the CIR first so we get the image metadata from it
            if (!string.IsNullOrEmpty(cirData))
            {
                // The result is recovered first because its persistent aux info holds the image
                // metadata that RebuildFCProImage looks up below.
                CombinedInspectionResult.Deserialize(MiscUtils.Base64ToStream(cirData), out result, true);
            }

            // we have to have something
            if (result == null)
            {
                // A missing, empty or undeserializable result block yields an empty result with
                // empty low and high magnification results, so the images can still be attached.
                result = new CombinedInspectionResult();
                result.LowMagResult = new SingleInspectionResult();
                result.HighMagResult = new SingleInspectionResult();
            }

            if (result.LowMagResult != null)
            {
                // low magnification image
                FCProImage lowMagImage = RebuildFCProImage(lsFileData, liOverlayData, "LowMagImage.Metadata", result.AuxInfoPersistent);
                if (lowMagImage != null)
                {
                    result.LowMagResult.Image = lowMagImage;
                }
            }

            // high magnification image
            if (result.HighMagResult != null)
            {
                FCProImage highMagImage = RebuildFCProImage(hiImageData, hiOverlayData, "HighMagImage.Metadata", result.AuxInfoPersistent);
                if (highMagImage != null)
                {
                    result.HighMagResult.Image = highMagImage;
                }
            }

            // high magnification scratch view, which shares the high magnification overlay
            FCProImage highMagScratchView = RebuildFCProImage(scratchViewData, null, "HigMagScratchView.Metadata", result.AuxInfoPersistent);
            if (highMagScratchView != null)
            {
                if (result.HighMagResult != null && result.HighMagResult.Image != null)
                {
                    highMagScratchView.Overlay = result.HighMagResult.Image.Overlay;
                }

                result.HighMagScratchView = highMagScratchView;
            }

            return result;
        }


        /// <summary>
        /// Returns the text after the matched prefix with any trailing quotes and semicolons
        /// removed and increments matchCount; for a line like var sLowMagFile = "abc"; it returns
        /// abc. A line that does not match, or ends right at the opening quote, returns null and
        /// leaves the count unchanged.
        /// </summary>
        private static string TryGetBase64String(Regex regex, string line, ref int matchCount)
        {
            string b64Data = null;
            var m = regex.Match(line);
            if (m.Success && m.Length < line.Length)
            {
                b64Data = line.Substring(m.Length).TrimEnd('\"', ';'); // strip the double-quote AND the semi-colon
                matchCount++;
            }

            return b64Data;
        }

        #region Report Rebuilding Stuff

        /// <summary>
        /// Recovers an <see cref="FCProImage"/> from the provided Base64 encoded strings
        /// </summary>
        /// <param name="imageBase64">Image data encoded as Base64</param>
        /// <param name="overlayBase64">Overlay data encoded as Base64</param>
        /// <param name="metadataKey">Key to the ImageMetadata in the propBag</param>
        /// <param name="propBag">CIR propertybag, which can contain the ImageMetadata</param>
        /// <returns>Remantled FCProImage from the data</returns>
        private static FCProImage RebuildFCProImage(string imageBase64, string overlayBase64, string metadataKey, PropertyBag propBag)
        {
            FCProImage image = null;
            Image bmp = null;
            GraphicOverlay overlay = null;
            // try to recover the image
            if (!MiscUtils.IsNullOrWhiteSpace(imageBase64))
            {
                bmp = GetBitmapFromBase64(imageBase64);
            }

            // try to recover the overlay
            if (!MiscUtils.IsNullOrWhiteSpace(overlayBase64))
            {
                overlay = GetOverlayFromBase64(overlayBase64);
            }

            // create the image from the overlay and image we created
            if (bmp != null || overlay != null)
            {
                image = new FCProImage();
                image.Image = bmp;
                image.Overlay = overlay;

                // try to set the metadata
                ImageMetadata md = propBag.Get(metadataKey) as ImageMetadata;
                // if there isn't metadata then make some up, but it won't be that good
                if (md == null)
                {
                    md = new ImageMetadata();
                }

                image.Metadata = md;
            }

            return image;
        }
        #endregion
        
        #region Report Parsing Stuff
        /// <summary>
        /// Converts a base 64 encoded string to an <see cref="Image"/>
        /// </summary>
        /// <param name="base64">Image data encoded as Base64</param>
        /// <returns>Image</returns>
        private static Image GetBitmapFromBase64(string base64)
        {
            // The decoded bytes are wrapped in a memory stream that is handed to the graphics
            // engine and not disposed here.
            MemoryStream mem = new MemoryStream(System.Convert.FromBase64String(base64));
            return GraphicsEngine.Current.FromStream(mem);
        }

        /// <summary>
        /// Converts a base 64 encoded string to a <see cref="GraphicOverlay"/>
        /// </summary>
        /// <param name="base64">Graphical overlay data encoded as Base64</param>
        /// <returns>GraphicOverlay</returns>
        private static GraphicOverlay GetOverlayFromBase64(string base64)
        {
            // Overlay data is decompressed after Base64 decoding and deserialized with the binder
            // CombinedInspectionResult uses; an object of any other type comes back as null.
            MemoryStream mem = MiscUtils.Decompress(new MemoryStream(System.Convert.FromBase64String(base64)));
            BinaryFormatter fmt = new BinaryFormatter();
            fmt.Binder = CombinedInspectionResult._DeserializationBinder;
            return fmt.Deserialize(mem) as GraphicOverlay;
        }
        #endregion


        #region Template Methods
        /// <summary>
        /// Resolved under the install directory; a missing file throws only for the Consolidated
        /// layout, and otherwise the path is returned anyway.
        /// </summary>
        private string GetConsolidatedTemplate()
        {
            string reportTemplate = Path.Combine(FCProCore.App.InstallDirectory, Settings.Default.Reporting_ConsolidatedTemplate);
            if (!File.Exists(reportTemplate))
            {
                if (this.ReportLayout == ReportLayout.Consolidated)
                {
                    throw new Exception(string.Format("Unable to create report because the template {0} does not exist", reportTemplate));
                }
            }

            return reportTemplate;
        }

        /// <summary>
        /// In the BT edition an SCF microscope of any device type other than DTFX uses the BT
        /// template; every other case uses the standard template, and a missing file throws.
        /// </summary>
        private string GetSingleFiberTemplate()
        {
            string templateDir;
            if (FCProEnvironment.IsBTEdition)
            {
                SCFMicroscope scp = this.SelectedMicroscope as SCFMicroscope;
                if (scp != null
                    && scp.DeviceType != SCFDeviceType.DTFX)
                {
                    templateDir = Settings.Default.Reporting_StandardTempate_BT;
                }
                else
                {
                    templateDir = Settings.Default.Reporting_StandardTemplate;
                }
            }
            else
            {
                templateDir = Settings.Default.Reporting_StandardTemplate;
            }
            string reportTemplate = Path.Combine(FCProCore.App.InstallDirectory, templateDir);
            if (!File.Exists(reportTemplate))
            {
                throw new Exception(string.Format("Unable to create report because the template {0} does not exist", reportTemplate));
            }

            return reportTemplate;
        }

        public static string GetOpticalReportTemplate(bool isOLTS85)
        {
            // OLTS85 reports use a fixed template file name and all others use the configured
            // optical template; a missing file throws.
            string reportTemplate = Path.Combine(FCProCore.App.InstallDirectory, isOLTS85 ? "OLTS85Report.xslt" : Settings.Default.Reporting_OpticalTemplate);
            if (!File.Exists(reportTemplate))
            {
                throw new Exception(string.Format("Unable to create report because the template {0} does not exist", reportTemplate));
            }

            return reportTemplate;
        }
        #endregion

        #region MergeConsolidatedPDF
        private void MergeConsolidatedReportsToPDF(MultiFiberPDFInfo pdfInfo)
        {
            // For n detail reports the total is n times 2 when merging, or n times 3 when not,
            // plus one for the primary, and counting starts past the HTML steps; with 4 merged
            // details the total is 9, counting starts at 5, and the final update below reports 9
            // of 9.
            int totalItemsToProcess = pdfInfo.SingleReports.Count * (this.MergePDFs ? 2 : 3) + 1;
            int currentItemCount = pdfInfo.SingleReports.Count + 1 + (this.MergePDFs ? 0 : pdfInfo.SingleReports.Count);
            try
            {
                InspectionReportParser reportParser = new InspectionReportParser();
                string jsonData;
                List<string> reportFiles = new List<string>();

                // Without merging, the primary and each detail report become separate PDFs, each
                // getting its own JSON attachment and password, and each source HTML file is
                // deleted right after its conversion.
                if (!MergePDFs)
                {
                    PDFEngine.Current.HtmlToPdf(pdfInfo.HTMLFile, pdfInfo.FileFullPath);
                    if (!string.IsNullOrWhiteSpace(pdfInfo.JSONData))
                    {
                        PDFEngine.Current.AddPdfAttachment(pdfInfo.FileFullPath, "JSONData", System.Text.Encoding.UTF8.GetBytes(pdfInfo.JSONData));
                    }

                    if (!MiscUtils.IsNullOrWhiteSpace(this.PDFPassword))
                    {
                        AddPDFPassword(pdfInfo.FileFullPath);
                    }

                    TryDeleteFile(pdfInfo.HTMLFile);
                    RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.PrimaryReportGenerating, ++currentItemCount, totalItemsToProcess, pdfInfo.FileFullPath, EVTARA.FIT.FiberChek.ReportFormat.PDF);
                    foreach (var item in pdfInfo.SingleReports)
                    {
                        // Each detail PDF takes its detail HTML's base name and is placed in the
                        // primary report's folder.
                        string singleReport = Path.Combine(Path.GetDirectoryName(pdfInfo.FileFullPath), Path.GetFileNameWithoutExtension(item.File) + ".pdf");
                        PDFEngine.Current.HtmlToPdf(item.File, singleReport); //DSS-1017
                        // The JSON for a detail PDF is read back out of that detail's generated
                        // HTML by the report parser.
                        jsonData = reportParser.extractJson(item.File);                           //DSS-1017
                        if (!string.IsNullOrWhiteSpace(jsonData))
                        {

                            PDFEngine.Current.AddPdfAttachment(singleReport, "JSONData", System.Text.Encoding.UTF8.GetBytes(jsonData));
                        }

                        if (!MiscUtils.IsNullOrWhiteSpace(this.PDFPassword))
                        {
                            AddPDFPassword(singleReport);
                        }

                        TryDeleteFile(item.File);
                        RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.PrimaryReportGenerating, ++currentItemCount, totalItemsToProcess, pdfInfo.FileFullPath, EVTARA.FIT.FiberChek.ReportFormat.PDF);
                    }
                }
                else
                {
                    // With merging, the primary HTML comes first and the details follow in list
                    // order; all are combined into the single PDF at FileFullPath, and only that
                    // file gets the consolidated JSON and the password.
                    reportFiles.Add(pdfInfo.HTMLFile);
                    // convert reports to pdf and delete them
                    foreach (var item in pdfInfo.SingleReports)
                    {
                        reportFiles.Add(item.File);
                    }

                    PDFEngine.SaveHtmlAsPDF(reportFiles, pdfInfo.FileFullPath);
                    if (!string.IsNullOrWhiteSpace(pdfInfo.JSONData))
                    {
                        PDFEngine.Current.AddPdfAttachment(pdfInfo.FileFullPath, "JSONData", System.Text.Encoding.UTF8.GetBytes(pdfInfo.JSONData));
                    }

                    if (!MiscUtils.IsNullOrWhiteSpace(this.PDFPassword))
                    {
                        AddPDFPassword(pdfInfo.FileFullPath);
                    }
                }


                // cleanup the files no longer needed
                foreach (string del in reportFiles)
                {
                    // reportFiles stays empty in the non-merged branch, whose files were already
                    // deleted one by one, so this loop cleans up only the merged inputs.
                    TryDeleteFile(del);
                }
            }
            finally
            {
                // Completion is reported even when a conversion throws, so the progress display
                // can finish; the exception still propagates to RunBackgroundPDFMerge afterwards.
                RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.PrimaryReportCompleted, totalItemsToProcess, totalItemsToProcess, pdfInfo.FileFullPath, EVTARA.FIT.FiberChek.ReportFormat.PDF);
                // Flush (force) the UI to update. When an exception occurs
                // in UI/Dispatcher thread (see the exception handler in RunBackgroundPDFMerge),
                // in some cases the dialog will not get updated even though
                // the text gets updated.
                System.Windows.Forms.Application.DoEvents();
            }

            // Reached only when conversion succeeded; the event is marshalled through the thread
            // marshaller because this may run on the merge thread.
            if (WriteToDiskCompleted != null)
            {
                FCProCore.App.ThreadMarshaller.Invoke(new EventHandler<WriteToDiskCompletedEventArgs>(WriteToDiskCompleted), new object[] { this, new WriteToDiskCompletedEventArgs(pdfInfo.FileFullPath, EVTARA.FIT.FiberChek.ReportFormat.PDF) });
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The HTML is always written first. For HTML the completion event fires at once with that
        /// file; for PDF it is converted to fileFullPath, JSON and password are added, the event
        /// fires with the PDF path, and only then is the intermediate HTML deleted.
        /// </summary>
        private void SaveFile(string fileFullPath, ReportFormat format, Stream file, string jsonData)
        {
            //raise complete event
            string htmlFullPath = SaveHtml(fileFullPath, format, file);
            if (format == ReportFormat.HTML && WriteToDiskCompleted != null)
            {
                WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(htmlFullPath, EVTARA.FIT.FiberChek.ReportFormat.HTML));    // Item 4278
            }

            if (format == ReportFormat.PDF)
            {
                PDFEngine.Current.HtmlToPdf(htmlFullPath, fileFullPath);
                if (format == ReportFormat.PDF && !String.IsNullOrWhiteSpace(jsonData))
                {
                    PDFEngine.Current.AddPdfAttachment(fileFullPath, "JSONData", Encoding.UTF8.GetBytes(jsonData));
                }

                if (!MiscUtils.IsNullOrWhiteSpace(this.PDFPassword))
                {
                    AddPDFPassword(fileFullPath);
                }

                if (WriteToDiskCompleted != null)
                {
                    WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(fileFullPath, EVTARA.FIT.FiberChek.ReportFormat.PDF));
                }
                TryDeleteFile(htmlFullPath);
            }
        }

        /// <summary>
        /// Deletion failures are logged as warnings and swallowed, so cleanup never fails a report
        /// that was already produced.
        /// </summary>
        private void TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Warn(string.Format("Failed to delete file \"{0}\"", path), ex);
            }
        }

        private void AddPDFPassword(string filePath)
        {
            PDFEngine.Current.AddPdfPassword(filePath, this.PDFPassword);
        }

        private static string SaveHtml(string fileFullPath, ReportFormat format, Stream file)
        {
            // The output always gets an html extension, so "C:\out\r1.pdf" is written as
            // "C:\out\r1.html", and that path is returned for later conversion.
            string htmlFileName = Path.ChangeExtension(fileFullPath, "html");
            string outputFolder = Path.GetDirectoryName(htmlFileName);
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            using (FileStream destination = File.Create(htmlFileName))
            {
                //Write BOM to report to ensure that it loads properly in Chrome
                destination.WriteByte(0xEF);
                destination.WriteByte(0xBB);
                destination.WriteByte(0xBF);
                // The transform output is copied from its current position after the three mark
                // bytes, so it must already be positioned at its content.
                file.CopyTo(destination);
            }

            return htmlFileName;
        }
        
        /// <summary>
        /// Recovers the <see cref="CombinedInspectionResult"/> from the provided file path and index
        /// </summary>
        /// <param name="fileName">Full file name and path to the serialzed CIR</param>
        /// <returns></returns>
        internal static CombinedInspectionResult DeserializeFromCache(string fileName)
        {
            // Opens an existing file and deserializes it without a binder; a file holding some
            // other type yields null, and a missing file throws.
            CombinedInspectionResult ret = null;
            using (FileStream fs = File.Open(fileName, FileMode.Open))
            {
                BinaryFormatter fmt = new BinaryFormatter();
                ret = fmt.Deserialize(fs) as CombinedInspectionResult;
            }

            return ret;
        }

        internal void RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus status, int currentCount, int targetCount, string filePath, ReportFormat format)
        {
            // Does nothing without subscribers; otherwise the handlers run through the
            // application's thread marshaller, so worker threads can report progress.
            if (ConsolidatedReportProgressUpdated != null)
            {
                var e = new ConsolidatedReportEventArgs(status, currentCount, targetCount, filePath, format);
                FCProCore.App.ThreadMarshaller.Invoke(new EventHandler<ConsolidatedReportEventArgs>(ConsolidatedReportProgressUpdated), new object[] { this, e });
            }
        }

        private void CreateMultiFiberReport(ReportFormat format, string multiReportTemplate, string singleReportTemplate, bool saveSupportFiles, string reportFolder, string reportName, string fileFullPath)
        {
            int filesPerReport = this.MergePDFs ? 2 : 3;
            // The Started count uses n times 2 or 3 without the extra primary item, while the
            // later steps count n times 2 or 3 plus one.
            RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.Started, 0, this._results.Count * filesPerReport, null, format);

            XSLTReportGenerator xltGenerator = new XSLTReportGenerator();
            // DetailInfo starts as an empty list below, and whatever the generator adds to it
            // during the consolidated transform is what the detail and PDF steps later process.
            MultiFiberXMLGenerator xmlGenerator = new MultiFiberXMLGenerator(this.UserInfo, this.ReportFormat);
            xmlGenerator.JSONData = ConsolidatedJSONData;
            xmlGenerator.MergePDFs = this.MergePDFs;
            xmlGenerator.GenerateDetails = this.GenerateDetails;
            xmlGenerator.ReportManager = this;
            xmlGenerator.ReportFolder = reportFolder;

            CombinedInspectionResult singleResult = null;
            // Indices are tried in order until one result loads; if none loads, nothing is written
            // and no event follows Started.
            foreach (int idx in this._results.Indices)
            {
                _results.TryGet(idx, out singleResult);
                if (singleResult != null)
                {
                    break;
                }
            }

            if (singleResult != null)
            {
                string reportSaveFileName = string.Empty;

                xmlGenerator.DetailInfo = new List<SingleFiberInfo>();

                using (Stream inputStream = xltGenerator.CreateXSLTReport(singleResult, xmlGenerator, multiReportTemplate, Path.GetFileName(fileFullPath), saveSupportFiles, reportFolder))
                {
                    reportSaveFileName = SaveHtml(fileFullPath, format, inputStream);
                }

                // For HTML the detail reports are generated on the calling thread, which blocks
                // until they are done, before the primary completion and WriteToDiskCompleted are
                // raised.
                if (format == ReportFormat.HTML)
                {
                    if (GenerateDetails)
                    {
                        CreateDetailReports(xmlGenerator.DetailInfo, false);
                    }

                    RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.PrimaryReportCompleted, 0, 0, reportSaveFileName, ReportFormat.HTML);
                    if (WriteToDiskCompleted != null)
                    {
                        WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(reportSaveFileName, EVTARA.FIT.FiberChek.ReportFormat.HTML));
                    }
                }
                else if (format == ReportFormat.PDF)
                {
                    MultiFiberPDFInfo pdfInfo = new MultiFiberPDFInfo();
                    pdfInfo.SingleReports = xmlGenerator.DetailInfo;
                    pdfInfo.HTMLFile = reportSaveFileName;
                    pdfInfo.FileFullPath = fileFullPath;
                    pdfInfo.JSONData = this.ConsolidatedJSONData;

                    // The flag is set and the event reset before the thread starts, so
                    // ClearResultCache and Dispose already see the merge as running; IsBackground
                    // is false, so the process stays alive until the merge finishes.
                    if (MergePDFsInBackground)
                    {
                        backGroundThreadRunning = true;
                        backgroundThreadComplete.Reset();
                        Thread t = new Thread(RunBackgroundPDFMerge) { IsBackground = false };
                        t.Start(pdfInfo);
                    }
                    else
                    {
                        // Run on the calling thread; here any exception is rethrown into
                        // WriteToDisk, which reports Error and rethrows it.
                        RunBackgroundPDFMerge(pdfInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the current UI culture's short date pattern, a space, and the time as 24-hour
        /// hours, minutes and seconds, all formatted with the current UI culture.
        /// </summary>
        public static string FormatDate(DateTime timeStamp)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(timeStamp.ToString(System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern, System.Threading.Thread.CurrentThread.CurrentUICulture));
            sb.Append(" ");
            sb.Append(timeStamp.ToString("HH:mm:ss", System.Threading.Thread.CurrentThread.CurrentUICulture));

            return sb.ToString();
        }

        private void RunBackgroundReport(object state)
        {
            // Generates the detail reports with notifyThreadComplete set, so the shared completion
            // event is signalled and the flag cleared when they finish, and then reports
            // SecondaryReportsCompleted.
            List<SingleFiberInfo> reports = state as List<SingleFiberInfo>;
            CreateDetailReports(reports, true);

            //Notify the UI that we're done
            RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.SecondaryReportsCompleted, 0, 0, null, ReportFormat.HTML);
        }

        //Item # 7259
        private void RunBackgroundPDFMerge(object state)
        {
            // The detail HTML files must exist before the merge reads them, so they are generated
            // first when GenerateDetails is set.
            try
            {
                MultiFiberPDFInfo pdfInfo = state as MultiFiberPDFInfo;
                if (GenerateDetails)
                {
                    CreateDetailReports(pdfInfo.SingleReports, false);
                }

                MergeConsolidatedReportsToPDF(pdfInfo);
            }
            catch (Exception ex)
            {
                // On the merge thread there is no caller to catch the exception, so it is rethrown
                // on the dispatcher wrapped in ThreadException; in synchronous mode it is rethrown
                // to WriteToDisk instead.
                if (MergePDFsInBackground)
                {
                    _threadMarshaller.DispatcherBeginInvoke((Action)(() =>
                    {
                        throw new ThreadException(ex);
                    }));
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Only background mode reset the event and set the flag, so only it signals
                // completion, and it does so whether or not the merge succeeded.
                if (MergePDFsInBackground)
                {
                    backgroundThreadComplete.Set();
                    backGroundThreadRunning = false;
                }
            }
        }

        CombinedInspectionResult TryGetCachedResult(int index)
        {
            // Returns null when the cache holds no loadable result at the given index.
            CombinedInspectionResult result = null;
            _results.TryGet(index, out result);

            return result;
        }

        /// <summary>
        /// Queues one thread-pool work item per report and blocks until all have finished;
        /// exceptions raised on the calling thread are caught and raised again on the dispatcher,
        /// so the merge that follows still runs.
        /// </summary>
        private void CreateDetailReports(List<SingleFiberInfo> reports, bool notifyThreadComplete)
        {
            try
            {
                SingleFiberXMLGenerator xmlGenerator = new SingleFiberXMLGenerator(this.UserInfo, ReportFormat.HTML); //HTML single reports need to be generated for merge reports
                xmlGenerator.ReportManager = this;
                int curCount = 0;
                if (reports.Count > 0)
                {
                    // if we're merging PDFs then the pdf generation counts as 1 item
                    // if we're NOT merging, then html & pdf generation count as separate items
                    //
                    int pdfAdjust = MergePDFs ? 2 : 3;
                    // For HTML details the total is n times 2; otherwise it is n times 2 or 3 plus
                    // one, and progress starts at offset n. With 3 HTML details the total is 6 and
                    // the updates read 3, 4 and 5.
                    int totalCount = (reports[0].Format == ReportFormat.HTML) ? reports.Count * 2 : reports.Count * pdfAdjust + 1; // 1 for the primary html item
                    int countOffset = (reports[0].Format == ReportFormat.HTML) ? reports.Count : reports.Count;
                    // Signalled by the work item whose increment brings the finished count up to
                    // the number of reports.
                    ManualResetEvent reportsDone = new ManualResetEvent(false);
                    int rptCount = 0;
                    foreach (SingleFiberInfo reportInfo in reports)
                    {
                        ThreadPool.QueueUserWorkItem((o) =>
                        {
                            try
                            {
                                SingleFiberInfo item = o as SingleFiberInfo;
                                xmlGenerator.Format = item.Format;

                                CombinedInspectionResult result = TryGetCachedResult(item.CacheIndex);


                                // When a cached result has no JSONData of its own, the connector
                                // JSON string at its cache index is attached, provided the list is
                                // long enough; cache index 2 needs at least three strings.
                                if (result != null && !result.AuxInfoPersistent.HasProperty("JSONData") && this.ConnectorItemJsonStrings.Count > item.CacheIndex)
                                {
                                    result.AuxInfoPersistent.Set("JSONData", ConnectorItemJsonStrings[item.CacheIndex]);
                                }

                                if (result != null)
                                {
                                    XSLTReportGenerator xltGenerator = new XSLTReportGenerator();
                                    xmlGenerator.FiberName = reportInfo.FiberName;
                                    // Each item is rendered with the single-fiber template into
                                    // its own file and folder, writing support files only when the
                                    // item asks for them.
                                    using (Stream inputStream = xltGenerator.CreateXSLTReport(result, xmlGenerator, GetSingleFiberTemplate(), Path.GetFileName(item.File), item.SaveSupportFiles, item.Folder))
                                    {
                                        SaveHtml(item.File, item.Format, inputStream);
                                    }

                                    // The collection's current-item result is cleared after each
                                    // report has been saved.
                                    _results.ClearCurrentItemResult();
                                }

                                GC.Collect(); //Force a GC after each report to cleanup leftover stuff
                                // Flush (force) the UI to update. When an exception occurs
                                // in UI/Dispatcher thread (see the exception handler in RunBackgroundPDFMerge),
                                // in some cases the dialog will not get updated even though
                                // the text gets updated.
                                System.Windows.Forms.Application.DoEvents();

                                // Secondary progress is reported only for the Consolidated layout;
                                // the position is the offset plus the number of reports counted so
                                // far.
                                if (ReportLayout == ReportLayout.Consolidated)
                                {
                                    //Notify the UI of the change
                                    RaiseConsolidatedReportStatusUpdate(ConsolidatedReportStatus.SecondaryReportsGenerating, countOffset + (curCount++), totalCount, item.File, ReportFormat.HTML);
                                }
                            }
                            finally
                            {
                                //Make sure to always increment regardless of errors
                                Interlocked.Increment(ref rptCount);

                                // The item whose increment reaches the report count releases the
                                // wait below, and because counting happens in finally, an item
                                // that throws still counts.
                                if (rptCount == reports.Count)
                                {
                                    reportsDone.Set(); //We're done
                                }
                            }
                        }, reportInfo);
                    }

                    // Blocks the calling thread, either the merge thread or the WriteToDisk caller
                    // in HTML mode, until every queued item has finished.
                    reportsDone.WaitOne();
                }
            }
            catch (Exception ex)
            {
                // The exception is raised again on the dispatcher and not thrown to the caller, so
                // this method returns normally.
                _threadMarshaller.DispatcherBeginInvoke((Action)(() =>
                {
                    throw new ThreadException(ex);
                }));
            }
            finally
            {
                // Only RunBackgroundReport passes true here; the merge path signals completion in
                // RunBackgroundPDFMerge instead.
                if (notifyThreadComplete)
                {
                    backgroundThreadComplete.Set();
                    backGroundThreadRunning = false;
                }
            }

        }

        private void CreateEldeLorXML(string fileFullPath, string xsltTemplate)
        {
            // Builds the XML source from CombinedInspectionResult, transforms it with the compiled
            // template into fileFullPath as indented UTF-8, stamps an MD5 hash into the written
            // file, and then raises completion.
            EldeLorXMLGenerator xmlGenerator = new EldeLorXMLGenerator(this.UserInfo, ReportFormat.HTML);
            xmlGenerator.SelectedMicroscope = this.SelectedMicroscope;
            xmlGenerator.UserInfo = this.UserInfo;

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(xsltTemplate);
            // Item 6781
            using (Stream stream = xmlGenerator.CreateXMLReportSource(this.CombinedInspectionResult, fileFullPath, false, string.Empty))
            {
                // Rewound so XPathDocument reads the generated source from its first byte.
                stream.Seek(0, SeekOrigin.Begin);
                XPathDocument source = new XPathDocument(stream);

                // Fragment conformance allows the xml declaration to be written as a processing
                // instruction before the transform output.
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = false,
                    Indent = true,
                    Encoding = Encoding.UTF8,
                    ConformanceLevel = ConformanceLevel.Fragment,
                };

                using (StreamWriter sw = File.CreateText(fileFullPath))
                {
                    using (XmlWriter writer = XmlTextWriter.Create(sw, settings))
                    {
                        //Pretty print doesn't remove the encoding attribute, so manually add it.
                        writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                        transform.Transform(source, writer);
                    }
                }

                xmlGenerator.StampMD5Hash(fileFullPath); //This must happen after the xml file is writtne or the hash wont match
            }
            // Item 6781 - End

            //raise complete event
            if (WriteToDiskCompleted != null)
            {
                // Listeners receive the XML file's path tagged with the HTML format value.
                WriteToDiskCompleted(this, new WriteToDiskCompletedEventArgs(fileFullPath, EVTARA.FIT.FiberChek.ReportFormat.HTML));
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Waits for any running merge, then deletes only the top-level files in the temp cache
            // folder, ignoring failures; subfolders, the folder itself and the results collection
            // are left in place.
            string cacheDir = Path.Combine(Path.GetTempPath(), ReportCache);
            if (backGroundThreadRunning)
            {
                backgroundThreadComplete.WaitOne();
            }
            if (Directory.Exists(cacheDir))
            {
                foreach (string file in Directory.GetFiles(cacheDir))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Describes one detail report: which cached result to render, in what format, whether to
        /// write support files, and the folder and file to write to.
        /// </summary>
        internal class SingleFiberInfo
        {
            public int CacheIndex { get; set; }
            public ReportFormat Format { get; set; }
            public bool SaveSupportFiles { get; set; }
            public string Folder { get; set; }
            public string File { get; set; }

            /// <summary>
            /// The fiber name
            /// </summary>
            public string FiberName { get; set; }

            public Semaphore Synch { get; set; }
        }

        /// <summary>
        /// Carries the primary HTML file, its detail reports, the final PDF path and the
        /// consolidated JSON to the merge step as a single state object for the thread start.
        /// </summary>
        private class MultiFiberPDFInfo
        {
            public List<SingleFiberInfo> SingleReports { get; set; }
            public string HTMLFile { get; set; }
            public string FileFullPath { get; set; }
            public string JSONData { get; set; }
        }
        #endregion
    }
}
