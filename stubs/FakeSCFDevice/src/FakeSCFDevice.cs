// Stand-in for an SCF microscope (P5000i family); it is not the device. Over TCP the PC listens and
// the device dials in: this program connects to the PC side, reads the CR-wrapped ASCII commands and
// answers in the SCF frame format that 022's SCFByteStreamParser reads. It answers identification
// (MOD, SNO, VER, TIM, and the feature queries PASSFAIL, USBVIDEO, FCMOBILE), the heartbeat (ECH HB), a still image request (CAP) and the display frames request (LCD SENDFRAMES) with an
// image it computes. It keeps and reports the settings LABEL, PNX, PNY, MAG, GREENTHRESHOLD, YELLOWTHRESHOLD
// and the USB speed (USP, set by RSU), says it runs its application (USBAPP), runs the unlock exchange
// (ULK, CHG, RSP), and takes a firmware upload (UPL, then the raw bytes, whose size and byte sum it reports)
// and flash (FBI, which checks that the upload is Intel HEX). Every other command gets the device's error
// reply "??CMD??" (the command's name only).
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
        public string SerialNumber = "00FA0001";
        public string FirmwareVersion = "2.1.7";
        public int ImageWidth = 64;
        public int ImageHeight = 48;

        /// <summary>Every command received, in order.</summary>
        public readonly List<string> Commands = new List<string>();

        /// <summary>The settings a command reads ("NAME") or sets ("NAME value").</summary>
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>
        {
            { "LABEL", "Fake P5000i" }, { "PNX", "0" }, { "PNY", "0" }, { "MAG", "LOW" },
            { "GREENTHRESHOLD", "150" }, { "YELLOWTHRESHOLD", "100" }, { "USP", "FS" },
        };

        public bool IsUnlocked;
        private int _challenge;
        private readonly Random _random = new Random();
        private MemoryStream _upload = new MemoryStream();
        private int _uploadLeft, _uploadSize, _uploadSum;

        /// <summary>Connects to the PC side (which must be listening).</summary>
        public void Connect(string host, int port)
        {
            _client.Connect(host, port);
            _stream = _client.GetStream();
        }

        /// <summary>Reads and answers commands until the connection closes.</summary>
        public void Run()
        {
            var pending = new MemoryStream();
            var buffer = new byte[65536];
            try
            {
                int n;
                while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; )
                    {
                        // After "UPL size offset" the next size bytes are the data, not commands.
                        if (_uploadLeft > 0)
                        {
                            int take = Math.Min(_uploadLeft, n - i);
                            _upload.Write(buffer, i, take);
                            for (int j = i; j < i + take; j++)
                                _uploadSum += buffer[j];
                            i += take;
                            if ((_uploadLeft -= take) == 0)
                                SendText(string.Format(CultureInfo.InvariantCulture, "UPL=1 : {0} 0x{1:X}", _uploadSize, _uploadSum));
                            continue;
                        }
                        if (buffer[i] != (byte)'\r')
                        {
                            pending.WriteByte(buffer[i++]);
                            continue;
                        }
                        i++;
                        string cmd = Encoding.ASCII.GetString(pending.ToArray()).Trim();
                        pending.SetLength(0);
                        if (cmd.Length > 0)
                            Answer(cmd);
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
            string arg = cmd.Substring(name.Length).Trim();
            if (Settings.ContainsKey(name))
            {
                if (arg.Length > 0 && !IsValidSetting(name, arg))
                    SendText("??" + name + "??");
                else
                    SendText(name + "=" + (Settings[name] = arg.Length > 0 ? arg : Settings[name]));
                return;
            }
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
                // The device runs its application (not a boot loader).
                case "USBAPP": SendText("USBAPP=Application"); break;
                case "RSU": Settings["USP"] = arg; SendText("RSU=" + arg); break;
                case "ULK":
                    if (IsUnlocked)
                        SendText("ULK=UNLOCKED");
                    else
                    {
                        _challenge = _random.Next();
                        SendText("ULK=LOCKED");
                        SendText("CHG=0x" + _challenge.ToString("X8", CultureInfo.InvariantCulture));
                    }
                    break;
                case "RSP":
                    uint response;
                    IsUnlocked = uint.TryParse(arg, NumberStyles.None, CultureInfo.InvariantCulture, out response) && response == ChallengeResponse(_challenge, SerialNumber);
                    SendText(IsUnlocked ? "RSP=1" : "RSP=0");
                    break;
                case "UPL":
                    var parts = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    int size, offset;
                    if (parts.Length != 2 || !int.TryParse(parts[0], out size) || !int.TryParse(parts[1], out offset) || size <= 0 || offset < 0)
                    {
                        SendText("UPL=0");
                        break;
                    }
                    if (offset == 0)
                        _upload = new MemoryStream();
                    _upload.Position = offset;
                    _uploadLeft = _uploadSize = size;
                    _uploadSum = 0;
                    SendText("UPL=1");
                    break;
                // 1: flashed; 0: the upload is not an Intel HEX file.
                case "FBI": SendText(IsIntelHex(_upload.ToArray()) ? "FBI=1" : "FBI=0"); break;
                default: SendText("??" + name + "??"); break;
            }
        }

        private static bool IsValidSetting(string name, string value)
        {
            int number;
            switch (name)
            {
                case "MAG": return value == "LOW" || value == "HIGH";
                case "USP": return value == "FS" || value == "HS";
                case "LABEL": return true;
                default: return int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number);
            }
        }

        /// <summary>
        /// The answer the PC owes to a challenge (as 022's SCFDeviceHostBase computes it): the key
        /// mixed with the serial number (hex, after its first two characters), its low half rotated
        /// right by the challenge's low byte and its high half left by the top byte, then XORed
        /// with the challenge.
        /// </summary>
        public static uint ChallengeResponse(int challenge, string serialNumber)
        {
            uint key = 0x5553444A ^ uint.Parse(serialNumber.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            int right = (challenge & 0xFF) % 16, left = ((challenge >> 24) & 0xFF) % 16;
            uint low = key & 0xFFFF, high = key >> 16;
            low = ((low >> right) | (low << (16 - right))) & 0xFFFF;
            high = ((high << left) | (high >> (16 - left))) & 0xFFFF;
            return (uint)challenge ^ (high << 16 | low);
        }

        /// <summary>True when every line is an Intel HEX record with a right checksum and the last is the end record.</summary>
        public static bool IsIntelHex(byte[] data)
        {
            var lines = Encoding.ASCII.GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0 || lines[lines.Length - 1] != ":00000001FF")
                return false;
            foreach (var line in lines)
            {
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                    return false;
                int sum = 0;
                for (int i = 1; i < line.Length; i += 2)
                {
                    int b;
                    if (!int.TryParse(line.Substring(i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out b))
                        return false;
                    sum += b;
                }
                if ((sum & 0xFF) != 0 || Convert.ToInt32(line.Substring(1, 2), 16) * 2 + 11 != line.Length)
                    return false;
            }
            return true;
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
