using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;


using EVTARA.FIT.FiberChek.Automation.Inspection;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

using EVTARA.FIT.Logging;

using EVTARA.FIT.FiberChek.NEW;
using EVTARA.FIT.FiberChek.NEW.Settings;


using EVTARA.FIT.FiberChek.Database;

using XmlObjectMapping.TreeSettings;

using Automation = EVTARA.FIT.FiberChek.Automation;
using ReportDisplay = EVTARA.FIT.FiberChek.NEW.Settings.ReportDisplay;
using ReportingMethod = EVTARA.FIT.FiberChek.NEW.Settings.ReportingMethod;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReportOptionsSetup"/> class.
    /// An editable implementation of IReporting
    /// </summary>
    /// <param name="eventSvc">
    /// The event aggregation service through which to publish/subscribe
    /// to CATs.
    /// </param>
    /// <param name="loggerFactory">Logger Factory</param>
    /// <param name="settings">IReporting setup settings</param>
    /// <param name="userInfoStore"></param>
    public class ReportOptionsSetup : SetupGroup, IReportOptionsSetup, Automation.IReportOptions
    {
        // This is the editable settings object.
        private IReporting _currentSettings;

        // This is the parent settings node.
        private IReporting _settings;

        // For IReporting.FileNameFieldIsActive
        private LeftRightChooser<InfoField> _fieldChooser;

        // For other IReporting options
        private UserInfo _userInfo;
        private IUserInfoStore _userInfoStore;

        private FieldSeparator _fieldSeparator;

        private List<IAddHandlerToken> _eventTokens = new List<IAddHandlerToken>();

        // For keeping track of new (or removed) custom fields created during an inspection.
        // These collecitons are only used here, in response to OnCustomFieldAdded and OnCustomFieldRemoved events,
        // so that the order of the previewed fields is unchanged.
        // All other calls to _fieldChooser.ResetCollections() are in response to a change to WorkingUserInfo settings.
        private Set<InfoField> _addedFields = new Set<InfoField>(new ReferenceEqualityComparer<InfoField>());
        private Set<InfoField> _removedFields = new Set<InfoField>(new ReferenceEqualityComparer<InfoField>());

        // map for public autoNamingFields property
        private Dictionary<string, InfoField> _fieldMap;

        public ReportOptionsSetup(IEventScope eventSvc, ILoggerFactory loggerFactory, IUserInfoStore userInfoStore, IReporting settings)
            : base(new LocalizedString("Archiving Options"), eventSvc, loggerFactory,
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed))
        {
            _settings = settings;
            // The editor works on a clone so that edits reach the live settings only in
            // CommitChanges; _settings stays untouched until then.
            _currentSettings = MiscUtils.Cast<IReporting>(settings.Clone());
            _currentSettings.SettingChanged += settings_SettingChanged;
            _userInfoStore = userInfoStore;
            _userInfo = _userInfoStore.GetUserInfo();
            _userInfo.CustomFieldAdded += userInfo_CustomFieldsChanged;
            _userInfo.CustomFieldRemoved += userInfo_CustomFieldsChanged;
            var token = eventSvc.GetEvent<InfoField>("EventID_CustomFieldAdded").AddHandler(OnCustomFieldAdded);
            _eventTokens.Add(token);
            token = eventSvc.GetEvent<InfoField>("EventID_CustomFieldRemoved").AddHandler(OnCustomFieldRemoved);
            _eventTokens.Add(token);

            // The initial split into active and inactive lists follows the fields' stored IsActive
            // flags and SortIndex order.
            var activeInfoFields = _userInfo.Fields
                .Where(f => f.IsActive && f.IsValidFileNameField)
                .OrderBy(f => f.SortIndex);
            var inactiveInfoFields = _userInfo.Fields
                .Where(f => !f.IsActive && f.IsValidFileNameField)
                .OrderBy(f => f.SortIndex);
            _fieldChooser = new LeftRightChooser<InfoField>(inactiveInfoFields, activeInfoFields, loggerFactory);
            ((INotifyCollectionChanged)_fieldChooser.RightItems).CollectionChanged += activeFields_CollectionChanged;

            // Subscribe for notifications about changes to the examples.
            foreach (var infoField in _userInfo.Fields)
            {
                // The preview depends on field values, so every field is watched. Only a change to
                // Value triggers a rebuild.
                infoField.PropertyChanged += infoField_PropertyChanged;
            }

            // copy from WorkingUserInfo
            _fieldSeparator = FieldSeparator.Dash;
            // The map keys are each separator's StringValue. ToDictionary throws if two separators
            // share a string.
            var fieldSeparatorsMap = Enum.GetValues(typeof (FieldSeparator)).Cast<FieldSeparator>().ToDictionary(e => e.StringValue());
            // The stored value must equal a separator string exactly; otherwise Dash is kept.
            if (fieldSeparatorsMap.ContainsKey(_userInfo.FieldSeparatorField.Value))
            {
                _fieldSeparator = fieldSeparatorsMap[_userInfo.FieldSeparatorField.Value];
            }

            BuildNameExample();

            // automation support
            _fieldMap = _userInfo.Fields
                .Where(f => f.IsValidFileNameField)
                .ToDictionary(f => f.Name.Replace(" ", ""));
            var availableFieldNames = _fieldMap.Keys.OrderBy(s => s);
            AvailableAutoNamingFieldIDs = new Automation.ImmutableArray<string>(availableFieldNames);
        }

        /// <summary>
        /// Get setting object
        /// </summary>
        public IReporting Settings 
        { 
            get { return _currentSettings; } 
        }

        /// <summary>
        /// Gets a <see cref="ILeftRightChooser{T}"/> for the Active Info Fields list.
        /// </summary>
        public ILeftRightChooser<InfoField> FieldChooser
        {
            get { return _fieldChooser; }
        }

        /// <summary>
        /// Gets or sets the <see cref="FieldSeparator"/> to use between Info Fields when saving files.
        /// </summary>
        public FieldSeparator FieldSeparator
        {
            get { return _fieldSeparator; }
            set
            {
                if (_fieldSeparator != value)
                {
                    _fieldSeparator = value;
                    NotifyPropertyChanged("FieldSeparator");
                    // AutoNamingSeparator wraps this property, so its listeners are notified too.
                    NotifyPropertyChanged("AutoNamingSeparator");
                    BuildNameExample();
                }
            }
        }

        public string FileNameExample { get; private set; }

        private void settings_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
        {
            // Tree leaf names are mapped to this class's property names ("Folder" to
            // ArchiveDirectory, "Format" to FileFormat). Leaves not listed here raise no
            // notification.
            switch (pathToLeaf)
            {
                case "Folder":
                    NotifyPropertyChanged("ArchiveDirectory");
                    break;
                case "Layout":
                    NotifyPropertyChanged(pathToLeaf);
                    break;
                case "Format":
                    NotifyPropertyChanged("FileFormat");
                    break;
                case "Method":
                    NotifyPropertyChanged(pathToLeaf);
                    break;
                case "DisplayAfterArchive":
                    NotifyPropertyChanged(pathToLeaf);
                    break;
                case "SaveSupportFiles":
                    NotifyPropertyChanged(pathToLeaf);
                    break;
                case "EnableScratchView":
                    NotifyPropertyChanged(pathToLeaf);
                    break;
            }
        }

        private void activeFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildNameExample();
        }

        private void infoField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only interested in a change to a field's Value.
            if (e.PropertyName == "Value") 
                BuildNameExample();
        }

        #region Handle custom field changes
        // Event handler which updates FileNameExample whenever a new custom field is created.
        private void OnCustomFieldAdded(CATEventArgs<InfoField> e)
        {
            OnCustomFieldAddOrRemove(e.Arg, true);
        }

        // Event handler which updates FileNameExample whenever a custom field is removed.
        private void OnCustomFieldRemoved(CATEventArgs<InfoField> e)
        {
            OnCustomFieldAddOrRemove(e.Arg, false);
        }

        private void OnCustomFieldAddOrRemove(InfoField field, bool added)
        {
            // Chooser placement is written back to the fields first, because the lists below are
            // split on IsActive and sorted on SortIndex.
            ApplyFieldActiveAndSort();

            // recreate collections, since new custom fields are added (but ignored if unchecked)
            var leftItems = _userInfo.Fields
                .Where(f => f.IsActive && f.IsValidFileNameField)
                .ToList();
            // Despite their names, leftItems holds the active fields and is passed as the active
            // (second) argument of ResetCollections; rightItems holds the inactive ones.
            var rightItems = _userInfo.Fields
                .Where(f => !f.IsActive && f.IsValidFileNameField)
                .ToList();
            if (added)
            {
                _addedFields.Add(field);
                // Removing the field from the opposite set makes the latest add or remove event
                // for a field win.
                _removedFields.Remove(field);
            }
            else
            {
                _addedFields.Remove(field);
                _removedFields.Add(field);
            }
            // Both sets keep every field seen by earlier events, so those adds and removals are
            // reapplied on each rebuild. The sets compare by reference, so only the same InfoField
            // instance matches.
            foreach (var field2 in _addedFields)
                if (field2.IsActive)
                    leftItems.Add(field2);
                else
                    rightItems.Add(field2);
            foreach (var field2 in _removedFields)
                if (field2.IsActive)
                    leftItems.Remove(field2);
                else
                    rightItems.Remove(field2);
            // Sorting by the SortIndex just written keeps the fields in their current chooser
            // order while new fields are slotted in.
            _fieldChooser.ResetCollections(rightItems.OrderBy(f => f.SortIndex),
                leftItems.OrderBy(f => f.SortIndex));
            // The handler is attached again after every ResetCollections call in this class, so
            // the name preview keeps tracking the active list.
            ((INotifyCollectionChanged)_fieldChooser.RightItems).CollectionChanged += activeFields_CollectionChanged;

            BuildNameExample();
        }

        // Event handler which updates FileNameExample when the CustomFields collection changes.
        private void userInfo_CustomFieldsChanged(object sender, EventArgs e)
        {
            // Placement is saved to the fields before rebuilding, so the user's current choices
            // survive the reset.
            ApplyFieldActiveAndSort();
            var activeInfoFields = _userInfo.Fields
                .Where(f => f.IsActive && f.IsValidFileNameField)
                .OrderBy(f => f.SortIndex);
            var inactiveInfoFields = _userInfo.Fields
                .Where(f => !f.IsActive && f.IsValidFileNameField)
                .OrderBy(f => f.SortIndex);
            _fieldChooser.ResetCollections(inactiveInfoFields, activeInfoFields);
            ((INotifyCollectionChanged)_fieldChooser.RightItems).CollectionChanged += activeFields_CollectionChanged;
            BuildNameExample();
        }
        #endregion Handle custom field changes

        /// <summary>
        /// Examples got changed, update
        /// </summary>
        private void BuildNameExample()
        {
            // null check is a kludge for when both FieldSeparator and FieldChooser need to be initialized
            if (_currentSettings == null)
                return;
            var names = new List<string>();
            // I really want the displayed Fiber ID, whether somebody changes it or not...
            foreach (var field in _fieldChooser.RightItems)
            {
                if (field.Name == "Fiber ID")
                {
                    // Fiber ID always comes from _userInfo.FiberID formatted with the separator,
                    // never from the field's Value. It is therefore included even when the field
                    // value is empty.
                    names.Add(_userInfo.FiberID.ToString(FieldSeparator.StringValue()));
                }
                else if (!string.IsNullOrEmpty(field.Value))
                {
                    string value = field.Value;
                    // Long values are cut to their first 30 characters, so a 45-character value
                    // contributes only 30 to the preview.
                    if (value.Length > 30)
                        value = value.Substring(0, 30);
                    names.Add(value);
                }
            }
            // The parts are joined with the separator's string, so values "A" and "B" give A, then
            // the separator, then B. Characters not valid in a file name are then replaced with
            // "_".
            FileNameExample = MiscUtils.MakeValidFileName(
                string.Join(FieldSeparator.StringValue(), names.ToArray()),
                "_");
            NotifyPropertyChanged("FileNameExample");
        }

        public override void CommitChanges()
        {
            // LinkOPMWithReport is not edited on this page, so the parent's value is copied into
            // the clone first. Without this, CopyFrom would overwrite it with whatever the clone
            // held.
            _currentSettings.LinkOPMWithReport = _settings.LinkOPMWithReport;
            _settings.CopyFrom(_currentSettings);
            // This writes the chooser's order and placement into the fields' SortIndex and
            // IsActive before the user info is stored. Without it, reordering in the chooser would
            // not be persisted.
            ApplyFieldActiveAndSort();
            _userInfo.FieldSeparatorField.Value = _fieldSeparator.StringValue();
            _userInfoStore.PutUserInfo(_userInfo);
        }

        // Order of collection chooser's items determines SortIndex.
        // IsActive affects which collection an item is in.
        private void ApplyFieldActiveAndSort()
        {
            // SortIndex restarts at 0 in each list, so it is only meaningful together with
            // IsActive.
            for (var i = 0; i < _fieldChooser.RightItems.Count; i++)
            {
                _fieldChooser.RightItems[i].SortIndex = i;
                _fieldChooser.RightItems[i].IsActive = true;
            }
            for (var i = 0; i < _fieldChooser.LeftItems.Count; i++)
            {
                _fieldChooser.LeftItems[i].SortIndex = i;
                _fieldChooser.LeftItems[i].IsActive = false;
            }
        }

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        public bool ValidateInputs()
        {
            string folderValidationMsg = null;

            // Only the Folder setting is validated. An empty folder and a malformed path produce
            // different messages.
            if (string.IsNullOrEmpty(_currentSettings.Folder))
            {
                folderValidationMsg = TranslationTables.Lookup("EmptyDirectoryError");
            }
            else if (!MiscUtils.IsValidPath(_currentSettings.Folder))
            {
                folderValidationMsg = string.Format(TranslationTables.Lookup("InvalidDirectoryError"), _currentSettings.Folder);
            }

            // Only one message is raised per call. The method returns false even when nobody
            // handles ValidationFailed.
            if (null != folderValidationMsg)
            {
                if (null != ValidationFailed)
                {
                    // "Settings.Folder" names the failing input for handlers of ValidationFailed.
                    ValidationFailed(this, new ValidationFailedEventArgs("Settings.Folder", folderValidationMsg));
                }

                return false;
            }

            return true;
        }
        
        protected override void DoDispose()
        {
            if (null != _userInfo)
            {
                foreach (var infoField in _userInfo.Fields)
                    infoField.PropertyChanged -= new PropertyChangedEventHandler(infoField_PropertyChanged);
                // These detach the same handler that was attached to both user info events in the
                // constructor.
                _userInfo.CustomFieldAdded -= userInfo_CustomFieldsChanged;
                _userInfo.CustomFieldRemoved -= userInfo_CustomFieldsChanged;
            }

            // The aggregated event handlers are removed through their tokens, so this instance
            // stops receiving custom field events once disposed.
            foreach (IAddHandlerToken token in _eventTokens)
            {
                token.RemoveHandler();
            }
        }

        /// <summary>
        /// Gets or sets the directory used for archiving.
        /// </summary>
        /// <remarks>
        /// If this directory does not exist an exception will be thrown when trying
        /// to archive. 
        /// </remarks>
        public string ArchiveDirectory
        {
            get { return _currentSettings.Folder; }
            set
            {
                // Each automation setter records the call before applying the value to the
                // editable clone. Nothing is saved until CommitChanges.
                Analytics.AutomationUstats.RecordAPICall();
                _currentSettings.Folder = value;
            }
        }

        /// <summary>
        /// Gets or sets the report layout.
        /// </summary>
        public Automation.Inspection.ReportLayout Layout
        {
            get { return Automation.ExtensionMethods.Convert(_currentSettings.Layout); }
            set
            {
                Analytics.AutomationUstats.RecordAPICall(value);
                _currentSettings.Layout = Automation.ExtensionMethods.Convert(value);
            }
        }

        /// <summary>
        /// Gets or sets the format of the report.
        /// </summary>
        public ReportFileFormat FileFormat
        {
            get { return Automation.ExtensionMethods.Convert(_currentSettings.Format); }
            set
            {
                Analytics.AutomationUstats.RecordAPICall(value);
                _currentSettings.Format = Automation.ExtensionMethods.Convert(value);
            }
        }

        /// <summary>
        /// Gets or sets whether to display the report after arechiving it.
        /// </summary>
        public Automation.Inspection.ReportDisplay DisplayAfterArchive
        {
            get { return Automation.ExtensionMethods.Convert(_currentSettings.DisplayAfterArchive); }
            set
            {
                Analytics.AutomationUstats.RecordAPICall(value);
                _currentSettings.DisplayAfterArchive = Automation.ExtensionMethods.Convert(value);
            }
        }

        /// <summary>
        /// Gets or sets the reporting method.
        /// </summary>
        public Automation.Inspection.ReportingMethod Method
        {
            get { return Automation.ExtensionMethods.Convert(_currentSettings.Method); }
            set
            {
                Analytics.AutomationUstats.RecordAPICall(value);
                _currentSettings.Method = Automation.ExtensionMethods.Convert(value);
            }
        }

        /// <summary>
        /// Gets or sets whether to save support files (image and metrics) along
        /// with a report.
        /// </summary>
        public bool SaveSupportFiles
        {
            get { return _currentSettings.SaveSupportFiles; }
            set
            {
                Analytics.AutomationUstats.RecordAPICall(value);
                _currentSettings.SaveSupportFiles = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the Scratch View is enabled
        /// </summary>
        public bool EnableScratchView
        {
            get { return _currentSettings.EnableScratchView; }
            set
            {
                Analytics.AutomationUstats.RecordAPICall(value);
                _currentSettings.EnableScratchView = value;
            }
        }

        /// <summary>
        /// Gets the list of available automatic naming fields
        /// </summary>
        public Automation.IImmutableArray<string> AvailableAutoNamingFieldIDs { get; private set; }

        /// <summary>
        /// Gets the field ID's used to create the auto naming of reports
        /// </summary>
        /// <returns>The list of field ID's in the order they are to be used.</returns>
        public string[] GetAutoNamingPattern()
        {
            // This refreshes SortIndex and IsActive from the chooser before reading the pattern.
            ApplyFieldActiveAndSort();  // just to be sure
            // The returned IDs use the same space-free form as the _fieldMap keys, so they can be
            // passed straight back to SetAutoNamingPattern.
            return _fieldChooser.RightItems.Select(f => f.Name.Replace(" ", "")).ToArray();
        }

        /// <summary>
        /// Sets the field ID's used to create the auto naming of reports and 
        /// saves the parameters.
        /// </summary>
        /// <param name="pattern">The field ID's in the order they are to be used</param>
        public void SetAutoNamingPattern(string[] pattern)
        {
            Analytics.AutomationUstats.RecordAPICall();

            if (pattern == null)
                throw new ArgumentNullException("pattern");
            // An empty pattern is rejected, so at least one field always names the file.
            if (pattern.Length == 0)
                throw new ArgumentException("pattern must have at least one element");

            var activeFields = new List<InfoField>();
            // Validation happens before any state changes, so a bad ID leaves the chooser
            // unchanged.
            for (int i = 0; i < pattern.Length; i++)
            {
                if (string.IsNullOrEmpty(pattern[i]))
                    throw new ArgumentException("Field ID cannot be null or empty");

                // Lookup is case-sensitive, and IDs are field names with spaces removed, as listed
                // in AvailableAutoNamingFieldIDs.
                if (!_fieldMap.ContainsKey(pattern[i]))
                    throw new ArgumentException(string.Format("\"{0}\" is not a valid Field ID. Use the AvailableAutoNamingFieldIDs property to get valid values.", pattern[i]));

                activeFields.Add(_fieldMap[pattern[i]]);
            }

            // update fields' IsActive and SortIndex
            var inactiveFields = _fieldMap.Values
                .Except(activeFields)
                .OrderBy(f => f.SortIndex);
            // Active fields take exactly the order given in the pattern.
            _fieldChooser.ResetCollections(inactiveFields, activeFields);
            ((INotifyCollectionChanged)_fieldChooser.RightItems).CollectionChanged += activeFields_CollectionChanged;
            // calls are different but have same effect
            ApplyFieldActiveAndSort();
            BuildNameExample();
        }

        /// <summary>
        /// Sets or gets the FieldSepartor to use between fields when creating an auto name
        /// </summary>
        public Automation.FieldSeparator AutoNamingSeparator
        {
            // These casts map by numeric value, so both FieldSeparator enums must keep matching
            // members and values.
            get { return (Automation.FieldSeparator)FieldSeparator; }
            set
            {
                Analytics.AutomationUstats.RecordAPICall(value);
                FieldSeparator = (FieldSeparator)value;
            }
        }
    }
}
