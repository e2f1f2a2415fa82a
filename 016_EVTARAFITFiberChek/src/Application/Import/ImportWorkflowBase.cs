/*
 * Holds the shared state and device bookkeeping for one import workflow keyed by device type T,
 * and links it to the import workflow manager found in the Unity container. Observable properties
 * and commands report changes through NotifyPropertyChanged. It raises PropertyChanged, through
 * the thread marshaller when needed, and then calls the matching virtual hook. Derived classes
 * feed devices in through OnDeviceArrived and OnDeviceRemoved, which keep AvailableDevices and
 * SelectedDevice consistent, and supply the import itself in ImportImpl. The manager drives
 * IsSelected through its SelectedWorkflow notifications and assigns IsActive.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Application.Workflow;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    /// <summary>
    /// T serves only as the device type key: the manager maps each workflow by typeof(T), so a
    /// second workflow instance with the same T makes the manager's Dictionary.Add throw.
    /// </summary>
    public abstract class ImportWorkflowBase<T> : IImportWorkflow
    {
        #region Fields
        protected ILogger Logger;
        protected ILogger CommandLogger;
        protected ILogger PropertyLogger;

        /// <summary>
        /// Stored for derived classes; the base constructor uses the parameter only to find the
        /// manager.
        /// </summary>
        protected IUnityContainer _container;

        protected ObservableProperty<bool> _isSelectedProp;
        protected ObservableProperty<bool> _isActiveProp;
        protected ObservableProperty<string> _destinationPath;
        protected ObservableProperty<bool> _isLoadedProp;
        protected ObservableProperty<bool> _isLoadingProp;
        protected ObservableProperty<bool> _needsRefresh;

        /// <summary>
        /// Writable list behind AvailableDevices; changing it through OnDeviceArrived and
        /// OnDeviceRemoved keeps SelectedDevice pointing at a listed device or null.
        /// </summary>
        protected ObservableCollection<IDataStorageDevice> _availableDevices;
        protected ObservableProperty<IDataStorageDevice> _selectedDeviceProp;
        protected CATActionCommand<IDataStorageDevice> _setDeviceCmd;

        protected CATActionCommand _importCmd;

        protected IThreadMarshaller _threadingService;
        #endregion

        #region Constructors

        protected ImportWorkflowBase(IUnityContainer container, ILoggerFactory loggerFactory)
        {
            this._container = container;
            // GetType returns the derived runtime type, so each concrete workflow gets its own
            // logger names, plus .Command and .Property variants.
            String typeName = this.GetType().GenericFriendlyName();

            this.Logger = loggerFactory.CreateLogger(typeName);
            this.CommandLogger = loggerFactory.CreateLogger(typeName + ".Command");
            this.PropertyLogger = loggerFactory.CreateLogger(typeName + ".Property");

            this._threadingService = ThreadMarshallerService.GetThreadMarshaller();

            // These name strings must match the case labels in NotifyPropertyChanged and the names
            // the manager listens for, such as SelectedDevice.
            this._isSelectedProp = new ObservableProperty<bool>(this, "IsSelected", NotifyPropertyChanged, PropertyLogger);
            this._isActiveProp = new ObservableProperty<bool>(this, "IsActive", NotifyPropertyChanged, PropertyLogger);
            this._destinationPath = new ObservableProperty<string>(this, "ImportDestinationPath", NotifyPropertyChanged, PropertyLogger);
            this._isLoadedProp = new ObservableProperty<bool>(this, "IsLoaded", NotifyPropertyChanged, PropertyLogger);
            this._isLoadingProp = new ObservableProperty<bool>(this, "IsLoading", NotifyPropertyChanged, PropertyLogger);
            this._needsRefresh = new ObservableProperty<bool>(this, "NeedsRefresh", NotifyPropertyChanged, PropertyLogger);

            this._availableDevices = new ObservableCollection<IDataStorageDevice>();
            // The read-only wrapper shows the same list, so the manager can subscribe to its
            // CollectionChanged without being able to modify it.
            this.AvailableDevices = new ReadOnlyObservableCollection<IDataStorageDevice>(_availableDevices);
            this._setDeviceCmd = new CATActionCommand<IDataStorageDevice>(this, "SetSelectedDevice", SetSelectedDeviceImpl, CommandLogger);
            this._selectedDeviceProp = new ObservableProperty<IDataStorageDevice>(this, "SelectedDevice", NotifyPropertyChanged, PropertyLogger);

            this._importCmd = new CATActionCommand(this, "Import", ImportImpl, CommandLogger);

            // register this import workflow with the manager
            if (container.IsRegistered<IImportWorkflowManager>())
            {
                IImportWorkflowManager importWorkflowManager = container.Resolve<IImportWorkflowManager>();
                this.WorkflowManager = importWorkflowManager;
                // This runs inside the base constructor, before any derived constructor body, so
                // the manager sees an empty device list, and any hooks it may trigger run on a
                // partly built object.
                importWorkflowManager.AddWorkflow(this);
                // The subscription to the manager is added only after AddWorkflow, so a selection
                // made inside AddWorkflow is read directly here and not through
                // workflowMgr_PropertyChanged.
                _isSelectedProp.Value = (this.WorkflowManager.SelectedWorkflow == this);
                INotifyPropertyChanged manager = importWorkflowManager as INotifyPropertyChanged;
                // A manager that does not implement INotifyPropertyChanged leaves IsSelected at
                // the value computed above.
                if (manager != null) manager.PropertyChanged += new PropertyChangedEventHandler(workflowMgr_PropertyChanged);

            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Recomputes IsSelected by reference equality on each SelectedWorkflow change. For
        /// example, when the manager switches from workflow A to B, A's handler stores false and
        /// B's stores true.
        /// </summary>
        protected virtual void workflowMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (WorkflowManager == null) return;

            if (e.PropertyName == "SelectedWorkflow")
            {
                _isSelectedProp.Value = (WorkflowManager.SelectedWorkflow == this);
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Null and already listed devices are ignored, and the first device to arrive becomes the
        /// selection. From an empty list, A arrives giving [A] with A selected; B then gives [A, B]
        /// with A still selected.
        /// </summary>
        protected virtual void OnDeviceArrived(IDataStorageDevice device)
        {
            if (device != null && !_availableDevices.Contains(device))
            {
                _availableDevices.Add(device);

                if (this.SelectedDevice == null)
                {
                    _selectedDeviceProp.Value = device;
                }
            }
        }

        protected virtual void OnDeviceRemoved(IDataStorageDevice device)
        {
            // The new selection is chosen before removal so listeners never see a selected device
            // that is no longer listed. With [A, B] and A selected, removing A selects B; with
            // only [A], FirstOrDefault gives null.
            if (device == this.SelectedDevice)
            {
                IDataStorageDevice newDev = _availableDevices.FirstOrDefault(d => d != device);
                _selectedDeviceProp.Value = newDev;
            }
            _availableDevices.Remove(device);
        }

        /// <summary>
        /// Called after PropertyChanged for IsActive has been raised or handed to the thread
        /// marshaller, on the thread that changed the value.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            //Do nothing here for now
        }

        protected virtual void OnIsSelectedChanged()
        {
            //Do nothing here for now
        }

        protected virtual void OnSelectedDeviceChanged()
        {
            //Do nothing here for now
        }

        /// <summary>
        /// Receives every property name the switch does not route to the three hooks above, such as
        /// IsLoaded, IsLoading, NeedsRefresh and ImportDestinationPath.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            //Do nothing here for now
        }

        protected virtual void SetSelectedDeviceImpl(IDataStorageDevice device)
        {
            // This is the SetSelectedDevice command body, which the manager also calls. It accepts
            // a listed device or null and silently ignores anything else; with [A], executing it
            // with B leaves A selected.
            if (_availableDevices.Contains(device) || device == null)
            {
                _selectedDeviceProp.Value = device;
            }
        }

        #endregion

        #region IImportWorkflow

        public System.Type SpecificDeviceTypeKey
        {
            // The manager compares this with each device's SpecificDeviceTypeKey to pick the
            // workflow for a device.
            get { return typeof(T); }
        }

        public ReadOnlyObservableCollection<IDataStorageDevice> AvailableDevices
        {
            get;
            private set;
        }

        public ICATCommand<IDataStorageDevice> SetSelectedDevice
        {
            get { return _setDeviceCmd; }
        }

        public IDataStorageDevice SelectedDevice
        {
            get { return _selectedDeviceProp.Value; }
        }

        /// <summary>
        /// Gets the Import Workflow Manager object
        /// </summary>
        /// <remarks>
        /// Could be null if the import workflow manager is not registered
        /// </remarks>
        public IImportWorkflowManager WorkflowManager
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets whether this workflow is active.
        /// A workflow may only be active if it is selected and the
        /// import tab is active and no setup is open.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActiveProp.Value;
            }
            set
            {
                // The setter stores any value; the rule in the summary is applied by the manager
                // when it assigns this property.
                _isActiveProp.Value = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelectedProp.Value;
            }
            protected set
            {
                _isSelectedProp.Value = value;
            }
        }

        /// <summary>
        /// Explicit implementation that exposes the same manager object through the IWorkflow
        /// interface type.
        /// </summary>
        IWorkflowManager IWorkflow.WorkflowManager
        {
            get { return this.WorkflowManager; }
        }

        #endregion

        #region IImport

        public virtual string ImportDestinationPath
        {
            get { return _destinationPath.Value; }
            set { _destinationPath.Value = value; }
        }

        public ICATCommand Import
        {
            get { return _importCmd; }
        }

        /// <summary>
        /// Runs when the Import command executes. RaiseImportCompletedEvent is how a derived class
        /// reports success, because the event can be invoked only from this class.
        /// </summary>
        protected abstract void ImportImpl();

        #endregion

        #region IImportInternal

        /// <summary>
        /// Executed when no more devices are available
        /// </summary>
        public virtual void Refresh()
        {
            //App can use it as a hook to update its device list
        }

        public bool NeedsRefresh
        {
            get { return _needsRefresh.Value; }
            // Only derived classes can set this; the base never changes it.
            protected set { _needsRefresh.Value = value; }
        }

        public event Action ImportCompletedSuccessfully;

        #endregion

        #region ILoadable

        public bool IsLoaded
        {
            get
            {
                return _isLoadedProp.Value;
            }
            protected set
            {
                _isLoadedProp.Value = value;
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoadingProp.Value;
            }
            protected set
            {
                _isLoadingProp.Value = value;
            }
        }

        public virtual void Load()
        {
            // Repeated calls, including calls made while a derived load is still in progress,
            // return at once.
            if (IsLoaded || IsLoading)
            {
                return;
            }

            // The base has nothing to load, so it marks itself loaded immediately; IsLoaded is
            // notified before IsLoading.
            this.IsLoaded = true;
            this.IsLoading = false;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                // Marshals the event to the thread the marshaller targets when the caller is on
                // another thread; otherwise it raises it directly.
                if (_threadingService.IsInvokeRequired())
                {
                    _threadingService.Invoke(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
                }
                else
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            // The hooks run after the event on the calling thread, whether or not anyone
            // subscribed to PropertyChanged.
            switch (propertyName)
            {
                case "IsActive": OnIsActiveChanged();
                    break;
                case "IsSelected": OnIsSelectedChanged();
                    break;
                case "SelectedDevice": OnSelectedDeviceChanged();
                    break;
                default: OnPropertyChanged(propertyName);
                    break;
            }
        }

        #endregion

        #region Helper Methods
        protected void RaiseImportCompletedEvent()
        {
            // Subscribers run synchronously on the calling thread; with none attached, nothing
            // happens.
            if (this.ImportCompletedSuccessfully == null) return;

            ImportCompletedSuccessfully();
        }
        #endregion
    }
}
