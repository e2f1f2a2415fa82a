/*
 * A templated status bar panel that merges three message sources (busy, error and status) into one
 * displayed text. Setting any of them recomputes the highest-priority non-null message. When that
 * message changes, the update is marshalled to the UI thread and written to StatusText; if the
 * message is the error, the close button is shown and the part flashes. OnApplyTemplate binds
 * StatusText, AuxiliaryChild and ShowCloseButton one way onto the template's PART_StatusBar.
 * Clicking its close button clears the error, so the next lower-priority message takes its place.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.UI.FiberView;

#endregion

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// If the template lacks this part, or the part is not a StatusBar, _statusBar stays null and
    /// the panel only updates its own properties, without flashing.
    /// </summary>
    [TemplatePart(Name = "PART_StatusBar", Type = typeof (StatusBar))]
    public class StatusBarViewPanel : ContentControl, IFiberViewStatusBar
    {
        public static readonly DependencyProperty StatusTextProperty = DependencyProperty.Register("StatusText",
		                                                                                          typeof (string),
		                                                                                          typeof (
			                                                                                          StatusBarViewPanel
			                                                                                          ),
		                                                                                          new FrameworkPropertyMetadata(
			                                                                                          null));


        public static readonly DependencyProperty AuxiliaryChildProperty =
            DependencyProperty.Register("AuxiliaryChild", typeof (UIElement),
                                        typeof (StatusBarViewPanel),
                                        new FrameworkPropertyMetadata(null));


        public static readonly DependencyProperty ShowCloseButtonProperty =
            DependencyProperty.Register("ShowCloseButton", typeof (bool), typeof (StatusBarViewPanel),
                                        new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Assigned in OnApplyTemplate and null before a template is applied. OnTopMessageChanged
        /// checks it before flashing.
        /// </summary>
        private StatusBar _statusBar;
        private string _busyMessage;
        private string _errorMessage;
        private string _statusMessage;
        /// <summary>
        /// Holds the last chosen message. It is compared by value so that repeated identical
        /// results cause no UI update.
        /// </summary>
        private string _topMessage;

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        /// <value>The status text.</value>
        public string StatusText
        {
            get { return (string) GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the auxiliary child.
        /// </summary>
        /// <value>The auxiliary child.</value>
        public UIElement AuxiliaryChild
        {
            get { return (UIElement) GetValue(AuxiliaryChildProperty); }
            set { SetValue(AuxiliaryChildProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show close button].
        /// </summary>
        /// <value><c>true</c> if [show close button]; otherwise, <c>false</c>.</value>
        public bool ShowCloseButton
        {
            get { return (bool) GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        static StatusBarViewPanel()
        {
            // Points the default style key at this type, so the theme style keyed by
            // StatusBarViewPanel supplies the template that contains PART_StatusBar.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (StatusBarViewPanel),
                                                     new FrameworkPropertyMetadata(typeof (StatusBarViewPanel)));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal
        /// processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// In simplest terms, this means the method is called just before a UI element displays
        /// in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            //Clear bindings before getting a new template assigned
            if (_statusBar != null)
            {
                BindingOperations.ClearBinding(_statusBar, StatusBar.StatusTextProperty);
                BindingOperations.ClearBinding(_statusBar, StatusBar.AuxiliaryChildProperty);
                BindingOperations.ClearBinding(_statusBar, StatusBar.ShowCloseButtonProperty);
            }
            _statusBar = GetTemplateChild("PART_StatusBar") as StatusBar;

            if (_statusBar != null)
            {
                // The bindings flow one way from this panel to the part, so the part's values
                // follow these properties and do not write back.
                _statusBar.SetupBinding(StatusBar.StatusTextProperty, this, "StatusText", BindingMode.OneWay);
                _statusBar.SetupBinding(StatusBar.AuxiliaryChildProperty, this, "AuxiliaryChild", BindingMode.OneWay);
                _statusBar.SetupBinding(StatusBar.ShowCloseButtonProperty, this, "ShowCloseButton", BindingMode.OneWay);
                _statusBar.CloseButtonClicked += statusBar_CloseButtonClicked;
            }
        }

        private void statusBar_CloseButtonClicked(object sender, HandledEventArgs e)
        {
            // Going through the ErrorMessage setter reruns RefreshTopMessage. For example, with
            // status "Ready" and error "Fail", the displayed text changes to "Ready" and the close
            // button hides.
            ErrorMessage = null;
            e.Handled = true;
        }

        #region IStatusBar Members

        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                // String comparison is by value, so assigning equal text does nothing. This means
                // an identical error set again does not restart the flash.
                if (_busyMessage != value)
                {
                    _busyMessage = value;
                    RefreshTopMessage();
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    RefreshTopMessage();
                }
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    RefreshTopMessage();
                }
            }
        }

        private void RefreshTopMessage()
        {
            // The priority is busy, then error, then status. For example, with busy "Loading" and
            // error "Fail", "Loading" is shown; setting BusyMessage to null then shows "Fail". An
            // empty string counts as non-null and still wins.
            if (_busyMessage != null)
            {
                TopMessage = _busyMessage;
                return;
            }
            if (_errorMessage != null)
            {
                TopMessage = _errorMessage;
                return;
            }
            if (_statusMessage != null)
            {
                TopMessage = _statusMessage;
                return;
            }
            TopMessage = null;
        }

        private string TopMessage
        {
            get { return _topMessage; }
            set
            {
                if (_topMessage != value)
                {
                    _topMessage = value;
                    OnTopMessageChanged();
                }
            }
        }

        private void OnTopMessageChanged()
        {
            // The message setters do not check the thread, but dependency property writes must
            // happen on the dispatcher thread. Off that thread, the method re-posts itself
            // asynchronously; the posted call reads _topMessage when it runs, so it shows the
            // latest value.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(OnTopMessageChanged));
                return;
            }
            // Null becomes an empty string, so the bar is cleared rather than left showing old
            // text.
            StatusText = _topMessage ?? string.Empty;
			// The error is recognized by comparing the shown text with the current error text by
			// value. This runs only when the top message has actually changed.
			if (_topMessage != null && _topMessage == _errorMessage)  // error message
			{
				ShowCloseButton = true;
                if (_statusBar != null)
                {
					// The flash starts only when the template part exists; the panel still shows
					// the close button without it.
					_statusBar.StartFlash(Brushes.Red, Brushes.Black, 400, 7);

                }
            }
            else
            {
                // Any message that is not the error hides the close button, and so does having no
                // message at all.
                ShowCloseButton = false;
            }
        }

        #endregion
    }
}
