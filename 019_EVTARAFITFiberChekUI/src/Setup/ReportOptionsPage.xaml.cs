/*
 * Binds the report options page to a ReportOptionsSetup model taken from its DataContext. Setting
 * Model moves the ValidationFailed subscription from the old model to the new one and checks one
 * of three format radio buttons based on the stored settings. The radio buttons' Checked handler
 * then writes the chosen format back into those settings. Each validation failure shows an error
 * message box, and a failed folder setting also moves focus to the folder box. The other handlers
 * choose the report folder, limit numeric input to native digits, and scroll the enclosing
 * ScrollViewer down the first time the advanced section expands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for ReportOptionsPage.xaml
    /// </summary>
    public partial class ReportOptionsPage : UserControl
    {
        /// <summary>
        /// Kept so that its ValidationFailed handler can be removed when the model is replaced.
        /// </summary>
        private ReportOptionsSetup _model;
        /// <summary>
        /// Set after the first scroll, so later expansions leave the scroll position alone for the
        /// life of the page.
        /// </summary>
        private bool _scrolledToBottom = false;

        public ReportOptionsPage()
        {
            InitializeComponent();
            this.DataContextChanged += this_DataContextChanged;
        }

        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a ReportOptionsSetup sets Model to null, which unhooks the
            // previous model.
            Model = e.NewValue as ReportOptionsSetup;
        }

        /// <summary>
        /// FCProEnvironment is checked for the BT Edition; when it is set and the settings enable
        /// the Open ReachXml report, that radio button is selected rather than a Format Option.
        /// </summary>
        public ReportOptionsSetup Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Assigning the same instance again does nothing, so the handler is never attached
                // twice and the radio buttons are not reset.
                if (!ReferenceEquals(_model, value))
                {
                    if (_model != null)
                    {
                        _model.ValidationFailed -= model_ValidationFailed;
                    }

                    _model = value;

                    if (_model != null)
                    {
                        _model.ValidationFailed += model_ValidationFailed;

                        // The AlmeTraXml choice takes precedence over Format, which keeps its
                        // stored value; any format other than Html selects PDF.
                        if (FCProEnvironment.IsBTEdition && _model.Settings.EnableEldeLorXml)
                        {
                                // _model is already assigned at this point, so any Checked handler
                                // that reacts to this change sees the new model.
                                almeTraXmlRadBtn.IsChecked = true;
                        }
                        else if (_model.Settings.Format == ReportFormat.Html)
                        {
                            htmlFormatRadBtn.IsChecked = true;
                        }
                        else
                        {
                            pdfFormatRadBtn.IsChecked = true;
                        }
                    }
                }
            }
        }

        private void model_ValidationFailed(object sender, Applications.ValidationFailedEventArgs e)
        {
            // One modal box is shown per failed item, in order. The cast throws
            // InvalidCastException if the current Application does not implement
            // IMessageBoxService.
            foreach (var failedItem in e.FailedItems)
            {
                ((Applications.IMessageBoxService)System.Windows.Application.Current).Show(failedItem.ErrorMessage, "", Applications.MessageBoxResponse.OK, Applications.MessageBoxType.Error);

                if (failedItem.PropertyName == "Settings.Folder")
                {
                    // Focus is queued at Background priority, so it runs after the current event
                    // processing instead of inside the validation callback.
                    this.Dispatcher.BeginInvoke(new Action(()=>
                    {
                        folderTxtBx.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        private void chooseFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            dlg.ShowNewFolderButton = true;

            // Walks up from the stored folder to the nearest existing ancestor. For example,
            // C:\Reports\Site\Run with only C:\Reports present preselects C:\Reports. If no level
            // exists, no path is preselected.
            if (!string.IsNullOrEmpty(this.Model.Settings.Folder))
            {
                var folder = new System.IO.DirectoryInfo(this.Model.Settings.Folder);
                while (folder != null && !folder.Exists)
                {
                    folder = folder.Parent;
                }
                if (folder != null)
                {
                    dlg.SelectedPath = folder.FullName;
                }
            }

            var dialogResult = dlg.ShowDialog();

            // The result is logged whatever the user chose, but Folder changes only on OK.
            FTreeNode.Logger.Info("FolderBrowserDialog: Result={0}, Path=\"{1}\"", dialogResult, dlg.SelectedPath);

            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                this.Model.Settings.Folder = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// NativeDigits holds ten single-digit strings for the current culture. Any input that is
        /// not exactly one of them is rejected, including signs, separators and text longer than
        /// one character.
        /// </summary>
        private void numberBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!System.Globalization.NumberFormatInfo.CurrentInfo.NativeDigits.Contains(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shared by all three format radio buttons, and ignored until a model exists.
        /// </summary>
        private void formatRadBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (this._model == null)
                return;

            if (almeTraXmlRadBtn.IsChecked == true)
            {
                _model.Settings.EnableEldeLorXml = true;
                // Choosing AlmeTraXml also forces related settings, and choosing another format
                // afterwards does not restore them.
                _model.Settings.DisplayAfterArchive = ReportDisplay.New;
                _model.Settings.SaveSupportFiles = false;

                // BT Mode doesn't do archive and viewing report on archive directory
                _model.Settings.EnableScratchView = false;

            }         
           else
            {
                // Leaving AlmeTraXml clears only its flag; DisplayAfterArchive, SaveSupportFiles
                // and EnableScratchView keep the values set above.
                _model.Settings.EnableEldeLorXml = false;
                // If neither the html nor the pdf button is checked, Format keeps its stored value
                // and only the XML flag is cleared.
                if (htmlFormatRadBtn.IsChecked == true)
                {
                    _model.Settings.Format = ReportFormat.Html;
                }
                else if (pdfFormatRadBtn.IsChecked == true)
                {
                    _model.Settings.Format = ReportFormat.Pdf;
                }
            }
        }
        



        /// <summary>
        /// Scrolls only on the first expansion, even if the model is later replaced. If no
        /// ScrollViewer encloses the page, the flag is still set and no scroll is tried again.
        /// </summary>
        private void advancedExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (!_scrolledToBottom)
            {
                //find my own ScrollViewer in my parent hierarchy
                var scrollViewer = this.VisualAncestors().OfType<ScrollViewer>().FirstOrDefault();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToBottom();
                }
                _scrolledToBottom = true;
            }
        }


    }
}
