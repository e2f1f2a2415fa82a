/*
 * Presents a remote window to local callers and hands out local wrappers for the modules it
 * contains. The inspection module, OPM module and firmware update service wrappers are each
 * created on first request and reused after that. The two module wrappers receive the
 * IApplicationServer taken from the owning ApplicationWrapper, which OPMModuleWrapper uses to
 * obtain its collection servers. Closed and SelectedTabChanged are re-raised locally with this
 * wrapper as sender. Dispose unhooks those events, clears _remote and disposes the inspection
 * module wrapper, after which IsClosed reports true. GetNewFiberView and GetLegacyInterface throw
 * NotSupportedException.
 */
using System;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.OPM;
using EVTARA.FIT.FiberChek.Automation.Legacy;
using System.Windows;
using EVTARA.FIT.FiberChek.Automation.Firmware;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// A client-side wrapper over a remote IWindow
    /// </summary>
    internal class WindowWrapper : Wrapper<IWindow>, IWindow
    {
        /// <summary>
        /// Owning application wrapper; Application returns it, and its RemoteInstance is cast to
        /// IApplicationServer for the module wrappers.
        /// </summary>
        ApplicationWrapper _localAppWrapper = null;
        /// <summary>
        /// Lazily created by GetInspectionModule; it is the only child wrapper that Dispose
        /// disposes.
        /// </summary>
        InspectionModuleWrapper _inspModuleWrapper = null;
        OPMModuleWrapper _opmModuleWrapper = null;
        /// <summary>
        /// Lazily created by FirmwareUpdateService.
        /// </summary>
        FirmwareUpdateServiceWrapper _firmwareSvcWrapper = null;

        /// <summary>
        /// Both remote events are hooked here and unhooked in Dispose.
        /// </summary>
        public WindowWrapper(ApplicationWrapper appWrapper, IWindow remoteInstance)
            : base(remoteInstance)
        {
            _localAppWrapper = appWrapper;
            _remote.Closed += new EventHandler(remote_Closed);
            _remote.SelectedTabChanged += new EventHandler(remote_SelectedTabChanged);
        }

        /// <summary>
        /// The unhooking and the disposal of the inspection module wrapper are in separate try
        /// blocks, so a RemotingException while unhooking still lets _remote be cleared and the
        /// module wrapper be disposed.
        /// </summary>
        public override void Dispose()
        {
            if (_remote != null)
            {
                try
                {
                    _remote.Closed -= new EventHandler(remote_Closed);
                    _remote.SelectedTabChanged -= new EventHandler(remote_SelectedTabChanged);
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // ignore errors if disposing a remote that has already been disposed or is 
                    // currently disposing. No big deal.
                }
                // Cleared whether or not unhooking succeeded; IsClosed depends on this to report
                // true after Dispose.
                _remote = null;

                try
                {
                    if (_inspModuleWrapper != null)
                        _inspModuleWrapper.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // ignore errors if disposing a remote that has already been disposed or is 
                    // currently disposing. No big deal.
                }

            }
            base.Dispose();
        }


        /// <summary>
        /// Re-raises with this wrapper as sender and the original args.
        /// </summary>
        public void remote_Closed(object sender, EventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }

        public void remote_SelectedTabChanged(object sender, EventArgs e)
        {
            if (SelectedTabChanged != null)
                SelectedTabChanged(this, e);
        }

        #region IWindow Members

        public IInspectionModule GetInspectionModule()
        {
            // Built once per window wrapper; later calls return the same instance without asking
            // the remote. The cast of the application's RemoteInstance throws InvalidCastException
            // if it does not implement IApplicationServer.
            if (_inspModuleWrapper == null)
            {
                _inspModuleWrapper = new InspectionModuleWrapper(
                    _remote.GetInspectionModule(), 
                    (IApplicationServer)_localAppWrapper.RemoteInstance);
            }
            return _inspModuleWrapper;
        }

        public IOPMModule GetOPMModule()
        {
            // Cached in the same way as GetInspectionModule; the OPM wrapper uses the server to
            // build its AvailableOPMs and StoredWavelengths clients.
            if (_opmModuleWrapper == null)
            {
                _opmModuleWrapper = new OPMModuleWrapper(
                    _remote.GetOPMModule(), 
                    (IApplicationServer)_localAppWrapper.RemoteInstance);
            }
            return _opmModuleWrapper;
        }

        public IFCProConfiguration GetConfig()
        {
            AutomationUtils.APICall();
            // Not cached: each call wraps a fresh configuration fetched from the remote.
            return new FCProConfigWrapper(_remote.GetConfig());
        }

        public void CommitConfig(IFCProConfiguration fcproConfig)
        {
            AutomationUtils.APICall();
            // A wrapper from GetConfig is unwrapped so the remote receives its own object, and is
            // then disposed, so it must not be used after committing. Any other implementation is
            // passed to the remote as is.
            FCProConfigWrapper wrapper = fcproConfig as FCProConfigWrapper;
            if (wrapper != null)
            {
                _remote.CommitConfig(wrapper.RemoteInstance);
                wrapper.Dispose();  // we can lose the wrapper now...the configuration has been applied.
            }
            else
            {
                _remote.CommitConfig(fcproConfig);
            }
        }

        public IApplication Application
        {
            get 
            {
                AutomationUtils.APICallOnce();
                // Returns the local wrapper without any remote call.
                return _localAppWrapper;
            }
        }

        public void Close()
        {
            AutomationUtils.APICall();
            _remote.Close();
        }

        public bool IsClosed
        {
            get 
            {
                AutomationUtils.APICall();
                // The null check covers a disposed wrapper: after Dispose this returns true
                // instead of contacting the remote. APICall still runs first.
                if (_remote == null)
                    return true;
                else
                    return _remote.IsClosed;
            }
        }

        public event EventHandler Closed;
        public event EventHandler SelectedTabChanged;

        public System.Windows.FrameworkElement GetNewFiberView()
        {
            AutomationUtils.APICall();
            // Always throws NotSupportedException after APICall; GetNewFiberViewHandle forwards to
            // the remote instead.
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        public IntPtr GetNewFiberViewHandle()
        {
            AutomationUtils.APICall();
            return _remote.GetNewFiberViewHandle();
        }

        /// <summary>
        /// Makes the same remote call as GetNewFiberViewHandle but skips APICall; it serves callers
        /// inside this assembly.
        /// </summary>
        internal IntPtr GetNewFiberViewHandleInternal()
        {
            return _remote.GetNewFiberViewHandle();
        }

        public int Width
        {
            get 
            { 
                return _remote.Width;
            }
            // Geometry setters call APICall with no argument; the getters forward with no
            // AutomationUtils call.
            set 
            {
                AutomationUtils.APICall();
                _remote.Width = value;
            }
        }

        public int Height
        {
            get 
            { 
                return _remote.Height;
            }
            set 
            {
                AutomationUtils.APICall();
                _remote.Height = value;
            }
        }

        public int X
        {
            get 
            { 
                return _remote.X;
            }
            set 
            {
                AutomationUtils.APICall();
                _remote.X = value;
            }
        }

        public int Y
        {
            get 
            { 
                return _remote.Y;
            }
            set 
            {
                AutomationUtils.APICall();
                _remote.Y = value;
            }
        }

        public bool ShowInTaskbar
        {
            get 
            { 
                return _remote.ShowInTaskbar;
            }
            // The boolean and tab setters pass the value to APICall.
            set 
            {
                AutomationUtils.APICall(value);
                _remote.ShowInTaskbar = value;
            }
        }

        public bool IsHidden
        {
            get { return _remote.IsHidden; }
        }

        public void Hide()
        {
            AutomationUtils.APICall();
            _remote.Hide();
        }

        public void Unhide()
        {
            AutomationUtils.APICall();
            _remote.Unhide();
        }

       
        public void Minimize()
        {
            AutomationUtils.APICall();
            _remote.Minimize();
        }

        public void Maximize()
        {
            AutomationUtils.APICall();
            _remote.Maximize();
        }

        public void Restore()
        {
            AutomationUtils.APICall();
            _remote.Restore();
        }

        public string Title
        {
            get 
            { 
                return _remote.Title;
            }
            set 
            {
                AutomationUtils.APICall();
                _remote.Title = value;
            }
        }

        public TabView SelectedTab
        {
            get { return _remote.SelectedTab; }
        }

        public void Activate()
        {
            AutomationUtils.APICall();
            _remote.Activate();
        }

        public IFCProLegacyCOM GetLegacyInterface()
        {
            AutomationUtils.APICall();
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        public bool SetSelectedTab(TabView tabView)
        {
            // The requested tab is passed to APICall, and the remote's boolean is returned
            // unchanged.
            AutomationUtils.APICall(tabView);
            return _remote.SetSelectedTab(tabView);
        }

        public bool IsTabVisible(TabView tabView)
        {
            AutomationUtils.APICall(tabView);
            return _remote.IsTabVisible(tabView);
        }

        public bool LockInspectionTab
        {
            get
            {
                return _remote.LockInspectionTab;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.LockInspectionTab = value;
            }
        }

        public bool AutoSelectImportTab
        {
            get
            {
                return _remote.AutoSelectImportTab;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.AutoSelectImportTab = value;
            }
        }

        public IFirmwareUpdateService FirmwareUpdateService
        {
            get 
            {
                // Wrapped once on first read with no AutomationUtils call; the same wrapper is
                // returned afterwards.
                if (_firmwareSvcWrapper == null)
                    _firmwareSvcWrapper = new FirmwareUpdateServiceWrapper(_remote.FirmwareUpdateService);
                return _firmwareSvcWrapper;
            }
        }

        #endregion
    }
}
