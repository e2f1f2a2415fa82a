/*
 * An immutable position: latitude and longitude, with optional altitude, accuracy and time.
 */
using System;
using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex
{
    public class GeolocationInfo : JsonObject
    {
        /// <summary>
        /// The two-value form leaves altitude, accuracy and timestamp null.
        /// </summary>
        public GeolocationInfo(double latitude, double logitude) : this(latitude, logitude, null, null, null) { }

        /// <summary>
        /// Marks the constructor Json.NET calls when reading; optional values missing from the JSON
        /// arrive as null.
        /// </summary>
        [JsonConstructor]
        public GeolocationInfo(double latitude, double logitude, double? altitude, double? accuracy, DateTime? timestamp)
        {
            Latitude = latitude;
            Longitude = logitude;
            Altitude = altitude;
            Accuracy = accuracy;
            Timestamp = timestamp;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double? Altitude { get; private set; }
        public double? Accuracy { get; private set; }
        public DateTime? Timestamp { get; private set; }
    }
}
