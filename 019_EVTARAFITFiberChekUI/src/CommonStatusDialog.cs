/*
 * Provides a base status window that shows a text label, an optional warning or error icon and an
 * auxiliary element slot, which subclasses fill in through virtual hooks. On load it blocks input
 * to its owner window through a UserInputBlocker. On closing it disposes that blocker only while
 * OkayToClose is true, and otherwise cancels the close, so a subclass can keep the dialog up while
 * work runs. After the window closes, the owner is reactivated and then OnClosed runs. The OK and
 * Cancel buttons only forward to OnOKClick and OnCancelClick.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.WPFUtils.UI;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// This is a general purpose window to display a status message and a
    /// progress bar.
    /// </summary>
    public partial class CommonStatusDialog : CustomWindow
    {
        /// <summary>
        /// Created in the Loaded handler only when Owner is set at that moment, then disposed and
        /// cleared in Closing; null means no owner input is being blocked.
        /// </summary>
        protected UserInputBlocker _inputBlocker;
        /// <summary>
        /// While false, every close attempt is cancelled in the Closing handler and the owner stays
        /// blocked.
        /// </summary>
        protected bool _okayToClose = true;

        public enum IconType
        {
            None, Warning, Error,
        }

        /// <summary>
        /// Starts at None, so assigning Warning or Error counts as a change and loads the icon.
        /// </summary>
        protected IconType _statusIconType = IconType.None;

        public CommonStatusDialog()
        {
            InitializeComponent();

            Loaded += this_Loaded;
            Closing += this_Closing;
            Closed += this_Closed;
        }

        /// <summary>
        /// Owner must be assigned before the window is shown, or no blocker is created.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // disable UI for owner's window
            if (Owner != null)
            {
                _inputBlocker = new UserInputBlocker(Owner);
            }

            OnLoaded();
        }

        private void this_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_okayToClose)
            {
                if (_inputBlocker != null)
                {
                    _inputBlocker.Dispose();
                }
                _inputBlocker = null;
            }
            else
            {
                // Cancelling here leaves the blocker alive, so the owner remains disabled.
                e.Cancel = true;
            }
        }

        private void this_Closed(object sender, EventArgs e)
        {
            if (Owner != null)
            {
                // Hands focus back to the owner, which was blocked while the dialog was open.
                Owner.Activate();
            }

            OnClosed();
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            OnOKClick();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            OnCancelClick();
        }

        /// <summary>
        /// Empty hooks for subclasses: OnLoaded runs after the owner blocker is set up, and
        /// OnClosed runs after the owner is reactivated.
        /// </summary>
        protected virtual void OnLoaded() { }

        protected virtual void OnClosed() { }

        protected virtual void OnOKClick() { }

        protected virtual void OnCancelClick() { }

        #region public properties

        /// <summary>
        /// Get or set the text of the status label in the dialog.
        /// </summary>
        public string StatusText
        {
            get { return _statusLabel.Text; }
            set { _statusLabel.Text = value; }
        }

        public IconType StatusIconType
        {
            get { return _statusIconType; }
            set
            {
                // Assigning the same value again does nothing, so the image is rebuilt only on a
                // real change.
                if (_statusIconType != value)
                {
                    _statusIconType = value;

                    System.Drawing.Icon icon = null;
                    switch (_statusIconType)
                    {
                        case IconType.Warning:
                            icon = SystemIcons.Warning;
                            break;
                        case IconType.Error:
                            icon = SystemIcons.Error;
                            break;
                    }

                    if (icon != null)
                    {
                        // The 10-unit right margin separates the icon from the status text; with
                        // no icon it drops to zero so the text is not indented.
                        _iconImage.Margin = new Thickness(0, 0, 10, 0);
                        _iconImage.Source = icon.ToImageSource();
                    }
                    else
                    {
                        _iconImage.Source = null;
                        _iconImage.Margin = new Thickness(0);
                    }
                }
            }
        }

        public UIElement AuxiliaryChild
        {
            get { return _auxElementContainer.Child; }
            // Only subclasses can place content in the auxiliary container; outside code can only
            // read it.
            protected set { _auxElementContainer.Child = value; }
        }

        public bool OkayToClose
        {
            get { return _okayToClose; }
            set { _okayToClose = value; }
        }

        #endregion

        private void lcc0_OnMeasureOverride(object sender, LayoutCallbackEventArgs e)
        {
            // make sure the width of the text block is less than the width of its parent
            double maxWidth = e.InputSize.Width;
            // The measure size can be infinite when the parent is unconstrained, so only a finite,
            // positive width caps the label; the text then wraps inside its parent instead of
            // widening it.
            if (MiscUtils.IsFinite(maxWidth) && maxWidth > 0)
            {
                _statusLabel.MaxWidth = maxWidth;
            }
        }
    }
}
