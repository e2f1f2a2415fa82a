/*
 * Holds a finished job: its name, fiber map, identity metadata and a read-only table of extra info
 * fields. Jobs are built through the public constructors or read from a JobDefinition XML element,
 * and ToXElement writes them back in the same shape. Name, JobInfo, UID and Version are stored as
 * attributes and child elements. The nested metadata class makes sure a job never ends up with an
 * empty UID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Application.Jobs {
    public class JobDefinition : IJobDefinition {
        #region Private Fields
        private IFiberMapDefinition _fiberMap;
        private ReadOnlyDictionary<string, string> _jobInfo;
        #endregion

        #region Constructors
        /// <summary>
        /// Used only by the static loader, which fills the fields afterwards. Until then the fiber
        /// map, name and metadata stay null.
        /// </summary>
        private JobDefinition() {
        }

        public JobDefinition(string name, IFiberMapDefinition fiberMapDefinition) {
            Name = name;
            _fiberMap = fiberMapDefinition;
            Metadata = new JobDefinitionMetadata();
            // Jobs built without info fields get an empty table rather than null, so callers can
            // read JobInfo.Count directly.
            _jobInfo = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());
        }

        public JobDefinition(string name, IFiberMapDefinition fiberMapDefinition, Guid uid, int version) {
            Name = name;
            _fiberMap = fiberMapDefinition;
            Metadata = new JobDefinitionMetadata(uid, version);
            _jobInfo = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());
        }

        public JobDefinition(string name, IFiberMapDefinition fiberMapDefinition, Guid uid, int version, IDictionary<string,string> jobInfo) {
            Name = name;
            _fiberMap = fiberMapDefinition;
            Metadata = new JobDefinitionMetadata(uid, version);
            // A null info table is treated the same as an empty one.
            _jobInfo = new ReadOnlyDictionary<string, string>(jobInfo ?? new Dictionary<string, string>());
        }

        /// <summary>
        /// If the element is not named JobDefinition, the loader returns false and this instance
        /// keeps null name, metadata, fiber map and info.
        /// </summary>
        public JobDefinition(XElement e) {
            LoadFromXElement(e, this);
        }

        #endregion

        #region Public Properties

        public IFiberMapDefinition FiberMapDefinition {
            get { return _fiberMap; }
        }

        public string Name { get; private set; }

        public IJobDefinitionMetadata Metadata { get; private set; }

        public ReadOnlyDictionary<string, string> JobInfo {
            get { return _jobInfo; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null, not a half-filled job, when the element name is not JobDefinition
        /// (compared case-insensitively).
        /// </summary>
        public static JobDefinition LoadFromXElement(XElement e) {
            JobDefinition job = new JobDefinition();
            if (LoadFromXElement(e, job))
                return job;

            return null;
        }

        private static bool LoadFromXElement(XElement e, JobDefinition job) {
            MiscUtils.TryParseVersion(MiscUtils.GetAttributeValue(e, "Format", true), new Version("1.0"));
            // Normally Version filter needs to be performed here, but here the job definition xml is embedded in other xml
            // So the filter is now ignored, trust that other code will filter it.

            if (e.Name.ToString().Equals(@"JobDefinition", StringComparison.InvariantCultureIgnoreCase)) {
                
                // A missing or empty UID that ends up as Guid.Empty is replaced by a new random
                // UID inside JobDefinitionMetadata.
                Guid uid = MiscUtils.TryParseGuid(MiscUtils.GetAttributeValue(e, "UID", true));
                // The 0 passed here is the fallback version for a missing or unreadable attribute.
                int version = MiscUtils.TryParseInt(MiscUtils.GetAttributeValue(e, "Version", true), 0);
                job.Metadata = new JobDefinitionMetadata(uid, version);

                XElement nameElement = MiscUtils.Element(e, "Name", true);
                if (nameElement != null)
                    job.Name = nameElement.Value;

                XElement mapElement = MiscUtils.Element(e, "FiberMap", true);
                if (mapElement != null) {
                    FiberMapDefinition fiberMap = Jobs.FiberMapDefinition.LoadFromXElement(mapElement);
                    if (fiberMap != null)
                        job._fiberMap = fiberMap;
                    //else keep default value
                }

                Dictionary<string, string> info = new Dictionary<string, string>();
                XElement infoElement = MiscUtils.Element(e, "JobInfo", true);
                if (infoElement != null) {
                    foreach (var fe in MiscUtils.Elements(infoElement, "InfoField", true)) {
                        string name = MiscUtils.GetAttributeValue(fe, "Name", true);
                        // Fields with blank names are dropped. When a name repeats, the indexer
                        // assignment keeps the last value.
                        if (!MiscUtils.IsNullOrWhiteSpace(name)) {
                            info[name] = MiscUtils.GetAttributeValue(fe, "Value", true);
                        }
                    }
                }
                // Always replaces the table, even when no JobInfo element exists, so a loaded job
                // never has a null JobInfo.
                job._jobInfo = new ReadOnlyDictionary<string, string>(info);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null for a null definition. Name and JobInfo are written only when non-empty,
        /// and the loader turns their absence back into an empty table.
        /// </summary>
        public static XElement ToXElement(IJobDefinition definition) {
            XElement e = null;

            if (definition != null) {
                e = new XElement("JobDefinition",
                    new XAttribute("Format", CurXmlFormat.ToString(2)),
                    new XAttribute("UID", definition.Metadata.UID.ToString()),
                    new XAttribute("Version", MiscUtils.ToInvariantString(definition.Metadata.Version)));

                if (!MiscUtils.IsNullOrEmpty(definition.Name))
                    e.Add(new XElement("Name", definition.Name));

                if (definition.JobInfo.Count > 0) {
                    XElement ie = new XElement("JobInfo");
                    foreach (var kv in definition.JobInfo) {
                        ie.Add(new XElement("InfoField",
                                new XAttribute("Name", kv.Key),
                                new XAttribute("Value", kv.Value)));
                    }
                    e.Add(ie);
                }

                XElement fe = Jobs.FiberMapDefinition.ToXElement(definition.FiberMapDefinition);
                if (fe != null) {
                    e.Add(fe);
                }
            }

            return e;
        }

        public static JobDefinition ChangeName(IJobDefinition definition, string newName) {
            // Keeps the same UID and version, so the renamed job keeps its identity. The fiber map
            // is passed through FiberMapDefinition's copy constructor.
            return new JobDefinition(newName, new FiberMapDefinition(definition.FiberMapDefinition), definition.Metadata.UID, definition.Metadata.Version, definition.JobInfo);
        }

        #endregion

        #region Constants

        /// <summary>
        /// Written as "1.1" through ToString(2), which emits major and minor only.
        /// </summary>
        private static readonly Version CurXmlFormat = new Version("1.1");
        #endregion
        
        /// <summary>
        /// A new job gets a fresh UID and version 0. Loaded or copied jobs take both values from
        /// their source.
        /// </summary>
        protected class JobDefinitionMetadata : IJobDefinitionMetadata {
            public JobDefinitionMetadata() {
                UID = Guid.NewGuid();
            }

            public JobDefinitionMetadata(Guid uid, int version) {
                UID = uid;
                if (UID == Guid.Empty)
                    UID = Guid.NewGuid();
                this.Version = version;
            }

            public Guid UID { get; private set; }

            public int Version { get; private set; }

            /// <summary>
            /// This is the only member that changes metadata after construction.
            /// </summary>
            public void IncrementVersion() {
                ++Version;
            }
        }
    }
}
