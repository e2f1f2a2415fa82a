/*
 * Turns a block of device metadata text into a read-only record of display name, image and report
 * formats, focus data, timestamp and connector-test fields. All setters are private, so Parse is
 * the only way to fill them. The text is split on carriage returns. Each line's first word is the
 * keyword and the rest is its value; unknown keywords and lines without a value are skipped. A
 * repeated keyword overwrites the earlier value.
 */
using System;
using System.Linq;
using System.Globalization;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.SmartClassFiber
{
    public class StorageMetadata
    {
        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(StoredImageInfo));
        public string DisplayName { get; private set; }
        public ImageFormat ImportFormat { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public StoredInspectionFormat InspectionFormat { get; private set; }
        public double FocusValue { get; private set; }
        public int FocusRegion { get; private set; }
        public string OpticalSetting { get; private set; }
        public string Connector { get; private set; }
        public int NumFibers { get; private set; }
        public int NumCols { get; private set; }
        public int NumRows { get; private set; }
        public int Result { get; private set; }
        /// <summary>
        /// The state of each fiber of a connector test (FIBERSTATES, one number per fiber); null when the
        /// metadata has none.
        /// </summary>
        public ConnTestFiberState[] ConnTestFiberStates { get; private set; }

        /// <summary>
        /// A null metadata string throws at Split; an empty one yields a record holding only the
        /// defaults.
        /// </summary>
        public static StorageMetadata Parse(string metadata)
        {
            // FocusRegion defaults to 4 when no FOCUSREGION line appears; the other numbers
            // default to 0 and the strings to null.
            var storageMetadata = new StorageMetadata { FocusRegion = 4 };
            var lines = metadata.Split('\r');
            string date = null;
            string time = null;
            foreach (var line in lines)
            {
                // The limit of 2 keeps spaces inside the value, so CONNECTOR "MPO 12" gives
                // keyword CONNECTOR and value "MPO 12" with quotes. Trimming the keyword strips a
                // '\n' left over from CRLF text.
                var nameValues = line.Split(new []{ ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (nameValues.Length >= 2)
                {
                    var value = nameValues[1].Trim();
                    switch (nameValues[0].Trim())
                    {
                        case "DISPLAYNAME":
                            // Uses the untrimmed value: quotes are removed, then the result goes
                            // through EscapeFileName.
                            storageMetadata.DisplayName = nameValues[1].Replace("\"", string.Empty).EscapeFileName();
                            break;
                        case "FCPROIMAGEFILETYPE":
                            // The match is case-sensitive, and any value other than BMP or JPG
                            // becomes PNG.
                            storageMetadata.ImportFormat = value == "BMP" ? ImageFormat.BMP : (value == "JPG" ? ImageFormat.JPG : ImageFormat.PNG);
                            break;
                        case "FCPROREPORTFORMAT":
                            // Matches the enum name case-insensitively; an unknown name throws
                            // ArgumentException out of Parse.
                            storageMetadata.InspectionFormat = (StoredInspectionFormat)Enum.Parse(typeof(StoredInspectionFormat), value, true);
                            break;
                        case "DATESTAMP":
                            date = value;
                            break;
                        case "TIMESTAMP":
                            time = value;
                            break;
                        case "FOCUSVALUE":
                            // A non-integer value throws FormatException. The value is scaled by
                            // 255, so 204 gives 0.8.
                            storageMetadata.FocusValue = int.Parse(value, CultureInfo.InvariantCulture) / 255.0;
                            break;
                        case "FOCUSREGION":
                            storageMetadata.FocusRegion = int.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        // The connector test keywords of a connector (multi-fiber) inspection.
                        case "OPTICALSETTING":
                            storageMetadata.OpticalSetting = value;
                            break;
                        case "CONNECTOR":
                            storageMetadata.Connector = value.Replace("\"", string.Empty);
                            break;
                        case "NUMFIBERS":
                            storageMetadata.NumFibers = value.TryParseInt(0);
                            break;
                        case "NUMCOLS":
                            storageMetadata.NumCols = value.TryParseInt(0);
                            break;
                        case "NUMROWS":
                            storageMetadata.NumRows = value.TryParseInt(0);
                            break;
                        case "RESULT":
                            storageMetadata.Result = value.TryParseInt(0);
                            break;
                        case "FIBERSTATES":
                            // Splits the value on spaces and casts each number to
                            // ConnTestFiberState, so "1 0 2" gives three states. The cast accepts
                            // numbers that are not defined enum members.
                            storageMetadata.ConnTestFiberStates = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(v => (ConnTestFiberState)v.TryParseInt(0)).ToArray();
                            break;
                    }
                }
            }
            // TimeStamp is set only when both DATESTAMP and TIMESTAMP appear; otherwise it keeps
            // DateTime's default value.
            if (date != null && time != null)
            {
                try
                {
                    storageMetadata.TimeStamp = Convert.ToDateTime(date + " " + time, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    // An unparsable date and time is logged and replaced with the local current
                    // time instead of failing the whole parse.
                    Logger.Error(string.Format("Unable to parse date time {0} {1}, using current/date time instead", date, time), ex);
                    storageMetadata.TimeStamp = DateTime.Now;
                }
            }
            return storageMetadata;
        }
    }
}
