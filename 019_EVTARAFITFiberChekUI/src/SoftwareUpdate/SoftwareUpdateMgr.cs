/*
 * Checks in the background for newer software and firmware once the first application window is
 * up, and shows the update dialog on the UI thread. The constructor decides once whether software
 * checks are enabled, then starts the check on the thread pool right away or after a delay when
 * the first window appears. The software check asks the update web service, downloads an updater
 * into the temp folder or takes a full installer URL, and queues SoftwareUpdateDialog on the
 * dispatcher. The firmware check runs only when no software dialog was queued. The user's answers
 * in the dialog are written back to the application settings.
 */
using System;
using System.Linq;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI.SoftwareUpdate
{
    using Application;
    using Application.Firmware;
    using Application.Setup;
    using Applications;
    using Applications.Events;
    using Applications.Setup;
    using Automation;
    using Communication;
    using DotNetCommons;
    using FCProAppInfo = EVTARA.FIT.FiberChek.Diagnostics.FCProAppInfo;
    using Graphix;
    using Logging;
    using Microsoft.Practices.Unity;
    using UI.Setup;
    using Firmware;
    using Utils;

    using System.Net;
    using System.ServiceModel;
    using System.IO;
    using System.Threading;
    using EVTARA.FIT.Analytics;
    using EVTARA.FIT.DotNetCommons.WPFUtils;
    using EVTARA.FIT.FiberChek.NEW.Settings;

    class SoftwareUpdateMgr
    {
        private static ILogger Logger;
        private IFCProAppSettings _appSettings;
        private ILoggerFactory _loggerFactory;
        private IMessageBoxService _msgBoxSvc;
        private IUnityContainer _container;

        private int _failedRetryMaxCount = 4;
        private int _failedRetryIntervalMS = 5000;

        /// <summary>
        /// Fixed in the constructor, so changing the auto-check setting later does not affect this
        /// instance.
        /// </summary>
        bool _checkForSWUpdates = false;

        public SoftwareUpdateMgr(IRuntimePropertyScope properties, IEventScope eventScope, IFCProAppSettings appSettings, ILoggerFactory loggerFactory, IMessageBoxService msgBoxSvc, IUnityContainer container)
        {
            if (Logger == null)
            {
                Logger = loggerFactory.CreateLogger(this.GetType());
            }

            _loggerFactory = loggerFactory;
            _appSettings = appSettings;
            _msgBoxSvc = msgBoxSvc;
            _container = container;

            // Software checks are off in the BT edition, when a window plugin from an assembly
            // named UpdateManager is loaded, or when automatic checking is turned off.
            if (!FCProEnvironment.IsBTEdition)
            { 
                var updaterPlug = PluginManager.Instance.WindowPluginTypes.FirstOrDefault(t => t.Assembly.GetName().Name == "UpdateManager");
                if (updaterPlug == null && _appSettings.AutoCheckForSoftwareUpdates)
                {
                    _checkForSWUpdates = true;
                }
            }

            // If the first window is already shown the event has passed, so the check starts at
            // once instead of waiting for it.
            if (properties.Root.GetProperty<bool>("IsFirstWindowShown"))
            {
                ThreadPool.QueueUserWorkItem(o => this.CheckForUpdates());
            }
            else
            {
                (eventScope.Root).GetEvent(Application.EventIDs.Application.FirstWindowShown).AddHandler(this.OnFirstWindowShown);
            }
        }

        /// <summary>
        /// Waits 2 seconds on the dispatcher and then moves the check to the thread pool, so the
        /// web request does not block the UI.
        /// </summary>
        private void OnFirstWindowShown(CATEventArgs args)
        {
            System.Windows.Application.Current.Dispatcher.DelayInvoke(() =>
            {
                ThreadPool.QueueUserWorkItem(o => this.CheckForUpdates());
            }, 2000);
        }

        /// <summary>
        /// Runs on a thread pool thread.
        /// </summary>
        private void CheckForUpdates()
        {
            bool updateManagerShown = false;

            if (_checkForSWUpdates)
            {
                updateManagerShown = CheckForSWUpdates();
            }

            // A queued software dialog suppresses the firmware check, so one check asks the user
            // at most one thing.
            if (!updateManagerShown && _appSettings.AutoCheckForFWDownloads)
            {
                CheckForFWUpdates();
            }
        }

        /// <summary>
        /// Any failure while resolving the firmware manager or checking is swallowed, leaving the
        /// application running without a firmware prompt.
        /// </summary>
        private void CheckForFWUpdates()
        {
            try
            {
                var fwPackageUpdateMgr = _container.Resolve<FirmwarePackageUpdateMgr>();
                var dialogImpl = new UI.Firmware.FirmwarePackageUpdateDialogImpl(this.TryNavigateToFirmwareSetup);    // use implementation in UI namespace
                // The factory returns the same dialog implementation each time it is called, and
                // that implementation is given the navigation callback below.
                fwPackageUpdateMgr.CheckForUpdates(() => dialogImpl);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the firmware page of the software setup, whatever the shell is showing: it selects
        /// the Firmware group when software setup is open, only logs a warning in device setup, and
        /// otherwise opens software setup with a flag asking for the firmware catalog. Exceptions
        /// are swallowed.
        /// </summary>
        private void TryNavigateToFirmwareSetup()
        {
            try
            {
                var shell = App.Instance.ActiveWindow.Model;
                if (shell.IsSetupOpen)
                {
                    if (shell.IsSoftwareSetupOpen)
                    {
                        var swSetupView = App.Instance.ActiveWindow.VisualChildren().OfType<SoftwareSetupView>().FirstOrDefault();
                        if (swSetupView != null)
                        {
                            var swSetup = swSetupView.Model as Application.Setup.SoftwareSetup;
                            if (swSetup != null)
                            {
                                // find the firmware setup group
                                var fwSetupGroup = swSetup.Children.FirstOrDefault(g => g.Name.Key == "Firmware");
                                if (fwSetupGroup != null)
                                {
                                    // navigate
                                    swSetup.SetSelectedChild.Execute(fwSetupGroup);
                                }
                            }
                        }
                    }
                    else
                    {
                        Logger.Warn("Cannot navigate to software setup while in device setup.");
                    }
                }
                else
                {
                    // The flag is set before the command runs, so it is already in place when the
                    // setup opens.
                    shell.Container.Resolve<IRuntimePropertyScope>().SetProperty(true, "NavigateToFirmwareCatalogSetup");
                    shell.SoftwareSetup.Execute();
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Returns true only when a dialog has been queued on the UI thread; a failed request, a
        /// skipped version, a failed download or any exception returns false, which lets the
        /// firmware check run.
        /// </summary>
        private bool CheckForSWUpdates()
        {
            try
            {
                // ServicePointManager is process-wide, so this makes later connections in the
                // application use TLS 1.2 as well.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var client = new EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.SoftwareUpdateServiceClient("RELEASE");      // always check production updates

                var req = new EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.ClientAppInfo();
                req.Name = "FiberChekPRO";
                req.Version = FCProEnvironment.AppVersion.ToString();
                req.EditionCode = FCProEnvironment.EditionCode;
                req.MachineID = FCProAppInfo.MachineID;
                req.IsInternalMachine = FCProAppInfo.IsInternalMachine;
                req.Language = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                req.BuildType = (EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.BuildType)FCProEnvironment.BuildType;

                var machineInfo = new EVTARA.FIT.FiberChek.UI.SoftwareUpdateService.MachineInfo();
                machineInfo.OS = ComputerInfo.OS;
                // The user name is sent only for internal machines.
                if (FCProAppInfo.IsInternalMachine)
                {
                    machineInfo.UserName = System.Environment.UserName;
                }
                machineInfo.AcceptPreReleaseUpdates = FCProAppInfo.AcceptPreReleaseUpdates;

                var resp = client.GetUpdateInfo(req, machineInfo);

                if (resp.ResponseCode == "OK")
                {
                    Version version;
                    Version.TryParse(this._appSettings.SkipNotifySWUpdateVersion, out version);
                    if (version == resp.Version)
                    {
                        return false;
                    }

                    // An updater URL takes priority; the full installer branch is not reached when
                    // an updater URL exists, even if its download fails.
                    if (resp.UpdaterUrl != null)
                    {
                        var dir = Path.Combine(Path.GetTempPath(), "FiberChekPRO", "Updates");
                        Directory.CreateDirectory(dir);
                        var filename = Path.GetFileName(resp.UpdaterUrl.ToString());
                        var path = Path.Combine(dir, filename);

                        // The file keeps the name from the URL and is saved in
                        // FiberChekPRO\Updates under the temp folder, replacing any earlier
                        // download, with a 10 second timeout.
                        var result = DownloadFile(resp.UpdaterUrl, 10000, path);

                        if (result == HttpStatusCode.OK)
                        {
                            // Queued rather than invoked, so this thread returns true right away
                            // and the dialog opens later on the UI thread.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<Version, string, string, string, Uri, string>(this.OnNewUpdate), resp.Version, resp.BuildVersionName, path, resp.CustomDisplayText, resp.ReleaseNotesUrl, resp.ReleaseNotesLabel);
                            return true;
                        }
                    }
                    else if (resp.FullInstallerUrl != null)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<Version, Uri, string, Uri>(this.OnNewFullInstaller), resp.Version, resp.FullInstallerUrl, resp.CustomDisplayText, resp.ReleaseNotesUrl); 
                        return true;
                    }
                }
            }
            catch {}

            return false;
        }


        private void OnNewUpdate(Version newVersion, string newVersionName, string updaterPath, string customDisplayText, Uri releaseNotesUrl, string releaseNotesLabel)
        {
            var dlg = new SoftwareUpdateDialog(new SoftwareUpdateDialog.UpdateInfo { NewVersion = newVersion, NewVersionName = newVersionName, UpdaterPath = updaterPath,  IsFullInstaller = false, CustomDisplayText = customDisplayText, ReleaseNotesUri = releaseNotesUrl, ReleaseNotesLabel = releaseNotesLabel }, _container);
            ShowDialog(dlg, newVersion);
        }
        private void OnNewFullInstaller(Version newVersion, Uri installerUrl, string customDisplayText, Uri releaseNotesUrl)
        {
            var dlg = new SoftwareUpdateDialog(new SoftwareUpdateDialog.UpdateInfo { NewVersion = newVersion, FullInstallerUri = installerUrl, IsFullInstaller = true, CustomDisplayText = customDisplayText, ReleaseNotesUri = releaseNotesUrl }, _container);
            ShowDialog(dlg, newVersion);
        }

        /// <summary>
        /// Runs on the UI thread and blocks until the modal dialog closes, then stores the user's
        /// choices.
        /// </summary>
        private void ShowDialog(SoftwareUpdateDialog dialog, Version newVersion)
        {
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            // Seeds the checkbox from the setting, so an unchanged dialog writes the same value
            // back.
            dialog.AutoCheckForUpdates = _appSettings.AutoCheckForSoftwareUpdates;

            dialog.ShowDialog();

            _appSettings.AutoCheckForSoftwareUpdates = dialog.AutoCheckForUpdates;

            if (dialog.SkipThisVersion)
            {
                // Stored with four components, which is the form parsed and compared at the next
                // check.
                _appSettings.SkipNotifySWUpdateVersion = newVersion.ToString(4);
            }
        }


        /// <summary>
        /// Returns OK on success, the server's HTTP status on a protocol error, and null on
        /// failures with no HTTP response, such as a timeout or name lookup failure, or any other
        /// exception.
        /// </summary>
        private HttpStatusCode? DownloadFile(Uri url, int timeout, string dest)
        {
            HttpStatusCode? statusCode = null;

            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var client = new MyWebClient(timeout))
                {
                    client.DownloadFile(url, dest);
                    statusCode = HttpStatusCode.OK;
                }
            }
            catch (System.Net.WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    statusCode = response.StatusCode;
                }

                string msg = string.Format("Error downloading resource from \"{0}\".", url);

                if (statusCode.HasValue)
                {
                    // For a 404 this appends " 404 NotFound"; without a response it appends the
                    // WebException status, such as " Timeout".
                    msg += string.Format(" {0} {1}", (int)statusCode, statusCode.ToString());
                }
                else
                {
                    msg += string.Format(" {0}", e.Status.ToString());
                }

                Logger.Warn(msg);
            }
            catch(Exception e)
            {
                Logger.Warn(string.Format("Unknown error downloading resource from \"{0}\".", url), e);
            }

            return statusCode;
        }

        /// <summary>
        /// WebClient has no timeout setting of its own, so each request it creates gets the
        /// timeout, in milliseconds, here.
        /// </summary>
        class MyWebClient : WebClient
        {
            private int _timeout;

            public MyWebClient(int timeout)
            {
                _timeout = timeout;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                request.Timeout = _timeout;
                return request;
            }
        }
    }
}
