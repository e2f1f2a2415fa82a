/*
 * Keeps the database XML document in memory and exposes its sections: default microns-per-pixel
 * values, microscope names, calibrations, user info fields and per-microscope calibration password
 * hashes. Inspection-profile operations are forwarded to a LocalProfileStore. Calibrations,
 * microscope names, pre-171 profile names and security entries are parsed on first access and
 * cached in fields, and later edits change both the cached objects and their XElements. Mutating
 * methods end in SaveToDisk, which re-encodes the cached security entries into their element,
 * copies the current file to a .bak and then rewrites the file. The Legacy CalibrationInfo type
 * compares calibrations by name and microscope name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>Root object of the FiberChek Pro database file (Database2.xml).</summary>
	/// <remarks>Saving calibrations, calibration passwords or user info writes the Database2.xml file on disk.</remarks>
	public class FCProDatabase : IUserInfoStore, IProfileStore
	{
		/// <summary>
		/// Every section accessor reads and writes this document directly, and SaveToDisk writes
		/// the whole of it.
		/// </summary>
		XDocument database;
		IList<MicroscopeName> micNameEntries;
		/// <summary>
		/// Filled only by the Calibrations getter; SaveCalibration and DeleteCalibration read that
		/// getter first, so the list exists before they add or remove entries.
		/// </summary>
		IList<Calibration> m_calibrations;
		/// <summary>
		/// Stays null until CalibrationSecurityData is read; DoPreSaveOperations re-encodes it only
		/// when non-null, so an unread element is saved unchanged.
		/// </summary>
		List<CalibrationSecurityEntry> m_calSecurityData;
		List<string> _pre171ProfileNames;
		internal const string ELEM_MPP = "DefaultMPPs";
		internal const string ELEM_MIC_NAMES = "MicroscopeNames";
		internal const string ELEM_CALIBRATIONS = "Calibrations";
		internal const string ELEM_USER_INFO = "UserInfo";
		const string ELEM_CAL_SECURITY_DATA = "CalibrationSecurityData";
		/// <summary>
		/// Owns all profile state; the IProfileStore members below only delegate to it.
		/// </summary>
		LocalProfileStore _profileStore;

		internal FCProDatabase(XDocument xdoc)
		{
			database = xdoc;
			_profileStore = new LocalProfileStore();
		}

		internal XDocument XDoc
		{
			get { return database; }
		}

		#region IProfileStore methods/properties

		internal string ProfilesFolder
		{
			get { return _profileStore.SourceFolder; }
			set { _profileStore.SourceFolder = value; }
		}

		internal void LoadProfilesFromDisk()
		{
			_profileStore.LoadProfilesFromDisk();
		}

		public IEnumerable<InspectionProfile> GetProfiles()
		{
			return _profileStore.GetProfiles();
		}

		public event EventHandler ChangesCommitted
		{
			add { _profileStore.ChangesCommitted += value; }
			remove { _profileStore.ChangesCommitted -= value; }
		}

		public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
		{
			_profileStore.CommitChanges(savedProfiles, deletedProfiles);
		}

		public void DeleteProfile(InspectionProfile profile)
		{
			_profileStore.DeleteProfile(profile);
		}

		public void SaveProfilesToDisk()
		{
			_profileStore.SaveProfilesToDisk();
		}
		#endregion

		public void SaveInspectionProfile(InspectionProfile profile)
		{
			_profileStore.SaveInspectionProfile(profile);
        }

		public InspectionProfile GetExistingOrLoadFromPath(string filePath)
		{
			return _profileStore.GetExistingOrLoadFromPath(filePath);
		}

		public InspectionProfile GetExistingFromPath(string filePath)
		{
			return _profileStore.GetExistingFromPath(filePath);
		}

		public string[] GetPre171ProfileNames()
		{
			// Parsed once; a missing element gives an empty list that is also cached, so the
			// warning is logged only on the first call.
			if (_pre171ProfileNames == null)
			{
				_pre171ProfileNames = new List<string>();
				var p171 = database.Root.Element("Pre171ProfileNames");
				if (p171 != null)
				{
					foreach (var e in p171.Elements("Name"))
					{
						_pre171ProfileNames.Add(e.Value.Trim());
					}
				}else
				{
					FCProCore.Logger.Warn("Missing Pre171ProfileNames xml element in database.");
				}
			}
			// ToArray returns a new array on each call, so callers cannot change the cached list.
			return _pre171ProfileNames.ToArray();
		}

		#region calibrations
		internal IEnumerable<Calibration> Calibrations
		{
			get
			{
				if (m_calibrations == null)
				{
					m_calibrations = new List<Calibration>();

					//Parse
					var calElements = new List<XElement>();
					// Requires the Calibrations element; only its Microscope children and their
					// Calibration children are read, and other element names are skipped.
					foreach (XElement microscopeElement in database.Root.Element(ELEM_CALIBRATIONS).Elements().Where(e => e.Name == "Microscope"))
					{
						calElements.AddRange(microscopeElement.Elements().Where(e => e.Name == "Calibration"));
					}
					foreach (var e in calElements)
					{
						var cal = new Calibration();
						cal.FromXElement(e);
						m_calibrations.Add(cal);
					}

					//Dedupe names
					var microscopeNames = m_calibrations.Select(c => c.Metadata.MicroscopeName).Distinct();
					var calsByMicName = m_calibrations.ToLookup(c => c.Metadata.MicroscopeName);
					bool saveToDisk = false;
					foreach (var microscopeName in microscopeNames)
					{
						var fixer = new DuplicateNameFixer();
						bool wasChanged = false;
						foreach (var cal in calsByMicName[microscopeName])
						{
							string fixedName = fixer.Fix(cal.Name);
							// Tracked per calibration, so only renamed ones get their XML
							// refreshed.
							wasChanged = fixedName != cal.Name;
							cal.Name = fixedName;
							if (wasChanged)
							{
								cal.UpdateXSource();
								saveToDisk = true;
							}
						}
					}
					// The first read of this property can therefore write the file when any name
					// was changed.
					if (saveToDisk)
					{
						SaveToDisk();
					}
				}
				return m_calibrations;
			}
		}

		internal void SaveCalibrations(IEnumerable<Calibration> calibrations, bool includeData, bool includeMetadata)
		{
			foreach (var c in calibrations)
			{
				// Passing false defers the write, so the batch costs a single SaveToDisk.
				SaveCalibration(c, includeData, includeMetadata, false);
			}
			SaveToDisk();
		}

		internal void SaveCalibration(Calibration calibration, bool includeData, bool includeMetadata)
		{
			SaveCalibration(calibration, includeData, includeMetadata, true);
		}

		internal void SaveCalibration(Calibration calibration, bool includeData, bool includeMetadata, bool saveToDisk)
		{
			// A match is looked up by current name first, then by Metadata.OriginalName, so a
			// renamed calibration updates its existing entry instead of adding a second one.
			// SingleOrDefault throws if two calibrations of one microscope share a name, which the
			// renaming in Calibrations is there to prevent.
			var micCals = this.Calibrations.Where(c => c.Metadata.MicroscopeName == calibration.Metadata.MicroscopeName);
			var originalCal = micCals.Where(c => { return c.Name == calibration.Name; }).SingleOrDefault();		//single current name
			if (originalCal == null)
			{
				originalCal = micCals.Where(c => { return c.Name == calibration.Metadata.OriginalName; }).SingleOrDefault();	//orig name
			}
			// With no match, the calibration is appended under its Microscope element, which is
			// created when absent, and added to the cache; existing Microscope elements must carry
			// a Name attribute.
			if (originalCal == null)
			{
				var cals = database.Root.Element(ELEM_CALIBRATIONS).Elements().Where(e => e.Name == "Microscope" && e.Attribute("Name").Value == calibration.Metadata.MicroscopeName).FirstOrDefault();
				if (cals == null)
				{
					cals = new XElement("Microscope", new XAttribute("Name", calibration.Metadata.MicroscopeName));
					database.Root.Element(ELEM_CALIBRATIONS).Add(cals);
				}
				cals.Add(calibration.ToXElement());
				m_calibrations.Add(calibration);
			}
			else
			{
				// When the caller passes the cached instance itself, nothing is copied and only
				// its XML is refreshed. Otherwise includeData copies the data, with metadata too
				// if includeMetadata is set, and includeMetadata alone copies only the metadata.
				if (!object.ReferenceEquals(originalCal, calibration))
				{
					if (includeData)
					{
						originalCal.CopyFrom(calibration, includeMetadata);
					}
					else if (includeMetadata)
					{
						originalCal.Metadata.CopyFrom(calibration.Metadata);
					}
				}
				originalCal.UpdateXSource();
			}
			if (saveToDisk)
			{
				SaveToDisk();
			}

            // Reset even when saveToDisk is false, because the change is already held in the
            // document.
            calibration.Metadata.ResetModificationStatus();
		}

		internal void DeleteCalibration(Calibration calibration)
		{
			// Matched by current name only, not by OriginalName; an unknown calibration leaves the
			// cache, the XML and the file untouched.
			var origCal = this.Calibrations.Where(c => c.Metadata.MicroscopeName == calibration.Metadata.MicroscopeName && c.Name == calibration.Name).SingleOrDefault();
			if (origCal != null)
			{
				m_calibrations.Remove(origCal);
				origCal.XSource.Remove();
				SaveToDisk();
			}
		}

		internal Calibration GetDefaultCalibration(IMicroscope microscope)
		{
			return GetDefaultCalibration(microscope, microscope.FullName);
		}

		/// <summary>
		/// Builds an unsaved calibration marked new: the Simplex default MPP for actualName, and
		/// live and still exposures from the USB2 Simplex sensitivity entries at Low and High. It
		/// enters the database only through SaveCalibration.
		/// </summary>
		internal Calibration GetDefaultCalibration(IMicroscope microscope, string actualName)
		{
			var cal = new Calibration()
			{
				MicronsPerPixel = this.GetDefaultMicronsPerPixel(actualName, FiberType.Simplex)
			};

			var lowLiveSO = SensitivityUtils.GetSensitivity("USB2", microscope.Sensor, MicroscopeUtils.GetFC2ShortName(microscope.MicroscopeType), FiberTypeUtils.GetName(FiberType.Simplex), "Low");
			var highLiveSO = SensitivityUtils.GetSensitivity("USB2", microscope.Sensor, MicroscopeUtils.GetFC2ShortName(microscope.MicroscopeType), FiberTypeUtils.GetName(FiberType.Simplex), "High");

			cal.LowMagExposureLive = lowLiveSO.LiveExposure;
			cal.LowMagExposureStill = lowLiveSO.StillExposure;

			cal.HighMagExposureLive = highLiveSO.LiveExposure;
			cal.HighMagExposureStill = highLiveSO.StillExposure;
			cal.Metadata.MicroscopeName = actualName;

			cal.Metadata.IsNewCalibration = true;
			return cal;
		}

		/// <summary>
		/// Looks for the entry matching both the microscope and the fiber type, falls back to the
		/// Simplex entry, and returns 1.0 when neither exists or the MPP fails to parse. Example: a
		/// non-Simplex type whose microscope has only a Simplex entry of MPP "0.25" returns 0.25.
		/// </summary>
		public double GetDefaultMicronsPerPixel(string microscopeName, FiberType fiberType)
		{
			double ret = 1.0;
			var defaultMPPElem = database.Root.Element(ELEM_MPP).Elements()
				.Where(e => { return (e.Attribute("MicroscopeName").Value == microscopeName && e.Attribute("FiberType").Value == FiberTypeUtils.GetName(fiberType)); }).SingleOrDefault();
			if (defaultMPPElem == null)
			{
				defaultMPPElem = database.Root.Element(ELEM_MPP).Elements()
					.Where(e => { return (e.Attribute("MicroscopeName").Value == microscopeName && e.Attribute("FiberType").Value == FiberTypeUtils.GetName(FiberType.Simplex)); }).SingleOrDefault();
			}
			if (defaultMPPElem != null)
			{
				try
				{
					// Invariant culture makes "0.25" parse the same way whatever the system
					// locale.
					ret = Double.Parse(defaultMPPElem.Attribute("MPP").Value, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception ex)
				{
					FCProCore.Logger.Error("Error getting default MPP", ex);
				}
			}

			return ret;
		}
		#endregion

		#region automatic calibration password functions
		public bool HasCalibrationsPassword(string microscopeName)
		{
			// Entries are matched by MicroscopeFCProFullName; the first match wins.
			return (this.CalibrationSecurityData.Where((c) => c.MicroscopeFCProFullName == microscopeName).FirstOrDefault() != null);
		}

		public string GetCalibrationsPasswordHash(string microscopeName)
		{
			var calEntry = this.CalibrationSecurityData.Where((c) => c.MicroscopeFCProFullName == microscopeName).FirstOrDefault();
			if (calEntry != null)
			{
				return calEntry.PasswordHashBase64;
			}
			else
			{
				// An empty string means that no password is set for the microscope.
				return string.Empty;
			}
		}

		public bool VerifyCalibrationPassword(string microscopeName, string passwordHash)
		{
			FCProCore.Logger.DebugFormat("microscope {0}", microscopeName);
			// Starting at true means a microscope with no entry verifies for any hash given;
			// otherwise the stored and given base64 strings must be exactly equal.
			bool verified = true;
			var calEntry = this.CalibrationSecurityData.Where((c) => c.MicroscopeFCProFullName == microscopeName).FirstOrDefault();
			if (calEntry != null)
			{
				verified = (calEntry.PasswordHashBase64 == passwordHash);
			}
			FCProCore.Logger.DebugFormat("verified = {0}", verified);
			return verified;
		}

		public void AddCalibrationPassword(string microscopeName, string passwordHash)
		{
			FCProCore.Logger.DebugFormat("microscope {0}", microscopeName);
			var calEntry = this.CalibrationSecurityData.Where((c) => c.MicroscopeFCProFullName == microscopeName).FirstOrDefault();
			// Only one entry per microscope is allowed, so a second add throws before anything
			// changes.
			if (calEntry != null)
			{
				throw new InvalidOperationException("The given microscope already has a password");
			}
			calEntry = new CalibrationSecurityEntry();
			calEntry.MicroscopeFCProFullName = microscopeName;
			calEntry.PasswordHashBase64 = passwordHash;
			this.CalibrationSecurityData.Add(calEntry);
			SaveToDisk();
		}

		public void RemoveCalibrationPassword(string microscopeName)
		{
			FCProCore.Logger.DebugFormat("microscope {0}", microscopeName);
			// Removes the first matching entry and saves; with no match the file is not written.
			for (int i = 0; i < this.CalibrationSecurityData.Count; ++i)
			{
				if (this.CalibrationSecurityData[i].MicroscopeFCProFullName == microscopeName)
				{
					this.CalibrationSecurityData.RemoveAt(i);
					SaveToDisk();
					return;
				}
			}
		}
		#endregion

		#region user info
		public UserInfo GetUserInfo()
		{
			// Rebuilt from the XML on every call; custom field names are made unique in memory
			// only, and the document is not changed.
			var fieldNames = database.Root.Element(ELEM_USER_INFO).Elements().Select(e => { var f = new InfoField(); f.FromXElement(e); return f; }).ToList();

			var fixer = new DuplicateNameFixer();
			foreach (var f in fieldNames.Where(f => f.IsCustom))
			{
				f.Name = fixer.Fix(f.Name);
			}

			return new UserInfo(fieldNames);
		}

		public void PutUserInfo(UserInfo userInfo)
		{
			//save the copy of the company logo in the user folder not the source folder
			//save the new logo if needed
			if ((!string.IsNullOrEmpty(userInfo.CompanyLogoField.Value)))
			{
				//the logo is stored under a hard-coded name
				string companyLogoDestination = MiscUtils.PathCombine(FCProCore.App.AppDataDirectory, "Database", "CompanyLogo" + Path.GetExtension(userInfo.CompanyLogoField.Value));
				if (userInfo.CompanyLogoField.Value != companyLogoDestination)
				{
					File.Copy(userInfo.CompanyLogoField.Value, companyLogoDestination, true);
					userInfo.CompanyLogoField.Value = companyLogoDestination;
				}
			}

			// The element is emptied and refilled in userInfo.Fields order, so fields left out of
			// userInfo are dropped from the file.
			database.Root.Element(ELEM_USER_INFO).RemoveNodes();
			var fixer = new DuplicateNameFixer();
			foreach (var fi in userInfo.Fields)
			{
				if (fi.IsCustom)
				{
					fi.Name = fixer.Fix(fi.Name);
				}
				database.Root.Element(ELEM_USER_INFO).Add(fi.ToXElement());
			}
			SaveToDisk();
        }
        #endregion
        
        internal IEnumerable<MicroscopeName> MicroscopeNameEntries
		{
			get
			{
				// Parsed once and cached; later edits to the XML are not seen here.
				if (micNameEntries == null)
				{
					micNameEntries = database.Root.Element(ELEM_MIC_NAMES).Elements()
						.Select(e =>
						{
							var mn = new MicroscopeName();
							mn.FromXElement(e);
							return mn;
						}
						).ToList();
				}
				return micNameEntries;
			}

		}

		/// <summary>
		/// Performs the same parsing for any document without building an FCProDatabase or caching
		/// the result.
		/// </summary>
		internal static IEnumerable<MicroscopeName> ParseMicNameEntries(XDocument xdoc)
		{
			return xdoc.Root.Element(ELEM_MIC_NAMES).Elements()
				.Select(e =>
				{
					var mn = new MicroscopeName();
					mn.FromXElement(e);
					return mn;
				}
				).ToList();
		}

		internal List<CalibrationSecurityEntry> CalibrationSecurityData
		{
			get
			{
				if (m_calSecurityData == null)
				{
					// An empty element gives an empty list. Otherwise the base64 text is decoded
					// and binary-deserialized, and the binder limits which types may appear.
					string csStr = database.Root.Element(ELEM_CAL_SECURITY_DATA).Value;
					if (!string.IsNullOrEmpty(csStr))
					{
						byte[] b = Convert.FromBase64String(csStr);
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
						formatter.Binder = new CalibrationSecurityBinder();
						m_calSecurityData = (List<CalibrationSecurityEntry>)formatter.Deserialize(new MemoryStream(b));
					}
					else
					{
						m_calSecurityData = new List<CalibrationSecurityEntry>();
					}
				}
				return m_calSecurityData;
			}
		}

		internal void DoPreSaveOperations()
		{
			// Runs before each write, so entries added or removed in memory reach the XML element
			// that is saved.
			if (m_calSecurityData != null)
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				MemoryStream ms = new MemoryStream();
				formatter.Serialize(ms, m_calSecurityData);
				string csStr = Convert.ToBase64String(ms.ToArray());
				ms.Close();
				database.Root.Element(ELEM_CAL_SECURITY_DATA).Value = csStr;
			}
		}

		/// <summary>
		/// Copies the file to Database2.bak, replacing any older backup; errors are logged and
		/// swallowed so that the save still goes ahead.
		/// </summary>
		void Backup(string dbFile)
		{
			try
			{
				if (File.Exists(dbFile))
				{
					File.Copy(dbFile, Path.ChangeExtension(dbFile, ".bak"), true);
				}
			}
			catch (Exception ex)
			{
				FCProCore.Logger.Error("Error backing up database", ex);
			}
		}

		internal void SaveToDisk()
		{
			// The path is fixed under the app data folder; with no document loaded, nothing is
			// written.
			string dbFile = MiscUtils.PathCombine(FCProCore.App.AppDataDirectory, "Database", "Database2.xml");
			if (database == null) return;
			
			DoPreSaveOperations();
			FCProCore.Logger.DebugFormat("Saving database to path {0}", dbFile);
			Backup(dbFile);
			// FileMode.Create truncates any existing file before the document is written to it as
			// UTF-16.
			using (FileStream fs = File.Open(dbFile, FileMode.Create, FileAccess.ReadWrite))
			{
				using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Unicode))
				{
					database.Save(sw);
				}
			}
		}

		/// <summary>Only lets the calibration security entries and their list be read back.</summary>
		sealed class CalibrationSecurityBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				string entryAssembly = typeof(CalibrationSecurityEntry).Assembly.GetName().Name;
				string entryType = typeof(CalibrationSecurityEntry).FullName;
				string entryList = "System.Collections.Generic.List`1[[" + entryType + ", " + entryAssembly + ",";
				if (new System.Reflection.AssemblyName(assemblyName).Name == entryAssembly
					&& (typeName == entryType || typeName == entryType + "[]"))
				{
					return null;
				}
				if (typeName.StartsWith(entryList, StringComparison.Ordinal))
				{
					string rest = typeName.Substring(entryList.Length);
					if (rest.EndsWith("]]", StringComparison.Ordinal) && rest.IndexOfAny(new[] { '[', ']' }) == rest.Length - 2)
					{
						return null;
					}
				}
				throw new System.Runtime.Serialization.SerializationException("Unexpected type in calibration security data: " + typeName);
			}
		}
	}

	namespace Legacy
	{
		/// <summary>
		/// Calibration metadata
		/// </summary>
		public class CalibrationInfo : IEquatable<CalibrationInfo>
		{
			public CalibrationInfo()
			{ }

			/// <summary>
			/// The XML element this info was read from.
			/// </summary>
			internal XElement Source { get; set; }

			public string MicroscopeName { get; internal set; }
			public string Name { get; internal set; }
			public bool IsActive { get; set; }
			public int SortIndex { get; set; }
			public FiberType FiberType { get; internal set; }
			public bool IsMarkedForDeletion { get; set; }

			public override string ToString()
			{
				return Name;
			}

			/// <summary>
			/// IsMarkedForDeletion is not copied, and the clone shares the same Source element
			/// rather than a copy of it.
			/// </summary>
			internal CalibrationInfo Clone()
			{
				return new CalibrationInfo()
				{
					Name = this.Name,
					MicroscopeName = this.MicroscopeName,
					IsActive = this.IsActive,
					SortIndex = this.SortIndex,
					FiberType = this.FiberType,
					Source = this.Source
				};
			}

			/// <summary>
			/// Identity is only Name plus MicroscopeName, so infos that differ only in IsActive,
			/// SortIndex or FiberType are equal.
			/// </summary>
			public bool Equals(CalibrationInfo other)
			{
				return Name == other.Name && MicroscopeName == other.MicroscopeName;
			}

			public override bool Equals(object obj)
			{
				if (!(obj is CalibrationInfo)) return false;
				return Equals((CalibrationInfo)obj);
			}

			public override int GetHashCode()
			{
				// Uses the same two fields as Equals, so equal infos hash alike.
				return Name.GetHashCode() ^ MicroscopeName.GetHashCode();
			}

			/// <summary>
			/// Returns true when exactly one side is null, or when both are set but unequal; two
			/// nulls count as the same.
			/// </summary>
			public static bool AreDifferent(CalibrationInfo oldVal, CalibrationInfo newVal)
			{
				if (((oldVal == null) != (newVal == null))) return true;
				if (oldVal != null && newVal != null)
				{
					if (!oldVal.Equals(newVal)) return true;
				}
				return false;
			}
		}
	}
}
