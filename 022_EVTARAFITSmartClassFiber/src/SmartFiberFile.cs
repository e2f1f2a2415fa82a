/*
 * Holds a named byte payload with a type byte and a status, and converts device profile text to
 * and from a dictionary. ParseProfileData reads UTF-8 text one carriage-return-separated line at a
 * time. It takes each line's first token as the key and stores a typed value, gathering every
 * "zon" line into a nested map of zone number to zone settings under "Zones". UnparseProfileData
 * walks such a dictionary and writes the same line formats back, so its output can be fed to
 * ParseProfileData again. Keys and zone parameters that neither switch knows are dropped in both
 * directions.
 */
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System;
using System.Collections.Generic;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.Logging;
using System.Globalization;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.SmartClassFiber {
    /// <summary>
    /// A file carries raw bytes plus a name, and the profile helpers are static and share no state
    /// with instances.
    /// </summary>
    public class SmartFiberFile {
        /// <summary>
        /// Kept as given; within this class it is read only by ToString.
        /// </summary>
        public byte Type { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// May be null, which ToString reports as size 0; CreateVideoImage passes it on unchanged.
        /// </summary>
        public byte[] Data { get; set; }

        public SmartFiberFileStatus Status { get; set; }

        /// <summary>
        /// Hands Data to SCFMessageProcessor.CreateVideoFrame; nothing here checks that Data holds
        /// a frame.
        /// </summary>
        public VideoImage CreateVideoImage() {
            return SCFMessageProcessor.CreateVideoFrame(Data);
        }

        /// <summary>
        /// Every instance starts as Success until a caller sets another status.
        /// </summary>
        public SmartFiberFile() {
            Status = SmartFiberFileStatus.Success;
        }

        /// <summary>
        /// Chains to the parameterless constructor so Status starts as Success; Type is left at 0.
        /// </summary>
        public SmartFiberFile(string name, byte[] data)
            : this() {
            Name = name;
            Data = data;
        }

        public override string ToString() {
            // Size is the byte length of Data, or 0 when Data is null; a 1024-byte file prints
            // Size = 1024.
            return string.Format("Type = {0}, Name = {1}, Size = {2}, Status = {3}", Type, Name, Data != null ? Data.Length : 0, Status);
        }

        /// <summary>
        /// Writes one line per recognised key in dictionary order and returns the text as UTF-8
        /// bytes. Each key keeps its own spelling on output but is matched ignoring case. A value
        /// must hold the type its branch expects: the on/off keys need a bool, or the cast throws
        /// InvalidCastException, and the zones key needs a Dictionary&lt;int, Dictionary&lt;string,
        /// object&gt;&gt;.
        /// </summary>
        public static byte[] UnparseProfileData(Dictionary<string, object> profileDict) {
            var value = (byte[])null;

            // Numbers are written in the invariant culture, as ParseProfileData reads them.
            using(StringWriter outputWriter = new StringWriter(CultureInfo.InvariantCulture)) {
                foreach(string key in profileDict.Keys) {
                    Dictionary<string, object> zoneDict;
                    object zoneParamValue;
                    Color color;
                    switch(key.ToLower()) {
                        case "profilename":
                            // The name is quoted so that spaces survive the tokenizer;
                            // ParseProfileData strips the quotes again.
                            outputWriter.WriteLine("{0} \"{1}\"", key, profileDict[key]);
                            break;
                        case "profilekind":
                            // An int 26 is written as 0x1A; ParseProfileData removes the prefix
                            // and reads 1A back as 26.
                            outputWriter.WriteLine("{0} 0x{1:X}", key, profileDict[key]);
                            break;
                        case "finddarkscratches":
                        case "findscratches":
                            // ParseProfileData turns on back into true and off into false.
                            outputWriter.WriteLine("{0} {1}", key, (bool)profileDict[key] ? "on" : "off");
                            break;
                        case "fiberkind":
                        case "corediam":
                        case "claddingdirtsensitivity":
                        case "claddingchipsensitivity":
                        case "ferruledirtsensitivity":
                        case "scratchsensitivity":
                        case "maximumscratches":
                        case "claddingdiam":
                        case "maxcoresaturation":
                            outputWriter.WriteLine("{0} {1}", key, profileDict[key]);
                            break;
                        case "#stop":
                            // A marker line with no value.
                            outputWriter.WriteLine("{0}", key);
                            break;
                                       
                        case "fcprometadata":
                            outputWriter.WriteLine("{0} {1}", key, profileDict[key]);
                            break;

                        case "zones":
                            var zonesDict = profileDict[key] as Dictionary<int, Dictionary<string, object>>;

                            // Zone lines take the form zon, number, parameter, value, in the
                            // dictionary's own order.
                            foreach(var zoneNumber in zonesDict.Keys) {
                                zoneDict = zonesDict[zoneNumber];

                                foreach(var zoneParam in zoneDict.Keys) {
                                    switch(zoneParam.ToLower()) {
                                        case "name":
                                            // Writing a name also writes an active on line for the
                                            // same zone, so a named zone is written as active.
                                            outputWriter.WriteLine("zon {0} {1} \"{2}\"", zoneNumber, zoneParam, zoneDict[zoneParam]);
                                            outputWriter.WriteLine("zon {0} {1} on", zoneNumber, "active");
                                            break;
                                        case "active":
                                        case "id":
                                        case "od":
                                        case "maxdirtdiam":
                                        case "maxdirtarea":
                                        case "mindirtdiam":
                                        case "mindirtarea":
                                        case "maxsumdirtdiam":
                                        case "maxsumdirtarea":
                                        case "maxchipextent":
                                        case "maxchipdiam":
                                        case "maxchiparea":
                                        case "minchiparea":
                                        case "minchipdiam":
                                        case "minchipextent":
                                        case "maxsumchipextent":
                                        case "maxsumchiparea":
                                        case "maxsumchipdiam":
                                        case "maxdefectdiam":
                                        case "mindefectdiam":
                                        case "maxsumdefectarea":
                                        case "minscratchwidth":
                                        case "maxscratchwidth":
                                        case "maxnumchip":
                                        case "maxnumdirt":
                                        case "maxnumscratch":
                                        case "maxnumdefect":
                                        case "exclusionid":
                                        case "exclusionod":
                                            outputWriter.WriteLine("zon {0} {1} {2}", zoneNumber, zoneParam, zoneDict[zoneParam]);
                                            break;
                                        case "hasexclusionzone":
                                            // Written only when the value is a bool, as
                                            // ParseProfileData stores it; any other value is
                                            // dropped. Upper-case ON and OFF still read back,
                                            // because the parser compares ignoring case.
                                            zoneParamValue = zoneDict[zoneParam];
                                            if(zoneParamValue is bool)
                                                outputWriter.WriteLine("zon {0} {1} {2}", zoneNumber, zoneParam, (bool)zoneParamValue ? "ON" : "OFF");
                                            break;
                                        case "color":
                                            if(zoneDict[zoneParam] is Color) {
                                                color = (Color)zoneDict[zoneParam];
                                                // The alpha byte is masked off and six hex digits
                                                // kept, so ARGB 0xFF00FF00 gives 0x00FF00.
                                                // ParseProfileData ORs full alpha back in.
                                                outputWriter.WriteLine("zon {0} {1} 0x{2:X6}", zoneNumber, zoneParam, color.ToArgb() & 0x00ffffff);
                                            }
                                            break;
                                    }
                                }
                            }

                            // Pads with inactive zones from the zone count up to index 5; with two
                            // zones, lines for zones 2 to 5 are added. The padded indexes line up
                            // with the absent zones only when the given zones are numbered from 0
                            // without gaps, and six or more zones add nothing.
                            for(int i = zonesDict.Count; i < 6; i++) {
                                outputWriter.WriteLine("zon {0} {1} off", i, "active");
                            }

                            break;
                    }
                }
                outputWriter.Flush();

                // GetBytes adds no byte-order mark, and ParseProfileData decodes with the same
                // encoding.
                value = Encoding.UTF8.GetBytes(outputWriter.ToString());
            }

            return value;
        }

        /// <summary>
        /// Returns keys spelled as they appear in the text, and a later line for the same key
        /// overwrites an earlier one. A value that fails to parse leaves its key absent, except
        /// that the on/off keys always receive a bool. A known key with no second token throws
        /// ArgumentOutOfRangeException from the match indexer.
        /// </summary>
        public static Dictionary<string, object> ParseProfileData(byte[] profileData) {
            var profileDict = new Dictionary<string, object>();
            // Splitting on carriage return alone still handles CR LF endings, because each
            // following line feed is whitespace to the regex and never becomes a token.
            var paramList = System.Text.Encoding.UTF8.GetString(profileData).Split(new char[] { '\r' });

            foreach (string token in paramList) {
                // Each match is either a run of characters that are neither space nor quote, or a
                // whole quoted string. Value includes the quotes, which is why names go through
                // Replace. For zon 1 name "Core zone" the matches are zon, 1, name and "Core zone"
                // with its quotes.
                var matches = Regex.Matches(token, @"(?<match>[^""\s]+)|""(?<match>[^""]*)""");

                if (matches.Count > 0) {
                    switch (matches[0].Value.ToLower()) {
                        case "profilename":
                            profileDict[matches[0].Value] = matches[1].Value.Replace("\"", string.Empty);
                            break;

                        case "fcprometadata":
                        case "fiberkind":
                            // Stored as the raw token text, so a quoted value keeps its quotes.
                            profileDict[matches[0].Value] = matches[1].Value;
                            break;

                        case "finddarkscratches":
                        case "findscratches":
                            bool b;

                            // "on" in any case stores true. Other text bool.TryParse does not accept
                            // stores false.
                            if(!bool.TryParse(matches[1].Value, out b))
                                b = matches[1].Value.EqualsIgnoreCase("on");
                            profileDict[matches[0].Value] = b;
                            break;
                        
                        case "corediam":
                        case "claddingdirtsensitivity":
                        case "claddingchipsensitivity":
                        case "ferruledirtsensitivity":
                        case "scratchsensitivity":
                        case "claddingdiam":
                        case "maxcoresaturation":
                            double dblVal;

                            // Uses the invariant culture, as the zone values below do.
                            if(double.TryParse(matches[1].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dblVal))
                                profileDict[matches[0].Value] = dblVal;
                            break;
                        
                        case "maximumscratches":
                            int iScratches;

                            // Uses the current culture, unlike the double and zone values.
                            if(int.TryParse(matches[1].Value, out iScratches))
                                profileDict[matches[0].Value] = iScratches;
                            break;

                        case "profilekind":
                            int iProfKind;

                            // Parsed as hexadecimal, with or without a 0x prefix. Text that fails
                            // to parse leaves the key absent.
                            string kindText = matches[1].Value;
                            if(kindText.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                                kindText = kindText.Substring(2);
                            if(int.TryParse(kindText, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iProfKind))
                                profileDict[matches[0].Value] = iProfKind;
                            break;

                        case "zon":
                            // A line with fewer than four tokens is ignored, but a zone number
                            // that is not an integer makes int.Parse throw FormatException.
                            if(matches.Count >= 4) {
                                var iNum = int.Parse(matches[1].Value);
                                Dictionary<string, object> zoneDict;

                                // Created on the first zon line. UnparseProfileData finds this
                                // capitalised key because it compares ignoring case.
                                if(!profileDict.ContainsKey("Zones"))
                                    profileDict.Add("Zones", new Dictionary<int, Dictionary<string, object>>());

                                var zonesDict = profileDict["Zones"] as Dictionary<int, Dictionary<string, object>>;

                                if(!zonesDict.ContainsKey(iNum))
                                    zonesDict[iNum] = new Dictionary<string, object>();

                                zoneDict = zonesDict[iNum];

                                switch(matches[2].Value.ToLower()) {
                                    case "name":
                                        zoneDict[matches[2].Value] = matches[3].Value.Replace("\"", string.Empty);
                                        break;

                                    case "color":
                                        // ORing in 0xff000000 sets alpha to 255, so every parsed
                                        // colour is opaque, which reverses the mask applied when
                                        // writing.
                                        zoneDict[matches[2].Value] = Color.FromArgb(matches[3].Value.TryParseHexInt(0) | unchecked((int)0xff000000));
                                        break;
                                    
                                    case "active":
                                        // Kept as the text token, such as on, rather than a bool;
                                        // UnparseProfileData writes it back unchanged.
                                        zoneDict[matches[2].Value] = matches[3].Value;
                                        break;

                                    case "hasexclusionzone":
                                        // Any value other than on, ignoring case, stores false.
                                        zoneDict[matches[2].Value] = matches[3].Value.EqualsIgnoreCase("on");
                                        break;
                                    case "id":
                                    case "od":
                                    case "maxdirtdiam":
                                    case "maxdirtarea":
                                    case "mindirtdiam":
                                    case "mindirtarea":
                                    case "maxsumdirtdiam":
                                    case "maxsumdirtarea":
                                    case "maxchipextent":
                                    case "maxchipdiam":
                                    case "maxchiparea":
                                    case "minchiparea":
                                    case "minchipdiam":
                                    case "minchipextent":
                                    case "maxsumchipextent":
                                    case "maxsumchiparea":
                                    case "maxsumchipdiam":
                                    case "maxdefectdiam":
                                    case "mindefectdiam":
                                    case "maxsumdefectarea":
                                    case "minscratchwidth":
                                    case "maxscratchwidth":
                                    case "exclusionid":
                                    case "exclusionod":
                                        double dbl;

                                        // NumberStyles.Any with the invariant culture accepts
                                        // signs, thousands separators and a dot decimal point, so
                                        // 1,250.5 gives 1250.5.
                                        if(double.TryParse(matches[3].Value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dbl))
                                            zoneDict[matches[2].Value] = dbl;
                                        break;

                                    case "maxnumchip":
                                    case "maxnumdirt":
                                    case "maxnumscratch":
                                    case "maxnumdefect":
                                        int i;
                                        
                                        // With NumberStyles.Any a value like 3.0 parses as 3, but
                                        // 3.5 fails and the parameter is not stored.
                                        if(int.TryParse(matches[3].Value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out i))
                                            zoneDict[matches[2].Value] = i;
                                        break;
                                }                            
                            }
                            break;
                    }
                }
            }

            return profileDict;
        }
    }
}
