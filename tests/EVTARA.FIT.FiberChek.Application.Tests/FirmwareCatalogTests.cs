/*
 * Checks that the firmware catalog manager flags the ORCA family for download only after
 * CheckForUpdates reads a newer package from a local HTTP server. The test writes a package and
 * its JSON metadata into a temp folder and serves that folder with LoopbackServer on a free
 * loopback port. It points the FirmwareServiceBaseUrl setting at that server, then compares
 * NeedsDownload before and after the check.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.Devices.Firmware;
using FCProLoopbackServer;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The firmware catalog check against the loopback stand-in of the firmware service.
    /// </summary>
    public class FirmwareCatalogTests : IDisposable
    {
        /// <summary>
        /// Unique for each test instance; xUnit builds a new instance for each test and calls
        /// Dispose after it, which deletes the whole folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fcfw-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void CheckForUpdatesFindsNewerCloudPackage()
        {
            string served = Path.Combine(_dir, "served");
            string packages = Path.Combine(served, "Firmware");
            Directory.CreateDirectory(packages);
            File.WriteAllBytes(Path.Combine(packages, "ORCA.fwp"), new byte[2048]);
            File.WriteAllText(Path.Combine(packages, "ORCA.fwp.json"), "{\"Family\":\"ORCA\",\"Version\":\"2.1.0\",\"Revision\":5,\"IsFactoryResetPackage\":false}");

            // Binding port 0 makes the system pick a free port, which is read back and then
            // released so the server can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (new LoopbackServer(port, served))
            {
                TestEnvironment.Ensure();
                FCProEnvironment.SetString("FirmwareServiceBaseUrl", "http://127.0.0.1:" + port + "/");

                var mgr = new FirmwareCatalogManager();
                mgr.Initialize();
                var orca = mgr.PackageUpdateInfos.Single(p => p.Family == FirmwareFamily.ORCA);
                // Initialize alone does not flag the package for download.
                Assert.False(orca.NeedsDownload);

                mgr.CheckForUpdates();
                Assert.True(orca.NeedsDownload);
                Assert.False(mgr.PackageUpdateInfos.Single(p => p.Family == FirmwareFamily.FiberChek).NeedsDownload);
            }
        }
    }
}
