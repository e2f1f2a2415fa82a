/*
 * Hosts at most one element as both the visual and the logical child of a control, set only
 * through the protected ProtectedChild setter. The setter keeps the field and both trees in step
 * and asks for a new measure, and the child count, child lookup and layout overrides all read that
 * same field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// A control with one child that only the derived class sets (<see cref="ProtectedChild"/>), so its content
    /// cannot be replaced from outside.
    /// </summary>
    public class ProtectedContentControl : Control
    {
        private UIElement _child;

        protected UIElement ProtectedChild
        {
            get { return _child; }
            set
            {
                // Setting the same element again returns here, so it is not removed and added
                // back.
                if (ReferenceEquals(_child, value)) return;
                if (_child != null)
                {
                    // The old child leaves both trees before the field changes, since a WPF
                    // element can have only one visual parent.
                    RemoveVisualChild(_child);
                    RemoveLogicalChild(_child);
                }
                _child = value;
                if (_child != null)
                {
                    AddLogicalChild(_child);
                    AddVisualChild(_child);
                }
                InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _child == null ? 0 : 1; }
        }

        /// <summary>
        /// The index is not checked, because at most one child exists.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return (_child == null ? new object[0] : new object[] { _child }).GetEnumerator(); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (_child == null) return new Size();
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        /// <summary>
        /// The child fills the whole arranged area, and the control reports using all of it,
        /// whatever size the child asked for.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (_child != null) _child.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
