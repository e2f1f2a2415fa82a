// Stand-in for an SCF microscope (P5000i family); it is not the device. Over TCP the PC listens and
// the device dials in: this program connects to the PC side, reads the CR-wrapped ASCII commands and
// answers in the SCF frame format that 022's SCFByteStreamParser reads. It answers identification
// (MOD, SNO, VER, TIM, and the feature queries PASSFAIL, USBVIDEO, FCMOBILE), the heartbeat (ECH HB), a still image request (CAP) and the display frames request (LCD SENDFRAMES) with an
// image it computes; every other command gets the device's error reply "??CMD??".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FakeSCFDevice
{
    public class FakeSCFDevice : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();
        private NetworkStream _stream;
        private readonly object _sendLock = new object();
        private int _sequence;

        public string Model = "P5000i";
        public string SerialNumber = "FAKE0001";
        public string FirmwareVersion = "2.1.7";
        public int ImageWidth = 64;
        public int ImageHeight = 48;

        /// <summary>Every command received, in order.</summary>
        public readonly List<string> Commands = new List<string>();

        /// <summary>Connects to the PC side (which must be listening).</summary>
        public void Connect(string host, int port)
        {
            _client.Connect(host, port);
            _stream = _client.GetStream();
        }

        /// <summary>Reads and answers commands until the connection closes.</summary>
        public void Run()
        {
            var pending = new StringBuilder();
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    string text = pending.ToString();
                    int end = text.LastIndexOf('\r');
                    if (end < 0)
                        continue;
                    pending.Remove(0, end + 1);
                    foreach (var cmd in text.Substring(0, end).Split('\r'))
                    {
                        if (cmd.Trim().Length > 0)
                            Answer(cmd.Trim());
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public void Answer(string cmd)
        {
            lock (Commands) Commands.Add(cmd);
            string name = cmd.Split(' ')[0].ToUpperInvariant();
            switch (name)
            {
                case "NOP":
                    break;
                case "MOD": SendText("MOD=" + Model); break;
                case "SNO": SendText("SNO=" + SerialNumber); break;
                case "VER": SendText("VER=" + FirmwareVersion); break;
                case "TIM": SendText("TIM=" + ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture)); break;
                case "ECH": SendText("ECH = " + cmd.Substring(3).Trim()); break;
                case "PASSFAIL":
                case "USBVIDEO":
                case "FCMOBILE": SendText(name + "=Enabled"); break;
                case "CAP": SendFrame((byte)'S', StillImage(ImageWidth, ImageHeight)); break;
                // One frame of the display ('D' frames, in the still image layout) per LCD SENDFRAMES.
                case "LCD": if (cmd.ToUpperInvariant().EndsWith("SENDFRAMES")) SendFrame((byte)'D', StillImage(ImageWidth, ImageHeight)); break;
                default: SendText("??" + cmd + "??"); break;
            }
        }

        /// <summary>
        /// A still image payload: the 14-byte header (sequence, bytes per pixel, width, height, focus,
        /// focus high-water mark, nm per pixel, fiber centre x and y in tenths of a pixel), raw 8-bit rows, then the
        /// 16-bit focus value. The picture is a fiber end face: a bright core and a grey cladding on
        /// a dark ferrule, centred.
        /// </summary>
        public static byte[] StillImage(int width, int height)
        {
            var data = new byte[14 + width * height + 2];
            data[1] = 1;
            PutUInt16(data, 2, width);
            PutUInt16(data, 4, height);
            data[6] = 200;
            data[7] = 220;
            PutUInt16(data, 8, 250);
            PutUInt16(data, 10, width / 2 * 10);
            PutUInt16(data, 12, height / 2 * 10);
            double rCladding = Math.Min(width, height) * 0.4, rCore = rCladding * 0.1;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    data[14 + y * width + x] = Pixel(Math.Sqrt(Math.Pow(x - width / 2, 2) + Math.Pow(y - height / 2, 2)), rCore, rCladding);
            PutUInt16(data, 14 + width * height, 200);
            return data;
        }

        private static byte Pixel(double r, double rCore, double rCladding)
        {
            return r <= rCore ? (byte)240 : r <= rCladding ? (byte)150 : (byte)30;
        }

        private static void PutUInt16(byte[] data, int offset, int value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
        }

        public void SendText(string text)
        {
            SendFrame((byte)'T', Encoding.ASCII.GetBytes(text));
        }

        /// <summary>"\\--" + 3 sequence digits + type + length (u32 LE) + payload + "--//" + the same digits + type.</summary>
        public void SendFrame(byte type, byte[] payload)
        {
            lock (_sendLock)
            {
                byte[] seq = Encoding.ASCII.GetBytes((_sequence++ % 1000).ToString("000"));
                var frame = new MemoryStream();
                frame.Write(Encoding.ASCII.GetBytes("\\\\--"), 0, 4);
                frame.Write(seq, 0, 3);
                frame.WriteByte(type);
                frame.Write(BitConverter.GetBytes(payload.Length), 0, 4);
                frame.Write(payload, 0, payload.Length);
                frame.Write(Encoding.ASCII.GetBytes("--//"), 0, 4);
                frame.Write(seq, 0, 3);
                frame.WriteByte(type);
                try
                {
                    _stream.Write(frame.ToArray(), 0, (int)frame.Length);
                }
                catch (IOException) { }
            }
        }

        public void Dispose()
        {
            _client.Close();
        }

        /// <summary>
        /// FakeSCFDevice [host] [port]: host defaults to 127.0.0.1, port to 5003 (the PC's P5000i
        /// listener); the environment settings SCFHostIPAddress and SCFDevicePort are used when set.
        /// </summary>
        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SCFHostIPAddress") ?? "127.0.0.1";
            string portText = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SCFDevicePort") ?? "5003";
            using (var device = new FakeSCFDevice())
            {
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        device.Connect(host, int.Parse(portText, CultureInfo.InvariantCulture));
                        break;
                    }
                    catch (SocketException ex)
                    {
                        if (attempt >= 30)
                        {
                            Console.Error.WriteLine("Cannot connect to {0}:{1}: {2}", host, portText, ex.Message);
                            return 1;
                        }
                        Thread.Sleep(1000);
                    }
                }
                Console.WriteLine("Connected to {0}:{1} as {2} {3}, firmware {4}", host, portText, device.Model, device.SerialNumber, device.FirmwareVersion);
                device.Run();
                Console.WriteLine("Connection closed after {0} commands", device.Commands.Count);
            }
            return 0;
        }
    }
}
