/*
 * Keeps an in-memory index of the inspection profiles stored as .pro files in SourceFolder. The
 * files are read lazily on the first GetProfiles call, and saves and deletes are then mirrored to
 * disk. Four maps are kept in step with the profile list: by display name, by UID, UID to file
 * name, and full path. SaveProfile chooses between creating a file and rewriting one by whether
 * the UID is already indexed. Rewrites and deletes first move the current file to a .bak beside
 * it, replacing any older backup. Loading renames profiles whose display names collide and then
 * rewrites every file, so names stay unique in the name map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Analytics;


namespace EVTARA.FIT.FiberChek.Profiles
{
    public class LocalProfileStore : IProfileStore
    {
        /// <summary>
        /// Every profile read from disk or saved new, in load order; GetProfiles returns this list
        /// itself.
        /// </summary>
        private IList<InspectionProfile> _profiles;
        /// <summary>
        /// Display name to file name without extension; BuildSafeProfilePath also searches its
        /// values to avoid file-name collisions.
        /// </summary>
        private IDictionary<string, string> _profNameToFileNameMap;
        private IDictionary<long, InspectionProfile> _profileIndex;
        private IDictionary<long, string> _profileUIDToFileNameMap;
        /// <summary>
        /// Full file path to profile cache used by the path lookups. LoadProfilesFromDisk adds to
        /// it without resetting it, so entries persist across reloads.
        /// </summary>
        private IDictionary<string, InspectionProfile> _filePathToProfileMap;

        private bool _loadedFromDisk = false;

        public LocalProfileStore()
        {
            _profiles = new List<InspectionProfile>();
            _profNameToFileNameMap = new Dictionary<string, string>();
            _profileIndex = new Dictionary<long, InspectionProfile>();
            _profileUIDToFileNameMap = new Dictionary<long, string>();
            _filePathToProfileMap = new Dictionary<string, InspectionProfile>();
        }

        public string SourceFolder { get; set; }

        internal void LoadProfilesFromDisk()
        {
            // Resets every map except the path cache before rescanning the folder.
            _profiles = new List<InspectionProfile>();
            _profNameToFileNameMap = new Dictionary<string, string>();
            _profileIndex = new Dictionary<long, InspectionProfile>();
            _profileUIDToFileNameMap = new Dictionary<long, string>();

            bool changed = false;

            // Sort profiles by last write time. This should help us be backward compatible with custom profiles from older releases.
            // Order: First installed default profile is now the last installed default profile in the list.
            var profFiles = from s in Directory.GetFiles(SourceFolder, "*.pro") select new FileInfo(s);
            // Newest file first, so when two profiles share a name, the newer one keeps it and the
            // older one is renamed by FixDuplicateNames.
            foreach (var profFile in profFiles.OrderBy(f => f.LastWriteTime).Reverse().ToList())
            {
                var prof = new InspectionProfile(profFile.FullName);
                // Must run before the name map is updated, so the map records the possibly changed
                // name.
                changed |= FixDuplicateNames(prof);
                _profiles.Add(prof);
                _profNameToFileNameMap[prof.Name] = Path.GetFileNameWithoutExtension(profFile.FullName);
                _profileIndex[prof.UID] = prof;
                _profileUIDToFileNameMap[prof.UID] = Path.GetFileNameWithoutExtension(profFile.FullName);
                _filePathToProfileMap[profFile.FullName] = prof;
            }


            // Any rename is persisted by rewriting every indexed profile, not just the renamed
            // ones.
            if (changed)
                SaveProfilesToDisk();

            _loadedFromDisk = true;
        }

        /// <summary>
        /// Returns true when the profile's name was already in the name map and has been given a
        /// free numbered name. Example: with "Probe" and "Probe (2)" taken, "Probe" becomes "Probe
        /// (2)" and then "Probe (3)". A taken name that already ends in "(5)" skips the appended
        /// "(2)" and counts up from 5.
        /// </summary>
        private bool FixDuplicateNames(InspectionProfile profile)
        {
            bool changed = false;

            // Fix duplicate name in the case where this is a profile from an old instrument and it has a matching name with another profile we have.
            if (_profNameToFileNameMap.ContainsKey(profile.Name))
            {
                changed = true;

                // Only numbers that do not start with 0 match, so a suffix such as "(0)" is not
                // treated as a counter.
                var pattern = new Regex(@"\([1-9][0-9]*\)$");

                var newName = profile.Name;

                var matches = pattern.Matches(newName);
                // A name ending in "(0)", or in no counter at all, gets " (2)" appended, so "Probe
                // (0)" becomes "Probe (0) (2)".
                if (matches.Count == 0)
                    newName += " (2)";

                while (_profNameToFileNameMap.ContainsKey(newName))
                {
                    matches = pattern.Matches(newName);

                    var stringBuilder = new StringBuilder(newName);

                    // The match includes both brackets, so Index+1 and Length-2 select just the
                    // digits.
                    var currentNumber = int.Parse(newName.Substring(matches[0].Index + 1, matches[0].Length - 2));
                    var newNumber = currentNumber + 1;

                    // Changes only the digits and keeps the brackets, so "Probe (9)" becomes
                    // "Probe (10)", which the pattern still matches on the next pass.
                    stringBuilder.Remove(matches[0].Index + 1, matches[0].Length - 2);
                    stringBuilder.Insert(matches[0].Index + 1, newNumber);
                    
                    newName = stringBuilder.ToString();
                }

                profile.Name = newName;
            }
                

            return changed;
        }

        public IEnumerable<InspectionProfile> GetProfiles()
        {
            if (!_loadedFromDisk)
            {
                LoadProfilesFromDisk();
            }

            return _profiles;
        }

        public event EventHandler ChangesCommitted;

        /// <summary>
        /// Deletes are applied before saves, and ChangesCommitted fires once after all of them,
        /// only if no step threw.
        /// </summary>
        public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
        {
            foreach (InspectionProfile p in deletedProfiles)
            {
                DeleteProfile(p);
            }

            foreach (InspectionProfile s in savedProfiles)
            {
                SaveProfile(s);
            }

            if (ChangesCommitted != null) ChangesCommitted(this, EventArgs.Empty);
        }

        public void DeleteProfile(InspectionProfile profile)
        {
            // Null when the UID has no mapped file; then only the in-memory entries are removed.
            string fileName = GetProfilePath(profile.UID);

            if (!MiscUtils.IsNullOrEmpty(fileName))
            {
                if (File.Exists(fileName))
                {
                    // The profile is kept as a .bak rather than deleted. An older backup is first
                    // made writable and removed, because File.Move fails if the target exists.
                    string backupFile = Path.ChangeExtension(fileName, "bak");
                    if (File.Exists(backupFile))
                    {
                        File.SetAttributes(backupFile, FileAttributes.Normal);
                        File.Delete(backupFile);
                    }
                    File.Move(fileName, backupFile);
                    MiscUtils.SetFileAccessFullControl(backupFile);
                }
            }

            // The name entry is removed by the profile's current Name.
            _profNameToFileNameMap.Remove(profile.Name);
            _profiles.Remove(profile);
            _profileUIDToFileNameMap.Remove(profile.UID);
            _profileIndex.Remove(profile.UID);

            Dictionary<string, string> propertyBag = new Dictionary<string, string>();
            propertyBag.Add("name", profile.Name);
            // The UID is logged as 16 hex digits, for example 255 becomes 00000000000000FF.
            propertyBag.Add("uid", profile.UID.ToString("X16"));
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Delete Profile", propertyBag, false);
        }

        public void SaveProfile(InspectionProfile profile)
        {
            FCProCore.Logger.Debug("Saving InspectionProfile called " + profile.Name);

            // Names over 200 characters are rejected before any file or map is touched.
            if (profile.Name.Length > 200)
            {
                throw new ArgumentOutOfRangeException("The profile name is too long. Please limit it to 200 characters.");
            }

            // An unknown UID means a new profile gets a fresh file; a known UID rewrites the file
            // it is already mapped to.
            if (!_profileIndex.ContainsKey(profile.UID))
            {
                // Create a new profile
                SaveNewInspectionProfile(profile);
            }
            else
            {
                // existing profile
                SaveExistingInspectionProfile(profile);
            }
        }

        public void SaveProfilesToDisk()
        {
            foreach (InspectionProfile profile in _profileIndex.Values)
            {
                // Each indexed profile must also be in the UID-to-file map, or the indexer throws.
                string profilePath = Path.Combine(SourceFolder, _profileUIDToFileNameMap[profile.UID] + ".pro");
                profile.WriteToFile(profilePath);
                MiscUtils.SetFileAccessFullControl(profilePath);
            }
        }

        private string GetProfilePath(long profileUID)
        {
            if (_profileUIDToFileNameMap.ContainsKey(profileUID))
            {
                return Path.Combine(SourceFolder, _profileUIDToFileNameMap[profileUID] + ".pro");
            }

            return null;
        }

        /// <summary>
        /// Performs the same checks and dispatch as SaveProfile.
        /// </summary>
        public void SaveInspectionProfile(InspectionProfile profile)
        {
            FCProCore.Logger.Debug("Saving InspectionProfile called " + profile.Name);

            if (profile.Name.Length > 200)
            {
                throw new ArgumentOutOfRangeException("The profile name is too long. Please limit it to 200 characters.");
            }

            if (!_profileIndex.ContainsKey(profile.UID))
            {
                // Create a new profile
                SaveNewInspectionProfile(profile);
            }
            else
            {
                // existing profile
                SaveExistingInspectionProfile(profile);
            }
        }


        private void SaveNewInspectionProfile(InspectionProfile profile)
        {
            // The legacy IsModified flag is stripped and never written into a new file.
            if (profile.Metadata.AuxInfo.HasProperty("IsModified"))
            {
                // Backwards compatability.
                profile.Metadata.AuxInfo.Remove("IsModified");
            }

            FCProCore.Logger.Debug("Saving a new InspectionProfile to disk and adding to DB: " + profile.Name);
            string profilePath = BuildSafeProfilePath(profile.Name);

            profile.WriteToFile(profilePath);

            _profiles.Add(profile);
            // Dictionary.Add throws on a duplicate UID; the callers only reach here after checking
            // the index.
            _profileIndex.Add(profile.UID, profile);
            _profNameToFileNameMap[profile.Name] = Path.GetFileNameWithoutExtension(profilePath);
            _profileUIDToFileNameMap[profile.UID] = Path.GetFileNameWithoutExtension(profilePath);

            MiscUtils.SetFileAccessFullControl(profilePath);
        }

        private void SaveExistingInspectionProfile(InspectionProfile profile)
        {
            if (profile.Metadata.AuxInfo.HasProperty("IsModified"))
            {
                // IsModified set to false skips the write entirely. When the flag is absent, the
                // profile is always written.
                var isModified = profile.Metadata.AuxInfo.GetBool("IsModified");
                profile.Metadata.AuxInfo.Remove("IsModified"); // Auxinfo Data no longer necessary but to be backwards compatible continue to place and remove.

                if (!isModified)
                {
                    return;
                }
            }

            FCProCore.Logger.Debug("Saving a exisiting InspectionProfile to disk and updating DB: " + profile.Name);
            string profilePath = GetProfilePath(profile.UID);

            // A rename moves the file first, so the backup and rewrite below act on the new path
            // and the old path is left empty.
            if (profile.Name != profile.OriginalName)
            {
                FCProCore.Logger.DebugFormat("Profile changed named from {0} to {1}", profile.OriginalName, profile.Name);
                // Files name changed, must move the file and update the maps
                _profNameToFileNameMap.Remove(profile.OriginalName);

                string newFilePath = BuildSafeProfilePath(profile.Name);

                File.Move(profilePath, newFilePath);
                MiscUtils.SetFileAccessFullControl(newFilePath);

                profilePath = newFilePath;

                _profNameToFileNameMap[profile.Name] = Path.GetFileNameWithoutExtension(profilePath);
                _profileUIDToFileNameMap[profile.UID] = Path.GetFileNameWithoutExtension(profilePath);
            }

            // Backup the previous
            string backupFile = Path.ChangeExtension(profilePath, "bak");
            if (File.Exists(backupFile))
            {
                File.SetAttributes(backupFile, FileAttributes.Normal);
                File.Delete(backupFile);
            }

            File.Move(profilePath, backupFile);
            MiscUtils.SetFileAccessFullControl(backupFile);

            profile.WriteToFile(profilePath);
            MiscUtils.SetFileAccessFullControl(profilePath);
            // Makes the next save see no rename, so the file is not moved again.
            profile.ResetOriginalName();
        }

        /// <summary>
        /// Builds SourceFolder\&lt;safe name&gt;.pro, cut back to at most 240 characters. Example:
        /// a 250-character path drops the last 10 characters of the file name. Only on this
        /// truncation path is the result checked against existing file names.
        /// </summary>
        private string BuildSafeProfilePath(string profileName)
        {
            FCProCore.Logger.Debug("Building a safe profile path for a new profile named " + profileName);

            string safeFileName = FCProCore.ToSafeFileName(profileName);
            string profilePath = Path.Combine(SourceFolder, safeFileName + ".pro");

            // The path can only be so long. 256 is max path length for the instrument. 
            // On PC we're not aware of the limits but lets be safe and consider os.
            const int maxProfilePathLength = 240;
            if (profilePath.Length > maxProfilePathLength)
            {
                FCProCore.Logger.Debug("Path to long. Truncating profile name to avoid the problem.");
                var muchTooLong = profilePath.Length - maxProfilePathLength;
                safeFileName = safeFileName.Substring(0, safeFileName.Length - muchTooLong);

                // If we have profiles in the DB, compare file name to make sure that the profile name is not already in use.
                if (_profiles == null)
                    LoadProfilesFromDisk();

                // Loop in the unlikely event that we have truncated into another file names uniqueness constraint.
                int loopCounter = 0;
                // On a clash a hex counter is appended to the already extended name each pass:
                // "abc" becomes "abc0", then "abc01", then "abc012".
                while (_profNameToFileNameMap.Values.Contains(safeFileName))
                {
                    safeFileName = safeFileName + (loopCounter++).ToString("X");
                }

                // Rebuild profilePath again now that we have truncated the filename. 
                profilePath = Path.Combine(SourceFolder, safeFileName + ".pro");
            }

            return profilePath;
        }

        /// <summary>
        /// Keyed by the full path, so relative and absolute forms of one file share a single entry.
        /// A profile loaded here is cached but not added to the profile list or the other maps.
        /// </summary>
        public InspectionProfile GetExistingOrLoadFromPath(string filePath)
        {
            var info = new FileInfo(filePath);

            // We already have this loaded
            if (_filePathToProfileMap.ContainsKey(info.FullName))
            {
                return _filePathToProfileMap[info.FullName];
            }

            // We don't have this info in memory
            var profile = new InspectionProfile(filePath);
            _filePathToProfileMap[info.FullName] = profile;

            return profile;
        }

        /// <summary>
        /// Lookup only: returns null instead of reading the file when the path is not cached.
        /// </summary>
        public InspectionProfile GetExistingFromPath(string filePath)
        {
            var info = new FileInfo(filePath);

            // We already have this loaded
            if (_filePathToProfileMap.ContainsKey(info.FullName))
            {
                return _filePathToProfileMap[info.FullName];
            }
            else
            {
                return null;
            }
        }
    }
}
