/*
 * Status dialog that opens already in its finished state: the caller's title and text, a full
 * progress bar, Cancel hidden, and OK enabled to close it.
 */
using EVTARA.FIT.FiberChek.UI.Import;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    public class OPMImportStatusDialog : CommonStatusDialog
    {
        public OPMImportStatusDialog(string title, string text)
        {
            Title = title;
            StatusText = text;
            _progressBar.Value = 100;
            _cancelBtn.Visibility = System.Windows.Visibility.Collapsed;
            _okBtn.Visibility = System.Windows.Visibility.Visible;
            _okBtn.IsEnabled = true;
            this.OkayToClose = true;
        }


        protected override void OnOKClick()
        {
            Close();
        }

    }
}
