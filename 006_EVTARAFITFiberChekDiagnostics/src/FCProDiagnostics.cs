using System;
using System.Linq;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	public class FCProDiagnostics : System.IDisposable, System.ComponentModel.INotifyPropertyChanged
	{
		private log4net.ILog Logger;
		private MyLogggerImpl _myLogger;
		private FCProAppInfo _appInfo;
		private string _tempDir;
		private bool _cancel;
		private string _curStatusMsg;
		private System.Threading.Thread _bgThread;
		private System.Threading.EventWaitHandle _execWaitHandle;


		[System.Runtime.InteropServices.DllImport("Zip.dll", EntryPoint = "AddFolderA", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		private static extern int AddFolder(int archive, string destfolder, string srcFolder);

		// The native Zip.dll is not shipped (AddFolder above is never called): the three calls used keep its
		// signatures and do the work with DotNetZip (Ionic.Zip). The int handle names an archive opened by CreateZip,
		// which CloseZip writes to its file.
		private static readonly System.Collections.Generic.Dictionary<int, Ionic.Zip.ZipFile> _zipArchives = new System.Collections.Generic.Dictionary<int, Ionic.Zip.ZipFile>();
		private static int _lastZipHandle;

		private static int CreateZip(string fileName)
		{
			lock (_zipArchives)
			{
				_zipArchives[++_lastZipHandle] = new Ionic.Zip.ZipFile { Name = fileName };
				return _lastZipHandle;
			}
		}

		private static int CloseZip(int archive)
		{
			Ionic.Zip.ZipFile zip;
			lock (_zipArchives)
			{
				zip = _zipArchives[archive];
				_zipArchives.Remove(archive);
			}
			using (zip)
			{
				zip.Save();
			}
			return 0;
		}

		private static int ZipAdd(int archive, string destinationName, string fileName)
		{
			lock (_zipArchives)
			{
				_zipArchives[archive].AddFile(fileName, "").FileName = destinationName;
			}
			return 0;
		}

		public static FCProDiagnostics Create(string installDirectory, bool isDebugBuild = false)
		{
			return Create(installDirectory, null, isDebugBuild);
		}

		public static FCProDiagnostics Create(string installDirectory, string editionCode, bool isDebugBuild = false)
		{
			var appInfo = FCProAppInfo.Get(installDirectory, editionCode, isDebugBuild);

			return new FCProDiagnostics(appInfo);
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public event System.EventHandler<DiagCompletedEventArgs> Completed;

		private FCProDiagnostics(FCProAppInfo appInfo)
		{
			this._appInfo = appInfo;
			// Each instance gets its own folder under "%TEMP%\FCProDiag", named with 8 hex digits
			// taken from a new Guid's hash code. This keeps concurrent runs apart, and it is also
			// the folder Dispose deletes.
			_tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FCProDiag", System.Guid.NewGuid().GetHashCode().ToString("X8", System.Globalization.CultureInfo.InvariantCulture));
			System.IO.Directory.CreateDirectory(_tempDir);
			_curStatusMsg = "Not started";
			// Starts signalled so that a Cancel arriving before any external process has run does
			// not wait.
			_execWaitHandle = new System.Threading.ManualResetEvent(true);
			// Get the Hierarchy, so then we can modifY logging properties.
			var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
			// Create the file appender.
			var fileAppender = new log4net.Appender.FileAppender();
			fileAppender.AppendToFile = true;
			// MinimalLock opens the log file only for each write, so the temp dir holding it can
			// still be deleted or zipped while logging goes on.
			fileAppender.LockingModel = new log4net.Appender.FileAppender.MinimalLock();
			fileAppender.File = System.IO.Path.Combine(_tempDir, "DiagnosticsLog.txt");
			log4net.Layout.PatternLayout pattern = new log4net.Layout.PatternLayout();
			pattern.ConversionPattern = "%date{HH:mm:ss.fff} %-5level - %message%newline";
			pattern.ActivateOptions();
			fileAppender.Layout = pattern;
			fileAppender.ActivateOptions();
			// Add it to the hierarchy.
			hierarchy.Root.AddAppender(fileAppender);
			// If there isn't already a console appender, add one.
			var consoleAppender = hierarchy.Root.Appenders.OfType<log4net.Appender.ConsoleAppender>().FirstOrDefault(a => a.Name == "ConsoleAppender");
			// A console appender is only added when none named "ConsoleAppender" exists on the
			// root, so constructing several instances does not add more than one.
			if (consoleAppender == null)
			{
				consoleAppender = new log4net.Appender.ConsoleAppender();
				consoleAppender.Layout = pattern;
				consoleAppender.ActivateOptions();
				hierarchy.Root.AddAppender(consoleAppender);
			}
			// If the hierarchy hasn't been configured, then configure it by reasonable defaults.
			if (!hierarchy.Configured)
			{
				hierarchy.Root.Level = log4net.Core.Level.All;
				hierarchy.Configured = true;
			}
			// Get a logger instance.
			var myLogger = new MyLogggerImpl(System.IO.Path.GetFileName(_tempDir));
			myLogger.Hierarchy = hierarchy;
			// And configure it.
			myLogger.Level = log4net.Core.Level.All;
			// The file appender is added to both the root and this logger, so other loggers in the
			// process also write into this run's DiagnosticsLog.txt.
			myLogger.AddAppender(fileAppender);
			myLogger.AddAppender(consoleAppender);
			// Add the Trace appender to our logger if possible.
			log4net.Appender.TraceAppender traceAppender = hierarchy.Root.Appenders.OfType<log4net.Appender.TraceAppender>().FirstOrDefault();
			if (traceAppender != null)
			{
				myLogger.AddAppender(traceAppender);
			}
			// Add the rolling file appender to our logger if possible.
			var rollingFileAppender = hierarchy.Root.Appenders.OfType<log4net.Appender.RollingFileAppender>().FirstOrDefault(a => a.Name == "RollingFileAppender");
			if (rollingFileAppender != null)
			{
				myLogger.AddAppender(rollingFileAppender);
			}
			// Store it globally as our Logger.
			Logger = new log4net.Core.LogImpl(myLogger);
			_myLogger = myLogger;
		}

		// Info about the FCPro install being diagnosed.
		public FCProAppInfo AppInfo
		{
			get
			{
				return _appInfo;
			}
		}

		// This method should be called to get the directory where all temporary files are being collected before being zipped.
		// You the caller of this API(the UI part of Diagnostics) should call this so that it can pass the value to any exporter you use.
		public string TempDir
		{
			get
			{
				return _tempDir;
			}
		}

		public string CurrentStatusMsg
		{
			get
			{
				return _curStatusMsg;
			}
			private set
			{
				if (_curStatusMsg != value)
				{
					_curStatusMsg = value;
					NotifyPropertyChanged("CurrentStatusMsg");
				}
			}
		}


		public long LogsSizeLimit {
			get;
			set;
		}

		/// <summary>
		/// Returns as soon as the thread starts. The result is reported through Completed, and
		/// CurrentStatusMsg changes are raised on the background thread, so UI handlers must
		/// marshal.
		/// </summary>
		public void RunFullDiagnostics(string outputZipFile)
		{
			_bgThread = new System.Threading.Thread(RunFullDiagBackground);
			_bgThread.Start(outputZipFile);
		}

		private void RunFullDiagBackground(object outputZipFile)
		{
			string errMsg = null;
			try
			{
				// Files must be copied in before RemoveFirmwarePackages runs, because it only
				// scans the temp dir. The step order here is what makes those packages get
				// stripped.
				CopyEVTARAAppDataDir();
				CopyZalronexAppDataDir();
				RemoveFirmwarePackages();
				GetInstallDirListing();
				CopyStartupLogs();
				CopyInstallerLogs();
				CopyEnvXml();
				// Cancel checks happen only before the slow external tools. The other steps run to
				// completion unless the thread is aborted.
				if (_cancel)
				{ // Don't bother running other slow operations if we are cancelled.  They will just delay up from closing.
					return;
				}
				RunDXDiag();
				if (_cancel)
				{ // Don't bother running other slow operations if we are cancelled.  They will just delay up from closing.
					return;
				}
				RunWinMSD();
				GetComputerInfo();
				GetAppInfo();
				CopyFCProRegKey();
				GetDotNetVersions();
				GetCOMDllRegistrations();
				GetRunningProcesses();
				PruneLogsToSizeLimit();
				ZipOutput((string)outputZipFile);
				// After zipping, the temp dir is deleted here on success. Completed is raised
				// after this, so TempDir no longer exists when listeners run.
				Dispose();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Expected when we forcibly close a thread from the UI thread. This shouldn't cause us to report an error though, just to stop the thread.
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Unexpected error running full diagnostics.{0}{1}", System.Environment.NewLine, ex.ToString());
				errMsg = "An unexpected error occurred.";
			}
			// When no handler is attached, CurrentStatusMsg is not updated with the final state
			// either.
			if (Completed != null)
			{
				bool success = (errMsg == null && !_cancel);
				if (success)
				{
					CurrentStatusMsg = "Done";
				}
				else
				{
					if (_cancel)
					{
						CurrentStatusMsg = "Cancelled";
					}
					else
					{
						CurrentStatusMsg = "Error";
					}
				}
				Completed(this, new DiagCompletedEventArgs(success, _cancel, errMsg));
			}
		}

		/// <summary>
		/// The returned handle is set only after Completed has been raised. It is still set after
		/// an error or an abort inside the steps.
		/// </summary>
		public System.Threading.ManualResetEvent RunQuickDiag(string outputZipFile, System.DateTime logsCutoffDate)
		{
			var completionHandle = new System.Threading.ManualResetEvent(false);
			_bgThread = new System.Threading.Thread(RunQuickDiagBackground);
			_bgThread.Start(new object[] {
				outputZipFile,
				completionHandle,
				logsCutoffDate
			});
			return completionHandle;
		}

		private void RunQuickDiagBackground(object args)
		{
			// The argument array order (zip path, handle, cutoff date) must match what
			// RunQuickDiag builds.
			string outputZipFile = (string)((object[])args)[0];
			var completionHandle = (System.Threading.ManualResetEvent)((object[])args)[1];
			var logsCutoffDate = (System.DateTime)((object[])args)[2];

			string errMsg = null;
			try
			{
				// The quick run copies only the app's own data dir, with date filtering. It skips
				// DXDiag and WinMSD.
				CopyAppDataDir(logsCutoffDate);
				RemoveFirmwarePackages();
				GetInstallDirListing();
				CopyStartupLogs();
				CopyInstallerLogs();
				CopyEnvXml();
				GetComputerInfo();
				GetAppInfo();
				CopyFCProRegKey();
				GetDotNetVersions();
				GetCOMDllRegistrations();
				GetRunningProcesses();
				PruneLogsToSizeLimit();
				ZipOutput(outputZipFile);
				Dispose();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Expected when we forcibly close a thread from the UI thread. This shouldn't cause us to report an error though, just to stop the thread.
				System.Threading.Thread.ResetAbort();
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Unexpected error running quick diagnostics.{0}{1}", System.Environment.NewLine, ex.ToString());
				errMsg = "An unexpected error occurred.";
			}
			if (Completed != null)
			{
				bool success = (errMsg == null && !_cancel);
				if (success)
				{
					CurrentStatusMsg = "Done";
				}
				else
				{
					if (_cancel)
					{
						CurrentStatusMsg = "Cancelled";
					}
					else
					{
						CurrentStatusMsg = "Error";
					}
				}
				Completed(this, new DiagCompletedEventArgs(success, _cancel, errMsg));
			}
			if (completionHandle != null)
			{
				completionHandle.Set();
			}
		}

		public void Cancel()
		{
			// The background steps check this flag between slow operations and inside Exec's wait
			// loop, so it must be set before waiting on _execWaitHandle.
			_cancel = true;
			// While we have the background thread be notified of the cancel, wait a bit, because we KNOW Dispose is about to happen when it is just waiting.
			// If we don't wait, and the background thread is currently executing an exe when we call Dispose, the exe will remain open and it will have a lock on the temp dir, making
			// the delete fail because its open.
			_execWaitHandle.WaitOne(1500);
			if (_bgThread != null)
			{
				// The background catches ThreadAbortException and still raises Completed, with
				// _cancel already true, so listeners see the run as cancelled and not as an error.
				_bgThread.Abort();
			}
			Logger.Debug("Cancelled by user");
			// This gives the aborted thread and any process it killed time to let go of files
			// before the temp dir is deleted.
			System.Threading.Thread.Sleep(500);
			// Dispose may run twice, once here and once at the end of a background run. A second
			// delete of a missing dir only goes to the catch in Dispose.
			Dispose();
			CurrentStatusMsg = "Cancelled";
		}

		public void GetComputerInfo()
		{
			CurrentStatusMsg = "Retrieving computer info...";
			Logger.Debug("Getting computer info...");
			// OpenWrite does not truncate, but each run has a new temp dir, so the file always
			// starts empty here.
			using (var str = System.IO.File.OpenWrite(System.IO.Path.Combine(_tempDir, "ComputerInfo.txt")))
			{
				using (var writer = new System.IO.StreamWriter(str))
				{
					writer.WriteLine("OS:          " + ComputerInfo.OS);
					writer.WriteLine("Mfg:         " + ComputerInfo.Mfg);
					writer.WriteLine("Model:       " + ComputerInfo.Model);
					writer.WriteLine("Processor:   " + ComputerInfo.Processor);
					// The invariant culture makes the decimal point fixed. For example, 7.8735 GB
					// is written as "7.87 GB" on any locale.
					writer.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Total RAM:   {0:f2} GB", ComputerInfo.TotalRAMGB));
					writer.WriteLine("Culture:     " + System.Threading.Thread.CurrentThread.CurrentCulture.Name);
					writer.WriteLine("UICulture:   " + System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
					writer.WriteLine("MachineID:   " + FCProAppInfo.MachineID.ToString("D").ToUpperInvariant());
					if (FCProAppInfo.IsInternalMachine)
					{
						writer.WriteLine("UserName:    " + System.Environment.UserName);
					}
				}
			}
			Logger.Debug("Finished getting computer info");
		}

		public void GetAppInfo()
		{
			CurrentStatusMsg = "Retrieving application info...";
			Logger.Debug("Getting app infos...");
			try
			{
				// Chaining off the data we gathered at construction (Based on CWD) is just way more reliable, so do that but also write the info to the diag zip.
				WriteAppInfo(AppInfo, "CurrentAppInfo.txt");
				// Also grab the data on all other FCPro installs on this machine and output it.
				var pf86Dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
				if (!System.Environment.Is64BitOperatingSystem)
				{
					pf86Dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
				}
				if (System.IO.Directory.Exists(System.IO.Path.Combine(pf86Dir, "EVTARA")))
				{
					foreach (var dir in System.IO.Directory.GetDirectories(System.IO.Path.Combine(pf86Dir, "EVTARA")))
					{
						// Skip the one we already got via path chaining.
						if (string.Equals(dir, AppInfo.InstallDirectory, System.StringComparison.InvariantCultureIgnoreCase))
						{
							continue;
						}
						FCProAppInfo appInfo = FCProAppInfo.Get(dir, null, false);
						if (appInfo.AppVersion > new System.Version())
						{ // 0.0.0.0 version means it isn't a real install dir (No version file, and is probably just some random folder in the Program Files directory).
							System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_tempDir, "EVTARA"));
							// Installs under EVTARA go into a subfolder, while Zalronex installs
							// are written at the temp root. This keeps same-named folders from the
							// two vendors from overwriting each other.
							WriteAppInfo(appInfo, @"EVTARA\" + new System.IO.DirectoryInfo(dir).Name + " AppInfo.txt");
						}
					}
				}
				if (System.IO.Directory.Exists(System.IO.Path.Combine(pf86Dir, "Zalronex")))
				{
					foreach (var dir in System.IO.Directory.GetDirectories(System.IO.Path.Combine(pf86Dir, "Zalronex")))
					{
						// Skip the one we already got via path chaining.
						if (string.Equals(dir, AppInfo.InstallDirectory, System.StringComparison.InvariantCultureIgnoreCase))
						{
							continue;
						}
						FCProAppInfo appInfo = FCProAppInfo.Get(dir, null, false);
						if (appInfo.AppVersion > new System.Version())
						{ // 0.0.0.0 version means it isn't a real install dir (No version file, and is probably just some random folder in the Program Files directory).
							WriteAppInfo(appInfo, new System.IO.DirectoryInfo(dir).Name + " AppInfo.txt");
						}
					}
				}
				Logger.Debug("Finished getting app infos");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting app infos.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		private void WriteAppInfo(FCProAppInfo appInfo, string fileName)
		{
			using (var str = System.IO.File.OpenWrite(System.IO.Path.Combine(_tempDir, fileName)))
			{
				using (var writer = new System.IO.StreamWriter(str))
				{
					writer.WriteLine("AppVersion:       " + appInfo.AppVersion);
					writer.WriteLine("EditionCode:      " + appInfo.EditionCode);
					writer.WriteLine("InstallDirectory: " + appInfo.InstallDirectory);
					writer.WriteLine("AppDataDirectory: " + appInfo.AppDataDirectory);
					if (appInfo.InstalledFeaturePacks.Count > 0)
					{
						writer.WriteLine("InstalledFeaturePacks: " + string.Join(", ", appInfo.InstalledFeaturePacks));
					}
					else
					{
						writer.WriteLine("InstalledFeaturePacks: (none)");
					}
				}
			}
		}

		public void CopyFCProRegKey()
		{
			try
			{
				// If the key is missing, key is null and RegKeyToXml throws. The catch below logs
				// it and no XML is written.
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\EVTARA\\FiberChekPRO"))
				{
					// The root element is a fixed "EVTARA" wrapper, and the opened key is nested
					// under it as a child.
					var xml = new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("Key", new System.Xml.Linq.XAttribute("Name", "EVTARA")));
					RegKeyToXml(xml.Root, key);
					var xmlSettings = new System.Xml.XmlWriterSettings();
					xmlSettings.Indent = true;
					xmlSettings.CloseOutput = true;
					xmlSettings.IndentChars = "    ";
					xmlSettings.Encoding = System.Text.Encoding.Unicode;
					var xmlWriter = System.Xml.XmlWriter.Create(System.IO.Path.Combine(_tempDir, "FCProRegKey.xml"), xmlSettings);
					xml.Save(xmlWriter);
					xmlWriter.Close();
				}
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting FCPro registry key contents.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		private static void RegKeyToXml(System.Xml.Linq.XElement parent, Microsoft.Win32.RegistryKey regKey)
		{
			System.Xml.Linq.XElement key = new System.Xml.Linq.XElement("Key");
			// GetFileName takes the last segment of the full registry path, so only the key's own
			// name is stored.
			key.Add(new System.Xml.Linq.XAttribute("Name", System.IO.Path.GetFileName(regKey.Name)));
			// A null name reads the key's default value, which is stored as an attribute only when
			// it is set.
			object keyVal = regKey.GetValue(null);
			if (keyVal != null)
			{
				key.Add(new System.Xml.Linq.XAttribute("Value", keyVal));
			}
			parent.Add(key);
			var valsNode = new System.Xml.Linq.XElement("Values");
			key.Add(valsNode);
			foreach (string valName in regKey.GetValueNames())
			{
				System.Xml.Linq.XElement val = new System.Xml.Linq.XElement("Value", new System.Xml.Linq.XAttribute("Name", valName));
				object value = regKey.GetValue(valName);
				val.Value = value != null ? value.ToString() : "";
				valsNode.Add(val);
			}
			foreach (string subKeyName in regKey.GetSubKeyNames())
			{
				// Subkeys are opened read-only and never closed, and the recursion goes to full
				// depth.
				Microsoft.Win32.RegistryKey subKey = regKey.OpenSubKey(subKeyName);
				RegKeyToXml(key, subKey);
			}
		}

		public void RunDXDiag()
		{
			CurrentStatusMsg = "Running DirectX diagnostics...";
			Logger.Debug("Running DXDiag...");
			// Blocks until DXDiag exits or the run is cancelled. A failure to start the process is
			// only logged by Exec.
			Exec("DXDiag.exe", string.Format("/x \"{0}\\DXDiagOut.xml\"", _tempDir));
			Logger.Debug("Finished DXDiag");
		}

		public void RunWinMSD()
		{
			CurrentStatusMsg = "Retrieving system info...";
			Logger.Debug("Running WinMSD...");

			// WinMSD.exe takes forever and sometimes will not run in background tasks, so look for it in temp dir if it already ran in a previous task and if found copy that.
			var winMSDPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FCProDiag", "WinMSDOut.nfo");
			// The report goes into the shared "FCProDiag" folder, not the per-run temp dir. It
			// therefore survives Dispose and is reused by later runs, and a stale report is never
			// refreshed.
			try
			{
				if (!System.IO.File.Exists(winMSDPath))
				{
					using (Microsoft.Win32.RegistryKey conversionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Shared Tools\\MSInfo"))
					{
						// If the MSInfo key or its Path value is missing, this throws. The catch
						// below logs it and the full run goes on.
						string exeloc = conversionKey.GetValue("Path").ToString();
						Exec(exeloc, string.Format("/nfo \"{0}\"", winMSDPath));
					}
				}
				else
				{
					Logger.Debug("WinMSDOut.nfo already cached. Skipping exe run.");
				}
				// If the exe failed or was killed, the file may not exist and this copy throws. That
				// exception is logged and the full run goes on.
				System.IO.File.Copy(winMSDPath, _tempDir + @"\WinMSDOut.nfo");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting system info.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
			Logger.Debug("Finished WinMSD");
		}

		public void GetInstallDirListing()
		{
			CurrentStatusMsg = "Retrieving the install directory listing...";
			Logger.Debug("Getting the install directory listing...");
			try
			{
				FileUtils.SaveFileInfos(FileUtils.GetFileInfos(_appInfo.InstallDirectory, false, true), System.IO.Path.Combine(_tempDir, "InstallDirListing.xml"), false);
				string userConfigIni = System.IO.Path.Combine(_appInfo.InstallDirectory, "UserConfig.ini");
				if (System.IO.File.Exists(userConfigIni))
				{
					System.IO.File.Copy(userConfigIni, System.IO.Path.Combine(_tempDir, "UserConfig.ini"));
				}
				Logger.Debug("Finished getting the install directory listing...");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting install directory listing.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void CopyEVTARAAppDataDir()
		{
			CurrentStatusMsg = "Retrieving application data...";
			Logger.Debug("Copying EVTARA app data directory...");
			try
			{
				string appData = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "EVTARA");
				if (System.IO.Directory.Exists(appData))
				{
					System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_tempDir, "EVTARA"));
					Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(appData, System.IO.Path.Combine(_tempDir, "EVTARA"));
				}
				Logger.Debug("Finished copying EVTARA app data directory");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying EVTARA app data directory.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void CopyZalronexAppDataDir()
		{
			CurrentStatusMsg = "Retrieving application data...";
			Logger.Debug("Copying Zalronex app data directory...");
			try
			{
				// Copies straight into the temp root, not into a "Zalronex" folder. If the folder
				// is missing, CopyDirectory throws and only a log entry is written.
				Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Zalronex"), _tempDir);
				Logger.Debug("Finished copying Zalronex app data directory");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying Zalronex app data directory.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void CopyAppDataDir(System.DateTime logsCutoffDate)
		{
			CurrentStatusMsg = "Retrieving application data...";
			Logger.Debug("Copying app data directory...");
			try
			{
				Func<System.IO.FileInfo, bool> filter = f => LogFileFilter(f, logsCutoffDate);
				var srcPath = new System.IO.DirectoryInfo(_appInfo.AppDataDirectory);
				var destPath = new System.IO.DirectoryInfo(System.IO.Path.Combine(_tempDir, srcPath.Name));
				destPath.Create();
				CopyDirectory(srcPath, destPath, filter);
				Logger.Debug("Finished copying app data directory");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying app data directory.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		// Note that this must be called after any operation that adds new files to the temp directory.
		// Note that the .fclog dailylogs are converted to less than 5% their original size (Compressed), so we reduce their size by 96% for the calculation of the cap only.
		private void PruneLogsToSizeLimit()
		{
			// Zero or a negative limit turns pruning off, so every log is kept.
			if (LogsSizeLimit <= 0)
			{
				return;            // No need to prune the logs.
			}
			try
			{
				// Get ALL files whose direct parent dir is named "Logs", and order them by most recent date.
				var logFiles = new System.IO.DirectoryInfo(_tempDir).GetFiles("*", System.IO.SearchOption.AllDirectories).Where(f => f.Directory.Name == "Logs").OrderByDescending(f => f.LastWriteTime).ToList();
				long cumulativeSizeBytes = 0;
				foreach (var logFile in logFiles)
				{
					if (logFile.Name.EndsWith(".fclog"))
					{ // Compress .fclog files by 96% to account for the high Zip compression ratio of ASCII files (Equal to the expected average compression of .fclog files when zipped).
						// Only 4% of a .fclog file's length counts toward the cap. A 10,000,000
						// byte .fclog adds 400,000 bytes, while a 10,000,000 byte text log adds
						// its full size.
						cumulativeSizeBytes += (long)(0.04 * logFile.Length);
					}
					else
					{
						cumulativeSizeBytes += logFile.Length;
					}
					// Files are walked newest first, so once the running total passes the limit,
					// that file and every older one is deleted. The newest files that fit under
					// the limit are kept. The file that first crosses the limit is itself deleted,
					// even though the total keeps growing.
					if (cumulativeSizeBytes > LogsSizeLimit)
					{
						logFile.Delete();
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error pruning logs to size limit of {0} bytes.{1}{2}", LogsSizeLimit, System.Environment.NewLine, ex.ToString());
			}
		}

		// Must be removed since we can't have zips (fwp) or exes (frp) by policy, so the diag file can't contain any for security reasons.
		// Instead we replace them with a text file containing the length and MD5 hash of the file that was there.
		private void RemoveFirmwarePackages()
		{
			try
			{
				// This only scans what is already in the temp dir, so it must run after the copy
				// steps.
				var fwps = new System.IO.DirectoryInfo(_tempDir).GetFiles("*.fwp", System.IO.SearchOption.AllDirectories).ToList();
				fwps.AddRange(new System.IO.DirectoryInfo(_tempDir).GetFiles("*.frp", System.IO.SearchOption.AllDirectories));
				foreach (var file in fwps)
				{
					// Write the MD5 info before we delete the file, because the act of deleting the file would unload it and we wouldn't be able to detect its info.
					long len = file.Length;
					// Length and hash are taken before the delete, so the .info.txt is written
					// even if the delete then fails.
					string md5 = FileUtils.GetFileMD5Hash(file.FullName, false);
					string md5Str = string.Format("Length = {0}{1}MD5 = {2}", len, System.Environment.NewLine, md5);
					System.IO.File.WriteAllText(file.FullName + ".info.txt", md5Str);
					try
					{
						file.Delete();  // Must be wrapped in a try because another process could already have a lock on the file.
					}
					catch
					{
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error removing firmware packages.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void CopyStartupLogs()
		{
			CurrentStatusMsg = "Retrieving startup logs...";
			Logger.Debug("Copying startup logs...");
			try
			{
				Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "FiberChekPRO"), System.IO.Path.Combine(_tempDir, "StartupLogs"));
				Logger.Debug("Finished copying startup logs...");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying startup logs.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void CopyInstallerLogs()
		{
			CurrentStatusMsg = "Retrieving installer logs...";
			Logger.Debug("Copying installer logs...");
			try
			{
				var logsDir = System.IO.Path.Combine(_tempDir, "InstallerLogs");
				System.IO.Directory.CreateDirectory(logsDir);
				// Copy the .log InstallShield logs from the app's install dir into a special folder in temp.
				foreach (var logFile in System.IO.Directory.GetFiles(_appInfo.InstallDirectory, "*.log"))
				{
					var fileName = System.IO.Path.GetFileName(logFile);
					System.IO.File.Copy(logFile, System.IO.Path.Combine(logsDir, fileName), true);
				}
				// Copy the .log InstallShield uninstaller logs from the users temp dir into a special folder in temp.
				var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FiberChekPRO");
				if (System.IO.Directory.Exists(tempDir))
				{
					foreach (var logFile in System.IO.Directory.GetFiles(tempDir, "*.log"))
					{
						var fileName = System.IO.Path.GetFileName(logFile);
						System.IO.File.Copy(logFile, System.IO.Path.Combine(logsDir, fileName), true);
					}
				}
				// Copy the .txt InstallShield logs from the users temp dir into a special folder in temp.
				string patt = @"^Setup Log [0-9]{4}-[0-9]{2}-[0-9]{2} #[0-9]{3}\.txt$";
				System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(patt);
				tempDir = System.IO.Path.GetTempPath();
				if (System.IO.Directory.Exists(tempDir))
				{
					foreach (var logFile in System.IO.Directory.GetFiles(tempDir, "*.txt"))
					{
						var fileName = System.IO.Path.GetFileName(logFile);
						if (r.IsMatch(fileName))
						{
							System.IO.File.Copy(logFile, System.IO.Path.Combine(logsDir, fileName), true);
						}
					}
				}
				Logger.Debug("Finished copying installer logs");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying installer logs.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void GetDotNetVersions()
		{
			CurrentStatusMsg = "Finding installed .NET Framework versions...";
			Logger.Debug("Getting .NET versions...");
			try
			{
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP"))
				{
					string[] subKeys = key.GetSubKeyNames();
					using (var writer = System.IO.File.CreateText(System.IO.Path.Combine(_tempDir, "DotNetVersions.txt")))
					{
						foreach (string subKeyName in subKeys)
						{
							// Only "v..." subkeys are listed. A single-digit version like "v4" is
							// written as "4.0".
							if (subKeyName.StartsWith("v"))
							{
								string ver = subKeyName.Substring(1);
								if (ver.Length == 1)
								{
									ver += ".0";
								}
								writer.WriteLine(ver);
								// It also has properties under it which are useful to log, becayse the folder name is not descriptive enough.
								Microsoft.Win32.RegistryKey verKey = key.OpenSubKey(subKeyName);
								foreach (string valName in verKey.GetValueNames())
								{
									writer.WriteLine(string.Format("\t{0}={1}", valName, verKey.GetValue(valName)));
								}
							}
						}
					}
				}
				Logger.Debug("Finished getting .NET versions...");
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting .NET versions.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void DoScreenShot()
		{
			try
			{
				// This is not part of either run, so screenshots are only included when the caller
				// invokes it before zipping.
				for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
				{
					using (var screenShot = GetDesktopImage(System.Windows.Forms.Screen.AllScreens[i]))
					{
						screenShot.Save(System.IO.Path.Combine(_tempDir, "Screen" + i.ToString() + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting screen shot.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void CopyEnvXml()
		{
			try
			{
				// Each file is copied in its own try, so a missing Environment.xml does not stop
				// the ini copies. If GetInstallDirListing already copied UserConfig.ini, this copy
				// throws and is logged.
				System.IO.File.Copy(System.IO.Path.Combine(AppInfo.InstallDirectory, "Environment.xml"), System.IO.Path.Combine(_tempDir, "Environment.xml"));
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying Environment.xml.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
			try
			{
				if (System.IO.File.Exists(System.IO.Path.Combine(AppInfo.InstallDirectory, "UserConfig.ini")))
				{
					System.IO.File.Copy(System.IO.Path.Combine(AppInfo.InstallDirectory, "UserConfig.ini"), System.IO.Path.Combine(_tempDir, "UserConfig.ini"));
				}
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying UserConfig.ini.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
			try
			{
				var data = System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppInfo.InstallDirectory, "BuildProperties.ini"));
				System.IO.File.WriteAllBytes(System.IO.Path.Combine(_tempDir, "BuildProperties.ini"), data);
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error copying BuildProperties.ini.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void GetCOMDllRegistrations()
		{
			System.Collections.Generic.List<string> comDllIDs = new System.Collections.Generic.List<string> {
				"{0DB09653-368D-4D12-B023-50EFE4589892}",
				"{668247BA-31CB-4BDD-A11C-C8AEBD4C97FC}",
				"{0A47FE47-5CE8-4553-BFCE-E37B4986FB6D}",
				"{BC38C191-D432-4762-B996-3D15755DA2FD}",
				"{E6C0EEF0-6192-4364-8CFE-D16B2248F151}",
				"{649BD399-2DD8-4FA9-9177-DAEDE0AE3D33}",
				"{EDBD8DC5-D33E-49F8-B9AD-60AC1FFB81CE}"
			};
			try
			{
				using (var str = System.IO.File.OpenWrite(System.IO.Path.Combine(_tempDir, "COMDllRegistrations.txt")))
				{
					using (var writer = new System.IO.StreamWriter(str))
					{
						foreach (string dllID in comDllIDs)
						{
							// Only CLSIDs that are registered are written; missing ones are
							// skipped without a line.
							using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(string.Format("CLSID\\{0}\\InprocServer32", dllID)))
							{
								if (key != null)
								{
									writer.WriteLine("{0} : \"{1}\"", dllID, key.GetValue(""));
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting COM DLL registrations.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		public void GetRunningProcesses()
		{
			try
			{
				using (var str = System.IO.File.OpenWrite(System.IO.Path.Combine(_tempDir, "RunningProcesses.txt")))
				{
					using (var writer = new System.IO.StreamWriter(str))
					{
						using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Process"))
						{
							// Processes with no readable name, command line or owner are dropped.
							// The rest are grouped and ordered by name.
							foreach (var procGroup in searcher.Get().OfType<System.Management.ManagementObject>().Select(mo => new ProcessInfo(mo)).Where(p => !p.IsEmpty()).ToLookup(p => p.Name).OrderBy(g => g.Key))
							{
								foreach (var proc in procGroup)
								{
									writer.WriteLine("{0} : {1} : {2}", proc.Name, proc.UserName, proc.CmdLine);
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error getting running processes.{0}{1}", System.Environment.NewLine, ex.ToString());
			}
		}

		private class ProcessInfo
		{
			public string Name;
			public string CmdLine;
			public string UserName;

			private static string TryGetProperty(System.Management.ManagementObject mo, string propName)
			{
				string val = "";
				try
				{
					var propVal = mo[propName];
					if (propVal != null)
					{
						val = propVal.ToString();
					}
				}
				catch
				{
				}
				return val;
			}

			private static string TryGetUserName(System.Management.ManagementObject mo)
			{
				string userName = "";
				try
				{
					string[] args = new string[2];
					// GetOwner fills args with the user and then the domain, and only the user is
					// kept. A failure leaves an empty string.
					mo.InvokeMethod("GetOwner", args);
					userName = args[0];
				}
				catch
				{
				}
				return userName;
			}

			public ProcessInfo(System.Management.ManagementObject mo)
			{
				Name = TryGetProperty(mo, "Name");
				CmdLine = TryGetProperty(mo, "CommandLine");
				UserName = TryGetUserName(mo);
			}

			public bool IsEmpty()
			{
				// True only when all three fields are blank, so a process with just a name is
				// still listed.
				return string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(CmdLine) && string.IsNullOrWhiteSpace(UserName);
			}
		}

		public void ZipOutput(string zipFile)
		{
			CurrentStatusMsg = string.Format("Zipping output to \"{0}\"...", zipFile);
			Logger.Debug(CurrentStatusMsg);
			try
			{
				// The zip library does NOT handle unicode characters in file names, so replace them with ascii placeholders.
				RenameUnicodeFiles(new System.IO.DirectoryInfo(_tempDir));
				CreateZipArchive(_tempDir, zipFile);
			}
			catch (System.Exception ex)
			{
				Logger.ErrorFormat("Error creating zip archive of output.{0}{1}", System.Environment.NewLine, ex.ToString());
				// The run has no output without its zip, so it must not be reported as a success.
				throw;
			}
		}

		public void Dispose()
		{
			// Appenders are removed first, so the log file is closed and the directory delete is
			// not blocked by it.
			_myLogger.RemoveAllAppenders();
			try
			{
				Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(_tempDir, Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error deleting temp dir: " + ex.ToString());
				System.Console.WriteLine("Error deleting temp dir: " + ex.ToString());
			}
		}

		private static System.Drawing.Bitmap GetDesktopImage(System.Windows.Forms.Screen screen)
		{
			var bmpScreenshot = new System.Drawing.Bitmap(screen.Bounds.Width, screen.Bounds.Height);

			// Create a graphics object from the bitmap.
			using (var gfxScreenshot = System.Drawing.Graphics.FromImage(bmpScreenshot))
			{
				// Take the screenshot from the upper left corner to the right bottom corner.
				gfxScreenshot.CopyFromScreen(new System.Drawing.Point(screen.Bounds.X, screen.Bounds.Y), System.Drawing.Point.Empty, new System.Drawing.Size(bmpScreenshot.Width, bmpScreenshot.Height));
			}
			return bmpScreenshot;
		}

		private void Exec(string exe, string args)
		{
			try
			{
				// The handle is reset here and set again in finally, so it stays reset exactly
				// while an external process runs. Cancel waits on it, up to 1500 ms, before
				// aborting the thread.
				_execWaitHandle.Reset();
				var proc = System.Diagnostics.Process.Start(exe, args);
				// Polls once a second so a cancel takes effect within about a second while the
				// external process keeps running.
				while (!proc.WaitForExit(1000))
				{
					if (_cancel)
					{
						try
						{
							proc.Kill();
							return;
						}
						catch (System.Exception ex)
						{
							Logger.Warn(string.Format("Failed to kill process \"{0} {1}\"{2}{3}", exe, args, System.Environment.NewLine, ex.ToString()));
							return;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.Error(string.Format("Failed to execute \"{0} {1}\"{2}{3}", exe, args, System.Environment.NewLine, ex.ToString()));
			}
			finally
			{
				// Because this is in finally, the handle is set again on every path, including
				// early returns and failures to start the process.
				_execWaitHandle.Set();
			}
		}

		private static void RenameUnicodeFiles(System.IO.DirectoryInfo dir)
		{
			// Recursively rename all unicode characters to escaped ASCII.
			foreach (var file in dir.GetFiles())
			{
				RenameUnicodeFile(file);
			}
			foreach (var subDir in dir.GetDirectories())
			{
				RenameUnicodeFiles(subDir);
			}
		}

		private static void RenameUnicodeFile(System.IO.FileInfo file)
		{
			// We use a method we can reverse by hand if needed, that way the customer could deduce the original filename that was invalid by hand.
			// To decode the character: Take its 4 hex digit unicode charCode after the "%" and convert it back to its character.
			string oldName = file.Name;
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < oldName.Length; i++)
			{
				// Char 127 and below passes through unchanged, so a name already pure ASCII is
				// never renamed.
				if (oldName[i] > 127)
				{ // Unicode
					// Each char above 127 becomes "%" plus its 16-bit code as four hex digits, so
					// "é" (0xE9) becomes "%00E9". Chars at or above 0x8000 go negative as a short,
					// but X4 on a short still prints exactly four hex digits.
					sb.AppendFormat("%{0:X4}", (short)oldName[i]);
				}
				else
				{ // Normal ASCII
					sb.Append(oldName[i]);
				}
			}
			string newName = sb.ToString();
			// MoveTo is only called when at least one character was escaped. If two names escape
			// to the same ASCII name, the second move throws and ZipOutput logs the error.
			if (newName != oldName)
			{
				file.MoveTo(System.IO.Path.Combine(file.DirectoryName, newName));
			}
		}

		private void CopyDirectory(System.IO.DirectoryInfo src, System.IO.DirectoryInfo dest, Func<System.IO.FileInfo, bool> filter)
		{
			// Create has no effect when the folder already exists, so the destination may be
			// created before this call.
			dest.Create();
			foreach (var file in src.GetFiles())
			{
				if (filter == null || filter(file))
				{
					string newFilePath = System.IO.Path.Combine(dest.FullName, file.Name);
					// Two tries give a file that is briefly locked by the running app one more
					// chance. A copy that still fails is only logged and does not stop the rest of
					// the copy.
					TryCopyFile(file, newFilePath, 2);
				}
			}
			foreach (var subDir in src.GetDirectories())
			{
				string newSubDirPath = System.IO.Path.Combine(dest.FullName, subDir.Name);
				CopyDirectory(subDir, new System.IO.DirectoryInfo(newSubDirPath), filter);
			}
		}

		private void TryCopyFile(System.IO.FileInfo file, string destPath, int tryCount)
		{
			bool success = false;
			// The loop ends on the first successful copy. With tryCount 2, a failure sleeps 500 ms
			// once before the last try, and there is no sleep after the last try.
			for (int i = 0; i < tryCount && !success; i++)
			{
				try
				{
					// Overwrites any file already at the destination, so copying a second time
					// does not throw just because the file exists.
					file.CopyTo(destPath, true);
					success = true;
				}
				catch
				{
					if (i + 1 < tryCount)
					{
						System.Threading.Thread.Sleep(500);
					}
				}
			}
			if (!success)
			{ // Could not copy the file (Probably locked by another process).
				Logger.WarnFormat("Failed to copy file \"{0}\" after {1} tries.", file.FullName, tryCount);
			}
		}

		private static bool LogFileFilter(System.IO.FileInfo file, System.DateTime cutoffDate)
		{
			// Files in the log directory are special, since they can be incredibly large and must be filtered down to a subset.
			if (file.Directory.Name == "Logs")
			{
				// On the cutoff day itself, only the file named exactly "DailyLog.fclog" is kept
				// from the DailyLog family. Any other log in "Logs" falls through to the date test
				// below.
				if (System.DateTime.Now.Date == cutoffDate.Date && file.Name.StartsWith("DailyLog"))
				{
					// When today is the cutoff date, only the binary compressed .fclog daily log is included, as a whole file.
					// Older ASCII based daily logs with the date in their name are not included.
					return file.Name == "DailyLog.fclog";
				}
				// Only include memory logs that match the date filter
				return file.LastWriteTime >= cutoffDate;
			}
			// All other files are fine, only the log folder needs filtering.
			return true;
		}

		private static void CreateZipArchive(string sourceFolder, string zipFile)
		{
			// The zip functions' return codes are not checked, so a failed create or add does not
			// raise an error here.
			var archive = CreateZip(zipFile);
			CopyDirectoryToArchive(archive, sourceFolder, sourceFolder);
			CloseZip(archive);
		}

		private static void CopyDirectoryToArchive(int zipHandle, string curDir, string rootDir)
		{
			foreach (var srcFile in System.IO.Directory.GetFiles(curDir))
			{
				// Entries are stored by their path relative to the temp root, so the folder layout
				// inside the zip matches the temp dir.
				var srcRelativePath = FileUtils.GetRelativePath(srcFile, rootDir);
				ZipAdd(zipHandle, srcRelativePath, srcFile);
			}
			foreach (var srcSubDir in System.IO.Directory.GetDirectories(curDir))
			{
				CopyDirectoryToArchive(zipHandle, srcSubDir, rootDir);
			}
		}
	}
}
