using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	/// <summary>
	/// This class provides storage and retrieval support for job definitions in a directory in XML format.
	/// </summary>
	public class JobDefinitionStore : IJobDefinitionStore, IDisposable
	{
		#region Public Members

        /// <summary>
        /// Ties a job file path to its open stream and the parsed definition. The stream is kept
        /// open so later saves can rewrite the file in place.
        /// </summary>
        private class JobDefFileInfo
        {
            public string File;
            public FileStream Stream;
            public IJobDefinition Job;
        }
		/// <summary>
		/// Creates a JobDefinitionStore.
		/// </summary>
		public JobDefinitionStore(ILoggerFactory loggerFactory)
		{
            // Logger is static, so the first store created sets it and later instances reuse that
            // logger.
            if (Logger == null || Logger is NullLogger)
                Logger = loggerFactory.CreateLogger(GetType());
		}

		/// <summary>
		/// Gets the directory used as the source of the job definitions (resolved at property get time, so overrides take
		/// can take effect, but used after the first read).
		/// </summary>
		public DirectoryInfo SourceFolder
		{
			get
			{
				// The directory is resolved lazily on first access and then cached. ScanFolder
				// replaces the cached value after seeding so that Exists is refreshed.
				if (_srcFolder == null)
					_srcFolder = new DirectoryInfo(FCProEnvironment.JobDefinitionsDirectory);

				return _srcFolder;
			}
		}

		#region IJobDefinitionStore Member Implementations
		/// <summary>
		/// This event is fired whenever a change is made permanent by the store.
		/// </summary>
		public event EventHandler ChangesCommitted;

		/// <summary>
		/// Gets an enumeration of <see cref="IJobDefinition"/> objects stored externally, ordered by name.
		/// Objects are guarenteed to be unique by name, if not it is an error.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IJobDefinition> GetJobDefinitions()
		{
			ScanFolder();
			// Only files that parsed successfully are returned. Sorting by name matches the order
			// the manager's sorted inserts expect.
			return _fileMap.Values.Select(info => info.Job).Where(job => job != null).OrderBy(job => job.Name).Cast<IJobDefinition>().ToList();
		}

		/// <summary>
		/// Removes the deleted <see cref="IJobDefinition"/> objects from the store, writes out the saved ones,
		/// and then fires <see cref="ChangesCommitted"/>.
		/// </summary>
		public void CommitChanges(IEnumerable<IJobDefinition> saved, IEnumerable<IJobDefinition> deleted)
		{
			// Deletes run before saves, so a save reusing a deleted name finds the name free and
			// does not get renamed.
			foreach (IJobDefinition jobDef in deleted)
			{
				OnDeletedJobDef(jobDef);
			}

			foreach (IJobDefinition jobDef in saved)
			{
				OnSavedJobDef(jobDef);
			}
            if (ChangesCommitted != null)
            {
                ChangesCommitted(this, EventArgs.Empty);
            }
		}

		#endregion

		#endregion

		#region Private Members

		private static ILogger Logger = new NullLogger();

		/// <summary>
		/// Scans the source directory for any *.FCJOB files and load them if we have not already done so.
		/// </summary>
		private void ScanFolder()
		{
			// Installed defaults are copied only when the work folder is missing entirely. An
			// existing empty folder is not reseeded.
			if (!SourceFolder.Exists)
			{
				// if the work folder does not exist, we go to the default installation data and copy it to the Work folder (one time)
				string installPath = MiscUtils.PathCombine(FCProEnvironment.InstallDirectory, "Database", "JobDefinitions");
				if (Directory.Exists(installPath))
				{
					MiscUtils.CopyDirectory(installPath, SourceFolder.FullName, true);
					// The old DirectoryInfo still reports Exists as false after the copy, so a
					// fresh instance is needed.
					_srcFolder = new DirectoryInfo(_srcFolder.FullName); 
				}
			}

            List<string> files;

			if (SourceFolder.Exists)
			{
                files = SourceFolder.GetFiles("*.fcjob")
                                          .Select(f => f.FullName)
                                          .ToList();
			}
            else
            {
                files = new List<string>();
            }

            // Files already mapped are skipped, so repeated scans load only files that have
            // appeared since the last scan.
            var alreadyLoaded = _fileMap.Keys.ToList();
            var newFiles = files.Except(alreadyLoaded);
			foreach (string file in newFiles)
			{
				JobDefFileInfo info = new JobDefFileInfo();
				// Loaded files keep a read-write stream open with FileShare.Read, which lets other
				// processes read the file but not write it while it is held.
				TryLoadFromFile(file, out info.Job, out info.Stream);
				if (info.Job != null)
				{
					info.File = file;
					OnNewJobFile(info);
				}
				else if (info.Stream != null)
				{
					info.Stream.Close();
				}
			}  
		}

		private static XmlReaderSettings CreateSafeReaderSettings()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTD processing is prohibited and no resolver is set, so parsing never fetches
			// external entities.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			return settings;
		}

		/// <summary>
		/// Given a file stream, attempts to load as a JobDefinition.
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		private JobDefinition TryLoadFromFile(FileStream file)
		{
			try
			{
				TextReader reader = new StreamReader(file);
				XDocument doc = XDocument.Load(XmlReader.Create(reader, CreateSafeReaderSettings()));
				JobDefinition jobDef = JobDefinition.LoadFromXElement(doc.Root) as JobDefinition;
				if (jobDef == null)
				{
					Logger.Warn("Could not load JobDefition from file \"{0}\"", file);
				}
				return jobDef;
			}
			catch (Exception ex)
			{
				Logger.Error(string.Format("Error loading JobDefinition form file \"{0}\"", file), ex);
			}
			return null;
		}

		private static void TryLoadFromFile(string filePath, out IJobDefinition jobDef, out FileStream fileStream, FileAccess fileAccess = FileAccess.ReadWrite)
		{
			jobDef = null;
			fileStream = null;
			try
			{
				// The stream is left open on success. On a parse failure it is also returned to
				// the caller, which is responsible for closing it.
				fileStream = new FileStream(filePath, FileMode.Open, fileAccess, FileShare.Read);
			    try
			    {
			        XDocument xDoc = XDocument.Load(XmlReader.Create(new StreamReader(fileStream), CreateSafeReaderSettings()));
			        jobDef = JobDefinition.LoadFromXElement(xDoc.Root);
			        if (jobDef == null)
			        {
			            Logger.Warn("Failed to load job definition from xml in file \"{0}\"", filePath);
			        }
			    }
			    catch (Exception loadingException)
			    {
			        Logger.Error(string.Format("Error to reading xml in job definition file \"{0}\".", filePath),
			            loadingException);
			    }
			}
			catch (Exception openingException)
			{
                Logger.Error(string.Format("Failed to open job definition file \"{0}\" for reading and writing.", filePath), openingException);
            }
        }

        /// <summary>
        /// This public overload opens the file read-only. The stream it opens is not returned to
        /// the caller.
        /// </summary>
        public IJobDefinition TryLoadFromFile(string filePath)
        {
			FileStream fileStream;
			IJobDefinition jobDef;
            TryLoadFromFile(filePath, out jobDef, out fileStream, FileAccess.Read);
            if (fileStream != null)
                fileStream.Close();
            return jobDef;
        }

		/// <summary>
		/// Called when a new file withla  .FCJOB extension is found in the source directory and succesfully parsed.
		/// </summary>
		/// <param name="info"></param>
		private void OnNewJobFile(JobDefFileInfo info)
		{
            var uid = info.Job.Metadata.UID;
            var name = info.Job.Name;

			// if we already have this file, this is an overwrite scenario, delete the existing file (forcefully)
			//  and then continue on as if it was not there:
            if (_uidMap.ContainsKey(uid))
			{
                var replaced = _uidMap[uid];
                Logger.Warn("New file added {0} has the same UID as the existing file {1}. The existing file will be overwritten.", 
                    Path.GetFileName(info.File), Path.GetFileName(replaced.File));
				if(File.Exists(replaced.File))
				{
					if (replaced.Stream != null)
						replaced.Stream.Close();
					File.Delete(replaced.File);
				}
                _uidMap.Remove(uid);
                _fileMap.Remove(replaced.File);
                _nameMap.Remove(replaced.Job.Name);
			}
            // If we already have a job with the same friendly name, it has to be fixed,
            // We need a different job name or the application may try to load a different FCJOB in the next launch.
            if (_nameMap.ContainsKey(name))
            {
                // The renamed definition is written back into its own file, so the next launch
                // loads it under the new name.
                var betterName = DuplicateNameFixer.FixSingleName(name, 1, _nameMap.Keys);
                Logger.Warn("New job definition added {0} has the same name as an existing one. The new one will be renamed to {1}.", 
                    name, betterName);
                info.Job = JobDefinition.ChangeName(info.Job, betterName);
                DoSave(info);
                name = betterName;
            }
            _uidMap.Add(uid, info);
            _fileMap.Add(info.File, info);
            _nameMap.Add(name, info);
		}

		/// <summary>
		/// Borks out the <see cref="JobDefinition"/> to disk, making sure the stream for writing is cached.
		/// </summary>
		/// <param name="info"></param>
		private void DoSave(JobDefFileInfo info)
		{
			if (info.Stream == null)
			{
				// OpenOrCreate makes a first save create the file. An existing stream is reused
				// for later saves.
				info.Stream = new FileStream(info.File, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			}

			if (info.Stream != null)
			{
				// first truncate the stream's length to zero, with the stream's position at the beginning
				//  (which it is when it is open):
				info.Stream.SetLength(0);

				// now write the job definition to the stream as the end result xml form:
				info.Job.SaveToXml(info.Stream);
			}
		}

		/// <summary>
		/// Called when a job definition is to be removed from the store.
		/// </summary>
		/// <param name="jobDef"></param>
		private void OnDeletedJobDef(IJobDefinition jobDef)
		{
			// The deleted job is reported to analytics whether or not the store holds it.
			ActivityMonitor.Instance.TrackEvent("Software Setup", "Delete Job Definition", "name_" + jobDef.Name);

            var uid = jobDef.Metadata.UID;
            var name = jobDef.Name;
			// if we have a mapping, get it and return it, as we are done with it
            if (_uidMap.ContainsKey(uid))
			{
                var def = _uidMap[uid];
				name = def.Job.Name;
				if(File.Exists(def.File))
				{
					if (def.Stream != null)
						def.Stream.Close();
					// rename the file to *.FCJOB.BAK
					string newName = def.File + ".bak";
					// Deletion keeps a .bak copy beside the removed file as a restore point.
					File.Copy(def.File, newName, true);
					File.Delete(def.File);
				}
				_fileMap.Remove(def.File);
			}
			// in any case, we also need to remove the name mapping
            _uidMap.Remove(uid);
            _nameMap.Remove(name);
		}

		/// <summary>
		/// Called when a job definition is to be saved to disk.
		/// </summary>
		/// <param name="jobDef"></param>
		/// <returns></returns>
		private void OnSavedJobDef(IJobDefinition jobDef)
		{
            var uid = jobDef.Metadata.UID;
            var name = jobDef.Name;
			// make sure directory exists:
			if (!SourceFolder.Exists)
				SourceFolder.Create();

			// if the job def has not been cached (meaning we have no existing UID):
            if (!_uidMap.ContainsKey(uid))
			{
				// We have a new job def with the same friendly name as an existing one.
				// A better name has to be given to this one.
				// Then add the job def for good.
				// We check for that now, add the job def, and call DoSave()
				// We must be sure to keep the mapping by UID tho!!!!
                if (_nameMap.ContainsKey(name))
                {
                    var betterName = DuplicateNameFixer.FixSingleName(name, 1, _nameMap.Keys);
                    Logger.Warn("Saved job definition {0} has the same name as an existing one. It will be renamed to {1}.",
                        name, betterName);
                    jobDef = JobDefinition.ChangeName(jobDef, betterName);
                    name = betterName;
                }
				var def = new JobDefFileInfo();
				// The file name comes from the job name, which may already have been made unique
				// above.
				def.File = BuildSafeJobFilePath(name);
				def.Job = jobDef;
                _uidMap.Add(uid, def);
                _fileMap.Add(def.File, def);
                _nameMap.Add(name, def);

                Logger.Debug("Saving new job definition named {0} to \"{1}\"", name, SourceFolder.FullName);
				DoSave(def);
			}
			else // UID exists
			{
				// we have a mapping, what we must test for is that the name has changed
                var def = _uidMap[uid];
                // A rename also moves the file. The old file is kept only as a .bak under the new
                // path.
                if (def.Job.Name != name)
				{
                    // hold on to copy of the original paths
                    string origPath = def.File;
                    string origBak = origPath + ".bak";
                    // since the name changed, need to post check it:
                    if (_nameMap.ContainsKey(name))
                    {
                        var betterName = DuplicateNameFixer.FixSingleName(name, 1, _nameMap.Keys);
                        Logger.Warn("Saved job definition {0} has the same name as an existing one. It will be renamed to {1}.",
                            name, betterName);
                        jobDef = JobDefinition.ChangeName(jobDef, betterName);
                        name = betterName;
                    }

					// test for file existence and change the file name if need be:
					var newPath = BuildSafeJobFilePath(name);
                    if (File.Exists(origPath))
					{
						if (def.Stream != null)
						{
							def.Stream.Close();
							// The stream is set to null so DoSave opens a fresh stream on the new
							// path.
							def.Stream = null;
						}
						// rename file to the new name
						File.Copy(origPath, newPath + ".bak", true);// BACKUP BEFORE SAVING/CHANGING
						File.Delete(origPath);
					}
					// also need to get rid of the old backup file, because now it is wrong (different file name)
                    if (File.Exists(origBak))
					{
                        File.Delete(origBak);
					}

					def.File = newPath;

					// reset the mapping
					_fileMap.Remove(origPath);
					_fileMap.Add(newPath, def);
					_nameMap.Remove(def.Job.Name);
				}
				else
				{
					// make a backup (the name is the same as when we edited) so we have a restoration point:
					string newName = def.File + ".bak";
					// A same-name save overwrites the previous .bak, so only one restore point is
					// kept.
					File.Copy(def.File, newName, true);
				}
                def.Job = jobDef;
                _fileMap[def.File] = def;
                _nameMap[def.Job.Name] = def;
                Logger.Debug("Saving existing job definition named {0} to \"{1}\"", name, SourceFolder.FullName);
				DoSave(def);
			}
		}

		// Generate a file path based on the currently stored path for this def, and its defined name
		private string BuildSafeJobFilePath(string jobDefName)
		{
            Logger.Debug("Building a safe path for a new job definition named " + jobDefName);
			// First pass at building a new file name:
			string fileName = jobDefName.MakeValidFileName();
			var path = Path.Combine(SourceFolder.FullName, fileName + ".fcjob");

			// If we have conflicts:
			int maxPathLen = 240;
			// Paths longer than 240 characters are cut down. Example: with a 250-character path,
			// 10 characters are dropped from the file name.
			if (path.Length > maxPathLen)
			{
				Logger.Debug("Path to long. Truncating job definition name to avoid the problem.");
				int dif = path.Length - maxPathLen;
				// Too long a path, shorten the conflicts. These two paths 
				//  will not have conflicts, due to the loop below:
				fileName = fileName.Substring(0, fileName.Length - dif);
			}

			int retry = 0;
			// Hex suffixes are appended until the name is unique, and they add up over
			// retries. Example: "abc" becomes "abc0", then "abc01".
			var existingNames = _fileMap.Keys.Select(s => Path.GetFileNameWithoutExtension(s)).ToList();
			while (existingNames.Contains(fileName, StringComparer.OrdinalIgnoreCase))
			{
				fileName = fileName + retry++.ToString("X");
			}
			path = Path.Combine(SourceFolder.FullName, fileName + ".fcjob");

			return path;
		}

		/// <summary>
		/// Closes any streams opened.
		/// </summary>
		public void Dispose()
		{
			// Only streams reachable through _uidMap are closed.
			foreach (var def in _uidMap.Values)
			{
				if (def.Stream != null)
					def.Stream.Close();
			}
		}
		#endregion

		#region Private Members

		private DirectoryInfo _srcFolder;

		private Dictionary<string, JobDefFileInfo> _fileMap = new Dictionary<string, JobDefFileInfo>();
		private Dictionary<string, JobDefFileInfo> _nameMap = new Dictionary<string, JobDefFileInfo>();
		private Dictionary<Guid, JobDefFileInfo> _uidMap = new Dictionary<Guid, JobDefFileInfo>();
		#endregion	
	}
}
