using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using EVTARA.FIT.FiberChek.Automation.Firmware;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.OPM;
using System.Reflection;
using System.Runtime.Remoting;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// Derives from MarshalByRefObject, so the remote server can call its event handlers back by
    /// reference.
    /// </summary>
    class ApplicationWrapper : MarshalByRefObject, IApplicationClient, IWrapper<IApplication>
    {
        /// <summary>
        /// Proxy to the server; Dispose sets it to null, which marks the end of the connection.
        /// </summary>
        IApplicationServer _remote;
        #region Remoting client objects
        /// <summary>
        /// Mirrors the server's "Windows" collection; every item is a WindowWrapper made by
        /// NewWinWrapper.
        /// </summary>
        ReadOnlyObservableCollectionClient<IWindow> _windowsClient;
        #endregion
        #region WindowWrapper objects
        /// <summary>
        /// Cached result of MainWindow. It is cleared when a new window opens or any wrapped window
        /// closes, so the next read asks the server again.
        /// </summary>
        WindowWrapper _mainWinWrapper;
        #endregion

        /// <summary>
        /// Local handle on the server's process, used only to learn of its exit.
        /// </summary>
        Process _serverProcess;

        public ApplicationWrapper(IApplicationServer remoteInstance)
        {
            _remote = remoteInstance;
            _remote.NewWindowOpened += new EventHandler<WindowEventArgs>(remote_NewWindowOpened);
            _remote.PreviewMessageBoxShownRemote += new RemoteMessageBoxEventHandler(remote_PreviewMessageBoxShown);
            _remote.Exited += new EventHandler(remote_Exited);

            // NewWinWrapper is the factory the client uses to turn each remote IWindow into a
            // local wrapper. The server side of the collection is requested from the application
            // under the property name "Windows".
            _windowsClient = new ReadOnlyObservableCollectionClient<IWindow>(NewWinWrapper);
            _windowsClient.Server = _remote.GetCollectionServer<IWindow>(_remote, "Windows");

            // Because this is set before the handshake, an exit notification that arrives during
            // the rest of construction already raises Exited and disconnects.
            IsConnected = true;

            var appType = AutomationUtils.GetLocalAppType();
            try
            {
                // The server is told the local app type as a string. If that call fails with a
                // RemotingException, the parameterless overload is used instead, so the connection
                // still completes.
                _remote.OnClientConnected(appType.ToString());
            }
            catch (RemotingException)
            {
                _remote.OnClientConnected();
            }

            // RemoteProcessID is read from the server. The local Process object then gives a
            // second source of exit notice next to the remote Exited event.
            _serverProcess = Process.GetProcessById(RemoteProcessID);
            if (_serverProcess != null)
            {
                try
                {
                    // If enabling exit events raises Win32Exception, it is ignored, and only the
                    // remote Exited event signals the exit.
                    _serverProcess.EnableRaisingEvents = true;
                    _serverProcess.Exited += new EventHandler(remote_Exited);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }




            // Publishes the server proxy in shared static state, so other code that uses
            // AutomationUtils talks to the same server.
            AutomationUtils.AppServer = _remote;
            AutomationUtils.AddInternalAssembly(typeof(FiberChekPRO).Assembly);

            try
            {
                // Uses reflection to set FiberViewControl's private static field _APICall to a
                // delegate. The delegate ignores its own string array and sends the server's
                // APICall a fixed argument list naming FiberViewControl and Attach, plus the
                // caller family from AutomationUtils.GetCallerFamily. Any failure here, such as
                // the field being absent, is swallowed so construction still succeeds.
                var method = typeof(EVTARA.FIT.FiberChek.Automation.Inspection.FiberViewControl).GetField("_APICall", BindingFlags.NonPublic | BindingFlags.Static);
                method.SetValue(null, new Action<string[]>(
                    s =>
                    {
                        var caller = AutomationUtils.GetCallerFamily(3);
                        _remote.APICall(new[] { "_APICALL_", "FiberViewControl", "Attach", "False", caller.ToString(), "Unknown" });
                    }
                ));

            }
            catch
            { }
        }

        /// <summary>
        /// Factory given to the collection client: each remote window gets a WindowWrapper owned by
        /// this application, with a Closed handler that disposes it.
        /// </summary>
        IWindow NewWinWrapper(IWindow remote)
        {
            var ww = new WindowWrapper(this, remote);
            ww.Closed += new EventHandler(winWrapper_Closed);
            return ww;
        }

        /// <summary>
        /// Clears the main-window cache whichever window closed, then disposes the closed wrapper
        /// if it is IDisposable.
        /// </summary>
        void winWrapper_Closed(object sender, EventArgs e)
        {
            _mainWinWrapper = null;
            var disposable = sender as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        #region IApplication Members

        /// <summary>
        /// Acts only while _remote is set, so later calls do nothing. Unsubscribing, disposing the
        /// window client and notifying the server may fail over remoting; those failures are
        /// ignored. The local state is still reset and Disconnected is still raised.
        /// </summary>
        public void Dispose()
        {
            if (_remote != null)
            {
                try
                {
                    // Removal works with new delegate instances because delegates for the same
                    // method and target compare equal.
                    _remote.NewWindowOpened -= new EventHandler<WindowEventArgs>(remote_NewWindowOpened);
                    _remote.PreviewMessageBoxShownRemote -= new RemoteMessageBoxEventHandler(remote_PreviewMessageBoxShown);
                    _remote.Exited -= new EventHandler(remote_Exited);

                    _windowsClient.Dispose();
                    _remote.OnClientDisconnected();
                }
                catch { }
                _remote = null;
                IsConnected = false;
                if (Disconnected != null)
                {
                    Disconnected.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Re-raises the event with the local wrapper for the window. GetWinWrapper returns null if
        /// the collection client holds no wrapper for it.
        /// </summary>
        public void remote_NewWindowOpened(object sender, WindowEventArgs e)
        {
            _mainWinWrapper = null;// to trigger regeneration of MainWindow object.
            var window = e.Window;
            if (NewWindowOpened != null)
            {
                NewWindowOpened.Invoke(this, new WindowEventArgs(GetWinWrapper(window)));
            }
        }

        /// <summary>
        /// Passes the message to local handlers in a MessageBoxEventArgs whose Response starts as
        /// Yes. It then copies Handled and Response back into the remote arguments so the server
        /// sees the handlers' choice. With no handlers, the remote arguments are left as they came.
        /// </summary>
        public void remote_PreviewMessageBoxShown(object sender, RemoteMessageBoxEventArgs e)
        {
            if (PreviewMessageBoxShown != null)
            {
                var args = new MessageBoxEventArgs(e.Message, e.PossibleResponses, e.MessageBoxType);
                PreviewMessageBoxShown.Invoke(this, args);
                e.Handled = args.Handled;
                e.Response = args.Response;
            }
        }

        /// <summary>
        /// Raised by both the remote event and the local process exit; only a call made while
        /// still connected raises Exited and disconnects.
        /// </summary>
        public void remote_Exited(object sender, EventArgs e)
        {
            if (!IsConnected)
                return;
            if (Exited != null)
            {
                Exited.Invoke(this, EventArgs.Empty);
            }
            // Runs after the Exited handlers, so they still see IsConnected true. Dispose then
            // clears it, which makes the other of the two exit notifications return early.
            Disconnect();
        }

        /// <summary>
        /// Finds the local wrapper whose RemoteInstance is the given remote window by reference
        /// comparison, or null if none matches. The Cast is valid because NewWinWrapper makes every
        /// item a WindowWrapper.
        /// </summary>
        WindowWrapper GetWinWrapper(IWindow remote)
        {
            return _windowsClient.Target.Cast<WindowWrapper>()
                .FirstOrDefault(ww => ww.RemoteInstance == remote);
        }

        public void Run()
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        public void Start(bool useCurrentThread)
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        /// <summary>
        /// The call is reported through AutomationUtils.APICall before the server is told to shut
        /// down.
        /// </summary>
        public void Shutdown()
        {
            AutomationUtils.APICall();
            _remote.Shutdown();
        }

        /// <summary>
        /// Resolved lazily from the server's main window and cached. A null result, when the
        /// collection client has no matching wrapper, is not cached and is looked up again on the
        /// next read.
        /// </summary>
        public IWindow MainWindow
        {
            get
            {
                if (_mainWinWrapper == null)
                {
                    _mainWinWrapper =  GetWinWrapper(_remote.MainWindow);
                }
                return _mainWinWrapper;
            }
        }

        public bool WaitForMainWindow(int waitTimeoutMS)
        {
            AutomationUtils.APICall(waitTimeoutMS);
            return _remote.WaitForMainWindow(waitTimeoutMS);
        }

        /// <summary>
        /// Returns the collection client's target, the same list of wrappers that GetWinWrapper
        /// searches.
        /// </summary>
        public ReadOnlyObservableCollection<IWindow> Windows
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _windowsClient.Target;
            }
        }
        
        /// <summary>
        /// Each OpenNewWindow overload calls the server through the IApplication interface and maps
        /// the returned remote window to its local wrapper, or to null if the collection client
        /// holds none for it.
        /// </summary>
        public IWindow OpenNewWindow()
        {
            AutomationUtils.APICall();
            return GetWinWrapper(((IApplication)_remote).OpenNewWindow());
        }

        public IWindow OpenNewWindow(bool hideWindow)
        {
            AutomationUtils.APICall(hideWindow);
            return GetWinWrapper(((IApplication)_remote).OpenNewWindow(hideWindow));
        }

        public IWindow OpenNewWindow(WindowBounds initialBounds, bool showInTaskbar, WindowState initialState)
        {
            AutomationUtils.APICall(initialBounds, showInTaskbar, initialState);
            return GetWinWrapper(((IApplication)_remote).OpenNewWindow(initialBounds, showInTaskbar, initialState));
        }

        #region Events

        public event EventHandler<WindowEventArgs> NewWindowOpened;

        public event EventHandler<MessageBoxEventArgs> PreviewMessageBoxShown;

        #endregion

        public Version GetFCProVersion()
        {
            AutomationUtils.APICall();
            return _remote.GetFCProVersion();
        }

        public Version GetAPIVersion()
        {
            AutomationUtils.APICall();
            return _remote.GetAPIVersion();
        }

        /// <summary>
        /// Subscribing to or unsubscribing from this event always throws, so remote clients cannot
        /// observe server exceptions through it.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> UnhandledException
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public IImageView NewImageView()
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        #endregion

        /// <summary>
        /// Raised from remote_Exited, before Disconnect runs.
        /// </summary>
        public event EventHandler Exited;

        #region IWrapper<IApplication> Members

        public IApplication RemoteInstance
        {
            get { return _remote; }
        }

        #endregion

        #region IApplicationClient Members

        /// <summary>
        /// True from construction until Dispose. Nothing sets it back to true, so a disconnected
        /// wrapper cannot reconnect.
        /// </summary>
        public bool IsConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// Dispose already ignores a second call; this check skips it once the wrapper is
        /// disconnected.
        /// </summary>
        public void Disconnect()
        {
            if (IsConnected)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Raised by Dispose after the local state has been reset, whether or not the server could
        /// be notified.
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Each read goes to the server through _remote, which Dispose clears.
        /// </summary>
        public int RemoteProcessID
        {
            get { return _remote.ProcessID; }
        }

        public string RemoteExePath
        {
            get { return _remote.ExePath; }
        }

        /// <summary>
        /// Same proxy as RemoteInstance, typed as IApplication.
        /// </summary>
        public IApplication RemoteServer
        {
            get { return _remote; }
        }

        #endregion

    }

    //----------------------------------------------------------------------

    class CalibrationWrapper : Wrapper<ICalibration>, ICalibration
    {
        public CalibrationWrapper(ICalibration remote)
            : base(remote)
        {
        }

        #region ICalibration Members

        public string Name
        {
            get { return _remote.Name; }
        }
        #endregion
    }

    //----------------------------------------------------------------------

    class FCProConfigWrapper : Wrapper<IFCProConfiguration>, IFCProConfiguration
    {
        // The following private members cache the "wrapped" facets of IFCProConfiguration
        ReportOptionsWrapper _reportOptionsWrapper;
        LanguageOptionsWrapper _langOptionsWrapper;
        UserInfoWrapper _userInfoWrapper;

        /// <summary>
        /// Facet wrappers are created on first read and cached, so repeated reads return the same
        /// wrapper and Dispose can release each one it made.
        /// </summary>
        public FCProConfigWrapper(IFCProConfiguration remote) : base(remote) { }

        /// <summary>
        /// Only facets that were read have wrappers to dispose. A RemotingException from them is
        /// swallowed so base.Dispose still runs.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (_reportOptionsWrapper != null) _reportOptionsWrapper.Dispose();
                if (_langOptionsWrapper != null) _langOptionsWrapper.Dispose();
                if (_userInfoWrapper != null) _userInfoWrapper.Dispose();
            }
            catch (RemotingException)
            {
            }
            base.Dispose();
        }

        public ILanguageOptions LanguageOptions
        {
            get
            {
                if (_langOptionsWrapper == null)
                    _langOptionsWrapper = new LanguageOptionsWrapper(_remote.LanguageOptions);
                return _langOptionsWrapper;
            }
        }

        /// <summary>
        /// Microscope options, OPM options and GetProfiles always throw NotSupportedException here.
        /// </summary>
        public IMicroscopeOptions MicroscopeOptions
        {
            get { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public IReportOptions ReportOptions
        {
            get
            {
                if (_reportOptionsWrapper == null)
                    _reportOptionsWrapper = new ReportOptionsWrapper(_remote.ReportOptions);
                    return _reportOptionsWrapper;
            }
        }

        public IOPMOptions OPMOptions
        {
            get { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        #region IFCProConfiguration Members

        public IImmutableArray<IConfigurableProfile> GetProfiles(IMicroscope microscope)
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        public IUserInfo UserInfo
        {
            get
            {
                if (_userInfoWrapper == null)
                    _userInfoWrapper = new UserInfoWrapper(_remote.UserInfo);
                return _userInfoWrapper;
            }
        }

        #endregion
    }

    //----------------------------------------------------------------------

    class OPMDeviceWrapper : Wrapper<IOPMDevice>, IOPMDevice
    {
        /// <summary>
        /// Device identity properties are read from the server on each access; the configuration
        /// methods always throw NotSupportedException.
        /// </summary>
        public OPMDeviceWrapper(IOPMDevice remote) : base (remote) { }

        #region IOPMDevice Members

        public OPMDeviceType DeviceType
        {
            get { return _remote.DeviceType; }
        }

        public IOPMDeviceConfiguration GetConfig()
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        public void CommitConfig(IOPMDeviceConfiguration config)
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        #endregion

        #region IJDSUDeviceInfo Members

        public string DisplayName
        {
            get { return _remote.DisplayName; }
        }

        public string FixedName
        {
            get { return _remote.FixedName; }
        }

        public string SerialNumber
        {
            get { return _remote.SerialNumber; }
        }

        public EVTARADeviceClass DeviceClass
        {
            get { return _remote.DeviceClass; }
        }

        public Version FirmwareVersion
        {
            get { return _remote.FirmwareVersion; }
        }

        #endregion
    }

    //----------------------------------------------------------------------

    class SysetmResetterWrapper : Wrapper<ISystemResetter>, ISystemResetter
    {
        public SysetmResetterWrapper(ISystemResetter remote)
            : base(remote)
        {
        }

        public void Start()
        {
            AutomationUtils.APICall();
            _remote.Start();
        }

        public bool Close()
        {
            AutomationUtils.APICall();
            return _remote.Close();
        }

        #region IProcessResult Members

        /// <summary>
        /// Subscribing to ProgressUpdated or Completed throws. A remote client therefore follows
        /// the reset by reading Progress, calling WaitForCompletion and reading Result.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressUpdated
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public event EventHandler<CompletedEventArgs> Completed
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public bool WaitForCompletion(int timeoutMS)
        {
            AutomationUtils.APICall(timeoutMS);
            return _remote.WaitForCompletion(timeoutMS);
        }

        public double Progress
        {
            get { return _remote.Progress; }
        }

        public CompletedEventArgs Result
        {
            get { return _remote.Result; }
        }

        #endregion
    }

    //----------------------------------------------------------------------

    class FirmwareUpdaterWrapper : Wrapper<IFirmwareUpdater>, IFirmwareUpdater
    {
        /// <summary>
        /// Same forwarding pattern as SysetmResetterWrapper: Start, Close and WaitForCompletion
        /// call AutomationUtils.APICall first, and the progress events throw on subscribe.
        /// </summary>
        public FirmwareUpdaterWrapper(IFirmwareUpdater remote) : base(remote) { }

        public void Start()
        {
            AutomationUtils.APICall();
            _remote.Start();
        }

        public bool Close()
        {
            AutomationUtils.APICall();
            return _remote.Close();
        }

        #region IProcessResult Members

        public event EventHandler<ProgressEventArgs> ProgressUpdated
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public event EventHandler<CompletedEventArgs> Completed
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public bool WaitForCompletion(int timeoutMS)
        {
            AutomationUtils.APICall(timeoutMS);
            return _remote.WaitForCompletion(timeoutMS);
        }

        public double Progress
        {
            get { return _remote.Progress; }
        }

        public CompletedEventArgs Result
        {
            get { return _remote.Result; }
        }

        #endregion
    }

    //----------------------------------------------------------------------

    class FirmwareUpdateServiceWrapper : Wrapper<IFirmwareUpdateService>, IFirmwareUpdateService
    {
        /// <summary>
        /// Forwards firmware queries for a microscope to the server and wraps any updater or
        /// resetter the server returns, so callers get local wrappers with the same interfaces.
        /// </summary>
        public FirmwareUpdateServiceWrapper(IFirmwareUpdateService remote) : base(remote) { }

        /// <summary>
        /// A local MicroscopeWrapper is replaced by the remote microscope it wraps before the
        /// server sees it; any other value, null included, passes through unchanged.
        /// </summary>
        static IMicroscope Unwrap(IMicroscope mic)
        {
            var scopeWrapper = mic as MicroscopeWrapper;
            if (scopeWrapper != null)
                mic = scopeWrapper.RemoteInstance;
            return mic;
        }

        #region IFirmwareUpdateService Members

        public Version GetAvailableUpdateVersion(IMicroscope mic)
        {
            try
            {
                // Failures while reporting the call, such as reading DisplayName, are swallowed so
                // the forwarded call below always runs.
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null);
            }
            catch { }
            return _remote.GetAvailableUpdateVersion(Unwrap(mic));
        }

        public bool CanUpdateFirmware(IMicroscope mic)
        {
            try
            {
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null);
            }
            catch { }
            return _remote.CanUpdateFirmware(Unwrap(mic));
        }

        public IFirmwareUpdater OpenUpdater(IMicroscope mic)
        {
            try
            {
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null);
            }
            catch { }
            return new FirmwareUpdaterWrapper(_remote.OpenUpdater(Unwrap(mic)));
        }

        public Version GetSystemResetVersion(IMicroscope mic)
        {
            try
            {
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null);
            }
            catch { }
            return _remote.GetSystemResetVersion(Unwrap(mic));
        }

        public bool CanSystemReset(IMicroscope mic)
        {
            try
            {
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null);
            }
            catch { }
            return _remote.CanSystemReset(Unwrap(mic));
        }

        public ISystemResetter OpenSystemResetter(IMicroscope mic)
        {
            try
            {
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null);
            }
            catch { }
            return new SysetmResetterWrapper(_remote.OpenSystemResetter(Unwrap(mic)));
        }

        public Version GetAvailableUpdateVersion(IMicroscope mic, string packageFilePath)
        {
            try
            {
                // The path itself is not passed to APICall. It is replaced by its string hash as
                // eight hex digits (a hash of 255 gives "000000ff", -1 gives "ffffffff"), or by
                // "0" when the path is null. The server still receives the full path.
                string hash = "0";
                if (packageFilePath != null)
                {
                    hash = packageFilePath.GetHashCode().ToString("x8");
                }
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null, hash);
            }
            catch { }
            return _remote.GetAvailableUpdateVersion(Unwrap(mic), packageFilePath);
        }

        public bool CanUpdateFirmware(IMicroscope mic, string packageFilePath)
        {
            try
            {
                string hash = "0";
                if (packageFilePath != null)
                {
                    hash = packageFilePath.GetHashCode().ToString("x8");
                }
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null, hash);
            }
            catch { }
            return _remote.CanUpdateFirmware(Unwrap(mic), packageFilePath);
        }

        public IFirmwareUpdater OpenUpdater(IMicroscope mic, string packageFilePath)
        {
            try
            {
                string hash = "0";
                if (packageFilePath != null)
                {
                    hash = packageFilePath.GetHashCode().ToString("x8");
                }
                AutomationUtils.APICall(mic != null ? mic.DisplayName : null, hash);
            }
            catch { }
            return new FirmwareUpdaterWrapper(_remote.OpenUpdater(Unwrap(mic), packageFilePath));
        }

        #endregion
    }

    //----------------------------------------------------------------------

    class InspectedImageControlsWrapper : Wrapper<IInspectedImageControls>, IInspectedImageControls
    {
        /// <summary>
        /// Subscribes at construction to the server's remote property notifications.
        /// remote_PropertyChanged re-raises each one as a local PropertyChanged with this wrapper
        /// as sender and the same property name.
        /// </summary>
        public InspectedImageControlsWrapper(IInspectedImageControls remote) : base(remote) { 
            ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote += new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
        }

        /// <summary>
        /// _remote is cleared only if unsubscribing succeeds; on a RemotingException it stays set.
        /// base.Dispose runs in both cases.
        /// </summary>
        public override void Dispose()
        {
            if (_remote != null)
            {
                try
                {
                ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote -= new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
                _remote = null;
                }
                catch (RemotingException)
                {
                }
            }
            base.Dispose();
        }

        public void remote_PropertyChanged(object sender, RemotePropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
            }
        }

        #region IInspectedImageControls Members

        /// <summary>
        /// The state reads Magnification, ShowOverlays and ShowScratchView go straight to the
        /// server. The setters call AutomationUtils.APICall with their argument, and the Can and
        /// image-quality reads call APICallOnce first.
        /// </summary>
        public Magnification? Magnification
        {
            get { return _remote.Magnification; }
        }

        public void SetMagnification(Magnification mag)
        {
            AutomationUtils.APICall(mag);
            _remote.SetMagnification(mag);
        }

        public bool CanSetMagnification
        {
            get 
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetMagnification;
            }
        }

        public bool ShowOverlays
        {
            get { return _remote.ShowOverlays; }
        }

        public void SetShowOverlays(bool show)
        {
            AutomationUtils.APICall(show);
            _remote.SetShowOverlays(show);    
        }

        public bool CanSetShowOverlays
        {
            get 
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetShowOverlays;
            }
        }

        public bool ShowScratchView
        {
            get { return _remote.ShowScratchView; }
        }

        public void SetShowScratchView(bool show)
        {
            AutomationUtils.APICall(show);
            _remote.SetShowScratchView(show);
        }

        public bool CanSetShowScratchView
        {
            get 
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetShowScratchView;
            }
        }

        #endregion

        #region IInspectionImageQualityOptions Members

        public bool HasHighMagImage
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.HasHighMagImage;
            }
        }

        public bool HasLowMagImage
        {
            get {
                AutomationUtils.APICallOnce();
                return _remote.HasLowMagImage;
            }
        }

        public bool HasScratchViewImage
        {
            get {
                AutomationUtils.APICallOnce();
                return _remote.HasScratchViewImage;
            }
        }

        public double ImageFocusQuality
        {
            get {
                AutomationUtils.APICallOnce();
                return _remote.ImageFocusQuality;
            }
        }
        #endregion

        /// <summary>
        /// Raised from remote_PropertyChanged while the remote subscription made in the constructor
        /// is in place.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
