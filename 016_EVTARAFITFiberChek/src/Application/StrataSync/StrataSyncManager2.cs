/*
 * Uploads test files from the device folders under the reporting folder to a remote server, and
 * manages the login and access token that the uploads need. SyncAll and SyncDevice follow one
 * path: check that the server is reachable, check the login, list the files written since each
 * device's last successful sync, add or update the device's asset on the server, then upload the
 * files oldest first. At each step the callback can set Cancel, which sends the run to a Cancelled
 * label. Every outcome meets at a Done label that fills the optional ustatsData dictionary. The
 * fields _accessToken, _lastLoginCheck and _loggedInUser are shared across calls, so login state
 * carries from one sync run to the next.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using System.IO;
using System.Linq;
using EVTARA.FIT.Zalronex;
using System.Net;
using Newtonsoft.Json.Linq;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Archive;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// One instance holds one in-memory access token and one cached user. Both sync methods read
    /// them through GetNeedsLoginFast and GetLoggedInUser, so their results depend on earlier calls
    /// to GetNeedsLogin, PerformLogin and Logout.
    /// </summary>
    public class StrataSyncManager2 : IStrataSyncManager2
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(StrataSyncManager2));

        private IAccessTokenStore _accessTokenStore;
        private IStrataSyncLoginView _loginView;
        private FIT.FiberChek.Database.IUserInfoStore _userInfoStore;
        /// <summary>
        /// Set by GetNeedsLogin, and by PerformLogin when the server answered. It starts at
        /// DateTime.MinValue, so the first GetNeedsLoginFast call always validates the token
        /// against the server.
        /// </summary>
        private DateTime _lastLoginCheck;
        private NEW.Settings.IReporting _reportingSettings;
        /// <summary>
        /// Root-scope event that SyncAll raises once per run, before it enumerates devices;
        /// SyncDevice never raises it.
        /// </summary>
        private IRaisableEvent _prepareFilesEvent;

        /// <summary>
        /// Null or empty means logged out. This is the in-memory copy of the stored token, reloaded
        /// by GetNeedsLogin and replaced by PerformLogin.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Fetched on the first successful GetLoggedInUser call and reused after that; only Logout
        /// sets it back to null.
        /// </summary>
        private IStrataSyncUser _loggedInUser;

        public StrataSyncManager2(
            IAccessTokenStore accessTokenStore,
            IStrataSyncLoginView loginView,
            FIT.FiberChek.Database.IUserInfoStore userInfoStore,
            NEW.Settings.IReporting reportingSettings,
            IEventScope eventScope,
            NEW.Settings.IStrataSync ssSettings)
        {
            // The client talks to the server saved in the StrataSync settings, as the setup page
            // left it.
            StrataSyncConfig.BaseUrl = ssSettings.BaseUrl;
            // The base URL is written to a static setting, so it is shared by every instance, and
            // each new manager points all of them at its own settings.
            StrataSyncAPI.Configure();
            _accessTokenStore = accessTokenStore;
            _loginView = loginView;
            _userInfoStore = userInfoStore;
            _reportingSettings = reportingSettings;
            // The event handle is looked up once here and reused on every SyncAll call.
            _prepareFilesEvent = eventScope.Root.GetRaisableEvent(EventIDs.Application.StrataSyncPrepareFiles);
        }

        /// <summary>
        /// Returns true only when the validation request, bounded by the configured connection
        /// timeout, comes back with a status that IsOK accepts.
        /// </summary>
        public bool CanReachServer()
        {
            SSRestResponse response = StrataSyncAPI.ValidateServerConnection(StrataSyncConfig.CheckConnectionTimeout);
            return StrataSyncAPI.IsOK(response.StatusCode);
        }

        /// <summary>
        /// Reloads the token from the store on every call. An empty token returns true without any
        /// network call. Otherwise the server decides, and a rejected token is dropped from memory
        /// but left in the store. The time of the check is recorded either way, and
        /// GetNeedsLoginFast relies on that time.
        /// </summary>
        public bool GetNeedsLogin()
        {
            bool needsLogin = false;
            _accessToken = _accessTokenStore.GetAccessToken();
            if (MiscUtils.IsNullOrEmpty(_accessToken))
            {
                needsLogin = true;
                Logger.Debug("No access token in store");
            }
            else
            {
                Logger.Debug("Validating access token...");
                needsLogin = !StrataSyncAPI.ValidateAccessToken(_accessToken);
                if (needsLogin) _accessToken = null;
                Logger.Debug("Access token is {0}.", needsLogin ? "invalid" : "valid");
            }
            _lastLoginCheck = DateTime.Now;
            return needsLogin;
        }

        public LoginResult PerformLogin()
        {
            Logger.Debug("Performing login...");
            // The login view handles credentials and returns the token together with a
            // network-error flag.
            LoginResult result = _loginView.DoLogin();
            if (MiscUtils.IsNullOrEmpty(result.AccessToken) &&
                !result.NetworkError &&
                !CanReachServer())
            {
                // An empty token with no network error may only mean the user cancelled. The
                // reachability probe tells that apart from an unreachable server, and an
                // unreachable server is reported as a network error with no token.
                result = new LoginResult(null, true);
            }
            // On a network error the stored token and the last-check time are left as they were,
            // so an earlier login stays usable.
            if (result.NetworkError)
            {
                Logger.Debug("Login failed. Server unreachable.");
            }
            else
            {
                _accessToken = result.AccessToken;
                // The token is stored even when it is empty, so a cancelled or rejected login
                // clears any previously stored token.
                _accessTokenStore.PutAccessToken(_accessToken);
                if (MiscUtils.IsNullOrEmpty(_accessToken))
                {
                    Logger.Debug("Login failed. User cancelled or invalid credentials.");
                }
                else
                {
                    Logger.Debug("Login successful.");
                }
                _lastLoginCheck = DateTime.Now;
            }
            return result;
        }

        /// <summary>
        /// Returns null when a login is needed or the user request fails. The first successful
        /// fetch is cached, and it also writes the operator name (first name, a space, last name)
        /// and the tech ID into the stored user info.
        /// </summary>
        public IStrataSyncUser GetLoggedInUser()
        {
            if (GetNeedsLoginFast()) return null;
            if (_loggedInUser == null)
            {
                var response = StrataSyncAPI.GetLoggedInUser(_accessToken);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    LogFailedResponse(response);
                    return null;
                }
                _loggedInUser = response.SingleResult;

                var userInfo = _userInfoStore.GetUserInfo();
                userInfo.Operator = $"{_loggedInUser.FirstName} {_loggedInUser.LastName}";
                userInfo.OperatorID = _loggedInUser.TechId;
                _userInfoStore.PutUserInfo(userInfo);
            }
            return _loggedInUser;
        }

        /// <summary>
        /// When the fast check already shows no login, nothing is sent and the method returns true.
        /// A server failure returns false and keeps the cached user and the stored token. On
        /// success both are cleared.
        /// </summary>
        public bool Logout()
        {
            if (GetNeedsLoginFast())
            {
                _loggedInUser = null;
                return true;
            }

            var response = StrataSyncAPI.LogoutUser(_accessToken);
            if (StrataSyncAPI.IsNotOK(response.StatusCode))
            {
                LogFailedResponse(response);
                return false;
            }

            _loggedInUser = null;
            _accessTokenStore.PutAccessToken(null);

            return true;
        }

        /// <summary>
        /// Syncs every device found under the reporting folder. Device records reach ustatsData
        /// only if the run gets as far as the upload loop. When ustatsData is null, a local
        /// dictionary is filled instead, and nothing is reported back to the caller.
        /// </summary>
        public SyncResult2 SyncAll(Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null)
        {
            var result = SyncResult2.Unknown;
            // Gets one map per device that reaches the upload loop; it is encoded into ustatsData
            // at Done.
            var devData = new SST.PropertyList();
            if (ustatsData == null) ustatsData = new Dictionary<string, string>();

            try
            {
                // Reachability is checked before login, so an offline run returns Error_NoInternet
                // even when the user is also logged out.
                if (!CanReachServer())
                {
                    result = SyncResult2.Error_NoInternet;
                }
                else if (GetNeedsLoginFast())
                {
                    result = SyncResult2.NeedsLogin;
                }
                else
                {
                    Logger.Debug("Begining Sync All...");

                    bool isCancelled = false;

                    // The status overload returns the Cancel flag the callback set. These
                    // Initializing notices are the points where the user can stop the run before
                    // any upload.
                    isCancelled = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                    if (isCancelled) goto Cancelled;

                    // Kick off the generation of report files that don't already exist.
                    _prepareFilesEvent.RaiseEvent();

                    Logger.Debug("Enumerating syncable devices...");
                    var devices = GetSyncableDevices(_reportingSettings.Folder);
                    isCancelled = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                    if (isCancelled) goto Cancelled;

                    var syncDataList = new List<SyncData>();
                    int totalUploadCount = 0;
                    // Each device's files are listed up front so the total is known before any
                    // upload. For example, devices with 3 and 0 files give a total of 3.
                    foreach (var device in devices)
                    {
                        var filesToSync = GetFilesToSync(device);
                        syncDataList.Add(new SyncData { Device = device, FilesToSync = filesToSync });
                        totalUploadCount += filesToSync.Count;
                        isCancelled = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                        if (isCancelled) goto Cancelled;
                    }
                    Logger.Debug("Found {0} files to sync", totalUploadCount);

                    Logger.Debug("Adding or updating assets...");
                    // The tech ID is read once and used for every asset and upload in this run.
                    string techID = GetLoggedInUser().TechId;

                    foreach (var data in syncDataList)
                    {
                        // Devices with nothing to upload skip the asset call, so their Asset stays
                        // null.
                        if (data.FilesToSync.Count == 0) continue;

                        var addOrUpdateAssetResponse = AddOrUpdateAsset(data.Device, techID);
                        if (StrataSyncAPI.IsNotOK(addOrUpdateAssetResponse.StatusCode))
                        {
                            // A response that completed at the transport level but has a failing
                            // status counts as a server error. Any other outcome means the
                            // connection was lost, and that result also keeps accountID out of
                            // ustatsData.
                            result = addOrUpdateAssetResponse.ResponseStatus == RestSharp.ResponseStatus.Completed
                                ? SyncResult2.Error_ServerError
                                : SyncResult2.Error_LostConnection;
                            NotifyStatusUpdated(callbacks, result);
                            goto Done;
                        }

                        data.Asset = addOrUpdateAssetResponse.SingleResult;
                        // A device in the holding bin ends the whole run as a success, and no
                        // device is uploaded. The callback gets a new device object built only
                        // from the asset's model and serial number.
                        if (data.Asset.InHoldingBin)
                        {
                            result = SyncResult2.Success_InHoldingBin;
                            IStrataSyncDevice holdbinDevice = new StrataSyncDevice();
                            holdbinDevice.Model = data.Asset.Model;
                            holdbinDevice.SerialNo = data.Asset.SerialNo;
                            NotifyStatusUpdated(callbacks, new SyncEventArgs(SyncResult2.Success_InHoldingBin, holdbinDevice));
                            goto Done;
                        }
                        isCancelled = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                        if (isCancelled) goto Cancelled;
                    }

                    Logger.Debug("Starting file uploads...");
                    // This notice carries the total upload count so the callback can show
                    // progress.
                    isCancelled = NotifyStatusUpdated(callbacks, new SyncEventArgs(SyncStatus2.UploadingFiles, null, null, totalUploadCount));
                    if (isCancelled) goto Cancelled;
                    int currentUploadCount = 0;
                    foreach (var data in syncDataList)
                    {
                        // The map is added before the upload, so it is reported even when this
                        // device's upload fails or is cancelled. lastSync holds the value from
                        // before this upload, or "never" when it was never set.
                        var devDataPm = devData.AddNewPropertyMap();
                        devDataPm.SetString("uid", data.Device.UniqueID);
                        devDataPm.SetInt("upCount", data.FilesToSync.Count);
                        var lastSync = data.Device.LastSuccessfulSync;
                        if (lastSync.DateTime == DateTime.MinValue)
                        {
                            devDataPm.SetString("lastSync", "never");
                        }
                        else
                        {
                            devDataPm.SetString("lastSync", lastSync.ToISO8601String());
                        }
                        bool syncDirChanged = data.Device.SyncDirPath != data.Device.BaseDirPath;
                        devDataPm.SetBool("customSyncDir", syncDirChanged);

                        // currentUploadCount is passed by ref so progress runs across devices. For
                        // example, after a first device with 3 files, the second device's first
                        // file reports 3.
                        var uploadFilesResponse = UploadFiles(callbacks, data, techID, totalUploadCount, ref currentUploadCount, out isCancelled);
                        if (StrataSyncAPI.IsNotOK(uploadFilesResponse.StatusCode))
                        {
                            result = uploadFilesResponse.ResponseStatus == RestSharp.ResponseStatus.Completed
                                ? SyncResult2.Error_ServerError
                                : SyncResult2.Error_LostConnection;
                            NotifyStatusUpdated(callbacks, result);
                            goto Done;
                        }
                        // A failed upload is handled first, so a response error wins over
                        // cancellation.
                        if (isCancelled) goto Cancelled;
                    }

                    result = SyncResult2.Success;
                    Logger.Debug("Finished Sync All");
                    NotifyStatusUpdated(callbacks, SyncResult2.Success);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a parse failure inside GetMetadata, ends the run as
                // Error_Other.
                Logger.Error("Unexpected error syncing all!", e);
                result = SyncResult2.Error_Other;
                NotifyStatusUpdated(callbacks, SyncResult2.Error_Other);
            }
            // The jump skips the Cancelled label, so only the explicit cancel jumps reach Cancel.
            goto Done;

            // Cancel sends the UserCancelled notice and supplies the result.
            Cancelled:
            result = Cancel(callbacks);
            // Every path ends here. The "result" key is set with the indexer, so an existing entry
            // is overwritten, while "accountID" and "devData" are added with Add.
            Done:
            ustatsData["result"] = result.ToString();
            // accountID is only sought when the server was reached and a login was present.
            // GetLoggedInUser may make a network request here if no user is cached yet.
            if (result != SyncResult2.NeedsLogin &&
                result != SyncResult2.Error_NoInternet &&
                result != SyncResult2.Error_LostConnection)
            {
                var user = GetLoggedInUser();
                if (user != null) ustatsData.Add("accountID", user.AccountId);
            }
            // The device list is stored as Base64 of its UTF-8 JSON text.
            if (devData.Count > 0)
            {
                var devDataString = devData.ToJSONString();
                ustatsData.Add("devData", Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(devDataString)));
            }
            return result;
        }

        /// <summary>
        /// Syncs one given device along the same path as SyncAll, but it neither raises the
        /// prepare-files event nor scans the reporting folder. Its ustatsData record is filled
        /// before the reachability check, so it is reported on every result.
        /// </summary>
        public SyncResult2 SyncDevice(IStrataSyncDevice device, Action<SyncEventArgs> callbacks, IDictionary<string, string> ustatsData = null)
        {
            var result = SyncResult2.Unknown;
            var devData = new SST.PropertyMap();
            if (ustatsData == null) ustatsData = new Dictionary<string, string>();

            try
            {
                // These fields do not depend on the server, so they are recorded before any
                // network check.
                devData.SetString("uid", device.UniqueID);
                var lastSync = device.LastSuccessfulSync;
                if (lastSync.DateTime == DateTime.MinValue)
                {
                    devData.SetString("lastSync", "never");
                }
                else
                {
                    devData.SetString("lastSync", lastSync.ToISO8601String());
                }
                bool syncDirChanged = device.SyncDirPath != device.BaseDirPath;
                devData.SetBool("customSyncDir", syncDirChanged);
                if (!CanReachServer())
                {
                    result = SyncResult2.Error_NoInternet;
                }
                else if (GetNeedsLoginFast())
                {
                    result = SyncResult2.NeedsLogin;
                }
                else
                {
                    Logger.Debug("Begining Sync Device...");

                    bool isCancelled = false;

                    isCancelled = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                    if (isCancelled) goto Cancelled;

                    int totalUploadCount = 0;
                    var filesToSync = GetFilesToSync(device);
                    var data = new SyncData { Device = device, FilesToSync = filesToSync };
                    totalUploadCount += filesToSync.Count;
                    // upCount is set only once the server and login checks pass.
                    devData.SetInt("upCount", totalUploadCount);
                    isCancelled = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                    if (isCancelled) goto Cancelled;
                    Logger.Debug("Found {0} files to sync", totalUploadCount);

                    Logger.Debug("Adding or updating asset...");
                    string techID = GetLoggedInUser().TechId;

                    // With no files the asset call is skipped and Asset stays null. UploadFiles
                    // then has no file that would use it.
                    if (data.FilesToSync.Count > 0)
                    {
                        var addOrUpdateAssetResponse = AddOrUpdateAsset(data.Device, techID);
                        if (StrataSyncAPI.IsNotOK(addOrUpdateAssetResponse.StatusCode))
                        {
                            result = addOrUpdateAssetResponse.ResponseStatus == RestSharp.ResponseStatus.Completed
                                ? SyncResult2.Error_ServerError
                                : SyncResult2.Error_LostConnection;
                            NotifyStatusUpdated(callbacks, result);
                            goto Done;
                        }

                        data.Asset = addOrUpdateAssetResponse.SingleResult;
                        if (data.Asset.InHoldingBin)
                        {
                            result = SyncResult2.Success_InHoldingBin;
                            // Unlike SyncAll, this holding-bin notice carries the given device
                            // itself.
                            NotifyStatusUpdated(callbacks, new SyncEventArgs(SyncResult2.Success_InHoldingBin, data.Device));
                            goto Done;
                        }
                        isCancelled = NotifyStatusUpdated(callbacks, SyncStatus2.Initializing);
                        if (isCancelled) goto Cancelled;
                    }

                    Logger.Debug("Starting file uploads...");
                    isCancelled = NotifyStatusUpdated(callbacks, new SyncEventArgs(SyncStatus2.UploadingFiles, null, null, totalUploadCount));
                    if (isCancelled) goto Cancelled;
                    // A single device always starts its progress count at zero.
                    int currentUploadCount = 0;

                    var uploadFilesResponse = UploadFiles(callbacks, data, techID, totalUploadCount, ref currentUploadCount, out isCancelled);
                    if (StrataSyncAPI.IsNotOK(uploadFilesResponse.StatusCode))
                    {
                        result = uploadFilesResponse.ResponseStatus == RestSharp.ResponseStatus.Completed
                            ? SyncResult2.Error_ServerError
                            : SyncResult2.Error_LostConnection;
                        NotifyStatusUpdated(callbacks, result);
                        goto Done;
                    }

                    // As in SyncAll, an upload error is checked before cancellation.
                    if (isCancelled) goto Cancelled;

                    Logger.Debug("Finished Sync All");
                    result = SyncResult2.Success;
                    NotifyStatusUpdated(callbacks, SyncResult2.Success);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Unexpected error syncing device {device.UniqueID}!", e);
                result = SyncResult2.Error_Other;
                NotifyStatusUpdated(callbacks, SyncResult2.Error_Other);
            }
            goto Done;

            Cancelled:
            result = Cancel(callbacks);
            Done:

            ustatsData["result"] = result.ToString();
            if (result != SyncResult2.NeedsLogin &&
                result != SyncResult2.Error_NoInternet &&
                result != SyncResult2.Error_LostConnection)
            {
                var user = GetLoggedInUser();
                if (user != null) ustatsData.Add("accountID", user.AccountId);
            }
            if (devData.PropertyCount > 0)
            {
                var devDataString = devData.ToJSONString();
                ustatsData.Add("devData", Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(devDataString)));
            }

            return result;
        }

        /// <summary>
        /// Scans the reporting folder again on every call, so each result reflects what is on disk
        /// at that moment.
        /// </summary>
        public IEnumerable<IStrataSyncDevice> GetSyncableDevices()
        {
            return GetSyncableDevices(_reportingSettings.Folder);
        }

        /// <summary>
        /// Within 5 minutes of the last check, only the in-memory token is tested; after that a
        /// full GetNeedsLogin runs, which calls the server. For example, a call 4 minutes after a
        /// check makes no request, while one at 5 minutes does.
        /// </summary>
        private bool GetNeedsLoginFast()
        {
            bool needsLogin = false;
            if ((DateTime.Now - _lastLoginCheck).TotalMinutes >= 5)
            {
                needsLogin = GetNeedsLogin();
            }
            else
            {
                needsLogin = MiscUtils.IsNullOrEmpty(_accessToken);
            }
            return needsLogin;
        }

        /// <summary>
        /// Shared by both sync methods' Cancelled labels: it sends the UserCancelled notice and
        /// returns that value as the result.
        /// </summary>
        private SyncResult2 Cancel(Action<SyncEventArgs> callbacks)
        {
            Logger.Debug("User cancelled.");
            NotifyStatusUpdated(callbacks, SyncResult2.UserCancelled);
            return SyncResult2.UserCancelled;
        }

        /// <summary>
        /// Sends a plain status notice and returns whatever Cancel the callback set. With no
        /// callback, the flag is returned as the arguments were built.
        /// </summary>
        private bool NotifyStatusUpdated(Action<SyncEventArgs> callbacks, SyncStatus2 status)
        {
            var args = new SyncEventArgs(status);
            if (callbacks != null) callbacks.Invoke(args);
            return args.Cancel;
        }

        /// <summary>
        /// Final results cannot be cancelled, so this overload returns nothing.
        /// </summary>
        private void NotifyStatusUpdated(Action<SyncEventArgs> callbacks, SyncResult2 result)
        {
            if (callbacks != null) callbacks.Invoke(new SyncEventArgs(result));
        }

        /// <summary>
        /// Used for notices that carry a device, a file name or counts, and returns the callback's
        /// Cancel flag.
        /// </summary>
        private bool NotifyStatusUpdated(Action<SyncEventArgs> callbacks, SyncEventArgs args)
        {
            if (callbacks != null) callbacks.Invoke(args);
            return args.Cancel;
        }

        /// <summary>
        /// Returns an empty list when the folder is missing. A subfolder counts as a device only if
        /// its name splits into exactly two parts at '_' and it holds StrataSync/DeviceInfo.json,
        /// which is read into the device.
        /// </summary>
        private static IList<IStrataSyncDevice> GetSyncableDevices(string archivesFolder)
        {
            var deviceFiles = new List<IStrataSyncDevice>();
            if (Directory.Exists(archivesFolder))
            {
                foreach (var dirPath in Directory.EnumerateDirectories(archivesFolder))
                {
                    DirectoryInfo dir = new DirectoryInfo(dirPath);
                    // For example, "ABC_123" passes, while "ABC" and "A_B_C" are skipped.
                    if (dir.Name.Split('_').Length != 2)
                    {
                        continue;
                    }
                    var deviceFile = Path.Combine(dirPath, "StrataSync", "DeviceInfo.json");
                    if (File.Exists(deviceFile))
                    {
                        var device = new StrataSyncDevice();
                        device.readFromFile(deviceFile);
                        deviceFiles.Add(device);
                    }
                }
            }
            return deviceFiles;
        }

        /// <summary>
        /// Lists files anywhere under the device's sync folder that were written after its last
        /// successful sync. A missing folder yields an empty list.
        /// </summary>
        private static IList<FileInfo> GetFilesToSync(IStrataSyncDevice device)
        {
            var filesToSync = new List<FileInfo>();

            // Converted to UTC so it can be compared with LastWriteTimeUtc. A never-synced device
            // has MinValue here, so every file counts as newer.
            var lastSuccessfulSyncTimestamp = device.LastSuccessfulSync.ToUniversalTime().DateTime;
            Logger.Debug("Asset {0} last successful sync: {1}",
                device.UniqueID, lastSuccessfulSyncTimestamp);

            Logger.Debug("Enumerating files to sync for asset {0} in folder \"{1}\"...",
                device.UniqueID, device.SyncDirPath);
            var syncFolder = new DirectoryInfo(device.SyncDirPath);
            if (syncFolder.Exists)
            {
                var files = syncFolder.EnumerateFiles("*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    // The && checks run in order, so the file is parsed only after the cheap
                    // checks pass. Only extensions with a parser can yield a FileType, so no other
                    // file is ever selected. Files directly inside a folder named StrataSync are
                    // skipped.
                    if (file.LastWriteTimeUtc > lastSuccessfulSyncTimestamp &&
                        file.Directory.Name != "StrataSync" &&
                        !file.Name.StartsWith(".") &&
                        GetParsedMetadata(file.FullName).CanGetString("FileType"))
                    {
                        filesToSync.Add(file);
                    }
                }
            }
            else
            {
                Logger.Debug("Folder does not exist.");
            }
            Logger.Debug("...found {0} files.", filesToSync.Count);

            return filesToSync;
        }

        /// <summary>
        /// Looks up the asset by the device's unique ID and adds it if the lookup returns nothing.
        /// An asset that exists and is not in the holding bin is then updated. The last response is
        /// returned, and callers take the asset from its SingleResult, so after an update that is
        /// the update's result.
        /// </summary>
        private SSRestResponse<AssetResponse> AddOrUpdateAsset(IStrataSyncDevice device, string techID)
        {
            AssetInfo assetInfo = null;
            AssetResponse assetResponse = null;

            var resp = StrataSyncAPI.GetAsset(_accessToken, device.UniqueID);
            assetResponse = resp.SingleResult;

            // if asset doesn't exist on server, add new asset
            if (assetResponse == null)
            {
                Logger.Debug("Asset {0} doesn't exist on server. Adding it now...", device.UniqueID);
                assetInfo = new AssetInfo();
                assetInfo.AssetType = "FiberChek";
                assetInfo.FirmwareVersion = device.FirmwareVersion.ToString();
                assetInfo.Model = device.Model;
                assetInfo.SerialNo = device.SerialNo;
                assetInfo.UniqueId = device.UniqueID;
                assetInfo.TechId = techID;
                resp = StrataSyncAPI.AddAsset(_accessToken, assetInfo);
                assetResponse = resp.SingleResult;
                if (assetResponse != null)
                {
                    Logger.Debug("Asset {0} added to server. ID: {1}", device.UniqueID, resp.SingleResult.Id);
                }
                else
                {
                    Logger.Error("Failed to add asset {0} to server.", device.UniqueID);
                    LogFailedResponse(resp);
                }
            }

            if (assetResponse != null)
            {
                if (assetResponse.InHoldingBin)
                {
                    Logger.Debug("Asset {0} in Holding Bin. ID: {1}", device.UniqueID, resp.SingleResult.Id);
                }
                else
                {
                    // update asset
                    Logger.Debug("Updating asset {0}", device.UniqueID);
                    // The update sends the server's own asset data back, converted with
                    // ToAssetInfo, rather than the device's local fields.
                    assetInfo = assetResponse.ToAssetInfo();
                    resp = StrataSyncAPI.UpdateAsset(_accessToken, assetInfo, assetResponse.Id);
                    if (resp.StatusCode != HttpStatusCode.OK)
                    {
                        Logger.Error("Failed to update asset {0} on server.", device.UniqueID);
                        LogFailedResponse(resp);
                    }
                }
            }

            return resp;
        }

        /// <summary>
        /// The response starts as a completed OK, so a device with no files counts as a success.
        /// Files go up oldest first, and after each upload LastSuccessfulSync moves to that file's
        /// write time. A failure therefore saves progress, and the next run resumes after the last
        /// uploaded file. A cancel keeps the timestamp of the last uploaded file.
        /// </summary>
        private SSRestResponse UploadFiles(
            Action<SyncEventArgs> callbacks,
            SyncData syncData,
            string techID,
            int totalUploadCount,
            ref int currentUploadCount,
            out bool cancel)
        {
            cancel = false;
            SSRestResponse response = new SSRestResponse { ResponseStatus = RestSharp.ResponseStatus.Completed, StatusCode = HttpStatusCode.OK };

            var device = syncData.Device;
            var asset = syncData.Asset;
            var filesToSync = syncData.FilesToSync;
            // The order matters for resuming: if a newer file went first, advancing the timestamp
            // to it would make the next run skip older files that were never uploaded.
            filesToSync = filesToSync.OrderBy(f => f.LastWriteTimeUtc).ToList();
            for (int i = 0; i < filesToSync.Count; i++)
            {
                var file = filesToSync[i];

                Logger.Debug("Uploading file \"{0}\"...", file.FullName);
                // The notice reports the count before this file. For example, the third file of
                // the run reports 2. A cancel here stops the loop before this file is sent.
                cancel = NotifyStatusUpdated(callbacks, new SyncEventArgs(SyncStatus2.UploadingFiles, device, file.Name, totalUploadCount, currentUploadCount));
                if (cancel) break;

                var metaData = GetMetadata(file, techID);

                if (device.UniqueID.StartsWith("FCP_") || device.UniqueID.StartsWith("FCM_"))
                {
                    // FC300 and FC1500 devices generally always overwrite existing files on the server,
                    // regardless of artifact type (ie. JPEGs, PNGs, inspection reports, OPM results, etc.)
                    metaData.Overwrite = true;
                }

                response = StrataSyncAPI.UploadSingleArtifact(_accessToken, asset.Id, metaData, file.FullName);

                if (StrataSyncAPI.IsNotOK(response.StatusCode))
                {
                    Logger.Error("Failed to upload file \"{0}\" for asset {1}", file.FullName, device.UniqueID);
                    LogFailedResponse(response);
                    // Progress is saved before returning, because the write at the end of the
                    // method is not reached on this path.
                    device.writeToFile();
                    return response;
                }

                // update the device's lastSuccessfulSync time to the file's write time
                device.LastSuccessfulSync = file.LastWriteTime.ToDateTimeOffset();
                currentUploadCount++;
            }

            if (!cancel)
            {
                // update the device's lastSuccessfulSync time to the current time on a full sync
                Logger.Debug("Sync finished for asset {0}", device.UniqueID);
                device.LastSuccessfulSync = DateTimeOffset.Now;
            }

            // update the device's lastSuccessfulSync file.
            // this is done at the end to minimize the number of times this file is written to disk
            if (filesToSync.Count > 0) device.writeToFile();

            return response;
        }

        private static void LogFailedResponse(SSRestResponse response)
        {
        }

        /// <summary>
        /// Builds the upload metadata from the file itself and from its parsed properties. The
        /// creation time defaults to the file's creation time and is replaced by a usable Timestamp
        /// property. A blank OperatorID falls back to the logged-in user's tech ID.
        /// </summary>
        private ArtifactMetadata GetMetadata(FileInfo fileInfo, string techID)
        {
            var meta = new ArtifactMetadata();
            meta.Name = fileInfo.Name;

            string fileUri = fileInfo.FullName;
            // The root prefix is matched case-insensitively and removed. For example, a root of
            // "/data" and a file "/Data/x/a.pdf" give "/x/a.pdf".
            if (!MiscUtils.IsNullOrEmpty(StrataSyncConfig.FileSystemRootDir) &&
                fileUri.ToLowerInvariant().StartsWith(StrataSyncConfig.FileSystemRootDir.ToLowerInvariant()))
            {
                fileUri = fileUri.Substring(StrataSyncConfig.FileSystemRootDir.Length);
            }
            meta.FileUri = fileUri;

            meta.CreationTime = fileInfo.CreationTime.ToDateTimeOffset().ToUnixTime();

            var pm = GetParsedMetadata(fileInfo.FullName);

            // A string Timestamp is read either as a Unix-time string or with
            // DateTimeOffset.Parse, which throws on text it cannot read. A blank string keeps the
            // file's creation time.
            if (pm.GetPropertyType("Timestamp") == SST.SSTType.String)
            {
                var timestampStr = pm.GetString("Timestamp");
                if (!MiscUtils.IsNullOrWhiteSpace(timestampStr))
                {
                    var timestamp = MiscUtils.IsUnixTimeString(timestampStr) ?
                        MiscUtils.FromUnixTimeString(timestampStr) :
                        DateTimeOffset.Parse(timestampStr);
                    meta.CreationTime = timestamp.ToUnixTime();
                }
            }
            else
            {
                // Otherwise the property is read as a date, and a value on the MinValue date is
                // treated as unset.
                var timestamp = pm.GetDate("Timestamp");
                if (timestamp.Date != DateTimeOffset.MinValue.Date)
                {
                    meta.CreationTime = timestamp.ToUnixTime();
                }
            }

            meta.FileType = pm.GetString("FileType");
            meta.MimeType = GetMimeType(fileInfo.FullName);
            meta.Result = pm.GetString("OverallResult");
            meta.TechId = pm.GetString("OperatorID");
            if (MiscUtils.IsNullOrWhiteSpace(meta.TechId)) meta.TechId = techID;

            var gpsLoc = pm.GetString("GPSLocation");
            if (gpsLoc != null)
            {
                var splitLoc = gpsLoc.Split(',');
                // An "NA" latitude or a value with no comma is skipped. Coordinates are stored in
                // millionths of a degree. For example, "45.5,-73.6" becomes 45500000 and
                // -73600000. Parsing is invariant, as the location is written, and throws on text
                // that is not a number.
                if (!MiscUtils.EqualsIgnoreCase(splitLoc[0], "NA") && splitLoc.Length >= 2)
                {
                    var lat = double.Parse(splitLoc[0], System.Globalization.CultureInfo.InvariantCulture) * 1e6;
                    meta.Latitude = Convert.ToInt64(lat);
                    var lon = double.Parse(splitLoc[1], System.Globalization.CultureInfo.InvariantCulture) * 1e6;
                    meta.Longitude = Convert.ToInt64(lon);
                }
            }

            meta.Location = pm.GetString("Location");

            // Only non-blank properties are copied, each under the short key the server receives.
            var infoObject = new JObject();
            string propVal = null;

            propVal = pm.GetString("ResultDetails");
            if (!MiscUtils.IsNullOrWhiteSpace(propVal)) infoObject["details"] = propVal;

            propVal = pm.GetString("Customer");
            if (!MiscUtils.IsNullOrWhiteSpace(propVal)) infoObject["cust"] = propVal;

            propVal = pm.GetString("CompanyName");
            if (!MiscUtils.IsNullOrWhiteSpace(propVal)) infoObject["co"] = propVal;

            propVal = pm.GetString("ProjectName");
            if (!MiscUtils.IsNullOrWhiteSpace(propVal)) infoObject["proj"] = propVal;

            propVal = pm.GetString("JobID");
            if (!MiscUtils.IsNullOrWhiteSpace(propVal)) infoObject["wo"] = propVal;

            propVal = pm.GetString("JobStatus");
            if (!MiscUtils.IsNullOrWhiteSpace(propVal)) infoObject["jobStatus"] = propVal;

            // Info is left unset when none of the properties had a value.
            if (infoObject.Count > 0) meta.Info = infoObject;

            return meta;
        }

        /// <summary>
        /// Picks a parser from the lowercased extension. Any other extension returns an empty map,
        /// which has no FileType, so GetFilesToSync never selects such files.
        /// </summary>
        private static SST.IPropertyMap GetParsedMetadata(string filePath)
        {
            SST.IPropertyMap retVal = new SST.PropertyMap();
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".html":
                case ".pdf":
                    retVal = new InspectionReportParser().parse(filePath);
                    break;
                case ".opm":
                case ".csv":
                    retVal = new OPMReportParser().parse(filePath);
                    break;
                case ".png":
                    retVal = new PngParser().parse(filePath);
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Maps the lowercased extension to a MIME type, with application/octet-stream for anything
        /// not listed.
        /// </summary>
        private static string GetMimeType(string filePath)
        {
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".txt":
                    return "text/plain";
                case ".html":
                    return "text/html";
                case ".pdf":
                    return "application/pdf";
                case ".json":
                    return "application/json";
                case ".png":
                    return "image/png";
                case ".csv":
                    return "text/csv";
                case ".xml":
                    return "text/xml";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Pairs a device with its files. Asset is set only after AddOrUpdateAsset succeeds for a
        /// device that has files.
        /// </summary>
        private class SyncData
        {
            public AssetResponse Asset { get; set; }
            public IStrataSyncDevice Device { get; set; }
            public IList<FileInfo> FilesToSync { get; set; }
        }
    }
}
