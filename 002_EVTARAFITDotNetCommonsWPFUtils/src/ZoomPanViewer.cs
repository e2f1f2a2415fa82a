using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    //https://www.it-swarm.dev/de/c%23/wpf-zoom-control-wie-maeusezeiger-als-mittelpunkt-einstellen/938865863/
    //https://stackoverflow.com/questions/7391825/zoom-and-pan-in-wpf-image-which-has-scaletransform-applied-to-it
    public class ClickEventArgs : InputEventArgs
    {
        /// <summary>
        /// There is no input device or timestamp; the base requires both and receives null and 0.
        /// </summary>
        public ClickEventArgs() : base(null, 0) { }
        public Point Location { get; set; }
    }
    /// <summary>
    /// Control which displays zoomed and panned content.
    /// </summary>
    [ContentProperty("Child")]
    public class ZoomPanViewer : Border
    {
        #region Declarations

        private  UIElement m_child = null;
        private ScaleTransform scale;

        private TranslateTransform pan;
        private TransformGroup tranformGroup;

        private Point mouseDownPoint;
        private Point prevDragPoint;
        private bool isMouseDown;
        private DateTime mouseDownTime;
        private bool inSetZoom;
        private bool lastClickHandled;

        #endregion

        #region Dependency Properties

        #region Zoom

        /// <summary>
        /// Zoom Dependency Property.  Amount of zoom.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnZoomChanged), new CoerceValueCallback(CoerceZoomValue)));

        /// <summary>
        /// Amount of zoom.
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Called when the value of the Zoom dependency property changes.
        /// </summary>
        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnZoomChanged(e);
        }

        /// <summary>
        /// Called when the value of the Zoom dependency property changes.
        /// </summary>
        protected virtual void OnZoomChanged(DependencyPropertyChangedEventArgs e)
        {
            //set the zoom level of our scale transform
            scale.ScaleX = scale.ScaleY = this.Zoom;

            double oldZoom = (double)e.OldValue;
            double newZoom = (double)e.NewValue;

            //raise the public event
            this.RaiseZoomChangedEvent(oldZoom, newZoom);

            //when the zoom changes, set the pan to keep it on screen
            if (coercePan)
            {
                // Re-setting the current value re-runs coercion, which the property system does
                // not do on its own when Zoom changes; this pulls the pan back inside the new,
                // smaller range after zooming out.
                this.PanX = this.CoercePanX(this.PanX);
                this.PanY = this.CoercePanY(this.PanY);
            }
        }

        /// <summary>
        /// Coerces the Zoom value.
        /// </summary>
        private static object CoerceZoomValue(DependencyObject d, object value)
        {
            // Coercion depends on MaximumZoom, which is why OnMaximumZoomChanged coerces Zoom
            // again.
            return ((ZoomPanViewer)d).CoerceZoom((double)value);
        }

        public static void AddZoomChangedHandler(DependencyObject d, RoutedPropertyChangedEventHandler<double> handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.AddHandler(ZoomPanViewer.ZoomChangedEvent, handler);
            }
        }

        public static void RemoveZoomChangedHandler(DependencyObject d, RoutedPropertyChangedEventHandler<double> handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.RemoveHandler(ZoomPanViewer.ZoomChangedEvent, handler);
            }
        }

        /// <summary>
        /// Raised after the zoom has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> ZoomChanged
        {
            add { this.AddHandler(ZoomPanViewer.ZoomChangedEvent, value); }
            remove { this.RemoveHandler(ZoomPanViewer.ZoomChangedEvent, value); }
        }

        /// <summary>
        /// Zoom Changed Event.
        /// </summary>
        public static readonly RoutedEvent ZoomChangedEvent = EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(ZoomPanViewer));

        /// <summary>
        /// Raises the ZoomChanged event.
        /// </summary>
        private void RaiseZoomChangedEvent(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            args.RoutedEvent = ZoomPanViewer.ZoomChangedEvent;
            this.RaiseEvent(args);
        }
        #endregion

        #region MaximumZoom

        /// <summary>
        /// MaximumZoom Dependency Property.  Maximum amount of zoom.
        /// </summary>
        public static readonly DependencyProperty MaximumZoomProperty = DependencyProperty.Register(
            "MaximumZoom",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(double.MaxValue, new PropertyChangedCallback(OnMaximumZoomChanged), new CoerceValueCallback(CoerceMaximumZoomValue)));

        /// <summary>
        /// Maximum amount of zoom.
        /// </summary>
        public double MaximumZoom
        {
            get { return (double)GetValue(MaximumZoomProperty); }
            set { SetValue(MaximumZoomProperty, value); }
        }

        /// <summary>
        /// Called when the value of the MaximumZoom dependency property changes.
        /// </summary>
        private static void OnMaximumZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnMaximumZoomChanged(e);
        }

        /// <summary>
        /// Called when the value of the MaximumZoom dependency property changes.
        /// </summary>
        protected virtual void OnMaximumZoomChanged(DependencyPropertyChangedEventArgs e)
        {
            //update zoom based on new MaximumZoom value
            this.Zoom = CoerceZoom(this.Zoom);
        }

        /// <summary>
        /// Coerces the MaximumZoom value.
        /// </summary>
        private static object CoerceMaximumZoomValue(DependencyObject d, object value)
        {
            // The maximum is never below 1.0, so it can never fall under CoerceZoom's lower limit
            // of 1.0.
            return Math.Max(1.0, (double)value);
        }
        #endregion

        #region PanX

        /// <summary>
        /// PanX Dependency Property.  X coordinate of pan.
        /// </summary>
        public static readonly DependencyProperty PanXProperty = DependencyProperty.Register(
            "PanX",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnPanXChanged), new CoerceValueCallback(CoercePanXValue)));

        /// <summary>
        /// X coordinate of pan.
        /// </summary>
        public double PanX
        {
            get { return (double)GetValue(PanXProperty); }
            set { SetValue(PanXProperty, value); }
        }

        /// <summary>
        /// Called when the value of the PanX dependency property changes.
        /// </summary>
        private static void OnPanXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnPanXChanged(e);
        }

        /// <summary>
        /// Called when the value of the PanX dependency property changes.
        /// </summary>
        protected virtual void OnPanXChanged(DependencyPropertyChangedEventArgs e)
        {
            //set the pan x value of our translation transform
            pan.X = this.PanX;
        }

        /// <summary>
        /// Coerces the PanX value.
        /// </summary>
        private static object CoercePanXValue(DependencyObject d, object value)
        {
            return ((ZoomPanViewer)d).CoercePanX((double)value);
        }
        #endregion

        #region PanY

        /// <summary>
        /// PanY Dependency Property.  Y coordinate of pan.
        /// </summary>
        public static readonly DependencyProperty PanYProperty = DependencyProperty.Register(
            "PanY",
            typeof(double),
            typeof(ZoomPanViewer),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnPanYChanged), new CoerceValueCallback(CoercePanYValue)));

        /// <summary>
        /// Y coordinate of pan.
        /// </summary>
        public double PanY
        {
            get { return (double)GetValue(PanYProperty); }
            set { SetValue(PanYProperty, value); }
        }

        /// <summary>
        /// Called when the value of the PanY dependency property changes.
        /// </summary>
        private static void OnPanYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanViewer)d).OnPanYChanged(e);
        }

        /// <summary>
        /// Called when the value of the PanY dependency property changes.
        /// </summary>
        protected virtual void OnPanYChanged(DependencyPropertyChangedEventArgs e)
        {
            //set the pan y value of our translation transform
            pan.Y = this.PanY;
        }

        /// <summary>
        /// Coerces the PanY value.
        /// </summary>
        private static object CoercePanYValue(DependencyObject d, object value)
        {
            return ((ZoomPanViewer)d).CoercePanY((double)value);
        }
        #endregion

        #region LeftClick Routed Event

        public static void AddLeftClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.AddHandler(ZoomPanViewer.LeftClickEvent, handler);
            }
        }

        public static void RemoveLeftClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.RemoveHandler(ZoomPanViewer.LeftClickEvent, handler);
            }
        }

        /// <summary>
        /// When the user clicks the left mouse button.
        /// </summary>
        public event InputEventHandler LeftClick
        {
            add { this.AddHandler(ZoomPanViewer.LeftClickEvent, value); }
            remove { this.RemoveHandler(ZoomPanViewer.LeftClickEvent, value); }
        }

        /// <summary>
        /// Routed Event for LeftClick event.
        /// </summary>
        public static readonly RoutedEvent LeftClickEvent = EventManager.RegisterRoutedEvent("LeftClick", RoutingStrategy.Bubble, typeof(InputEventHandler), typeof(ZoomPanViewer));

        private void RaiseLeftClickEvent(Point location)
        {
            // Location is in this control's coordinates, from GetPosition(this) at mouse up.
            ClickEventArgs args = new ClickEventArgs();
            args.RoutedEvent = ZoomPanViewer.LeftClickEvent;
            args.Source = this;
            args.Location = location;

            this.RaiseEvent(args);
            this.lastClickHandled = args.Handled;
        }
        #endregion

        #region RightClick Routed Event

        public static void AddRightClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.AddHandler(ZoomPanViewer.RightClickEvent, handler);
            }
        }

        public static void RemoveRightClickHandler(DependencyObject d, InputEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.RemoveHandler(ZoomPanViewer.RightClickEvent, handler);
            }
        }

        /// <summary>
        /// When the user clicks the right mouse button.
        /// </summary>
        public event InputEventHandler RightClick
        {
            add { this.AddHandler(ZoomPanViewer.RightClickEvent, value); }
            remove { this.RemoveHandler(ZoomPanViewer.RightClickEvent, value); }
        }

        /// <summary>
        /// Routed Event for RightClick event.
        /// </summary>
        public static readonly RoutedEvent RightClickEvent = EventManager.RegisterRoutedEvent("RightClick", RoutingStrategy.Bubble, typeof(InputEventHandler), typeof(ZoomPanViewer));

        private void RaiseRightClickEvent(Point location)
        {
            ClickEventArgs args = new ClickEventArgs();
            args.RoutedEvent = ZoomPanViewer.RightClickEvent;
            args.Source = this;
            args.Location = location;

            this.RaiseEvent(args);
            this.lastClickHandled = args.Handled;
        }
        #endregion

        #endregion

        #region Private Fields

        private bool coercePan = true;

        #endregion

        #region Constructors

        public ZoomPanViewer()
        {
            this.scale = new ScaleTransform();
            this.pan = new TranslateTransform();

            this.tranformGroup = new TransformGroup();
            // The order matters: scaling first and translating second keeps pan values in viewport
            // pixels, which SetZoom and the Coerce methods assume.
            this.tranformGroup.Children.Add(this.scale);
            this.tranformGroup.Children.Add(this.pan);
            
            // Clipping hides the parts of the zoomed content that extend past the viewport.
            this.ClipToBounds = true; // May want to make this an option if you want to do more than simple content display...
            // A fully transparent brush, unlike a null background, makes empty areas hit-testable
            // so clicks and drags outside the child still arrive.
            this.Background = new SolidColorBrush(Color.FromArgb(0,255,255,255)); //defaults to transparent, so you can still mouse click the background
            this.MouseWheelDeltaFactor = 1.1; // 10% zoom in or out with each mouse wheel turn.
            // One click zooms in by 20%, and a right click divides by the same value.
            this.MouseClickDeltaFactor = 1.2;
            this.SizeChanged += new SizeChangedEventHandler(this_SizeChanged);
        }

        #endregion

        #region Child

        /// <summary>
        /// Single child of a decorator.
        /// </summary>
        /// <value></value>
        /// <returns>The child of the <see cref="T:System.Windows.Controls.Decorator"/>.</returns>
        public override UIElement Child
        {
            get
            {
                return base.Child;
            }
            set          
            {
                if ((base.Child != null))
                {
                    // The old child's transform is cleared so it is not left zoomed when detached;
                    // the shared group is then moved to the new child.
                    base.Child.RenderTransform = null;

                }

                //call base
                base.Child = value;
                m_child = value;

                //set our render transform to be the zoom and pan transform group
                if (m_child != null)
                {
                    // The shared TransformGroup is bound only to the current child; Zoom and Pan
                    // changes update it in place.
                    m_child.RenderTransform = this.tranformGroup;
                }

            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Zooms in or out based on the specified ratio, with the center point of the zooming being the center
        /// of this viewer's viewport.
        /// </summary>
        /// <param name="deltaFactor">A ratio in which to expand or shrink the zoom.
        /// For example, 1.1 will zoom in 10%, and 0.9 will zoom out 10%.</param>
        public void DoZoom(double deltaFactor)
        {
            DoZoom(deltaFactor, new Point(this.ActualWidth / 2.0, this.ActualHeight / 2.0));
        }

        /// <summary>
        /// Zooms in or out based on the specified ratio, with the center point of the zooming being the specified coordinates
        /// on the viewport.
        /// </summary>
        /// <param name="deltaFactor">A ratio in which to expand or shrink the zoom.
        /// For example, 1.1 will zoom in 10%, and 0.9 will zoom out 10%.</param>
        /// <param name="centerPoint">A point on the viewport that specifies where the center of the zoom should be.
        /// For example, if you pass "0,0" for the center point, the zoom will center on the viewport's top left corner.</param>
        public void DoZoom(double deltaFactor, Point centerPoint)
        {
            this.SetZoom(this.Zoom * deltaFactor, centerPoint);
        }

        /// <summary>
        /// Set the absolute zoom value (can't exceed maximum), with the center point of the zooming being the
        /// center of this viewer's viewport.
        /// </summary>
        public void SetZoom(double zoomValue)
        {
            this.SetZoom(zoomValue, new Point(this.ActualWidth / 2.0, this.ActualHeight / 2.0));
        }
        /// <summary>
        /// Set the absolute zoom value (can't exceed maximum), with the center point of the zooming being the specified
        /// coordinates on the viewport.
        /// </summary>
        /// <param name="zoomValue">The absolute amount of zoom.  For example, zoomValue = 1 means no zoom,
        /// zoomValue = 2 means zoom in the content twice as big.</param>
        /// <param name="centerPoint">A point on the viewport that specifies where the center of the zoom should be.
        /// For example, if you pass "0,0" for the center point, the zoom will center on the viewport's top left corner.</param>
        public void SetZoom(double zoomValue, Point centerPoint)
        {
            //don't zoom if mouse is out of bounds
            if (!new Rect(0, 0, this.ActualWidth, this.ActualHeight).Contains(centerPoint))
            {
                // Zoom requests centred outside the viewport are ignored, which also covers a
                // zero-size viewport where the default centre point is (0,0) on an empty rect.
                return;
            }
            //don't allow reentrance, do not use dispatcher operations to stop it, because dispatcher operations will be cancelled when the mouse moves.
            if (inSetZoom)
            {
                return;
            }

            // The flag is cleared only on the normal path; an exception thrown while setting Zoom
            // or Pan leaves it true and blocks every later SetZoom.
            inSetZoom = true;

            double oldZoom = this.Zoom;
            // Pan coercion in OnZoomChanged is suspended here because the pan is corrected below
            // from the old pan value; clamping it first would change pan.X/pan.Y before the
            // adjustment is computed and shift the zoom centre.
            coercePan = false;
            this.Zoom = zoomValue;
            // Restored before PanX/PanY are set so later zoom changes from other callers clamp the
            // pan again.
            coercePan = true;

            // Zoom is read back after coercion, so a request clamped to the current value (at 1.0
            // or MaximumZoom) leaves the pan untouched and avoids dividing by an unchanged ratio.
            if (this.Zoom != oldZoom)
            {
                // this function adjusts the pan so that the zoom occurs from the mouse position, rather than 
                // always from the top left corner of the viewport.  The mouse position in content coordinates
                // does not change.
                // 1) capture the mouse position in viewport coordinates (the "center" point).
                // 2) get the mouse position in content coordinates before performing the zoom (using the current pan and the old zoom).
                // 3) get the mouse position in content coordinates after the zoom operation.
                // 4) adjust the pan to compensate for the difference in mouse position due to the zoom.

                Vector center = (Vector)centerPoint;
                // Pan is the translation applied after scaling, so the content point under the
                // cursor is (cursor - pan) measured in zoomed pixels; negating the pan converts
                // viewport coordinates to that space.
                Vector panDelta = new Vector(-this.pan.X, -this.pan.Y);
                Vector posBeforeZoom = center + panDelta;
                // Scaling the content by new/old zoom moves that point by the same ratio. Example:
                // cursor 100, pan 0, zoom 1 to 2 gives 100 before and 200 after, so the adjustment
                // is -100 and the point stays under the cursor.
                Vector posAfterZoom = posBeforeZoom * (this.Zoom / oldZoom);
                Vector adjustment = posBeforeZoom - posAfterZoom;

                // These assignments go through CoercePanX/CoercePanY, so the adjustment is clamped
                // to keep the content covering the viewport even if the exact shift would expose
                // an edge.
                this.PanX += adjustment.X;
                this.PanY += adjustment.Y;
            }

            inSetZoom = false;
        }

        /// <summary>
        /// Resets the zoom and pan to the "reset" amounts.
        /// </summary>
        public void Reset()
        {
            // Each assignment is still coerced, and setting Zoom first lets the pan coercion use
            // zoom 1.0, where only 0 is allowed.
            this.Zoom = 1.0;
            this.PanX = 0.0;
            this.PanY = 0.0;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The factor in which to zoom in when the mouse wheel is turned.  Equal zoom in and out will occur when
        /// the value of this property is reciprocal (e.g. 1.1 and 0.9).
        /// </summary>
        public double MouseWheelDeltaFactor { get; set; }

        public double MouseClickDeltaFactor { get; set; }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Called before the MouseWheel events.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            if (e.Delta > 0)
            {
                this.DoZoom(this.MouseWheelDeltaFactor, e.GetPosition(this));
            }
            else if (e.Delta < 0)
            {
                // Dividing by the same factor makes one wheel notch down exactly undo one notch
                // up, e.g. 1.1 then 1/1.1 returns to the start.
                this.DoZoom(1.0 / this.MouseWheelDeltaFactor, e.GetPosition(this));
            }

            // The wheel is marked handled in the preview pass even when Delta is 0, so the child
            // and any enclosing scroller never receive it.
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);



            //when the mouse goes down, capture the mouse position and the time.
            //this is used to determine how far the mouse moved and how much time it
            //was down for, so we can determine single left and single right clicks.
            this.mouseDownPoint = e.GetPosition(this);
            // OnMouseDown runs for any button, so this timestamp and point serve both the left and
            // right click tests.
            this.mouseDownTime = DateTime.Now;

        }

        /// <summary>
        /// Called when the left mouse button is pressed.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {

           
            base.OnPreviewMouseLeftButtonDown(e);

            
            //capture the mouse to check for drag events, and capture the mouse position
            this.prevDragPoint = e.GetPosition(this);
            // Dragging is tracked with a flag rather than mouse capture, so a drag ends when the
            // pointer leaves the control (see OnMouseLeave).
            this.isMouseDown = true;
        }

        /// <summary>
        /// Called when the left mouse button is released.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {


            base.OnPreviewMouseLeftButtonUp(e);

            //stop capturing mouse movements and clear drag point.
            this.isMouseDown = false;
        }

        /// <summary>
        /// Called when the left mouse button is released.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            //if this was a fast mouse down/up, and the mouse didn't move much, then treat it as a click.
            if ((DateTime.Now - this.mouseDownTime).TotalMilliseconds < 350)
            {
                Point positionUp = e.GetPosition(this);
                Vector travel = positionUp - this.mouseDownPoint;
                if (travel.Length < 2)
                {
                    this.RaiseLeftClickEvent(positionUp);

                    // A LeftClick handler that sets Handled suppresses the default click zoom-in,
                    // because the raised click args' Handled flag is recorded and then inspected.
                    if (!this.lastClickHandled)
                    {
                        this.DoZoom(this.MouseClickDeltaFactor, positionUp);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the right mouse button is released.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);   
             //if this was a fast mouse down/up, and the mouse didn't move much, then treat it as a click.
            if ((DateTime.Now - this.mouseDownTime).TotalMilliseconds < 350)
            {
                Point positionUp = e.GetPosition(this);
                Vector travel = positionUp - this.mouseDownPoint;
                if (travel.Length < 2)
                {
                    this.RaiseRightClickEvent(positionUp);

                    // Handled here likewise lets a RightClick handler cancel the default click
                    // zoom-out, which divides by MouseClickDeltaFactor to undo one left-click
                    // step.
                    if (!this.lastClickHandled)
                    {
                        this.DoZoom(1/this.MouseClickDeltaFactor, positionUp);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the mouse goes outside of our bounds.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            //stop capturing the mouse to keep from continuously panning if during a drag
            //if the mouse leaves the drag area.
            isMouseDown = false;
        }

        /// <summary>
        /// Called when the mouse moves.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            //if we are currently dragging
            if (isMouseDown)
            {
                //calculate how much we moved
                Point curDragPoint = e.GetPosition(this);
                // The delta is measured from the last move, not from the press, so each move adds
                // only the new distance to the pan.
                Vector travel = curDragPoint - this.prevDragPoint;

                //update the pan to reflect the drag distance
                this.prevDragPoint = curDragPoint;
                // The pan moves the same screen distance as the mouse regardless of zoom because
                // the translation is applied after scaling.
                this.OnDragDelta(travel.X, travel.Y);
            }
        }

        /// <summary>
        /// Called when the mouse is dragged during a pan.
        /// </summary>
        protected virtual void OnDragDelta(double deltaX, double deltaY)
        {
            this.PanX += deltaX;
            this.PanY += deltaY;
        }
        #endregion

        #region Pan and Zoom Private Methods

        /// <summary>
        /// Coerces the specified pan X value so that the content stays within the viewport horizontally.
        /// </summary>
        private double CoercePanX(double panX)
        {
            //don't let the pan shift the content to the right of the viewport.
            panX = Math.Min(panX, 0.0);

            //if we're zoomed in, adjust the left of the content so that it is lined up with the viewport.
            double prohibitedSpace = this.ActualWidth * (this.Zoom - 1) + panX;
            // Combined with the Min above, panX always ends in [-ActualWidth*(Zoom-1), 0]; at zoom
            // 1 that range is just 0, so no panning is possible unzoomed.
            if (prohibitedSpace < 0)
            {
                panX -= prohibitedSpace;
            }

            return panX;
        }

        /// <summary>
        /// Coerces the specified pan Y value so that the content stays within the viewport vertically.
        /// </summary>
        private double CoercePanY(double panY)
        {
            panY = Math.Min(panY, 0.0);

            // Same rule as CoercePanX for the vertical axis: panY ends in [-ActualHeight*(Zoom-1),
            // 0].
            double prohibitedSpace = this.ActualHeight * (this.Zoom - 1) + panY;
            if (prohibitedSpace < 0)
            {
                panY -= prohibitedSpace;
            }

            return panY;
        }

        /// <summary>
        /// Coerces the specified zoom amount within allowed boundaries.
        /// </summary>
        private double CoerceZoom(double zoom)
        {
            //lower limit is no zoom, allowed to zoom out to normal, but no further.
            zoom = Math.Max(1.0, zoom);

            //make sure we don't go past the max (if the max has been set)
            return Math.Min(zoom, this.MaximumZoom);
        }

        /// <summary>
        /// Called when this viewer's size changes, so that we can re-calculate the zoom and pan
        /// to handle the change in size.
        /// </summary>
        private void this_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before the control is loaded, sizes come from the initial layout and there is no pan
            // worth preserving.
            if (this.IsLoaded)
            {


                //if the width changed, update pan so that the content stays relatively in the same place.
                //For example, if we're at the far right edge of the content, it should continue to be at
                //the far right edge after expanding to maximum width.
                if (e.WidthChanged)
                {
                    // A zero previous width would divide by zero, so the first layout pass leaves
                    // the pan alone.
                    if (e.PreviousSize.Width > 0)
                    {
                        // Scaling the pan by the size ratio keeps the same relative position.
                        // Example: width 200 to 400 with panX -100 gives -200. The setter also
                        // re-coerces against the new ActualWidth.
                        this.PanX = this.PanX * (e.NewSize.Width / e.PreviousSize.Width);
                    }
                }

                //if hight has changed, do the same as above for the height.
                if (e.HeightChanged)
                {
                    if (e.PreviousSize.Height > 0)
                    {
                        this.PanY = this.PanY * (e.NewSize.Height / e.PreviousSize.Height);
                    }
                }
            }
        }

        #endregion
    }
}
