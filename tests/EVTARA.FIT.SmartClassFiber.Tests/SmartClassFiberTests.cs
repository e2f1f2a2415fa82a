using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SmartClassFiber;
using Xunit;
using Fake = FakeSCFDevice.FakeSCFDevice;

namespace EVTARA.FIT.SmartClassFiber.Tests
{
    /// <summary>
    /// The PC side as the program joins it (a TCP listener per device family at the address the IP
    /// watcher reports, SCF streams, composite streams per family, P5000i device interfaces), with
    /// the fake device dialing in on loopback.
    /// </summary>
    public sealed class Rig : IDisposable
    {
        public readonly Fake Device = new Fake();
        public readonly DolphinDeviceHost Host;
        private readonly WifiIPAddressWatcher _watcher;
        private readonly TCPDeviceStreamDiscovery _tcp;

        public Rig()
        {
            SCFBinaryMsgStream.IsDiagWindowEnabled = false;
            // The setting that points the listener at this machine instead of the Wi-Fi adapter.
            Environment.SetEnvironmentVariable("SCFHostIPAddress", "127.0.0.1");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _watcher = new WifiIPAddressWatcher();
            _tcp = new TCPDeviceStreamDiscovery(port, _watcher, DeviceFamily.Dolphin, "SCF", 4096, 4096, false);
            var composites = new SCFCompositeStreamDiscovery(new SCFBinaryMsgStreamDiscovery(_tcp), DeviceFamily.Dolphin);
            var dolphins = new DolphinDevInterfaceDiscovery(composites);
            var arrived = new ManualResetEvent(false);
            IMicroscopeDevInterface found = null;
            dolphins.ItemArrived += (s, e) => { found = e; arrived.Set(); };

            Device.Connect("127.0.0.1", port);
            new Thread(Device.Run) { IsBackground = true }.Start();
            Assert.True(arrived.WaitOne(10000), "discovery did not report the device");
            Host = new DolphinDeviceHost((SCFDeviceInterfaceBase)found);
        }

        // The watcher is not disposed here: the listener's removal handler may still call it.
        public void Dispose()
        {
            Device.Dispose();
            _tcp.Dispose();
        }
    }

    public class SmartClassFiberTests
    {
        [Fact]
        public void DiscoveryFindsTheDeviceAndTheHostReadsItsIdentity()
        {
            using (var rig = new Rig())
            {
                Assert.Equal("P5000i", rig.Host.Model);
                Assert.Equal("00FA0001", rig.Host.SerialNumber);
                Assert.Equal(new Version(2, 1, 7), rig.Host.FirmwareVersion);
                Assert.False(rig.Host.IsNotResponding);
                Assert.Equal("00FA0001", rig.Host.SendAndReceive("SNO", 2000).Response);
                // The Wi-Fi link of the composite stream keeps a heartbeat going.
                Assert.True(SpinWait.SpinUntil(() => { lock (rig.Device.Commands) return rig.Device.Commands.Contains("ECH HB"); }, 4000), "no heartbeat");
            }
        }

        [Fact]
        public void CapturedStillImageArrivesDecoded()
        {
            using (var rig = new Rig())
            {
                var received = new ManualResetEvent(false);
                VideoImage image = null;
                rig.Host.NewStillImage += (s, e) => { image = e.Image; received.Set(); };
                rig.Host.Capture();
                Assert.True(received.WaitOne(5000), "no still image");
                Assert.Equal(64, image.Width);
                Assert.Equal(48, image.Height);
                Assert.Equal(240, image.Image[24 * 64 + 32]);   // core
                Assert.Equal(30, image.Image[0]);               // ferrule
                Assert.Equal(320u, image.FiberCenterX);
                Assert.Equal(200u, image.StillImageRawFocus);
            }
        }

        [Fact]
        public void DroppedConnectionRaisesTheHostsDisconnect()
        {
            using (var rig = new Rig())
            {
                var gone = new ManualResetEvent(false);
                rig.Host.Disposed += (s, e) => gone.Set();
                rig.Device.Dispose();
                Assert.True(gone.WaitOne(5000), "host not told of the lost connection");
            }
        }

        private sealed class FeedStream : ByteStreamBase
        {
            public override string ConnectionString { get { return "feed"; } }
            public override bool IsOpen { get { return true; } }
            public override bool Open() { return true; }
            public override void Send(byte[] msg) { }
            protected override void Close() { }
            public void Feed(byte[] bytes) { RaiseMessageReceived(bytes, bytes.Length); }
        }

        private static byte[] Frame(string seq, char type, int declaredLength, string payload)
        {
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("\\\\--" + seq + type));
            bytes.AddRange(BitConverter.GetBytes(declaredLength));
            bytes.AddRange(Encoding.ASCII.GetBytes(payload + "--//" + seq + type));
            return bytes.ToArray();
        }

        [Fact]
        public void FramesWithACorruptLengthAreDropped()
        {
            var feed = new FeedStream();
            var parser = new SCFByteStreamParser(feed);
            var messages = new List<SCFBinaryMessage>();
            parser.MessageReceived += (s, m) => messages.Add(m);

            feed.Feed(Frame("000", 'T', -5, "MOD=bad"));        // negative length: dropped at the length
            feed.Feed(Frame("001", 'T', 3, "MOD=bad"));         // length short of the payload: no trailer
            feed.Feed(Frame("002", 'T', 10, "MOD=P5000i"));

            Assert.Single(messages);
            Assert.Equal((byte)'T', messages[0].Header);
            Assert.Equal("MOD=P5000i", Encoding.ASCII.GetString(messages[0].Payload, 0, 10));
        }
    }
}
