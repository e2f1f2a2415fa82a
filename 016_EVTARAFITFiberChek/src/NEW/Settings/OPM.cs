/*
 * Defines one branch of a settings tree in which every setting lives in its own typed leaf and
 * each public property reads or writes that leaf's Value, so nothing is stored on OPM itself. The
 * constructor builds each leaf with its name, the shared leaf_PropertyChanged handler and an
 * optional text default, then registers it in both _properties and _children under that same name.
 * The XElement constructor first builds this default tree and then hands the element to
 * FromXElement. CopyBranchFrom, CloneBranch and New let the base tree code copy, duplicate and
 * recreate the node as an OPM.
 */
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using System;
using System.Xml.Linq;
using System.Collections.ObjectModel;


namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class OPM : TreeSettingsNode, IOPM
    {
        /// <summary>
        /// One leaf per setting; each property below reaches its leaf through these fields rather
        /// than by a name lookup in _children.
        /// </summary>
        private TreeSettingsLeaf<string> _logFileDir;
        private TreeSettingsLeaf<string> _logFileBaseName;
        private TreeSettingsLeaf<string> _importFileDir;
        private TreeSettingsLeaf<string> _importFileBaseName;
        private TreeSettingsLeaf<bool> _isAutoLoggingEnabled;
        private TreeSettingsLeaf<TimeSpan> _autoLoggingInterval;
        private TreeSettingsLeaf<bool> _isSpeechEnabled;
        private TreeSettingsLeaf<string> _selectedVoice;
        /// <summary>
        /// A list leaf rather than a single value; its contents are what AvailableAutoLogIntervals
        /// returns.
        /// </summary>
        private TreeSettingsListLeaf<TimeSpan> _availableAutoLogIntervals;
        private TreeSettingsLeaf<int> _briefButtonPressDurMS;
        private TreeSettingsLeaf<int> _buttonHoldDurMS;
        private TreeSettingsLeaf<int> _requestReadingIntervalMS;
        private TreeSettingsLeaf<int> _pauseReadingDurMS;

        public OPM(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Every leaf takes the same three steps: create it, add it to _properties, and add it
            // to _children keyed by the exact string used as the leaf name. A new setting follows
            // the same pattern, and the key stays equal to the leaf name.
            _logFileDir = new TreeSettingsLeaf<string>("LogFileDir", leaf_PropertyChanged);
            _properties.Add(_logFileDir);
            _children.Add("LogFileDir", _logFileDir);
            // Defaults are given as text that matches the leaf's type argument, such as "OPMLog"
            // here, "False" for a bool leaf and "00:00:05" for a TimeSpan leaf. LogFileDir,
            // ImportFileDir and SelectedVoice are created without a default argument.
            _logFileBaseName = new TreeSettingsLeaf<string>("LogFileBaseName", leaf_PropertyChanged, "OPMLog");
            _properties.Add(_logFileBaseName);
            _children.Add("LogFileBaseName", _logFileBaseName);
            _importFileDir = new TreeSettingsLeaf<string>("ImportFileDir", leaf_PropertyChanged);
            _properties.Add(_importFileDir);
            _children.Add("ImportFileDir", _importFileDir);
            _importFileBaseName = new TreeSettingsLeaf<string>("ImportFileBaseName", leaf_PropertyChanged, "OPMImport");
            _properties.Add(_importFileBaseName);
            _children.Add("ImportFileBaseName", _importFileBaseName);
            _isAutoLoggingEnabled = new TreeSettingsLeaf<bool>("IsAutoLoggingEnabled", leaf_PropertyChanged, "False");
            _properties.Add(_isAutoLoggingEnabled);
            _children.Add("IsAutoLoggingEnabled", _isAutoLoggingEnabled);
            _autoLoggingInterval = new TreeSettingsLeaf<TimeSpan>("AutoLoggingInterval", leaf_PropertyChanged, "00:00:05");
            _properties.Add(_autoLoggingInterval);
            _children.Add("AutoLoggingInterval", _autoLoggingInterval);
            _isSpeechEnabled = new TreeSettingsLeaf<bool>("IsSpeechEnabled", leaf_PropertyChanged, "False");
            _properties.Add(_isSpeechEnabled);
            _children.Add("IsSpeechEnabled", _isSpeechEnabled);
            _selectedVoice = new TreeSettingsLeaf<string>("SelectedVoice", leaf_PropertyChanged);
            _properties.Add(_selectedVoice);
            _children.Add("SelectedVoice", _selectedVoice);

            // Seven entries are added as TimeSpan XML fragments in ascending order, from 5 seconds
            // to 30 minutes. The first entry equals the AutoLoggingInterval default of 00:00:05.
            _availableAutoLogIntervals = new TreeSettingsListLeaf<TimeSpan>("AvailableAutoLogIntervals", leaf_PropertyChanged);
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:05</TimeSpan>");
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:15</TimeSpan>");
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:30</TimeSpan>");
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:01:00</TimeSpan>");
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:05:00</TimeSpan>");
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:15:00</TimeSpan>");
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:30:00</TimeSpan>");
            _properties.Add(_availableAutoLogIntervals);
            _children.Add("AvailableAutoLogIntervals", _availableAutoLogIntervals);

            // The integer timing leaves default to 1000, 2000, 200 and 2000, in the order they are
            // created.
            _briefButtonPressDurMS = new TreeSettingsLeaf<int>("BriefButtonPressDurMS", leaf_PropertyChanged, "1000");
            _properties.Add(_briefButtonPressDurMS);
            _children.Add("BriefButtonPressDurMS", _briefButtonPressDurMS);

            _buttonHoldDurMS = new TreeSettingsLeaf<int>("ButtonHoldDurMS", leaf_PropertyChanged, "2000");
            _properties.Add(_buttonHoldDurMS);
            _children.Add("ButtonHoldDurMS", _buttonHoldDurMS);

            _requestReadingIntervalMS = new TreeSettingsLeaf<int>("RequestReadingIntervalMS", leaf_PropertyChanged, "200");
            _properties.Add(_requestReadingIntervalMS);
            _children.Add("RequestReadingIntervalMS", _requestReadingIntervalMS);

            _pauseReadingDurMS = new TreeSettingsLeaf<int>("PauseReadingDurMS", leaf_PropertyChanged, "2000");
            _properties.Add(_pauseReadingDurMS);
            _children.Add("PauseReadingDurMS", _pauseReadingDurMS);

            XSourceName = "OPM";
        }

        /// <summary>
        /// The chained constructor runs first, so every leaf already exists with its default when
        /// FromXElement reads the element.
        /// </summary>
        public OPM(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }


        public string LogFileDir
        {
            get { return _logFileDir.Value; }
            set { _logFileDir.Value = value; }
        }
        public string LogFileBaseName
        {
            get { return _logFileBaseName.Value; }
            set { _logFileBaseName.Value = value; }
        }
        public string ImportFileDir
        {
            get { return _importFileDir.Value; }
            set { _importFileDir.Value = value; }
        }
        public string ImportFileBaseName
        {
            get { return _importFileBaseName.Value; }
            set { _importFileBaseName.Value = value; }
        }
        public bool IsAutoLoggingEnabled
        {
            get { return _isAutoLoggingEnabled.Value; }
            set { _isAutoLoggingEnabled.Value = value; }
        }
        public TimeSpan AutoLoggingInterval
        {
            get { return _autoLoggingInterval.Value; }
            set { _autoLoggingInterval.Value = value; }
        }
        public bool IsSpeechEnabled
        {
            get { return _isSpeechEnabled.Value; }
            set { _isSpeechEnabled.Value = value; }
        }
        public string SelectedVoice
        {
            get { return _selectedVoice.Value; }
            set { _selectedVoice.Value = value; }
        }
        /// <summary>
        /// The 'as' cast returns null, not an exception, if the leaf's Collection is not an
        /// ObservableCollection&lt;TimeSpan&gt;.
        /// </summary>
        public ObservableCollection<TimeSpan> AvailableAutoLogIntervals
        {
            get { return _availableAutoLogIntervals.Collection as ObservableCollection<TimeSpan>; }
        }
        /// <summary>
        /// This property and the three after it have no setter, so callers cannot assign them
        /// through OPM. The value is the constructor default, such as 1000, until the leaf is
        /// filled another way, for example by FromXElement.
        /// </summary>
        public int BriefButtonPressDurMS
        {
            get { return _briefButtonPressDurMS.Value; }
        }
        public int ButtonHoldDurMS
        {
            get { return _buttonHoldDurMS.Value; }
        }
        public int RequestReadingIntervalMS
        {
            get { return _requestReadingIntervalMS.Value; }
        }
        public int PauseReadingDurMS
        {
            get { return _pauseReadingDurMS.Value; }
        }

        /// <summary>
        /// Copies other's settings into this node through the ITreeSettingsNode CopyFrom method.
        /// </summary>
        public void CopyBranchFrom(OPM other)
        {
            (this as ITreeSettingsNode).CopyFrom(other);
        }

        /// <summary>
        /// Clones through the ITreeSettingsNode interface, and the 'as' cast yields null if the
        /// clone is not an OPM.
        /// </summary>
        public OPM CloneBranch()
        {
            return ((ITreeSettingsNode)this).Clone() as OPM;
        }

        /// <summary>
        /// Returns a fresh OPM for the given parent and name with every leaf at its constructor
        /// default.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new OPM(parent, name);
        }
    }
}
