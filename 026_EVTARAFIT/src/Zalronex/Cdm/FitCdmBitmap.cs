/*
 * An image as raw bytes with its size and encoding name; Json.NET writes the bytes as Base64 text
 * under dataBase64.
 */
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmBitmap : JsonObject
    {
        [JsonProperty("dataBase64")]
        public byte[] Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Encoding { get; set; }
    }
}
