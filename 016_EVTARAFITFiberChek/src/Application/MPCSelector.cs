using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Connectors;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
	/// Represents the current selections in the app.
	/// </summary>
	public class MPCSelector : 
        MicroscopeSelector, 
        IMPCSelector
    {
        protected MPCSelector(
            IUnityContainer container, 
            INotificationService noteSvc, 
            IMessageBoxService msgBoxSvc,
            IEventScope eventScope,
            ILoggerFactory loggerFactory,
            ISelections selectionSettings,
            EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope microscopeSettings, 
            IMicroscopeOwnerMap micOwnerMap) :

            base(container, noteSvc, msgBoxSvc, eventScope, loggerFactory, selectionSettings, microscopeSettings, micOwnerMap)
        {
            // Loggers
            var selLogName = "MPCSelector.ObservableProperty"; 
            var selLog = loggerFactory.CreateLogger(selLogName);
            var cmdLog = loggerFactory.CreateLogger("MPCSelector.Command");

            // Create and initialize available profiles
            _availableProfiles = new ObservableCollection<InspectionProfile>();
            AvailableProfiles = new ReadOnlyObservableCollection<InspectionProfile>(_availableProfiles);

            // Create and initialize available calibrations
            _availableCalibrations = new ObservableCollection<Calibration>();
            AvailableCalibrations = new ReadOnlyObservableCollection<Calibration>(_availableCalibrations);

            // Create and initialize active cals
            _allActiveCalibrations = new List<Calibration>();

            // Create and initialize connectors            
            _availableConnectors = new ObservableCollection<IConnectorDefinition>();
            AvailableConnectors = new ReadOnlyObservableCollection<IConnectorDefinition>(_availableConnectors);

            // Create and initialize the cached list of connectors
            _deviceConnectors = new List<IConnectorDefinition>();

            // Observable properties
            _selectedProfileProperty = new ObservableProperty<InspectionProfile>(
                this, "SelectedProfile", NotifyPropertyChanged, new ReferenceEqualityComparer<InspectionProfile>(), selLog);
            
            _selectedCalProperty = new ObservableProperty<Calibration>(
                this, "SelectedCalibration", NotifyPropertyChanged, new ReferenceEqualityComparer<Calibration>(), selLog);

            _selectedConnDefProp = new ObservableProperty<IConnectorDefinition>(
                this, "SelectedConnector", NotifyPropertyChanged, selLog);

            // commands
            _setProfileCmd = new SelectionCommand<InspectionProfile>(
                this, "SetSelectedProfile", SetProfile, cmdLog);

            _setCalibrationCmd = new SelectionCommand<Calibration>(
                this, "SetSelectedCalibration", SetCalibration, cmdLog);

            _setConnectorCmd = new SelectionCommand<IConnectorDefinition>(
                this, "SetSelectedConnector", SetConnector, cmdLog);

            var cStrategy = new PropertyEvaluator<bool>();

            cStrategy.EvaluateFunction = () =>
            {
                return _availableProfiles.Count > 0;
            };

            cStrategy.AddPropertyTrigger(this, "AvailableProfiles.Count");
            _setProfileCmd.ConfigureCanExecuteStrategy(cStrategy);

            cStrategy = new PropertyEvaluator<bool>();
            cStrategy.EvaluateFunction = () =>
            {
                return _availableCalibrations.Count > 0;
            };

            cStrategy.AddPropertyTrigger(this, "AvailableCalibrations.Count");
            _setCalibrationCmd.ConfigureCanExecuteStrategy(cStrategy);

            cStrategy = new PropertyEvaluator<bool>();
            cStrategy.EvaluateFunction = () =>
            {
                return _availableConnectors.Count > 0;
            };

            cStrategy.AddPropertyTrigger(this, "AvailableConnectors.Count");
            _setConnectorCmd.ConfigureCanExecuteStrategy(cStrategy);

            cStrategy = new PropertyEvaluator<bool>();
            cStrategy.EvaluateFunction = () =>
            {
                // The connector command is supported only for this device family; the microscope
                // type is reevaluated whenever SelectedMicroscope changes.
                return _curSCFMic != null && _curSCFMic.DeviceFamily == DeviceFamily.ViperMgc;
            };

            cStrategy.AddPropertyTrigger(this, "SelectedMicroscope");
            _setConnectorCmd.ConfigureIsSupportedStrategy(cStrategy);

            // Shared AND strategy for both pan commands; its base value is set in SetConnector.
            _isRibbonConnOrViperStgy = new CanExecuteStrategy(ChainingFunctions.AND);

            _physicalPanXCmd.AddCanExecuteStrategy(_isRibbonConnOrViperStgy);
            _autoPanXCmd.AddCanExecuteStrategy(_isRibbonConnOrViperStgy);

            // Handle software setup, setup group opened.
            eventScope.GetEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened).AddHandler(OnSoftwareSetupOpened);

            // Handle software setup, setup closed.
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed).AddHandler(OnSoftwareSetupClosed, SubscriptionPrecedence.After);

            // Handle device setup
            eventScope.GetEvent<DeviceSetup>(EventIDs.Window.DeviceSetupOpened).AddHandler(OnDeviceSetupOpened);
            // Subscribed with After precedence so this handler runs after other handlers of the
            // close event have dealt with it.
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed).AddHandler(OnDeviceSetupClosed, SubscriptionPrecedence.After);
        }

        public MPCSelector(IMicroscopeDeviceDiscovery microscopeDiscovery,
                           IProfileStoreMap profileStoreMap,
                           IUnityContainer container,
                           INotificationService noteSvc,
                           IMessageBoxService msgBoxSvc,
                           IEventScope eventScope,
                           ILoggerFactory loggerFactory,
                           ISelections selectionSettings,
                           EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope microscopeSettings,
                           IMicroscopeOwnerMap micOwnerMap) :
            this(container, noteSvc, msgBoxSvc, eventScope, loggerFactory, selectionSettings, microscopeSettings, micOwnerMap)
        {           
            _profileStoreMap = profileStoreMap;
            _micDeviceDiscovery = microscopeDiscovery;

            // initialize available microscopes
            foreach (var scope in _micDeviceDiscovery.GetAvailableItems())
            {
                // Microscopes present before the discovery events are hooked are added here; ones
                // that arrive between the listing and the subscription are not seen.
                _availableMicroscopes.Add(scope);
            }

            SetDisplayNames();

            // discovery callbacks
            _micDeviceDiscovery.ItemArrived += discovery_ItemArrived;
            _micDeviceDiscovery.ItemRemoved += discovery_ItemRemoved;
        }

        #region Overrides

            /// <summary>
            /// This is called when the microscope selection is successfully set to a new microscope.
            /// It replenishes the lists of profiles, calibrations, and connectors.  
            /// </summary>
            protected override void OnSetSelectedMicroscopeComplete()
            {
                // Remember the current profile then refresh the profile list.
                var existingProfile = _selectedProfile;

                // Update available calibrations, profiles and connectors
                RefreshCalibrations();
                RefreshProfiles();
                RefreshConnectors();
                // Connectors are cached before the profile is picked for the same reason:
                // SetProfile refilters connectors from that cache.
                AutoSelectProfile();

                // If the current profile persists
                if (existingProfile == _selectedProfile)
                {
                    // Update the calibrations, auto-select one
                    RefilterCalibrations();
                    AutoSelectCalibration();

                    // Update connectors, auto-select one
                    RefilterConnectors();
                    AutoSelectConnector();
                }
            }

        #endregion

        #region Profile IProfileSelector Members

            public InspectionProfile SelectedProfile
            {
                get { return _selectedProfile; }
            }
            
            public ICATCommand<InspectionProfile> SetSelectedProfile
            {
                get { return _setProfileCmd; }
            }

            public ReadOnlyObservableCollection<InspectionProfile> AvailableProfiles
            {
                get;
                private set;
            }

        #endregion

        #region Calibration IProfileSelector Members

            /// <summary>
            /// Gets the currently selected calibration. This property always resolves to a valid element, unless the collection is empty.
            /// </summary>
            public Calibration SelectedCalibration
            {
                get { return _selectedCalibration; }
            }

            public ICATCommand<Calibration> SetSelectedCalibration
            {
                get { return _setCalibrationCmd; }
            }

            public ReadOnlyObservableCollection<Calibration> AvailableCalibrations
            {
                get;
                private set;
            }

        #endregion

        #region Connector ISelections Members

            /// <summary>
            /// Gets the currently selected connector.
            /// </summary>
            public IConnectorDefinition SelectedConnector
            {
                get { return _selectedConnector; }
            }

            public ICATCommand<IConnectorDefinition> SetSelectedConnector
            {
                get { return _setConnectorCmd; }
            }

            public ReadOnlyObservableCollection<IConnectorDefinition> AvailableConnectors
            {
                get;
                private set;
            }

        #endregion

        #region Profile Private Operations

            private void RefreshProfiles()
            {
                if (_selectedMicroscope != null && _selectedMicroscope.SupportsInspection)
                {
                    Logger.Debug("Retrieving profiles for microscope \"{0}\"...", _selectedMicroscope.FullName);

                    // Safely set the new active profile store and get profiles from it.
                    CurrentProfileStore = _profileStoreMap.GetStore(_selectedMicroscope);
                    var profiles = CurrentProfileStore.GetProfiles();

                    var sorted = (from p in profiles orderby p.SortIndex, p.Name select p).ToList();

                    Logger.Debug("Profile count: {0}", profiles.Count());

                    // final wrap
                    _availableProfiles.TransformCollection(sorted, true, _selectedProfileProperty.Value);                    
                }
                else
                {
                    _availableProfiles.Clear();
                    // Calibrations are cleared with profiles, because with no profile they cannot
                    // be filtered to a fiber type.
                    _availableCalibrations.Clear();
                }
                
                return;
            }

            /// <summary>
            /// Gets the current profile store.
            /// </summary>
            /// <remarks>
            /// Be sure to use "Set(...)" to safely change the current profile store.
            /// </remarks>
            private IProfileStore CurrentProfileStore
            {
                get { return _curProfStore; }
                set
                {
                    if (_curProfStore != value)
                    {
                        // Detach from prior store and attach to new store, if any.
                        if (_curProfStore != null)
                            _curProfStore.ChangesCommitted -= profileStore_ChangesCommitted;
                        _curProfStore = value;
                        if (_curProfStore != null)
                            _curProfStore.ChangesCommitted += profileStore_ChangesCommitted;
                    }
                }
            }
            
            private void AutoSelectProfile()
            {
                Logger.Trace("");

                InspectionProfile selected = null;

                // Use microscope profile, if valid
                if (_selectedMicroscope != null)
                {
                    selected = _selectedMicroscope.Profile;
                    if (selected != null && !_availableProfiles.Contains(selected))
                        selected = null;
                }       

                // Otherwise, use the prior profile, if valid
                if (selected == null && _selectedProfile != null)
                    selected = _availableProfiles.Where(p => p.Name == _selectedProfile.Name).FirstOrDefault();

                // Last resort, pick first profile
                if (selected == null)
                {
                    // For this device family the first ribbon profile is preferred; if none exists
                    // the result is null and no profile is selected.
                    if (_curSCFMic != null && _curSCFMic.DeviceFamily == DeviceFamily.ViperMgc) 
                    {                        
                        selected = _availableProfiles.FirstOrDefault(it => it.FiberType == FiberType.Ribbon);
                    }
                    else
                    {
                        selected = _availableProfiles.FirstOrDefault();
                    }
                   
                }

                // An empty list always clears the selection, even when a prior pick was found.
                if (_availableProfiles.Count > 0)
                    SetProfile(selected);   // This will cause the microscope settings to be updated.
                else
                    SetProfile(null);
            }

            private void SetProfile(InspectionProfile value)
            {
                if (_selectedProfile != value)
                {
                    // Save new profile
                    _selectedProfile = value;
                    // The backing field is set before the property raises its notification, so
                    // handlers that read SelectedProfile already see the new value.
                    _selectedProfileProperty.Value = value;

                    // Update the current Microscope settings
                    if (SelectedMicroscope != null && _selectedProfile != null)
                    {
                        SelectedMicroscope.FiberInfo = _selectedProfile.GetFiberInfo();
                        SelectedMicroscope.Profile = _selectedProfile;
                        SelectedMicroscope.UpdateFocusSettings();
                    }

                    // Update calibrations, autoselect one
                    RefilterCalibrations();
                    AutoSelectCalibration();

                    if (_selectedProfile != null && _curSCFMic != null)
                    {
                        // hack the mic type to profile name mapping
                        DeviceFamily devFamily = _curSCFMic.DeviceFamily;

                        // The microscope type to profile name mapping is stored only for these
                        // three device families, and the cast to MicroscopeBase assumes every such
                        // device derives from it.
                        if (devFamily == DeviceFamily.Ant ||
                            devFamily == DeviceFamily.MAnt ||
                            devFamily == DeviceFamily.MXA)
                        {
                            _selectionSettings.MicTypeToProfNameMap.Put(((MicroscopeBase)_curSCFMic).MicroscopeType, _selectedProfile.Name);
                        }
                    }                    

                    // Update connectors, autoselect one
                    RefilterConnectors();
                    AutoSelectConnector();
                }
            }

            void profileStore_ChangesCommitted(object sender, EventArgs e)
            {
                // Need to do this on another thread because the changes were
                // likely just committed in a UI thread and things like
                // calibrations, connectors, etc. can take some time.

                ThreadPoolHelper.Enqueue(OnSetSelectedMicroscopeComplete);
            }

        #endregion
        
        #region Calibration Private Operations

            /// <summary>
            /// This function refreshes the calibrations that apply to the current microscope.  The results from
            /// the underlying Calibration Store (so all active calibrations) are stored in _allActiveCalibrations.
            /// </summary>
            private void RefreshCalibrations()
            {
                if (SelectedMicroscope != null)
                {
                    Logger.Debug("Retrieving calibrations for microscope \"{0}\"...", _selectedMicroscope.FullName);

                    // Safely set the new calibration store and get calibrations from it.
                    CurrentCalibrationStore = SelectedMicroscope;
                    var calibs = CurrentCalibrationStore.GetCalibrations();

                    var sorted = (from c in calibs 
                                 where c.Metadata.IsActive 
                                 orderby c.Metadata.SortIndex, c.Name 
                                 select c).ToList();
                    Logger.Debug("All calibrations count: {0}", calibs.Count());
                    Logger.Debug("Active calibrations count: {0}", sorted.Count);
                   
                    // Save the list off.
                    _allActiveCalibrations = sorted;
                }
                else
                {
                    _allActiveCalibrations.Clear();
                    CurrentCalibrationStore = null;
                }
            }

            /// <summary>
            /// Gets the current calibration store.
            /// </summary>
            /// <remarks>
            /// Be sure to use "Set(...)" to safely change the current calibration store.
            /// </remarks>
            private ICalibrationStore CurrentCalibrationStore
            {
                get { return _curCalStore; }
                set
                {
                    if (_curCalStore != value)
                    {
                        // Detach from prior store and attach to new store, if any.
                        if (_curCalStore != null)
                            _curCalStore.ChangesCommitted -= calStore_ChangesCommitted;
                        _curCalStore = value;
                        if (_curCalStore != null)
                            _curCalStore.ChangesCommitted += calStore_ChangesCommitted;
                    }
                }
            }
            
            private void RefilterCalibrations() 
            {
                // To avoid any recursive calls between Automation and FiberChek itself, don't allow a refilter call if another one is already in progress.
                if (Interlocked.Exchange(ref _inRefilterCals, 1) == 1)
                {
                    // On main thread, need to loop and wait for event to process - this can happen when Automation starts up
                    const Int32 SLEEP_TIME = 10;    // Sleep in ms between refilter attempts

                    // On the main thread a sleep would block the message pump, and the call
                    // holding the flag may need that pump to finish, so pending window messages
                    // are pumped instead until the flag clears.
                    if (MainThread.IsCurrentThread)
                    {
                        while (Interlocked.Exchange(ref _inRefilterCals, 1) == 1)
                            System.Windows.Forms.Application.DoEvents();
                    }
                    else
                    {
                        // Sleep for small amount and check again
                        while (Interlocked.Exchange(ref _inRefilterCals, 1) == 1)
                            Thread.Sleep(SLEEP_TIME);
                    }
                }

                // With no selected profile, the default fiber type is used, so the list shows only
                // entries whose fiber type equals that default rather than all of them.
                FiberType fiberType = default(FiberType);

                if (SelectedProfile != null) 
                {
                    fiberType = SelectedProfile.FiberType;
                }

                try
                {
                    // Filter by profile installed fiber type.
                    var filterdCals = from c in _allActiveCalibrations
                                      where c.Metadata.FiberType == fiberType
                                      select c;

                    Logger.Debug("All active cal count: {0}. Filtered to fiber type {1}: {2}", _allActiveCalibrations.Count, fiberType, filterdCals.Count());
                    // If the filter throws here the flag is still reset in the finally block below.
                    _availableCalibrations.TransformCollection(filterdCals);
                }
                finally
                {
                    // Done, now we can handle recursive calls again.
                    Interlocked.Exchange(ref _inRefilterCals, 0);
                }
            }

            private void AutoSelectCalibration()
            {
                Logger.Trace("");

                Calibration cal = null;

                // Pick the closest one resembling the previous selection.
                if (_selectedCalibration != null)
                    cal = _availableCalibrations.Where(c => c == _selectedCalibration).FirstOrDefault();

                if (cal == null)
                {
                    // Otherwise, What does the current Microscope have set?
                    if (_selectedMicroscope != null)
                    {
                        cal = _selectedMicroscope.Calibration;

                        if (cal != null)
                            cal = _availableCalibrations.Where(c => c.Name == cal.Name).FirstOrDefault();
                        
                        if (cal == null)
                        {
                            // Otherwise, use any of the ones from the CalibrationStore, use first one
                            cal = _availableCalibrations.FirstOrDefault();
                        }
                    }
                }

                if (_availableCalibrations.Count > 0)
                    SetCalibration(cal);   // This will cause the microscope settings to be updated.
                else
                    SetCalibration(null);
            }

            private void SetCalibration(Calibration value)
            {
                if (_selectedCalibration != value)
                {
                    // save new selection
                    _selectedCalibration = value;
                    // The value is stored without notifying first, so the microscope already has
                    // the new calibration when listeners are told of the change.
                    _selectedCalProperty.SetValueWithoutNotify(value);

                    // update current microscope
                    if (SelectedMicroscope != null && SelectedCalibration != null)
                    {
                        // Set the microscope's calibration
                        SelectedMicroscope.Calibration = SelectedCalibration;
                    }

                    _selectedCalProperty.NotifyChange();
                }
            }

            void calStore_ChangesCommitted(object sender, System.EventArgs e)
            {
                // Commits made while device setup is open are skipped; OnDeviceSetupClosed
                // refreshes calibrations itself when the dialog closes.
                if (!_isDeviceSetupOpen)
                {
                    // Need to do this on another thread because the changes were
                    // likely just committed in a UI thread and things like calibrations,
                    // connectors, etc. can take some time, and may be long-idle operations.
                    ThreadPoolHelper.Enqueue(OnSetSelectedMicroscopeComplete);
                }
            }

            private IList<Calibration> _allActiveCalibrations;
            private int _inRefilterCals;

        #endregion

        #region Connector Private Operations

            private void RefreshConnectors()
            {
                // Cleared always, so a microscope that is not a connector store ends with no
                // connectors.
                _deviceConnectors.Clear();

                if (_selectedMicroscope is IConnectorDefinitionStore)
                {
                    var ops = (IConnectorDefinitionStore)_selectedMicroscope;
                    var conns = ops.GetConnectorDefinitions();

                    foreach (var conn in conns.OrderBy(c => c.Name))
                    {
                        _deviceConnectors.Add(conn);
                    }
                }
            }

            private void RefilterConnectors() 
            {
                FiberType fiberType = default(FiberType);

                if (SelectedProfile != null)
                {
                    fiberType = SelectedProfile.FiberType;
                }

                var filterdConns = from c in _deviceConnectors
                                   where c.FiberType == fiberType
                                   select c;

                _availableConnectors.TransformCollection(filterdConns);
            }

            private void AutoSelectConnector()
            {
                IConnectorDefinition connDef = null;

                if (_curSCFMic != null)
                {
                    // Select the connector profile based on the microscope connector
                    connDef = _curSCFMic.Connector;
                }
                   
                if (connDef != null) 
                {
                    // Matched by UID so a definition reloaded from the store still maps to the
                    // microscope's connector; with no match the connector selection is cleared.
                    connDef = _availableConnectors.Where(c => c.Metadata.UID == connDef.Metadata.UID).FirstOrDefault();
                }
               
                SetConnector(connDef);
            }

            private void SetConnector(IConnectorDefinition connector)
            {
                // The updateDevice flag is not consulted: the device is always updated.
                SetConnector(connector, true);
            }

            private void SetConnector(IConnectorDefinition connector, bool updateDevice)
            {
                if (_selectedConnector != connector)
                {
                    _selectedConnector = connector;
                    _selectedConnDefProp.Value = connector;

                    // Apply it to the microscope.
                    if (_curSCFMic != null)
                        _curSCFMic.Connector = connector;

                    // CIQ ribbon PAN support
                    if ((_curSCFMic != null && _curSCFMic.DeviceType == SCFDeviceType.Ciq)) 
                    {
                        _isRibbonConnOrViperStgy.BaseValue = true;
                    }
                    // VIPER ribbon PAN support
                    else if (_selectedConnector != null)
                    {
                        _isRibbonConnOrViperStgy.BaseValue = _selectedConnector.FiberType == FiberType.Ribbon;
                    }
                    else 
                    {
                        _isRibbonConnOrViperStgy.BaseValue = false;
                    }                    
                }
            }

   #endregion

        /// <summary>
        /// Keeps the selections in step when the microscope's own settings change outside this
        /// selector.
        /// </summary>
        protected override void OnMicroscopePropertyChanged(string propertyName)
        {
            base.OnMicroscopePropertyChanged(propertyName);

            switch (propertyName)
            {
                // Deal with Profile settings changes of the Microscope
                case "Profile":
                    if (_selectedMicroscope != null)
                    {
                        // A profile that is not in the available list is still accepted here as
                        // the selection.
                        SetProfile(_selectedMicroscope.Profile);
                    }
                    break;

                // Deal with Calibration settings changes of the Microscope
                case "Calibration":
                    if (_selectedMicroscope != null)
                    {
                        SetCalibration(_selectedMicroscope.Calibration);
                    }
                    break;

                case "Connector":
                    if (_curSCFMic != null)
                    {
                        SetConnector(_curSCFMic.Connector);
                    }
                    break;

                default:
                    break;
            }
        }

        #region IViewSelector Members

        EVTARA.FIT.FiberChek.Calibrations.Calibration ISelector<Calibration>.SelectedItem
        {
            get { return _selectedCalibration; }
        }

        ICATCommand<Calibration> ISelector<Calibration>.SetSelectedItem
        {
            get { return _setCalibrationCmd; }
        }

        ReadOnlyObservableCollection<Calibration> ISelector<Calibration>.AvailableItems
        {
            get { return AvailableCalibrations; }
        }

        #endregion
        
        #region IViewSelector<InspectionProfile> Members

        InspectionProfile ISelector<InspectionProfile>.SelectedItem
        {
            get { return _selectedProfile; }
        }

        EVTARA.FIT.Applications.Commanding.ICATCommand<InspectionProfile> ISelector<InspectionProfile>.SetSelectedItem
        {
            get { return _setProfileCmd; }
        }

        ReadOnlyObservableCollection<InspectionProfile> ISelector<InspectionProfile>.AvailableItems
        {
            get { return this.AvailableProfiles; }
        }

        #endregion

        #region Private Helper Methods
        
        private void OnSoftwareSetupOpened(CATEventArgs<ISetupGroup> e)
        {
        }

        private void OnSoftwareSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {

        }

        private void OnDeviceSetupOpened(CATEventArgs<DeviceSetup> e)
        {
            _isDeviceSetupOpen = true;
        }

        private void OnDeviceSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            _isDeviceSetupOpen = false;

            // Deal with calibration setup specifically
            if (e.Arg.Source is ICalibrationsSetup)
            {
                // Calibrations reload when the changes are committed or when edits were already
                // made during setup, because such edits may have been saved while the dialog was
                // open and the commit handler ignored them.
                if (e.Arg.CommitChanges || ((ICalibrationsSetup)e.Arg.Source).MadeCalibrationEdits)
                {
                    // Refresh calibrations then filter them and attempt to pick one.
                    RefreshCalibrations();
                    RefilterCalibrations();
                    AutoSelectCalibration();

                    // Returns early: closing a calibration setup never refreshes connectors.
                    return;
                }
            }

            if (e.Arg.Source is SCFConnectorDefinitionSetup && ((SCFConnectorDefinitionSetup)e.Arg.Source).MadeDeviceChanges)
            {
                RefreshConnectors();
                RefilterConnectors();
                AutoSelectConnector();
            }
        }

        #endregion

        #region Declarations        
        
        // Selections
        private InspectionProfile _selectedProfile;         // current profile selection
        private ObservableProperty<InspectionProfile> _selectedProfileProperty;
        private ObservableCollection<InspectionProfile> _availableProfiles; // holds the list of available profiles for the current mic.
        private SelectionCommand<InspectionProfile> _setProfileCmd;
        private IProfileStoreMap _profileStoreMap;

        private Calibration _selectedCalibration;           // current calibration selection
        private ObservableProperty<Calibration> _selectedCalProperty;
        private ObservableCollection<Calibration> _availableCalibrations; // holds the list of available calibrations for the current mic.
        private SelectionCommand<Calibration> _setCalibrationCmd;
        private ICalibrationStore _curCalStore;

        private IConnectorDefinition _selectedConnector;
        private ObservableProperty<IConnectorDefinition> _selectedConnDefProp;
        private ObservableCollection<IConnectorDefinition> _availableConnectors;
        private SelectionCommand<IConnectorDefinition> _setConnectorCmd;
        private IList<IConnectorDefinition> _deviceConnectors;
        private CanExecuteStrategy _isRibbonConnOrViperStgy;
        
        private IProfileStore _curProfStore;

        #endregion
    }
}
