// Stand-in for 32feet.NET (InTheHand.Net.Bluetooth): this machine has no Bluetooth radio, so there are no
// radios, no pairing requests and no in-range events; service queries fail as for a device out of range.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    /// <summary>Standard Bluetooth service class ids.</summary>
    public static class BluetoothService
    {
        public static readonly Guid Empty = Guid.Empty;

        /// <summary>Serial Port Profile (RFCOMM), 0x1101 on the Bluetooth base UUID.</summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    /// <summary>The Class of Device value a device announces.</summary>
    public sealed class ClassOfDevice
    {
        private readonly uint _value;

        public ClassOfDevice(uint value)
        {
            _value = value;
        }

        public int ValueAsInt32
        {
            get { return unchecked((int)_value); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ClassOfDevice;
            return other != null && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value.ToString("X");
        }
    }

    /// <summary>A local Bluetooth radio; this machine has none.</summary>
    public sealed class BluetoothRadio
    {
        private BluetoothRadio()
        {
        }

        public static BluetoothRadio[] AllRadios
        {
            get { return new BluetoothRadio[0]; }
        }

        public static BluetoothRadio PrimaryRadio
        {
            get { return null; }
        }
    }

    public static class BluetoothSecurity
    {
        /// <summary>Removes a pairing; with no radio there is none to remove.</summary>
        public static bool RemoveDevice(BluetoothAddress device)
        {
            return false;
        }

        /// <summary>Pairs with a device; with no radio this fails.</summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            return false;
        }
    }

    public enum BluetoothAuthenticationMethod
    {
        Legacy = 1,
        OutOfBand,
        NumericComparison,
        PasskeyNotification,
        Passkey
    }

    /// <summary>A pairing request the handler answers by setting Pin or Confirm.</summary>
    public class BluetoothWin32AuthenticationEventArgs : EventArgs
    {
        public BluetoothWin32AuthenticationEventArgs(BluetoothDeviceInfo device, BluetoothAuthenticationMethod authenticationMethod, int? numberOrPasskey)
        {
            Device = device;
            AuthenticationMethod = authenticationMethod;
            NumberOrPasskey = numberOrPasskey;
        }

        public BluetoothDeviceInfo Device { get; private set; }

        public BluetoothAuthenticationMethod AuthenticationMethod { get; private set; }

        public int? NumberOrPasskey { get; private set; }

        public string Pin { get; set; }

        public bool Confirm { get; set; }
    }

    /// <summary>Answers pairing requests while it lives; with no radio no request comes.</summary>
    public sealed class BluetoothWin32Authentication : IDisposable
    {
        private EventHandler<BluetoothWin32AuthenticationEventArgs> _handler;

        public BluetoothWin32Authentication(EventHandler<BluetoothWin32AuthenticationEventArgs> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            _handler = handler;
        }

        public void Dispose()
        {
            _handler = null;
        }
    }

    [Flags]
    public enum BluetoothDeviceInfoProperties
    {
        None = 0,
        Address = 1,
        Cod = 2,
        Name = 4,
        Paired = 8,
        Personal = 16,
        Connected = 32
    }

    public class BluetoothWin32RadioInRangeEventArgs : EventArgs
    {
        public BluetoothWin32RadioInRangeEventArgs(BluetoothDeviceInfo device, BluetoothDeviceInfoProperties currentState, BluetoothDeviceInfoProperties previousState)
        {
            Device = device;
            CurrentState = currentState;
            PreviousState = previousState;
        }

        public BluetoothDeviceInfo Device { get; private set; }

        public BluetoothDeviceInfoProperties CurrentState { get; private set; }

        public BluetoothDeviceInfoProperties PreviousState { get; private set; }

        public BluetoothDeviceInfoProperties GainedStates
        {
            get { return CurrentState & ~PreviousState; }
        }

        public BluetoothDeviceInfoProperties LostStates
        {
            get { return PreviousState & ~CurrentState; }
        }
    }

    /// <summary>Radio events of the Windows stack; with no radio none is raised.</summary>
    public sealed class BluetoothWin32Events
    {
        private static readonly BluetoothWin32Events Instance = new BluetoothWin32Events();

        private BluetoothWin32Events()
        {
        }

        public static BluetoothWin32Events GetInstance()
        {
            return Instance;
        }

        public event EventHandler<BluetoothWin32RadioInRangeEventArgs> InRange;

        public event EventHandler<BluetoothWin32RadioOutOfRangeEventArgs> OutOfRange;
    }

    public class BluetoothWin32RadioOutOfRangeEventArgs : EventArgs
    {
        public BluetoothWin32RadioOutOfRangeEventArgs(BluetoothDeviceInfo device)
        {
            Device = device;
        }

        public BluetoothDeviceInfo Device { get; private set; }
    }

    /// <summary>Id of an SDP attribute.</summary>
    public enum ServiceAttributeId : ushort
    {
    }

    /// <summary>An SDP service record: its attributes by id.</summary>
    public sealed class ServiceRecord
    {
        private readonly IDictionary<ServiceAttributeId, object> _attributes;

        public ServiceRecord(IDictionary<ServiceAttributeId, object> attributes)
        {
            _attributes = new SortedDictionary<ServiceAttributeId, object>(attributes);
        }

        public IList<ServiceAttributeId> AttributeIds
        {
            get { return new List<ServiceAttributeId>(_attributes.Keys); }
        }

        public object GetAttributeById(ServiceAttributeId id)
        {
            object value;
            if (!_attributes.TryGetValue(id, out value))
                throw new KeyNotFoundException("No attribute with id 0x" + ((ushort)id).ToString("X4") + ".");
            return value;
        }

        /// <summary>A text attribute (e.g. the service name) in the record's primary language.</summary>
        public string GetPrimaryMultiLanguageStringAttributeById(ServiceAttributeId id)
        {
            return Convert.ToString(GetAttributeById(id));
        }
    }

    public static class ServiceRecordHelper
    {
        /// <summary>Protocol descriptor list attribute; its value here is the RFCOMM channel number.</summary>
        public const ServiceAttributeId ProtocolDescriptorList = (ServiceAttributeId)0x0004;

        /// <summary>The record's RFCOMM channel number, or -1 when it has none.</summary>
        public static int GetRfcommChannelNumber(ServiceRecord record)
        {
            try
            {
                return Convert.ToInt32(record.GetAttributeById(ProtocolDescriptorList));
            }
            catch (KeyNotFoundException)
            {
                return -1;
            }
        }
    }
}

namespace InTheHand.Net.Bluetooth.AttributeIds
{
    public static class UniversalAttributeId
    {
        /// <summary>Service name in the primary language (language base 0x0100).</summary>
        public const ServiceAttributeId ServiceName = (ServiceAttributeId)0x0100;
    }
}
