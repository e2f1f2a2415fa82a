using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Properties;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application.Settings;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for CalibrationsSetupPage.xaml
    /// </summary>
    public partial class CalibrationsSetupPage : UserControl
    {
        ICalibrationsSetup _model;
        IMessageBoxService _msgBoxSvc;
        IFileDialogService _fileDialogSvc;
        Key _prevKey = Key.None;

        public CalibrationsSetupPage(IMessageBoxService msgBoxSvc, IFileDialogService fileDialogSvc)
        {
            this.InitializeComponent();
            _msgBoxSvc = msgBoxSvc;            
            _fileDialogSvc = fileDialogSvc;
            // Any DataContext set from outside goes through Model so the conflict handler is moved
            // to the new model. A context that is not an ICalibrationsSetup gives a null Model.
            this.DataContextChanged += (o, e) =>
                {
                    Model = e.NewValue as ICalibrationsSetup;                    
                };
        }
                
        /// <summary>
        /// Items are wider than their visible columns, so a double click in the blank area to the
        /// right still edits. This avoids making users single-click first.
        /// </summary>
        void calibration_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Kick off edit operation.  The calibration list is designed so that each item is wider than the # of columns actually being shown.
            // This is designed so that the user can double click in the area to the right of the CalibrationId when editing.  Otherwise it would
            // trigger this before a single click, and it was much better this way(and it generally bothered users to single click, as if they were
            // deselecting something to then double click to "edit".
            if (Model != null)
            {
                Model.EditCalibration.Execute();
            }
        }

        public ICalibrationsSetup Model
        {
            get { return _model; }
            set
            {
                // Unhooks the old model before switching, so a replaced model never raises dialogs
                // on this page. Setting DataContext here re-enters through DataContextChanged, and
                // the equality check ends that loop.
                if (_model != value)
                {
                    if (_model != null)
                    {
                        _model.ImportCalibrationConflict -= new EventHandler<NameConflictEventArgs>(model_ImportCalibrationConflict);
                    }
                    _model = value;
                    this.DataContext = value;
                    if (_model != null)
                    {
                        _model.ImportCalibrationConflict += new EventHandler<NameConflictEventArgs>(model_ImportCalibrationConflict);
                    }
                }
            }
        }

        /// <summary>
        /// Raised once for each clashing name during import and blocks on a modal dialog. The
        /// user's choice and the repeat flag are written back into the event args for the model to
        /// read. When the page has no parent Window the dialog has no owner.
        /// </summary>
        void model_ImportCalibrationConflict(object sender, NameConflictEventArgs e)
        {
            var dlg = new ImportCalibrationConflictDialog();
            dlg.FileName = e.Name;
            dlg.FileNameRenamed = e.NameRenamed;
            dlg.RemainingConflictCount = e.RemainingConflictCount;            
            dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            dlg.ShowDialog();
            e.Resolution = dlg.Resolution;
            e.RepeatResolution = dlg.RepeatResolution;            
        }
    }

    class ImportCalibrationConflictDialog : NameConflictDialog
    {
        public override string MainMessage
        {
            get { return "ImportCalConflict_Message1".Localize() ; }
        }

        public override string ReplaceText
        {
            get { return "ImportCalConflict_Message2".Localize(); }
        }

        public override string SkipText
        {
            get { return "ImportCalConflict_Message3".Localize(); }
        }

        public override string RenameText
        {
            get { return "ImportCalConflict_Message4".Localize(); }
        }

        public override string CancelAllText
        {
            get { return "Cancel all imports.".Localize(); }
        }
    }
}
