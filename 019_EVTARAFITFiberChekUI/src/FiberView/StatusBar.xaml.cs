/*
 * Shows a transient status line in which non-empty StatusText appears at once at full opacity, and
 * empty text fades the line out over 750 ms before the control collapses. OnStatusTextChanged and
 * animation_Completed share currentStatusText and animationRunning, so a new message arriving
 * during a fade cancels the fade. StartFlash alternates the text colours through a FlashTimer. The
 * close button either lets a CloseButtonClicked subscriber take over or hides the bar itself.
 * AuxiliaryChild and ShowCloseButton only forward their values to named XAML elements.
 */
using System;
using System.ComponentModel;
using System.Windows;
using EVTARA.FIT.Logging;
using System.Windows.Media.Animation;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Measurement;
using System.Windows.Controls;
using System.Windows.Media;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Windows.Threading;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    /// <summary>
    /// Interaction logic for StatusBar.xaml
    /// </summary>
    public partial class StatusBar
    {
        private const int AnimationDurationMS = 750;
        /// <summary>
        /// Created once in the constructor and reused for every fade, with Completed wired a single
        /// time.
        /// </summary>
        private readonly DoubleAnimation fadeAnimation;
        /// <summary>
        /// Text last shown. It is set to null when a fade starts, and animation_Completed uses it
        /// to decide whether to collapse.
        /// </summary>
        private string currentStatusText;
        private bool animationRunning;

        FlashTimer _flashTimer;
        SolidColorBrush _altBackground;
        SolidColorBrush _altForeground;

        public StatusBar()
        {
            InitializeComponent();
            fadeAnimation = new DoubleAnimation
                                {
                                    From = 1,
                                    To = 0,
                                    Duration = TimeSpan.FromMilliseconds(AnimationDurationMS),
                                };
            fadeAnimation.Completed += animation_Completed;
            // The bar starts invisible and collapsed until the first non-empty text arrives.
            statusTextBorder.Opacity = 0.0;
            this.Visibility = Visibility.Collapsed;

            _flashTimer = new FlashTimer();
            _flashTimer.Flash += flashTimer_Flash;
        }

        /// <summary>
        /// true applies the alternate brushes; false restores the "normalBackground" resource and
        /// white text.
        /// </summary>
        void flashTimer_Flash(bool on)
        {
            if (on)
            {
                statusTextBorder.Background = _altBackground;
                statusTextBlock.Foreground = _altForeground;
            }
            else
            {
                statusTextBorder.Background = FindResource("normalBackground") as SolidColorBrush;
                statusTextBlock.Foreground = Brushes.White;
            }
        }

        #region StatusText

        /// <summary>
        /// Defaults to null, so the bar stays hidden until text is set.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", 
            typeof(string), 
            typeof(StatusBar),
            new FrameworkPropertyMetadata(null, OnStatusTextChanged));

        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        private static void OnStatusTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusBar)d).OnStatusTextChanged(e);
        }
        protected virtual void OnStatusTextChanged(DependencyPropertyChangedEventArgs e)
        {
            // Before load the change is replayed on Loaded; the handler reads StatusText rather
            // than the empty args, so the latest value is used.
            if (!IsLoaded)
            {
                Loaded += (o, a) => OnStatusTextChanged(new DependencyPropertyChangedEventArgs());
                return;
            }

            if (string.IsNullOrEmpty(StatusText))
            {
                // FadeOut animation
                if (statusTextBorder.Opacity == 1.0 && !animationRunning)
                {
                    currentStatusText = null;
                    animationRunning = true;
                    // Queued at Background priority, so the fade starts after the dispatcher's
                    // higher-priority work such as layout and rendering.
                    Dispatcher.BeginInvoke(new Action(() => statusTextBorder.BeginAnimation(OpacityProperty, fadeAnimation)),
                                           DispatcherPriority.Background);
                }
            }
            else
            {
                // New text during a fade: removing the animation clock raises no Completed, so the
                // new text, full opacity and visibility are applied here.
                if (animationRunning)
                {
                    currentStatusText = StatusText;
                    statusTextBorder.BeginAnimation(OpacityProperty, null);
                    animationRunning = false;
                    statusTextBlock.Text = StatusText;
                    statusTextBorder.Opacity = 1.0;
                    Visibility = Visibility.Visible;
                }
                else
                {
                    currentStatusText = StatusText;
                    statusTextBlock.Text = StatusText;
                    statusTextBorder.Opacity = 1.0;
                    Visibility = Visibility.Visible;
                }
            }
            // Processes the messages queued on this thread before returning, so the change can be
            // drawn even when the caller keeps the UI thread busy.
            System.Windows.Forms.Application.DoEvents();
        }

        #endregion

        #region AuxiliaryChild

        public static readonly DependencyProperty AuxiliaryChildProperty =
            DependencyProperty.Register("AuxiliaryChild",
            typeof(UIElement),
            typeof(StatusBar),
            new FrameworkPropertyMetadata(null, OnAuxiliaryChildChanged));

        public UIElement AuxiliaryChild
        {
            get { return (UIElement)GetValue(AuxiliaryChildProperty); }
            set { SetValue(AuxiliaryChildProperty, value); }
        }

        private static void OnAuxiliaryChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusBar)d).OnAuxiliaryChildChanged(e);
        }
        protected virtual void OnAuxiliaryChildChanged(DependencyPropertyChangedEventArgs e)
        {
            auxStatusBarContainer.Child = AuxiliaryChild;
        }

        #endregion

        #region ShowCloseButton

        public static readonly DependencyProperty ShowCloseButtonProperty =
            DependencyProperty.Register("ShowCloseButton",
            typeof(bool),
            typeof(StatusBar),
            new FrameworkPropertyMetadata(false, OnShowCloseButtonChanged));

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        private static void OnShowCloseButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusBar)d).OnShowCloseButtonChanged(e);
        }
        protected virtual void OnShowCloseButtonChanged(DependencyPropertyChangedEventArgs e)
        {
            // Collapsed rather than hidden, so the button takes no layout space when off.
            if ((bool)e.NewValue)
            {
                closeBtn.Visibility = Visibility.Visible;
            }
            else
            {
                closeBtn.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        public void StartFlash(SolidColorBrush altBackground, SolidColorBrush altForeground, int intervalMS, int maxTickCount)
        {
            _altBackground = altBackground;
            _altForeground = altForeground;

            // The alternate colours are applied immediately instead of waiting for the first timer
            // tick.
            statusTextBorder.Background = _altBackground;
            statusTextBlock.Foreground = _altForeground;
            _flashTimer.Start(intervalMS, maxTickCount, true);
        }

        #region Animation

        private void animation_Completed(object sender, EventArgs e)
        {
            animationRunning = false;
            // Removing the animation clock drops its held value of 0, so the local Opacity set on
            // the next lines takes effect.
            statusTextBorder.BeginAnimation(OpacityProperty, null);
            statusTextBlock.Text = StatusText;
            // Uses the text current at completion, and shows the bar only if that text is
            // non-empty.
            statusTextBorder.Opacity = string.IsNullOrEmpty(StatusText) ? 0.0 : 1.0;

            // currentStatusText was nulled when the fade began, so a finished fade normally
            // collapses the bar.
            if (string.IsNullOrEmpty(currentStatusText))
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region close button

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            HandledEventArgs args = new HandledEventArgs();
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, args);
            }
            // Unhandled clicks hide the bar but leave StatusText as it is, so setting the same
            // text again raises no change and the bar stays hidden until the text changes.
            if (!args.Handled)
            {
                statusTextBorder.Opacity = 0.0;
                this.Visibility = Visibility.Collapsed;
            }
        }

        public event EventHandler<HandledEventArgs> CloseButtonClicked;

        #endregion
    }
}
