using System;
using System.Reflection;

using EVTARA.FIT.FiberChek.Automation;

namespace FCPro.Automation.Helpers
{
    /// <summary>
    ///  Class for establishing a connection between the automation helper API and the FCPro application, and 
    ///  managing the application's lifecycle.
    /// </summary>
    public class ConnectionHelper : HelperBase, IDisposable
    {
        /// <summary>
        /// The handler is registered once per AppDomain, before any instance exists, so a request
        /// for the automation assembly by name can be answered with the copy already loaded here.
        /// </summary>
        static ConnectionHelper()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Any requested name containing this text, whatever its version or key, maps to the
            // loaded automation assembly; every other name returns null so other resolvers still
            // get a chance.
            if (args.Name.Contains("EVTARA.FIT.FiberChek.Automation"))
            {
                return typeof(IWindow).Assembly;
            }
            return null;
        }

        /// <summary>
        ///  Action result code indicating that the application is already connected to a local instance with which
        ///  the caller has expressed a desire to remotely connect.
        /// </summary>
        public const string ALREADY_CONNECTED_LOCAL = "ALREADY_CONNECTED_LOCAL";
        /// <summary>
        ///  Action result code indicating that the application is already connected to a remote instance with which
        ///  the caller has expressed a desire to locally connect.
        /// </summary>
        public const string ALREADY_CONNECTED_REMOTE = "ALREADY_CONNECTED_REMOTE";
        /// <summary>
        ///  Action result code indicating that the requested remote start-up of the application failed.
        /// </summary>
        public const string REMOTE_START_FAILED = "REMOTE_START_FAILED";
        /// <summary>
        ///  Action result code indicating that a connection to the remote instance already running could not be estalished.
        /// </summary>
        public const string REMOTE_CONNECT_FAILED = "REMOTE_CONNECT_FAILED";

        /// <summary>
        /// Holds "NONE", "LOCAL", "REMOTE" or "UNKNOWN"; the connect methods compare against these
        /// exact strings.
        /// </summary>
        protected string _connectionType = "NONE";
        protected IApplication _app;
        protected IWindow _win;


        /// <summary>
        /// Creates an instance of the ConnectionHelper class.
        /// </summary>
        public ConnectionHelper()
        {
        }

        /// <summary>
        /// Gets the type of connection to the application FCPro.
        /// </summary>
        public string ConnectionType
        {
            get
            {
                return _connectionType;
            }
        }


        /// <summary>
        /// Gets whether the application is connected.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return _app != null;
            }
        }

        /// <summary>
        /// Gets the FiberChek application object.
        /// </summary>
        public IApplication Application
        {
            get
            {
                return _app;
            }
        }

        /// <summary>
        /// Gets the main window of the application.
        /// </summary>
        public IWindow Window
        {
            get
            {
                return _win;
            }
        }


        /// <summary>
        ///  Attempts to connect to a local instance of FiberChekPRO application, or if not running, start a new instance.  
        /// </summary>
        /// <param name="hideWindow">Specifies whether or not to a new instance, if started, hide the application's forms upon initialization.</param>
        /// <returns></returns>
        public string ConnectOrStartLocal(bool hideWindow)
        {
            try
            {
                IApplication app = null;
                // Connecting again to the same kind of instance succeeds without change; only a
                // remote link blocks a local connect.
                if (IsConnected)
                {
                    if (ConnectionType == "REMOTE")
                    {
                        return SetLastResultCode(ALREADY_CONNECTED_REMOTE);
                    }
                    return Success();
                }
                // Three cases: nothing running, so start it; running but the static Application
                // not yet set, so attach to it; or reuse the static Application already held.
                if (!EVTARA.FIT.FiberChek.Automation.FiberChekPRO.IsRunningLocally())
                {
                    app = EVTARA.FIT.FiberChek.Automation.FiberChekPRO.StartLocal(hideWindow);
                }
                else if (EVTARA.FIT.FiberChek.Automation.FiberChekPRO.Application == null)
                {
                    app = new EVTARA.FIT.FiberChek.Automation.FCProAutomationHelper().GetLocalRunningInstance();
                }
                else
                {
                    app = EVTARA.FIT.FiberChek.Automation.FiberChekPRO.Application;
                }

                OnConnected(app);

                _connectionType = "LOCAL";

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        ///  Attempts to connect to FiberChekPRO application instance running remotely on a specified 
        ///  port, or if not running, start a new instance.  
        /// </summary>
        /// <param name="port">Port number on which a remote app instance is running.</param>
        /// <returns></returns>
        public string ConnectOrStartRemote(int port)
        {
            return ConnectOrStartRemote(port, false, false, 0);
        }

        /// <summary>
        ///  Attempts to connect to FiberChekPRO application instance running remotely on a specified 
        ///  port, or if not running, start a new instance.  
        /// </summary>
        /// <param name="port">Port number on which a remote app instance is running.</param>
        /// <param name="hideWindow">Specifies whether or not to a new instance, if started, hide the application's forms upon initialization.</param>
        /// <param name="noSplash">Specifies whether or not to a new instance, if started, show the application's boot splash upon initialization.</param>
        /// <param name="waitTimeoutMS">Timeout in milliseconds to wait for the launching app to register itself for remoting.</param>
        /// <returns></returns>
        public string ConnectOrStartRemote(int port, bool hideWindow, bool noSplash, int waitTimeoutMS)
        {
            try
            {
                // Mirrors the local case: an existing local link blocks a remote connect, and an
                // existing remote link makes this call succeed at once.
                if (IsConnected)
                {
                    if (ConnectionType == "LOCAL")
                    {
                        return SetLastResultCode(ALREADY_CONNECTED_LOCAL);
                    }
                    return Success();
                }
                // When the instance is already running and the static Application is set, neither
                // branch runs and that existing object is used.
                if (!EVTARA.FIT.FiberChek.Automation.FiberChekPRO.IsRunningRemotely(port))
                {
                    if (EVTARA.FIT.FiberChek.Automation.FiberChekPRO.StartRemote(port, hideWindow, noSplash, waitTimeoutMS) == null)
                    {
                        return SetLastResultCode(REMOTE_START_FAILED);
                    }
                }
                else if (EVTARA.FIT.FiberChek.Automation.FiberChekPRO.Application == null)
                {
                    if (EVTARA.FIT.FiberChek.Automation.FiberChekPRO.ConnectRemote(port) == null)
                    {
                        return SetLastResultCode(REMOTE_CONNECT_FAILED);
                    }
                }

                // Whichever branch ran, the connected object is read back from the static
                // Application, not from the return value of StartRemote or ConnectRemote.
                OnConnected(EVTARA.FIT.FiberChek.Automation.FiberChekPRO.Application);

                _connectionType = "REMOTE";

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        ///  Disconnects from a running instance of the FiberChekPRO application.
        /// </summary>
        /// <remarks>
        ///  This method does not end the life of the connected application instance, it simply disconnects
        ///  the automation helper API from the target application.
        /// </remarks>
        /// <returns></returns>
        public virtual string Disconnect()
        {
            try
            {
                // Only a remote client has a Disconnected event and a link to close; for a local
                // instance just the helper state is cleared.
                IApplicationClient remoteApp = _app as IApplicationClient;
                if (remoteApp != null)
                {
                    // The handler is removed before Disconnect so that the event raised by closing
                    // the link does not call back into this method.
                    remoteApp.Disconnected -= remoteApp_Disconnected;
                    remoteApp.Disconnect();
                }
                OnDisconnected();

                return Success();
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        ///  Shuts down FiberChekPRO application.
        /// </summary>
        /// <remarks>
        ///  This method closes the connected application instance along with any other
        ///  forms or dialogs that may be open.
        /// </remarks>
        /// <returns></returns>
        public string Shutdown()
        {
            try
            {
                // When not connected this is a no-op that still reports SUCCESS. The helper's own
                // references are not cleared here.
                if (IsConnected)
                {
                    _app.Shutdown();
                }
                return Success();
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }


        /// <summary>
        ///  Called when the ConnectionHelper object is disposed.
        /// </summary>
        public override void Dispose()
        {
            // Throwing is turned off first so that a failure during disposal is recorded as
            // API_ERROR and not raised from Dispose.
            ThrowOnNonSuccessResult = false;

            try
            {
                OnDisconnected();
            }
            catch (Exception e)
            {
                OnApiError(e);
            }
        }


        /// <summary>
        /// Called after the helper has successfully connected to the target application.
        /// </summary>
        /// <param name="app">Application object of the target application.</param>
        protected virtual void OnConnected(IApplication app)
        {
            // Result and error state are reset so that a new connection does not carry over a code
            // from an earlier session.
            LastResultCode = "NONE";
            LastApiError = null;
            LastApiErrorString = NullValue;

            _app = app;

            // Waits up to 5000 ms for the main window; _win may still be null afterwards if none
            // appears in that time.
            _app.WaitForMainWindow(5000);
            _win = app.MainWindow;

            IApplicationClient remoteApp = _app as IApplicationClient;
            if (remoteApp != null)
            {
                // If the remote link drops on its own, the helper disconnects itself so that
                // IsConnected becomes false.
                remoteApp.Disconnected += remoteApp_Disconnected;
            }
        }

        /// <summary>
        ///  Called after the helper has disconnected from the target application.
        /// </summary>
        protected virtual void OnDisconnected()
        {
            IApplicationClient remoteApp = _app as IApplicationClient;
            if (remoteApp != null)
            {
                remoteApp.Disconnected -= remoteApp_Disconnected;
            }
            _app = null;
            _win = null;
            _connectionType = "NONE";
        }

        
        /// <summary>
        /// Raised by the remote client when its link is lost; it runs the same path as an explicit
        /// Disconnect.
        /// </summary>
        protected virtual void remoteApp_Disconnected(object sender, EventArgs e)
        {
            Disconnect();
        }

    }
}
