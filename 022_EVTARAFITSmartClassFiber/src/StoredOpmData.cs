using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.USBPowerMeter;
using System.Globalization;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Represents the data structure send from an OPMService to this class from a saved CSV file stored on PPM
    /// </summary>
    public class StoredOPMData
    {
        /// <summary>
        /// The max record length for each record. From Header
        /// </summary>
        public uint MaxRecordLen { get; internal set; }
        /// <summary>
        /// List of records. From Header
        /// </summary>
        public uint NumRecords { get; internal set; }
        /// <summary>
        /// Version to be able to handle new CSV files in the future. From Header
        /// </summary>
        public uint Version { get; internal set; }

        /// <summary>
        /// Records and Fields accumulate across ParseRecords calls and are never cleared here.
        /// </summary>
        private List<OPMRecord> m_Records = new List<OPMRecord>();
        private Dictionary<string, int> m_Fields = new Dictionary<string, int>();

        public StoredOPMData()
        {
            Version = 1;
            NumRecords = 0;
            MaxRecordLen = 0;
        }

        // NNN,MaxLen,ver,Date,Time,Power,Units,Ref(dBm),Limit,Wavelength(nm),Frequency(Hz),Model,DevID 

        public void ParseRecords(List<string> records)
        {
            // Only version 2 is parsed; with the default version 1 this call adds nothing.
            if (Version == 2)
            {
                for (int i = 0; i < records.Count; i++)
                {
                    string record = records[i];
                    // The header row maps each column name to its position, e.g. "Date,Time,Power"
                    // gives Date=0, Time=1, Power=2.
                    if (record.StartsWith("Date"))
                    {
                        string[] fields = record.Split(',');
                        int index = 0;
                        foreach (string f in fields)
                        {
                            // Add throws on a repeated column name or a second header row.
                            Fields.Add(f, index++);
                        }
                    }
                    else if (record.Length > 0 && Char.IsDigit(record[0]))
                    {
                        // Can add null when a row's column count differs from the header.
                        Records.Add(ParseCSVData(record, Fields));
                    }
                }
            }
        }

        // It is expected that data in the file will be in the following format
        // NNN=,ddd,dddddddd,dddddddd, for ver & maxreclen & (Num Records)
        //             1    11       20
        //
        private int ParseNameValue(string curInfo)
        {
            int res = 0;

            // Returns 0 when there is no '=' or the value after it is not an integer; for example
            // "NNN=12" gives 12.
            int idx_eq = curInfo.IndexOf("=");
            if (idx_eq >= 0 && idx_eq < curInfo.Length)
            {
                string val = curInfo.Substring(idx_eq + 1);
                res = val.TryParseInt(0);
            }
            return res;
        }

        /// <summary>
        /// The Results
        /// </summary>
        public List<OPMRecord> Records
        {
            get { return m_Records; }
        }

        public Dictionary<string, int> Fields
        {
            get { return m_Fields; }
        }

        /// <summary>
        /// Parses data in CSV format.
        /// </summary>
        /// <param name="csvRecord">A comma separated record whose fields are located through fieldInfo.</param>
        /// <param name="fieldInfo"></param>
        public static OPMRecord ParseCSVData(string csvRecord, Dictionary<string, int> fieldInfo)
        {
            // Fields are split on every comma, so a value containing a comma breaks the column
            // count and yields null.
            string[] strs = csvRecord.Split(',');
            if (strs.Length == fieldInfo.Count)
            {
                double power = 0.0;
                string unit = String.Empty;
                int wavelength = 0;
                int frequency = 0;

                DateTime timestamp = DateTime.MinValue;
                string date = GetField(strs, fieldInfo, "Date");
                string time = GetField(strs, fieldInfo, "Time");
                // Expects Date as yyyyMMdd and Time as 8 characters, for example 20200131 and
                // 12:30:45; any other length keeps DateTime.MinValue.
                if (date.Length == 8 && time.Length == 8)
                {
                    try
                    {
                        timestamp = Convert.ToDateTime(string.Format("{0}/{1}/{2} {3}", date.Substring(0, 4), date.Substring(4, 2), date.Substring(6, 2), time), CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        // An unparsable date falls back to the current time, not to MinValue.
                        timestamp = DateTime.Now;
                    }
                }


                power = GetField(strs, fieldInfo, "Power").TryParseDouble(0.0);
                unit = GetField(strs, fieldInfo, "Units");
                // A missing or invalid reference power or limit becomes NaN, so it is distinct
                // from a real 0.
                double refPower = GetField(strs, fieldInfo, "Ref(dBm)").TryParseDouble(double.NaN);
                double limit = GetField(strs, fieldInfo, "Limit").TryParseDouble(double.NaN);
                wavelength = GetField(strs, fieldInfo, "Wavelength(nm)").TryParseInt(0);
                string freqStr = GetField(strs, fieldInfo, "Frequency(Hz)");
                // A case-insensitive "AUTO" frequency leaves frequency at 0 and sets the auto flag
                // instead.
                bool isAuto = String.Compare(freqStr, "AUTO", true) == 0;
                if (!isAuto)
                {
                    frequency = freqStr.TryParseInt(0);
                }
                string model = GetField(strs, fieldInfo, "Model");
                string id = GetField(strs, fieldInfo, "DevID");

                return new OPMRecord(timestamp, power, unit, refPower, limit, wavelength, frequency, isAuto, model, id, ReadingValueType.Unknown);
            }
            return null;
        }

        /// <summary>
        /// A missing column or short row gives an empty string, never null.
        /// </summary>
        private static string GetField(string[] fields, Dictionary<string, int> fieldInfo, string key)
        {
            string res = string.Empty;
            if (fieldInfo.ContainsKey(key) && fields.Length > fieldInfo[key])
            {
                res = fields[fieldInfo[key]];
            }
            return res;
        }
    }
}
