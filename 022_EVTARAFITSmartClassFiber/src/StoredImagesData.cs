using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// FocusMotor Calibration info
    /// </summary>
    public class FocusMotorCalResult
    {
        public double Exposure { get; set; }
        public double MinContrast { get; set; }
        public double Offset { get; set; }
        public Int32 Result { get; set; }

        public override string ToString()
        {
            return String.Format("Focus Motor Calibration Result : Exposure {0} MinContrast {1} Offset {2} Result {3}",this.Exposure, this.MinContrast, this.Offset, this.Result);
        }
        
    }


    /// <summary>
    /// Represents stored group metadata read from the smartclassfiber device.
    /// </summary>
    public class StoredGroupInfo
    {
        /// <summary>
        /// Gets/Sets the Handle
        /// </summary>
        public String Handle { get; set; }

        /// <summary>
        /// Gets/Sets the Group Name 
        /// </summary>
        public String GroupName { get; set; }

        /// <summary>
        /// Parses the fileContents and returns the group entries keyed by handle. 
        /// </summary>
        /// <param name="fileContents">a byte array of characters to be parsed for group entries</param>
        public static Dictionary<String,StoredGroupInfo> ParseFile(byte[] fileContents)
        {
            var returnGroups = new Dictionary<String,StoredGroupInfo>();

            string dataCollection = Encoding.UTF8.GetString(fileContents);

            if (dataCollection.Length > 0)
            {
                string[] dataSet = dataCollection.Split('\r');
                foreach (string data in dataSet)
                {
                    var splitData = data.Trim().Split(new char[] {' '}, 2);
                    if (splitData.Length == 2)
                    {
                        try
                        {
                            var newStoredGroupInfo = new StoredGroupInfo();
                            newStoredGroupInfo.Handle = splitData[0].Trim();
                            // Quotes and spaces are stripped from both ends before escaping, so
                            // embedded quotes are kept.
                            newStoredGroupInfo.GroupName = MiscUtils.EscapeFileName(splitData[1].Trim(' ','"'));
                            if (newStoredGroupInfo.GroupName.Length > 0 && newStoredGroupInfo.Handle.Length > 0)
                            {
                                returnGroups[newStoredGroupInfo.Handle] = newStoredGroupInfo;
                            }
                        }
                        catch (Exception  err)
                        {
                            Logger.Error("Error Parsing Group Information from device.", err);
                        }
                    }
                }
            }

            return returnGroups;
        }

        #region Private Members
        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(StoredImageInfo));
        #endregion
    }

    /// <summary>
    /// Represents stored image metadata read from the smartclassfiber device.
    /// </summary>
    public class StoredImageInfo
    {
        /// <summary>
        /// Gets/Sets the Handle
        /// </summary>
        public String Handle { get; set; }

        /// <summary>
        /// Gets/Sets the Long File Name 
        /// </summary>
        public String LongFileName { get; set; }

        /// <summary>
        /// Gets/Sets the GroupHandle
        /// </summary>
        public String GroupHandle { get; set; }

        /// <summary>
        /// Gets/Sets the Group Name. This property is optionally set from the group name map
        /// </summary>
        public String GroupName { get; set; }

        /// <summary>
        /// Gets/Sets the timestamp
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets/Sets image type
        /// </summary>
        public StoredImageType ImageType { get; set; }

        /// <summary>
        /// Gets/Sets the index of the fiber within its connector (the optional fifth field); -1
        /// when the image is not part of a connector.
        /// </summary>
        public int ConnectorIndex { get; set; } = -1;

        /// <summary>
        /// Parses the fileContents and returns the stored image entries. 
        /// </summary>
        /// <param name="fileContents">a byte array of characters to be parsed for image entries</param>
        /// <param name="groupNameMap">A map of group names</param>
        public static List<StoredImageInfo> ParseFile(byte[] fileContents, IDictionary<String,StoredGroupInfo> groupNameMap)
        {
            var returnImages = new List<StoredImageInfo>();

            string dataCollection = Encoding.UTF8.GetString(fileContents);

            if (dataCollection.Length > 0)
            {
                string[] dataSet = dataCollection.Split('\r');
                foreach (string data in dataSet)
                {
                    var sData = data.Trim();
                    if (sData.Length > 0)
                    {
                        try
                        {
                            var newStoredImageInfo = new StoredImageInfo();
                            var indexOfFileName = sData.IndexOf(' ');
                            // A line starting with a space is not possible after Trim, so the
                            // handle stays null only when the line has no space at all.
                            if (indexOfFileName > 0)
                            {
                                newStoredImageInfo.Handle = sData.Substring(0, indexOfFileName);
                            }

                            // Look for string between double quotes (")
                            int firstIndexQuote = sData.Trim().IndexOf("\"");
                            int lastIndexQuote = sData.Trim().LastIndexOf("\"");

                            if (firstIndexQuote > 0 && lastIndexQuote>0 && lastIndexQuote> firstIndexQuote)
                            {
                                // An empty quoted name falls back to the localized "Fiber".
                                newStoredImageInfo.LongFileName = MiscUtils.EscapeFileName(sData.Trim().Substring(firstIndexQuote+1, lastIndexQuote - (firstIndexQuote + 1)));
                                if (string.IsNullOrEmpty(newStoredImageInfo.LongFileName))
                                {
                                    newStoredImageInfo.LongFileName=LocalizationExtensions.Localize("Fiber");
                                }
                            }

                            // Other parameters are space delimited after the last index of "\""
                            if (sData.Length > lastIndexQuote)
                            {
                                var otherParams=sData.Substring(lastIndexQuote + 1).Split(new []{' '}, StringSplitOptions.RemoveEmptyEntries);
                                if (otherParams.Length >= 4)
                                {
                                    newStoredImageInfo.GroupHandle = otherParams[0].Trim();      // Group Handle
                                    if ((groupNameMap != null) && groupNameMap.ContainsKey(newStoredImageInfo.GroupHandle))
                                    {
                                        newStoredImageInfo.GroupName=MiscUtils.EscapeFileName(groupNameMap[newStoredImageInfo.GroupHandle].GroupName);
                                    }

                                    // Enum.Parse is case-insensitive and throws for an unknown
                                    // type name, which drops the whole line.
                                    newStoredImageInfo.ImageType = (StoredImageType)Enum.Parse(typeof(StoredImageType), otherParams[1], true);

                                    try
                                    {
                                        // If parsing fails the current date/time is used instead
                                        newStoredImageInfo.TimeStamp = Convert.ToDateTime(string.Format("{0} {1}", otherParams[2].Trim(), otherParams[3]), CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception err)
                                    {
                                        Logger.Error(string.Format("Unable to parse date time {0} {1}, using current/date time instead",otherParams[2].Trim(), otherParams[3]),err);
                                        newStoredImageInfo.TimeStamp=DateTime.Now;
                                    }
                                    if (otherParams.Length >= 5)
                                        newStoredImageInfo.ConnectorIndex = otherParams[4].TryParseInt(-1);
                                }
                            }
                            
                            if (IsValid(newStoredImageInfo))
                            {
                                returnImages.Add(newStoredImageInfo);
                            }
                        }
                        catch (Exception err)
                        {
                            Logger.Error("Error Parsing Stored Image info from device.", err);
                        }
                    }
                }
            }

            return returnImages;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid, i.e. was parsed correctly.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        private static bool IsValid(StoredImageInfo storedInfo)
        {
            bool isValid = storedInfo != null &&
                !string.IsNullOrEmpty(storedInfo.LongFileName) &&
                !string.IsNullOrEmpty(storedInfo.Handle);

            if (!isValid)
            {
                Logger.Error("Corrupt stored data, data with handle {0} has invalid information.", storedInfo.Handle);
            }
            return isValid;
        }

        #region Private Members
        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(StoredImageInfo));
        #endregion

    }
}
