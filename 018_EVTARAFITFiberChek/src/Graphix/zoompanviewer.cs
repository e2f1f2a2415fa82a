/*
 * A WPF Border hosts one child and gives it a scale-then-translate render transform, driven by the
 * Zoom, PanX and PanY dependency properties. Mouse wheel input, short clicks, left-button drags
 * and touch manipulations all end up in DoZoom/SetZoom or in writes to PanX/PanY. Coercion
 * callbacks keep Zoom within [1, MaximumZoom], and keep the pan within a range where the scaled
 * content still covers the viewport. SetZoom turns pan coercion off while it changes Zoom, then
 * moves the pan so the point under the cursor stays put. A short click first raises LeftClick or
 * RightClick, and zooms only when no handler marked that event handled.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Content set in XAML goes through the overridden Child setter, so it receives the shared
    /// transform group.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Child")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ZoomPanViewer : Border, INotifyPropertyChanged
    {
        #region event INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only Zoom (through RaiseZoomChangedEvent), PanX and PanY raise this notification.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion event INotifyPropertyChanged Members

        #region event Zoom

        public double Zoom
        {
            get
            {
                return (double)GetValue(ZoomProperty);
            }
            set
            {
                SetValue(ZoomProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 1.0; CoerceZoomValue clamps every write to [1, MaximumZoom] before
        /// OnZoomChanged sees it, so with MaximumZoom 8 a write of 0.5 becomes 1 and a write of 20
        /// becomes 8.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(1.0, OnZoomChanged, CoerceZoomValue));

        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnZoomChanged(e);
        }

        /// <summary>
        /// Runs only when the coerced value really changed; it updates the ScaleTransform, then
        /// raises the routed event and PropertyChanged.
        /// </summary>
        protected virtual void OnZoomChanged(DependencyPropertyChangedEventArgs e)
        {
            scale.ScaleX = scale.ScaleY = Zoom;
            double oldZoom = (double)e.OldValue;
            double newZoom = (double)e.NewValue;

            RaiseZoomChangedEvent(oldZoom, newZoom);

            // The allowed pan range grows and shrinks with Zoom, so the current pan is clamped
            // again; SetZoom turns this off because it repositions the pan itself right after the
            // zoom change.
            if (coercePan == true)
            {
                PanX = CoercePanX(PanX);
                PanY = CoercePanY(PanY);
            }
        }

        private static object CoerceZoomValue(DependencyObject d, object value)
        {
            return ((ZoomPanViewer)d).CoerceZoom((double)value);
        }

        /// <summary>
        /// Bubbles, so ancestors of the viewer can listen for zoom changes.
        /// </summary>
        public static readonly RoutedEvent ZoomChangedEvent =
            EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(ZoomPanViewer));

        /// <summary>
        /// An element that is not a UIElement is silently ignored; the same holds for the other
        /// Add/Remove helpers.
        /// </summary>
        public static void AddZoomChangedHandler(DependencyObject d, RoutedPropertyChangedEventHandler<double> handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.AddHandler(ZoomChangedEvent, handler);
            }
        }

        public static void RemoveZoomChangedHandler(DependencyObject d, RoutedPropertyChangedEventHandler<double> handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.RemoveHandler(ZoomChangedEvent, handler);
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ZoomChanged
        {
            add { AddHandler(ZoomChangedEvent, value); }
            remove { RemoveHandler(ZoomChangedEvent, value); }
        }

        /// <summary>
        /// The routed event fires before PropertyChanged, and both carry the already coerced zoom.
        /// </summary>
        private void RaiseZoomChangedEvent(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            args.RoutedEvent = ZoomPanViewer.ZoomChangedEvent;
            RaiseEvent(args);
            NotifyPropertyChanged("Zoom");
        }
        #endregion event Zoom

        #region event MaximumZoom

        public double MaximumZoom
        {
            get
            {
                return (double)GetValue(MaximumZoomProperty);
            }
            set
            {
                SetValue(MaximumZoomProperty, value);
            }
        }

        /// <summary>
        /// Defaults to double.MaxValue, which in effect means no upper limit; the coercion keeps it
        /// at or above 1, so the zoom range [1, MaximumZoom] is never empty.
        /// </summary>
        public static readonly DependencyProperty MaximumZoomProperty =
            DependencyProperty.Register("MaximumZoom",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(double.MaxValue, OnMaximumZoomChanged, CoerceMaximumZoomValue));

        private static void OnMaximumZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnMaximumZoomChanged(e);
        }

        /// <summary>
        /// Clamps the current zoom again, so with Zoom at 5, lowering MaximumZoom to 3 brings Zoom
        /// down to 3.
        /// </summary>
        protected virtual void OnMaximumZoomChanged(DependencyPropertyChangedEventArgs e)
        {
            Zoom = CoerceZoom(Zoom);
        }

        private static object CoerceMaximumZoomValue(DependencyObject d, object value)
        {
            return Math.Max(1, (double)value);
        }

        #endregion event MaximumZoom

        #region event PanX

        public double PanX
        {
            get
            {
                return (double)GetValue(PanXProperty);
            }
            set
            {
                SetValue(PanXProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 0; CoercePanX limits every write to a range of zero or negative values.
        /// </summary>
        public static readonly DependencyProperty PanXProperty =
            DependencyProperty.Register("PanX",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(0.0, OnPanXChanged, CoercePanXValue));

        private static void OnPanXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnPanXChanged(e);
        }

        /// <summary>
        /// The coerced value is copied into the TranslateTransform, which sits after the scale and
        /// so shifts in unscaled control units.
        /// </summary>
        protected virtual void OnPanXChanged(DependencyPropertyChangedEventArgs e)
        {
            pan.X = PanX;
            NotifyPropertyChanged("PanX");
        }

        private static object CoercePanXValue(DependencyObject d, object value)
        {
            return ((ZoomPanViewer)d).CoercePanX((double)value);
        }

        #endregion event PanX
        #region event PanY

        public double PanY
        {
            get
            {
                return (double)GetValue(PanYProperty);
            }
            set
            {
                SetValue(PanYProperty, value);
            }
        }

        public static readonly DependencyProperty PanYProperty =
            DependencyProperty.Register("PanY",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(0.0, OnPanYChanged, CoercePanYValue));

        private static void OnPanYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnPanYChanged(e);
        }

        protected virtual void OnPanYChanged(DependencyPropertyChangedEventArgs e)
        {
            pan.Y = PanY;
            NotifyPropertyChanged("PanY");
        }

        private static object CoercePanYValue(DependencyObject d, object value)
        {
            return ((ZoomPanViewer)d).CoercePanY((double)value);
        }

        #endregion event PanY

        #region event IsUserPanAndZoomEnabled

        public bool IsUserPanAndZoomEnabled
        {
            get
            {
                return (bool)GetValue(IsUserPanAndZoomEnabledProperty);
            }
            set
            {
                SetValue(IsUserPanAndZoomEnabledProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true; it gates only user input (wheel, click zoom, drag, touch), while code
        /// can still call SetZoom or set PanX/PanY.
        /// </summary>
        public static readonly DependencyProperty IsUserPanAndZoomEnabledProperty =
            DependencyProperty.Register("IsUserPanAndZoomEnabled",
            typeof(bool),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(true));

        #endregion event IsUserPanAndZoomEnabled

        #region event LeftClick

        /// <summary>
        /// Handlers receive args that carry the click location in this control's coordinates.
        /// </summary>
        public static readonly RoutedEvent LeftClickEvent =
            EventManager.RegisterRoutedEvent("LeftClick", RoutingStrategy.Bubble, typeof(InputEventHandler), typeof(ZoomPanViewer));

        public static void AddLeftClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.AddHandler(LeftClickEvent, handler);
            }
        }

        public static void RemoveLeftClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.RemoveHandler(LeftClickEvent, handler);
            }
        }

        public event InputEventHandler LeftClick
        {
            add { AddHandler(LeftClickEvent, value); }
            remove { RemoveHandler(LeftClickEvent, value); }
        }

        /// <summary>
        /// lastClickHandled is how the click handler learns whether a subscriber consumed the click
        /// and the default zoom step should be skipped.
        /// </summary>
        private void RaiseLeftClickEvent(Point location)
        {
            ClickEventArgs clickEventArgs = new ClickEventArgs();
            clickEventArgs.RoutedEvent = ZoomPanViewer.LeftClickEvent;
            clickEventArgs.Source = this;
            clickEventArgs.Location = location;

            RaiseEvent(clickEventArgs);
            lastClickHandled = clickEventArgs.Handled;
        }

        #endregion event LeftClick

        #region event RightClick

        public static readonly RoutedEvent RightClickEvent =
            EventManager.RegisterRoutedEvent("RightClick", RoutingStrategy.Bubble, typeof(InputEventHandler), typeof(ZoomPanViewer));

        public static void AddRightClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.AddHandler(RightClickEvent, handler);
            }
        }

        public static void RemoveRightClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.RemoveHandler(RightClickEvent, handler);
            }
        }

        public event InputEventHandler RightClick
        {
            add { AddHandler(RightClickEvent, value); }
            remove { RemoveHandler(RightClickEvent, value); }
        }

        private void RaiseRightClickEvent(Point location)
        {
            ClickEventArgs clickEventArgs = new ClickEventArgs();
            clickEventArgs.RoutedEvent = ZoomPanViewer.RightClickEvent;
            clickEventArgs.Source = this;
            clickEventArgs.Location = location;

            RaiseEvent(clickEventArgs);
            lastClickHandled = clickEventArgs.Handled;
        }

        #endregion event RightClick

        #region event UniformToFill

        public bool UniformToFill
        {
            get
            {
                return (bool)GetValue(UniformToFillProperty);
            }
            set
            {
                SetValue(UniformToFillProperty, value);
            }
        }

        /// <summary>
        /// Defaults to false; a change only forces a new arrange pass, where ArrangeOverride
        /// decides the child's size.
        /// </summary>
        public static readonly DependencyProperty UniformToFillProperty =
            DependencyProperty.Register("UniformToFill",
            typeof(bool),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(false, OnUniformToFillChanged));

        private static void OnUniformToFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnUniformToFillChanged(e);
        }

        protected virtual void OnUniformToFillChanged(DependencyPropertyChangedEventArgs e)
        {
            InvalidateArrange();
        }

        #endregion event UniformToFill

        /// <summary>
        /// The scale comes before the translate in the group, so the pan is applied after scaling;
        /// this is what the pan coercion and SetZoom's maths assume.
        /// </summary>
        public ZoomPanViewer()
        {
            scale = new ScaleTransform();
            pan = new TranslateTransform();
            tranformGroup = new TransformGroup();
            tranformGroup.Children.Add(scale);
            tranformGroup.Children.Add(pan);

            this.ClipToBounds = true;
            // A brush with alpha 0 gives empty areas a background, so mouse and touch input there
            // still reaches the control.
            this.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));

            // The wheel steps zoom by 1.1 per notch and a click by 1.2; both values can be changed
            // through the public setters.
            MouseWheelDeltaFactor = 1.1;
            MouseClickDeltaFactor = 1.2;
            SizeChanged += this_SizeChanged;

            // Enables the touch manipulation events handled below.
            IsManipulationEnabled = true;
        }

        /// <summary>
        /// Each new gesture starts its movement total from zero, so the pan threshold in
        /// OnManipulationDelta applies per gesture.
        /// </summary>
        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
            _dragDeltaSum = 0;
            if (_break && Debugger.IsAttached)
            {
                _break = false;
                Debugger.Break();
            }
        }


        /// <summary>
        /// A pinch is assumed when the larger of the two scale deltas differs from 1 by more than
        /// 1e-6, and it zooms around the manipulation origin; otherwise translation adds to the
        /// running total. Example: deltas of 4, 4 and 3 units give totals 4, 8 and 11, so only the
        /// third delta moves the pan.
        /// </summary>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs args)
        {
            ManipulationDelta delta = args.DeltaManipulation;
            double zoomFactor = Math.Max(delta.Scale.X, delta.Scale.Y);

            if (Math.Abs(zoomFactor - 1.0) > 0.000001 && IsUserPanAndZoomEnabled)  // Compare as doubles
            {
                DoZoom(zoomFactor, args.ManipulationOrigin);
            }
            else
            {
                _dragDeltaSum += Math.Abs(delta.Translation.X) + Math.Abs(delta.Translation.Y);
                if (_dragDeltaSum > 10 && IsUserPanAndZoomEnabled)
                {
                    PanX = PanX + delta.Translation.X;
                    PanY = PanY + delta.Translation.Y;
                }

            }

            // The event is always marked handled, even when user zoom and pan are disabled.
            args.Handled = true;

            base.OnManipulationDelta(args);
        }

        /// <summary>
        /// With UniformToFill, the child is measured once against the constraint and then again
        /// with no limit along its longer side; the size from the first pass is returned. Example:
        /// a child wider than tall is measured again with width MaxValue and the constraint's
        /// height.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            if (Child != null && UniformToFill == true)
            {
                Child.Measure(constraint);
                System.Windows.Size size = Child.DesiredSize;

                if (size.Width > size.Height)
                {
                    Child.Measure(new System.Windows.Size(Double.MaxValue, constraint.Height));
                }
                else
                {
                    Child.Measure(new System.Windows.Size(constraint.Width, Double.MaxValue));
                }

                return size;
            }
            else
            {
                return base.MeasureOverride(constraint);
            }
        }

        /// <summary>
        /// The child gets at least the viewport's size in each dimension, and any larger desired
        /// size is kept; the viewer reports finalSize, so the overflow is clipped and reached by
        /// panning.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            if (Child != null && UniformToFill == true)
            {
                double width = Math.Max(Child.DesiredSize.Width, finalSize.Width);
                double height = Math.Max(Child.DesiredSize.Height, finalSize.Height);
                Child.Arrange(new Rect(0, 0, width, height));
                return finalSize;
            }
            else
            {
                return base.ArrangeOverride(finalSize);
            }
        }

        /// <summary>
        /// Holds the same element as base.Child.
        /// </summary>
        private UIElement m_child;
        private ScaleTransform scale;
        private TranslateTransform pan;
        private TransformGroup tranformGroup;

        public override UIElement Child
        {
            get
            {
                return base.Child;
            }
            // The transform is removed from the outgoing child so it is not left scaled; null is
            // accepted and simply detaches the old child.
            set
            {
                if (base.Child != null)
                    base.Child.RenderTransform = null;
                base.Child = value;
                m_child = value;
                if (m_child != null)
                    m_child.RenderTransform = tranformGroup;
            }
        }

        /// <summary>
        /// Zooms about the centre of the control.
        /// </summary>
        public void DoZoom(double deltaFactor)
        {
            DoZoom(deltaFactor, new Point(this.ActualWidth / 2, this.ActualHeight / 2));
        }

        /// <summary>
        /// Zoom is multiplicative: at Zoom 2 a factor of 1.1 asks SetZoom for 2.2; a factor of
        /// exactly 1 does nothing.
        /// </summary>
        public void DoZoom(double deltaFactor, Point centerPoint)
        {
            if (deltaFactor != 1.0)
                SetZoom(this.Zoom * deltaFactor, centerPoint);
        }

        public void SetZoom(double zoomValue)
        {
            SetZoom(zoomValue, new Point(this.ActualWidth / 2, this.ActualHeight / 2));
        }

        /// <summary>
        /// Re-entry guard, so a nested SetZoom triggered by the property change callbacks returns
        /// at once.
        /// </summary>
        bool inSetZoom = false;
        public void SetZoom(double zoomValue, Point centerPoint)
        {
            // 
            // Check if the point we want to zoom on is contained within the 
            // rectangle of this control. If the point is not within the bounds 
            // of the control, then we can just return (or we will get NaN and Infinity), 
            // because subsequent calculations will have Divide-by-Zeros
            //
            Rect controlBounds = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            if (!controlBounds.Contains(centerPoint))
                return;

            if (inSetZoom == true)
                return;

            inSetZoom = true;

            double prev_zoom = Zoom;

            // Pan coercion stays off during the Zoom write, so OnZoomChanged does not clamp the
            // pan before the focal-point adjustment; the PanX/PanY writes below are still coerced.
            coercePan = false;
            Zoom = zoomValue;
            coercePan = true;

            // Coercion may leave Zoom where it was (for example at MaximumZoom), and then the pan
            // is left alone. Example: centre (100,50), pan (-20,0), zoom 1 to 2: pointOnContent
            // (120,50), scaled (240,100), delta (-120,-50), new pan (-140,-50); 120*2-140 = 100,
            // so the point stays under the cursor unless the pan is clamped.
            if (Zoom != prev_zoom)
            {
                Vector controlCenter = (Vector)centerPoint;
                Vector negativePan = new Vector(-pan.X, -pan.Y);
                Vector pointOnContent = controlCenter + negativePan;
                // zoom factor: new zoom / old zoom
                Vector scaledPoint = pointOnContent * (Zoom / prev_zoom);
                Vector delta = pointOnContent - scaledPoint;
                PanX = PanX + delta.X;
                PanY = PanY + delta.Y;
            }

            inSetZoom = false;
        }

        /// <summary>
        /// Setting Zoom to 1 lets OnZoomChanged clamp the pan again; with UniformToFill an
        /// oversized child is then centred, e.g. child width 800 in a viewer width 600 gives dx 200
        /// and PanX -100.
        /// </summary>
        public void Reset()
        {
            Zoom = 1.0;

            FrameworkElement child = Child as FrameworkElement;
            if (child != null && UniformToFill)
            {
                double dx = Math.Max(child.ActualWidth, ActualWidth) - ActualWidth;
                double dy = Math.Max(child.ActualHeight, ActualHeight) - ActualHeight;
                PanX = -dx / 2;
                PanY = -dy / 2;
            }
            else
            {
                PanX = 0;
                PanY = 0;
            }
        }

        /// <summary>
        /// A wheel notch up multiplies the zoom by this factor and a notch down divides by it; the
        /// click factor works the same way for left (in) and right (out) clicks.
        /// </summary>
        public double MouseWheelDeltaFactor { get; set; }
        public double MouseClickDeltaFactor { get; set; }


        /// <summary>
        /// The preview wheel event is always marked handled, even when user zoom is off, and a
        /// Delta of 0 leaves the zoom unchanged.
        /// </summary>
        protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            if (IsUserPanAndZoomEnabled)
            {
                if (e.Delta > 0)
                {
                    DoZoom(MouseWheelDeltaFactor, e.GetPosition(this));
                }
                else if (e.Delta < 0)
                {
                    DoZoom(1.0 / MouseWheelDeltaFactor, e.GetPosition(this));
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Any button records the press point and time, which both button-up handlers use to tell a
        /// click from a drag.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            mouseDownPoint = e.GetPosition(this);
            mouseDownTime = DateTime.Now;
        }

        /// <summary>
        /// Sets the starting point that mouse-move deltas are measured from, and starts drag
        /// tracking.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            prevDragPoint = e.GetPosition(this);
            isMouseDown = true;
        }

        /// <summary>
        /// Releasing the left button, or leaving the control, ends drag tracking.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            isMouseDown = false;
        }

        /// <summary>
        /// A left click means release within 350 ms of the press and less than 2 units of movement;
        /// it raises LeftClick, then zooms in at that point unless a handler marked the event
        /// handled.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if ((DateTime.Now - mouseDownTime).TotalMilliseconds < 350)
            {

                Point mouseUpPoint = e.GetPosition(this);
                Vector delta = mouseUpPoint - mouseDownPoint;

                if (delta.Length < 2.0)
                {
                    RaiseLeftClickEvent(mouseUpPoint);

                    if (!lastClickHandled && IsUserPanAndZoomEnabled)
                    {
                        DoZoom(MouseClickDeltaFactor, mouseUpPoint);
                    }
                }
            }
        }

        /// <summary>
        /// The same click test as for the left button, but this zooms out by dividing by
        /// MouseClickDeltaFactor.
        /// </summary>
        protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);

            if ((DateTime.Now - mouseDownTime).TotalMilliseconds < 350)
            {
                Point mouseUpPoint = e.GetPosition(this);
                Vector delta = mouseUpPoint - mouseDownPoint;

                if (delta.Length < 2.0)
                {
                    RaiseRightClickEvent(mouseUpPoint);

                    if (!lastClickHandled && IsUserPanAndZoomEnabled)
                    {
                        DoZoom(1.0 / MouseClickDeltaFactor, mouseUpPoint);
                    }
                }
            }
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            isMouseDown = false;
        }

        /// <summary>
        /// The delta is taken from the previous move event, and prevDragPoint is updated even while
        /// user pan is disabled, so turning it back on causes no jump.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (isMouseDown)
            {
                Point mousePos = e.GetPosition(this);
                Vector delta = mousePos - prevDragPoint;
                prevDragPoint = mousePos;

                if (IsUserPanAndZoomEnabled)
                {
                    OnDragDelta(delta.X, delta.Y);
                }
            }
        }

        /// <summary>
        /// Overridable drag behaviour; the pan writes here go through the normal pan coercion.
        /// </summary>
        protected virtual void OnDragDelta(double deltaX, double deltaY)
        {
            PanX += deltaX;
            PanY += deltaY;
        }

        Point mouseDownPoint;
        Point prevDragPoint;

        bool isMouseDown;

        DateTime mouseDownTime;

        /// <summary>
        /// The allowed range is [-(max(childWidth, width) * Zoom - width), 0]; with no child the
        /// pan is 0. Example: width 600, child width 400, Zoom 2 gives a range of [-600, 0]; at
        /// Zoom 1 with a smaller child the only value left is 0.
        /// </summary>
        private double CoercePanX(double panX)
        {
            FrameworkElement child = Child as FrameworkElement;
            if (child == null)
                return 0;
            return Math.Min(Math.Max(-(Math.Max(child.ActualWidth, ActualWidth) * Zoom - ActualWidth), panX), 0);
        }

        /// <summary>
        /// The same clamp as CoercePanX, applied to heights.
        /// </summary>
        private double CoercePanY(double panY)
        {
            FrameworkElement child = Child as FrameworkElement;
            if (child == null)
                return 0;
            return Math.Min(Math.Max(-(Math.Max(child.ActualHeight, ActualHeight) * Zoom - ActualHeight), panY), 0);
        }

        /// <summary>
        /// Every zoom, from code or from input, ends up between 1 and MaximumZoom.
        /// </summary>
        private double CoerceZoom(double zoom)
        {
            zoom = Math.Max(1, zoom);
            return Math.Min(zoom, MaximumZoom);
        }

        /// <summary>
        /// After loading, the pan scales with the control's size, e.g. a width going from 400 to
        /// 800 turns PanX -100 into -200, which is then coerced; a previous size of 0 is skipped so
        /// there is no division by zero.
        /// </summary>
        private void this_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsLoaded)
            {
                if (e.WidthChanged)
                {
                    if (e.PreviousSize.Width > 0)
                    {
                        PanX = PanX * (e.NewSize.Width / e.PreviousSize.Width);
                    }
                }

                if (e.HeightChanged)
                {
                    if (e.PreviousSize.Height > 0)
                    {
                        PanY = PanY * (e.NewSize.Height / e.PreviousSize.Height);
                    }
                }
            }
        }

        // no handler - used to debug manipulation events
        bool _break = false;
        /// <summary>
        /// Movement total for the current touch gesture; panning starts once it exceeds 10.
        /// </summary>
        double _dragDeltaSum = 0.0;

        /// <summary>
        /// Set to false only while SetZoom writes Zoom.
        /// </summary>
        bool coercePan = true;

        /// <summary>
        /// Handled flag of the last LeftClick or RightClick, read right after the event is raised.
        /// </summary>
        bool lastClickHandled = false;
    }
}
