/*
 * Moves inspection profiles between .pro files and memory. A load reads a stream obtained from
 * FiberVBHelperClass for the path. A folder load reads each matching file and keys the results by
 * profile name. Saves serialize the profile into a MemoryStream and then write it to the file.
 * Saving and deleting keep one .bak beside the file, and saved files are left ReadOnly, so later
 * overwrites and deletes clear attributes first. The extension methods at the end clone, merge or
 * persist whole collections; profiles marked for deletion are removed from the folder rather than
 * saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVTARA.FIT.FiberChek.Utils;
using JalneTra;
using FiberLib;
namespace EVTARA.FIT.FiberChek.Profiles.FC2Interop
{
    public static class ProfileUtils
    {
        /// <summary>
        /// The cast throws InvalidCastException if the loaded object does not implement
        /// IInspectionProfileAux.
        /// </summary>
        public static Profile LoadFC2Profile(string fullPath)
        {
            InspectionProfile wsiProfile = GetWSIProfileFromPath(fullPath);
            return new Profile((IInspectionProfileAux)wsiProfile);
        }

        public static InspectionProfile GetWSIProfileFromPath(string fullPath)
        {
            FiberLib.IPersistStreamInit profile;
            FiberLib.IStream        inStream = null;
            IVBHelper               vbHelper = new FiberVBHelperClass();
            InspectionProfile       wsiProfile = null;

            #region Load the Profile
            profile = new InspectionProfileClass() as FiberLib.IPersistStreamInit;
            inStream = vbHelper.CreateInputStream(fullPath);
            profile.Load(inStream);

            if (profile != null)
            {
                wsiProfile = profile as InspectionProfile;
            }
            #endregion
            return wsiProfile;
        }

        public static IList<InspectionProfile> GetWSIProfilesFromFolder(string directory)
        {
            IList<InspectionProfile> retval = new List<InspectionProfile>();
            // Only the top folder is searched, and .bak backups are skipped. A three-letter
            // pattern such as *.pro also matches longer extensions that begin with .pro.
            foreach (string filename in Directory.GetFiles(directory, "*.pro"))
            {
                retval.Add(GetWSIProfileFromPath(filename));
            }
            return retval;
        }

        /// <summary>
        /// Keys come from each profile's Name, not its file name. If two files hold the same
        /// profile name, only the later one is kept, and ProfileAdded is not raised.
        /// </summary>
        public static ProfileCollection GetProfileCollectionFromFolder(string directory)
        {
            ProfileCollection retval = new ProfileCollection();
            IList<InspectionProfile> wsiProfiles = GetWSIProfilesFromFolder(directory);
            foreach (InspectionProfile wsiProfile in wsiProfiles)
            {
                retval.InternalDictionary[wsiProfile.Name] = new Profile((IInspectionProfileAux)wsiProfile);
            }
            return retval;
        }

        public static void SaveWSIProfileToFolder(InspectionProfile wsiProfile, string directory)
        {
            // The file name comes from the profile name; for example, "SM 9/125" becomes "SM
            // 9f125.pro" inside directory.
            string fullPath = Path.Combine(directory, FixFileName(wsiProfile.Name) + ".pro");
            // create a backup just in case
            if (File.Exists(fullPath))
            {
                // Only one backup generation is kept: an older .bak is removed, then the current
                // file becomes the new .bak. Attributes are reset first because saves leave files
                // ReadOnly, and File.Delete rejects read-only files.
                string backupPath = Path.ChangeExtension(fullPath, "bak");
                if (File.Exists(backupPath))
                {
                    File.SetAttributes(backupPath, FileAttributes.Normal);
                    File.Delete(backupPath);
                }
                File.Move(fullPath, backupPath);
            }
            using (FileStream outFileStream = File.Create(fullPath))
            {
                using (MemoryStream outMemoryStream = new MemoryStream())
                {
                    // The profile is saved into memory through the wrapper and then copied to the
                    // file. GetBuffer can return an array larger than the data, so only Length
                    // bytes are written.
                    IStreamWrapper outIStream = new IStreamWrapper(outMemoryStream);
                    ((EVTARA.FIT.FiberChek.Utils.IPersistStreamInit)wsiProfile).Save(outIStream, true);
                    outFileStream.Write(outMemoryStream.GetBuffer(), 0, (int)outMemoryStream.Length);
                }
            }
            // Leaving the file ReadOnly is why the next save or delete resets attributes before
            // touching it.
            File.SetAttributes(fullPath, FileAttributes.ReadOnly | FileAttributes.Archive);
        }

        /// <summary>
        /// Same backup, write and ReadOnly steps as SaveWSIProfileToFolder, but fullPath is used as
        /// given, with no name fixing.
        /// </summary>
        public static void SaveWSIProfileToPath(InspectionProfile wsiProfile, string fullPath)
        {
            // create a backup just in case
            if (File.Exists(fullPath))
            {
                string backupPath = Path.ChangeExtension(fullPath, "bak");
                if (File.Exists(backupPath))
                {
                    File.SetAttributes(backupPath, FileAttributes.Normal);
                    File.Delete(backupPath);
                }
                File.Move(fullPath, backupPath);
            }
            using (FileStream outFileStream = File.Create(fullPath))
            {
                using (MemoryStream outMemoryStream = new MemoryStream())
                {
                    IStreamWrapper outIStream = new IStreamWrapper(outMemoryStream);
                    ((EVTARA.FIT.FiberChek.Utils.IPersistStreamInit)wsiProfile).Save(outIStream, true);
                    outFileStream.Write(outMemoryStream.GetBuffer(), 0, (int)outMemoryStream.Length);
                }
            }
            File.SetAttributes(fullPath, FileAttributes.ReadOnly | FileAttributes.Archive);
        }

        /// <summary>
        /// Unlike a save, an existing .bak is kept rather than replaced, so the backup may be older
        /// than the deleted file. A missing .pro file makes this a no-op.
        /// </summary>
        public static void DeleteWSIProfileFromFolder(InspectionProfile wsiProfile, string directory)
        {
            string fullPath = Path.Combine(directory, FixFileName(wsiProfile.Name) + ".pro");
            // create a backup just in case
            if (File.Exists(fullPath))
            {
                string backupPath = Path.ChangeExtension(fullPath, "bak");
                if (!File.Exists(backupPath))
                {
                    File.Copy(fullPath, backupPath);
                }
                // Needed because saved files are ReadOnly and could not otherwise be deleted.
                File.SetAttributes(fullPath, FileAttributes.Normal);
                File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Produces a separate object through a save-and-load round trip in memory, so the copy
        /// holds exactly what Save writes.
        /// </summary>
        public static InspectionProfile GetWSIProfileClone(InspectionProfile wsiProfile)
        {
            InspectionProfile retval = new InspectionProfileClass();
            using (MemoryStream mstream = new MemoryStream())
            {
                IStreamWrapper streamWrapper = new IStreamWrapper(mstream);
                ((EVTARA.FIT.FiberChek.Utils.IPersistStreamInit)wsiProfile).Save(streamWrapper, true);
                // Reset the stream's position, or loading will fail
                streamWrapper.Seek(0, 0, new IntPtr());

                ((EVTARA.FIT.FiberChek.Utils.IPersistStreamInit)retval).Load(streamWrapper);
            }
            return retval;
        }

        /// <summary>
        /// Swaps each listed character for a letter. The mapping is one-way: "A/B" and "AfB" both
        /// give "AfB".
        /// </summary>
        private static String FixFileName(String fileName)
        {
            //Replace chars \/:*?"<>|
            fileName = fileName.Replace(@"\", "b");
            fileName = fileName.Replace(@"/", "f");
            fileName = fileName.Replace(@":", "c");
            fileName = fileName.Replace(@"*", "a");
            fileName = fileName.Replace(@"?", "m");
            fileName = fileName.Replace("\"", "q");			//next to enter char
            fileName = fileName.Replace(@"<", "l");
            fileName = fileName.Replace(@">", "g");
            fileName = fileName.Replace(@"|", "p");
            return fileName;
        }

        #region IProfileCollection round trip operations
        /// <summary>
        /// Files for profiles that are not in the collection are left untouched.
        /// </summary>
        public static void SaveProfilesToFolder(IProfileCollection profiles, string directory)
        {
            foreach (Profile profile in profiles)
            {
                if (profile.IsMarkedForDeletion)
                    DeleteWSIProfileFromFolder(profile.WSIProfile, directory);
                else
                    SaveWSIProfileToFolder(profile.WSIProfile, directory);
            }
        }

        /// <summary>
        /// Each entry is p.Clone() keyed by Name, so later duplicates replace earlier ones and no
        /// ProfileAdded fires.
        /// </summary>
        public static ProfileCollection GetProfileClones(this IProfileCollection profiles)
        {
            ProfileCollection retval = new ProfileCollection();
            foreach (Profile p in profiles)
                retval.InternalDictionary[p.Name] = p.Clone();

            return retval;
        }

        /// <summary>
        /// Matches profiles by Name. An existing profile is updated in place with CopyFrom, so
        /// references to it stay valid. A new profile is added as the same object, not a copy, and
        /// on a ProfileCollection this raises ProfileAdded. Profiles missing from otherProfiles are
        /// kept.
        /// </summary>
        public static void IncorporateChanges(this IProfileCollection thisProfiles, IProfileCollection otherProfiles)
        {
            foreach (Profile otherProfile in otherProfiles)
            {
                if (thisProfiles.ContainsProfile(otherProfile))
                {
                    thisProfiles[otherProfile.Name].CopyFrom(otherProfile);
                }
                else
                {
                    thisProfiles.Add(otherProfile);
                }
            }
        }
        #endregion
    }
}
