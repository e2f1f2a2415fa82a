/*
 * Lists firmware packages and shows a modal progress dialog while one downloads. The model comes
 * in through DataContext, and the view hooks the model's start, progress and completion events.
 * Those events may arrive on any thread, so each handler first moves itself onto the UI thread.
 * Closing the dialog before completion cancels the download. Completion marks the dialog as
 * finished before closing it, so that close does not cancel anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Firmware
{
    /// <summary>
    /// Interaction logic for FirmwareCatalogSetupView.xaml
    /// </summary>
    public partial class FirmwareCatalogSetupView : UserControl
    {
        public static object DesignerData;

        private FirmwareCatalogSetup _model;
        private DownloadProgressDialog _dialog;

        static FirmwareCatalogSetupView()
        {
        }

        public FirmwareCatalogSetupView()
        {
            InitializeComponent();
            // Any change of DataContext becomes the model, so a DataContext that is not a
            // FirmwareCatalogSetup unhooks the old model and leaves none.
            DataContextChanged += (o, e) => Model = e.NewValue as FirmwareCatalogSetup;
        }

        public FirmwareCatalogSetup Model
        {
            get { return _model; }
            set
            {
                // The equality check keeps a repeated assignment from subscribing the same
                // handlers twice.
                if (_model != value)
                {
                    if (_model != null)
                    {
                        _model.DownloadStarted -= model_DownloadStarted;
                        _model.DownloadProgressChanged -= model_DownloadProgressChanged;
                        _model.DownloadCompleted -= model_DownloadCompleted;
                    }

                    _model = value;

                    if (_model != null)
                    {
                        _model.DownloadStarted += model_DownloadStarted;
                        _model.DownloadProgressChanged += model_DownloadProgressChanged;
                        _model.DownloadCompleted += model_DownloadCompleted;
                    }
                }
            }
        }

        void model_DownloadStarted(object sender, EventArgs e)
        {
            // Invoke is synchronous, so the background caller waits until the UI thread has
            // handled the event.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    new EventHandler(model_DownloadStarted),
                    sender, e);
                return;
            }

            // Only one dialog exists at a time, so a second start event during a download reuses
            // the open dialog.
            if (_dialog == null)
            {
                _dialog = new DownloadProgressDialog();
                _dialog.Closed += dialog_Closed;
                // The nearest Window among the visual ancestors becomes the owner, or null if the
                // view is not hosted in one.
                _dialog.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
                DownloadProgressDialog dialog = _dialog;
                // ShowDialog blocks, so it is queued rather than called here, which lets this
                // handler return first. The captured local lets the queued call skip the show if
                // the dialog was replaced or the download finished before the call ran.
                Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            if (_dialog == dialog && !dialog.DownloadFinished)
                            {
                                dialog.ShowDialog();
                            }
                        }));
            }
        }

        void dialog_Closed(object sender, EventArgs e)
        {
            // A close before completion comes from the user, so the running download is cancelled.
            if (!_dialog.DownloadFinished)
            {
                if(_model != null)
                {
                    _model.CancelDownload();
                }                
            }

            _dialog.Closed -= dialog_Closed;
            _dialog = null;
        }

        void model_DownloadProgressChanged(object sender, double e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    new EventHandler<double>(model_DownloadProgressChanged),
                    sender, e);
                return;
            }

            if (_dialog != null)
            {
                _dialog.ProgressBar.IsIndeterminate = false;
                // Progress arrives as a fraction and the bar uses a 0 to 100 range, so 0.25
                // becomes 25.
                _dialog.ProgressBar.Value = (e * 100.0);
            }
        }

        void model_DownloadCompleted(object sender, DownloadResult e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    new EventHandler<DownloadResult>(model_DownloadCompleted),
                    sender, e);
                return;
            }

            if (_dialog != null)
            {
                // Setting this flag first keeps dialog_Closed from cancelling a download that has
                // already finished.
                _dialog.DownloadFinished = true;
                _dialog.Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button senderBtn = sender as Button;
            if (senderBtn != null)
            {
                // Each row's button has that row's package info as its DataContext, so the clicked
                // button identifies which family to download.
                IFirmwarePackageUpdateInfo info = senderBtn.DataContext as IFirmwarePackageUpdateInfo;

                if (info != null)
                {
                    Model.DownloadPackage(info.Family);
                }
            }
        }
    }
}
