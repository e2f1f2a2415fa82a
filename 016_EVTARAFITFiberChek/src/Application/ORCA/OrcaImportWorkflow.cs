/*
 * Copies single-fiber inspection reports, multi-fiber connector reports, grouped reports, captured
 * images and OPM readings from the selected storage device into a dated folder, and can also erase
 * everything stored on that device. Refresh locks the device's image store, sorts the stored items
 * into per-kind lists and counts, then compares them with files already in the destination tree to
 * decide which items are new. An import builds an ImportOperation from those lists and runs it on
 * a worker thread while the caller waits on a PseudoWaitHandle; name clashes go through the
 * ImportFileConflict event and progress through ImportStatusUpdated. The delete workflow follows
 * the same lock, worker-thread and wait pattern over the same lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Forms;
using System.Security.Cryptography;

using Microsoft.Practices.Unity;

using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SST;
using LocalizationExtensions = EVTARA.FIT.DotNetCommons.LocalizationExtensions;

using EVTARA.FIT.FiberChek.Application.Connectors;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Archive;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Properties;
using EVTARA.FIT.FiberChek.Reporting;
using EVTARA.FIT.FiberChek.Reports;
using OverallResult = EVTARA.FIT.FiberChek.Inspection.OverallResult;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Keeps the lists built by the last Refresh as shared state that both the import and the
    /// delete paths read, so a change to how Refresh classifies items changes what both of them act
    /// on. The device field, the lists and _backgroundThread are used from the UI thread, from
    /// thread-pool threads (BackgroundRefresh) and from the import and delete worker threads.
    /// </summary>
    public class OrcaImportWorkflow : ImportWorkflowBase<IOrcaDevice>, IOrcaImportWorkflow
    {
        /// <summary>
        /// Source of the device list; its AvailableDevices collection is watched for arrivals and
        /// removals from construction on.
        /// </summary>
        private IOrcaDeviceManager _orcaDeviceMgr;
        /// <summary>
        /// The current selection cast to IOrcaDevice, set in OnSelectedDeviceChanged. It is null
        /// when nothing is selected or the selection is not such a device. Many methods check it
        /// for null. It is also the only device whose ImageSavedOnDevice event this object
        /// subscribes to.
        /// </summary>
        private IOrcaDevice _orcaDevice;

        /// <summary>
        /// Application settings. The constructor caches the reporting and OPM sections in the next
        /// two fields.
        /// </summary>
        private NEW.Settings.IFCProAppSettings _appSettings;
        private NEW.Settings.IReporting _reportSettings;
        private NEW.Settings.IOPM _opmSettings;
        /// <summary>
        /// Supplies the current user written into report headers, image JSON tags, OPM JSON and the
        /// device-info file.
        /// </summary>
        private IUserInfoStore _userInfoStore;

        /// <summary>
        /// Totals for everything currently stored on the device, set by Refresh. They feed the
        /// can-execute checks of both commands and the totals in ResetStatus.
        /// </summary>
        private ObservableProperty<int> _groupedInspectionReportCount;
        private ObservableProperty<int> _inspectionReportCount;
        private ObservableProperty<int> _capturedImageCount;
        private ObservableProperty<int> _opmReadingsCount;

        /// <summary>
        /// Counts of items judged not yet imported, set by the FindNew methods during Refresh.
        /// These replace the totals when ImportOnlyNewData is true.
        /// </summary>
        private ObservableProperty<int> _newInspectionReportCount;
        private ObservableProperty<int> _newCapturedImageCount;
        private ObservableProperty<int> _newGroupedReportCount;
        private ObservableProperty<int> _newOPMRecordsCount;

        /// <summary>
        /// Ungrouped Report or ReportPlus items with ConnectorIndex -1, i.e. plain single-fiber
        /// reports.
        /// </summary>
        private List<StoredImageInfo> _reportInfos;
        /// <summary>
        /// Ungrouped items whose ConnectorIndex is not -1. Among them, the ConnectorReport entries
        /// are connector summaries. The Report and ReportPlus entries sharing a summary's
        /// LongFileName are that connector's fibers.
        /// </summary>
        private List<StoredImageInfo> _connectorInfos;
        /// <summary>
        /// Plain reports and connector summaries judged new. In new-only mode this list also serves
        /// as the single-inspection list to import.
        /// </summary>
        private List<StoredImageInfo> _newReportInfos;
        /// <summary>
        /// Every report item that has a real group handle, summaries at index 0 and fibers alike.
        /// </summary>
        private List<StoredImageInfo> _groupReportInfos;
        /// <summary>
        /// Groups whose report file was not found in the destination tree with matching fiber names
        /// and times.
        /// </summary>
        private List<StoredGroupInfo> _newGroupedReportInfos;
        /// <summary>
        /// Group handle to group description as returned by the device. Its Count is the grouped
        /// report total.
        /// </summary>
        private IDictionary<string, StoredGroupInfo> _groupInfoMap;
        /// <summary>
        /// Every ImageStore item, grouped or not.
        /// </summary>
        private List<StoredImageInfo> _capturedImageInfos;
        private List<StoredImageInfo> _newCapturedImageInfos;
        /// <summary>
        /// OPM readings read from the device. Whenever the lists are cleared, this is replaced with
        /// an empty instance.
        /// </summary>
        private StoredOPMData _opmData;
        /// <summary>
        /// CSV data lines missing from the existing .opm file. It is null when no comparison could
        /// be made, and then every reading counts as new.
        /// </summary>
        private List<string> _newOPMRecords;

        private CATActionCommand _deleteAllDataCmd;
        INotificationService _noteSvc;
        /// <summary>
        /// Becomes true once ImportDestinationPath is given a different value. From then on
        /// DeriveDestPath stops replacing the destination, even when the device or the day changes.
        /// </summary>
        private bool _clientChangedDestPath;

        /// <summary>
        /// Failure list of the delete workflow, emptied by ResetStatus. The import keeps its own
        /// failures in ImportOperation.FailedItems.
        /// </summary>
        private List<string> _failedItems = new List<string>();

        #region attrs for background processing
        private IMessageBoxService _msgBoxServce;
        /// <summary>
        /// Progress state of the delete workflow. The worker thread writes it, and
        /// DeleteAllDataImpl reads it after the wait handle is set.
        /// </summary>
        private int _currentCount;
        private int _totalCount;
        private DataOperationStatus _status;
        /// <summary>
        /// Folder that device logs are copied to, recomputed by every DeriveDestPath call.
        /// </summary>
        private string _logsDestDir;

        /// <summary>
        /// Map from bare file name (case-insensitive) to every full path in the scanned tree with
        /// that name. It lets the FindNew methods look up candidates without walking the disk
        /// again. Setting it to null makes the next ScanExistingFiles rebuild it.
        /// </summary>
        private IDictionary<string, IList<string>> _existingImportedFiles;

        /// <summary>
        /// Report folder combined with the device's UniqueID. The dated default destinations are
        /// created under it, and it also holds the device-info file.
        /// </summary>
        private string _deviceRootDir;

        /// <summary>
        /// Chooses between the "new" lists and the full lists for import and for the totals in
        /// ResetStatus.
        /// </summary>
        private ObservableProperty<bool> _importOnlyNewDataProp;

        /// <summary>
        /// Runtime property scope; the delete worker reports one flag from it and then clears that
        /// flag.
        /// </summary>
        private IRuntimePropertyScope _runtimeProps;
        #endregion


        /// <summary>
        /// Steps inside run in a required order. The observable properties must exist before the
        /// evaluators that trigger on their names. Devices already present go through
        /// OnDeviceArrived before the collection is subscribed, so the initial set is handled once
        /// and later changes arrive through the event.
        /// </summary>
        public OrcaImportWorkflow(IUnityContainer container, IOrcaDeviceManager orcaDeviceMgr,
            INotificationService noteSvc,
            IMessageBoxService msgBoxSvc,
            NEW.Settings.IFCProAppSettings appSettings, ILoggerFactory loggerFactory,
            IUserInfoStore userInfoStore,
            IRuntimePropertyScope runtimeProps)
            : base(container, loggerFactory)
        {
            _appSettings = appSettings;
            _reportSettings = appSettings.Reporting;
            _opmSettings = appSettings.OPM;
            _noteSvc = noteSvc;
            _msgBoxServce = msgBoxSvc;
            _userInfoStore = userInfoStore;
            _runtimeProps = runtimeProps;

            // Runs before any device is selected. The device part of the path is therefore empty,
            // _deviceRootDir is the report folder itself, and the destination is that folder plus
            // today's date.
            DeriveDestPath();

            // The name strings given here are the names raised on change. They must match the
            // AddPropertyTrigger names below, or the can-execute checks stop updating.
            _groupedInspectionReportCount = new ObservableProperty<int>(this, "GroupedInspectionReportCount", NotifyPropertyChanged, PropertyLogger);
            _inspectionReportCount = new ObservableProperty<int>(this, "InspectionReportCount", NotifyPropertyChanged, PropertyLogger);
            _capturedImageCount = new ObservableProperty<int>(this, "CapturedImageCount", NotifyPropertyChanged, PropertyLogger);
            _opmReadingsCount = new ObservableProperty<int>(this, "OPMReadingsCount", NotifyPropertyChanged, PropertyLogger);
            
            _newInspectionReportCount = new ObservableProperty<int>(this, "NewInspectionReportCount", NotifyPropertyChanged, PropertyLogger);
            _newCapturedImageCount = new ObservableProperty<int>(this, "NewCapturedImageCount", NotifyPropertyChanged, PropertyLogger);
            _newGroupedReportCount = new ObservableProperty<int>(this, "NewGroupedReportCount", NotifyPropertyChanged, PropertyLogger);
            // Published as "NewOPMReadingsCount", the name the import evaluator listens for,
            // although the field has a different name.
            _newOPMRecordsCount = new ObservableProperty<int>(this, "NewOPMReadingsCount", NotifyPropertyChanged, PropertyLogger);
            
            _deleteAllDataCmd = new CATActionCommand(this, "DeleteAllStoredData", DeleteAllDataImpl, CommandLogger);
            // The last argument is the initial value, so new-only import is the default.
            _importOnlyNewDataProp = new ObservableProperty<bool>(this, "ImportOnlyNewData", NotifyPropertyChanged, PropertyLogger, true);
            
            // Import is enabled only with a device selected and something to import in the chosen
            // mode. Example: with ImportOnlyNewData on and all four new counts at 0, the command
            // stays disabled even when InspectionReportCount is 5.
            PropertyEvaluator<bool> propEval = new PropertyEvaluator<bool>();
            propEval.EvaluateFunction = () =>
            {
                int count = 0;
                if (ImportOnlyNewData) 
                {
                    count = NewInspectionReportCount + NewGroupedReportCount + NewCapturedImageCount + NewOPMReadingsCount;
                }
                else
                {
                    count = InspectionReportCount + GroupedInspectionReportCount + CapturedImageCount + OPMReadingsCount;
                }

                // Grouped inspection counts are added here as well, so a device holding only
                // groups still enables import.
                return (SelectedDevice != null && count > 0);
            };

            // Each property read by the function above is listed as a trigger. A property read
            // there but missing here would leave the command state stale until another trigger
            // fires.
            propEval.AddPropertyTrigger(this, "SelectedDevice");
            propEval.AddPropertyTrigger(this, "InspectionReportCount");
            propEval.AddPropertyTrigger(this, "CapturedImageCount");
            propEval.AddPropertyTrigger(this, "GroupedInspectionReportCount");
            propEval.AddPropertyTrigger(this, "OPMReadingsCount");
            propEval.AddPropertyTrigger(this, "NewInspectionReportCount");
            propEval.AddPropertyTrigger(this, "NewCapturedImageCount");
            propEval.AddPropertyTrigger(this, "NewGroupedReportCount");
            propEval.AddPropertyTrigger(this, "NewOPMReadingsCount");
            propEval.AddPropertyTrigger(this, "ImportOnlyNewData");
            _importCmd.ConfigureCanExecuteStrategy(propEval);

            // Delete looks only at the totals and ignores ImportOnlyNewData, since it erases
            // everything on the device.
            propEval = new PropertyEvaluator<bool>();
            propEval.EvaluateFunction = () =>
            {
                return (SelectedDevice != null)
                    && (InspectionReportCount
                        + GroupedInspectionReportCount
                        + CapturedImageCount
                        + OPMReadingsCount
                        > 0
                        );
            };

            propEval.AddPropertyTrigger(this, "SelectedDevice");
            propEval.AddPropertyTrigger(this, "InspectionReportCount");
            propEval.AddPropertyTrigger(this, "GroupedInspectionReportCount");
            propEval.AddPropertyTrigger(this, "CapturedImageCount");
            propEval.AddPropertyTrigger(this, "OPMReadingsCount");
            _deleteAllDataCmd.ConfigureCanExecuteStrategy(propEval);

            _orcaDeviceMgr = orcaDeviceMgr;
            // Existing devices are handled first; the collection subscription after this loop
            // covers later arrivals and removals.
            foreach (IOrcaDevice orca in _orcaDeviceMgr.AvailableDevices)
            {
                OnDeviceArrived(orca);
            }
            ((INotifyCollectionChanged)_orcaDeviceMgr.AvailableDevices).CollectionChanged += availableOrcas_CollectionChanged;

            // Empty starting collections for the lists that counts and delete read. The "new"
            // lists and _newOPMRecords are first assigned inside Refresh.
            _reportInfos = new List<StoredImageInfo>();
            _connectorInfos = new List<StoredImageInfo>();
            _capturedImageInfos = new List<StoredImageInfo>();
            _opmData = new StoredOPMData();
            _groupReportInfos = new List<StoredImageInfo>();
            _groupInfoMap = new Dictionary<string, StoredGroupInfo>(); 
        }

        /// <summary>
        /// Filters devices before they reach the base class. Screenless devices are dropped. The
        /// MPO device type is dropped unless the program runs on an internal machine with Shift
        /// held. Any other device, including ones that are not IOrcaDevice, passes through.
        /// </summary>
        protected override void OnDeviceArrived(IDataStorageDevice device)
        {
            IOrcaDevice orca = device as IOrcaDevice;

            // SmartClass-similar devices don't have any importable data or settings; they only save images.
            if (orca != null)
            {
                if (orca.IsScreenlessViper)
                {
                    return;
                }
                else
                {
                    bool hide = true;
                    // Control.ModifierKeys is read when the device arrives, so Shift has to be
                    // held at that moment for the MPO device to be listed.
                    if (FCProAppInfo.IsInternalMachine && Control.ModifierKeys == Keys.Shift)
                    {
                        hide = false;
                    }
                    if (hide && orca.DeviceType == SCFDeviceType.SmartClassMPO)
                    {
                        return;
                    }
                }
            }

            base.OnDeviceArrived(device);
        }

        /// <summary>
        /// Only the screenless check is repeated here. The removal of an MPO device is therefore
        /// still passed to the base class even when its arrival was filtered out.
        /// </summary>
        protected override void OnDeviceRemoved(IDataStorageDevice device)
        {
            IOrcaDevice orca = device as IOrcaDevice;

            // SmartClass-similar devices don't have any importable data or settings; they only save images.
            if (orca != null)
            {
                if (orca.IsScreenlessViper)
                {
                    return;
                }
            }

            base.OnDeviceRemoved(device);
        }

        /// <summary>
        /// Forwards collection changes from the device manager. Arrivals are handled before
        /// removals, so a Replace becomes an arrival of the new device followed by the removal of
        /// the old one.
        /// </summary>
        private void availableOrcas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IDataStorageDevice curNewDevice in e.NewItems)
                {
                    OnDeviceArrived(curNewDevice);
                }
            }
            if (e.OldItems != null)
            {
                foreach (IDataStorageDevice curOldDevice in e.OldItems)
                {
                    OnDeviceRemoved(curOldDevice);
                }
            }
        }

        /// <summary>
        /// Moves the ImageSavedOnDevice subscription from the old device to the new one and
        /// re-derives the paths that include the device id. With a device selected, it then only
        /// flags NeedsRefresh. With no selection, it refreshes at once, which just empties the
        /// lists and counts.
        /// </summary>
        protected override void OnSelectedDeviceChanged()
        {
            // Detaches from the previous device first, so saves on a device that is no longer
            // selected do not trigger refreshes here.
            if (_orcaDevice != null)
            {
                _orcaDevice.ImageSavedOnDevice -= orcaDevice_ImageSavedOnDevice;
            }

            if (_selectedDeviceProp.Value != null)
            {
                _orcaDevice = _selectedDeviceProp.Value.ActualDevice as IOrcaDevice;
            }
            else
            {
                _orcaDevice = null;
            }

            if (_orcaDevice != null)
            {
                _orcaDevice.ImageSavedOnDevice += orcaDevice_ImageSavedOnDevice;
            }

            // Needed because the device's UniqueID is part of _deviceRootDir, the log folder and
            // the default destination.
            DeriveDestPath();
            // Uses InspectionReportCount as the last Refresh left it. At this point that value
            // still describes the previously selected device.
            LoadModuleIfNecessary();

            if (SelectedDevice != null)
            {
                NeedsRefresh = true;
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// Set when the device saves an image while this workflow is inactive. OnIsActiveChanged
        /// consumes it and starts the deferred refresh.
        /// </summary>
        bool _refreshOnActivate;
        /// <summary>
        /// Reacts to new pictures on the selected device so the counts follow what was just
        /// captured. It refreshes at once only while the workflow is active.
        /// </summary>
        void orcaDevice_ImageSavedOnDevice(object sender, EventArgs e)
        {
            if (!IsActive)
            {
                _refreshOnActivate = true;
            }
            else
            {
                BackgroundRefresh();
            }
        }

        /// <summary>
        /// Runs Refresh on a thread-pool thread so the caller does not wait on device I/O.
        /// </summary>
        void BackgroundRefresh()
        {
            ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        Refresh();
                    }
                    catch (Exception ex)
                    {
                        // An unhandled exception on a pool thread would end the process. The
                        // exception is therefore wrapped in ThreadException and thrown inside a
                        // delegate run through the threading service instead.
                        _threadingService.InvokeAsync(new Action(() =>
                        {
                            throw new EVTARA.FIT.DotNetCommons.Threading.ThreadException(ex);
                        }));
                    }
                });
        }

        /// <summary>
        /// On the first selection that shows inspection reports, registers the inspection module's
        /// type name in the settings' RegistredDeviceModules list and resolves the module from the
        /// container. The name check keeps both steps from repeating.
        /// </summary>
        private void LoadModuleIfNecessary()
        {
            if (InspectionReportCount > 0)
            {
                string moduleName = typeof(IInspectionModule).FullName;

                if (!_appSettings.RegistredDeviceModules.Contains(moduleName))
                {
                    _appSettings.RegistredDeviceModules.Add(moduleName);
                    _container.Resolve<IInspectionModule>();
                }
            }
        }

        /// <summary>
        /// Re-reads the selected device and rebuilds every list and count, then recomputes what is
        /// new. It runs on the UI thread, on pool threads and on the import worker. Any exception
        /// while reading empties everything and is rethrown to the caller.
        /// </summary>
        public override void Refresh()
        {
            Logger.Debug("Refreshing...");
            // Stays true while the device is read. It is cleared at the end of a run that does not
            // throw.
            IsLoading = true;

            if (_orcaDevice != null)
            {
                // Local copy, so the same device is locked, read and unlocked even if the
                // selection changes during the refresh.
                IOrcaDevice dev = _orcaDevice;
                try
                {
                    // When the store cannot be locked, the lists and counts keep their previous
                    // values; only the flags at the end are reset.
                    if (dev.LockImageStore())
                    {
                        IList<StoredImageInfo> storedImageInfo = dev.GetStoredImageInfos();

                        // Optional environment switch. Without it the device's own order is kept,
                        // and that order carries into every list below.
                        if (FCProEnvironment.GetBool("Reports.Import.OrderByTimestamp"))
                        {
                            storedImageInfo = storedImageInfo.OrderBy(d => d.TimeStamp).ToList();
                        }

                        // The group map and the item lists are read under the same lock, so group
                        // counts and grouped items describe the same device state.
                        _groupInfoMap = dev.GetStoredGroupInfos();

                        // Classification rule: GroupHandle "-1" means not in a group, and
                        // ConnectorIndex -1 means not part of a multi-fiber connector. A Report
                        // with handle "-1" and index -1 lands here. The same Report with index 3
                        // goes to _connectorInfos instead.
                        _reportInfos = storedImageInfo.Where(d => (d.ImageType == StoredImageType.Report || d.ImageType == StoredImageType.ReportPlus)
                                                                  && d.GroupHandle == "-1"
                                                                  && d.ConnectorIndex == -1).ToList();
                        // Also keeps ConnectorReport summaries and ImageStore items. Later filters
                        // on ImageType decide which entries are summaries, fibers or pictures.
                        _connectorInfos = storedImageInfo.Where(d => {return (d.ImageType == StoredImageType.ConnectorReport 
                                                                                || d.ImageType == StoredImageType.ReportPlus
                                                                                || d.ImageType == StoredImageType.Report
                                                                                || d.ImageType == StoredImageType.ImageStore) 
                                                                                && d.GroupHandle == "-1" 
                                                                                && d.ConnectorIndex != -1;}).ToList();
                        // Every report kind with a real group handle, whatever its connector
                        // index.
                        _groupReportInfos = storedImageInfo.Where(d => (d.ImageType == StoredImageType.ConnectorReport || d.ImageType == StoredImageType.ReportPlus || d.ImageType == StoredImageType.Report)
                                                                  && d.GroupHandle != "-1").ToList();
                        // Pictures are taken regardless of group or connector. An ungrouped
                        // connector picture is therefore in this list and in _connectorInfos.
                        _capturedImageInfos = storedImageInfo.Where(d => d.ImageType == StoredImageType.ImageStore || d.ImageType == StoredImageType.ImageStore).ToList();
                        // May return null; the OPM count below allows for that.
                        _opmData = dev.GetOPMData();

                        // Worked example: 3 plain reports, one group with a summary at index 0 and
                        // 4 fibers, and 2 ungrouped connector summaries give 3 + 4 + 2 = 9. Group
                        // summaries are left out and their fibers are counted instead.
                        InspectionReportCount
                            = _reportInfos.Count
                              + _groupReportInfos.Count(d => d.ConnectorIndex != 0)
                              + _connectorInfos.Count(d => d.ImageType == StoredImageType.ConnectorReport);
                        // Counts groups, not the reports inside them.
                        GroupedInspectionReportCount = _groupInfoMap.Count;
                        CapturedImageCount = _capturedImageInfos.Count;
                        // A null OPM result counts as zero readings.
                        OPMReadingsCount = (_opmData != null) ? _opmData.Records.Count : 0;

                        // Re-calculate to account for already imported data
                        _existingImportedFiles = null;
                        // The order is required. The scan fills _existingImportedFiles for the
                        // later calls. FindNewReportInfos sets NewInspectionReportCount, and
                        // FindNewGroupedReportInfos then adds its fibers onto that value.
                        ScanExistingFiles();
                        FindNewReportInfos();
                        FindNewGroupedReportInfos();
                        FindNewCapturedImageInfos();
                        FindNewOPMRecords();
                    }
                }
                catch
                {
                    // On a read failure, the lists and counts are emptied before the exception is
                    // rethrown. Commands that depend on the counts then fall back to disabled.
                    _reportInfos = new List<StoredImageInfo>();
                    _connectorInfos = new List<StoredImageInfo>();
                    _groupReportInfos = new List<StoredImageInfo>();
                    _groupInfoMap = new Dictionary<string, StoredGroupInfo>();
                    _capturedImageInfos = new List<StoredImageInfo>();
                    _opmData = new StoredOPMData();

                    _newReportInfos = new List<StoredImageInfo>();
                    _newCapturedImageInfos = new List<StoredImageInfo>();

                    OPMReadingsCount = CapturedImageCount = GroupedInspectionReportCount = InspectionReportCount = 0;

                    // Rethrown to the caller. From BackgroundRefresh it reaches the
                    // threading-service path; from the import worker it reaches
                    // BackgroundImport2's catch.
                    throw;
                }
                finally
                {
                    // Runs whichever way the try ends, releasing the store for the next holder.
                    dev.UnlockImageStore();
                }
            }
            else
            {
                // No device: the same emptying as the failure path, without an exception.
                _reportInfos = new List<StoredImageInfo>();
                _connectorInfos = new List<StoredImageInfo>();
                _groupReportInfos = new List<StoredImageInfo>();
                _groupInfoMap = new Dictionary<string, StoredGroupInfo>();
                _capturedImageInfos = new List<StoredImageInfo>();
                _opmData = new StoredOPMData();

                _newReportInfos = new List<StoredImageInfo>();
                _newCapturedImageInfos = new List<StoredImageInfo>();

                OPMReadingsCount = CapturedImageCount = GroupedInspectionReportCount = InspectionReportCount = 0;
            }

            IsLoading = false;
            // Clears the deferred-refresh request raised by OnSelectedDeviceChanged.
            NeedsRefresh = false;
            Logger.Debug("Finished refreshing");
        }

        /// <summary>
        /// Builds the name map once per Refresh. When the destination is a direct child of the
        /// device root, as the default dated folder is, the whole device root is scanned, so files
        /// imported on earlier days also count as existing. A destination elsewhere is scanned on
        /// its own.
        /// </summary>
        private void ScanExistingFiles()
        {
            if (_existingImportedFiles == null)
            {
                // Reading a missing key creates and stores an empty list. The recursive scan
                // relies on this to add paths without a ContainsKey check.
                AutoAddDictionary<string, IList<string>> existingFiles
                    = new AutoAddDictionary<string, IList<string>>(() => new List<string>(), new CaseInsensitiveStringComparer());
                _existingImportedFiles = existingFiles;

                DirectoryInfo destDirInfo = new DirectoryInfo(ImportDestinationPath);
                // Requires the destination to have a parent folder, since Parent is dereferenced
                // directly.
                if (MiscUtils.PathsEqual(destDirInfo.Parent.FullName, _deviceRootDir))
                {
                    ScanExistingFiles(destDirInfo.Parent.FullName, existingFiles);
                }
                else
                {
                    ScanExistingFiles(destDirInfo.FullName, existingFiles);
                }
            }
        }

        /// <summary>
        /// Recursive walk over files and subfolders. A folder that does not exist adds nothing, so
        /// a fresh destination yields an empty map and every item counts as new.
        /// </summary>
        private static void ScanExistingFiles(string curFolder, AutoAddDictionary<string, IList<string>> files)
        {
            if (!Directory.Exists(curFolder))
            {
                return;
            }

            string[] filePaths = Directory.GetFiles(curFolder);
            foreach (string curFilePath in filePaths)
            {
                // Keys are bare file names. "A.pdf" in two dated folders gives one key holding two
                // paths, and both are examined later.
                files[Path.GetFileName(curFilePath)].Add(curFilePath);
            }

            string[] dirPaths = Directory.GetDirectories(curFolder);
            foreach (string curDirPath in dirPaths)
            {
                ScanExistingFiles(curDirPath, files);
            }
        }

        /// <summary>
        /// Finds single reports not yet in the destination. Candidates are the plain reports plus
        /// the lone fiber report of each connector that has exactly one; other connectors are left
        /// to FindNewConnectorInfos. A candidate exists when a file with its expected name, or a
        /// numbered variant, carries a header Timestamp within 60 seconds of the item's TimeStamp.
        /// </summary>
        private void FindNewReportInfos()
        {
            _newReportInfos = new List<StoredImageInfo>();
            InspectionReportParser headerExtractor = new InspectionReportParser();

            // Works on a copy so _reportInfos itself is not extended with the connector fibers.
            List<StoredImageInfo> mergedReportInfos = new List<StoredImageInfo>(_reportInfos);
            foreach (StoredImageInfo orcaFiberInfo in _connectorInfos.Where(d => d.ImageType == StoredImageType.ConnectorReport))
            {
                IList<StoredImageInfo> connectorList = _connectorInfos
                    .Where(d => d.LongFileName == orcaFiberInfo.LongFileName 
                        && d.GroupHandle == "-1" 
                        && d.ConnectorIndex > 0 
                        && (d.ImageType == StoredImageType.Report || d.ImageType == StoredImageType.ReportPlus))
                    .OrderBy(e => e.ConnectorIndex)
                    .ToList();
                // Only connectors with exactly one fiber report join this check.
                // FindNewConnectorInfos skips exactly these.
                if (connectorList.Count == 1)
                {
                    mergedReportInfos.AddRange(connectorList);
                }
            }

            foreach (StoredImageInfo curImportedReport in mergedReportInfos)
            {
                bool exists = false;

                try
                {
                    // The extension follows the current format. Files written under the other
                    // format never match, and their items show as new.
                    string ext = (_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf";
                    string detReportName = MiscUtils.EscapeFileName(curImportedReport.LongFileName + ext);
                    // The first alternate name tried is "Name (2)", then "Name (3)", and so on.
                    int detConflicts = 2;

                    // Walks "Name.pdf", "Name (2).pdf", "Name (3).pdf" while such a name exists
                    // anywhere in the scanned tree. The first absent name ends the search with
                    // exists still false.
                    while (_existingImportedFiles.ContainsKey(detReportName))
                    {
                        foreach (string existingReportPath in _existingImportedFiles[detReportName])
                        {
                            // Reads the JSON header embedded in the existing report. If it cannot
                            // be parsed, detHeader stays empty and the timestamp checks below
                            // decide alone.
                            string detHeaderStr = headerExtractor.extractJson(existingReportPath);
                            PropertyMap detHeader = new PropertyMap();
                            try
                            {
                                SSTUtils.ReadJSONString(detHeaderStr, detHeader);
                            }
                            catch
                            {
                                // File may not include header info which is ok.
                            }
                            // The saved Timestamp may be text, either a Unix time string or a
                            // parseable date, or a stored date value. Each form becomes a time
                            // difference against the device's TimeStamp.
                            if (detHeader.GetPropertyType("Timestamp") == SSTType.String)
                            {
                                var savedTime = detHeader.GetString("Timestamp");
                                if (MiscUtils.IsNullOrWhiteSpace(savedTime))
                                {
                                    continue;
                                }
                                // Example: a saved time 30 seconds after the device TimeStamp
                                // gives |30| < 60, so the report counts as already imported and
                                // the name walk stops.
                                TimeSpan timeDif = (MiscUtils.IsUnixTimeString(savedTime) ? MiscUtils.FromUnixTimeString(savedTime) : DateTimeOffset.Parse(savedTime)) - curImportedReport.TimeStamp;
                                if (Math.Abs(timeDif.TotalSeconds) < 60)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            else if (detHeader.GetPropertyType("Timestamp") == SSTType.DateTimeOffset)
                            {
                                DateTimeOffset timeSaved = detHeader.GetDate("Timestamp");
                                // Takes the DateTime part of the saved value, so the two clock
                                // readings are compared without the offset.
                                TimeSpan timeDif = timeSaved.DateTime - curImportedReport.TimeStamp;
                                if (Math.Abs(timeDif.TotalSeconds) < 60)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Fallback for any other or missing type: whatever GetDate returns
                                // is compared. A failure here goes to the outer catch.
                                if (Math.Abs((detHeader.GetDate("Timestamp") - curImportedReport.TimeStamp).TotalSeconds) < 60)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                        // A match ends the name walk; otherwise the next numbered name is tried.
                        if (exists)
                        {
                            break;
                        }
                        // Example: LongFileName "Trunk" with PDF output gives "Trunk (2).pdf" on
                        // the first pass through this line.
                        detReportName = MiscUtils.EscapeFileName(curImportedReport.LongFileName + " (" + MiscUtils.ToInvariantString(detConflicts) + ")" + ext);
                        ++detConflicts;
                    }
                }
                catch
                {
                    // not going to worry about exceptions because they have been addressed already further down the import
                    // process
                }

                // An exception before any match leaves exists false, so an item whose check throws
                // is treated as new.
                if (!exists)
                {
                    _newReportInfos.Add(curImportedReport);
                }
            }

            // Appends new multi-fiber connector summaries before the count is taken, so
            // NewInspectionReportCount includes them.
            FindNewConnectorInfos();

            NewInspectionReportCount = _newReportInfos.Count;
        }

        /// <summary>
        /// Finds pictures not yet in the destination by looking for their expected PNG names and
        /// comparing the timestamp stored in each file's JSONData tag. Any exception while checking
        /// one picture leaves it out of the new list.
        /// </summary>
        private void FindNewCapturedImageInfos()
        {
            _newCapturedImageInfos = new List<StoredImageInfo>();

            foreach (StoredImageInfo curImageInfo in _capturedImageInfos)
            {
                try
                {
                    bool exists = false;

                    // Default test: both "Name[lowmag].png" and "Name[highmag].png" must exist
                    // with a matching embedded timestamp.
                    if (HasImportedCapturedImage(MiscUtils.EscapeFileName(curImageInfo.LongFileName + "[lowmag].png"), curImageInfo.TimeStamp) &&
                        HasImportedCapturedImage(MiscUtils.EscapeFileName(curImageInfo.LongFileName + "[highmag].png"), curImageInfo.TimeStamp))
                    {
                        exists = true;
                    }

                    // Connector pictures use a different file name, and this check replaces the
                    // result above. Example: LongFileName "F1" at index 3 gives "F1-0003.png" when
                    // ungrouped and "G-F1-0003.png" in group "G". A group handle missing from the
                    // map keeps the magnification result.
                    if (curImageInfo.ConnectorIndex > 0)
                    {
                        if (curImageInfo.GroupHandle != "-1")
                        {
                            if (_groupInfoMap.ContainsKey(curImageInfo.GroupHandle))
                            {
                                exists = HasImportedCapturedImage(MiscUtils.EscapeFileName(string.Format("{0}-{1}-{2:d4}.png",
                                        _groupInfoMap[curImageInfo.GroupHandle].GroupName,
                                        curImageInfo.LongFileName,
                                        curImageInfo.ConnectorIndex)), curImageInfo.TimeStamp);
                            }
                        }
                        else
                        {
                            exists = HasImportedCapturedImage(MiscUtils.EscapeFileName(string.Format("{0}-{1:d4}.png",
                                curImageInfo.LongFileName, curImageInfo.ConnectorIndex)), curImageInfo.TimeStamp);
                        }
                    }

                    // Reached only when no exception occurred above, so a picture whose check
                    // threw is never listed as new.
                    if (!exists)
                    {
                        _newCapturedImageInfos.Add(curImageInfo);
                    }
                }
                catch
                {
                    // Can fail for a number of reasons, which we'll ignore, make no changes if we get here
                    // We're going to assume PNG only for now.
                }
            }

            NewCapturedImageCount = _newCapturedImageInfos.Count;
        }

        /// <summary>
        /// True when some file with this name has a JSONData tag whose Timestamp lies within 60
        /// seconds of the stored picture's time. Load or parse errors propagate to
        /// FindNewCapturedImageInfos.
        /// </summary>
        private bool HasImportedCapturedImage(string fileName, DateTime storedImageTimestamp)
        {
            bool hasImage = false;
            // Unknown names return false without opening any file.
            if (_existingImportedFiles.ContainsKey(fileName))
            {
                foreach (string existingImagePath in _existingImportedFiles[fileName])
                {
                    // Each same-name PNG is loaded and its "JSONData" text tag read.
                    // SaveCapturedImage writes that tag; files without it are passed over.
                    PngImageBase imageReader = new PngImageBase();
                    imageReader.Load(existingImagePath);
                    string imageHeaderString = imageReader.GetTextTag("JSONData");

                    if (!MiscUtils.IsNullOrEmpty(imageHeaderString))
                    {
                        PropertyMap imageHeader = new PropertyMap();
                        try
                        {
                            SSTUtils.ReadJSONString(imageHeaderString, imageHeader);
                        }
                        catch
                        {
                            // JSONData does not include header info which is ok.
                        }
                        // A string Timestamp goes through the same Unix-or-parse choice as report
                        // headers; any other type is read with GetDate.
                        if (imageHeader.GetPropertyType("Timestamp") == SSTType.String)
                        {
                            var savedTime = imageHeader.GetString("Timestamp");
                            TimeSpan timeDif = (MiscUtils.IsUnixTimeString(savedTime) ? MiscUtils.FromUnixTimeString(savedTime) : DateTimeOffset.Parse(savedTime)) - storedImageTimestamp;
                            if (Math.Abs(timeDif.TotalSeconds) < 60)
                            {
                                hasImage = true;
                                break;
                            }
                        }
                        else
                        {
                            if (Math.Abs((imageHeader.GetDate("Timestamp") - storedImageTimestamp).TotalSeconds) < 60)
                            {
                                hasImage = true;
                                break;
                            }
                        }
                    }
                }
            }
            return hasImage;
        }

        /// <summary>
        /// Checks multi-fiber connector summaries against existing connector reports. It compares
        /// the fiber names and times listed in a report's "Reports" header map with the fibers on
        /// the device. New summaries are appended to _newReportInfos.
        /// </summary>
        private void FindNewConnectorInfos()
        {
            InspectionReportParser headerExtractor = new InspectionReportParser();
            foreach (var connectorInfo in _connectorInfos.Where(d => d.ImageType == StoredImageType.ConnectorReport))
            {
                bool exists = false;

                var connectorList = _connectorInfos.Where(d => d.LongFileName == connectorInfo.LongFileName
                        && d.GroupHandle == "-1"
                        && d.ConnectorIndex > 0
                        && (d.ImageType == StoredImageType.Report || d.ImageType == StoredImageType.ReportPlus)).OrderBy(e => e.ConnectorIndex).ToList();

                // Connectors with exactly one fiber were handled in FindNewReportInfos. All
                // others, including summaries with no fiber reports at all, are checked here.
                if (connectorList.Count != 1)
                {
                    try
                    {
                        List<KeyValuePair<string, DateTime>> connectorReportInfos = null;

                        string ext = (_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf";
                        string detReportName = MiscUtils.EscapeFileName(connectorInfo.LongFileName + ext);
                        int detConflicts = 2;

                        while (_existingImportedFiles.ContainsKey(detReportName))
                        {
                            // The expected list is built only once a same-name file exists. Names
                            // follow the "Name-0001", "Name-0002" pattern in connector-index
                            // order, the same pattern the processing methods use for FiberName
                            // keys.
                            if (connectorReportInfos == null)
                            {
                                connectorReportInfos = new List<KeyValuePair<string, DateTime>>();
                                foreach (var connector in connectorList)
                                {
                                    string reportName = MiscUtils.EscapeFileName(string.Format("{0}-{1:d4}", connector.LongFileName, connector.ConnectorIndex));
                                    connectorReportInfos.Add(new KeyValuePair<string, DateTime>(reportName, connector.TimeStamp));
                                }
                            }

                            foreach (string existingReportPath in _existingImportedFiles[detReportName])
                            {
                                string detHeaderStr = headerExtractor.extractJson(existingReportPath);
                                PropertyMap detHeader = new PropertyMap();
                                try
                                {
                                    SSTUtils.ReadJSONString(detHeaderStr, detHeader);
                                }
                                catch
                                {
                                    // File may not include header info which is ok.
                                }
                                List<KeyValuePair<string, DateTimeOffset>> savedReportInfos = new List<KeyValuePair<string, DateTimeOffset>>();
                                // The "Reports" map of the consolidated header: one entry per
                                // fiber, keyed by fiber name, each with its own Timestamp.
                                IPropertyMap savedReports = detHeader.GetPropertyMap("Reports");
                                if (savedReports != null)
                                {
                                    foreach (PropertyMapEntry savedReportEntry in savedReports)
                                    {
                                        string connectorKey = savedReportEntry.Name;
                                        IPropertyMap savedConnector = savedReports.GetPropertyMap(connectorKey);
                                        if (savedConnector != null)
                                        {
                                            // The top-level Timestamp type of the header decides
                                            // whether each entry's Timestamp is read as text or as
                                            // a date.
                                            if (detHeader.GetPropertyType("Timestamp") == SSTType.String)
                                            {
                                                var savedTimeStr = savedConnector.GetString("Timestamp");
                                                if (savedTimeStr != null)
                                                {
                                                    if (MiscUtils.IsUnixTimeString(savedTimeStr))
                                                    {
                                                        savedReportInfos.Add(new KeyValuePair<string,DateTimeOffset>(savedReportEntry.Name, MiscUtils.FromUnixTimeString(savedTimeStr)));
                                                    }
                                                    else
                                                    {
                                                        savedReportInfos.Add(new KeyValuePair<string,DateTimeOffset>(savedReportEntry.Name, DateTimeOffset.Parse(savedTimeStr)));
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                DateTimeOffset savedTime = savedConnector.GetDate("Timestamp");
                                                savedReportInfos.Add(new KeyValuePair<string, DateTimeOffset>(savedReportEntry.Name, savedTime));
                                            }
                                        }
                                    }
                                }
                                // This is not proof that the files are exactly the same but the assumptions are made are
                                // 1) Measurment Timestamp will be very different if capture occured at different times
                                // 2) only one saved report would have this data in it.
                                if (connectorReportInfos.Count == savedReportInfos.Count)
                                {
                                    // Match rule: equal entry counts, then pairwise equal names
                                    // and times within 60 seconds after sorting the saved entries
                                    // by time. Because the expected list is in connector-index
                                    // order, a match also needs the fibers' times to rise with
                                    // their index. With no fiber reports and a file holding no
                                    // entries, both counts are 0 and the connector counts as
                                    // existing.
                                    exists = true;
                                    savedReportInfos = savedReportInfos.OrderBy(kvp => kvp.Value).ToList();
                                    for (int ic = 0; ic < connectorReportInfos.Count; ++ic)
                                    {
                                        if (connectorReportInfos[ic].Key != savedReportInfos[ic].Key)
                                        {
                                            // The names are based on connector ID's so this cannot happen, but who knows.
                                            exists = false;
                                            break;
                                        }
                                        // The cast turns the device DateTime into a DateTimeOffset
                                        // so both sides subtract as the same type.
                                        TimeSpan timeDif = ((DateTimeOffset)connectorReportInfos[ic].Value) - savedReportInfos[ic].Value;
                                        if (Math.Abs(timeDif.TotalSeconds) > 60)
                                        {
                                            exists = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (exists)
                            {
                                break;
                            }
                            // Next numbered name, as in FindNewReportInfos.
                            detReportName = MiscUtils.EscapeFileName(connectorInfo.LongFileName + " (" + MiscUtils.ToInvariantString(detConflicts) + ")" + ext);
                            ++detConflicts;
                        }
                    }
                    catch 
                    {
                        // not going to worry about exceptions because they have been addressed already further down the import
                        // process
                    }

                    // New connector summaries join the same list as new plain reports.
                    if (!exists)
                    {
                        _newReportInfos.Add(connectorInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Checks each group against existing files named after the group, using the same "Reports"
        /// header comparison as for connectors. New groups are collected, and their fibers are
        /// added to NewInspectionReportCount.
        /// </summary>
        private void FindNewGroupedReportInfos()
        {
            _newGroupedReportInfos = new List<StoredGroupInfo>();

            int newInspectionReportCount = 0;

            InspectionReportParser headerExtractor = new InspectionReportParser();
            foreach (StoredGroupInfo groupInfo in _groupInfoMap.Values)
            {
                bool exists = false;

                // Takes the group's fibers and index -1 items sorted by time, then by index.
                // Summaries at index 0 are left out.
                IList<StoredImageInfo> reportsInGroup
                        = _groupReportInfos
                            .Where(d => d.GroupHandle == groupInfo.Handle && (d.ConnectorIndex > 0 || d.ConnectorIndex < 0))
                            .OrderBy(d => d.TimeStamp)
                            .ThenBy(d => d.ConnectorIndex).ToList();

                try
                {
                    List<KeyValuePair<string, DateTime>> reportInfos = null;

                    string ext = (_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf";
                    string detReportName = MiscUtils.EscapeFileName(groupInfo.GroupName + ext);
                    int detConflicts = 2;

                    while (_existingImportedFiles.ContainsKey(detReportName))
                    {
                        if (reportInfos == null)
                        {
                            reportInfos = new List<KeyValuePair<string, DateTime>>();
                            foreach (StoredImageInfo reportInfo in reportsInGroup)
                            {
                                string reportName = MiscUtils.EscapeFileName(reportInfo.LongFileName);
                                // Example: "F1" at index 2 becomes "F1-0002"; an item at index -1
                                // keeps only its escaped name.
                                if (reportInfo.ConnectorIndex != -1)
                                {
                                    reportName = string.Format("{0}-{1:d4}", MiscUtils.EscapeFileName(reportInfo.LongFileName), reportInfo.ConnectorIndex);
                                }
                                reportInfos.Add(new KeyValuePair<string, DateTime>(reportName, reportInfo.TimeStamp));
                            }
                        }

                        foreach (string existingReportPath in _existingImportedFiles[detReportName])
                        {
                            string detHeaderStr = headerExtractor.extractJson(existingReportPath);
                            PropertyMap detHeader = new PropertyMap();
                            try
                            {
                                SSTUtils.ReadJSONString(detHeaderStr, detHeader);
                            }
                            catch
                            {
                                // File may not include header info which is ok.
                            }
                            List<KeyValuePair<string, DateTimeOffset>> savedReportInfos = new List<KeyValuePair<string, DateTimeOffset>>();
                            IPropertyMap savedReports = detHeader.GetPropertyMap("Reports");
                            if (savedReports != null)
                            {
                                foreach (PropertyMapEntry savedReportEntry in savedReports)
                                {
                                    string reportKey = savedReportEntry.Name;
                                    IPropertyMap savedReport = savedReports.GetPropertyMap(reportKey);
                                    if (savedReport != null)
                                    {
                                        if (detHeader.GetPropertyType("Timestamp") == SSTType.String)
                                        {
                                            var savedTimeStr = savedReport.GetString("Timestamp");
                                            if (savedTimeStr != null)
                                            {
                                                if (MiscUtils.IsUnixTimeString(savedTimeStr))
                                                {
                                                    savedReportInfos.Add(new KeyValuePair<string, DateTimeOffset>(savedReportEntry.Name, MiscUtils.FromUnixTimeString(savedTimeStr)));
                                                }
                                                else
                                                {
                                                    savedReportInfos.Add(new KeyValuePair<string, DateTimeOffset>(savedReportEntry.Name, DateTimeOffset.Parse(savedTimeStr)));
                                                }

                                            }
                                        }
                                        else
                                        {
                                            DateTimeOffset savedTime = savedReport.GetDate("Timestamp");
                                            savedReportInfos.Add(new KeyValuePair<string, DateTimeOffset>(savedReportEntry.Name, savedTime));
                                        }
                                    }
                                }
                            }
                            // This is not proof that the files are exactly the same but the assumptions are made are
                            // 1) Measurment Timestamp will be very different if capture occured at different times
                            // 2) only one saved report would have this data in it.
                            if (reportInfos.Count == savedReportInfos.Count)
                            {
                                // Both sides are in time order here: the expected list was sorted
                                // by TimeStamp, and the saved entries are sorted the same way.
                                // Names are therefore compared fiber by fiber in capture order.
                                exists = true;
                                savedReportInfos = savedReportInfos.OrderBy(kvp => kvp.Value).ToList();
                                for (int ri = 0; ri < reportInfos.Count; ++ri)
                                {
                                    if (reportInfos[ri].Key != savedReportInfos[ri].Key)
                                    {
                                        // The names are based on connector ID's so this cannot happen, but who knows.
                                        exists = false;
                                        break;
                                    }
                                    TimeSpan timeDif = ((DateTimeOffset)reportInfos[ri].Value) - savedReportInfos[ri].Value;
                                    if (Math.Abs(timeDif.TotalSeconds) > 60)
                                    {
                                        exists = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (exists)
                        {
                            break;
                        }
                        // Next numbered group file name, e.g. "Rack A (2).pdf".
                        detReportName = MiscUtils.EscapeFileName(groupInfo.GroupName + " (" + MiscUtils.ToInvariantString(detConflicts) + ")" + ext);
                        ++detConflicts;
                    }
                }
                catch
                {
                    // not going to worry about exceptions because they have been addressed already further down the import
                    // process
                }

                // A new group adds all its fibers to the new-inspection tally; a group found in
                // the destination adds none.
                if (!exists)
                {
                    _newGroupedReportInfos.Add(groupInfo);

                    newInspectionReportCount += reportsInGroup.Count;
                }
            }

            NewGroupedReportCount = _newGroupedReportInfos.Count;
            // Adds to the value FindNewReportInfos set, which is why Refresh calls that method
            // first.
            NewInspectionReportCount += newInspectionReportCount;
        }

        /// <summary>
        /// Decides which OPM readings are missing from the device's .opm file in the destination.
        /// The method regenerates the CSV an import would write and compares header blocks. If they
        /// match, it keeps only generated data lines that are not already present verbatim. With no
        /// file, a different header or any exception, _newOPMRecords stays null and all readings
        /// count as new.
        /// </summary>
        private void FindNewOPMRecords()
        {
            _newOPMRecords = null;

            try
            {
                // The OPM file is named after the device's UniqueID and read from the destination
                // folder itself. Files in other dated folders are not consulted.
                string opmFileName = string.Format(CultureInfo.InvariantCulture, "{0}.opm", _orcaDevice.UniqueID);
                string filePath = Path.Combine(ImportDestinationPath, opmFileName);
                if (File.Exists(filePath))
                {
                    string[] existingRecords = File.ReadAllLines(filePath);


                    // Builds exactly the lines an import would write, so the comparison is line
                    // for line in the same CSV layout.
                    var opmRecordJsonStr = OPMRecords.CreateOPMJsonString(_opmData.Records, _userInfoStore.GetUserInfo(), new StrataSyncDevice(_orcaDevice));

                    string[] fileRecords = FCProRecords.DataTableToCSVFile(OPMRecords.ToDataTable(_opmData.Records, opmRecordJsonStr), false).ToArray();

                    // A header block is the leading lines starting with "#" plus the first line
                    // after them, which is added below.
                    List<string> existingHeaderLines = existingRecords.TakeWhile(s => s != null && s.StartsWith("#")).ToList();
                    List<string> fileHeaderLines = fileRecords.TakeWhile(s => s != null && s.StartsWith("#")).ToList();

                    if (existingRecords.Length > existingHeaderLines.Count)
                    {
                        // if there are extra lines that are not comments (i.e. data lines)
                        // add it to the header lines list
                        existingHeaderLines.Add(existingRecords[existingHeaderLines.Count]);
                    }


                    if (fileRecords.Length > fileHeaderLines.Count)
                    {
                        // if there are extra lines that are not comments (i.e. data lines)
                        // add it to the header lines list
                        fileHeaderLines.Add(fileRecords[fileHeaderLines.Count]);
                    }

                    // make sure the headers match
                    if (fileHeaderLines.SequenceEqual(existingHeaderLines))
                    {
                        // Headers match: the existing data lines go into a set, and every
                        // generated data line not found there becomes new. Example: an existing
                        // file with 5 data rows and a device producing 7 rows, 5 of them identical
                        // lines, yields 2 new records.
                        _newOPMRecords = new List<string>();

                        HashSet<string> dedup = new HashSet<string>();
                        for (int i = existingHeaderLines.Count; i < existingRecords.Length; i++)
                        {
                            dedup.Add(existingRecords[i]);
                        }

                        for (int i = fileHeaderLines.Count; i < fileRecords.Length; i++)
                        {
                            if (!dedup.Contains(fileRecords[i]))
                            {
                                _newOPMRecords.Add(fileRecords[i]);
                            }
                        }
                    }
                }
            }
            catch
            {
                // will address failures later on in the import process
            }

            // A non-null list gives an exact new count, even 0.
            if (_newOPMRecords != null)
            {
                NewOPMReadingsCount = _newOPMRecords.Count;
            }
            else
            {
                // Null means no usable comparison, so every reading is offered as new.
                NewOPMReadingsCount = OPMReadingsCount;
            }
        }

        #region helper methods
        /// <summary>
        /// Configures and assigns the ImportDestinationPath to be the current date for customer to easily figure out
        /// what files loaded.
        /// </summary>
        private void DeriveDestPath()
        {
            // Today's date as yyyyMMdd with invariant digits, taken from local time when the
            // method runs.
            string destDateString = string.Format(CultureInfo.InvariantCulture, "{0:D4}{1:D2}{2:D2}",
                                                  DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            string destDeviceString = string.Empty;
            if (_orcaDevice != null)
            {
                destDeviceString = _orcaDevice.UniqueID;
            }
            // The log folder is "<AppData>\Logs\<UniqueID>_<date>", passed through
            // DuplicateNameFixer.FixDirectory with a starting number of 2.
            string logsDestDir = Path.Combine(FCProEnvironment.AppDataDirectory, "Logs", destDeviceString + "_" + destDateString);
            logsDestDir = DuplicateNameFixer.FixDirectory(logsDestDir, 2);
            _logsDestDir = logsDestDir;

            // Recomputed even when the client chose the destination, so device-info files and
            // scans still use the current device.
            _deviceRootDir = Path.Combine(_reportSettings.Folder, destDeviceString);
            // A destination chosen by the client is kept; only the log folder and device root
            // follow the new device.
            if (_clientChangedDestPath)
            {
                return;
            }
            else
            {
                // The default destination is "<report folder>\<UniqueID>\<yyyyMMdd>".
                // ScanExistingFiles recognises it as a child of the device root.
                string destPath = Path.Combine(_deviceRootDir, destDateString);
                _destinationPath.Value = (string)destPath;
            }
        }
        #endregion

        #region IImportWorkflow implementations
        /// <summary>
        /// ImportDestination override, should only be set by FCProHostControl
        /// </summary>
        public override string ImportDestinationPath
        {
            get
            {
                return _destinationPath.Value;
            }
            // Equal values are ignored, so assigning the current path neither marks it as
            // client-chosen nor refreshes. A different value is kept across later device changes.
            // Refresh then runs on the caller's thread to recompute the new counts against the new
            // folder.
            set
            {
                if (_destinationPath.Value != value)
                {
                    _clientChangedDestPath = true;
                    _destinationPath.Value = value;
                    Refresh();
                }
            }
        }
        #endregion

        /// <summary>
        /// Count properties with private setters. The ObservableProperty wrappers raise the change
        /// notifications that the command evaluators listen for.
        /// </summary>
        public int GroupedInspectionReportCount
        {
            get { return _groupedInspectionReportCount.Value; }
            private set { _groupedInspectionReportCount.Value = value; }
        }

        public int InspectionReportCount
        {
            get { return _inspectionReportCount.Value; }
            private set { _inspectionReportCount.Value = value; }
        }

        public int CapturedImageCount
        {
            get { return _capturedImageCount.Value; }
            private set { _capturedImageCount.Value = value; }
        }

        public int OPMReadingsCount
        {
            get { return _opmReadingsCount.Value; }
            private set { _opmReadingsCount.Value = value; }
        }


        public int NewInspectionReportCount
        {
            get { return _newInspectionReportCount.Value; }
            private set { _newInspectionReportCount.Value = value; }
        }

        public int NewCapturedImageCount
        {
            get { return _newCapturedImageCount.Value; }
            private set { _newCapturedImageCount.Value = value; }
        }

        public int NewGroupedReportCount
        {
            get { return _newGroupedReportCount.Value; }
            private set { _newGroupedReportCount.Value = value; }
        }

        /// <summary>
        /// Exposed under the name the import evaluator triggers on, backed by _newOPMRecordsCount.
        /// </summary>
        public int NewOPMReadingsCount
        {
            get { return _newOPMRecordsCount.Value; }
            private set { _newOPMRecordsCount.Value = value; }
        }

        #region Multi-threaded Import
        #region IImportRouterATCommands implementations
        /// <summary>
        /// Raised when an import starts, after each item and at the end. A handler that sets
        /// CancelAll stops the import at the next check.
        /// </summary>
        public event EventHandler<ImportEventArgs> ImportStatusUpdated;

        public ICATCommand DeleteAllStoredData 
        { 
            get { return _deleteAllDataCmd; }
        }

        /// <summary>
        /// Used when building device-info objects in BackgroundImport2 and GetStrataSyncDevice.
        /// </summary>
        IOrcaDevice IOrcaImportWorkflow.SelectedDevice
        {
            get { return (IOrcaDevice)SelectedDevice; }
        }

        #endregion

        #region Cancellation workflow
        /// <summary>
        /// Raised when a delete starts, while it progresses and at the end. The delete code does
        /// not read CancelAll back; CancelDeleteAllStoredData is the way to stop it.
        /// </summary>
        public event EventHandler<ImportEventArgs> DeleteStatusUpdated;
        /// <summary>
        /// Cancels data copy operation on background thread.
        /// </summary>
        public void CancelImport()
        {
            // Aborts whatever worker the shared field holds. BackgroundImport2 turns the
            // ThreadAbortException into a Canceled status. DeleteAllDataImpl also calls this
            // before it starts its own worker.
            if (_backgroundThread != null)
            {
                try
                {
                    _backgroundThread.Abort();
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Same abort on the shared thread field; BackgroundDelete maps the abort to a Canceled
        /// status.
        /// </summary>
        public void CancelDeleteAllStoredData()
        {
            if (_backgroundThread != null)
            {
                try
                {
                    _backgroundThread.Abort();
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex.Message, ex);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Changing it re-evaluates the import command, since ImportOnlyNewData is one of its
        /// triggers.
        /// </summary>
        public bool ImportOnlyNewData
        {
            get
            {
                return _importOnlyNewDataProp.Value;
            }
            set
            {
                _importOnlyNewDataProp.Value = value;
            }
        }

        #region Multithreading specific implementations
        /// <summary>
        /// Raised from ResolveFilePath on the worker thread when a target file exists. Handlers
        /// choose a resolution and can make it apply to the rest of the run.
        /// </summary>
        public event EventHandler<NameConflictEventArgs> ImportFileConflict;

        /// <summary>
        /// The last worker started by either import or delete.
        /// </summary>
        Thread _backgroundThread;

        /// <summary>
        /// Sets up data, starts new thread for background operation
        /// </summary>
        protected override void ImportImpl()
        {
            // The import command lands here through the base class.
            ImportImpl2();
        }

        /// <summary>
        /// Resets the delete progress state. _totalCount is inspections plus pictures plus OPM
        /// readings; group counts are not included. DeleteAllDataImpl calls this too, so the delete
        /// total also follows ImportOnlyNewData. Example: new counts 2, 1 and 3 in new-only mode
        /// give 6.
        /// </summary>
        private void ResetStatus()
        {
            _status = DataOperationStatus.NotStarted;
            _currentCount = 0;
            if (ImportOnlyNewData)
            {
                _totalCount = NewInspectionReportCount + NewCapturedImageCount + NewOPMReadingsCount;
            }
            else
            {
                _totalCount = InspectionReportCount + CapturedImageCount + OPMReadingsCount;
            }
            _failedItems.Clear();
        }

        /// <summary>
        /// Runs on the caller's thread and blocks until the worker finishes. It then reports the
        /// final status, raises the completion event only on full success, and refreshes the
        /// counts. The busy indicator and the store lock are released in finally.
        /// </summary>
        protected void ImportImpl2()
        {
            ResetStatus();
            // Without a device, or with a zero total, nothing happens and no events are raised.
            if (_orcaDevice != null && _totalCount > 0)
            {
                BusyItem cursor = _noteSvc.PostBusyItem("OrcaImportWorkflow.Importing");
                try
                {
                    // The store is held locked for the whole run. The worker also locks and
                    // unlocks it itself, and this method unlocks it in finally.
                    if (_orcaDevice.LockImageStore())
                    {
                        // setup import operation data
                        var curOp = InitImportOperation();
                        curOp.Status = DataOperationStatus.Started;
                        // Reports Started with the target total, so listeners know the total
                        // before the first item.
                        RaiseImportStatusUpdate(DataOperationStatus.Started, null, 0, curOp.AllItemsCounts.Target);
                        // Created before the worker starts; the worker's finally block sets it.
                        curOp.OperationCompletedHandle = new PseudoWaitHandle();

                        _backgroundThread = new Thread(BackgroundImport2);
                        // Copies the caller's UI culture, so text localized on the worker uses the
                        // same language.
                        _backgroundThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                        // A background thread does not keep the process alive on exit.
                        _backgroundThread.IsBackground = true;
                        _backgroundThread.Start(curOp);

                        // Blocks until the worker sets the handle in its finally block.
                        curOp.OperationCompletedHandle.WaitOne();

                        RaiseImportStatusUpdate(curOp.Status, null, curOp.AllItemsCounts.Imported, curOp.AllItemsCounts.Target, curOp.FailedItems);

                        // The completion event fires only on full success. Canceled or partial
                        // runs get only the final status update.
                        if (curOp.Status == DataOperationStatus.CompletedSuccessfully)
                        {
                            RaiseImportCompletedEvent();
                        }
                        // Recomputes the new counts, so the items just imported drop out of them.
                        Refresh();
                    }
                }
                finally
                {
                    if (_orcaDevice != null)
                    {
                        _orcaDevice.UnlockImageStore();
                    }

                    cursor.Dismiss();
                }
            }
        }

        /// <summary>
        /// Snapshots the lists to import in the chosen mode and sets each category's All, New and
        /// Target counts. The Target figures add up to the total that decides success at the end.
        /// </summary>
        private ImportOperation InitImportOperation()
        {
            var curOp = new ImportOperation();
            // In new-only mode the single list already contains the new connector summaries. In
            // full mode it holds only plain reports, and summaries are handled from
            // _connectorInfos.
            curOp.SingleInspections = ImportOnlyNewData ? _newReportInfos : _reportInfos;
            curOp.InspectionGroups = ImportOnlyNewData ? _newGroupedReportInfos : _groupInfoMap.Values.ToList();
            curOp.CapturedImages = ImportOnlyNewData ? _newCapturedImageInfos : _capturedImageInfos;

            // Sort the collections to prepare for logging in the while loop
            curOp.SingleInspections = curOp.SingleInspections.OrderBy(i => i.LongFileName).ToList();
            // Sorted copies by name, so items are processed and logged alphabetically; the lists
            // Refresh built keep their order.
            curOp.InspectionGroups = curOp.InspectionGroups.OrderBy(i => i.GroupName).ToList();
            curOp.CapturedImages = curOp.CapturedImages.OrderBy(i => i.LongFileName).ToList();

            // May be null; ImportOPMRecords then writes the whole file instead of appending.
            curOp.NewOPMRecords = _newOPMRecords;
            if ( _opmData != null ) curOp.OPMRecords = _opmData.Records;

            // All is plain reports plus connector summaries. Example: 3 plain reports and 2
            // summaries give 5.
            curOp.SingleInspectionCounts.All = _reportInfos.Count + _connectorInfos.Count(d => d.ImageType == StoredImageType.ConnectorReport);
            curOp.SingleInspectionCounts.New = _newReportInfos.Count;
            // In full mode the summaries are added on top of the plain reports. In new-only mode
            // they are already counted inside the new list.
            curOp.SingleInspectionCounts.Target = ImportOnlyNewData ? curOp.SingleInspections.Count : curOp.SingleInspections.Count + _connectorInfos.Count(d => d.ImageType == StoredImageType.ConnectorReport);

            // Grouped fibers only; summaries at index 0 are not counted. New sums the fibers of
            // each new group, so a new group with one summary and 4 fibers adds 4.
            curOp.GroupedInspectionCounts.All = _groupReportInfos.Count(d => d.ConnectorIndex != 0);
            foreach (StoredGroupInfo curGroup in _newGroupedReportInfos)
            {
                curOp.GroupedInspectionCounts.New += _groupReportInfos.Count(d =>
                                                                             d.GroupHandle == curGroup.Handle
                                                                             && (d.ConnectorIndex != 0));
            }
            curOp.GroupedInspectionCounts.Target = ImportOnlyNewData ? curOp.GroupedInspectionCounts.New : curOp.GroupedInspectionCounts.All;

            // Groups count as items too, one per group report file.
            curOp.GroupCounts.All = _groupInfoMap.Count;
            curOp.GroupCounts.New = _newGroupedReportInfos.Count;
            // counts in groups include connector 0 in the count which is the summary report, information should be counted already in
            // that curOp.GroupCounts.New include
            curOp.GroupCounts.Target = curOp.InspectionGroups.Count;

            // Pictures count once each, however many PNG files they produce.
            curOp.CaptureImageCounts.All = _capturedImageInfos.Count;
            curOp.CaptureImageCounts.New = _newCapturedImageInfos.Count;
            curOp.CaptureImageCounts.Target = curOp.CapturedImages.Count;

            // New comes from NewOPMReadingsCount, which equals all readings when no comparison was
            // possible.
            curOp.OPMRecordCounts.All = _opmData.Records.Count;
            curOp.OPMRecordCounts.New = NewOPMReadingsCount;
            curOp.OPMRecordCounts.Target = ImportOnlyNewData ? NewOPMReadingsCount : _opmData.Records.Count;

            // Example in full mode: 5 single + 8 grouped fibers + 2 groups + 4 pictures + 10 OPM
            // readings give a target of 29. Imported plus skipped is measured against this figure.
            curOp.AllItemsCounts.Target = curOp.SingleInspectionCounts.Target
                                       + curOp.GroupedInspectionCounts.Target
                                       + curOp.GroupCounts.Target
                                       + curOp.CaptureImageCounts.Target
                                       + curOp.OPMRecordCounts.Target;

            return curOp;
        }

        /// <summary>
        /// Overload with no failed items.
        /// </summary>
        private bool RaiseImportStatusUpdate(DataOperationStatus status, string itemName, int currentCount, int totalCount)
        {
            return RaiseImportStatusUpdate(status, itemName, currentCount, totalCount, Enumerable.Empty<string>());
        }

        /// <summary>
        /// When called from another thread, hands the event to the threading service for the UI
        /// side. It returns the CancelAll value of the args. With no handlers it returns false, so
        /// nothing cancels.
        /// </summary>
        private bool RaiseImportStatusUpdate(DataOperationStatus status, string itemName, int currentCount, int totalCount, IEnumerable<string> failedItems)
        {
            if (ImportStatusUpdated != null)
            {
                ImportEventArgs args = new ImportEventArgs(status, itemName, currentCount, totalCount);
                args.FailedItems.AddRange(failedItems);
                // Import workers reach this branch; calls on the UI thread invoke the handlers
                // directly.
                if (_threadingService.IsInvokeRequired())
                {
                    _threadingService.Invoke(ImportStatusUpdated, this, args);
                }
                else
                {
                    ImportStatusUpdated(this, args);
                }
                return args.CancelAll;
            }
            return false;
        }

        private bool RaiseDeleteStatusUpdate(DataOperationStatus status, string itemName, int currentCount, int totalCount)
        {
            return RaiseDeleteStatusUpdate(status, itemName, currentCount, totalCount, Enumerable.Empty<string>());
        }

        private bool RaiseDeleteStatusUpdate(DataOperationStatus status, string itemName, int currentCount, int totalCount, IEnumerable<string> failedItems)
        {
            if (DeleteStatusUpdated != null)
            {
                ImportEventArgs args = new ImportEventArgs(status, itemName, currentCount, totalCount);
                args.FailedItems.AddRange(failedItems);
                if (_threadingService.IsInvokeRequired())
                {
                    _threadingService.Invoke(DeleteStatusUpdated, this, args);
                }
                else
                {
                    DeleteStatusUpdated(this, args);
                }
                return args.CancelAll;
            }
            return false;
        }

        #region import backgroundthread operation
        /// <summary>
        /// Worker body: refreshes the lists and writes the device-info file. It counts expected
        /// name conflicts, then imports singles, groups, pictures and OPM readings in that order,
        /// and copies logs. Its finally block sets the status, releases the waiting caller, logs
        /// counts and exceptions, sends a usage event and unlocks the store.
        /// </summary>
        private void BackgroundImport2(object importOperation)
        {
            ImportOperation curOp = (ImportOperation)importOperation;
            try
            {
                // Re-reads the device. curOp keeps the lists it was given, while ImportConnector,
                // the group methods and SaveCapturedImage read the fields this call rebuilds.
                Refresh();

                // If this lock fails nothing is imported. The finally block then derives the
                // status from zero counts, which gives CompletedWithErrors whenever the target is
                // above 0.
                if (_orcaDevice.LockImageStore())
                {
                    _orcaDevice.LogicalDeviceMode = OrcaLogicalDevice.NONE;

                    // Creates the full destination path; it does nothing if the path exists.
                    var destDir = Directory.CreateDirectory(ImportDestinationPath);

                    // copy device and user info to the destination directory
                    StrataSyncDevice ssDeviceInfo = new StrataSyncDevice(((IOrcaImportWorkflow)this).SelectedDevice);
                    // The device-info file under the device root is read first when present. It is
                    // then updated with the current user and paths and written back.
                    string deviceInfoJsonFile = Path.Combine(_deviceRootDir, "StrataSync\\DeviceInfo.json");
                    if (File.Exists(deviceInfoJsonFile))
                    {
                        ssDeviceInfo.readFromFile(deviceInfoJsonFile);
                    }
                    UserInfo userInfo = _userInfoStore.GetUserInfo();
                    ssDeviceInfo.fillInUserInfo(userInfo);
                    ssDeviceInfo.ImportDirPath = ImportDestinationPath;
                    ssDeviceInfo.BaseDirPath = _deviceRootDir;
                    ssDeviceInfo.writeToFile();

                    string ext = (_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf"; // we don't import csv's

                    // we're determining how many files we're going to be dealing with before we start copying so we
                    // can adjust the conflict count.
                    List<string> destPaths
                        = curOp.SingleInspections.Select(i => i.LongFileName + ext)
                            .Concat(curOp.InspectionGroups.Select(i => i.GroupName + ext))
                            .ToList();

                    // Full mode adds the connector summary names, which curOp.SingleInspections
                    // does not hold in that mode.
                    if (!ImportOnlyNewData)
                    {
                        destPaths.AddRange(_connectorInfos.Where(d => d.ImageType == StoredImageType.ConnectorReport).Select(i => i.LongFileName + ext));
                    }
                    // Each picture adds the names SaveCapturedImage might write: low, high and
                    // single image names, plus the connector name for indexes above 0. These names
                    // are only counted here; no file is created.
                    foreach (var img in curOp.CapturedImages)
                    {
                        string above = "[lowmag]";
                        string below = "[highmag]";
                        string single = "";
                        string folder = "";
                        if (img.GroupHandle != "-1")
                        {
                            single = img.GroupName + "-";
                        }
                        destPaths.Add(String.Format("{0}{1}{2}.png", single, img.LongFileName, above));
                        destPaths.Add(String.Format("{0}{1}{2}.png", single, img.LongFileName, below));
                        destPaths.Add(String.Format("{0}{1}.png", single, img.LongFileName));
                        if (img.ConnectorIndex > 0)
                        {
                            if (_groupInfoMap.ContainsKey(img.GroupHandle))
                            {
                                folder = String.Format("{0}-{1}-{2:d4}.png",
                                        _groupInfoMap[img.GroupHandle].GroupName,
                                        img.LongFileName,
                                        img.ConnectorIndex);
                                destPaths.Add(folder);
                            }
                            else
                            { 
                                folder = String.Format("{0}-{1:d4}.png", 
                                        img.LongFileName, 
                                        img.ConnectorIndex);
                                destPaths.Add(folder);
                            }
                        }
                    }

                    // Each planned name that already exists in the destination adds one to
                    // FileNameConflictCount. ResolveFilePath uses that count for the "remaining"
                    // figure it passes to the conflict handler.
                    foreach (string curPath in destPaths)
                    {
                        if (File.Exists(Path.Combine(ImportDestinationPath, MiscUtils.EscapeFileName(curPath))))
                        {
                            ++curOp.FileNameConflictCount;
                        }
                    }

                    // The OPM file counts as a possible conflict too, although the new-only append
                    // in ImportOPMRecords writes to it without asking.
                    string opmFileName = string.Format(CultureInfo.InvariantCulture, "{0}.opm", _orcaDevice.UniqueID);
                    if (File.Exists(Path.Combine(ImportDestinationPath, opmFileName)))
                    {
                        ++curOp.FileNameConflictCount;
                    }

                    // Each later stage runs only while Cancel is unset. A CancelAll from a
                    // conflict or a status handler therefore skips the rest.
                    ImportSingleInspections(curOp);
                    if (!curOp.Cancel)
                    {
                        ImportGroups(curOp);
                    }
                    if (!curOp.Cancel)
                    {
                        ImportCapturedImages(curOp);
                    }
                    if (!curOp.Cancel)
                    {
                        ImportOPMRecords(curOp);
                    }

                    // Import Logs
                    if (_orcaDevice != null)
                    {
                        // Logs are copied whether or not the run was canceled. The device's logs
                        // are deleted only when at least one was copied.
                        if (_orcaDevice.ImportLogs(_logsDestDir) > 0)
                        {
                            _orcaDevice.DeleteLogs();
                        }
                    }
                }

                // Leaving through return still runs the finally block below.
                return;
            }
            catch (Exception ex)
            {
                // Only a ThreadAbortException, from CancelImport or CancelDeleteAllStoredData,
                // counts as a cancel. Any other exception leaves the status to the counts, so it
                // gives CompletedWithErrors unless the target was already reached.
                Logger.Error("Caught exception on background thread while processing import command.", ex);
                if (ex is ThreadAbortException)
                {
                    curOp.Cancel = true;
                }
            }
            finally
            {
                if (curOp.Cancel)
                {
                    curOp.Status = DataOperationStatus.Canceled;
                }
                else if (curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped >= curOp.AllItemsCounts.Target)
                {
                    // Example: target 10, imported 7 and skipped 2 give 9 < 10, so the status is
                    // CompletedWithErrors. With 8 imported, 10 >= 10 gives CompletedSuccessfully.
                    curOp.Status = DataOperationStatus.CompletedSuccessfully;
                }
                else
                {
                    curOp.Status = DataOperationStatus.CompletedWithErrors;
                }

                // Releases ImportImpl2 before the logging below. The caller's final status update
                // and Refresh can therefore run while this thread is still logging and reporting.
                if (curOp.OperationCompletedHandle != null)
                {
                    curOp.OperationCompletedHandle.Set();
                }

                if (curOp.Cancel)
                {
                    Logger.Debug("User canceled import before it was finished");
                }

                // The same count map is logged here and sent with the usage event.
                IPropertyMap counts = FormatImportCounts(curOp);

                Logger.Debug("Imported Counts: " + SSTUtils.ToJSONString(counts, true));

                // Per-item exceptions collected by the import methods are logged here, one error
                // entry each.
                if (curOp.Exceptions.Count > 0)
                {
                    Logger.Warn("Caught {0} exceptions while processing import command:", curOp.Exceptions.Count);
                    for (int i = 0; i < curOp.Exceptions.Count; ++i)
                    {
                        Logger.Error(string.Format("Exception {0} of {1}: {2}", i + 1, curOp.Exceptions.Count, curOp.Exceptions[i].Message), curOp.Exceptions[i]);
                    }
                }

                // ACTIVITY MONITORING ---
                try
                {
                    // Usage event. Any failure while building or sending it is logged and dropped,
                    // so it cannot change the import result.
                    var props = new Dictionary<string, string>();
                    if (_orcaDevice != null) props.Add("model", _orcaDevice.DeviceType.ToString().Replace('_', '-'));
                    if (_orcaDevice != null) props.Add("serNo", _orcaDevice.Label);
                    props.Add("defDest", _clientChangedDestPath ? "false" : "true");
                    // The path is shortened to a placeholder form before it is sent.
                    props.Add("destDir", SimplifyPath(ImportDestinationPath));
                    props.Add("cancel", curOp.Cancel ? "true" : "false");
                    props.Add("onlyNewData", ImportOnlyNewData ? "true" : "false");
                    props.Add("counts", SSTUtils.ToJSONString(counts, false));
                    props.Add("failCnt", MiscUtils.ToInvariantString(curOp.FailedItems.Count));
                    props.Add("errCnt", MiscUtils.ToInvariantString(curOp.Exceptions.Count));

                    // The event name and category strings are sent exactly as written here.
                    ActivityMonitor.Instance.TrackEvent("Import", "OLP-82 Import", props);
                }
                catch (Exception ex)
                {
                    Logger.Warn("ActivityMonitor exception", ex);
                }
                // -----
                if (_orcaDevice != null)
                {
                    // The worker's own unlock, matching its lock at the start of the try.
                    _orcaDevice.UnlockImageStore();
                }
            }
        }

        /// <summary>
        /// Builds the per-category count map that is logged and sent with the usage event.
        /// </summary>
        private static IPropertyMap FormatImportCounts(ImportOperation curOp)
        {
            PropertyMap counts = new PropertyMap();

            FormatImportCount(curOp.SingleInspectionCounts, counts.SetNewPropertyMap("SingleInspections"));
            FormatImportCount(curOp.GroupedInspectionCounts, counts.SetNewPropertyMap("GroupedInspections"));
            FormatImportCount(curOp.GroupCounts, counts.SetNewPropertyMap("Groups"));
            FormatImportCount(curOp.CaptureImageCounts, counts.SetNewPropertyMap("CapturedImages"));
            FormatImportCount(curOp.OPMRecordCounts, counts.SetNewPropertyMap("OPMRecords"));

            return counts;
        }

        private static void FormatImportCount(ImportCounts counts, IPropertyMap map)
        {
            map.SetInt("All", counts.All);
            map.SetInt("New", counts.New);
            map.SetInt("Imported", counts.Imported);
            // Skipped is written only when it is above zero.
            if (counts.Skipped > 0)
            {
                map.SetInt("Skipped", counts.Skipped);
            }
            map.SetInt("Target", counts.Target);
        }

        /// <summary>
        /// Replaces a leading report folder with "%Archives%", or otherwise a leading user profile
        /// folder with "%UserProfile%". Example: report folder "D:\Reports" and path
        /// "D:\Reports\Dev1\Day" give "%Archives%\Dev1\Day".
        /// </summary>
        private string SimplifyPath(string path)
        {
            path = Path.GetFullPath(path);

            // Regex.Escape makes the folder a literal pattern, "^" anchors it at the start, and
            // IgnoreCase matches paths whatever their casing.
            var regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(Path.GetFullPath(_reportSettings.Folder)), RegexOptions.IgnoreCase);

            if (regex.IsMatch(path))
            {
                path = regex.Replace(path, "%Archives%");
            }
            else
            {
                regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), RegexOptions.IgnoreCase);

                if (regex.IsMatch(path))
                {
                    path = regex.Replace(path, "%UserProfile%");
                }
            }

            return path;
        }

        /// <summary>
        /// Imports plain reports one file each, then hands connector summaries to ImportConnector.
        /// An item whose device read fails is recorded as failed and not counted, so the run ends
        /// below its target.
        /// </summary>
        private void ImportSingleInspections(ImportOperation curOp)
        {
            // ConnectorReport summaries are skipped here; ImportConnector handles them after the
            // loop.
            foreach (StoredImageInfo curReportInfo in curOp.SingleInspections.Where(d => d.ImageType != StoredImageType.ConnectorReport))
            {
                try
                {
                    string detReportName = MiscUtils.EscapeFileName(curReportInfo.LongFileName) + ((_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf");
                    string destPath = Path.Combine(ImportDestinationPath, detReportName);
                    // Returns null for Skip or CancelAll, a different name for Rename, or the same
                    // path for Replace.
                    destPath = ResolveFilePath(destPath, curOp);

                    if (curOp.Cancel)
                    {
                        break;
                    }

                    // Skipped items count toward completion just like imported ones.
                    if (destPath == null)
                    {
                        ++curOp.SingleInspectionCounts.Skipped;
                        ++curOp.AllItemsCounts.Skipped;
                        continue;
                    }

                    CombinedInspectionResult inspection;
                    UserInfo userInfo;

                    // Reads the full inspection from the device. A disconnected device or a false
                    // return records the name as failed and adds no count.
                    if (_orcaDevice != null && _orcaDevice.IsConnected && _orcaDevice.ImportInspection(curReportInfo, out inspection, out userInfo))
                    {
                        inspection.AuxInfoPersistent.Set("OrcaDeviceType", _orcaDevice.DeviceType);

                        DoSingleReport(curReportInfo, destPath, inspection, userInfo);

                        ++curOp.SingleInspectionCounts.Imported;
                        ++curOp.AllItemsCounts.Imported;

                        curOp.Status = DataOperationStatus.Progress;
                        // Progress is imported plus skipped out of the target. The handler's
                        // CancelAll answer becomes curOp.Cancel.
                        curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, curReportInfo.LongFileName, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
                    }
                    else if (curReportInfo != null && !string.IsNullOrEmpty(curReportInfo.LongFileName))
                    {
                        curOp.FailedItems.Add(curReportInfo.LongFileName);
                    }

                    if (curOp.Cancel)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception fails only this item, and the loop moves on.
                    if (curReportInfo != null && !string.IsNullOrEmpty(curReportInfo.LongFileName))
                    {
                        curOp.FailedItems.Add(curReportInfo.LongFileName);
                    }
                    curOp.Exceptions.Add(ex);
                }
            }

            // Runs even after a break. It returns at its first item once Cancel is set.
            ImportConnector(curOp);
        }

        /// <summary>
        /// Writes one single-fiber report to filePath with one of two report engines. The new
        /// engine also gets device model, firmware and serial data. HostBusy on the device is
        /// raised for the duration of the write.
        /// </summary>
        private void DoSingleReport(StoredImageInfo info, string filePath, CombinedInspectionResult inspResult, UserInfo userInfo)
        {
            // An environment switch picks the engine. On an internal machine, holding Shift flips
            // the choice.
            bool useNewReporting = FCProEnvironment.GetBool("Reports.Simplex.Import.Single.NewEngine");

            if (FCProAppInfo.IsInternalMachine && Control.ModifierKeys == Keys.Shift)
            {
                useNewReporting = !useNewReporting;
            }

            if (useNewReporting)
            {
                var engine = new SingleFiberReportEngine()
                {
                    Result = new FiberInspection(inspResult)
                };
                engine.UserInfo = userInfo;
                engine.Options.Language = MainThread.CurrentUICulture;
                engine.Options.Culture = MainThread.CurrentCulture;
                engine.Options.Format = _reportSettings.Format;
                // Password from GetPDFPassword, or null when no protection applies.
                engine.Options.PDFPassword = GetPDFPassword();
                engine.Options.IncludeProfileCriteria = _reportSettings.IncludeProfileCriteria;
                engine.Options.SaveSupportFiles = _reportSettings.SaveSupportFiles;
                var devInfo = new EVTARA.FIT.SmartClassFiber.SCFDeviceInfo();
                devInfo.Model = EVTARA.FIT.SmartClassFiber.SCFUtils.GetDisplayModel(_orcaDevice.DeviceType);
                // The "-S" suffix is added for the one device type checked here when it is not
                // screenless.
                if (_orcaDevice.DeviceType == SCFDeviceType.Viper &&!_orcaDevice.IsScreenlessViper)
                {
                    devInfo.Model = devInfo.Model + "-S";
                }
                devInfo.FirmwareVersion = _orcaDevice.DeviceFirmwareVersion;
                devInfo.SerialNumber = _orcaDevice.Label;
                engine.DeviceInfo = devInfo;
                _orcaDevice.HostBusy = true;
                engine.GenerateReport(filePath);
                _orcaDevice.HostBusy = false;
            }
            else
            {
                // The older engine writes in the SmartClassFiber layout, using the format and
                // support-file settings.
                InspectionReport report = new InspectionReport();
                report.ReportCulture = MainThread.CurrentCulture;
                report.CombinedInspectionResult = inspResult;
                report.UserInfo = userInfo;
                report.ReportLayout = ReportLayout.SmartClassFiber;
                report.PDFPassword = GetPDFPassword();

                _orcaDevice.HostBusy = true;
                report.WriteToDisk(filePath, _reportSettings.Format, _reportSettings.SaveSupportFiles);
                _orcaDevice.HostBusy = false;
            }
        }
        /// <summary>
        /// Builds one combined report per multi-fiber connector from its summary and fiber items,
        /// using the old or new engine. Each connector counts as one imported item. Progress is
        /// reported after each connector, and a cancel returns at once.
        /// </summary>
        private void ImportConnector(ImportOperation curOp)
        {
            // New-only mode takes the summaries FindNewConnectorInfos put into SingleInspections;
            // full mode takes all summaries from _connectorInfos.
            foreach (StoredImageInfo curReportInfo in (ImportOnlyNewData ? curOp.SingleInspections.Where(d => d.ImageType == StoredImageType.ConnectorReport) : _connectorInfos.Where(d => d.ImageType == StoredImageType.ConnectorReport)))
            {
                string detReportName = MiscUtils.EscapeFileName(curReportInfo.LongFileName) + ((_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf");
                string destPath = Path.Combine(ImportDestinationPath, detReportName);
                destPath = ResolveFilePath(destPath, curOp);
                if (curOp.Cancel)
                {
                    return;
                }
                // A null path is counted as skipped only for an ungrouped summary at index 0.
                // Otherwise processing continues with a null destPath.
                if ((destPath == null) && (curReportInfo.ConnectorIndex == 0) && (curReportInfo.GroupHandle =="-1"))
                {
                    ++curOp.SingleInspectionCounts.Skipped;
                    ++curOp.AllItemsCounts.Skipped;
                    continue;
                }

                // Every ungrouped item sharing the summary's name, in connector-index order. Items
                // at index 0 are read as connector metadata by the processing methods, and the
                // rest as fibers.
                var connectorList = _connectorInfos.Where(d => d.LongFileName == curReportInfo.LongFileName 
                                && d.GroupHandle == "-1" ).OrderBy(e => e.ConnectorIndex).ToList();

                OverallResult groupResult = new OverallResult();
                UserInfo groupUserInfo = null;

                // Each report works in its own GUID-named temp cache folder.
                InspectionReport curReport = new InspectionReport(MiscUtils.PathCombine(Path.GetTempPath(), "FCProCache", Guid.NewGuid().ToString("D")));
                curReport.ReportCulture = MainThread.CurrentCulture;
                curReport.GenerateDetails = _reportSettings.GenerateDetailedReports;
                curReport.MergePDFs = _reportSettings.MergeDetailsToOneDoc;
                curReport.PDFPassword = GetPDFPassword();

                curReport.InspectionResults.SerializeOnThread = false;
                // The handler clears the result cache and unsubscribes after the write.
                curReport.WriteToDiskCompleted += report_WriteToDiskCompleted;
                if (_reportSettings.Format == ReportFormat.PDF)
                {
                    // For PDF output, detail pages and merging are turned off under the edition
                    // flag or when detailed reports are disabled.
                    if (FCProEnvironment.IsATTEdition || !_reportSettings.GenerateDetailedReports) // don't generate detail reports for ATT
                    {
                        curReport.GenerateDetails = false;
                        curReport.MergePDFs = false;
                    }
                }

                // Collects each fiber's JSONData under its fiber name for the consolidated header.
                PropertyMap reportsMap = new PropertyMap();


                bool useNewReporting = FCProEnvironment.GetBool("Reports.MPO.Import.Single.NewEngine");

                if (FCProAppInfo.IsInternalMachine && Control.ModifierKeys == Keys.Shift)
                {
                    useNewReporting = !useNewReporting;
                }

                if (useNewReporting)
                {
                    // New engine: results are placed by fiber index into the report's
                    // InspectionResults, and the user info of the last fiber read becomes the
                    // report's user.
                    groupUserInfo = ProcessMultiFiberDataNew(curOp, curReportInfo.LongFileName, connectorList, groupResult, groupUserInfo, curReport.InspectionResults, reportsMap, destPath);
                    curReport.UserInfo = groupUserInfo;
                }
                else
                {
                    // Old engine: when the metadata reports one fiber, it may write that fiber
                    // straight to destPath through DoSingleReport instead of adding it to the
                    // report.
                    groupUserInfo = ProcessMultiFiberData(curOp, curReportInfo.LongFileName, connectorList, groupResult, groupUserInfo, curReport, reportsMap, destPath); 
                }
               
                // The consolidated JSON is built only when at least one inspection and a user info
                // exist.
                if (curReport.InspectionResults.Count > 0 && groupUserInfo != null)
                {
                    curReport.ConsolidatedJSONData = CreateJsonString(groupUserInfo, groupResult, new StrataSyncDevice(_orcaDevice), reportsMap);
                }

                // With no results, as when every read failed or the single-fiber path already
                // wrote the file, no connector report is written.
                if (curReport.InspectionResults.Count > 0)
                {
                    if (_reportSettings.Format == ReportFormat.PDF)
                    {
                        curReport.MergePDFsInBackground = false;
                    }
                    _orcaDevice.HostBusy = true;
                    if (useNewReporting)
                    {
                        GenerateSingleMPOReport(curReport, destPath, _reportSettings.Format, _reportSettings.SaveSupportFiles);
                    }
                    else
                    {
                        curReport.WriteToDisk(destPath, _reportSettings.Format, _reportSettings.SaveSupportFiles);
                    }
                    _orcaDevice.HostBusy = false;
                }

                // Counted as one imported item whether or not a file was written.
                ++curOp.AllItemsCounts.Imported;
                curOp.Status = DataOperationStatus.Progress;
                curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, curReportInfo.LongFileName, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
                if (curOp.Cancel)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the engine once for the run and imports each group in name order. It stops after
        /// the first group whose processing sets Cancel.
        /// </summary>
        private void ImportGroups(ImportOperation curOp)
        {
            bool useNewReporting = FCProEnvironment.GetBool("Reports.MPO.Import.Grouped.NewEngine");

            if (FCProAppInfo.IsInternalMachine && Control.ModifierKeys == Keys.Shift)
            {
                useNewReporting = !useNewReporting;
            }

            if (useNewReporting)
            {
                // HTML output has its own switch, which can turn the new engine back off.
                if (_reportSettings.Format == ReportFormat.HTML)
                {
                    useNewReporting = FCProEnvironment.GetBool("Reports.MPO.Import.Grouped.HTML.NewEngine");
                }
            }

            foreach (StoredGroupInfo curGroup in curOp.InspectionGroups)
            {
                var reportsInGroup
                    = _groupReportInfos
                        .Where(d => d.GroupHandle == curGroup.Handle);
                // The new engine splits a group at its index-0 summaries, so it is used only when
                // some item has index 0 or above. Groups holding only index -1 items use the old
                // engine.
                if (reportsInGroup.Any(f => f.ConnectorIndex >= 0)
                    & useNewReporting)
                {
                    ImportGroupNew(curOp, curGroup);
                }
                else
                {
                    ImportGroupOld(curOp, curGroup);
                }

                if (curOp.Cancel)
                { 
                    return; 
                }
            }
        }

        /// <summary>
        /// Old-engine group import: all items of the group go into one InspectionReport written to
        /// "&lt;group name&gt;.&lt;ext&gt;". On skip, the group and its fibers count as skipped.
        /// </summary>
        private void ImportGroupOld(ImportOperation curOp, StoredGroupInfo curGroup)
        {
            var reportsInGroup
                = _groupReportInfos
                    .Where(d => d.GroupHandle == curGroup.Handle)
                    .OrderBy(d => d.TimeStamp)
                    .ThenBy(d => d.ConnectorIndex).ToList();

            string detReportName = MiscUtils.EscapeFileName(curGroup.GroupName) + ((_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf");
            string destPath = Path.Combine(ImportDestinationPath, detReportName);
            destPath = ResolveFilePath(destPath, curOp);

            if (curOp.Cancel)
            {
                return;
            }

            if (destPath == null)
            {
                ++curOp.GroupCounts.Skipped;
                ++curOp.AllItemsCounts.Skipped;
                // Skip example: 2 summaries and 8 fibers give GroupCounts.Skipped +1 and 8 grouped
                // fibers skipped, 9 items in all. This matches how InitImportOperation counted
                // them.
                int summariesInReportFileName = reportsInGroup.Count(d => d.ConnectorIndex == 0); // All of the summaries will have the same name
                curOp.GroupedInspectionCounts.Skipped += reportsInGroup.Count - summariesInReportFileName; // handled based on directory name
                curOp.AllItemsCounts.Skipped += reportsInGroup.Count - summariesInReportFileName;
                return;
            }

            OverallResult groupResult = new OverallResult();
            UserInfo groupUserInfo = null;

            InspectionReport curReport = new InspectionReport(MiscUtils.PathCombine(Path.GetTempPath(), "FCProCache", Guid.NewGuid().ToString("D")));
            curReport.ReportCulture = MainThread.CurrentCulture;
            curReport.GenerateDetails = _reportSettings.GenerateDetailedReports;
            curReport.MergePDFs = _reportSettings.MergeDetailsToOneDoc;
            curReport.PDFPassword = GetPDFPassword();

            curReport.InspectionResults.SerializeOnThread = false;
            curReport.WriteToDiskCompleted += report_WriteToDiskCompleted;
            if (_reportSettings.Format == ReportFormat.PDF)
            {
                if (FCProEnvironment.IsATTEdition || !_reportSettings.GenerateDetailedReports) // don't generate detail reports for ATT
                {
                    curReport.GenerateDetails = false;
                    curReport.MergePDFs = false;
                }
            }

            PropertyMap reportsMap = new PropertyMap();

            // connectorFilePath is null because grouped items never take the single-fiber branch
            // in ProcessMultiFiberData.
            groupUserInfo = ProcessMultiFiberData(curOp, curGroup.GroupName, reportsInGroup, groupResult, groupUserInfo, curReport, reportsMap, null);

            if (curReport.InspectionResults.Count > 0 && groupUserInfo != null)
            {
                curReport.ConsolidatedJSONData = CreateJsonString(groupUserInfo, groupResult, new StrataSyncDevice(_orcaDevice), reportsMap);
            }

            if (curReport.InspectionResults.Count > 0)
            {
                if (_reportSettings.Format == ReportFormat.PDF)
                {
                    curReport.MergePDFsInBackground = false;
                }

                _orcaDevice.HostBusy = true;
                curReport.WriteToDisk(destPath, _reportSettings.Format, _reportSettings.SaveSupportFiles);
                _orcaDevice.HostBusy = false;
            }

            // The group counts once, even when no results were written.
            ++curOp.GroupCounts.Imported;
            ++curOp.AllItemsCounts.Imported;
            curOp.Status = DataOperationStatus.Progress;
            curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, curGroup.GroupName, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
            if (curOp.Cancel)
            {
                return;
            }
        }

        /// <summary>
        /// New-engine group import: splits the group into connectors, builds one InspectionReport
        /// per connector, and passes them all to the grouped report engine for a single file.
        /// </summary>
        private void ImportGroupNew(ImportOperation curOp, StoredGroupInfo curGroup)
        {
            IList<StoredImageInfo> reportsInGroup
                    = _groupReportInfos
                        .Where(d => d.GroupHandle == curGroup.Handle)
                        .OrderBy(d => d.TimeStamp)
                        .ThenBy(d => d.ConnectorIndex).ToList();

            IList<IList<StoredImageInfo>> reportsInGroupSplitByConnector = new List<IList<StoredImageInfo>>();
            IList<StoredImageInfo> curConnectorList = null;
            // Splits the time-ordered items into one list per connector: each index-0 summary
            // starts a list and the following fibers join it. Example: S1, f1, f2, S2, f1 gives
            // [S1, f1, f2] and [S2, f1]. This relies on each summary sorting before its fibers;
            // items before the first summary are logged and dropped.
            foreach (StoredImageInfo currStoredImage in reportsInGroup)
            {
                if (currStoredImage.ConnectorIndex == 0)
                {
                    curConnectorList = new List<StoredImageInfo>();
                    curConnectorList.Add(currStoredImage);
                    reportsInGroupSplitByConnector.Add(curConnectorList);
                }
                else if (curConnectorList != null)
                {
                    curConnectorList.Add(currStoredImage);
                }
                else
                {
                    Logger.Error("curConnectorList is null. Something unknown went wrong!");
                }
            }

            string detReportName = MiscUtils.EscapeFileName(curGroup.GroupName) + ((_reportSettings.Format == ReportFormat.HTML) ? ".html" : ".pdf");
            string destPath = Path.Combine(ImportDestinationPath, detReportName);
            destPath = ResolveFilePath(destPath, curOp);

            if (curOp.Cancel)
            {
                return;
            }

            if (destPath == null)
            {
                ++curOp.GroupCounts.Skipped;
                ++curOp.AllItemsCounts.Skipped;
                // Fibers are the items minus the summaries: 6 items in 2 connectors give 4 skipped
                // fibers plus the skipped group.
                curOp.GroupedInspectionCounts.Skipped += reportsInGroup.Count - reportsInGroupSplitByConnector.Count ;// handled based on directory name
                curOp.AllItemsCounts.Skipped += reportsInGroup.Count - reportsInGroupSplitByConnector.Count;
                return;
            }

            OverallResult groupResult = new OverallResult();
            UserInfo groupUserInfo = null;

            List<InspectionReport> curInspectionReports = new List<InspectionReport>();

            PropertyMap reportsMap = new PropertyMap();

            // groupResult and groupUserInfo carry across connectors. The overall result covers the
            // whole group, and the user info of the last fiber read is kept.
            foreach (IList<StoredImageInfo> currConnectorList in reportsInGroupSplitByConnector)
            {
                InspectionReport curReport = NewInspectionReport();
                curInspectionReports.Add(curReport);

                groupUserInfo = ProcessMultiFiberDataNew(curOp, curGroup.GroupName, currConnectorList, groupResult, groupUserInfo, curReport.InspectionResults, reportsMap, null);
                curReport.UserInfo = groupUserInfo;
            }

            if (curInspectionReports.Count > 0 && groupUserInfo != null)
            {
                // Only the last report carries the consolidated JSON; GenerateGroupedMPOReport
                // reads the group-wide header from that one.
                curInspectionReports.Last().ConsolidatedJSONData = CreateJsonString(groupUserInfo, groupResult, new StrataSyncDevice(_orcaDevice), reportsMap);
            }

            _orcaDevice.HostBusy = true;
            GenerateGroupedMPOReport(curGroup.GroupName, curInspectionReports, destPath, _reportSettings.Format, _reportSettings.SaveSupportFiles);
            _orcaDevice.HostBusy = false;

            ++curOp.GroupCounts.Imported;
            ++curOp.AllItemsCounts.Imported;
            curOp.Status = DataOperationStatus.Progress;
            curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, curGroup.GroupName, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
            if (curOp.Cancel)
            {
                return;
            }
        }

        /// <summary>
        /// Creates a report in its own temp folder with the SmartFiber layout and the current PDF
        /// settings, for the grouped engine.
        /// </summary>
        private InspectionReport NewInspectionReport()
        {
            InspectionReport report = new InspectionReport(MiscUtils.PathCombine(FCProEnvironment.TempDir, Guid.NewGuid().ToString("D")));
            report.ReportCulture = MainThread.CurrentCulture;
            report.GenerateDetails = _reportSettings.GenerateDetailedReports;
            report.MergePDFs = _reportSettings.MergeDetailsToOneDoc;
            report.ReportLayout = ReportLayout.SmartFiber;
            report.PDFPassword = GetPDFPassword();

            report.InspectionResults.SerializeOnThread = false;
            if (_reportSettings.Format == ReportFormat.PDF)
            {
                if (FCProEnvironment.IsATTEdition || !_reportSettings.GenerateDetailedReports) // don't generate detail reports for ATT
                {
                    report.GenerateDetails = false;
                    report.MergePDFs = false;
                }
            }

            // Merging runs in the foreground for reports built here.
            report.MergePDFsInBackground = false;
            return report;
        }

        /// <summary>
        /// Old-engine processing of one connector or group. Index-0 items load connector metadata
        /// that applies to the fibers after them. Each fiber is read from the device, tagged and
        /// added to the report, and its JSONData is merged into reportsMap. Progress is raised per
        /// item. Returns the user info of the last fiber read, or the value passed in.
        /// </summary>
        private UserInfo ProcessMultiFiberData(ImportOperation curOp, string groupConnectorName, IList<StoredImageInfo> reportsInGroup,
                                      OverallResult overallResult, UserInfo groupUserInfo, InspectionReport report, PropertyMap reportsMap,
                                      string connectorFilePath = null)
        {
            StorageMetadata metaData = null;
            string opticalSetting = null;

            foreach (StoredImageInfo curFileInfo in reportsInGroup)
            {
                try
                {
                    // An index-0 item is the connector summary: its metadata is loaded and applies
                    // to the fibers that follow.
                    if (_orcaDevice != null && _orcaDevice.IsConnected && curFileInfo.ConnectorIndex == 0)
                    {
                        _orcaDevice.ImportConnectorMetaData(curFileInfo.Handle, out metaData);
                    }
                    else
                    {
                        CombinedInspectionResult inspection;
                        UserInfo userInfo;

                        if (_orcaDevice != null && _orcaDevice.IsConnected && _orcaDevice.ImportInspection(curFileInfo, out inspection, out userInfo))
                        {
                            if (inspection != null && inspection.CombinedEvaluation != null)
                            {
                                inspection.AuxInfoPersistent.Set("OrcaDeviceType", _orcaDevice.DeviceType);
                                // The overall result accumulates PASS or FAIL per fiber for the
                                // consolidated header.
                                overallResult.Update(inspection.CombinedEvaluation.PassesAll ? "PASS" : "FAIL");

                                int connectorIndex = curFileInfo.ConnectorIndex;

                                if (connectorIndex > 0 && inspection != null)
                                {
                                    // Example: "F1" at index 3 becomes FiberName "F1-0003", the
                                    // key later used in the "Reports" map.
                                    inspection.FiberName = string.Format("{0}-{1:D4}", MiscUtils.EscapeFileName(curFileInfo.LongFileName), connectorIndex);
                                }

                                groupUserInfo = userInfo;

                                // The optical setting persists: once a summary provides one, later
                                // fibers keep it even after metaData is cleared.
                                if (metaData != null && !MiscUtils.IsNullOrEmpty(metaData.OpticalSetting))
                                {
                                    opticalSetting = metaData.OpticalSetting;
                                }

                                if (!MiscUtils.IsNullOrEmpty(opticalSetting))
                                {
                                    inspection.AuxInfoPersistent.Set("OpticalSetting", opticalSetting);
                                }

                                inspection.AuxInfoPersistent.Set("USERINFO", userInfo);
                                inspection.AuxInfoPersistent.Set("INSPECTIONSOURCE", SCFMicroscope.INSPECTION_SOURCE.StoreAndForward);

                                // A one-fiber ungrouped connector is written as an ordinary single
                                // report to connectorFilePath instead of joining the combined
                                // report.
                                if (metaData != null && metaData.NumFibers == 1 && curFileInfo.GroupHandle == "-1")
                                {
                                    DoSingleReport(curFileInfo, connectorFilePath, inspection, userInfo);
                                }
                                else
                                {
                                    report.InspectionResults.Add(inspection);
                                    report.UserInfo = userInfo;
                                    report.ReportLayout = ReportLayout.SmartFiber;

                                    // Grouped fibers count as imported both per category and
                                    // overall. Ungrouped fibers at index 1 and above add nothing
                                    // here, since ImportConnector counts the connector once.
                                    if (curFileInfo.GroupHandle != "-1")
                                    {
                                        ++curOp.GroupedInspectionCounts.Imported;
                                        ++curOp.AllItemsCounts.Imported;
                                    }
                                    if ((curFileInfo.GroupHandle == "-1") && (curFileInfo.ConnectorIndex < 1))
                                    {
                                        ++curOp.AllItemsCounts.Imported; // fixes a .simplex header/name mismatch on import
                                    }

                                    curOp.Status = DataOperationStatus.Progress;

                                    if (metaData != null)
                                    {
                                        inspection.AuxInfoPersistent.Set("ConnectorName", metaData.DisplayName);
                                        inspection.AuxInfoPersistent.Set("ConnectorResult", MiscUtils.ToInvariantString(metaData.Result));
                                        // Cleared after the first fiber that uses it, so
                                        // ConnectorName and ConnectorResult land only on the first
                                        // fiber after each summary.
                                        metaData = null;
                                    }

                                    string jsonDataString = inspection.AuxInfoPersistent.GetString("JSONData");

                                    if (!MiscUtils.IsNullOrEmpty(jsonDataString))
                                    {
                                        try
                                        {
                                            PropertyMap jsonDataMap = new PropertyMap();
                                            SSTUtils.ReadJSONString(jsonDataString, jsonDataMap);
                                            // Each fiber's JSONData is stored under its fiber
                                            // name. CreateJsonString later places this map under
                                            // "Reports", the map the FindNew methods compare
                                            // against on the next Refresh.
                                            SSTUtils.Merge(jsonDataMap, reportsMap.SetNewPropertyMap(inspection.FiberName));
                                        }
                                        catch
                                        {
                                            // information failed to be read, but the detailed reports for individual connectors will not include extra details.
                                            // The JSONData is not normally needed since anything that can be inside a JSONData is also reported in an AuxInfo
                                            // tag.  It is possible that any other program can compile it's own JSONData data so it can theoretically be different.
                                            // We're going to ignore the failure since it's not as critical.
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The device returned an inspection without an evaluation. The
                                // item is recorded as failed, with fibers named "Name-0003".
                                curOp.Status = DataOperationStatus.Progress;
                                string name = curFileInfo.ConnectorIndex > 0 ? string.Format("{0}-{1:D4}", curFileInfo.LongFileName, curFileInfo.ConnectorIndex) : curFileInfo.LongFileName;
                                if (curFileInfo != null && !string.IsNullOrEmpty(name))
                                {
                                    curOp.FailedItems.Add(name);
                                }
                            }
                        }
                        else
                        {
                            curOp.Status = DataOperationStatus.Progress;
                            string name = curFileInfo.ConnectorIndex > 0 ? string.Format("{0}-{1:D4}", curFileInfo.LongFileName, curFileInfo.ConnectorIndex) : curFileInfo.LongFileName;
                            if (curFileInfo != null && !string.IsNullOrEmpty(name))
                            {
                                curOp.FailedItems.Add(name);
                            }
                        }
                    }
                    // Progress is reported after every item, but the loop does not stop on Cancel;
                    // callers check it after this returns.
                    curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, groupConnectorName, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
                }
                catch (Exception ex)
                {
                    // An exception fails only this item and is kept for the final log.
                    if (curFileInfo != null && !string.IsNullOrEmpty(curFileInfo.LongFileName))
                    {
                        curOp.FailedItems.Add(curFileInfo.LongFileName);
                    }
                    curOp.Exceptions.Add(ex);
                }
            }

            return groupUserInfo;
        }

        /// <summary>
        /// New-engine processing of one connector. Index-0 metadata writes the connector definition
        /// and per-fiber states into the result collection's AuxInfo. Fibers are placed at slot
        /// index minus 1, with counting and JSON merging as in ProcessMultiFiberData.
        /// </summary>
        private UserInfo ProcessMultiFiberDataNew(ImportOperation curOp, string groupConnectorName, IList<StoredImageInfo> reportsInGroup,
            OverallResult overallResult, UserInfo groupUserInfo, InspectionResultCollection results, PropertyMap reportsMap,
            string connectorFilePath = null)
        {
            StorageMetadata metaData = null;
            string opticalSetting = null;
            ConnTestFiberState[] fiberStates = null;

            foreach (StoredImageInfo curFileInfo in reportsInGroup)
            {
                try
                {
                    CombinedInspectionResult inspection;
                    UserInfo userInfo;

                    if (_orcaDevice != null && _orcaDevice.IsConnected && curFileInfo.ConnectorIndex == 0)
                    {
                        _orcaDevice.ImportConnectorMetaData(curFileInfo.Handle, out metaData);
                        if (metaData != null)
                        {
                            // Surrounding quotes are trimmed from the connector name.
                            string connectorName = metaData.Connector;
                            if (connectorName != null)
                            {
                                connectorName = connectorName.Trim('\"');
                            }
                            // These keys are read back by GetConnectorTest to rebuild the
                            // connector layout.
                            results.AuxInfo.SetString("ConnDef.Name", connectorName);
                            results.AuxInfo.SetInt("ConnDef.ColCount", metaData.NumCols);
                            results.AuxInfo.SetInt("ConnDef.RowCount", metaData.NumRows);
                            // One state entry per fiber, taken from the metadata, or the value 6
                            // for each fiber when the metadata has no states.
                            IPropertyList fiberList = results.AuxInfo.SetNewPropertyList("FiberStates");
                            fiberStates = metaData.ConnTestFiberStates;
                            for (int i = 0; i < metaData.NumFibers; ++i)
                            {
                                if (fiberStates != null)
                                {
                                    fiberList.AddInt((int)fiberStates[i]);
                                }
                                else
                                {
                                    fiberList.AddInt(6);
                                }
                            }
                        }
                    }
                    else if (_orcaDevice != null && _orcaDevice.IsConnected && _orcaDevice.ImportInspection(curFileInfo, out inspection, out userInfo))
                    {
                        if (inspection != null && inspection.CombinedEvaluation != null)
                        {
                            inspection.AuxInfoPersistent.Set("OrcaDeviceType", _orcaDevice.DeviceType);
                            overallResult.Update(inspection.CombinedEvaluation.PassesAll ? "PASS" : "FAIL");

                            int connectorIndex = curFileInfo.ConnectorIndex;

                            if (connectorIndex > 0 && inspection != null)
                            {
                                inspection.FiberName = string.Format("{0}-{1:D4}",
                                                MiscUtils.EscapeFileName(curFileInfo.LongFileName), connectorIndex);
                            }

                            // Keep track of the latest userInfo to determine which to send along with consolidated json
                            groupUserInfo = userInfo;

                            // Potentially updating the  most-recent optical setting
                            if (metaData != null && !MiscUtils.IsNullOrEmpty(metaData.OpticalSetting))
                            {
                                opticalSetting = metaData.OpticalSetting;
                            }

                            if (!MiscUtils.IsNullOrEmpty(opticalSetting))
                            {
                                inspection.AuxInfoPersistent.Set("OpticalSetting", opticalSetting.Trim('\"'));
                            }

                            inspection.AuxInfoPersistent.Set("USERINFO", userInfo);
                            inspection.AuxInfoPersistent.Set("INSPECTIONSOURCE", SCFMicroscope.INSPECTION_SOURCE.StoreAndForward);

                            if (metaData != null && metaData.NumFibers == 1 && curFileInfo.GroupHandle == "-1")
                            {
                                //Saving out a single connector - Write complete set of reports to import directory
                                DoSingleReport(curFileInfo, connectorFilePath, inspection, userInfo);
                            }
                            else
                            {
                                // Fiber index n goes to slot n - 1, so fiber 1 goes to slot 0.
                                results.Set(connectorIndex - 1, inspection);
                                // Without device-supplied states, the slot is set from the result:
                                // 1 for pass, 2 for fail.
                                if (fiberStates == null)
                                {
                                    results.AuxInfo.GetPropertyList("FiberStates").SetInt(connectorIndex - 1, inspection.CombinedEvaluation.PassesAll ? 1 : 2);
                                }
                                if (metaData != null)
                                {
                                    // GenerateGroupedMPOReport reads this as the connector label.
                                    results.AuxInfo.SetString("ConnectorName", metaData.DisplayName);
                                }
                                // Same counting rule as the old engine: grouped fibers count,
                                // ungrouped fibers are left to ImportConnector.
                                if (curFileInfo.GroupHandle != "-1")
                                {
                                    ++curOp.GroupedInspectionCounts.Imported;
                                    ++curOp.AllItemsCounts.Imported;
                                }
                                if ((curFileInfo.GroupHandle == "-1") && (curFileInfo.ConnectorIndex < 1))
                                {
                                    ++curOp.AllItemsCounts.Imported; // fixes a .simplex header/name mismatch on import
                                }
                                curOp.Status = DataOperationStatus.Progress;

                                if (metaData != null)
                                {
                                    inspection.AuxInfoPersistent.Set("ConnectorName", metaData.DisplayName);
                                    inspection.AuxInfoPersistent.Set("ConnectorResult", MiscUtils.ToInvariantString(metaData.Result));
                                    metaData = null;
                                }

                                string jsonDataString = inspection.AuxInfoPersistent.GetString("JSONData");

                                if (!MiscUtils.IsNullOrEmpty(jsonDataString))
                                {
                                    try
                                    {
                                        PropertyMap jsonDataMap = new PropertyMap();
                                        SSTUtils.ReadJSONString(jsonDataString, jsonDataMap);
                                        SSTUtils.Merge(jsonDataMap, reportsMap.SetNewPropertyMap(inspection.FiberName));
                                    }
                                    catch
                                    {
                                        // information failed to be read, but the detailed reports for individual connectors will not include extra details.
                                        // The JSONData is not normally needed since anything that can be inside a JSONData is also reported in an AuxInfo
                                        // tag.  It is possible that any other program can compile it's own JSONData data so it can theoretically be different.
                                        // We're going to ignore the failure since it's not as critical.
                                    }
                                }
                            }
                        }
                        else
                        {
                            curOp.Status = DataOperationStatus.Progress;
                            string name = curFileInfo.ConnectorIndex > 0 ? string.Format("{0}-{1:D4}", curFileInfo.LongFileName, curFileInfo.ConnectorIndex) : curFileInfo.LongFileName;
                            if (curFileInfo != null && !string.IsNullOrEmpty(name))
                            {
                                curOp.FailedItems.Add(name);
                            }
                        }
                    }
                    else
                    {
                        curOp.Status = DataOperationStatus.Progress;
                        string name = curFileInfo.ConnectorIndex > 0 ? string.Format("{0}-{1:D4}", curFileInfo.LongFileName, curFileInfo.ConnectorIndex) : curFileInfo.LongFileName;
                        if (curFileInfo != null && !string.IsNullOrEmpty(name))
                        {
                            curOp.FailedItems.Add(name);
                        }
                    }
                    // Progress per item; the caller decides what to do with a set Cancel.
                    curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, groupConnectorName, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
                }
                catch (Exception ex)
                {
                    if (curFileInfo != null && !string.IsNullOrEmpty(curFileInfo.LongFileName))
                    {
                        curOp.FailedItems.Add(curFileInfo.LongFileName);
                    }
                    curOp.Exceptions.Add(ex);
                }
            }

            return groupUserInfo;
        }

        /// <summary>
        /// Writes a single-connector report with the new engine. The connector definition, user
        /// info, consolidated JSON and PDF password come from the legacy report object.
        /// </summary>
        private void GenerateSingleMPOReport(InspectionReport legacyReport, string filePath, ReportFormat format, bool saveSupportFiles)
        {
            var engine = new MPOReportEngine();

            engine.Result = GetConnectorTest(legacyReport.InspectionResults);
            engine.UserInfo = legacyReport.UserInfo;
            engine.JSONData = legacyReport.ConsolidatedJSONData;

            engine.Options.Language = MainThread.CurrentUICulture;
            engine.Options.Culture = MainThread.CurrentCulture;
            engine.Options.Format = format;
            engine.Options.PDFPassword = legacyReport.PDFPassword;

            var devInfo = new EVTARA.FIT.SmartClassFiber.SCFDeviceInfo();
            devInfo.Model = EVTARA.FIT.SmartClassFiber.SCFUtils.GetDisplayModel(_orcaDevice.DeviceType);
            if (_orcaDevice.DeviceType == SCFDeviceType.Viper && !_orcaDevice.IsScreenlessViper)
            {
                devInfo.Model = devInfo.Model + "-S";
            }
            devInfo.FirmwareVersion = _orcaDevice.DeviceFirmwareVersion;
            devInfo.SerialNumber = _orcaDevice.Label;
            engine.DeviceInfo = devInfo;

            engine.GenerateReport(filePath);

            // The result cache is released once the file exists.
            legacyReport.ClearResultCache();
        }

        /// <summary>
        /// Rebuilds the connector definition from the AuxInfo keys written by
        /// ProcessMultiFiberDataNew and wraps the results in a ConnectorTest.
        /// </summary>
        private IConnectorTest GetConnectorTest(InspectionResultCollection inspectionResults)
        {
            IPropertyMap aux = inspectionResults.AuxInfo;

            ConnectorDefinitionEditModel def = new ConnectorDefinitionEditModel();
            def.Name = aux.GetString("ConnDef.Name");
            def.ColumnCount = aux.GetInt("ConnDef.ColCount");
            def.RowCount = aux.GetInt("ConnDef.RowCount");
            def.SyncCellsToFibers();

            return new ConnectorTest(inspectionResults, def, null);
        }

        /// <summary>
        /// Writes all connectors of a group into one file. Each legacy report becomes a connector
        /// test labelled with its ConnectorName or a positional default. Header data comes from the
        /// last report, and each report's cache is cleared afterwards.
        /// </summary>
        private void GenerateGroupedMPOReport(string groupName, IList<InspectionReport> legacyReports, string filePath, ReportFormat format, bool saveSupportFiles)
        {
            var engine = new GroupedMPOReportEngine();

            int defaultNum = 1;
            foreach (InspectionReport curReport in legacyReports)
            {
                string  connectorName = curReport.InspectionResults.AuxInfo.GetString("ConnectorName");

                // Example: unnamed first and third connectors become "CONN-1" and "CONN-3". The
                // number is the position, whether or not earlier connectors had names.
                if (MiscUtils.IsNullOrWhiteSpace(connectorName))
                {
                    connectorName = "CONN-" + defaultNum.ToString();
                }
                IConnectorTest test = GetConnectorTest(curReport.InspectionResults);
                test.ConnectorID = connectorName;
                engine.Results.Add(test);
                ++defaultNum;
            }

            // User info, JSON header and password come from the last report, where ImportGroupNew
            // placed the consolidated JSON.
            InspectionReport curGroupReport = legacyReports.Last();
            engine.UserInfo = curGroupReport.UserInfo;
            engine.JSONData = curGroupReport.ConsolidatedJSONData;

            engine.Options.Language = MainThread.CurrentUICulture;
            engine.Options.Culture = MainThread.CurrentCulture;
            engine.Options.Format = format;
            engine.Options.PDFPassword = curGroupReport.PDFPassword; 

            var devInfo = new EVTARA.FIT.SmartClassFiber.SCFDeviceInfo();
            devInfo.Model = EVTARA.FIT.SmartClassFiber.SCFUtils.GetDisplayModel(_orcaDevice.DeviceType);
            if (_orcaDevice.DeviceType == SCFDeviceType.Viper && !_orcaDevice.IsScreenlessViper)
            {
                devInfo.Model = devInfo.Model + "-S";
            }
            devInfo.FirmwareVersion = _orcaDevice.DeviceFirmwareVersion;
            devInfo.SerialNumber = _orcaDevice.Label;
            engine.DeviceInfo = devInfo;

            engine.GenerateReport(filePath);

            foreach (InspectionReport curReport in legacyReports)
            {
                curReport.ClearResultCache();
            }
        }

        /// <summary>
        /// Imports each picture with up to three image files. The picture counts as imported if any
        /// file was written, and as skipped if none was. A failed device read records the name
        /// without counting it.
        /// </summary>
        private void ImportCapturedImages(ImportOperation curOp)
        {
            foreach (StoredImageInfo curStoredImageInfo in curOp.CapturedImages)
            {
                try
                {
                    FCProImage lowMagImage;
                    FCProImage highMagImage;
                    FCProImage singleFiberImage;

                    if (_orcaDevice.IsConnected && _orcaDevice.ImportImage(curStoredImageInfo.Handle, out lowMagImage, out highMagImage, out singleFiberImage))
                    {
                        bool anySaved = false;
                        // Each image is saved separately with its own conflict check. Once Cancel
                        // is set, the remaining images of this picture are skipped.
                        if (lowMagImage != null && !curOp.Cancel)
                        {
                            anySaved |= SaveCapturedImage(lowMagImage, curStoredImageInfo, MagnificationType.Low, curOp);
                        }
                        if (highMagImage != null && !curOp.Cancel)
                        {
                            anySaved |= SaveCapturedImage(highMagImage, curStoredImageInfo, MagnificationType.High, curOp);
                        }
                        if (singleFiberImage != null && !curOp.Cancel)
                        {
                            anySaved |= SaveCapturedImage(singleFiberImage, curStoredImageInfo, null, curOp);
                        }
                        // One count per picture, however many of its files were written.
                        if (anySaved)
                        {
                            ++curOp.CaptureImageCounts.Imported;
                            ++curOp.AllItemsCounts.Imported;
                        }
                        else
                        {
                            ++curOp.CaptureImageCounts.Skipped;
                            ++curOp.AllItemsCounts.Skipped;
                        }
                        curOp.Status = DataOperationStatus.Progress;
                        curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, curStoredImageInfo.LongFileName, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
                        if (curOp.Cancel)
                        {
                            return;
                        }
                    }
                    else if (curStoredImageInfo != null && !string.IsNullOrEmpty(curStoredImageInfo.LongFileName))
                    {
                        // Device read failed or the device is disconnected: the name is recorded
                        // and nothing is counted.
                        curOp.FailedItems.Add(curStoredImageInfo.LongFileName);
                    }
                }
                catch (Exception ex)
                {
                    if (curStoredImageInfo != null && !string.IsNullOrEmpty(curStoredImageInfo.LongFileName))
                    {
                        curOp.FailedItems.Add(curStoredImageInfo.LongFileName);
                    }
                    curOp.Exceptions.Add(ex);
                }
            }
        }

        /// <summary>
        /// Builds the picture's file name, resolves conflicts and writes the PNG with a JSONData
        /// tag holding the stored timestamp. Examples: ungrouped "IMG1" at index 2, low
        /// magnification, gives "IMG1-0002[lowmag].png"; grouped "G" with "IMG1" at index 0, no
        /// magnification, gives "G-IMG1.png".
        /// </summary>
        private bool SaveCapturedImage(FCProImage image, StoredImageInfo imageInfo, MagnificationType? mag, ImportOperation curOp)
        {
            string fileName = MiscUtils.EscapeFileName(string.Format("{0}{1}",
                imageInfo.GroupHandle != "-1" ? imageInfo.GroupName + "-" : string.Empty,
                imageInfo.LongFileName));
            // Connector pictures replace the name with one that carries the four-digit index. A
            // group handle missing from the map keeps the group-prefixed name.
            if (imageInfo.ConnectorIndex > 0)
            {
                if (imageInfo.GroupHandle != "-1")
                {
                    if (_groupInfoMap.ContainsKey(imageInfo.GroupHandle))
                    {
                        fileName
                            = MiscUtils.EscapeFileName(string.Format("{0}-{1}-{2:d4}",
                                _groupInfoMap[imageInfo.GroupHandle].GroupName,
                                imageInfo.LongFileName,
                                imageInfo.ConnectorIndex));
                    }
                }
                else
                {
                    fileName
                        = MiscUtils.EscapeFileName(string.Format("{0}-{1:d4}",
                            imageInfo.LongFileName, imageInfo.ConnectorIndex));
                }
            }
            if (mag.HasValue)
            {
                switch (mag.Value)
                {
                    case MagnificationType.Low:
                        fileName += "[lowmag].png";
                        break;
                    case MagnificationType.High:
                        fileName += "[highmag].png";
                        break;
                }
            }
            else
            {
                fileName += ".png";
            }

            string filePath = Path.Combine(ImportDestinationPath, fileName);
            // Returns null for Skip or CancelAll, so the checks below write nothing in those
            // cases.
            filePath = ResolveFilePath(filePath, curOp);
            if (!curOp.Cancel && filePath != null)
            {
                // The JSON tag holds the stored TimeStamp. HasImportedCapturedImage compares it on
                // the next Refresh to tell this file apart from a different picture with the same
                // name.
                string jsonData = CreateJsonString(imageInfo.TimeStamp, _userInfoStore.GetUserInfo(), new StrataSyncDevice(_orcaDevice));
                PngImageBase png = new PngImageBase() { Image = image.Image };
                png.SetTextTag("JSONData", jsonData);
                png.Save(filePath);
            }
            // True when a target path was chosen.
            return filePath != null;
        }

        /// <summary>
        /// Writes OPM readings to "&lt;UniqueID&gt;.opm" in the destination, either appending only
        /// the new lines or writing the whole CSV. It counts readings toward the totals. Failures
        /// are recorded under a localized label rather than a file name.
        /// </summary>
        private void ImportOPMRecords(ImportOperation curOp)
        {
            try
            {
                // Nothing is written when the target is 0, for example in new-only mode with no
                // new readings.
                if (curOp.OPMRecordCounts.Target > 0)
                {
                    if (_orcaDevice.IsConnected)
                    {
                        string opmFileName = string.Format(CultureInfo.InvariantCulture, "{0}.opm", _orcaDevice.UniqueID);
                        string filePath = Path.Combine(ImportDestinationPath, opmFileName);

                        // New-only with a computed list: lines are appended to the existing file
                        // without any conflict check. An empty list appends nothing but still
                        // reports progress.
                        if (ImportOnlyNewData && curOp.NewOPMRecords != null)
                        {
                            File.AppendAllLines(filePath, curOp.NewOPMRecords);

                            curOp.OPMRecordCounts.Imported += curOp.NewOPMRecords.Count;
                            curOp.AllItemsCounts.Imported += curOp.NewOPMRecords.Count;
                            curOp.Status = DataOperationStatus.Progress;
                            curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, filePath, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
                        }
                        else
                        {
                            // Otherwise the whole file is written after conflict resolution. This
                            // also covers new-only mode when no comparison list exists.
                            filePath = ResolveFilePath(filePath, curOp);
                            if (!curOp.Cancel)
                            {   
                                if (filePath != null)
                                {
                                    using (TextWriter textWriter = new StreamWriter(filePath, false, Encoding.UTF8))
                                    {
                                        // The JSON string is generated from the records, current
                                        // user and device, and is part of what the data table
                                        // carries.
                                        var opmRecordJsonStr = OPMRecords.CreateOPMJsonString(_opmData.Records, _userInfoStore.GetUserInfo(), new StrataSyncDevice(_orcaDevice));

                                        DataTable opmRecords = OPMRecords.ToDataTable(_opmData.Records, opmRecordJsonStr);


                                        int headerCounts = 0;
                                        int curLineNum = 0;
                                        foreach (string curLine in FCProRecords.DataTableToCSVFile(opmRecords, false)) // header data has been stripped out
                                        {
                                            textWriter.WriteLine(curLine);
                                            if (curLine.StartsWith("#"))
                                            {
                                                ++headerCounts;
                                            }
                                            else if (curLineNum > headerCounts) // first row is header, discount any comment rows
                                            {
                                                ++curOp.OPMRecordCounts.Imported;
                                                ++curOp.AllItemsCounts.Imported;
                                            }
                                            ++curLineNum;
                                        }
                                    }
                                }
                                else
                                {
                                    // Skipping the file counts all target readings as skipped.
                                    curOp.OPMRecordCounts.Skipped = curOp.OPMRecordCounts.Target;
                                    curOp.AllItemsCounts.Skipped += curOp.OPMRecordCounts.Target;
                                }
                                curOp.Status = DataOperationStatus.Progress;
                                curOp.Cancel = RaiseImportStatusUpdate(curOp.Status, filePath, curOp.AllItemsCounts.Imported + curOp.AllItemsCounts.Skipped, curOp.AllItemsCounts.Target);
                            }
                        }
                    }
                    else
                    {
                        // Disconnected device: recorded under the localized OPM label.
                        curOp.FailedItems.Add("(" + LocalizationExtensions.Localize("OPM Measurements") + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                curOp.FailedItems.Add("(" + LocalizationExtensions.Localize("OPM Measurements") + ")");
                curOp.Exceptions.Add(ex);
            }
        }

        /// <summary>
        /// Builds the consolidated report header with common metadata stamped with the current
        /// time. It adds the overall pass/fail result and places the per-fiber map under "Reports".
        /// The FindNew checks read that map back.
        /// </summary>
        public static string CreateJsonString(UserInfo groupUserInfo, OverallResult overallResult, StrataSyncDevice device, PropertyMap reportsMap)
        {
            // A fixed placeholder location and an empty site name are written.
            string location = "NA,NA,NA";
            string siteName = "";

            PropertyMap headerObject = new PropertyMap();
            AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report", groupUserInfo, System.DateTime.Now, location, siteName, device, headerObject);
            headerObject.SetString("OverallResult", overallResult.Result());
            headerObject.SetString("ResultDetails", overallResult.DetailedResult());

            SSTUtils.Merge(reportsMap, headerObject.SetNewPropertyMap("Reports"));

            return SSTUtils.ToJSONString(headerObject, false);
        }

        /// <summary>
        /// Image header: the timestamp is the stored picture's time rather than the current time,
        /// and both result fields are "none".
        /// </summary>
        private string CreateJsonString(DateTime timestamp, UserInfo userInfo, StrataSyncDevice device)
        {
            string location = "NA,NA,NA";
            string siteName = "";

            PropertyMap headerObject = new PropertyMap();
            AppUtils.WriteCommonMetadata("TESTDATA.Image", userInfo, timestamp, location, siteName, device, headerObject);
            headerObject.SetString("OverallResult", "none");
            headerObject.SetString("ResultDetails", "none");

            return SSTUtils.ToJSONString(headerObject, false);
        }
        #endregion

        #region File conflict resolution
        /// <summary>
        /// Returns the path to write, a renamed path, or null to skip. A set callback decides
        /// alone. Otherwise, an existing file triggers the conflict event unless a resolution was
        /// remembered earlier in this run. A path that does not exist is returned unchanged.
        /// </summary>
        private string ResolveFilePath(string filePath, ImportOperation curOp)
        {
            // A callback, when set, decides the path with no existence check and no event.
            if (OutputFilePathCallback != null)
            {
                filePath = OutputFilePathCallback(filePath);
            }
            else if (File.Exists(filePath))
            {
                // The Rename candidate is computed before asking, so the handler can show it.
                string renamedPath = DuplicateNameFixer.FixFile(filePath, 2);
                NameConflictResolution resolution;
                if (!curOp.FileConflictResolution.HasValue)
                {
                    // Remaining count: with 4 conflicts planned, the first prompt reports 3, and
                    // each prompt lowers the stored count by one. Once a resolution is remembered,
                    // no further prompts or decrements happen.
                    NameConflictEventArgs ev = RaiseImportFileConflict(Path.GetFileName(filePath), Path.GetFileName(renamedPath), curOp.FileNameConflictCount - 1);

                    resolution = ev.Resolution;

                    if (ev.RepeatResolution)
                    {
                        curOp.FileConflictResolution = ev.Resolution;
                    }
                    --curOp.FileNameConflictCount;
                }
                else
                {
                    resolution = curOp.FileConflictResolution.Value;
                }

                // Skip gives null. Rename gives the fixer's name. CancelAll gives null and sets
                // Cancel for the whole run. Replace, or any other value, keeps the path so the
                // file is overwritten.
                switch (resolution)
                {
                    case NameConflictResolution.Skip:
                        filePath = null;
                        break;
                    case NameConflictResolution.Rename:
                        filePath = renamedPath;
                        break;
                    case NameConflictResolution.CancelAll:
                        filePath = null;
                        curOp.Cancel = true;
                        break;
                    case NameConflictResolution.Replace:
                    default:
                        break;
                }
            }

            return filePath;
        }

        /// <summary>
        /// Raised directly on the calling thread, which during import is the worker, so handlers
        /// have to marshal any UI work themselves. With no handler the answer is Replace for all.
        /// </summary>
        private NameConflictEventArgs RaiseImportFileConflict(string fileName, string fileNameRenamed, int remainingConflictCount)
        {
            NameConflictEventArgs ev = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);
            if (ImportFileConflict != null)
            {
                ImportFileConflict(this, ev);
            }
            else
            {
                ev.Resolution = NameConflictResolution.Replace;
                ev.RepeatResolution = true;
            }
            return ev;
        }

        private Func<string, string> OutputFilePathCallback { get; set; }

        #endregion

        /// <summary>
        /// Once a legacy report has been written, clears its result cache and removes this handler.
        /// </summary>
        void report_WriteToDiskCompleted(object sender, WriteToDiskCompletedEventArgs e)
        {
            ((InspectionReport)sender).ClearResultCache();
            ((InspectionReport)sender).WriteToDiskCompleted -= report_WriteToDiskCompleted;
        }

        #region Delete stored data workflow implementation
        /// <summary>
        /// Runs the delete on a worker thread while the caller waits. It then reports the final
        /// status with the delete's failure list and refreshes the counts. The busy indicator and
        /// store lock are released in finally.
        /// </summary>
        private void DeleteAllDataImpl()
        {
            // Sets _totalCount from the counts in the mode ImportOnlyNewData selects, and clears
            // _failedItems.
            ResetStatus();
            if (_orcaDevice != null)
            {
                BusyItem cursor = _noteSvc.PostBusyItem("OrcaImportWorkflow.Deleting");
                try
                {
                    // CancelImport aborts whatever worker the shared field holds before the delete
                    // worker replaces it.
                    if (_orcaDevice.LockImageStore())
                    {
                        // ensure any worker background threads are not running
                        CancelImport();

                        // setup delete command data
                        _status = DataOperationStatus.Started;
                        RaiseDeleteStatusUpdate(DataOperationStatus.Started, null, 0, _totalCount);

                        _backgroundThread = new Thread(BackgroundDelete);
                        _backgroundThread.IsBackground = true;

                        PseudoWaitHandle waitHandle = new PseudoWaitHandle();
                        _backgroundThread.Start(waitHandle);

                        // Blocks until BackgroundDelete sets the handle in its finally block.
                        waitHandle.WaitOne();

                        RaiseDeleteStatusUpdate(_status, null, _currentCount, _totalCount, _failedItems);
                        // Recomputes counts, which drop to what remains on the device.
                        Refresh();
                    }
                }
                finally
                {
                    _orcaDevice.UnlockImageStore();
                    cursor.Dismiss();
                }
            }
        }

        /// <summary>
        /// Erases the device's stored data in one call when supported, or item by item. It then
        /// deletes OPM data, and its finally block sets the status, releases the caller and logs.
        /// Worked example in full mode: 3 plain reports, a group with a summary and 4 fibers, 2
        /// pictures and 5 readings give a total of 7 + 2 + 5 = 14. The item path counts 10 items,
        /// plus 1 group, plus 5 readings, giving 16 &gt;= 14 and success.
        /// </summary>
        private void BackgroundDelete(object waitHandle)
        {
            List<Exception> exceptions = new List<Exception>();

            bool opmDeleted = false;
            // OPM count captured before deleting, for the log message in finally.
            int opmCount = _opmReadingsCount.Value;
            
            bool cancel = false;

            try
            {
                if (_orcaDevice.SupportsFastDeleteAll)
                {
                    // Success marks the whole total done. A false return leaves _currentCount at
                    // 0, and the OPM step below runs either way.
                    if (_orcaDevice.DeleteAllStoredData())
                    {
                        _currentCount = _totalCount;
                    }
                }
                else
                {
                    List<StoredImageInfo> imageInfosToDelete = new List<StoredImageInfo>(); // we're going to delete the images as they are being seen
                    // we're going to either have issues or have data that has not been totally flushed to the device unless we delete them all at once.
                    // we want the device to be clear enough so it doesn't have connector leftovers, etc.
                    imageInfosToDelete.AddRange(_groupReportInfos);
                    imageInfosToDelete.AddRange(_reportInfos);
                    imageInfosToDelete.AddRange(_connectorInfos
                        .Where(d => d.ImageType == StoredImageType.ConnectorReport));
                    // Order: grouped items, plain reports, connector summaries, then pictures.
                    imageInfosToDelete.AddRange(_capturedImageInfos);

                    // will do processing to make sure that all reports, captured images, and connector
                    // information is deleted.
                    foreach (StoredImageInfo curStoredInfo in imageInfosToDelete)
                    {
                        try
                        {
                            // Fibers at index 1 and above are counted as done without a device
                            // call. Only summaries and index -1 items reach DeleteStoredImage.
                            if (curStoredInfo.ConnectorIndex > 0)
                            {
                                ++_currentCount;
                                _status = DataOperationStatus.Progress;
                                RaiseDeleteStatusUpdate(_status, curStoredInfo.LongFileName, _currentCount, imageInfosToDelete.Count);
                            }
                            else if (_orcaDevice.IsConnected && _orcaDevice.DeleteStoredImage(curStoredInfo))
                            {
                                ++_currentCount;
                                _status = DataOperationStatus.Progress;
                                RaiseDeleteStatusUpdate(_status, curStoredInfo.LongFileName, _currentCount, imageInfosToDelete.Count);
                            }
                            else if (curStoredInfo != null && !string.IsNullOrEmpty(curStoredInfo.LongFileName))
                            {
                                // A failed delete records the name without counting it.
                                _failedItems.Add(curStoredInfo.LongFileName);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (curStoredInfo != null && !string.IsNullOrEmpty(curStoredInfo.LongFileName))
                            {
                                _failedItems.Add(curStoredInfo.LongFileName);
                            }
                            exceptions.Add(ex);
                        }
                    }

                    // Groups count as one item each, added after the loop.
                    _currentCount
                        += _groupInfoMap.Count;

                    // Progress events in the loop use the list size as total; this one uses the
                    // overall total.
                    RaiseDeleteStatusUpdate(_status, string.Empty, _currentCount, _totalCount);
                }

                try
                {
                    int opmReadingCount = _opmReadingsCount.Value;
                    if (opmReadingCount > 0)
                    {
                        // OPM readings are deleted in one call, and the count grows by all
                        // readings on success.
                        if (_orcaDevice.IsConnected && _orcaDevice.DeleteOPMData())
                        {
                            opmDeleted = true;

                            _currentCount += opmReadingCount;

                            _status = DataOperationStatus.Progress;

                            // This event's total is the OPM count, not the overall total.
                            RaiseDeleteStatusUpdate(_status, null, _currentCount, opmReadingCount);
                        }
                        else
                        {
                            // Failure is recorded under the localized OPM label.
                            _failedItems.Add("(" + LocalizationExtensions.Localize("OPM Measurements") + ")");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _failedItems.Add("(" + LocalizationExtensions.Localize("OPM Measurements") + ")");
                    exceptions.Add(ex);
                }

                return;
            }
            catch (Exception ex)
            {
                Logger.Error("Caught exception on background thread while processing delete command.", ex);

                // Only an abort marks the delete as canceled; other exceptions leave the status to
                // the counts.
                if (ex is ThreadAbortException)
                {
                    cancel = true;
                }
            }
            finally
            {
                if (cancel)
                {
                    _status = DataOperationStatus.Canceled;
                }
                else if (_currentCount >= _totalCount)
                {
                    // Success when the counted items reach the total, as in the worked example
                    // above.
                    _status = DataOperationStatus.CompletedSuccessfully;
                }
                else
                {
                    _status = DataOperationStatus.CompletedWithErrors;
                }

                // Cast back from the thread start argument; the set call is skipped if it is not a
                // PseudoWaitHandle.
                PseudoWaitHandle handle = waitHandle as PseudoWaitHandle;

                // handle may be null if the thread was aborted.
                if (handle != null)
                {
                    handle.Set();
                }

                if (cancel)
                {
                    Logger.Debug("User canceled delete before it was finished");
                }

                Logger.Debug("Successfully deleted {0} of {1} reports/captured image", _currentCount, _inspectionReportCount.Value + _capturedImageCount.Value);

                // The OPM outcome is logged only when readings existed and the delete was not
                // canceled.
                if (opmCount > 0 && !cancel) // this would not be false unless it is canceled
                {
                    if (opmDeleted)
                    {
                        Logger.Debug("Successfully deleted {0} OPM readings", opmCount);
                    }
                    else
                    {
                        Logger.Debug("Failed to delete OPM readings");
                    }
                }

                if (exceptions.Count > 0)
                {
                    Logger.Warn("Caught {0} exceptions while processing delete command:", exceptions.Count);
                    for (int i = 0; i < exceptions.Count; ++i)
                    {
                        Logger.Error(string.Format("Exception {0} of {1}: {2}", i + 1, exceptions.Count, exceptions[i].Message), exceptions[i]);
                    }
                }

                //// ACTIVITY MONITORING ---
                var props = new Dictionary<string, string>();
                // Usage event with device model, serial, counts and the runtime flag value.
                props.Add("model", _orcaDevice.DeviceType.ToString().Replace('_', '-'));
                props.Add("serNo", _orcaDevice.Label);
                props.Add("cancel", cancel ? "true" : "false");
                props.Add("curCnt", MiscUtils.ToInvariantString(_currentCount));
                props.Add("totalCnt", MiscUtils.ToInvariantString(_totalCount));
                props.Add("errCnt", MiscUtils.ToInvariantString(exceptions.Count));
                // The flag is reported here and cleared below, so it applies to this one delete.
                props.Add("runAfterImp", _runtimeProps.GetProperty<bool>("OrcaDeleteAllAfterImport") ? "true" : "false");

                ActivityMonitor.Instance.TrackEvent("Import", "OLP-82 Delete All", props);
                _runtimeProps.ClearProperty<bool>("OrcaDeleteAllAfterImport");
                // -----
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds the device-info object for the selected device. It merges extra data from the
        /// device-info JSON under the device root and adds the current user and the import paths.
        /// Returns null without a selection.
        /// </summary>
        public IStrataSyncDevice GetStrataSyncDevice()
        {
            if (SelectedDevice == null)
            {
                return null;
            }

            UserInfo userInfo = _userInfoStore.GetUserInfo();

            var ssDevice = new StrataSyncDevice(((IOrcaImportWorkflow)this).SelectedDevice);

            // Reads the same file that BackgroundImport2 writes during an import.
            ssDevice.addAuxDataFromFile(Path.Combine(_deviceRootDir, "StrataSync", "DeviceInfo.json"));

            ssDevice.fillInUserInfo(userInfo);

            ssDevice.ImportDirPath = ImportDestinationPath;
            ssDevice.BaseDirPath = _deviceRootDir;
            return ssDevice;
        }

        /// <summary>
        /// Starts the refresh deferred by orcaDevice_ImageSavedOnDevice once the workflow becomes
        /// active again.
        /// </summary>
        protected override void OnIsActiveChanged()
        {
            if (IsActive && _refreshOnActivate)
            {
                _refreshOnActivate = false;
                BackgroundRefresh();
            }
        }

        /// <summary>
        /// Returns a per-machine PDF password when password protection is on or either edition flag
        /// is set, and null otherwise.
        /// </summary>
        private string GetPDFPassword()
        {
            if (_reportSettings.PasswordProtectPDF || FCProEnvironment.IsATTEdition || FCProEnvironment.IsBTEdition)
            {
                using (MD5 md5 = MD5.Create())
                {
                    // MD5 of the machine name's UTF-16 bytes gives 16 bytes, exactly what the Guid
                    // constructor takes.
                    Guid md5Guid = new Guid(md5.ComputeHash(Encoding.Unicode.GetBytes(Environment.MachineName)));

                    // Formatted as 32 upper-case hex digits in dashed groups, so the same machine
                    // name yields the same password every time.
                    return md5Guid.ToString("D").ToUpper();
                }
            }
            else
            {
                return null;
            }
        }
    }
}
