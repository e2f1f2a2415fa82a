/*
 * Groups one on/off flag and two double limits as one node of a settings tree. The constructor
 * creates a typed leaf for each value, wires it to leaf_PropertyChanged, and registers it in
 * _properties and in _children under its name. The properties only read and write those leaf
 * values. The XElement constructor builds the empty node first and then loads it with
 * FromXElement. CloneBranch and CopyBranchFrom pass straight through to ITreeSettingsNode.
 */
using System.Xml.Linq;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class Centration : TreeSettingsNode, ICentration
    {
        private TreeSettingsLeaf<bool> _enableTest;
        private TreeSettingsLeaf<double> _horizontalLimit;
        private TreeSettingsLeaf<double> _verticalLimit;

        public bool EnableTest
        {
            get
            {
                return _enableTest.Value;
            }

            set
            {
                _enableTest.Value = value;
            }
        }

        public double HorizontalLimit
        {
            get
            {
                return _horizontalLimit.Value;
            }

            set
            {
                _horizontalLimit.Value = value;
            }
        }

        public double VerticalLimit
        {
            get
            {
                return _verticalLimit.Value;
            }

            set
            {
                _verticalLimit.Value = value;
            }
        }

        public Centration(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            this._enableTest = new TreeSettingsLeaf<bool>("EnableTest", leaf_PropertyChanged, "False");
            this._properties.Add(this._enableTest);
            this._children.Add("EnableTest", this._enableTest);
            // Both double leaves get the text "0.0" as their starting value, the same way the bool
            // leaf gets "False".
            this._horizontalLimit = new TreeSettingsLeaf<double>("HorizontalLimit", leaf_PropertyChanged, "0.0");
            this._properties.Add(this._horizontalLimit);
            this._children.Add("HorizontalLimit", this._horizontalLimit);
            this._verticalLimit = new TreeSettingsLeaf<double>("VerticalLimit", leaf_PropertyChanged, "0.0");
            this._properties.Add(this._verticalLimit);
            this._children.Add("VerticalLimit", this._verticalLimit);

            this.XSourceName = (XName)"Centration";
        }

        public Centration(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            // This runs after the chained constructor, so all three leaves exist before the
            // element is read into them.
            this.FromXElement(xelement);
        }
        
        public void CopyBranchFrom(Centration other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        public Centration CloneBranch()
        {
            // The cast throws InvalidCastException if Clone returns anything other than a
            // Centration.
            return (Centration)((ITreeSettingsNode)this).Clone();
        }

		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
            // Returns a new node from the (parent, name) constructor, so it holds
            // construction-time values rather than this node's current ones.
            return new EVTARA.FIT.FiberChek.NEW.Settings.Centration(parent, name);
		}
    }
}
