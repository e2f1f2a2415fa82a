using System;
using System.ComponentModel;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Zalronex;

namespace EVTARA.FIT.FiberChek.Application.CustomerAnalytics
{
    /// <summary>
    /// Configuration object for the CAManager
    /// </summary>
    public class CAConfig
    {
        /// <summary>
        /// Controls whether the CAManager is enabled
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// FIT StrataSync login user name
        /// </summary>
        public string LoginUserName { get; set; }

        /// <summary>
        /// FIT StrataSync login password
        /// </summary>
        public string LoginPassword { get; set; }

        /// <summary>
        /// Unique ID of the FiberChek on FiberAssure (e.g. serial number)
        /// </summary>
        public string AssetUniqueID { get; set; }

        /// <summary>
        /// Absolute path of the directory in which to store JSON-serialized event records
        /// </summary>
        public string StorageDir { get; set; }

        /// <summary>
        /// FileType to put in the upload request
        /// </summary>
        public string FileType { get; set; }

        /// <summary>
        /// In seconds, the interval in which to poll for files to upload
        /// </summary>
        public int UploadPollInterval { get; set; }

        /// <summary>
        /// In seconds, the interval in which to poll for connection with the FiberAssure server
        /// </summary>
        public int ConnectionPollInterval { get; set; }
    }

    /// <summary>
    /// Base object type for a FiberChek analytics event
    /// </summary>
    public class CAEvent
    {
        [JsonProperty("schema")]
        public string Schema { get; set; }

        [JsonProperty("eventType", Order = 0)]
        [JsonConverter(typeof(StringEnumConverter))]
        public EventType EventType { get; set; }

        [JsonProperty("timestamp", Order = 1)]
        public DateTime Timestamp { get; set; }

        [JsonProperty("email", Order = 2)]
        public string OperatorEmail { get; set; }

        // Note: Some events will have a null JobID even when a job is in progress
        [JsonProperty("jobId", Order = 4)]
        public string JobID { get; set; }

        [JsonProperty("latitude", Order = 5)]
        public double? Latitude { get; set; }

        [JsonProperty("longitude", Order = 6)]
        public double? Longitude { get; set; }

        [JsonProperty("locationAccuracy", Order = 7)]
        public double? LocationAccuracy { get; set; }

        [JsonProperty("locationTimestamp", Order = 8)]
        public DateTime? LocationTimestamp { get; set; }

        [JsonProperty("locationType", Order = 9)]
        [JsonConverter(typeof(StringEnumConverter))]
        public LocationType? LocationType { get; set; }

        /// <summary>
        /// Omitted from the JSON entirely when null, unlike the other base fields, which are
        /// written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JObject AuxInfo { get; set; }

        /// <summary>
        /// JSON-serializes the event into a string
        /// </summary>
        /// <returns>JSON string</returns>
        public string JsonSerialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Deserializes a JSON string into an event
        /// </summary>
        /// <param name="json">JSON string</param>
        /// <returns>Deserialized event</returns>
        public static CAEvent JsonDeserialize(string json)
        {
            return JsonConvert.DeserializeObject<CAEvent>(json);
        }

        /// <summary>
        /// Deserializes a JSON string into an event cast to the specified type
        /// </summary>
        /// <typeparam name="T">Type of event to deserialize to</typeparam>
        /// <param name="json">JSON string</param>
        /// <returns>Deserialized event cast to the specified type</returns>
        public static T JsonDeserialize<T>(string json) where T : CAEvent
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// Represents the "SelectFiberID" event
    /// </summary>
    public class CASelectFiberIDEvent : CAEvent
    {
        [JsonProperty("fiberId", Order = 10)]
        public string FiberID { get; set; }
    }

    /// <summary>
    /// Represents the "TestFiber" event
    /// </summary>
    public class CATestFiberEvent : CAEvent
    {
        /// <summary>
        /// Quick test events set no fiber ID, so this key is left out of their JSON instead of
        /// being written as null.
        /// </summary>
        [JsonProperty("fiberId", Order = 10, NullValueHandling = NullValueHandling.Ignore)]
        public string FiberID { get; set; }

        [JsonProperty("passes", Order = 11)]
        public bool Passes { get; set; }

        [JsonProperty("tip", Order = 12)]
        public string Tip { get; set; }

        [JsonProperty("profile", Order = 13)]
        public string Profile { get; set; }

        [JsonProperty("model", Order = 14)]
        public string Model { get; set; }

        [JsonProperty("serialNo", Order = 15)]
        public string SerialNumber { get; set; }

        [JsonProperty("firmwareVer", Order = 16)]
        public string FirmwareVersion { get; set; }
    }

    /// <summary>
    /// Represents the "QuickTest_SaveReport" event
    /// </summary>
    public class CASaveReportEvent : CATestFiberEvent
    {
        /// <summary>
        /// Shares Order 10 with the inherited fiberId; fiberId is usually null here and so omitted,
        /// leaving fileName in that slot.
        /// </summary>
        [JsonProperty("fileName", Order = 10)]
        public string FileName { get; set; }
    }

    /// <summary>
    /// Represents the "Image" event
    /// </summary>
    public class CAImageEvent : CAEvent
    {
        [JsonProperty("imageType", Order = 10)]
        public string ImageType { get; set; }

        /// <summary>
        /// Newtonsoft.Json writes a byte array as a base64 string, which makes image files much
        /// larger than other event files.
        /// </summary>
        [JsonProperty("imageData", Order = 11)]
        public byte[] ImageData { get; set; }
    }

    /// <summary>
    /// Singleton FiberChek analytics manager
    /// </summary>
    public class CAManager
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(CAManager));

        public static readonly CAManager Instance = new CAManager();

        private bool _isEnabled;
        private bool _isConfigured;

        private string _userName;
        private string _password;
        private string _accessToken;
        private string _techID;
        private string _assetUniqueID;
        private string _fileType;

        private string _storageDir;
        /// <summary>
        /// Guards the storage directory so that listing files for upload never runs while an event
        /// file is being written or moved.
        /// </summary>
        private object _storageDirLock;

        private IAccessTokenStore _accessTokenStore;
        private IUserInfoStore _userInfoStore;
        private ILocationService _locationSvc;

        /// <summary>
        /// Zero means the asset has not yet been looked up or added on the server; PrepareForUpload
        /// fills it in once.
        /// </summary>
        private long _assetID;

        private int _uploadPollInterval;
        private int _connectionPollInterval;

        private System.Timers.Timer _pollTimer;
        private bool _inPollRoutine;
        private bool _hasConnection;

        private int _errorCount;
        private bool _error;
        /// <summary>
        /// After this many consecutive failures in login, tech ID lookup, asset setup or upload,
        /// the poll timer stays stopped until the process restarts.
        /// </summary>
        private static readonly int _ErrorMaxCount = 3;

        /// <summary>
        /// The timer is created with no interval and is not started until Configure runs, so
        /// nothing is polled before configuration.
        /// </summary>
        private CAManager()
        {
            _pollTimer = new System.Timers.Timer();
            _pollTimer.Elapsed += pollTimer_Elapsed;
        }

        /// <summary>
        /// Configures the manager using the specified configuration
        /// </summary>
        /// <param name="config">Configuration</param>
        /// <param name="accessTokenStore">StrataSync access token store</param>
        /// <param name="userInfoStore">FiberChek Pro user info store</param>
        /// <param name="locationSvc">Location service</param>
        public void Configure(CAConfig config, IAccessTokenStore accessTokenStore, IUserInfoStore userInfoStore, ILocationService locationSvc)
        {
            _isEnabled = config.IsEnabled;

            _userName = config.LoginUserName;
            _password = config.LoginPassword;

            _assetUniqueID = config.AssetUniqueID;
            _fileType = config.FileType;

            _storageDir = config.StorageDir;
            _storageDirLock = new object();
            // Runs before any recording so that later writes into the storage directory cannot
            // fail for lack of the directory.
            Directory.CreateDirectory(_storageDir);

            _uploadPollInterval = config.UploadPollInterval;
            _connectionPollInterval = config.ConnectionPollInterval;
            // Config values are in seconds; for example 300 gives an interval of 300000 ms.
            _pollTimer.Interval = _uploadPollInterval * 1000;
            // Starting as connected makes the first tick go straight to PollForFiles, which checks
            // the connection itself.
            _hasConnection = true;    // Do this so the initial poll is immediate
            _pollTimer.Start();

            _accessTokenStore = accessTokenStore;
            _userInfoStore = userInfoStore;
            _locationSvc = locationSvc;

            // Set last; until then every record and Populate call returns without doing anything.
            _isConfigured = true;
        }

        // Note: This only controls whether to record events -- it doesn't prevent uploads or polling for connection

        /// <summary>
        /// Gets or sets whether the analytics manager is enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            { return _isEnabled; }
            set
            { _isEnabled = value; }
        }

        /// <summary>
        /// Records a "StartJob" event
        /// </summary>
        public void RecordStartJob()
        {
            var evt = new CAEvent();
            Populate(evt);
            evt.EventType = EventType.StartJob;

            RecordEvent(evt);
        }

        /// <summary>
        /// Records a "FinishJob" event
        /// </summary>
        public void RecordFinishJob()
        {
            var evt = new CAEvent();
            Populate(evt);
            evt.EventType = EventType.FinishJob;

            RecordEvent(evt);
        }

        /// <summary>
        /// Records a "DiscardJob" event
        /// </summary>
        public void RecordDiscardJob()
        {
            var evt = new CAEvent();
            Populate(evt);
            evt.EventType = EventType.DiscardJob;

            RecordEvent(evt);
        }

        /// <summary>
        /// Records a "SelectFiberID" event
        /// </summary>
        /// <param name="fiberID">Fiber ID</param>
        public void RecordSelectFiberID(string fiberID)
        {
            var evt = new CASelectFiberIDEvent();
            Populate(evt);
            evt.EventType = EventType.SelectFiberID;
            evt.FiberID = fiberID;

            RecordEvent(evt);
        }

        /// <summary>
        /// Records a "TestFiber" event
        /// </summary>
        /// <param name="timestamp">Timestamp of the event</param>
        /// <param name="fiberID">Fiber ID</param>
        /// <param name="passes">Fiber end face pass/fail</param>
        /// <param name="tip">Tip type (e.g. "UPC")</param>
        /// <param name="profile">Profile name</param>
        /// <param name="model">FiberChek unit model number</param>
        /// <param name="serialNo">FiberChek unit serial number</param>
        /// <param name="firmwareVer">FiberChek unit firmware version</param>
        public void RecordTestFiber(DateTime timestamp, string fiberID, bool passes, string tip, string profile, string model, string serialNo, string firmwareVer)
        {
            var evt = new CATestFiberEvent();
            Populate(evt);
            evt.EventType = EventType.TestFiber;

            evt.Timestamp = timestamp;
            evt.FiberID = fiberID;
            evt.Passes = passes;
            evt.Tip = tip;
            evt.Profile = profile;
            evt.Model = model;
            evt.SerialNumber = serialNo;
            evt.FirmwareVersion = firmwareVer;

            RecordEvent(evt);
        }

        /// <summary>
        /// Records an "Image" event without writing the image data to file
        /// </summary>
        /// <param name="timestamp">Timestamp of the event</param>
        /// <param name="imgType">Content type of the image</param>
        /// <param name="imgData">Image data</param>
        /// <param name="jobDirName">Containing job directory name (e.g. "Job_0")</param>
        /// <param name="fiberIndex">Fiber index (0-23)</param>
        /// <remarks>Images recorded with this method can be written to file with RecordDeferredImages()</remarks>
        public void RecordImageDeferred(DateTime timestamp, string imgType, byte[] imgData, string jobDirName, int fiberIndex)
        {
            // Checked before Populate so that nothing at all is written while disabled or before
            // configuration.
            if (!_isConfigured || !_isEnabled)
                return;
            
            var evt = new CAImageEvent();
            Populate(evt);
            evt.EventType = EventType.Image;

            evt.Timestamp = timestamp;
            evt.ImageType = imgType;
            evt.ImageData = imgData;

            // The file is named after the fiber index, so recording the same fiber again within a
            // job overwrites the earlier image.
            var filePath = Path.Combine(_storageDir, jobDirName, fiberIndex.ToInvariantString() + ".json");
            var json = JsonConvert.SerializeObject(evt, Formatting.Indented);

            lock (_storageDirLock)
            {
                // The job subdirectory sits inside the storage directory but is never scanned by
                // PollForFiles, which only lists top-level files.
                Directory.CreateDirectory(Path.Combine(_storageDir, jobDirName));
                File.WriteAllText(filePath, json);
            }
        }

        /// <summary>
        /// Records deferred "Image" events to file
        /// </summary>
        /// <param name="jobDirName">Containing job directory name (e.g. "Job_0")</param>
        /// <remarks>For each image event recorded with RecordImageDeferred(), they were all saved
        /// in the same directory. This method gives each file a new unique name and moves the
        /// files up to the storage directory, which is the directory that the StrataSync
        /// uploader will poll. Each image event is saved to its own file.</remarks>
        public void RecordDeferredImages(string jobDirName)
        {
            lock (_storageDirLock)
            {
                var jobDirPath = Path.Combine(_storageDir, jobDirName);
                if (Directory.Exists(jobDirPath))
                {
                    foreach (var filePath in Directory.GetFiles(jobDirPath, "*.json"))
                    {
                        // Files get a fresh GUID name so moved images cannot clash with the
                        // index-named files of other jobs or with existing events.
                        var newFilePath = Path.Combine(_storageDir, Guid.NewGuid().ToString("N") + ".json");
                        File.Move(filePath, newFilePath);
                    }

                    MiscUtils.DeleteDirectory(jobDirPath);
                }
            }
        }

        /// <summary>
        /// Discards a deferred "Image" event that has not yet been written to file
        /// </summary>
        /// <param name="jobDirName">Containing job directory name (e.g. "Job_0")</param>
        /// <param name="fiberIndex">Fiber index (0-23)</param>
        public void DiscardDeferredImage(string jobDirName, int fiberIndex)
        {
            // This runs without the storage lock, unlike the write it undoes.
            var filePath = Path.Combine(_storageDir, jobDirName, fiberIndex.ToInvariantString() + ".json");
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Discards all deferred "Image" events that have not yet been written to file
        /// </summary>
        /// <param name="jobDirName">Containing job directory name (e.g. "Job_0")</param>
        public void DiscardDeferredImages(string jobDirName)
        {
            var jobDirPath = Path.Combine(_storageDir, jobDirName);
            if (Directory.Exists(jobDirPath))
                MiscUtils.DeleteDirectory(jobDirPath);
        }

        /// <summary>
        /// Records an "AppSuspend" event
        /// </summary>
        /// <remarks>The saved JSON will not have a JobID</remarks>
        public void RecordAppSuspend()
        {
            var evt = new CAEvent();
            Populate(evt);
            evt.EventType = EventType.AppSuspend;

            evt.JobID = null;

            // Events with no operator email are dropped, so suspend and resume are not recorded
            // when no user is signed in.
            if (!MiscUtils.IsNullOrWhiteSpace(evt.OperatorEmail))
                RecordEvent(evt);
        }

        /// <summary>
        /// Records an "AppResume" event
        /// </summary>
        /// <remarks>The saved JSON will not have a JobID</remarks>
        public void RecordAppResume()
        {
            var evt = new CAEvent();
            Populate(evt);
            evt.EventType = EventType.AppResume;

            evt.JobID = null;

            if (!MiscUtils.IsNullOrWhiteSpace(evt.OperatorEmail))
                RecordEvent(evt);
        }

        /// <summary>
        /// Records a "QuickTest_TestFiber" event
        /// </summary>
        /// <param name="timestamp">Timestamp of the event</param>
        /// <param name="passes">Fiber end face pass/fail</param>
        /// <param name="tip">Tip type (e.g. "UPC")</param>
        /// <param name="profile">Profile name</param>
        /// <param name="model">FiberChek unit model number</param>
        /// <param name="serialNo">FiberChek unit serial number</param>
        /// <param name="firmwareVer">FiberChek unit firmware version</param>
        public void RecordQTTestFiber(DateTime timestamp, bool passes, string tip, string profile, string model, string serialNo, string firmwareVer)
        {
            var evt = new CATestFiberEvent();
            Populate(evt);
            evt.EventType = EventType.QuickTest_TestFiber;

            evt.Timestamp = timestamp;
            evt.JobID = null;
            evt.Passes = passes;
            evt.Tip = tip;
            evt.Profile = profile;
            evt.Model = model;
            evt.SerialNumber = serialNo;
            evt.FirmwareVersion = firmwareVer;

            if (!MiscUtils.IsNullOrWhiteSpace(evt.OperatorEmail))
                RecordEvent(evt);
        }

        /// <summary>
        /// Records a "QuickTest_SaveReport" event
        /// </summary>
        /// <param name="timestamp">Timestamp of the event</param>
        /// <param name="fileName">Saved report file name</param>
        /// <param name="passes">Fiber end face pass/fail</param>
        /// <param name="tip">Tip type (e.g. "UPC")</param>
        /// <param name="profile">Profile name</param>
        /// <param name="model">FiberChek unit model number</param>
        /// <param name="serialNo">FiberChek unit serial number</param>
        /// <param name="firmwareVer">FiberChek unit firmware version</param>
        public void RecordQTSaveReport(DateTime timestamp, string fileName, bool passes, string tip, string profile, string model, string serialNo, string firmwareVer)
        {
            var evt = new CASaveReportEvent();
            Populate(evt);
            evt.EventType = EventType.QuickTest_SaveReport;

            evt.Timestamp = timestamp;
            evt.JobID = null;
            evt.FileName = fileName;
            evt.Passes = passes;
            evt.Tip = tip;
            evt.Profile = profile;
            evt.Model = model;
            evt.SerialNumber = serialNo;
            evt.FirmwareVersion = firmwareVer;

            if (!MiscUtils.IsNullOrWhiteSpace(evt.OperatorEmail))
                RecordEvent(evt);
        }

        /// <summary>
        /// Records a "CCInstall" or "CCUninstall" event
        /// </summary>
        /// <param name="isInstall">True for a CCInstall event or False for a CCUninstall event</param>
        /// <remarks>The saved JSON will not have a JobID</remarks>
        public void RecordCCFeaturePack(bool isInstall)
        {
            var evt = new CAEvent();
            Populate(evt);
            evt.EventType = isInstall ? EventType.CCInstall : EventType.CCUninstall;

            evt.JobID = null;

            RecordEvent(evt);
        }

        /// <summary>
        /// Populates properties in the provided event object with values common to all event objects
        /// </summary>
        /// <param name="evt">The event object</param>
        public void Populate(CAEvent evt)
        {
            if (!_isConfigured || !_isEnabled)
                return;

            // When not configured or disabled this method returns early, leaving the event mostly
            // empty; RecordEvent then drops it anyway.
            evt.Schema = "1.0";
            // Stored in UTC; callers that pass their own timestamp afterwards replace this value.
            evt.Timestamp = DateTime.UtcNow;

            // The job ID may be null here; the suspend, resume, quick test and CC
            // install/uninstall events clear it anyway.
            var userInfo = _userInfoStore.GetUserInfo();

            evt.JobID = userInfo.JobID;
            evt.OperatorEmail = userInfo.OperatorEmailField.Value;

            var locInfo = _locationSvc.LastKnownLocation;
            if (locInfo != null)
            {
                evt.Latitude = locInfo.Latitude;
                evt.Longitude = locInfo.Longitude;
                evt.LocationAccuracy = locInfo.Accuracy;
                if (locInfo.Timestamp != null)
                    evt.LocationTimestamp = locInfo.Timestamp.Value.ToUniversalTime();
                // The type tells whether a live fix exists right now; the coordinates always come
                // from the last known location.
                if (_locationSvc.CurrentLocation != null)
                    evt.LocationType = EVTARA.FIT.FiberChek.Application.CustomerAnalytics.LocationType.Current;
                else
                    evt.LocationType = EVTARA.FIT.FiberChek.Application.CustomerAnalytics.LocationType.LastKnown;
            }
        }

        /// <summary>
        /// Records the specified event
        /// </summary>
        /// <param name="evt">Event to record</param>
        /// <remarks>The event will be JSON-serialized and saved to a uniquely named local file for later uploading to
        /// StrataSync</remarks>
        public void RecordEvent(CAEvent evt)
        {
            if (!_isConfigured || !_isEnabled)
                return;

            // A GUID name gives one file per event, so concurrent recordings never overwrite each
            // other.
            var filePath = Path.Combine(_storageDir, Guid.NewGuid().ToString("N") + ".json");
            var json = JsonConvert.SerializeObject(evt, Formatting.Indented);

            lock (_storageDirLock)
            {
                File.WriteAllText(filePath, json);
            }
        }

        /// <summary>
        /// System.Timers.Timer can fire on several thread-pool threads at once; the flag and lock
        /// let only one poll run at a time.
        /// </summary>
        private void pollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Only one poll routine at a time
            try
            {
                lock (_pollTimer)
                {
                    if (_inPollRoutine)
                        return;

                    _inPollRoutine = true;

                    // We always stop the timer when doing the poll routine, then only restart it if no error occurred
                    // This will prevent getting hammered by errors that occur quickly
                    _pollTimer.Stop();
                }

                // Do poll routine
                if (!_hasConnection)
                    PollForConnection();
                // Checked again and not in an else branch, so a connection found by
                // PollForConnection is used for uploading in the same tick.
                if (_hasConnection)
                    PollForFiles();

                lock (_pollTimer)
                {
                    _inPollRoutine = false;

                    // When the error limit has been reached the timer stays stopped, so later
                    // ticks never happen.
                    if (!_error)
                        _pollTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unhandled exception in CAManager poll timer!", ex);
                // After an unexpected exception _inPollRoutine stays true, so any later tick would
                // return at once even if the timer were restarted.
                _pollTimer.Stop();
            }
        }

        private void PollForConnection()
        {
            // On success this goes back to the upload interval; PrepareForUpload moved it to the
            // connection interval when the link was lost.
            _hasConnection = StrataSyncAPI.IsOK(StrataSyncAPI.ValidateServerConnection(StrataSyncConfig.CheckConnectionTimeout).StatusCode);

            if (_hasConnection)
                _pollTimer.Interval = _uploadPollInterval * 1000;
        }

        private void PollForFiles()
        {
            string[] uploadFiles;

            lock (_storageDirLock)
            {
                // Only a snapshot is taken under the lock; files recorded after this are picked up
                // on the next tick.
                uploadFiles = Directory.GetFiles(_storageDir, "*.json");
            }

            if (uploadFiles.Length == 0)
                return;

            if (!PrepareForUpload())
                return;

            foreach (var filePath in uploadFiles)
            {
                // Failed files remain on disk and are retried on a later poll; any failure counts
                // toward the error limit.
                if (UploadEvent(filePath))
                {
                    Logger.Debug("Successfully uploaded " + Path.GetFileName(filePath));

                    File.Delete(filePath);
                }
            }
        }

        private bool PrepareForUpload()
        {
            // Validate server connection
            _hasConnection = StrataSyncAPI.IsOK(StrataSyncAPI.ValidateServerConnection(StrataSyncConfig.CheckConnectionTimeout).StatusCode);

            if (!_hasConnection)
            {
                // While offline the timer polls at the connection interval instead of the upload
                // interval.
                _pollTimer.Interval = _connectionPollInterval * 1000;
                return false;
            }

            // Get/validate access token or do silent login to get a new one
            var doLogin = false;

            // A cached token is preferred; the store is read only when none is cached.
            if (_accessToken.IsNullOrEmpty())
                _accessToken = _accessTokenStore.GetAccessToken();

            if (_accessToken.IsNullOrEmpty())
            {
                doLogin = true;
                Logger.Debug("No access token in store");
            }
            else
            {
                Logger.Debug("Validating access token...");
                doLogin = !StrataSyncAPI.ValidateAccessToken(_accessToken);

                if (doLogin)
                {
                    _accessToken = null;
                    // The tech ID goes with the old token, so it is cleared to force a fresh
                    // lookup under the new login.
                    _techID = null;
                }

                Logger.Debug("Access token is {0}.", doLogin ? "invalid" : "valid");
            }

            if (doLogin)
            {
                Logger.Debug("Performing silent login...");

                _accessToken = StrataSyncAPI.SilentLogin(_userName, _password);
                // Failures are counted across calls; a success through this whole method resets
                // the count to zero.
                if (_accessToken == null)
                {
                    Logger.Error("Login failed");
                    _errorCount++;
                    if (_errorCount >= _ErrorMaxCount)
                        _error = true;
                    return false;
                }

                Logger.Debug("Login succeeded");
            }

            // Get tech ID
            if (_techID.IsNullOrEmpty())
            {
                var techResp = StrataSyncAPI.GetLoggedInUser(_accessToken);
                if (techResp.StatusCode.IsNotOK())
                {
                    LogFailedResponse(techResp, "Failed to get tech ID");
                    _errorCount++;
                    if (_errorCount >= _ErrorMaxCount)
                        _error = true;
                    return false;
                }

                _techID = techResp.SingleResult.TechId;

                Logger.Debug("Obtained techID: " + _techID);
            }
            
            // Add/get asset ID
            if (_assetID == 0)
            {
                AssetInfo newInfo = null;
                AssetResponse info = null;

                var resp = StrataSyncAPI.GetAsset(_accessToken, _assetUniqueID);
                info = resp.SingleResult;

                // A missing asset is added, using the tech ID obtained above, which is why the
                // tech ID step must come first.
                if (info == null)
                {
                    Logger.Debug("Asset {0} doesn't exist on server. Adding it now...", _assetUniqueID);

                    newInfo = new AssetInfo();
                    newInfo.AssetType = "FiberChek";
                    newInfo.UniqueId = _assetUniqueID;
                    newInfo.TechId = _techID;

                    resp = StrataSyncAPI.AddAsset(_accessToken, newInfo);

                    info = resp.SingleResult;
                    if (info != null)
                    {
                        _assetID = info.Id;

                        Logger.Debug("Asset {0} added to server. ID: {1}", _assetUniqueID, info.Id);
                    }
                    else
                    {
                        LogFailedResponse(resp, "Failed to add asset {0} to server", _assetUniqueID);
                        _errorCount++;
                        if (_errorCount >= _ErrorMaxCount)
                            _error = true;
                        return false;
                    }
                }

                // Also covers an asset that already existed; an asset in the holding bin is still
                // used for uploads.
                if (info != null)
                {
                    _assetID = info.Id;

                    if (info.InHoldingBin)
                        Logger.Debug("Asset {0} in Holding Bin. ID: {1}", _assetUniqueID, _assetID);
                }
            }

            // Reaching this point clears past failures, so only consecutive failures can stop
            // polling.
            _errorCount = 0;
            return true;
        }

        private bool UploadEvent(string filePath)
        {
            var metadata = new ArtifactMetadata();

            // Read as the base type, which is enough for the timestamp, email and event type used
            // in the metadata.
            CAEvent evt = null;
            try
            {
                evt = JsonConvert.DeserializeObject<CAEvent>(File.ReadAllText(filePath));
            }
            catch (JsonException ex)
            {
                Logger.Error("Unreadable event file " + Path.GetFileName(filePath), ex);
            }

            if (evt == null)
            {
                Logger.Error("Skipping event file " + Path.GetFileName(filePath));
                return false;
            }

            // The event timestamp is UTC and is sent as Unix time in the creation time field.
            metadata.CreationTime = evt.Timestamp.ToDateTimeOffset().ToUnixTime();
            metadata.Info = new JObject();
            metadata.Info["email"] = evt.OperatorEmail;
            metadata.Info["eventType"] = evt.EventType.ToString();

            // The GUID file name doubles as the artifact name and URI, so each upload has a
            // distinct name.
            metadata.Name = Path.GetFileName(filePath);
            metadata.FileUri = metadata.Name;
            metadata.TechId = _techID;
            metadata.MimeType = "application/json";
            metadata.FileType = _fileType;

            var resp = StrataSyncAPI.UploadSingleArtifact(_accessToken, _assetID, metadata, filePath);

            if (resp.StatusCode.IsNotOK())
            {
                LogFailedResponse(resp, "Failed to upload {0}", Path.GetFileName(filePath));
                _errorCount++;
                if (_errorCount >= _ErrorMaxCount)
                    _error = true;
            }

            return resp.StatusCode.IsOK();
        }

        private static void LogFailedResponse(SSRestResponse response, string msg, params object[] args)
        {
            msg = string.Format(msg, args) + ": " + ((int)response.StatusCode);

            if (!string.IsNullOrWhiteSpace(response.Content))
            {
                var resStr = response.Content;
                // Response bodies are cut to 500 characters so large server errors do not flood
                // the log.
                if (resStr.Length > 500)
                    resStr = resStr.Substring(0, 500);
                msg += "\r\n" + resStr;
            }

            Logger.Error(msg);
        }
    }
}
