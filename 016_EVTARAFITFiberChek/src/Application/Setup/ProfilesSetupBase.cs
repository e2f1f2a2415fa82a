using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// Shared base for the profile setup pages. Derived classes supply the left (PC) and right
    /// (device) profile lists and decide how each command commits.
    /// </summary>
    public abstract class ProfilesSetupBase : SetupGroup, IProfilesSetupBase
    {
        #region Fields
        private ILogger CommandLogger;
        protected ProfileChooser2 _chooser;

        protected MicroscopeType _selectedMicType;
        protected bool _shouldCommitChanges;

        /// <summary>
        /// Command to create a new profile.
        /// </summary>
        protected CATActionCommand _newProfileCmd;

        /// <summary>
        /// Command to clone an existing profile.
        /// </summary>
        protected CATActionCommand _duplicateProfileCmd;

        /// <summary>
        /// Command to view the settings of an existing profile without the ability to edit them.
        /// </summary>
        protected CATActionCommand _viewProfileCmd;

        /// <summary>
        /// Command to modify an existing profile in the database.
        /// </summary>
        protected CATActionCommand _editProfileCmd;

        /// <summary>
        /// Command to remove a profile from the database.
        /// </summary>
        protected CATActionCommand _deleteProfileCmd;

        /// <summary>
        /// The container for this setup. It is the parent of the window container.
        /// </summary>
        protected IUnityContainer _container;

        /// <summary>
        /// Standard message box service.
        /// </summary>
        protected IMessageBoxService _messageBoxSvc;

        /// <summary>
        /// Runtime properties used during setup.
        /// </summary>
        protected IRuntimePropertyScope _runtimeProperties;

        /// <summary>
        /// The profile I'm looking at... Only non-null while editing or viewing a profile. Used
        /// to determine the element of the chooser lists that are enabled.
        /// </summary>
        protected ProfileEditor _currentEditor;
        #endregion

        #region Properties

        public virtual InspectionProfile SelectedProfile
        {
            get { return _chooser.SelectedItem; }
        }

        public virtual ILeftRightChooser<InspectionProfile> Chooser
        {
            get { return _chooser; }
        }

        /// <summary>
        /// Gets the command to create a new profile.
        /// </summary>
        public ICATCommand NewProfile
        {
            get { return _newProfileCmd; }
        }

        /// <summary>
        /// Gets the command to clone an existing profile.
        /// </summary>
        public ICATCommand DuplicateProfile
        {
            get { return _duplicateProfileCmd; }
        }

        /// <summary>
        /// Gets the command to view the settings of an existing profile without the ability to edit them.
        /// </summary>
        public ICATCommand ViewProfile
        {
            get { return _viewProfileCmd; }
        }

        /// <summary>
        /// Gets the command to modify an existing profile in the database.
        /// </summary>
        public ICATCommand EditProfile
        {
            get { return _editProfileCmd; }
        }

        /// <summary>
        /// Gets the command to remove a profile from the database.
        /// </summary>
        public ICATCommand DeleteProfile
        {
            get { return _deleteProfileCmd; }
        }
        #endregion

        #region Life Cycle
        public ProfilesSetupBase(IUnityContainer container, IMessageBoxService msgBoxSvc, 
                IRuntimePropertyScope runtimeProperties, IEventScope eventSvc, 
                ILoggerFactory loggerFactory, bool isSoftwareSetup)
                : base(new LocalizedString("Analysis Profiles"), eventSvc, loggerFactory,
                isSoftwareSetup ? MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed):
                MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                isSoftwareSetup ? MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed):
                MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            // Falls back to a null logger factory so the command logger is never null.
            if (loggerFactory == null)
            {
                loggerFactory = new NullLoggerFactory();
            }
            CommandLogger = loggerFactory.CreateLogger("ProfilesSetup.Command");

            _container = container;
            _messageBoxSvc = msgBoxSvc;
            _runtimeProperties = runtimeProperties;

            _chooser = new ProfileChooser2();
            // The chooser's SelectedItem change is forwarded as SelectedProfile. The can-execute
            // evaluators below listen for that name, so without this the buttons would not
            // refresh.
            _chooser.PropertyChanged += (o, e) => OnChooserPropertyChanged(e.PropertyName);

            _newProfileCmd = new CATActionCommand(this, "NewProfile", NewProfileImpl, CommandLogger);
            _duplicateProfileCmd = new CATActionCommand(this, "DuplicateProfile", DuplicateProfileImpl, CommandLogger);
            _viewProfileCmd = new CATActionCommand(this, "ViewProfile", ViewProfileImpl, CommandLogger);
            _editProfileCmd = new CATActionCommand(this, "EditProfile", EditProfileImpl, CommandLogger);
            _deleteProfileCmd = new CATActionCommand(this, "DeleteProfile", DeleteProfileImpl, CommandLogger);

            // Each command gets its own evaluator, and all of them are re-run whenever
            // SelectedProfile changes.
            PropertyEvaluator<bool> _eval = new PropertyEvaluator<bool>();
            _eval.EvaluateFunction = CanNewProfile;
            _eval.AddPropertyTrigger(this, "SelectedProfile");
            _newProfileCmd.ConfigureCanExecuteStrategy(_eval);

            _eval = new PropertyEvaluator<bool>();
            _eval.EvaluateFunction = CanDuplicateProfile;
            _eval.AddPropertyTrigger(this, "SelectedProfile");
            _duplicateProfileCmd.ConfigureCanExecuteStrategy(_eval);

            _eval = new PropertyEvaluator<bool>();
            _eval.EvaluateFunction = CanViewProfile;
            _eval.AddPropertyTrigger(this, "SelectedProfile");
            _viewProfileCmd.ConfigureCanExecuteStrategy(_eval);

            _eval = new PropertyEvaluator<bool>();
            _eval.EvaluateFunction = CanEditProfile;
            _eval.AddPropertyTrigger(this, "SelectedProfile");
            _editProfileCmd.ConfigureCanExecuteStrategy(_eval);

            _eval = new PropertyEvaluator<bool>();
            _eval.EvaluateFunction = CanDeleteProfile;
            _eval.AddPropertyTrigger(this, "SelectedProfile");
            _deleteProfileCmd.ConfigureCanExecuteStrategy(_eval);

            // Starts unloaded so the first Load call runs DoLoad.
            IsLoaded = false;   // common code to manage loading and unloading the profiles.
        }
        #endregion

        #region Methods
        /// <summary>
        /// This is invoked the first time it is selected for viewing. It invokes DoLoad.
        /// </summary>
        public override void Load()
        {
            // DoLoad runs at most once. IsLoading stays true while it runs. If it throws, IsLoaded
            // stays false and a later Load tries again.
            if (!IsLoaded)
            {
                IsLoading = true;

                DoLoad();   // derived classes fill in the chooser with the profile collections.

                IsLoading = false;
                IsLoaded = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not this setup group commits an edited
        /// profile so that another setup group can locate that profile.
        /// </summary>
        public bool HasEditedProfile { get; protected set; }

        /// <summary>
        /// This is invoked to process any of the broadcast events of the chooser.
        /// </summary>
        protected virtual void OnChooserPropertyChanged(string propertyName)
        {
            if (propertyName == "SelectedItem")
            {
                NotifyPropertyChanged("SelectedProfile");
            }
        }

        /// <summary>
        /// This is invoked to recreate the collections for the left and right categories while
        /// preserving the selected item.
        /// </summary>
        protected virtual void RebuildCollections()
        {
            _chooser.ResetCollections(GetLeftProfiles(), GetRightProfiles());
        }
        #endregion

        #region Command Handlers
        /// <summary>
        /// The user is creating a new profile. Note that creating a profile doesn't change anthing
        /// on the current setup, so there is no reason to prompt the user.
        /// </summary>
        private void NewProfileImpl()
        {
            // The new profile begins from the default profile factory, and the editor is set to
            // three zones.
            InspectionProfile profile = InspectionProfile.NewDefaultProfile(6);
            _currentEditor = new ProfileEditor(profile, GetExistingNames(true));
            _currentEditor.NumberOfZones = 3;
            _currentEditor.NameMaxByteCount = NameMaxByteCount;

            bool saved = _container.Resolve<IProfileEditorView>().Show(_currentEditor);
            // Cleared right after the dialog so DoFinalClose does not close an editor that has
            // already finished.
            _currentEditor = null;

            if (saved)
            {
                // Marked modified before the commit so the store treats it as a change.
                profile.Metadata.AuxInfo.Set("IsModified", true);
                OnCommitNewProfile(profile);

                HasEditedProfile = true;    // so that caller knows to pick up the new profile/settings
            }
            else
            {
                Logger.Debug("Changes NOT committed.");
            }

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("name", profile.Name);
            data.Add("saved", saved ? "1" : "0");
            data.Add("uid", profile.UID.ToString("X16"));
            data.Add("adv", ReportUtils.IsProfileAdvanced(profile) ? "1" : "0");
            data.Add("dvt", GetDeviceType());
            data.Add("serNo", GetDeviceSerNo());
            // The side is taken from the device type, not from the selection, because new profiles
            // are always saved on the computer side.
            data.Add("side", GetDeviceType() == "PC" ? "PC" : "device");    // new profiles saved to computer side always

            ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "New Profile", data);
        }

        /// <summary>
        /// The user is duplicating an existing profile. Note that copying a profile doesn't change
        /// anything on the current setup, so there is no reason to prompt the user.
        /// </summary>
        private void DuplicateProfileImpl()
        {
            if (SelectedProfile == null)
            {
                return;
            }

            // On committing the changes, the profile object in this list will be reused, albeit in
            // the DUT side and thus the right chooser list. That's fine since this one won't be
            // used further after it's committed. 
            InspectionProfile profile = SelectedProfile.Duplicate();
            // The copy's name is built from the localized "Copy of {N}" pattern with the source
            // name filled in. It may still clash, which is why the editor gets the existing names.
            profile.Name = ("Copy of {N}").Localize().FormatAux(profile.Name);

            _currentEditor = new ProfileEditor(profile, GetExistingNames(false));
            _currentEditor.NameMaxByteCount = NameMaxByteCount;

            // The editor already holds this profile object, so clearing Notes here still shows up
            // in the dialog.
            if (SelectedProfile.IsReadOnly)
            {
                // Don't copy the Notes from a READ ONLY profile because they typically include
                // that profile's name and that doesn't make sense here.
                profile.Notes = string.Empty;
            }

            // Taken before the dialog so the analytics can report whether the user changed
            // anything. On cancel, changed is always 0.
            string checksum1 = profile.ComputeChecksum();
            bool saved = _container.Resolve<IProfileEditorView>().Show(_currentEditor);

            if (saved)
            {
                profile.Metadata.AuxInfo.Set("IsModified", true);

                // Zone edits live in the editor until UpdateSource copies them into the profile.
                // It must run before the commit.
                _currentEditor.UpdateSource();   // need to copy zone changes to the profile being saved
                Logger.Debug("About to commit changes.");
                OnCommitDuplicateProfile(SelectedProfile, profile);

                HasEditedProfile = true;    // so that caller knows to commit the new profile/settings
            }
            else
            {
                Logger.Debug("Changes NOT committed.");
            }

            _currentEditor = null;

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("name", profile.Name);
            data.Add("saved", saved ? "1" : "0");

            bool changed = false;
            if (saved)
            {
                string checksum2 = profile.ComputeChecksum();
                changed = !MiscUtils.EqualsIgnoreCase(checksum1, checksum2);
            }

            data.Add("changed", changed ? "1" : "0");
            data.Add("uid", profile.UID.ToString("X16"));
            data.Add("adv", ReportUtils.IsProfileAdvanced(profile) ? "1" : "0");
            data.Add("dvt", GetDeviceType());
            data.Add("serNo", GetDeviceSerNo());
            data.Add("side", IsLeftProfile(SelectedProfile) ? "PC" : "device");


            ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "Duplicate Profile", data);
        }

        /// <summary>
        /// Invokes the inspection profile editor settings in read-only format.
        /// </summary>
        private void ViewProfileImpl()
        {
            if (SelectedProfile == null)
            {
                return;
            }

            InspectionProfile profile = SelectedProfile;
            _currentEditor = new ProfileEditor(profile);
            _container.Resolve<IProfileEditorView>().Show(_currentEditor);
            _currentEditor = null;

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("name", profile.Name);
            data.Add("dvt", GetDeviceType());
            data.Add("serNo", GetDeviceSerNo());
            data.Add("side", IsLeftProfile(SelectedProfile) ? "PC" : "device");

            ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "View Profile", data);
        }

        /// <summary>
        /// The user is editing an existing profile. Note that editing a profile DOES change the
        /// current device setup and should prompt the user even if a profile is on this device or
        /// explicitly specified. Rename the profile if something is changed.
        /// </summary>
        private void EditProfileImpl()
        {
            // Read-only profiles cannot be edited, and the call returns without a prompt.
            if (SelectedProfile == null || SelectedProfile.IsReadOnly)
            {
                return;
            }

            InspectionProfile profile = SelectedProfile;
            // Checked before any copy is made, so a failed check leaves nothing to clean up.
            if (!CheckPasswordProtection(profile))  // may use temporarily unlocked passwords...
            {
                return;
            }

            // Compute the checksum, but only re-assign it if something is saved. It is possible
            // that nothing changes in the profile/zone settings.
            string checksum1 = profile.ComputeChecksum();
            string checksum2 = null;

            // NOW make a copy of the profile for editing...
            InspectionProfile editor = profile.Clone(true);

            // The profile's own name is removed from the taken names so the user can keep it
            // unchanged.
            _currentEditor = new ProfileEditor(editor, GetExistingNames(false).Except(profile.Name));
            _currentEditor.NameMaxByteCount = NameMaxByteCount;
            // The user edits a clone, so a cancel leaves the live profile untouched.
            bool saved = _container.Resolve<IProfileEditorView>().Show(_currentEditor);
            if (saved)
            {
                _currentEditor.UpdateSource();   // need to copy zone changes to the profile being saved

                // Update the original profile... this may affect selected profiles in the
                // setup tree as well as reflected in the profile store that is effectively
                // connected to ProfileSettings.Current's reference to that profile. Do NOT
                // use the actual profile within it because it may need to be replaced.
                profile.CopyFrom(editor, true); // make sure the ID is copied as well

                profile.Metadata.AuxInfo.Set("IsModified", true);

                // The checksum is taken before the revision is bumped, so a save with no real
                // edits still reports changed as 0.
                checksum2 = profile.ComputeChecksum();
                profile.IncrementRevision();

                Logger.Debug("About to commit changes.");

                OnCommitEditProfile(profile);
                HasEditedProfile = true;    // so that caller knows to commit the profile/settings
            }
            else
            {
                Logger.Debug("Changes NOT committed.");
            }

            _currentEditor = null;

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("name", profile.Name);
            data.Add("saved", saved ? "1" : "0");

            bool changed = false;
            if (saved)
            {
                changed = !MiscUtils.EqualsIgnoreCase(checksum1, checksum2);
            }

            data.Add("changed", changed ? "1" : "0");
            data.Add("uid", profile.UID.ToString("X16"));
            data.Add("adv", ReportUtils.IsProfileAdvanced(profile) ? "1" : "0");
            data.Add("dvt", GetDeviceType());
            data.Add("serNo", GetDeviceSerNo());
            data.Add("side", IsLeftProfile(SelectedProfile) ? "PC" : "device");
            ActivityMonitor.Instance.TrackEvent("Software Setup", GetMgrType() + "Edit Profile", data);
        }

        /// <summary>
        /// The user is deleting an existing profile. Note that deleting a profile DOES change the
        /// current device setup and should prompt the user even if a profile is on this device or
        /// explicitly specified.
        /// </summary>
        private void DeleteProfileImpl()
        {
            if (SelectedProfile == null)
            {
                return;
            }

            string prompt = string.Format(TranslationTables.Lookup("DeleteProfileWarning"), SelectedProfile.Name);
            // The user is asked to confirm before the password check, so a No never triggers a
            // password prompt.
            MessageBoxResponse response = _messageBoxSvc.Show(prompt, "", MessageBoxResponse.YesNo, MessageBoxType.Warning);
            if (response == MessageBoxResponse.Yes)
            {
                if (CheckPasswordProtection(SelectedProfile))   // may use temporarily unlocked passwords...
                {
                    OnCommitDeleteProfile(SelectedProfile);
                }
            }
        }
        #endregion

        #region Abstract Methods
        /// <summary>
        /// This is invoked at load time to fill in the profiles within the chooser.
        /// </summary>
        protected abstract void DoLoad();

        /// <summary>
        /// Gets the profiles assigned to the left side of the chooser.
        /// </summary>
        protected abstract IEnumerable<InspectionProfile> GetLeftProfiles();

        /// <summary>
        /// Gets the profiles assigned to the right side of the chooser.
        /// </summary>
        protected abstract IEnumerable<InspectionProfile> GetRightProfiles();

        /// <summary>
        /// Indicates whether or not a new profile can be created.
        /// </summary>
        protected abstract bool CanNewProfile();

        /// <summary>
        /// Indicates whether or not an existing profile can be duplicated to create a new profile.
        /// </summary>
        protected abstract bool CanDuplicateProfile();

        /// <summary>
        /// Indicates whether or not the settings of a profile can be viewed. They cannot be changed.
        /// </summary>
        protected abstract bool CanViewProfile();

        /// <summary>
        /// Indicate whether or not an existing profile can be edited.
        /// </summary>
        protected abstract bool CanEditProfile();

        /// <summary>
        /// Indicate whether or not an existing profile can be deleted.
        /// </summary>
        protected abstract bool CanDeleteProfile();

        /// <summary>
        /// This is invoked after a new profile is created and the correct device/environment needs
        /// to perform the commit action.
        /// </summary>
        protected abstract void OnCommitNewProfile(InspectionProfile profile);

        /// <summary>
        /// After the profile is duplicated, this is invoked and commits the changes to the proper
        /// profile manager's store.
        /// </summary>
        protected abstract void OnCommitDuplicateProfile(InspectionProfile original, InspectionProfile profile);

        /// <summary>
        /// This is invoked to commit the changes to the proper profile manager's store that may
        /// have edited devices and would invoke apppropriate preview activities.
        /// </summary>
        protected abstract void OnCommitEditProfile(InspectionProfile profile);

        /// <summary>
        /// This is invoked after a profile is deleted and the changes need to be committted to
        /// the correct profile manager's store.
        /// </summary>
        protected abstract void OnCommitDeleteProfile(InspectionProfile profile);

        /// <summary>
        /// Gets the type string of the current "home" of the profiles to identfy ourselves with 
        /// respect to the profile stores. This information is for Analytics reporting.
        /// </summary>
        protected abstract string GetMgrType();

        /// <summary>
        /// Gets a description of the device type within this setup... 'PC', 'Tablet' or 'iFOS'.
        /// This is for Analytics reporting.
        /// </summary>
        protected abstract string GetDeviceType();

        /// <summary>
        /// This is the serial number of the associated device or PC. This is for Analytics reporting.
        /// </summary>
        protected abstract string GetDeviceSerNo();

        /// <summary>
        /// Gets the set of existing profile names used for duplication or creating new profiles.
        /// </summary>
        /// <param name="isNew">"true" if creating a new profile, "false" if this is a duplicate.</param>
        protected abstract string[] GetExistingNames(bool isNew);

        /// <summary>
        /// Gets the maximum number of bytes allowed for the profile name. The default is 200 bytes;
        /// derived setups may limit it further.
        /// </summary>
        protected virtual int NameMaxByteCount
        {
            get { return 200; }
        }

        /// <summary>
        /// This is invoked to commit the changes to the manager's store.
        /// </summary>
        protected abstract void DoCommitChanges();
        #endregion

        #region Helpers
        /// <summary>
        /// Helper to evaluate the actual profile objects that exist to determine if it needs a
        /// password prompt and if this can continue.
        /// </summary>
        private bool CheckPasswordProtection(InspectionProfile profile)
        {
            // A profile with no password hash passes at once.
            bool passwordOk = MiscUtils.IsNullOrEmpty(profile.PasswordMD5HashBase64);
            if (!passwordOk)
            {
                // Look up the runtime properties to see if it has information about temporarily
                // unlocked profiles.
                var unlockedProfiles = _runtimeProperties.GetProperty<List<string>>("UnlockedProfiles");

                // Unlocking is matched by profile name, so another profile with the same name is
                // unlocked too.
                if (unlockedProfiles != null && unlockedProfiles.Contains(profile.Name))
                {
                    passwordOk = true;
                }
                else
                {
                    passwordOk = _container.Resolve<IVerifyProfilePassword>().DoVerify(
                            profile.PasswordMD5HashBase64, profile.Name);
                }

                if (passwordOk)
                {
                    // The list is stored in the runtime properties, so an unlock lasts beyond this
                    // page. A name can be added again when it was already in the list.
                    if (unlockedProfiles == null)
                    {
                        unlockedProfiles = new List<string>();
                        _runtimeProperties.SetProperty(unlockedProfiles, "UnlockedProfiles");
                    }

                    unlockedProfiles.Add(profile.Name);
                }
            }

            return passwordOk;
        }

        public override void DoFinalClose(bool changesCommitted)
        {
            base.DoFinalClose(changesCommitted);

            // If this is still open, close it up. Main thing is to dispose of the copy of the 
            // profile so that its SyncRoot isn't leaked.
            if (_currentEditor != null)
            {
                _currentEditor.Close();
            }
        }

        /// <summary>
        /// This is invoked when the settings are committed... 
        /// </summary>
        public override void CommitChanges()
        {
            // The busy item is dismissed only if DoCommitChanges returns normally. If it throws,
            // the item stays posted.
            BusyItem busyItem = _container.Resolve<INotificationService>().
                    PostBusyItem("ProfileSetupBase.CommitChanges");

            DoCommitChanges();

            busyItem.Dismiss();
        }

        /// <summary>
        /// Helper to determine if the specified profile is on the PC (left) side.
        /// </summary>
        protected bool IsLeftProfile(InspectionProfile profile)
        {
            // Compared by reference, so an equal copy of a profile is not counted as being on the
            // left.
            return _chooser.LeftItems.Any(p => p == profile);
        }

        /// <summary>
        /// Helper to determine if the specified profile is on the DUT (right) side.
        /// </summary>
        protected bool IsRightProfile(InspectionProfile profile)
        {
            return _chooser.RightItems.Any(p => p == profile);
        }
        #endregion
    }
}
