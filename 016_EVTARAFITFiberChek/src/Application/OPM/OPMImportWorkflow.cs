/*
 * Runs the import workflow for optical power meters. It tracks the device manager's meters, wraps
 * each one that supports import in a cached OPMDataStorageDevice, and follows the selected meter's
 * store and delete events to keep StoredReadingCount current. A selected device plus a nonzero
 * count enables both the import and delete commands. Import writes the StrataSync device info
 * file, then reads the stored readings on a pool thread while the caller waits. It converts them
 * through OPMRecords and appends them as CSV to a destination path. That path is built from the
 * report folder and the meter's unique ID unless the client has set one.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Commanding;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class OPMImportWorkflow : ImportWorkflowBase<IOPMDevice>, IOPMImportWorkflow
    {
        /// <summary>
        /// Cache from meter to wrapper. GetDataDevices adds entries and OnDeviceRemoved removes
        /// them, so a meter keeps the same wrapper for as long as it is listed.
        /// </summary>
        Dictionary<IOPMDevice, IDataStorageDevice> _opmToDataDevMap;
        IOPMDeviceManager _opmDeviceMgr;
        /// <summary>
        /// The meter behind the current selection. OnSelectedDeviceChanged attaches this workflow's
        /// ValueStored and ValueDeleted handlers while the meter is selected.
        /// </summary>
        IOPMDevice _opmDevice;
        CATActionCommand _deleteReadingsCmd;
        IOPM _opmSettings;
        IReporting _reportSettings;
        IMessageBoxService _msgBoxSvc;
        /// <summary>
        /// Once set by the ImportDestinationPath setter, DeriveDestPath stops overwriting the path,
        /// and it also stops updating _deviceRootDir.
        /// </summary>
        bool _clientChangedDestPath;
        INotificationService _noteSvc;
        IUserInfoStore _userInfoStore;
        /// <summary>
        /// Refresh returns early until this is set at the end of the constructor, so any Refresh
        /// call made while construction is still running does nothing.
        /// </summary>
        bool _isInitialized;
        int _storedReadingCount;
        /// <summary>
        /// Per-meter folder under the report folder. Both ImportImpl and GetStrataSyncDevice look
        /// for the StrataSync DeviceInfo.json file inside it.
        /// </summary>
        string _deviceRootDir;

        public event Action DeleteCompletedSuccessfully;

        public OPMImportWorkflow(IUnityContainer container,
            IOPMDeviceManager opmDeviceMgr, IOPM opmSettings,
            IReporting reportSettings, ILoggerFactory loggerFactory,
            IMessageBoxService msgBoxSvc, INotificationService noteSvc, IUserInfoStore userInfoStore)
            : base(container, loggerFactory)
        {
            _opmSettings = opmSettings;
            _reportSettings = reportSettings;
            _opmDeviceMgr = opmDeviceMgr;
            _msgBoxSvc = msgBoxSvc;
            _noteSvc = noteSvc;
            _userInfoStore = userInfoStore;

            _opmToDataDevMap = new Dictionary<IOPMDevice, IDataStorageDevice>();

            // Meters already connected are added here, and the CollectionChanged subscription
            // below covers meters that arrive or leave later.
            foreach (var dataDev in GetDataDevices(_opmDeviceMgr.AvailableOPMs))
            {
                OnDeviceArrived(dataDev);
            }

            ((INotifyCollectionChanged)_opmDeviceMgr.AvailableOPMs).CollectionChanged += availableOPMs_CollectionChanged;

            DeriveDestPath();

            _deleteReadingsCmd = new CATActionCommand(this, "DeleteStoredReadings", DeleteStoredReadingsImpl, this.CommandLogger);
            // One evaluator drives both commands. It is re-evaluated whenever SelectedDevice or
            // StoredReadingCount raises a change, so both commands are enabled only with a
            // selected device and at least one stored reading.
            var commandEvaluator = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => SelectedDevice != null && StoredReadingCount > 0
            };
            commandEvaluator.AddPropertyTrigger(this, "SelectedDevice");
            commandEvaluator.AddPropertyTrigger(this, "StoredReadingCount");
            _importCmd.ConfigureCanExecuteStrategy(commandEvaluator);
            _deleteReadingsCmd.ConfigureCanExecuteStrategy(commandEvaluator);

            // after everything has been set
            NeedsRefresh = true;
            _isInitialized = true;
        }

        /// <summary>
        /// Added items are handled before removed items, and a Replace notification carries both.
        /// Removed meters also pass through GetDataDevices, so a meter missing from the cache gets
        /// a wrapper whose entry OnDeviceRemoved then removes again.
        /// </summary>
        void availableOPMs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var dataDev in GetDataDevices(e.NewItems.OfType<IOPMDevice>()))
                {
                    OnDeviceArrived(dataDev);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var dataDev in GetDataDevices(e.OldItems.OfType<IOPMDevice>()))
                {
                    OnDeviceRemoved(dataDev);
                }
            }
        }

        /// <summary>
        /// Returns the cached wrapper or creates and caches a new one, skipping meters whose
        /// SupportsImport is false. Because it builds a List instead of yielding, every cache
        /// change has happened by the time it returns.
        /// </summary>
        IEnumerable<IDataStorageDevice> GetDataDevices(IEnumerable<IOPMDevice> opmDevs)
        {
            var deviceList = new List<IDataStorageDevice>();
            foreach (var opmDev in opmDevs)
            {
                if (opmDev.SupportsImport())
                {
                    IDataStorageDevice dataDev;

                    if (_opmToDataDevMap.ContainsKey(opmDev))
                    {
                        dataDev = _opmToDataDevMap[opmDev];
                    }
                    else
                    {
                        dataDev = new OPMDataStorageDevice(opmDev);
                        _opmToDataDevMap.Add(opmDev, dataDev);
                    }

                    deviceList.Add(dataDev);
                }
            }
            return deviceList;
        }

        /// <summary>
        /// The base class handles the removal first, then the cache entry is dropped using the
        /// meter the wrapper holds.
        /// </summary>
        protected override void OnDeviceRemoved(IDataStorageDevice device)
        {
            base.OnDeviceRemoved(device);
            _opmToDataDevMap.Remove(device.ActualDevice as IOPMDevice);
        }

        /// <summary>
        /// Becoming selected re-reads the count and path, because the meter's storage may have
        /// changed while the workflow was inactive.
        /// </summary>
        protected override void OnIsSelectedChanged()
        {
            base.OnIsSelectedChanged();
            if (IsSelected)
            {
                Refresh();
            }
        }

        #region IOPMImportWorkflow Members

        public int StoredReadingCount
        {
            get
            {
                return _storedReadingCount;
            }
            private set
            {
                // Change notification fires only on a real change, so the command evaluator
                // triggers are not fired for an unchanged count.
                if (_storedReadingCount != value)
                {
                    _storedReadingCount = value;
                    NotifyPropertyChanged("StoredReadingCount");
                }
            }
        }

        /// <summary>
        /// Example: report folder D:\Reports and UniqueID ABC give root D:\Reports\ABC and path
        /// D:\Reports\ABC\ABC.opm. With no meter selected the name is empty, so the root is
        /// D:\Reports and the path is D:\Reports\.opm.
        /// </summary>
        void DeriveDestPath()
        {
            if (_clientChangedDestPath)
            {
                return;
            }

            if(_reportSettings == null)
            {
                return;
            }  
            string deviceDir = "";
            if (_opmDevice != null)
            {
                deviceDir = _opmDevice.UniqueID;
            }

            string fileName = deviceDir;

            _deviceRootDir = Path.Combine(_reportSettings.Folder, fileName);


            _destinationPath.Value = Path.Combine(_deviceRootDir, fileName + ".opm");
            
        }

        /// <summary>
        /// The device may raise this event on another thread, so the update is marshalled through
        /// the threading service. The null check runs again inside the callback because the
        /// selection may have been cleared before it runs. The count is re-read from the device,
        /// not incremented.
        /// </summary>
        void opmDevice_ValueStored(object sender, EventArgs<IReadingValues> e)
        {
            _threadingService.InvokeAsync(() =>
            {
                if (_opmDevice != null)
                {
                    StoredReadingCount = _opmDevice.GetStoredReadingCount();
                }
            });
        }

        /// <summary>
        /// Same marshalling and re-check as for stored values, so the count also falls after
        /// readings are cleared.
        /// </summary>
        void opmDevice_ValueDeleted(object sender, EventArgs e)
        {
            _threadingService.InvokeAsync(() =>
            {
                if (_opmDevice != null)
                {
                    StoredReadingCount = _opmDevice.GetStoredReadingCount();
                }
            });
        }

        /// <summary>
        /// The previous meter's handlers are removed before the new meter's are added, so only the
        /// selected meter changes StoredReadingCount. Refresh then reloads the count and re-derives
        /// the path for the new meter.
        /// </summary>
        protected override void OnSelectedDeviceChanged()
        {
            if (_opmDevice != null)
            {
                _opmDevice.ValueStored -= opmDevice_ValueStored;
                _opmDevice.ValueDeleted -= opmDevice_ValueDeleted;
            }

            if (_selectedDeviceProp.Value != null)
            {
                _opmDevice = _selectedDeviceProp.Value.ActualDevice as IOPMDevice;
            }
            else
            {
                _opmDevice = null;
            }

            if (_opmDevice != null)
            {
                _opmDevice.ValueStored += opmDevice_ValueStored;
                _opmDevice.ValueDeleted += opmDevice_ValueDeleted;
            }

            Refresh();
        }

        /// <summary>
        /// Reads the selection again each time and stores it in _opmDevice as a side effect.
        /// </summary>
        IOPMDevice IOPMImportWorkflow.SelectedDevice
        {
            get
            {
                _opmDevice = _selectedDeviceProp.Value.ActualDevice as IOPMDevice;
                return _opmDevice;
            }
        }

        /// <summary>
        /// Setting the same value does not mark the path as client-chosen, so automatic derivation
        /// continues in that case.
        /// </summary>
        public override string ImportDestinationPath
        {
            get
            {
                return _destinationPath.Value;
            }
            set
            {
                if (_destinationPath.Value != value)
                {
                    _clientChangedDestPath = true;
                    _destinationPath.Value = value;
                }
            }
        }

        static readonly ReadOnlyObservableCollection<IReadingValues> _EmptyReadingsList
            = new ReadOnlyObservableCollection<IReadingValues>(new ObservableCollection<IReadingValues>());

        /// <summary>
        /// Validation and the file-lock check run before anything is written. Next, the StrataSync
        /// device file is updated, and readings are fetched and converted. They are then appended
        /// as CSV and the analytics event is sent. The import-completed event and Refresh run only
        /// when the body completes without an exception.
        /// </summary>
        protected override void ImportImpl()
        {
            if (_opmDevice != null)
            {
                if (!MiscUtils.IsValidPath(ImportDestinationPath))
                {
                    _msgBoxSvc.Show(MiscUtils.FormatAux("InvalidFilePathError".Localize(), ImportDestinationPath), MessageBoxResponse.OK, MessageBoxType.Warning);
                    return;
                }

                // The file is opened for append below, so a lock held elsewhere is reported here
                // instead of failing partway through the write.
                if (MiscUtils.IsFileLocked(new FileInfo(ImportDestinationPath)))
                {
                    _msgBoxSvc.Show("OPMFileLockedError".Localize(), MessageBoxResponse.OK, MessageBoxType.Error);
                    return;
                }

                // An existing DeviceInfo.json is loaded first so its contents carry over. Current
                // user info and directories are then filled in before the file is written back.
                StrataSyncDevice strataDev = new StrataSyncDevice(((IOPMImportWorkflow)this).SelectedDevice);
                string jsonFile = Path.Combine(_deviceRootDir, "StrataSync\\DeviceInfo.json");
                if (File.Exists(jsonFile))
                {
                    strataDev.readFromFile(jsonFile);
                }
                UserInfo summaryInfo = _userInfoStore.GetUserInfo();
                strataDev.fillInUserInfo(summaryInfo);
                strataDev.ImportDirPath = Path.GetDirectoryName(ImportDestinationPath);
                strataDev.BaseDirPath = _deviceRootDir;
                strataDev.writeToFile();

                // The busy indicator is dismissed in the finally block, so it clears even when
                // reading or writing throws.
                var importingBusyItem = _noteSvc.PostBusyItem("OPMImportWorkflow.Importing");
                try
                {
                    var waitEvent = new PseudoWaitHandle();
                    IEnumerable<IReadingValues> storedReadings = null;
                    // Readings are fetched on a pool thread while this thread blocks on the wait
                    // handle. Set runs after the try/catch, so the wait ends even when fetching
                    // fails. The failure is raised separately on the dispatcher, wrapped in
                    // ThreadException.
                    ThreadPool.QueueUserWorkItem(o =>
                        {
                            try
                            {
                                storedReadings = _opmDevice.GetStoredReadings();
                            }
                            catch (Exception ex)
                            {
                                _threadingService.DispatcherBeginInvoke(() =>
                                {
                                    throw new ThreadException(ex);
                                });
                            }
                            waitEvent.Set();
                        });
                    waitEvent.WaitOne();

                    // ensure the target directory exists
                    if (!Directory.Exists(Path.GetDirectoryName(ImportDestinationPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(ImportDestinationPath));
                    }
                    // Each reading gets DateTime.MinValue as its timestamp, so ToDataTable writes
                    // "--" for date and time unless the reading is already an OPMRecord carrying
                    // its own time.
                    List<OPMRecord> OPMrecordList = new List<OPMRecord>();
                    foreach (IReadingValues reading in storedReadings)
                    {
                        OPMrecordList.Add(OPMRecords.ToStoredOPMRecord(reading, _opmDevice, DateTime.MinValue));
                    }
                    string recordJson = OPMRecords.CreateOPMJsonString(OPMrecordList,_userInfoStore.GetUserInfo(), new StrataSyncDevice(_opmDevice));
                    DataTable recordTable = OPMRecords.ToDataTable(OPMrecordList, recordJson);

                    // Checked before the writer opens, because opening in append mode creates the
                    // file and the check would then always succeed.
                    bool copyHead = File.Exists(ImportDestinationPath);
                    // Append mode means repeated imports to the same path add rows to the file
                    // instead of replacing it.
                    using (TextWriter tw = new StreamWriter(ImportDestinationPath, true, Encoding.UTF8))
                    {
                        foreach (var line in FCProRecords.DataTableToCSVFile(recordTable, copyHead))
                        {
                            tw.WriteLine(line);
                        }
                    }

                    // The label is added only for PowerChek devices. The count is the number of
                    // records converted in this import.
                    var evtProps = new Dictionary<string, string>();
                    evtProps.Add("opm", _opmDevice.DisplayName);
                    evtProps.Add("sno", _opmDevice.SerialNumberString);
                    if (_opmDevice is IPowerChekDevice)
                    {
                        evtProps.Add("lbl", ((IPowerChekDevice)_opmDevice).Label);
                    }
                    evtProps.Add("count", (OPMrecordList.Count).ToInvariantString());
                    ActivityMonitor.Instance.TrackEvent("Import", "OPM Import", evtProps, false);
                }
                finally
                {
                    importingBusyItem.Dismiss();
                }
                RaiseImportCompletedEvent();
                Refresh();
            }
        }

        #region DeleteStoredReadingsCommand

        public ICATCommand DeleteStoredReadings
        {
            get
            {
                return _deleteReadingsCmd;
            }
        }

        /// <summary>
        /// ExecuteNow runs the device's clear command on this thread. If it throws, the finally
        /// block only dismisses the busy item, so DeleteCompletedSuccessfully is not raised and the
        /// count is not re-read.
        /// </summary>
        void DeleteStoredReadingsImpl()
        {
            if (_opmDevice != null)
            {
                Logger.Debug("Deleting {0} Stored Readings...", _opmDevice.DeviceType);
                var deletingBusyItem = _noteSvc.PostBusyItem("OPMImportWorkflow.Deleting");
                try
                {
                    _opmDevice.ClearStoredReadings.ExecuteNow();
                }
                finally
                {
                    deletingBusyItem.Dismiss();
                }
                if (DeleteCompletedSuccessfully != null)
                {
                    DeleteCompletedSuccessfully();
                }

                StoredReadingCount = _opmDevice.GetStoredReadingCount();
            }
        }

        #endregion DeleteStoredReadingsCommand

        /// <summary>
        /// Re-reads the stored count from the selected meter and re-derives the destination path,
        /// which changes nothing if the client has set the path.
        /// </summary>
        public override void Refresh()
        {
            if (!this._isInitialized)
            {
                return;
            }

            if (_opmDevice != null)
            {
                Logger.Debug("Refreshing {0} Stored Readings...", _opmDevice.DeviceType);
                StoredReadingCount = _opmDevice.GetStoredReadingCount();
            }
            DeriveDestPath();
        }

        /// <summary>
        /// Builds a fresh StrataSync description that merges aux data from the meter's
        /// DeviceInfo.json. Unlike ImportImpl, it writes no file, and it returns null when no meter
        /// is selected.
        /// </summary>
        public IStrataSyncDevice GetStrataSyncDevice()
        {
            if (_opmDevice == null)
            {
                return null;
            }
            UserInfo summaryInfo = _userInfoStore.GetUserInfo();
            StrataSyncDevice ssDev = new StrataSyncDevice(_opmDevice);
            ssDev.addAuxDataFromFile(Path.Combine(_deviceRootDir, "StrataSync", "DeviceInfo.json"));
            ssDev.fillInUserInfo(summaryInfo);
            ssDev.ImportDirPath = Path.GetDirectoryName(ImportDestinationPath);
            ssDev.BaseDirPath = _deviceRootDir; 
            return ssDev;
        }

        #endregion IOPMImportWorkflow Members
    }
}
