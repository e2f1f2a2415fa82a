namespace EVTARA.FIT.FiberChek.Application.OPM
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Timers;
    using EVTARA.FIT.Analytics;
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Commanding;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.FiberChek.Application.StrataSync;
    using EVTARA.FIT.FiberChek.Database;
    using EVTARA.FIT.FiberChek.NEW.Settings;
    using EVTARA.FIT.FiberChek.Reports;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.SST;
    using EVTARA.FIT.USBPowerMeter;
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Writes meter readings to a dated CSV file per meter and raises ReadingsLogged for each one.
    /// The file is opened and closed around every reading.
    /// </summary>
    public class ReadingsLogger : IReadingsLogger
    {
        #region data

        private IOPMDeviceManager _deviceMgr;
        private IUserInfoStore _userInfoStore;
        private IReporting _reportSettings;

        /// <summary>
        /// Created by the first instance and shared by all later ones.
        /// </summary>
        private static ILogger Logger;
        private static ILogger PropertyLogger;
        private static ILogger CommandLogger;

        private TextWriter _writer;
        private readonly object _writerLock = new object();

        private CATActionCommand _logCurrentReading;
        private CATActionCommand _logCurrentReading_Auto;
        private ObservableProperty<string> _logFilePath;
        private ObservableProperty<string> _logFileDirectory;
        private ObservableProperty<string> _logFileBaseName;
        private ObservableProperty<string> _currentLogNotes;
        private IRaisableEvent<ReadingsLoggedEventArgs> _readingsLoggedEvent;
        private ObservableProperty<bool> _isAutoLoggingEnabled;
        private CATActionCommand<bool> _setIsAutoLoggingEnabledCmd;
        private ObservableProperty<bool> _isAutoLoggingRunning;
        private CATActionCommand _startAutoLogging;
        private CATActionCommand _stopAutoLogging;
        private ObservableProperty<TimeSpan> _autoLoggingInterval;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so timed logging runs off
        /// the UI thread.
        /// </summary>
        private System.Timers.Timer _autoLoggingTimer;

        /// <remarks>
        /// Will not be null since this class depends on a globally persistent object.
        /// </remarks>
        private IOPMDevice _selectedOPM;

        /// <summary>
        /// List of other objects created to maintain their lifecycle as long as this object remains during the application run.
        /// </summary>
        private List<object> _keepAliveRefs;

        #endregion data

        #region NotifyPropertyChanged emulation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Listeners hear the directory or base-name change before OnPropertyChanged derives
            // and announces the new LogFilePath.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            OnPropertyChanged(propertyName);
        }

        #endregion NotifyPropertyChanged emulation

        #region constructor and initializer

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadingsLogger"/> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="System.NullReferenceException"/>
        public ReadingsLogger(IOPMDeviceManager deviceMgr,
                              IEventScope eventScope,
                              ILoggerFactory loggerFactory,
                              IUserInfoStore userInfoStore,
                              IReporting reportSettings)
        {
            // setup logger(s)
            if (ReadingsLogger.Logger == null) {
                ReadingsLogger.Logger = loggerFactory.CreateLogger("OPM.ReadingsLogger");
                ReadingsLogger.PropertyLogger = loggerFactory.CreateLogger("OPM.ReadingsLogger.Property");
                ReadingsLogger.CommandLogger = loggerFactory.CreateLogger("OPM.ReadingsLogger.Command");
            }

            // save references
            _deviceMgr = deviceMgr;
            _userInfoStore = userInfoStore;
            _reportSettings = reportSettings;

            // initialize data
            _keepAliveRefs = new List<object>();

            // only log when we've got a selected opm to read from
            _logCurrentReading = new CATActionCommand(this, "LogCurrentReading", this.LogCurrentReadingImpl, ReadingsLogger.CommandLogger);
            PropertyEvaluator<bool> ce = new PropertyEvaluator<bool>();
            // Both triggers are needed so the check is re-evaluated when the meter changes and
            // when its reading changes.
            ce.EvaluateFunction = () => _deviceMgr.SelectedOPM != null && _deviceMgr.SelectedOPM.CurrentFormattedReading != null;
            ce.AddPropertyTrigger(_deviceMgr, "SelectedOPM");
            ce.AddPropertyTrigger(_deviceMgr, "SelectedOPM.CurrentFormattedReading");
            _logCurrentReading.ConfigureCanExecuteStrategy(ce);

            _logCurrentReading_Auto = new CATActionCommand(this, "LogCurrentReading_Auto", LogCurrentReading_AutoImpl, CommandLogger);
            // The timed command shares the manual command's enable condition.
            _logCurrentReading_Auto.ConfigureCanExecuteStrategy(ce);

            // Since we're creating this right at the start up of an OPM session, we're going to generate a log file path
            // as a function of reasonable defaults - The base file name that the settings want us to use, the unique id of the
            // OPM that we're automatically logging from, and the directory where all our log files are going - without waiting
            // for someone to do that for us before we open a log file.
            _logFilePath = new ObservableProperty<string>(this, "LogFilePath", NotifyPropertyChanged, PropertyLogger);
            _logFileDirectory = new ObservableProperty<string>(this, "LogFileDirectory", NotifyPropertyChanged, PropertyLogger);
            _logFileBaseName = new ObservableProperty<string>(this, "LogFileBaseName", NotifyPropertyChanged, PropertyLogger);

            _currentLogNotes = new ObservableProperty<string>(this, "CurrentLogNotes", NotifyPropertyChanged, PropertyLogger);
            _readingsLoggedEvent = eventScope.Root.GetRaisableEvent<ReadingsLoggedEventArgs>(EventIDs.Application.OPMReadingsLogged);

            _isAutoLoggingEnabled = new ObservableProperty<bool>(this, "IsAutoLoggingEnabled", NotifyPropertyChanged, PropertyLogger);
            _setIsAutoLoggingEnabledCmd = new CATActionCommand<bool>(this, "SetIsAutoLoggingEnabled", SetIsAutoLoggingEnabledImpl, CommandLogger);
            _isAutoLoggingRunning = new ObservableProperty<bool>(this, "IsAutoLoggingRunning", NotifyPropertyChanged, PropertyLogger);
            _startAutoLogging = new CATActionCommand(this, "StartAutoLogging", StartAutoLoggingImpl, CommandLogger);
            ce = new PropertyEvaluator<bool>();
            // Start is allowed only when enabled and idle; Stop only when enabled and running.
            ce.EvaluateFunction = () => this.IsAutoLoggingEnabled && !this.IsAutoLoggingRunning;
            ce.AddPropertyTrigger(this, "IsAutoLoggingEnabled");
            ce.AddPropertyTrigger(this, "IsAutoLoggingRunning");
            _startAutoLogging.ConfigureCanExecuteStrategy(ce);
            _stopAutoLogging = new CATActionCommand(this, "StopAutoLogging", StopAutoLoggingImpl, CommandLogger);
            ce = new PropertyEvaluator<bool>();
            ce.EvaluateFunction = () => this.IsAutoLoggingEnabled && this.IsAutoLoggingRunning;
            ce.AddPropertyTrigger(this, "IsAutoLoggingEnabled");
            ce.AddPropertyTrigger(this, "IsAutoLoggingRunning");
            _stopAutoLogging.ConfigureCanExecuteStrategy(ce);

            // The default interval is 5 s, which the timer gets as 5000 ms.
            _autoLoggingInterval = new ObservableProperty<TimeSpan>(this, "AutoLoggingInterval", NotifyPropertyChanged, PropertyLogger, TimeSpan.FromSeconds(5));
            _autoLoggingTimer = new System.Timers.Timer();
            _autoLoggingTimer.Elapsed += autoLoggingTimer_Tick;
            // Set directly once because the binder converts later TimeSpan changes to
            // milliseconds. Timer.Interval throws ArgumentException for zero or negative values.
            _autoLoggingTimer.Interval = _autoLoggingInterval.Value.TotalMilliseconds;
            var b = new PropertyBinder(this, "AutoLoggingInterval",
                                  _autoLoggingTimer, "Interval",
                                  PropertyBinderMode.OneWay,
                                  (ts) => ((TimeSpan)ts).TotalMilliseconds);
            // Held here so the binder lives as long as this logger.
            _keepAliveRefs.Add(b);

            // take a look at the currently selected OPM and, if it's non-null, start listening to it
            this.SelectedOPM = _deviceMgr.SelectedOPM;

            // listen for device manager property changes for property 'SelectedOPM'
            _deviceMgr.PropertyChanged += deviceMgr_PropertyChanged;
        }

        /// <summary>
        /// Subscribe in order to capture property change events.
        /// "Hooking" methods are overwritten to perform additional logic when the corresponding property is changed.
        /// </summary>
        /// <param name="propertyName">Name of the property that was changed.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // If file directory changes, rebuild the path to the full log file, using the current base file name.
            if (propertyName == "LogFileDirectory" ||
                propertyName == "LogFileBaseName") {
                this.DeriveLogFilePath();
            }
        }

        #endregion constructor and initializer

        /// <summary>
        /// Rebuild the full path to the log file, using the log file directory, base name, and OPM unique ID.
        /// </summary>
        private void DeriveLogFilePath()
        {
            // The path is rebuilt only when directory, meter and base name are all present;
            // otherwise the previous path stays, possibly null. Result:
            // <dir>\<UniqueID>\<base>_YYYYMMDD.csv, dated when derived, not when written.
            if (!MiscUtils.IsNullOrEmpty(this.LogFileDirectory) && 
                this.SelectedOPM != null &&
                !MiscUtils.IsNullOrEmpty(this.LogFileBaseName)) {
                    this.LogFilePath =
                    Path.Combine(this.LogFileDirectory,
                                 this.SelectedOPM.UniqueID,
                                 // Using format "{0:D4}{1:D2}{2:D2}" because Format="ymd" does not match ISO8601.
                                 string.Format(CultureInfo.InvariantCulture, "{0}_{1:D4}{2:D2}{3:D2}.csv", 
                                     this.LogFileBaseName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
            }
        }

        #region auto logging

        private void autoLoggingTimer_Tick(object sender, EventArgs e)
        {
            // Goes through the auto command so the note buffer is cleared after each timed
            // reading.
            _logCurrentReading_Auto.Execute();
        }
        #endregion auto logging

        #region LogCurrentReading

        public IOPMDeviceManager DeviceManager {
            get {
                return _deviceMgr;
            }
        }

        public ICATCommand LogCurrentReading {
            get {
                return _logCurrentReading;
            }
        }

        private void LogCurrentReadingImpl()
        {
            // Checked again because the condition can change between the enable check and
            // execution.
            if (_deviceMgr.SelectedOPM != null &&
                _deviceMgr.SelectedOPM.CurrentFormattedReading != null) {
                var frv = _deviceMgr.SelectedOPM.CurrentFormattedReading;

                // let's convert the native reading values to an OPMRecord which places all times and dates in UTC
                var record = OPMRecords.ToStoredOPMRecord(
                                    _deviceMgr.SelectedOPM.CurrentReadingValues,
                                    _deviceMgr.SelectedOPM,
                                    DateTime.Now);

                // and log them
                LogReadings(record, frv);
            }
        }

        private void LogReadings(OPMRecord readings, FormattedReadingValue formattedReadings)
        {
            // When logging publically and manually, we want to get the notes if there are any
            // and associate them with this reading.  With logging privately and automatically,
            // we want to, later on after this log, clear any notes in the note buffer.
            string cln = _currentLogNotes.Value ?? "";
            // Notes are attached but not cleared, so manual logs keep the buffer for the next
            // reading.
            readings.Notes = cln;

            // lets log it...
            Logger.Debug("OPM Reading Logged: Reading = {0:f3}, Notes = {1}", formattedReadings.Reading, cln);

            lock (_writerLock) {
            if (OpenLogging()) {
                // Columns are date YYYYMMDD, time HH:MM:SS, reading to 3 decimals (-12.34567 gives
                // -12.346), units, wavelength, frequency and quoted notes. Where the decimal
                // separator is not ".", fields use ";" so "-12,346" stays one field. The header in
                // OpenLogging applies the same rule; change both together.
                string fmt = "{0:D4}{1:D2}{2:D2},{3:D2}:{4:D2}:{5:D2},{6:f3},{7},{8},{9},\"{10}\"";
                if(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator != ".") {
                    fmt = fmt.Replace(',', ';');
                }
                string s = string.Format(CultureInfo.CurrentCulture, fmt,
                                         DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                         DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second,
                                         formattedReadings.Reading,
                                         formattedReadings.Units,
                                         formattedReadings.Wavelength,
                                         formattedReadings.Frequency,
                                         cln);
                Logger.Debug(s);
                _writer.WriteLine(s);
                // Flushed and closed per reading so the file is not held open between readings.
                _writer.Flush();

                CloseLogging();
            }
            }

            // Now raise an event to alert or AspectDispatch system.  We want notes and all in the events.
            _readingsLoggedEvent.RaiseEvent(new ReadingsLoggedEventArgs(readings, formattedReadings, cln));
        }

        /// <remarks>
        /// Fix for D.E. No.1094.
        /// Issue - Some captures went unlogged to the OPM CSV log.
        /// Solution - Wait to clear the note buffer only after
        /// the logging of the reading has been done.
        /// </remarks>
        private void LogCurrentReading_AutoImpl()
        {
            LogCurrentReadingImpl();
            
            // Clear note buffer
            _currentLogNotes.Value = string.Empty;
        }

        #endregion LogCurrentReading

        #region model-specific properties

        public string LogFilePath {
            get {
                return _logFilePath.Value;
            }
            set {
                _logFilePath.Value = value;
            }
        }

        public string LogFileDirectory {
            get {
                return _logFileDirectory.Value;
            }
            set {
                _logFileDirectory.Value = value;
            }
        }

        public string LogFileBaseName {
            get {
                return _logFileBaseName.Value;
            }

            set {
                _logFileBaseName.Value = value;
            }
        }

        public string CurrentLogNotes {
            get {
                return _currentLogNotes.Value;
            }

            set {
                _currentLogNotes.Value = value;
            }
        }

        public IEvent<ReadingsLoggedEventArgs> ReadingsLogged {
            get {
                return _readingsLoggedEvent;
            }
        }

        public bool IsAutoLoggingEnabled {
            get {
                return _isAutoLoggingEnabled.Value;
            }
        }

        public ICATCommand<bool> SetIsAutoLoggingEnabled {
            get {
                return _setIsAutoLoggingEnabledCmd;
            }
        }

        private void SetIsAutoLoggingEnabledImpl(bool enabled)
        {
            _isAutoLoggingEnabled.Value = enabled;
        }

        public bool IsAutoLoggingRunning {
            get {
                return _isAutoLoggingRunning.Value;
            }
        }

        public ICATCommand StartAutoLogging {
            get {
                return _startAutoLogging;
            }
        }

        private void StartAutoLoggingImpl()
        {
            _autoLoggingTimer.Enabled = true;
            _isAutoLoggingRunning.Value = true;
        }

        public ICATCommand StopAutoLogging {
            get {
                return _stopAutoLogging;
            }
        }

        private void StopAutoLoggingImpl()
        {
            _autoLoggingTimer.Enabled = false;
            _isAutoLoggingRunning.Value = false;
        }

        public TimeSpan AutoLoggingInterval {
            get {
                return _autoLoggingInterval.Value;
            }
            set {
                _autoLoggingInterval.Value = value;
            }
        }

        #endregion model-specific properties

        private void deviceMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedOPM") {
                this.SelectedOPM = _deviceMgr.SelectedOPM;
                // Rebuilt so later readings go under the new meter's UniqueID folder.
                this.DeriveLogFilePath();
            }
        }

        private IOPMDevice SelectedOPM {
            get { return _selectedOPM; }
            set {
                // Handlers come off the old meter first, so a deselected meter can no longer log.
                if (_selectedOPM != value) {
                    if (_selectedOPM != null) {
                        _selectedOPM.ValueStored -= selectedOPM_ValueStored;
                        _selectedOPM.ButtonPressed -= selectedOPM_ButtonPressed;
                    }

                    _selectedOPM = value;

                    if (_selectedOPM != null) {
                        _selectedOPM.ValueStored += selectedOPM_ValueStored;
                        _selectedOPM.ButtonPressed += selectedOPM_ButtonPressed;
                    }
                }
            }
        }

        private void selectedOPM_ValueStored(object sender, EventArgs<IReadingValues> e)
        {
            IOPMDevice opm = sender as IOPMDevice;
            if (opm == null) {
                return;
            }

            FormattedReadingValue frv = new FormattedReadingValue(e.Item, opm.Units);
            // Stored values go through LogReadings too, so they pick up the current notes. They
            // pass DateTime.MinValue where live readings pass DateTime.Now.
            LogReadings(OPMRecords.ToStoredOPMRecord(e.Item, opm, DateTime.MinValue), frv);
        }

        private void selectedOPM_ButtonPressed(object sender, EventArgs e)
        {
            // Only the selected meter's button logs.
            if (sender == this.SelectedOPM) {
                this.LogCurrentReading.Execute();
            }
        }

        private bool OpenLogging()
        {
            // Any writer still open is closed first, so only one handle exists at a time.
            CloseLogging();

            // Without a path nothing is written, but LogReadings still raises its event.
            if (LogFilePath == null) {
                return false;
            }

            try {
                UserInfo userInfo = _userInfoStore.GetUserInfo();
                
                StrataSyncDevice deviceInfo = new StrataSyncDevice(_deviceMgr.SelectedOPM);
                String filePath = _logFilePath.Value;
                String dirPath = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dirPath)) {
                    Directory.CreateDirectory(dirPath);
                }

                // load existing info
                String deviceInfoFilePath = Path.Combine(dirPath, @"StrataSync\DeviceInfo.json");
                // Existing device info is loaded, then user info is overwritten. DeviceInfo.json
                // is rewritten on every reading.
                if (File.Exists(deviceInfoFilePath)) {
                    deviceInfo.readFromFile(deviceInfoFilePath);
                }

                // Always update user info to current values and update the file
                deviceInfo.fillInUserInfo(userInfo);
                deviceInfo.ImportDirPath = dirPath;
                deviceInfo.BaseDirPath = dirPath;
                deviceInfo.writeToFile();

                // check if file already exists
                bool fileExists = File.Exists(filePath);
                // A locked file stops timed logging so the timer does not fail on every tick. The
                // reading is not written.
                if (MiscUtils.IsFileLocked(new FileInfo(filePath))) {
                    bool autoLogging = this.IsAutoLoggingRunning;

                    // PBI#93 this is probably fighting with another instance of the application that
                    // is logging to the same file.
                    // shut off auto log because we will get continous error messages
                    // all message updates to tell users to stop autologging.
                    this.StopAutoLogging.ExecuteNow();
                    return false;
                }

                // need to write file info because file doesn't exist
                _writer = new StreamWriter(filePath, true, Encoding.UTF8);
                if (!fileExists) {
                    // Metadata lines start with "#", ahead of the column header.
                    _writer.WriteLine("# <FCProRecords>");

                    string fileJsonData = CreateJsonString("TESTDATA.Power",
                                                                 userInfo, DateTime.Now, deviceInfo);

                    _writer.WriteLine("#   <JsonData>" + fileJsonData + "</JsonData>");
                    _writer.WriteLine("# </FCProRecords>");

                    string format = "Date,Time,Power Reading,Units,Wavelength (nm),Frequency (Hz),Notes";
                    if(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator != ".") {
                        format = format.Replace(',', ';');
                    }
                    _writer.WriteLine(format);
                }
            }
            catch (IOException exc) {
                ReadingsLogger.Logger.Error(exc.Message, exc);

                try {
                    if (_writer != null) {
                        _writer.Dispose();
                    }
                }
                catch (Exception exc2) {
                    ReadingsLogger.Logger.Warn(exc2.Message, exc2);
                }
                finally {
                    _writer = null;
                }
            }

            // True only when a writer was opened.
            return _writer != null;
        }

        private void CloseLogging()
        {
            if (_writer != null) {
                _writer.Dispose();
                _writer = null;
            }
        }

        private static String CreateJsonString(String fileType, UserInfo userInfo,
                                              DateTime resultTimestamp, StrataSyncDevice device)
        {
            String csvMarker = "NA,NA,NA";
            String kitUUID = "";
            var properties = new PropertyMap();

            AppUtils.WriteCommonMetadata(fileType, userInfo, resultTimestamp,
                                         csvMarker, kitUUID, device, properties);

            // Supply remaining arguments to fake-out and prevent an exception.
            properties.SetString("OverallResult", "none");
            properties.SetString("ResultDetails", "none");

            return SSTUtils.ToJSONString(properties, false);
        }

        // PBI#53, create report from collected data
        private void GenerateReport(IList<OPMRecord> opmReadings, IUserInfo userInfo)
        {
            // With no meter selected this returns without checking its arguments.
            if (_deviceMgr.SelectedOPM == null) {
                return;
            }
            if (opmReadings == null) {
                throw new ArgumentNullException("opmReading");
            }
            if (userInfo == null) {
                throw new ArgumentNullException("userInfo");
            }

            string reportFile = null;
            OpmReportInfo opmReportInfo = null;
            try {
                // Resolve a free file name, use HTML extension initially.
                reportFile = this.ResolveFilePath(this.LogFilePath);

                if (reportFile != null) {
                    opmReportInfo = OpmReportInfoGenerator.BuildOpmReportInfo(
                        opmReadings, _deviceMgr.SelectedOPM.GetDeviceInfo(), userInfo);

                    // Generate HTML or PDF file?
                    opmReportInfo.Format = this._reportSettings.Format;
                    opmReportInfo.FCProAppVersion = FCProEnvironment.AppVersion;

                    MemoryStream memoryStream = new OpmReportXmlGenerator().GenerateXml(opmReportInfo);
                    // HTML is always written first; a PDF is made from it.
                    string outFullFile = Path.ChangeExtension(reportFile, ".html");
                    string xsltFile = Path.Combine(FCProEnvironment.InstallDirectory, "OpmReport.xslt");
                    ReportUtils.TransformToHtml(memoryStream, xsltFile, outFullFile);
                    
                    // If PDF is requested, generate PDF file from the HTML file above.
                    // Then delete the intermediate HTML file.
                    if (this._reportSettings.Format == ReportFormat.PDF)
                        this.ConvertHtmlToPDF(outFullFile, opmReportInfo.JSONData);
                }
            }
            catch (Exception e) {
                ReadingsLogger.Logger.Error("Error generating OPM report", e);
            }
        }

        private string ResolveFilePath(string filePath)
        {
            // A path that does not exist is returned unchanged.
            if (File.Exists(filePath)) {
                filePath = DuplicateNameFixer.FixFile(filePath, 2);
            }
            return filePath;
        }
        #region html to pdf

        private void ConvertHtmlToPDF(string htmlFilePath, string jsonData)
        {
            string pdfFilePath = Path.ChangeExtension(htmlFilePath, ".pdf");
            ReportUtils.SaveHtmlAsPDF(htmlFilePath, pdfFilePath, jsonData);
            // The HTML is deleted only once the PDF exists; otherwise it is kept and a warning is
            // logged.
            if (File.Exists(pdfFilePath)) {
                File.Delete(htmlFilePath);
            }
            else
                ReadingsLogger.Logger.Warn("Failed to convert html file \"{0}\" to PDF.", htmlFilePath);
        }
        #endregion html to pdf
    }
}
