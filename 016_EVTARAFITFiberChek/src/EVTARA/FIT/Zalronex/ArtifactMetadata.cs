using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.Zalronex
{
    /// <summary>
    /// Describes a file uploaded to an asset. CreationTime is Unix time in milliseconds,
    /// Latitude and Longitude are millionths of a degree.
    /// </summary>
    public class ArtifactMetadata : JsonObject
    {
        public string Name { get; set; }
        public string FileUri { get; set; }
        public long CreationTime { get; set; }
        public string FileType { get; set; }
        public string MimeType { get; set; }
        public string Result { get; set; }
        public string TechId { get; set; }
        public long? Latitude { get; set; }
        public long? Longitude { get; set; }
        public string Location { get; set; }

        /// <summary>
        /// Replace an artifact of the same name instead of adding another.
        /// </summary>
        public bool? Overwrite { get; set; }

        /// <summary>
        /// Optional free-form details.
        /// </summary>
        public JObject Info { get; set; }
    }
}
