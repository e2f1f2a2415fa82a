using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EVTARA.FIT.Zalronex;
using FCProLoopbackServer;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The StrataSync v2 REST client against the loopback stand-in server.
    /// </summary>
    public class StrataSyncV2Tests : IDisposable
    {
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "ssv2-" + Guid.NewGuid().ToString("N"));
        private readonly LoopbackServer _server;

        public StrataSyncV2Tests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new LoopbackServer(port, _dataDir);
            StrataSyncConfig.BaseUrl = "http://127.0.0.1:" + port;
            StrataSyncConfig.CheckConnectionTimeout = 5000;
            StrataSyncAPI.Configure();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dataDir, true);
        }

        [Fact]
        public void LoginAddUpdateAndUploadReachTheServer()
        {
            Assert.True(StrataSyncAPI.ValidateServerConnection(StrataSyncConfig.CheckConnectionTimeout).StatusCode.IsOK());
            string token = StrataSyncAPI.SilentLogin("jane.doe@acme", "secret");
            Assert.True(StrataSyncAPI.ValidateAccessToken(token));
            Assert.Equal("jane.doe", StrataSyncAPI.GetLoggedInUser(token).SingleResult.TechId);

            Assert.Null(StrataSyncAPI.GetAsset(token, "FCP_42").SingleResult);
            var added = StrataSyncAPI.AddAsset(token, new AssetInfo { AssetType = "FiberChek", UniqueId = "FCP_42", Model = "P5000i", SerialNo = "42" }).SingleResult;
            Assert.False(added.InHoldingBin);
            var info = added.ToAssetInfo();
            info.FirmwareVersion = "8.29";
            var updated = StrataSyncAPI.UpdateAsset(token, info, added.Id);
            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            Assert.Equal("8.29", StrataSyncAPI.GetAsset(token, "FCP_42").SingleResult.FirmwareVersion);

            string file = Path.Combine(_dataDir, "TestResults.json");
            File.WriteAllText(file, "{\"OverallResult\":\"pass\"}");
            var meta = new ArtifactMetadata { Name = "TestResults.json", FileUri = "TestResults.json", MimeType = "application/json", Result = "pass", TechId = "jane.doe" };
            Assert.True(StrataSyncAPI.UploadSingleArtifact(token, added.Id, meta, file).StatusCode.IsOK());
            var stored = _server.StrataSync.GetArtifacts("FCP_42");
            Assert.Equal("pass", (string)stored["TestResults.json"]["result"]);
            Assert.True(StrataSyncAPI.UploadSingleArtifact(token, added.Id, meta, file).StatusCode.IsNotOK());
        }

        [Fact]
        public void RefusedLoginsAndLoggedOutTokensAreNotValid()
        {
            Assert.Null(StrataSyncAPI.SilentLogin("jane.doe@acme", ""));
            Assert.False(StrataSyncAPI.ValidateAccessToken(null));
            Assert.False(StrataSyncAPI.ValidateAccessToken("not-a-token"));
            string token = StrataSyncAPI.SilentLogin("jane.doe@acme", "secret");
            Assert.True(StrataSyncAPI.LogoutUser(token).StatusCode.IsOK());
            Assert.False(StrataSyncAPI.ValidateAccessToken(token));
            Assert.Null(StrataSyncAPI.AddAsset(token, new AssetInfo { UniqueId = "FCP_1" }).SingleResult);
        }
    }
}
