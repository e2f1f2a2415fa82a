/*
 * Translates app request names to and from device command text. ProcessOutputMessage turns a
 * request name and payload into a command string and marks reads as queries. ProcessInputMessage
 * parses the device's reply text for the same request name into the payload the app receives. Both
 * handle only names of the form AppName.Request; anything else leaves the outputs null.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;

namespace EVTARA.FIT.ENI
{
    public class MScopeMessageProcessor : MessageProcessorBase
    {
        public MScopeMessageProcessor()
            : this("MSCOPE")
        {
            // Nothing else to do here.
        }

        public MScopeMessageProcessor(string appName)
            : base(appName)
        {
            // Nothing else to do here.
        }

        /// <summary>
        /// Storage reads quote the project, fiber ID and internal ID after the command. For
        /// example, project P1, fiber F2 and internal ID 7 for GetImageInfo give :STOR:RD?
        /// "P1","F2","7".
        /// </summary>
        protected override void ProcessOutputMessage(string msgType, object payload, out string deviceMsgString, out bool isQuery)
        {
            deviceMsgString = null;
            isQuery = false;

            // Exactly one dot is required. "MSCOPE.GetImageInfo" passes, while "PCM.GetImageInfo"
            // on an MSCOPE processor, or a name with two dots, returns with a null string.
            var parts = msgType.Split('.');
            if (parts.Length != 2 || parts[0] != AppName)
                return;

            msgType = parts[1]; // Strip off the AppName prefix.

            switch (msgType)
            {
                case "GetImageInfo":
                    {
                        isQuery = true;

                        var name = (StorageName)payload;
                        deviceMsgString = String.Format(":STOR:RD? \"{0}\",\"{1}\",\"{2}\"", name.Project, name.FiberID, name.InternalID);
                    }
                    break;

                case "GetImageBytes":
                    {
                        isQuery = true;

                        var pair = (Tuple<StorageName, MScopeImageType>)payload;

                        // The command root is chosen by image type, and the same quoted storage
                        // name is then appended. An unknown type logs a warning and returns with
                        // no command.
                        switch (pair.Item2)
                        {
                            case MScopeImageType.High:
                                deviceMsgString = ":STOR:RD:IMG:HIGH?";
                                break;

                            case MScopeImageType.HighWithOverlays:
                                deviceMsgString = ":STOR:RD:IMG:HIGH:OVRL?";
                                break;

                            case MScopeImageType.Low:
                                deviceMsgString = ":STOR:RD:IMG:LOW?";
                                break;

                            case MScopeImageType.LowWithOverlays:
                                deviceMsgString = ":STOR:RD:IMG:LOW:OVRL?";
                                break;

                            default:
                                Logger.WarnFormat("Unexpected MScopeImageType: {0}", pair.Item2);
                                return;
                        }

                        var name = pair.Item1;
                        deviceMsgString += String.Format(" \"{0}\",\"{1}\",\"{2}\"", name.Project, name.FiberID, name.InternalID);
                    }
                    break;

                case "GetFeatureMap":
                    {
                        isQuery = true;

                        var name = (StorageName)payload;
                        deviceMsgString = String.Format(":STOR:RD:FMAP? \"{0}\",\"{1}\",\"{2}\"", name.Project, name.FiberID, name.InternalID);
                    }
                    break;

                case "GetInspectionXml":
                    {
                        isQuery = true;

                        var name = (StorageName)payload;
                        deviceMsgString = String.Format(":STOR:RD:EVAL:XML? \"{0}\",\"{1}\",\"{2}\"", name.Project, name.FiberID, name.InternalID);
                    }
                    break;

                case "GetProfileNames":
                    {
                        isQuery = true;
                        deviceMsgString = ":INSP:PRF:FILES?";
                    }
                    break;

                case "GetProfileBytes":
                    {
                        isQuery = true;
                        var name = (string)payload;
                        deviceMsgString = String.Format(":INSP:PRF:RD? \"{0}\"", name);
                    }
                    break;

                // Writes are not queries. The profile bytes are serialized to fixed hex text and
                // sent quoted after the file name.
                case "WriteProfile":
                    {
                        var pair = (Tuple<string, byte[]>)payload;
                        string fileName = pair.Item1;
                        string serializedData = FileSerializer.Serialize(new MemoryStream(pair.Item2), FileSerializer.SerializationFormat.HEX_FIXED);
                        deviceMsgString = String.Format(":INSP:PRF:WR \"{0}\",\"{1}\"", fileName, serializedData);
                    }
                    break;

                case "DeleteProfile":
                    {
                        var name = (string)payload;
                        deviceMsgString = String.Format(":INSP:PRF:DEL \"{0}\"", name);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only read requests have parse cases; WriteProfile, DeleteProfile and unknown names leave
        /// the payload null.
        /// </summary>
        protected override void ProcessInputMessage(string msgType, string deviceMsgString, out object payload)
        {
            payload = null;

            var parts = msgType.Split('.');
            if (parts.Length != 2 || parts[0] != AppName)
                return;

            msgType = parts[1]; // Strip off the AppName prefix.

            switch (msgType)
            {
                case "GetImageInfo":
                    {
                        var fields = ENIUtils.ParseKeyValuePairs(deviceMsgString);
                        // FromFields returns null for an unrecognized mode, which the app's
                        // GetImageInfo then treats as a failed lookup.
                        payload = MScopeImageInfo.FromFields(fields);
                        if (payload == null)
                        {
                            Logger.WarnFormat("Failed to create MScopeImageInfo from device message string: {0}", deviceMsgString);
                        }
                    }
                    break;

                case "GetImageBytes":
                    payload = FileSerializer.Deserialize(deviceMsgString).ToArray();
                    break;

                case "GetFeatureMap":
                    payload = new PGMFile(FileSerializer.Deserialize(deviceMsgString).ToArray(), true);
                    
                    break;

                case "GetInspectionXml":
                    // The deserialized bytes are decoded as ASCII, so any non-ASCII byte becomes
                    // '?'.
                    payload = Encoding.ASCII.GetString(FileSerializer.Deserialize(deviceMsgString).ToArray());
                    break;

                case "GetProfileNames":
                {
                    // Names are colon-separated: "a.prf: b.prf" becomes ["a.prf", "b.prf"] after
                    // trimming. An empty reply gives a one-item list holding an empty string.
                    var array = deviceMsgString.Split(':');
                    payload = array.Select(s => s.Trim()).ToList();
                    break;
                }

                case "GetProfileBytes":
                    payload = FileSerializer.Deserialize(deviceMsgString).ToArray();
                        break;
            }
        }
    }
}
