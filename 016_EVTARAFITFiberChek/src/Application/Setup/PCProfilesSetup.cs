/*
 * Drives the PC-side inspection profile setup screen. Profiles are read from and written to a
 * profile store through a ProfileSetupHelper that is created on load, and they are supplied sorted
 * by name to the base class's left list while the right list is given nothing. New, duplicated,
 * edited and deleted profiles go through the helper, after which the collections are rebuilt and,
 * except after a delete, the affected profile is reselected. DoCommitChanges later commits the
 * helper only if something changed. Three extra commands edit profile-to-microscope associations,
 * import .pro files with per-name conflict handling, and export selected profiles to a folder with
 * per-file conflict handling; each reports usage counts to ActivityMonitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Commanding;
using Microsoft.Practices.Prism.UnityExtensions;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using System.IO;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Applications.Events;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// The base constructor receives the container, message box, runtime-property, event and logger
    /// services; this class adds only the profile store, which stays unused until DoLoad wraps it
    /// in a helper.
    /// </summary>
    public class PCProfilesSetup : ProfilesSetupBase, IPCProfilesSetup
    {
        private IProfileStore _profileStore;
        /// <summary>
        /// Null until DoLoad runs, so any member that touches the helper before loading would fail;
        /// DoDispose checks for null for this reason.
        /// </summary>
        private ProfileSetupHelper _helper;

        public PCProfilesSetup(IProfileStore profileStore, IUnityContainer container, IMessageBoxService msgBoxSvc,
            IRuntimePropertyScope runtimeProperties, IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base(container, msgBoxSvc, runtimeProperties, eventSvc, loggerFactory, true)
        {
            _profileStore = profileStore;

            // enable familiar behavior for keeping the selected profiles on both lists
            _chooser.MoveLeft.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = false });
            _chooser.MoveRight.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = false });
            _chooser.CopyLeft.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = false });
            _chooser.CopyRight.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = false });
            _chooser.MoveUp.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = false });
            _chooser.MoveDown.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = false });

            // Falls back to a NullLoggerFactory so the three commands below always receive a
            // non-null logger, even when no factory was injected.
            ILoggerFactory factory = loggerFactory ?? new NullLoggerFactory();
            ILogger logger = factory.CreateLogger("ProfilesSetup.Command");

            // Each command is bound to one private implementation method in this class and is
            // exposed read-only through the matching ICATCommand property in the setup items
            // region.
            _associateMicroscopesCmd = new CATActionCommand(this, "AssociateMicroscopes", AssociateMicroscopesImpl, logger);
            _importCmd = new CATActionCommand(this, "ImportProfiles", ImportProfilesImpl, logger);
            _exportCmd = new CATActionCommand(this, "ExportProfiles", ExportProfilesImpl, logger);
        }

        /// <summary>
        /// Builds the helper first, because RebuildCollections and the Get*Profiles overrides read
        /// from it, then applies the current microscope and profile from the optional MPC selector
        /// to the chooser.
        /// </summary>
        protected override void DoLoad()
        {
            _helper = new ProfileSetupHelper(_profileStore);
            RebuildCollections();

            // TryResolve is used so a container without an IMPCSelector registration simply skips
            // the preselection instead of failing the load.
            IMPCSelector mpcSelector = _container.TryResolve<IMPCSelector>();
            if (mpcSelector != null)
            {
                IMicroscope selectedScope = null;
                // Prefers the microscope the selector already has selected and otherwise takes the
                // first available one; with neither, the chooser's microscope type is left
                // unchanged.
                if (mpcSelector.SelectedMicroscope != null)
                {
                    selectedScope = mpcSelector.SelectedMicroscope;
                }
                else
                {
                    selectedScope = mpcSelector.AvailableMicroscopes.FirstOrDefault();
                }
                if (selectedScope != null)
                {
                    _chooser.SelectedMicroscopeType = selectedScope.MicroscopeType;
                }

                if (mpcSelector.SelectedProfile != null)
                {
                    // The selector's profile is matched by Name, not by reference, because the
                    // chooser holds objects built by RebuildCollections; when no name matches, the
                    // right selection is left as is.
                    InspectionProfile selectedProfile = _chooser.RightItems.Where(p => p.Name == mpcSelector.SelectedProfile.Name).FirstOrDefault();
                    if (selectedProfile != null)
                    {
                        _chooser.RightSelectedItem = selectedProfile;
                    }
                }
            }
        }

        /// <summary>
        /// Every profile known to the helper is offered on the left, in ascending Name order.
        /// </summary>
        protected override IEnumerable<InspectionProfile> GetLeftProfiles()
        {
            return _helper.GetProfiles().OrderBy(p => p.Name);
        }

        /// <summary>
        /// The right list is always supplied empty; together with the disabled move and copy
        /// commands this keeps all profiles in one list.
        /// </summary>
        protected override IEnumerable<InspectionProfile> GetRightProfiles()
        {
            return Enumerable.Empty<InspectionProfile>();
        }

        protected override bool CanNewProfile()
        {
            return true;
        }

        protected override bool CanDuplicateProfile()
        {
            return SelectedProfile != null;
        }

        /// <summary>
        /// View is offered only for read-only profiles and Edit only for writable ones, so for any
        /// selected profile exactly one of the two is available.
        /// </summary>
        protected override bool CanViewProfile()
        {
            return SelectedProfile != null && SelectedProfile.IsReadOnly;
        }

        protected override bool CanEditProfile()
        {
            return SelectedProfile != null && !SelectedProfile.IsReadOnly;
        }

        /// <summary>
        /// Read-only profiles cannot be deleted; with no selection all of Duplicate, View, Edit and
        /// Delete are unavailable, while New is always available.
        /// </summary>
        protected override bool CanDeleteProfile()
        {
            return SelectedProfile != null && !SelectedProfile.IsReadOnly;
        }

        /// <summary>
        /// Gives the new profile the largest Int16 value, 32767, as its SortIndex, saves it,
        /// rebuilds the lists and then selects it; selection must come after the rebuild, which
        /// repopulates the chooser's collections.
        /// </summary>
        protected override void OnCommitNewProfile(InspectionProfile profile)
        {
            profile.SortIndex = Int16.MaxValue;
            _helper.SaveProfile(profile);
            RebuildCollections();
            _chooser.LeftSelectedItem = profile;
        }

        /// <summary>
        /// The original profile is not used; the copy is handled exactly like a new profile,
        /// including the SortIndex of 32767.
        /// </summary>
        protected override void OnCommitDuplicateProfile(InspectionProfile original, InspectionProfile profile)
        {
            profile.SortIndex = Int16.MaxValue;
            _helper.SaveProfile(profile);
            RebuildCollections();
            _chooser.LeftSelectedItem = profile;
        }

        /// <summary>
        /// Unlike the new and duplicate paths, the SortIndex is left as the editor set it.
        /// </summary>
        protected override void OnCommitEditProfile(InspectionProfile profile)
        {
            _helper.SaveProfile(profile);
            RebuildCollections();
            _chooser.LeftSelectedItem = profile;
        }

        /// <summary>
        /// Sets _shouldCommitChanges so that DoCommitChanges commits the deletion even if the
        /// chooser does not report its collections as changed.
        /// </summary>
        protected override void OnCommitDeleteProfile(InspectionProfile profile)
        {
            _helper.DeleteProfile(profile);
            RebuildCollections();
            _shouldCommitChanges = true;
        }

        /// <summary>
        /// The PC profile setup identifies itself only by the device type "PC"; manager type and
        /// serial number are empty.
        /// </summary>
        protected override string GetMgrType()
        {
            return "";
        }

        protected override string GetDeviceType()
        {
            return "PC";
        }

        protected override string GetDeviceSerNo()
        {
            return "";
        }

        /// <summary>
        /// The isNew flag is ignored: new and edited profiles are checked against the same list of
        /// names from the helper.
        /// </summary>
        protected override string[] GetExistingNames(bool isNew)
        {
            return _helper.ExistingNames;
        }

        /// <summary>
        /// Commits only when the chooser reports changed collections or an earlier delete,
        /// association edit or similar step set _shouldCommitChanges, and never once the setup is
        /// closed.
        /// </summary>
        protected override void DoCommitChanges()
        {
            if (_chooser.CollectionsChanged || _shouldCommitChanges)
            {
                if (!IsClosed)
                {
                    _helper.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Commits the helper unconditionally, bypassing the changed and closed checks made by
        /// DoCommitChanges.
        /// </summary>
        internal void HelperCommitChanges()
        {
            _helper.CommitChanges();
        }

        /// <summary>
        /// The chooser is disposed unconditionally, while the helper is disposed only if DoLoad ran
        /// and created it.
        /// </summary>
        protected override void DoDispose()
        {
            _chooser.Dispose();
            if (_helper != null)
            {
                _helper.Dispose();
            }
        }

        #region setup items

        /// <summary>
        /// Backing fields for the three extra commands, assigned once in the constructor.
        /// </summary>
        private CATActionCommand _associateMicroscopesCmd;
        public ICATCommand AssociateMicroscopes { get { return _associateMicroscopesCmd; } }

        private CATActionCommand _importCmd;
        public ICATCommand ImportProfiles { get { return _importCmd; } }

        private CATActionCommand _exportCmd;
        public ICATCommand ExportProfiles { get { return _exportCmd; } }

        /// <summary>
        /// Edits associations for every profile in the helper; only when the dialog is confirmed
        /// are the lists rebuilt and a commit flagged for DoCommitChanges.
        /// </summary>
        private void AssociateMicroscopesImpl()
        {
            if (DoAssociateMicroscopes(_helper.GetProfiles(), _container, Logger, "Associate Microscopes"))
            {
                RebuildCollections();
                _shouldCommitChanges = true;
            }
        }

        /// <summary>
        /// Copies each profile's association flags into a ScopeAssociation list sorted by name,
        /// shows the association editor on that list, and writes the edited flags back only if the
        /// editor returns true. sb1 and sb2 record the flags before and after as strings of '0' and
        /// '1', which decide the "changed" usage value. Returns whether the edits were applied.
        /// </summary>
        internal static bool DoAssociateMicroscopes(IEnumerable<InspectionProfile> profiles, IUnityContainer container, ILogger logger, string ustatsCategory)
        {
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();

            IList<ScopeAssociation> scopeList = new List<ScopeAssociation>();
            foreach (var profile in profiles.OrderBy(p => p.Name))
            {
                // Ten flags per profile, one for each MicroscopeType cast from the indices 0 to 9.
                var sa = new ScopeAssociation { ProfileName = profile.Name, Scopes = new bool[10] };
                for (int i = 0; i < 10; ++i)
                {
                    sa.Scopes[i] = profile.Metadata.IsAssociated[(MicroscopeType)i];
                    sb1.Append(sa.Scopes[i] ? "1" : "0");
                }

                scopeList.Add(sa);
            }

            // cancel edit flag
            bool saved = false;

            // show the dialog
            if (container.Resolve<IProfileToMicAssociationEditorView>().Show(scopeList))
            {
                // update profiles
                logger.Debug("About to commit changes");

                // Profiles are looked up by name, so names must be unique or ToDictionary throws;
                // each ScopeAssociation is matched back to its profile through ProfileName.
                var profileDic = profiles.ToDictionary(p => p.Name);
                foreach (var sa in scopeList)
                {
                    for (int i = 0; i < 10; ++i)
                    {
                        profileDic[sa.ProfileName].Metadata.IsAssociated[(MicroscopeType)i] = sa.Scopes[i];
                        sb2.Append(sa.Scopes[i] ? "1" : "0");
                    }
                }

                saved = true;
            }
            else
            {
                // changes have not been committed
                logger.Debug("Changes NOT committed.");
            }

            // track usage
            var trackInfo = new Dictionary<string, string>();
            trackInfo.Add("saved", saved ? "1" : "0");
            bool changed = false;
            if (saved)
            {
                // Example with two profiles and ten flags each: before "1000000000 0000000001"
                // concatenated, after the same string means changed is 0 even though the user
                // pressed OK; a cancelled dialog always reports changed as 0.
                changed = !MiscUtils.EqualsIgnoreCase(sb1.ToString(), sb2.ToString());
            }
            trackInfo.Add("changed", changed ? "1" : "0");
            // track usage
            ActivityMonitor.Instance.TrackEvent("Software Setup", ustatsCategory, trackInfo, false);

            return saved;
        }

        #endregion

        #region import/export

        /// <summary>
        /// Occurs when a profile is being imported and an associated file with the same name already exists.
        /// </summary>
        public event EventHandler<NameConflictEventArgs> ImportProfileConflict;

        /// <summary>
        /// Occurs when a profile is being exported and an associated file with the same name already exists in the destination folder.
        /// </summary>
        public event EventHandler<NameConflictEventArgs> ExportProfileConflict;

        /// <summary>
        /// Loads the chosen .pro files, resolves name clashes with existing profiles one at a time
        /// through ImportProfileConflict, then saves every surviving profile and rebuilds the
        /// lists. Nothing is written to the store until all conflicts are resolved, so a CancelAll
        /// during resolution saves no imported profile.
        /// </summary>
        private void ImportProfilesImpl()
        {
            IFileDialogService fileDlgSvc = _container.Resolve<IFileDialogService>();
            FileDialogParams fileDlgParams = new FileDialogParams { Filter = "Inspection Profile Files (*.pro)|*.pro" };
            string[] filePaths = fileDlgSvc.GetOpenFilePaths(fileDlgParams);

            // Zero selected files is treated as a cancelled dialog: nothing is tracked or shown.
            if (filePaths.Length == 0)
            {
                return;
            }

            // let's not include the name of the files because we don't want to collect too much info
            Dictionary<string, string> trackInfo = new Dictionary<string, string>();
            // The binary form of the current time, as 16 hex digits, ties this summary event to
            // the per-conflict events logged below.
            string uniqueOpId = DateTime.Now.ToBinary().ToString("X16", CultureInfo.InvariantCulture);
            trackInfo.Add("importOpId", uniqueOpId);
            string fileCnt = filePaths.Length.ToInvariantString();
            trackInfo.Add("fileCnt", fileCnt);
            

            // initialize variables to contain our profiles
            int skippedCount = 0;
            Dictionary<string, InspectionProfile> importedProfiles = new Dictionary<string, InspectionProfile>();

            #region load profiles

            // Names pass through nameFixer before being used as dictionary keys; if Add still
            // meets a duplicate key it throws, and that file is reported as failed like an
            // unreadable one.
            DuplicateNameFixer nameFixer = new DuplicateNameFixer(2);

            List<string> failedFilePaths = new List<string>();
            foreach (string filePath in filePaths)
            {
                try
                {
                    InspectionProfile p = new InspectionProfile(filePath);
                    p.Name = nameFixer.Fix(p.Name);
                    importedProfiles.Add(p.Name, p);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Error loading profile from file \"{0}\"", filePath), ex);
                    failedFilePaths.Add(filePath);
                    continue;
                }
            }

            // did we have some failures? notify user about it. can be all of them as well
            // ok to use a collection here because it happens only if we have failed to load some profile(s)
            if (failedFilePaths.Count > 0)
            {
                string msg;
                // A single selected file gets a short message; with several, the failed file names
                // (without folders) are listed one per line.
                if (filePaths.Length == 1)
                {
                    msg = "Failed to load profile from file.".Localize();
                }
                else
                {
                    msg = "Failed to load the following profile files:".Localize() + "\r\n" + string.Join("\r\n", failedFilePaths.Select(f => Path.GetFileName(f)));
                }
                _messageBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Information);

                // track usage
                trackInfo.Add("failCnt", failedFilePaths.Count.ToInvariantString());

                // all files failed
                if (failedFilePaths.Count == filePaths.Length)
                {
                    // track usage
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles", trackInfo, false);
                    // nothing else to do
                    return;
                }
            }

            #endregion

            // get existing profiles
            Dictionary<string, InspectionProfile> existingProfiles = _helper.GetProfiles().ToDictionary(p => p.Name);

            // resolve potential name conflicts
            List<string> conflictNames = existingProfiles.Keys.Intersect(importedProfiles.Keys).ToList();
            // Null until a handler sets RepeatResolution; from then on, all remaining conflicts
            // reuse that resolution without raising the event or logging a per-conflict usage
            // event.
            NameConflictResolution? autoResolution = null;
            for (int index = 0; index < conflictNames.Count; index++)
            {
                NameConflictResolution resolution;

                // perform the resolution
                string newName = DuplicateNameFixer.FixSingleName(conflictNames[index], 2, existingProfiles.Keys);
                // The rename candidate is computed against existing names for every conflict, even
                // when the chosen resolution will not use it.
                if (autoResolution == null)
                {
                    // fire event and rename the profile
                    NameConflictEventArgs args = RaiseImportFileConflict(conflictNames[index], newName, conflictNames.Count - index - 1);
                    // remainingConflictCount tells the handler how many conflicts follow this one;
                    // for three conflicts it receives 2, 1 and 0.
                    resolution = args.Resolution;
                    // auto resolve
                    if (args.RepeatResolution)
                    {
                        autoResolution = args.Resolution;
                    }

                    // let's collect some useful usage stats
                    Dictionary<string, string> trackInfo2 = new Dictionary<string, string>();
                    trackInfo2.Add("importOpId", uniqueOpId);
                    trackInfo2.Add("fileCnt", fileCnt);
                    string remCnt = (conflictNames.Count - index - 1).ToInvariantString();
                    trackInfo2.Add("remCnt", remCnt);
                    trackInfo2.Add("reso", args.Resolution.ToString());
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles / Name Conflict", trackInfo2, false);
                }
                else
                {
                    resolution = autoResolution.Value;
                }

                // Each conflicting name is handled once, since conflictNames comes from
                // intersecting two key sets and holds no duplicates.
                switch (resolution)
                {
                    // remove the profile from the collection of profiles to import
                    case NameConflictResolution.Skip:
                        {
                            importedProfiles.Remove(conflictNames[index]);
                            skippedCount++;
                            break;
                        }

                    // rename the imported profile so it doesn't overwrite the existing one
                    case NameConflictResolution.Rename:
                        {
                            // if profile is ready only we must display a warning message, skip that profile and continue
                            if (importedProfiles[conflictNames[index]].IsReadOnly)
                            {
                                // A read-only imported profile is not renamed: the user is warned
                                // and the profile is dropped from the import and counted as
                                // skipped.
                                string message = "OverwriteReadOnlyProfError1".Localize(conflictNames[index], newName);
                                _messageBoxSvc.Show(message, MessageBoxResponse.OK, MessageBoxType.Warning);
                                importedProfiles.Remove(conflictNames[index]);
                                skippedCount++;

                                // track usage
                                Dictionary<string, string> trackInfo2 = new Dictionary<string, string>();
                                trackInfo2.Add("importOpId", uniqueOpId);
                                trackInfo2.Add("fileCnt", fileCnt);
                                trackInfo2.Add("name", conflictNames[index]);
                                ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles / Rename Read-only", trackInfo2, false);
                            }
                            else
                            {
                                // Only the profile's Name changes; its dictionary key stays the
                                // old name, which is harmless because the save loop below iterates
                                // over Values.
                                importedProfiles[conflictNames[index]].Name = newName;
                            }
                            break;
                        }

                    // do a trick and modify the imported profile so it has the UID of the existing one
                    case NameConflictResolution.Replace:
                        {
                            // if profile is ready only we must display a warning message, skip that profile and continue
                            if (existingProfiles[conflictNames[index]].IsReadOnly)
                            {
                                // A read-only existing profile is never overwritten; the imported
                                // one is dropped and counted as skipped.
                                string message = "OverwriteReadOnlyProfError2".Localize(conflictNames[index]);
                                _messageBoxSvc.Show(message, MessageBoxResponse.OK, MessageBoxType.Warning);
                                importedProfiles.Remove(conflictNames[index]);
                                skippedCount++;

                                // track usage
                                Dictionary<string, string> trackInfo2 = new Dictionary<string, string>();
                                trackInfo2.Add("importOpId", uniqueOpId);
                                trackInfo2.Add("fileCnt", fileCnt);
                                trackInfo2.Add("name", conflictNames[index]);
                                ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles / Overwrite Read-only", trackInfo2, false);
                            }
                            else
                            {
                                // Giving the imported profile the existing profile's UID, with the
                                // same name, means the save loop keeps that UID and saving
                                // replaces the stored profile rather than adding a second one.
                                importedProfiles[conflictNames[index]].MatchUID(existingProfiles[conflictNames[index]]);
                                // overwite the name and sortindex as well
                                existingProfiles[conflictNames[index]].CopyFrom(importedProfiles[conflictNames[index]], true);
                            }
                            break;
                        }

                    // Returns before any save and without the summary usage event.
                    case NameConflictResolution.CancelAll:
                        // exit the import operation
                        return;
                }
            }

            // no profiles to import; we're done here
            if (importedProfiles.Count == 0)
            {
                return;
            }

            // here we focus on only the imported profiles
            // keep a reference of the current names of the profiles in current/old set
            Dictionary<long, string> uidMap = existingProfiles.Values.ToDictionary(p => p.UID, p => p.Name);

            // Profiles whose UID is 0, or whose UID already belongs to an existing profile under a
            // different name, are saved as a Duplicate instead. Example: existing "A" has UID 5,
            // and the imported "A" is renamed, keeping UID 5; uidMap[5] is "A", which differs from
            // the new name, so a copy is saved. A replaced profile has both the matching UID and
            // name, so it overwrites.
            foreach (InspectionProfile profile in importedProfiles.Values)
            {
                InspectionProfile pivot = profile;

                // detect if we should generate a new UID for a profile
                if ((uidMap.ContainsKey(pivot.UID) && uidMap[pivot.UID] != pivot.Name) || pivot.UID == 0)
                {

                    // modify a duplicate and then later save it - I must duplicate the metadata within the profile as well
                    InspectionProfile duplicateProfile = pivot.Duplicate();
                    // Duplicate is followed by an explicit Metadata copy so that the saved copy
                    // keeps the imported profile's metadata.
                    duplicateProfile.Metadata.CopyFrom(pivot.Metadata);
                    pivot = duplicateProfile;

                }
                // keep the new value on the map; no effect on overwritten profiles
                uidMap[pivot.UID] = pivot.Name;

                // invalidate the averages when we import
                pivot.Metadata.AuxInfo.Set("IsModified", true);

                // Every saved import is flagged IsModified so that stored averages for it are
                // treated as invalid.
                _helper.SaveProfile(pivot);
            }
            // Rebuilt once after all saves rather than per profile.
            RebuildCollections();

            // The imported count is the number of selected files minus the conflicts that were
            // skipped.
            int importedCount = filePaths.Length - skippedCount;
            trackInfo.Add("importCnt", importedCount.ToInvariantString());
            // track usage
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Import Profiles", trackInfo, false);
        }

        /// <summary>
        /// With no subscriber the default is Replace with RepeatResolution set, so every conflict
        /// in the operation overwrites the existing profile without asking.
        /// </summary>
        private NameConflictEventArgs RaiseImportFileConflict(string fileName, string fileNameRenamed, int remainingConflictCount)
        {
            NameConflictEventArgs args = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);

            if (ImportProfileConflict != null)
            {
                ImportProfileConflict(this, args);
            }
            else
            {
                // if no event is handled just set default behavior
                args.Resolution = NameConflictResolution.Replace;
                args.RepeatResolution = true;
            }

            return args;
        }

        /// <summary>
        /// Lets the user pick profiles and a folder, maps each selected profile to a destination
        /// path, resolves clashes with files already on disk through ExportProfileConflict, then
        /// writes each remaining profile, reporting but not stopping on individual write failures.
        /// </summary>
        private void ExportProfilesImpl()
        {
            // 1. show a dialog with profiles, all of them selected and additional allow ordering
            IEnumerable<InspectionProfile> selectedProfiles;
            IItemsChooserView<InspectionProfile> itemsChooser = _container.Resolve<IItemsChooserView<InspectionProfile>>();
            // A false result from the chooser dialog cancels the export before any folder is asked
            // for or usage is tracked.
            if (!itemsChooser.Show("Select Profiles".Localize(), true, _helper.GetProfiles().OrderBy(p => p.Name), out selectedProfiles))
            {
                return;
            }

            // 2. show a folder browser dialog
            IFileDialogService fileDialogService = _container.Resolve<IFileDialogService>();
            // A null folder means the folder dialog was cancelled.
            string destFolder = fileDialogService.ChooseFolder();

            // if no folder was selected, return
            if (destFolder == null)
            {
                return;
            }

            // let's not include the name of the files because we don't want to collect too much info
            Dictionary<string, string> trackInfo = new Dictionary<string, string>();
            string uniqueOpId = DateTime.Now.ToBinary().ToString("X16", CultureInfo.InvariantCulture);
            trackInfo.Add("exportOpId", uniqueOpId);
            // profCnt counts all profiles known to the helper, while selCnt counts only those
            // chosen in the dialog.
            string profCnt = _helper.GetProfiles().Count().ToInvariantString();
            trackInfo.Add("profCnt", profCnt);
            string selCnt = selectedProfiles.Count().ToInvariantString();
            trackInfo.Add("selCnt", selCnt);
            


            int expCnt = 0, errCnt = 0;

            // 3. deal with name conflict relative to the destination folder
            // PathName => Profile, don't make more copies of the profile than it is needed (1 file of the selected OR renamed profile)
            Dictionary<string, InspectionProfile> profilesToExport = new Dictionary<string, InspectionProfile>();
            // Any exception while building paths, including one thrown from inside
            // BuildSafeProfilePath, aborts the whole export before any file is written.
            try
            {
                foreach (InspectionProfile profile in selectedProfiles)
                {
                    string resultPath = BuildSafeProfilePath(profile.Name, destFolder);
                    // The dictionary is keyed by path, so two profiles whose names map to the same
                    // safe path leave only the later one to be exported.
                    profilesToExport[resultPath] = profile;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error building safe file paths for exporting profiles", ex);
                string msg = string.Format("ProfileImportFailedError".Localize() + "\r\n\r\n{0}", ex.Message);
                _messageBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Information);

                // track usage
                trackInfo.Add("ex", ex.Message);
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles / Error", trackInfo, false);

                return;
            }

            // some files may already exist
            List<string> conflictFilePaths = profilesToExport.Keys.Where(f => File.Exists(f)).ToList();
            // As in import, a repeated resolution applies to all later conflicts without raising
            // the event or logging per-conflict usage.
            NameConflictResolution? autoResolution = null;
            for (int index = 0; index < conflictFilePaths.Count; index++)
            {
                NameConflictResolution resolution;

                // let's get the FIXED (not IMPOSED) name for the profile
                string resultFileNewName = DuplicateNameFixer.FixFile(conflictFilePaths[index], 2);
                // Only files that already exist on disk count as conflicts; the rename target is
                // computed from the full path for each conflict.
                if (autoResolution == null)
                {
                    NameConflictEventArgs evtArgs = RaiseExportFileConflict(Path.GetFileName(conflictFilePaths[index]),
                        Path.GetFileName(resultFileNewName), conflictFilePaths.Count - index - 1);
                    resolution = evtArgs.Resolution;
                    if (evtArgs.RepeatResolution)
                    {
                        autoResolution = evtArgs.Resolution;
                    }

                    // let's collect some useful usage stats
                    Dictionary<string, string> trackInfo2 = new Dictionary<string, string>();
                    trackInfo2.Add("exportOpId", uniqueOpId);
                    trackInfo2.Add("profCnt", profCnt);
                    trackInfo2.Add("selCnt", selCnt);
                    string remCnt = (conflictFilePaths.Count - index - 1).ToInvariantString();
                    trackInfo2.Add("remCnt", remCnt);
                    trackInfo2.Add("reso", evtArgs.Resolution.ToString());
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles / Name Conflict", trackInfo2, false);
                }
                else
                {
                    resolution = autoResolution.Value;
                }

                // Replace leaves the entry in place, so the existing file is overwritten when
                // written below.
                switch (resolution)
                {
                    // just overwrite, don'tchange anything
                    case NameConflictResolution.Replace: break;
                    // remove from collection
                    case NameConflictResolution.Skip:
                        {
                            profilesToExport.Remove(conflictFilePaths[index]);
                            break;
                        }
                    // The profile is moved to the renamed path; the profile object itself keeps
                    // its name.
                    case NameConflictResolution.Rename:
                        {
                            InspectionProfile profile = profilesToExport[conflictFilePaths[index]];
                            profilesToExport.Remove(conflictFilePaths[index]);
                            profilesToExport[resultFileNewName] = profile;
                            break;
                        }
                    case NameConflictResolution.CancelAll: return;
                    // CancelAll, or any other resolution value, ends the export before anything
                    // has been written.
                    default: return;
                }
            }

            // 4. write every profile to the destination folder
            // trying to export a profile could produce an error; we want to report it but keep exporting the rest of the selected profiles
            foreach (KeyValuePair<string, InspectionProfile> item in profilesToExport)
            {
                // Each write has its own try block, so one failure shows a message and logs usage
                // but the remaining profiles are still written.
                string resultPath = item.Key;
                InspectionProfile profile = item.Value;
                try
                {
                    // The counter is incremented before the write, so expCnt counts every
                    // attempted write, including those that also add to errCnt.
                    expCnt++;
                    profile.WriteToFile(resultPath);
                }
                catch (Exception ex)
                {
                    errCnt++;
                    Logger.Error(string.Format("Error exporting profile \"{0}\" to path \"{1}\".", profile.Name, resultPath), ex);
                    string msg = string.Format("ProfileImportFailedError2".Localize() + "\r\n\r\n{1}", profile.Name, ex.Message);
                    _messageBoxSvc.Show(msg, MessageBoxResponse.OK, MessageBoxType.Information);

                    // track usage
                    Dictionary<string, string> trackInfo2 = new Dictionary<string, string>();
                    trackInfo2.Add("exportOpId", uniqueOpId);
                    trackInfo2.Add("ex", ex.Message);
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles / Error", trackInfo2, false);
                }
            }

            trackInfo.Add("expCnt", expCnt.ToInvariantString());
            trackInfo.Add("errCnt", errCnt.ToInvariantString());
            // track usage
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Export Profiles", trackInfo, false);
        }

        /// <summary>
        /// Same defaulting as on import: with no subscriber, existing files are overwritten for
        /// every conflict in the operation.
        /// </summary>
        private NameConflictEventArgs RaiseExportFileConflict(string fileName, string fileNameRenamed, int remainingConflictCount)
        {
            NameConflictEventArgs args = new NameConflictEventArgs(fileName, fileNameRenamed, remainingConflictCount);

            if (ExportProfileConflict != null)
            {
                ExportProfileConflict(this, args);
            }
            else
            {
                args.Resolution = NameConflictResolution.Replace;
                args.RepeatResolution = true;
            }

            return args;
        }

        /// <summary>
        /// Turns the profile name into a safe file name, appends ".pro" and combines it with the
        /// folder; when the full path is longer than 240 characters the name is shortened to fit
        /// and, if needed, given a suffix so it does not match a .pro file already in the folder.
        /// </summary>
        private string BuildSafeProfilePath(string profileName, string destFolder)
        {
            string safeFileName = FCProCore.ToSafeFileName(profileName);

            // build a Windows compatible path file; if path is too long it will fail, e.g. File.Create() fails when path is longer than 260
            string destPath = Path.Combine(destFolder, safeFileName + ".pro");

            // Leave some spare chars Windows fails when path is even close to 260 (maybe even less...)
            const int MAX_PATH_LEN = 240;
            // Paths of 240 characters or fewer are returned unchanged; any clash with an existing
            // file is then left to the caller's File.Exists check.
            if (destPath.Length > MAX_PATH_LEN)
            {
                Logger.Debug("Path to long. Truncating profile name to avoid the problem.");

                int excessLength = destPath.Length - MAX_PATH_LEN;
                // Example: a 250-character path gives an excess of 10, so the last 10 characters
                // of the safe name are cut; if the excess is larger than the name, Substring
                // throws and the caller aborts the export.
                safeFileName = safeFileName.Substring(0, safeFileName.Length - excessLength);
                int counter = 0;
                var existingFileNames = Directory.GetFiles(destFolder, "*.pro").Select(f => Path.GetFileName(f)).ToList();
                // Hex digits are appended cumulatively, not replaced: "Name" becomes "Name0", then
                // "Name01", then "Name012", until the name matches no existing .pro file in the
                // folder.
                while (existingFileNames.Contains(safeFileName + ".pro"))
                {
                    safeFileName += (counter++).ToString("X");
                }
                destPath = Path.Combine(destFolder, safeFileName + ".pro");
            }

            return destPath;
        }

        #endregion
    }
}
