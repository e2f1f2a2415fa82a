using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The names of the interface messages between an <see cref="OPMDeviceHost"/> and a power meter's
    /// device interface. Device interfaces translate them to and from their own wire commands.
    /// </summary>
    public class OPMMessageTypes
    {
        public const string ReadingValues = "ReadingValues";
        public const string SerialNumber = "SerialNumber";
        public const string DeviceType = "DeviceType";
        public const string Threshold = "Threshold";
        public const string Wavelength = "Wavelength";
        public const string NumWavelengths = "NumWavelengths";
        public const string IsAutoWavelength = "IsAutoWavelength";
        public const string AutoWavelengthMode = "AutoWavelengthMode";
        public const string SetAutoWaveMode = "SetAutoWaveMode";
        public const string SetReference = "SetReference";
        public const string StoredWavelengths = "StoredWavelengths";
        public const string AddStoredWavelength = "AddStoredWavelength";
        public const string DelStoredWavelength = "DelStoredWavelength";
        public const string UpdateWavelengthParameter = "UpdateWavelengthParameter";
        public const string EchoUpdateWavelengthComplete = "EchoUpdateWavelengthComplete";
        public const string SendCalCommand = "SendCalCommand";
        public const string SendUpperCalCommand = "SendUpperCalCommand";
        public const string SendUpperCalComplete = "SendUpperCalComplete";
        public const string SendWaveCalCommand = "SendWaveCalCommand";
        public const string SendWaveCalComplete = "SendWaveCalComplete";

        private static readonly ReadOnlyCollection<string> _AllMessageTypes = new ReadOnlyCollection<string>(
            typeof(OPMMessageTypes).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.FieldType == typeof(string))
                .Select(f => (string)f.GetRawConstantValue())
                .ToList());

        /// <summary>
        /// Every message name declared here.
        /// </summary>
        public static IList<string> AllMessageTypes
        {
            get { return _AllMessageTypes; }
        }
    }
}
