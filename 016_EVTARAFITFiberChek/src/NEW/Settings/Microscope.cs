/*
 * Defines the microscope branch of the settings tree: three nested nodes (AutoFocus, P5000i,
 * Centration) and six typed value leaves. The constructor creates every child, passes this node as
 * parent to the nested nodes, wires the leaves to leaf_PropertyChanged, and registers each child
 * in _properties and in _children under its name. Value settings read and write their leaves,
 * while the nested nodes are returned through interfaces with getters only. The XElement
 * constructor first builds the empty node and then loads it with FromXElement.
 */
using System.Xml.Linq;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class Microscope : TreeSettingsNode, IMicroscope
    {
        private EVTARA.FIT.FiberChek.NEW.Settings.AutoFocus _autoFocus;
        private TreeSettingsLeaf<EVTARA.FIT.FiberChek.Microscopes.CaptureButtonBehavior> _captureButtonBehavior;
        private TreeSettingsLeaf<bool> _isAutoCenterOn;
        private EVTARA.FIT.FiberChek.NEW.Settings.P5000i _p5000i;
        private EVTARA.FIT.FiberChek.NEW.Settings.Centration _centration;
        private TreeSettingsLeaf<bool> _enableFocusLimitsEditor;
        private TreeSettingsLeaf<int> _testOnMFDelay;
        private TreeSettingsLeaf<TestOnMFMode> _testOnMFMode;
        private TreeSettingsLeaf<bool> _showNumberOnFQM;

        /// <summary>
        /// Returns the nested node as IAutoFocus. Since _autoFocus is assigned only in the
        /// constructor, callers can edit its values but cannot swap it out.
        /// </summary>
        public IAutoFocus AutoFocus
        {
            get
            {
                return _autoFocus;
            }
        }

        public CaptureButtonBehavior CaptureButtonBehavior
        {
            get
            {
                return _captureButtonBehavior.Value;
            }

            set
            {
                _captureButtonBehavior.Value = value;
            }
        }

        public bool IsAutoCenterOn
        {
            get
            {
                return _isAutoCenterOn.Value;
            }

            set
            {
                _isAutoCenterOn.Value = value;
            }
        }

        /// <summary>
        /// Like AutoFocus, this nested node is fixed at construction and exposed only through its
        /// interface.
        /// </summary>
        public IP5000i P5000i
        {
            get
            {
                return _p5000i;
            }
        }

        public ICentration Centration
        {
            get
            {
                return _centration;
            }
        }

        public bool EnableFocusLimitsEditor
        {
            get
            {
                return _enableFocusLimitsEditor.Value;
            }

            set
            {
                _enableFocusLimitsEditor.Value = value;
            }
        }

        public int TestOnMFDelay
        {
            get
            {
                return _testOnMFDelay.Value;
            }

            set
            {
                _testOnMFDelay.Value = value;
            }
        }

        public TestOnMFMode TestOnMFMode
        {
            get
            {
                return _testOnMFMode.Value;
            }

            set
            {
                _testOnMFMode.Value = value;
            }
        }

        public bool ShowNumberOnFQM
        {
            get
            {
                return _showNumberOnFQM.Value;
            }

            set
            {
                _showNumberOnFQM.Value = value;
            }
        }

        public Microscope(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Each nested node gets this as its parent, so together they form the subtree under
            // Microscope.
            this._autoFocus = new EVTARA.FIT.FiberChek.NEW.Settings.AutoFocus(this, "AutoFocus");
            this._properties.Add(this._autoFocus);
            this._children.Add("AutoFocus", this._autoFocus);
            // The starting value for this enum leaf is given as the text "Test", just as
            // "Disabled" is given for TestOnMFMode below.
            this._captureButtonBehavior = new TreeSettingsLeaf<EVTARA.FIT.FiberChek.Microscopes.CaptureButtonBehavior>("CaptureButtonBehavior", leaf_PropertyChanged, "Test");
            this._properties.Add(this._captureButtonBehavior);
            this._children.Add("CaptureButtonBehavior", this._captureButtonBehavior);
            this._isAutoCenterOn = new TreeSettingsLeaf<bool>("IsAutoCenterOn", leaf_PropertyChanged, "True");
            this._properties.Add(this._isAutoCenterOn);
            this._children.Add("IsAutoCenterOn", this._isAutoCenterOn);
            this._p5000i = new EVTARA.FIT.FiberChek.NEW.Settings.P5000i(this, "P5000i");
            this._properties.Add(this._p5000i);
            this._children.Add("P5000i", this._p5000i);
            this._centration = new EVTARA.FIT.FiberChek.NEW.Settings.Centration(this, "Centration");
            this._properties.Add(this._centration);
            this._children.Add("Centration", this._centration);
            this._enableFocusLimitsEditor = new TreeSettingsLeaf<bool>("EnableFocusLimitsEditor", leaf_PropertyChanged, "False");
            this._properties.Add(this._enableFocusLimitsEditor);
            this._children.Add("EnableFocusLimitsEditor", this._enableFocusLimitsEditor);
            // The integer delay starts from the text "1000"; nothing in this class attaches a unit
            // or a range to it.
            this._testOnMFDelay = new TreeSettingsLeaf<int>("TestOnMFDelay", leaf_PropertyChanged, "1000");
            this._properties.Add(this._testOnMFDelay);
            this._children.Add("TestOnMFDelay", this._testOnMFDelay);
            this._testOnMFMode = new TreeSettingsLeaf<TestOnMFMode>("TestOnMFMode", leaf_PropertyChanged, "Disabled");
            this._properties.Add(this._testOnMFMode);
            this._children.Add("TestOnMFMode", this._testOnMFMode);
            this._showNumberOnFQM = new TreeSettingsLeaf<bool>("ShowNumberOnFQM", leaf_PropertyChanged, "False");
            this._properties.Add(this._showNumberOnFQM);
            this._children.Add("ShowNumberOnFQM", this._showNumberOnFQM);

            // The string converts implicitly to an XName with no namespace.
            this.XSourceName = (XName)"Microscope";
        }

        public Microscope(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            // This runs after the chained constructor, so all nested nodes and leaves exist before
            // the element is read into them.
            this.FromXElement(xelement);
        }
        
        public void CopyBranchFrom(Microscope other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        public Microscope CloneBranch()
        {
            // The cast throws InvalidCastException if Clone returns anything other than a
            // Microscope.
            return (Microscope)((ITreeSettingsNode)this).Clone();
        }

		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
            // Returns a new node from the (parent, name) constructor, holding construction-time
            // values rather than this node's current ones.
            return new EVTARA.FIT.FiberChek.NEW.Settings.Microscope(parent, name);
		}
    }
}
