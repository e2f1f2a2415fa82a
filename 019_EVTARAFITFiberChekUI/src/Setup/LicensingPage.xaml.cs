/*
 * Code-behind for a licensing page where activation codes for optional features are entered. When
 * a LicensingSetup arrives as DataContext, feature rows the current device kind lacks are
 * collapsed. The table stays hidden until the model reports IsLoaded, and at that point the
 * activation code column may collapse too. Pressing Return in a code box logs the action, moves
 * focus to the window and passes the text to the matching Unlock method. A failed check shows a
 * warning and puts focus back in the box. Typed input is filtered to hex digits.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Inspection;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Application.Settings;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public partial class LicensingPage : UserControl
    {
        /// <summary>
        /// Matches a single hex digit in either case.
        /// </summary>
        static readonly Regex HexCharRegex = new Regex("[A-F]|[a-f]|[0-9]");
        
        public LicensingPage()
        {
            InitializeComponent();

            // The table stays hidden until the model is loaded; Hidden still reserves its layout
            // space.
            _tableBorder.Visibility = Visibility.Hidden;

            DataContextChanged += this_DataContextChanged;
            Unloaded += this_Unloaded;
        }

        /// <summary>
        /// Removes the IsLoaded listener that this_DataContextChanged may have added, using
        /// whatever model is in DataContext at unload.
        /// </summary>
        private void this_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                Model.PropertyChanged -= model_PropertyChanged;
            }
        }

        /// <summary>
        /// A Sturgeon model hides both the video and FC mobile rows, while Tantor and Sidewinder
        /// hide only video. If the model is already loaded, the column is settled now; otherwise
        /// the page waits for IsLoaded through PropertyChanged.
        /// </summary>
        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Model != null)
            {
                if (Model.IsSturgeon)
                {
                    _digitalVideoRow.Height = new GridLength(0, GridUnitType.Pixel);
                    _fcmobileRow.Height = new GridLength(0, GridUnitType.Pixel);
                }
                //Tantor has no video 
                else if (Model.IsTantor || Model.IsSidewinder)
                {
                    _digitalVideoRow.Height = new GridLength(0, GridUnitType.Pixel);              
                }

                if (Model.IsLoaded)
                {
                    HideActivationColumn();
                }
                else
                {
                    Model.PropertyChanged += model_PropertyChanged;
                }

            }
        }

        private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both the property name and its current value are checked, so a change of IsLoaded
            // back to false does nothing.
            if (e.PropertyName == "IsLoaded" && Model != null && Model.IsLoaded)
            {
                HideActivationColumn();
            }
        }

        /// <summary>
        /// The column collapses in two cases: Sturgeon with pass/fail enabled, or all three
        /// features enabled. Both MinWidth and Width are zeroed because a nonzero MinWidth would
        /// keep the column showing. The table becomes visible in either case.
        /// </summary>
        private void HideActivationColumn()
        {
            //If no feature needs an activation code, collapse the activation code column.
            if ( (Model.IsSturgeon && Model.IsPassFailEnabled) //This is Sturgeon running Pass/Fail
                || (Model.IsFCMobileEnabled && Model.IsPassFailEnabled && Model.IsVideoEnabled) //All features enabled
                )
            {
                _activationCodeCol.MinWidth = 0;
                _activationCodeCol.Width = new GridLength(0, GridUnitType.Pixel);
            }

            _tableBorder.Visibility = Visibility.Visible;
        }

        public LicensingSetup Model
        {
            get { return (LicensingSetup)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Set by Unity property injection when the page is built through the container; it stays
        /// null otherwise.
        /// </summary>
        [Dependency]
        public IMessageBoxService MsgBoxService
        {
            get;
            set;
        }

        /// <summary>
        /// Escape and Return both give keyboard focus to the window itself, which takes it out of
        /// the text box.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                var wnd = this.FindVisualParent<Window>();
                FocusManager.SetFocusedElement(wnd, wnd);
            }
            else if (e.Key == Key.Return)
            {
                FTreeNode node = FTreeProps.GetPeerNode((DependencyObject)sender);
                if (node != null)
                {
                    App.UserActionsLogger.Info("{0} ENTER", node.Path);
                }
                var wnd = this.FindVisualParent<Window>();
                FocusManager.SetFocusedElement(wnd, wnd);

                bool verified = false;

                if (sender == _videoTxtBx)
                {
                    verified = Model.UnlockVideo(_videoTxtBx.Text);
                }
                else if (sender == _passFailTxtBx)
                {
                    verified = Model.UnlockPassFail(_passFailTxtBx.Text);
                }
                else if (sender == _fcmobileTxtBx)
                {
                    // When FC mobile cannot be enabled, a firmware-update warning is shown and
                    // verified is set to true, so the incorrect-code warning is not shown as well.
                    if (!Model.CanEnableFCMobile)
                    {
                        MsgBoxService.Show(LocalizationExtensions.Localize("NeedsFWUpdateToActivateFCM"), MessageBoxResponse.OK, MessageBoxType.Warning);
                        verified = true;
                    }
                    else
                    {
                        verified = Model.UnlockFCMobile(_fcmobileTxtBx.Text);
                    }
                }
                
                // On failure, focus returns to the same box with its text selected for retyping.
                if (!verified)
                {
                    MsgBoxService.Show(LocalizationExtensions.Localize("Incorrect activation code"), MessageBoxResponse.OK, MessageBoxType.Warning);
                    ((TextBox)sender).Focus();
                    ((TextBox)sender).SelectAll();
                }
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marking the composition handled keeps it out of the text box. IsMatch succeeds when any
        /// character in e.Text is a hex digit.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(!HexCharRegex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }
    }
}
