using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SmartClassFiber
{
    public static class SCFUtils
    {
        /// <summary>
        /// Only the first space-separated word of the model decides the type, so "HD4i something"
        /// maps to HD4i. Matching is case-sensitive and anything unlisted gives Unknown.
        /// </summary>
        public static SCFDeviceType GetDeviceType(string model)
        {
            // Now that getting a valid dolphin (or bufeo, or boto) is determined by 
            // the connection and not the value of ISCFDeviceInfo.Model,
            // some newer models show extra description in the model name.
            var parts = model.Split(new []{ ' ' });
            model = parts.First().Trim();
            switch (model)
            {
                case "P5000i":
                case "P5000i-V":
                    return SCFDeviceType.Dolphin;
                case "bufeo":
                case "bufeo-V":
                    return SCFDeviceType.Bufeo;
                // The delphin names map to Boto, not to Dolphin.
                case "delphin":
                case "delphin-V":
                    return SCFDeviceType.Boto;
                case "HD4i":
                    return SCFDeviceType.HD4i;
                case "HD4iP":
                    return SCFDeviceType.HD4iP;
                case "OLP-82":
                    return SCFDeviceType.OLP_82;
                case "OLP-82P":
                    return SCFDeviceType.OLP_82P;
                case "FVA-2400i": case "FVAi-2400":
                    return SCFDeviceType.FVAi_2400;
                case "FVD-2400i": case "FVDi-2400":
                    return SCFDeviceType.FVDi_2400;
                case "FVAi-2200":
                    return SCFDeviceType.FVAi_2200;
                case "FVDi-2200":
                    return SCFDeviceType.FVDi_2200;
                case "FVAi-2080":
                    return SCFDeviceType.FVAi_2080;
                case "FVDi-2080":
                    return SCFDeviceType.FVDi_2080;
                case "FVAi-2400L": case "FVAi-2400-L":
                    return SCFDeviceType.FVAi_2400_L;
                case "FVDi-2400L": case "FVDi-2400-L":
                    return SCFDeviceType.FVDi_2400_L;
                // the following two should not happen as they are discarded in MicroscopeScanner
                // included here for the sake of completeness
                case "TANTOR":
                case "FiberChek":
                    return SCFDeviceType.FiberChek;
                case "Pacu":
                    return SCFDeviceType.Pacu;
                default:
                    return SCFDeviceType.Unknown;
            }
        }

        /// <summary>
        /// Opens the stream and fills in model, device type, serial number and firmware version. If
        /// any query fails twice, the stream is marked not responding and the remaining fields are
        /// left unset.
        /// </summary>
        public static void PopulateDeviceInfo(SCFBinaryMsgStream msgStream)
        {
            msgStream.Open();

            var cmd = new SCFGenericDevice2(msgStream);
            // this addresses an issue where the E2 mode doesn't respond to the first 2 commands.
            cmd.Send("TIM");
            // Both TIM commands are sent without waiting for a reply so that the first real query,
            // MOD, gets answered.
            cmd.Send("TIM");
            var response = cmd.SendAndReceive("MOD", 500);
            // A first short wait of 500 ms, then one retry with 1500 ms, before the device is
            // treated as not responding.
            if (response.TimedOut || response.Response.IsNullOrWhiteSpace())
            {
                response = cmd.SendAndReceive("MOD", 1500);
                if (response.TimedOut || response.Response.IsNullOrWhiteSpace())
                {
                    msgStream.IsNotResponding = true;
                    cmd.Detach(false);
                    return;
                }
            }

            var parts = response.Response.Split(new char[]{' '});
            var model = parts.First().Trim();
            // Keeps only the first word of the reply, so any extra description after the model
            // name is dropped.
            msgStream.Model = model;
            msgStream.DeviceType = GetDeviceType(model);

            response = cmd.SendAndReceive("SNO", 500);
            if (response.TimedOut || response.Response.IsNullOrWhiteSpace())
            {
                response = cmd.SendAndReceive("SNO", 1500);
                if (response.TimedOut || response.Response.IsNullOrWhiteSpace())
                {
                    msgStream.IsNotResponding = true;
                    cmd.Detach(false);
                    return;
                }
            }
            msgStream.SerialNumber = response.Response;

            response = cmd.SendAndReceive("VER", 500);
            if (response.TimedOut || response.Response.IsNullOrWhiteSpace())
            {
                response = cmd.SendAndReceive("VER", 1500);
                if (response.TimedOut || response.Response.IsNullOrWhiteSpace())
                {
                    msgStream.IsNotResponding = true;
                    cmd.Detach(false);
                    return;
                }
            }
            // Any "!" characters are removed before the reply is parsed as a version.
            msgStream.FirmwareVersion = response.Response.Replace("!", "").TryParseVersion();

            // Detaches the command helper without closing the stream, so the stream remains usable
            // by the device interface.
            cmd.Detach(false);
        }

        /// <summary>
        /// The device family of a USB hardware ID (Unknown for IDs of no listed family).
        /// </summary>
        public static DeviceFamily GetDeviceFamily(HardwareID hardwareID)
        {
            if (HardwareIDs.Dolphin.Contains(hardwareID))
                return DeviceFamily.Dolphin;
            if (HardwareIDs.Tantor.Contains(hardwareID))
                return DeviceFamily.Tantor;
            return DeviceFamily.Unknown;
        }

        /// <summary>
        /// The USB hardware IDs of a device family (none for a family without listed IDs).
        /// </summary>
        public static IEnumerable<HardwareID> GetHardwareIDs(DeviceFamily family)
        {
            switch (family)
            {
                case DeviceFamily.Dolphin: return HardwareIDs.Dolphin;
                case DeviceFamily.Tantor: return HardwareIDs.Tantor;
                default: return Enumerable.Empty<HardwareID>();
            }
        }

        /// <summary>
        /// The device types of a device family (none for a family of no SCF type).
        /// </summary>
        public static IEnumerable<SCFDeviceType> GetDeviceTypes(DeviceFamily family)
        {
            switch (family)
            {
                case DeviceFamily.Dolphin: return new[] { SCFDeviceType.Dolphin, SCFDeviceType.Bufeo, SCFDeviceType.Boto };
                case DeviceFamily.Tantor: return new[] { SCFDeviceType.FiberChek };
                default: return Enumerable.Empty<SCFDeviceType>();
            }
        }

        public static string GetDisplayName(this DeviceFamily family)
        {
            return family.ToString();
        }

        /// <summary>
        /// The firmware family a device type takes: P5000i microscopes IP5000i, Orca handhelds ORCA,
        /// the FiberChek handheld FiberChek, the Pacu hub FBPPWiFi; None for any other.
        /// </summary>
        public static FirmwareFamily GetFirmwareFamily(this SCFDeviceType deviceType)
        {
            switch (deviceType)
            {
                case SCFDeviceType.Dolphin:
                case SCFDeviceType.Bufeo:
                case SCFDeviceType.Boto:
                    return FirmwareFamily.IP5000i;
                case SCFDeviceType.FiberChek:
                    return FirmwareFamily.FiberChek;
                case SCFDeviceType.Pacu:
                    return FirmwareFamily.FBPPWiFi;
                default:
                    return IsOrca(deviceType) ? FirmwareFamily.ORCA : FirmwareFamily.None;
            }
        }

        /// <summary>
        /// The model name shown for a device type: "FBP-P5000i" for the P5000i microscopes, else the
        /// type's name with '-' for '_' (for example "OLP-82P", "FVAi-2400-L").
        /// </summary>
        public static string GetDisplayModel(this SCFDeviceType deviceType)
        {
            switch (deviceType)
            {
                case SCFDeviceType.Dolphin:
                case SCFDeviceType.Bufeo:
                    return "FBP-P5000i";
                default:
                    return deviceType.ToString().Replace('_', '-');
            }
        }

        /// <summary>True for the Sturgeon handhelds (FVAi and FVDi).</summary>
        public static bool IsSturgeon(this SCFDeviceType deviceType)
        {
            return deviceType.ToString().StartsWith("FVAi_") || deviceType.ToString().StartsWith("FVDi_");
        }

        /// <summary>True for the Orca handhelds (HD4i and OLP-82, with or without the P option).</summary>
        public static bool IsOrca(SCFDeviceType deviceType)
        {
            return deviceType == SCFDeviceType.HD4i || deviceType == SCFDeviceType.HD4iP
                || deviceType == SCFDeviceType.OLP_82 || deviceType == SCFDeviceType.OLP_82P;
        }

        public static string FormatConnectionType(this ConnectionType cxnType)
        {
            var strings = new List<string>();

            // Flags are tested independently, so a combined value lists each kind, for example
            // "USB|Wifi".
            if (cxnType.HasFlag(ConnectionType.USB))
                strings.Add("USB");
            // AccessPoint and Serial both show as "Wifi", and only once even when both are set.
            if (cxnType.HasFlag(ConnectionType.AccessPoint) || cxnType.HasFlag(ConnectionType.Serial))
                strings.Add("Wifi");
            if (cxnType.HasFlag(ConnectionType.Bluetooth))
                strings.Add("BTh");

            if (strings.Count == 0)
                return "None";

            return string.Join("|", strings);
        }
    }
}
