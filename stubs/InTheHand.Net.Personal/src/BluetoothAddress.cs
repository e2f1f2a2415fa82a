// Stand-in for 32feet.NET (InTheHand.Net): the 48-bit Bluetooth device address and the end point made of
// an address, a service and a port.
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
    /// <summary>A Bluetooth device address, written as 12 hex digits, optionally separated by ':' or '-'.</summary>
    public sealed class BluetoothAddress : IComparable<BluetoothAddress>
    {
        public static readonly BluetoothAddress None = new BluetoothAddress(0);

        private readonly long _value;

        public BluetoothAddress(long address)
        {
            _value = address & 0xFFFFFFFFFFFFL;
        }

        public long ToInt64()
        {
            return _value;
        }

        public static BluetoothAddress Parse(string bluetoothString)
        {
            BluetoothAddress address;
            if (bluetoothString == null)
                throw new ArgumentNullException("bluetoothString");
            if (!TryParse(bluetoothString, out address))
                throw new FormatException("bluetoothString is not a valid Bluetooth address.");
            return address;
        }

        public static bool TryParse(string bluetoothString, out BluetoothAddress result)
        {
            result = null;
            if (bluetoothString == null)
                return false;
            string s = bluetoothString.Trim();
            if (s.Length == 17)
            {
                char separator = s[2];
                if (separator != ':' && separator != '-')
                    return false;
                for (int i = 2; i < 17; i += 3)
                {
                    if (s[i] != separator)
                        return false;
                }
                s = s.Replace(separator.ToString(), string.Empty);
            }
            long value;
            if (s.Length != 12 || !long.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
                return false;
            result = new BluetoothAddress(value);
            return true;
        }

        public override bool Equals(object obj)
        {
            var other = obj as BluetoothAddress;
            return other != null && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public int CompareTo(BluetoothAddress other)
        {
            return other == null ? 1 : _value.CompareTo(other._value);
        }

        public static bool operator ==(BluetoothAddress x, BluetoothAddress y)
        {
            return ReferenceEquals(x, null) ? ReferenceEquals(y, null) : x.Equals(y);
        }

        public static bool operator !=(BluetoothAddress x, BluetoothAddress y)
        {
            return !(x == y);
        }

        /// <summary>The address as 12 upper-case hex digits.</summary>
        public override string ToString()
        {
            return _value.ToString("X12", CultureInfo.InvariantCulture);
        }

        /// <summary>"N": 12 digits; "C": colon separated; "P": dash separated.</summary>
        public string ToString(string format)
        {
            string digits = ToString();
            if (string.IsNullOrEmpty(format) || format == "N")
                return digits;
            string separator = format == "C" ? ":" : format == "P" ? "-" : null;
            if (separator == null)
                throw new FormatException("Unknown format " + format);
            var parts = new string[6];
            for (int i = 0; i < 6; i++)
                parts[i] = digits.Substring(i * 2, 2);
            return string.Join(separator, parts);
        }
    }

    /// <summary>A Bluetooth service on a device: address, service class id and RFCOMM port.</summary>
    public class BluetoothEndPoint : EndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service)
            : this(address, service, -1)
        {
        }

        public BluetoothEndPoint(BluetoothAddress address, Guid service, int port)
        {
            Address = address;
            Service = service;
            Port = port;
        }

        public BluetoothAddress Address { get; private set; }

        public Guid Service { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// Serialize and Create are not overridden, so both throw NotImplementedException from
        /// EndPoint, while the library's end point packs the address, service and port into a
        /// SocketAddress and reads them back.
        /// </summary>
        public override AddressFamily AddressFamily
        {
            get { return (AddressFamily)32; }
        }

        public override string ToString()
        {
            return Address + ":" + (Port == -1 ? Service.ToString() : Port.ToString(CultureInfo.InvariantCulture));
        }
    }
}
