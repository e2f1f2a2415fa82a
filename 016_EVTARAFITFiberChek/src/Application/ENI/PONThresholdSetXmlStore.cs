/*
 * Keeps PON threshold sets on disk as one XML file each in a Database\PONThresholdSets folder
 * under the app data directory, mirrored by two in-memory maps from set name to set and to file
 * path. GetThresholdSets reads only files not yet mapped and returns the whole cache;
 * SaveThresholdSet writes a file and updates both maps; DeleteThresholdSet removes the file and
 * the entries. ToXElement and FromXElement fix the file format, with numbers written in invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    ///   <summary>
    ///   PONThresholdSet store on the PC, one xml file per set in one folder, like
    ///   <see cref="OPMWavelengthTableXmlStore"/>.
    ///   </summary>
    public class PONThresholdSetXmlStore : IPONThresholdSetPCStore
    {
        /// <summary>
        /// Static, so all instances share it; the first instance built with a factory replaces the
        /// NullLogger.
        /// </summary>
        private static ILogger Logger = new NullLogger();
        private string _storeDirectory;
        /// <summary>
        /// Keyed by set name with default, case-sensitive string comparison.
        /// </summary>
        private IDictionary<string, PONThresholdSet> _nameToItemMap = new Dictionary<string, PONThresholdSet>();
        /// <summary>
        /// Remembers the file each set came from, so a set read from a file whose name differs from
        /// the set name is saved back to that same file.
        /// </summary>
        private IDictionary<string, string> _nameToFileNameMap = new Dictionary<string, string>();

        public PONThresholdSetXmlStore(ILoggerFactory loggerFactory)
        {
            if (Logger == null || Logger is NullLogger)
                Logger = loggerFactory.CreateLogger(this.GetType());
            this._storeDirectory = Path.Combine(FCProEnvironment.AppDataDirectory, @"Database\PONThresholdSets");
        }

        public static XElement ToXElement(PONThresholdSet set)
        {
            XElement setElem = new XElement("PONThresholdSet", new XElement("Name", set.Name));
            XElement thresholdsElem = new XElement("Thresholds");
            foreach (PONWavelengthThresholds t in set.Thresholds)
            {
                // Levels are written with two decimals, so -27.456 is stored as "-27.46" and reads
                // back rounded.
                thresholdsElem.Add(new XElement("PONWavelengthThresholds",
                    new XAttribute("Wavelength", t.Wavelength.ToInvariantString()),
                    new XAttribute("Over", t.Over.ToInvariantString("f2")),
                    new XAttribute("Pass", t.Pass.ToInvariantString("f2")),
                    new XAttribute("Warn", t.Warn.ToInvariantString("f2"))));
            }
            setElem.Add(thresholdsElem);
            return setElem;
        }

        /// <summary>
        /// Returns null when the element is not a threshold set; entries without a valid
        /// wavelength are skipped.
        /// </summary>
        public static PONThresholdSet FromXElement(XElement e)
        {
            // A missing Name or Thresholds child makes the element unreadable, while a level that
            // does not parse only falls back to the 0.0 passed to TryParseDouble.
            if (e == null || !MiscUtils.EqualsIgnoreCase(e.Name, "PONThresholdSet") || e.Element("Name") == null || e.Element("Thresholds") == null)
                return null;
            var thresholds = new List<PONWavelengthThresholds>();
            foreach (XElement t in e.Element("Thresholds").Elements("PONWavelengthThresholds"))
            {
                int wavelength;
                if (!int.TryParse(MiscUtils.GetAttributeValue(t, "Wavelength"), out wavelength))
                    continue;
                thresholds.Add(new PONWavelengthThresholds(wavelength,
                    MiscUtils.TryParseDouble(MiscUtils.GetAttributeValue(t, "Over"), 0.0),
                    MiscUtils.TryParseDouble(MiscUtils.GetAttributeValue(t, "Pass"), 0.0),
                    MiscUtils.TryParseDouble(MiscUtils.GetAttributeValue(t, "Warn"), 0.0)));
            }
            return new PONThresholdSet(e.Element("Name").Value, thresholds);
        }

        #region IPONThresholdSetPCStore Members

        public IEnumerable<PONThresholdSet> GetThresholdSets()
        {
            if (Directory.Exists(this._storeDirectory))
            {
                // Files already in the map are skipped, so repeated calls parse only new files;
                // the list is taken before the loop changes the maps.
                foreach (string filePath in Directory.GetFiles(this._storeDirectory, "*.xml").Except(this._nameToFileNameMap.Values).ToList())
                {
                    try
                    {
                        PONThresholdSet set = FromXElement(XDocument.Load(filePath).Root);
                        // A second file with a set name already loaded is ignored, so which one
                        // wins depends on the order GetFiles returns.
                        if (set != null && !this._nameToItemMap.ContainsKey(set.Name))
                        {
                            this._nameToItemMap.Add(set.Name, set);
                            this._nameToFileNameMap[set.Name] = filePath;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(string.Format("Error loading PONThresholdSet from file \"{0}\"", filePath), ex);
                    }
                }
            }
            // Returns a copy of the cached values, including sets saved during this session.
            return this._nameToItemMap.Values.ToList();
        }

        public void SaveThresholdSet(PONThresholdSet set)
        {
            Directory.CreateDirectory(this._storeDirectory);
            string filePath;
            // A name not yet mapped gets a file named after the set, passed through
            // MakeValidFileName.
            if (!this._nameToFileNameMap.TryGetValue(set.Name, out filePath))
                filePath = Path.Combine(this._storeDirectory, (set.Name + ".xml").MakeValidFileName());
            try
            {
                new XDocument(ToXElement(set)).Save(filePath);
                // The maps are updated only after the file was written, so a failed save leaves
                // the cache as it was.
                this._nameToFileNameMap[set.Name] = filePath;
                this._nameToItemMap[set.Name] = set;
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Error saving PONThresholdSet to file \"{0}\"", filePath), ex);
            }
        }

        public void DeleteThresholdSet(PONThresholdSet set)
        {
            string filePath;
            if (this._nameToFileNameMap.TryGetValue(set.Name, out filePath) && File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                    this._nameToFileNameMap.Remove(set.Name);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Error deleting PONThresholdSet file \"{0}\"", filePath), ex);
                }
            }
            // The set leaves the cache even when it had no file or deleting the file failed.
            this._nameToItemMap.Remove(set.Name);
        }

        #endregion
    }
}
