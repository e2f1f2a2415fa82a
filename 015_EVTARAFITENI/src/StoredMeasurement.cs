using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Base class with storage-related data shared by all measurements.
    /// </summary>
    public abstract class StoredMeasurement
    {
        public StoredMeasurement()
        {
            Resources = new List<string>();
        }

        /// <summary>
        /// The measurement application that generated these results.
        /// </summary>
        public string AppName { get; protected internal set; }

        /// <summary>
        /// Version number of the measurement application that generated these results.
        /// This value is determined by the data provider; can be <see cref="string.Empty"/>.
        /// </summary>
        public string Version { get; protected internal set; }

        /// <summary>
        /// Timestamp of the storage file indicating time measurements were stored.
        /// </summary>
        public DateTime Timestamp { get; protected internal set; }

        /// <summary>
        /// Measurement name, equal to FiberID
        /// </summary>
        public string Note { get; protected internal set; }

        /// <summary>
        /// Measurement destination, true if measurements in continuous storage mode
        /// </summary>
        public bool IsLinked { get; protected internal set; }

        /// <summary>
        /// Name under which data was stored.
        /// </summary>
        public string FiberID { get; protected internal set; }

        /// <summary>
        /// Internal name beginning "DATA_".
        /// </summary>
        public string InternalID { get; protected internal set; }

        /// <summary>
        /// Folder containing this measurements.
        /// </summary>
        public string ProjectName { get; protected internal set; }

        /// <summary>
        /// Additional data specific to measurement type, for internal use only.
        /// </summary>
        public IList<string> Resources { get; private set; }


        internal virtual void PopulateFrom(IDictionary<string, string> fields)
        {
            // Missing keys leave the matching property null, and a missing timestamp leaves
            // Timestamp at DateTime.MinValue.
            AppName = fields.Get("APPNAME");
            ProjectName = fields.Get("PROJECT");
            Version = fields.Get("VERSION");
            var str = fields.Get("TIMESTAMP");
            if (str != null)
                Timestamp = DateTime.Parse(str);
            str = fields.Get("RESOURCES");
            if (str != null)
                ((List<string>)Resources).AddRange(str.Split(','));
            // Only the exact value "1" marks the measurement as linked; a missing key or any other
            // value gives false.
            IsLinked = ((fields.Get("/STOR_LNK") == "1") ? true : false);
            Note = fields.Get("/STOR_NOTE");

            // Every field, including those already read above, is passed on to the override.
            // Multi-part values are split on commas and the first part is passed as the value; a
            // null value gives null for both.
            foreach (var fieldKey in fields.Keys) {
                str = fields[fieldKey];
                string[] valueParts = null;
                if (str != null) {
                    valueParts = str.Split(',');
                    str = valueParts[0];
                }
                PopulateFrom(fieldKey, str, valueParts);
            }
        }

        /// <summary>
        /// The default does nothing, so fields a derived class does not recognise are ignored.
        /// </summary>
        protected virtual void PopulateFrom(string fieldKey, string fieldValue, string[] valueParts)
        {
            // Override to parse any measurement-specific data.
        }
    }
}
