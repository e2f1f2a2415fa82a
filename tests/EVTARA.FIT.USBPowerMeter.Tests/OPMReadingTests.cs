/*
 * Drives OPMDeviceHost through PowerChekIOStream and PowerChekDeviceInterface, with MeterStream
 * added as the stream named "USB" and set as both input and output. MeterStream answers each write
 * at once by raising DataRead with the reply queued for that command byte. The tests check three
 * things: a 16-byte reading frame becomes an OPMRecord and updates the host's properties, a short
 * frame is refused, and an OPMRecord round-trips through FC2 XML and FAST binary.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.USBPowerMeter;
using Xunit;

namespace EVTARA.FIT.USBPowerMeter.Tests
{
    /// <summary>
    /// Stand-in for a meter's link: answers each command written with the reply queued for it.
    /// </summary>
    internal class MeterStream : IDeviceIOStream
    {
        /// <summary>
        /// The reply is the command byte, a zero, then four bytes that BitConverter.ToUInt32 reads
        /// as 0x11223344.
        /// </summary>
        public byte[] SerialReply = { DefaultDeviceInterface.SerialNumberCommand, 0, 0x44, 0x33, 0x22, 0x11 };
        public byte[] ReadingReply;

        public event EventHandler<DataEventArgs> DataRead;
        public event EventHandler Closed;

        public void Write(byte[] bytes, int startIndex, int length)
        {
            // Only the first written byte is inspected; any other command gets no reply.
            var reply = bytes[startIndex] == DefaultDeviceInterface.SerialNumberCommand ? SerialReply : bytes[startIndex] == DefaultDeviceInterface.ReadingCommand ? ReadingReply : null;
            // The event is raised inside Write, so the reply reaches the host before Write
            // returns.
            if (reply != null && DataRead != null) DataRead(this, new DataEventArgs(reply));
        }

        public void FlushBuffers() { }
        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; if (Closed != null) Closed(this, EventArgs.Empty); }
        public bool IsOpen { get; private set; }
        public bool IsDisposed { get; private set; }
        public object ConnectionPathID { get { return "meter"; } }
        public void Dispose() { IsDisposed = true; }
    }

    public class OPMReadingTests
    {
        /// <summary>
        /// Layout: byte 0 is the command, byte 1 the flags, bytes 2–3 the wavelength, 4–7 the float
        /// level, and 8–9 the frequency. Bytes 10–11 hold the temperature in tenths, so 231 gives
        /// 23.1. Byte 12 is the reading type, and bytes 13–15 stay zero.
        /// </summary>
        private static byte[] ReadingFrame(byte flags, int wavelength, float level, int frequency)
        {
            var frame = new byte[16];
            frame[0] = DefaultDeviceInterface.ReadingCommand;
            frame[1] = flags;
            BitConverter.GetBytes((ushort)wavelength).CopyTo(frame, 2);
            BitConverter.GetBytes(level).CopyTo(frame, 4);
            BitConverter.GetBytes((ushort)frequency).CopyTo(frame, 8);
            BitConverter.GetBytes((short)231).CopyTo(frame, 10);
            frame[12] = (byte)ReadingValueType.ReadingValid;
            return frame;
        }

        private static OPMDeviceHost HostOn(MeterStream meter)
        {
            // No HID stream is given; only the added USB stream carries traffic.
            var pck = new PowerChekIOStream((HIDIOStream)null);
            pck.AddStream("USB", meter);
            pck.SetInput("USB");
            pck.SetOutput("USB");
            var devInterface = new PowerChekDeviceInterface(pck, null);
            devInterface.Connect();
            return new OPMDeviceHost(devInterface);
        }

        [Fact]
        public void ReadingFrameThroughPowerChekStreamBecomesRecord()
        {
            // Flags 0x02 must put the host into reference mode, which gives units of dB.
            var meter = new MeterStream { ReadingReply = ReadingFrame(0x02, 1310, -3.25f, 270) };
            var host = HostOn(meter);
            IReadingValues received = null;
            host.ReadingReceived += r => received = r;
            var changed = new System.Collections.Generic.List<string>();
            host.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(host.RequestReadingValues());
            // The host's modes follow the reading, so the device models can switch units.
            Assert.True(host.IsInRefMode);
            Assert.Contains("IsInRefMode", changed);
            Assert.Equal(1310, host.Wavelength);
            var record = Assert.IsType<OPMRecord>(received);
            // -3.25 is exact as a float, so six decimal places compare cleanly.
            Assert.Equal(-3.25, record.Reading, 6);
            Assert.Equal("dB", record.Units);
            Assert.True(record.IsRefMode);
            Assert.Equal(1310, record.Wavelength);
            Assert.Equal(270, record.Frequency);
            Assert.Equal(23.1, record.Temperature, 6);
            Assert.Equal(ReadingValueType.ReadingValid, record.ReadingType);
            Assert.Equal("PowerChek", record.Model);

            byte[] serial;
            Assert.True(host.GetSerialNumber(out serial));
            Assert.Equal(0x11223344u, BitConverter.ToUInt32(serial, 0));
        }

        [Fact]
        public void ShortFrameIsRefused()
        {
            // The command byte is right, but a 12-byte frame must raise no reading.
            var meter = new MeterStream { ReadingReply = new byte[12] };
            meter.ReadingReply[0] = DefaultDeviceInterface.ReadingCommand;
            var host = HostOn(meter);
            IReadingValues received = null;
            host.ReadingReceived += r => received = r;

            host.RequestReadingValues();
            Assert.Null(received);
            // A four-byte serial reply is too short, so ParseReply gives null.
            Assert.Null(DefaultDeviceInterface.ParseReply(new byte[] { DefaultDeviceInterface.SerialNumberCommand, 0, 1, 2 }, "PowerChek", "x"));
        }

        [Fact]
        public void RecordSerializesAsFC2XmlAndFAST()
        {
            // The reference is NaN: the XML must omit Reference, and the FAST copy must keep the
            // NaN.
            var record = new OPMRecord(new DateTime(2020, 1, 31, 12, 30, 45), -20.5, "dBm", double.NaN, -25.0,
                1550, 0, true, "PowerChek", "000000FF", ReadingValueType.ReadingValid) { Notes = "port 3" };

            var sw = new StringWriter();
            using (var writer = new XmlTextWriter(sw))
                record.SerializeAsFC2XML(writer);
            var xml = XElement.Parse(sw.ToString());
            Assert.Equal("PowerMeterReading", xml.Name.LocalName);
            Assert.Equal("-20.5", (string)xml.Element("Reading"));
            Assert.Equal("dBm", (string)xml.Element("Units"));
            Assert.Equal("1550", (string)xml.Element("Wavelength"));
            Assert.Equal("PASS", (string)xml.Element("Result"));
            Assert.Null(xml.Element("Reference"));

            var ms = new MemoryStream();
            new BinaryWriterEx(ms).Write(record);
            ms.Position = 0;
            var copy = new BinaryReaderEx(ms).ReadSerializable<OPMRecord>();
            Assert.Equal(record.Reading, copy.Reading);
            Assert.Equal(record.Limit, copy.Limit);
            Assert.True(double.IsNaN(copy.Reference));
            Assert.Equal("port 3", copy.Notes);
        }
    }
}
