/*
 * Builds the root of the application settings tree: a node with no parent. Its children are typed
 * value leaves, list and dictionary leaves, and nested nodes for Microscope, OPM, Selections,
 * Reporting and StrataSync. The parameterless constructor creates every child and registers it in
 * _properties and in _children under its name. The other two constructors chain to it and then
 * fill the tree with FromXElement, either from a given element or from the root element of an XML
 * file. Value settings are read and written through their leaves. Nested nodes and collections
 * have getters only, so callers change their contents rather than replace them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class FCProAppSettings : TreeSettingsNode, IFCProAppSettings
    {
        private TreeSettingsLeaf<string> _schemaVersion;
        private EVTARA.FIT.FiberChek.NEW.Settings.Microscope _microscope;
        private EVTARA.FIT.FiberChek.NEW.Settings.OPM _oPM;
        private EVTARA.FIT.FiberChek.NEW.Settings.Selections _selections;
        private EVTARA.FIT.FiberChek.NEW.Settings.Reporting _reporting;
        private TreeSettingsDictionaryLeaf<string, string> _skipFWUpgradeMap;
        private TreeSettingsListLeaf<string> _registredDeviceModules;
        private TreeSettingsLeaf<bool> _autoCheckForSoftwareUpdates;
        private TreeSettingsLeaf<string> _skipNotifySWUpdateVersion;
        private TreeSettingsLeaf<bool> _autoCheckForFWDownloads;
        private TreeSettingsDictionaryLeaf<string, string> _skipNotifyFWDownloadMap;
        private TreeSettingsDictionaryLeaf<string, bool> _skipNotifyNoPassFailMap;
        private TreeSettingsListLeaf<string> _bTUpdatedProbes;
        private TreeSettingsListLeaf<string> _bTUpdatedProbes_221;
        private TreeSettingsListLeaf<string> _pairedTantorWAPs;
        private TreeSettingsLeaf<bool> _prioritizeImportTab;
        private EVTARA.FIT.FiberChek.NEW.Settings.StrataSync _strataSync;

        /// <summary>
        /// SchemaVersion is an ordinary string leaf with a setter and the starting text "2.4.1", so
        /// loading or assignment can overwrite it like any other value.
        /// </summary>
        public string SchemaVersion
        {
            get
            {
                return _schemaVersion.Value;
            }

            set
            {
                _schemaVersion.Value = value;
            }
        }

        /// <summary>
        /// The nested node is exposed as IMicroscope without a setter, and _microscope is assigned
        /// only in the constructor, so the same child stays in place for this object's lifetime.
        /// </summary>
        public IMicroscope Microscope
        {
            get
            {
                return _microscope;
            }
        }

        public IOPM OPM
        {
            get
            {
                return _oPM;
            }
        }

        public ISelections Selections
        {
            get
            {
                return _selections;
            }
        }

        public IReporting Reporting
        {
            get
            {
                return _reporting;
            }
        }

        public IDictionary<String, String> SkipFWUpgradeMap
        {
            get
            {
                return _skipFWUpgradeMap.Collection;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the list leaf's Collection is not an
        /// ObservableCollection&lt;string&gt;. The same holds for BTUpdatedProbes,
        /// BTUpdatedProbes_221 and PairedTantorWAPs.
        /// </summary>
        public ObservableCollection<String> RegistredDeviceModules
        {
            get
            {
                return (ObservableCollection<String>)(_registredDeviceModules.Collection);
            }
        }

        public bool AutoCheckForSoftwareUpdates
        {
            get
            {
                return _autoCheckForSoftwareUpdates.Value;
            }

            set
            {
                _autoCheckForSoftwareUpdates.Value = value;
            }
        }

        public string SkipNotifySWUpdateVersion
        {
            get
            {
                return _skipNotifySWUpdateVersion.Value;
            }

            set
            {
                _skipNotifySWUpdateVersion.Value = value;
            }
        }

        public bool AutoCheckForFWDownloads
        {
            get
            {
                return _autoCheckForFWDownloads.Value;
            }

            set
            {
                _autoCheckForFWDownloads.Value = value;
            }
        }

        /// <summary>
        /// Like SkipFWUpgradeMap, this returns the dictionary leaf's Collection, but this map's
        /// values are bool rather than string.
        /// </summary>
        public IDictionary<String, String> SkipNotifyFWDownloadMap
        {
            get
            {
                return _skipNotifyFWDownloadMap.Collection;
            }
        }

        public IDictionary<String, bool> SkipNotifyNoPassFailMap
        {
            get
            {
                return _skipNotifyNoPassFailMap.Collection;
            }
        }

        public ObservableCollection<String> BTUpdatedProbes
        {
            get
            {
                return (ObservableCollection<String>)(_bTUpdatedProbes.Collection);
            }
        }

        public ObservableCollection<String> BTUpdatedProbes_221
        {
            get
            {
                return (ObservableCollection<String>)(_bTUpdatedProbes_221.Collection);
            }
        }

        public ObservableCollection<String> PairedTantorWAPs
        {
            get
            {
                return (ObservableCollection<String>)(_pairedTantorWAPs.Collection);
            }
        }

        public bool PrioritizeImportTab
        {
            get
            {
                return _prioritizeImportTab.Value;
            }

            set
            {
                _prioritizeImportTab.Value = value;
            }
        }

        public IStrataSync StrataSync
        {
            get
            {
                return _strataSync;
            }
        }

        /// <summary>
        /// Passing null as the parent makes this node the root of the tree; its name matches the
        /// XSourceName set at the end of the constructor.
        /// </summary>
        public FCProAppSettings()
            : base(null, "FCProAppSettings")
        {
            // init properties
            this._schemaVersion = new TreeSettingsLeaf<string>("SchemaVersion", leaf_PropertyChanged, "2.4.1");
            // Each child object goes into _properties and into _children, keyed by the same string
            // that was passed to its own constructor, so the leaf name and the key always agree.
            this._properties.Add(this._schemaVersion);
            this._children.Add("SchemaVersion", this._schemaVersion);

            // init node children
            this._microscope = new EVTARA.FIT.FiberChek.NEW.Settings.Microscope(this, "Microscope");
            // Nested nodes receive this as their parent, which hangs each subtree below the root.
            this._properties.Add(this._microscope);
            this._children.Add("Microscope", this._microscope);
            this._oPM = new EVTARA.FIT.FiberChek.NEW.Settings.OPM(this, "OPM");
            this._properties.Add(this._oPM);
            this._children.Add("OPM", this._oPM);
            this._selections = new EVTARA.FIT.FiberChek.NEW.Settings.Selections(this, "Selections");
            this._properties.Add(this._selections);
            this._children.Add("Selections", this._selections);
            this._reporting = new EVTARA.FIT.FiberChek.NEW.Settings.Reporting(this, "Reporting");
            this._properties.Add(this._reporting);
            this._children.Add("Reporting", this._reporting);
            // The dictionary leaves are constructed from a name only, while the list and value
            // leaves in this class are also handed leaf_PropertyChanged.
            this._skipFWUpgradeMap = new TreeSettingsDictionaryLeaf<string, string>("SkipFWUpgradeMap");
            this._properties.Add(this._skipFWUpgradeMap);
            this._children.Add("SkipFWUpgradeMap", this._skipFWUpgradeMap);
            this._registredDeviceModules = new TreeSettingsListLeaf<string>("RegistredDeviceModules", leaf_PropertyChanged);
            this._properties.Add(this._registredDeviceModules);
            this._children.Add("RegistredDeviceModules", this._registredDeviceModules);
            // Both automatic update checks get "True" as their starting text, while
            // PrioritizeImportTab gets "False".
            this._autoCheckForSoftwareUpdates = new TreeSettingsLeaf<bool>("AutoCheckForSoftwareUpdates", leaf_PropertyChanged, "True");
            this._properties.Add(this._autoCheckForSoftwareUpdates);
            this._children.Add("AutoCheckForSoftwareUpdates", this._autoCheckForSoftwareUpdates);
            // No starting text is passed here, so this leaf's initial value is whatever the
            // two-argument leaf constructor sets.
            this._skipNotifySWUpdateVersion = new TreeSettingsLeaf<string>("SkipNotifySWUpdateVersion", leaf_PropertyChanged);
            this._properties.Add(this._skipNotifySWUpdateVersion);
            this._children.Add("SkipNotifySWUpdateVersion", this._skipNotifySWUpdateVersion);
            this._autoCheckForFWDownloads = new TreeSettingsLeaf<bool>("AutoCheckForFWDownloads", leaf_PropertyChanged, "True");
            this._properties.Add(this._autoCheckForFWDownloads);
            this._children.Add("AutoCheckForFWDownloads", this._autoCheckForFWDownloads);
            this._skipNotifyFWDownloadMap = new TreeSettingsDictionaryLeaf<string, string>("SkipNotifyFWDownloadMap");
            this._properties.Add(this._skipNotifyFWDownloadMap);
            this._children.Add("SkipNotifyFWDownloadMap", this._skipNotifyFWDownloadMap);
            this._skipNotifyNoPassFailMap = new TreeSettingsDictionaryLeaf<string, bool>("SkipNotifyNoPassFailMap");
            this._properties.Add(this._skipNotifyNoPassFailMap);
            this._children.Add("SkipNotifyNoPassFailMap", this._skipNotifyNoPassFailMap);
            this._bTUpdatedProbes = new TreeSettingsListLeaf<string>("BTUpdatedProbes", leaf_PropertyChanged);
            this._properties.Add(this._bTUpdatedProbes);
            this._children.Add("BTUpdatedProbes", this._bTUpdatedProbes);
            this._bTUpdatedProbes_221 = new TreeSettingsListLeaf<string>("BTUpdatedProbes_221", leaf_PropertyChanged);
            this._properties.Add(this._bTUpdatedProbes_221);
            this._children.Add("BTUpdatedProbes_221", this._bTUpdatedProbes_221);
            this._pairedTantorWAPs = new TreeSettingsListLeaf<string>("PairedTantorWAPs", leaf_PropertyChanged);
            this._properties.Add(this._pairedTantorWAPs);
            this._children.Add("PairedTantorWAPs", this._pairedTantorWAPs);
            this._prioritizeImportTab = new TreeSettingsLeaf<bool>("PrioritizeImportTab", leaf_PropertyChanged, "False");
            this._properties.Add(this._prioritizeImportTab);
            this._children.Add("PrioritizeImportTab", this._prioritizeImportTab);
            // StrataSync is the last child created; like the other nested nodes, it is linked to
            // this root through its parent argument.
            this._strataSync = new EVTARA.FIT.FiberChek.NEW.Settings.StrataSync(this, "StrataSync");
            this._properties.Add(this._strataSync);
            this._children.Add("StrataSync", this._strataSync);

            // The string converts implicitly to an XName with no namespace, and it matches the
            // node name passed to the base constructor.
            this.XSourceName = (XName)"FCProAppSettings";
        }

        public FCProAppSettings(string sourceFilePath)
            : this()
        {
            // XDocument.Load throws for a missing file or malformed XML, so the constructor fails
            // instead of returning a partly loaded tree. Root is the top element of the loaded
            // document.
            this.FromXElement(XDocument.Load(sourceFilePath).Root);
        }

        public FCProAppSettings(XElement xelement)
            : this()
        {
            // Chains to this() first, so every child exists before FromXElement reads the element.
            this.FromXElement(xelement);
        }
        
        public void CopyBranchFrom(FCProAppSettings other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        public FCProAppSettings CloneBranch()
        {
            // The cast throws InvalidCastException if Clone returns anything other than an
            // FCProAppSettings.
            return (FCProAppSettings)((ITreeSettingsNode)this).Clone();
        }

		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
            // Ignores both arguments and always builds a fresh root. For example, New(someNode,
            // "X") still returns a node with a null parent named "FCProAppSettings".
            return new EVTARA.FIT.FiberChek.NEW.Settings.FCProAppSettings();
		}
    }
}
