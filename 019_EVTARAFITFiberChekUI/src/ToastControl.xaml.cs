/*
 * Shows a text toast that appears at full opacity when Text becomes non-empty and fades out over
 * 750 ms when Text is cleared. Each change of Text goes through OnTextChanged, which starts or
 * cancels the fade. When the fade completes, animation_Completed settles the final opacity and
 * visibility from whatever Text holds at that moment. Two text blocks are always set to the same
 * string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for ToastControl.xaml
    /// </summary>
    public partial class ToastControl : UserControl
    {
        #region Fields
        
        string _text;
        DoubleAnimation _fadeAnimation;
        /// <summary>
        /// This is true from the moment a fade is queued until it completes or is cancelled, which
        /// stops a second fade from starting.
        /// </summary>
        bool _animationRunning;

        #endregion

        public ToastControl()
        {
            InitializeComponent();

            // The toast starts collapsed and transparent, so the first non-empty Text both shows
            // it and sets opacity 1.
            _hiddenTxtBlk.Text = _textBlock.Text = null;
            this.Visibility = Visibility.Collapsed;
            this.Opacity = 0;

            _fadeAnimation = new DoubleAnimation();
            _fadeAnimation.From = 1;
            _fadeAnimation.To = 0;
            _fadeAnimation.Duration = TimeSpan.FromMilliseconds(750);
            _fadeAnimation.Completed += animation_Completed;
        }

        public string Text 
        {
            get { return _text; }
            set
            {
                // Setting the same value again is ignored, so it neither restarts nor cancels a
                // fade.
                if (_text != value)
                {
                    _text = value;
                    OnTextChanged();
                }
            }
        }

        void OnTextChanged()
        {
            if (string.IsNullOrEmpty(_text))
            {
                //Fade out the Toast control
                if (this.Opacity == 1 && !_animationRunning)
                {
                    _animationRunning = true;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.BeginAnimation(UserControl.OpacityProperty, _fadeAnimation);
                    }), DispatcherPriority.Background);
                }
            }
            else
            {
                _hiddenTxtBlk.Text = _textBlock.Text = _text;

                // Clearing the animation drops its animated value, so opacity returns to the local
                // value 1 that was set when the toast was shown.
                if (_animationRunning)
                {
                    //Stop Animation
                    this.BeginAnimation(UserControl.OpacityProperty, null);
                    _animationRunning = false;
                }
                else
                {
                    //Show Toast control
                    this.Opacity = 1;
                    this.Visibility = Visibility.Visible;
                }
            }
        }

        void animation_Completed(object sender, EventArgs e)
        {
            _animationRunning = false;
            // Removing the finished animation drops its held end value of 0, so the opacity is
            // then set explicitly below.
            this.BeginAnimation(UserControl.OpacityProperty, null);

            _hiddenTxtBlk.Text = _textBlock.Text = _text;

            // Text may have changed while the fade ran, so the text blocks are resynced and
            // visibility follows the current value. An empty value hides the toast with Hidden,
            // not the Collapsed used in the constructor, so it keeps its layout space.
            if (string.IsNullOrEmpty(_text))
            {
                this.Opacity = 0;
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Opacity = 1;
                this.Visibility = Visibility.Visible;
            }
        }
    }
}
