/*
 * Translates storage-app property and command requests into device command strings and parses the
 * device's replies back into lists. Message types arrive as "AppName.Member"; anything else is
 * ignored, leaving a null command or payload. Project commands differ by firmware: the newer set
 * uses :SYSTEM:PROJ paths without the app prefix, the older one :STOR:GRP paths. Listing and
 * deleting stored items use :STOR commands with the prefix in both. Each method runs a
 * firmware-specific switch and then a shared switch whose cases don't overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Message processor for ENI SmartClassFiber Storage application.
    /// </summary>
    public class StorageAppMessageProcessor : MessageProcessorBase
    {
        /// <summary>
        /// Set once from the firmware check; it selects both the outgoing project commands and how
        /// ProjectNames replies are split.
        /// </summary>
        bool _useNewStorageSystem;

        public StorageAppMessageProcessor(string appName, bool useNewStorageSystem)
            : base(appName)
        {
            _useNewStorageSystem = useNewStorageSystem;
        }

        protected override string GetLoggerName()
        {
            return AppName + "StorageMessageProcessor";
        }

        /// <summary>
        /// Doubles embedded quotes so a value cannot terminate a quoted command argument.
        /// </summary>
        private static string EscapeQuoted(string value)
        {
            // Example: the value ab"c is sent inside quotes as ab""c; null passes through as null.
            return value == null ? null : value.Replace("\"", "\"\"");
        }

        protected override void ProcessOutputMessage(string msgType, object payload,
            out string deviceMsgString, out bool isQuery)
        {
            deviceMsgString = null;
            isQuery = false;

            string[] msgTypeParts = msgType.Split('.');
            // Exactly two dot-separated parts are required, so an app name that itself contains a
            // dot never matches.
            if (msgTypeParts.Length != 2 || msgTypeParts[0] != AppName)
                return;

            if (_useNewStorageSystem) {
                // Project commands in this branch are full :SYSTEM paths, so the app prefix is
                // switched off; the shared switch below switches it back on for its cases.
                AutoPrependAppPrefix = false;
                switch (msgTypeParts[1]) {
                    case "ProjectNames":
                        isQuery = true; deviceMsgString = ":SYSTEM:PROJ:LIST?"; break;
                    case "SelectedProjectName": {
                            // A string payload means a set request; any other payload, including
                            // null, produces the query form.
                            if (payload is string) {
                                string s = (string)payload;
                                deviceMsgString = string.Format(":SYSTEM:PROJ:NAME \"{0}\"", EscapeQuoted(s));
                            } else {
                                isQuery = true; deviceMsgString = ":SYSTEM:PROJ:NAME?";
                            }
                        } break;
                    case "DeleteProject": {
                            string s = (string)payload;
                            deviceMsgString = string.Format(":SYSTEM:PROJ:DEL \"{0}\"", EscapeQuoted(s));
                        } break;
                    // DeleteAll has no case in this command set, so it leaves deviceMsgString
                    // null.
                    default: break;
                }
            } else {
                switch (msgTypeParts[1]) {
                    case "ProjectNames":
                        isQuery = true; deviceMsgString = ":STOR:GRP:NAMES?"; break;
                    case "SelectedProjectName": {
                            if (payload is string) {
                                string s = (string)payload;
                                deviceMsgString = string.Format(":STOR:GRP:NAME \"{0}\"", EscapeQuoted(s));
                            } else {
                                isQuery = true; deviceMsgString = ":STOR:GRP:NAME?";
                            }
                        } break;
                    case "DeleteProject": {
                            string s = (string)payload;
                            deviceMsgString = string.Format(":STOR:GRP:DEL \"{0}\"", EscapeQuoted(s));
                        } break;
                    case "DeleteAll": {
                            deviceMsgString = ":STOR:ALL:DEL";
                        } break;
                    default: break;
                }
            }

            // Runs for both command sets; AutoPrependAppPrefix is set on each message here because
            // the project branch above may have cleared it.
            switch (msgTypeParts[1]) {
                case "CurrentStorageNames": {
                        isQuery = true;
                        AutoPrependAppPrefix = true;
                        deviceMsgString = ":STOR:NAMES?";
                    } break;
                case "DeleteItem": {
                        StorageName name = (StorageName)payload;
                        AutoPrependAppPrefix = true;
                        // Example: Project P, FiberID F1 and InternalID DATA_1 give :STOR:DEL
                        // "P","F1","DATA_1", with each value escaped first.
                        deviceMsgString =
                            string.Format(":STOR:DEL \"{0}\",\"{1}\",\"{2}\"", EscapeQuoted(name.Project), EscapeQuoted(name.FiberID), EscapeQuoted(name.InternalID));
                    } break;
                default: break;
            }
        }

        protected override void ProcessInputMessage(string msgType, string deviceMsgString, out object payload)
        {
            payload = null;

            string[] msgTypeParts = msgType.Split('.');
            if (msgTypeParts.Length != 2 || msgTypeParts[0] != AppName)
                return;

            switch (msgTypeParts[1]) {
                case "ProjectNames": {
                        // The raw reply is wrapped in one pair of quotes before
                        // ENIUtils.ParseFields, and each resulting field is then trimmed of spaces
                        // and quotes.
                        deviceMsgString = string.Format("\"{0}\"", deviceMsgString);
                        List<string> names = ENIUtils.ParseFields(deviceMsgString);
                        List<string> projectNames = new List<string>();
                        if (_useNewStorageSystem) {
                            for (int i = 0; i < names.Count; i++) {
                                projectNames.Add(names[i].Trim(' ', '\"'));
                            }
                        }
                        else if (names.Count % 2 == 0) {
                            for (int i = 0; i < names.Count; i += 2) // Don't return index numbers in names[i].
                                projectNames.Add(names[i].Trim(' ', '\"'));
                        }
                        else if (deviceMsgString.Length > 0) {
                            Logger.WarnFormat("Expected CSV string with even number of elements, but got \"{0}\"", deviceMsgString);
                        }
                        // Always a list, possibly empty, never null.
                        payload = projectNames;
                    } break;
                case "SelectedProjectName": {
                        payload = deviceMsgString;
                    } break;
                default: break;
            }

            // This second switch handles a reply that is parsed the same way for both firmware
            // command sets.
            switch (msgTypeParts[1]) {
                case "CurrentStorageNames": {
                        deviceMsgString = string.Format("\"{0}\"", deviceMsgString);
                        List<string> names = ENIUtils.ParseFields(deviceMsgString);
                        List<StorageName> storageNames = new List<StorageName>();
                        foreach (string fullName in names) {
                            string name = fullName.Trim(' ', '\"');
                            // Only the last dot separates the two parts, so "A.B.DATA_1" becomes
                            // "A.B" and "DATA_1"; a name with no dot is logged and skipped, and an
                            // empty field is skipped silently.
                            string[] nameParts = name.Split('.');
                            if (nameParts.Length == 2) {
                                storageNames.Add(new StorageName(nameParts[0], nameParts[1]));
                            } else if (nameParts.Length > 2) {
                                storageNames.Add(new StorageName(string.Join(".", nameParts.Take(nameParts.Length - 1)), nameParts[nameParts.Length - 1]));
                            } else if (fullName.Length > 0) {
                                Logger.WarnFormat("Storage name does not have the expected format: \"{0}\"", name);
                            }
                        }
                        payload = storageNames;
                    } break;
                default: break;
            }
        }
    }
}
