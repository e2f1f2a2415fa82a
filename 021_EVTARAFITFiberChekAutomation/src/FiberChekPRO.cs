using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using System.Windows.Threading;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using ApplicationWrapper = EVTARA.FIT.FiberChek.Automation.Remoting.ApplicationWrapper;

namespace EVTARA.FIT.FiberChek.Automation
{
    /// <summary>
    /// Provides the ability to launch, connect, or start an instance of FCPro.
    /// </summary>
    public static class FiberChekPRO
    {
        // =====================================================================
        #region Local: RunLocal, StartLocal, StartLocalOnNewThread

        /// <summary>
        /// Determines whether fcproui has already been started across any process
        /// </summary>
        /// <returns>Returns true if fcproui remote server already exists</returns>
        public static bool IsRunningLocally()
        {
            return new FCProAutomationHelper().IsRunningLocally();
        }
        /// <summary>
        /// Starts an FCPro process and host only as long as it remains running.
        /// </summary>
        public static void RunLocal(Action<IWindow> startupCompletedCallback)
        {
            RunLocal(LocateExePathPrivate(), startupCompletedCallback);
        }
        /// <summary>
        /// Starts an FCPro process and host only as long as it remains running.
        /// </summary>
        public static void RunLocal(string exePath, Action<IWindow> startupCompletedCallback)
        {
            // Only one IApplication may exist per process. Every Run, Start and Connect path
            // throws while Application is set, and only a wrapper's Disconnected event sets it
            // back to null.
            if (Application != null)
            {
                throw new InvalidOperationException("Cannot call RunLocal because a local or remote instance of IApplication already exists.");
            }
            var app = new FCProAutomationHelper().CreateApplication(exePath);
            if (startupCompletedCallback != null)
            {
                // once a window is opened, the startup phase is officially done
                app.NewWindowOpened += (o, e) => startupCompletedCallback(e.Window);
            }
            // Assigned before Run so that the startup callback already sees Application.
            Application = app;
            app.Run();
        }
        /// <summary>
        /// Starts an FCPro process and host that persists after the current app exits.
        /// </summary>
        public static IApplication StartLocal(bool hideWindow)
        {
            return StartLocal(LocateExePathPrivate(), hideWindow);
        }
        /// <summary>
        /// Starts an FCPro process and host that persists after the current app exits.
        /// </summary>
        public static IApplication StartLocal(string exePath, bool hideWindow)
        {
            if (Application != null)
            {
                throw new InvalidOperationException("Cannot call StartLocal because a local or remote instance of IApplication already exists.");
            }
            IApplication app = new FCProAutomationHelper().CreateApplication(exePath);
            Application = app;
            // The variable stays set in this process after startup.
            if (hideWindow)
            {
                // we can't change the ShowInTaskbar property after the window has
                // been displayed (nor can we change the ShowActivated property),
                // so look for this setting via an environment variable during the
                // startup of the window.
                Environment.SetEnvironmentVariable("StartHidden", "True");
            }

            // wait until the first window has opened
            PseudoWaitHandleLite wait = null;
            wait = new PseudoWaitHandleLite();
            // Subscribed before Start so that a window opened during Start still releases the
            // wait. WaitOne pumps a dispatcher frame on this thread until then, and returns at
            // once if Set already ran.
            app.NewWindowOpened += (o, e) => wait.Set();
            app.Start(true);
            wait.WaitOne();
            return app;
        }
        
        /// <summary>
        /// Starts an FCPro process and host that persists after the current app exits.
        /// Regardless of the option of hideWindow, FiberChekPRO's activation would be still able to create on Start button is clicked.
        /// </summary>
        public static IApplication StartLocalOnNewThread(bool hideWindow, Action<IWindow> startupCompletedCallback)
        {
            return StartLocalOnNewThread(LocateExePathPrivate(), hideWindow, startupCompletedCallback);
        }
        /// <summary>
        /// Starts an FCPro process and host that persists after the current app exits.
        /// Regardless of the option of hideWindow, FiberChekPRO's activation would be still able to create on Start button is clicked.
        /// </summary>
        public static IApplication StartLocalOnNewThread(string exePath, bool hideWindow, Action<IWindow> startupCompletedCallback)
        {
            if (Application != null)
            {
                throw new InvalidOperationException("Cannot call StartLocal because a local or remote instance of IApplication already exists.");
            }

            IApplication app = new FCProAutomationHelper().CreateApplication(exePath);
            Application = app;

            if (hideWindow)
            {
                // we can't change the ShowInTaskbar property after the window has
                // been displayed (nor can we change the ShowActivated property),
                // so look for this setting via an environment variable during the
                // startup of the window.
                Environment.SetEnvironmentVariable("StartHidden", "True");
            }

            if (startupCompletedCallback != null)
            {
                // once a window is opened, the startup phase is officially done
                app.NewWindowOpened += (o, e) => startupCompletedCallback(e.Window);
            }

            // Start the application
            app.Start(false);

            // Returns without waiting for a window; startup completion is reported only through
            // the callback.
            return app;
        }

        #endregion Local: RunLocal, StartLocal, StartLocalOnNewThread
        // =====================================================================
        #region Remote: ConnectRemote, StartRemote

        /// <summary>
        /// Indicates whether there is already an instance of FCPro.Automation
        /// essentially under remote management because it is running in a separate
        /// process. The parameter specifies the process ID to identify the process.
        /// </summary>
        public static bool IsRunningRemotely(int port)
        {
            EnsureClientChannel();
            try
            {
                // Activator.GetObject only builds a proxy. A missing host shows up as an exception
                // on the IsRunningLocally call, which is reported as false.
                var helper = (FCProAutomationHelper)Activator.GetObject(typeof(FCProAutomationHelper), "ipc://localhost:" + port.ToString() + "/FCProAutomationHelper");
                return (helper != null) ? helper.IsRunningLocally() : false;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Connects to an existing instance of FCProAutomation running
        /// in a separate process.
        /// </summary>
        public static IApplicationClient ConnectRemote(int port)
        {
            ApplicationWrapper wrapper = new ApplicationWrapper((IApplicationServer)ConnectRemoteInternal(port));
            wrapper.Disconnected += app_Disconnected;
            Application = wrapper;
            return wrapper;
        }
        /// <summary>
        /// For internal use only.
        /// Connects to an existing instance of IApplication running
        /// in a separate process without importing the Automation assembly
        /// into the current process.
        /// <param name="port">The process ID of the host process.</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IApplication ConnectRemoteInternal(int port)
        {
            if (Application != null)
            {
                throw new InvalidOperationException("Cannot call ConnectRemote because a local or remote instance of IApplication already exists.");
            }

            EnsureClientChannel();
            var helper = (FCProAutomationHelper) Activator.GetObject(typeof (FCProAutomationHelper), "ipc://localhost:" + port.ToString() + "/FCProAutomationHelper");
            // Application is set to the raw server proxy here. ConnectRemote and StartRemote then
            // replace it with a wrapper that clears it on disconnect.
            Application = helper.GetLocalRunningInstance(); // throws on failure
            return Application;
        }
        /// <summary>
        /// Starts an FCPro process and host that stays alive on a thread protected
        /// by its own dispatcher.
        /// </summary>
        public static IApplicationClient StartRemote(int port)
        {
            return StartRemote(LocateExePathPrivate(), port, false, false, 0);
        }
        /// <summary>
        /// Starts an FCPro process and host that stays alive on a thread protected
        /// by its own dispatcher.
        /// </summary>
        public static IApplicationClient StartRemote(int port, bool hideWindow, bool noSplash, int waitTimeoutMS)
        {
            return StartRemote(LocateExePathPrivate(), port, hideWindow, noSplash, waitTimeoutMS);
        }
        /// <summary>
        /// Starts an FCPro process and host that stays alive on a thread protected
        /// by its own dispatcher.
        /// </summary>
        public static IApplicationClient StartRemote(string exePath, int port, bool hideWindow, bool noSplash, int waitTimeoutMS)
        {
            IApplication app = StartRemoteInternal(exePath, port, hideWindow, noSplash, waitTimeoutMS);
            if (app != null)
            {
                ApplicationWrapper wrapper = new ApplicationWrapper((IApplicationServer)app);
                wrapper.Disconnected += app_Disconnected;
                Application = wrapper;
                return wrapper;
            }
            return null;
        }
        /// <summary>
        /// For internal use only.
        /// Starts an FCPro process and host that stays alive on a thread protected
        /// by its own dispatcher. This method starts the process and waits until
        /// the host reports that the user interface has become active before connecting
        /// to the remote app server without importing the Automation into the current process.
        /// </summary>
        /// <returns>An instance of FCPro.Automation if a remote running app server is detected, otherwise null</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IApplication StartRemoteInternal(string exePath, int port, bool hideWindow, bool noSplash, int waitTimeoutMS)
        {
            if (Application != null)
            {
                throw new InvalidOperationException("Cannot call StartRemote because a local or remote instance of IApplication already exists.");
            }
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            // With port 5000, hideWindow true and noSplash false, this yields
            // "-env:RemoteAutomationPort 5000 -env:StartHidden True -env:NoSplash False".
            startInfo.Arguments = string.Format("-env:RemoteAutomationPort {0} -env:StartHidden {1} -env:NoSplash {2}", port.ToString(), hideWindow, noSplash);
            startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
            // Named manual-reset event shared with the child process; port 5000 gives the name
            // "FCPro5000". It is reset after the wait so a later launch on the same port does not
            // see this run's signal.
            EventWaitHandle readyHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "FCPro" + port.ToString());
            ManualResetEvent exitHandle = new ManualResetEvent(false);

            // FCPro process should raise the named event after displaying its window.
            // we just have to wait until it's had a chance to raise the event, or it exits early
            WaitHandle[] handles = new WaitHandle[2]
                {
                    readyHandle,
                    exitHandle,
                };
            EventHandler exitedHandler = (o, e) => exitHandle.Set();
            Process process = Process.Start(startInfo);
            process.EnableRaisingEvents = true;
            process.Exited += exitedHandler;
            bool ready = true;
            // WaitAny returns 0 when the host signals ready, 1 when it exits first, and
            // WaitHandle.WaitTimeout when time runs out; only 0 counts as ready. A zero or
            // negative timeout waits without limit.
            if (waitTimeoutMS > 0)
            {
                ready = (WaitHandle.WaitAny(handles, waitTimeoutMS) == 0);
            }
            else
            {
                ready = (WaitHandle.WaitAny(handles) == 0);
            }
            process.Exited -= exitedHandler;
            readyHandle.Reset();
            if (ready)
            {
                // Connect to the process's FCProAutomationHelper
                try
                {
                    return ConnectRemoteInternal(port);
                }
                catch (RemotingException)
                {
                    // The retry runs only if the host still answers and Application is still
                    // unset, because ConnectRemoteInternal throws once Application is set. A
                    // second RemotingException propagates.
                    GC.Collect();
                    // there are still times that we have trouble connecting to the FCProAutomationHelper
                    if (IsRunningRemotely(port) && Application == null)
                    {
                        // try once more
                        return ConnectRemoteInternal(port);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Registered only for wrappers, so locally created applications are never cleared from
        /// Application here.
        /// </summary>
        static void app_Disconnected(object sender, EventArgs e)
        {
            Application = null;
        }
        /// <summary>
        /// Gets the currently active instance of the FCPro application, if one exists.
        /// </summary>
        public static IApplication Application { get; private set; }

        #endregion Remote: ConnectRemote, StartRemote
        // =====================================================================

        #region Helpers

        /// <summary>
        /// Attempts to locate the fcproui.exe executable to locate the API assembly.
        /// </summary>
        public static string LocateExePath()
        {
            // 1. Find from current solution source tree (development machines)
            string solDir = GetVSSolutionDir();
            string exePath = null;
            if (solDir != null)
            {
                exePath = Path.Combine(solDir, "FiberChekProUI2", "bin", "Release", "FiberChekPRO.exe");
                if (File.Exists(exePath))
                {
                    return exePath;
                }
            }

            // 2. Find from enclosing folder (scripters and embedders)
            string baseDir = Path.GetDirectoryName(typeof(FiberChekPRO).Assembly.Location);
            exePath = Path.Combine(baseDir, "FiberChekPRO.exe");
            if (File.Exists(exePath))
            {
                return exePath;
            }

            // 3. Find from known install path (nightly QA machines, end user machines)
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string zalronexPath = Path.Combine(programFiles, "Zalronex");
            Version apiVersion = typeof(FiberChekPRO).Assembly.GetName().Version;
            // The two folders under Program Files (x86) are scanned in this order, and the first
            // subfolder that passes IsDirMatch wins.
            if (Directory.Exists(zalronexPath))
            {
                foreach (string dir in Directory.GetDirectories(zalronexPath))
                {
                    if (IsDirMatch(dir, apiVersion))
                    {
                        return Path.Combine(dir, "FiberChekPRO.exe");
                    }
                }
            }
            string evtaraPath = Path.Combine(programFiles, "EVTARA");
            if (Directory.Exists(evtaraPath))
            {
                foreach (string dir in Directory.GetDirectories(evtaraPath))
                {
                    if (IsDirMatch(dir, apiVersion))
                    {
                        return Path.Combine(dir, "FiberChekPRO.exe");
                    }
                }
            }
            return null;
        }
        private static string GetVSSolutionDir()
        {
            // Walks from the current directory up to the drive root; the nearest folder holding
            // the solution file wins.
            for (DirectoryInfo dirInfo = new DirectoryInfo(Environment.CurrentDirectory); dirInfo != null; dirInfo = dirInfo.Parent)
            {
                if (File.Exists(Path.Combine(dirInfo.FullName, "FiberChekPRO.sln")))
                {
                    return dirInfo.FullName;
                }
            }
            return null;
        }
        private static string LocateExePathPrivate()
        {
            string exePath = LocateExePath();
            // Turns a failed search into a FileNotFoundException for the overloads that take no
            // path.
            if (exePath == null)
            {
                throw new FileNotFoundException("Failed to locate the appropriate FiberChekPRO installation path. Use the method overload that takes a String and pass in full path to FiberChekPRO.exe");
            }
            return exePath;
        }
        /// <summary>
        /// Determines whether the specified directory contains a matching version of FCPro's API.
        /// </summary>
        private static bool IsDirMatch(string dir, Version apiVersion)
        {
            if (!File.Exists(Path.Combine(dir, "FiberChekPRO.exe")))
            {
                return false;
            }

            string dllPath = Path.Combine(dir, "EVTARA.FIT.FiberChek.Automation.dll");
            if (!File.Exists(dllPath))
            {
                return false;
            }

            return apiVersion == new Version(FileVersionInfo.GetVersionInfo(dllPath).FileVersion);
        }

        static IChannel _Channel;
        private static void EnsureClientChannel()
        {
            // Created and registered once per process; later calls reuse it.
            if (_Channel == null)
            {
                // set up the channel to receive remote call back calls
                Hashtable properties = new Hashtable();
                properties["name"] = "remotingClient";
                properties["port"] = 0;
                // A random hex pipe name per process, such as "localhost:1A2B3C4D", so that
                // several clients on one machine do not collide.
                properties["portName"] = "localhost:" + Guid.NewGuid().GetHashCode().ToString("X");
                // only the current user's processes may deliver call backs on this channel
                properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
                BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
                // Full lets this channel's server side deserialize delegates and object
                // references, which callbacks from the host need.
                provider.TypeFilterLevel = TypeFilterLevel.Full;
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                _Channel = new IpcChannel(properties, clientProvider, provider);
                // Mono's IpcChannel is not securable: RegisterChannel with ensureSecurity throws there.
                ChannelServices.RegisterChannel(_Channel, Type.GetType("Mono.Runtime") == null);
            }
        }

        #endregion Helpers
    }

    /// <summary>
    /// A SignaledStateHandle that uses a DispatcherFrame rather than
    /// an actual kernel-mode event. This is a simple object intended
    /// for one-thread communication and may exhibit unpredictable
    /// behavior if used across multiple concurrent threads.
    /// </summary>
    class PseudoWaitHandleLite
    {
        readonly object lockObject = new object();
        DispatcherFrame m_frame;
        bool m_signaled;
        public PseudoWaitHandleLite()
        {
            lock (lockObject)
            {
                // The frame captures the creating thread's dispatcher, so WaitOne must run on that
                // thread.
                m_frame = new DispatcherFrame();
            }
        }
        public void Set()
        {
            lock (lockObject)
            {
                m_signaled = true;
                m_frame.Continue = false;
            }
        }
        bool PrivateSet()
        {
            bool wasSignaled = false;
            lock (lockObject)
            {
                wasSignaled = m_signaled;
                m_signaled = true;
                m_frame.Continue = false;
            }
            return wasSignaled;
        }
        public void Reset()
        {
            lock (lockObject)
            {
                // Only a frame already stopped by Set is replaced; calling Reset before Set leaves
                // the handle unchanged.
                if (!m_frame.Continue)
                {
                    m_frame = new DispatcherFrame();
                    m_signaled = false;
                }
            }
        }
        public bool WaitOne()
        {
            if (m_frame.Dispatcher.Thread != Thread.CurrentThread)
            {
                throw new InvalidOperationException("Cannot call WaitOne() on a thread other than the one that created this PseudoWaitHandle.");
            }
            if (!m_signaled)
            {
                // Nested message loop: this thread keeps handling dispatcher work until Set clears
                // Continue.
                Dispatcher.PushFrame(m_frame);
            }
            return m_signaled;
        }
    }
}
