/*
 * The model behind one application window: it holds the window's own Unity container, whose parent
 * is the root container, and exposes commands for opening a new window, opening software setup and
 * opening a file, plus flags that report which kinds of setup are open. When software setup or any
 * device setup opens, workflows that have no WorkflowManager are made inactive and their earlier
 * IsActive values are recorded in _wasActiveMap; the setup's final-close event then restores those
 * values and clears the map. Device-setup events for six device types are rewrapped and routed
 * into one handler, which re-raises them on the window's own DeviceSetupOpened event. Closing the
 * window disposes the container's disposable instances, tells the application model, then disposes
 * the container; Dispose itself only drops references and sets _disposed.
 */
namespace EVTARA.FIT.FiberChek.Application
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using EVTARA.FIT.Applications.Commanding;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.Applications.Unity;
    using EVTARA.FIT.Applications.Utils;
    using EVTARA.FIT.DotNetCommons.Collections;
    using EVTARA.FIT.FiberChek.Application.FCMobile;
    using EVTARA.FIT.FiberChek.Application.Inspection;
    using EVTARA.FIT.FiberChek.Application.Jobs;
    using EVTARA.FIT.FiberChek.Application.OPM;
    using EVTARA.FIT.FiberChek.Application.ORCA;
    using EVTARA.FIT.FiberChek.Application.PACU;
    using EVTARA.FIT.FiberChek.Application.Connectors;
    using EVTARA.FIT.FiberChek.Application.Firmware;
    using EVTARA.FIT.FiberChek.Application.Workflow;
    using EVTARA.FIT.Logging;
    using Microsoft.Practices.Unity;
    using EVTARA.FIT.FiberChek.Application.Setup;
    using EVTARA.FIT.Applications;

    public class ShellWindowModel : IShellWindowModel, INotifyPropertyChanged, ISetupProvider, IDisposable
    {
        #region Private Member Variables

        private IUnityContainer _rootContainer;
        private IUnityContainer _windowContainer;

        private CATActionCommand _newWindowCmd;
        private CATActionCommand _softwareSetupCommand;
        private CATActionCommand<string> _openFileCmd;

        private IRaisableEvent<ISetupGroup> _softwareSetupEvent;
        private IRaisableEvent<ISetupGroup> _deviceSetupEvent;
        private IRaisableEvent _windowLoadedEvent;

        private ILogger Logger;

        private IDictionary<IWorkflow, bool> _wasActiveMap;

        private bool _isSoftwareSetupOpen = false;
        private bool _isDeviceSetupOpen = false;
        private bool _isSetupOpen = false;

        private string _windowTitle;

        #endregion Private Member Variables

        #region INotifyPropertyChanged support

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged support

        private IApplicationModel _application;

        public ShellWindowModel(IUnityContainer container)
        {
            ReferenceCounter.AddReference(this);

            // The container handed in belongs to this window, and its parent is the root
            // container; the application model is resolved from that root container further down.
            _rootContainer = container.Parent;
            _windowContainer = container;
            Logger = _windowContainer.Resolve<ILoggerFactory>().CreateLogger(this.GetType());

            _newWindowCmd = new CATActionCommand(this, "NewWindow", NewWindowImpl, null);
            _softwareSetupCommand = new CATActionCommand(this, "SoftwareSetup", SoftwareSetupImpl, null);
            _openFileCmd = new CATActionCommand<string>(this, "OpenFile", OpenFileImpl, null);

            // register events
            var eventScope = _windowContainer.Resolve<IEventScope>();
            // Raised by SoftwareSetupImpl with the resolved SoftwareSetup as its argument.
            _softwareSetupEvent = eventScope.Register<ISetupGroup>(this.GetType(), EventIDs.Window.SoftwareSetupOpened);

            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupPreviewClosed).
                AddHandler(OnPreviewSoftwareSetupClosed);

            // Raised by Load, and only on the first call while IsLoaded is false.
            _windowLoadedEvent = eventScope.Register(this.GetType(), EventIDs.Window.WindowModelLoaded);

            // Subscribe to all device connections made via device setup
            eventScope.Root.GetEvent<OPM.DeviceSetup>(EventIDs.Window.DeviceSetupOpened).
                AddHandler(OnOPMDeviceSetupOpened);

            // The OPM subscription above is made on the root scope; this one and the other device
            // subscriptions below are made on the window's own scope.
            eventScope.GetEvent<MicDeviceSetup>(EventIDs.Window.DeviceSetupOpened).
                AddHandler(OnMicDeviceSetupOpened);

            eventScope.GetEvent<ORCA.DeviceSetup>(EventIDs.Window.DeviceSetupOpened).
                AddHandler(OnOrcaDeviceSetupOpened);

            eventScope.GetEvent<ENI.DeviceSetup>(EventIDs.Window.DeviceSetupOpened).
                AddHandler(OnOLP87DeviceSetupOpened);

            eventScope.GetEvent<PACU.DeviceSetup>(EventIDs.Window.DeviceSetupOpened).
                AddHandler(OnPacuDeviceSetupOpened);

            eventScope.GetEvent<FCMDeviceSetup>(EventIDs.Window.DeviceSetupOpened).
                AddHandler(OnFCMDeviceSetupOpened);

            // This is the raisable form of the same DeviceSetupOpened ID; OnDeviceSetupOpened
            // raises on it to pass each device setup on to this window's subscribers.
            _deviceSetupEvent = eventScope.GetRaisableEvent<ISetupGroup>(EventIDs.Window.DeviceSetupOpened);

            _application = _rootContainer.Resolve<IApplicationModel>();

            // Maps each workflow that setup deactivated to the IsActive value it had beforehand,
            // so the value can be restored when setup closes.
            _wasActiveMap = new Dictionary<IWorkflow, bool>();

            // The override supplies this model for the monitor's IShellWindowModel dependency;
            // registering the result as a container-controlled instance makes later resolves in
            // this window return that same monitor.
            DeviceMonitor dm = container.Resolve<DeviceMonitor>(new DependencyOverride<IShellWindowModel>(this));
            container.RegisterInstance<DeviceMonitor>(dm, new ContainerControlledLifetimeManager());
        }

        #region ILoadable Impl

        public void Load()
        {
            // IsLoaded has a public setter, so setting it back to false lets a later Load raise
            // the loaded event again.
            if (!IsLoaded)
            {
                IsLoaded = true;
                _windowLoadedEvent.RaiseEvent(new CATEventArgs(this));
            }
        }

        #endregion ILoadable Impl

        #region IWindowModel Impl

        #region NewWindow

        public IUnityContainer Container { get { return _windowContainer; } }

        public ICATCommand NewWindow { get { return _newWindowCmd; } }

        private void NewWindowImpl()
        {
            // Opening a window is handled by the application model; this command only forwards to
            // it.
            _application.NewWindow.ExecuteNow(null);
        }

        #endregion NewWindow

        /// <summary>
        /// Steps run in this order: the window's disposable instances, then the application model,
        /// then the container itself. Each Dispose call has its own try block, so one failing
        /// instance does not stop the rest from being disposed.
        /// </summary>
        public void OnWindowClosed()
        {
            // for now we simply dispose everything
            foreach (IDisposable obj in _windowContainer.Instances<IDisposable>())
            {
                try
                {
                    obj.Dispose();
                }
                catch (Exception e)
                {
                    // Dispose sets Logger to null, so once this model has been disposed, errors
                    // are written to the console.
                    if (Logger != null)
                    {
                        Logger.Error(e.ToString());
                    }
                    else
                    {
                        Console.WriteLine(e);
                    }
                }
            }

            ApplicationModel model = _application as ApplicationModel;
            // The model is told about the close only when the resolved application model is the
            // concrete ApplicationModel type.
            if (model != null)
            {
                model.OnWindowClosed(this);
            }

            // Container returns _windowContainer, which Dispose sets to null.
            if (Container != null)
            {
                Container.Dispose();
            }
        }

        #region SoftwareSetup
        /// <summary>
        /// The setup is raised to subscribers before workflows are disabled, and the restore
        /// handler is attached after that; the final-close handler both re-enables the workflows
        /// and clears the open flag.
        /// </summary>
        private void SoftwareSetupImpl()
        {
            Logger.Debug("Software Setup!");
            IsSoftwareSetupOpen = true;
            var softwareSetup = _windowContainer.Resolve<EVTARA.FIT.FiberChek.Application.Setup.SoftwareSetup>();
            var ssetupEventArgs = new CATEventArgs<ISetupGroup>(this, softwareSetup);
            _softwareSetupEvent.RaiseEvent(ssetupEventArgs);
            DisableWorkflows();

            softwareSetup.FinalClosedEvent += (() =>
            {
                UndisableWorkflows();
                IsSoftwareSetupOpen = false;
            });
        }

        private void OnPreviewSoftwareSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
        }

        public ICATCommand SoftwareSetup { get { return _softwareSetupCommand; } }
        #endregion SoftwareSetup

        #region OnDeviceSetupOpened

        // All device connections made from device setup land here to do general tasks for all
        // devices.
        private void OnOPMDeviceSetupOpened(CATEventArgs<OPM.DeviceSetup> e)
        {
            // The device-specific arguments are rewrapped as ISetupGroup arguments with the
            // original source kept, so all six device types share OnDeviceSetupOpened.
            OnDeviceSetupOpened(new CATEventArgs<ISetupGroup>(e.Source, e.Arg));
        }

        // All device connections made from device setup land here to do general tasks for all
        // devices.
        private void OnMicDeviceSetupOpened(CATEventArgs<MicDeviceSetup> e)
        {
            OnDeviceSetupOpened(new CATEventArgs<ISetupGroup>(e.Source, e.Arg));
        }

        // All device connections made from device setup land here to do general tasks for all
        // devices.
        private void OnOrcaDeviceSetupOpened(CATEventArgs<ORCA.DeviceSetup> e)
        {
            OnDeviceSetupOpened(new CATEventArgs<ISetupGroup>(e.Source, e.Arg));
        }

        // All device connections made from device setup land here to do general tasks for all
        // devices.
        private void OnOLP87DeviceSetupOpened(CATEventArgs<ENI.DeviceSetup> e)
        {
            OnDeviceSetupOpened(new CATEventArgs<ISetupGroup>(e.Source, e.Arg));
        }

        // All device connections made from device setup land here to do general tasks for all
        // devices.
        private void OnPacuDeviceSetupOpened(CATEventArgs<PACU.DeviceSetup> e)
        {
            OnDeviceSetupOpened(new CATEventArgs<ISetupGroup>(e.Source, e.Arg));
        }

        // All device connections made from device setup land here to do general tasks for all
        // devices.
        private void OnFCMDeviceSetupOpened(CATEventArgs<FCMDeviceSetup> e)
        {
            OnDeviceSetupOpened(new CATEventArgs<ISetupGroup>(e.Source, e.Arg));
        }

        private void OnDeviceSetupOpened(CATEventArgs<ISetupGroup> e)
        {
            // The device events can outlive this window; a closed window ignores them.
            if (_disposed)
                return;

            // Setting this also updates IsSetupOpen through the property setter.
            IsDeviceSetupOpen = true;

            _deviceSetupEvent.RaiseEvent(e);
            DisableWorkflows();

            // A handler is attached for each opening, and each one restores the workflows and
            // clears IsDeviceSetupOpen when that setup group finally closes.
            e.Arg.FinalClosed.EventRaised += FinalClosed_EventRaised;
        }

        /// <summary>
        /// Only workflows in the window container whose WorkflowManager is null are changed. For
        /// example, if A is active and B is inactive, the map becomes {A: true, B: false} and both
        /// end up inactive.
        /// </summary>
        private void DisableWorkflows()
        {
            // make all the workflows not active so they don't take input during setup
            foreach (IWorkflow w in _windowContainer.Instances<IWorkflow>().Where(w => w.WorkflowManager == null))
            {
                // If two setups open without closing, the state recorded by the first pass is kept.
                if (!_wasActiveMap.ContainsKey(w))
                {
                    _wasActiveMap[w] = w.IsActive;
                }
                w.IsActive = false;
            }
        }

        private void FinalClosed_EventRaised(CATEventArgs<SetupCloseEventArgs> obj)
        {
            UndisableWorkflows();

            IsDeviceSetupOpen = false;
        }

        /// <summary>
        /// Software setup and device setup share _wasActiveMap, so whichever one reports its final
        /// close first restores every recorded workflow. Continuing the example, A becomes active
        /// again and B stays inactive.
        /// </summary>
        private void UndisableWorkflows()
        {
            // restore input to the workflows that were active before setup steep up/shut down
            foreach (IWorkflow w in _wasActiveMap.Keys)
            {
                w.IsActive = _wasActiveMap[w];
            }

            // Clearing the map lets the next setup record fresh values instead of keeping the ones
            // from this session.
            _wasActiveMap.Clear();
        }

        #endregion OnDeviceSetupOpened

        public ICATCommand<string> OpenFile { get { return _openFileCmd; } }
        private void OpenFileImpl(string filePath)
        {
            // When the path does not exist, a warning is logged and nothing is opened.
            if (!File.Exists(filePath))
            {
                Logger.Warn("Tried to open file \"{0}\" but it does not exist.", filePath);
                return;
            }

            // GetExtension keeps the leading dot, and lowercasing lets "scan.PNG" match the ".png"
            // case below.
            string ext = Path.GetExtension(filePath).ToLowerInvariant();

            // Standard non-text file formats for which we simply try to open in FC
            switch (ext)
            {
                // Files with these extensions open inside the application through the quick-test
                // workflow; every other extension goes to the operating system below.
                case ".fcir":
                case ".fcpi":
                case ".opm":
                case ".bmp":
                case ".jpeg":
                case ".jpg":
                case ".gif":
                case ".png":
                case ".pdf":
                case ".html":
                    // We need insure the inspection module is resolved so it subscribes to the relevant events
                    _windowContainer.Resolve<Inspection.IInspectionModule>();

                    // Resolving the inspection module first, as noted above, ensures it is already
                    // listening when the workflow opens the file.
                    var quicktestWorkflow = _windowContainer.Resolve<IQuickTestWorkflow>();
                    quicktestWorkflow.OpenFile(filePath);

                    return;
            }
            
            // With UseShellExecute set, the operating system picks the program associated with the
            // file. Any failure, such as a file with no associated program, is logged and not
            // rethrown.
            try
            {
                // Open in an appropriate external app
                new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = true,
                        FileName = filePath
                    }
                }
                .Start();
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }

        #endregion IWindowModel Impl

        /// <summary>
        /// The setter notifies only on a real change and then recomputes IsSetupOpen as the OR of
        /// the two setup flags.
        /// </summary>
        public bool IsSoftwareSetupOpen
        {
            get { return _isSoftwareSetupOpen; }
            private set
            {
                if (_isSoftwareSetupOpen != value)
                {
                    _isSoftwareSetupOpen = value;
                    NotifyPropertyChanged("IsSoftwareSetupOpen");
                    this.IsSetupOpen = IsSoftwareSetupOpen || IsDeviceSetupOpen;
                }
            }
        }

        public bool IsDeviceSetupOpen
        {
            get { return _isDeviceSetupOpen; }
            private set
            {
                if (_isDeviceSetupOpen != value)
                {
                    _isDeviceSetupOpen = value;
                    NotifyPropertyChanged("IsDeviceSetupOpen");
                    this.IsSetupOpen = IsSoftwareSetupOpen || IsDeviceSetupOpen;
                }
            }
        }

        /// <summary>
        /// Set only from the two flag setters above, so it is true while either software or device
        /// setup is open.
        /// </summary>
        public bool IsSetupOpen
        {
            get { return _isSetupOpen; }
            private set
            {
                if (_isSetupOpen != value)
                {
                    _isSetupOpen = value;
                    NotifyPropertyChanged("IsSetupOpen");
                }
            }
        }

        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                if (_windowTitle != value)
                {
                    _windowTitle = value;
                    NotifyPropertyChanged("WindowTitle");
                }
            }
        }

        /// <summary>
        /// Adds six setup entries, each resolved from the window container, to the given group in
        /// this order.
        /// </summary>
        void ISetupProvider.ProvideSetup(ISetupGroup setupGroup)
        {
            setupGroup.AddChild(_windowContainer.Resolve<CompanyInfoSetup>());
            setupGroup.AddChild(_windowContainer.Resolve<JobInfoSetup>());
            setupGroup.AddChild(_windowContainer.Resolve<JobDefinitionManager>());
            setupGroup.AddChild(_windowContainer.Resolve<PCConnectorDefinitionSetup>());
            setupGroup.AddChild(_windowContainer.Resolve<FirmwareCatalogSetup>());
            setupGroup.AddChild(_windowContainer.Resolve<StrataSyncSetup2>());
        }

        public bool IsLoaded { get; set; }

        #region IDisposable Impl

        private bool _disposed = false;

        /// <summary>
        /// Repeated calls return early. Nothing is disposed here, since the containers and logger
        /// are only dereferenced. The device-setup handlers added in the constructor stay
        /// subscribed, so _disposed is what makes OnDeviceSetupOpened ignore events that arrive
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            _rootContainer = null;
            _windowContainer = null;

            _softwareSetupCommand = null;
            _softwareSetupEvent = null;

            Logger = null;
        }

        #endregion IDisposable Impl
    }
}
