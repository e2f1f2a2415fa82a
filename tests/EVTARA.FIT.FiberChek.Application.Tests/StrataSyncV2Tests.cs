/*
 * Tests the StrataSync v2 manager end to end against a loopback server on a free port. Each test
 * instance gets its own temp data folder and a Session object. The Session is registered in the
 * shared container as token store, login view and user-info store, and StrataSyncManager2 is then
 * resolved so it picks up those instances. Tests steer the manager by changing Session.Password,
 * and they check what it stored by reading Session.Token and Session.User. Dispose stops the
 * server and deletes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Zalronex;
using FCProLoopbackServer;
using Microsoft.Practices.Unity;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The StrataSync v2 manager, built by the application's container, against the loopback
    /// stand-in server. The sign-in dialog and the Windows token store of 019 are WPF/Windows, so
    /// a session that signs in with a password and keeps the token in memory stands in for them.
    /// </summary>
    public partial class StrataSyncV2Tests : IDisposable
    {
        /// <summary>
        /// A GUID per test instance keeps runs apart. The folder holds both the server's files and
        /// the Archives folder that the reporting settings point at.
        /// </summary>
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "ssv2-" + Guid.NewGuid().ToString("N"));
        private readonly LoopbackServer _server;
        private readonly Session _session = new Session();
        private readonly StrataSyncManager2 _manager;

        /// <summary>
        /// One object plays all three roles, so the password, token and user info that tests adjust
        /// or inspect live in one place.
        /// </summary>
        private class Session : IAccessTokenStore, IStrataSyncLoginView, IUserInfoStore
        {
            public string Password = "secret";
            public string Token;
            public UserInfo User = new UserInfo();

            public string GetAccessToken() { return Token; }
            public void PutAccessToken(string accessToken) { Token = accessToken; }
            /// <summary>
            /// Signs in with whatever Password holds at the time of the call; the empty password
            /// set in SyncNeedsASignInAndAReachableServer makes this sign-in give no token.
            /// </summary>
            public LoginResult DoLogin() { return new LoginResult(StrataSyncAPI.SilentLogin("jane.doe@acme", Password), false); }
            public UserInfo GetUserInfo() { return User; }
            public void PutUserInfo(UserInfo userInfo) { User = userInfo; }
        }

        public StrataSyncV2Tests()
        {
            // Binding port 0 lets the OS choose a free port. The listener is stopped right away so
            // that LoopbackServer can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new LoopbackServer(port, Path.Combine(_dataDir, "server"));
            // This is a static setting, so it applies to every manager in the process, not just
            // this test's.
            StrataSyncConfig.CheckConnectionTimeout = 5000;

            var settings = new FCProAppSettings();
            settings.StrataSync.BaseUrl = "http://127.0.0.1:" + port;
            settings.Reporting.Folder = Path.Combine(_dataDir, "Archives");
            // Later Unity registrations of the same type override earlier ones in the shared
            // container, so the Resolve below sees this test's session and settings; it must
            // therefore come after these calls.
            TestEnvironment.Container.RegisterInstance<IAccessTokenStore>(_session).RegisterInstance<IStrataSyncLoginView>(_session)
                .RegisterInstance<IUserInfoStore>(_session).RegisterInstance(settings.Reporting).RegisterInstance(settings.StrataSync);
            _manager = TestEnvironment.Container.Resolve<StrataSyncManager2>();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dataDir, true);
        }

        private static string AddDevice(string archives, string uniqueId)
        {
            // Builds the device folder archives/uniqueId with an empty StrataSync subfolder and
            // writes the device descriptor into it. Report files placed next to the descriptor are
            // what SyncAll later uploads.
            var device = new StrataSyncDevice { Model = "FC", SerialNo = "42", UniqueID = uniqueId, FirmwareVersion = new Version(8, 29), BaseDirPath = Path.Combine(archives, uniqueId) };
            Directory.CreateDirectory(Path.Combine(device.BaseDirPath, "StrataSync"));
            device.writeToFile();
            return device.BaseDirPath;
        }

        [Fact]
        public void SyncAllUploadsEachDevicesNewReportsOnce()
        {
            string dir = AddDevice(Path.Combine(_dataDir, "Archives"), "FCP_42");
            // Only the CSV with embedded JSON should upload; the .txt file checks that other files
            // in the device folder are skipped.
            File.WriteAllText(Path.Combine(dir, "Port1.csv"), "<JsonData>{\"FileType\":\"OPM\",\"OverallResult\":\"pass\",\"OperatorID\":\"op7\"}</JsonData>\n");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a report");
            // A token is needed first; without one, SyncAll returns NeedsLogin, as the next test
            // shows.
            Assert.NotNull(_manager.PerformLogin().AccessToken);

            var uploaded = new List<string>();
            var stats = new Dictionary<string, string>();
            // Progress events without a file name are dropped, so the list holds only names of
            // uploaded files.
            Assert.Equal(SyncResult2.Success, _manager.SyncAll(e => { if (e.CurrentFileName != null) uploaded.Add(e.CurrentFileName); }, stats));

            Assert.Equal(new[] { "Port1.csv" }, uploaded);
            var artifact = _server.StrataSync.GetArtifacts("FCP_42")["Port1.csv"];
            Assert.Equal("pass", (string)artifact["result"]);
            Assert.Equal("op7", (string)artifact["techId"]);
            // The operator ID comes from the sign-in name: "jane.doe@acme" gives "jane.doe".
            Assert.Equal("jane.doe", _session.User.OperatorID);
            Assert.Equal(SyncResult2.Success.ToString(), stats["result"]);

            // The device's last sync time is saved, so a second run has nothing to send.
            uploaded.Clear();
            Assert.Equal(SyncResult2.Success, _manager.SyncAll(e => { if (e.CurrentFileName != null) uploaded.Add(e.CurrentFileName); }));
            Assert.Empty(uploaded);
        }

        [Fact]
        public void SyncNeedsASignInAndAReachableServer()
        {
            // No sign-in has happened yet, so there is no token and sync stops with NeedsLogin.
            Assert.Equal(SyncResult2.NeedsLogin, _manager.SyncAll(null));

            _session.Password = "";
            Assert.Null(_manager.PerformLogin().AccessToken);
            Assert.True(_manager.GetNeedsLogin());

            _session.Password = "secret";
            Assert.NotNull(_manager.PerformLogin().AccessToken);
            Assert.True(_manager.Logout());
            Assert.Null(_session.Token);

            // After Logout the token is null again, yet the result is Error_NoInternet rather than
            // NeedsLogin. This shows that server reachability is checked before sign-in.
            _server.Dispose();
            Assert.Equal(SyncResult2.Error_NoInternet, _manager.SyncAll(null));
        }
    }
}
