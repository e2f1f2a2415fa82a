/*
 * Holds two boolean settings as one node of a settings tree. The constructor builds a
 * TreeSettingsLeaf<bool> for each setting, wires it to leaf_PropertyChanged, and registers it in
 * both _properties and _children under the same name. The public properties then read and write
 * those leaf values. The XElement constructor first builds this empty node and then fills it with
 * FromXElement.
 */
using System.Xml.Linq;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class AutoFocus : TreeSettingsNode, IAutoFocus
    {
        private TreeSettingsLeaf<bool> _runOnInsert;
        private TreeSettingsLeaf<bool> _testOnAutoFocus;

        public bool RunOnInsert
        {
            get
            {
                return _runOnInsert.Value;
            }

            set
            {
                _runOnInsert.Value = value;
            }
        }

        public bool TestOnAutoFocus
        {
            get
            {
                return _testOnAutoFocus.Value;
            }

            set
            {
                _testOnAutoFocus.Value = value;
            }
        }

        public AutoFocus(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Each leaf gets its name, this node's change handler and its starting value as text,
            // here "False".
            this._runOnInsert = new TreeSettingsLeaf<bool>("RunOnInsert", leaf_PropertyChanged, "False");
            this._properties.Add(this._runOnInsert);
            this._children.Add("RunOnInsert", this._runOnInsert);
            this._testOnAutoFocus = new TreeSettingsLeaf<bool>("TestOnAutoFocus", leaf_PropertyChanged, "False");
            this._properties.Add(this._testOnAutoFocus);
            this._children.Add("TestOnAutoFocus", this._testOnAutoFocus);

            // The string converts implicitly to an XName with no namespace.
            this.XSourceName = (XName)"AutoFocus";
        }

        public AutoFocus(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            // This runs after the chained constructor, so both leaves already exist when the
            // element is read.
            this.FromXElement(xelement);
        }
        
        public void CopyBranchFrom(AutoFocus other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        public AutoFocus CloneBranch()
        {
            return (AutoFocus)((ITreeSettingsNode)this).Clone();
        }

		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
            return new EVTARA.FIT.FiberChek.NEW.Settings.AutoFocus(parent, name);
		}
    }
}
