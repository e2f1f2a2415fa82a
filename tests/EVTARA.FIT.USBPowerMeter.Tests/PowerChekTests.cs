/*
 * Checks that a Minnow device interface over a byte message stream answers a serial number query
 * through OPMDeviceHost, and that stored tip names reject a non-ASCII letter and a tab.
 * MeterMessageStream replies inside Send itself, raising MessageReceived with a fixed reply only
 * when the first byte is the serial number command, so the test needs no waiting or threads.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.Communication;
using EVTARA.FIT.USBPowerMeter;
using Xunit;

namespace EVTARA.FIT.USBPowerMeter.Tests
{
    /// <summary>
    /// Stand-in for a meter's byte message stream: answers the serial number command 0x78.
    /// </summary>
    internal class MeterMessageStream : IMessageStream<byte[]>
    {
        private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();

        public event EventHandler45<byte[]> MessageReceived;
        public event EventHandler Disposed;

        public void Send(byte[] msg)
        {
            // The reply is raised on the caller's thread before Send returns, and any other
            // command gets no reply at all.
            if (msg[0] == DefaultDeviceInterface.SerialNumberCommand && MessageReceived != null)
                MessageReceived(this, new byte[] { DefaultDeviceInterface.SerialNumberCommand, 0, 0x44, 0x33, 0x22, 0x11 });
        }

        public string ConnectionString { get { return "hid-path"; } }
        public ConnectionType ConnectionType { get { return ConnectionType.USB; } }
        public bool IsOpen { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool Open() { return IsOpen = true; }
        public IDictionary<string, object> Properties { get { return _properties; } }
        public void Dispose() { IsDisposed = true; if (Disposed != null) Disposed(this, EventArgs.Empty); }
    }

    public class PowerChekTests
    {
        [Fact]
        public void MinnowOnByteMessageStreamAnswersSerialNumber()
        {
            var devInterface = new MinnowDeviceInterface(new MeterMessageStream(), null);
            devInterface.Connect();
            var host = new OPMDeviceHost(devInterface);

            byte[] serial;
            Assert.True(host.GetSerialNumber(out serial));
            // The expected value is what BitConverter.ToUInt32 gives on a little-endian machine
            // for the bytes 0x44, 0x33, 0x22, 0x11 in that order, the last four bytes of the reply
            // above.
            Assert.Equal(0x11223344u, BitConverter.ToUInt32(serial, 0));
            // The path ID is expected to match the stream's ConnectionString.
            Assert.Equal("hid-path", devInterface.ConnectionPathID);
        }

        [Fact]
        public void TipNamesArePrintableAscii()
        {
            Assert.True(StoredTip.IsValidName("SC/APC 2.5 ~"));
            Assert.False(StoredTip.IsValidName("Tip\u00e9"));
            Assert.False(StoredTip.IsValidName("a\tb"));
        }
    }
}
