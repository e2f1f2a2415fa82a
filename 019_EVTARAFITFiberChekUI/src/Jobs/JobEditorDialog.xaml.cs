/*
 * Edits one job definition in a modal window, mainly the grid of cells, row labels and column
 * labels of its fiber map. Show attaches the model and blocks until the window closes, then
 * reports whether OK passed validation. A map wider or taller than 25 is not pushed into the grid
 * at once: Show keeps its definition in _deferredModel, the Model setter skips the grid, and the
 * Loaded handler fills the grid 500 ms later. Each grid layout refresh hides the glass pane and
 * dismisses the busy item. The row and column count boxes cap each other so their product stays
 * within 5000 cells.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.UI.Analytics;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
    // Job editor dialog control code behind
    public partial class JobEditorDialog : CustomWindow, IJobDefinitionEditorView
    {
        /// <summary>
        /// Used only by the import button, to ask the user for the workbook path.
        /// </summary>
        private IFileDialogService _fileDialogSvc;
        private IMessageBoxService _msgBoxSvc;
        private INotificationService _noteSvc;
        /// <summary>
        /// Busy notification posted while a large map is laid out; gridControl_LayoutRefreshed
        /// passes it by ref to TryDismissItem.
        /// </summary>
        private BusyItem _gridControlBusyItem;
        /// <summary>
        /// Value that Show returns after ShowDialog ends; only okayBtn_Click sets it to true, and
        /// only after validation finds no reportable error.
        /// </summary>
        private bool _commitChanges;
		private IJobDefinitionEditModel _model;
        /// <summary>
        /// Set by Show for large maps and cleared by the delayed Loaded callback; while it is
        /// non-null, the Model setter leaves the grid data alone.
        /// </summary>
        private IFiberMapDefinitionEditModel _deferredModel;

        public JobEditorDialog(ShellWindow owner, IFileDialogService fileDialogSvc, IMessageBoxService msgBoxSvc, INotificationService noteSvc)
        {
            InitializeComponent();

            this.Owner = owner;
            _fileDialogSvc = fileDialogSvc;
            _msgBoxSvc = msgBoxSvc;
            _noteSvc = noteSvc;

            // Removed again in OnClosed.
            this._gridControl.LayoutRefreshed += gridControl_LayoutRefreshed;

            // Using Loaded event as a trigger to fire layout event. This is a common technique used to ensure grid has successfully been laid out.
            this.Loaded += this_Loaded;
        }

		// Use this when binding to the view
		public IJobDefinitionEditModel Model
		{
			get
			{
				return _model;
			}
			set
			{
                // Detach from the old definition first, so a replaced model no longer pushes its
                // changes into this grid.
                if (_model != null)
                {
                    var definitionNotifyPropertyChanged = _model.FiberMapDefinition as INotifyPropertyChanged;
                    if (definitionNotifyPropertyChanged != null)
                    {
                        definitionNotifyPropertyChanged.PropertyChanged -= model_PropertyChanged;
                    }
                }

                _model = value;
                // The XAML bindings follow the model through DataContext; null clears them.
                this.DataContext = value;

                if (_model != null)
                {
                    // Only initialize data if the model is not being scheduled for deferred
                    // processing. Deferred processing is necessary when dialog is launched.
                    if (_deferredModel == null) 
                    {
                        _gridControl.CellData = _model.FiberMapDefinition.Cells;
                        _gridControl.ColumnHeaderData = _model.FiberMapDefinition.ColumnLabels;
                        _gridControl.RowHeaderData = _model.FiberMapDefinition.RowLabels;
                    }

                    // Subscribed even while deferred, so a label or cell change on the definition
                    // replaces the grid data at once.
                    INotifyPropertyChanged notifyPropertyChanged = _model.FiberMapDefinition as INotifyPropertyChanged;
                    if (notifyPropertyChanged != null)
                    {
                        notifyPropertyChanged.PropertyChanged += model_PropertyChanged;
                    }
                }
                else // Clear out
                {
                    // Reached when OnClosed sets Model to null, so the grid drops its references
                    // to the old data.
                    _gridControl.CellData = null;
                    _gridControl.ColumnHeaderData = null;
                    _gridControl.RowHeaderData = null;
                }
			}
		}

        private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {            
            // Each matching name hands the whole new collection to the grid; other property names
            // are ignored.
            switch (e.PropertyName)
            {
                case "ColumnLabels":
                    _gridControl.ColumnHeaderData = Model.FiberMapDefinition.ColumnLabels;
                    break;
                case "RowLabels":
                    _gridControl.RowHeaderData = Model.FiberMapDefinition.RowLabels;
                    break;
                case "Cells":
                    _gridControl.CellData = Model.FiberMapDefinition.Cells;
                    break;
            }
        }
        
        // Import from an Excel file
        private void excelImportBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileDialogParams fileDialogParams = new FileDialogParams();
            fileDialogParams.Filter = "Excel Files (*.xlsx, *.xls)|*.xlsx;*.xls";
         
            // A null path means the user cancelled, and nothing is imported.
            string filePath = _fileDialogSvc.GetOpenFilePath(fileDialogParams);

            if(filePath != null)
            {
                IDictionary<string,string> jobInfo;
                // Job info is merged before the map is checked, so it lands in the model even if
                // the map is then rejected: imported keys overwrite matching entries and other
                // entries stay.
                if (FiberMapExcelConverter.TryLoadJobInfoFromExcelFile(filePath, out jobInfo) &&
                    jobInfo != null)
                {
                    foreach (var kvp in jobInfo)
                    {
                        Model.JobInfo[kvp.Key] = kvp.Value;
                    }
                }

                FiberMapDefinition fiberMap;
                if (FiberMapExcelConverter.TryLoadFromExcelFile(filePath, out fiberMap))
                {
                    // Same 5000-cell cap the count boxes enforce; e.g. 100 x 50 = 5000 is
                    // accepted, 100 x 51 = 5100 is refused.
                    if ((fiberMap.ColumnCount * fiberMap.RowCount) > 5000)
                    {
                        _msgBoxSvc.Show(TranslationTables.Lookup("TestMapTooLargeError", 5000));
                        ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Test Map from Excel", "error_too large");
                    }
                    else if ((fiberMap.ColumnCount * fiberMap.RowCount) <= 0)
                    {
                        string err = "Failed to import Excel. It must contain at least one non-empty, text-only cell on the first sheet.";
                        _msgBoxSvc.Show(err);
                        ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Test Map from Excel", "error_zero cells");
                    }
                    else
                    {
                        // Tracks analytic events and sets some important custom meta data. We don't want to attach the actual name/value pairs of the job
                        // info because it could contain sensitive/private information. But, we do want some stats on which sheets being used.
                        var eventMetadata = new Dictionary<string, string>
                        {
                            { "ColCount", fiberMap.ColumnCount.ToInvariantString() },
                            { "RowCount", fiberMap.RowCount.ToInvariantString() }
                        };

                        if (jobInfo != null && jobInfo.Count > 0)
                        {
                            // Only key names are sent, capped at 15; e.g. 20 keys send the first
                            // 15 followed by ",...".
                            var limitedCountJobInfoKeys = String.Join(",", jobInfo.Keys.Take(15));
                            if (jobInfo.Keys.Count > 15)
                                limitedCountJobInfoKeys += ",...";
                            eventMetadata.Add("JobInfoKeys", limitedCountJobInfoKeys); 
                        }

                        ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Test Map from Excel", eventMetadata);
                    
                        // Copies into the existing definition object, so the reference is
                        // unchanged and the PropertyChanged subscription made in the Model setter
                        // stays attached.
                        Model.FiberMapDefinition.CopyFrom(fiberMap);

                        // For better user experience, show the BusyItem only if the map is
                        // large. Regular; size map should be processed with very low latency.
                        if (fiberMap.ColumnCount > 25 || fiberMap.RowCount > 25)
                        {
                            _glassPane.Show();
                            _gridControlBusyItem = _noteSvc.PostBusyItem("JobEditorDialog.LayoutGridControl");
                        }

                        // The grid is reassigned explicitly whether or not CopyFrom raised change
                        // notifications.
                        _gridControl.CellData = Model.FiberMapDefinition.Cells;
                        _gridControl.ColumnHeaderData = Model.FiberMapDefinition.ColumnLabels;
                        _gridControl.RowHeaderData = Model.FiberMapDefinition.RowLabels;

                        // A user-typed name is kept; only an empty name is filled from the file,
                        // e.g. "RackA.xlsx" gives "RackA".
                        if (Model.Name.IsNullOrEmpty())
                            Model.Name = Path.GetFileNameWithoutExtension(filePath);
                    }
                }
                else
                {
                    _msgBoxSvc.Show("ExcelImportFailedError".Localize());
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Test Map from Excel", "error_failed to import");
                }
            }
        }

        /// <summary>
        /// Runs after every layout refresh, including small maps where no busy item was posted.
        /// </summary>
        private void gridControl_LayoutRefreshed(object sender, EventArgs e)
        {
            _noteSvc.TryDismissItem(ref _gridControlBusyItem);
			_glassPane.Hide();
        }
    
        private void this_Loaded(object sender, EventArgs e)
        {
            // This is the second half of deferring layout processing. The first half
            // is in the Show method.
            if (_deferredModel != null)
            {
                // Waits 500 ms after Loaded, so the grid digests a large map only once the window
                // is on screen.
                this.Dispatcher.DelayInvoke(() =>
                {
                    // Launch job editor dialog typically takes some time. It may take 0.5 - 1 second for the dialog to
                    // render on screen with animation. To avoid grid digesting data before dialog is shown on screen,
                    // try to put a time buffer.

                    _gridControl.CellData = _deferredModel.Cells;
                    _gridControl.ColumnHeaderData = _deferredModel.ColumnLabels;
                    _gridControl.RowHeaderData = _deferredModel.RowLabels;

                    // Cleared so that later Model assignments fill the grid directly again.
                    _deferredModel = null;
                }, 500);
            }

        }

        private void okayBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string errMsg = null;

            // Codes are checked in a fixed order and only the first match is shown; an error code
            // outside these four leaves errMsg null, so the dialog still commits.
            var errors = Model.GetErrors();
            if (errors.Length > 0)
            {
                if (errors.Contains(JobDefinitionEditModel.ErrorCode.NameMissing))
                    errMsg = "JobDefNoNameError".Localize();
                else if (errors.Contains(JobDefinitionEditModel.ErrorCode.NameAlreadyExists))
                    errMsg = "JobDefNameExistsError".Localize();
                else if (errors.Contains(JobDefinitionEditModel.ErrorCode.NameTooLong))
                    errMsg = TranslationTables.Lookup("JobDefNameTooLongError", 100);
                else if (errors.Contains(JobDefinitionEditModel.ErrorCode.EmptyFiberMap))
                    errMsg = "EmptyTestMapError".Localize();
            }

            if (errMsg != null)
            {
                e.Handled = true;
                _msgBoxSvc.Show(errMsg);

                // Focus is queued at Background priority so it runs after the current click
                // handling; it goes to the name box for every message, the empty-map message
                // included.
                this.Dispatcher.BeginInvoke((Action)(() => 
                {
                    _nameTxtBx.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                // Set before Close because Show reads it as soon as ShowDialog returns.
                _commitChanges = true;
                this.Close();
            }
        }

        private void cancelBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _commitChanges = false;
            this.Close();
        }

        /// <summary>
        /// Setting Model to null detaches the definition handler and clears the grid data.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
			this._gridControl.LayoutRefreshed -= gridControl_LayoutRefreshed;

			this.Model = null;
        }

        #region IJobDefinitionEditorView-specific Methods
        /// <summary>
        /// Returns true only if OK closed the window after passing validation.
        /// </summary>
        public bool Show(IJobDefinitionEditModel model)
        {
            // A null model skips deferral and reaches the setter's clearing branch.
            if (model != null &&
                (model.FiberMapDefinition.ColumnCount > 25 || model.FiberMapDefinition.RowCount > 25))
            {
				_glassPane.Show();
				_gridControlBusyItem = _noteSvc.PostBusyItem("JobEditorDialog.LayoutGridControl");

                // By holding on ref we can digest data and render grid when dialog is loaded 
                // on screen rather than holding on rendering grid while launching dialog.
                _deferredModel = model.FiberMapDefinition; 
            }

			// Assigned after _deferredModel so the setter sees it and skips the immediate grid
			// fill.
			this.Model = model;

			ActivityMonitor.Instance.TrackPageView(PageNames.JobEditorDialog);
			this.ShowDialog();

            return _commitChanges;
        }
        #endregion

        private void colCountBox_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // Defaults to 1 for an empty or non-positive value so the division never divides by
            // zero; e.g. 40 columns cap rows at 5000 / 40 = 125.
            Int32 colCount = 1;
            if (_colCountBox.Value.HasValue)
            {
                if (_colCountBox.Value.Value > 0)
                {
                    colCount = _colCountBox.Value.Value;
                }
            }

            _rowCountBox.Maximum = 5000 / colCount;
            System.Console.WriteLine("RowCountMax " + _rowCountBox.Maximum.ToString());
        }

        private void rowCountBox_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            Int32 rowCount = 1;
            if (_rowCountBox.Value.HasValue)
            {
                if (_rowCountBox.Value.Value > 0)
                {
                    rowCount = _rowCountBox.Value.Value;
                }
            }

            // Integer division rounds down; e.g. 30 rows cap columns at 166, and 30 x 166 = 4980
            // stays under 5000.
            _colCountBox.Maximum = 5000 / rowCount;
            System.Console.WriteLine("ColCountMax " + _colCountBox.Maximum.ToString());
        }
    }
}
