/*
 * Wizard window that serves both firmware update and system reset. The model starts when the
 * window loads, and its buttons forward Next, Cancel and OK to the model. Closing the window from
 * its frame also goes through the model: it cancels or confirms when the model allows it, and
 * otherwise the close is refused. Two flags stop the model's Closed event and repeated cancels
 * from re-entering these paths.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.UI.Firmware
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateWizardDialog.xaml
    /// </summary>
    public partial class FirmwareUpdateWizardDialog : CustomWindow
    {
        private FirmwareUpdateWizard _model;
        private bool _closing;
        private bool _cancelled;

        public FirmwareUpdateWizardDialog()
        {
            InitializeComponent();
            
            // The wizard starts only once the window has loaded. A model assigned after Loaded is
            // not started here.
            Loaded += (sender, e) =>
                {
                    if (_model != null)
                    {
                        _model.Start();
                    }
                };
        }

        public FirmwareUpdateWizard Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    if (_model != null)
                    {
                        _model.Closed -= model_Closed;
                        _model.Updater.UpdateProgress -= model_UpdateProgress;                        
                        _model.Updater.FactoryResetProgress -= model_UpdateProgress;
                    }

                    _model = value;
                    DataContext = value;

                    if (_model != null)
                    {
                        _model.Closed += model_Closed;
                        _model.Updater.UpdateProgress += model_UpdateProgress;
                        _model.Updater.FactoryResetProgress += model_UpdateProgress;

                        if (!_model.Updater.SupportsLanguagePackSelection)
                        {
                            // Without language pack selection the window shrinks to a fixed height
                            // of 200.
                            Height = 200;
                        }

                        if (_model is FactoryResetWizard)
                        {
                            Title = "System Reset".Localize();
                            // The resource must exist and hold a double, because unboxing null or
                            // another type throws.
                            Height = (double)this.TryFindResource("FRWizardDialog_Height");

                            FTreeProps.SetNodeName(this, "SystemResetWizard");
                        }
                    }
                }
            }
        }


        void model_UpdateProgress(object sender, FirmwareUpdateProgressEventArgs e)
        {

        }

        void model_Closed(object sender, EventArgs e)
        {
            // When OnClosing already triggered the model, the model's Closed event must not call
            // Close again during that same close.
            if (!_closing)
            {
                Close();
            }
        }

        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                _model.Next();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag makes Cancel reach the model at most once, even if the button and the
            // window close both try to cancel.
            if (_model != null && !_cancelled)
            {
                _cancelled = true;
                _model.Cancel();
            }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                _model.OK();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if (_model != null)
            {
                // Cancel is tried before OK. If neither button is both visible and enabled,
                // e.Cancel keeps the window open while the wizard is in a state that cannot be
                // left.
                if (_model.IsCancelButtonVisible && _model.IsCancelButtonEnabled)
                {
                    _closing = true;
                    if (!_cancelled)
                    {
                        _model.Cancel();
                    }
                }
                else if (_model.IsOKButtonVisible && _model.IsOKButtonEnabled)
                {
                    _closing = true;
                    _model.OK();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void estTimeConverter_ConvertCallback(object sender, ValueConverterCallbackArgs e)
        {
            String minutesAsString = MiscUtils.TryToString( e.Value );
            // The value is turned into text and put into the localized template, so 5 becomes "5
            // minutes".
            e.ConvertedValue = "{#} minutes".Localize( minutesAsString );
        }

        private void selectAllChkBx_Checked(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                // Checking the box selects every language entry, and unchecking clears them all.
                // Entries changed one at a time do not update the box.
                foreach (var item in Model.Updater.LanguageSelections )
                {
                    item.IsSelected = true;
                }

            }

        }

        private void selectAllChkBx_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                foreach (var item in Model.Updater.LanguageSelections)
                {
                    item.IsSelected = false;
                }
            }
        }
    }
}
