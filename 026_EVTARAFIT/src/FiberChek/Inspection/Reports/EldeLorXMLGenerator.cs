/*
 * Produces an XML inspection report for one combined inspection result, and separately seals a
 * saved report file with an MD5 checksum. CreateXMLReportSource writes the report into a
 * MemoryStream with an XmlTextWriter. It pulls in the application version, the selected
 * microscope, user job details, work-order data from the sync folder, power-meter readings, a
 * high-magnification image as base64 text and per-zone defect counts. StampMD5Hash works on a file
 * on disk rather than on that stream: it hashes one text range with a salt and writes the hex
 * digest over a token. GetMd5Hash and Splice are helpers for those two paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;

using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.USBPowerMeter;
using System.Collections;
using System.Text.RegularExpressions;

using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    public class EldeLorXMLGenerator : BaseXMLGenerator
    {
        private const String MD5_Node_Namespace = "S111";
        private const String MD5_Node_XPath = "//S111:hht";
        /// <summary>
        /// Closing tag that ends the text range StampMD5Hash hashes; the range includes this tag
        /// itself.
        /// </summary>
        private const String HHT_END_NODE = "</S111:hht>";
        /// <summary>
        /// Appended to the hashed text after the closing tag, so the digest depends on this value
        /// as well as on the file text.
        /// </summary>
        private const String SALT_32 = "SALT_PLACEHOLDER";

        private const String EncoderAttribute = "encoder";

        /// <summary>
        /// Optional; when null, the calibration, platform and equipment attributes are left out and
        /// the Equipment element holds only its text.
        /// </summary>
        public IMicroscope SelectedMicroscope { get; set; }

        public EldeLorXMLGenerator(IUserInfo userInfo, ReportFormat format)
            : base(userInfo, format)
        { }

        /// <summary>
        /// Expects a report file already on disk that contains an "&lt;S111:session" start, a
        /// closing S111:hht tag and the token EnCoDeRsTrInG. Any exception is logged and swallowed,
        /// such as the one Substring throws when the session start is missing. When the failure
        /// comes before the write, the file is left as it was.
        /// </summary>
        public void StampMD5Hash(String xmlFile)
        {
            try
            {
                String xmlFileContents = File.ReadAllText(xmlFile);
                // Everything before the first session start tag is excluded from the hashed range.
                String hhtElementString = xmlFileContents.Substring(xmlFileContents.IndexOf("<S111:session"));
                // Cuts the range just after the first closing hht tag, so "<S111:session
                // ...>...</S111:hht>rest" becomes "<S111:session ...>...</S111:hht>", then appends
                // the salt.
                hhtElementString = hhtElementString.Remove(hhtElementString.IndexOf(HHT_END_NODE) + HHT_END_NODE.Length) + SALT_32;
                // The digest is computed before the replacement, so a token lying inside the
                // hashed range is hashed in its token form; a checker must put the token back
                // before recomputing. Every occurrence of the token in the file is replaced, not
                // just the first.
                xmlFileContents = xmlFileContents.Replace("EnCoDeRsTrInG", GetMd5Hash(hhtElementString));
                File.WriteAllText(xmlFile, xmlFileContents);
            }
            catch (Exception exp)
            {
                FCProCore.Logger.Error(exp);
            }

        }

          /// <summary>
          /// Hashes the UTF-8 bytes of the input and returns the 16-byte MD5 digest as 32
          /// lower-case hex characters.
          /// </summary>
          string GetMd5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();
            // Convert the input string to a byte array and compute the hash. 
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes 
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data  
            // and format each one as a hexadecimal string. 
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" pads to two digits, so a byte of 10 becomes "0a" rather than "a" and the
                // output length stays fixed.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string. 
            return sBuilder.ToString();

        }
        
        /// <summary>
        /// Writes the FCProBTXML document for one result and returns the MemoryStream with its
        /// position left at the end, so a caller must seek back to 0 before reading it.
        /// </summary>
        public override Stream CreateXMLReportSource(CombinedInspectionResult result, String reportName,
            bool saveSupportFiles, String reportFolder)
        {
            MemoryStream retval = new MemoryStream();
            
            
            // The profile comes from the low-magnification result when present, else from the
            // high-magnification one. It stays null if neither exists, and later elements then use
            // an empty profile name and omit FiberType.
            InspectionProfile profile= null;
            
            if(result.LowMagResult != null )
            {
                profile = result.LowMagResult.Profile;
            }
            else if(result.HighMagResult != null )
            {
                profile = result.HighMagResult.Profile;
            }

            // Takes the 15 characters starting at index 8 of the report file name, so
            // "ABCDEFGH123456789012345XYZ" gives "123456789012345". A name shorter than 23
            // characters makes Substring throw. The value becomes the Equipment serialNumber.
            String entID = System.IO.Path.GetFileNameWithoutExtension(reportName).Substring(8, 15);
                
            
            XmlTextWriter writer = new XmlTextWriter(retval, System.Text.Encoding.UTF8);
            // The writer adds no indentation or line breaks of its own between elements.
            writer.Formatting = System.Xml.Formatting.None;
            writer.WriteStartDocument();
            writer.WriteStartElement("FCProBTXML");
            writer.WriteStartElement("InspectionResult");
            writer.WriteElementString("ReportName", Path.GetFileNameWithoutExtension(reportName));
            // The "s" format is the fixed sortable pattern yyyy-MM-ddTHH:mm:ss whatever the
            // culture, so passing CurrentCulture does not change its layout.
            writer.WriteElementString("InspectionStart", result.InspectionTimeStamp.ToString("s", CultureInfo.CurrentCulture));
            writer.WriteElementString("TimeStamp", DateTime.Now.ToString("s", CultureInfo.CurrentCulture));
            writer.WriteStartElement("ClientId");
            var version = FCProEnvironment.AppVersion;
            String versionBuild = string.Format("{0}.{1}.{2}.{3:d2}", version.Major, version.Minor, version.Build,
                                                version.Revision);
            String versionSoftware = string.Format("{0}.{1}", version.Major, version.Minor);
            writer.WriteAttributeString("buildVersion", versionBuild);
            writer.WriteAttributeString("softwareVersion", versionSoftware);
            writer.WriteAttributeString("buildDate", "");
            writer.WriteValue("ZALRONEX FiberChekPRO");

            writer.WriteEndElement();

            //Support older versions of SmartClass
            if(SelectedMicroscope != null && SelectedMicroscope.Calibration != null)
            {
                writer.WriteStartElement("Calibration");
                writer.WriteAttributeString("date", "");
                String calibrationName = SelectedMicroscope.Calibration.Name;
                if (!MiscUtils.IsNullOrEmpty(calibrationName))
                {
                    // Calibration names longer than 20 characters are cut to their first 20; a
                    // null or empty name leaves the element with no text.
                    writer.WriteValue(calibrationName.Length > 20 ? calibrationName.Substring(0, 20) : calibrationName);
                }
                writer.WriteEndElement();
            }

            //Location, job, circuit
            if(UserInfo != null)
            {
                writer.WriteElementString("POI", UserInfo.Location);
                writer.WriteElementString("JobNo", UserInfo.JobID);
                writer.WriteElementString("CircuitId", UserInfo.CableID);
            }
            
            //Write out comments
            writer.WriteElementString("Notes", result.Comments);
            writer.WriteElementString("TestManufacturer", "EVTARA");
            bool verifiedJob = false;
            
            if(SyncAgentPaths.WOFDir != null)
            {
                // The work-order folder is parsed and indexed by job number, then looked up with
                // the user's job ID; with no UserInfo the lookup is skipped and the job counts as
                // unverified. Two work orders sharing a job number make ToDictionary throw, and
                // nothing here catches it.
                var wofData = UserInfo == null ? null : WOFData.ParseFolder(SyncAgentPaths.WOFDir)
                    .ToDictionary(w => w.JobNo)
                        .Get(UserInfo.JobID);
                verifiedJob = (wofData != null);
                if (verifiedJob)
                {
                    writer.WriteStartElement("WOFData");
                    writer.WriteElementString("CustomerDetails", wofData.CustomerContactDetails);
                    writer.WriteElementString("Provider", wofData.Provider);
                    writer.WriteElementString("Exchange", wofData.Exchange);
                    writer.WriteElementString("CircuitId", wofData.Telephone);

                    writer.WriteElementString("cssId", wofData.cssid);
                    writer.WriteElementString("boatId", wofData.boatid);
                    writer.WriteElementString("DaemonVersion", wofData.daemon);
                    writer.WriteElementString("contact", wofData.contact);
                    // The concrete UserInfo's EIN value, when non-empty, takes precedence over the
                    // uin from the work order.
                    if (UserInfo != null 
                        && UserInfo is UserInfo
                        && !MiscUtils.IsNullOrEmpty(MiscUtils.Cast<UserInfo>(UserInfo).EINField.Value))                            
                        writer.WriteElementString("uin", MiscUtils.Cast<UserInfo>(UserInfo).EINField.Value);
                    else
                        writer.WriteElementString("uin", wofData.uin);

                    writer.WriteEndElement();

                }
                else
                {
                    // With no matching work order, the element is still written but filled from
                    // the static WOFData values, without the customer, provider, exchange and
                    // circuit fields.
                    writer.WriteStartElement("WOFData");
                    writer.WriteElementString("cssId",BT.WOFData.StaticCssID);
                    writer.WriteElementString("boatId", BT.WOFData.StaticBoatID);
                    writer.WriteElementString("DaemonVersion", BT.WOFData.StaticDaemon);
                    writer.WriteElementString("contact", BT.WOFData.StaticContact);
                    if (UserInfo != null
                        && UserInfo is UserInfo
                        && !MiscUtils.IsNullOrEmpty(MiscUtils.Cast<UserInfo>(UserInfo).EINField.Value))
                        writer.WriteElementString("uin", MiscUtils.Cast<UserInfo>(UserInfo).EINField.Value);
                    else
                        writer.WriteElementString("uin", BT.WOFData.StaticUin);
                    writer.WriteEndElement();
                }

                // Written as lower-case "true" or "false". When no work-order folder is set, the
                // WOFData element is omitted entirely and this is "false".
                writer.WriteElementString("VerifiedJobNo", verifiedJob.ToString().ToLower());
            }
            else
            {
                writer.WriteElementString("VerifiedJobNo", false.ToInvariantString().ToLower());
            }
            if (SelectedMicroscope != null)
            {
                writer.WriteElementString("Platform", SelectedMicroscope.ShortName);
            }
            
            writer.WriteElementString("Profile", profile != null ? profile.Name : string.Empty);
            writer.WriteElementString("ResultType", "optical");
            writer.WriteStartElement("Equipment");
            if (SelectedMicroscope != null)
            {
                // serialNumber comes from the report file name, not from the microscope.
                writer.WriteAttributeString("serialNumber", entID);
                var firmwareVersion = SelectedMicroscope.CurrentFirmware;
                String versionFirmware  = string.Format("{0}.{1}", firmwareVersion.Major, firmwareVersion.Minor);
                String versionRevision = string.Format("{0}.{1}.{2}.{3:d2}", firmwareVersion.Major, firmwareVersion.Minor, firmwareVersion.Build, firmwareVersion.Revision);

                writer.WriteAttributeString("firmwareVersion", versionFirmware);
                writer.WriteAttributeString("buildVersion", versionRevision);
                writer.WriteAttributeString("shortName", SelectedMicroscope.ShortName);
            }
            writer.WriteValue("FiberChekPRO");

            writer.WriteEndElement();
            // Whole seconds since the Unix epoch, but measured from local DateTime.Now, so the
            // value is offset by the time zone; Convert.ToInt32 rounds to the nearest second.
            TimeSpan t = DateTime.Now - new DateTime(1970, 1, 1);
            writer.WriteElementString("randomValue", Convert.ToInt32(t.TotalSeconds).ToString());
           
            //This is a new behavior where we have the PowerReadings element appear always
            writer.WriteStartElement("PowerReadings");
            // Reading ids are 1-based and follow the order of LinkedOPMReadings, so two readings
            // get ids 1 and 2; with no readings the PowerReadings element is written empty.
            Int32 powerReadingsWritten = 1;
            foreach (var opmReading in result.LinkedOPMReadings)
            {
                writer.WriteStartElement("PowerReading");                
                writer.WriteAttributeString("id", powerReadingsWritten.ToString(CultureInfo.InvariantCulture));
                // Reference-mode readings are relative values in dB and the others are absolute
                // power in dBm; the unit attribute below follows the same flag.
                writer.WriteAttributeString("type", opmReading.IsRefMode ? "ref" : "absolutePower");
                writer.WriteElementString("Result", "NA");                
                // Invariant culture keeps "." as the decimal separator whatever the machine's
                // locale.
                writer.WriteElementString("Wavelength", opmReading.Wavelength.ToString(CultureInfo.InvariantCulture));
                writer.WriteStartElement("Reading");                
                writer.WriteAttributeString("unitType", opmReading.IsRefMode ? "dB" : "dBm");
                writer.WriteValue(opmReading.Reading.ToString(CultureInfo.InvariantCulture));                                                
                writer.WriteEndElement();
                writer.WriteEndElement();
                powerReadingsWritten++;
            }
            writer.WriteEndElement();
            //Save all inspection results

            writer.WriteStartElement("Inspections");
            // write single fiber
          
            var inspections = new List<CombinedInspectionResult>();
            // The list holds only this one result, so the loop body runs once and TestNumber and
            // FiberNumber are fixed at 1.
            inspections.Add(result);
            foreach (var currResult in inspections)
            {
                writer.WriteStartElement("Inspection");

                writer.WriteElementString("Result", currResult.CombinedEvaluation.PassesAll ? "Pass" : "Fail");

                if (profile != null)
                {
                    writer.WriteElementString("FiberType", profile.FiberType.ToInvariantString());
                }
                writer.WriteElementString("Comment", currResult.Comments);

                UserInfo userInfo = this.UserInfo as UserInfo;
                if (userInfo != null)
                {
                    // Written only when UserInfo is the concrete UserInfo type, even though the
                    // value is read through the interface property.
                    writer.WriteElementString("ID", UserInfo.FiberID.ToString());
                }
                writer.WriteElementString("TestNumber", "1");
                writer.WriteElementString("FiberNumber", "1");
                writer.WriteElementString("InspectionStart", result.InspectionTimeStamp.ToString("s", CultureInfo.CurrentCulture));

                writer.WriteStartElement("InspectionImage");
                // The attribute names a .jpg built from the report name, while the image itself is
                // embedded below as base64 text.
                writer.WriteAttributeString("filename", Path.GetFileNameWithoutExtension(reportName) + ".jpg");
                writer.WriteAttributeString("dateTime", DateTime.Now.ToString("s", CultureInfo.CurrentCulture));
                writer.WriteAttributeString("fileType", "JPG");
                writer.WriteAttributeString("encoding", "Base64");
                writer.WriteAttributeString("profile", profile != null ? profile.Name : string.Empty);
                if (SelectedMicroscope != null && SelectedMicroscope.Calibration != null)
                {
                    writer.WriteAttributeString("installationType", SelectedMicroscope.Calibration.Name);
                }

                // Only a high-magnification image is embedded; a result with only a
                // low-magnification image gets an InspectionImage element with attributes but no
                // content.
                if (currResult.HighMagResult != null && currResult.HighMagResult.Image != null)
                {
                    //Send the HighMag result
                    String mojoImageB64 = GetBase64ImageAsJpg(currResult.HighMagResult.Image);
                    // The base64 text is broken into lines of 60 characters, each followed by
                    // Environment.NewLine.
                    IEnumerable<String> spliced = Splice(mojoImageB64, 60);
                    foreach (String spl in spliced)
                    {
                        writer.WriteString(spl);
                        writer.WriteString(Environment.NewLine);
                    }
                }   
              
                writer.WriteEndElement();

                //Write out evaluation for current result
                if (currResult.CombinedEvaluation != null)
                {
                    writer.WriteStartElement("Zones");
                    for (Int32 k = 0; k < currResult.CombinedEvaluation.Zones.Count; k++)
                    {
                        ZoneEvaluationResult zone = currResult.CombinedEvaluation.Zones[k];
                        writer.WriteStartElement("Zone");
                        writer.WriteAttributeString("defects", zone.TotalDefectCount.ToInvariantString());
                        writer.WriteAttributeString("scratches", zone.TotalScratchCount.ToInvariantString());
                        // Zones are numbered from 1 in evaluation order, so the third zone's text
                        // is "3".
                        writer.WriteValue((k+1).ToInvariantString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                
                writer.WriteEndElement();
            }

            // Closes Inspections, InspectionResult and the FCProBTXML root, in that order.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
            retval.Flush();
            return retval;
        }

        public IEnumerable<String> Splice(String str, int chunkSize)
        {
            // Splits after every chunkSize characters: the lookbehind matches where exactly
            // chunkSize characters follow the end of the previous match. For example, "abcdefgh"
            // with 3 gives "abc", "def", "gh".
            return new List<String>(Regex.Split(str, "(?<=\\G.{" + chunkSize + "})"));
        }
    }
}
