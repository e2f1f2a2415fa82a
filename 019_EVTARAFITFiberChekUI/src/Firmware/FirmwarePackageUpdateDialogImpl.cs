/*
 * Implements the application's firmware update prompt with a WPF dialog. It always shows the
 * dialog on the application's UI thread, records the user's choices, calls the dismissed callback,
 * and then calls the constructor's download callback if the user chose to download.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Application.Firmware;
using System.Windows;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.UI.Firmware
{
    public class FirmwarePackageUpdateDialogImpl : IFirmwarePackageUpdateDialog
    {
        private Action _shouldDownloadCallback;

        public FirmwarePackageUpdateDialogImpl(Action shouldDownloadCallback)
        {
            _shouldDownloadCallback = shouldDownloadCallback;
        }

        public IList<IFirmwarePackageUpdateInfo> Updates { get; set; }

        public bool AutoCheckForUpdates { get; set; }

        public bool ShouldDownloadNow { get; set; }

        public void ShowDialog(Action dismissedCallback)
        {
            // From another thread the call is queued with BeginInvoke and returns at once, so the
            // dialog runs later and the caller does not wait for it.
            if (!App.Instance.Dispatcher.CheckAccess())
            {
                App.Instance.Dispatcher.BeginInvoke(
                    new Action<Action>(ShowDialog), dismissedCallback);
                return;
            }

            NewFirmwareDownloadDialog dialog = new NewFirmwareDownloadDialog();
            dialog.Owner = (Window)App.Instance.ActiveWindow;
            dialog.Updates = Updates;
            dialog.AutoCheckForUpdates = AutoCheckForUpdates;

            // ShowDialog blocks until the window closes. It returns true only when the download
            // button set DialogResult, so any other close counts as declining.
            ShouldDownloadNow = (dialog.ShowDialog() == true);
            // The checkbox state is read back whichever button closed the dialog.
            AutoCheckForUpdates = dialog.AutoCheckForUpdates;

            // The dismissed callback always runs before the download callback, so the caller
            // finishes its dismissal handling before a download starts.
            dismissedCallback.Invoke();

            if (ShouldDownloadNow)
            {
                _shouldDownloadCallback.Invoke();
            }
        }
    }
}
