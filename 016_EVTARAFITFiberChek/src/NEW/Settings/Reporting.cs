/*
 * Defines the Reporting branch of the settings tree, holding four enum choices, a folder string
 * and ten bool switches, each in its own typed leaf. The constructor creates every leaf with its
 * name, the shared leaf_PropertyChanged handler and, for most leaves, a default given as text,
 * then registers it in _properties and in _children under the same name. Each property reads or
 * writes only its leaf's Value. The XElement constructor builds the default tree before passing
 * the element to FromXElement, and CopyBranchFrom, CloneBranch and New give the base tree code
 * typed copy, clone and creation for this node.
 */
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class Reporting : TreeSettingsNode, IReporting
    {
        /// <summary>
        /// The first four leaves hold enum values and the last ten hold bools. Each field is the
        /// only direct route a property has to its leaf.
        /// </summary>
        private TreeSettingsLeaf<ReportLayout> _layout;
        private TreeSettingsLeaf<ReportFormat> _format;
        private TreeSettingsLeaf<ReportDisplay> _displayAfterArchive;
        private TreeSettingsLeaf<ReportingMethod> _method;
        private TreeSettingsLeaf<string> _folder;
        private TreeSettingsLeaf<bool> _saveSupportFiles;
        private TreeSettingsLeaf<bool> _enableScratchView;
        private TreeSettingsLeaf<bool> _linkOPMWithReport;
        private TreeSettingsLeaf<bool> _passwordProtectPDF;
        private TreeSettingsLeaf<bool> _autoIncrementFiberID;
        private TreeSettingsLeaf<bool> _generateDetailedReports;
        private TreeSettingsLeaf<bool> _mergeDetailsToOneDoc;
        private TreeSettingsLeaf<bool> _includeProfileCriteria;
        private TreeSettingsLeaf<bool> _enableEldeLorXml;
        private TreeSettingsLeaf<bool> _includeConnectorImage;

        public Reporting(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Enum defaults are written as member names in text, for example "Standard" for Layout
            // and "HTML" for Format. Each leaf is added to _properties and then to _children with
            // a key identical to its leaf name, and new leaves follow the same order.
            _layout = new TreeSettingsLeaf<ReportLayout>("Layout", leaf_PropertyChanged, "Standard");
            _properties.Add(_layout);
            _children.Add("Layout", _layout);
            _format = new TreeSettingsLeaf<ReportFormat>("Format", leaf_PropertyChanged, "HTML");
            _properties.Add(_format);
            _children.Add("Format", _format);
            _displayAfterArchive = new TreeSettingsLeaf<ReportDisplay>("DisplayAfterArchive", leaf_PropertyChanged, "FCPro");
            _properties.Add(_displayAfterArchive);
            _children.Add("DisplayAfterArchive", _displayAfterArchive);
            _method = new TreeSettingsLeaf<ReportingMethod>("Method", leaf_PropertyChanged, "Manual");
            _properties.Add(_method);
            _children.Add("Method", _method);
            // Folder is the one leaf here created without a default argument.
            _folder = new TreeSettingsLeaf<string>("Folder", leaf_PropertyChanged);
            _properties.Add(_folder);
            _children.Add("Folder", _folder);
            // Bool defaults are the text "True" or "False". Only AutoIncrementFiberID,
            // GenerateDetailedReports, MergeDetailsToOneDoc and IncludeConnectorImage start as
            // "True", and the other six start as "False".
            _saveSupportFiles = new TreeSettingsLeaf<bool>("SaveSupportFiles", leaf_PropertyChanged, "False");
            _properties.Add(_saveSupportFiles);
            _children.Add("SaveSupportFiles", _saveSupportFiles);
            _enableScratchView = new TreeSettingsLeaf<bool>("EnableScratchView", leaf_PropertyChanged, "False");
            _properties.Add(_enableScratchView);
            _children.Add("EnableScratchView", _enableScratchView);
            _linkOPMWithReport = new TreeSettingsLeaf<bool>("LinkOPMWithReport", leaf_PropertyChanged, "False");
            _properties.Add(_linkOPMWithReport);
            _children.Add("LinkOPMWithReport", _linkOPMWithReport);
            _passwordProtectPDF = new TreeSettingsLeaf<bool>("PasswordProtectPDF", leaf_PropertyChanged, "False");
            _properties.Add(_passwordProtectPDF);
            _children.Add("PasswordProtectPDF", _passwordProtectPDF);
            _autoIncrementFiberID = new TreeSettingsLeaf<bool>("AutoIncrementFiberID", leaf_PropertyChanged, "True");
            _properties.Add(_autoIncrementFiberID);
            _children.Add("AutoIncrementFiberID", _autoIncrementFiberID);
            _generateDetailedReports = new TreeSettingsLeaf<bool>("GenerateDetailedReports", leaf_PropertyChanged, "True");
            _properties.Add(_generateDetailedReports);
            _children.Add("GenerateDetailedReports", _generateDetailedReports);
            _mergeDetailsToOneDoc = new TreeSettingsLeaf<bool>("MergeDetailsToOneDoc", leaf_PropertyChanged, "True");
            _properties.Add(_mergeDetailsToOneDoc);
            _children.Add("MergeDetailsToOneDoc", _mergeDetailsToOneDoc);
            _includeProfileCriteria = new TreeSettingsLeaf<bool>("IncludeProfileCriteria", leaf_PropertyChanged, "False");
            _properties.Add(_includeProfileCriteria);
            _children.Add("IncludeProfileCriteria", _includeProfileCriteria);
            _enableEldeLorXml = new TreeSettingsLeaf<bool>("EnableEldeLorXml", leaf_PropertyChanged, "False");
            _properties.Add(_enableEldeLorXml);
            _children.Add("EnableEldeLorXml", _enableEldeLorXml);
            _includeConnectorImage = new TreeSettingsLeaf<bool>("IncludeConnectorImage", leaf_PropertyChanged, "True");
            _properties.Add(_includeConnectorImage);
            _children.Add("IncludeConnectorImage", _includeConnectorImage);
            // XSourceName is assigned only after every leaf has been registered.
            XSourceName = "Reporting";
        }
        /// <summary>
        /// Chaining to the two-argument constructor creates all fifteen leaves with their defaults
        /// before FromXElement sees the element.
        /// </summary>
        public Reporting(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }


        /// <summary>
        /// Every property from here down forwards straight to its leaf's Value in both directions,
        /// so a set replaces the leaf's value and keeps no copy on Reporting.
        /// </summary>
        public ReportLayout Layout
        {
            get { return _layout.Value; }
            set { _layout.Value = value; }
        }
        public ReportFormat Format
        {
            get { return _format.Value; }
            set { _format.Value = value; }
        }
        public ReportDisplay DisplayAfterArchive
        {
            get { return _displayAfterArchive.Value; }
            set { _displayAfterArchive.Value = value; }
        }
        public ReportingMethod Method
        {
            get { return _method.Value; }
            set { _method.Value = value; }
        }
        public string Folder
        {
            get { return _folder.Value; }
            set { _folder.Value = value; }
        }
        public bool SaveSupportFiles
        {
            get { return _saveSupportFiles.Value; }
            set { _saveSupportFiles.Value = value; }
        }
        public bool EnableScratchView
        {
            get { return _enableScratchView.Value; }
            set { _enableScratchView.Value = value; }
        }
        public bool LinkOPMWithReport
        {
            get { return _linkOPMWithReport.Value; }
            set { _linkOPMWithReport.Value = value; }
        }
        public bool PasswordProtectPDF
        {
            get { return _passwordProtectPDF.Value; }
            set { _passwordProtectPDF.Value = value; }
        }
        public bool AutoIncrementFiberID
        {
            get { return _autoIncrementFiberID.Value; }
            set { _autoIncrementFiberID.Value = value; }
        }
        public bool GenerateDetailedReports
        {
            get { return _generateDetailedReports.Value; }
            set { _generateDetailedReports.Value = value; }
        }
        public bool MergeDetailsToOneDoc
        {
            get { return _mergeDetailsToOneDoc.Value; }
            set { _mergeDetailsToOneDoc.Value = value; }
        }
        public bool IncludeProfileCriteria
        {
            get { return _includeProfileCriteria.Value; }
            set { _includeProfileCriteria.Value = value; }
        }
        public bool EnableEldeLorXml
        {
            get { return _enableEldeLorXml.Value; }
            set { _enableEldeLorXml.Value = value; }
        }
        /// <summary>
        /// The last of the ten bool switches, with a default of "True".
        /// </summary>
        public bool IncludeConnectorImage
        {
            get { return _includeConnectorImage.Value; }
            set { _includeConnectorImage.Value = value; }
        }

        /// <summary>
        /// Takes other's settings into this node through the ITreeSettingsNode CopyFrom method.
        /// </summary>
        public void CopyBranchFrom(Reporting other)
        {
            (this as ITreeSettingsNode).CopyFrom(other);
        }

        /// <summary>
        /// Clones through the ITreeSettingsNode interface, and the 'as' cast yields null if the
        /// result is not a Reporting.
        /// </summary>
        public Reporting CloneBranch()
        {
            return ((ITreeSettingsNode)this).Clone() as Reporting;
        }

        /// <summary>
        /// Returns a new Reporting for the given parent and name with all fifteen leaves at their
        /// constructor defaults.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new Reporting(parent, name);
        }
    }
}
