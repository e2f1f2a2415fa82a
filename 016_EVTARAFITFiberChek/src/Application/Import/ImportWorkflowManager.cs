/*
 * Coordinates the registered import workflows by merging their device lists into one
 * AvailableDevices list, keeping one SelectedDevice and one SelectedWorkflow in step, and
 * assigning IsActive. A device choice picks the workflow registered for the device's
 * SpecificDeviceTypeKey and pushes the device into it. A workflow's own device change flows back
 * up through workflow_PropertyChanged. Changing SelectedWorkflow adopts that workflow's device and
 * moves IsActive from the old workflow to the new one. Setup, window and tab events recompute the
 * selected workflow's IsActive from whether a setup is open and, for tab and setup-close events,
 * whether the Import tab is shown.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Application.Workflow;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    public class ImportWorkflowManager : IImportWorkflowManager
    {
        #region Fields

        private IShellWindowModel _windowModel;
        private ObservableCollection<IDataStorageDevice> _availableDevices;
        private ObservableProperty<IDataStorageDevice> _selectedDeviceProp;
        private CATActionCommand<IDataStorageDevice> _setDeviceCmd;

        private ObservableProperty<IImportWorkflow> _activeWorkflowProp;
        private ObservableCollection<IImportWorkflow> _availableWorkflows;
        /// <summary>
        /// Holds one workflow per device type key; OnSelectedDeviceChanged looks devices up here.
        /// </summary>
        private Dictionary<System.Type, IImportWorkflow> _workflowMap;

        private ITabsViewModel _tabsViewModel;

        /// <summary>
        /// Set by the four setup open and close handlers and read only by OnSelectedTabChanged; the
        /// window model's IsSetupOpen is a separate source read elsewhere.
        /// </summary>
        private Boolean _isSetupOpen;

        /// <summary>
        /// Static, so every manager instance shares the loggers created by the first constructor
        /// call.
        /// </summary>
        private static ILogger Logger;
        private static ILogger CommandLogger;
        private static ILogger PropertyLogger;

        #endregion

        #region Constructors

        public ImportWorkflowManager(IShellWindowModel windowModel, ILoggerFactory loggerFactory, 
            IEventScope eventScope, ITabsViewModel tabsViewModel)
        {
            if (Logger == null)
            {
                Logger = loggerFactory.CreateLogger("ImportWorkflowManager");
                CommandLogger = loggerFactory.CreateLogger("ImportWorkflowManager.Command");
                PropertyLogger = loggerFactory.CreateLogger("ImportWorkflowManager.Property");
            }

            _windowModel = windowModel;
            _windowModel.PropertyChanged += windowModel_PropertyChanged;

            _availableDevices = new ObservableCollection<IDataStorageDevice>();
            this.AvailableDevices = new ReadOnlyObservableCollection<IDataStorageDevice>(_availableDevices);
            _selectedDeviceProp = new ObservableProperty<IDataStorageDevice>(this, "SelectedDevice", NotifyPropertyChanged, PropertyLogger);
            _setDeviceCmd = new CATActionCommand<IDataStorageDevice>(this, "SetSelectedDevice", SetSelectedDeviceImpl, CommandLogger);

            _activeWorkflowProp = new ObservableProperty<IImportWorkflow>(this, "SelectedWorkflow", NotifyPropertyChanged, PropertyLogger);
            // Subscribes to the property object itself rather than to this class's
            // PropertyChanged, so OnSelectedWorkflowChanged receives the property's own event
            // args, which can carry old and new values.
            _activeWorkflowProp.Cast<INotifyPropertyChanged>().PropertyChanged += OnSelectedWorkflowChanged;

            _availableWorkflows = new ObservableCollection<IImportWorkflow>();
            this.AvailableWorkflows = new ReadOnlyObservableCollection<IImportWorkflow>(_availableWorkflows);
            _workflowMap = new Dictionary<System.Type, IImportWorkflow>();

            // Software and device setups use the same flag and activation logic.
            eventScope.GetEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened).AddHandler(OnSoftwareSetupOpened);
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed).AddHandler(OnSoftwareSetupClosed);
            eventScope.GetEvent<ISetupGroup>(EventIDs.Window.DeviceSetupOpened).AddHandler(OnDeviceSetupOpened);
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed).AddHandler(OnDeviceSetupClosed);
            eventScope.GetEvent<TabView>(EventIDs.Window.SelectedTabChanged).AddHandler(OnSelectedTabChanged);

            _tabsViewModel = tabsViewModel;
        }

        #endregion

        #region Event Handlers

        private void windowModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSetupOpen")
            {
                if (SelectedWorkflow != null)
                {
                    // Only the setup state is checked here, not the selected tab.
                    SelectedWorkflow.IsActive = !_windowModel.IsSetupOpen;
                }
            }
        }

        /// <summary>
        /// Mirrors additions and removals from any workflow's device list into the merged list. A
        /// Reset change carries neither item list, so it updates nothing here.
        /// </summary>
        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IDataStorageDevice newItem in e.NewItems.OfType<IDataStorageDevice>())
                {
                    OnDeviceArrived(newItem);
                }
            }

            if (e.OldItems != null)
            {
                foreach (IDataStorageDevice oldItem in e.OldItems.OfType<IDataStorageDevice>())
                {
                    OnDeviceRemoved(oldItem);
                }
            }
        }

        private void OnDeviceArrived(IDataStorageDevice device)
        {
            // No duplicate check, so a device listed by two workflows appears twice here.
            _availableDevices.Add(device);
        }

        private void OnDeviceRemoved(IDataStorageDevice device)
        {
            // Collection Remove drops only the first matching entry.
            _availableDevices.Remove(device);
        }

        private void OnSoftwareSetupOpened(ISetupGroup setupGroup)
        {
            _isSetupOpen = true;

            // Only a top-level setup group (Parent null) deactivates the workflow; opening a
            // nested group only sets the flag.
            if (setupGroup.Parent == null && SelectedWorkflow != null)
            {
                SelectedWorkflow.IsActive = false;
            }
        }

        private void OnSoftwareSetupClosed(SetupCloseEventArgs args)
        {
            _isSetupOpen = false;

            if (args.Source.Parent == null && SelectedWorkflow != null)
            {
                // Closing a top-level group reactivates the workflow only if the Import tab is
                // selected.
                SelectedWorkflow.IsActive = (_tabsViewModel.SelectedTab == TabView.Import);
            }
        }

        private void OnDeviceSetupOpened(ISetupGroup setupGroup)
        {
            _isSetupOpen = true;

            if (setupGroup.Parent == null && SelectedWorkflow != null)
            {
                SelectedWorkflow.IsActive = false;
            }
        }

        private void OnDeviceSetupClosed(SetupCloseEventArgs args)
        {
            _isSetupOpen = false;

            if (args.Source.Parent == null && SelectedWorkflow != null)
            {
                SelectedWorkflow.IsActive = (_tabsViewModel.SelectedTab == TabView.Import);
            }
        }

        private void OnSelectedTabChanged(CATEventArgs<TabView> args)
        {
            if (SelectedWorkflow != null)
            {
                // For example, switching to the Import tab with no setup open makes the workflow
                // active, and switching away makes it inactive.
                SelectedWorkflow.IsActive = !_isSetupOpen && (args.Arg == TabView.Import);
            }
        }

        #endregion

        #region IImportWorkflowManager

        public ReadOnlyObservableCollection<IDataStorageDevice> AvailableDevices
        {
            get;
            private set;
        }

        public ICATCommand<IDataStorageDevice> SetSelectedDevice
        {
            get { return _setDeviceCmd; }
        }

        /// <summary>
        /// Unlike the workflow's version, this accepts any device, and null too. A null is passed
        /// on by OnSelectedDeviceChanged to the selected workflow, which clears its own device.
        /// </summary>
        private void SetSelectedDeviceImpl(IDataStorageDevice device)
        {
            // Let the workflow update the selected device if device == null
            _selectedDeviceProp.Value = device;
        }

        /// <summary>
        /// Example: device D whose key is typeof(X) selects the workflow registered for X, then
        /// pushes D into it. The inequality check stops the manager from re-pushing a device the
        /// workflow already holds, which would echo back through workflow_PropertyChanged.
        /// </summary>
        private void OnSelectedDeviceChanged()
        {
            if (SelectedDevice != null)
            {
                System.Type devType = SelectedDevice.SpecificDeviceTypeKey;
                _activeWorkflowProp.Value = _workflowMap.Get(devType);
            }

            if (SelectedWorkflow != null && SelectedWorkflow.SelectedDevice != SelectedDevice)
            {
                SelectedWorkflow.SetSelectedDevice.Execute(SelectedDevice);
            }
        }

        public IDataStorageDevice SelectedDevice
        {
            get { return _selectedDeviceProp.Value; }
        }
        
        public void AddWorkflow(IImportWorkflow workflow)
        {
            // Duplicates are detected by instance; each new workflow also needs a unique
            // SpecificDeviceTypeKey, or Dictionary.Add throws.
            if (!_availableWorkflows.Contains(workflow))
            {
                _availableWorkflows.Add(workflow);
                _workflowMap.Add(workflow.SpecificDeviceTypeKey, workflow);

                // Devices already listed are copied in before subscribing, and later ones arrive
                // through availableDevices_CollectionChanged.
                foreach (IDataStorageDevice device in workflow.AvailableDevices)
                {
                    OnDeviceArrived(device);
                }

                ((INotifyCollectionChanged)workflow.AvailableDevices).CollectionChanged += new NotifyCollectionChangedEventHandler(availableDevices_CollectionChanged);

                if (workflow != null)((INotifyPropertyChanged)workflow).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(workflow_PropertyChanged);

                // The first registered workflow that has a device supplies the initial selection,
                // and the first workflow registered becomes SelectedWorkflow.
                if (SelectedDevice == null)
                {
                    _selectedDeviceProp.Value = workflow.SelectedDevice;
                }

                if (SelectedWorkflow == null)
                {
                    _activeWorkflowProp.Value = workflow;
                }
            }
        }

        private void workflow_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedDevice")
            {
                IImportWorkflow workflow = sender.Cast<IImportWorkflow>();
                // A device change in the selected workflow is mirrored here. Another workflow
                // reporting a device while the manager has none becomes the selected workflow, and
                // OnSelectedWorkflowChanged then adopts its device.
                if (sender == this.SelectedWorkflow)
                {
                    _selectedDeviceProp.Value = workflow.SelectedDevice;
                }
                else if (this.SelectedDevice == null && workflow.SelectedDevice != null)
                {
                    _activeWorkflowProp.Value = workflow;
                }
            }
        }

        public ReadOnlyObservableCollection<IImportWorkflow> AvailableWorkflows
        {
            get;
            private set;
        }

        public IImportWorkflow SelectedWorkflow
        {
            get { return _activeWorkflowProp.Value; }
        }

        private void OnSelectedWorkflowChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Selecting a workflow adopts its device unless the current device already belongs to
            // it, or clears the device when no workflow is selected.
            if (SelectedWorkflow != null)
            {
                // Example: the current device has key X and workflow Y is selected, so Y's device
                // replaces it; if the current device also has key Y, it is kept.
                if (SelectedDevice == null || SelectedDevice.SpecificDeviceTypeKey != SelectedWorkflow.SpecificDeviceTypeKey)
                {
                    _selectedDeviceProp.Value = SelectedWorkflow.SelectedDevice;
                }
            }
            else
            {
                _selectedDeviceProp.Value = null;
            }

            // Old and new values are known only when the property raises typed args; with plain
            // args, IsActive is left unchanged.
            var wfChange = e as PropertyChangedEventArgs<IImportWorkflow>;
            if (wfChange != null)
            {
                if (wfChange.OldValue != null)
                {
                    wfChange.OldValue.IsActive = false;
                }
                if (wfChange.NewValue != null)
                {
                    // The new workflow becomes active unless a setup is open in the window model;
                    // the tab is not checked here.
                    wfChange.NewValue.IsActive = !_windowModel.IsSetupOpen;
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises on the calling thread without marshalling. Only SelectedDevice has a follow-up
        /// here, because SelectedWorkflow changes are handled through the subscription made in the
        /// constructor.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

            switch (propertyName)
            {
                case "SelectedDevice": OnSelectedDeviceChanged();
                    break;
            }
        }

        #endregion

        #region IDisposable

        private Boolean _disposed;
        public void Dispose()
        {
            // Repeated calls return at once; the only effect is setting the flag.
            if (_disposed) return;

            _disposed = true;
        }

        #endregion
    }
}
