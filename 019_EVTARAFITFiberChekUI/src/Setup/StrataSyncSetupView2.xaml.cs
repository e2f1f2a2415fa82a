/*
 * Code-behind for a StrataSync setup view. It lists the devices that the model's StrataSync
 * manager can sync, leaving out the FiberChekPRO model, and offers sync of one or all devices,
 * login, logout and an account-request web page. Unity calls the injection constructor, which
 * chains to the parameterless one, so the XAML is loaded before the container is stored. The
 * model, the owning shell window and the device list are looked up on Loaded and then kept. After
 * a successful sync, the list is rebuilt and the logged-in user is refreshed on a thread-pool
 * thread; logout also runs there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Practices.Unity;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.UI.StrataSync;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for StrataSyncSetupView2.xaml
    /// </summary>
    public partial class StrataSyncSetupView2 : UserControl
    {
        /// <summary>
        /// Passed as the first argument to the StrataSyncUIHelper calls; it stays null when only
        /// the parameterless constructor runs.
        /// </summary>
        private IUnityContainer _container;
        private IStrataSyncSetup2 _model;
        /// <summary>
        /// Nearest ShellWindow among the visual ancestors, looked up again on each load until one
        /// is found.
        /// </summary>
        private ShellWindow _shellWindow;
        /// <summary>
        /// Deferred Where over the manager's result, filtered again each time it is enumerated; a
        /// non-null value also marks that the list has been loaded once.
        /// </summary>
        private IEnumerable<IStrataSyncDevice> _syncableDevices;

        /// <summary>
        /// With Unity, this method gets called first.
        /// </summary>
        public StrataSyncSetupView2() {
            InitializeComponent();
        }

        /// <summary>
        /// With Unity, this method gets called second.
        /// </summary>
        /// <param name="container"></param>
        [InjectionConstructor]
        public StrataSyncSetupView2(IUnityContainer container)
            : this() {
            _container = container;
        }

        /// <summary>
        /// Each field is set only while it is still null, so later Loaded events keep the first
        /// model and device list. The model lookup must come first because RefreshSyncableDevices
        /// reads _model.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e) {
            if (_model == null) {
                _model = this.DataContext as IStrataSyncSetup2;
            }

            if (_shellWindow == null) {
                _shellWindow = this.VisualAncestors().OfType<ShellWindow>().FirstOrDefault();
            }

            if (_syncableDevices == null) {
                RefreshSyncableDevices();
            }
        }

        private void RefreshSyncableDevices() {
            _syncableDevices = _model.StrataSyncMgr.GetSyncableDevices().Where(d => d.Model != "FiberChekPRO");
            devicesList.ItemsSource = _syncableDevices;
        }

        private void syncDeviceBtn_Click(object sender, RoutedEventArgs e) {
            IStrataSyncDevice device = devicesList.SelectedItem as IStrataSyncDevice;
            if (device != null) {
                // Only a Synchronized result triggers a refresh; any other result leaves the list
                // and the logged-in user as they are.
                SyncResult2 status = StrataSyncUIHelper.SyncDevice(_container, _shellWindow, this, device);
                if (status == SyncResult2.Synchronized) {
                    RefreshSyncableDevices();
                    // RefreshLoggedInUser runs off the UI thread, so the click handler returns
                    // without waiting for it.
                    ThreadPool.QueueUserWorkItem(_ => _model.RefreshLoggedInUser());
                }
            }
        }

        private void syncAllBtn_Click(object sender, RoutedEventArgs e) {
            SyncResult2 status = StrataSyncUIHelper.SyncAll(_container, _shellWindow, this);
            if (status == SyncResult2.Synchronized) {
                RefreshSyncableDevices();
                ThreadPool.QueueUserWorkItem(_ => _model.RefreshLoggedInUser());
            }
        }

        /// <summary>
        /// Converts a date with a time zone into just a date (no time zone) in the local time zone.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void syncDateConverter_ConvertCallback(object sender, ValueConverterCallbackArgs e) {
            // A local time equal to DateTime.MinValue is shown as "--" in place of a date; a value
            // that is not a DateTimeOffset leaves ConvertedValue unset.
            if (e.Value is DateTimeOffset) {
                DateTime localDateTime = ((DateTimeOffset)e.Value).LocalDateTime;
                e.ConvertedValue = (localDateTime == DateTime.MinValue ? "--" : (object)localDateTime);
            }
        }

        /// <summary>
        /// Companion to the converter above that gives an alignment instead: Center for the "--"
        /// case and Left for a real date, using the same MinValue test.
        /// </summary>
        private void syncDateConverter_ConvertCallback2(object sender, ValueConverterCallbackArgs e) {
            if (e.Value is DateTimeOffset) {
                DateTime localDateTime = ((DateTimeOffset)e.Value).LocalDateTime;
                e.ConvertedValue = (localDateTime == DateTime.MinValue ? TextAlignment.Center : TextAlignment.Left);
            }
        }

        private void loginBtn_Click(object sender, RoutedEventArgs e) {
            // Login is attempted only when the helper reports that the server can be reached;
            // otherwise the click has no further effect here.
            bool serverCanBeReached = StrataSyncUIHelper.CheckCanReachServer(_container);
            if (serverCanBeReached) {
                _model.Login();
            }
        }

        private void logoutBtn_Click(object sender, RoutedEventArgs e) {
            // Logout runs on a thread-pool thread, so the UI does not wait for it.
            ThreadPool.QueueUserWorkItem(_ => _model.Logout());
        }

        private void requestAccountBtn_Click(object sender, RoutedEventArgs e) {
            // The UI culture name, such as en-US, becomes the lang query value, and the URL is
            // wrapped in quotes before it is passed to Process.Start.
            string cultureName = MainThread.CurrentUICulture.Name;
            string url = string.Format("http://webservices.example/cmdline?cmd=request-ss-account&lang={0}", cultureName);
            System.Diagnostics.Process.Start("\"" + url + "\"");
        }
    }
}
