/*
 * Stores OPM wavelength tables as one XML file per table in a single folder under the
 * application-data directory, and caches them in two maps keyed by table name: one to the table,
 * one to its file path. GetItems parses unmapped files through FromXElement and returns the cache.
 * SaveItem writes through SaveToXml and ToXElement to the table's mapped file, or to a new path
 * from BuildSafeFilePath. DeleteItem removes the file and the cache entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.Logging;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    ///   <summary>
    ///   OPMWavelengthTable store that supports xml file.
    ///   <para>All items stored in the same folder.</para>
    ///   <para>Items stored in one xml for each item.</para>
    ///   </summary>
    public class OPMWavelengthTableXmlStore : IOPMWavelengthTableStore
    {
        /// <summary>
        /// Shared by all instances: it starts as a null logger, and the first constructor to run
        /// replaces it with one from its factory.
        /// </summary>
        private static ILogger Logger = new NullLogger();
        private string _storeDirectory;
        private IDictionary<string, EVTARA.FIT.ENI.OPMWavelengthTable> _nameToItemMap;
        /// <summary>
        /// Table name to file path. GetItems skips any path listed here, and SaveItem overwrites a
        /// listed path instead of building a new one.
        /// </summary>
        private IDictionary<string, string> _nameToFileNameMap;

        public OPMWavelengthTableXmlStore(ILoggerFactory loggerFactory)
        {
            if (Logger == null || Logger is NullLogger)
                Logger = loggerFactory.CreateLogger(this.GetType());

            this._storeDirectory = Path.Combine(FCProEnvironment.AppDataDirectory, @"Database\OPMWavelengthTables");
            this._nameToItemMap = new Dictionary<string, EVTARA.FIT.ENI.OPMWavelengthTable>();
            this._nameToFileNameMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// Writes the root, a Name child and a Wavelengths child holding one OPMWavelengthSettings
        /// element per entry, which is the shape FromXElement expects.
        /// </summary>
        public static XElement ToXElement(EVTARA.FIT.ENI.OPMWavelengthTable item)
        {
            XElement itemElem = new XElement("OPMWavelengthTable");
            itemElem.Add(new XElement("Name", item.Name));
            XElement wavesElem = new XElement("Wavelengths");
            itemElem.Add(wavesElem);
            foreach (EVTARA.FIT.ENI.OPMWavelengthSettings wavelength in item.Wavelengths)
                wavesElem.Add(ToXElement(wavelength));
            return itemElem;
        }

        private static XElement ToXElement(OPMWavelengthSettings w)
        {
            XElement wavesElem = new XElement("OPMWavelengthSettings");
            wavesElem.Add(new XAttribute("Wavelength", w.Wavelength.ToInvariantString()));
            // Reference and Limit keep two decimals through the "f2" format, so for example
            // 3.14159 is stored as 3.14.
            wavesElem.Add(new XAttribute("Reference", w.Reference.ToInvariantString("f2")));
            wavesElem.Add(new XAttribute("Limit", w.Limit.ToInvariantString("f2")));
            wavesElem.Add(new XAttribute("IsVisible", w.IsVisible.ToString().ToLower()));
            return wavesElem;
        }

        /// <summary>
        /// Returns null instead of throwing when the root is missing or is not OPMWavelengthTable
        /// (ignoring case), when Name or Wavelengths is absent, or when no entry parses. Bad
        /// entries are skipped one by one, so a table keeps only its readable wavelengths.
        /// </summary>
        public static  EVTARA.FIT.ENI.OPMWavelengthTable FromXElement(XElement e)
        {
            if (e == null)
                return null;
            if (!MiscUtils.EqualsIgnoreCase(e.Name, "OPMWavelengthTable"))
                return null;
            XElement nameElem = e.Element("Name");
            if (nameElem == null)
                return null;
            string name = nameElem.Value;
            XElement items = e.Element("Wavelengths");
            if (items == null)
                return null;
            List<OPMWavelengthSettings> wavelengths = new List<OPMWavelengthSettings>();
            foreach (XElement waveElem in items.Elements("OPMWavelengthSettings"))
            {
                OPMWavelengthSettings wave = WavelengthSettingsFromXElement(waveElem);
                if (wave != null)
                    wavelengths.Add(wave);
            }

            if (wavelengths.Count() > 0)
                return new EVTARA.FIT.ENI.OPMWavelengthTable(name, wavelengths);
            else
                return null;
        }

        /// <summary>
        /// Wavelength is required and must parse as an integer, otherwise the entry is dropped.
        /// Reference, Limit and IsVisible are read with fallbacks of 0.0, 0.0 and true.
        /// </summary>
        private static OPMWavelengthSettings WavelengthSettingsFromXElement(XElement e)
        {
            if (e == null)
                return null;
            if (!MiscUtils.EqualsIgnoreCase(e.Name, "OPMWavelengthSettings"))
                return null;
            XAttribute waveAttr = e.Attribute("Wavelength");
            if (waveAttr == null)
                return null;
            int wave;
            if (!int.TryParse(waveAttr.Value, out wave))
                return null;
            double reference = MiscUtils.TryParseDouble(MiscUtils.GetAttributeValue(e, "Reference"), 0.0);
            double limit = MiscUtils.TryParseDouble(MiscUtils.GetAttributeValue(e, "Limit"), 0.0);
            bool isVisible = MiscUtils.TryParseBool(MiscUtils.GetAttributeValue(e, "IsVisible"), true);

            return new OPMWavelengthSettings(wave, reference, limit, isVisible);
        }

        /// <summary>
        /// Overwrites any existing file. Exceptions reach the caller, which for SaveItem means they
        /// are logged.
        /// </summary>
        public static void SaveToXml(EVTARA.FIT.ENI.OPMWavelengthTable item, string filePath)
        {
            XDocument doc = new XDocument();
            doc.Add(ToXElement(item));
            XmlWriter writer = XmlWriter.Create(filePath, GetXmlWriterSettings());
            doc.Save(writer);
            writer.Close();
        }

        private static XmlWriterSettings GetXmlWriterSettings()
        {
            return new XmlWriterSettings()
            {
                Indent = true,
                CloseOutput = true,
                IndentChars = "\t",
                Encoding = Encoding.UTF8
            }; 
        }

        #region IOPMWavelengthTableStore Members

        /// <summary>
        /// Only files whose paths are not yet mapped are parsed, so known tables are not reread. If
        /// two files hold the same table name, the first one read wins and the other stays
        /// unmapped, so it is parsed again on later calls. Unreadable files are logged and skipped.
        /// Returns a copy of the whole cache, including tables saved this session.
        /// </summary>
        public IEnumerable<EVTARA.FIT.ENI.OPMWavelengthTable> GetItems()
        {
            if (Directory.Exists(this._storeDirectory))
            {
                foreach (string filePath in Directory.GetFiles(this._storeDirectory, "*.xml").Except(this._nameToFileNameMap.Values).ToList())   
                {
                    try
                    {
                        XDocument xDoc = XDocument.Load(filePath);
                        EVTARA.FIT.ENI.OPMWavelengthTable wavelengthSet = FromXElement(xDoc.Root);
                        if (wavelengthSet != null)
                        {
                            string waveName = wavelengthSet.Name;
                            if (!this._nameToItemMap.ContainsKey(waveName))
                            {
                                this._nameToItemMap.Add(waveName, wavelengthSet);
                                this._nameToFileNameMap[waveName] = filePath;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(string.Format("Error loading OPMWavelengthTable from file \"{0}\"", filePath), ex);
                    }
                }
            }

            return this._nameToItemMap.Values.ToList();
        }

        /// <summary>
        /// Reuses the mapped file for a known name and otherwise builds a new path. Both maps
        /// change only after the write succeeds, so a failed save is logged and leaves them as they
        /// were.
        /// </summary>
        public void SaveItem(EVTARA.FIT.ENI.OPMWavelengthTable item)
        {            
            Directory.CreateDirectory(this._storeDirectory);
            string filePath;
            string waveSetName = item.Name;
            if (this._nameToFileNameMap.ContainsKey(waveSetName))
                filePath = this._nameToFileNameMap[waveSetName];
            else
                filePath = BuildSafeFilePath(item);

            try
            {
                SaveToXml(item, filePath);
                this._nameToFileNameMap[waveSetName] = filePath;
                this._nameToItemMap[waveSetName] = item;
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Error saving OPMWavelengthTable to file \"{0}\"", filePath), ex);
            }
        }

        /// <summary>
        /// The file mapping is removed only when an existing file is deleted successfully, while
        /// the cached table is removed in every case. Because GetItems skips mapped paths, a
        /// mapping that is kept stops that file from being read back.
        /// </summary>
        public void DeleteItem(string name)
        {
            if (this._nameToFileNameMap.ContainsKey(name) && File.Exists(this._nameToFileNameMap[name]))
            {
                try
                {
                    File.Delete(this._nameToFileNameMap[name]);
                    this._nameToFileNameMap.Remove(name);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Error deleting OPMWavelengthTable from file \"{0}\"", this._nameToFileNameMap[name]), ex);
                }
            }
            this._nameToItemMap.Remove(name);
        }

        /// <summary>
        /// Builds a path from the table name made into a valid file name. When the full path
        /// exceeds 240 characters, it cuts the excess off the end of the file name, counting its
        /// .xml suffix. It then appends counter hex digits while the name matches an already mapped
        /// file's base name, and adds .xml back. For example, a 250-character path loses its last
        /// 10 characters, and a taken name becomes name0, then name01. Shorter paths skip this
        /// check.
        /// </summary>
        private string BuildSafeFilePath(EVTARA.FIT.ENI.OPMWavelengthTable set)
        {
            string fileName = (set.Name + ".xml").MakeValidFileName();
            string fileFullName = Path.Combine(this._storeDirectory, fileName);
            const int maxPathLength = 240;  //set a little bit less then 260 to leave room for any updates to the file name
            if (fileFullName.Length > maxPathLength)
            {
                Logger.Debug("Path too long. Truncating OPMWavelengthTable name to avoid the problem.");
                int over = fileFullName.Length - maxPathLength;
                fileName = fileName.Substring(0, fileName.Length - over);
                int dup = 0;
                List<string> names = this._nameToFileNameMap.Values.Select(s => Path.GetFileNameWithoutExtension(s)).ToList();
                while (names.Contains(fileName))
                    fileName += dup++.ToString("X");

                fileFullName = Path.Combine(_storeDirectory, fileName + ".xml");
            }
            return fileFullName;
        }

        #endregion
    }
}
