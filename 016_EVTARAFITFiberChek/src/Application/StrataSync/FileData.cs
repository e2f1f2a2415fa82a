/*
 * Describes one file prepared for upload: its relative name, raw bytes, length, a category type, a
 * MIME format, a timestamp and optional operator, GPS and summary fields. The path-based
 * constructor reads the bytes from disk and derives type, format and timestamp from the name and
 * the last write time. For report-like extensions it then overwrites some of those values from a
 * metadata map the caller has already parsed. The second constructor takes every value as given.
 * After construction only the name and contents can be changed, through their setters.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST;
using log4net;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public class FileData
    {
        private static readonly ILog Logger = LogManager.GetLogger("FileData");

        private String _fullPath;
        private String _name;
        private byte[] _contents;
        private int _length;
        private int _tag;
        private String _type;
        private String _format;
        private String _timestamp;
        private String _techId;
        /// <summary>
        /// Latitude and longitude are stored as degrees times one million, rounded to a whole
        /// number, so 45.5 is kept as 45500000; 0 means no value was given.
        /// </summary>
        private long _latitude;
        private long _longitude;
        /// <summary>
        /// Comma-separated key=value summary built by populateMetadata; it stays empty when no
        /// metadata applies.
        /// </summary>
        private String _info;

        /// <summary>
        /// Every occurrence of baseDirPath is removed from the path to form the name, so base /root
        /// with file /root/Logs/x.txt gives /Logs/x.txt, which getFileType maps to TESTDATA.LOGS.
        /// </summary>
        public FileData(String filePath, String baseDirPath, IPropertyMap parsedMetadata)
        {
            _fullPath = filePath;
            _name = filePath.Replace(baseDirPath, "");

            FileInfo f = new FileInfo(_fullPath);
            // The length is read before the file is opened and narrowed to int; the buffer below
            // is sized from it.
            _length = (int)f.Length;

            FileStream fileStream = null;
            // A failure to open or read is logged and swallowed; the remaining fields are still
            // set, and _contents stays null if the open itself failed.
            try
            {
                // The file is opened for reading only and must already exist.
                fileStream = new FileStream(_fullPath, FileMode.Open, FileAccess.Read);
                _contents = new byte[_length];
                Int32 read = fileStream.Read(_contents, 0, _length);
            }
            catch (Exception e)
            {
                Logger.Error("FileData.FileData:", e);
            }
            finally
            {
                // The stream is closed on both paths; it is null only when the open threw.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            // These defaults hold for files without metadata: tag 0, type and format from the
            // relative name, timestamp from the UTC last write time, and empty or zero operator,
            // location and info.
            _tag = 0;
            _type = getFileType(_name);
            _format = getFileFormat(_name);
            _timestamp = getTimestamp(_fullPath);
            _techId = "";
            _latitude = 0;
            _longitude = 0;
            _info = ""; //result,details,cust,co,loc,proj,wo

            // Only these five extensions take metadata, and the suffix test is case-sensitive, so
            // .PDF does not qualify.
            if (_name.EndsWith(".html") || _name.EndsWith(".pdf") || _name.EndsWith(".opm")
                || _name.EndsWith(".csv") || _name.EndsWith(".png"))
            {
                populateMetadata(_fullPath, parsedMetadata);
                // CSV files get their file-system timestamp back after populateMetadata, so a
                // Timestamp entry in the metadata never applies to them, while their type,
                // operator, location and info still do.
                if (_name.EndsWith(".csv"))
                {
                    _timestamp = getTimestamp(_fullPath);
                }
            }
        }

        public FileData(String fullPath, String name, byte[] contents, int length, int tag, String type, String format, String timestamp, String techId, long latitude, long longitude, String info)
        {
            _fullPath = fullPath;
            _name = name;
            _contents = contents;
            _length = length;
            _tag = tag;
            _type = type;
            _format = format;
            _timestamp = timestamp;
            _techId = techId;
            _latitude = latitude;
            _longitude = longitude;
            _info = info;
        }

        public String getFullPath()
        {
            return _fullPath;
        }

        public String getName()
        {
            return _name;
        }

        public void setName(String name)
        {
            _name = name;
        }

        public byte[] getContents()
        {
            return _contents;
        }

        public void setContents(byte[] contents)
        {
            _contents = contents;
        }

        public int getLength()
        {
            return _length;
        }

        public int getTag()
        {
            return _tag;
        }

        public String getType()
        {
            return _type;
        }

        public String getFormat()
        {
            return _format;
        }

        public String getTimestamp()
        {
            return _timestamp;
        }

        public String getTechId()
        {
            return _techId;
        }

        public long getLatitude()
        {
            return _latitude;
        }

        public long getLongitude()
        {
            return _longitude;
        }

        public String getInfo()
        {
            return _info;
        }

        /// <summary>
        /// Checks the markers in a fixed order and returns the first match, so a name containing
        /// both /Archives/ and PON is TESTDATA, not TESTDATA.PON. Folder markers need forward
        /// slashes and exact case; PON and MSCOPE match anywhere in the name.
        /// </summary>
        private String getFileType(String filePath)
        {
            if (filePath.Contains("/Calibrations/"))
            {
                return "CONFIG.CALIBRATION";
            }
            else if (filePath.Contains("/Profiles/"))
            {
                return "CONFIG.PROFILE";
            }
            else if (filePath.Contains("/Diagnostics/"))
            {
                return "TESTDATA.DIAGNOSTIC";
            }
            else if (filePath.Contains("/strataSync/"))
            {
                return "TESTDATA.SYSTEM";
            }
            else if (filePath.Contains("/Archives/"))
            {
                return "TESTDATA";
            }
            else if (filePath.Contains("/Logs/"))
            {
                return "TESTDATA.LOGS";
            }
            else if (filePath.Contains("PON"))
            {
                return "TESTDATA.PON";
            }
            else if (filePath.Contains("MSCOPE"))
            {
                return "TESTDATA.MSCOPE";
            }
            else
            {
                return "TESTDATA.UNKNOWN";
            }
        }

        /// <summary>
        /// Maps the extension to a MIME type by case-sensitive suffix; any other extension,
        /// including .opm, falls back to application/octet-stream.
        /// </summary>
        private String getFileFormat(String filePath)
        {
            if (filePath.EndsWith(".xml"))
            {
                return "text/xml";
            }
            else if (filePath.EndsWith(".html"))
            {
                return "text/html";
            }
            else if (filePath.EndsWith(".csv"))
            {
                return "text/csv";
            }
            else if (filePath.EndsWith(".pdf"))
            {
                return "application/pdf";
            }
            else if (filePath.EndsWith(".png"))
            {
                return "image/png";
            }
            else if (filePath.EndsWith(".txt"))
            {
                return "text/plain";
            }
            else
            {
                return "application/octet-stream";
            }
        }

        /// <summary>
        /// Formats the file's last write time in UTC as yyyy-MM-ddTHH:mm:ss and appends a literal
        /// Z.
        /// </summary>
        private String getTimestamp(String filePath)
        {
            String timestamp = String.Empty;
            timestamp = File.GetLastWriteTimeUtc(filePath).ToString("yyyy-MM-dd\'T\'HH:mm:ss") + "Z";
            return timestamp;
        }

        /// <summary>
        /// Overrides the defaults from the parsed map; an empty map changes nothing and returns
        /// false. Parse errors from the GPS or timestamp values are caught neither here nor in the
        /// constructor, so they reach whoever builds the FileData.
        /// </summary>
        private bool populateMetadata(String filePath, IPropertyMap parsedMetadata)
        {
            if (parsedMetadata.Count() == 0)
            {
                return false;
            }

            // FileType replaces the path-derived type only when present, whereas OperatorID always
            // resets the operator ID, to an empty string when it is absent.
            if (parsedMetadata.CanGetString("FileType"))
            {
                _type = parsedMetadata.GetString("FileType");
            }
            _techId = parsedMetadata.CanGetString("OperatorID") ? parsedMetadata.GetString("OperatorID") : "";
            String gpsLocation = parsedMetadata.CanGetString("GPSLocation") ? parsedMetadata.GetString("GPSLocation") : null;
            if (gpsLocation != null)
            {
                // GPSLocation is read as latitude,longitude in invariant-culture numbers. NA in
                // either position leaves that coordinate at 0, and a value with no comma sets only
                // the latitude. For example, 45.5,-73.25 gives 45500000 and -73250000.
                String[] tokens = gpsLocation.Split(new Char[] { ',' });
                if (!tokens[0].Equals("NA"))
                {
                    double d = (Double.Parse(tokens[0], CultureInfo.InvariantCulture) * 1000000.0);
                    _latitude = Convert.ToInt64(d);
                }
                if (tokens.Length > 1 && !tokens[1].Equals("NA"))
                {
                    double d = (Double.Parse(tokens[1], CultureInfo.InvariantCulture) * 1000000.0);
                    _longitude = Convert.ToInt64(d);
                }
            }
            // Builds the info text from up to seven entries in a fixed order, and commas inside
            // values become semicolons so they cannot be read as separators. Result PASS with
            // customer "A, B" gives result=PASS,cust=A; B. Every entry after result carries its
            // own leading comma, so without a result the text starts with a comma.
            _info = "";
            String result = parsedMetadata.CanGetString("OverallResult") ? parsedMetadata.GetString("OverallResult") : null;
            if (!String.IsNullOrWhiteSpace(result))
            {
                _info += "result=" + result;
            }
            String details = parsedMetadata.CanGetString("ResultDetails") ? parsedMetadata.GetString("ResultDetails") : null;
            if (!String.IsNullOrWhiteSpace(details))
            {
                _info += ",details=" + details.Replace(',', ';');
            }
            String customer = parsedMetadata.CanGetString("Customer") ? parsedMetadata.GetString("Customer") : null;
            if (!String.IsNullOrWhiteSpace(customer))
            {
                _info += ",cust=" + customer.Replace(',', ';');
            }
            String companyName = parsedMetadata.CanGetString("CompanyName") ? parsedMetadata.GetString("CompanyName") : null;
            if (!String.IsNullOrWhiteSpace(companyName))
            {
                _info += ",co=" + companyName.Replace(',', ';');
            }
            String location = parsedMetadata.CanGetString("Location") ? parsedMetadata.GetString("Location") : null;
            if (!String.IsNullOrWhiteSpace(location))
            {
                _info += ",loc=" + location.Replace(',', ';');
            }
            String projectName = parsedMetadata.CanGetString("ProjectName") ? parsedMetadata.GetString("ProjectName") : null;
            if (!String.IsNullOrWhiteSpace(projectName))
            {
                _info += ",proj=" + projectName.Replace(',', ';');
            }
            String workOrder = parsedMetadata.CanGetString("JobID") ? parsedMetadata.GetString("JobID") : null;
            if (!String.IsNullOrWhiteSpace(workOrder))
            {
                _info += ",wo=" + workOrder.Replace(',', ';');
            }
            // A string Timestamp may be Unix time or any text DateTimeOffset.Parse accepts under
            // the current culture; a stored date is used directly. Either way it is written as
            // yyyy-MM-ddTHH:mm:ss plus the offset, such as +02:00, unlike the Z form used for file
            // times.
            if (parsedMetadata.GetPropertyType("Timestamp") == SSTType.String)
            {
                if (parsedMetadata.CanGetString("Timestamp"))
                {
                    String timestamp = parsedMetadata.GetString("Timestamp");
                    DateTimeOffset dateTime = (MiscUtils.IsUnixTimeString(timestamp)) ? MiscUtils.FromUnixTimeString(timestamp) : DateTimeOffset.Parse(timestamp);
                    _timestamp = dateTime.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz");
                }
            }
            else
            {
                if (parsedMetadata.CanGetDate("Timestamp"))
                {
                    DateTimeOffset timestamp = parsedMetadata.GetDate("Timestamp");
                    _timestamp = timestamp.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz");
                }
            }

            return true;
        }

    }
}
