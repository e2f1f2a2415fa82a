/*
 * Describes the device a test document came from, by type, model, serial number, ids and versions;
 * the two version properties are written under JSON names that differ from their own.
 */
using System;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex
{
    public class AssetInfo : JsonObject
    {
        public String AssetType { get; set; }
        public String Model { get; set; }
        public String SerialNo { get; set; }
        public String UniqueId { get; set; }
        [JsonProperty("swVersion")]
        public String FirmwareVersion { get; set; }
        [JsonProperty("hwVersion")]
        public String HardwareVersion { get; set; }
        public String TechId { get; set; }
    }
}
