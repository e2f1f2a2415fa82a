/*
 * Keeps one process-wide core object that owns the user's XML database and runs fiber inspections.
 * Initialize stores the data directory and calls LoadDatabase. LoadDatabase seeds files from the
 * install directory on first use, falls back to a .bak file and then to the installed default when
 * loading fails, and runs UpgradeDatabase when the stored version attribute is below
 * CurrentDBVersion. UpgradeDatabase applies per-version steps in ascending order to one XDocument,
 * then stamps and saves it. The static Build helpers assemble a fresh installed database from
 * templates, profile XML and calibration files. TestFiber turns its arguments into
 * InspectionInputs for DefaultFiberInspection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Globalization;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using System.IO;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Xml.XPath;
using System.Runtime.Serialization.Formatters.Binary;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Database.Legacy;
using EVTARA.FIT.FiberChek.Calibrations;
using Microsoft.Win32;
using log4net;


namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// Constructed once through App; the constructor is private and App is its only caller here, so
    /// the directories, the loaded database and the init/shutdown flags are process-wide, and the
    /// static DB accessor reads App's database.
    /// </summary>
    public class FCProCore
    {
        /// <summary>
        /// Static fields initialize in textual order, so App's constructor runs while Logger is
        /// still null; the constructor must therefore not log.
        /// </summary>
        public static readonly FCProCore App = new FCProCore();
        public static readonly ILog Logger = LogManager.GetLogger("FCProCore");
        private FCProCore()
        {
            // Both assignments share one try: if reading FCProEnvironment.InstallDirectory throws,
            // the exception is swallowed and m_installDirectory and ThreadMarshaller both stay
            // null, so every later path built from the install directory and every caller of
            // ThreadMarshaller sees null.
            try { m_installDirectory = FCProEnvironment.InstallDirectory; ThreadMarshaller = new ThreadMarshallerNullObject(); }
            catch (Exception) { }
        }

		/// <summary>
		/// Initialize FCProCore
		/// </summary>
		/// <param name="appDataDirectory">Path to the data directory, typically the fcpro data directory in the user profile</param>
        public void Initialize(string appDataDirectory)
        {
            // Only the first call does any work; later calls return without changing the directory
            // or reloading the database, even when they pass a different appDataDirectory.
            if (!isInitialized)
            {
                Logger.Debug("Initializing Core...");
                // Must be set before LoadDatabase, which combines it into every database, profile
                // and connector path; a null value makes Path.Combine throw there.
                m_appDataDirectory = appDataDirectory;

                LoadDatabase();

                // Set only after LoadDatabase returns, so if loading throws the flag stays false
                // and a later Initialize call retries the whole load.
                isInitialized = true;

				// Runs after the database is ready, and only on the first successful
				// initialization.
				EVTARA.FIT.FiberChek.Inspection.DigFilesGenerator.Intialize();
            }
        }

        public void Shutdown()
        {
            // Logs on every call, but only the first call gets past the flag check; nothing in
            // this class clears shuttingDown, so the core cannot be marked as running again.
            Logger.Debug("Shutting down Core...");
            if (shuttingDown) return;
            shuttingDown = true;
        }

		/// <summary>
		/// Gets or sets the thread marshaller.
		/// </summary>
		/// <value>
		/// The thread marshaller.
		/// </value>
        public EVTARA.FIT.DotNetCommons.Threading.IThreadMarshaller ThreadMarshaller { get; set; }

        /// <summary>
        /// Null when the constructor's lookup of the install directory failed.
        /// </summary>
        internal string InstallDirectory
        {
            get { return m_installDirectory; }
        }

        internal string AppDataDirectory
        {
            get { return m_appDataDirectory; }
        }

        /// <summary>
        /// Passes true for p5KiDoEntiredFOV and null for the radial limit, so no radial centration
        /// limit is set.
        /// </summary>
        public void TestFiber(IMicroscope microscope, InspectionProfile profile, IInspectionCallbacks callbacks, bool generateScratchView,
            bool doCentration, double horizontalCentrationLimit, double verticalCentrationLimit)
        {
            TestFiber(microscope, profile, callbacks, generateScratchView, true, doCentration, horizontalCentrationLimit, verticalCentrationLimit, null);
        }

        /// <summary>
        /// Synchronous form for callers that already built their inputs. Unlike the long overload
        /// it logs nothing, does not start video or wait for a frame, and fires no callbacks; it
        /// returns InspectionResult once Execute has finished.
        /// </summary>
        public CombinedInspectionResult TestFiber(EVTARA.FIT.FiberChek.Inspection.InspectionInputs inputs)
        {
            DefaultFiberInspection di = new DefaultFiberInspection(inputs);

            di.Execute();

            return di.InspectionResult;
        }

		/// <summary>
		/// Executes an inspection
		/// </summary>
		/// <param name="microscope">microscope that will execute on</param>
		/// <param name="profile">profile to use</param>
		/// <param name="callbacks">callbacks to interact with while the test runs</param>
		/// <param name="generateScratchView">should we generate the scratch view</param>
		/// <param name="p5KiDoEntiredFOV">should we use the entire view of the P5000i. Ps this is ignored for all other cameras</param>
		/// <param name="enableCentration">should we do centration test</param>
		/// <param name="horizontalCentrationLimit">horizontal offset limit value</param>
		/// <param name="verticalCentrationLimit">vertical offset limit value</param>
		/// <param name="radialCentrationLimitUM">radial offset limit value</param>
        public void TestFiber(IMicroscope microscope, InspectionProfile profile, IInspectionCallbacks callbacks, bool generateScratchView,
            bool p5KiDoEntiredFOV, bool enableCentration, double horizontalCentrationLimit, double verticalCentrationLimit, int? radialCentrationLimitUM)
        {
            //log the fact that we are entering test fiber
            StringBuilder sb = new StringBuilder();
            string newLine = System.Environment.NewLine;
            // Read before any null check, so a null microscope, or a microscope without a
            // Calibration, throws here before InspectionStarted is sent.
            Calibration calibration = microscope.Calibration;
            sb.Append("Entering TestFiber() : ");
            sb.AppendFormat("{0}    Microscope : \"{1}\"", newLine, microscope.FullName);
            sb.AppendFormat("{0}    Profile : \"{1}\"", newLine, profile.Name);
            sb.AppendFormat("{0}    Calibration : \"{1}\"", newLine, calibration.Name);
            sb.AppendFormat("{0}    DoCentration: {1}", newLine, enableCentration);
            sb.AppendFormat("{0}    Centration(H): {1}", newLine, horizontalCentrationLimit);
            sb.AppendFormat("{0}    Centration(V): {1}", newLine, verticalCentrationLimit);
            sb.AppendFormat("{0}    Centration(R): {1}", newLine, radialCentrationLimitUM);

            sb.AppendFormat("{0}        FiberType : \"{1}\"", newLine, calibration.FiberType);
            sb.AppendFormat("{0}        MPP : \"{1}\"", newLine, calibration.MicronsPerPixel);
            // Exposures use the f3 format, so 27.5 is logged as 27.500; a null radial limit above
            // is written as empty text by AppendFormat.
            sb.AppendFormat("{0}        Exposures (LL, LS, HL, HS) : {1:f3}, {2:f3}, {3:f3}, {4:f3}", 
                newLine, 
                calibration.LowMagExposureLive, 
                calibration.LowMagExposureStill, 
                calibration.HighMagExposureLive, 
                calibration.HighMagExposureStill);
            Logger.Debug(sb.ToString());


            // Callbacks are optional; every call into them in this method checks for null first.
            if (callbacks != null) callbacks.InspectionStarted();

            // Decides whether the local inspection path needs live video. It does not when
            // DigFilesGenerator is enabled, nor for an SCFMicroscope whose
            // PerformInspectionOnDevice is set. The video warm-up below runs only when this stays
            // true.
            bool useFCProInpsection = !DigFilesGenerator.IsEnabled;
            if (microscope is SCFMicroscope && ((SCFMicroscope)microscope).PerformInspectionOnDevice) useFCProInpsection = false;

			if (useFCProInpsection)
            {
                // Video is started before capture; when a live frame already exists the wait below
                // is skipped.
                microscope.StartVideo();
                if (microscope.LastLiveFrame == null)
                {
                    // Manual reset, so once the frame handler has set it, every later WaitOne
                    // returns immediately.
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
                    Action<MicroscopeFrameData> d = (a => { waitHandle.Set(); });
                    microscope.NewVideoFrame += d;
                    // Waits for the first frame in 50 slices of 100 ms, about five seconds in
                    // total. The Windows Forms message queue is pumped between slices, so UI
                    // messages keep being processed while this thread waits. If no frame arrives,
                    // the loop just ends and the inspection proceeds anyway.
                    for (int i = 0; i < 50; i++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (waitHandle.WaitOne(100)) break;
                    }
                    // Detaching the handler stops it from running on every later frame for as long
                    // as the microscope lives.
                    microscope.NewVideoFrame -= d;
                }
            }

            // Every test option is copied onto the inputs object; a null radialCentrationLimitUM
            // is passed through unchanged.
            InspectionInputs inputs = new InspectionInputs(profile, microscope);
            inputs.GenerateScratchView = generateScratchView;
            inputs.P5000iDoEntireFOV = p5KiDoEntiredFOV;
            inputs.EnableCentrationTest = enableCentration;
            inputs.HorizontalCentrationLimit = horizontalCentrationLimit;
            inputs.VerticalCentrationLimit = verticalCentrationLimit;
            inputs.RadialCentrationLimitUM = radialCentrationLimitUM;

            CombinedInspectionResult result = null;

            DefaultFiberInspection insp = new DefaultFiberInspection(inputs);
            // Forwards the inspection's capture-complete event to the callbacks; the lambda
            // repeats the null check because it runs later, when the event fires.
            insp.ImageCaptureCompleted += (() => { if (callbacks != null) callbacks.InspectionCaptureCompleted(); });

            // Runs synchronously. The result is read only after Execute returns, and whatever
            // value InspectionResult holds is handed to InspectionCompleted.
            insp.Execute();

            result = insp.InspectionResult;

            if (callbacks != null) callbacks.InspectionCompleted(result);
        }

        private bool InspectionCodeOK(ErrorCode code)
        {
            return code == ErrorCode.None;
        }

		/// <summary>
		/// Saves the inspection report.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="path">The path.</param>
		/// <param name="format">The format.</param>
		/// <param name="saveSupportFiles">if set to <c>true</c> [save support files].</param>
        public void SaveInspectionReport(InspectionReport report, string path, ReportFormat format, bool saveSupportFiles)
        {
			// Only the file-name part is sanitized, relative to its directory and with "_" as the
			// replacement argument. The directory part is kept as given, and the two are
			// recombined before the report is written.
			string dirPath = Path.GetDirectoryName(path);
			string fileName = Path.GetFileName(path);

			fileName = MiscUtils.MakeValidFileNameWithPath(dirPath, fileName, "_");

			path = Path.Combine(dirPath, fileName);

            report.WriteToDisk(path, format, saveSupportFiles);
        }

        private XDocument Database
        {
            get
            {
                // Lazy: the first access loads the database when it is not loaded yet, which needs
                // m_appDataDirectory to be set already.
                if (database == null) LoadDatabase();
                return database;
            }
        }

        internal FCProDatabase FCPDatabase
        {
            get
            {
                // Also lazy. LoadDatabase assigns this property before it reads it back, so the
                // getter does not recurse while loading.
                if (m_fcpDatabase == null) LoadDatabase();
                return m_fcpDatabase;
            }
            set { m_fcpDatabase = value; }
        }

        private void LoadDatabase()
        {
            // Steps in order: ensure the folder, seed it from the install directory on first use,
            // apply a registry reset request, load the XML with backup and default fallbacks,
            // upgrade an older schema, then wrap the result in FCProDatabase.
            Logger.Debug("Loading Database...");
            Version dbVersion = new Version("0.0");

            //init the database path
            string databaseDirectory = Path.Combine(m_appDataDirectory, "Database");
            // The folder is created if needed and granted full-control access on every load, not
            // only when it is created.
            if (!Directory.Exists(databaseDirectory)) Directory.CreateDirectory(databaseDirectory);
            MiscUtils.SetDirectoryAccessFullControl(databaseDirectory);
            string databasePath = Path.Combine(databaseDirectory, "Database2.xml");


            //is it the first time the database is loaded? if so need to copy from install dir
            bool hasCopiedFromInstall = false;
            // First use is detected only by the absence of Database2.xml. The whole installed
            // Database folder is then copied with its overwrite argument set to true.
            if (!File.Exists(databasePath))
            {
                //copy default files:
                MiscUtils.CopyDirectory(Path.Combine(m_installDirectory, "Database"), Path.Combine(m_appDataDirectory, "Database"), true);
                hasCopiedFromInstall = true;
            }
            //a registry value may request that the user database be replaced with the installed one
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\EVTARA\\FiberChekPRO", true);
            if (regKey != null)
            {
                // Only a value that reads back as an int (a DWORD) is honoured; values of other
                // types are left untouched. Example: 1 replaces the user file with the installed
                // Database2.xml and writes 0 back, while 0 just writes 0 again. If the folder was
                // seeded above in this same call, the copy is skipped but the value is still
                // reset, so each request acts once.
                object value = regKey.GetValue("ClearUserDatabaseXml");
                if (value != null && value is int)
                {
                    if (!hasCopiedFromInstall && (int)value > 0)
                    {
                        File.Copy(MiscUtils.PathCombine(new string[] { m_installDirectory, "Database", "Database2.xml" }), databasePath, true);
                        hasCopiedFromInstall = true;
                    }
                    regKey.SetValue("ClearUserDatabaseXml", 0, RegistryValueKind.DWord);
                }
            }


            // A parse or IO failure is logged and does not assign database, which leads to the
            // backup attempt below.
            try { database = XDocument.Load(databasePath); }
            catch (Exception e)
            {
                Logger.Error("Error loading database from path \"" + databasePath + "\". Using backup database file instead...", e);
            }

            // The backup is Database2.bak in the same folder. When it loads, it is also copied
            // over the main file, so the file on disk matches what was loaded.
            if (database == null)
            {
                //try loading backup instead
                string backuppath = Path.ChangeExtension(databasePath, "bak");
                if (File.Exists(backuppath))
                {
                    try
                    {
                        database = XDocument.Load(backuppath);
                        File.Copy(backuppath, databasePath, true); //restore backup
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Error loading backup database from path \"" + backuppath + "\". Using default from install directory...", e);
                    }
                }
                else
                {
                    Logger.Warn("No backup database found. Using default from install directory...");
                }
            }

            // Last resort, reached when there is no backup or the backup also failed to load: the
            // installed default overwrites the user file. Unlike the earlier loads this one has no
            // try, so a failure here propagates to the caller.
            if (database == null)
            { //no backup, or backup broke
                File.Copy(MiscUtils.PathCombine(new string[] { m_installDirectory, "Database", "Database2.xml" }), databasePath, true);
                database = XDocument.Load(databasePath);
            }

            // The root must carry a version attribute. System.Version compares component by
            // component, so a stored "2.5.9" is below "2.6.1".
            dbVersion = new Version(database.Root.Attribute("version").Value);

            // UpgradeDatabase reloads Database2.xml from disk instead of using the XDocument
            // loaded here. The two match because each fallback above first put its source onto
            // databasePath.
            if (dbVersion < CurrentDBVersion)
            {
                database = UpgradeDatabase(databaseDirectory, dbVersion);
            }

            // ProfilesFolder is set only after construction, so nothing that runs inside the
            // FCProDatabase constructor sees it set.
            FCPDatabase = new FCProDatabase(database);
            FCPDatabase.ProfilesFolder = MiscUtils.PathCombine(new string[] { m_appDataDirectory, "Database", "Profiles" });

            // Persist the microscope names to the statically cached microscope name class for convenience. Can't go through the database
            // directly, since this method can be called in the constructor of database (creates infinite recursion).
            MicroscopeUtils.MicroscopeNames = FCPDatabase.MicroscopeNameEntries;

            // Removed from the loaded document after the wrapper is built; this method does not
            // write the file afterwards.
            if (database.Root.Element("VersionHistory") != null) database.Root.Element("VersionHistory").Remove();


			// BT edition: on first use only the job and fiber ID fields are active.
			if (FCProEnvironment.IsBTEdition & hasCopiedFromInstall) {
				// DB reads App's m_fcpDatabase, which is the instance assigned just above when
				// this core is App.
				UserInfo info = DB.GetUserInfo();
				info.JobIDField.IsActive = true;
				info.JobIDField.SortIndex = 0;
				info.FiberIDNameField.IsActive = true;
				info.FiberIDNameField.SortIndex = 1;

				// Job ID gets sort position 0 and Fiber ID gets 1. Every other field, matched by
				// its Name text, is switched off before the info is written back with PutUserInfo.
				foreach (InfoField field in info.Fields.Where(f => f.Name != "Fiber ID" && f.Name != "Job ID")) {
					field.IsActive = false;
				}

				DB.PutUserInfo(info);

			}
        }

        private void SaveDatabase()
        {
            string databasePath = MiscUtils.PathCombine(new string[] { m_appDataDirectory, "Database", "Database2.xml" });

            if (database != null)
            {
                // Called before the document is serialized, so anything it writes into the XML is
                // included in the saved file.
                FCPDatabase.DoPreSaveOperations();


                Logger.DebugFormat("Saving database to path {0}", databasePath);
                // FileMode.Create truncates any existing file. This StreamWriter uses its default
                // UTF-8 encoding, while the upgrade and build paths write with Encoding.Unicode.
                using (FileStream writer = File.Open(databasePath, FileMode.Create, FileAccess.ReadWrite))
                using (StreamWriter sw = new StreamWriter(writer))
                {
                    database.Save(sw);
                }
            }
            else
            {
                Logger.Debug("Tried to save database but it was null.");
            }
        }

        /// <summary>
        /// Builds a complete installed database in destDBDir. It stamps the version, drops two
        /// UserInfo fields outside the IsBTEdition build, converts profiles and generates
        /// calibrations. It then merges the per-microscope calibration files and writes the result
        /// as UTF-16.
        /// </summary>
        private static void BuildInstalledDBPrivate(string fc2InstallDir, string destDBDir, string emptyDBPath, string clearTxtPassword)
        {
            XDocument xdoc = XDocument.Load(emptyDBPath);
            // Stamped with CurrentDBVersion, so LoadDatabase treats a database built here as
            // current and runs no upgrade steps on it.
            xdoc.Root.SetAttributeValue("version", CurrentDBVersion.ToString());

            //Remove VersionHistory
            XElement versionHistory = xdoc.Root.Element("VersionHistory");
            if (versionHistory != null) versionHistory.Remove();

            // ToArray snapshots the children first, because removing elements while the live
            // Elements() sequence is being enumerated would disturb the iteration.
            if (!FCProEnvironment.IsBTEdition)
            {
                //remove clinical fields from UserInfo
                foreach (XElement uife in xdoc.Root.Element("UserInfo").Elements().ToArray())
                {
                    string uifname = uife.Attribute("Name").Value;
                    if(uifname=="Batch" || uifname=="EIN")
                        uife.Remove();
                }
            }

            // An existing destination is emptied rather than deleted, so the folder itself
            // survives; ClearDirectory skips files it cannot delete.
            if (Directory.Exists(destDBDir))
                ClearDirectory(destDBDir);
            else 
                Directory.CreateDirectory(destDBDir);
            string destProfilesDir = MiscUtils.PathCombine(new string[] { destDBDir, "Profiles" });
            if (!Directory.Exists(destProfilesDir)) Directory.CreateDirectory(destProfilesDir);


            // Profiles get a null password, so no hash is stored on them; clearTxtPassword is
            // applied only to calibrations.
            BuildInstalledProfiles(Path.Combine(fc2InstallDir, "Profiles"), destProfilesDir, xdoc, null);

            // Downstream code uses only the directory of this ini path, to locate
            // AdditionalCals.xml.
            BuildInstalledCalibrations(Path.Combine(fc2InstallDir, "FiberChek2.ini"), xdoc, clearTxtPassword);

            // These files are merged after the generated calibrations, so their Microscope
            // elements win. Any existing Microscope element with the same Name is removed, and the
            // file's element is appended at the end of Calibrations.
            string[] additionalCalPaths = new string[]
            {
                Path.Combine(fc2InstallDir, "P5000iCals.xml"),
                Path.Combine(fc2InstallDir, "FVAiCals.xml"),
                Path.Combine(fc2InstallDir, "CuttlefishCals.xml"),
                Path.Combine(fc2InstallDir, "FiberChekCals.xml"),
                Path.Combine(fc2InstallDir, "SidewinderCals.xml"),
            };
            foreach (string path in additionalCalPaths)
            {
                if (File.Exists(path))
                {
                    // ToList is needed because micElem.Remove() detaches each element from its
                    // source document during the loop. Removing it first also means Add moves the
                    // element rather than cloning one that still has a parent.
                    foreach (XElement micElem in XDocument.Load(path).Root.Elements("Microscope").ToList())
                    {
                        string micName = micElem.Attribute("Name").Value;
                        XElement origElem = xdoc.Root.XPathSelectElement("/Database/Calibrations/Microscope[@Name=\"" + micName + "\"]");
                        if (origElem != null) origElem.Remove();
                        micElem.Remove();
                        xdoc.Root.Element("Calibrations").Add(micElem);
                    }
                }
            }

            // Written with Encoding.Unicode, the same UTF-16 encoding UpgradeDatabase uses;
            // FileMode.Create replaces any earlier file.
            using (FileStream writer = File.Open(Path.Combine(destDBDir, "Database2.xml"), FileMode.Create, FileAccess.ReadWrite))
            using (StreamWriter sw = new StreamWriter(writer, Encoding.Unicode))
            {
                xdoc.Save(sw);
            }
        }

        /// <summary>
        /// Converts each source *.xml profile into a .pro file with the same base name, in the main
        /// folder and in a P5000i subfolder. Every converted profile gets the same optional
        /// password hash.
        /// </summary>
        private static void BuildInstalledProfiles(string sourceProfilesDir, string destProfilesDir, XDocument xdoc, string clearTxtPassword)
        {
            // Any ProfileNotes element is dropped from the database being built.
            XElement pnElem = xdoc.Root.Element("ProfileNotes");
            if (pnElem != null) pnElem.Remove();

            string passwordHashBase64 = null;
            // With a password, the hash is MD5 over the UTF-16 bytes of the text, Base64-encoded.
            // With null, PasswordMD5HashBase64 is set to null on every profile.
            if (clearTxtPassword != null)
            {
                passwordHashBase64 = Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(clearTxtPassword)));
            }

            foreach (string profilePath in Directory.GetFiles(sourceProfilesDir, "*.xml"))
            {
                if (profilePath.EndsWith("-Benchtop.xml")) //as a convention "-Benchtop" versions of profile names are ones to be shown only in benchtop mode (now legacy since we moved to 'digital fbp')
                    continue;
                string destProPath = MiscUtils.PathCombine(new string[] { destProfilesDir, Path.GetFileNameWithoutExtension(profilePath) + ".pro" });
                InspectionProfile newProfile = InspectionProfile.FromXml(profilePath);
                newProfile.PasswordMD5HashBase64 = passwordHashBase64;
                newProfile.WriteToFile(destProPath);
            }

            // The P5000i source subfolder must exist, since Directory.GetFiles throws for a
            // missing path; the -Benchtop filter is not applied to this folder.
            Directory.CreateDirectory(Path.Combine(destProfilesDir, "P5000i"));
            foreach (string profilePath in Directory.GetFiles(Path.Combine(sourceProfilesDir, "P5000i"), "*.xml"))
            {
                string destProPath = MiscUtils.PathCombine(new string[] { destProfilesDir, "P5000i", Path.GetFileNameWithoutExtension(profilePath) + ".pro" });
                InspectionProfile newProfile = InspectionProfile.FromXml(profilePath);
                newProfile.PasswordMD5HashBase64 = passwordHashBase64;
                newProfile.WriteToFile(destProPath);
            }
        }

        /// <summary>
        /// Collects calibrations in two stages: built-in values first, then overrides from
        /// AdditionalCals.xml. It groups them by microscope name and writes one Microscope element
        /// for each name listed in MicroscopeNames; calibrations for unlisted names are dropped.
        /// </summary>
        private static void BuildInstalledCalibrations(string FC2IniPath, XDocument destXDoc, string clearTxtPassword)
        {
            IList<Calibration> cals = new List<Calibration>();

            CreateSmartMicroscopeCals(cals);

            GetAdditionalCals(Path.Combine(Path.GetDirectoryName(FC2IniPath), "AdditionalCals.xml"), cals);

            // Deferred query over the FCProFullName of each Entry element, sorted with the default
            // string comparer. Each foreach and BuildDefaultMPPs evaluate it again, which gives
            // the same list because MicroscopeNames is not modified in between.
            IOrderedEnumerable<string> micNames = (from e in destXDoc.Root.Element("MicroscopeNames").Elements()
                                                   where e.Name == "Entry"
                                                   select e.Attribute("FCProFullName").Value).OrderBy(s => s);

            // A lookup returns an empty sequence for a name with no calibrations, so such a
            // microscope still gets an empty Microscope element.
            ILookup<string, Calibration> calLookup = cals.ToLookup(c => c.Metadata.MicroscopeName);

            foreach (string micName in micNames)
            {
                XElement micElem = new XElement("Microscope", new XAttribute("Name", micName));
                foreach (Calibration cal in calLookup[micName])
                    micElem.Add(cal.ToXElement());

                destXDoc.Root.Element("Calibrations").Add(micElem);
            }

            // Default MPP entries are computed from the same name list and the same calibration
            // set.
            BuildDefaultMPPs(micNames, cals, destXDoc);

            //password to hash
            if (clearTxtPassword != null)
            {
                // Every listed microscope gets an entry with the same MD5 hash. The list is
                // serialized with BinaryFormatter into the MemoryStream and stored as Base64 text
                // in CalibrationSecurityData, an element that must already exist in the template.
                string passwordHashBase64 = Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(clearTxtPassword)));

                IEnumerable<string> allMicFriendlyNames = from e in destXDoc.Root.Element("MicroscopeNames").Elements()
                                                          where e.Name == "Entry"
                                                          select e.Attribute("FCProFullName").Value;
                List<CalibrationSecurityEntry> secEntries = new List<CalibrationSecurityEntry>();
                foreach (string micFriendlyName in allMicFriendlyNames)
                {
                    CalibrationSecurityEntry entry = new CalibrationSecurityEntry();
                    entry.MicroscopeFCProFullName = micFriendlyName;
                    entry.PasswordHashBase64 = passwordHashBase64;
                    secEntries.Add(entry);
                }
                BinaryFormatter bf = new BinaryFormatter();
                using (MemoryStream ms = new MemoryStream())
                {
                    bf.Serialize(ms, secEntries);
                    string secDataBase64 = Convert.ToBase64String(ms.ToArray());
                    ms.Close();
                    // The bytes were taken with ToArray before Close, so closing the stream early
                    // loses nothing.
                    destXDoc.Root.Element("CalibrationSecurityData").Value = secDataBase64;
                }
            }
        }

        /// <summary>
        /// Generates built-in calibrations for three microscope names. Which extra entries the
        /// P5000i_Name microscope gets depends on IsBTEdition, and every generated calibration is
        /// marked inactive before it is added.
        /// </summary>
        private static void CreateSmartMicroscopeCals(IList<Calibration> cals)
        {
            //Digital FBP & FiberChek Cals
            foreach (string micName in new string[] { P5000i_Name, ORCA_PCM1, ORCA_PCM2 })
            {
                List<Calibration> newCals = new List<Calibration>();

                switch (micName)
                {
                    case P5000i_Name:
                        newCals.Add(new Calibration(micName, "Standard Tips (with BAP1)", -1, -1, 27.5, 27.5, 27.5, 27.5, 0.5779300, FiberType.Simplex));
                        newCals.Add(new Calibration(micName, "Standard Tips (with BAP2)", -1, -1, 36.4, 36.4, 36.4, 36.4, 0.5765980, FiberType.Simplex));

                        newCals.Add(new Calibration(micName, "Simplex Long Reach (-L) Tips", -1, -1, 29.6, 29.6, 29.6, 29.6, 0.5091830, FiberType.Simplex));
                        newCals.Add(new Calibration(micName, "FBPT-SC-A6 Tip", -1, -1, 35.1, 35.1, 35.1, 35.1, 0.4851740, FiberType.Simplex));
                        newCals.Add(new Calibration(micName, "FBPT-U12-A6 Tip", -1, -1, 36.4, 36.4, 36.4, 36.4, 0.5584170, FiberType.Simplex));
                        newCals.Add(new Calibration(micName, "Ribbon Tips", -1, -1, 55.1, 55.1, 55.1, 55.1, 0.5092310, FiberType.Ribbon));
                        newCals.Add(new Calibration(micName, "Ribbon Tips - Long Reach", -1, -1, 69, 69, 69, 69, 0.6169900, FiberType.Ribbon));
                        newCals.Add(new Calibration(micName, "Ribbon w/ BAP1", -1, -1, 49.9, 49.9, 49.9, 49.9, 0.579842, FiberType.Ribbon));
                        newCals.Add(new Calibration(micName, "E2000 Metal Ferrule", -1, -1, 30.2, 30.2, 30.2, 30.2, 0.5197080, FiberType.E2000));
                        newCals.Add(new Calibration(micName, "SFP Fiber Stub (LC-L)", -1, -1, 38.1, 38.1, 38.1, 38.1, 0.485, FiberType.SFP));
                        newCals.Add(new Calibration(micName, "SFP Ball Lens (LC-L)", -1, -1, 32.2, 32.2, 32.2, 32.2, 0.509, FiberType.BallLens));
                        newCals.Add(new Calibration(micName, "SFP Special/Flat Lens (LC-L)", -1, -1, 31.3, 31.3, 31.3, 31.3, 0.509, FiberType.FlatLens));

                        //non-BT cals
                        if (!FCProEnvironment.IsLoaded) { FCProEnvironment.Load(); }
                        // Exactly one of the two edition branches adds entries: two calibrations
                        // outside the IsBTEdition build, one inside it.
                        if (!FCProEnvironment.IsBTEdition)
                        {
                            newCals.Add(new Calibration(micName, "Mil/Aero Guides (with BAP3)", -1, -1, 39.2, 39.2, 39.2, 39.2, 0.57747, FiberType.Simplex));
                            newCals.Add(new Calibration(micName, "E2000 Ceramic", -1, -1, 35.1, 35.1, 35.1, 35.1, 0.5030820, FiberType.Simplex));
                        }

                        if (FCProEnvironment.IsBTEdition)
                        { //BT-only cals
                            newCals.Add(new Calibration(micName, "AR8 Ribbon", -1, -1, 20, 20, 20, 20, 0.4350000, FiberType.Ribbon));
                        }
                        break;
                    // ORCA_PCM1 and ORCA_PCM2 share one pair of calibrations.
                    case ORCA_PCM1:
                    case ORCA_PCM2:
                        newCals.Add(new Calibration(micName, "Simplex Adapter (FMAE)", -1, -1, 27.5, 27.5, 27.5, 27.5, 0.5779300, FiberType.Simplex));
                        newCals.Add(new Calibration(micName, "Ribbon Adapter (FMAE)", -1, -1, 45, 45, 45, 45, 0.5779300, FiberType.Ribbon));
                        break;
                }
                // Built-in entries start inactive; GetAdditionalCals may later replace them in
                // place with entries read from XML.
                foreach (Calibration c in newCals) { c.Metadata.IsActive = false; }
                cals.AddRange(newCals);
            }
        }

        /// <summary>
        /// Merges entries from AdditionalCals.xml into cals; a missing file leaves the list
        /// untouched.
        /// </summary>
        private static void GetAdditionalCals(string additionalCalsFile, IList<Calibration> cals)
        {
            if (File.Exists(additionalCalsFile))
            {
                // A default Calibration serves as the equality comparer, so Calibration's own
                // comparison code decides what counts as the same calibration.
                IEqualityComparer<Calibration> calNameMicCompare = new Calibration(); //nice hack
                foreach (XElement calElem in XDocument.Load(additionalCalsFile).Root.Elements("Calibration"))
                {
                    Calibration cal = new Calibration();
                    cal.FromXElement(calElem);
                    // A match is replaced at the same index, keeping its position in the list, and
                    // anything unmatched is appended. A later duplicate in the file therefore
                    // replaces an earlier one.
                    int i = cals.IndexOf(cal, calNameMicCompare);
                    if (i >= 0)
                        cals[i] = cal;
                    else
                        cals.Add(cal);
                }
            }
        }

        /// <summary>
        /// Rebuilds DefaultMPPs from scratch: an existing element is emptied and a missing one is
        /// created.
        /// </summary>
        private static void BuildDefaultMPPs(IEnumerable<string> micNames, IEnumerable<Calibration> allCals, XDocument destXDoc)
        {
            if (destXDoc.Root.Element("DefaultMPPs") == null) destXDoc.Root.Add(new XElement("DefaultMPPs"));
            destXDoc.Root.Element("DefaultMPPs").RemoveNodes();

            foreach (string micName in micNames)
            {
                // The listed names get fixed values, a Simplex entry and a Ribbon entry each with
                // literal MPP strings; their calibrations are not consulted.
                if (micName == P5000i_Name || micName == ORCA_PCM1 || micName == ORCA_PCM2 || micName == "FiberChek")
                {
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Simplex.ToString()), new XAttribute("MPP", "0.55")));
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Ribbon.ToString()), new XAttribute("MPP", "0.577")));
                }
                else if (micName == "Sidewinder")
                {
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Simplex.ToString()), new XAttribute("MPP", "0.578")));
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Ribbon.ToString()), new XAttribute("MPP", "0.775")));
                }
                else if (micName == "FVDi-2400")
                {
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Simplex.ToString()), new XAttribute("MPP", "0.28")));
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Ribbon.ToString()), new XAttribute("MPP", "0.28")));
                }
                else if (micName == "FVDi-2400-L")
                {
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Simplex.ToString()), new XAttribute("MPP", "0.28")));
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Ribbon.ToString()), new XAttribute("MPP", "0.28")));
                }
                else if (micName == "FVDi-2080")
                {
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Simplex.ToString()), new XAttribute("MPP", "1.40")));
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Ribbon.ToString()), new XAttribute("MPP", "1.40")));
                }
                else if (micName == "FVDi-2200")
                {
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Simplex.ToString()), new XAttribute("MPP", "0.56")));
                    destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberType.Ribbon.ToString()), new XAttribute("MPP", "0.56")));
                }
                else
                {
                    // Any other microscope gets at most one entry per FiberType value, derived
                    // from its own calibrations.
                    IEnumerable<Calibration> micCals = allCals.Where(c => c.Metadata.MicroscopeName == micName);
                    foreach (FiberType fiberType in Enum.GetValues(typeof(FiberType)))
                    {
                        // The active calibration with the lowest SortIndex wins, falling back to
                        // the lowest inactive one; when neither exists, that fiber type gets no
                        // entry. Example: an active Simplex at index 2 with MPP 0.5 beats an
                        // inactive one at index 0, giving MPP "0.500000" through f6 and the
                        // invariant culture.
                        Calibration firstCal = (from c in micCals where c.Metadata.FiberType == fiberType && c.Metadata.IsActive == true orderby c.Metadata.SortIndex select c).FirstOrDefault();
                        if (firstCal == null) firstCal = (from c in micCals where c.Metadata.FiberType == fiberType && c.Metadata.IsActive == false orderby c.Metadata.SortIndex select c).FirstOrDefault();
                        if (firstCal != null)
                            destXDoc.Root.Element("DefaultMPPs").Add(new XElement("Entry", new XAttribute("MicroscopeName", micName), new XAttribute("FiberType", FiberTypeUtils.GetName(fiberType)), new XAttribute("MPP", firstCal.MicronsPerPixel.ToString("f6", System.Globalization.CultureInfo.InvariantCulture))));
                    }
                }
            }
        }

        /// <summary>
        /// Empties a directory tree but keeps dir itself.
        /// </summary>
        private static void ClearDirectory(string dir)
        {
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    try
                    {
                        // Attributes are reset to Normal first so read-only files can be deleted;
                        // a file that still fails is skipped silently.
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                    catch { }
                }
                // Subfolders are cleared recursively and then removed; Directory.Delete throws if
                // a skipped file left one of them non-empty.
                foreach(string subdir in Directory.GetDirectories(dir).ToList()) {
                    ClearDirectory(subdir);
                    Directory.Delete(subdir);
                }
            }
        }

        /// <summary>
        /// Applies every step whose threshold is above the stored version, in ascending order, to
        /// one XDocument loaded from disk. Example: a stored 2.5.3 runs the seven steps from 2.5.4
        /// through 2.6.1. Several steps also read the installed Database2.xml or copy files between
        /// the install and data folders.
        /// </summary>
        private XDocument UpgradeDatabase(string dbDir, Version olderVersion)
        {
            string databasePath = Path.Combine(dbDir, "Database2.xml");
            XDocument xdoc = XDocument.Load(databasePath);

            // Thresholds must stay in ascending order, because each step works on the result of
            // the earlier ones. Version treats a missing component as lower, so "2.4" compares
            // below "2.4.0". A new step needs its own threshold here and a matching
            // CurrentDBVersion.
            if (olderVersion < new Version("2.0"))
            {
                UpgradeDatabase1_5_5to2_0(xdoc, dbDir);
            }
            if (olderVersion < new Version("2.1"))
            {
                UpgradeDabase2_0to2_1(xdoc);
            }
            if (olderVersion < new Version("2.1.1"))
            {
                UpgradeDatabase2_1to2_1_1(xdoc);
            }
            if (olderVersion < new Version("2.2"))
            {
                UpgradeDabase2_1to2_2(xdoc);
            }
            if (olderVersion < new Version("2.2.1"))
            {
                UpgradeDabase2_2to2_2_1(xdoc);
            }
            if (olderVersion < new Version("2.2.2"))
            {
                UpgradeDatabase2_2_1to2_2_2(xdoc);
            }
            if (olderVersion < new Version("2.3"))
            {
                UpgradeDatabase2_2_2to2_3(xdoc);
            }
            if (olderVersion < new Version("2.3.1"))
            {
                UpgradeDatabase2_3to2_3_1(xdoc);
            }
            if (olderVersion < new Version("2.3.2"))
            {
                UpgradeDatabase2_3_1to2_3_2(xdoc);
            }
            if (olderVersion < new Version("2.3.4"))
            {
                UpgradeDatabase2_3_2to2_3_4(xdoc);
            }
            if (olderVersion < new Version("2.3.5"))
            {
                UpgradeDatabase2_3_4to2_3_5(xdoc);
            }
            if (olderVersion < new Version("2.3.7"))
            {
                UpgradeDatabase2_3_5to2_3_7(xdoc);
            }
            if (olderVersion < new Version("2.3.8"))
            {
                UpgradeDatabase2_3_7to2_3_8(xdoc);
            }
            if (olderVersion < new Version("2.4.0"))
            {
                UpgradeDatabase2_3_8to2_4_0(xdoc);
            }
            if (olderVersion < new Version("2.4.1"))
            {
                UpgradeDatabase2_4_0to2_4_1(xdoc);
            }
            if (olderVersion < new Version("2.4.2"))
            {
                UpgradeDatabase2_4_1to2_4_2();
            }
            if (olderVersion < new Version("2.4.3"))
            {
                UpgradeDatabase2_4_2to2_4_3(xdoc);
            }
            if (olderVersion < new Version("2.5"))
            {
                UpdradeDatabase2_4_3to2_5(xdoc);
            }
            if (olderVersion < new Version("2.5.1"))
            {
                UpgradeDatabase2_5to2_5_1(xdoc);
            }
            if (olderVersion < new Version("2.5.2"))
            {
                UpgradeDatabase2_5_1to2_5_2(xdoc);
            }
            if (olderVersion < new Version("2.5.3"))
            {
                UpgradeDatabase2_5_2to2_5_3(xdoc);
            }
            if (olderVersion < new Version("2.5.4"))
            {
                UpgradeDatabase2_5_3to2_5_4(xdoc);
            }
            if (olderVersion < new Version("2.5.5"))
            {
                UpgradeDatabase2_5_4to2_5_5();
            }
            if (olderVersion < new Version("2.5.7"))
            {
                UpgradeDatabase2_5_5to2_5_7(xdoc);
            }
            if (olderVersion < new Version("2.5.8"))
            {
                UpgradeDatabase2_5_7to2_5_8(xdoc);
            }
            if (olderVersion < new Version("2.5.9"))
            {
                UpgradeDatabase2_5_8to2_5_9(xdoc);
            }
            if (olderVersion < new Version("2.6.0"))
            {
                UpgradeDatabase2_5_9to2_6_0(xdoc);
            }
            if (olderVersion < new Version("2.6.1"))
            {
                UpgradeDatabase2_6_0to2_6_1(xdoc);
            }

            // This final stamp overrides any version set by the individual steps. The file is
            // rewritten as UTF-16, and the in-memory document is returned for LoadDatabase to use.
            xdoc.Root.Attribute("version").Value = CurrentDBVersion.ToString();
            using (FileStream fs = File.Open(databasePath, FileMode.Create, FileAccess.ReadWrite))
            using (StreamWriter sw = new StreamWriter(fs, Encoding.Unicode))
            {
                xdoc.Save(sw);
            }
            return xdoc;
        }

		//add new installed calibrations to the user database
		private void UpgradeDatabase2_6_0to2_6_1(XDocument xdoc) {
			// The installed database is only read. New calibrations go through the user wrapper
			// via AddNewCals, first for the two-microscope group and then for one calibration on a
			// third microscope.
			FCProDatabase installedProfileDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));	//where is installed profile
			FCProDatabase userProfileDB = new FCProDatabase(xdoc);

			string[] micNames = { P5000i_Name, "FiberChek" };
			string[] calNames = { "FBPT-FEBS10-R (with BAP1)", "FBPT-FITDP-R (with BAP1)", "FBPT-FSTCON (with BAP1)", "FBPT-PRODIGY", "Mil/Aero guides (with BAP1-G)", "FBPT-MIL-2CPA", "Ribbon Tips - FBPT-COD" };
			AddNewCals(installedProfileDB, userProfileDB, micNames, calNames);

			AddNewCals(installedProfileDB, userProfileDB, new string[] { "Sidewinder" }, new string[] 
				{"FCPT-MMCA-C" });
		}

		//copy the new installed profiles to the user dir
		private void UpgradeDatabase2_5_9to2_6_0(XDocument xdoc) {
			// Each listed profile is copied from the installed Profiles folder with overwrite
			// true, replacing any user edits to files with these names. A missing source file
			// makes File.Copy throw and stops the upgrade.
			String[] proNames = {
				"MM (Ed 3 IEC-61300-3-35).pro",
				"Ribbon MM (Ed 3 IEC-61300-3-35).pro",
				"Ribbon SM APC (Ed 3 IEC-61300-3-35).pro",
				"SM APC (Ed 3 IEC-61300-3-35).pro",
				"SM PC and Stub (Ed 3 IEC-61300-3-35).pro",
				"SM PC RL35 (Ed 3 IEC-61300-3-35).pro",
				"SM PC RL45 (Ed 3 IEC-61300-3-35).pro"
			};

			string installedProFilePath = Path.Combine(m_installDirectory, "Database", "Profiles");				//where is installed profile
			string userProFilePath = Path.Combine(m_appDataDirectory, "Database", "Profiles");			//where we want saved profile  

			foreach (String proName in proNames) {
				String fromPath = Path.Combine(installedProFilePath, proName);
				String toPath = Path.Combine(userProFilePath, proName);
				File.Copy(fromPath, toPath, true);
			}
		}

		//add new installed calibrations to the user database
		private void UpgradeDatabase2_5_8to2_5_9(XDocument xdoc)
        {
			// Adds two installed calibrations to each of two microscopes through AddNewCals,
			// skipping names the user already has.
			FCProDatabase installedProfileDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));	//where is installed profile
			FCProDatabase userProfileDB = new FCProDatabase(xdoc);


			string[] micNames = {P5000i_Name,"FiberChek"};
			string[] calNames = {"FBPP-EOB3", "FBPT-DLX"};
			AddNewCals(installedProfileDB, userProfileDB, micNames, calNames);

		}


		//add new calibrations and copy the new installed profiles to the user dir
		private void UpgradeDatabase2_5_7to2_5_8(XDocument xdoc) {

			// Three AddNewCals calls each pair a microscope group with its own calibration names.
			// Afterwards six profile files are copied from the install directory with overwrite.
			FCProDatabase installedProfileDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));	//where is installed profile
			FCProDatabase userProfileDB = new FCProDatabase(xdoc);

			AddNewCals(installedProfileDB, userProfileDB, new string[] { "Sidewinder" }, new string[] 
				{"FMAG-U25" });

			AddNewCals(installedProfileDB, userProfileDB, new string[] { P5000i_Name, "FiberChek" }, new string[] {
				"FBPT-CEV-A6" });

			AddNewCals(installedProfileDB, userProfileDB, new string[] { "FVDi-2030" }, new string[] 
				{"FMAX-SC-SL30", "FMAX-SCA-SL30", "FMAX-LC-SL35", "FMAX-LCA-SL35"});

			//add the new default profiles
			String[] proNames = { "FVAi-2030 MM50 1.25 mm UPC (Polish detect).pro",
				"FVAi-2030 MM50 2.5 mm UPC (Polish detect).pro",
				"FVAi-2030 SM 1.25 mm APC (Polish detect).pro",
				"FVAi-2030 SM 1.25 mm UPC (Polish detect).pro",
				"FVAi-2030 SM 2.5 mm APC (Polish detect).pro",
				"FVAi-2030 SM 2.5 mm UPC (Polish detect).pro"
			};
			string installedProFilePath = Path.Combine(m_installDirectory, "Database", "Profiles");				//where is installed profile
			string userProFilePath = Path.Combine(m_appDataDirectory, "Database", "Profiles");			//where we want saved profile

			foreach (String proName in proNames) {
				String fromPath = Path.Combine(installedProFilePath, proName);
				String toPath = Path.Combine(userProFilePath, proName);
				File.Copy(fromPath, toPath, true);
			}


		}

		//loop thru micNames, add installed cals that are not already in user db
		private static void AddNewCals(FCProDatabase installedDB, FCProDatabase userDB, string[] micNames, string[] calNames) {
			// For each microscope name, installed and user calibrations are indexed by Name.
			// ToDictionary throws if either side holds two calibrations with the same name for
			// that microscope.
			foreach (String micName in micNames) {

				var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				var allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				int userCount = allUserCalsForMic.Count;

				foreach (var calName in calNames) {

					// A name absent from the installed set, or already present for the user, is
					// skipped. Each added calibration gets SortIndex equal to the running user
					// count, so with 5 existing entries two additions get 5 and 6 and sort after
					// the user's own.
					Calibration calToAdd = allIntalledCalsForMic.Get(calName);
					if (calToAdd != null && !allUserCalsForMic.ContainsKey(calName)) {
						calToAdd.Metadata.SortIndex = userCount;
						userDB.SaveCalibration(calToAdd, true, true);
						userCount++;
					}
				}
			}
		}

		//add the dual fiber Sidewinder cals
		private void UpgradeDatabase2_5_5to2_5_7(XDocument xdoc)
		{
			// Same steps as AddNewCals, written out for one microscope and two calibration names.
			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);
			string[] calNamesToAdd = { "FCPT-QODC2-P", "FCPT-QODC2-S" };
			string micName = "Sidewinder";

			var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);

			var allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
			int userCount = allUserCalsForMic.Count;

			foreach (var calName in calNamesToAdd) {
				Calibration calToAdd = allIntalledCalsForMic.Get(calName);

				if (calToAdd != null && !allUserCalsForMic.ContainsKey(calName)) {
					calToAdd.Metadata.SortIndex = userCount;
					userDB.SaveCalibration(calToAdd, true, true);
					userCount++;
				}
			}
		}



		//replace the IEC Ed. 2.0 profiles with the installed ones
		private void UpgradeDatabase2_5_4to2_5_5() {

			// Six profile files are overwritten in the main Profiles folder without checks. In the
			// P5000i subfolder, each is replaced only when the user already has a file of that
			// name.
			string[] profileNames = new string[] {"MM (IEC-61300-3-35 Ed. 2.0).pro", "Ribbon, MM (IEC-61300-3-35 Ed. 2.0).pro",
				"Ribbon, SM APC (IEC-61300-3-35 Ed. 2.0).pro", "SM APC (IEC-61300-3-35 Ed. 2.0).pro",
				"SM PC & Fiber Stub (IEC-61300-3-35 Ed. 2.0).pro", "SM UPC (IEC-61300-3-35 Ed. 2.0).pro" };

			string installedProFilePath = Path.Combine(m_installDirectory, "Database", "Profiles");				//where is installed profile
			string userProFilePath = Path.Combine(m_appDataDirectory, "Database", "Profiles");			//where we want saved profile
			foreach (String pn in profileNames) {
				String fromPath = Path.Combine(installedProFilePath, pn);
				String toPath = Path.Combine(userProFilePath, pn);
				File.Copy(fromPath, toPath, true);
			}


			installedProFilePath = Path.Combine(installedProFilePath, "P5000i");				//where is installed profile
			userProFilePath = Path.Combine(userProFilePath, "P5000i");			//where we want saved profile
			foreach (String pn in profileNames) {
				String fromPath = Path.Combine(installedProFilePath, pn);
				String toPath = Path.Combine(userProFilePath, pn);
				if (File.Exists(toPath)) { //the user may not have the P5000i profiles, so just skip
					File.Copy(fromPath, toPath, true);
				}
			}
		}



		/// <summary>
		/// Adds one installed calibration to each of two microscopes when the user lacks it,
		/// placing it after the user's existing entries.
		/// </summary>
		private void UpgradeDatabase2_5_3to2_5_4(XDocument xdoc)
		{
			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);

			string[] micNames = { P5000i_Name, "FiberChek" };

			string calNameToAdd = "VSFF APC Tips";
			foreach (var micName in micNames)
			{
				
				var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				var allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				int userCount = allUserCalsForMic.Count;

				Calibration calToAdd = allIntalledCalsForMic.Get(calNameToAdd);

				if (calToAdd != null && !allUserCalsForMic.ContainsKey(calNameToAdd))
				{
					calToAdd.Metadata.SortIndex = userCount;
					userDB.SaveCalibration(calToAdd, true, true);
					userCount++;
				}
			}
		}



		/// <summary>
		/// Adds one installed calibration to a single microscope when the user lacks it, with
		/// SortIndex set to the number of calibrations the user already has for that microscope.
		/// </summary>
		private void UpgradeDatabase2_5_2to2_5_3(XDocument xdoc)
		{
			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);
			string micName = "Sidewinder";
			string calNameToAdd = "FCPT-LC";
			var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);

			var allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
			int userCount = allUserCalsForMic.Count;

			Calibration calToAdd = allIntalledCalsForMic.Get(calNameToAdd);
			if (calToAdd != null && !allUserCalsForMic.ContainsKey(calNameToAdd))
			{
				calToAdd.Metadata.SortIndex = userCount;
				userDB.SaveCalibration(calToAdd, true, true);
			}

		}

		/// <summary>
		/// Three parts: add two calibrations to each of two microscopes, overwrite one profile,
		/// then swap a connector definition file. The connector part stops early when the user has
		/// no ConnectorDefinitions folder.
		/// </summary>
		private void UpgradeDatabase2_5_1to2_5_2(XDocument xdoc)
		{
			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);

			string[] micNames = { P5000i_Name, "FiberChek" };
			string[] calNames = { "FBPT-E2A-A6 Ceramic", "FBPT-E2A-A6 Metal" };
			foreach (string micName in micNames)
			{
				var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				var allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				int userCount = allUserCalsForMic.Count;

				foreach (var calName in calNames)
				{
					Calibration calToAdd = allIntalledCalsForMic.Get(calName);

					if (calToAdd != null && !allUserCalsForMic.ContainsKey(calName))
					{
						calToAdd.Metadata.SortIndex = userCount;
						userDB.SaveCalibration(calToAdd, true, true);
						userCount++;
					}
				}
			}

			String profileName = "E2000 (metal ferrule).pro";

			var installedProFilePath = Path.Combine(m_installDirectory, "Database", "Profiles", profileName);				//where is installed profile
			var userProFilePath = Path.Combine(m_appDataDirectory, "Database", "Profiles", profileName);			//where we want saved profile
			File.Copy(installedProFilePath, userProFilePath, true);


			//replace the user's SR4 connector definition with the 4-0-4 one
			var installedConnectorPath = Path.Combine(m_installDirectory, "Database", "ConnectorDefinitions");			//where are connector definition files
			var userConnectorPath = Path.Combine(m_appDataDirectory, "Database", "ConnectorDefinitions");
			if (!Directory.Exists(userConnectorPath)) {
				return;
			}

			var userConnectorFile = Path.Combine(userConnectorPath, "SR4.fccon");
			if (File.Exists(userConnectorFile)) {
				File.Delete(userConnectorFile);
			}

			// The replacement is copied without overwrite, so an existing user file with that name
			// is kept.
			var userConnectorFileb = Path.Combine(userConnectorPath, "SR4 (4-0-4).fccon");
			if (!File.Exists(userConnectorFileb)) {

				File.Copy(Path.Combine(installedConnectorPath, "SR4 (4-0-4).fccon"), userConnectorFileb);
			}
		}

		/// <summary>
		/// Three parts: profiles active for MicroscopeType.FBPi are saved into the P5000i profile
		/// folder, two calibrations are added, and one named calibration has its fiber type reset.
		/// </summary>
		private void UpgradeDatabase2_5to2_5_1(XDocument xdoc)
		{
			//copy the active P5000i profiles into the P5000i profile folder
			string profilesPath = Path.Combine(m_appDataDirectory, "Database", "Profiles");
			LocalProfileStore lps = new LocalProfileStore() { SourceFolder = profilesPath };
			lps.LoadProfilesFromDisk();

			string p5kiProfilesPath = Path.Combine(m_appDataDirectory, "Database", "Profiles", "P5000i");
			LocalProfileStore lp5kiirofileStore = new LocalProfileStore();
			lp5kiirofileStore.SourceFolder = p5kiProfilesPath;
			Directory.CreateDirectory(lp5kiirofileStore.SourceFolder); //don't blow exception if path does not exist, create it.
			lp5kiirofileStore.LoadProfilesFromDisk();

			foreach(InspectionProfile pr in lps.GetProfiles()) {

				// A profile is copied only when it is both associated with FBPi and active for it.
				if(pr.Metadata.IsAssociated[MicroscopeType.FBPi] && pr.Metadata.IsActive[MicroscopeType.FBPi]) {
					lp5kiirofileStore.SaveProfile(pr);
				}
			}

			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);

			string[] micNames = { P5000i_Name, "FiberChek" };

			string[] calNamesToAdd = { "FBPT-LC-APC-8", "FBPT-COD-L" };
			foreach (string micName in micNames) {
				var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				var allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				int userCount = allUserCalsForMic.Count;

				foreach (var calName in calNamesToAdd) {
					Calibration calToAdd = allIntalledCalsForMic.Get(calName);

					if (calToAdd != null && !allUserCalsForMic.ContainsKey(calName)) {
						calToAdd.Metadata.SortIndex = userCount;
						userDB.SaveCalibration(calToAdd, true, true);
						userCount++;
					}
				}
			}


			//E2000-N Ceramic APC with the original settings must be Simplex.
			foreach (string micName in micNames)
			{
				Calibration e2000Cal = userDB.Calibrations.FirstOrDefault(c => c.MicroscopeName == micName && c.Name == "FBPT-E2000-N Ceramic APC");

				// The fiber type is changed only when both values still equal these exact
				// literals; an entry the user recalibrated to other values keeps its fiber type.
				if (e2000Cal != null && e2000Cal.LowMagExposureLive == 60.9 && e2000Cal.MicronsPerPixel == 0.422)
				{
					e2000Cal.Metadata.FiberType = FiberType.Simplex;
					userDB.SaveCalibration(e2000Cal, true, true);
				}
			}
		}

		/// <summary>
		/// Runs only in the IsBTEdition build. Unlike the later steps, there is no check whether
		/// the user already has each name; every installed match is passed to SaveCalibration.
		/// </summary>
		private void UpdradeDatabase2_4_3to2_5(XDocument xdoc)
		{
			if (FCProEnvironment.IsBTEdition)
			{
				FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
				FCProDatabase userDB = new FCProDatabase(xdoc);
				string[] micNames = { P5000i_Name, "FiberChek" };

				string[] calNamesToAdd = { "FBPT-ULC-A6 for UPC", "FBPT-ULC-A6 for APC", "FBPT-COD-L" };
                foreach (string micName in micNames)
                {
                    var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);

                    foreach (var calName in calNamesToAdd)
                    {
                        Calibration calToAdd = allIntalledCalsForMic.Get(calName);
                        if (calToAdd != null)
                            userDB.SaveCalibration(calToAdd, true, true);
                    }
                }
            }
		}

		/// <summary>
		/// Copies one connector definition only when the install has it and the user does not. It
		/// then saves two installed calibrations per microscope without checking for existing user
		/// entries.
		/// </summary>
		private void UpgradeDatabase2_4_2to2_4_3(XDocument xdoc) {

			string installedConnectorPath = Path.Combine(m_installDirectory, "Database", "ConnectorDefinitions");			//where are connector definition files
			string userConnectorPath = Path.Combine(m_appDataDirectory, "Database", "ConnectorDefinitions");

			if (Directory.Exists(userConnectorPath)) {
				var installedConnectorFile = Path.Combine(installedConnectorPath, "MPO 8x2 [24].fccon");
				var userConnectorFile = Path.Combine(userConnectorPath, "MPO 8x2 [24].fccon");
				if (File.Exists(installedConnectorFile) && !File.Exists(userConnectorFile)) {
					File.Copy(installedConnectorFile, userConnectorFile);
				}
			}

			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);
			string[] micNames = { P5000i_Name, "FiberChek" };

			string[] calNamesToAdd = {"FBPT-E2000-N Ceramic APC", "FBPT-E2000-N Metal APC"};

			foreach (string micName in micNames) {
				var allIntalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);

				foreach(var calName in calNamesToAdd) {						
					Calibration calToAdd = allIntalledCalsForMic.Get(calName);
					
					if (calToAdd != null) 
						userDB.SaveCalibration(calToAdd, true, true);
				}
			}
		}

		//replace the outdated connector definition files with the installed ones
		private void UpgradeDatabase2_4_1to2_4_2()
		{
			// Returns early when the user has no ConnectorDefinitions folder. Otherwise each file
			// in the first list is deleted, then each installed file in the second list is copied
			// in with overwrite; names that appear in both lists are deleted and then restored
			// from the install directory.
			string installedConnectorPath = Path.Combine(m_installDirectory, "Database", "ConnectorDefinitions");			//where are connector definition files
			string userConnectorPath = Path.Combine(m_appDataDirectory, "Database", "ConnectorDefinitions");
			if (!Directory.Exists(userConnectorPath)) {
				return;
			}

			string[] buggyOR838Files = {"MTP 8x1.fccon", "MTP 12x1.fccon", "MTP 12x2.fccon", "MTP 16x1.fccon", "MTP 16x2.fccon", "Simplex.fccon", "SR4.fccon", "SR10.fccon"};
			string[] fccfilesHardcodedToFIXFiles = {"MPO 8x1.fccon", "MPO 12x1.fccon", "MPO 12x2.fccon", "MPO 16x1.fccon", "MPO 16x2.fccon", "Simplex.fccon", "SR4.fccon", "SR10.fccon"};
			foreach (String fcc in buggyOR838Files) {
				String userTransferFilePath = Path.Combine(userConnectorPath, fcc);

				if (File.Exists(userTransferFilePath)) {
					File.Delete(userTransferFilePath);
				}
			}
			foreach (String fcc in fccfilesHardcodedToFIXFiles) {
				String srcTranferFilePath = Path.Combine(installedConnectorPath, fcc);
				if (File.Exists(srcTranferFilePath)) {
					File.Copy(srcTranferFilePath, Path.Combine(userConnectorPath, fcc), true);
				}
			}
		}

		/// <summary>
		/// Skipped in the IsBTEdition build; otherwise one profile is overwritten from the install
		/// directory.
		/// </summary>
		private void UpgradeDatabase2_4_0to2_4_1(XDocument xdoc)
		{
			if(FCProEnvironment.IsBTEdition) {
				return;
			}

			String profileName = "Ribbon, MM (IEC-61300-3-35 Ed. 2.0).pro";
			String srcFixedPath = Path.Combine(m_installDirectory, "Database", "Profiles", profileName);
			String destPath = Path.Combine(m_appDataDirectory, "Database", "Profiles", profileName);
			File.Copy(srcFixedPath, destPath, true);
		}

		/// <summary>
		/// Three parts: add the installed calibrations for one microscope that the user lacks by
		/// name, then replace the DefaultMPPs and MicroscopeNames elements with the installed
		/// document's elements. A missing user element is created first, so ReplaceWith has
		/// something to replace.
		/// </summary>
		private void UpgradeDatabase2_3_8to2_4_0(XDocument xdoc)
		{
			XDocument emptyDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));
			FCProDatabase emptyFCPDB = new FCProDatabase(emptyDB);
			FCProDatabase emptyUser = new FCProDatabase(xdoc);


			//1 add the new Sidewinder cals
			var list = emptyFCPDB.Calibrations.Where(c => c.MicroscopeName == ("Sidewinder")).ToList();
			Dictionary<String, Calibration> dictEmpty = emptyUser.Calibrations.Where(c => c.MicroscopeName == ("Sidewinder")).ToDictionary(c => c.Name);
			foreach (Calibration c in list) {
				if (!dictEmpty.ContainsKey(c.Name)) {
					emptyUser.SaveCalibration(c, true, true);
				}
			}



			//2 Update MPP list
			XElement dmElem = xdoc.Root.Element("DefaultMPPs");
			if (dmElem == null) {
				dmElem = new XElement("DefaultMPPs");
				xdoc.Root.Add(dmElem);
			}
			dmElem.RemoveAll();


			XElement dm = emptyDB.Root.Element("DefaultMPPs");
			dmElem.ReplaceWith(dm);

			//3 Update Names
			XElement micNames = xdoc.Root.Element("MicroscopeNames");
			if (micNames == null) {
				micNames = new XElement("MicroscopeNames");
				xdoc.Root.Add(micNames);
			}
			micNames.RemoveAll();


			XElement micNames1 = emptyDB.Root.Element("MicroscopeNames");
			micNames.ReplaceWith(micNames1);
		}

		/// <summary>
		/// Skipped in the IsBTEdition build. For each of two microscopes, two named calibrations
		/// are taken from the installed database, and the indexer throws if either one is missing
		/// there.
		/// </summary>
		private void UpgradeDatabase2_3_7to2_3_8(XDocument xdoc)
		{
			if (FCProEnvironment.IsBTEdition)
			{
				return;
			}

			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);
			
			//Digital FBP & FiberChek Cals
			foreach (String micName in new string[] { P5000i_Name, "FiberChek" })
			{		
				Dictionary<string, Calibration> allInstalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				Dictionary<string, Calibration> allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				//FBPT-ULC-A6 for UPC
				Calibration iCal = allInstalledCalsForMic["FBPT-ULC-A6 for UPC"];
				Calibration uCal = allUserCalsForMic.Get("FBPT-ULC-A6 for UPC");
				if (uCal != null) { //the user already has this calibration, so overwrite it with the installed values
					// The user's own object is kept and filled from the installed one through
					// CopyFrom, so the instance saved below is the user's.
					uCal.CopyFrom(iCal,false);
					iCal = uCal;
				}
				userDB.SaveCalibration(iCal, true, true);
				//FBPT-ULC-A6 for APC
				iCal = allInstalledCalsForMic["FBPT-ULC-A6 for APC"];
				uCal = allUserCalsForMic.Get("FBPT-ULC-A6 for APC");
				if (uCal != null) { //the user already has this calibration, so overwrite it with the installed values
					uCal.CopyFrom(iCal,false);
					iCal = uCal;
				}
				userDB.SaveCalibration(iCal, true, true);
			}
		}

		/// <summary>
		/// Skipped in the IsBTEdition build. Otherwise it overwrites one profile from the install
		/// directory and deletes the copy saved earlier under its escaped name.
		/// </summary>
		private void UpgradeDatabase2_3_5to2_3_7(XDocument xdoc)
		{
			if (FCProEnvironment.IsBTEdition)
			{
				return;
			}
			
			string profileName = "SM PC & Fiber Stub (IEC-61300-3-35 Ed. 2.0).pro";

			var installedProFilePath = Path.Combine(m_installDirectory, "Database", "Profiles", profileName);				//where is installed profile
			var userProFilePath = Path.Combine(m_appDataDirectory, "Database", "Profiles", profileName);			//where we want saved profile
			File.Copy(installedProFilePath, userProFilePath, true);


			//delete the old version saved with the escaped file name
			var outdatedProFile = Path.Combine(m_appDataDirectory, "Database", "Profiles", "SM PC %0026 Fiber Stub (IEC-61300-3-35 Ed. 2.0).pro");
			// ToSafeFileName escapes '&' as %0026, its char code 0x26 in four hex digits, which is
			// how the outdated file name was formed.
			if(File.Exists(outdatedProFile)) {
				File.Delete(outdatedProFile);
			}

		}


		/// <summary>
		/// Outside the IsBTEdition build, three calibrations for the P5000i_Name microscope are
		/// added when missing, and two are replaced only if absent or still holding their previous
		/// defaults. For five other microscopes, every installed calibration missing by name is
		/// added.
		/// </summary>
		private void UpgradeDatabase2_3_4to2_3_5(XDocument xdoc)
		{
			FCProDatabase installedDB = new FCProDatabase(XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")));
			FCProDatabase userDB = new FCProDatabase(xdoc);

			if (!FCProEnvironment.IsBTEdition)
			{
				Dictionary<string, Calibration> allInstalledCalsForMic = installedDB.Calibrations.Where(c => c.MicroscopeName == P5000i_Name).ToDictionary(c => c.Name);
				Dictionary<string, Calibration> allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == P5000i_Name).ToDictionary(c => c.Name);

				string[] calNamesToAdd = { "FBPT-ULC-A6 for UPC", "FBPT-ULC-A6 for APC", "FBPT-LC-APC (V2) for UPC" };
				foreach (string calName in calNamesToAdd)
				{
					// These dictionary indexers throw KeyNotFoundException when the installed
					// database lacks the name.
					Calibration calToAdd = allInstalledCalsForMic[calName];
					if (!allUserCalsForMic.ContainsKey(calName))
						userDB.SaveCalibration(calToAdd, true, true);
				}

				//replace these cals only if the user still has the old default values
				Calibration iCal = allInstalledCalsForMic["FBPT-LC-APC (V2)"];
				Calibration uCal = allUserCalsForMic.Get("FBPT-LC-APC (V2)");
				// Exact double comparisons against the old defaults: a user calibration with any
				// other values is left as it is.
				if (uCal == null || (uCal.HighMagExposureLive == 33.5 && uCal.MicronsPerPixel == 0.43))
					userDB.SaveCalibration(iCal, true, true);

				iCal = allInstalledCalsForMic["FBPT-SCA-A6 Tip"];
				uCal = allUserCalsForMic.Get("FBPT-SCA-A6 Tip");
				if (uCal == null || (uCal.HighMagExposureLive == 45 && uCal.MicronsPerPixel == 0.485))
					userDB.SaveCalibration(iCal, true, true);
			}

			foreach (string micName in new string[] { "FiberChek", "FVDi-2400", "FVDi-2080", "FVDi-2200", "FVDi-2400-L" })
			{
				List<Calibration> installedCals = installedDB.Calibrations.Where(c => c.MicroscopeName == micName).ToList();
				Dictionary<string, Calibration> allUserCalsForMic = userDB.Calibrations.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				foreach (Calibration cal in installedCals)
				{
					if (!allUserCalsForMic.ContainsKey(cal.Name))
						userDB.SaveCalibration(cal, true, true);
				}
			}
		}

		/// <summary>
		/// Replaces the user's InspectionEngine children with the installed Entry elements, and the
		/// DefaultMPPs children with the installed ones. Adding elements that belong to the
		/// installed document places copies, since LINQ to XML clones an element that already has a
		/// parent.
		/// </summary>
		private void UpgradeDatabase2_3_2to2_3_4(XDocument xdoc)
		{
			XDocument emptyDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));

			XElement newIE = xdoc.Root.Element("InspectionEngine");
			// ToList snapshots the children before removal, so every old entry gets removed.
			foreach (XElement oldEntry in newIE.Elements().ToList()) {
				oldEntry.Remove();
			}
			foreach (XElement entry in emptyDB.Root.Element("InspectionEngine").Elements("Entry")) {
				newIE.Add(entry);
			}

			//replace mpps
			xdoc.Root.Element("DefaultMPPs").RemoveNodes();
			foreach (XElement entry in emptyDB.Root.Element("DefaultMPPs").Elements()) {
				xdoc.Root.Element("DefaultMPPs").Add(entry);
			}
		}

		/// <summary>
		/// Replaces the user's DefaultMPPs entries with the installed document's entries; the
		/// DefaultMPPs element must already exist in the user database.
		/// </summary>
		private void UpgradeDatabase2_3_1to2_3_2(XDocument xdoc)
		{
			XDocument emptyDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));

			//replace mpps
			xdoc.Root.Element("DefaultMPPs").RemoveNodes();
			foreach(XElement entry in emptyDB.Root.Element("DefaultMPPs").Elements()) {
				xdoc.Root.Element("DefaultMPPs").Add(entry);
			}
		}

		/// <summary>
		/// Replaces the InspectionEngine and MicroscopeNames entries from the installed database.
		/// It then rewrites every .pro profile so that each type in the second column of
		/// camsToReport takes the IsActive, IsAssociated and SortIndex values of its partner in the
		/// first column.
		/// </summary>
		private void UpgradeDatabase2_3to2_3_1(XDocument xdoc)
		{
			XDocument emptyDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));

			//replace the inspection engine entries
			XElement newIE = xdoc.Root.Element("InspectionEngine");
			foreach (XElement oldEntry in newIE.Elements().ToList()) {
				oldEntry.Remove();
			}
			foreach (XElement entry in emptyDB.Root.Element("InspectionEngine").Elements("Entry")) {
				newIE.Add(entry);
			}


			//update names
			XElement mn = xdoc.Root.Element("MicroscopeNames");
			foreach (XElement oldEntry in mn.Elements().ToList()) {
				oldEntry.Remove();
			}
			foreach (XElement entry in emptyDB.Root.Element("MicroscopeNames").Elements("Entry")) {
				mn.Add(entry);
			}



			// Each row pairs a source type (column 0) with the type that receives its settings
			// (column 1). The loop below hard-codes four rows, so adding a row also means changing
			// that bound.
			MicroscopeType[,] camsToReport =
			{
				{ MicroscopeType.FV, MicroscopeType.FVi },
				{ MicroscopeType.FV400XL, MicroscopeType.FV400XLi },
				{ MicroscopeType.FV200X, MicroscopeType.FV200Xi },
				{ MicroscopeType.FV80X, MicroscopeType.FV80Xi},
			};

			//copy the profile settings of each microscope type to its matching type
			string[] profilePaths = Directory.GetFiles(Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Profiles"), "*.pro");
			// Profiles are read from the folder under FCProEnvironment.AppDataDirectory and each
			// is written back to its own file.
			foreach(string proFile in profilePaths)
			{
				InspectionProfile pro = new InspectionProfile(proFile);

				for(int i = 0; i< 4; i++) {
					pro.Metadata.IsActive[camsToReport[i, 1]] = pro.Metadata.IsActive[camsToReport[i,0]];
					pro.Metadata.IsAssociated[camsToReport[i, 1]] = pro.Metadata.IsAssociated[camsToReport[i, 0]];
					pro.Metadata.SortIndex[camsToReport[i, 1]] = pro.Metadata.SortIndex[camsToReport[i, 0]];
				}

				pro.WriteToFile(proFile);
			}
		}

		/// <summary>
		/// Replaces InstalledProfileNames with a copy of the installed Pre171ProfileNames element,
		/// placed right after Calibrations; everything after that runs only outside the IsBTEdition
		/// build.
		/// </summary>
		private void UpgradeDatabase2_2_2to2_3(XDocument xdoc)
		{
			XElement installedProfileName = xdoc.Root.Element("InstalledProfileNames");
			if (installedProfileName != null) installedProfileName.Remove();
			installedProfileName = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml")).
				Root.Element("Pre171ProfileNames");
			if (installedProfileName != null) {
				// new XElement(element) makes a copy, so the installed document is left unchanged.
				xdoc.Root.Element("Calibrations").AddAfterSelf(new XElement(installedProfileName)); 
			}

			if (FCProEnvironment.IsBTEdition)
			{
				return;
			}


			// Profile names, without extension, that are deleted from the user folder so the
			// installed versions take their place.
			string[] filesToMove = {
							 "MM (IEC-61300-3-35)-Benchtop",
							"MM (IEC-61300-3-35)",
							"Ribbon, MM (IEC-61300-3-35)-Benchtop",
							"Ribbon, MM (IEC-61300-3-35)",
							"Ribbon, SM APC (IEC-61300-3-35)-Benchtop",
							"Ribbon, SM APC (IEC-61300-3-35)",
							"SFP Fiber Stub (IEC-61300-3-44)",
							"SM APC (IEC-61300-3-35)-Benchtop",
							"SM APC (IEC-61300-3-35)",
							"SM PC (IEC-61300-3-35)",
							"SM UPC (IEC-61300-3-35)-Benchtop",
							"SM UPC (IEC-61300-3-35)",
							"SFP Ball Lens",
							"SFP Special/Flat Lens",
							"E2000 (metal ferrule)",};


			//installed profiles
			FCProDatabase notCleanDB = new FCProDatabase(new XDocument());
			notCleanDB.ProfilesFolder = Path.Combine(FCProEnvironment.InstallDirectory, "Database", "Profiles");
			notCleanDB.LoadProfilesFromDisk();

			//user profiles
			FCProDatabase userDBProfiles = new FCProDatabase(new XDocument());

			userDBProfiles.ProfilesFolder = Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Profiles");
			userDBProfiles.LoadProfilesFromDisk();
			// Keyed by profile Name; ToDictionary throws if two user profiles share a name.
			var allUserProfile = userDBProfiles.GetProfiles().ToDictionary(p => p.Name);

			// A deleted profile is also removed from the dictionary. The installed profile of that
			// name is then added by the loop below, and the user copy is not re-sorted.
			foreach (var s in filesToMove) {
				if (allUserProfile.ContainsKey(s)) {
					userDBProfiles.DeleteProfile(allUserProfile[s]);
					allUserProfile.Remove(s);
				}
			}

			//move in new profiles if didn't add them
			foreach(InspectionProfile pro in notCleanDB.GetProfiles()){

				// An installed profile whose name is still in the user set is skipped, keeping the
				// user's version.
				if (allUserProfile.ContainsKey(pro.Name)) {
					Logger.DebugFormat(@"Skipped adding profile ""{0}"" because it appears to have already been added.", pro.Name);
					continue;

				}
				userDBProfiles.SaveInspectionProfile(pro);
			}

			//sort the remaining user profiles after the installed ones
			foreach (var pro in allUserProfile.Values)
			{
				// Every camera type a remaining user profile is associated with has its sort index
				// raised by 10, so 3 becomes 13.
				foreach (MicroscopeType camType in Enum.GetValues(typeof(MicroscopeType)))
				{
					if (pro.Metadata.IsAssociated[camType])
					{
						pro.Metadata.SortIndex[camType] += 10;
					}
				}
				userDBProfiles.SaveInspectionProfile(pro);
			}

		}

		/// <summary>
		/// Strips the raw focus elements from every calibration and refreshes InstalledProfileNames
		/// from the installed database. It also adds the installed Calibration elements whose Name
		/// the user lacks, for three microscope names.
		/// </summary>
		private void UpgradeDatabase2_2_1to2_2_2(XDocument xdoc) {
			//remove the raw focus values from the calibrations
			foreach (XElement elem in xdoc.Root.Descendants("Calibration").ToList()) {
				XElement minRawFocusElem = elem.Element("MinRawFocus");
				if (minRawFocusElem != null) minRawFocusElem.Remove();


				XElement maxRawFocusElem = elem.Element("NominalRawFocus");
				if (maxRawFocusElem != null) maxRawFocusElem.Remove();
			}


			//replace the installed profile names with the installed ones
			XElement installedProfileName = xdoc.Root.Element("InstalledProfileNames");
			if (installedProfileName != null) installedProfileName.Remove();

			XDocument emptyDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));
			installedProfileName = emptyDB.Root.Element("InstalledProfileNames");
			if (installedProfileName != null) {
				string ipofVal = installedProfileName.Value;
				// Only the text value is carried over, into a new element inserted right after
				// Calibrations.
				xdoc.Root.Element("Calibrations").AddAfterSelf(new XElement("InstalledProfileNames", ipofVal));
			}

			//add the installed calibrations that the user does not have
			foreach(var key in new String []
                    { 
                        P5000i_Name,
                        "Digital FBP Model 1300",
                        "Digital FBP Model 1200"
                    })
			{
				XElement systemCalXElemSet = emptyDB.Root.XPathSelectElement("/Database/Calibrations/Microscope[@Name=\"" + key + "\"]");
				XElement userMicXElem = xdoc.Root.XPathSelectElement("/Database/Calibrations/Microscope[@Name=\"" + key + "\"]");

				// Merging happens only for microscopes present in both documents; a microscope
				// missing on either side is skipped.
				if (systemCalXElemSet != null && userMicXElem != null) {
					
					var set = new HashSet<String>(  userMicXElem.Elements("Calibration")
													.Select(e => MiscUtils.GetAttributeValue(e, "Name"))
													.Where(s => s != null));

					foreach (XElement systemCalXElem in systemCalXElemSet.Elements("Calibration"))
					{
						String systemCalName = MiscUtils.GetAttributeValue(systemCalXElem, "Name");

						if (!set.Contains(systemCalName))
						{
							userMicXElem.Add(systemCalXElem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the DefaultMPPs, InspectionEngine and MicroscopeNames children with the
		/// installed ones, and copies the whole installed Profiles folder over the user's. The
		/// version set here is overwritten again by UpgradeDatabase at the end.
		/// </summary>
		private void UpgradeDabase2_1to2_2(XDocument xdoc) {

			XDocument emptyDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));
			xdoc.Root.Attribute("version").Value = CurrentDBVersion.ToString();


			//replace DefaultMPPs
			xdoc.Root.Element("DefaultMPPs").RemoveNodes();
			foreach (XElement newElem in emptyDB.Root.Element("DefaultMPPs").Elements()) {
				xdoc.Root.Element("DefaultMPPs").Add(newElem);
			}

			//replace InspectionEngine
			xdoc.Root.Element("InspectionEngine").RemoveNodes();
			foreach (XElement newElem in emptyDB.Root.Element("InspectionEngine").Elements())
			{
				xdoc.Root.Element("InspectionEngine").Add(newElem);
			}
			//replace MicroscopeNames
			xdoc.Root.Element("MicroscopeNames").RemoveNodes();
			foreach (XElement newElem in emptyDB.Root.Element("MicroscopeNames").Elements())
			{
				xdoc.Root.Element("MicroscopeNames").Add(newElem);
			}
			//copy all the installed profiles
			string newProfileSource = MiscUtils.PathCombine(new string[] { m_installDirectory,"Database","Profiles"});
			string newProfileDest = MiscUtils.PathCombine(new string[] {m_appDataDirectory,"Database","Profiles"});

			MiscUtils.CopyDirectory(newProfileSource, newProfileDest,true); //copy all the profiles including p5000i.
			// File.Delete does not throw when the file is absent, so these two deletions do
			// nothing when the file does not exist.
			File.Delete(MiscUtils.PathCombine(new string[] { m_installDirectory, "Database", "Profiles", "SFP_Fiber_Stub.pro" }));
			File.Delete(MiscUtils.PathCombine(new string[] { m_appDataDirectory, "Database", "Profiles", "SFP_Fiber_Stub.pro" }));
		}

		/// <summary>
		/// Replaces the InspectionEngine and MicroscopeNames children with those of the installed
		/// database.
		/// </summary>
		private void UpgradeDabase2_2to2_2_1(XDocument xdoc) {

			XDocument emptyDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));
			xdoc.Root.Attribute("version").Value = CurrentDBVersion.ToString();

			xdoc.Root.Element("InspectionEngine").RemoveNodes();
			foreach (XElement newElem in emptyDB.Root.Element("InspectionEngine").Elements())
			{
				xdoc.Root.Element("InspectionEngine").Add(newElem);
			}
			//replace MicroscopeNames
			xdoc.Root.Element("MicroscopeNames").RemoveNodes();
			foreach (XElement newElem in emptyDB.Root.Element("MicroscopeNames").Elements())
			{
				xdoc.Root.Element("MicroscopeNames").Add(newElem);
			}


		}

		/// <summary>
		/// Adds three calibrations for the P5000i_Name microscope, each marked inactive before
		/// SaveCalibration; their values match what CreateSmartMicroscopeCals generates for the
		/// same names.
		/// </summary>
		private void UpgradeDatabase2_1to2_1_1(XDocument xdoc) {
			xdoc.Root.Attribute("version").Value = CurrentDBVersion.ToString();

			List<Calibration> newCals = new List<Calibration>();

			newCals.Add(new Calibration(P5000i_Name, "SFP Fiber Stub (LC-L)", -1, -1, 38.1, 38.1, 38.1, 38.1, 0.485, FiberType.SFP));
            newCals.Add(new Calibration(P5000i_Name, "SFP Ball Lens (LC-L)", -1, -1, 32.2, 32.2, 32.2, 32.2, 0.509, FiberType.BallLens));
            newCals.Add(new Calibration(P5000i_Name, "SFP Special/Flat Lens (LC-L)", -1, -1, 31.3, 31.3, 31.3, 31.3, 0.509, FiberType.FlatLens));

			FCProDatabase userDB = new FCProDatabase(xdoc);

			foreach (Calibration c in newCals)
			{
				c.Metadata.IsActive = false;
				userDB.SaveCalibration(c,true,true);
			}
		}

		/// <summary>
		/// Refreshes DefaultMPPs, InspectionEngine and MicroscopeNames from the installed database.
		/// It appends the installed Microscope elements for ORCA_PCM1 and ORCA_PCM2 and moves
		/// UserInfo field names to their spaced forms.
		/// </summary>
		private void UpgradeDabase2_0to2_1(XDocument xdoc) {

			XDocument cleanDB = XDocument.Load(Path.Combine(m_installDirectory, "Database", "Database2.xml"));

			xdoc.Root.Attribute("version").Value = CurrentDBVersion.ToString();
			xdoc.Root.Element("DefaultMPPs").RemoveNodes();
			foreach (XElement newElem in cleanDB.Root.Element("DefaultMPPs").Elements()) {
				xdoc.Root.Element("DefaultMPPs").Add(newElem);
			}
			//update scripts
			xdoc.Root.Element("InspectionEngine").RemoveNodes();
			foreach (XElement newElem in cleanDB.Root.Element("InspectionEngine").Elements()) {
				xdoc.Root.Element("InspectionEngine").Add(newElem);
			}
			//update names
			xdoc.Root.Element("MicroscopeNames").RemoveNodes();
			foreach (XElement newElem in cleanDB.Root.Element("MicroscopeNames").Elements()) {
				xdoc.Root.Element("MicroscopeNames").Add(newElem);
			}

			//add the ORCA calibrations
			Dictionary<string, XElement> installedMicCals = cleanDB.Root.Element("Calibrations").Elements().ToDictionary(e => e.Attribute("Name").Value);
			XElement calibsElem = xdoc.Root.Element("Calibrations");
			XElement orcaCals;
			if (installedMicCals.TryGetValue(ORCA_PCM1, out orcaCals))
				calibsElem.Add(orcaCals);
			if (installedMicCals.TryGetValue(ORCA_PCM2, out orcaCals))
				calibsElem.Add(orcaCals);

			//define user info
			Dictionary<string, XElement> allExistingUIFields = new Dictionary<string, XElement>();
			// ToArray lets duplicates be removed during the loop. When two fields share a Name,
			// the earlier element is removed and the later one kept, so each name maps to exactly
			// one remaining element.
			foreach (XElement e in xdoc.Root.Element("UserInfo").Elements().ToArray())
			{
				string fieldName = e.Attribute("Name").Value;
				if (allExistingUIFields.ContainsKey(fieldName))
				{
					allExistingUIFields[fieldName].Remove();
				}
				allExistingUIFields[fieldName] = e;
			}

			string[,] transfer = 
			{
				{ "JobID", "Job ID" }, { "CableID", "Cable ID" }, { "ConnectorID", "Connector ID" }, { "FiberID", "Fiber ID" },
				{"JobComments", "Job Comments"}
			};

			// Each old name in column 0 is renamed to its new form in column 1. An element already
			// using the new name is removed first, so after renaming only one field carries it.
			for (int i = 0; i < transfer.GetLength(0); i++)
			{
				XElement oldUIField;
				XElement existingElem=null;
				allExistingUIFields.TryGetValue(transfer[i, 0], out oldUIField);
				allExistingUIFields.TryGetValue(transfer[i, 1], out existingElem);

				if (oldUIField != null)
				{
					if (existingElem != null)
					{
						existingElem.Remove();
					}
					oldUIField.Attribute("Name").Value = transfer[i, 1];
				}

				// Row 3 maps the fiber ID field, which is switched on. Rows 0 to 3 are marked
				// valid for file names, while row 4, the job comments field, is not.
				if (oldUIField != null && i == 3)
				{
					oldUIField.Attribute("IsActive").Value = "True";
				}

				if (oldUIField != null && i != 4)
				{
					oldUIField.Attribute("IsValidFileNameField").Value = "True";
				}

			}
			// Every field whose IsCustom attribute equals true, ignoring case, is also marked
			// valid for file names; a field lacking the IsCustom or IsValidFileNameField attribute
			// makes this throw.
			foreach (XElement e in xdoc.Root.Element("UserInfo").Elements())
			{
				if (String.Compare(e.Attribute("IsCustom").Value, "true", true) == 0)
				{
					e.Attribute("IsValidFileNameField").Value = "True";
				}
			}
		}

		/// <summary>
		/// Moves calibrations from per-file folders into the XML. Old records are read and merged
		/// first. The old Profiles, ProfileInfos and Calibrations content is then dropped, and the
		/// merged calibrations are saved through a new FCProDatabase before the document is written
		/// to disk.
		/// </summary>
		private void UpgradeDatabase1_5_5to2_0(XDocument xdoc, string dbDir) {
			IEnumerable<Calibration> cals = UpgradeDBCalibrations(dbDir, xdoc);

			xdoc.Root.Attribute("version").Value = CurrentDBVersion.ToString();
			if (xdoc.Root.Element("Profiles") != null) xdoc.Root.Element("Profiles").Remove();

			if (xdoc.Root.Element("ProfileInfos") != null) {
				xdoc.Root.Element("ProfileInfos").Remove();
			}
			xdoc.Root.Element("Calibrations").RemoveNodes();

			FCProDatabase db = new FCProDatabase(xdoc);
			foreach(Calibration cal in cals) {
				db.SaveCalibration(cal, true, true);
			}

			// InspectionEngine entries for one microscope name are removed; ToList is needed
			// because entries are removed while the query runs.
			foreach(XElement ie in xdoc.Root.Element("InspectionEngine").Elements().Where(e => e.Attribute("MicroscopeName").Value == "Digital FV Model 1304").ToList()) {
				ie.Remove();
			}
			// Requires an XML declaration, since Declaration is null without one; the encoding is
			// set to utf-16 before SaveToDisk writes the document.
			xdoc.Declaration.Encoding = "utf-16";
			db.SaveToDisk();
		}

		/// <summary>
		/// Reads one calibration per file under dbDir/Calibrations/&lt;microscope name&gt;, using
		/// the names from the installed EmptyDatabase.xml and skipping folders that do not exist.
		/// It then overlays IsActive and SortIndex from the old Calibration elements and deletes
		/// the Calibrations folder.
		/// </summary>
		private IEnumerable<Calibration> UpgradeDBCalibrations(string dbDir, XDocument xdoc)
		{
			string calsDir = Path.Combine(dbDir, "Calibrations");

			List<Calibration> Calibs = new List<Calibration>();

			foreach (string micDir in
				FCProDatabase.ParseMicNameEntries(XDocument.Load(Path.Combine(m_installDirectory, "EmptyDatabase.xml"))).
				Select(n => Path.Combine(calsDir, n.FCProFullName)).Where(s => Directory.Exists(s)).ToList())
			{
				foreach (string calFile in Directory.GetFiles(micDir))
				{
					XDocument calDoc = XDocument.Load(calFile);
					Calibration c = new Calibration();
					c.Name = calDoc.Root.Element("Name").Value;
					c.Metadata.MicroscopeName = Path.GetFileName(micDir);
					c.Metadata.FiberType = FiberTypeUtils.FromString(calDoc.Root.Element("FiberType").Value);
					// Numbers are parsed with the invariant culture, so "0.5" reads as one half
					// whatever the system locale is.
					c.HighMagExposureLive = double.Parse(calDoc.Root.Element("HighMagExposureLive").Value, CultureInfo.InvariantCulture);
					c.HighMagExposureStill = double.Parse(calDoc.Root.Element("HighMagExposureStill").Value, CultureInfo.InvariantCulture);
					c.LowMagExposureLive = double.Parse(calDoc.Root.Element("LowMagExposureLive").Value, CultureInfo.InvariantCulture);
					c.LowMagExposureStill = double.Parse(calDoc.Root.Element("LowMagExposureStill").Value, CultureInfo.InvariantCulture);
					c.MicronsPerPixel = double.Parse(calDoc.Root.Element("MicronsPerPixel").Value, CultureInfo.InvariantCulture);
					c.Metadata.IsNewCalibration = true;
					Calibs.Add(c);
				}
			}
			ILookup<string, Calibration> allCals = Calibs.ToLookup(c => c.Metadata.MicroscopeName);
			List<string> micNames = Calibs.Select(c => c.Metadata.MicroscopeName).Distinct().ToList();
			// Deferred query: for each microscope in the loop below, it re-reads the XML and
			// creates new CalibrationInfo objects.
			IEnumerable<CalibrationInfo> calsNewData = (from e in xdoc.Root.Element("Calibrations").Elements() where e.Name == "Calibration" select NewCalibrationInfo(e));

			foreach (string micName in micNames)
			{
				// ToDictionary throws if the old XML holds two records with the same name for one
				// microscope.
				Dictionary<string, CalibrationInfo> newDataForCals = calsNewData.Where(c => c.MicroscopeName == micName).ToDictionary(c => c.Name);
				foreach (Calibration c in allCals[micName])
				{
					if (newDataForCals.ContainsKey(c.Name))
					{
						// The old activation state is kept for every microscope except
						// P5000i_Name, whose calibrations start inactive; SortIndex is carried
						// over in both cases. Calibrations with no old record keep their defaults.
						if (micName != P5000i_Name)
							c.Metadata.IsActive = newDataForCals[c.Name].IsActive;
						else
							c.Metadata.IsActive = false;
						c.Metadata.SortIndex = newDataForCals[c.Name].SortIndex;
					}
				}
			}

			// The old folder is emptied and removed only after everything has been read into
			// memory.
			ClearDirectory(calsDir);
			Directory.Delete(calsDir);

			return Calibs;
		}

		//old code, only cared about activation/sort info.
		private CalibrationInfo NewCalibrationInfo(XElement e) {
			// Only these attributes are read. bool.Parse accepts True or true, and a missing
			// attribute throws NullReferenceException.
			return new CalibrationInfo()
			{
				MicroscopeName = e.Attribute("Microscope").Value,
				Name = e.Attribute("Name").Value,
				IsActive = bool.Parse(e.Attribute("IsActive").Value),
				SortIndex = int.Parse(e.Attribute("SortIndex").Value),
				FiberType = FiberTypeUtils.FromString(e.Attribute("FiberType").Value),
				Source = e,
			};
		}

		/// <summary>
		/// Letters and digits, including non-Latin ones that char.IsLetterOrDigit accepts, pass
		/// through, as do space ( ) , - and the period. Every other char becomes % followed by its
		/// code in four upper-case hex digits. Example: "A&amp;B/C" becomes "A%0026B%002FC".
		/// </summary>
		public static string ToSafeFileName(string name)
		{
			StringBuilder builder = new StringBuilder();

			for (int i = 0; i < name.Length; i++)
			{
				if (char.IsLetterOrDigit(name[i])) builder.Append(name[i]);
				else
				{
					//this is allowed
					switch (name[i])
					{
						case ' ':
						case '(':
						case ')':
						case ',':
						case '-':
						case '.':
							builder.Append(name[i]); continue;
						default: break;
					}

					//everything else is escaped as a 4 digit hex char code
					builder.AppendFormat("%{0:X4}", (short)name[i]);
				}
			}

			return builder.ToString();
		}

		static private bool IsEnglishAlphaNumeric(char c) {
			if (('0' <= c && c <= '9') || ('A' <= c && c <= 'Z') || ('a' <= c && c <= 'z')) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reverses the escaping: % plus four hex digits becomes that character, and every
		/// underscore becomes a space. Example: "A%0026B" becomes "A&amp;B" and "a_b" becomes "a
		/// b"; all other characters are copied as they are.
		/// </summary>
		internal static string FromSafeFileName(string name)
		{
			StringBuilder builder = new StringBuilder(name.Length);

			for (int i = 0; i < name.Length; i++)
			{
				if (name[i] != '%' && name[i]!='_') {
					builder.Append(name[i]);
					continue;
				}
				else {
					if (name[i] == '_')
					{
						builder.Append(' ');
						continue;
					}
					else {
						try
						{
							// Skips the four hex digits after %, so the loop's own increment then
							// moves past them. Convert.ToInt32 throws FormatException for text
							// that is not hex.
							builder.Append((Char.ConvertFromUtf32(Convert.ToInt32(name.Substring(i + 1, 4), 16))));
							i += 4;
						}
						catch (IndexOutOfRangeException)
						{
							throw new FormatException("The given is not in the correct format.");
						}
					}
				}
			}
			return builder.ToString();

		}

		/// <summary>
		/// Default marshaller installed by the constructor. It reports that no invoke is needed,
		/// its Invoke methods return null without calling the delegate, and its asynchronous and
		/// delayed methods do nothing.
		/// </summary>
		private class ThreadMarshallerNullObject : EVTARA.FIT.DotNetCommons.Threading.IThreadMarshaller
		{
			public bool IsInvokeRequired() { return false; }

			public object Invoke(Delegate del, TimeSpan timeOut, params object[] args)
			{
				return null;
			}
			public object Invoke(Delegate del, params object[] args) { return null; }
			public void InvokeAsync(Delegate del, params object[] args) { }

			public void DelayInvoke(Action del, TimeSpan delay)
			{
			}

			public void DispatcherBeginInvoke(Delegate del, params object[] args)
			{
			}
		}

		/// <summary>
		/// The install directory comes from the constructor and may be null. The data directory is
		/// set by the first Initialize call and anchors every user database, profile and connector
		/// path.
		/// </summary>
		private string m_appDataDirectory, m_installDirectory;
        /// <summary>
        /// The loaded user XML, null until LoadDatabase assigns it; the upgrade path replaces it
        /// with the upgraded document.
        /// </summary>
        private XDocument database;
        /// <summary>
        /// Wrapper over database, assigned through the FCPDatabase property in LoadDatabase.
        /// </summary>
        private FCProDatabase m_fcpDatabase;

        /// <summary>
        /// Set after the first successful load; it guards Initialize.
        /// </summary>
        private bool isInitialized;
        private bool shuttingDown;

        /// <summary>
        /// Microscope names matched against Name and FCProFullName values in the database XML;
        /// changing one breaks those matches in the build and upgrade code.
        /// </summary>
        private const string P5000i_Name = "Digital FBP Model 2000";
        private const string ORCA_PCM1 = "OLP-82P (PCM)";
        private const string ORCA_PCM2 = "HD4iP (PCM)";

        /// <summary>
        /// Version stamped into every built or upgraded database. LoadDatabase upgrades anything
        /// below it, so it must equal the threshold of the newest step in UpgradeDatabase.
        /// </summary>
        internal static readonly Version CurrentDBVersion = new Version("2.6.1");


        /// <summary>
        /// Reads the field directly, bypassing the lazy FCPDatabase getter, so it returns null
        /// until LoadDatabase has run.
        /// </summary>
        public static FCProDatabase DB { get { return App.m_fcpDatabase; } }
    }
}
