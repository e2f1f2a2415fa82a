/*
 * Code-behind for the OPM stored-data import panel. Unity injects the workflow through the Model
 * property, which becomes the DataContext and whose completion events drive the dialogs here. Each
 * completed import or delete is followed by a modal "Finished" dialog, and after an import, when
 * the delete-after-import box is checked, the stored readings are deleted. The file chooser sets
 * the destination path, the delete button asks for confirmation first, and the wheel handler
 * swallows scroll events.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.Applications.Utils;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    /// <summary>
    /// Interaction logic for Import
    /// </summary>
    public partial class OPMImportView : UserControl
    {
        IOPMImportWorkflow _model;
        /// <summary>
        /// Non-modal status dialog; while it is non-null, a delete after import is put off until
        /// its Closed handler runs.
        /// </summary>
        CommonStatusDialog _dialog;
        IMessageBoxService _msgBoxSvc;
        IRuntimePropertyScope _runtimeProps;
        IUnityContainer _container;
        private Window _window;
        /// <summary>
        /// Records a deletion requested while _dialog was open; dialog_Closed clears it and acts on
        /// it.
        /// </summary>
        private bool _deleteAllOnClose = false;
        private bool _showOnClose = false;

        /// <summary>
        /// Initializes a new instance of the Import class.
        /// </summary>        
        public OPMImportView(IMessageBoxService msgBoxSvc, IRuntimePropertyScope runtimeProps, IUnityContainer container)
            : base()
        {
            ReferenceCounter.AddReference(this);
            this.InitializeComponent();
            _msgBoxSvc = msgBoxSvc;
            _runtimeProps = runtimeProps;
            _container = container;
        }

        /// <summary>
        /// Unity property injection sets Model after construction. Assigning the same instance is
        /// ignored, so handlers are not attached twice; null clears the DataContext without
        /// subscribing.
        /// </summary>
        [Dependency]
        public IOPMImportWorkflow Model
        {
            get
            {
                return _model;
            }
            set
            {
                if (_model != value)
                {
                    _model = value;
                    if (_model != null)
                    {
                        _model.ImportCompletedSuccessfully += OnImportCompletedSuccessfully;
                        _model.DeleteCompletedSuccessfully += OnDeleteCompletedSuccessfully;
                    }

                    DataContext = value;
                }
            }
        }

        void model_ImportStatusUpdated(object sender, ImportEventArgs e)
        {
            if (e.Status == DataOperationStatus.InProgress)
            {
                if (_dialog != null)
                {
                    _dialog.Closed -= new EventHandler(dialog_Closed);
                    _dialog.Close();
                }
                _dialog = new OPMImportStatusDialog("Import Stored Data".Localize(), "Finished".Localize());
                _dialog.Closed += new EventHandler(dialog_Closed);
                _dialog.Owner = this.GetParentWindow();
                _dialog.Show();
            }
        }

        /// <summary>
        /// Runs when the tracked status dialog closes: it detaches itself, forgets the dialog, then
        /// carries out a deletion put off while the dialog was open.
        /// </summary>
        void dialog_Closed(object sender, EventArgs e)
        {
            _dialog.Closed -= new EventHandler(dialog_Closed);
            _dialog = null;
            if (_deleteAllOnClose)
            {
                _deleteAllOnClose = false;
                _model.DeleteStoredReadings.Execute();
            }
            if (_showOnClose)
            {
                _showOnClose = false;
                try
                {
                    System.Diagnostics.Process.Start(Model.ImportDestinationPath);
                }
                catch (Exception err)
                {
                }
            }
        }

        private void OnImportCompletedSuccessfully()
        {

            OPMImportStatusDialog dialog = new OPMImportStatusDialog("Import Stored Data".Localize(), "Finished".Localize()) {Owner=this.GetParentWindow() };
            // ShowDialog blocks until the user closes the Finished dialog, so any deletion below
            // starts only afterwards.
            dialog.ShowDialog();

            // IsChecked is a nullable bool; comparing with true treats unchecked and indeterminate
            // alike as no.
            if (_deleteAfterImportChkBx.IsChecked == true)
            {
                // With a status dialog still open, the deletion waits for its Closed handler;
                // otherwise it runs now.
                if (_dialog != null)
                {
                    _deleteAllOnClose = true;
                }
                else
                {
                    _model.DeleteStoredReadings.Execute();
                }
            }
        }

        private void OnDeleteCompletedSuccessfully()
        {
            OPMImportStatusDialog dialog = new OPMImportStatusDialog("Delete Stored Data".Localize(), "Finished".Localize()) { Owner = this.GetParentWindow() };
            dialog.ShowDialog();
        }

        private void chooseFileBtn_Click(object sender, RoutedEventArgs e)
        {
            // The save dialog only picks the destination .opm file; AddExtension appends .opm when
            // the typed name lacks it. Cancel, or a missing Model, leaves the path unchanged.
            System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
            saveDialog.AutoUpgradeEnabled = true;
            saveDialog.AddExtension = true;
            saveDialog.Filter = "opm (*.opm)|*.opm";
            saveDialog.FilterIndex = 0;
            if(saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && Model != null)
            {
                Model.ImportDestinationPath = saveDialog.FileName;
            }
        }

        private void deleteDataBtn_PreviewClick(object sender, RoutedEventArgs e)
        {
            // Marking the preview event handled keeps the click from reaching the button, so the
            // delete goes ahead only after an Ok answer.
            MessageBoxResponse result = _msgBoxSvc.Show("DeleteStoredDataWarning".Localize(), MessageBoxResponse.OkCancel, MessageBoxType.Warning);
            if (result != MessageBoxResponse.Ok)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handling the tunnelling wheel event keeps the control under the pointer from reacting to
        /// the wheel.
        /// </summary>
        private void cmbBx_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

    }
}
