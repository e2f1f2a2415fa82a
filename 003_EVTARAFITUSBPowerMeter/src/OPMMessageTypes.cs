/*
 * Names the messages exchanged between a power meter host and its device interfaces, as string
 * constants, and builds a read-only list of all of them by reflection when the type is first used.
 * Each constant's value is its own name, so a message type compared against these strings matches
 * the constant name. Any public string constant added to the class joins the list without further
 * code.
 */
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
        /// <summary>
        /// Each value equals its constant's name, so logs and message types read the same as the
        /// code that names them.
        /// </summary>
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
        public const string HardwareVersion = "HardwareVersion";
        public const string FirmwareVersion = "FirmwareVersion";
        public const string Unlock = "Unlock";
        public const string IsUnlocked = "IsUnlocked";
        public const string RefMode = "RefMode";
        public const string ButtonPressed = "ButtonPressed";
        public const string ButtonReleased = "ButtonReleased";
        public const string StoredValueCount = "StoredValueCount";
        public const string StoredValues = "StoredValues";
        public const string ClearStoredValues = "ClearStoredValues";
        public const string PermPowerMode = "PermPowerMode";
        public const string WattsMode = "WattsMode";
        public const string PowerUnits = "PowerUnits";
        public const string ReadingsFrozen = "ReadingsFrozen";
        public const string ReadingsUnfrozen = "ReadingsUnfrozen";
        public const string ValueStored = "ValueStored";
        public const string ValueDeleted = "ValueDeleted";
        public const string ProductInfo = "ProductInfo";
        public const string SelectedTipIndex = "SelectedTipIndex";
        public const string StoredTips = "StoredTips";
        public const string AddTip = "AddTip";
        public const string DeleteTips = "DeleteTips";
        public const string ScreenCalibration = "ScreenCalibration";
        public const string Reset = "Reset";
        public const string BluetoothStatus = "BluetoothStatus";
        public const string BTModuleInfo = "BTModuleInfo";
        public const string V2SerialNumber = "V2SerialNumber";

        /// <summary>
        /// Collects every public static literal string field, meaning exactly the const
        /// declarations above, and reads each value with GetRawConstantValue, so no instance is
        /// needed. Non-string constants or static readonly fields would be skipped. The order comes
        /// from GetFields, which reflection does not promise to keep as declared.
        /// </summary>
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
            // The list is shared by all callers; although typed as IList, it wraps a
            // ReadOnlyCollection, so Add, Remove or setting an item throws NotSupportedException.
            get { return _AllMessageTypes; }
        }
    }
}
