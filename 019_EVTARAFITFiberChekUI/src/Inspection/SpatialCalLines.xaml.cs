/*
 * Places four lines inside the control: two vertical lines (Left, Right) and two horizontal lines
 * (Top, Bottom). Each position is stored twice, once as a pixel offset clamped to the control's
 * actual size and once as a fraction (the Scaled properties) clamped to 0..1. Changing either form
 * updates the other, and a resize re-derives the pixels from the fractions so the lines keep their
 * relative places. Lines move by dragging, by arrow keys one line thickness at a time, and Tab or
 * Shift+Tab moves keyboard focus around them. Every property change also raises PropertyChanged.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.ComponentModel;

    /// <summary>
    /// Interaction logic for SpatialCalLines.xaml
    /// </summary>
    public partial class SpatialCalLines : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each change callback calls this with its property name, so INotifyPropertyChanged
        /// listeners see the same changes as dependency-property bindings.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		public SpatialCalLines()
		{
			this.InitializeComponent();
            // Handling every SizeChanged, including the first layout pass, keeps the pixel offsets
            // in step with the stored fractions.
            this.SizeChanged += (o, e) =>
                {
                    actualSizeChanged(o, e);
                };
		}

        /// <summary>
        /// Rebuilds the pixel offsets from the fractions: with LeftScaled 0.25, a width of 400
        /// gives Left 100, and growing to 800 moves it to 200. Width and height are handled
        /// separately, and each is skipped when NaN, not positive or not below double.MaxValue,
        /// which leaves the fractions untouched.
        /// </summary>
        private void actualSizeChanged(object sender, EventArgs e)
        {
            if (!double.IsNaN(this.ActualWidth) && this.ActualWidth > 0.0 && this.ActualWidth < double.MaxValue)
            {
                /* UPDATE RATIO */
                this.Left = this.LeftScaled * this.ActualWidth;
                this.Right = this.RightScaled * this.ActualWidth;
            }

            if (!double.IsNaN(this.ActualHeight) && this.ActualHeight > 0.0 && this.ActualHeight < double.MaxValue)
            {
                /* UPDATE RATIO */
                this.Top = this.TopScaled * this.ActualHeight;
                this.Bottom = this.BottomScaled * this.ActualHeight;
            }
        }
        
        private double zoom;
        /// <summary>
        /// The value is copied to all four lines, but only when it actually changes.
        /// </summary>
        public double ParentZoom
        {
            get { return this.zoom; }
            set
            {
                if (this.zoom != value)
                {
                    this.zoom = value;

                    this.leftVLine.ParentZoom = this.zoom;
                    this.rightVLine.ParentZoom = this.zoom;
                    this.topHLine.ParentZoom = this.zoom;
                    this.bottomHLine.ParentZoom = this.zoom;
                }
            }
        }
        
        /// <summary>
        /// Moves the focused vertical line left by its ActualLineThickness; for example, Left 100
        /// with thickness 2 becomes 98, and coercion stops it at 0. With no line focused, leftVLine
        /// is focused first. If focus does not land there, nothing happens; otherwise the method
        /// runs again at Background priority, by which time focusedCalLine is expected to be set. A
        /// focused horizontal line is left unchanged.
        /// </summary>
        public void NudgeLeft()
        {
            if (this.focusedCalLine == null)
            {
                Keyboard.Focus(this.leftVLine);
                if (!this.leftVLine.IsKeyboardFocusWithin) return;
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            this.NudgeLeft();
                        }),
                    System.Windows.Threading.DispatcherPriority.Background);
                return;
            }


            if (this.focusedCalLine == this.leftVLine)
            {
                this.Left -= this.leftVLine.ActualLineThickness;
            }
            else if (this.focusedCalLine == this.rightVLine)
            {
                this.Right -= this.rightVLine.ActualLineThickness;
            }
        }
        /// <summary>
        /// Mirror of NudgeLeft that adds the thickness instead, capped at ActualWidth. It also
        /// falls back to leftVLine when no line is focused.
        /// </summary>
        public void NudgeRight()
        {
            if (this.focusedCalLine == null)
            {
                Keyboard.Focus(this.leftVLine);
                if (!this.leftVLine.IsKeyboardFocusWithin) return;
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.NudgeRight();
                    }),
                    System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            if (this.focusedCalLine == this.leftVLine)
            {
                this.Left += this.leftVLine.ActualLineThickness;
            }
            else if (this.focusedCalLine == this.rightVLine)
            {
                this.Right += this.rightVLine.ActualLineThickness;
            }
        }
        /// <summary>
        /// Vertical counterpart of NudgeLeft: it defaults to topHLine and lowers Top or Bottom by
        /// the focused line's thickness, with a floor of 0. Vertical lines are ignored.
        /// </summary>
        public void NudgeUp()
        {
            if (this.focusedCalLine == null)
            {
                Keyboard.Focus(this.topHLine);
                if (!this.topHLine.IsKeyboardFocusWithin) return;
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.NudgeUp();
                    }),
                    System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            if (this.focusedCalLine == this.topHLine)
            {
                this.Top -= this.topHLine.ActualLineThickness;
            }
            else if (this.focusedCalLine == this.bottomHLine)
            {
                this.Bottom -= this.bottomHLine.ActualLineThickness;
            }
        }
        /// <summary>
        /// Same as NudgeUp but adds the thickness, capped at ActualHeight.
        /// </summary>
        public void NudgeDown()
        {
            if (this.focusedCalLine == null)
            {
                Keyboard.Focus(this.topHLine);
                if (!this.topHLine.IsKeyboardFocusWithin) return;
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.NudgeDown();
                    }),
                    System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            if (this.focusedCalLine == this.topHLine)
            {
                this.Top += this.topHLine.ActualLineThickness;
            }
            else if (this.focusedCalLine == this.bottomHLine)
            {
                this.Bottom += this.bottomHLine.ActualLineThickness;
            }
        }

		/// <summary>
		/// Pixel offset of the left vertical line. ActualWidth is 0 before the first layout, so any
		/// value set before then is coerced to 0.
		/// </summary>
		public double Left
		{
			get { return (double)this.GetValue(LeftProperty); }
			set { this.SetValue(LeftProperty, value); }
		}
		public static readonly DependencyProperty LeftProperty = DependencyProperty.Register(
			"Left", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnLeftChanged, CoerceLeftValue));

		private static void OnLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SpatialCalLines)d).OnLeftChanged(e);
		}
		/// <summary>
		/// Keeps LeftScaled in step: Left 100 in a width of 400 gives 0.25. This is skipped before
		/// loading or when the width is zero or NaN, which avoids dividing by zero and keeps the
		/// old fraction. Setting LeftScaled runs OnLeftScaledChanged, which writes back an equal
		/// Left, and WPF raises no change for an equal value, so the round trip stops.
		/// </summary>
		protected virtual void OnLeftChanged(DependencyPropertyChangedEventArgs e)
		{
            /* NOTIFY */
            this.NotifyPropertyChanged("Left");
            /* UPDATE RATIO */
            if (this.IsLoaded && !double.IsNaN(this.ActualWidth) && this.ActualWidth != 0)
            {
                this.LeftScaled = this.Left / this.ActualWidth;
            }
		}
		/// <summary>
		/// Clamps to the current width: -5 becomes 0, and 500 with ActualWidth 400 becomes 400.
		/// </summary>
		private static object CoerceLeftValue(DependencyObject d, object value)
		{
			SpatialCalLines ab = (SpatialCalLines)d;
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, ab.ActualWidth);
			return c;
		}

		/// <summary>
		/// Right follows the same pattern as Left: the same 0..ActualWidth coercion and the same
		/// syncing to its fraction.
		/// </summary>
		public double Right
		{
			get { return (double)this.GetValue(RightProperty); }
			set { this.SetValue(RightProperty, value); }
		}
		public static readonly DependencyProperty RightProperty = DependencyProperty.Register(
			"Right", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnRightChanged, CoerceRightValue));

		private static void OnRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SpatialCalLines)d).OnRightChanged(e);
		}
		protected virtual void OnRightChanged(DependencyPropertyChangedEventArgs e)
		{
            /* NOTIFY */
            this.NotifyPropertyChanged("Right");
            /* UPDATE RATIO */
            if (this.IsLoaded && !double.IsNaN(this.ActualWidth) && this.ActualWidth != 0)
            {
                this.RightScaled = this.Right / this.ActualWidth;
            }
		}
		private static object CoerceRightValue(DependencyObject d, object value)
		{
			SpatialCalLines ab = (SpatialCalLines)d;
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, ab.ActualWidth);
			return c;
		}

		/// <summary>
		/// Top and Bottom follow the Left pattern vertically, using ActualHeight for the clamp and
		/// for the fraction.
		/// </summary>
		public double Top
		{
			get { return (double)this.GetValue(TopProperty); }
			set { this.SetValue(TopProperty, value); }
		}
		public static readonly DependencyProperty TopProperty = DependencyProperty.Register(
			"Top", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnTopChanged, CoerceTopValue));

		private static void OnTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SpatialCalLines)d).OnTopChanged(e);
		}
		protected virtual void OnTopChanged(DependencyPropertyChangedEventArgs e)
		{
            /* NOTIFY */
            this.NotifyPropertyChanged("Top");
            /* UPDATE RATIO */
            if (this.IsLoaded && !double.IsNaN(this.ActualHeight) && this.ActualHeight != 0)
            {
                this.TopScaled = this.Top / this.ActualHeight;
            }
		}
		private static object CoerceTopValue(DependencyObject d, object value)
		{
			SpatialCalLines ab = (SpatialCalLines)d;
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, ab.ActualHeight);
			return c;
		}

		public double Bottom
		{
			get { return (double)this.GetValue(BottomProperty); }
			set { this.SetValue(BottomProperty, value); }
		}
		public static readonly DependencyProperty BottomProperty = DependencyProperty.Register(
			"Bottom", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnBottomChanged, CoerceBottomValue));

		private static void OnBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SpatialCalLines)d).OnBottomChanged(e);
		}
		protected virtual void OnBottomChanged(DependencyPropertyChangedEventArgs e)
		{
            /* NOTIFY */
            this.NotifyPropertyChanged("Bottom");
            /* UPDATE RATIO */
            if (this.IsLoaded && !double.IsNaN(this.ActualHeight) && this.ActualHeight != 0)
            {
                this.BottomScaled = this.Bottom / this.ActualHeight;
            }
		}
		private static object CoerceBottomValue(DependencyObject d, object value)
		{
			SpatialCalLines ab = (SpatialCalLines)d;
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, ab.ActualHeight);
			return c;
		}


		/// <summary>
		/// Fraction of the width for the left line. This is the value that survives resizes and
		/// from which Left is rebuilt.
		/// </summary>
		public double LeftScaled
		{
			get { return (double)this.GetValue(LeftScaledProperty); }
			set { this.SetValue(LeftScaledProperty, value); }
		}
		public static readonly DependencyProperty LeftScaledProperty = DependencyProperty.Register(
			"LeftScaled", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnLeftScaledChanged, CoerceLeftScaledValue));

        private static void OnLeftScaledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SpatialCalLines)d).OnLeftScaledChanged(e);
        }
        /// <summary>
        /// Only IsLoaded and NaN are checked here, not zero. With a width of 0, Left becomes 0, but
        /// OnLeftChanged then skips the back-conversion, so this fraction is kept. Example: 0.5
        /// with width 400 gives Left 200.
        /// </summary>
        protected virtual void OnLeftScaledChanged(DependencyPropertyChangedEventArgs e)
        {
            /* NOTIFY */
            this.NotifyPropertyChanged("LeftScaled");
            /* UPDATE ACTUAL */
            if (this.IsLoaded && !double.IsNaN(this.ActualWidth))
            {
                /* THIS SHOULD TRIGGER THE VANILLA 'Left' PROPERTY CHANGED EVENT */
                this.Left = this.LeftScaled * this.ActualWidth;
            }
        }
		/// <summary>
		/// Keeps fractions inside the control: 1.2 becomes 1 and -0.1 becomes 0. This clamp applies
		/// to all four Scaled properties.
		/// </summary>
		private static object CoerceLeftScaledValue(DependencyObject d, object value)
		{
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, 1);
			return c;
		}


		/// <summary>
		/// Fraction of the width for the right line, synced with Right the same way LeftScaled is
		/// synced with Left.
		/// </summary>
		public double RightScaled
		{
			get { return (double)this.GetValue(RightScaledProperty); }
			set { this.SetValue(RightScaledProperty, value); }
		}
		public static readonly DependencyProperty RightScaledProperty = DependencyProperty.Register(
			"RightScaled", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnRightScaledChanged, CoerceRightScaledValue));

        private static void OnRightScaledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SpatialCalLines)d).OnRightScaledChanged(e);
        }
        protected virtual void OnRightScaledChanged(DependencyPropertyChangedEventArgs e)
        {
            /* NOTIFY */
            this.NotifyPropertyChanged("RightScaled");
            /* UPDATE ACTUAL */
            if (this.IsLoaded && !double.IsNaN(this.ActualWidth))
            {
                /* THIS SHOULD TRIGGER THE VANILLA 'Right' PROPERTY CHANGED EVENT */
                this.Right = this.RightScaled * this.ActualWidth;
            }
        }
		private static object CoerceRightScaledValue(DependencyObject d, object value)
		{
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, 1);
			return c;
		}


		/// <summary>
		/// Fraction of the height for the top line, paired with Top.
		/// </summary>
		public double TopScaled
		{
			get { return (double)this.GetValue(TopScaledProperty); }
			set { this.SetValue(TopScaledProperty, value); }
		}
		public static readonly DependencyProperty TopScaledProperty = DependencyProperty.Register(
			"TopScaled", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnTopScaledChanged, CoerceTopScaledValue));

        private static void OnTopScaledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SpatialCalLines)d).OnTopScaledChanged(e);
        }
        protected virtual void OnTopScaledChanged(DependencyPropertyChangedEventArgs e)
        {
            /* NOTIFY */
            this.NotifyPropertyChanged("TopScaled");
            /* UPDATE ACTUAL */
            if (this.IsLoaded && !double.IsNaN(this.ActualHeight))
            {
                /* THIS SHOULD TRIGGER THE VANILLA 'Top' PROPERTY CHANGED EVENT */
                this.Top = this.TopScaled * this.ActualHeight;
            }
        }
		private static object CoerceTopScaledValue(DependencyObject d, object value)
		{
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, 1);
			return c;
		}


		/// <summary>
		/// Fraction of the height for the bottom line, paired with Bottom.
		/// </summary>
		public double BottomScaled
		{
			get { return (double)this.GetValue(BottomScaledProperty); }
			set { this.SetValue(BottomScaledProperty, value); }
		}
		public static readonly DependencyProperty BottomScaledProperty = DependencyProperty.Register(
			"BottomScaled", typeof(double), typeof(SpatialCalLines), 
			new FrameworkPropertyMetadata(0.0, OnBottomScaledChanged, CoerceBottomScaledValue));

        private static void OnBottomScaledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SpatialCalLines)d).OnBottomScaledChanged(e);
        }
        protected virtual void OnBottomScaledChanged(DependencyPropertyChangedEventArgs e)
        {
            /* NOTIFY */
            this.NotifyPropertyChanged("BottomScaled");
            /* UPDATE ACTUAL */
            if (this.IsLoaded && !double.IsNaN(this.ActualHeight))
            {
                /* THIS SHOULD TRIGGER THE VANILLA 'Bottom' PROPERTY CHANGED EVENT */
                this.Bottom = this.BottomScaled * this.ActualHeight;
            }
        }
		private static object CoerceBottomScaledValue(DependencyObject d, object value)
		{
			double c = (double)value;
			c = Math.Max(0, c);
			c = Math.Min(c, 1);
			return c;
		}

        /// <summary>
        /// Vertical lines take the horizontal part of the drag and horizontal lines take the
        /// vertical part. Coercion stops lines at the edges, so dragging Right 50 px past the width
        /// leaves it at ActualWidth. Senders other than the four lines are ignored.
        /// </summary>
        private void calLine_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (sender == this.leftVLine)
            {
                this.Left += e.HorizontalChange;
            }
            else if (sender == this.rightVLine)
            {
                this.Right += e.HorizontalChange;
            }
            else if (sender == this.topHLine)
            {
                this.Top += e.VerticalChange;
            }
            else if (sender == this.bottomHLine)
            {
                this.Bottom += e.VerticalChange;
            }
        }

        /// <summary>
        /// Arrow keys are routed to the Nudge methods, which themselves decide which line can move
        /// in that direction.
        /// </summary>
        private void calLine_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    this.NudgeLeft();
                    break;
                case Key.Right:
                    this.NudgeRight();
                    break;
                case Key.Up:
                    this.NudgeUp();
                    break;
                case Key.Down:
                    this.NudgeDown();
                    break;
                case Key.Tab:
                    // The rotation is queued with BeginInvoke, so it runs after the current key
                    // event has finished routing.
                    if((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) > 0)
                        this.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                this.RotateFocusCCW();
                            }));
                    else
                        this.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                this.RotateFocusCW();
                            }));
                    break;
            }
            // The key is marked handled in every case, including keys not listed above, so later
            // handlers that skip handled events never receive it.
            e.Handled = true;
        }

        /// <summary>
        /// Clockwise order is left, top, right, bottom, then back to left. When no line is focused,
        /// nothing happens.
        /// </summary>
        private void RotateFocusCW()
        {
            if (this.focusedCalLine == this.leftVLine)
            {
                Keyboard.Focus(this.topHLine);
            }
            else if (this.focusedCalLine == this.topHLine)
            {
                Keyboard.Focus(this.rightVLine);
            }
            else if (this.focusedCalLine == this.rightVLine)
            {
                Keyboard.Focus(this.bottomHLine);
            }
            else if (this.focusedCalLine == this.bottomHLine)
            {
                Keyboard.Focus(this.leftVLine);
            }
        }

        /// <summary>
        /// Counter-clockwise order is the reverse: left, bottom, right, top, then back to left.
        /// </summary>
        private void RotateFocusCCW()
        {
            if (this.focusedCalLine == this.leftVLine)
            {
                Keyboard.Focus(this.bottomHLine);
            }
            else if (this.focusedCalLine == this.bottomHLine)
            {
                Keyboard.Focus(this.rightVLine);
            }
            else if (this.focusedCalLine == this.rightVLine)
            {
                Keyboard.Focus(this.topHLine);
            }
            else if (this.focusedCalLine == this.topHLine)
            {
                Keyboard.Focus(this.leftVLine);
            }
        }

        /// <summary>
        /// The line that last received keyboard focus. Null means the Nudge methods choose a
        /// default line and the rotate methods do nothing.
        /// </summary>
        private SpatialCalLine focusedCalLine;
        private void calLine_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A sender that is not a SpatialCalLine stores null here.
            this.focusedCalLine = (sender as SpatialCalLine);
        }


        /// <summary>
        /// Focus lost by a child line bubbles up to here as well. WPF raises LostKeyboardFocus
        /// before GotKeyboardFocus, so moving between lines ends with the new line stored, while
        /// leaving the control altogether leaves the field null.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            this.focusedCalLine = null;
        }
    }

}
