/*
 * Code-behind for the ORCA import panel, plus a summing converter for its bindings. The
 * constructor sets two persisted checkboxes to checked when no value is stored. The injected Model
 * becomes the DataContext, has its import, delete and completion events subscribed, and is bound
 * two-way to the only-new-data checkbox. An import in progress opens a non-modal status dialog.
 * When an import ends, the destination path is opened, and after a completed import the stored
 * data is deleted, each when its box is checked. While the status dialog is open, those actions
 * are recorded in flags and carried out by dialog_Closed.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.DotNetCommons;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Applications.Utils;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    /// <summary>
    /// Interaction logic for Import
    /// </summary>
    public partial class OrcaImportView : UserControl
    {
        IOrcaImportWorkflow _orcaModel;
        /// <summary>
        /// Current non-modal import status dialog, or null; a non-null value makes follow-up
        /// actions wait for dialog_Closed.
        /// </summary>
        CommonStatusDialog _dialog;
        IMessageBoxService _msgBoxSvc;
        /// <summary>
        /// Keeps the two-way link between the only-new-data checkbox and the workflow's
        /// ImportOnlyNewData.
        /// </summary>
        PropertyBinder _propertyBinder;
        IRuntimePropertyScope _runtimeProps;
        IUnityContainer _container;
        private Window _window;
        private bool _deleteAllOnClose = false;
        private bool _showFilesOnClose = false;

        /// <summary>
        /// Initializes a new instance of the OrcaImport class.
        /// </summary>        
        public OrcaImportView(IMessageBoxService msgBoxSvc, IRuntimePropertyScope runtimeProps, IUnityContainer container)
            : base()
        {
            ReferenceCounter.AddReference(this);

            this.InitializeComponent();
            _msgBoxSvc = msgBoxSvc;
            _runtimeProps = runtimeProps;
            _container = container;
            // No stored value shows up as null or UnsetValue; only then is the setting saved as
            // true and the box checked, so a false stored in an earlier session is left alone.
            if (PersistentProperties.GetValue("orcaOnlyNewDataChkBx", ToggleButton.IsCheckedProperty) == null || PersistentProperties.GetValue("orcaOnlyNewDataChkBx", ToggleButton.IsCheckedProperty) == DependencyProperty.UnsetValue)
            {
                PersistentProperties.SetValue("orcaOnlyNewDataChkBx", ToggleButton.IsCheckedProperty, true);
                _onlyNewDataChkBx.IsChecked = true;
            }
            if (PersistentProperties.GetValue("orcaShowAfterImportChkBx", ToggleButton.IsCheckedProperty) == null || PersistentProperties.GetValue("orcaShowAfterImportChkBx", ToggleButton.IsCheckedProperty) == DependencyProperty.UnsetValue)
            {
                PersistentProperties.SetValue("orcaShowAfterImportChkBx", ToggleButton.IsCheckedProperty, true);
                _showAfterImportChkBx.IsChecked = true;
            }
        }

        [Dependency]
        public IOrcaImportWorkflow Model
        {
            get
            {
                return _orcaModel;
            }
            set
            {
                if (_orcaModel != value)
                {
                    _orcaModel = value;
                    // Each newly assigned instance gets these handlers and a fresh binder tying
                    // the checkbox's IsChecked to ImportOnlyNewData in both directions.
                    _orcaModel.ImportStatusUpdated += model_ImportStatusUpdated;
                    _orcaModel.DeleteStatusUpdated += model_DeleteStatusUpdated;
                    _orcaModel.ImportCompletedSuccessfully += OnImportCompletedSuccessfully;
                    DataContext = value;

                    _propertyBinder = new PropertyBinder(_onlyNewDataChkBx, ToggleButton.IsCheckedProperty.Name, _orcaModel, "ImportOnlyNewData", PropertyBinderMode.TwoWay);
                }
            }
        }        

        void model_ImportStatusUpdated(object sender, ImportEventArgs e)
        {

            switch (e.Status)
            {
                case DataOperationStatus.InProgress:
                    // The earlier dialog's Closed handler is detached before closing it; otherwise
                    // dialog_Closed would run for it and carry out any deferred open or delete too
                    // early.
                    if (_dialog != null)
                    {
                        _dialog.Closed -= new EventHandler(dialog_Closed);
                        _dialog.Close();
                    }
                    _dialog = new ImportStatusDialog(_orcaModel);
                    _dialog.Closed += new EventHandler(dialog_Closed);
                    _dialog.Owner = this.GetParentWindow();
                    _dialog.Show();
                  break;
                // Success and Failure are handled alike: the destination opens now, or after the
                // status dialog closes if one is open.
                case DataOperationStatus.Success:
                case DataOperationStatus.Failure:
                    if (_showAfterImportChkBx.IsChecked == true)
                    {
                        if (_dialog != null)
                        {
                            _showFilesOnClose = true;
                        }
                        else
                        {
                            try
                            {
                                // Process.Start hands the path to the shell, which opens it with
                                // its default handler.
                                System.Diagnostics.Process.Start(Model.ImportDestinationPath);
                            }
                            catch (Exception err)
                            {

                            }
                        }
                    }
                    break;
            }
        }

        void dialog_Closed(object sender, EventArgs e)
        {
            _dialog.Closed -= new EventHandler(dialog_Closed);
            _dialog = null;

            // Opening the files comes before the deferred delete.
            if (_showFilesOnClose)
            {
                _showFilesOnClose = false;
                try
                {
                    System.Diagnostics.Process.Start(Model.ImportDestinationPath);
                }
                catch (Exception err)
                {
                }
            }
            if (_deleteAllOnClose)
            {
                _deleteAllOnClose = false;
                _orcaModel.DeleteAllStoredData.Execute();
            }
         }

        void model_DeleteStatusUpdated(object sender, ImportEventArgs e)
        {
            switch (e.Status)
            {
                case DataOperationStatus.InProgress:
                    // The delete dialog is shown non-modal and is not tracked, so it delays
                    // nothing; the Success and Failure branches do nothing here.
                    new DeleteStatusDialog(_orcaModel) { Owner = this.GetParentWindow() }.Show();
                    break;
                case DataOperationStatus.Success:
                    break;
                case DataOperationStatus.Failure:
                    break;
            }
        }

        private void OnImportCompletedSuccessfully()
        {

            // Same choice as for a finished import: open now, or flag it for dialog_Closed while a
            // status dialog is open.
            if (_showAfterImportChkBx.IsChecked == true)
            {
                if (_dialog != null)
                {
                    _showFilesOnClose = true;
                }
                else
                {
                    try
                    {
                        System.Diagnostics.Process.Start(Model.ImportDestinationPath);
                    }
                    catch (Exception err)
                    {

                    }
                }
            }

            if (_deleteAfterImportChkBx.IsChecked == true) 
            {
                // The runtime property is set before the deletion is either run or deferred.
                _runtimeProps.SetProperty(true, "OrcaDeleteAllAfterImport");
                if (_dialog != null)
                {
                    _deleteAllOnClose = true;
                }
                else
                {
                    _orcaModel.DeleteAllStoredData.Execute();
                }
            }

        }
        private void chooseFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            // Opens the browser at the parent of the current destination. GetParent returns null
            // for a root path, and the root itself is then used.
            System.IO.DirectoryInfo parentDir = System.IO.Directory.GetParent(_orcaModel.ImportDestinationPath);
            string pth = parentDir != null ? parentDir.FullName : _orcaModel.ImportDestinationPath;
            // SelectedPath is preset only for a folder that exists; Cancel leaves the destination
            // unchanged.
            if (System.IO.Directory.Exists(pth))
            {
                dialog.SelectedPath = pth;
            }
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _orcaModel.ImportDestinationPath = dialog.SelectedPath;
            }
        }

        private void deleteDataBtn_PreviewClick(object sender, RoutedEventArgs e)
        {
            // A Cancel answer marks the preview handled, which keeps the click from reaching the
            // button and the delete from running.
            MessageBoxResponse result = _msgBoxSvc.Show("DeleteStoredDataWarning".Localize(), MessageBoxResponse.OkCancel, MessageBoxType.Warning);
            if (result != MessageBoxResponse.Ok)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Swallows the wheel so the control under the pointer does not react to it.
        /// </summary>
        private void cmbBx_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Sums the int values of a multi-binding for display. Non-int entries, nulls included, are
    /// skipped, so {3, "x", 4, null} gives "7", and a null array gives "0". The text uses the
    /// invariant culture, and ConvertBack throws, so the converter suits only one-way bindings.
    /// </summary>
    class SumConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return "0";
            return values.OfType<int>().Sum().ToString(CultureInfo.InvariantCulture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
