/*
 * Builds work-order records from a folder. Each *.wof file is read line by line, and lines of the
 * form TAG,value fill the matching property, with address values split into parts. Each User_*.dat
 * file gives a record holding only a job number taken from its file name plus identifiers copied
 * from static values. Those static values are filled by ParseStaticUserXml, so it must run before
 * ParseFolder for the identifiers to appear. Every parse method catches and logs exceptions
 * instead of throwing, and returns whatever it had built up to that point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using FCProCore = EVTARA.FIT.FiberChek.FCProCore;

namespace EVTARA.FIT.FiberChek.BT
{
    public class WOFData
    {
        /// <summary>
        /// ParseLine compares these against the upper-cased first token of a line, so each tag must
        /// stay in upper case or it can never match.
        /// </summary>
        private const string User_Tag = "USER";
        private const string Provider_Tag = "PROVIDER";
        private const string Address_Tag = "ADDRESS";
        private const string Tel_Tag = "TEL";
        private const string LineStatus_Tag = "LINE STATUS";
        private const string CustTarriff_Tag = "CUST TARIFF";
        private const string ProductMnemonic_Tag = "PRODUCT MNEMONIC";
        private const string MaintServiceCode_Tag = "MAINT SERVICE CODE";
        private const string CAPC_Tag = "CAPC";
        private const string RPI_Tag = "RPI INDNOTES";
        private const string Exchange_Tag = "EXCHANGE";
        private const string CustContact_Tag = "CUSTOMER CONTACT DETAILS";
        private const string CustProduct_Tag = "CUSTOMER PRODUCT DETAILS";
        private const string EngNotes_Tag = "ENGINEERS NOTES";
        private const string RoutingDetails_Tag = "ROUTINGDETAILS";
        private const string HazardNotes_Tag = "HAZARDNOTES";
        private const string UIN_Tag = "UIN";
        private const string CSSID_Tag = "CSSID";
        private const string BoatId_Tag = "BOATID";
        private const string Version_Tag = "VERSION";

        public string JobNo { get; private set; }
        public string User { get; private set; }
        public string Provider { get; private set; }
        public WOFAddress Address { get; private set; }
        public string Telephone { get; private set; }
        public string LineStatus { get; private set; }
        public string CustTarriff { get; private set; }
        public string ProductMnemonic { get; private set; }
        public string MaintServiceCode { get; private set; }
        public string CAPC { get; private set; }
        public string RPIIndNotes { get; private set; }
        public string Exchange { get; private set; }
        public string CustomerContactDetails { get; private set; }
        public string CustomerProductDetails { get; private set; }
        public string EngineersNotes { get; private set; }
        public string RoutingDetails { get; private set; }
        public string HazardNotes { get; private set; }
        public string uin { get; private set; }
        public string cssid { get; private set; }
        public string boatid { get; private set; }
        public string daemon { get; private set; }
        public string contact { get; private set; }
        public string Version { get; private set; }

        /// <summary>
        /// These are shared by all instances; ParseStaticUserXml sets them and ParseFolder copies
        /// them into each User_ record.
        /// </summary>
        internal static string StaticUin { get; set; }
        internal static string StaticCssID { get; set; }
        internal static string StaticBoatID { get; set; }
        internal static string StaticDaemon { get; set; }
        internal static string StaticContact { get; set; }

        /// <summary>
        /// A missing file leaves the static values unchanged. DTDs are parsed, but with no resolver
        /// set, so no external resources are loaded.
        /// </summary>
        internal static void ParseStaticUserXml(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                    XDocument doc;
                    using (var reader = XmlReader.Create(filePath, settings))
                        doc = XDocument.Load(reader);

                    //Convert element names to lower case
                    var nodes = doc.DescendantNodes().OfType<XElement>();
                    // Lower-casing every element name lets the lookups below find "ein", "cssid"
                    // and so on whatever their case in the file.
                    foreach (var node in nodes)
                    {
                        node.Name = node.Name.ToString().ToLower();
                    }
                    // If an element is absent, Element returns null and reading Value throws; the
                    // catch then logs it, so the values set before this point are kept and the
                    // later ones are not.
                    StaticUin = doc.Root.Element("ein").Value;
                    StaticCssID = doc.Root.Element("cssid").Value;
                    StaticBoatID = doc.Root.Element("boatid").Value;
                    StaticDaemon = doc.Root.Element("daemon").Value;
                    StaticContact = doc.Root.Element("contact").Value;
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Splits one address value into space-separated parts while keeping RawAddress for
        /// display.
        /// </summary>
        public class WOFAddress
        {
            public string RawAddress { get; private set; }
            public string Address1 { get; private set; }
            public string Address2 { get; private set; }
            public string City { get; private set; }
            public string PostalCode1 { get; private set; }
            public string PostalCode2 { get; private set; }

            public static WOFAddress Parse(string address)
            {
                var waddress = new WOFAddress();
                try
                {
                    waddress.RawAddress = address;
                    // A token is either a run of characters with no whitespace or quotes, or a
                    // whole quoted string with its quotes kept. For example, "\"12 High St\" Town
                    // AB1 2CD" gives four tokens.
                    var regex = new Regex("(?<match>[^\\s\"]+)|(?<match>\"[^\"]*\")");
                    var mc = regex.Matches(address);
                    // With four tokens they fill Address1, City, PostalCode1 and PostalCode2; the
                    // example above gives City = Town. With exactly five, the second token becomes
                    // Address2. With six or more, only the first four tokens are used. With fewer
                    // than four, only RawAddress is set.
                    if (mc.Count >= 4)
                    {
                        var i = 0;
                        waddress.Address1 = mc[i++].Value;
                        if (mc.Count == 5) waddress.Address2 = mc[i++].Value;
                        waddress.City = mc[i++].Value;
                        waddress.PostalCode1 = mc[i++].Value;
                        waddress.PostalCode2 = mc[i++].Value;
                    }
                }
                catch (Exception ex)
                {
                    FCProCore.Logger.Error("Error Parsing WOF Address", ex);
                }
                return waddress;
            }
        }

        /// <summary>
        /// Uses reflection to set every public instance string property to empty, so fields absent
        /// from a file read as "" rather than null. Address is not a string, so it stays null until
        /// an ADDRESS line is seen.
        /// </summary>
        public WOFData()
        {
            //set empty string values
            foreach (var pi in typeof(WOFData).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.PropertyType == typeof(string)))
                try { pi.SetValue(this, string.Empty, null); }
                catch { }
        }

        /// <summary>
        /// A null or missing folder gives an empty list. If anything throws part-way through, the
        /// list built so far is returned.
        /// </summary>
        public static IList<WOFData> ParseFolder(string folderName)
        {
            IList<WOFData> datum = new List<WOFData>();
            try
            {
                if (folderName == null || !Directory.Exists(folderName)) return datum;

                // ParseFile can return null, and that null is added to the list as it is.
                foreach (var fileName in Directory.GetFiles(folderName, "*.wof"))
                    datum.Add(ParseFile(fileName));
                
                // parse the User_ files
                var regex = new Regex("User_.*\\.dat$", RegexOptions.IgnoreCase);
                // GetFiles returns full paths, so the regex is tested against the tail of each
                // path rather than the bare name.
                foreach (var fileName in Directory.GetFiles(folderName, "*.dat"))
                {
                    if (!regex.IsMatch(fileName)) continue;

                    // load new wof

                    var lnew = new WOFData();

                    var jobid = regex.Match(fileName).Value;
                    // Drops the five characters of "User_" and the four of ".dat". For example,
                    // "User_1234.dat" has length 13, so Substring(5, 4) gives "1234".
                    lnew.JobNo = jobid.Substring(5, jobid.Length - 9);

                    // copy ein and cssid from the global static user file
                    if (!string.IsNullOrEmpty(StaticUin)) lnew.uin = StaticUin;
                    if (!string.IsNullOrEmpty(StaticCssID)) lnew.cssid = StaticCssID;
                    if (!string.IsNullOrEmpty(StaticBoatID)) lnew.boatid = StaticBoatID;
                    if (!string.IsNullOrEmpty(StaticDaemon)) lnew.daemon = StaticDaemon;
                    if (!string.IsNullOrEmpty(StaticContact)) lnew.contact = StaticContact;
                    datum.Add(lnew);
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error("Error Parsing WOF folder", ex);
            }
            return datum;
        }

        /// <summary>
        /// Returns null if the file does not exist or opening it throws. If a later line throws,
        /// the partly filled record is returned.
        /// </summary>
        public static WOFData ParseFile(string fileName)
        {
            WOFData wofData = null;
            try
            {
                if (File.Exists(fileName))
                {
                    using (TextReader tr = File.OpenText(fileName))
                    {
                        wofData = new WOFData();
                        // The job number is the file name without its extension; for example,
                        // "A123.wof" gives "A123".
                        wofData.JobNo = Path.GetFileNameWithoutExtension(fileName);
                        var line = tr.ReadLine();
                        while (line != null)
                        {
                            ParseLine(wofData, line);
                            line = tr.ReadLine();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error("Error Parsing WOF File", ex);
            }
            return wofData;
        }

        /// <summary>
        /// Only lines with exactly one comma are used, so a value that itself contains a comma
        /// drops the whole line. The tag is not trimmed, and unknown tags are ignored. A repeated
        /// tag overwrites the earlier value, and values are stored as read, spaces included.
        /// </summary>
        private static void ParseLine(WOFData wofData, string line)
        {
            var tokens = line.Split(',');
            if (tokens.Length == 2)
            {
                var name = tokens[0].ToUpper();
                switch (name)
                {
                    case Provider_Tag: wofData.Provider = tokens[1]; break;
                    case User_Tag: wofData.User = tokens[1]; break;
                    case Address_Tag: wofData.Address = WOFAddress.Parse(tokens[1]); break;
                    case Tel_Tag: wofData.Telephone = tokens[1]; break;
                    case LineStatus_Tag: wofData.LineStatus = tokens[1]; break;
                    case CustTarriff_Tag: wofData.CustTarriff = tokens[1]; break;
                    case ProductMnemonic_Tag: wofData.ProductMnemonic = tokens[1]; break;
                    case MaintServiceCode_Tag: wofData.MaintServiceCode = tokens[1]; break;
                    case CAPC_Tag: wofData.CAPC = tokens[1]; break;
                    case RPI_Tag: wofData.RPIIndNotes = tokens[1]; break;
                    case Exchange_Tag: wofData.Exchange = tokens[1]; break;
                    case CustContact_Tag: wofData.CustomerContactDetails = tokens[1]; break;
                    case CustProduct_Tag: wofData.CustomerProductDetails = tokens[1]; break;
                    case EngNotes_Tag: wofData.EngineersNotes = tokens[1]; break;
                    case RoutingDetails_Tag: wofData.RoutingDetails = tokens[1]; break;
                    case HazardNotes_Tag: wofData.HazardNotes = tokens[1]; break;
                    case UIN_Tag: wofData.uin = tokens[1]; break;
                    case CSSID_Tag: wofData.cssid = tokens[1]; break;
                    case BoatId_Tag: wofData.boatid = tokens[1]; break;
                    case Version_Tag: wofData.Version = tokens[1]; break;
                }
            }
        }
    }
}
