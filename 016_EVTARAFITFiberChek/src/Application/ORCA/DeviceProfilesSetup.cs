/*
 * Edits two lists of inspection profiles side by side: the left list comes from a PC profile store
 * and the right list from a device store, shown through the base class's chooser. The constructor
 * sets the chooser to allow copying but not moving between lists, and hooks the reorder and copy
 * handlers. DoLoad must run first, because it creates the two ProfileSetupHelper objects that
 * every handler and commit override reads. Copying a profile either overwrites a writable profile
 * of the same name, after the user confirms, or adds a duplicate to the target side. New,
 * duplicate, edit and delete commits save through the matching helper and then rebuild the lists;
 * DoCommitChanges writes both helpers when the chooser reports changes or _shouldCommitChanges is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using CommonServiceLocator;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using System.Device.Location;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Automation;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Microscopes;
using MessageBoxResponse = EVTARA.FIT.Applications.MessageBoxResponse;
using MessageBoxType = EVTARA.FIT.Applications.MessageBoxType;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class DeviceProfilesSetup : ProfilesSetupBase, IDataErrorInfo
    {
        #region ctor
        
        /// <summary>
        /// The raw stores are kept only until DoLoad wraps each one in a helper.
        /// </summary>
        private IProfileStore _pcStore;
        private IProfileStore _deviceStore;

        public DeviceProfilesSetup(IProfileStore pcStore, IProfileStore deviceStore, IUnityContainer container, IMessageBoxService msgBoxSvc, IRuntimePropertyScope runtimeProperties, IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base(container, msgBoxSvc, runtimeProperties, eventSvc, loggerFactory, false)
        {
            _pcStore = pcStore;
            _deviceStore = deviceStore;
            
            // Setup the Chooser to allow for copying when managing an ORCA Device, or ENI Device
            _chooser.MoveLeft.AddIsSupportedStrategy(new StrategyChain<bool>{ BaseValue = false });
            _chooser.MoveRight.AddIsSupportedStrategy(new StrategyChain<bool>{ BaseValue = false });
            _chooser.CopyLeft.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = true });
            _chooser.CopyRight.AddIsSupportedStrategy(new StrategyChain<bool> { BaseValue = true });
            // The reorder queries are answered by the handlers below, which only veto moving while
            // a left item is selected.
            _chooser.QueryCanMoveUp += new EventHandler<EVTARA.FIT.DotNetCommons.QueryEventArgs<bool?>>(chooser_QueryCanMoveUp);
            _chooser.QueryCanMoveDown += new EventHandler<EVTARA.FIT.DotNetCommons.QueryEventArgs<bool?>>(chooser_QueryCanMoveDown);
            _chooser.OnCopyLeft += new EventHandler<EVTARA.FIT.DotNetCommons.QueryEventArgs<InspectionProfile>>(chooser_OnCopyLeft);
            _chooser.OnCopyRight += new EventHandler<EVTARA.FIT.DotNetCommons.QueryEventArgs<InspectionProfile>>(chooser_OnCopyRight);

            // Important: If we're working with a P5000i's profiles then allow
            // the longer-than-normal NameMaxByteCount.
            if (deviceStore is LocalProfileStore)
            {
                // Only a LocalProfileStore device store sets this flag; NameMaxByteCount then
                // returns the base limit instead of 44.
                _isP5000i = true;
            }
        }

        #region Chooser Event Handlers
        
        /// <summary>
        /// Sets e.Value to false only when a left profile is selected, because the left list is
        /// always sorted by name; otherwise e.Value is left unchanged.
        /// </summary>
        private void chooser_QueryCanMoveUp(object sender, EVTARA.FIT.DotNetCommons.QueryEventArgs<bool?> e)
        {
            if (_chooser.LeftSelectedItem != null)
            {
                e.Value = false;
            }
        }

        private void chooser_QueryCanMoveDown(object sender, EVTARA.FIT.DotNetCommons.QueryEventArgs<bool?> e)
        {
            if (_chooser.LeftSelectedItem != null)
            {
                e.Value = false;
            }
        }

        /// <summary>
        /// Copies a device profile to the PC side. e.Value carries the source profile in and the
        /// result out: null when an existing left profile was overwritten or the copy was refused
        /// or declined, or the new duplicate otherwise.
        /// </summary>
        private void chooser_OnCopyLeft(object sender, EVTARA.FIT.DotNetCommons.QueryEventArgs<InspectionProfile> e)
        {
            Logger.Trace("");

            var rightProfile = e.Value;
            
            // check for conflicting names
            var dupes = (from p in _chooser.LeftItems where p.Name == rightProfile.Name select p).ToArray();
            
            var auditEventArgs = new Dictionary<string, string>();
            
            // Only the first left profile with exactly the same name (a case-sensitive match) is
            // checked.
            var target = dupes.FirstOrDefault();
            if (target != null)
            {
                // A read-only target is never overwritten; the user only gets a warning and
                // nothing changes.
                if (target.IsReadOnly)
                {
                    //Reject as system has 2 profile with same name, one is read only profile, other is writable
                    string _msg = MiscUtils.FormatAux(LocalizationExtensions.Localize("CannotOverwriteProfileWarning"), rightProfile.Name);
                    _messageBoxSvc.Show(_msg, MessageBoxResponse.OK, MessageBoxType.Exclamation);
                }
                else
                {
                    string _msg = MiscUtils.FormatAux(LocalizationExtensions.Localize("OverwriteProfileWarning_1"), rightProfile.Name);
                    var response = _messageBoxSvc.Show(_msg, MessageBoxResponse.YesNo, MessageBoxType.Exclamation);
                    if (response == MessageBoxResponse.Yes)
                    {
                        target.CopyFrom(rightProfile, true);
                        target.Metadata.AuxInfo.Set("IsModified", true);

                        // An in-place overwrite adds or removes no list items, so this flag makes
                        // DoCommitChanges write anyway.
                        _shouldCommitChanges = true;

                        auditEventArgs.Add("name", target.Name);
                        // The UID is written as eight uppercase hex digits, for example 255
                        // becomes "000000FF".
                        auditEventArgs.Add("uid", target.UID.ToString("X8"));
                        auditEventArgs.Add("dir", "left");
                        auditEventArgs.Add("overwrite", "1");
                        ActivityMonitor.Instance.TrackEvent("Device Setup", "Copy Profile", auditEventArgs, false);
                    }
                }

                // Set to null in every overwrite case, including a refused or declined one, so no
                // extra item is returned.
                e.Value = null;
            }
            else
            {
                // duplicate
                InspectionProfile duplicate = null;
                // A read-only source is cloned, and a writable one is duplicated and keeps the
                // source's SortIndex.
                if (rightProfile.IsReadOnly)
                {
                    duplicate = rightProfile.Clone(true);
                }
                else
                {
                    duplicate = rightProfile.Duplicate();
                    duplicate.SortIndex = rightProfile.SortIndex;
                }

                duplicate.Metadata.AuxInfo.Set("IsModified", true);
                
                // Adding the copy changes the collections, so _shouldCommitChanges is not set
                // here.
                _pcHelper.AddProfile(duplicate);
                
                e.Value = duplicate;

                auditEventArgs.Add("name", duplicate.Name);
                auditEventArgs.Add("uid", duplicate.UID.ToString("X8"));
                auditEventArgs.Add("dir", "left");
                auditEventArgs.Add("overwrite", "0");
                ActivityMonitor.Instance.TrackEvent("Device Setup", "Copy Profile", auditEventArgs, false);
            }
        }

        /// <summary>
        /// Mirrors chooser_OnCopyLeft for copies onto the device. The differences: CopyFrom gets a
        /// third argument of false, the duplicate keeps no SortIndex, its name is fitted to the
        /// device's byte limit, and the right sort indices are reapplied.
        /// </summary>
        private void chooser_OnCopyRight(object sender, EVTARA.FIT.DotNetCommons.QueryEventArgs<InspectionProfile> e)
        {
            Logger.Trace("");

            var leftProfile = e.Value;

            // check for conflicting names
            var dupes = (from p in _chooser.RightItems where p.Name == leftProfile.Name select p).ToArray();

            var auditEventArgs = new Dictionary<string, string>();

            var target = dupes.FirstOrDefault();
            if (target != null)
            {
                if (target.IsReadOnly)
                {
                    //Reject as system has 2 profile with same name, one is read only profile, other is writable
                    string _msg = LocalizationExtensions.Localize("CannotOverwriteProfileWarning_2", leftProfile.Name);
                    _messageBoxSvc.Show(_msg, MessageBoxResponse.OK, MessageBoxType.Exclamation);
                }
                else
                {
                    string _msg = MiscUtils.FormatAux(LocalizationExtensions.Localize("OverwriteProfileWarning_2"), leftProfile.Name);
                    var response = _messageBoxSvc.Show(_msg, MessageBoxResponse.YesNo, MessageBoxType.Exclamation);
                    if (response == MessageBoxResponse.Yes)
                    {
                        target.CopyFrom(leftProfile, true, false);
                        target.Metadata.AuxInfo.Set("IsModified", true);

                        _shouldCommitChanges = true;

                        auditEventArgs.Add("name", target.Name);
                        auditEventArgs.Add("uid", target.UID.ToString("X8"));
                        auditEventArgs.Add("dir", "right");
                        auditEventArgs.Add("overwrite", "1");
                        ActivityMonitor.Instance.TrackEvent("Device Setup", "Copy Profile", auditEventArgs, false);
                    }
                }

                e.Value = null;
            }
            else
            {
                // duplicate
                InspectionProfile duplicate = null;
                if (leftProfile.IsReadOnly)
                {
                    duplicate = leftProfile.Clone(true);
                }
                else
                {
                    duplicate = leftProfile.Duplicate();
                }

                duplicate.Metadata.AuxInfo.Set("IsModified", true);
                
                // The duplicate-name check above used the unshortened name; a name that has to be
                // shortened is made unique again inside SanitizeProfileName.
                duplicate.Name = SanitizeProfileName(duplicate.Name);

                _deviceHelper.AddProfile(duplicate);
                
                e.Value = duplicate;
                
                // Renumbers the right list so the new item's SortIndex matches its position.
                _chooser.ApplyRightSortIndices();

                auditEventArgs.Add("name", duplicate.Name);
                auditEventArgs.Add("uid", duplicate.UID.ToString("X8"));
                auditEventArgs.Add("dir", "right");
                auditEventArgs.Add("overwrite", "0");
                ActivityMonitor.Instance.TrackEvent("Device Setup", "Copy Profile", auditEventArgs, false);
            }
        }

        // Adjusts name to comply with NameMaxByteCount
        private string SanitizeProfileName(string name)
        {
            // The limit is in UTF-8 bytes. A name within it is returned unchanged. A longer name
            // is cut to at most NameMaxByteCount - 4 characters and then trimmed one character at
            // a time until it fits in NameMaxByteCount - 4 bytes. For example, with a limit of 44,
            // a 50-character ASCII name becomes 40 characters before the fixer runs.
            var NameMaxByteCount = this.NameMaxByteCount;
            
            if (Encoding.UTF8.GetByteCount(name) > NameMaxByteCount)
            {
                // Each character takes at least one byte, so a name longer than this cannot fit.
                // Cutting by characters first shortens the byte loop; 40 two-byte characters (80
                // bytes) are then trimmed to 20.
                if (name.Length > NameMaxByteCount - 4)
                {
                    name = name.Substring(0, NameMaxByteCount - 4);
                }
                
                while (Encoding.UTF8.GetByteCount(name) > NameMaxByteCount - 4)
                {
                    name = name.Substring(0, name.Length - 1);
                }
                
                // The shortened name is made unique against the current right-hand names.
                name = DuplicateNameFixer.FixSingleName(name, 2, _chooser.RightItems.Select(p => p.Name));
            }
            
            return name;
        }

        #endregion

        #endregion

        #region Overrides / Properties

        /// <summary>
        /// The helpers must exist before RebuildCollections, because GetLeftProfiles and
        /// GetRightProfiles read from them.
        /// </summary>
        protected override void DoLoad()
        {
            _pcHelper = new ProfileSetupHelper(_pcStore);
            _deviceHelper = new ProfileSetupHelper(_deviceStore);
            
            RebuildCollections();

            
            // mark read-only profiles that have not yet been write-protected by firmware
            var pre171ProfileNames = FCProCore.DB.GetPre171ProfileNames();
            // Any device profile whose name is on this list is marked read-only in memory after
            // the lists are built.
            foreach (var p in _deviceHelper.GetProfiles())
            {
                if (pre171ProfileNames.Contains(p.Name))
                {
                    p.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Left profiles are ordered by name only; right profiles by SortIndex, with ties broken by
        /// name.
        /// </summary>
        protected override IEnumerable<InspectionProfile> GetLeftProfiles()
        {
            return _pcHelper.GetProfiles().OrderBy(p => p.Name);
        }

        protected override IEnumerable<InspectionProfile> GetRightProfiles()
        {
            return _deviceHelper.GetProfiles().OrderBy(p => p.SortIndex).ThenBy(p => p.Name);
        }

        protected override bool CanNewProfile()
        {
            return true;
        }

        protected override bool CanDuplicateProfile()
        {
            return SelectedProfile != null;
        }

        protected override bool CanViewProfile()
        {
            // View applies only to read-only profiles and edit only to writable ones, so exactly
            // one of the two is offered for a selected profile.
            return SelectedProfile != null && SelectedProfile.IsReadOnly;
        }

        protected override bool CanEditProfile()
        {
            return SelectedProfile != null && !SelectedProfile.IsReadOnly;
        }

        protected override bool CanDeleteProfile()
        {
            if (SelectedProfile == null)
            {
                return false;
            }

            // A read-only profile can be deleted only from the device side; a writable one from
            // either side.
            return !SelectedProfile.IsReadOnly || IsRightProfile(SelectedProfile);
        }

        /// <summary>
        /// New profiles always go to the device store.
        /// </summary>
        protected override void OnCommitNewProfile(InspectionProfile profile)
        {
            // short.MaxValue places the profile last in the right ordering until sort indices are
            // reapplied.
            profile.SortIndex = short.MaxValue;
            
            _deviceHelper.SaveProfile(profile);

            RebuildCollections();

            _chooser.RightSelectedItem = profile;
        }

        /// <summary>
        /// The duplicate is saved to the same side as its original; right-side saves renumber the
        /// sort indices.
        /// </summary>
        protected override void OnCommitDuplicateProfile(InspectionProfile original, InspectionProfile profile)
        {
            Logger.Trace("");

            profile.SortIndex = short.MaxValue;
            
            if (IsLeftProfile(original))
            {
                _pcHelper.SaveProfile(profile);
            }
            else if (IsRightProfile(original))
            {
                _deviceHelper.SaveProfile(profile);
                
                _chooser.ApplyRightSortIndices();
            }

            RebuildCollections();

            // Selection is set after the rebuild, testing which list now holds the profile.
            if (IsLeftProfile(profile))
            {
                _chooser.LeftSelectedItem = profile;
            }
            else if (IsRightProfile(profile))
            {
                _chooser.RightSelectedItem = profile;
            }
        }

        protected override void OnCommitEditProfile(InspectionProfile profile)
        {
            Logger.Trace("");

            if (IsLeftProfile(profile))
            {
                _pcHelper.SaveProfile(profile);
            }
            else if (IsRightProfile(profile))
            {
                _deviceHelper.SaveProfile(profile);
            }

            RebuildCollections();

            if (IsLeftProfile(profile))
            {
                _chooser.LeftSelectedItem = profile;
            }
            else if (IsRightProfile(profile))
            {
                _chooser.RightSelectedItem = profile;
            }
        }

        protected override void OnCommitDeleteProfile(InspectionProfile profile)
        {
            Logger.Trace("");

            if (IsLeftProfile(profile))
            {
                _pcHelper.DeleteProfile(profile);
            }
            else if (IsRightProfile(profile))
            {
                _deviceHelper.DeleteProfile(profile);
                
                _chooser.ApplyRightSortIndices();
            }

            RebuildCollections();

            // Sets the flag so that DoCommitChanges writes the deletion.
            _shouldCommitChanges = true;
        }

        /// <summary>
        /// The checks run in order and each label ends with a space; any other store type gives an
        /// empty string.
        /// </summary>
        protected override string GetMgrType()
        {
            if (_deviceStore is IOrcaDevice)
            {
                return "OLP-82 ";
            }
            else if (_deviceStore is ENIProfileStore)
            {
                return "ENI ";
            }
            else if (_deviceStore is LocalProfileStore)
            {
                return "P5000i ";
            }

            return "";
        }

        protected override string GetDeviceType()
        {
            var isORCA = _deviceStore as IOrcaDevice;
            if (isORCA != null)
            {
                // Underscores in the device type name become hyphens, so a value named A_B gives
                // "A-B".
                return isORCA.DeviceType.ToString().Replace('_', '-');
            }
            else if (_deviceStore is ENIProfileStore)
            {
                return "ENI";
            }
            else if (_deviceStore is LocalProfileStore)
            {
                return "P5000i";
            }

            return "";
        }

        protected override string GetDeviceSerNo()
        {
            var isORCA = _deviceStore as IOrcaDevice;
            if (isORCA != null)
            {
                string label = isORCA.Label;

                // A null, empty or all-whitespace label is reported as "NA", as is every store
                // that is not an IOrcaDevice.
                if (string.IsNullOrEmpty(label) || label.Trim().Length == 0)
                {
                    label = "NA";
                }

                return label;
            }

            return "NA";
        }

        protected override string[] GetExistingNames(bool isNew)
        {
            // New profiles go to the device, so their names are checked against device names;
            // otherwise the list depends on whether the selection is the right-hand item.
            if (isNew || SelectedProfile == _chooser.RightSelectedItem)
            {
                return _deviceHelper.ExistingNames;
            }

            return _pcHelper.ExistingNames;
        }

        protected override int NameMaxByteCount
        {
            get
            {
                // Every store except a P5000i's is limited to 44 bytes.
                return _isP5000i ? base.NameMaxByteCount : 44;
            }
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Nothing is written when the chooser reports no change and the flag is unset, or once the
        /// setup is closed. The PC helper is committed before the device helper.
        /// </summary>
        protected override void DoCommitChanges()
        {
            if (_chooser.CollectionsChanged || _shouldCommitChanges)
            {
                if (!IsClosed)
                {
                    // Under automation the right sort indices are not renumbered before writing.
                    if (IsAutomationControlled == false)
                        _chooser.ApplyRightSortIndices();

                    _pcHelper.CommitChanges();
                    _deviceHelper.CommitChanges();
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set only in the constructor; read by NameMaxByteCount.
        /// </summary>
        private bool _isP5000i = false;

        /// <summary>
        /// Created in DoLoad and null before it runs.
        /// </summary>
        protected ProfileSetupHelper _pcHelper;
        protected ProfileSetupHelper _deviceHelper;
        #endregion

        #region properties

        
        // Indicates if _shouldCommitChanges needs to be manually set
        // i.e. inventory management case where writing to device typically occurs,
        // but in the inventory management case the "device" is abstract
        internal bool ShouldCommitChanges { get { return _shouldCommitChanges; } set { _shouldCommitChanges = value; } }

        /// <summary>
        /// When true, DoCommitChanges skips renumbering the right sort indices.
        /// </summary>
        internal bool IsAutomationControlled { get; set; }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Per-property errors are always null.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                //Don't currently need return anything
                return null;
            }
        }

        /// <summary>
        /// Reports a localized error while the device list is empty, and null otherwise.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get
            {
                //Return status to any subscribing Views so they could
                //choose to update its UI element if some error occurs.
                if (Chooser.RightItems.Count == 0)
                    return LocalizationExtensions.Localize("ZeroProfilesError");

                return null;
            }
        }

        #endregion 
    }
}
