/*
 * Joins the PC-side discovery chain to a fake SCF device over loopback and checks identity, still
 * capture and disconnect. In the chain, a TCP listener feeds SCF binary message streams, then
 * composite streams, then P5000i interface discovery. The other tests drive the parser and message
 * processor directly: FeedStream injects hand-built frames with no socket. Further tests cover
 * profile-text round trips, including under a comma-decimal culture, and the default Wi-Fi address
 * match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
        /// <summary>
        /// The fake device dials in and records each command it receives in Commands, which the
        /// tests read under its lock.
        /// </summary>
        public readonly Fake Device = new Fake();
        public readonly DolphinDeviceHost Host;
        private readonly WifiIPAddressWatcher _watcher;
        private readonly TCPDeviceStreamDiscovery _tcp;

        public Rig()
        {
            // The diagnostic window is turned off for these tests.
            SCFBinaryMsgStream.IsDiagWindowEnabled = false;
            // The setting that points the listener at this machine instead of the Wi-Fi adapter.
            Environment.SetEnvironmentVariable("SCFHostIPAddress", "127.0.0.1");
            // Port 0 lets the OS pick a free loopback port. The listener is stopped at once and
            // only the port number is kept for the real listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _watcher = new WifiIPAddressWatcher();
            // The listener uses that port for the Dolphin family with the "SCF" tag and 4096-byte
            // buffers in both directions. The watcher supplies the address, which the environment
            // variable above sets to loopback.
            _tcp = new TCPDeviceStreamDiscovery(port, _watcher, DeviceFamily.Dolphin, "SCF", 4096, 4096, false);
            // Each discovery wraps the one before it, so a device connection flows up from TCP to
            // binary message streams, to composite streams and then to device interfaces.
            var composites = new SCFCompositeStreamDiscovery(new SCFBinaryMsgStreamDiscovery(_tcp), DeviceFamily.Dolphin);
            var dolphins = new DolphinDevInterfaceDiscovery(composites);
            var arrived = new ManualResetEvent(false);
            IMicroscopeDevInterface found = null;
            // The handler is attached before the device connects, so the arrival cannot be missed.
            dolphins.ItemArrived += (s, e) => { found = e; arrived.Set(); };

            // Device.Run serves the connection on a background thread, so a stuck device does not
            // keep the test process alive. Discovery gets up to 10 seconds.
            Device.Connect("127.0.0.1", port);
            new Thread(Device.Run) { IsBackground = true }.Start();
            Assert.True(arrived.WaitOne(10000), "discovery did not report the device");
            // The found interface is cast to SCFDeviceInterfaceBase to build the host, so
            // discovery must yield that type.
            Host = new DolphinDeviceHost((SCFDeviceInterfaceBase)found);
        }

        // The watcher is not disposed here: the listener's removal handler may still call it.
        public void Dispose()
        {
            // The fake device is disposed first, then the TCP discovery.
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
                // These identity values are the ones the fake device reports; SendAndReceive shows
                // that a raw "SNO" command gets the serial number back within 2 seconds.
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
                // The still arrives through the NewStillImage event and must come within 5
                // seconds.
                rig.Host.Capture();
                Assert.True(received.WaitOne(5000), "no still image");
                Assert.Equal(64, image.Width);
                Assert.Equal(48, image.Height);
                // The frame is 64 × 48, so index 24 * 64 + 32 = 1568 is row 24, column 32, the
                // middle pixel. Index 0 is the top-left corner.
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
                // Closing the device's side must dispose the host within 5 seconds.
                rig.Device.Dispose();
                Assert.True(gone.WaitOne(5000), "host not told of the lost connection");
            }
        }

        /// <summary>
        /// This stream is always open, discards what is sent and raises MessageReceived with
        /// whatever bytes Feed is given. Each test passes its own name, which becomes
        /// ConnectionString.
        /// </summary>
        private sealed class FeedStream : ByteStreamBase
        {
            private readonly string _name;
            public FeedStream(string name = "feed") { _name = name; }
            public override string ConnectionString { get { return _name; } }
            public override bool IsOpen { get { return true; } }
            public override bool Open() { return true; }
            public override void Send(byte[] msg) { }
            protected override void Close() { }
            public void Feed(byte[] bytes) { RaiseMessageReceived(bytes, bytes.Length); }
        }

        /// <summary>
        /// The frame layout is two backslashes, "--", a 3-character sequence and a type char, then
        /// a 4-byte length in machine byte order, then the payload, "--//" and the sequence and
        /// type again. The length is written as given, not taken from the payload. For "MOD=P5000i"
        /// with length 10 the frame is 8 + 4 + 10 + 8 = 30 bytes.
        /// </summary>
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

            // Only the third frame has a length that matches its payload, so exactly one 'T'
            // message with the 10-byte payload must come out.
            feed.Feed(Frame("000", 'T', -5, "MOD=bad"));        // negative length: dropped at the length
            feed.Feed(Frame("001", 'T', 3, "MOD=bad"));         // length short of the payload: no trailer
            feed.Feed(Frame("002", 'T', 10, "MOD=P5000i"));

            Assert.Single(messages);
            Assert.Equal((byte)'T', messages[0].Header);
            Assert.Equal("MOD=P5000i", Encoding.ASCII.GetString(messages[0].Payload, 0, 10));
        }

        [Fact]
        public void ClockReadBackAcrossAMonthEndAndAnUnknownLanguageBecomeMessages()
        {
            var feed = new FeedStream("feed-replies");
            var processor = new SCFMessageProcessor(SCFBinaryMsgStream.Get(feed));
            var messages = new List<InterfaceMessage>();
            var synced = new ManualResetEvent(false);
            processor.MessageReceived += (s, m) => { lock (messages) messages.Add(m); if (m.Header == SCFMessageTypes.EchoSyncDateTimeComplete) synced.Set(); };

            int seq = 0;
            // Eight text frames numbered 000 to 007 each declare their true length. The first sync
            // sets 31 January and the second sets 15 April. If day 31 carried over into month 4,
            // there would be no valid date. The completion message must carry 15 April.
            foreach (var line in new[] { "RTC YEAR = 2025", "RTC MONTH = 1", "RTC DAY = 31",     // first sync: 31 January
                                         "RTC YEAR = 2025", "RTC MONTH = 4", "RTC DAY = 15",     // second sync: 15 April
                                         "LANGUAGE=qq_ZZ", "ECH=SYNC_DATETIME_COMPLETE" })
                feed.Feed(Frame((seq++).ToString("000"), 'T', line.Length, line));

            Assert.True(synced.WaitOne(5000), "no sync completion");
            lock (messages)
            {
                Assert.Equal(new DateTime(2025, 4, 15), messages.Single(m => m.Header == SCFMessageTypes.EchoSyncDateTimeComplete).Payload);
                // The unknown language still yields exactly one Language message, with a null
                // payload.
                Assert.Null(messages.Single(m => m.Header == SCFMessageTypes.Language).Payload);
            }
        }

        [Fact]
        public void ProfileTheDeviceNeverConfirmsIsSentAFewTimesThenGivenUp()
        {
            // Nothing answers on this stream, so no confirmation ever arrives. Send must still
            // return within 15 seconds. It runs on a background thread so a hang cannot keep the
            // test process alive.
            var processor = new SCFMessageProcessor(SCFBinaryMsgStream.Get(new FeedStream("feed-profile")));
            var profile = new SCFInspectionProfile { FiberType = "SM" };
            profile.Criteria.Zones.Add(new SCFInspectionZone { Name = "Core", OuterDiameter = 25 });
            var sender = new Thread(() => processor.Send(new InterfaceMessage(SCFMessageTypes.ProfileSet, profile))) { IsBackground = true };
            sender.Start();
            Assert.True(sender.Join(15000), "profile sending did not end");
        }

        [Fact]
        public void DisposedInterfaceReportsItselfClosedAndDisposesAgainQuietly()
        {
            var device = new SCFDeviceInterfaceBase2(new FeedStream("feed-dispose"));
            device.Dispose();
            Assert.True(device.IsDisposed);
            Assert.False(device.IsOpen);
            // A second Dispose must not throw.
            device.Dispose();
        }

        [Fact]
        public void ProfileTextKeepsScratchFindingAndKindThroughARoundTrip()
        {
            // One key per text: the writer ends lines with Environment.NewLine, the reader splits on CR.
            Func<string, object, object> roundTrip = (key, value) =>
                SmartFiberFile.ParseProfileData(SmartFiberFile.UnparseProfileData(new Dictionary<string, object> { { key, value } }))[key];
            // Assert.Equal compares boxed objects here, so the parsed values must keep their
            // types: bool true and int 0x1A (26), not strings.
            Assert.Equal(true, roundTrip("findscratches", true));
            Assert.Equal(0x1A, roundTrip("profilekind", 0x1A));
        }

        [Fact]
        public void ProfileTextKeepsFractionalValuesOnACommaDecimalMachine()
        {
            // The de-DE culture uses a comma as its decimal separator. The finally block restores
            // the thread's culture even if an assertion fails.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // One key per text, as in the round trip above.
                var zones = new Dictionary<int, Dictionary<string, object>> { { 0, new Dictionary<string, object> { { "od", 12.5 } } } };
                byte[] zoneText = SmartFiberFile.UnparseProfileData(new Dictionary<string, object> { { "zones", zones } });
                byte[] coreText = SmartFiberFile.UnparseProfileData(new Dictionary<string, object> { { "corediam", 9.5 } });

                // The text must hold "12.5" with a point. The zones written under "zones" are read
                // back under "Zones".
                Assert.StartsWith("zon 0 od 12.5", Encoding.UTF8.GetString(zoneText));
                Assert.Equal(12.5, ((Dictionary<int, Dictionary<string, object>>)SmartFiberFile.ParseProfileData(zoneText)["Zones"])[0]["od"]);
                Assert.Equal(9.5, SmartFiberFile.ParseProfileData(coreText)["corediam"]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        private sealed class IPMatch : WifiIPAddressWatcher
        {
            /// <summary>
            /// The subclass only exists to reach the protected static DefaultIPAddressMatch.
            /// </summary>
            public static bool Matches(string ip) { return DefaultIPAddressMatch(System.Net.IPAddress.Parse(ip)); }
        }

        [Fact]
        public void WifiAddressesFrom192_168_0_10Upward()
        {
            // .15 and .150 match but .1 does not.
            Assert.True(IPMatch.Matches("192.168.0.15"));
            Assert.True(IPMatch.Matches("192.168.0.150"));
            Assert.False(IPMatch.Matches("192.168.0.1"));
        }
    }
}
