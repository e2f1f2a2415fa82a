/*
 * Exposes the WPF shell window to an automation client, deriving from MarshalByRefObject so that
 * callers in another AppDomain reach it through a proxy. Nearly every member that touches the
 * window first checks the captured dispatcher. When called off the UI thread, it re-runs itself
 * synchronously through Dispatcher.Invoke and returns that result, so the real work always runs on
 * the window's thread. Helper modules (inspection, OPM, legacy, firmware update) are created
 * lazily from the window model's Unity container on first request and cached in fields. Hidden
 * state is tracked in a local flag. Tab selection goes through the tabs view model, whose
 * PropertyChanged notifications drive both the SelectedTabChanged event and the inspection-tab
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Automation.Firmware;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.UI;
using EVTARA.FIT.FiberChek.UI.FiberView;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Automation.Legacy;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Automation.OPM;
using AInspection = EVTARA.FIT.FiberChek.Automation.Inspection;
using INSP = EVTARA.FIT.FiberChek.Application.Inspection;

namespace EVTARA.FIT.FiberChek.Automation
{
    public class WindowImpl : MarshalByRefObject, IWindow
    {
        #region Fields
        private ShellWindow _uiWindow;
        private IShellWindowModel _windowModel;
        private AInspection.IInspectionModule _inspectionModule;
        private IOPMModule _opmModule;
        private IUnityContainer _container;
        /// <summary>
        /// Created on the first GetNewFiberView call. Holding the views weakly lets a view that the
        /// caller drops be garbage collected, even though this object still lists it.
        /// </summary>
        private WeakReferenceCollection<FiberView> _auxFiberViews;
        /// <summary>
        /// Tracked here rather than read from the window. Only the startup parameter, Hide and
        /// Unhide change it, and Minimize, Maximize and Restore do nothing while it is set.
        /// </summary>
        private bool _isHidden;
        private IFCProLegacyCOM _legacyInterface;
        private Dispatcher _dispatcher;
        private ITabsViewModel _tabsViewModel;
        private IFirmwareUpdateService _fwUpdateSvc;
        private bool _lockInspectionTab;
        /// <summary>
        /// Non-null while a remote fiber view form is open. GetNewFiberViewHandle refuses to create
        /// a second form until FormClosed clears this field.
        /// </summary>
        private FiberViewServerForm _fiberViewServerForm;
        private IFCProAppSettings _appSettings;
        #endregion

        #region Public API

        #region Construction
        public WindowImpl(ShellWindow uiWindow)
        {
            _uiWindow = uiWindow;
            // Forwards the window's close as this wrapper's Closed event.
            _uiWindow.Closed += new EventHandler(shellWindow_Closed);
            _windowModel = uiWindow.Model;
            _container = _windowModel.Container;
            // TryResolve yields null when no "StartupParams" bag is registered. In that case
            // _isHidden keeps its default of false.
            var startupParams = _uiWindow.Model.Container.TryResolve<PropertyBag>("StartupParams");
            if (startupParams != null)
            {
                _isHidden = startupParams.GetBool("HideWindow");
            }
            // Captured once. Every CheckAccess and Invoke below uses this dispatcher to decide
            // whether a call must hop to the UI thread.
            _dispatcher = _uiWindow.Dispatcher;

            InitializedPlugins = new List<Type>();

            // subscribe to selected tab changed events
            _tabsViewModel = _container.Resolve<ITabsViewModel>();
            _tabsViewModel.PropertyChanged += tabsViewModel_PropertyChanged;
            // Later resolutions of IWindow from this container return this same instance. The
            // externally controlled lifetime manager leaves the object's lifetime to its other
            // owners rather than to the container.
            _container.RegisterInstance<IWindow>(this, new ExternallyControlledLifetimeManager());

            _appSettings = _container.Resolve<IFCProAppSettings>();
        }
        #endregion

        #region Properties And Accesors
        public ShellWindow ShellWindow => _uiWindow;

        public IUnityContainer Container => _container;

        internal IList<Type> InitializedPlugins { get; private set; }

        public AInspection.IInspectionModule GetInspectionModule()
        {
            // Marshaling the whole method, not just the return, makes the null check and the
            // creation run on the UI thread. Two caller threads therefore cannot both see null and
            // build two modules.
            if (!_dispatcher.CheckAccess())
            {
                return (AInspection.IInspectionModule)_dispatcher.Invoke(new Func<AInspection.IInspectionModule>(GetInspectionModule));
            }
            if (_inspectionModule == null)
            {
                //initialize services inside
                _container.Resolve<EVTARA.FIT.FiberChek.Application.Inspection.IInspectionModule>();
                // The application-level module resolved just above is discarded. Only its
                // resolution matters, and it happens before this wrapper is built from the same
                // container.
                _inspectionModule = new AInspection.InspectionModuleImpl(_container);
            }
            return _inspectionModule;
        }

        public IOPMModule GetOPMModule()
        {
            if (!_dispatcher.CheckAccess())
            {
                return (IOPMModule)_dispatcher.Invoke(new Func<IOPMModule>(GetOPMModule));
            }
            if (_opmModule == null)
            {
                // Created once on the UI thread, as for the inspection module, then reused for
                // every later call.
                _opmModule = new OPMModuleImpl(_container);
            }
            return _opmModule;
        }

        public IApplication Application
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                // Returns the process-wide application singleton, so every window reports the same
                // object.
                return ApplicationImpl.Instance;
            }
        }
        #endregion

        #region Life Cycle

        public void Close()
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action(Close));
                return;
            }
            // Makes Close idempotent: a second call, or one made while the window is already
            // closing, returns without calling Close again.
            if (_uiWindow.IsClosing || _uiWindow.IsClosed)
            {
                return;
            }
            _uiWindow.Close();
        }

        public bool IsClosed
        {
            get
            {
                AutomationUstats.RecordAPICall();
                if (!_dispatcher.CheckAccess())
                {
                    return (bool)_dispatcher.Invoke(new Func<bool>(() => _uiWindow.IsClosed));
                }
                return _uiWindow.IsClosed;
            }
        }

        private void shellWindow_Closed(object sender, EventArgs e)
        {
            if (Closed != null)
            {
                // The sender is this automation wrapper, not the ShellWindow, so subscribers can
                // compare it with the IWindow they hold.
                EventHelper.Raise(ref Closed, this, EventArgs.Empty);
            }
        }

        public event EventHandler Closed;

        #endregion

        #region Config APIs
        public IFCProConfiguration GetConfig()
        {
            AutomationUstats.RecordAPICall();
            // Not marshaled to the UI thread. CommitConfig accepts only the concrete type resolved
            // here, so a configuration object from any other source is rejected there.
            return _windowModel.Container.Resolve<FCProConfigurationImpl>();
        }

        public void CommitConfig(IFCProConfiguration fcproConfig)
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                // Passes the argument through Invoke so that the type check and the commit both
                // run on the UI thread.
                _dispatcher.Invoke(new Action<IFCProConfiguration>(CommitConfig), fcproConfig);
                return;
            }
            FCProConfigurationImpl config = fcproConfig as FCProConfigurationImpl;
            // A null argument also fails this test, because "is" is false for null, so null raises
            // the same ArgumentException.
            if (!(fcproConfig is FCProConfigurationImpl))
            {
                throw new ArgumentException("The argument is not the correct type.");
            }
            config.CommitChanges();
        }
        #endregion

        #region Fiber View API
        public FrameworkElement GetNewFiberView()
        {
            AutomationUstats.RecordAPICall();
            // The view model is assembled from container services and paired with a new image
            // view. Each call therefore produces an independent view that shares the same video
            // source and microscope controls.
            var fViewModel = new MicroscopeView(_container.Resolve<ILoggerFactory>(), _container.Resolve<IEventScope>(), _container.Resolve<IMPCSelector>());
            fViewModel.VideoSource = _container.Resolve<IVideoSource>();
            fViewModel.MicroscopeControls = _container.Resolve<ILiveMicroscopeControls>();
            var fcProImageView = new FCProImageView(_container.Resolve<IFlashTimer>());
            var fiberView = new FiberView();
            fiberView.Initialize(fViewModel, fcProImageView);
            // Adds the new view to the container's IFiberView hub alongside any other
            // implementations it already holds.
            _container.Resolve<IInterfaceHub<IFiberView>>().AddImplementation(fiberView);

            if (_auxFiberViews == null)
                _auxFiberViews = new WeakReferenceCollection<FiberView>();
            _auxFiberViews.Add(fiberView);
            fiberView.HorizontalAlignment = HorizontalAlignment.Center;
            fiberView.VerticalAlignment = VerticalAlignment.Center;
            return fiberView;
        }

        public IntPtr GetNewFiberViewHandle()
        {
            AutomationUstats.RecordAPICall();
            // Checked before marshaling, on the caller's thread. A second request while a form is
            // open gets IntPtr.Zero instead of a handle.
            if (_fiberViewServerForm != null)
            {
                //only one remote fiber view at a time is allowed for now
                return IntPtr.Zero;
            }
            if (!_dispatcher.CheckAccess())
            {
                return (IntPtr)_dispatcher.Invoke(new Func<IntPtr>(GetNewFiberViewHandle));
            }
            FrameworkElement fView = GetNewFiberView();
            // The Shown handler sets this handle, and the WaitOne call below blocks until it does.
            // As a result, the form has been shown and moved before the element host receives the
            // view and its handle is returned.
            PseudoWaitHandle wait = new PseudoWaitHandle();
            FiberViewServerForm remoteFiberViewForm = new FiberViewServerForm();
            _fiberViewServerForm = remoteFiberViewForm;
            remoteFiberViewForm.FormClosed += remoteFiberViewForm_FormClosed;
            remoteFiberViewForm.ShowInTaskbar = false;
            remoteFiberViewForm.Shown += (o, e) =>
                {
                    // Moves the form far outside the visible desktop and, together with
                    // ShowInTaskbar being false, keeps the host form out of sight. The returned
                    // host handle is what the caller uses.
                    remoteFiberViewForm.Location = new System.Drawing.Point(-5000, -5000);
                    wait.Set();
                };
            remoteFiberViewForm.Show();
            wait.WaitOne();
            remoteFiberViewForm.ElementHost.Child = fView;
            // Returns the native window handle of the ElementHost control that now contains the
            // WPF fiber view.
            return remoteFiberViewForm.ElementHost.Handle;
        }

        void remoteFiberViewForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Unsubscribes and clears the field, which lets the next GetNewFiberViewHandle call
            // create a fresh form.
            if (_fiberViewServerForm != null)
            {
                _fiberViewServerForm.FormClosed -= remoteFiberViewForm_FormClosed;
                _fiberViewServerForm = null;
            }
        }

        #endregion

        #region ShellWindow Accessors
        public int Width
        {
            get
            {
                if (!_dispatcher.CheckAccess())
                {
                    // The WPF Width is a double, so the cast truncates it: for example, 800.7 is
                    // read back as 800. The getters record no API-call statistic, while the
                    // setters do.
                    return (int)_dispatcher.Invoke(new Func<int>(() => (int)_uiWindow.Width));
                }
                return (int)_uiWindow.Width;
            }
            set
            {
                AutomationUstats.RecordAPICall();
                if (!_dispatcher.CheckAccess())
                {
                    _dispatcher.Invoke(new Action(() => _uiWindow.Width = value));
                    return;
                }
                _uiWindow.Width = value;
            }
        }

        public int Height
        {
            get
            {
                if (!_dispatcher.CheckAccess())
                {
                    return (int)_dispatcher.Invoke(new Func<int>(() => (int)_uiWindow.Height));
                }
                return (int)_uiWindow.Height;
            }
            set
            {
                AutomationUstats.RecordAPICall();
                if (!_dispatcher.CheckAccess())
                {
                    _dispatcher.Invoke(new Action(() => _uiWindow.Height = value));
                    return;
                }
                _uiWindow.Height = value;
            }
        }

        public int X
        {
            get
            {
                if (!_dispatcher.CheckAccess())
                {
                    return (int)_dispatcher.Invoke(new Func<int>(() => (int)_uiWindow.Left));
                }
                // X and Y map to the window's Left and Top, which WPF measures in
                // device-independent units, truncated to int in the same way as Width.
                return (int)_uiWindow.Left;
            }
            set
            {
                AutomationUstats.RecordAPICall();
                if (!_dispatcher.CheckAccess())
                {
                    _dispatcher.Invoke(new Action(() => _uiWindow.Left = value));
                    return;
                }
                _uiWindow.Left = value;
            }
        }

        public int Y
        {
            get
            {
                if (!_dispatcher.CheckAccess())
                {
                    return (int)_dispatcher.Invoke(new Func<int>(() => (int)_uiWindow.Top));
                }
                return (int)_uiWindow.Top;
            }
            set
            {
                AutomationUstats.RecordAPICall();
                if (!_dispatcher.CheckAccess())
                {
                    _dispatcher.Invoke(new Action(() => _uiWindow.Top = value));
                    return;
                }
                _uiWindow.Top = value;
            }
        }

        public bool ShowInTaskbar
        {
            get
            {
                if (!_dispatcher.CheckAccess())
                {
                    return (bool)_dispatcher.Invoke(new Func<bool>(() => _uiWindow.ShowInTaskbar));
                }
                return _uiWindow.ShowInTaskbar;
            }
            set
            {
                // Unlike most calls, this one passes the new value to the statistic.
                AutomationUstats.RecordAPICall(value);
                if (!_dispatcher.CheckAccess())
                {
                    _dispatcher.Invoke(new Action(() => _uiWindow.ShowInTaskbar = value));
                    return;
                }
                _uiWindow.ShowInTaskbar = value;
            }
        }

        /// <summary>
        /// Not marshaled and not read from the window. It reflects only the startup parameter and
        /// Hide/Unhide, not visibility changed any other way.
        /// </summary>
        public bool IsHidden => _isHidden;

        public void Hide()
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action(Hide));
                return;
            }
            // Hiding an already hidden window is a no-op, which keeps the flag and the real
            // visibility in step.
            if (!_isHidden)
            {
                _isHidden = true;
                _uiWindow.Hide();
            }
        }
        public void Unhide()
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action(Unhide));
                return;
            }
            if (_isHidden)
            {
                _isHidden = false;
                _uiWindow.Show();
            }
        }

        public void Minimize()
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action(Minimize));
                return;
            }
            if (!_isHidden)
            {
                // The maximized state is read through CustomWindowHelper and toggled by simulating
                // its maximize button with null event args. Clearing it before minimizing means a
                // later restore returns to normal size.
                if (CustomWindowHelper.GetIsMaximized(_uiWindow))
                {
                    CustomWindowHelper.maximizeBtn_Click(_uiWindow, null);
                }
                _uiWindow.WindowState = WindowState.Minimized;
            }
        }

        public void Maximize()
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action(Maximize));
                return;
            }
            if (!_isHidden)
            {
                // The window leaves the minimized state first, so the maximize toggle acts on a
                // window that is visible.
                if (_uiWindow.WindowState == WindowState.Minimized)
                {
                    _uiWindow.WindowState = WindowState.Normal;
                }
                if (!CustomWindowHelper.GetIsMaximized(_uiWindow))
                {
                    CustomWindowHelper.maximizeBtn_Click(_uiWindow, null);
                }
            }
        }
        
        public void Restore()
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action(Restore));
                return;
            }
            if (!_isHidden)
            {
                if (CustomWindowHelper.GetIsMaximized(_uiWindow))
                {
                    CustomWindowHelper.maximizeBtn_Click(_uiWindow, null);
                    // When the window is maximized, restoring means only toggling maximize off.
                    // The minimized check below is then skipped.
                    return;
                }
                if (_uiWindow.WindowState == WindowState.Minimized)
                {
                    _uiWindow.WindowState = WindowState.Normal;
                }
            }
        }

        public string Title
        {
            get
            {
                if (!_dispatcher.CheckAccess())
                {
                    // The title is read and written through CustomWindowHelper rather than the
                    // Window.Title property.
                    return (string)_dispatcher.Invoke(new Func<string>(() => CustomWindowHelper.GetTitleAux(_uiWindow)));
                }
                return CustomWindowHelper.GetTitleAux(_uiWindow);
            }
            set
            {
                AutomationUstats.RecordAPICall();
                if (!_dispatcher.CheckAccess())
                {
                    _dispatcher.Invoke(new Action(() => CustomWindowHelper.SetTitleAux(_uiWindow, value)));
                    return;
                }
                CustomWindowHelper.SetTitleAux(_uiWindow, value);
            }
        }

        public void Activate()
        {
            AutomationUstats.RecordAPICall();
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new Action(Activate));
                return;
            }
            _uiWindow.Activate();
        }
        #endregion

        #region Legacy API
        public IFCProLegacyCOM GetLegacyInterface()
        {
            AutomationUstats.RecordAPICall();
            if (_legacyInterface == null)
            {
                // Created lazily and not marshaled. It wraps both the application singleton and
                // this window.
                _legacyInterface = new FCProLegacyImpl(ApplicationImpl.Instance, this);
            }
            return _legacyInterface;
        }
        #endregion

        #region Tab Selection

        void tabsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change of the SelectedTab property raises SelectedTabChanged with this wrapper
            // as the sender.
            if (e.PropertyName == "SelectedTab" && SelectedTabChanged != null)
            {
                EventHelper.Raise(ref SelectedTabChanged, this, EventArgs.Empty);
            }

            // Runs on every property change of the tabs view model. BeginInvoke queues the switch
            // back to the inspection tab, so it happens after the current notification finishes
            // rather than re-entering the view model's setter.
            if (LockInspectionTab && SelectedTab != TabView.Inspection && IsTabVisible(TabView.Inspection))
            {
                _dispatcher.BeginInvoke(new Action(() => SetSelectedTab(TabView.Inspection)));
            }
        }
        /// <summary>
        /// The view model's tab enum is cast straight to the automation TabView, which relies on
        /// both enums having the same numeric values.
        /// </summary>
        public TabView SelectedTab => (TabView)_tabsViewModel.SelectedTab;

        public bool SetSelectedTab(TabView tabView)
        {
            AutomationUstats.RecordAPICall(tabView);
            // The lock is checked on the caller's thread before marshaling. While locked, asking
            // for any tab other than Inspection returns false without changing anything.
            if (LockInspectionTab && tabView != TabView.Inspection)
            {
                return false;
            }
            if (!_dispatcher.CheckAccess())
            {
                return (bool)_dispatcher.Invoke(new Func<TabView, bool>(SetSelectedTab), tabView);
            }
            if (IsTabVisible(tabView))
            {
                // Converts between the two TabView enums through their shared integer value. For
                // example, the automation OPM value selects the application member with the same
                // number.
                int tabViewIndex = (int)tabView;
                _tabsViewModel.SelectedTab = (EVTARA.FIT.FiberChek.Application.TabView)tabViewIndex;
                return true;
            }
            return false;
        }

        public event EventHandler SelectedTabChanged;

        public bool IsTabVisible(TabView tabView)
        {
            AutomationUstats.RecordAPICall(tabView);
            // Not marshaled. None and unknown values report false, and a tab counts as visible
            // only when the controller holds it and it is not hidden.
            switch (tabView)
            {
                case TabView.None:
                    return false;
                case TabView.Inspection:
                    return _uiWindow.TabViewsController.InspectionTab != null && !_uiWindow.TabViewsController.InspectionTab.IsHidden;
                case TabView.OPM:
                    return _uiWindow.TabViewsController.OPMTab != null && !_uiWindow.TabViewsController.OPMTab.IsHidden;
                case TabView.Import:
                    return _uiWindow.TabViewsController.ImportTab != null && !_uiWindow.TabViewsController.ImportTab.IsHidden;
                default:
                    return false;
            }
        }

        public bool LockInspectionTab
        {
            get { return _lockInspectionTab; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                // Acts only on an actual change. Turning the lock on jumps to the inspection tab
                // if it is visible, while turning it off leaves the current selection unchanged.
                if (_lockInspectionTab != value)
                {
                    _lockInspectionTab = value;
                    if (_lockInspectionTab && SelectedTab != TabView.Inspection && IsTabVisible(TabView.Inspection))
                    {
                        // If the inspection tab is not visible, the lock is still set, so every
                        // later request for another tab is refused even though Inspection is not
                        // selected.
                        SetSelectedTab(TabView.Inspection);
                    }
                }
            }
        }

        public bool AutoSelectImportTab
        {
            // A straight pass-through to the application setting PrioritizeImportTab. This class
            // holds no value of its own.
            get { return _appSettings.PrioritizeImportTab; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                _appSettings.PrioritizeImportTab = value;
            }
        }
        #endregion

        #region Firmware Update
        public IFirmwareUpdateService FirmwareUpdateService
        {
            get
            {
                if (_fwUpdateSvc == null)
                {
                    // Resolved by concrete type on first access, not marshaled to the UI thread,
                    // and cached for later calls.
                    _fwUpdateSvc = _container.Resolve<FirmwareUpdateServiceImpl>();
                }
                return _fwUpdateSvc;
            }
        }
        #endregion

        #endregion

    }
}
