/*
 * Loads and stores inspection profiles as ".pro" files in the "Profiles" subfolder of a FiberChek
 * mobile folder on one portable (WPD) device, and exposes the device name as an observable
 * DisplayName. GetProfiles reads the files once and fills two caches keyed by profile UID: the
 * profiles themselves and the device file each came from. CommitChanges relies on those caches and
 * on the Profiles folder reference, so GetProfiles must run before it. A deleted profile's file is
 * renamed to ".bak" instead of being removed. Rewriting an existing profile first moves the
 * current file to ".bak", and on a COM write error the backup is renamed back to the original
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices.WPD;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Diagnostics;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EvtaraIct = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;
using EvtaraLogging = EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.FCMobile
{
	public class FCMDevice : IFCMDevice
	{
		private WpdDevice _device;
		private WpdFolderInfo _fcMobileFolder;
		private WpdFolderInfo _profilesFolder;
		private ObservableProperty<string> _displayNameProp;
		/// <summary>
		/// Profile cache keyed by UID; null until GetProfiles first runs, after which GetProfiles
		/// returns it without reading the device again.
		/// </summary>
		private IDictionary<long, InspectionProfile> _storedProfiles;
		/// <summary>
		/// Device file for each cached UID, used to find the file to rename on delete and on save.
		/// </summary>
		private IDictionary<long, WpdFileInfo> _profileUIDToFileNameMap;
		/// <summary>
		/// Shared by all instances and created by whichever constructor runs first; factories
		/// passed to later instances are not used.
		/// </summary>
		private static ILogger Logger;

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// The path is resolved from the device root with TryGetFolder, so the folder can be null
		/// here.
		/// </summary>
		public FCMDevice(WpdDevice device, string fcMobileFolderPath, ILoggerFactory loggerFactory)
		{
			if (Logger == null)
			{
				Logger = loggerFactory.CreateLogger(typeof(FCMDevice).Name);
			}
			_device = device;
			_fcMobileFolder = device.GetFileSystemRoot().TryGetFolder(fcMobileFolderPath);
			DeviceName = device.FriendlyName;
			DeviceID = device.DeviceId;
			// DisplayName starts as the device's friendly name, and changes are reported through
			// NotifyPropertyChanged.
			_displayNameProp = new ObservableProperty<string>(this, "DisplayName", NotifyPropertyChanged, null, DeviceName);
		}

		public FCMDevice(WpdDevice device, WpdFolderInfo fcMobileFolder, ILoggerFactory loggerFactory)
		{
			if (Logger == null)
			{
				Logger = loggerFactory.CreateLogger(typeof(FCMDevice).Name);
			}
			_device = device;
			_fcMobileFolder = fcMobileFolder;
			DeviceName = device.FriendlyName;
			DeviceID = device.DeviceId;
			_displayNameProp = new ObservableProperty<string>(this, "DisplayName", NotifyPropertyChanged, null, DeviceName);
		}

		public String DisplayName
		{
			get { return _displayNameProp.Value; }
			set { _displayNameProp.Value = value; }
		}
		
		public string DeviceName { get; private set; }

		public string DeviceID { get; private set; }

		public IEnumerable<InspectionProfile> GetProfiles()
		{
			if (_storedProfiles != null)
			{
				return _storedProfiles.Values;
			}

			_storedProfiles = new Dictionary<long, InspectionProfile>();
			_profileUIDToFileNameMap = new Dictionary<long, WpdFileInfo>();
			_profilesFolder = _fcMobileFolder.TryGetFolder("Profiles");
			// With no Profiles folder the result is empty and _profilesFolder stays null, so a
			// later DeleteProfile throws InvalidOperationException.
			if (_profilesFolder == null) return _storedProfiles.Values;

			// One fixer instance handles every profile name loaded in this pass.
			var dupeNameFixer = new DuplicateNameFixer();

            //First get all the .pro files in the Profiles folder
			IEnumerable<WpdFileInfo> proFiles = _profilesFolder.GetChildren()
				.OfType<WpdFileInfo>();
            //Get default profiles. Default profiles are stored in ".defaults" folder
            WpdFolderInfo defaultFolder = _profilesFolder.TryGetFolder(".defaults");
            // Files in ".defaults" go into the same sequence and are loaded exactly like the
            // others, including being made writable below.
            if (defaultFolder != null)
            {
                proFiles = proFiles.Concat(defaultFolder.GetChildren().OfType<WpdFileInfo>());
            }

			foreach (WpdFileInfo pro in proFiles)
			{
				// The extension check ignores case, so "Ceramic.PRO" is loaded while "Ceramic.bak"
				// backups are skipped.
				if ((pro.Name == null) || (!pro.Name.ToLower().EndsWith(".pro")))
				{
					continue;
				}

				InspectionProfile profile = null;
				using (MemoryStream stm = new MemoryStream())
				{
					// The profile is parsed only if the read succeeded. A COM read error is logged
					// and the file is skipped, but exceptions from the InspectionProfile
					// constructor are not caught here.
					Boolean doIt = false;
					try
					{
						pro.ReadToStream(stm);
						// The stream is rewound so that parsing starts at the first byte written.
						stm.Seek(0, SeekOrigin.Begin);
						doIt = true;
					}
					catch (System.Runtime.InteropServices.COMException ce)
					{
						Logger.Error(String.Format(@"Error reading file ""{0}"" from device ""{1}""", pro.Path, _device.FriendlyName), ce);
					}
					if (doIt)
					{
						profile = new InspectionProfile(stm);
					}
				}

				if ((profile == null))
				{
					continue;
				}

				profile.IsReadOnly = false;
				profile.Name = dupeNameFixer.Fix(profile.Name);
				// Dictionary.Add throws on a repeated UID, for example the same profile in both
				// Profiles and ".defaults", which ends the load.
				_profileUIDToFileNameMap.Add(profile.UID, pro);
				_storedProfiles.Add(profile.UID, profile);
			}
			return _storedProfiles.Values;
		}

		public event EventHandler ChangesCommitted;
		/// <summary>
		/// Deletes run before saves. ChangesCommitted is raised only after every profile has been
		/// processed, because an exception stops the loop.
		/// </summary>
		public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
		{
			foreach (InspectionProfile profile in deletedProfiles)
			{
				DeleteProfile(profile);
			}
			foreach (InspectionProfile profile in savedProfiles)
			{
				SaveProfile(profile);
			}
			if (ChangesCommitted != null)
			{
				ChangesCommitted(this, EventArgs.Empty);
			}
		}

		private void DeleteProfile(InspectionProfile profile)
		{
			if (_profilesFolder == null)
			{
				throw new InvalidOperationException(@"The device does not have a ""Profiles"" folder!");
			}

			// FileExists treats a null result as "no file", so the caches are still cleared below.
			WpdFileInfo profileFile = EVTARA.FIT.DotNetCommons.Collections.CollectionExtensions.Get(_profileUIDToFileNameMap, profile.UID);
			if (FileExists(profileFile))
			{
				// The file is kept as a backup, for example "Probe.pro" becomes "Probe.bak", and
				// any older "Probe.bak" is deleted first.
				String backupName = Path.ChangeExtension(profileFile.Name, "bak");
				WpdFileInfo backupFile =
					_profilesFolder.GetChildren().
					OfType<WpdFileInfo>().
					FirstOrDefault(f => f.Name == backupName);
				if (backupFile != null)
				{
					backupFile.Delete();
				}
				profileFile.Rename(backupName);
			}
			_profileUIDToFileNameMap.Remove(profile.UID);
			_storedProfiles.Remove(profile.UID);
		}

		private static Boolean FileExists(WpdFolderInfo parent, String fileName)
		{
			if (fileName == null)
			{
				return false;
			}
			return parent.GetChildren().FirstOrDefault(f => f.Name == fileName) != null;
		}

		/// <summary>
		/// A file with no parent cannot be checked against a listing, so it counts as present.
		/// </summary>
		private static Boolean FileExists(WpdFileInfo file)
		{
			if (file == null)
			{
				return false;
			}
			if (file.Parent == null)
			{
				return true;
			}
			return (file.Parent.GetChildren().OfType<WpdFileInfo>().FirstOrDefault(f => f.Name == file.Name) != null);
		}

		private void SaveProfile(InspectionProfile profile)
		{
			// The length limit is checked before anything is written to the device.
			if (profile.Name.Length > 200)
			{
				throw new ArgumentOutOfRangeException("The profile name is too long. Please limit it to 200 characters.");
			}

			// New and existing profiles are told apart only by whether their UID was in the cache
			// filled by GetProfiles.
			if (!_storedProfiles.ContainsKey(profile.UID))
			{
				SaveNewInspectionProfile(profile);
				return;
			}

			SaveExistingInspectionProfile(profile);
		}

		private void SaveNewInspectionProfile(InspectionProfile profile)
		{
			// The "IsModified" marker is removed before serializing, so the written file does not
			// carry it.
			if (profile.Metadata.AuxInfo.HasProperty("IsModified"))
			{
				profile.Metadata.AuxInfo.Remove("IsModified");
			}

			String fileName = FCProCore.ToSafeFileName(profile.Name) + ".pro";
			
			using (MemoryStream stm = new MemoryStream())
			{
				try
				{
					profile.WriteTo(stm);
					stm.Seek(0, SeekOrigin.Begin);
					_profilesFolder.WriteFromStream(stm, fileName);
					// The written file is looked up again so its entry can be cached. COM errors
					// are logged and swallowed, which leaves the profile uncached.
					WpdFileInfo newFile = _profilesFolder.TryGetFile(fileName);
					if (newFile != null)
					{
						_storedProfiles.Add(profile.UID, profile);
						_profileUIDToFileNameMap.Add(profile.UID, newFile);
					}
					else
					{
						Logger.Warn(@"Successfully wrote file ""{0}\{1}"" to device ""{2}"", but failed to retrieve its WpdFileInfo", 
							_profilesFolder.Path, fileName, _device.FriendlyName);
					}
				}
				catch (System.Runtime.InteropServices.COMException ce)
				{
					Logger.Error(String.Format(@"Error writing file ""{0}\{1}"" to device ""{2}""", _profilesFolder.Path, fileName, _device.FriendlyName), ce);
				}
			}
		}

		private void SaveExistingInspectionProfile(InspectionProfile profile)
		{
			// An existing profile is rewritten only if it carries "IsModified"; otherwise the
			// device is left as it is.
			if (profile.Metadata.AuxInfo.HasProperty("IsModified"))
			{
				profile.Metadata.AuxInfo.Remove("IsModified");
			}
			else 
			{
				return;
			}

			WpdFileInfo file = EVTARA.FIT.DotNetCommons.Collections.CollectionExtensions.Get(_profileUIDToFileNameMap, profile.UID);
			String fileName = file.Name;
			if (file == null)
			{
				throw new Exception(string.Format(@"Error: failed to retrieve WpdFileInfo for existing profile ""{0}""", profile.Name));
			}

			// If the profile name changed, rename its corresponding .pro file
			if (profile.Name != profile.OriginalName)
			{
				// The file is renamed to the new name, for example "A.pro" to "B.pro", and "A.bak"
				// is then deleted because it belonged to the old name.
				Logger.Debug(@"Profile changed named from ""{0}"" to ""{1}""", profile.OriginalName, profile.Name);
				string newFileName = FCProCore.ToSafeFileName(profile.Name) + ".pro";
				file.Rename(newFileName);

				// Delete the ".bak" file that is no longer needed
				WpdFileInfo oldBackupFile = _profilesFolder.TryGetFile(Path.ChangeExtension(fileName, "bak"));
				if (oldBackupFile != null)
				{
					oldBackupFile.Delete();
				}
			}

			// The name is read again after a possible rename. The current file becomes the backup,
			// for example "B.pro" to "B.bak", and the new content is written as "B.pro".
			fileName = file.Name;
			string backupName = Path.ChangeExtension(fileName, "bak");
			WpdFileInfo backupFile = _profilesFolder.TryGetFile(backupName);
			if (backupFile != null)
			{
				backupFile.Delete();
			}
			file.Rename(backupName);

			using (MemoryStream profileStream = new MemoryStream())
			{
				try
				{
					profile.WriteTo(profileStream);
					profileStream.Seek(0, SeekOrigin.Begin);
					_profilesFolder.WriteFromStream(profileStream, fileName);
					WpdFileInfo newFile = _profilesFolder.TryGetFile(fileName);
					if (newFile != null)
					{
						// The indexer replaces the cached profile and file entries for this UID.
						_storedProfiles[profile.UID] = profile;
						_profileUIDToFileNameMap[profile.UID] = newFile;
					}
					else
					{
						Logger.Warn(@"Successfully wrote file ""{0}\{1}"" to device ""{2}"", but failed to retrieve its WpdFileInfo", 
							_profilesFolder.Path, fileName, _device.FriendlyName);
					}
				}
				catch (System.Runtime.InteropServices.COMException ce)
				{
					Logger.Error(String.Format(@"Error writing file ""{0}\{1}"" to device ""{2}""", _profilesFolder.Path, fileName, _device.FriendlyName), ce);
					// A partial file is deleted and the backup is renamed back to the original
					// name. The exception is rethrown so CommitChanges stops and does not raise
					// ChangesCommitted.
					WpdFileInfo partialFile = _profilesFolder.TryGetFile(fileName);
					if (partialFile != null)
					{
						partialFile.Delete();
					}
					file.Rename(fileName);
					throw;
				}
			}
		}
	}
}
