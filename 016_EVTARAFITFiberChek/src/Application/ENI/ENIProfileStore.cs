/*
 * Loads and saves inspection profiles as files on the device through IMScopeApp. GetProfiles lists
 * file names, reads and parses each file, and records which file each profile UID came from.
 * CommitChanges first deletes, then saves, and relies on that UID map to find the files for
 * deleted and renamed profiles. Device and parse failures are logged and skipped rather than
 * thrown, so a partial result is returned instead of an error. A profile whose UID was never
 * loaded or saved through this store has no file entry, so deleting it does nothing.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.ENI;
using System.IO;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class ENIProfileStore : IProfileStore
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(ENIProfileStore));
        private IMScopeApp _mscopeApp;
        /// <summary>
        /// Needed because file names come from profile names, which can change; the map holds the
        /// file that actually exists for each UID.
        /// </summary>
        private IDictionary<long, string> _uidToFileNameMap;

        public ENIProfileStore(IMScopeApp mscopeApp)
        {
            _mscopeApp = mscopeApp;
            _uidToFileNameMap = new Dictionary<long, string>();
        }

        #region IProfileStore Members

        public IEnumerable<InspectionProfile> GetProfiles()
        {
            List<InspectionProfile> profiles = new List<InspectionProfile>();
            // A missing app yields an empty list instead of an exception.
            if (this._mscopeApp == null)
            {
                Logger.Warn("Cannot load profiles. _mscopeApp is null.");
                return profiles;
            }
            IList<string> profileFiles;
            try
            {
                profileFiles = _mscopeApp.GetProfileNames();
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to get profile file names", ex);
                return profiles;
            }
            // Each file is handled on its own; a read or parse failure is logged and the loop
            // moves on to the next file.
            foreach (string profileFile in profileFiles)
            {
                byte[] profileBytes = null;
                try
                {
                    profileBytes = _mscopeApp.GetProfileBytes(profileFile);
                }
                catch (Exception ex)
                {
                    Logger.Warn(String.Format("Failed to get bytes for profile file \"{0}\"", profileFile), ex);
                    continue;
                }
                try
                {
                    InspectionProfile profile = new InspectionProfile(new MemoryStream(profileBytes));
                    profiles.Add(profile);
                    // Overwrites any earlier entry, so if two files hold the same UID, both
                    // profiles are returned but the map points to the later file.
                    _uidToFileNameMap[profile.UID] = profileFile;
                }
                catch (Exception ex)
                {
                    Logger.Warn(String.Format("Failed to load profile \"{0}\" from bytes.", profileFile), ex);
                }
            }
            return profiles;
        }

        public event EventHandler ChangesCommitted;

        public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
        {
            // Only UIDs with a recorded file are deleted; profiles never loaded or saved here are
            // skipped.
            foreach (InspectionProfile profile in deletedProfiles)
            {
                if (_uidToFileNameMap.ContainsKey(profile.UID))
                {
                    DeleteProfile(_uidToFileNameMap[profile.UID]);
                }
            }
            foreach (InspectionProfile profile in savedProfiles)
            {
                SaveProfile(profile);
            }
        }

        private void SaveProfile(InspectionProfile profile)
        {
            Logger.Debug("Saving profile \"{0}\" to device...", profile.Name);
            // The flag is read and removed before serialising, so it is never written to the
            // device. Example: IsModified=false is removed and the save is skipped; true is
            // removed and the profile is saved; with no flag the profile is always saved.
            if (profile.Metadata.AuxInfo.HasProperty("IsModified"))
            {
                bool isModified = profile.Metadata.AuxInfo.GetBool("IsModified");
                profile.Metadata.AuxInfo.Remove("IsModified");
                if (!isModified)
                {
                    Logger.Debug("Profile \"{0}\" not modified. Skipped saving to device.", profile.Name);
                    return;
                }
            }

            byte[] prfileBytes;
            string fileName;

            try
            {
                MemoryStream ms = new MemoryStream();
                profile.WriteTo(ms);
                prfileBytes = ms.ToArray();
            }
            catch (Exception ex)
            {
                Logger.Warn(String.Format("Failed to save profile \"{0}\" to MemoryStream.", profile.Name), ex);
                return;
            }
            // The name is the safe form of the profile name plus ".pro"; if ToSafeFileName returns
            // "X", the file is "X.pro".
            fileName = DeriveFileName(profile.Name);
            try
            {
                _mscopeApp.WriteProfile(fileName, prfileBytes);
                Logger.Debug("Saved profile \"{0}\" to file name \"{1}\" on device.", profile.Name, fileName);
            }
            catch (Exception ex)
            {
                Logger.Warn(String.Format("Failed to save profile \"{0}\" to file name \"{1}\" on device.", profile.Name, fileName), ex);
                return;
            }
            // Runs only after the write above succeeded, so the old file is deleted and the map
            // updated only once the new file exists.
            if (_uidToFileNameMap.ContainsKey(profile.UID))
            {
                string oldFileName = _uidToFileNameMap[profile.UID];
                // Example: a profile loaded from "A.pro" and renamed to "B" is written as "B.pro",
                // then "A.pro" is deleted and the map points to "B.pro".
                if (oldFileName != fileName)
                {
                    Logger.Debug("Profile file name changed from \"{0}\" to \"{1}\". Removing old file...", oldFileName, fileName);
                    DeleteProfile(oldFileName);
                }
            }
            // Recorded for new UIDs as well, so a later delete or rename in the same session can
            // find the file.
            _uidToFileNameMap[profile.UID] = fileName;
            profile.ResetOriginalName();
        }

        /// <summary>
        /// Failures are logged, not thrown, so one failed delete does not stop the rest of a
        /// commit.
        /// </summary>
        private void DeleteProfile(string fileName)
        {
            Logger.Debug("Deleting profile file name \"{0}\" from device...", fileName);
            try
            {
                this._mscopeApp.DeleteProfile(fileName);
            }
            catch (Exception ex)
            {
                Logger.Warn(String.Format("Failed to delete profile file \"{0}\"", fileName), ex);
            }
        }

        private string DeriveFileName(string profileName)
        {
            return FCProCore.ToSafeFileName(profileName) + ".pro";
        }

        #endregion

    }
}
