/*
 * Imports measurement projects from a connected fiber test device into report files on disk.
 * Device arrivals and removals from the device manager feed the base workflow's device list.
 * Selecting a device sets the host, derives a destination folder and leads to Refresh, which reads
 * every storage app's projects into ProjectInfo entries shared by _projectMap and the observable
 * Projects list. ImportProject then runs fixed stages for one project: tested-image reports,
 * captured PNG images, PON, OPM, loss and return-loss reports with their .opm CSV files, and then
 * Tier1 and Tier1MFR reports. Each stage raises progress events and routes file-name collisions
 * through ImportFileConflict. Refresh must fill the project map before ImportProject can find a
 * project by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.FiberChek.Reports.ENI;
using EVTARA.FIT.FiberChek.Reports.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.FiberChek.Application.ENI {
    /// <summary>
    /// Import workflow bound to IENIDeviceHost devices. Its public members list projects, import or
    /// delete one project, and report progress and name conflicts through events. Most private
    /// methods return early when no device host is selected.
    /// </summary>
    public class ENIProjectImportWorkflow : ImportWorkflowBase<IENIDeviceHost>, IENIProjectImportWorkflow {
        /// <summary>
        /// Sub-folder of a project folder that receives inspection reports whose fiber ID also has
        /// a Tier1 measurement. GenerateReport and CountFileNameConflicts both build paths with it,
        /// so the conflict count matches the paths actually written.
        /// </summary>
        public const string Tier1LinkedInspSubFolder = "End-face Details";

        private IENIDeviceManager2 _deviceMgr;
        /// <summary>
        /// Host of the selected device, or null when none is selected. It is set only in
        /// OnSelectedDeviceChanged, and ImportProject, DeleteProject and every report writer do
        /// nothing while it is null.
        /// </summary>
        private IENIDeviceHost _devHost;
        /// <summary>
        /// Name lookup for the entries in _projects. Refresh and DeleteProject change both
        /// together, so a name found here always has its entry in the observable list.
        /// </summary>
        private IDictionary<string, ProjectInfo> _projectMap;
        private ObservableCollection<ProjectInfo> _projects;
        /// <summary>
        /// Tested-image data read during the inspection stage, keyed by storage name. The Tier1
        /// stage looks up its inspections here before reading from the device again. Refresh
        /// empties it.
        /// </summary>
        private IDictionary<StorageName, MScopeImageData> _imageDataCache;

        private IReporting _reportSettings;
        /// <summary>
        /// Becomes true once a caller assigns a different destination path. DeriveDestPath stops
        /// overwriting the path from that point on, including after later device changes.
        /// </summary>
        private bool _clientChangedDestPath;

        /// <summary>
        /// Both option properties start as true and raise change notifications under the names
        /// given here.
        /// </summary>
        private ObservableProperty<bool> _importOnlyNewDataProp;
        private ObservableProperty<bool> _includeFCProUserData;

        private IUserInfoStore _userInfoStore;
        private INotificationService _noteSvc;

        public ENIProjectImportWorkflow(IReporting reportingSettings, IENIDeviceManager2 deviceMgr, IUserInfoStore userInfoStore,
            INotificationService noteSvc, IUnityContainer container, ILoggerFactory loggerFactory)
            : base(container, loggerFactory) {
            _reportSettings = reportingSettings;

            _deviceMgr = deviceMgr;

            _userInfoStore = userInfoStore;
            _noteSvc = noteSvc;

            _projectMap = new Dictionary<string, ProjectInfo>();
            _projects = new ObservableCollection<ProjectInfo>();
            // Callers get a read-only view over _projects, so entries can be added or removed only
            // inside this class.
            this.Projects = new ReadOnlyObservableCollection<ProjectInfo>(_projects);

            _imageDataCache = new Dictionary<StorageName, MScopeImageData>();

            _importOnlyNewDataProp = new ObservableProperty<bool>(this, "ImportOnlyNewData", NotifyPropertyChanged, PropertyLogger, true);
            _includeFCProUserData = new ObservableProperty<bool>(this, "IncludeFCproUserData", NotifyPropertyChanged, PropertyLogger, true);

            // The destination stays empty until a device is selected and DeriveDestPath builds the
            // folder from its model and serial number.
            _destinationPath.Value = "";

            // Devices already present are registered before the handler is attached, so devices
            // that exist at construction are not missed and are not added twice.
            foreach(IENIDevice2 dev in _deviceMgr.AvailableDevices) {
                OnDeviceArrived(dev);
            }
            ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;
        }

        /// <summary>
        /// Hides the base property so callers get the device typed as IENIDevice2. Setting it goes
        /// through SetSelectedDeviceImpl, which leads to OnSelectedDeviceChanged.
        /// </summary>
        public new IENIDevice2 SelectedDevice {
            get { return (IENIDevice2)base.SelectedDevice; }
            set { SetSelectedDeviceImpl(value); }
        }

        #region IENIProjectImportWorkflow Members
        public ReadOnlyObservableCollection<ProjectInfo> Projects { get; private set; }

        /// <summary>
        /// Imports one project by name. It returns silently when no device is selected or when the
        /// name is not in the map, so Refresh must have run first. Stages run in a fixed order and
        /// each one is skipped once curOp.Cancel is set. Errors on single files are counted and the
        /// import goes on; any other exception ends the run with status Error. An analytics event
        /// is sent in either case.
        /// </summary>
        public void ImportProject(string projectName) {
            if (_devHost == null)
                return;

            Logger.Debug("Importing project \"{0}\"", projectName);

            // An unknown name is only logged, and no progress event is raised for it, so listeners
            // never see an operation for that name.
            if (!_projectMap.ContainsKey(projectName)) {
                Logger.Warn("_projectMap does not contain the name \"{0}\"", projectName);
                return;
            }
            var projInfo = _projectMap[projectName];

            // Each stage's Target is the project's count of new items. The per-item writers
            // compare Imported + Skipped + Error with Target to decide when that stage is
            // finished.
            ProjectImportOperation curOp = new ProjectImportOperation(projectName);
            curOp.InspectionCounts.Target = projInfo.InspectionCounts.New;
            curOp.CapturedImageCounts.Target = projInfo.CapturedImageCounts.New;
            curOp.OPMRecordCounts.Target = projInfo.OPMRecordCounts.New;
            curOp.PONRecordCounts.Target = projInfo.PONRecordCounts.New;
            curOp.LossRecordCounts.Target = projInfo.LossRecordCounts.New;
            curOp.ReturnLossRecordCounts.Target = projInfo.ReturnLossRecordCounts.New;
            curOp.Tier1RecordCounts.Target = projInfo.Tier1RecordCounts.New;
            curOp.Tier1MFRRecordCounts.Target = projInfo.Tier1MFRRecordCounts.New;
            curOp.AppSupport = _devHost.GetAppSupport();

            curOp.Status = ProjectImportStatus.Importing;

            curOp.InspectionCounts.Status = ProjectImportStatus.Importing;
            // Random identifier, formatted as 16 uppercase hex digits. It tags the analytics
            // events for this run so the per-file error events can be matched with the final
            // summary.
            curOp.UID = Guid.NewGuid().ToULong().ToString("X16");

            // First event, so listeners see the operation as Importing before any file is written.
            RaiseImportProgressUpdated(curOp);

            try {
                UserInfo userInfo = _userInfoStore.GetUserInfo();
                // Writes the StrataSync device description into the device's base folder. It reads
                // the existing DeviceInfo.json first, when present, adds the current user
                // information, and sets the project import folder and the base folder before
                // writing.
                StrataSyncDevice ssDevice = new StrataSyncDevice(((IENIProjectImportWorkflow)this).SelectedDevice);
                String deviceInfoStrataSyncPath = Path.Combine(_reportSettings.Folder, _devHost.Model + "_" + _devHost.SerialNumber, "StrataSync\\DeviceInfo.json");
                if (File.Exists(deviceInfoStrataSyncPath)) {
                    ssDevice.readFromFile(deviceInfoStrataSyncPath);
                }
                ssDevice.fillInUserInfo(userInfo);
                ssDevice.ImportDirPath = Path.Combine(ImportDestinationPath, projectName);
                ssDevice.BaseDirPath = Path.Combine(_reportSettings.Folder, _devHost.Model + "_" + _devHost.SerialNumber);
                ssDevice.writeToFile();

                // Existing files that would collide with this import. ResolveFilePath lowers this
                // number with each prompt, so the dialog can show how many conflicts remain.
                curOp.FileNameConflictCount = CountFileNameConflicts(projInfo);

                bool cancelled = false;

                // Reports for tested images
                if (projInfo.NewTestedImageInfos.Count > 0) {
                    // Tested images come first. When the device supports Tier1, this stage also
                    // fills _imageDataCache, which the Tier1 reports later read to include
                    // inspection data.
                    foreach (var imageInfo in projInfo.NewTestedImageInfos) {
                        if (curOp.Cancel) {
                            cancelled = true;
                            break;
                        }
                        GenerateReport(curOp, imageInfo, projInfo.Tier1LinkedInspFiberIDs, userInfo);
                    }
                }
                else {
                    // With nothing to import, the stage is marked Complete right away, because no
                    // per-item writer will close it.
                    curOp.InspectionCounts.Status = ProjectImportStatus.Complete;
                    RaiseImportProgressUpdated(curOp);
                }

                if (!cancelled) {
                    // User information is read again after the inspection stage, so the captured
                    // images use the store's current values.
                    userInfo = _userInfoStore.GetUserInfo();

                    // captured images
                    if (projInfo.NewCapturedImageInfos.Count > 0) {
                        curOp.CapturedImageCounts.Status = ProjectImportStatus.Importing;

                        RaiseImportProgressUpdated(curOp);
                        foreach (var imageInfo in projInfo.NewCapturedImageInfos) {
                            if (curOp.Cancel) {
                                cancelled = true;
                                break;
                            }
                            SaveCapturedImages(curOp, imageInfo, userInfo);
                        }
                    }
                    else {
                        curOp.CapturedImageCounts.Status = ProjectImportStatus.Complete;
                        RaiseImportProgressUpdated(curOp);
                    }
                }

                if (!cancelled) {
                    // PON record
                    if (projInfo.PONReadings.Count > 0)
                        GenerateReport(curOp, projInfo.PONReadings, userInfo);
                    else {
                        curOp.PONRecordCounts.Status = ProjectImportStatus.Complete;
                        RaiseImportProgressUpdated(curOp);
                    }

                    // Each later stage checks curOp.Cancel, which ResolveFilePath sets on
                    // CancelAll. A cancel in any stage therefore skips every stage after it.
                    if (!curOp.Cancel) {
                        // OPM record
                        if (projInfo.BBPowReadings.Count > 0)
                            GenerateReport(curOp, projInfo.BBPowReadings, userInfo);
                        else {
                            curOp.OPMRecordCounts.Status = ProjectImportStatus.Complete;
                            RaiseImportProgressUpdated(curOp);
                        }

                        if (!curOp.Cancel) {
                            // Loss record
                            if (projInfo.LossReadings.Count > 0)
                                GenerateReport(curOp, projInfo.LossReadings, userInfo);
                            else {
                                curOp.LossRecordCounts.Status = ProjectImportStatus.Complete;
                                RaiseImportProgressUpdated(curOp);
                            }

                            if (!curOp.Cancel) {
                                // ReturnLoss record
                                if (projInfo.ReturnLossReadings.Count > 0)
                                    GenerateReport(curOp, projInfo.ReturnLossReadings, userInfo);
                                else {
                                    curOp.ReturnLossRecordCounts.Status = ProjectImportStatus.Complete;
                                    RaiseImportProgressUpdated(curOp);
                                }

                                if (!curOp.Cancel) {

                                    // Tier1 reports
                                    if (projInfo.Tier1Measurements.Count > 0) {
                                        curOp.Tier1RecordCounts.Status = ProjectImportStatus.Importing;
                                        RaiseImportProgressUpdated(curOp);

                                        foreach (var measurement in projInfo.Tier1Measurements) {
                                            if (curOp.Cancel)
                                                break;
                                            GenerateReport(curOp, measurement, projInfo.NewTestedImageInfos, userInfo);
                                        }
                                    }
                                    else
                                        curOp.Tier1RecordCounts.Status = ProjectImportStatus.Complete;

                                    if (!curOp.Cancel) {

                                        // Tier1MFR reports
                                        if (projInfo.Tier1MFRMeasurements.Count > 0) {
                                            curOp.Tier1MFRRecordCounts.Status = ProjectImportStatus.Importing;

                                            RaiseImportProgressUpdated(curOp);
                                            foreach (var measurement in projInfo.Tier1MFRMeasurements) {
                                                if (curOp.Cancel)
                                                    break;
                                                GenerateReport(curOp, measurement, projInfo.NewTestedImageInfos, userInfo);
                                            }
                                        }
                                        else
                                            curOp.Tier1MFRRecordCounts.Status = ProjectImportStatus.Complete;
                                    }
                                }
                            }
                        }
                    }
                }

                // The outcome is decided in order: Cancelled wins over errors, and any entry in
                // FailedImports gives CompleteWithError. For example, 2 failed files without a
                // cancel give CompleteWithError.
                if (curOp.Cancel)
                    curOp.Status = ProjectImportStatus.Cancelled;
                else if (curOp.FailedImports.Count > 0)
                    curOp.Status = ProjectImportStatus.CompleteWithError;
                else
                    curOp.Status = ProjectImportStatus.Complete;

                curOp.IsDone = true;

                RaiseImportProgressUpdated(curOp);
            }
            catch(Exception ex) {
                // Reached only for exceptions that escape the per-file handlers, such as those
                // from the StrataSync file or the conflict count. The operation is closed with
                // Error, and a tracking event carries the operation ID and exception text.
                Logger.Error("Unexpected error during import.", ex);
                curOp.IsDone = true;
                curOp.Status = ProjectImportStatus.Error;
                RaiseImportProgressUpdated(curOp);
                Dictionary<string, string> tags = new Dictionary<string, string>();
                tags.Add("opID", curOp.UID);
                tags.Add("ex", ex.ToString());
                ActivityMonitor.Instance.TrackEvent("Import", "ENI Import Project / Unexpected Error", tags);
            }

            // Analytics run in a separate try, so a failure there is only logged and cannot change
            // the import result already reported.
            try {
                var analyticsTags = new Dictionary<string, string>();
                analyticsTags.Add("model", _devHost.Model);
                analyticsTags.Add("serNo", _devHost.SerialNumber);
                // Firmware version is sent as "NA" when the device info has none.
                analyticsTags.Add("fw", ((IDeviceInfo)_devHost.GetDeviceInfo()).FirmwareVersion != null ? ((IDeviceInfo)_devHost.GetDeviceInfo()).FirmwareVersion.ToString() : "NA");
                analyticsTags.Add("projName", projectName);
                analyticsTags.Add("op", curOp.ToJson());
                ActivityMonitor.Instance.TrackEvent("Import", "ENI Import Project", analyticsTags);
            }
            catch(Exception ex) {
                Logger.Warn("ActivityMonitor exception", ex);
            }


            Logger.Debug("Finished importing project \"{0}\"", projectName);
        }

        public bool ImportOnlyNewData {
            get { return _importOnlyNewDataProp.Value; }
            set { _importOnlyNewDataProp.Value = value; }
        }

        /// <summary>
        /// Decides whether FC Pro user information goes into the generated reports. Every report
        /// writer copies it into the report info.
        /// </summary>
        public bool IncludeFCProUserInfo {
            get { return _includeFCProUserData.Value; }
            set { _includeFCProUserData.Value = value; }
        }

        /// <summary>
        /// Raised for each existing file unless an earlier answer set RepeatResolution. The handler
        /// writes its choice back into the event args.
        /// </summary>
        public event EventHandler<NameConflictEventArgs> ImportFileConflict;
        /// <summary>
        /// Raised after every count or status change of the running operation, with the same
        /// operation object each time.
        /// </summary>
        public event EventHandler<ProjectImportEventArgs> ImportProgressUpdated;
        #endregion

        protected override void ImportImpl() {
        }

        private bool IsNewStorageSystem => new Version(Regex.Replace(_devHost.FirmwareVersion, "[^0-9.]", "")) > new Version(1, 26, 1);

        /// <summary>
        /// Deletes the project from the device, then from the local lists. Firmware that
        /// StorageApp.IsNewStorageSystem accepts gets one call on the first storage app only. Older
        /// firmware gets the call on every storage app, in two passes. Nothing happens without a
        /// selected device.
        /// </summary>
        public void DeleteProject(string projectName) {
            if (_devHost != null) {
                if (StorageApp.IsNewStorageSystem(_devHost.FirmwareVersion)) {
                    if (_devHost.StorageApps.Count > 0) {
                        _devHost.StorageApps[0].DeleteProject(projectName);
                    }
                } else {
                    for (int i = 0; i < 2; i++) {
                        foreach (var app in _devHost.StorageApps) {
                            app.DeleteProject(projectName);
                        }
                    }
                }
                var project = _projectMap.Get(projectName);
                if (project != null)
                    _projects.Remove(project);
                _projectMap.Remove(projectName);
                // The default project is created again at index 0, so the list always keeps a
                // default entry at its head, as Refresh builds it.
                if (projectName == "default") {
                    ProjectInfo defaultProject = new ProjectInfo("default");
                    defaultProject.AppSupport = _devHost.GetAppSupport();
                    _projectMap.Add("default", defaultProject);
                    _projects.Insert(0, defaultProject);
                }

                try {
                    // Analytics failure is only logged and does not undo the delete.
                    ActivityMonitor.Instance.TrackEvent("Import", "ENI Delete Project", "projName_"+projectName);
                }
                catch (Exception ex) {
                    Logger.Warn("ActivityMonitor exception", ex);
                }
            }
        }

        /// <summary>
        /// Keeps the base device list in step with the device manager. A Reset event carries no
        /// item lists, so every known device is removed from a copied list instead, and the loop
        /// does not enumerate a collection that the removals may change. Other actions add NewItems
        /// and remove OldItems; a Replace event does both.
        /// </summary>
        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Reset) {
                foreach (var dataStorageDevice in this.AvailableDevices.ToList())
                    this.OnDeviceRemoved(dataStorageDevice);
            } else {
                if (e.NewItems != null) {
                    foreach (IDataStorageDevice dev in e.NewItems)
                        OnDeviceArrived(dev);
                }
                if (e.OldItems != null) {
                    foreach (IDataStorageDevice dev in e.OldItems)
                        OnDeviceRemoved(dev);
                }
            }
        }

        /// <summary>
        /// Tracks the new selection in _devHost and derives the default destination. A selected
        /// device only marks the list stale, so the caller decides when to read the device. With no
        /// device, Refresh runs at once and leaves the project list empty.
        /// </summary>
        protected override void OnSelectedDeviceChanged() {
            if (this.SelectedDevice != null) {
                _devHost = SelectedDevice.Device;
            }
            else
                _devHost = null;
            DeriveDestPath();
            if (this.SelectedDevice != null)
                this.NeedsRefresh = true;
            else
                this.Refresh();
        }

        /// <summary>
        /// Setting a new value marks the path as chosen by the caller and asks for a refresh.
        /// Assigning the same value changes nothing.
        /// </summary>
        public override string ImportDestinationPath {
            get { return _destinationPath.Value; }
            set {
                if (_destinationPath.Value != value) {
                    _clientChangedDestPath = true;
                    _destinationPath.Value = value;
                    NeedsRefresh = true;
                }
            }
        }

        /// <summary>
        /// Builds the destination from the reports folder plus "Model_Serial"; for example, folder
        /// Reports with model M1 and serial 123 gives Reports\M1_123. A path the caller chose is
        /// kept as it is.
        /// </summary>
        private void DeriveDestPath() {
            if (_clientChangedDestPath)
                return;

            if (_devHost != null) {
                _destinationPath.Value = Path.Combine(_reportSettings.Folder, _devHost.Model + "_" + _devHost.SerialNumber);
            }
            else
                _destinationPath.Value = "";
        }

        /// <summary>
        /// Rebuilds every project from the selected device. All lists and the image cache are
        /// cleared first, so entries from a previous device never remain. IsLoading is reset in
        /// finally even when a storage app throws, but NeedsRefresh is cleared only after a full
        /// pass.
        /// </summary>
        public override void Refresh() {
            IsLoading = true;
            Logger.Debug("Refreshing...");

            _projectMap.Clear();
            _projects.Clear();
            _imageDataCache.Clear();

            try {
                if (_devHost != null) {
                    // The default project is always added first, so it exists even when no storage
                    // app lists it.
                    var defaultProject = new ProjectInfo("default");
                    defaultProject.AppSupport = _devHost.GetAppSupport();
                    _projectMap.Add("default", defaultProject);
                    _projects.Add(defaultProject);

                    foreach (var app in _devHost.StorageApps) {
                        string selectedProjectName = app.SelectedProjectName;
                        // Apps that report the same project name share one ProjectInfo entry, so
                        // data from several apps is merged into a single project.
                        foreach (string projectName in app.GetProjectNames()) {
                            ProjectInfo projectInfo = null;
                            if (!_projectMap.ContainsKey(projectName)) {
                                projectInfo = new ProjectInfo(projectName);
                                projectInfo.AppSupport = _devHost.GetAppSupport();
                                _projectMap.Add(projectName, projectInfo);
                                _projects.Add(projectInfo);
                            }
                            else
                                projectInfo = _projectMap[projectName];

                            // Microscope images are split by type into captured and tested images.
                            // Each one goes into both the All and the New lists, and ImportProject
                            // iterates the New lists.
                            IMScopeApp mScopeApp = app as IMScopeApp;
                            if(mScopeApp != null) {
                                var imageInfos = mScopeApp.GetImageInfos(projectName);
                                projectInfo.AllCapturedImageInfos.AddRange(imageInfos.OfType<MScopeCapturedImageInfo>());
                                projectInfo.NewCapturedImageInfos.AddRange(imageInfos.OfType<MScopeCapturedImageInfo>());
                                projectInfo.AllTestedImageInfos.AddRange(imageInfos.OfType<MScopeTestedImageInfo>());
                                projectInfo.NewTestedImageInfos.AddRange(imageInfos.OfType<MScopeTestedImageInfo>());
                            }

                            IPONApp ponApp = app as IPONApp;
                            if(ponApp != null) {
                                projectInfo.PONReadings.AddRange(ponApp.GetReadings(projectName));
                            }

                            IBBPowApp bbPow = app as IBBPowApp;
                            if(bbPow != null) {
                                projectInfo.BBPowReadings.AddRange(bbPow.GetReadings(projectName));
                            }

                            ILossApp loss = app as ILossApp;
                            if(loss != null) {
                                // A loss app whose name is "LOSS" in any letter case fills
                                // LossReadings. Every other loss app fills ReturnLossReadings.
                                if(loss.Name.EqualsIgnoreCase("LOSS"))
                                    projectInfo.LossReadings.AddRange(loss.GetReadings(projectName));
                                else
                                    projectInfo.ReturnLossReadings.AddRange(loss.GetReadings(projectName));
                            }

                            ITier1App tier1 = app as ITier1App;
                            if(tier1 != null) {
                                projectInfo.Tier1Measurements.AddRange(tier1.GetMeasurements(projectName));
                            }

                            ITier1MFRApp tier1MFR = app as ITier1MFRApp;
                            if(tier1MFR != null) {
                                projectInfo.Tier1MFRMeasurements.AddRange(tier1MFR.GetMeasurements(projectName));
                            }

                            // Recomputes the entry's counts after each app adds data.
                            // ImportProject later takes their New values as stage targets.
                            projectInfo.UpdateCounts();
                        }
                        // The app's selected project, read before the project loop, is written
                        // back afterwards, so the device's selection is left as it was found.
                        app.SelectedProjectName = selectedProjectName;
                    }

                    // Fiber IDs that have both a new tested image and a Tier1 measurement. For
                    // example, tested fibers {A, B} and Tier1 fibers {B, C} give {B}, so B's
                    // inspection report goes into the linked sub-folder.
                    foreach (var projectInfo in _projects) {
                        projectInfo.Tier1LinkedInspFiberIDs.AddRange(
                            (from tMeasurement in projectInfo.NewTestedImageInfos
                            select tMeasurement.FiberID).Intersect(
                            from t1Measurement in projectInfo.Tier1Measurements
                            select t1Measurement.FiberID));
                    }

                }
                NeedsRefresh = false;
            }
            finally {
                IsLoading = false;
                Logger.Debug("Finished refreshing");
            }
        }

        /// <summary>
        /// Writes one inspection report for a tested image and updates the inspection counters. The
        /// XML report goes through SingleFiberReport.xslt into HTML and then, when the format is
        /// PDF, into a PDF. A failure is logged, tracked and listed in FailedImports, and the
        /// import goes on. A cancel during conflict resolution returns before any counter changes.
        /// </summary>
        private void GenerateReport(ProjectImportOperation curOp, MScopeTestedImageInfo imageInfo, ISet<string> tier1LinkedInspections, IUserInfo userInfo) {
            if (_devHost == null)
                return;

            if (curOp == null)
                throw new ArgumentNullException("curOp");
            if (imageInfo == null)
                throw new ArgumentNullException("imageInfo");
            if (tier1LinkedInspections == null)
                throw new ArgumentNullException("tier1LinkedInspections");
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");

            string fileName = GetFileName(imageInfo);

            string filePath = null;
            bool error = false;

            try {
                // Fibers that also have a Tier1 measurement go into the linked sub-folder; all
                // others go straight into the project folder.
                if (tier1LinkedInspections.Contains(imageInfo.FiberID))
                    filePath = Path.Combine(ImportDestinationPath, imageInfo.ProjectName, Tier1LinkedInspSubFolder, fileName);
                else
                    filePath = Path.Combine(ImportDestinationPath, imageInfo.ProjectName, fileName);
                // Returns null for Skip or CancelAll, a new name for Rename, or the same path for
                // Replace, which means the existing file is overwritten.
                filePath = ResolveFilePath(filePath, curOp);
                if (curOp.Cancel)
                    return;

                if (filePath != null) {
                    MScopeTestedImageData imageData = GetImageData(imageInfo) as MScopeTestedImageData;
                    // The data is cached only when the device supports Tier1, because only the
                    // Tier1 reports read it again.
                    if(_devHost.GetAppSupport().Tier1)
                        _imageDataCache[imageInfo.GetStorageName()] = imageData;
                    var reportInfo = ENIReportInfoGenerator.BuildInspectionReportInfo(imageData, _devHost.GetDeviceInfo(), userInfo);
                    // The user info object is attached only when the option is on. The flag itself
                    // is always copied so the report generator sees the choice.
                    if (IncludeFCProUserInfo)
                        reportInfo.UserInfo = userInfo;
                    reportInfo.FileName = fileName;
                    reportInfo.Format = _reportSettings.Format;
                    reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                    reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;

                    var xmlResult = new InspectionReportXmlGenerator().GenerateXml(reportInfo);

                    // The HTML is written next to the target with an .html extension. For example,
                    // target MSCOPE-F1-7.pdf gives MSCOPE-F1-7.html, which ConvertHtmlToPDF then
                    // turns into MSCOPE-F1-7.pdf.
                    var htmlFilePath = Path.ChangeExtension(filePath, ".html");
                    var xsltFilePath = Path.Combine(FCProEnvironment.InstallDirectory, "SingleFiberReport.xslt");

                    ReportUtils.TransformToHtml(xmlResult, xsltFilePath, htmlFilePath);

                    if (_reportSettings.Format == ReportFormat.Pdf)
                        ConvertHtmlToPDF(htmlFilePath, reportInfo.JSONData);
                }
            }
            catch (Exception ex) {
                // Error text names the project, fiber and internal ID, so the failed image can be
                // found in the log.
                var desc = string.Format("Error importing tested image {0}.{1}.{2}", imageInfo.ProjectName, imageInfo.FiberID, imageInfo.InternalID);
                Logger.Error(desc, ex);
                curOp.FailedImports.Add(fileName);
                error = true;

                TrackImportError(desc, curOp.UID, ex);
            }

            // Each image adds exactly one to Error, Imported or Skipped. A null path after
            // resolution means the user chose to skip it.
            var counts = curOp.InspectionCounts;
            if (error)
                counts.Error++;
            else if (filePath != null)
                counts.Imported++;
            else
                counts.Skipped++;

            // Closes the stage on its last item. For example, with Target 5 and 4 imported plus 1
            // error, the status becomes CompleteWithError.
            if (counts.Imported + counts.Skipped + counts.Error == counts.Target) {
                counts.Status = counts.Error == 0 ? ProjectImportStatus.Complete : ProjectImportStatus.CompleteWithError;
            }

            RaiseImportProgressUpdated(curOp);
        }

        /// <summary>
        /// Saves a captured image as two PNG files, low and high magnification, each tagged with
        /// the same JSON data. The two files are resolved and written in separate try blocks, so a
        /// failure on one still allows the other. The whole image counts as a single item in the
        /// captured-image counters.
        /// </summary>
        private void SaveCapturedImages(ProjectImportOperation curOp, MScopeCapturedImageInfo imageInfo, IUserInfo userInfo) {
            if (_devHost == null)
                return;

            if (curOp == null)
                throw new ArgumentNullException("curOp");
            if (imageInfo == null)
                throw new ArgumentNullException("imageInfo");
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");
            string lowMagFileName;
            string highMagFileName;
            GetFileNames(imageInfo, out lowMagFileName, out highMagFileName);

            string lowMagFilePath = null;
            string highMagFilePath = null;
            MScopeCapturedImageData imageData = null;
            string jsonData = null;
            bool error = false;

            // Low mag
            try {
                // Read once from the device; both magnifications are taken from this one object.
                imageData = GetImageData(imageInfo) as MScopeCapturedImageData;

                lowMagFilePath = Path.Combine(ImportDestinationPath, imageInfo.ProjectName, lowMagFileName);
                highMagFilePath = Path.Combine(ImportDestinationPath, imageInfo.ProjectName, highMagFileName);

                // JSON built from the image, user and device info. It is embedded in each PNG as a
                // text tag named JSONData.
                jsonData = ENIReportInfoGenerator.BuildCapturedImageJSONData(imageInfo, userInfo, _devHost.GetDeviceInfo());

                lowMagFilePath = ResolveFilePath(lowMagFilePath, curOp);
                if (curOp.Cancel)
                    return;

                if (lowMagFilePath != null) {
                    using(var pngImage = new EVTARA.FIT.FiberChek.Graphix.PngImageBase()) {
                        // The stored bytes are decoded into an image and then saved through the
                        // PNG wrapper, so the text tag is written into the file.
                        pngImage.Image = FiberChek.Graphix.GraphicsEngine.Current.FromStream(new MemoryStream(imageData.LowMagImage));
                        pngImage.SetTextTag("JSONData", jsonData);
                        pngImage.Save(lowMagFilePath);
                    }
                }
            }
            catch (Exception ex) {
                var desc = string.Format("Error importing low mag captured image {0}.{1}.{2}", imageInfo.ProjectName, imageInfo.FiberID, imageInfo.InternalID);
                Logger.Error(desc, ex);
                curOp.FailedImports.Add(lowMagFileName);
                error = true;

                TrackImportError(desc, curOp.UID, ex);
            }

            // High mag
            try {
                // The high-mag file gets its own conflict check, so an existing low-mag file and
                // an existing high-mag file can each cause a prompt.
                highMagFilePath = ResolveFilePath(highMagFilePath, curOp);
                if (curOp.Cancel)
                    return;

                if (highMagFilePath != null) {
                    using(var pngImage = new EVTARA.FIT.FiberChek.Graphix.PngImageBase()) {
                        pngImage.Image = FiberChek.Graphix.GraphicsEngine.Current.FromStream(new MemoryStream(imageData.HighMagImage));
                        pngImage.SetTextTag("JSONData", jsonData);
                        pngImage.Save(highMagFilePath);
                    }
                }
            }
            catch (Exception ex) {
                var desc = string.Format("Error importing high mag captured image {0}.{1}.{2}", imageInfo.ProjectName, imageInfo.FiberID, imageInfo.InternalID);
                Logger.Error(desc, ex);
                curOp.FailedImports.Add(highMagFileName);
                error = true;

                TrackImportError(desc, curOp.UID, ex);
            }

            // One count per captured image. It counts as Imported when either file was written and
            // as Skipped only when both were skipped.
            var counts = curOp.CapturedImageCounts;
            if (error)
                counts.Error++;
            else if (lowMagFilePath != null || highMagFilePath != null)
                counts.Imported++;
            else
                counts.Skipped++;

            if (counts.Imported + counts.Skipped + counts.Error == counts.Target) {
                counts.Status = counts.Error == 0 ? ProjectImportStatus.Complete : ProjectImportStatus.CompleteWithError;
            }

            RaiseImportProgressUpdated(curOp);
        }

        /// <summary>
        /// Writes one PON report for all readings of the project, plus an .opm CSV file of the same
        /// data. The report uses OpticalPowerReport.xslt. The two outputs are resolved and written
        /// in separate try blocks, so a failed report does not stop the CSV file.
        /// </summary>
        private void GenerateReport(ProjectImportOperation curOp, IList<PONReadingTuple> ponReadings, IUserInfo userInfo) {
            if (_devHost == null)
                return;

            if (curOp == null)
                throw new ArgumentNullException("curOp");
            if (ponReadings == null)
                throw new ArgumentNullException("ponReadings");
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");
            string reportName;
            string opmFileName;
            // Both names come from the first reading's app name; for example, app "pon" gives
            // PON.pdf or PON.html and PON.opm.
            GetFileNames(ponReadings, out reportName, out opmFileName);

            string reportFile = null;
            string opmFile = null;
            PONReportInfo reportInfo = null;
            bool error = false;
            try {
                reportFile = Path.Combine(ImportDestinationPath, curOp.Name, reportName);
                opmFile = Path.Combine(ImportDestinationPath, curOp.Name, opmFileName);

                reportFile = ResolveFilePath(reportFile, curOp);
                if (curOp.Cancel)
                    return;

                if (reportFile != null) {
                    reportInfo = ENIReportInfoGenerator.BuildPONReportInfo(curOp.Name, ponReadings, _devHost.GetDeviceInfo(), userInfo);
                    reportInfo.FileName = reportName;
                    reportInfo.Format = _reportSettings.Format;
                    reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                    reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;

                    var xmlResult = new PONReportXmlGenerator().GenerateXml(reportInfo);

                    string htmlFile = Path.ChangeExtension(reportFile, ".html");
                    string xsltFile = Path.Combine(FCProEnvironment.InstallDirectory, "OpticalPowerReport.xslt");

                    ReportUtils.TransformToHtml(xmlResult, xsltFile, htmlFile);

                    if (_reportSettings.Format == ReportFormat.Pdf)
                        ConvertHtmlToPDF(htmlFile, reportInfo.JSONData);
                }
            }
            catch (Exception ex) {
                Logger.Error("Error generating PON report", ex);
                TrackImportError("Error generating PON report", curOp.UID, ex);
                curOp.FailedImports.Add(reportName);
                error = true;
            }

            try {
                opmFile = ResolveFilePath(opmFile, curOp);
                if (curOp.Cancel)
                    return;

                if (opmFile != null) {
                    // Built here only when the report step was skipped or failed, because the CSV
                    // table needs the same report info.
                    if(reportInfo == null) {
                        reportInfo = ENIReportInfoGenerator.BuildPONReportInfo(curOp.Name, ponReadings, _devHost.GetDeviceInfo(), userInfo);
                        reportInfo.FileName = reportName;
                        reportInfo.Format = _reportSettings.Format;
                        reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                    }
                    reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;

                    var csvTable = ENIReportInfoGenerator.BuildPONDataTable(reportInfo);

                    // Opened in overwrite mode, so if Replace is chosen for an existing .opm file,
                    // its current content is replaced by the new rows.
                    using(TextWriter writer = new StreamWriter(opmFile, false, System.Text.Encoding.UTF8)) {
                        foreach(var line in FCProRecords.DataTableToCSVFile(csvTable, false))
                            writer.WriteLine(line);
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error("Error generating PON csv file", ex);
                TrackImportError("Error generating PON csv file", curOp.UID, ex);
                curOp.FailedImports.Add(opmFileName);
                error = true;
            }

            // The readings form a single output, so on success the whole Target is marked Imported
            // or Skipped at once. An error adds only one to Error.
            var counts = curOp.PONRecordCounts;
            if (error)
                counts.Error++;
            else if (reportFile != null || opmFile != null)
                counts.Imported = counts.Target;
            else
                counts.Skipped = counts.Target;

            // The status is set here without the item-total check, because this one call handles
            // the whole stage.
            counts.Status = counts.Error == 0 ? ProjectImportStatus.Complete : ProjectImportStatus.CompleteWithError;

            RaiseImportProgressUpdated(curOp);
        }

        /// <summary>
        /// Writes the OPM report and .opm CSV file for the project's power-meter readings. It
        /// follows the same steps as the PON writer, and its file names fall back to BBPOWFULL when
        /// there are no readings.
        /// </summary>
        private void GenerateReport(ProjectImportOperation curOp, IList<BBPowReading> opmReadings, IUserInfo userInfo) {
            if (_devHost == null)
                return;

            if (curOp == null)
                throw new ArgumentNullException("curOp");
            if (opmReadings == null)
                throw new ArgumentNullException("opmReadings");
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");
            string reportName;
            string opmFileName;
            GetFileNames(opmReadings, out reportName, out opmFileName);

            string reportFile = null;
            string opmFile = null;
            BBPowReportInfo reportInfo = null;
            bool error = false;
            try {
                // Both paths sit in the project folder; only the report path is checked for
                // conflicts before the report is built.
                reportFile = Path.Combine(ImportDestinationPath, curOp.Name, reportName);
                opmFile = Path.Combine(ImportDestinationPath, curOp.Name, opmFileName);

                reportFile = ResolveFilePath(reportFile, curOp);
                if (curOp.Cancel)
                    return;

                if (reportFile != null) {
                    reportInfo = ENIReportInfoGenerator.BuildBBPowReportInfo(curOp.Name, opmReadings, _devHost.GetDeviceInfo(), userInfo);
                    reportInfo.FileName = reportName;
                    reportInfo.Format = _reportSettings.Format;
                    reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                    reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;

                    var xmlResult = new BBPowReportXmlGenerator().GenerateXml(reportInfo);

                    string htmlFile = Path.ChangeExtension(reportFile, ".html");
                    string xsltFile = Path.Combine(FCProEnvironment.InstallDirectory, "OpticalPowerReport.xslt");

                    ReportUtils.TransformToHtml(xmlResult, xsltFile, htmlFile);

                    if (_reportSettings.Format == ReportFormat.Pdf)
                        ConvertHtmlToPDF(htmlFile, reportInfo.JSONData);
                }

            }
            catch (Exception ex) {
                Logger.Error("Error generating BBPOW report", ex);
                TrackImportError("Error generating BBPOW report", curOp.UID, ex);
                curOp.FailedImports.Add(reportName);
                error = true;
            }

            try {
                opmFile = ResolveFilePath(opmFile, curOp);
                if (curOp.Cancel)
                    return;

                if (opmFile != null) {
                    // Reuses the report info from the first step when it exists; otherwise it
                    // builds the same info just for the CSV table.
                    if(reportInfo == null) {
                        reportInfo = ENIReportInfoGenerator.BuildBBPowReportInfo(curOp.Name, opmReadings, _devHost.GetDeviceInfo(), userInfo);
                        reportInfo.FileName = reportName;
                        reportInfo.Format = _reportSettings.Format;
                        reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                        reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;
                    }
                    var csvTable = ENIReportInfoGenerator.BuildBBPowDataTable(reportInfo);
                    using(TextWriter writer = new StreamWriter(opmFile, false, System.Text.Encoding.UTF8)) {
                        foreach(var line in FCProRecords.DataTableToCSVFile(csvTable, false))
                            writer.WriteLine(line);
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error("Error generating BBPOW csv file", ex);
                TrackImportError("Error generating BBPOW csv file", curOp.UID, ex);
                curOp.FailedImports.Add(opmFileName);
                error = true;
            }

            // The whole stage is closed in this one call, as in the PON writer.
            var counts = curOp.OPMRecordCounts;
            if (error)
                counts.Error++;
            else if (reportFile != null || opmFile != null)
                counts.Imported = counts.Target;
            else
                counts.Skipped = counts.Target;

            counts.Status = counts.Error == 0 ? ProjectImportStatus.Complete : ProjectImportStatus.CompleteWithError;

            RaiseImportProgressUpdated(curOp);
        }

        /// <summary>
        /// Writes one loss-type report and .opm CSV file. The same method serves both the loss and
        /// return-loss lists, and the first reading's app name decides the file names, the report
        /// title and which counters are updated.
        /// </summary>
        private void GenerateReport(ProjectImportOperation curOp, IList<LossReading> lossReadings, IUserInfo userInfo) {
            if (_devHost == null)
                return;

            if (curOp == null)
                throw new ArgumentNullException("curOp");
            if (lossReadings == null)
                throw new ArgumentNullException("lossReadings");
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");
            // Upper-cased app name of the first reading. An empty list leaves it null, and it
            // becomes "LOSS".
            string appName = null;
            if (lossReadings.Count > 0)
                appName = lossReadings[0].AppName.ToUpper();
            appName = appName ?? "LOSS";
            string reportName;
            string opmFileName;
            GetFileNames(lossReadings, out reportName, out opmFileName);

            string reportFile = null;
            string opmFile = null;
            LossReportInfo reportInfo = null;
            bool error = false;
            try {
                reportFile = Path.Combine(ImportDestinationPath, curOp.Name, reportName);
                opmFile = Path.Combine(ImportDestinationPath, curOp.Name, opmFileName);

                reportFile = ResolveFilePath(reportFile, curOp);
                if (curOp.Cancel)
                    return;

                if (reportFile != null) {
                    reportInfo = ENIReportInfoGenerator.BuildLossReportInfo(appName, curOp.Name, lossReadings, _devHost.GetDeviceInfo(), userInfo);
                    reportInfo.FileName = reportName;
                    reportInfo.Format = _reportSettings.Format;
                    reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                    reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;

                    var xmlResult = new LossReportXmlGenerator().GenerateXml(reportInfo);

                    string htmlFile = Path.ChangeExtension(reportFile, ".html");
                    string xsltFile = Path.Combine(FCProEnvironment.InstallDirectory, "OpticalPowerReport.xslt");

                    ReportUtils.TransformToHtml(xmlResult, xsltFile, htmlFile);

                    if (_reportSettings.Format == ReportFormat.Pdf)
                        ConvertHtmlToPDF(htmlFile, reportInfo.JSONData);
                }
            }
            catch (Exception ex) {
                var desc = string.Format("Error generating {0} report", appName);
                Logger.Error(desc, ex);
                TrackImportError(desc, curOp.UID, ex);
                curOp.FailedImports.Add(reportName);
                error = true;
            }

            try {
                opmFile = ResolveFilePath(opmFile, curOp);
                if (curOp.Cancel)
                    return;

                if (opmFile != null) {
                    if(reportInfo == null) {
                        reportInfo = ENIReportInfoGenerator.BuildLossReportInfo(appName, curOp.Name, lossReadings, _devHost.GetDeviceInfo(), userInfo);
                        reportInfo.FileName = reportName;
                        reportInfo.Format = _reportSettings.Format;
                        reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                        reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;
                    }
                    var csvTable = ENIReportInfoGenerator.BuildLossDataTable(reportInfo);
                    using(TextWriter writer = new StreamWriter(opmFile, false, System.Text.Encoding.UTF8)) {
                        foreach(var line in FCProRecords.DataTableToCSVFile(csvTable, false))
                            writer.WriteLine(line);
                    }
                }
            }
            catch (Exception ex) {
                var desc = string.Format("Error generating {0} csv file", appName);
                Logger.Error(desc, ex);
                TrackImportError(desc, curOp.UID, ex);
                curOp.FailedImports.Add(opmFileName);
                error = true;
            }

            // Counters are chosen by app name: "RETURNLOSS" updates the return-loss counters, and
            // any other name updates the loss counters.
            ProjectImportOperation.Counts counts;
            if (appName.EqualsIgnoreCase("RETURNLOSS"))
                counts = curOp.ReturnLossRecordCounts;
            else
                counts = curOp.LossRecordCounts;
            if (error)
                counts.Error++;
            else if (reportFile != null || opmFile != null)
                counts.Imported = counts.Target;
            else
                counts.Skipped = counts.Target;

            counts.Status = counts.Error == 0 ? ProjectImportStatus.Complete : ProjectImportStatus.CompleteWithError;

            RaiseImportProgressUpdated(curOp);
        }

        /// <summary>
        /// Writes one Tier1MFR report, named by fiber ID and the internal ID of the wavelength
        /// results. It goes through OLTS85Report.xslt and updates the Tier1MFR counters one item at
        /// a time.
        /// </summary>
        private void GenerateReport(ProjectImportOperation curOp, Tier1MFRMeasurement measurement, IList<MScopeTestedImageInfo> inspectionInfos, IUserInfo userInfo) {
            if (_devHost == null)
                return;

            if (curOp == null)
                throw new ArgumentNullException("curOp");
            if (measurement == null)
                throw new ArgumentNullException("measurement");
            if (inspectionInfos == null)
                throw new ArgumentNullException("inspectionInfos");
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");

            string fileName = GetFileName(measurement);

            string filePath = null;
            bool error = false;
            try {
                filePath = Path.Combine(ImportDestinationPath, curOp.Name, fileName);
                filePath = ResolveFilePath(filePath, curOp);
                if (curOp.Cancel)
                    return;

                if (filePath != null) {
                    List<MScopeTestedImageData> inspectionDatas = new List<MScopeTestedImageData>();

                    // The report is built from the measurement together with the device and user
                    // information.
                    var reportInfo = ENIReportInfoGenerator.BuildTier1MFRReportInfo(curOp.Name, measurement, inspectionDatas, _devHost.GetDeviceInfo(), userInfo);
                    reportInfo.FileName = fileName;
                    reportInfo.Format = _reportSettings.Format;
                    reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                    reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;

                    var xmlResult = new Tier1ReportXmlGenerator().GenerateXml(reportInfo);

                    string htmlFile = Path.ChangeExtension(filePath, ".html");
                    string xsltFile = Path.Combine(FCProEnvironment.InstallDirectory, "OLTS85Report.xslt");

                    ReportUtils.TransformToHtml(xmlResult, xsltFile, htmlFile);

                    if (_reportSettings.Format == ReportFormat.Pdf)
                        ConvertHtmlToPDF(htmlFile, reportInfo.JSONData);
                }
            }
            catch (Exception ex) {
                var desc = string.Format("Error importing Tier 1 measurement {0}", measurement.FiberID);
                Logger.Error(desc, ex);
                TrackImportError(desc, curOp.UID, ex);
                curOp.FailedImports.Add(fileName);
                error = true;
            }

            var counts = curOp.Tier1MFRRecordCounts;
            if (error)
                counts.Error++;
            else if (filePath != null)
                counts.Imported++;
            else
                counts.Skipped++;

            if (counts.Imported + counts.Skipped + counts.Error == counts.Target) {
                counts.Status = counts.Error == 0 ? ProjectImportStatus.Complete : ProjectImportStatus.CompleteWithError;
            }

            RaiseImportProgressUpdated(curOp);
        }

        /// <summary>
        /// Writes one Tier1 report for a measurement, together with the inspections of the same
        /// fiber. It goes through OLTS85Report.xslt and updates the Tier1 counters one item at a
        /// time. When the SaveRawTier1Data setting is on, the raw wavelength text is also saved in
        /// .t1olt files.
        /// </summary>
        private void GenerateReport(ProjectImportOperation curOp, Tier1Measurement measurement, IList<MScopeTestedImageInfo> inspectionInfos, IUserInfo userInfo) {
            if (_devHost == null)
                return;

            if (curOp == null)
                throw new ArgumentNullException("curOp");
            if (measurement == null)
                throw new ArgumentNullException("measurement");
            if (inspectionInfos == null)
                throw new ArgumentNullException("inspectionInfos");
            if (userInfo == null)
                throw new ArgumentNullException("userInfo");

            string fileName = GetFileName(measurement);

            string filePath = null;
            bool error = false;
            try {
                filePath = Path.Combine(ImportDestinationPath, curOp.Name, fileName);
                filePath = ResolveFilePath(filePath, curOp);
                if (curOp.Cancel)
                    return;

                if (filePath != null) {
                    List<MScopeTestedImageData> inspectionDatas = new List<MScopeTestedImageData>();
                    // Collects every tested image of this fiber. Each one is taken from the cache
                    // filled in the inspection stage and read from the device only when missing.
                    // Images whose data comes back null are left out of the report.
                    foreach(var inspInfo in inspectionInfos.Where(i => i.FiberID == measurement.FiberID)) {
                        MScopeTestedImageData inspData = _imageDataCache.Get(inspInfo.GetStorageName()) as MScopeTestedImageData;
                        if(inspData == null) {
                            inspData = GetImageData(inspInfo) as MScopeTestedImageData;
                        }
                        if(inspData != null)
                            inspectionDatas.Add(inspData);
                    }

                    var reportInfo = ENIReportInfoGenerator.BuildTier1ReportInfo(curOp.Name, measurement, inspectionDatas, _devHost.GetDeviceInfo(), userInfo);
                    reportInfo.FileName = fileName;
                    reportInfo.Format = _reportSettings.Format;
                    reportInfo.FCProAppVersion = FCProEnvironment.AppVersion;
                    reportInfo.IncludeFCProUserInfo = IncludeFCProUserInfo;

                    var xmlResult = new Tier1ReportXmlGenerator().GenerateXml(reportInfo);

                    string htmlFile = Path.ChangeExtension(filePath, ".html");
                    string xsltFile = Path.Combine(FCProEnvironment.InstallDirectory, "OLTS85Report.xslt");

                    ReportUtils.TransformToHtml(xmlResult, xsltFile, htmlFile);

                    if (_reportSettings.Format == ReportFormat.Pdf)
                        ConvertHtmlToPDF(htmlFile, reportInfo.JSONData);
                }
            }
            catch (Exception ex) {
                var desc = string.Format("Error importing Tier 1 measurement {0}", measurement.FiberID);
                Logger.Error(desc, ex);
                TrackImportError(desc, curOp.UID, ex);
                curOp.FailedImports.Add(fileName);
                error = true;
            }

            // Raw data is written without a conflict check, so an existing .t1olt file with the
            // same name is overwritten. A failure here is only logged and is not added to
            // FailedImports.
            if(FCProEnvironment.GetBool("SaveRawTier1Data")) {
                try {
                    if(measurement.Wavelength1.OriginalString != null) {
                        // File name is the escaped fiber ID plus the wavelength's internal ID; for
                        // example, fiber F1 with internal ID 7 gives F1.7.t1olt.
                        filePath = Path.Combine(ImportDestinationPath, curOp.Name, $"{measurement.Wavelength1.FiberID.EscapeFileName()}.{measurement.Wavelength1.InternalID}.t1olt");
                        File.WriteAllText(filePath, measurement.Wavelength1.OriginalString);
                    }
                    if(measurement.Wavelength2 != null && measurement.Wavelength2.OriginalString != null) {
                        filePath = Path.Combine(ImportDestinationPath, curOp.Name, $"{measurement.Wavelength2.FiberID.EscapeFileName()}.{measurement.Wavelength2.InternalID}.t1olt");
                        File.WriteAllText(filePath, measurement.Wavelength2.OriginalString);
                    }
                }
                catch(Exception ex) {
                    Logger.Error("Error saving raw t1olt result.", ex);
                }
            }

            var counts = curOp.Tier1RecordCounts;
            if (error)
                counts.Error++;
            else if (filePath != null)
                counts.Imported++;
            else
                counts.Skipped++;

            if (counts.Imported + counts.Skipped + counts.Error == counts.Target) {
                counts.Status = counts.Error == 0 ? ProjectImportStatus.Complete : ProjectImportStatus.CompleteWithError;
            }

            RaiseImportProgressUpdated(curOp);
        }

        /// <summary>
        /// Skips the event when nobody listens or when there is no operation.
        /// </summary>
        private void RaiseImportProgressUpdated(ProjectImportOperation curOp) {
            if (ImportProgressUpdated != null && curOp != null)
                ImportProgressUpdated(this, new ProjectImportEventArgs(curOp));
        }

        /// <summary>
        /// Finds the storage app by the upper-cased app name and reads the image data through its
        /// microscope interface. It returns null when no device is selected.
        /// </summary>
        private MScopeImageData GetImageData(MScopeImageInfo imageInfo) {
            if (_devHost == null)
                return null;

            return (_devHost.GetApp(imageInfo.AppName.ToUpper()) as IMScopeApp).GetImageData(imageInfo);
        }

        /// <summary>
        /// Writes the PDF beside the HTML file, with the JSON data passed along to
        /// ReportUtils.SaveHtmlAsPDF. The HTML file is kept, and a warning is logged, when no PDF
        /// appears.
        /// </summary>
        private void ConvertHtmlToPDF(string htmlFilePath, string jsonData) {
            var outputFilePath = Path.ChangeExtension(htmlFilePath, ".pdf");

            ReportUtils.SaveHtmlAsPDF(htmlFilePath, outputFilePath, jsonData);
            
            if (File.Exists(outputFilePath))
                File.Delete(htmlFilePath); // only delete HTML file if the PDF file exists
            else
                Logger.Warn("Failed to convert html file \"{0}\" to PDF.", htmlFilePath);
        }

        /// <summary>
        /// Sends an error event with the message, operation ID and exception text. A failure of the
        /// tracker is only logged, so it never breaks the import.
        /// </summary>
        private void TrackImportError(string message, string opID, Exception e) {
            try {
                Dictionary<string, string> tags = new Dictionary<string, string>();
                tags.Add("msg", message);
                tags.Add("opID", opID);
                tags.Add("ex", e.ToString());
                ActivityMonitor.Instance.TrackEvent("Import", "ENI Import Project / Error", tags);
            }
            catch (Exception ex) {
                Logger.Warn("ActivityMonitor exception", ex);
            }
        }

        /// <summary>
        /// Common name stem: upper-cased app name, escaped fiber ID and internal ID. For example,
        /// app "mscope", fiber F1 and ID 7 give MSCOPE-F1-7.
        /// </summary>
        private string GetFileNameBase(StoredMeasurement info) {
            return string.Format("{0}-{1}-{2}", info.AppName.ToUpper(), info.FiberID.EscapeFileName(), info.InternalID);
        }

        /// <summary>
        /// Adds .html for the Html format and .pdf for any other format.
        /// </summary>
        private string GetFileName(StoredMeasurement info) {
            var fileName = GetFileNameBase(info);
            if (_reportSettings.Format == ReportFormat.Html)
                return fileName + ".html";
            else
                return fileName + ".pdf";
        }

        /// <summary>
        /// The prefix comes from the first reading of the first tuple and defaults to PON when the
        /// list is empty. The report extension follows the report format, and the CSV file always
        /// ends in .opm.
        /// </summary>
        private void GetFileNames(IList<PONReadingTuple> ponReadings, out string reportName, out string opmFileName) {
            string appName = null;
            if (ponReadings.Count > 0) {
                appName = ponReadings[0].Readings[0].AppName.ToUpper();
            }
            var prefix = appName ?? "PON";
            if (_reportSettings.Format == ReportFormat.Html)
                reportName = prefix + ".html";
            else
                reportName = prefix + ".pdf";
            opmFileName = prefix + ".opm";
        }

        private void GetFileNames(IList<BBPowReading> readings, out string reportName, out string opmFileName) {
            string appName = null;
            if(readings.Count > 0) {
                appName = readings[0].AppName.ToUpper();
            }
            var prefix = appName ?? "BBPOWFULL";
            if (_reportSettings.Format == ReportFormat.Html)
                reportName = prefix + ".html";
            else
                reportName = prefix + ".pdf";
            opmFileName = prefix + ".opm";
        }

        private void GetFileNames(IList<LossReading> readings, out string reportName, out string opmFileName) {
            string appName = null;
            if(readings.Count > 0) {
                appName = readings[0].AppName.ToUpper();
            }
            var prefix = appName ?? "LOSS";
            if (_reportSettings.Format == ReportFormat.Html)
                reportName = prefix + ".html";
            else
                reportName = prefix + ".pdf";
            opmFileName = prefix + ".opm";
        }

        /// <summary>
        /// Both names share the stem and differ by a bracketed suffix; for example,
        /// MSCOPE-F1-7[lowmag].png and MSCOPE-F1-7[highmag].png.
        /// </summary>
        private void GetFileNames(MScopeCapturedImageInfo imageInfo, out string lowMagFile, out string highMagFile) {
            var prefix = GetFileNameBase(imageInfo);
            lowMagFile = prefix + "[lowmag].png";
            highMagFile = prefix + "[highmag].png";
        }

        /// <summary>
        /// Named after the fiber and the first wavelength's internal ID; for example, fiber F1 with
        /// ID 7 gives TIER1-F1-7.pdf in PDF format.
        /// </summary>
        private string GetFileName(Tier1Measurement measurement) {
            var prefix = string.Format("TIER1-{0}-{1}", measurement.FiberID.EscapeFileName(), measurement.Wavelength1.InternalID);
            if (_reportSettings.Format == ReportFormat.Html)
                prefix += ".html";
            else
                prefix += ".pdf";
            return prefix;
        }

        private string GetFileName(Tier1MFRMeasurement measurement) {
            var prefix = string.Format("TIER1-{0}-{1}", measurement.FiberID.EscapeFileName(), measurement.WavelengthResults.InternalID);
            if (_reportSettings.Format == ReportFormat.Html)
                prefix += ".html";
            else
                prefix += ".pdf";
            return prefix;
        }

        /// <summary>
        /// Builds the final file paths the import would write for the project's new items, with the
        /// same naming and sub-folder rules, and counts how many of them already exist.
        /// Intermediate .html files and raw .t1olt files are not included.
        /// </summary>
        private int CountFileNameConflicts(ProjectInfo project) {
            var modelDir = Path.Combine(ImportDestinationPath, project.Name);
            List<string> possibleConflicts = new List<string>();
            foreach(var insp in project.NewTestedImageInfos) {
                if (project.Tier1LinkedInspFiberIDs.Contains(insp.FiberID))
                    possibleConflicts.Add(Path.Combine(modelDir, Tier1LinkedInspSubFolder, GetFileName(insp)));
                else
                    possibleConflicts.Add(Path.Combine(modelDir, GetFileName(insp)));
            }
            foreach(var captured in project.NewCapturedImageInfos) {
                string lowmagFile, highmagFile;
                GetFileNames(captured, out lowmagFile, out highmagFile);
                possibleConflicts.Add(Path.Combine(modelDir, lowmagFile));
                possibleConflicts.Add(Path.Combine(modelDir, highmagFile));
            }
            if(project.PONReadings.Count > 0) {
                string ponReportFile;
                string opmFile;
                GetFileNames(project.PONReadings, out ponReportFile, out opmFile);
                possibleConflicts.Add(Path.Combine(modelDir, ponReportFile));
                possibleConflicts.Add(Path.Combine(modelDir, opmFile));
            }
            if(project.BBPowReadings.Count > 0) {
                string opReportFile;
                string opmFile;
                GetFileNames(project.BBPowReadings, out opReportFile, out opmFile);
                possibleConflicts.Add(Path.Combine(modelDir, opReportFile));
                possibleConflicts.Add(Path.Combine(modelDir, opmFile));
            }
            if(project.LossReadings.Count > 0) {
                string lossReportFile;
                string opmFile;
                GetFileNames(project.LossReadings, out lossReportFile, out opmFile);
                possibleConflicts.Add(Path.Combine(modelDir, lossReportFile));
                possibleConflicts.Add(Path.Combine(modelDir, opmFile));
            }
            if(project.ReturnLossReadings.Count > 0) {
                string returnLossReportFile;
                string opmFile;
                GetFileNames(project.ReturnLossReadings, out returnLossReportFile, out opmFile);
                possibleConflicts.Add(Path.Combine(modelDir, returnLossReportFile));
                possibleConflicts.Add(Path.Combine(modelDir, opmFile));
            }
            foreach(var tier1 in project.Tier1Measurements) {
                possibleConflicts.Add(Path.Combine(modelDir, GetFileName(tier1)));
            }
            foreach(var tier1MFR in project.Tier1MFRMeasurements) {
                possibleConflicts.Add(Path.Combine(modelDir, GetFileName(tier1MFR)));
            }
            return possibleConflicts.Count(f => File.Exists(f));
        }

        /// <summary>
        /// Decides where a file may be written. Without a conflict the path comes back unchanged.
        /// With a conflict, the user is asked through ImportFileConflict unless an earlier answer
        /// was marked as repeated, in which case that answer is used again. A cancelled operation
        /// always gives null.
        /// </summary>
        private string ResolveFilePath(string filePath, ProjectImportOperation curOp) {
            if (curOp.Cancel)
                return null;

            if (File.Exists(filePath)) {
                var renamed = filePath.FixFile();
                NameConflictResolution resolution;
                if(!curOp.FileConflictResolution.HasValue) {
                    // The remaining count excludes the current file. For example, with 3 conflicts
                    // the first prompt shows 2, and the counter then drops to 2.
                    var args = RaiseImportFileConflict(Path.GetFileName(filePath), Path.GetFileName(renamed), curOp.FileNameConflictCount - 1);
                    resolution = args.Resolution;
                    // When the answer is marked as repeated, it is stored on the operation and
                    // every later conflict in this import is settled without asking.
                    if(args.RepeatResolution)
                        curOp.FileConflictResolution = args.Resolution;
                    curOp.FileNameConflictCount -= 1;
                }
                else {
                    resolution = curOp.FileConflictResolution.Value;
                }
                // Skip and CancelAll give null, and CancelAll also cancels the operation. Rename
                // uses the new name. Replace matches no case, so the original path is returned and
                // the existing file is overwritten.
                switch (resolution) {
                    case NameConflictResolution.Skip:
                        filePath = null;
                        break;
                    case NameConflictResolution.Rename:
                        filePath = renamed;
                        break;
                    case NameConflictResolution.CancelAll:
                        filePath = null;
                        curOp.Cancel = true;
                        break;
                }
            }

            return filePath;
        }

        /// <summary>
        /// Asks listeners how to settle a conflict. With no handler attached, Replace is chosen and
        /// marked as repeated, so every later conflict in the import overwrites without asking.
        /// </summary>
        private NameConflictEventArgs RaiseImportFileConflict(string fileName, string fileNameRenamed, int remainingConflictCount) {
            NameConflictEventArgs args = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);
            if(ImportFileConflict != null)
                ImportFileConflict(this, args);
            else {
                args.Resolution = NameConflictResolution.Replace;
                args.RepeatResolution = true;
            }
            return args;
        }

        /// <summary>
        /// Builds the StrataSync description of the selected device from the stored DeviceInfo.json
        /// and the current user information. Unlike ImportProject, it does not write the file back.
        /// It returns null when no device is selected.
        /// </summary>
        public IStrataSyncDevice GetStrataSyncDevice() {
            if (SelectedDevice == null) {
                return null;
            }
            UserInfo userInfo = _userInfoStore.GetUserInfo();
            StrataSyncDevice ssDevice = new StrataSyncDevice(((IENIProjectImportWorkflow)this).SelectedDevice);
            ssDevice.addAuxDataFromFile(Path.Combine(_reportSettings.Folder, _devHost.Model + "_" + _devHost.SerialNumber, "StrataSync", "DeviceInfo.json"));
            ssDevice.fillInUserInfo(userInfo);
            ssDevice.BaseDirPath = Path.Combine(_reportSettings.Folder, _devHost.Model + "_" + _devHost.SerialNumber);
            return ssDevice;
        }
    }
}
