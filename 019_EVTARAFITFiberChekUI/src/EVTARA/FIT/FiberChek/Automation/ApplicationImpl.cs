/*
 * Provides the automation-facing application object. It either starts the WPF `UI.App` itself or
 * wraps one that is already running, and exposes its windows, message box interception, version
 * data and remote-connection hooks. `Start`, `StartLegacyCOM` and `Run` build the app on the
 * calling thread or on a new STA thread. Each new shell window raised by the app goes through
 * `uiApp_NewShellWindow`, which records the main window, its handle and the root container, wraps
 * the window in a `WindowImpl`, initializes window plugins, releases whichever wait handle a start
 * or open call is blocked on, and raises `NewWindowOpened`. Message boxes shown through the
 * container reach `ShowMessageBox`, which lets local and remote preview handlers answer before
 * falling back to the UI app. The static `Instance`, the `_running` guard and the wait handles are
 * the state shared across these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.UI;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using log4net;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Automation
{
    /// <summary>
    /// Deriving from `MarshalByRefObject` lets remoting clients hold a proxy to this single object
    /// instead of a copy. It implements both message box service interfaces so it can be registered
    /// in the root container in place of the UI app's own service.
    /// </summary>
    public class ApplicationImpl : MarshalByRefObject, IApplicationServer, IApplication, IMessageBoxServiceEx, IMessageBoxService
    {
        #region PLUGIN
        /// <summary>
        /// The default constructor claims this only when it is still null. The wrapping constructor
        /// always overwrites it.
        /// </summary>
        internal static ApplicationImpl Instance { get; private set; }

        /// <summary>
        /// Constructs the wrapper on the WPF app's dispatcher thread when called from another
        /// thread, because the constructor reads the app's shell windows and subscribes to its
        /// events. The current application must be a `UI.App`, or the cast throws
        /// `InvalidCastException`. No plugin types are passed.
        /// </summary>
        internal static IApplication GetOrCreateInstance()
        {
            if (Instance != null)
                return Instance;
            else if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
                return (IApplication)System.Windows.Application.Current.Dispatcher.Invoke(
                    new Func<IApplication>(() =>
                        new ApplicationImpl(
                            (UI.App)System.Windows.Application.Current,
                            Enumerable.Empty<Type>(),
                            Enumerable.Empty<Type>())));
            else
                return new ApplicationImpl(
                    (UI.App)System.Windows.Application.Current,
                    Enumerable.Empty<Type>(),
                    Enumerable.Empty<Type>());
        }
        #endregion PLUGIN

        private static ILog Logger = LogManager.GetLogger(typeof(ApplicationImpl));

        /// <summary>
        /// Name of the system-wide named mutex that `CheckAlreadyRunning` opens or creates.
        /// </summary>
        internal const string FCProAutomationHosted = "FCProAutomationHosted";

        private UI.App _uiApp;

        /// <summary>
        /// Set once the app has been started or wrapped. `Start`, `StartLegacyCOM` and `Run` return
        /// at once while it is set, so a second start does nothing.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Assigned only by `StartAsync`. `Shutdown` checks it to decide whether to dispatch to
        /// that thread and join it.
        /// </summary>
        private Thread _separateUIThread;
        private Dispatcher _dispatcher;
        /// <summary>
        /// Created only by the asynchronous branch of `Start`. `Run` sets it once `_dispatcher` is
        /// assigned, which lets `Start` return on the caller's thread.
        /// </summary>
        private EventWaitHandle _getDispatcherHandle;
        /// <summary>
        /// Holds one `WindowImpl` per open shell window. Wrappers are appended by the new-window
        /// handler and removed when their window raises `Closed`.
        /// </summary>
        private ObservableCollection<IWindow> _windows = new ObservableCollection<IWindow>();
        /// <summary>
        /// A live read-only view over `_windows`, handed out by `Windows`, so clients see additions
        /// and removals without being able to change the list.
        /// </summary>
        private ReadOnlyObservableCollection<IWindow> _readOnlyWindows;
        private bool _isShutdown;

        /// <summary>
        /// Plugin types are kept as a list so the UI assembly can append types through
        /// `WindowPlugins` and `ApplicationPlugins` before the init methods run.
        /// </summary>
        private List<Type> _appPluginTypes = new List<Type>();
        private List<Type> _windowPluginTypes = new List<Type>();
        /// <summary>
        /// Records every app plugin type that was constructed and initialized without an exception,
        /// so `InitAppPlugins` can be called repeatedly.
        /// </summary>
        private List<Type> _initializedAppPlugins = new List<Type>();

        /// <summary>
        /// Replaced by each `OpenNewWindow` call and set by `uiApp_NewShellWindow` after the new
        /// wrapper is in `_windows`.
        /// </summary>
        private PseudoWaitHandle _newShellWindowWaitHandle;
        private Microsoft.Practices.Unity.IUnityContainer _rootContainer;
        /// <summary>
        /// Kept in a field so the named mutex stays open for as long as this object holds it.
        /// </summary>
        private Mutex _automationHostedMutex;

        #region PLUGIN
        /// <summary>
        /// Used when no UI app exists yet. The app itself is created later by `Start`,
        /// `StartLegacyCOM` or `Run`, so `_uiApp` and `_dispatcher` stay null until then.
        /// </summary>
        public ApplicationImpl()
        {
            _readOnlyWindows = new ReadOnlyObservableCollection<IWindow>(_windows);

            // set default working directory to location of this assemby, fixes case where assembly is COM hosted.
            System.Environment.CurrentDirectory = Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(GetType().Assembly.CodeBase).AbsolutePath));
            FCProEnvironment.Load();
            if (Instance == null)
            {
                Instance = this;
            }

            ConfigureAnalytics();
        }

        /// <summary>
        /// Wraps a UI app that is already running. Setting `_running` turns the start methods into
        /// no-ops, and the app's own dispatcher is reused. Shell windows enumerated here do not go
        /// through `uiApp_NewShellWindow`, so `_mainShellWindow`, `_hwnd`, `_rootContainer` and
        /// `MainWindowContainer` stay unset until the app raises a new shell window.
        /// </summary>
        public ApplicationImpl(UI.App existingApp, IEnumerable<Type> appPluginTypes, IEnumerable<Type> windowPluginTypes)
        {
            _readOnlyWindows = new ReadOnlyObservableCollection<IWindow>(_windows);
            _appPluginTypes = new List<Type>(appPluginTypes);
            _windowPluginTypes = new List<Type>(windowPluginTypes);

            _uiApp = existingApp;
            _running = true;
            _dispatcher = _uiApp.Dispatcher;
            Instance = this;

            ConfigureAnalytics();

            // The handler is subscribed before the existing windows are wrapped, so later windows
            // are added by the handler while the ones already open are added by the loop below.
            _uiApp.NewShellWindow += uiApp_NewShellWindow;

            foreach (ShellWindow shell in _uiApp.ShellWindows)
            {
                var window = new WindowImpl(shell);
                window.Closed += windowImpl_Closed;
                _windows.Add(window);
                // the window's plugins have already been initialized by the UI App
                InitPluginsForWindow(window);
            }
            // but the application-level plugins must be explicitly initialized
            InitAppPlugins();
        }

        /// <summary>
        /// Stays null until the first shell window passes through `uiApp_NewShellWindow`.
        /// </summary>
        public Microsoft.Practices.Unity.IUnityContainer Container { get { return _rootContainer; } }

        // internal so can only be accessed by FiberChek assemblies
        // (currently the UI assembly needs to)
        internal IList<Type> WindowPlugins
        {
            get { return _windowPluginTypes; }
        }
        internal IList<Type> ApplicationPlugins
        {
            get { return _appPluginTypes; }
        }

        internal Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
        /// <summary>
        /// Runs once for each new shell window. The first window becomes the main shell window and
        /// supplies `MainWindowContainer`. The native handle is read now, or after
        /// `SourceInitialized` if the window has no handle yet. Either way, whichever start call is
        /// blocked on `_firstWindowEvent` or `_pseudoWaitHandle` is then released.
        /// </summary>
        void uiApp_NewShellWindow(ShellWindow window)
        {
            if (_mainShellWindow == null)
            {
                _mainShellWindow = window;
                MainWindowContainer = window.Model.Container;
            }

            // `_hwnd` stays zero until some window has a native handle, so only the first window
            // to get one supplies it.
            if (_hwnd == 0)
            {
                if (window.GetHandle() == IntPtr.Zero)
                    window.SourceInitialized += win_SourceInitialized;
                else
                {
                    _hwnd = window.GetHandle().ToInt32();
                    if (_firstWindowEvent != null)
                        _firstWindowEvent.Set();
                    if (_pseudoWaitHandle != null)
                        _pseudoWaitHandle.Set();
                }
            }

            // The root container is resolved once. Registering this object as
            // `IMessageBoxServiceEx` there sends the app's "do not show again" message boxes
            // through the automation preview events.
            if (_rootContainer == null)
            {
                _rootContainer = window.Model.Container.Root();

                _rootContainer.SetImplementation<IMessageBoxServiceEx>(this);
            }

            var newWindow = new WindowImpl(window);
            newWindow.Closed += windowImpl_Closed;
            _windows.Add(newWindow);

            // The handle is set only after the wrapper is appended, so `OpenNewWindow` can return
            // `_windows.Last()` as the window it requested.
            if (_newShellWindowWaitHandle != null)
            {
                _newShellWindowWaitHandle.Set();
            }

            // Plugins are initialized before `NewWindowOpened` is raised, so subscribers get a
            // window whose plugins are already attached.
            InitPluginsForWindow(newWindow);

            if (NewWindowOpened != null)
            {
                EventHelper.Raise(ref NewWindowOpened, this, new WindowEventArgs(newWindow));
            }
        }

        /// <summary>
        /// Detaching and removing the wrapper keeps closed windows out of `Windows`, and the
        /// wrapper no longer holds a reference back to this object.
        /// </summary>
        void windowImpl_Closed(object sender, EventArgs e)
        {
            var win = (WindowImpl)sender;
            win.Closed -= windowImpl_Closed;
            _windows.Remove(win);
        }

        /// <summary>
        /// Builds each window plugin type through its public parameterless constructor and calls
        /// `Initialize` with the window. Types without such a constructor are skipped silently. For
        /// a `WindowImpl`, types already in its `InitializedPlugins` are skipped and each success
        /// is recorded, so repeated calls only start new types. Any other `IWindow` has no record
        /// and gets fresh plugins on every call. Any exception, including one from an `as` cast
        /// that yields null, is logged as a warning and the loop moves on to the next type.
        /// </summary>
        private void InitPluginsForWindow(IWindow window)
        {
            foreach (var pluginType in _windowPluginTypes)
            {
                var winImpl = window as WindowImpl;
                if (winImpl == null || !winImpl.InitializedPlugins.Contains(pluginType))
                {
                    // `GetConstructor` with an empty type array finds only a public, parameterless
                    // instance constructor, and returns null otherwise.
                    var ctor = pluginType.GetConstructor(new Type[0]);
                    if (ctor != null)
                    {
                        try
                        {
                            Logger.DebugFormat("Constructing Window plugin type \"{0}\"", pluginType.AssemblyQualifiedName);
                            var plugin = ctor.Invoke(new object[0]) as IWindowPlugin;
                            Logger.DebugFormat("Initializing Window plugin type \"{0}\"", pluginType.AssemblyQualifiedName);
                            plugin.Initialize(window);
                            // add it to the internal list only if the cast worked
                            if (winImpl != null)
                                winImpl.InitializedPlugins.Add(pluginType);
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(
                                String.Format("Error initializing Window plugin type \"{0}\"", pluginType.AssemblyQualifiedName),
                            e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-runs window plugin setup for every open wrapper, for example after types are added
        /// through `WindowPlugins`. Plugin types a window already holds are skipped.
        /// </summary>
        internal void InitWindowPlugins()
        {
            foreach (IWindow window in _windows)
            {
                InitPluginsForWindow(window);
            }
        }

        /// <summary>
        /// Constructs and initializes each application plugin type that is not yet in
        /// `_initializedAppPlugins`. A type that throws is logged and left unrecorded, so the next
        /// call tries it again. A type that succeeds is never initialized twice.
        /// </summary>
        internal void InitAppPlugins()
        {
            foreach (var pluginType in _appPluginTypes)
            {
                if (!_initializedAppPlugins.Contains(pluginType))
                {
                    var ctor = pluginType.GetConstructor(new Type[0]);
                    if (ctor != null)
                    {
                        try
                        {
                            Logger.DebugFormat("Constructing Application plugin type \"{0}\"", pluginType.AssemblyQualifiedName);
                            var plugin = ctor.Invoke(new object[0]) as IApplicationPlugin;
                            Logger.DebugFormat("Initializing Application plugin type \"{0}\"", pluginType.AssemblyQualifiedName);
                            plugin.Initialize(this);
                            _initializedAppPlugins.Add(pluginType);
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(
                                String.Format("Error initializing Application plugin type \"{0}\"", pluginType.AssemblyQualifiedName),
                            e);
                        }
                    }
                }
            }
        }

        internal IEnumerable<Type> InitializedAppPlugins
        {
            get { return _initializedAppPlugins; }
        }
        #endregion PLUGIN

        private bool CheckAlreadyRunning()
        {
            // check if there's another instance of FiberChekPRO running on this machine
            var assemblyVersion = GetType().Assembly.GetName().Version;
            SingletonAppHelper.Initialize("FiberChekPRO", new Version(assemblyVersion.Major, assemblyVersion.Minor));
            bool alreadyRunning = SingletonAppHelper.AppAlreadyRunning;
            if (alreadyRunning)
            {
                SingletonAppHelper.Dispose();
                return alreadyRunning;
            }

            if (_automationHostedMutex == null)
            {
                _automationHostedMutex = new Mutex(false, FCProAutomationHosted);
            }

            return alreadyRunning;
        }

        /// <summary>
        /// Returns whether a subscriber set `Handled`, and reports through the out parameter
        /// whether any subscriber existed. An exception thrown by a handler is logged and
        /// swallowed. `Handled` is still read afterwards, so a handler that set it before throwing
        /// still counts as handling the exception.
        /// </summary>
        internal bool RaiseUnhandledExceptionEvent(Exception exception, out bool eventHasSubscribers)
        {
            var eventArgs = new ExceptionEventArgs(exception);
            eventHasSubscribers = false;
            try
            {
                if (UnhandledException != null)
                {
                    eventHasSubscribers = true;
                    UnhandledException(this, eventArgs);
                }
            }
            catch (Exception e)
            {
                Logger.Error(
                    String.Format("Caught exception of type {0} while raising UnhandledException event.", e.GetType().Name),
                e);
            }
            return eventArgs.Handled;
        }

        #region IApplication Members
        /// <summary>
        /// The first shell window seen by the new-window handler, or the app's first shell window
        /// on the synchronous legacy start path.
        /// </summary>
        UI.ShellWindow _mainShellWindow;

        /// <summary>
        /// Created only by the asynchronous branch of `StartLegacyCOM`, and set once a window has a
        /// native handle.
        /// </summary>
        EventWaitHandle _firstWindowEvent;
        /// <summary>
        /// Created by `StartSync` before the app starts up, so the handlers can set it while the
        /// first window is being created.
        /// </summary>
        PseudoWaitHandle _pseudoWaitHandle;
        int _hwnd;
        /// <summary>
        /// The main window's native handle as an `int`. It stays zero until a window has a handle.
        /// </summary>
        public int MainWinHwnd
        {
            get
            {
                return _hwnd;
            }
        }
        public ShellWindow MainShellWindow
        {
            get
            {
                return _mainShellWindow;
            }
        }
        public Microsoft.Practices.Unity.IUnityContainer MainWindowContainer { get; private set; }
        /// <summary>
        /// With `IsCOMHosted` set to "true" and another instance running, throws the legacy
        /// exception type with a numeric error code. The synchronous branch starts the app on the
        /// calling thread, takes its first shell window, and if that window has no native handle
        /// yet, blocks until `SourceInitialized` supplies one. The asynchronous branch starts a UI
        /// thread and blocks until the first window has a handle, not only until the dispatcher
        /// exists.
        /// </summary>
        public void StartLegacyCOM(bool useCurrentThread)
        {
            // if the application has already been started, return
            if (_running)
                return;

            if (Environment.GetEnvironmentVariable("IsCOMHosted") == "true" && CheckAlreadyRunning())
            {
                throw new Legacy.CustomManagedException("Cannot start FiberChekPRO because it is already running in another process on this machine.", -2147423204);
            }

            if (useCurrentThread)
            {
                // `StartSync` runs its own `CheckAlreadyRunning`, so on this branch the check also
                // applies when the process is not COM hosted.
                StartSync();

                if (_uiApp.ShellWindows.Count > 0)
                {
                    _mainShellWindow = _uiApp.ShellWindows[0];
                    _hwnd = _mainShellWindow.GetHandle().ToInt32();
                }

                if (_hwnd == 0)
                {
                    if (_mainShellWindow != null)
                    {
                        _mainShellWindow.SourceInitialized += win_SourceInitialized;
                    }
                    _pseudoWaitHandle.WaitOne();
                    return;
                }
            }
            else
            {
                // The thread started by `StartAsync` executes `Run`. Since `_running` is still
                // false at this point, `Run` goes on to build the app on that thread.
                _firstWindowEvent = new ManualResetEvent(false);
                StartAsync();
                _firstWindowEvent.WaitOne();
            }
        }
        /// <summary>
        /// `_running` is set first, so a `Start` call made during startup returns at once. The app
        /// is built on the calling thread, and the handler is subscribed before `StartupApp` so the
        /// first window goes through `uiApp_NewShellWindow`. This method returns after startup
        /// without entering a dispatcher loop of its own.
        /// </summary>
        void StartSync()
        {
            _running = true;

            // check to see if there's another instance of FiberChekPRO running on this machine
            if (CheckAlreadyRunning())
            {
                throw new InvalidOperationException("Cannot start FiberChekPRO because it is already running in another process on this machine.");
            }

            ExeMain.Logger.Log("ApplicationImpl.StartSync()");
            // The existing comment requires visual styles before `App` is constructed, which is
            // why this call precedes `new UI.App()` here and in `Run`.
            System.Windows.Forms.Application.EnableVisualStyles(); // must come before App is instantiated
            _uiApp = new UI.App();
            _uiApp.InitializeComponent();

            _uiApp.NewShellWindow += uiApp_NewShellWindow;

            _dispatcher = _uiApp.Dispatcher;

            _pseudoWaitHandle = new PseudoWaitHandle();
            // start the app explicitly so we're sure it'll finish before we return
            _uiApp.StartupApp();
        }

        /// <summary>
        /// WPF UI objects need an STA thread, so the thread's apartment state is set before
        /// `Start`. The new thread runs `Run`, which creates the app and its dispatcher on that
        /// thread. The singleton check happens here and again inside `Run`.
        /// </summary>
        void StartAsync()
        {
            // check to see if there's another instance of FiberChekPRO running on this machine
            if (CheckAlreadyRunning())
            {
                throw new InvalidOperationException("Cannot start FiberChekPRO because it is already running in another process on this machine.");
            }

            ExeMain.Logger.Log("ApplicationImpl.StartAsync()");
            _separateUIThread = new Thread(Run);
            _separateUIThread.SetApartmentState(ApartmentState.STA);
            _separateUIThread.Start();
        }
        /// <summary>
        /// Fires when a window that had no handle gets its native handle. It stores the handle and
        /// releases whichever start wait handle exists.
        /// </summary>
        void win_SourceInitialized(object sender, EventArgs e)
        {
            _hwnd = ((Window)sender).GetHandle().ToInt32();
            if (_firstWindowEvent != null)
                _firstWindowEvent.Set();
            if (_pseudoWaitHandle != null)
                _pseudoWaitHandle.Set();
        }
        /// <summary>
        /// Builds the app on the current thread and blocks inside `_uiApp.Run()` until the app
        /// shuts down. It is reached either directly or on the thread created by `StartAsync`. A
        /// direct call records `LocalRun` as the start mode, while the asynchronous path keeps
        /// `API_AsyncStart`.
        /// </summary>
        public void Run()
        {
            // if the application has already been started, return
            if (this._running)
                return;

            // check to see if there's another instance of FiberChekPRO running on this machine
            if (CheckAlreadyRunning())
            {
                throw new InvalidOperationException("Cannot start FiberChekPRO because it is already running in another process on this machine.");
            }

            this._running = true;

            // unless we got here through an asynchronous Start, record that Run was called directly
            if (AutomationSession.StartMode != AutomationStartMode.API_AsyncStart)
            {
                AutomationSession.StartMode = AutomationStartMode.LocalRun;
                AutomationSession.LocalAppType = AutomationUstats.GetLocalAppType();
            }

            System.Windows.Forms.Application.EnableVisualStyles(); // must come before App is instantiated
            this._uiApp = new UI.App();
            this._uiApp.InitializeComponent();

            _uiApp.NewShellWindow += uiApp_NewShellWindow;

            this._dispatcher = _uiApp.Dispatcher;

            // Set only after `_dispatcher` is assigned, so the caller released in `Start` can
            // marshal through `Dispatcher` as soon as it returns.
            if (this._getDispatcherHandle != null)
            {
                this._getDispatcherHandle.Set();
            }

            this._uiApp.Run();
        }

        /// <summary>
        /// Records how the app was started, then either starts it on the calling thread or hands it
        /// to a new UI thread. The asynchronous branch returns once `Run` has created the app and
        /// its dispatcher, which can be before any window exists. `WaitForMainWindow` covers that
        /// wait.
        /// </summary>
        public void Start(bool useCurrentThread)
        {
            // if the application has already been started, return
            if (_running)
                return;

            ExeMain.Logger.Log($"ApplicationImpl.Start({useCurrentThread})");

            AutomationSession.StartMode = useCurrentThread
                ? AutomationStartMode.LocalStart
                : AutomationStartMode.API_AsyncStart;
            AutomationSession.LocalAppType = AutomationUstats.GetLocalAppType();

            if (useCurrentThread)
            {
                StartSync();
                return;
            }

            _getDispatcherHandle = new ManualResetEvent(false);
            StartAsync();

            _getDispatcherHandle.WaitOne();
        }
        /// <summary>
        /// Chooses among three paths. When a separate UI thread exists and this is not that thread,
        /// shutdown is invoked on its dispatcher and the thread is joined, so returning means `Run`
        /// has finished; only this path sets `_isShutdown`. On the dispatcher thread, the method
        /// shuts the app down and waits for its `Exit` event. From any other thread it does the
        /// same through `Dispatcher.Invoke`.
        /// </summary>
        public void Shutdown()
        {
            AutomationUstats.RecordAPICall();
            Logger.Debug("IApplication.Shutdown() called");

            if (_isShutdown)
            {
                return;
            }

            if (_separateUIThread != null
             && _separateUIThread != Thread.CurrentThread)
            {
				Logger.Debug("Dispatching WPF App shutdown...");

                _uiApp.Dispatcher.Invoke(new Action(() =>
                {
                    Logger.Debug("Calling WPF App shutdown...");
					_uiApp.Shutdown();
					Logger.Debug("After WPF App shutdown");
                }));

                Logger.Debug("Calling _separateUIThread.Join()...");
                _separateUIThread.Join();
                Logger.Debug("_separateUIThread.Join() returned");
                _isShutdown = true;
            }
            else if (_uiApp.Dispatcher.CheckAccess())
			{
				Logger.Debug("Calling WPF App shutdown...");
                var exitWait = new PseudoWaitHandle();
                // Subscribing before `Shutdown` ensures the `Exit` event cannot be raised before
                // the wait handle is listening.
                _uiApp.Exit += (o, e) => exitWait.Set();
                _uiApp.Shutdown();
                exitWait.WaitOne();
				Logger.Debug("After WPF App shutdown");
			}
			else
			{
                _uiApp.Dispatcher.Invoke(new Action(() =>
				{
                    Logger.Debug("Calling WPF App shutdown...");
                    var exitWait = new PseudoWaitHandle();
                    _uiApp.Exit += (o, e) => exitWait.Set();
                    _uiApp.Shutdown();
                    exitWait.WaitOne();
					Logger.Debug("After WPF App shutdown");
				}));
			}
		}

        /// <summary>
        /// Marshals to the dispatcher thread when needed. It then looks for the wrapper whose shell
        /// window is the WPF app's `MainWindow`, and returns null when there is no app, no main
        /// window or no matching wrapper.
        /// </summary>
        public IWindow MainWindow
        {
            get
            {
                if (!Dispatcher.CheckAccess())
                {
                    return (IWindow)Dispatcher.Invoke(new Func<IWindow>(
                        delegate { return MainWindow; }
                    ));
                }

                return _uiApp != null && _uiApp.MainWindow != null
                    ? _windows.Cast<WindowImpl>().FirstOrDefault(w => w.ShellWindow == _uiApp.MainWindow)
                    : null;
            }
        }
        /// <summary>
        /// Returns true at once if a main window exists. Otherwise it waits up to the timeout for
        /// `NewWindowOpened`, which fires for any new window, and returns whether the event fired.
        /// `ManualResetEvent.WaitOne` treats -1 as an infinite wait, and 0 makes the call only test
        /// the event.
        /// </summary>
        public bool WaitForMainWindow(int waitTimeoutMS)
        {
            AutomationUstats.RecordAPICall(waitTimeoutMS);
            if (MainWindow != null)
                return true;

            ManualResetEvent wait = new ManualResetEvent(false);
            EventHandler<WindowEventArgs> handler = (o, e) => wait.Set();

            // subscribe to the main window opening
            NewWindowOpened += handler;
            // block until we get the event
            bool result = wait.WaitOne(waitTimeoutMS);
            // unsubscribe when no longer needed
            NewWindowOpened -= handler;
            return result;
        }

        /// <summary>
        /// Returns the same live read-only collection on every call, and records only one API call
        /// no matter how often it is read.
        /// </summary>
        public ReadOnlyObservableCollection<IWindow> Windows
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _readOnlyWindows;
            }
        }
        public IWindow OpenNewWindow()
        {
            AutomationUstats.RecordAPICall();
            return OpenNewWindow( false );
        }

        /// <summary>
        /// A true argument sets `HideWindow`, so the window opens hidden. Off the dispatcher
        /// thread, the call re-invokes itself there. It runs the model's `NewWindow` command and
        /// waits until `uiApp_NewShellWindow` has appended the wrapper, which is why
        /// `_windows.Last()` is the new window.
        /// </summary>
        public IWindow OpenNewWindow( bool showHidden )
        {
            AutomationUstats.RecordAPICall(showHidden);
            if (!Dispatcher.CheckAccess())
                return (IWindow)Dispatcher.Invoke(
                    new Func<bool, IWindow>( OpenNewWindow ) , showHidden );

            PropertyBag setup = new PropertyBag();
            setup.Set( "HideWindow" , showHidden ); // the window will be hidden if isHidden is true.
            _newShellWindowWaitHandle = new PseudoWaitHandle();
            _uiApp.RootContainer.Resolve<IApplicationModel>().NewWindow.ExecuteNow(setup);
            _newShellWindowWaitHandle.WaitOne();
            return _windows.Last();
        }

        /// <summary>
        /// Uses the same mechanism as the `bool` overload, passing the initial bounds, taskbar
        /// visibility and window state through the setup bag.
        /// </summary>
        public IWindow OpenNewWindow(WindowBounds initialBounds, bool showInTaskbar, WindowState initialState)
        {
            AutomationUstats.RecordAPICall(initialBounds, showInTaskbar, initialState);
            if (!Dispatcher.CheckAccess())
                return (IWindow)Dispatcher.Invoke(
                    new Func<WindowBounds, bool, WindowState, IWindow>(OpenNewWindow),
                    initialBounds, showInTaskbar, initialState);
            PropertyBag setup = new PropertyBag();
            setup.Set("InitialBounds", initialBounds);
            setup.Set("ShowInTaskbar", showInTaskbar);
            setup.Set("InitialState", initialState);
            _newShellWindowWaitHandle = new PseudoWaitHandle();
            _uiApp.RootContainer.Resolve<IApplicationModel>().NewWindow.ExecuteNow(setup);
            _newShellWindowWaitHandle.WaitOne();
            return _windows.Last();
        }
        public event EventHandler<WindowEventArgs> NewWindowOpened;
        public event EventHandler<MessageBoxEventArgs> PreviewMessageBoxShown;

        public Version GetFCProVersion()
        {
            AutomationUstats.RecordAPICall();
            Version version = FCProEnvironment.AppVersion;
            // Copies all four version components into a new `Version` instance before returning
            // it.
            return new Version(version.Major, version.Minor, version.Build, version.Revision);
        }

        /// <summary>
        /// Reports the version of the assembly that declares `IApplication`, which can differ from
        /// the application version returned above.
        /// </summary>
        public Version GetAPIVersion()
        {
            AutomationUstats.RecordAPICall();
            return typeof(IApplication).Assembly.GetName().Version;
        }

        public event EventHandler<ExceptionEventArgs> UnhandledException;

        public IImageView NewImageView()
        {
            AutomationUstats.RecordAPICall();
            // Creates a new image view on every call, and the view is not attached to any window.
            return new FCProImageView();
        }

        public event EventHandler Exited;
        internal void RaiseExitedEvent()
        {
            EventHelper.Raise(ref Exited, this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the named property of `serverSideObject` through reflection as an
        /// `IEnumerable&lt;T&gt;` and wraps it in a collection server for remote clients.
        /// </summary>
        public IReadOnlyObservableCollectionServer<T> GetCollectionServer<T>(object serverSideObject, string collectionName)
        {
            return new ReadOnlyObservableCollectionServer<T>(Reflector.GetProperty<IEnumerable<T>>(serverSideObject, collectionName));
        }

        public int ProcessID
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().Id; }
        }

        public string ExePath
        {
            // The location of the assembly that contains this class.
            get { return typeof(ApplicationImpl).Assembly.Location; }
        }

        public void OnClientConnected()
        {
            OnClientConnected(null);
        }

        /// <summary>
        /// Parses the client's app type. A null or unrecognized value leaves `RemoteAppType` as
        /// `Unknown`, and `Enum.TryParse` also accepts numeric strings. After a failed parse, the
        /// "rat" entry carries `remoteType`, which is then `AppType`'s default value. The method
        /// then counts the connection, signals `RemoteConnectEvent` and sends a tracking event.
        /// </summary>
        public void OnClientConnected(string remoteAppType)
        {
            Logger.Debug("Remote automation client connected");
            AppType remoteType;
            if (Enum.TryParse(remoteAppType, out remoteType))
            {
                AutomationSession.RemoteAppType = remoteType;
            }
            else
            {
                AutomationSession.RemoteAppType = AppType.Unknown;
            }
            AutomationSession.RemoteConnectCount++;
            var eventData = new Dictionary<string, string>();
            eventData.Add("action", "Connect");
            eventData.Add("rp", AutomationSession.RemotePort);
            eventData.Add("sm", AutomationSession.StartMode.ToString());
            eventData.Add("cc", AutomationSession.RemoteConnectCount.ToInvariantString());
            eventData.Add("rat", remoteType.ToString());
            AutomationSession.RemoteConnectEvent.Set();
            ActivityMonitor.Instance.TrackEvent("Automation", "Remote Connection", eventData, false);
        }

        /// <summary>
        /// Resets the remote app type to `None` but leaves the connect count unchanged, so "cc"
        /// reports how many connections this process has seen so far.
        /// </summary>
        public void OnClientDisconnected()
        {
            Logger.Debug("Remote automation client disconnected");
            AutomationSession.RemoteAppType = AppType.None;
            var eventData = new Dictionary<string, string>();
            eventData.Add("action", "Disconnect");
            eventData.Add("rp", AutomationSession.RemotePort);
            eventData.Add("sm", AutomationSession.StartMode.ToString());
            eventData.Add("cc", AutomationSession.RemoteConnectCount.ToInvariantString());
            ActivityMonitor.Instance.TrackEvent("Automation", "Remote Connection", eventData, false);
        }

        public event RemoteMessageBoxEventHandler PreviewMessageBoxShownRemote;

        /// <summary>
        /// Expects `args[0]` to be the marker "_APICALL_", then category, method, a throw flag, two
        /// values passed straight through, and then event arguments. For example,
        /// {"_APICALL_","Cat","M","True","a","b","x"} gives category Cat, method M, throw true and
        /// event args {"x"}. An array of exactly six entries gives empty event args. The flag
        /// comparison is case-sensitive, so "true" counts as false. Null, short or unmarked arrays
        /// are ignored.
        /// </summary>
        public void APICall(params string[] args)
        {
            if (args == null)
            {
                return;
            }
            if (args.Length < 6)
            {
                return;
            }
            if (args[0] != "_APICALL_")
            {
                return;
            }
            var throwEx = args[3] == "True";
            var category = args[1];
            var method = args[2];
            var eventArgs = args.Skip(6).ToArray();
            AutomationUstats.DoRecordAPICall(category, method, eventArgs, throwEx, true, args[4], args[5]);
        }

        /// <summary>
        /// A null lease means the remoting infrastructure never expires this object, so clients
        /// keep a working proxy for as long as the app domain lives.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region MessageBoxService implementation

        // The service interfaces (EVTARA.FIT.Applications) and the automation API (this namespace) each have
        // their own MessageBoxResponse and MessageBoxType with the same values.
        Applications.MessageBoxResponse IMessageBoxService.Show(string message, string caption, Applications.MessageBoxResponse possibleResponses, Applications.MessageBoxType messageBoxType)
        {
            // The two enum families are converted by numeric value in both directions.
            return (Applications.MessageBoxResponse)ShowMessageBox(message, caption, (MessageBoxResponse)possibleResponses, (MessageBoxType)messageBoxType);
        }

        Applications.MessageBoxResponse IMessageBoxServiceEx.Show(string message, string caption, string doNotShowAgainText, ref bool doNotShowAgain, Applications.MessageBoxResponse possibleResponses)
        {
            return (Applications.MessageBoxResponse)ShowMessageBox(message, caption, doNotShowAgainText, ref doNotShowAgain, (MessageBoxResponse)possibleResponses);
        }

        /// <summary>
        /// Raises the local preview event and then the remote one. If a handler set `Handled`, the
        /// message and the automation's response are logged and that response is returned without
        /// showing anything. When hosted by legacy automation with only OK possible, the box is
        /// answered without being shown. The multi-test exit warning is cancelled when no window is
        /// both visible and open. Everything else goes to the UI app.
        /// </summary>
        private MessageBoxResponse ShowMessageBox(string message, string caption, MessageBoxResponse possibleResponses, MessageBoxType messageBoxType)
        {
            MessageBoxEventArgs eventArgs = new MessageBoxEventArgs(message, possibleResponses, messageBoxType);
            if (PreviewMessageBoxShown != null)
            {
                PreviewMessageBoxShown(this, eventArgs);
            }
            if (PreviewMessageBoxShownRemote != null)
            {
                EventHelper.Raise(ref PreviewMessageBoxShownRemote, this, new RemoteMessageBoxEventArgs(eventArgs));
            }
            if (eventArgs.Handled)
            {
                UI.App.UserActionsLogger.Info("MessageBox: \"{0}\"", message);
                UI.App.UserActionsLogger.Info("MessageBox response: \"{0}\", handled by automation.", eventArgs.Response);
                return eventArgs.Response;
            }
            if (FCProEnvironment.IsLegacyAutomationHosted && possibleResponses == MessageBoxResponse.OK)
            {
                if (((byte)possibleResponses & 1) > 0)
                {
                    // if this provides OK as a response, return that
                    return MessageBoxResponse.OK;
                }
                else
                {
                    // if it doesn't, return cancel, because everything else
                    // is some version of "yes", and we don't want to select
                    // yes automatically
                    return MessageBoxResponse.Cancel;
                }
            }

            // with no visible open window left, answer the multi-test exit warning with cancel
            if (message == TranslationTables.Lookup("ExitMultiTestWarning"))
            {
                var listWindow = Windows.FirstOrDefault(w => !w.IsHidden && !w.IsClosed);
                if (listWindow == null)
                {
                    return MessageBoxResponse.Cancel;
                }
            }

            // Calls the UI app's own service directly rather than going through the container,
            // where this object is registered, so the call does not loop back into
            // `ShowMessageBox`.
            return (MessageBoxResponse)((IMessageBoxService)_uiApp).Show(message, caption, (Applications.MessageBoxResponse)possibleResponses, (Applications.MessageBoxType)messageBoxType);
        }

        /// <summary>
        /// The preview args always carry `MessageBoxType.Warning`. When automation or the
        /// legacy-hosted OK case answers the box, `doNotShowAgain` is forced to false. Unlike the
        /// other overload, this path has no exit-warning special case.
        /// </summary>
        private MessageBoxResponse ShowMessageBox(string message, string caption, string doNotShowAgainText, ref bool doNotShowAgain, MessageBoxResponse possibleResponses)
        {
            MessageBoxEventArgs eventArgs = new MessageBoxEventArgs(message, possibleResponses, MessageBoxType.Warning);
            if (PreviewMessageBoxShown != null)
            {
                PreviewMessageBoxShown(this, eventArgs);
            }
            if (PreviewMessageBoxShownRemote != null)
            {
                EventHelper.Raise(ref PreviewMessageBoxShownRemote, this, new RemoteMessageBoxEventArgs(eventArgs));
            }
            if (eventArgs.Handled)
            {
                UI.App.UserActionsLogger.Info("MessageBox: \"{0}\"", message);
                UI.App.UserActionsLogger.Info("MessageBox response: \"{0}\", handled by automation.", eventArgs.Response);
                doNotShowAgain = false;
                return eventArgs.Response;
            }
            if (FCProEnvironment.IsLegacyAutomationHosted && possibleResponses == MessageBoxResponse.OK)
            {
                doNotShowAgain = false;
                if (((byte)possibleResponses & 1) > 0)
                {
                    // if this provides OK as a response, return that
                    return MessageBoxResponse.OK;
                }
                else
                {
                    // if it doesn't, return cancel, because everything else
                    // is some version of "yes", and we don't want to select
                    // yes automatically
                    return MessageBoxResponse.Cancel;
                }
            }
            return (MessageBoxResponse)((IMessageBoxServiceEx)_uiApp).Show(message, caption, doNotShowAgainText, ref doNotShowAgain, (Applications.MessageBoxResponse)possibleResponses);
        }

        #endregion MessageBoxService implementation

        #endregion IApplication Members

        /// <summary>
        /// Runs from both constructors. It registers the assemblies of the listed types and the
        /// named caller types with `AutomationUstats`. It then uses reflection to store a delegate
        /// to `RecordAPICall` in `FiberViewControl`'s static non-public `_APICall` field. That
        /// field must exist under that name, because `GetField` returns null otherwise.
        /// </summary>
        private void ConfigureAnalytics()
        {
            // if these assemblies make a call to
            // EVTARA.FIT.Analytics.AutomationUstats.RecordAPICall, they won't be counted,
            // so that we can get accurate stats on how many calls are coming from
            // external code
            foreach (var type in new[]
            {
                typeof(ApplicationImpl),
                typeof(EVTARA.FIT.FiberChek.Application.StrataSync.StrataSyncDevice),
                typeof(EVTARA.FIT.FiberChek.Reporting.ReportingTests),
                typeof(EVTARA.FIT.FiberChek.Automation.Inspection.FiberViewControl),
            })
            {
                AutomationUstats.AddInternalAssembly(type.Assembly);
            }

            // these will be expanded by adding to the list of type names whose assemblies are internal but don't
            // implement FiberChek code
            AutomationUstats.AddKnownCallerTypeName("System.Windows.Threading.ExceptionWrapper");
            AutomationUstats.AddKnownCallerTypeName(typeof(System.RuntimeMethodHandle).FullName);
            // `BindingFlags.Static` with `NonPublic` matches only a private or internal static
            // field, and the null target in `SetValue` is what a static field requires.
            typeof(Inspection.FiberViewControl).GetField("_APICall", System.Reflection.BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new Action<string[]>(AutomationUstats.RecordAPICall));
        }
    }
}
