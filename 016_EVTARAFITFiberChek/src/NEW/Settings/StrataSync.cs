/*
 * Defines a small settings branch with two leaves, a server-type enum and a base address string,
 * both built with text defaults and registered in _properties and _children under their own names.
 * The properties forward to the leaves' Value, and the copy, clone and New members give typed
 * access to the base tree operations.
 */
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class StrataSync : TreeSettingsNode, IStrataSync
    {
        private TreeSettingsLeaf<StrataSyncServerType> _serverType;
        private TreeSettingsLeaf<string> _baseUrl;

        public StrataSync(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // "Default" is the enum member name given as text. Each key in _children matches its
            // leaf name.
            _serverType = new TreeSettingsLeaf<StrataSyncServerType>("ServerType", leaf_PropertyChanged, "Default");
            _properties.Add(_serverType);
            _children.Add("ServerType", _serverType);
            _baseUrl = new TreeSettingsLeaf<string>("BaseUrl", leaf_PropertyChanged, "https://sync-server.example");
            _properties.Add(_baseUrl);
            _children.Add("BaseUrl", _baseUrl);
            XSourceName = "StrataSync";
        }
        /// <summary>
        /// The chained constructor creates both leaves with their defaults before FromXElement
        /// reads the element.
        /// </summary>
        public StrataSync(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }


        public StrataSyncServerType ServerType
        {
            get { return _serverType.Value; }
            set { _serverType.Value = value; }
        }
        public string BaseUrl
        {
            get { return _baseUrl.Value; }
            set { _baseUrl.Value = value; }
        }

        public void CopyBranchFrom(StrataSync other)
        {
            (this as ITreeSettingsNode).CopyFrom(other);
        }

        public StrataSync CloneBranch()
        {
            // The 'as' cast yields null if the clone is not a StrataSync.
            return ((ITreeSettingsNode)this).Clone() as StrataSync;
        }

        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new StrataSync(parent, name);
        }
    }
}
