using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EVTARA.FIT.Engineering;
using EVTARA.FIT.Engineering.Automation;
using Xunit;

namespace EVTARA.FIT.Engineering.Tests
{
    /// <summary>
    /// The comm test model as the shell and the remote-control API drive it, against the fake SCF
    /// device (stubs/FakeSCFDevice), which dials in to the model's TCP server on 127.0.0.1.
    /// </summary>
    public class FITCommTestTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the fake device on a thread: it dials 127.0.0.1:port until the model listens
        /// (at most 10 s; then the model's wait for a client is cancelled), then answers until the
        /// connection closes.
        /// </summary>
        private static FakeSCFDevice.FakeSCFDevice StartDevice(int port, FITCommTest model)
        {
            var device = new FakeSCFDevice.FakeSCFDevice();
            var thread = new Thread(() =>
            {
                for (int attempt = 0; attempt < 100; attempt++)
                {
                    try
                    {
                        device.Connect("127.0.0.1", port);
                        device.Run();
                        return;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(100);
                    }
                }
                model.Disconnect();
            });
            thread.IsBackground = true;
            thread.Start();
            return device;
        }

        private static string WriteSettings(int remotePort)
        {
            string path = Path.Combine(Path.GetTempPath(), "CommTestSettings_" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, "{ \"AutoConnect\": false, \"RemoteAutomationPort\": " + remotePort + ", \"DeviceInitCommands\": [ \"ECH init\" ] }");
            return path;
        }

        [Fact]
        public void ConnectsOverTcpReadsIdentificationAndSendsCommands()
        {
            int port = FreePort();
            var model = new FITCommTest(1);
            string settings = WriteSettings(0);
            try
            {
                model.LoadSettings(settings);
                using (var device = StartDevice(port, model))
                {
                    model.Connect("127.0.0.1:" + port);

                    Assert.NotNull(model.Device);
                    Assert.Equal("127.0.0.1:" + port, model.ConnectionString);
                    Assert.Equal("P5000i", model.Device.SendAndReceive("MOD", 2000).Response);
                    Assert.Equal("P5000i", model.Device.Model);
                    model.Device.SendAndReceive("SNO", 2000);
                    model.Device.SendAndReceive("VER", 2000);
                    Assert.Equal("00FA0001", model.Device.SerialNumber);
                    Assert.Equal("2.1.7", model.Device.FirmwareVersion);

                    var reply = model.Device.SendAndReceive("ECH", "hello", 2000);
                    Assert.False(reply.TimedOut);
                    Assert.Equal("hello", reply.Response);
                    // A command the device rejects fails at once, argument or not.
                    var rejected = model.Device.SendAndReceive("FOO", "1", 2000);
                    Assert.False(rejected.TimedOut);
                    Assert.True(rejected.CmdError);
                    // The console's LCD view: a display frame arrives decoded.
                    var lcd = new ManualResetEvent(false);
                    model.Device.NewLCDFrame += (s, e) => { if (e.Image.Width == 64 && e.Image.Height == 48) lcd.Set(); };
                    model.Device.Send("LCD SENDFRAMES");
                    Assert.True(lcd.WaitOne(5000), "no LCD frame");
                    // The init command of the settings went out first.
                    lock (device.Commands)
                        Assert.Equal("ECH init", device.Commands[0]);

                    // The TCP bridge joins the raw device stream to a peer: a command the peer writes
                    // reaches the device, and the device's framed reply reaches the peer.
                    var peer = new TcpListener(IPAddress.Loopback, 0);
                    peer.Start();
                    try
                    {
                        model.StartTCPBridge("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port);
                        for (int i = 0; i < 100 && !peer.Pending(); i++)
                            Thread.Sleep(50);
                        Assert.True(peer.Pending());
                        using (var client = peer.AcceptTcpClient())
                        {
                            // The bridge enables the join just after connecting: the command is
                            // repeated until the reply comes back (at most 10 s).
                            var cmd = System.Text.Encoding.ASCII.GetBytes("\rSNO\r");
                            string relayed = "";
                            for (int i = 0; i < 200 && !relayed.Contains("SNO=00FA0001"); i++)
                            {
                                if (i % 20 == 0)
                                    client.GetStream().Write(cmd, 0, cmd.Length);
                                Thread.Sleep(50);
                                if (client.Available == 0)
                                    continue;
                                var buffer = new byte[client.Available];
                                relayed += System.Text.Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
                            }
                            Assert.Contains("SNO=00FA0001", relayed);
                            model.StopTCPBridge();
                        }
                    }
                    finally
                    {
                        peer.Stop();
                    }

                    model.Disconnect();
                    Assert.Null(model.Device);
                    Assert.Null(model.ConnectionString);
                }
            }
            finally
            {
                model.Dispose();
                File.Delete(settings);
            }
        }

        [Fact]
        public void UnlocksAndFlashesFirmware()
        {
            int port = FreePort();
            var model = new FITCommTest(3);
            try
            {
                using (StartDevice(port, model))
                {
                    model.Connect("127.0.0.1:" + port);
                    Assert.True(model.Unlock(2000));

                    var hex = System.Text.Encoding.ASCII.GetBytes(":0400000001020304F2\r\n:00000001FF\r\n");
                    Assert.Equal(UpdateFirmwareResult.Success, model.UpdateFirmware(hex));
                    hex[10] = (byte)'9';   // a data byte changed: the record's checksum no longer holds
                    Assert.Equal(UpdateFirmwareResult.InvalidHexFile, model.UpdateFirmware(hex));
                }
            }
            finally
            {
                model.Dispose();
            }
        }

        [Fact]
        public void RemoteAccessDrivesTheModelOverIpc()
        {
            int remotePort = FreePort();
            int devicePort = FreePort();
            var model = new FITCommTest(2);
            string settings = WriteSettings(remotePort);
            try
            {
                // A positive RemoteAutomationPort serves the model on the IPC channel; the shipped
                // log4net configuration hands device traffic to the model (FCTAppender).
                model.LoadSettings(settings);
                model.ConfigureLogging(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log4NetConfig_FITCommTest.xml"));
                IFITCommTest remote = FCTRemoteAccess.Connect(remotePort);
                Assert.NotNull(remote);

                // No device: commands time out at once.
                Assert.False(remote.IsDeviceConnected);
                Assert.True(remote.SendAndReceive("MOD", 100).TimedOut);

                using (var device = StartDevice(devicePort, model))
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    remote.ConnectDevice("127.0.0.1:" + devicePort);
                    // The device messages the model logs are sent as UDP datagrams to this port.
                    udp.Client.ReceiveTimeout = 5000;
                    remote.UPDSendDeviceMessageLogs(((IPEndPoint)udp.Client.LocalEndPoint).Port);

                    Assert.True(remote.IsDeviceConnected);
                    Assert.Equal("127.0.0.1:" + devicePort, remote.ConnectionString);
                    var mod = remote.SendAndReceive("MOD", 2000);
                    Assert.Equal("P5000i", mod.Response);
                    Assert.False(mod.CmdError);
                    Assert.Equal("P5000i", remote.DeviceModel);
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    string logged = System.Text.Encoding.UTF8.GetString(udp.Receive(ref from));
                    while (!logged.Contains("Write: MOD"))
                        logged = System.Text.Encoding.UTF8.GetString(udp.Receive(ref from));

                    // An unknown command comes back as the device's "??cmd??" error.
                    var unknown = remote.SendAndReceive("FOO", 2000);
                    Assert.True(unknown.CmdError);

                    // A multi-part command: its replies are collected until the completion echo.
                    var parts = remote.SendAndReceiveMultiPart("MOD", "MOD", "done", 2000);
                    Assert.False(parts.TimedOut);
                    Assert.Equal(new[] { "MOD=P5000i" }, parts.Responses);

                    remote.DisconnectDevice();
                    Assert.False(remote.IsDeviceConnected);
                }
            }
            finally
            {
                model.Dispose();
                File.Delete(settings);
            }
        }

        /// <summary>
        /// The start parses its arguments ignoring case: options differing only in case do not
        /// crash it, the later one counts as a repeated option does.
        /// </summary>
        [Fact]
        public void CommandLineOptionsDifferingInCaseParse()
        {
            var args = CommandLineParser.CommandLineArgs.Parse(new[] { "plugin", "Name", "-v", "1", "-V", "2" });
            Assert.Equal("2", args.GetOptionArg("v"));
        }
    }
}
