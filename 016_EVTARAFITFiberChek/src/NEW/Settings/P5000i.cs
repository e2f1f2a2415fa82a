/*
 * Holds one boolean flag as one node of a settings tree. The constructor creates its leaf with the
 * starting text "True", wires it to leaf_PropertyChanged and registers it in _properties and
 * _children; the property then reads and writes that leaf.
 */
using System.Xml.Linq;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class P5000i : TreeSettingsNode, IP5000i
    {
        private TreeSettingsLeaf<bool> _findDefectsOutsizeZones;

        public bool FindDefectsOutsizeZones
        {
            get
            {
                return _findDefectsOutsizeZones.Value;
            }

            set
            {
                _findDefectsOutsizeZones.Value = value;
            }
        }

        public P5000i(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            this._findDefectsOutsizeZones = new TreeSettingsLeaf<bool>("FindDefectsOutsizeZones", leaf_PropertyChanged, "True");
            this._properties.Add(this._findDefectsOutsizeZones);
            this._children.Add("FindDefectsOutsizeZones", this._findDefectsOutsizeZones);

            this.XSourceName = (XName)"P5000i";
        }

        public P5000i(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            // This runs after the chained constructor has created the leaf, so the element loads
            // into an existing node.
            this.FromXElement(xelement);
        }
        
        public void CopyBranchFrom(P5000i other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        public P5000i CloneBranch()
        {
            return (P5000i)((ITreeSettingsNode)this).Clone();
        }

		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
            // Builds a fresh node that holds the construction-time value, not this node's current
            // one.
            return new EVTARA.FIT.FiberChek.NEW.Settings.P5000i(parent, name);
		}
    }
}
