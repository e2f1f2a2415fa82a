/*
 * Runs one StrataSync session for a device through a native sync library and mirrors the server's
 * file, folder and option commands onto the device's base directory. Run prepares the working
 * folders and the operator and attribute XML, then calls tscInit, which registers the managed
 * callbacks. Sync then calls tscSync, and tscDestroy always follows once initialisation has been
 * attempted. While tscSync runs, the callbacks read and update shared per-run fields: the send
 * list, the send-all flag, the option list and counters, and the last mapped status. Run reads
 * these fields afterwards to decide the final result and what to persist.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.FiberChek.Database;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.SST;
    using Microsoft.Practices.Unity;
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// Holds per-run state in instance fields that Sync resets and the callbacks fill in, so one
    /// instance should drive one sync at a time.
    /// </summary>
    public class StrataSyncClient : IStrataSyncClient
    {
        /// <summary>
        /// Matches a line that starts with the opening tag of the embedded JSON script block.
        /// GetMetadata cuts that match off to reach the JSON that follows it.
        /// </summary>
        private static readonly Regex JSONDataRegex = new Regex("^\\s*<script\\s+type=\"application/json\"\\s+id=\"JSONData\"\\s*>");
        /// <summary>
        /// Static and shared by all instances; only the first constructor call creates it, using
        /// the first caller's factory.
        /// </summary>
        private static ILogger Logger;
        /// <summary>
        /// Finds the closing script tag, so GetMetadata can cut the JSON off before it.
        /// </summary>
        private static readonly Regex ScriptEndTagRegex = new Regex("</script>");
        /// <summary>
        /// Matches a style block opening; GetMetadata stops scanning there because the JSON block
        /// is expected before it.
        /// </summary>
        private static readonly Regex StyleTagRegex = new Regex("^\\s*<style\\s+type=\"text/css\"\\s*>");

        /// <summary>
        /// Set by Run to &lt;BaseDirPath&gt;/StrataSync; it holds the operator.xml and attribs.xml
        /// files, the saved sync command and log files, and the option list.
        /// </summary>
        private string strataSyncFolder;
        /// <summary>
        /// Native temporary folder under strataSyncFolder, handed to fsSetPreferedTmpDir before the
        /// sync starts.
        /// </summary>
        private string tmpFolder;

        private IUnityContainer _container;
        private IUserInfoStore _userInfoStore;
        private IStrataSyncInfoStore _strataSyncInfoStore;
        /// <summary>
        /// Last status derived from a native state change; Run reports it together with the final
        /// result.
        /// </summary>
        private SyncStatus _syncStatus;
        /// <summary>
        /// Native result of the current or last tscSync; it is UNKNOWN_RESULT while a sync is being
        /// set up.
        /// </summary>
        private NativeMethods.tscResult_e _syncResult;
        private NativeMethods.Managed_Callbacks_t _callbacks;

        private StrataSyncDevice _device;
        /// <summary>
        /// Time of the previous successful sync; with _startOfSync it bounds which local files
        /// SendFileList offers for upload.
        /// </summary>
        private DateTimeOffset _lastSync;
        /// <summary>
        /// UTC time captured just before the sync, used as the upper bound for choosing files to
        /// send.
        /// </summary>
        private DateTime _startOfSync;
        private bool _sendAllFiles;
        /// <summary>
        /// File type named by the server's mark-all-files command; it only matters while
        /// _sendAllFiles is true.
        /// </summary>
        private string _fileTypeToSend;
        /// <summary>
        /// Built lazily on the first send request of a sync and reset to null by Sync, so each run
        /// enumerates its files afresh.
        /// </summary>
        private SendFileList _sendFileList;
        private string _baseDirPath;
        private bool _updateFirmware;
        /// <summary>
        /// Options loaded from disk at the start of Sync, changed by OptionReceivedCallback, and
        /// written back after a successful sync.
        /// </summary>
        private OptionDataList _optionDataList;
        /// <summary>
        /// Counts option commands in this sync; zero after success means the stored option list is
        /// cleared.
        /// </summary>
        private int _numOptionsReceived;

        #region Events

        /// <summary>
        /// Raised synchronously from Run and from the native callbacks, on whatever thread invokes
        /// them.
        /// </summary>
        public event EventHandler<SyncStatusEventArgs> SyncStatusUpdated;

        #endregion // Events

        /// <summary>
        /// Only keeps references; no folders or native resources are touched until Run is called.
        /// </summary>
        public StrataSyncClient(IUserInfoStore userInfoStore, IStrataSyncInfoStore strataSyncInfoStore, IUnityContainer container, ILoggerFactory loggerFactory)
        {
            if (Logger == null)
            {
                Logger = loggerFactory.CreateLogger(GetType());
            }

            _container = container;
            _userInfoStore = userInfoStore;
            _strataSyncInfoStore = strataSyncInfoStore;
        }

        /// <summary>
        /// Expects a StrataSyncDevice, because the cast throws for any other IStrataSyncDevice.
        /// Returns Unknown if an exception escapes the setup or the sync, and Error_NoAccountID if
        /// the tenant code is blank.
        /// </summary>
        public SyncResult Run(IStrataSyncInfo strataSyncInfo, IStrataSyncDevice device)
        {
            _device = (StrataSyncDevice)device;

            // Builds <BaseDirPath>/StrataSync/tmp one level at a time. Failures are only logged,
            // and the later file writes then fail inside the try block.
            CreateFolderIfNeeded(_device.BaseDirPath);
            strataSyncFolder = Path.Combine(_device.BaseDirPath, "StrataSync");
            CreateFolderIfNeeded(strataSyncFolder);
            tmpFolder = Path.Combine(strataSyncFolder, "tmp");
            CreateFolderIfNeeded(tmpFolder);

            // Points the native library's temporary files into tmpFolder, so temp files handed to
            // TempFileReceivedCallback sit inside the device tree.
            NativeMethods.fsSetPreferedTmpDir(tmpFolder);

            string diagnosticLogPath = "";
            string program = _device.Model;
            string hardwareVersion = _device.HardwareVersion;
            NativeMethods.tscResult_e result = NativeMethods.tscResult_e.TSC_STATUS_SUCCESS;

            SyncResult strataSyncResult = EVTARA.FIT.FiberChek.Application.StrataSync.SyncResult.Unknown;

            // Returns before tscInit, so no native session exists and tscDestroy is not called on
            // this path.
            if (MiscUtils.IsNullOrWhiteSpace(strataSyncInfo.TenantCode))
            {
                _syncStatus = SyncStatus.Error;
                strataSyncResult = EVTARA.FIT.FiberChek.Application.StrataSync.SyncResult.Error_NoAccountID;
                NotifyStatusUpdated(_syncStatus, strataSyncResult);
                return strataSyncResult;
            }

            // Each delegate binds one instance method, so callbacks raised during tscSync reach
            // this object's per-run fields.
            NativeMethods.Managed_Callbacks_t callbacks = new NativeMethods.Managed_Callbacks_t();
            _callbacks = callbacks;

            callbacks.StateChangeCallback = new NativeMethods.Managed_StateChangeCallback_t(StateChangeCallback);
            callbacks.FileReceivedCallback = new NativeMethods.Managed_FileReceivedCallback_t(FileReceivedCallback);
            callbacks.TempFileReceivedCallback = new NativeMethods.Managed_TempFileReceivedCallback_t(TempFileReceivedCallback);
            callbacks.FileDeleteCallback = new NativeMethods.Managed_FileDeleteCallback_t(FileDeleteCallback);
            callbacks.DirectoryCreateCallback = new NativeMethods.Managed_DirectoryCreateCallback_t(DirectoryCreateCallback);
            callbacks.DirectoryDeleteCallback = new NativeMethods.Managed_DirectoryDeleteCallback_t(DirectoryDeleteCallback);
            callbacks.GetSendFileOnlyCallback = new NativeMethods.Managed_GetSendFileOnlyCallback_t(GetSendFileOnlyCallback);
            callbacks.GetSendFileDataCallback = new NativeMethods.Managed_GetSendFileDataCallback_t(GetSendFileDataCallback);
            callbacks.FileSentCallback = new NativeMethods.Managed_FileSentCallback_t(FileSentCallback);
            callbacks.DiagnosticCallback = new NativeMethods.Managed_DiagnosticCallback_t(DiagnosticCallback);
            callbacks.RedirectionCallback = new NativeMethods.Managed_RedirectionCallback_t(RedirectionCallback);
            callbacks.UpgradeVersionAvailableCallback = new NativeMethods.Managed_UpgradeVersionAvailableCallback_t(UpgradeVersionAvailableCallback);
            callbacks.ModelCheckCallback = new NativeMethods.Managed_ModelCheckCallback_t(ModelCheckCallback);
            callbacks.UpgradeAvailableCallback = new NativeMethods.Managed_UpgradeAvailableCallback_t(UpgradeAvailableCallback);
            callbacks.UpgradeFileCallback = new NativeMethods.Managed_UpgradeFileCallback_t(UpgradeFileCallback);
            callbacks.OptionReceivedCallback = new NativeMethods.Managed_OptionReceivedCallback_t(OptionReceivedCallback);
            callbacks.MarkAllFilesForSendCallback = new NativeMethods.Managed_MarkAllFilesForSendCallback_t(MarkAllFilesForSendCallback);
            callbacks.TPPVersionCallback = new NativeMethods.Managed_TPPVersionCallback_t(TPPVersionCallback);
            callbacks.SyncTypeCallback = new NativeMethods.Managed_SyncTypeCallback_t(SyncTypeCallback);
            callbacks.SyncCmdFileCallback = new NativeMethods.Managed_SyncCmdFileCallback_t(SyncCmdFileCallback);
            callbacks.SyncLogFileCallback = new NativeMethods.Managed_SyncLogFileCallback_t(SyncLogFileCallback);

            try
            {
                // Passes the device's unique ID, an empty diagnostic log path, a fixed product
                // name, the model and the hardware version. The result is only logged; a failure
                // shows up later as a failing tscSync result.
                result = NativeMethods.tscInit(ref callbacks, _device.UniqueID, diagnosticLogPath, "FiberChek", program, hardwareVersion);
                Logger.Debug("tscInit: result = {0}", result);

                // Turns on native diagnostics, which arrive through DiagnosticCallback at Trace
                // level.
                result = NativeMethods.tscDiagnostics(1);
                Logger.Debug("tscDiagnostics: result = {0}", result);

                // operator.xml is recreated on every run from the current UserInfo;
                // FileMode.Create truncates an existing file.
                string operatorFilePath = strataSyncFolder + Path.DirectorySeparatorChar + "operator.xml";
                Logger.Debug("operatorFilePath = " + operatorFilePath);
                FileStream fileStream = new FileStream(operatorFilePath, FileMode.Create);
                OperatorXmlGenerator generator = new OperatorXmlGenerator(_device.UserInfo);
                generator.generate(fileStream);
                fileStream.Close();

                string clientVersion = NativeMethods.tscGetClientVersion();
                Logger.Debug("tscGetClientVersion: clientVersion = {0}", clientVersion);

                string attribsFilePath = strataSyncFolder + Path.DirectorySeparatorChar + "attribs.xml";
                Logger.Debug("attribsFilePath = " + attribsFilePath);

                // Generates attribs.xml, which is read back as text because tscSync takes the
                // attribute document as a string rather than a path.
                AttributesXmlGenerator attribsGenerator = new AttributesXmlGenerator(clientVersion, strataSyncInfo, _device, _container);
                attribsGenerator.generate(attribsFilePath);

                // If reading fails, the empty string is passed to tscSync and the sync still goes
                // ahead.
                string attribsFile = string.Empty;
                try
                {
                    attribsFile = File.ReadAllText(attribsFilePath, Encoding.UTF8);
                }
                catch (Exception e)
                {
                    Logger.Debug("{0}: {1}", e.GetType().Name, e.Message);
                }

                // Taken before the sync and passed by ref; Sync replaces it with the current time
                // only on a native success result.
                DateTimeOffset lastSync = _device.LastSuccessfulSync;
                // The device is persisted before syncing, so its stored state matches what the
                // upload selection sees.
                _startOfSync = DateTime.UtcNow;
                _device.writeToFile();

                // Blocks until the native sync ends; every callback below runs within this call.
                _syncResult = Sync(strataSyncInfo.StrataSyncServer, strataSyncInfo.ProxyUrl, attribsFile, ref lastSync);
                switch (_syncResult)
                {
                    case NativeMethods.tscResult_e.TSC_STATUS_SUCCESS:
                    case NativeMethods.tscResult_e.TSC_STATUS_SUCCESS_UPGRADE_SKIPPED:
                        strataSyncResult = EVTARA.FIT.FiberChek.Application.StrataSync.SyncResult.Success;
                        // HadSuccessfulSync is stored only on the first success, and as a new
                        // StrataSyncInfo built from the updated info.
                        if (!strataSyncInfo.HadSuccessfulSync)
                        {
                            strataSyncInfo.HadSuccessfulSync = true;
                            _strataSyncInfoStore.PutStrataSyncInfo(new StrataSyncInfo(strataSyncInfo));
                        }
                        // Persists the time Sync set. TSC_STATUS_SUCCESS_HOLDING_BIN is success
                        // inside Sync but falls to the default branch here, so it does not update
                        // this value.
                        _device.LastSuccessfulSync = lastSync;
                        _device.writeToFile();
                        break;
                    default:
                        // Maps a native code to the managed enum by subtracting one from its
                        // numeric value, so the two enums' orders have to stay aligned. For
                        // example, native value 5 becomes SyncResult value 4.
                        strataSyncResult = (SyncResult)_syncResult - 1;
                        break;
                }
                // Sends the last state-derived status with the final result. This is where
                // SyncComplete and Error reach listeners, because StateChangeCallback does not
                // raise those two.
                NotifyStatusUpdated(_syncStatus, strataSyncResult);
            }
            catch (Exception exception)
            {
                // Logs the exception and skips the final notification; Run then returns the
                // Unknown it started with.
                Logger.Debug("{0}: {1}, {2}", exception.GetType().Name, exception.Message, exception.StackTrace);
            }
            finally
            {
                // A failed tscInit (e.g. the native library missing) fails here too; the method
                // still does not throw.
                try
                {
                    result = NativeMethods.tscDestroy();
                    Logger.Debug("tscDestroy: result = {0}", result);
                }
                catch (Exception exception)
                {
                    Logger.Debug("{0}: {1}", exception.GetType().Name, exception.Message);
                }
            }
            return strataSyncResult;
        }

        /// <summary>
        /// Resets the per-run fields, loads the saved options, and runs tscSync. On any of the
        /// three success codes it stamps lastSync, reconciles and saves the option list, and calls
        /// UpdateFirmware if an update was flagged.
        /// </summary>
        private NativeMethods.tscResult_e Sync(string strataSyncServer,
                                               string proxyUrl,
                                               string attribsFile,
                                               ref DateTimeOffset lastSync)
        {
            // Reset before tscSync, so the SyncResult property reads UNKNOWN_RESULT while a sync
            // is in progress.
            _syncResult = NativeMethods.tscResult_e.UNKNOWN_RESULT;
            _lastSync = lastSync;
            _updateFirmware = false;
            _sendAllFiles = false;
            _fileTypeToSend = string.Empty;
            // Forces GetSendFileData to build a new send list on the first upload request of this
            // run.
            _sendFileList = null;
            _numOptionsReceived = 0;

            // Loads the options saved by an earlier sync, so OptionReceivedCallback can match
            // incoming options against them.
            _optionDataList = new OptionDataList(strataSyncFolder);
            _optionDataList.readFromFile();

            _syncResult = NativeMethods.tscSync(_device.BaseDirPath, strataSyncServer, proxyUrl, attribsFile);

            // HOLDING_BIN counts as success here for lastSync and option handling, although Run
            // handles it through its default branch.
            if (_syncResult == NativeMethods.tscResult_e.TSC_STATUS_SUCCESS ||
                _syncResult == NativeMethods.tscResult_e.TSC_STATUS_SUCCESS_UPGRADE_SKIPPED ||
                _syncResult == NativeMethods.tscResult_e.TSC_STATUS_SUCCESS_HOLDING_BIN)
            {
                // Local wall-clock time, unlike the UTC _startOfSync, and it is only handed back
                // through the ref parameter.
                lastSync = DateTimeOffset.Now;

                Logger.Debug("_numOptionReceived = {0}", _numOptionsReceived);
                // A successful sync with no option commands empties the stored list, so only
                // options from the server survive.
                if (_numOptionsReceived == 0)
                {
                    Logger.Debug("_optionDataList.clear()");
                    _optionDataList.clear();
                }

                Logger.Debug("_optionDataList.count() = {0}", _optionDataList.count());
                // Written on every successful sync, including when the list has just been cleared.
                _optionDataList.writeToFile();

                if (_updateFirmware)
                {
                    UpdateFirmware();
                }
            }

            return _syncResult;
        }

        /// <summary>
        /// Progress form of the event: the totals are the send list size and the current position,
        /// and both default to zero for plain state changes.
        /// </summary>
        private void NotifyStatusUpdated(SyncStatus status, int totalUploadCount = 0, int currentUploadCount = 0)
        {
            if (SyncStatusUpdated != null)
            {
                SyncStatusUpdated(this, new SyncStatusEventArgs(status, totalUploadCount, currentUploadCount));
            }
        }

        /// <summary>
        /// Final-result form of the event, used only by Run.
        /// </summary>
        private void NotifyStatusUpdated(SyncStatus status, SyncResult result)
        {
            if (SyncStatusUpdated != null)
            {
                SyncStatusUpdated(this, new SyncStatusEventArgs(status, result));
            }
        }

        /// <summary>
        /// The first call builds the SendFileList from the current run's window and flags and
        /// returns its first file; later calls advance through the same list.
        /// MarkAllFilesForSendCallback therefore has to arrive before the first send request to
        /// change the selection.
        /// </summary>
        private FileData GetSendFileData()
        {
            FileData fileData = null;

            if (_sendFileList == null)
            {
                _sendFileList = new SendFileList(_device, _lastSync, _startOfSync, _sendAllFiles, _fileTypeToSend);
                fileData = _sendFileList.getFirstFile();
            }
            else
            {
                fileData = _sendFileList.getNextFile();
            }

            return fileData;
        }

        /// <summary>
        /// A blank path or an existing folder counts as success. Creation errors are logged and
        /// reported as false.
        /// </summary>
        private bool CreateFolderIfNeeded(string path)
        {
            bool success = true;
            if (!string.IsNullOrWhiteSpace(path) && !Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Logger.Debug("{0}: {1}", e.GetType().Name, e.Message);
                    success = false;
                }
            }
            Logger.Debug("Program.createFolderIfNeeded: success = {0}, path = {1}", success, path);
            return success;
        }

        /// <summary>
        /// Decides whether a path resolves inside the device base directory; any path error makes
        /// it false. Every callback that writes or deletes on the server's behalf checks this
        /// first.
        /// </summary>
        private bool IsWithinBaseDir(string pathName)
        {
            try
            {
                string baseDir = _device.BaseDirPath;
                // An empty base path falls back to the root of the current drive, which then
                // bounds the accepted paths.
                string fullBase = string.IsNullOrEmpty(baseDir)
                    ? Path.GetPathRoot(Directory.GetCurrentDirectory())
                    : Path.GetFullPath(baseDir);
                // The trailing separator stops sibling folders with a common prefix from matching.
                // For example, base C:\data becomes C:\data\, so C:\data2\x is rejected while
                // C:\data\x passes.
                fullBase = fullBase.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(pathName);
                // GetFullPath resolves any ".." segments before the check, so a name such as /../x
                // is rejected. The case-insensitive comparison suits Windows paths.
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                Logger.Debug("{0}: {1}", e.GetType().Name, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the Operator and OperatorID attributes from operator.cfg into the device's
        /// UserInfo. A missing file leaves UserInfo unchanged, and parse errors are logged instead
        /// of thrown.
        /// </summary>
        private void ParseOperatorCfg(string filePath)
        {
            Logger.Debug("filePath = {0}", filePath);
            try
            {
                if (File.Exists(filePath))
                {
                    XDocument doc = XDocument.Load(filePath);
                    // Visits every element in document order, so when several elements carry the
                    // same attribute, the last one wins.
                    foreach (XElement e in doc.DescendantNodes().OfType<XElement>())
                    {
                        e.Name = e.Name.ToString();
                        Logger.Debug("e.Name = {0}", e.Name);

                        foreach (XAttribute a in e.Attributes())
                        {
                            // Compares local names only, so namespaced attributes are matched as
                            // well.
                            if (a.Name.LocalName.Equals("Operator"))
                            {
                                _device.UserInfo.Operator = a.Value;
                            }
                            else if (a.Name.LocalName.Equals("OperatorID"))
                            {
                                _device.UserInfo.OperatorID = a.Value;
                            }
                        }
                    }
                    Logger.Debug("_device.UserInfo.Operator = {0}, _device.UserInfo.OperatorID = {1}", _device.UserInfo.Operator, _device.UserInfo.OperatorID);
                }
            }
            catch (Exception ex)
            {
                // Logs through the FCProCore logger at error level, unlike the debug logging used
                // elsewhere in this class.
                FCProCore.Logger.Error("Exception in ParseOperatorCfg:", ex);
            }
        }

        protected void UpdateFirmware()
        {
        }

        protected void DownloadFirmware(string uriString, string filename)
        {
        }

        public void CancelSync()
        {
        }

        /// <summary>
        /// Maps native numeric states to the UI status. For example, state 4 becomes
        /// DownloadingFiles, and states 6 and 7, which are not listed, become Unknown.
        /// </summary>
        public SyncStatus convertStateToSyncStatus(int state)
        {
            SyncStatus syncStatus = SyncStatus.Unknown;
            switch (state)
            {
                // Both the closed and ready states are reported as Initializing, so a session that
                // ends cleanly does not show SyncComplete from this mapping.
                case 0: // CLOSE
                case 1: // READY
                    syncStatus = SyncStatus.Initializing;
                    break;
                case 2: // CONNECTING
                    syncStatus = SyncStatus.Connecting;
                    break;
                case 3: // READY_UPLOAD_EXCHANGE
                case 4: // WRITING_DOWNLOAD_FILE
                    syncStatus = SyncStatus.DownloadingFiles;
                    break;
                case 5: // READY_DOWNLOAD_EXCHANGE
                case 8: // WRITING_UPLOAD_FILE
                    syncStatus = SyncStatus.UploadingFiles;
                    break;
                case 9: // SYNC_COMPLETE
                    syncStatus = SyncStatus.SyncComplete;
                    break;
                case 10: // ERROR
                    syncStatus = SyncStatus.Error;
                    break;
                default:
                    syncStatus = SyncStatus.Unknown;
                    break;
            }
            return syncStatus;
        }

        /// <summary>
        /// Called by the native library on every state transition. It releases the file-segment
        /// callback resources when the session closes and forwards the mapped status to listeners.
        /// </summary>
        private void StateChangeCallback(int state, int previousState)
        {
            // State 0 is the closed state; both segment callback resources are released before the
            // status is mapped.
            if (state == 0) // 0 = CLOSED_E
            {
                NativeMethods.fsGetSendFileSegmentDataCallbackCleanup();
                NativeMethods.fsFileSegmentReceivedCallbackCleanup();
            }

            Logger.Debug("state = {0}, previousState = {1}",
                         NativeMethods.tscGetStateDesc((NativeMethods.tscStates_e)state),
                         NativeMethods.tscGetStateDesc((NativeMethods.tscStates_e)previousState));

            // Stored on every change, so Run reports the status of the last transition.
            _syncStatus = convertStateToSyncStatus(state);

            // SyncComplete, Error and Unknown are stored but not raised here; Run reports the end
            // status together with the result.
            switch (_syncStatus)
            {
                case SyncStatus.Initializing:
                case SyncStatus.Connecting:
                case SyncStatus.DownloadingFiles:
                    NotifyStatusUpdated(_syncStatus);
                    break;
                // Of the two upload states, only the one writing an upload file raises the event.
                // It reports total and current as the same count, which marks the upload as
                // complete.
                case SyncStatus.UploadingFiles:
                    if (state == (int)NativeMethods.tscStates_e.WRITING_UPLOAD_FILE_E)
                    {
                        if (_sendFileList != null)
                        {
                            NotifyStatusUpdated(_syncStatus, _sendFileList.Count(), _sendFileList.Count());
                        }
                        else
                        {
                            NotifyStatusUpdated(_syncStatus);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles both received-file paths. It saves the supplied bytes or moves the native temp
        /// file into &lt;BaseDirPath&gt;&lt;name&gt;, then returns 1 on success and 0 when the file
        /// is skipped or the write fails. When the saved file ends in operator.cfg, it also
        /// refreshes the operator fields from that file.
        /// </summary>
        private int FileReceivedCB(int cmdId,
                                   string name,
                                   byte[] contents,
                                   int len,
                                   int protect,
                                   string type,
                                   string format,
                                   string timestamp,
                                   int latitude,
                                   int longitude,
                                   string info,
                                   string desc,
                                   string tempPathName)
        {
            int rv = 0;

            // Any lockout.cfg is skipped and reported with 0, so it is never written to disk.
            if (name.EndsWith("/lockout.cfg"))
            {
                Logger.Debug("{0}: Ignoring file: {1}", desc, name);
                Logger.Debug("{0}: rv = {1}", desc, rv);
                return rv;
            }

            // An operator.cfg from any server folder is redirected to a single fixed location
            // under the base directory.
            if (name.EndsWith("/operator.cfg"))
            {
                name = "/strataSync/operator.cfg";
            }

            // The name is appended as is, so a name starting with "/" gives a path such as
            // C:\data/strataSync/operator.cfg.
            string pathName = _device.BaseDirPath + name;
            if (!IsWithinBaseDir(pathName))
            {
                Logger.Debug("{0}: Ignoring file outside base directory: {1}", desc, name);
                return rv;
            }
            // A null temp path means the contents arrived in memory through FileReceivedCallback.
            // Otherwise the native library has already written the file to tmpFolder.
            if (tempPathName == null)
            {
                Logger.Debug("{0}: Saving file: {1}", desc, pathName);

                try
                {
                    File.WriteAllBytes(pathName, contents);
                }
                catch (Exception exception)
                {
                    Logger.Debug(">>> {0}: {1}", exception.GetType().Name, exception.Message);
                    return 0;
                }
            }
            else
            {
                Logger.Debug("{0}: Renaming file: {1} to {2}", desc, tempPathName, pathName);

                try
                {
                    // File.Move fails when the destination exists, so an existing file is
                    // overwritten by a copy and the temp file is removed afterwards.
                    if (File.Exists(pathName))
                    {
                        File.Copy(tempPathName, pathName, true);
                        File.Delete(tempPathName);
                    }
                    else
                    {
                        File.Move(tempPathName, pathName);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Debug(">>> {0}: {1}", exception.GetType().Name, exception.Message);
                    return 0;
                }
            }
            // Set only after the write or move has succeeded, so any earlier return reports 0.
            rv = 1;

            // Parses the copy that was just saved at its final path.
            if (pathName.EndsWith("/operator.cfg"))
            {
                ParseOperatorCfg(pathName);
            }

            return rv;
        }

        /// <summary>
        /// Native in-memory file delivery. It copies the buffer into managed memory and hands it to
        /// FileReceivedCB with no temp path.
        /// </summary>
        private int FileReceivedCallback(int cmdId,
                                         string name,
                                         IntPtr contents,
                                         int len,
                                         int protect,
                                         string type,
                                         string format,
                                         string timestamp,
                                         int latitude,
                                         int longitude,
                                         string info)
        {
            Logger.Debug("cmdId = {0}, name = {1}, contents = {2}, len = {3}, protect = {4}, type = {5}, format = {6}, timestamp = {7}, latitude = {8}, longitude = {9}, info = {10}",
                         cmdId,
                         name,
                         contents,
                         len,
                         protect,
                         type,
                         format,
                         timestamp,
                         latitude,
                         longitude,
                         info);

            // Copies len bytes out of the native buffer within the callback, before control
            // returns to the native library.
            byte[] bytes = new byte[len];
            Marshal.Copy(contents, bytes, 0, len);
            // Decodes the bytes with the system default code page only for the second log line;
            // the raw bytes are what get saved.
            string content = Encoding.Default.GetString(bytes);

            Logger.Debug("cmdId = {0}, name = {1}, contents = {2}, len = {3}, protect = {4}, type = {5}, format = {6}, timestamp = {7}, latitude = {8}, longitude = {9}, info = {10}",
                         cmdId,
                         name,
                         content,
                         bytes.Length,
                         protect,
                         type,
                         format,
                         timestamp,
                         latitude,
                         longitude,
                         info);

            // The parameters already passed in are forwarded as they are; the caller's name is
            // used as the log prefix.
            return FileReceivedCB(cmdId,
                                  name,
                                  bytes,
                                  len,
                                  protect,
                                  type,
                                  format,
                                  timestamp,
                                  latitude,
                                  longitude,
                                  info,
                                  "FileReceivedCallback",
                                  null);
        }

        /// <summary>
        /// Native delivery of a file already written to a temp path. No bytes are passed, so
        /// FileReceivedCB moves the temp file into place.
        /// </summary>
        private int TempFileReceivedCallback(int cmdId,
                                             string name,
                                             int protect,
                                             string type,
                                             string format,
                                             string timestamp,
                                             int latitude,
                                             int longitude,
                                             string info,
                                             string tempPathName)
        {
            return FileReceivedCB(cmdId,
                                  name,
                                  null,
                                  0,
                                  protect,
                                  type,
                                  format,
                                  timestamp,
                                  latitude,
                                  longitude,
                                  info,
                                  "TempFileReceivedCallback",
                                  tempPathName);
        }

        /// <summary>
        /// Deletes a file relative to the base directory. It returns 1 on every path, including an
        /// empty name, a rejected path, a missing file or a failed delete, so the native sync never
        /// treats a delete as failed.
        /// </summary>
        private int FileDeleteCallback(int cmdId, string name)
        {
            Logger.Debug("cmdId = {0}, name = {1}", cmdId, name);

            if (name == null || name.Equals(""))
            {
                return 1;
            }

            // Adds a "/" only when the name lacks one, so both "a/b" and "/a/b" become
            // <BaseDirPath>/a/b.
            string pathName = _device.BaseDirPath;
            if (!name.StartsWith("/"))
            {
                pathName += "/";
            }
            pathName += name;

            if (!IsWithinBaseDir(pathName))
            {
                Logger.Debug("Ignoring path outside base directory: {0}", name);
                return 1;
            }

            if (File.Exists(pathName))
            {
                try
                {
                    File.Delete(pathName);
                }
                catch (Exception exception)
                {
                    Logger.Debug("{0}: {1}", exception.GetType().Name, exception.Message);
                }
            }

            return 1;
        }

        /// <summary>
        /// Creates a folder relative to the base directory, joining the name the same way as
        /// FileDeleteCallback. It returns 1 on every path, and failures are only logged.
        /// </summary>
        private int DirectoryCreateCallback(int cmdId, string path)
        {
            Logger.Debug("cmdId = {0}, path = {1}", cmdId, path);

            if (path == null || path.Equals(""))
            {
                return 1;
            }

            string pathName = _device.BaseDirPath;
            if (!path.StartsWith("/"))
            {
                pathName += "/";
            }
            pathName += path;

            if (!IsWithinBaseDir(pathName))
            {
                Logger.Debug("Ignoring path outside base directory: {0}", path);
                return 1;
            }

            if (!Directory.Exists(pathName))
            {
                try
                {
                    Directory.CreateDirectory(pathName);
                }
                catch (Exception exception)
                {
                    Logger.Debug("{0}: {1}", exception.GetType().Name, exception.Message);
                }
            }

            return 1;
        }

        /// <summary>
        /// Removes a folder relative to the base directory, joining the name the same way as the
        /// other path callbacks, and returns 1 on every path.
        /// </summary>
        private int DirectoryDeleteCallback(int cmdId, string path)
        {
            Logger.Debug("cmdId = {0}, path = {1}", cmdId, path);

            if (path == null || path.Equals(""))
            {
                return 1;
            }

            string pathName = _device.BaseDirPath;
            if (!path.StartsWith("/"))
            {
                pathName += "/";
            }
            pathName += path;

            if (!IsWithinBaseDir(pathName))
            {
                Logger.Debug("Ignoring path outside base directory: {0}", path);
                return 1;
            }

            if (Directory.Exists(pathName))
            {
                try
                {
                    // The recursive flag removes the folder together with all of its contents.
                    Directory.Delete(pathName, true);
                }
                catch (Exception exception)
                {
                    Logger.Debug("{0}: {1}", exception.GetType().Name, exception.Message);
                }
            }

            return 1;
        }

        /// <summary>
        /// Supplies the next file to upload by reference only, with no contents; the native side
        /// reads the file from fullPath. It returns 0 once the list reaches its NullFileData end
        /// marker, and 1 otherwise.
        /// </summary>
        private int GetSendFileOnlyCallback(int cmdId,
                                            ref string name,
                                            ref int tag,
                                            ref string type,
                                            ref string format,
                                            ref string timestamp,
                                            ref string techId,
                                            ref int latitude,
                                            ref int longitude,
                                            ref string info,
                                            ref string fullPath)
        {
            Logger.Debug("GetSendFileOnlyCallback: 1) cmdId = {0}, name = {1}, tag = {2}, type = {3}, format = {4}, timestamp = {5}, techId = {6}, latitude = {7}, longitude = {8}, info = {9}, fullPath = {10}",
                         cmdId,
                         name,
                         tag,
                         type,
                         format,
                         timestamp,
                         techId,
                         latitude,
                         longitude,
                         info,
                         fullPath);

            FileData fileData = null;

            // Each call advances the shared send list, so this callback and
            // GetSendFileDataCallback draw from the same sequence.
            fileData = GetSendFileData();

            name = fileData.getFullPath().Replace('\\', '/');
            if (name.IndexOf('/') > 0)
            {
                name = name.Substring(name.IndexOf('/'));
            }
            tag = fileData.getTag();
            type = fileData.getType();
            format = fileData.getFormat();
            timestamp = fileData.getTimestamp();
            techId = fileData.getTechId();
            latitude = (int)fileData.getLatitude();
            longitude = (int)fileData.getLongitude();
            info = fileData.getInfo();
            fullPath = fileData.getFullPath().Replace('\\', '/');

            // The end marker still fills the ref fields above before 0 is returned.
            if (fileData == SendFileList.NullFileData)
            {
                Logger.Debug("fileData = NullFileData");
                return 0;
            }

            // Reports upload progress as the list size and the current position within the list.
            NotifyStatusUpdated(SyncStatus.UploadingFiles, _sendFileList.Count(), _sendFileList.Position());

            Logger.Debug("GetSendFileOnlyCallback: 2) cmdId = {0}, name = {1}, tag = {2}, type = {3}, format = {4}, timestamp = {5}, techId = {6}, latitude = {7}, longitude = {8}, info = {9}, fullPath = {10}",
                         cmdId,
                         name,
                         tag,
                         type,
                         format,
                         timestamp,
                         techId,
                         latitude,
                         longitude,
                         info,
                         fullPath);
            return 1;
        }

        /// <summary>
        /// Supplies the next file's bytes in unmanaged memory. The same pointer goes out as both
        /// contents and tag, and FileSentCallback later frees it through that tag. It returns 0
        /// when there is no file or no data.
        /// </summary>
        private int GetSendFileDataCallback(int cmdId,
                                            ref string name,
                                            ref IntPtr contents,
                                            ref int len,
                                            ref IntPtr tag,
                                            ref string type,
                                            ref string format,
                                            ref string timestamp,
                                            ref string techId,
                                            ref int latitude,
                                            ref int longitude,
                                            ref string info)
        {
            Logger.Debug("GetSendFileDataCallback: 1) cmdId = {0}, name = {1}, len = {2}, tag = {3}, type = {4}, format = {5}, timestamp = {6}, techId = {7}, latitude = {8}, longitude = {9}, info = {10}",
                         cmdId,
                         name,
                         len,
                         tag,
                         type,
                         format,
                         timestamp,
                         techId,
                         latitude,
                         longitude,
                         info);

            FileData fileData = null;

            // Ends the upload when this returns null, which is a different check from the
            // NullFileData marker used by GetSendFileOnlyCallback.
            fileData = GetSendFileData();

            if (fileData == null)
            {
                Logger.Debug("fileData = null");
                return 0;
            }

            NotifyStatusUpdated(SyncStatus.UploadingFiles, _sendFileList.Count(), _sendFileList.Position());

            // Uses the same drive-prefix trimming as GetSendFileOnlyCallback, so both send paths
            // report names the same way.
            name = fileData.getFullPath().Replace('\\', '/');
            if (name.IndexOf('/') > 0)
            {
                name = name.Substring(name.IndexOf('/'));
            }
            len = fileData.getLength();
            type = fileData.getType();
            format = fileData.getFormat();
            timestamp = fileData.getTimestamp();
            techId = fileData.getTechId();
            latitude = (int)fileData.getLatitude();
            longitude = (int)fileData.getLongitude();
            info = fileData.getInfo();

            // Any exception while reading or copying is logged and falls through to return 0.
            try
            {
                byte[] data = fileData.getContents();

                // Allocates len bytes, so the buffer size comes from getLength, not from the
                // length of the data array.
                contents = Marshal.AllocHGlobal(len);
                tag = contents;
                if (data != null)
                {
                    Marshal.Copy(data, 0, contents, len);
                    Logger.Debug("GetSendFileDataCallback: 3) cmdId = {0}, name = {1}, len = {2}, tag = {3}, type = {4}, format = {5}, timestamp = {6}, techId = {7}, latitude = {8}, longitude = {9}, info = {10}",
                                 cmdId,
                                 name,
                                 len,
                                 tag,
                                 type,
                                 format,
                                 timestamp,
                                 techId,
                                 latitude,
                                 longitude,
                                 info);
                    return 1;
                }
                else
                {
                    Logger.Debug("GetSendFileDataCallback: temp == null");
                }
            }
            catch (Exception exception)
            {
                Logger.Debug("{0}: {1}", exception.GetType().Name, exception.Message);
            }

            Logger.Debug("GetSendFileDataCallback: 2) cmdId = {0}, name = {1}, len = {2}, tag = {3}, type = {4}, format = {5}, timestamp = {6}, techId = {7}, latitude = {8}, longitude = {9}, info = {10}",
                         cmdId,
                         name,
                         len,
                         tag,
                         type,
                         format,
                         timestamp,
                         techId,
                         latitude,
                         longitude,
                         info);
            // Reached when the data is null or an exception occurred, which tells the native side
            // that no data was supplied.
            return 0;
        }

        /// <summary>
        /// Frees the buffer that GetSendFileDataCallback allocated, using the tag handed back by
        /// the native library after the file has been sent.
        /// </summary>
        private int FileSentCallback(IntPtr tag)
        {
            Logger.Debug("FileSentCallback: tag = {0}", tag);

            Marshal.FreeHGlobal(tag);

            return 1;
        }

        /// <summary>
        /// Forwards native diagnostic messages with their numeric level at Trace severity.
        /// </summary>
        private void DiagnosticCallback(int logLevel, string message)
        {
            Logger.Trace("[{0}] {1}", logLevel, message);
        }

        /// <summary>
        /// Logs the redirection target and accepts it by returning 1; no local state changes.
        /// </summary>
        private int RedirectionCallback(string protocol, string host, string port, string uri)
        {
            Logger.Debug("protocol = {0}, host = {1}, port = {2}, uri = {3}", protocol, host, port, uri);
            return 1;
        }

        /// <summary>
        /// Logs the offered version with the security key masked, and returns 1.
        /// </summary>
        private int UpgradeVersionAvailableCallback(string version, string securityKey)
        {
            Logger.Debug("logLevel = {0}, message = {1}", version, "***");
            return 1;
        }

        /// <summary>
        /// Logs the model identity reported by the server and accepts it.
        /// </summary>
        private int ModelCheckCallback(string family, string model, string hardware)
        {
            Logger.Debug("family = {0}, model = {1}, hardware = {2}",
                         family,
                         model,
                         hardware);
            return 1;
        }

        /// <summary>
        /// Logs the upgrade offer with the key masked and returns 1. It does not set the firmware
        /// update flag that Sync checks.
        /// </summary>
        private int UpgradeAvailableCallback(int cmdId,
                                             string name,
                                             int length,
                                             string securityKey,
                                             string cData,
                                             string deployTime,
                                             int externalServer)
        {
            Logger.Debug("cmdId = {0}, name = {1}, length = {2}, securityKey = {3}, cData = {4}, deployTime = {5}, externalServer = {6}",
                         cmdId,
                         name,
                         length,
                         "***",
                         cData,
                         deployTime,
                         externalServer);
            return 1;
        }

        /// <summary>
        /// Logs the upgrade file's metadata and native pointer; the bytes are neither copied nor
        /// saved.
        /// </summary>
        private int UpgradeFileCallback(int cmdId,
                                        string name,
                                        IntPtr contents,
                                        int len,
                                        string securityKey,
                                        string cData,
                                        string deployTime,
                                        int externalServer)
        {
            Logger.Debug("cmdId = {0}, name = {1}, contents = {2}, len = {3}, securityKey = {4}, cData = {5}, deployTime = {6}, externalServer = {7}",
                         cmdId,
                         name,
                         contents,
                         len,
                         "***",
                         cData,
                         deployTime,
                         externalServer);
            return 1;
        }

        /// <summary>
        /// Reconciles an option command with the stored list. If the list already holds an equal
        /// entry, that entry is removed and nothing is added. Otherwise the option is declined
        /// through tscSkipOption with a reason and added to the list once. The count it bumps
        /// drives the clearing rule in Sync.
        /// </summary>
        private int OptionReceivedCallback(int cmdId,
                                           string securityKey,
                                           string cData,
                                           string type,
                                           string encryption,
                                           string expiryDate,
                                           string action,
                                           string name)
        {
            Logger.Debug("cmdId = {0}, securityKey = {1}, cData = {2}, type = {3}, encryption = {4}, expiryDate = {5}, action = {6}, name = {7}",
                         cmdId,
                         "***",
                         cData,
                         type,
                         encryption,
                         expiryDate,
                         action,
                         name);

            // Counted before any checks, so an option that is declined still stops Sync from
            // clearing the list.
            _numOptionsReceived++;

            // The trimmed text is used both for parsing and for the logs; optionData is built with
            // the trimmed text as well.
            cData = cData.Trim();
            bool startOption = false;
            string serialNo = string.Empty;
            OptionData optionData = new OptionData(false,
                                                   serialNo,
                                                   securityKey,
                                                   cData,
                                                   type,
                                                   encryption,
                                                   expiryDate,
                                                   action,
                                                   name);

            // A null map means the text could not be parsed; that case is declined with the "not
            // provided" message.
            IPropertyMap pm = CDataParser.parse(cData);
            if (pm != null)
            {
                serialNo = pm.CanGetString("serialNo") ? pm.GetString("serialNo") : "";

                optionData.setDeployed(false);
                optionData.setSerialNo(serialNo);
                // The serial number is set before the lookup, so list matches take it into
                // account.
                int optionNum = _optionDataList.find(optionData);
                Logger.Debug("_optionDataList.find(optionData) = " + optionNum);
                // A match is treated as a known option: the stored entry is removed and the
                // callback returns early without declining it.
                if (optionNum > -1)
                {
                    _optionDataList.remove(optionNum);
                    return 1;
                }
                optionData.setDeployed(false);

                // A present serial number is declined as not found, and a missing one as not
                // provided. Both cases continue to the add step below.
                if (!string.IsNullOrWhiteSpace(serialNo))
                {
                    if (!startOption)
                    {
                        string message = "Module with serialNo (" + serialNo + ") not found";
                        NativeMethods.tscSkipOption(message, cmdId);
                    }
                }
                else
                {
                    NativeMethods.tscSkipOption("serialNo was not provided", cmdId);
                }
            }
            else
            {
                NativeMethods.tscSkipOption("CData was not provided", cmdId);
            }

            // Guards against duplicates, so repeating the same unmatched option in one sync stores
            // it once.
            if (_optionDataList.find(optionData) == -1)
            {
                _optionDataList.add(optionData);
            }

            return 1;
        }

        /// <summary>
        /// Reads the native option structure at the given pointer into a managed copy and logs its
        /// fields, with the key masked; it returns 1 and keeps nothing.
        /// </summary>
        private int SSOptionReceivedCallback(int cmdId,
                                             string encryption,
                                             string securityKey,
                                             string json,
                                             IntPtr option)
        {
            Logger.Debug("cmdId = {0}, encryption = {1}, securityKey = {2}, json = {3}, option = {4}",
                         cmdId,
                         encryption,
                         "***",
                         json,
                         option);

            // The pointer must refer to memory laid out as tscSSOption_t, because PtrToStructure
            // copies fields according to that layout.
            NativeMethods.tscSSOption_t sSOption = (NativeMethods.tscSSOption_t)Marshal.PtrToStructure(option, typeof(NativeMethods.tscSSOption_t));
            Logger.Debug("action = {0}, assetType = {1}, clear = {2}, deployTime = {3}, expire = {4}, feature = {5}, id = {6}, model = {7}, optionName = {8}, quantity = {9}, tag = {10}, time = {11}, type = {12}, upgrade = {13}",
                         sSOption.action,
                         sSOption.assetType,
                         sSOption.clear,
                         sSOption.deployTime,
                         sSOption.expire,
                         sSOption.feature,
                         sSOption.id,
                         sSOption.model,
                         sSOption.optionName,
                         sSOption.quantity,
                         sSOption.tag,
                         sSOption.time,
                         sSOption.type,
                         sSOption.upgrade);

            return 1;
        }

        /// <summary>
        /// Switches the send list to all files of the given type. It only takes effect if it
        /// arrives before the first send request of the run.
        /// </summary>
        private int MarkAllFilesForSendCallback(int cmdId, string type)
        {
            Logger.Debug("cmdId = {0}, type = {1}", cmdId, type);
            _sendAllFiles = true;
            _fileTypeToSend = type;
            return 1;
        }

        /// <summary>
        /// Logs the reported version string and accepts it.
        /// </summary>
        private int TPPVersionCallback(string tppVersion)
        {
            Logger.Debug("tppVersion = {0}", tppVersion);
            return 1;
        }

        /// <summary>
        /// Logs the sync type and the attempting flag; the return type is void, so nothing is
        /// passed back to the native side.
        /// </summary>
        private void SyncTypeCallback(NativeMethods.tscSyncType_e type, int attempting)
        {
            Logger.Debug("type = {0}, attempting = {1}", type, attempting);
        }

        /// <summary>
        /// Saves the server's sync command document to sync.cmd.xml in the StrataSync folder,
        /// replacing an earlier copy. An IO exception is not caught here.
        /// </summary>
        private int SyncCmdFileCallback(string syncCmdFile)
        {
            Logger.Debug("syncCmdFile = {0}", syncCmdFile);

            // Deleting first and then creating the file means the new file holds only this text
            // plus a trailing newline.
            string pathName = strataSyncFolder + Path.DirectorySeparatorChar + "sync.cmd.xml";
            if (File.Exists(pathName))
            {
                File.Delete(pathName);
            }

            using (StreamWriter sw = File.CreateText(pathName))
            {
                sw.WriteLine(syncCmdFile);
            }

            return 1;
        }

        /// <summary>
        /// Saves the sync log text to sync.log.xml the same way SyncCmdFileCallback saves the
        /// command file.
        /// </summary>
        private int SyncLogFileCallback(string syncLogFile)
        {
            Logger.Debug("syncLogFile = {0}", syncLogFile);

            string pathName = strataSyncFolder + Path.DirectorySeparatorChar + "sync.log.xml";
            if (File.Exists(pathName))
            {
                File.Delete(pathName);
            }

            using (StreamWriter sw = File.CreateText(pathName))
            {
                sw.WriteLine(syncLogFile);
            }

            return 1;
        }

        /// <summary>
        /// Extracts the JSON metadata embedded in a generated HTML file, and returns an empty map
        /// when no JSON block is found before the first style block.
        /// </summary>
        public static IPropertyMap GetMetadata(string htmlFilePath)
        {
            IPropertyMap metadata = new PropertyMap();

            string jsonText = null;
            // Reads line by line, so the JSON must sit on the same line as its opening script tag.
            using (StreamReader sr = File.OpenText(htmlFilePath))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Stops at the first style block, so a JSON block placed after the styles is
                    // not found.
                    if (StyleTagRegex.IsMatch(line)) // don't look too far...
                    {
                        break;
                    }
                    Match m = JSONDataRegex.Match(line);
                    if (m.Success)
                    {
                        // Keeps only the text after the opening tag; the end tag is then searched
                        // for in that remaining text.
                        line = line.Substring(m.Length);
                        m = ScriptEndTagRegex.Match(line);
                        line = MiscUtils.SubstringAux(line, 0, m.Index - 1);
                        jsonText = line.Trim();
                        break;
                    }
                }
            }

            // The metadata is filled from the JSON only when a block was found; otherwise the map
            // stays empty.
            if (jsonText != null)
            {
                SSTUtils.ReadJSONString(jsonText, metadata);
            }

            return metadata;
        }

        #region Properties

        /// <summary>
        /// Exposes the native result of the last sync to the assembly; it reads UNKNOWN_RESULT
        /// while a sync is in progress.
        /// </summary>
        internal NativeMethods.tscResult_e SyncResult
        {
            get { return _syncResult; }
            private set { _syncResult = value; }
        }

        #endregion // Properties
    }
}
