/*
 * Lays its Items out in two rows: row0 holds as many leading items as fit across the available
 * width and row1 holds the rest. Items added through Items or XAML content are appended to row0,
 * and each measure pass recomputes how many fit. That target count is applied at once if more than
 * a second has passed since the last change, otherwise after a 300 ms quiet period, and it is
 * raised to at least MinRow0Count. The element moves run at Background dispatcher priority, with a
 * 200 ms height animation on row1 when it is empty before or after a move.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Collections;
using System.Windows.Markup;

namespace EVTARA.FIT.FiberChek.UI
{
    [ContentProperty("Items")]
    public class FCProWrapPanel : ProtectedContentControl, IAddChild
    {
        private ObservableCollection<UIElement> _children;

        private DockPanel row0;
        private DockPanel row1;
        private LayoutCallbackContainer lcc;

        public FCProWrapPanel()
        {
            // InitializeComponent runs first so that row0 and row1 exist before any item arrives
            // through the collection handler.
            InitializeComponent();

            _children = new ObservableCollection<UIElement>();
            _children.CollectionChanged += children_CollectionChanged;
            _row0Count = _children.Count;

            _animation = new DoubleAnimation();
            _animation.Completed += animation_Completed;
            _animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));

            _delayTimer = new DispatcherTimer();
            _delayTimer.Interval = TimeSpan.FromMilliseconds(300);
            _delayTimer.Tick += delayTimer_Tick;
        }

        /// <summary>
        /// Builds the fixed visual tree: a vertical StackPanel with row0 above row1, inside a
        /// LayoutCallbackContainer whose measure callback drives the row count, set as
        /// ProtectedChild.
        /// </summary>
        void InitializeComponent()
        {
            var sp = new StackPanel() { Orientation = Orientation.Vertical };

            row0 = new DockPanel();
            row1 = new DockPanel();
            sp.Children.Add(row0);
            sp.Children.Add(row1);

            lcc = new LayoutCallbackContainer();
            lcc.OnMeasureOverride += this.lcc_OnMeasureOverride;
            lcc.Child = sp;

            ProtectedChild = lcc;
        }

        /// <summary>
        /// Mirrors collection changes into the rows. New items go to the end of row0 and increase
        /// _row0Count, removed items are taken out of whichever row holds them, and a Reset empties
        /// both rows and sets the count to zero.
        /// </summary>
        private void children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && row0 != null)
            {
                foreach (UIElement element in e.NewItems.OfType<UIElement>())
                {
                    row0.Children.Add(element);
                    _row0Count++;
                }
            }

            if (e.OldItems != null)
            {
                if (row0 != null)
                {
                    foreach (UIElement element in e.OldItems.OfType<UIElement>())
                    {
                        row0.Children.Remove(element);
                    }
                }
                if (row1 != null)
                {
                    foreach (UIElement element in e.OldItems.OfType<UIElement>())
                    {
                        row1.Children.Remove(element);
                    }
                }
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                if (row0 != null)
                {
                    row0.Children.Clear();
                }
                if (row1 != null)
                {
                    row1.Children.Clear();
                }
                _row0Count = 0;
            }
        }

        /// <summary>
        /// Reports the items, not the internal StackPanel, as this control's logical children.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                return _children.GetEnumerator();
            }
        }

        public IList Items
        {
            get { return _children; }
        }

        private int _targetRow0Count;
        private int _row0Count;
        private int _row0CountDelta;
        private DispatcherTimer _delayTimer;
        private DateTime _lastRowCountChangeTime = DateTime.MinValue;
        private int _minRow0Count;

        public int MinRow0Count
        {
            get { return _minRow0Count; }
            set { _minRow0Count = value; }
        }

        /// <summary>
        /// Stores the measure input for ComputeRow1Height and passes a fresh fit count to
        /// TargetRow0Count for debouncing.
        /// </summary>
        private void lcc_OnMeasureOverride(object sender, LayoutCallbackEventArgs e)
        {
            _availableSize = e.InputSize;

            TargetRow0Count = ComputeRow0Count(_availableSize);
        }

        /// <summary>
        /// Measures children in order with unbounded width and sums their desired widths, stopping
        /// at the first that overflows. Example: width 300 and items 100, 120, 90 give running sums
        /// 100, 220, 310, so 2 fit.
        /// </summary>
        private int ComputeRow0Count(Size availableSize)
        {
            var measureSize = new Size(double.MaxValue, availableSize.Height);

            int row0Count = 0;
            double desiredWidth = 0;
            foreach (UIElement element in _children)
            {
                element.Measure(measureSize);
                desiredWidth += element.DesiredSize.Width;

                if (desiredWidth > availableSize.Width)
                {
                    break;
                }

                row0Count++;
            }

            return row0Count;
        }

        /// <summary>
        /// Ignores repeats of the current target. _lastRowCountChangeTime starts at
        /// DateTime.MinValue, so the first change always applies at once.
        /// </summary>
        private int TargetRow0Count
        {
            set
            {
                if (_targetRow0Count != value)
                {
                    _targetRow0Count = value;

                    // If it has been some time since the last update, update immediately.  This
                    // helps prevent UI delay on resize when only 2 row0 elements are present
                    // and so the behavior is constant.
                    var now = DateTime.Now;

                    if ((now - _lastRowCountChangeTime).TotalMilliseconds > 1000)
                    {
                        ActualRow0Count = _targetRow0Count;
                    }
                    else
                    {
                        // Stop then Start restarts the 300 ms interval. With changes at 0 ms
                        // (applied at once) and 400 ms, the second applies at about 700 ms if
                        // nothing else changes.
                        _delayTimer.Stop();
                        _delayTimer.Start();
                    }

                    _lastRowCountChangeTime = now;
                }
            }
        }

        void delayTimer_Tick(object sender, EventArgs e)
        {
            _delayTimer.Stop(); // Only execute once.
            ActualRow0Count = _targetRow0Count;
        }

        /// <summary>
        /// Raises the value to MinRow0Count, records the signed change in _row0CountDelta and
        /// updates _row0Count before any element moves; DoLayout later moves that many elements.
        /// Example: going from 5 to 3 gives a delta of -2.
        /// </summary>
        private int ActualRow0Count
        {
            set
            {
                // No smaller than required.
                value = Math.Max(_minRow0Count, value);

                if (_row0Count != value)
                {
                    _row0CountDelta = value - _row0Count;
                    _row0Count = value;

                    // Low priority so the final result is displayed before doing any work.
                    Dispatcher.BeginInvoke(
                        (Action) DoLayout, DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// One 200 ms animation is reused for every row1 height change. _animationCompletedAction
        /// holds the step to run when the current run completes.
        /// </summary>
        private DoubleAnimation _animation;
        private Action _animationCompletedAction;
        private Size _availableSize;

        /// <summary>
        /// Physically performs the element shifting.
        /// </summary>
        private void DoLayout()
        {
            // Positive delta: row0 grew, so that many elements move up from the front of row1.
            // Once row1 is empty, its height animates to 0, then the animation is removed and
            // Height returns to NaN (auto).
            if (_row0CountDelta > 0)
            {
                ShiftElementsUp(_row0CountDelta);
                _row0CountDelta = 0;

                // If row 2 is empty, animate the collapse of that row's height to 0.
                if (row1.Children.Count == 0)
                {
                    _animation.From = row1.ActualHeight;
                    _animation.To = 0;
                    _animationCompletedAction = () =>
                    {
                        row1.BeginAnimation(FrameworkElement.HeightProperty, null);
                        row1.Height = double.NaN;
                    };
                    row1.BeginAnimation(HeightProperty, _animation);
                }
            }
            else if (_row0CountDelta < 0)
            {
                // Negative delta, stored as its magnitude. If row1 is empty, the row first grows
                // to the tallest of the elements about to drop and the shift happens in the
                // completion action; otherwise the elements move at once.
                _row0CountDelta = Math.Abs(_row0CountDelta);
                // If row 2 is empty, animate the expansion of that row's height to its required
                // height before shifting elements.
                if (row1.Children.Count == 0)
                {
                    _animation.From = row1.ActualHeight;
                    _animation.To = ComputeRow1Height(_row0CountDelta);
                    _animationCompletedAction = () =>
                    {
                        ShiftElementsDown(_row0CountDelta);
                        _row0CountDelta = 0;
                        row1.BeginAnimation(FrameworkElement.HeightProperty, null);
                        row1.Height = double.NaN;
                    };
                    row1.BeginAnimation(HeightProperty, _animation);
                }
                else
                {
                    ShiftElementsDown(_row0CountDelta);
                    _row0CountDelta = 0;
                }
            }
        }

        /// <summary>
        /// Measures the last count items of the collection with the last measure size and returns
        /// the greatest desired height. With 5 items and count 2, it checks indices 4 and 3.
        /// </summary>
        private double ComputeRow1Height(int count)
        {
            double height = 0d;
            for (int i = _children.Count - 1; i >= _children.Count - count; i--)
            {
                _children[i].Measure(_availableSize);
                height = Math.Max(height, _children[i].DesiredSize.Height);
            }

            return height;
        }

        /// <summary>
        /// Moves the last element of row0 to the front of row1, count times or until row0 is empty,
        /// keeping their order. Example: row0 [A,B,C] and row1 [D] with count 2 become [A] and
        /// [B,C,D].
        /// </summary>
        private void ShiftElementsDown(int count)
        {
            for (int i = 0; i < count && row0.Children.Count > 0; i++)
            {
                var shiftElement = row0.Children[row0.Children.Count - 1];
                row0.Children.RemoveAt(row0.Children.Count - 1);
                row1.Children.Insert(0, shiftElement);
            }
        }

        /// <summary>
        /// Reverse of ShiftElementsDown: takes elements from the front of row1 and appends them to
        /// row0, stopping early when row1 runs out.
        /// </summary>
        private void ShiftElementsUp(int count)
        {
            for (int i = 0; i < count && row1.Children.Count > 0; i++)
            {
                var shiftElement = row1.Children[0];
                row1.Children.RemoveAt(0);
                row0.Children.Add(shiftElement);
            }
        }

        /// <summary>
        /// Runs the pending step at most once per animation run, then clears it.
        /// </summary>
        private void animation_Completed(object sender, EventArgs e)
        {
            if (_animationCompletedAction != null)
            {
                _animationCompletedAction();
            }

            _animationCompletedAction = null;
        }

        #region IAddChild Members

        /// <summary>
        /// Non-UIElement content is ignored. Elements go through _children so the collection
        /// handler places them in the rows.
        /// </summary>
        void IAddChild.AddChild(object value)
        {
            if (value is UIElement)
            {
                _children.Add(value as UIElement);
            }
        }

        void IAddChild.AddText(string text)
        {

        }

        #endregion
    }
}
