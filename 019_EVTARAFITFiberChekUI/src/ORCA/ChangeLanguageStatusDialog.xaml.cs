/*
 * Shows progress while a device update runs: the constructor locks the dialog with an
 * indeterminate bar and OK disabled, and Finished unlocks it and reports success or failure.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.ORCA
{
    public class ChangeLanguageStatusDialog : CommonStatusDialog
    {
        public ChangeLanguageStatusDialog()
        {
            _cancelBtn.Visibility = Visibility.Collapsed;
            _okayToClose = false;
            _okBtn.IsEnabled = false;
            _progressBar.IsIndeterminate = true;

            this.StatusText = "Updating device...";
        }

        protected override void OnOKClick()
        {
            this.Close();
        }

        /// <summary>
        /// The caller invokes this when the update ends; until then OK stays disabled and
        /// _okayToClose stays false.
        /// </summary>
        public void Finished(bool error)
        {
            _progressBar.Value = 100;
            _progressBar.IsIndeterminate = false;
            _okayToClose = true;
            _okBtn.IsEnabled = true;
            if (!error)
            {
                // Only the word "Finished" goes through localization; the restart hint is appended
                // as fixed text.
                this.StatusText = LocalizationExtensions.Localize("Finished") + "\nRestart the device for the changes to take effect.";
            }
            else
            {
                this.StatusIconType = CommonStatusDialog.IconType.Error;
                this.StatusText = "Update failed.";
            }
        }
    }
}
