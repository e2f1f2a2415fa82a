/*
 * Chooses which inspection workflow, quick test or job, is selected and active, based on the
 * selected microscope's capture button behavior and the report layout setting. The constructor
 * subscribes to the microscope selector and to the setup-window and tab events, then makes an
 * initial choice through UpdateSelectedWorkflow. Each workflow is resolved from the container on
 * first use, registered in AvailableWorkflows, and re-runs the choice whenever it enters its home
 * state. Assigning SelectedWorkflow goes through an ObservableProperty whose change handler
 * deselects and deactivates the old workflow, then selects, activates and sends the new one home.
 * The shared _isSetupOpen flag and the current tab together decide whether the selected workflow
 * stays active.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using IMicroscope = EVTARA.FIT.FiberChek.Microscopes.IMicroscope;
using ILogger = EVTARA.FIT.Logging.ILogger;

namespace EVTARA.FIT.FiberChek.Application.Inspection {
    /// <summary>
    /// Manages the active inspection workflow similar to AppWindowManager, but for
    /// inspection-specific workflows. Subscribed to App:Window:* events.
    /// </summary>
    public class InspectionWorkflowManager : IInspectionWorkflowManager {
        #region Constructor

        /// <summary>
        /// Raised through NotifyPropertyChanged, which the ObservableProperty for SelectedWorkflow
        /// calls when that value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public InspectionWorkflowManager(IUnityContainer container, ITabsViewModel tabsViewModel) {
            // The loggers are static, so the first instance creates them and every later instance
            // reuses them.
            if (Logger == null) {
                Logger = container.Resolve<ILoggerFactory>().CreateLogger("InspectionWorkflowManager");
                PropertyLogger = container.Resolve<ILoggerFactory>().CreateLogger("InspectionWorkflowManager.Property");
            }
            _container = container;
            // Keep track of selected mode
            _micSelector = container.Resolve<IMicroscopeSelector>();
            // When a different microscope is selected, this moves the per-microscope subscription
            // and re-runs the workflow choice.
            _micSelector.PropertyChanged += micSelector_PropertyChanged;
            _microscopeSWSettings = container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope>();
            _reportingSWSettings = container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IReporting>();

            // Besides notifying this class, the ObservableProperty raises its own PropertyChanged
            // with old and new values, which OnSelectedWorkflowChanged needs.
            _selectedWorflowProp = new ObservableProperty<IInspectionWorkflow>(this, "SelectedWorkflow", NotifyPropertyChanged, PropertyLogger);
            MiscUtils.Cast<INotifyPropertyChanged>(_selectedWorflowProp).PropertyChanged += OnSelectedWorkflowChanged;

            _availableWorkflows = new ObservableCollection<IInspectionWorkflow>();
            // Consumers get a read-only view, while the Hookup methods add to the backing
            // collection as workflows are created.
            AvailableWorkflows = new ReadOnlyObservableCollection<IInspectionWorkflow>(_availableWorkflows);

            // Track setup mode
            IEventScope scope = container.Resolve<IEventScope>();
            // The open and close events for both software and device setup share the single
            // _isSetupOpen flag.
            scope.GetEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened)
                .AddHandler(OnSoftwareSetupOpened);
            scope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed)
                .AddHandler(OnSoftwareSetupClosed);
            scope.GetEvent<ISetupGroup>(EventIDs.Window.DeviceSetupOpened)
                .AddHandler(OnDeviceSetupOpened);
            scope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed)
                .AddHandler(OnDeviceSetupClosed);
            scope.GetEvent<TabView>(EventIDs.Window.SelectedTabChanged)
                .AddHandler(OnSelectedTabChanged);

            _tabsViewModel = tabsViewModel;

            // Obtained here for selectedMicroscope_PropertyChanged, which defers its update
            // through this marshaller.
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            // Runs last so every subscription, including OnSelectedWorkflowChanged, is in place.
            // It reads the selector directly, so it works even though _curMic is still null at
            // this point.
            UpdateSelectedWorkflow();
        }
        #endregion Constructor

        #region Event Handlers

        private void OnSoftwareSetupOpened(ISetupGroup setupGroup) {
            _isSetupOpen = true;
            // Only a top-level setup group (Parent null) deactivates the workflow, so nested child
            // groups opening do not.
            if (setupGroup.Parent == null && SelectedWorkflow != null) {
                SelectedWorkflow.IsActive = false;
            }
        }
        private void OnSoftwareSetupClosed(SetupCloseEventArgs args) {
            _isSetupOpen = false;
            if (args.Source.Parent == null && SelectedWorkflow != null) {
                // On close the workflow is reactivated only if the Inspection tab is the one
                // showing.
                SelectedWorkflow.IsActive = _tabsViewModel.SelectedTab == TabView.Inspection;
            }

            // Only committed microscope or report-option setups can change the capture behavior or
            // layout, so only these re-run the choice.
            if (args.CommitChanges) {
                if ((args.Source is MicroscopeSetup) || (args.Source is ReportOptionsSetup)) {
                    UpdateSelectedWorkflow();
                }
            }
        }
        private void OnDeviceSetupOpened(ISetupGroup setupGroup) {
            _isSetupOpen = true;
            if (setupGroup.Parent == null && SelectedWorkflow != null) {
                SelectedWorkflow.IsActive = false;
            }
        }
        /// <summary>
        /// Closing device setup restores activity but does not re-run the workflow choice.
        /// </summary>
        private void OnDeviceSetupClosed(SetupCloseEventArgs args) {
            _isSetupOpen = false;
            if (args.Source.Parent == null && SelectedWorkflow != null) {
                SelectedWorkflow.IsActive = _tabsViewModel.SelectedTab == TabView.Inspection;
            }
        }
        private void OnSelectedTabChanged(CATEventArgs<TabView> args) {
            if (SelectedWorkflow != null) {
                // Active only when no setup is open and the Inspection tab is chosen. For example,
                // switching to Inspection while a setup is open leaves the workflow inactive.
                SelectedWorkflow.IsActive = !_isSetupOpen && (args.Arg == TabView.Inspection);
            }
        }

        #endregion Event Handlers

        #region Privates

        private ObservableProperty<IInspectionWorkflow> _selectedWorflowProp;
        private ObservableCollection<IInspectionWorkflow> _availableWorkflows;
        private IUnityContainer _container;
        private IMicroscopeSelector _micSelector;
        /// <summary>
        /// The microscope whose PropertyChanged is currently subscribed, kept so the handler can be
        /// removed when the selection changes.
        /// </summary>
        private IMicroscope _curMic;

        private IQuickTestWorkflow _quickTestWF;
        private IThreadMarshaller _threadMarshaller;
        private IJobWorkflow _jobWorkflow;
        private EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope _microscopeSWSettings;
        private IReporting _reportingSWSettings;
        
        private static ILogger Logger;
        private static ILogger PropertyLogger;
        private ITabsViewModel _tabsViewModel;
        /// <summary>
        /// One flag for both software and device setup: any open event sets it and any close event
        /// clears it.
        /// </summary>
        private bool _isSetupOpen;
        #endregion Privates

        #region IAppWorkflowManager Implementation

        public IInspectionWorkflow SelectedWorkflow {
            get { return _selectedWorflowProp.Value; }
            // Assignment goes through the ObservableProperty, whose change notification drives
            // OnSelectedWorkflowChanged.
            protected set { _selectedWorflowProp.Value = value; }
        }
        public ReadOnlyObservableCollection<IInspectionWorkflow> AvailableWorkflows { get; protected set; }

	    /// <summary>
	    /// Works out the capture mode from the microscope, falling back to settings, then picks a
	    /// workflow by report layout. Table selects quick test and sets its mode, Block selects the
	    /// job workflow, and any other layout leaves the selection unchanged. For example, a Table
	    /// layout with an SCF microscope in Run mode gives CaptureAndTest, so QuickTestMode.Freeze.
	    /// </summary>
	    public void UpdateSelectedWorkflow() {
            var mode = GetModeFromMicroscope(_micSelector.SelectedMicroscope);
            
            // if microscope is not available, revert to application settings.
            //   some workflows may need to be accessed when a microscope is not connected
            if (!mode.HasValue)
            {
                // A null result covers no microscope and microscope types this class cannot read,
                // so the saved CaptureButtonBehavior decides.
                mode = _microscopeSWSettings.CaptureButtonBehavior;
            }

	        ReportLayout selectedLayout = _reportingSWSettings.Layout;
	        switch (selectedLayout) {
	            case ReportLayout.Table:
	                // Mode is reassigned even when quick test was already selected, so a change of
	                // capture behavior alone still updates it.
	                SelectedWorkflow = QuickTestWF;
	                // CaptureAndTest maps to QuickTestMode.Freeze, and any other behavior maps to
	                // QuickTestMode.Test.
	                if (mode == CaptureButtonBehavior.CaptureAndTest) {
                        QuickTestWF.Mode = QuickTestMode.Freeze;
	                } else {
                        QuickTestWF.Mode = QuickTestMode.Test;
	                }
	                break;
	            case ReportLayout.Block:
	                SelectedWorkflow = JobWF;
	                break;
            }
        }

        /// <summary>
        /// Gets the capture button behavior of the given microscope, or null if it cannot be determined.
        /// </summary>
        private CaptureButtonBehavior? GetModeFromMicroscope(IMicroscope mic) {
            // Results: no microscope gives null; a microscope that does not support inspection
            // gives CaptureAndTest; an SCF microscope gives CaptureAndTest in Run mode and Freeze
            // otherwise; any other type gives null.
            if (mic == null)
                return null;
            
            if (!mic.SupportsInspection) {
                return CaptureButtonBehavior.CaptureAndTest;
            }

            SCFMicroscope scfMic = mic as SCFMicroscope;
            if (scfMic != null) {
                if (scfMic.CaptureButtonMode == SmartClassFiber.CaptureButtonMode.Run) {
                    return CaptureButtonBehavior.CaptureAndTest;
                }
                return CaptureButtonBehavior.Freeze;
            }
            return null;
	    }	    
        #endregion IAppWorkflowManager Implementation

        #region Workflow Managagement

        /// <summary>
        /// On first access this resolves and hooks up the workflow, so AvailableWorkflows holds
        /// only workflows that have been selected at least once.
        /// </summary>
        private IQuickTestWorkflow QuickTestWF {
            get {
                if (_quickTestWF == null) {
                    IQuickTestWorkflow workflow = _container.Resolve<IQuickTestWorkflow>();
                    HookupQuickTestWF(workflow);
                }
                return _quickTestWF;
            }
        }

        private IJobWorkflow JobWF {
            get {
                if (_jobWorkflow == null) {
                    IJobWorkflow workflow = _container.Resolve<IJobWorkflow>();
                    HookupJobWF(workflow);
                }
                return _jobWorkflow;
            }
        }

        private void HookupQuickTestWF(IQuickTestWorkflow quickTestWF) {
            _quickTestWF = quickTestWF;
            // Each workflow reaching home re-runs the choice, so settings or microscope changes
            // made mid-run apply once it finishes.
            _quickTestWF.EnteredHomeState += workflow_EnteredHomeState;
            // The concrete type gets a back-reference to this manager.
            if (_quickTestWF is QuickTestWorkflow) {
                ((QuickTestWorkflow)_quickTestWF).WorkflowManager = this;
            }
            _availableWorkflows.Add(_quickTestWF);
        }

        private void HookupJobWF(IJobWorkflow jobWorkflow) {
            _jobWorkflow = jobWorkflow;
            _jobWorkflow.EnteredHomeState += workflow_EnteredHomeState;
            if (_jobWorkflow is JobWorkflow) {
                ((JobWorkflow)_jobWorkflow).WorkflowManager = this;
            }
            _availableWorkflows.Add(_jobWorkflow);
        }

        /// <summary>
        /// The workflow enters the Home state when it completes. Then, it syncs up with
        /// the mic state and enters the appropriate state. Using the event of entering a
        /// temporary state (Home) is sort of a hack, but it works.
        /// </summary>
        private void workflow_EnteredHomeState(object sender, EventArgs e) {
            // OnSelectedWorkflowChanged also sends the new workflow home, so a selection can
            // re-enter this method. The second pass makes the same choice unless its inputs
            // changed.
            UpdateSelectedWorkflow();
        }
        /// <summary>
        /// When a new microscope is selected.
        /// </summary>
	    private void micSelector_PropertyChanged(object sender, PropertyChangedEventArgs e) {
	        if (e.PropertyName == "SelectedMicroscope") {
                // Moves the subscription from the previous microscope to the new one, so only the
                // selected microscope's changes are watched. A null selection leaves no
                // subscription.
                if (_curMic != null)
                    _curMic.PropertyChanged -= selectedMicroscope_PropertyChanged;
                _curMic = _micSelector.SelectedMicroscope;
                if (_curMic != null)
                    _curMic.PropertyChanged += selectedMicroscope_PropertyChanged;
	            UpdateSelectedWorkflow();
	        }
	    }

        private void selectedMicroscope_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only CaptureButtonMode affects the chosen mode; other microscope properties are
            // ignored.
            if (e.PropertyName == "CaptureButtonMode") {
                // Calling UpdateSelectedWorkflow() ensures that the correct mode is established. Since the PropertyChanged event for
                // SelectedMicorcope property is assured to fire BEFORE the individual mic property value firing (see annotation 
                // in MicroscopeSelector.Microscopes_CollectionChanged) we should only trigger the UpdateSelectedWorkflow method (which 
                // keys off the Microscope CaptureButtonMode property) once the CaptureButtonMode property value is fired, not on the 
                // same threads.  Hence, this event will not fire until the CationButtonMode has a chance to change.
                _threadMarshaller.InvokeAsync((Action)(() => { UpdateSelectedWorkflow(); }));
            }
        }

        /// <summary>
        /// When a new workflow is selected, deactivate the old workflow and
        /// activate the new workflow in its home state.
        /// </summary>
	    private void OnSelectedWorkflowChanged(object sender, PropertyChangedEventArgs e) {
	        // Notifications without old and new values are ignored.
	        PropertyChangedEventArgs<IInspectionWorkflow> args = e as PropertyChangedEventArgs<IInspectionWorkflow>;
	        if (args != null) {
	            // The old workflow is deselected (concrete types only) and deactivated before the
	            // new one is touched.
	            if (args.OldValue != null) {
                    if (args.OldValue is JobWorkflow)
                    {
                        ((JobWorkflow)args.OldValue).IsSelected = false;
                    }
                    if (args.OldValue is QuickTestWorkflow)
                    {
                        ((QuickTestWorkflow)args.OldValue).IsSelected = false;
                    }
                    args.OldValue.IsActive = false;
	            }
	            if (args.NewValue != null) {
                    if (args.NewValue is JobWorkflow)
                    {
                        ((JobWorkflow)args.NewValue).IsSelected = true;
                    }
                    if (args.NewValue is QuickTestWorkflow)
                    {
                        ((QuickTestWorkflow)args.NewValue).IsSelected = true;
                    }
                    // Activation here does not look at the tab or the setup flag; the window event
                    // handlers apply those afterwards.
                    args.NewValue.IsActive = true;
                    args.NewValue.GoToHomeState();
	            }
	        }
	    }
        #endregion Workflow Managagement
        
        /// <summary>
        /// Forces the given workflow to become the selected workflow.
        /// </summary>
        internal void OverrideActiveWorkflow(IInspectionWorkflow workflow) {
            // Skips the layout and mode rules. The choice holds until the next
            // UpdateSelectedWorkflow call, which selects by layout again.
            SelectedWorkflow = workflow;
        }
    }
}
