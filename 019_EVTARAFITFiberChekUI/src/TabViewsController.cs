/*
 * Coordinates the inspection, OPM and import tab views held in the "ModuleViews" region, keeping
 * the selected tab, tab visibility and the ORCA device's logical mode consistent with each other
 * and with the shared ITabsViewModel. Each public property is backed by an ObservableProperty
 * whose changes reach NotifyPropertyChanged, which raises PropertyChanged and then runs an On...
 * handler chosen by property name. PropertyEvaluators built in the constructor recompute derived
 * values (visibility flags, physical device, logical mode) when their trigger paths change.
 * Selection can come from the region's active views, the tabs view model, the physical device's
 * mode, file-open and first-window events, or AutoSelectTab, and every path goes through the
 * SelectedTab setter. No handler runs before construction finishes or after Dispose.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Services;
using EVTARA.FIT.FiberChek.UI.Import;
using EVTARA.FIT.FiberChek.UI.Inspection;
using EVTARA.FIT.FiberChek.UI.OPM;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;


namespace EVTARA.FIT.FiberChek.UI
{	
	//-----------------------------------------------------------------------
	public class TabViewsController : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Set once the "ModuleViews" region arrives and cleared in Dispose; OnSelectedTabChanged
		/// and Dispose check it for null.
		/// </summary>
		IRegion _tabViewsRegion;

		IUnityContainer _container;
		IRuntimePropertyScope _runtimeProperties;
		ObservableProperty<IOPMDeviceManager> _opmDevMgrProp;
		ObservableProperty<IMicroscopeSelector> _micSelectorProp;
		ObservableProperty<IOrcaDeviceMap> _orcaDeviceMapProp;
		ObservableProperty<IOrcaDevice> _physicalOrcaDevProp;
		/// <summary>
		/// Device whose PropertyChanged this controller is currently subscribed to, kept so that
		/// the handler can be detached when PhysicalOrcaDevice changes or on Dispose.
		/// </summary>
		IOrcaDevice _prevPhysicalOrcaDevice;
		ObservableProperty<IImportWorkflowManager> _importWorkflowMgrProp;
		ITabsViewModel _tabsViewModel;
		/// <summary>
		/// Filled by callback once an IInspectionWorkflowManager is available;
		/// LoadWorkflowsIfNeeded tolerates it being null.
		/// </summary>
		IInspectionWorkflowManager _inspectionWorkflowMgr;
		IFCProAppSettings _appSettings;

		ObservableProperty<ITabView> _selectedTabProp;
		ObservableProperty<ITabView> _inspectionTabProp;
		ObservableProperty<ITabView> _opmTabProp;
		ObservableProperty<ITabView> _importTabProp;
		ObservableProperty<bool> _shouldShowOPMTabProp;
		ObservableProperty<OrcaLogicalDevice> _logicalDeviceModeProp;
		ObservableProperty<bool> _shouldShowImportTabProp;

		/// <summary>
		/// Once true, NotifyPropertyChanged ignores every change, so the property resets in Dispose
		/// trigger no handlers.
		/// </summary>
		bool _isDisposed;

		bool _isInitialized;

		/// <summary>
		/// Records that an image file was opened before the first window was shown, so
		/// OnFirstWindowShown can select the inspection tab then.
		/// </summary>
		bool _selectInspTabOnWindowShown;

        // HACK Suppress infinite recursion of ITabViewModel.PropertyChanged -> NotifyPropertyChanged -> SelectedTab.Setter -> Model.PropertyChanged
        bool _settingSelectedTab;

		//-------------------------------------------------------------------
		public event PropertyChangedEventHandler PropertyChanged;


		//-------------------------------------------------------------------
		void NotifyPropertyChanged(string propertyName)
		{
            // Changes arriving during construction or after Dispose are ignored here: no
            // PropertyChanged event is raised and no handler below runs.
            if (!_isInitialized || _isDisposed) return;

			if (PropertyChanged != null)
			{
				PropertyChanged(this,
					new PropertyChangedEventArgs(propertyName));
			}

			// Side effects run after listeners have been notified, keyed by the names given to the
			// ObservableProperty instances in the constructor; names not listed, such as
			// "OPMDeviceMgr", only raise the event.
			switch (propertyName)
			{
                case "SelectedTab":
                    OnSelectedTabChanged();
                    break;

                case "InspectionTab":
					OnInspectionTabArrived();
					break;

				case "OPMTab":
					OnOPMTabArrived();
					break;

				case "ImportTab":
					OnImportTabArrived();
					break;

				// Both visibility flags share OnTabHidden when they turn false, which moves the
				// selection to the inspection or OPM tab.
				case "ShouldShowOPMTab":
					if (ShouldShowOPMTab)
						OnOPMTabUnhidden();
					else
						OnTabHidden();
					break;

				case "LogicalDeviceMode":
					OnLogicalDeviceModeChanged();
					break;

				case "PhysicalOrcaDevice":
					OnPhysicalOrcaDeviceChanged();
					break;

				case "ShouldShowImportTab":
					if (ShouldShowImportTab)
						OnImportTabUnhidden();
					else
						OnTabHidden();
					break;
			}
		}

		//-------------------------------------------------------------------
		public TabViewsController(
			IUnityContainer container,
			IRegionManager regionMgr)
		{
			ReferenceCounter.AddReference(this);

            _container = container;
            // The tabs view model mirrors the selection as a TabView value in both directions: its
            // changes arrive in tabsViewModel_PropertyChanged, and the SelectedTab setter writes
            // back to it.
            _tabsViewModel = container.Resolve<ITabsViewModel>();
            _tabsViewModel.PropertyChanged += tabsViewModel_PropertyChanged;
            _appSettings = container.Resolve<IFCProAppSettings>();

			//
			// Create observable properties
			//
			ILogger propLogger = container.Resolve<ILoggerFactory>().CreateLogger("TabViewsController.Property");

			// Each ObservableProperty receives NotifyPropertyChanged and the same name as its
			// public property, which is what the switch there matches on.
			_selectedTabProp = new ObservableProperty<ITabView>(this, "SelectedTab", NotifyPropertyChanged, propLogger);
			_inspectionTabProp = new ObservableProperty<ITabView>(this, "InspectionTab", NotifyPropertyChanged, propLogger);
			_opmTabProp = new ObservableProperty<ITabView>(this, "OPMTab", NotifyPropertyChanged, propLogger);
			_importTabProp = new ObservableProperty<ITabView>(this, "ImportTab", NotifyPropertyChanged, propLogger);

			_shouldShowOPMTabProp = new ObservableProperty<bool>(this, "ShouldShowOPMTab", NotifyPropertyChanged, propLogger);
			_opmDevMgrProp = new ObservableProperty<IOPMDeviceManager>(this, "OPMDeviceMgr", NotifyPropertyChanged, propLogger);
			_micSelectorProp = new ObservableProperty<IMicroscopeSelector>(this, "MicroscopeSelector", NotifyPropertyChanged, propLogger);

			// LogicalDeviceMode starts at OrcaLogicalDevice.NONE.
			_logicalDeviceModeProp = new ObservableProperty<OrcaLogicalDevice>(this, "LogicalDeviceMode", NotifyPropertyChanged, propLogger, OrcaLogicalDevice.NONE);
			_orcaDeviceMapProp = new ObservableProperty<IOrcaDeviceMap>(this, "OrcaDeviceMap", NotifyPropertyChanged, propLogger);
			_physicalOrcaDevProp = new ObservableProperty<IOrcaDevice>(this, "PhysicalOrcaDevice", NotifyPropertyChanged, propLogger);

			_importWorkflowMgrProp = new ObservableProperty<IImportWorkflowManager>(this, "ImportWorkflowMgr", NotifyPropertyChanged, propLogger);

			_shouldShowImportTabProp = new ObservableProperty<bool>(this, "ShouldShowImportTab", NotifyPropertyChanged, propLogger);

            //
            // Save a reference to the ORCA device map (if available) so that we can use it to
            // determine physical device objects from the selected view.
            //
            container.ResolveExistingOrCallBack<IOrcaDeviceMap>(m => OrcaDeviceMap = m);

            //
            // Tell the system to call us back when the OPMTab or any of the
            // properties on which it depends change.
            //
            {
                // The OPM tab is shown whenever there is no inspection tab, and otherwise only
                // while the OPM device manager lists at least one OPM; for example, with an
                // inspection tab present and OPMDeviceMgr still null, the value is false.
                var eval = new PropertyEvaluator<bool>(_shouldShowOPMTabProp, "Value");

                eval.EvaluateFunction = () =>
                {
                    if (InspectionTab != null)
                    {
                        if (OPMDeviceMgr != null)
                            return OPMDeviceMgr.AvailableOPMs.Count > 0;
                        else
                            return false;
                    }
                    else return true;
                };

                eval.AddPropertyTrigger(this, "InspectionTab");
                // Triggers name everything the function reads, including the nested count, so the
                // flag is recomputed when any of them changes.
                eval.AddPropertyTrigger(this, "OPMDeviceMgr.AvailableOPMs.Count");

                eval.Evaluate();

                KeepAliveRefs.Add(this, eval);
            }

            //
            // Tell the system to call us back when the SelectedTab or any of the
            // properties on which it depends change.
            //
            {
                var eval = new PropertyEvaluator<IOrcaDevice>(_physicalOrcaDevProp, "Value");

				eval.EvaluateFunction = () =>
				{
					// Only the inspection and OPM tabs map to a selected device, namely the
					// selected microscope or the selected OPM; on the import tab or with no
					// selection, selectedDevice stays null.
					IOrcaDevice orcaDevice = null;
					object selectedDevice = null;

					if (SelectedTab == InspectionTab && MicroscopeSelector != null)
					{
						selectedDevice = MicroscopeSelector.SelectedMicroscope;
					}
					else if (SelectedTab == OPMTab && OPMDeviceMgr != null)
					{
						selectedDevice = OPMDeviceMgr.SelectedOPM;
					}

					// Without an OrcaDeviceMap the result is null, which clears
					// PhysicalOrcaDevice.
					if (OrcaDeviceMap != null)
					{
						orcaDevice = OrcaDeviceMap.TryFindPhysicalDevice(selectedDevice);
					}
					return orcaDevice;
                };

                eval.AddPropertyTrigger(this, "SelectedTab");
                eval.AddPropertyTrigger(this, "MicroscopeSelector.SelectedMicroscope");
                eval.AddPropertyTrigger(this, "OPMDeviceMgr.SelectedOPM");
                // OrcaDeviceMap is a trigger because the map may only arrive by callback after
                // construction.
                eval.AddPropertyTrigger(this, "OrcaDeviceMap");

                eval.Evaluate();

                KeepAliveRefs.Add(this, eval);
            }

            //
            // Tell the system to call us back when the SelectedTab property changes
            // so we can keep the LogicalDevice property up-to-date.
            //
            {
                var eval = new PropertyEvaluator<OrcaLogicalDevice>(_logicalDeviceModeProp, "Value");

                eval.EvaluateFunction = () =>
                {
                    // Inspection tab gives PCM, OPM tab gives OPM, and anything else, such as the
                    // import tab, gives NONE.
                    if (SelectedTab == InspectionTab)
                        return OrcaLogicalDevice.PCM;
                    else if (SelectedTab == OPMTab)
                        return OrcaLogicalDevice.OPM;
                    else
                        return OrcaLogicalDevice.NONE;
                };

                eval.AddPropertyTrigger(this, "SelectedTab");

                eval.Evaluate();

                KeepAliveRefs.Add(this, eval);
            }

            //
            // Tell the system to call us back when the ImportTab
            // or any of the properties on which it depends change.
            //
            {
                var eval = new PropertyEvaluator<bool>(_shouldShowImportTabProp, "Value");

                // Import tab is shown when the import manager lists any device, or when neither an
                // inspection nor an OPM tab exists; for example, with an inspection tab present
                // and zero import devices the value is false.
                eval.EvaluateFunction = () =>
                {
                    if (ImportWorkflowMgr != null && ImportWorkflowMgr.AvailableDevices.Count > 0)
                        return true;
                    if (InspectionTab == null && OPMTab == null)
                        return true;
                    return false;
                };

                eval.AddPropertyTrigger(this, "ImportWorkflowMgr.AvailableDevices.Count");
                eval.AddPropertyTrigger(this, "InspectionTab");
                eval.AddPropertyTrigger(this, "OPMTab");

                eval.Evaluate();

                KeepAliveRefs.Add(this, eval);
            }

            //
            // Subscribe to events that control when to select the Inspection tab.
            //
            var evtScope = container.Resolve<IEventScope>();
            // File-open and first-window events together decide when the inspection tab is
            // selected; OnFileOpened defers the selection through _selectInspTabOnWindowShown
            // until the window is shown.
            evtScope.GetEvent<string>(EventIDs.Window.FileOpened).AddHandler(OnFileOpened);
            evtScope.Root.GetEvent(EventIDs.Application.FirstWindowShown).AddHandler(OnFirstWindowShown);

            // Holds the "IsFirstWindowShown" flag read by the IsFirstWindowShown property.
            _runtimeProperties = container.Resolve<IRuntimePropertyScope>();

            container.ResolveExistingOrCallBack<IInspectionWorkflowManager>(
                m => _inspectionWorkflowMgr = m);

			// This must follow the evaluators above. Until now NotifyPropertyChanged drops every
			// change, including those raised by the Evaluate calls above.
			_isInitialized = true;

			//
			// When the module views region has been registered, save a reference to it so that we
			// can monitor additions and removals of tab views.
			//
			RegionExtensions.FindRegion(regionMgr, "ModuleViews", OnTabViewsRegionArrived);
		}

        //-------------------------------------------------------------------
        void tabsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // HACK Suppress infinite recursion of ITabViewModel.PropertyChanged -> NotifyPropertyChanged -> SelectedTab.Setter -> Model.PropertyChanged
            if (e.PropertyName != "SelectedTab" && _settingSelectedTab) return;

            // Maps the view model's TabView back to a tab view, selecting it only if that tab
            // exists, is not hidden and is not already selected. The last check ends the round
            // trip: when the setter writes TabView.OPM, this handler sees SelectedTab already
            // equal to OPMTab and does nothing. TabView.None leaves the selection unchanged.
            switch (_tabsViewModel.SelectedTab)
            {
                case TabView.None:
                    break;
                case TabView.Inspection:
                    if (InspectionTab != null && !InspectionTab.IsHidden && SelectedTab != InspectionTab)
                        SelectedTab = InspectionTab;
                    break;
                case TabView.OPM:
                    if (OPMTab != null && !OPMTab.IsHidden && SelectedTab != OPMTab)
                        SelectedTab = OPMTab;
                    break;
                case TabView.Import:
                    if (ImportTab != null && !ImportTab.IsHidden && SelectedTab != ImportTab)
                        SelectedTab = ImportTab;
                    break;
            }
        }

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets/sets the tab view that is currently selected.
		/// Binders of this property should call Activate on
		/// this object when it becomes active.
		/// </summary>
		public ITabView SelectedTab
		{
			get
			{
				return _selectedTabProp.Value;
			}

			private set
			{
				// Acts only on a real change: clears IsSelected on the old tab, stores the new one
				// (raising the SelectedTab notification and so OnSelectedTabChanged), marks it
				// selected, then pushes the matching TabView to the view model.
				if (_selectedTabProp.Value != value)
				{
                    if (_selectedTabProp.Value != null)
                        _selectedTabProp.Value.IsSelected = false;

					_selectedTabProp.Value = value;

                    if (_selectedTabProp.Value != null)
                        _selectedTabProp.Value.IsSelected = true;

                    // HACK Suppress infinite recursion of ITabViewModel.PropertyChanged -> NotifyPropertyChanged -> SelectedTab.Setter -> Model.PropertyChanged
                    var tab = TabView.None;

                    // Null, or a tab that is none of the three known tabs, maps to TabView.None.
                    if (SelectedTab == null)
                        tab = TabView.None;
                    else if (SelectedTab == InspectionTab)
                        tab = TabView.Inspection;
                    else if (SelectedTab == OPMTab)
                        tab = TabView.OPM;
                    else if (SelectedTab == ImportTab)
                        tab = TabView.Import;

                    // The flag is raised only while the view model is written, so
                    // tabsViewModel_PropertyChanged skips the other property notifications that
                    // write may cause.
                    _settingSelectedTab = true;
                    _tabsViewModel.SelectedTab = tab;
                    _settingSelectedTab = false;
                }
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the tab view that displays the image inspection module,
		/// if it exists.
		/// </summary>
		public ITabView InspectionTab
		{
			get
			{
				return _inspectionTabProp.Value;
			}

			private set
			{
				_inspectionTabProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the tab view that displays the optical power meter module,
		/// if it exists.
		/// </summary>
		public ITabView OPMTab
		{
			get
			{
				return _opmTabProp.Value;
			}

			private set
			{
				_opmTabProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the tab view that displays the image import module,
		/// if it exists.
		/// </summary>
		public ITabView ImportTab
		{
			get
			{
				return _importTabProp.Value;
			}

			private set
			{
				_importTabProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets a reference to the microscope selector that is a part of the inspection module,
		/// if it is installed.
		/// </summary>
		public IMicroscopeSelector MicroscopeSelector
		{
			get
			{
				return _micSelectorProp.Value;
			}

			private set
			{
				_micSelectorProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets a reference to the OPM device manager that is a part of the OPM module,
		/// if it is installed.
		/// </summary>
		public IOPMDeviceManager OPMDeviceMgr
		{
			get
			{
				return _opmDevMgrProp.Value;
			}

			private set
			{
				_opmDevMgrProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets a reference to the device map that is a part of the inspection module,
		/// if it is installed.
		/// </summary>
		public IOrcaDeviceMap OrcaDeviceMap
		{
			get
			{
				return _orcaDeviceMapProp.Value;
			}

			private set
			{
				_orcaDeviceMapProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the physical ORCA device that is selected in the UI.
		/// </summary>
		public IOrcaDevice PhysicalOrcaDevice
		{
			get
			{
				return _physicalOrcaDevProp.Value;
			}

			// Written by the PropertyEvaluator created in the constructor.
			private set
			{
				_physicalOrcaDevProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets a reference to the import workflow manager that is a part of the import module,
		/// if it is installed.
		/// </summary>
		public IImportWorkflowManager ImportWorkflowMgr
		{
			get
			{
				return _importWorkflowMgrProp.Value;
			}

			private set
			{
				_importWorkflowMgrProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets a value indicating whether or not the tab for the OPM should be visible.
		/// </summary>
		public bool ShouldShowOPMTab
		{
			get
			{
				return _shouldShowOPMTabProp.Value;
			}

			// Written by its evaluator; once the OPM tab arrives it is also bound onto
			// OPMTab.IsHidden.
			private set
			{
				_shouldShowOPMTabProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the operating mode of the physical ORCA device.
		/// </summary>
		public OrcaLogicalDevice LogicalDeviceMode
		{
			get
			{
				return _logicalDeviceModeProp.Value;
			}

			// Written both by the SelectedTab evaluator and by physicalOrcaDevice_PropertyChanged,
			// so the device can drive the mode as well as the selection.
			private set
			{
				_logicalDeviceModeProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets a value indicating whether or not the tab for the import feature should be visible.
		/// </summary>
		public bool ShouldShowImportTab
		{
			get
			{
				return _shouldShowImportTabProp.Value;
			}

			private set
			{
				_shouldShowImportTabProp.Value = value;
			}
		}

		//-------------------------------------------------------------------
		void OnTabViewsRegionArrived(IRegion region)
		{
			_tabViewsRegion = region;
			_tabViewsRegion.Views.CollectionChanged += tabViews_CollectionChanged;
            _tabViewsRegion.ActiveViews.CollectionChanged += activeViews_CollectionChanged;

			// The region may already hold tab views when it arrives, so they are looked up by
			// concrete type here; later additions come through tabViews_CollectionChanged.
			// SingleOrDefault expects at most one view of each type.
			InspectionTab = _tabViewsRegion.Views.OfType<InspectionModuleView>().SingleOrDefault();
			OPMTab = _tabViewsRegion.Views.OfType<OPMLargeView>().SingleOrDefault();
			ImportTab = _tabViewsRegion.Views.OfType<ImportView>().SingleOrDefault();
		}

		//-------------------------------------------------------------------
		void OnTabViewAdded(ITabView tab)
		{
			// Only tabs still null are filled in, by rescanning the whole region, so a tab once
			// found is not replaced here.
			if (InspectionTab == null)
				InspectionTab = _tabViewsRegion.Views.OfType<InspectionModuleView>().SingleOrDefault();

			if (OPMTab == null)
				OPMTab = _tabViewsRegion.Views.OfType<OPMLargeView>().SingleOrDefault();

			if (ImportTab == null)
				ImportTab = _tabViewsRegion.Views.OfType<ImportView>().SingleOrDefault();
		}

		//-------------------------------------------------------------------
		void OnSelectedTabChanged()
		{
			// PRO-3254 - For the ENI device, ENIConnect() is called when the PCM Home View activates.
			// However, if the module is not yet registered when we receive the event, it won't load.
			// In addition, since there is no deactivation message, the module can be preloaded.

			if (_tabViewsRegion != null)
			{
                if (SelectedTab != null)
                {
                    // Activates the selected view only if the region holds it and it is not
                    // already active; activation then raises activeViews_CollectionChanged, which
                    // sets SelectedTab to the same tab and stops at the setter's equality check.
                    if (_tabViewsRegion.Views.Contains(SelectedTab) && !_tabViewsRegion.ActiveViews.Contains(SelectedTab))
                        _tabViewsRegion.Activate(SelectedTab);
                }
                else
                {
                    // ToArray copies the active views first, since each Deactivate removes an item
                    // from the collection being iterated.
                    foreach (var item in _tabViewsRegion.ActiveViews.ToArray())
                        _tabViewsRegion.Deactivate(item);
                }
			}

			// When switching to inspection while the import workflow's selected device is an ENI
			// device supporting PCM and no microscope is selected, PCMConnect runs synchronously
			// while a busy notification is shown.
			if (SelectedTab == InspectionTab)
			{
				var importWorkflowManager = _container.ResolveExisting<IImportWorkflowManager>();
				if (importWorkflowManager != null
					&& importWorkflowManager.SelectedDevice != null
					&& importWorkflowManager.SelectedDevice is IENIDevice2)
				{
					IENIDevice2 eniDevice = importWorkflowManager.SelectedDevice as IENIDevice2;
					// USB devices do not support switching ORCA device mode to/from System Data
					if (eniDevice.Device.GetAppSupport().PCM == true)
					{
						if (MicroscopeSelector == null || MicroscopeSelector.SelectedMicroscope == null)
						{
							var icsnotify = _container.Resolve<INotificationService>();
							var notify = icsnotify.PostBusyItem("TabViewsController.PCMConnect");
							eniDevice.Device.PCMConnect();
							notify.Dismiss();
						}
					}
				}
			}

			// Runs on every selection change; it only loads something once the first window is
			// shown and inspection is selected.
			LoadWorkflowsIfNeeded();
		}

		//-------------------------------------------------------------------
		void OnOPMTabArrived()
		{
			// OPMTab must be an OPMLargeView for this cast. The binder is given NOT as its
			// converters, so OPMTab.IsHidden receives the negation of ShouldShowOPMTab.
			OPMDeviceMgr = MiscUtils.Cast<OPMLargeView>(OPMTab).Model;
            KeepAliveRefs.Add(this, new PropertyBinder(this, "ShouldShowOPMTab", OPMTab, "IsHidden", PropertyBinderMode.LeftToRight, NOT, NOT));
            AutoSelectTab();
		}

		//-------------------------------------------------------------------
		void OnInspectionTabArrived()
		{
			// The PreviewSelected subscription below lets switching to inspection be cancelled.
			MicroscopeSelector = MiscUtils.Cast<InspectionModuleView>(InspectionTab).Model;
			AutoSelectTab();

			if (InspectionTab != null)
				InspectionTab.PreviewSelected += inspectionTab_PreviewSelected;
		}

		//-------------------------------------------------------------------
		void inspectionTab_PreviewSelected(object sender, CancelEventArgs e)
		{
			// With a PCM-capable ENI device selected for import and no microscope selected, the
			// user is asked to confirm the switch, and any answer other than Yes sets e.Cancel.
			var importWorkflowManager = _container.ResolveExisting<IImportWorkflowManager>();
			if (importWorkflowManager != null
				&& importWorkflowManager.SelectedDevice != null
				&& importWorkflowManager.SelectedDevice is IENIDevice2)
			{
				IENIDevice2 eniDevice = importWorkflowManager.SelectedDevice as IENIDevice2;
				// PRO-3126 - prompt to disconnect PCM devices before switching to inspection
				if (eniDevice.Device.GetAppSupport().PCM == true)
				{
					if (MicroscopeSelector == null || MicroscopeSelector.SelectedMicroscope == null)
					{
						// The localized "DisconnectImportWarning" template is filled with the
						// device's DisplayName as its first format argument.
						string msg = string.Format("DisconnectImportWarning".Localize(), eniDevice.DisplayName);
						var response = _container.Resolve<IMessageBoxService>().Show(msg, MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Warning);
						if(response != MessageBoxResponse.Yes)
							e.Cancel = true;
					}
				}
			}
		}

		//-------------------------------------------------------------------
		void OnImportTabArrived()
		{
			// ImportTab must be an ImportView for this cast; as with the OPM tab, IsHidden
			// receives the negation of ShouldShowImportTab through NOT.
			ImportWorkflowMgr = MiscUtils.Cast<ImportView>(ImportTab).Model;
            KeepAliveRefs.Add(this, new PropertyBinder(this, "ShouldShowImportTab", ImportTab, "IsHidden", PropertyBinderMode.LeftToRight, NOT, NOT));
            AutoSelectTab();
		}

		//-------------------------------------------------------------------
		void OnTabHidden()
		{
			// Fallback order after a tab is hidden: inspection first, then OPM; with neither
			// present, the selection is left as it is.
			if (InspectionTab != null)
				SelectedTab = InspectionTab;
			else if (OPMTab != null)
				SelectedTab = OPMTab;
		}

		//-------------------------------------------------------------------
		void OnOPMTabUnhidden()
		{
			// With PrioritizeImportTab set, a newly shown OPM tab does not move the selection.
			if (!_appSettings.PrioritizeImportTab)
				AutoSelectTab();
		}

		//-------------------------------------------------------------------
		void OnImportTabUnhidden()
		{
			if (ImportWorkflowMgr != null)
			{
				// Only the first available device is examined, and the selection moves only when
				// it is an IENIDevice2 or an IOrcaDevice.
				var dev = ImportWorkflowMgr.AvailableDevices.FirstOrDefault();

				if (dev != null)
				{
					if (dev is IENIDevice2 || dev is IOrcaDevice)
					{
						if (_appSettings.PrioritizeImportTab)
							SelectedTab = ImportTab;
						else
							AutoSelectTab();
					}
				}
			}
		}

		//-------------------------------------------------------------------
		void OnLogicalDeviceModeChanged()
		{
            // Pushes the mode to the current physical device; when the change came from the device
            // itself via physicalOrcaDevice_PropertyChanged, this writes back the value it already
            // has.
            if (PhysicalOrcaDevice != null)
            {
                PhysicalOrcaDevice.LogicalDeviceMode = LogicalDeviceMode;
            }
		}

		//-------------------------------------------------------------------
		void OnPhysicalOrcaDeviceChanged()
		{
			// Moves the PropertyChanged subscription from the old device to the new one and gives
			// the new device the current mode, so a newly selected device takes the mode of the
			// current tab.
			if (_prevPhysicalOrcaDevice != null)
				_prevPhysicalOrcaDevice.PropertyChanged -= physicalOrcaDevice_PropertyChanged;

			_prevPhysicalOrcaDevice = PhysicalOrcaDevice;

			if (PhysicalOrcaDevice != null)
			{
				PhysicalOrcaDevice.LogicalDeviceMode = LogicalDeviceMode;

				PhysicalOrcaDevice.PropertyChanged += physicalOrcaDevice_PropertyChanged;
			}
		}

		//-------------------------------------------------------------------
		void physicalOrcaDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The sender check drops events from a device that is no longer PhysicalOrcaDevice.
			if (e.PropertyName == "LogicalDeviceMode" && PhysicalOrcaDevice != null && sender == PhysicalOrcaDevice)
			{
				LogicalDeviceMode = PhysicalOrcaDevice.LogicalDeviceMode;

				// Tab selection is posted through the thread marshaller rather than done inline;
				// the delegate reads LogicalDeviceMode when it runs, not when posted, and NONE
				// changes nothing.
				ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(
					new Action(delegate()
					{
						if (LogicalDeviceMode == OrcaLogicalDevice.OPM)
						{
							if (OPMTab != null)
								SelectedTab = OPMTab;
						}
						else if (LogicalDeviceMode == OrcaLogicalDevice.PCM)
						{
							if (InspectionTab != null)
								SelectedTab = InspectionTab;
						}
					}));
			}
		}

		//-------------------------------------------------------------------
		void tabViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only Add actions are handled; the first added ITabView is passed on.
			if (e.Action == NotifyCollectionChangedAction.Add)
				OnTabViewAdded(e.NewItems.OfType<ITabView>().FirstOrDefault());
		}

		//-------------------------------------------------------------------
		void activeViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            // The region's active tab view becomes SelectedTab, and with none active SelectedTab
            // becomes null; SingleOrDefault expects at most one active ITabView.
            SelectedTab = _tabViewsRegion.ActiveViews.OfType<ITabView>().SingleOrDefault();
		}

		//--------------------------------------------------
		void OnFileOpened(string filePath)
		{
			// ToLowerInvariant makes the comparison case-insensitive, so "photo.JPG" matches; a
			// path without an extension yields an empty string and matches nothing.
			var extLower = Path.GetExtension(filePath).ToLowerInvariant();
			var extLowerMatches = (extLower == ".png" || extLower == ".bmp" || extLower == ".gif" || extLower == ".jpg" || extLower == ".jpeg");
			
			if (extLowerMatches)
			{
				// Before the first window is shown, the selection is deferred to
				// OnFirstWindowShown.
				if (!IsFirstWindowShown)
				{
					_selectInspTabOnWindowShown = true;
				}
				else
				{
					if (InspectionTab != null)
						SelectedTab = InspectionTab;
				}
			}
		}

		//--------------------------------------------------
		bool IsFirstWindowShown
		{
			get
			{
				// When the runtime property was never set, the window counts as not yet shown.
				var result = false;

				if (_runtimeProperties.IsPropertySet<bool>("IsFirstWindowShown"))
					result = _runtimeProperties.GetProperty<bool>("IsFirstWindowShown");

				return result;
			}
		}

		//--------------------------------------------------
		void OnFirstWindowShown(CATEventArgs args)
		{
			// Applies a deferred image-file selection, then falls back to the first tab view in
			// the region if nothing is selected yet.
			if (_selectInspTabOnWindowShown)
			{
				if (InspectionTab != null)
					SelectedTab = InspectionTab;
			}

			if (SelectedTab == null)
				SelectedTab = _tabViewsRegion.Views.OfType<ITabView>().FirstOrDefault();

			// Called again here, because LoadWorkflowsIfNeeded does nothing on selection changes
			// made before IsFirstWindowShown is true.
			LoadWorkflowsIfNeeded();
		}

		//--------------------------------------------------
		void LoadWorkflowsIfNeeded()
		{
			// Loads the selected inspection workflow only after the first window is shown, with
			// the inspection tab selected, a workflow manager present and a workflow selected, and
			// only when it is not loaded yet.
			if (IsFirstWindowShown && SelectedTab == InspectionTab && _inspectionWorkflowMgr != null && _inspectionWorkflowMgr.SelectedWorkflow != null)
			{
				var workflow = _inspectionWorkflowMgr.SelectedWorkflow;

				if (!workflow.IsLoaded)
				{
					workflow.Load();
				}
			}
		}

		//--------------------------------------------------
		void AutoSelectTab()
		{
			// Chooses a tab by connected devices first, then by mere existence; tabToSelect stays
			// null only when no tab exists, which clears the selection.
			ITabView tabToSelect = null;

			// Import-first order: import with devices, inspection with microscopes, OPM with OPMs,
			// then inspection, import and OPM by existence.
			if (_appSettings.PrioritizeImportTab)
			{
				if (ImportTab != null && ImportWorkflowMgr != null && ImportWorkflowMgr.AvailableDevices.Count > 0)
					tabToSelect = ImportTab;
				else if (InspectionTab != null && MicroscopeSelector != null && MicroscopeSelector.AvailableMicroscopes.Count > 0)
					tabToSelect = InspectionTab;
				else if (OPMTab != null && OPMDeviceMgr != null && OPMDeviceMgr.AvailableOPMs.Count > 0)
					tabToSelect = OPMTab;
				else if (InspectionTab != null)
					tabToSelect = InspectionTab;
				else if (ImportTab != null)
					tabToSelect = ImportTab;
				else if (OPMTab != null)
					tabToSelect = OPMTab;
			}
			else
			{
				bool importConnected = false;
				bool micConnected = false;
				bool opmConnected = false;

				if (ImportWorkflowMgr != null)
					importConnected = ImportWorkflowMgr.AvailableDevices.Count > 0;

				if (MicroscopeSelector != null)
					micConnected = MicroscopeSelector.AvailableMicroscopes.Count > 0;

				// A microscope reachable through the import workflow also counts: an import device
				// whose ActualDevice is an IOrcaDevice with a microscope DeviceType sets
				// micConnected. For example, with no microscope in the selector but such a device
				// listed for import, the inspection tab wins over the import tab.
				if (!micConnected && ImportWorkflowMgr != null)
				{
					micConnected = ImportWorkflowMgr.AvailableDevices.Select(d => d.ActualDevice).OfType<IOrcaDevice>()
						.Any(d => IsMicroscope(d.DeviceType));
				}

				if (OPMDeviceMgr != null)
					opmConnected = OPMDeviceMgr.AvailableOPMs.Count > 0;

				// Default order: inspection with a microscope, import with devices, OPM with OPMs,
				// then inspection, import and OPM by existence.
				if (InspectionTab != null && micConnected)
					tabToSelect = InspectionTab;
				else if (ImportTab != null && importConnected)
					tabToSelect = ImportTab;
				else if (OPMTab != null && opmConnected)
					tabToSelect = OPMTab;
				else if (InspectionTab != null)
					tabToSelect = InspectionTab;
				else if (ImportTab != null)
					tabToSelect = ImportTab;
				else if (OPMTab != null)
					tabToSelect = OPMTab;
			}

			SelectedTab = tabToSelect;
		}

		//--------------------------------------------------
		static bool IsMicroscope(SCFDeviceType type)
		{
			// True only for the listed SCFDeviceType values; every other value returns false.
			switch (type)
			{
				case (SCFDeviceType)1:
				case (SCFDeviceType)2:
				case (SCFDeviceType)3:
				case (SCFDeviceType)4:
				case (SCFDeviceType)6:
				case (SCFDeviceType)8:
				case (SCFDeviceType)9:
				case (SCFDeviceType)10:
				case (SCFDeviceType)11:
				case (SCFDeviceType)12:
				case (SCFDeviceType)13:
				case (SCFDeviceType)14:
				case (SCFDeviceType)15:
				case (SCFDeviceType)16:
				case (SCFDeviceType)17:
				case (SCFDeviceType)18:
				case (SCFDeviceType)20:
				case (SCFDeviceType)21:
				case (SCFDeviceType)22:
					return true;
				default:
					return false;
			}
		}

		//--------------------------------------------------
		static object NOT(object o)
		{
			// Converter given to PropertyBinder: inverts a bool and passes any other value,
			// including null, through unchanged.
			if (o is bool)
				return !((bool)o);
			else
				return o;
		}

		//-------------------------------------------------------------------
		public void Dispose()
		{
			// Set first so that the property resets below are ignored by NotifyPropertyChanged and
			// run no handlers.
			_isDisposed = true;

			if (_tabViewsRegion != null)
			{
				_tabViewsRegion.Views.CollectionChanged -= tabViews_CollectionChanged;
				_tabViewsRegion.ActiveViews.CollectionChanged -= activeViews_CollectionChanged;
			}

			_tabsViewModel.PropertyChanged -= tabsViewModel_PropertyChanged;

			// Only the last subscribed device needs detaching, since OnPhysicalOrcaDeviceChanged
			// detached earlier ones as they were replaced.
			if (_prevPhysicalOrcaDevice != null)
				_prevPhysicalOrcaDevice.PropertyChanged -= physicalOrcaDevice_PropertyChanged;

			_tabViewsRegion = null;
			_inspectionTabProp.Value = null;
			_opmTabProp.Value = null;
			_opmDevMgrProp.Value = null;
			_micSelectorProp.Value = null;
			_orcaDeviceMapProp.Value = null;
			_physicalOrcaDevProp.Value = null;
		}
	}
}
