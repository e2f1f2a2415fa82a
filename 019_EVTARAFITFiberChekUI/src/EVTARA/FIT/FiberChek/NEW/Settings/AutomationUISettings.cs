/*
 * Defines a tree of user-interface settings: a root node holds three sub-nodes (window placement,
 * inspection-view panel widths, a software-setup selection) and top-level leaves for the file
 * filter index, print settings, culture, recent files and global scaling. Each node's constructor
 * builds its typed leaves with a default given as text. It then registers every child twice: in
 * the base's _properties list and in its _children map under the same name. Loading from a file or
 * an XElement first builds the whole default tree, then calls FromXElement. Typed properties read
 * and write the leaves' Value, and each class wraps the base's copy and clone with typed
 * CopyBranchFrom and CloneBranch methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    /// <summary>
    /// Root of the settings tree: it is built with a null parent, and its three sub-nodes are
    /// created with this instance as their parent.
    /// </summary>
    public class FCProUISettings : TreeSettingsNode, IFCProUISettings
    {
        #region private data member
        /// <summary>
        /// The sub-node fields are exposed only through their interfaces, so callers cannot replace
        /// them, only change the leaves inside.
        /// </summary>
        private Window _window;
        private InspectionView _inspectionView;
        private SoftwareSetup _softwareSetup;
        /// <summary>
        /// Leaf fields hold the values themselves; the public properties below forward to their
        /// Value.
        /// </summary>
        private TreeSettingsLeaf<int> _openFileFilterIndex;
        private TreeSettingsLeaf<string> _printSettings;
        private TreeSettingsLeaf<string> _culture;
        private TreeSettingsListLeaf<string> _recentFiles;
        private TreeSettingsLeaf<double> _globalUIScaling;
        #endregion // private data member

        #region constructor
        /// <summary>
        /// Builds the complete default tree; the loading constructors chain here so every child
        /// exists before any XML is read.
        /// </summary>
        public FCProUISettings()
            : base(null, "FCProUISettings")
        {
            // Each child is added to both _properties and _children with the same name string; a
            // new setting needs all three lines, and reusing a name would make the keyed Add on
            // _children fail.
            _window = new Window(this, "Window");
            _properties.Add(_window);
            _children.Add("Window", _window);

            _inspectionView = new InspectionView(this, "InspectionView");
            _properties.Add(_inspectionView);
            _children.Add("InspectionView", _inspectionView);

            _softwareSetup = new SoftwareSetup(this, "SoftwareSetup");
            _properties.Add(_softwareSetup);
            _children.Add("SoftwareSetup", _softwareSetup);

            // The default is passed as text ("1"), like every other leaf default in this file,
            // even for int, double and bool leaves.
            _openFileFilterIndex = new TreeSettingsLeaf<int>("OpenFileFilterIndex",
                                                             leaf_PropertyChanged, "1");
            _properties.Add(_openFileFilterIndex);
            _children.Add("OpenFileFilterIndex", _openFileFilterIndex);

            // Unlike the other leaves, this one is given null instead of leaf_PropertyChanged and
            // no default text.
            _printSettings = new TreeSettingsLeaf<string>("PrintSettings", null);
            _properties.Add(_printSettings);
            _children.Add("PrintSettings", _printSettings);

            _culture = new TreeSettingsLeaf<string>("Culture", leaf_PropertyChanged, "");
            _properties.Add(_culture);
            _children.Add("Culture", _culture);

            _recentFiles = new TreeSettingsListLeaf<string>("RecentFiles", leaf_PropertyChanged);
            _properties.Add(_recentFiles);
            _children.Add("RecentFiles", _recentFiles);

            _globalUIScaling = new TreeSettingsLeaf<double>("GlobalUIScaling", leaf_PropertyChanged, "1.0");
            _properties.Add(_globalUIScaling);
            _children.Add("GlobalUIScaling", _globalUIScaling);

            // XSourceName is set last, after all children are registered, and matches the name
            // passed to the base constructor.
            XSourceName = "FCProUISettings";
        }

        /// <summary>
        /// XDocument.Load throws if the file cannot be read or is not well-formed XML, so
        /// construction fails rather than leaving a half-loaded object.
        /// </summary>
        public FCProUISettings(string sourceFilePath)
            : this()
        {
            FromXElement(XDocument.Load(sourceFilePath).Root);
        }

        /// <summary>
        /// Same as the file constructor, but reads from an element the caller already holds, for
        /// example one nested in a larger document.
        /// </summary>
        public FCProUISettings(XElement xelement)
            : this()
        {
            FromXElement(xelement);
        }
        #endregion // constructor

        #region public properties
        /// <summary>
        /// Sub-nodes have getters only; they are typed as IWindow, IInspectionView and
        /// ISoftwareSetup.
        /// </summary>
        public IWindow Window
        {
            get { return _window; }
        }

        public IInspectionView InspectionView
        {
            get { return _inspectionView; }
        }

        public ISoftwareSetup SoftwareSetup
        {
            get { return _softwareSetup; }
        }

        /// <summary>
        /// Setters write straight into the leaf, so a change goes through whatever the leaf does on
        /// assignment, including the leaf_PropertyChanged handler it was built with.
        /// </summary>
        public int OpenFileFilterIndex
        {
            get { return _openFileFilterIndex.Value; }
            set { _openFileFilterIndex.Value = value; }
        }

        public string PrintSettings
        {
            get { return _printSettings.Value; }
            set { _printSettings.Value = value; }
        }

        public string Culture
        {
            get { return _culture.Value; }
            set { _culture.Value = value; }
        }

        /// <summary>
        /// The cast assumes the list leaf's Collection is an ObservableCollection&lt;string&gt;;
        /// callers add or remove recent files on the returned collection itself, and there is no
        /// setter.
        /// </summary>
        public ObservableCollection<String> RecentFiles
        {
            get { return (ObservableCollection<string>)_recentFiles.Collection; }
        }

        public double GlobalUIScaling
        {
            get { return _globalUIScaling.Value; }
            set { _globalUIScaling.Value = value; }
        }
        #endregion // public properties

        #region private methods
        #endregion // private methods

        #region public methods
        /// <summary>
        /// Goes through ITreeSettingsNode.CopyFrom, so which values are copied is decided by the
        /// base; the parameter type only limits the source to another FCProUISettings.
        /// </summary>
        public void CopyBranchFrom(FCProUISettings other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the base Clone returns an object that is not an
        /// FCProUISettings.
        /// </summary>
        public FCProUISettings CloneBranch()
        {
            return (FCProUISettings)((ITreeSettingsNode)this).Clone();
        }
        #endregion // public methods

        #region protected methods
        /// <summary>
        /// Ignores parent and name and returns a fresh root with all defaults, because the root is
        /// always constructed with a null parent and the fixed name "FCProUISettings".
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new FCProUISettings();
        }
        #endregion // protected methods
    }

    /// <summary>
    /// Window placement node: position, size and maximized flag, all held as leaves under the
    /// parent passed in.
    /// </summary>
    public class Window : TreeSettingsNode, IWindow
    {
        #region private data member
        private TreeSettingsLeaf<double> _top;
        private TreeSettingsLeaf<double> _left;
        private TreeSettingsLeaf<double> _width;
        private TreeSettingsLeaf<double> _height;
        private TreeSettingsLeaf<bool> _isMaximized;
        #endregion // private data member

        #region constructor
        /// <summary>
        /// The constructor the root uses; the parent and name come from the caller, while
        /// XSourceName is fixed to "Window".
        /// </summary>
        public Window(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Top alone defaults to "NaN"; Left, Width and Height default to "0".
            _top = new TreeSettingsLeaf<double>("Top", leaf_PropertyChanged, "NaN");
            _properties.Add(_top);
            _children.Add("Top", _top);

            _left = new TreeSettingsLeaf<double>("Left", leaf_PropertyChanged, "0");
            _properties.Add(_left);
            _children.Add("Left", _left);

            _width = new TreeSettingsLeaf<double>("Width", leaf_PropertyChanged, "0");
            _properties.Add(_width);
            _children.Add("Width", _width);

            _height = new TreeSettingsLeaf<double>("Height", leaf_PropertyChanged, "0");
            _properties.Add(_height);
            _children.Add("Height", _height);

            _isMaximized =
                new TreeSettingsLeaf<bool>("IsMaximized", leaf_PropertyChanged, "False");
            _properties.Add(_isMaximized);
            _children.Add("IsMaximized", _isMaximized);

            XSourceName = "Window";
        }

        /// <summary>
        /// Builds the defaults through the other constructor first, then applies the element's
        /// values on top.
        /// </summary>
        public Window(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }
        #endregion // constructor

        #region public properties
        public double Top
        {
            get { return _top.Value; }
            set { _top.Value = value; }
        }

        public double Left
        {
            get { return _left.Value; }
            set { _left.Value = value; }
        }

        public double Width
        {
            get { return _width.Value; }
            set { _width.Value = value; }
        }

        public double Height
        {
            get { return _height.Value; }
            set { _height.Value = value; }
        }

        public bool IsMaximized
        {
            get { return _isMaximized.Value; }
            set { _isMaximized.Value = value; }
        }
        #endregion // public properties

        #region private methods
        #endregion // private methods

        #region public methods
        public void CopyBranchFrom(Window other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        /// <summary>
        /// Typed wrapper over the base Clone; the cast fails with InvalidCastException if another
        /// type comes back.
        /// </summary>
        public Window CloneBranch()
        {
            return (Window)((ITreeSettingsNode)this).Clone();
        }
        #endregion // public methods

        #region protected methods
        /// <summary>
        /// Unlike the root's New, this passes parent and name through, so the new instance keeps
        /// its place in the tree.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new Window(parent, name);
        }
        #endregion // protected methods
    }

    /// <summary>
    /// Holds the widths of the inspection view's left panel and its calibration, profile and
    /// connector tiles.
    /// </summary>
    public class InspectionView : TreeSettingsNode, IInspectionView
    {
        #region private data member
        private TreeSettingsLeaf<double> _leftPanelWidth;
        private TreeSettingsLeaf<double> _calibrationTileWidth;
        private TreeSettingsLeaf<double> _profileTileWidth;
        private TreeSettingsLeaf<double> _connectorTileWidth;
        #endregion // private data member

        #region constructor
        public InspectionView(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // All four widths default to "NaN", not to a number.
            _leftPanelWidth = new TreeSettingsLeaf<double>("LeftPanelWidth", leaf_PropertyChanged, "NaN");
            _properties.Add(_leftPanelWidth);
            _children.Add("LeftPanelWidth", _leftPanelWidth);

            _calibrationTileWidth = new TreeSettingsLeaf<double>("CalibrationTileWidth", leaf_PropertyChanged, "NaN");
            _properties.Add(_calibrationTileWidth);
            _children.Add("CalibrationTileWidth", _calibrationTileWidth);
            
            _profileTileWidth = new TreeSettingsLeaf<double>("ProfileTileWidth", leaf_PropertyChanged, "NaN");
            _properties.Add(_profileTileWidth);
            _children.Add("ProfileTileWidth", _profileTileWidth);
            
            _connectorTileWidth = new TreeSettingsLeaf<double>("ConnectorTileWidth", leaf_PropertyChanged, "NaN");
            _properties.Add(_connectorTileWidth);
            _children.Add("ConnectorTileWidth", _connectorTileWidth);

            XSourceName = "InspectionView";
        }

        /// <summary>
        /// Defaults are built first, then FromXElement applies the element, as in the other loading
        /// constructors.
        /// </summary>
        public InspectionView(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }
        #endregion // constructor

        #region public properties
        public double LeftPanelWidth
        {
            get { return _leftPanelWidth.Value; }
            set { _leftPanelWidth.Value = value; }
        }

        public double CalibrationTileWidth
        {
            get { return _calibrationTileWidth.Value; }
            set { _calibrationTileWidth.Value = value; }
        }

        public double ProfileTileWidth
        {
            get { return _profileTileWidth.Value; }
            set { _profileTileWidth.Value = value; }
        }

        public double ConnectorTileWidth
        {
            get { return _connectorTileWidth.Value; }
            set { _connectorTileWidth.Value = value; }
        }
        #endregion // public properties

        #region private methods
        #endregion // private methods

        #region public methods
        public void CopyBranchFrom(InspectionView other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        /// <summary>
        /// The typed clone casts the result of the base Clone, like the other CloneBranch methods.
        /// </summary>
        public InspectionView CloneBranch()
        {
            return (InspectionView)((ITreeSettingsNode)this).Clone();
        }
        #endregion // public methods

        #region protected methods
        /// <summary>
        /// Passes parent and name through so the created node sits under the same parent.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new InspectionView(parent, name);
        }
        #endregion // protected methods
    }

    /// <summary>
    /// Smallest node in the tree: a single leaf holding the selected group name.
    /// </summary>
    public class SoftwareSetup : TreeSettingsNode, ISoftwareSetup
    {
        #region private data member
        private TreeSettingsLeaf<string> _selectedGroupName;
        #endregion // private data member

        #region constructor
        public SoftwareSetup(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Defaults to an empty string; nothing in this class checks the name against any list
            // of groups.
            _selectedGroupName = new TreeSettingsLeaf<string>("SelectedGroupName", leaf_PropertyChanged, "");
            _properties.Add(_selectedGroupName);
            _children.Add("SelectedGroupName", _selectedGroupName);

            XSourceName = "SoftwareSetup";
        }

        /// <summary>
        /// Builds the default leaf first, then reads the element, so a missing value keeps the
        /// empty default only if FromXElement leaves it untouched.
        /// </summary>
        public SoftwareSetup(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }
        #endregion // constructor

        #region public properties
        public string SelectedGroupName
        {
            get { return _selectedGroupName.Value; }
            set { _selectedGroupName.Value = value; }
        }
        #endregion // public properties

        #region public methods
        /// <summary>
        /// Typed wrapper over ITreeSettingsNode.CopyFrom, limited to another SoftwareSetup as the
        /// source.
        /// </summary>
        public void CopyBranchFrom(SoftwareSetup other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        public SoftwareSetup CloneBranch()
        {
            return (SoftwareSetup)((ITreeSettingsNode)this).Clone();
        }
        #endregion // public methods

        #region protected methods
        /// <summary>
        /// Returns a default SoftwareSetup under the given parent and name, matching the Window and
        /// InspectionView overrides.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new SoftwareSetup(parent, name);
        }
        #endregion // protected methods
    }
}
