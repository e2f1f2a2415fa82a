/*
 * Describes a fiber connector layout (name, fiber type, column and row counts, ColumnSpacingUM and
 * RowSpacingUM, and one flag per fiber position), along with a UID/version metadata pair and a
 * read-only auxiliary string map. A definition is built in one of three ways: by copying another
 * definition, by converting a device-side SCF definition, or by parsing XML. After construction
 * every setter is private except SCFHandle's. ToXElement and LoadFromXElement make up the XML
 * round trip, SaveToXml writes that XML to a stream, and ChangeName returns a renamed copy that
 * keeps the same UID and version.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System;
using System.Linq;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SmartClassFiber;
using System.Xml;
using System.Text;

namespace EVTARA.FIT.FiberChek.Connectors
{
    using EVTARA.FIT.DotNetCommons.Collections;

    /// <summary>
    /// Represents an immutable connector definition
    /// </summary>
    public class ConnectorDefinition : IConnectorDefinition
    {
        /// <summary>
        /// Written into the Format attribute of every saved element, where ToString(2) gives "1.1".
        /// On load, the parse helper is passed 1.0 as its default.
        /// </summary>
        private static readonly Version CurXmlFormat = new Version("1.1");

        /// <summary>
        /// Metadata that is presented to users
        /// </summary>
        protected class ConnectorDefinitionMetadata : IConnectorDefinitionMetadata
        {
            /// <summary>
            /// A fresh metadata object gets a new random UID, and Version stays at 0.
            /// </summary>
            public ConnectorDefinitionMetadata()
            {
                UID = Guid.NewGuid();
            }

            /// <summary>
            /// An empty UID is swapped for a new one, so the metadata always carries a non-empty
            /// key. The store uses that key to tell definitions apart.
            /// </summary>
            public ConnectorDefinitionMetadata(Guid uid, int version)
            {
                UID = uid;
                if (UID == Guid.Empty)
                {
                    UID = Guid.NewGuid();
                }
                Version = version;
            }

            #region IConnectorDefinitionMetadata Members
            public Guid UID { get; private set; }

            public int Version { get; private set; }

            /// <summary>
            /// Changes the version in place. ToXElement and ToSCFDefinition write whatever value it
            /// holds at save time.
            /// </summary>
            public void IncrementVersion()
            {
                Version++;
            }
            #endregion
        }
        /// <summary>
        /// Backing map that AuxInfo wraps read-only. Only the constructors and LoadFromXElement add
        /// to it, and the exposed view shows those additions.
        /// </summary>
        private IDictionary<string, string> _auxInfo;

        /// <summary>
        /// Used only by LoadFromXElement. It sets up empty metadata and an empty aux map, which the
        /// loader then fills.
        /// </summary>
        private ConnectorDefinition()
        {
            Metadata = new ConnectorDefinitionMetadata();
            _auxInfo = new Dictionary<string, string>();
            AuxInfo = new ReadOnlyDictionary<string, string>(_auxInfo);
        }

        /// <summary>
        /// Copies every field from source but takes the given UID and version. Fibers is the same
        /// read-only collection, not a new list. AuxInfo goes into a new dictionary, including any
        /// SCFHandle entry, so later changes to the source map don't show up here.
        /// </summary>
        public ConnectorDefinition(IConnectorDefinition source, Guid uid, int version)
        {
            Name = source.Name;
            FiberType = source.FiberType;
            ColumnCount = source.ColumnCount;
            RowCount = source.RowCount;
            ColumnSpacingUM = source.ColumnSpacingUM;
            RowSpacingUM = source.RowSpacingUM;
            Fibers = source.Fibers;
            Metadata = new ConnectorDefinitionMetadata(uid, version);
            if (source.AuxInfo != null)
            {
                _auxInfo = new Dictionary<string, string>(source.AuxInfo);
            }
            else
            {
                _auxInfo = new Dictionary<string, string>();
            }
            AuxInfo = new ReadOnlyDictionary<string, string>(_auxInfo);
        }

        #region IConnectorDefinition Members
        public string Name { get; private set; }

        public FiberType FiberType { get; private set; }

        public int ColumnCount { get; private set; }

        public int RowCount { get; private set; }

        public double ColumnSpacingUM { get; private set; }

        public double RowSpacingUM { get; private set; }

        public ReadOnlyCollection<bool> Fibers { get; private set; }

        public IConnectorDefinitionMetadata Metadata { get; private set; }

        public ReadOnlyDictionary<string, string> AuxInfo { get; private set; }

        /// <summary>
        /// The only public setter. The SCF constructor fills it from the device file handle and
        /// also stores it in AuxInfo under "SCFHandle".
        /// </summary>
        public string SCFHandle { get; set; }
        #endregion

        #region Overrides of Object

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        #endregion

        /// <summary>
        /// Converts a device-side definition. The fiber type string is parsed case-insensitively,
        /// and the UID and Version aux entries are moved into Metadata, with 0 passed as the
        /// default version. An SCFHandle entry is added first and the other aux entries follow.
        /// ToSCFDefinition later reads that entry back as the file handle.
        /// </summary>
        public ConnectorDefinition(SCFConnectorDefinition other)
        {
            Name = other.Name;
            FiberType = MiscUtils.TryParseEnum<FiberType>(other.FiberType, true);
            ColumnCount = other.ColumnCount;
            RowCount = other.RowCount;
            ColumnSpacingUM = other.ColumnSpacingUM;
            RowSpacingUM = other.RowSpacingUM;
            Fibers = new ReadOnlyCollection<bool>(other.Fibers);
            SCFHandle = other.FileHandle;
            Guid uid = MiscUtils.TryParseGuid(other.AuxInfo.Get("UID"));
            int version = MiscUtils.TryParseInt(other.AuxInfo.Get("Version"), 0);
            Metadata = new ConnectorDefinitionMetadata(uid, version);
            _auxInfo = new Dictionary<string, string>();
            _auxInfo.Add("SCFHandle", SCFHandle);
            foreach (KeyValuePair<string, string> entry in other.AuxInfo)
            {
                String key = entry.Key;
                // UID and Version now live in Metadata, so they are left out of the aux map to
                // keep a single copy.
                if (!key.Equals("UID") && !key.Equals("Version"))
                {
                    _auxInfo.Add(entry.Key, entry.Value);
                }
            }

            AuxInfo = new ReadOnlyDictionary<string, string>(_auxInfo);
        }

        /// <summary>
        /// Returns null instead of throwing when the root element's name is not
        /// ConnectorDefinition.
        /// </summary>
        public static ConnectorDefinition LoadFromXElement(XElement e)
        {
            var connDef = new ConnectorDefinition();
            if (LoadFromXElement(e, connDef))
            {
                return connDef;
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null definition. Fibers are written as one comma-separated string:
        /// for example, true, false, true becomes "1,0,1".
        /// </summary>
        public static XElement ToXElement(IConnectorDefinition connDef)
        {
            XElement newElement = null;
            if (connDef != null)
            {
                newElement = new XElement("ConnectorDefinition",
                    new XAttribute("Format", CurXmlFormat.ToString(2)),
                    new XAttribute("UID", connDef.Metadata.UID.ToString()),
                    new XAttribute("Version", connDef.Metadata.Version.ToInvariantString()));
                newElement.Add(new XElement("Name", connDef.Name));
                newElement.Add(new XElement("FiberType", connDef.FiberType.ToString()));
                // Invariant formatting keeps the saved text independent of the current culture, so
                // decimal separators don't vary between machines.
                newElement.Add(new XElement("ColumnCount", connDef.ColumnCount.ToInvariantString()));
                newElement.Add(new XElement("RowCount", connDef.RowCount.ToInvariantString()));
                newElement.Add(new XElement("ColumnSpacingUM", connDef.ColumnSpacingUM.ToInvariantString()));
                newElement.Add(new XElement("RowSpacingUM", connDef.RowSpacingUM.ToInvariantString()));
                // Encode all the fiber positions in one string
                newElement.Add(new XElement("Fibers", string.Join(",", connDef.Fibers.Select(b => b ? "1" : "0"))));
                // Each aux pair becomes an Entry element, with the key in its Name attribute and
                // the value as its text.
                XElement xAuxInfo = new XElement("AuxInfo");
                foreach (KeyValuePair<string, string> item in connDef.AuxInfo)
                {
                    // This will be handled separately.
                    if (item.Key != "SCFHandle")
                    {
                        xAuxInfo.Add(new XElement("Entry", new XAttribute("Name", item.Key), item.Value));
                    }
                }

                newElement.Add(xAuxInfo);
            }
            return newElement;
        }

        /// <summary>
        /// The element name is matched case-insensitively. Numbers are read through parse helpers
        /// with defaults of 0 and 0.0, and an empty UID is replaced by the metadata constructor.
        /// </summary>
        private static bool LoadFromXElement(XElement e, ConnectorDefinition connDef)
        {
            Version format = MiscUtils.TryParseVersion(e.GetAttributeValue("Format", true), new Version("1.0"));
            if (e.Name.ToString().Equals("ConnectorDefinition", StringComparison.InvariantCultureIgnoreCase))
            {
                Guid uid =
                    MiscUtils.TryParseGuid(e.GetAttributeValue("UID", true));
                int version = MiscUtils.TryParseInt(e.GetAttributeValue("Version", true), 0);
                connDef.Metadata = new ConnectorDefinitionMetadata(uid, version);
                connDef.Name = e.GetElementValue("Name", null, true);
                connDef.FiberType = MiscUtils.TryParseEnum<FiberType>(e.GetElementValue("FiberType", null, true), true);
                connDef.ColumnCount = MiscUtils.TryParseInt(e.GetElementValue("ColumnCount", null, true), 0);
                connDef.RowCount = MiscUtils.TryParseInt(e.GetElementValue("RowCount", null, true), 0);
                connDef.ColumnSpacingUM = MiscUtils.TryParseDouble(e.GetElementValue("ColumnSpacingUM", null, true), 0.0);
                connDef.RowSpacingUM = MiscUtils.TryParseDouble(e.GetElementValue("RowSpacingUM", null, true), 0.0);
                // Any token that isn't "1" after trimming is read as false. For example, "1, 0,x"
                // gives true, false, false.
                string[] fb = e.GetElementValue("Fibers", "").Split(',');
                List<bool> bfb = new List<bool>();
                foreach (String fiber in fb)
                {
                    bfb.Add(fiber.Trim() == "1");
                }
                connDef.Fibers = new ReadOnlyCollection<bool>(bfb);
                // The aux block is optional. Entries go straight into _auxInfo, and a repeated
                // Name makes Dictionary.Add throw.
                XElement xAuxInfo = e.Element("AuxInfo");
                if (xAuxInfo != null)
                {
                    foreach (XElement xEntry in xAuxInfo.Elements("Entry"))
                    {
                        String key = xEntry.GetAttributeValue("Name");
                        string value = xEntry.Value;
                        connDef._auxInfo.Add(key, value);
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Save ConnectorDefinition to a stream.
        /// </summary>
        /// <param name="connDef">ConnectorDefinition to save.</param>
        /// <param name="stream">Stream where to save it.</param>
        public static void SaveToXml(IConnectorDefinition connDef, Stream stream)
        {
            XElement xDef = ConnectorDefinition.ToXElement(connDef);
            var xDoc = new XDocument();
            xDoc.Add(xDef);
            // With CloseOutput false, the caller's stream stays open after writing, so the caller
            // keeps control of it.
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.CloseOutput = false;
            settings.IndentChars = "\t";
            settings.Encoding = Encoding.UTF8;
            XmlWriter writer = XmlWriter.Create(stream, settings);
            xDoc.Save(writer);
            // Pushes the buffered XML into the stream. Without this, the stream could be
            // incomplete when the method returns.
            writer.Flush();
        }

        /// <summary>
        /// Create a copy of ConnectorDefinition and change its name.
        /// </summary>
        /// <param name="connDef">ConnectorDefinition to copy.</param>
        /// <param name="newName">New name for new instance.</param>
        /// <returns>New ConnectorDefinition instance.</returns>
        public static IConnectorDefinition ChangeName(IConnectorDefinition connDef, string newName)
        {
            // The copy keeps the same UID and version, so a store that looks definitions up by UID
            // treats the renamed copy as the same definition.
            ConnectorDefinition def = new ConnectorDefinition(connDef, connDef.Metadata.UID, connDef.Metadata.Version);
            def.Name = newName;
            return def;
        }
    }
}
