/*
 * Defines a control with a base line thickness and thumb thickness, oriented vertically by
 * default. Its actual thicknesses are the base values divided by a zoom that other code in the
 * assembly sets through ParentZoom, and only the assembly can set them. Clicking the control gives
 * it keyboard focus. While it has focus, it marks mouse moves handled so they stop bubbling to its
 * ancestors.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class SpatialCalLine : Control
    {
        /// <summary>
        /// Holds the last zoom passed to ParentZoom. It starts at 0, so the first positive value
        /// always differs and recomputes the actual thicknesses.
        /// </summary>
        private double zoom;
        public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register
            ("LineThickness",
             typeof(double),
             typeof(SpatialCalLine),
             new FrameworkPropertyMetadata((double)1));
        public static readonly DependencyProperty ThumbThicknessProperty =
            DependencyProperty.Register(
            "ThumbThickness",
            typeof(double),
            typeof(SpatialCalLine),
            new FrameworkPropertyMetadata((double)20));
        /// <summary>
        /// Its default of 1, like the default of 20 for ActualThumbThickness, equals the base
        /// default, which is the value for a zoom of 1.
        /// </summary>
        public static readonly DependencyProperty ActualLineThicknessProperty =
            DependencyProperty.Register("ActualLineThickness",
                typeof(double),
                typeof(SpatialCalLine),
                new FrameworkPropertyMetadata((double)1));
        public static readonly DependencyProperty ActualThumbThicknessProperty =
            DependencyProperty.Register(
            "ActualThumbThickness",
            typeof(double),
            typeof(SpatialCalLine),
            new FrameworkPropertyMetadata((double)20));


        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(SpatialCalLine), new FrameworkPropertyMetadata((object)Orientation.Vertical));

        public double LineThickness
        {
            get
            {
                return (double)this.GetValue(LineThicknessProperty);
            }

            set
            {
                this.SetValue(LineThicknessProperty, value);
            }
        }

        public double ThumbThickness
        {
            get
            {
                return (double)this.GetValue(ThumbThicknessProperty);
            }

            set
            {
                this.SetValue(ThumbThicknessProperty, value);
            }
        }

        public double ActualLineThickness
        {
            get
            {
                return (double)this.GetValue(ActualLineThicknessProperty);
            }
            internal set
            {
                this.SetValue(ActualLineThicknessProperty, value);
            }
        }

        public double ActualThumbThickness
        {
            get
            {
                return (double)this.GetValue(ActualThumbThicknessProperty);
            }
            internal set
            {
                this.SetValue(ActualThumbThicknessProperty, value);
            }
        }

        public System.Windows.Controls.Orientation Orientation
        {
            get
            {
                return (System.Windows.Controls.Orientation)this.GetValue(OrientationProperty);
            }
            set
            {
                this.SetValue(OrientationProperty, value);
            }
        }

        internal double ParentZoom
        {
            get { return this.zoom; }
            set
            {
                // Only a changed value does any work. A zoom that is zero, negative, NaN, MaxValue
                // or infinite is still stored, but it leaves the actual thicknesses as they were.
                if (this.zoom != value)
                {
                    this.zoom = value;
                    if (this.zoom > 0
                        && this.zoom < double.MaxValue
                        && !double.IsNaN(this.zoom))
                    {
                        // For example, LineThickness 1 and ThumbThickness 20 at zoom 4 give 0.25
                        // and 5. A change to LineThickness or ThumbThickness alone is not
                        // reapplied until the zoom changes.
                        this.ActualLineThickness = this.LineThickness / this.zoom;
                        this.ActualThumbThickness = this.ThumbThickness / this.zoom;
                    }
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Focus is taken in the tunnelling preview phase, so it happens even if a child
            // handles the bubbling button-down.
            Keyboard.Focus(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // While the control is focused, handled mouse moves reach an ancestor's MouseMove
            // handler only if that handler was registered to receive handled events.
            if (this.IsKeyboardFocused)
                e.Handled = true;
        }
    }
}
