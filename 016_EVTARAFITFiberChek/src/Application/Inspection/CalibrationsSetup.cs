/*
 * Backs a device setup page for one microscope's calibrations. The constructor wires eight
 * commands to private Impl methods and fills the chooser from the microscope. Edits run on a clone
 * and are copied back with CopyFrom; new calibrations and imports are added to the chooser;
 * deletions collect in _deleted; MadeCalibrationEdits marks any change. CommitChanges then hands
 * kept and deleted calibrations to the microscope as an ICalibrationStore. Actions that change
 * calibrations pass CheckPassword, whose success is remembered for the page; the partial
 * ShowCalibrationEditor has its body in the Editor part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// The calibration page of a device setup: the microscope's calibrations split into inactive
    /// (left) and active (right) lists, with commands to add, copy, edit, delete, import and export
    /// them and to guard them with a password. Edits are held here and written to the microscope's
    /// calibration store when the setup commits.
    /// </summary>
    public partial class CalibrationsSetup : SetupGroup, ICalibrationsSetup
    {
        #region Fields
        /// <summary>
        /// Used as an IMicroscope by the editor and as an ICalibrationStore by CommitChanges.
        /// </summary>
        private readonly MicroscopeBase _microscope;
        private readonly IUnityContainer _container;
        private readonly IMessageBoxService _msgBoxSvc;
        private readonly IFileDialogService _fileDialogSvc;
        private readonly CalibrationChooser _chooser;
        /// <summary>
        /// Calibrations removed since the last commit; CommitChanges passes them to the store and
        /// clears them.
        /// </summary>
        private readonly List<Calibration> _deleted = new List<Calibration>();
        private readonly CATActionCommand _newCmd, _duplicateCmd, _editCmd, _deleteCmd, _addPasswordCmd,
            _removePasswordCmd, _exportCmd, _importCmd;
        /// <summary>
        /// Once true, CheckPassword stops prompting; adding a password sets it too.
        /// </summary>
        private bool _passwordVerified;
        #endregion

        #region Life Cycle
        public CalibrationsSetup(LocalizedString name, MicroscopeBase microscope, IUnityContainer container,
                IMessageBoxService msgBoxSvc, IFileDialogService fileDialogSvc, IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base(name, eventSvc, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            if (loggerFactory == null)
                loggerFactory = new NullLoggerFactory();
            ILogger commandLogger = loggerFactory.CreateLogger("CalibrationsSetup.Command");

            _microscope = microscope;
            _container = container;
            _msgBoxSvc = msgBoxSvc;
            _fileDialogSvc = fileDialogSvc;
            _chooser = new CalibrationChooser();
            // Republishes the chooser's selection as SelectedCalibration, the property the
            // can-execute evaluators below listen to.
            _chooser.PropertyChanged += (o, e) => { if (e.PropertyName == "SelectedItem") NotifyPropertyChanged("SelectedCalibration"); };

            _newCmd = new CATActionCommand(this, "NewCalibration", NewCalibrationImpl, commandLogger);
            _duplicateCmd = new CATActionCommand(this, "DuplicateCalibration", DuplicateCalibrationImpl, commandLogger);
            _editCmd = new CATActionCommand(this, "EditCalibration", EditCalibrationImpl, commandLogger);
            _deleteCmd = new CATActionCommand(this, "DeleteCalibration", DeleteCalibrationImpl, commandLogger);
            _addPasswordCmd = new CATActionCommand(this, "AddPasswordProtection", AddPasswordProtectionImpl, commandLogger);
            _removePasswordCmd = new CATActionCommand(this, "RemovePasswordProtection", RemovePasswordProtectionImpl, commandLogger);
            _exportCmd = new CATActionCommand(this, "ExportCalibrations", ExportCalibrationsImpl, commandLogger);
            _importCmd = new CATActionCommand(this, "ImportCalibrations", ImportCalibrationsImpl, commandLogger);

            // Commands on one calibration need a selection.
            foreach (var cmd in new[] { _duplicateCmd, _editCmd, _deleteCmd })
            {
                var eval = new PropertyEvaluator<bool>();
                eval.EvaluateFunction = () => SelectedCalibration != null;
                eval.AddPropertyTrigger(this, "SelectedCalibration");
                cmd.ConfigureCanExecuteStrategy(eval);
            }

            // Loads the microscope's calibrations into the inactive and active lists.
            _chooser.RebuildCollections(_microscope.GetCalibrations());
        }
        #endregion

        #region ICalibrationsSetup Members
        public ILeftRightChooser<Calibration> Chooser { get { return _chooser; } }

        public Calibration SelectedCalibration { get { return _chooser.SelectedItem; } }

        public ICATCommand NewCalibration { get { return _newCmd; } }
        public ICATCommand DuplicateCalibration { get { return _duplicateCmd; } }
        public ICATCommand EditCalibration { get { return _editCmd; } }
        public ICATCommand DeleteCalibration { get { return _deleteCmd; } }
        public ICATCommand AddPasswordProtection { get { return _addPasswordCmd; } }
        public ICATCommand RemovePasswordProtection { get { return _removePasswordCmd; } }
        public ICATCommand ExportCalibrations { get { return _exportCmd; } }
        public ICATCommand ImportCalibrations { get { return _importCmd; } }

        /// <summary>
        /// Set by edits, deletions and imports, and also by CommitChanges; nothing here sets it
        /// back to false.
        /// </summary>
        public bool MadeCalibrationEdits { get; private set; }

        /// <summary>
        /// The calibrations one microscope keeps active at a time.
        /// </summary>
        public int MaxNumActiveCalibrations { get { return 8; } }

        public event EventHandler<NameConflictEventArgs> ImportCalibrationConflict;
        #endregion

        #region Methods
        /// <summary>
        /// Writes the kept calibrations (with their list order and active flags) and the deleted
        /// ones to the microscope's store.
        /// </summary>
        public override void CommitChanges()
        {
            // Nothing is written when neither a calibration nor the lists changed.
            if (!MadeCalibrationEdits && !_chooser.CollectionsChanged)
                return;
            // Must run before the store receives the list, so the order and active flags it writes
            // are current.
            _chooser.ApplyIndicesAndActiveFlags();
            ((ICalibrationStore)_microscope).CommitChanges(AllCalibrations().ToList(), _deleted.ToList());
            // Cleared so a later commit does not delete the same calibrations again.
            _deleted.Clear();
            MadeCalibrationEdits = true;
        }

        private IEnumerable<Calibration> AllCalibrations()
        {
            // Inactive calibrations first, then active ones.
            return _chooser.LeftItems.Concat(_chooser.RightItems);
        }

        private IEnumerable<string> ExistingNames(Calibration except)
        {
            // Compares by reference; passing the edited calibration lets it keep its own name, and
            // null returns every name.
            return AllCalibrations().Where(c => c != except).Select(c => c.Name).ToList();
        }

        /// <summary>
        /// A protected microscope asks for its password once per page.
        /// </summary>
        private bool CheckPassword()
        {
            // Passes without prompting when no password is set or it was already verified on this
            // page.
            if (_passwordVerified || !FCProCore.DB.HasCalibrationsPassword(_microscope.FullName))
                return true;
            // A failed verification leaves the flag false, so the next protected action asks
            // again.
            _passwordVerified = _container.Resolve<IVerifyPassword>().DoVerify(
                FCProCore.DB.GetCalibrationsPasswordHash(_microscope.FullName), _microscope.FullName);
            return _passwordVerified;
        }

        /// <summary>
        /// Shows the calibration editor for a copy; when the user accepts, the copy is added (or
        /// copied back over the original).
        /// </summary>
        private void Edit(Calibration original, Calibration copy)
        {
            bool saved = false;
            // The editor works on the copy, so a cancel leaves the original untouched.
            ShowCalibrationEditor(copy, ExistingNames(original), ref saved);
            if (!saved)
                return;
            if (original == null)
            {
                copy.Metadata.MicroscopeName = _microscope.FullName;
                // A new calibration goes active while fewer than 8 are active; with 8 active it
                // goes to the inactive list.
                if (_chooser.RightItems.Count < MaxNumActiveCalibrations)
                    _chooser.AddRightItem(copy);
                else
                    _chooser.AddLeftItem(copy);
            }
            else
            {
                // The original instance is updated in place, so it keeps its list and position.
                original.CopyFrom(copy);
            }
            MadeCalibrationEdits = true;
        }

        /// <summary>
        /// Opens the calibration editor (CalEditorProvider and ICalibrationEditorView) on the
        /// calibration; sets saved when the user accepts.
        /// </summary>
        partial void ShowCalibrationEditor(Calibration cal, IEnumerable<string> existingNames, ref bool saved);

        private void NewCalibrationImpl()
        {
            if (CheckPassword())
                Edit(null, new Calibration());
        }

        private void DuplicateCalibrationImpl()
        {
            var source = SelectedCalibration;
            if (source == null || !CheckPassword())
                return;
            var copy = source.Clone();
            // The duplicate is marked as a copy of the source and then added as a new calibration.
            copy.Metadata.IsCopy = true;
            copy.Metadata.OriginalName = source.Name;
            Edit(null, copy);
        }

        private void EditCalibrationImpl()
        {
            var cal = SelectedCalibration;
            if (cal != null && CheckPassword())
                Edit(cal, cal.Clone());
        }

        private void DeleteCalibrationImpl()
        {
            var cal = SelectedCalibration;
            if (cal == null || !CheckPassword())
                return;
            // Deletion needs a Yes; any other answer leaves the calibration in place.
            if (_msgBoxSvc.Show("Delete calibration \"" + cal.Name + "\"?", MessageBoxResponse.YesNo, MessageBoxType.Question) != MessageBoxResponse.Yes)
                return;
            if (_chooser.LeftItems.Contains(cal))
                _chooser.RemoveLeftItem(cal);
            else
                _chooser.RemoveRightItem(cal);
            // The store removes it only at commit.
            _deleted.Add(cal);
            MadeCalibrationEdits = true;
        }

        private void AddPasswordProtectionImpl()
        {
            string hash;
            // Adding needs no password check because none exists yet.
            if (FCProCore.DB.HasCalibrationsPassword(_microscope.FullName))
                return;
            if (_container.Resolve<IAddPasswordProtection>().GetPassword(_microscope.FullName, out hash))
            {
                FCProCore.DB.AddCalibrationPassword(_microscope.FullName, hash);
                // The user who just set the password is not asked for it again on this page.
                _passwordVerified = true;
            }
        }

        private void RemovePasswordProtectionImpl()
        {
            // Removing requires the current password to be verified first.
            if (FCProCore.DB.HasCalibrationsPassword(_microscope.FullName) && CheckPassword())
                FCProCore.DB.RemoveCalibrationPassword(_microscope.FullName);
        }

        /// <summary>
        /// Writes every calibration of this page to one XML file.
        /// </summary>
        private void ExportCalibrationsImpl()
        {
            string path = _fileDialogSvc.GetSaveFilePath(new FileDialogParams { Filter = FileDialogFilters.XmlFiles });
            if (string.IsNullOrEmpty(path))
                return;
            // Export does not ask for the password; Import reads back the Calibration children of
            // this root.
            new XElement("Calibrations", AllCalibrations().Select(c => c.ToXElement())).Save(path);
        }

        /// <summary>
        /// Reads calibrations written by Export; a name already present is settled through
        /// ImportCalibrationConflict (replace, skip, rename or cancel the rest).
        /// </summary>
        private void ImportCalibrationsImpl()
        {
            string path = _fileDialogSvc.GetOpenFilePath(new FileDialogParams { Filter = FileDialogFilters.XmlFiles });
            if (string.IsNullOrEmpty(path) || !CheckPassword())
                return;
            var imported = XElement.Load(path).Elements("Calibration").Select(e =>
            {
                var c = new Calibration();
                c.FromXElement(e);
                // Imported calibrations are bound to this microscope whatever the file says.
                c.Metadata.MicroscopeName = _microscope.FullName;
                return c;
            }).ToList();
            // Names compare ignoring case, and names added during the loop count too.
            var names = new HashSet<string>(ExistingNames(null), StringComparer.OrdinalIgnoreCase);
            // Counted once against existing names; each raised event receives the conflicts still
            // left after it, so with 3 conflicts the first event gets 2.
            int conflicts = imported.Count(c => names.Contains(c.Name));
            NameConflictResolution? repeat = null;
            foreach (var cal in imported)
            {
                if (names.Contains(cal.Name))
                {
                    string renamed = cal.Name;
                    // Tries "Cal (2)", "Cal (3)" and so on until free; with "Cal" and "Cal (2)"
                    // taken the suggestion is "Cal (3)".
                    for (int i = 2; names.Contains(renamed); i++)
                        renamed = cal.Name + " (" + i + ")";
                    // Without a handler, or once the user chose to repeat an answer, no event is
                    // raised and that answer, by default Rename, is used.
                    var resolution = repeat ?? NameConflictResolution.Rename;
                    if (repeat == null && ImportCalibrationConflict != null)
                    {
                        var args = new NameConflictEventArgs(cal.Name, renamed, --conflicts);
                        ImportCalibrationConflict(this, args);
                        resolution = args.Resolution;
                        if (args.RepeatResolution)
                            repeat = resolution;
                    }
                    // Calibrations imported before a cancel stay in the lists.
                    if (resolution == NameConflictResolution.CancelAll)
                        break;
                    if (resolution == NameConflictResolution.Skip)
                        continue;
                    if (resolution == NameConflictResolution.Rename)
                        cal.Name = renamed;
                    else
                    {
                        // Replace copies the file's values into the calibration already holding
                        // that name; every name in names came from the lists or was added to them,
                        // so First finds one.
                        var old = AllCalibrations().First(c => string.Equals(c.Name, cal.Name, StringComparison.OrdinalIgnoreCase));
                        old.CopyFrom(cal);
                        MadeCalibrationEdits = true;
                        continue;
                    }
                }
                names.Add(cal.Name);
                // New and renamed imports go to the inactive list whatever the number of active
                // calibrations.
                _chooser.AddLeftItem(cal);
                MadeCalibrationEdits = true;
            }
        }
        #endregion
    }
}
