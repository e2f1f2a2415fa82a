/*
 * Manages job folders under the work-in-progress directory, where each job is a folder holding
 * JobProperties.json, numbered .fcir result files and either a JobDefinition.fcjob (grid jobs) or
 * a LabelProvider.json (linear jobs). New and resumed jobs get a navigator resolved from the Unity
 * container and are handed to the injected IJobWorkflow, and starting or resuming is allowed only
 * in its home state. Export and import zip or unzip a job folder, and both share the transfer
 * counters and cancel flag that the zip progress handlers update and pass on through
 * ExportJobProgress or ImportJobProgress. GetJobInfo is the common reader of JobProperties.json,
 * and NewJobInfo and the old-job conversion write the same keys. Most operations finish by sending
 * an ActivityMonitor event, with any failure there logged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.CustomerAnalytics;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;
using Microsoft.Practices.Unity;

using Ionic.Zip;
using Microsoft.VisualBasic.FileIO;

using ActivityMonitor = EVTARA.FIT.Analytics.ActivityMonitor;
using System.Threading;



namespace EVTARA.FIT.FiberChek.Application.Workflow
{
	#region JobWorkflowManager class

	public class JobWorkflowManager : IJobWorkflowManager
	{
		/// <summary>
		/// Stores the collaborators, makes sure the work-in-progress directory exists, and
		/// schedules conversion of a job left in the legacy folder. If the runtime property says
		/// the first window has not been shown yet, conversion waits for the FirstWindowShown
		/// event; otherwise it runs right away.
		/// </summary>
		public JobWorkflowManager(IJobWorkflow jobWorkflow, IUserInfoStore userInfoStore,
			IJobDefinitionStore labelGridStore, IMessageBoxService msgBoxSvc, IUnityContainer container)
		{
			_jobWorkflow = jobWorkflow;
			_userInfoStore = userInfoStore;
			_labelGridStore = labelGridStore;
			_msgBoxSvc = msgBoxSvc;
			_container = container;

			// Every job folder, import target and validation bound below is derived from this
			// path, so it has to exist before any other call.
			_wipDir = FCProEnvironment.JobsWIPDirectory;
			Directory.CreateDirectory(_wipDir);

			var runtimeRoot = container.Resolve<IRuntimePropertyScope>().Root;
			bool didFirstWindowShow = runtimeRoot.GetProperty<bool>("IsFirstWindowShown");
			if (!didFirstWindowShow)
				container.Resolve<IEventScope>().Root.GetEvent(EventIDs.Application.FirstWindowShown).AddHandler(TryUpdateOldJobs);
			else
				TryUpdateOldJobs();
		}

		public IEnumerable<IJobDefinition> GetLabelGridProviders()
		{
			return _labelGridStore.GetJobDefinitions();
		}

		/// <summary>
		/// Scans each subfolder of the work-in-progress directory. Folders that GetJobInfo rejects
		/// (no readable JobProperties.json or a blank name) are left untouched; valid jobs with
		/// zero .fcir files are deleted; the others are returned sorted by name.
		/// </summary>
		public IEnumerable<JobInfo> GetExistingJobs()
		{
			List<JobInfo> resultL = new List<JobInfo>();
			List<string> deadL = new List<string>();

			foreach (var subDir in Directory.GetDirectories(_wipDir))
			{
				var jobInfo = GetJobInfo(subDir);
				if (jobInfo != null)
				{
					if (jobInfo.TestCount > 0)
					{
						resultL.Add(jobInfo);
					}
					else
					{
						deadL.Add(subDir);
					}
				}
			}

			// Deletion happens after the scan so the directory listing is not changed while it is
			// being read, and one failed delete only logs a warning.
			foreach (var subDir in deadL)
			{
				try
				{
					DeleteDirectory(subDir);
				}
				catch (Exception ex)
				{
					Logger.Warn("Failed to delete empty job directory \"{0}\"".FormatX(subDir), ex);
				}
			}

			// Remembered so ResumeExistingJob can report how many jobs were listed when the user
			// chose one.
			_lastWIPJobsCount = resultL.Count;

			return resultL.OrderBy(j => j.Name);
		}

		/// <summary>
		/// Starts a linear job. Order matters: the folder must exist before NewJobInfo writes
		/// JobProperties.json into it, and the label provider's persistence path is set before the
		/// navigator and workflow start using it.
		/// </summary>
		public void StartNewJob(string jobName, ITestLabelProvider labelProvider)
		{
			if (!_jobWorkflow.IsInHomeState)
				throw new InvalidOperationException("Cannot start new job when the current job workflow is not in home state.");

			// Kept so telemetry records the name the user typed, which is blank when a generated
			// name was used.
			var origJobName = jobName;

			// The caller (JobNameProposal.ProposeUniqueName) guarantees the jobName to be null or
			// white space if-and-only-if the generated job name is to be used.
			bool hasGeneratedName = false;
			if (String.IsNullOrWhiteSpace(jobName))
			{
				jobName = GenerateJobName();
				hasGeneratedName = true;
			}

			// The folder name is derived from the final job name, so a generated name produces a
			// folder of the same timestamp form.
			string jobDir = DeriveFolderPath(jobName);

			Directory.CreateDirectory(jobDir);

			var jobInfo = NewJobInfo(jobName, hasGeneratedName, jobDir);

			// Write file LabelProvider.json - This is optional for now from the perspective of the model layer.
			// If the label provider does not implement IPersistableTestLabelProvider, then it cannot persist
			// itself and hence the job cannot be resumed and will not show up in the GetExistingJobs result.
			// Note that we still create a possibly orphan directory - it will be deleted on next application start
			// unless the user manually added files to it.
			var persistableLabelProvider = labelProvider as IPersistableTestLabelProvider;
			if (persistableLabelProvider != null)
			{
				// No need to actually persist this at this point. Will be done so as needed.
				persistableLabelProvider.PersistenceFile = Path.Combine(jobDir, "LabelProvider.json");
			}

			// Only the concrete JobWorkflow carries the generated-name flag; other IJobWorkflow
			// implementations skip it.
			if (_jobWorkflow is JobWorkflow)
				((JobWorkflow)_jobWorkflow).HasGeneratedJobName = hasGeneratedName;

			// The string override gives the navigator the job folder; the same int slot receives
			// -1 here and lastIndex on resume.
			var navigator = _container.Resolve<LinearTestNavigator>(
				new DependencyOverride<ITestLabelProvider>(labelProvider),
				new DependencyOverride<string>(jobDir),
				new DependencyOverride<int>(-1));

			//-dralevo only
			if(FCProEnvironment.IsDralevoEdition)
				CAManager.Instance.RecordStartJob();
			
			// Start it!
			_jobWorkflow.StartJob(jobInfo, navigator, 0);

			// .ustat message
			try
			{
				// Telemetry failures are caught and logged so they never undo a job that has
				// already started.
				var data = new Dictionary<string, string>();
				data.Add("name", origJobName);
				data.Add("nav", "linear");
				var dfltLabelProvider = labelProvider as DefaultTestLabelProvider;
				if (dfltLabelProvider != null)
				{
					data.Add("fiberName", dfltLabelProvider.FiberNameBase);
					data.Add("startIndex", dfltLabelProvider.IndexOffset.ToInvariantString());
					data.Add("prependJobName", dfltLabelProvider.JobName == null ? "false" : "true");
				}
				data.Add("uid", jobInfo.UID.ToString());
				ActivityMonitor.Instance.TrackEvent("Jobs", "Start New Job", data);
			}
			catch(Exception ex)
			{
				Logger.Warn("Error recording ustats.", ex);
			}
		}

		/// <summary>
		/// Starts a grid job from a job definition. A definition whose every cell has a blank test
		/// name is rejected with a warning before any folder is created.
		/// </summary>
		public void StartNewJob(string jobName, IJobDefinition labelGridProvider)
		{
			if (!_jobWorkflow.IsInHomeState)
				throw new InvalidOperationException("Cannot start new job when the current job workflow is not in home state.");

			if (HasEmptyFiberMap(labelGridProvider))
			{
				_msgBoxSvc.Show(EVTARA.FIT.DotNetCommons.LocalizationExtensions.Localize("InvalidJobDefError"), MessageBoxResponse.Ok, MessageBoxType.Warning);
				return;
			}

			var origJobName = jobName;

			// The caller (JobNameProposal.ProposeUniqueName) guarantees the jobName to be null or
			// white space if-and-only-if the generated job name is to be used.
			bool hasGeneratedName = false;
			if (String.IsNullOrWhiteSpace(jobName))
			{
				jobName = GenerateJobName();
				hasGeneratedName = true;
			}

			// Here the navigator is resolved before the folder exists; it gets the folder path
			// through the string override.
			string jobDir = DeriveFolderPath(jobName);
			var navigator = _container.Resolve<TestGridNavigator>(
				new DependencyOverride<IJobDefinition>(labelGridProvider),
				new DependencyOverride<string>(jobDir),
				new DependencyOverride<int>(-1));
			navigator.Workflow = _jobWorkflow;

			Directory.CreateDirectory(jobDir);

			var jobInfo = NewJobInfo(jobName, hasGeneratedName, jobDir, labelGridProvider.Name);

			// Saving the definition into the folder is what later makes ResumeExistingJob pick the
			// grid branch for this job.
			labelGridProvider.SaveToXml(Path.Combine(jobDir, "JobDefinition.fcjob"));

			if (_jobWorkflow is JobWorkflow)
				((JobWorkflow)_jobWorkflow).HasGeneratedJobName = hasGeneratedName;
			
			//-dralevo only
			if(FCProEnvironment.IsDralevoEdition)
				CAManager.Instance.RecordStartJob();

			// start it
			_jobWorkflow.StartJob(jobInfo, navigator, 0, ParseUserInfo(labelGridProvider.JobInfo));
			
			// .ustat message
			try
			{
				var data = new Dictionary<string, string>();
				data.Add("name", origJobName);
				data.Add("nav", "grid");
				data.Add("jobDefName", labelGridProvider.Name);
				data.Add("jobDefCols", labelGridProvider.FiberMapDefinition.ColumnCount.ToInvariantString());
				data.Add("jobDefRows", labelGridProvider.FiberMapDefinition.RowCount.ToInvariantString());
				data.Add("uid", jobInfo.UID.ToString());
				ActivityMonitor.Instance.TrackEvent("Jobs", "Start New Job", data);
			}
			catch(Exception ex)
			{
				Logger.Warn("Error recording ustats.", ex);
			}
		}

		/// <summary>
		/// Rebuilds a navigator from what the job folder holds and restarts the workflow after the
		/// last saved result. Errors are collected in errorMessageToShow and jump to DONE, so the
		/// warning box and the telemetry event run on every path.
		/// </summary>
		public void ResumeExistingJob(JobInfo jobInfo)
		{
			if (!_jobWorkflow.IsInHomeState)
				throw new InvalidOperationException("Cannot resume job when the current job workflow is not in home state.");

			string errorMessageToShow = null;
			string jobDir = jobInfo.Directory;

			if (!Directory.Exists(jobDir))
			{
				Logger.Warn("Resume job failed: Folder \"{0}\" does not exist.".FormatX(jobDir));
				errorMessageToShow = "ResumeJobErro1".Localize(jobDir);
			}
			else
			{
				// Determine the last result file index
				int lastIndex = -1;
				// The next test index is one past the highest numeric .fcir name. For example
				// 0.fcir, 3.fcir and notes.fcir give lastIndex 3 and a start index of 4; with no
				// numeric files lastIndex stays -1 and the job starts at 0.
				foreach (var file in Directory.GetFiles(jobDir, "*.fcir"))
				{
					int i;
					if (Int32.TryParse(Path.GetFileNameWithoutExtension(file), out i))
						lastIndex = Math.Max(lastIndex, i);
				}

				// A missing or unreadable TestResults.json yields an empty dictionary, so the job
				// still resumes, just without pass/fail marks.
				var testResults = ParseTestResultsFile(Path.Combine(jobDir, "TestResults.json"));
				string jobDefFile = Path.Combine(jobDir, "JobDefinition.fcjob");
				string labelProviderFile = Path.Combine(jobDir, "LabelProvider.json");

				// The definition file is checked first, so a folder holding both files resumes as
				// a grid job.
				if (File.Exists(jobDefFile))
				{
					XDocument jobDefDoc = null;
					try
					{
						jobDefDoc = XDocument.Load(jobDefFile);
					}
					catch (Exception ex)
					{
						Logger.Warn("Resume job failed: Exception reading JobDefinition.fcjob.", ex);
						errorMessageToShow = "ResumeJobError2".Localize();
						goto DONE;
					}

					IJobDefinition jobDef = JobDefinition.LoadFromXElement(jobDefDoc.Root);
					// Gives a definition with no non-empty cell one labelled cell, so the grid
					// navigator has something to show.
					FixEmptyFiberMap(ref jobDef);
					var navigator = _container.Resolve<TestGridNavigator>(new DependencyOverride<IJobDefinition>(jobDef));
					navigator.Workflow = _jobWorkflow;

					// Saved results are applied to the grid before the job starts; indices that
					// FromIndex maps to a negative row or column are skipped.
					foreach (var pair in testResults)
					{
						int index = pair.Key;
						bool testResult = pair.Value;
						int rowIndex, colIndex;
						navigator.FromIndex(index, out rowIndex, out colIndex);
						if (0 <= rowIndex && 0 <= colIndex)
							navigator.Cells[rowIndex, colIndex].TestResult = testResult;
					}

					if (_jobWorkflow is JobWorkflow)
						((JobWorkflow)_jobWorkflow).HasGeneratedJobName = jobInfo.HasGeneratedName;
					_jobWorkflow.StartJob(jobInfo, navigator, lastIndex + 1, ParseUserInfo(jobDef.JobInfo));
				}
				else if (File.Exists(labelProviderFile))
				{
					// Linear jobs rebuild their labels from LabelProvider.json, and the
					// persistence path is set back so later changes go to the same file.
					var labelProvider = new DefaultTestLabelProvider(_userInfoStore);
					try
					{
						labelProvider.LoadFromFile(labelProviderFile);
					}
					catch (Exception ex)
					{
						Logger.Warn("Resume job failed: Exception reading LabelProvider.json", ex);
						errorMessageToShow = "ResumeJobError2".Localize();
						goto DONE;
					}
					labelProvider.PersistenceFile = labelProviderFile;

					if (_jobWorkflow is JobWorkflow)
						((JobWorkflow)_jobWorkflow).HasGeneratedJobName = jobInfo.HasGeneratedName;

					var navigator = _container.Resolve<LinearTestNavigator>(
						new DependencyOverride<ITestLabelProvider>(labelProvider),
						new DependencyOverride<string>(jobDir),
						new DependencyOverride<int>(lastIndex));
					_jobWorkflow.StartJob(jobInfo, navigator, lastIndex + 1);

					// For linear jobs the saved results are applied to the navigator's cells after
					// StartJob, by flat test index.
					foreach (var pair in testResults)
					{
						int index = pair.Key;
						bool testResult = pair.Value;
						navigator.Cells[index].TestResult = testResult;
					}
				}
				else
				{
					Logger.Warn("Resume job failed: Directory contain neither JobDefinition.fcjob nor LabelProvider.json");
					errorMessageToShow = "ResumeJobError2".Localize();
				}
			}

			// Reached both by falling through and by the goto jumps; only errorMessageToShow tells
			// success from failure here.
			DONE:

			if (errorMessageToShow != null)
				_msgBoxSvc.Show(errorMessageToShow, MessageBoxResponse.Ok, MessageBoxType.Warning);
			
			// .ustat message
			try
			{
				var data = new Dictionary<string, string>();
				if (errorMessageToShow != null)
					data.Add("error", errorMessageToShow);
				else
				{
					// Generated names are sent as an empty string, and the Modified time is sent
					// as the hex form of its UTC binary value.
					data.Add("name", jobInfo.HasGeneratedName ? "" : jobInfo.Name);
					data.Add("nav", jobInfo.JobDefinition != null ? "grid" : "linear");
					data.Add("count", jobInfo.TestCount.ToInvariantString());
					data.Add("modified", jobInfo.Modified.ToUniversalTime().ToBinary().ToString("X16", CultureInfo.InvariantCulture));
					data.Add("uid", jobInfo.UID.ToString());
					data.Add("wipJobsCount", _lastWIPJobsCount.ToInvariantString());
				}
				ActivityMonitor.Instance.TrackEvent("Jobs", "Resume Job", data);
			}
			catch(Exception ex)
			{
				Logger.Warn("Error recording ustats.", ex);
			}
		}

		public event EventHandler<ExportJobProgressEventArgs> ExportJobProgress;

		/// <summary>
		/// Zips a job folder into destZipFile while raising ExportJobProgress. Only folders
		/// GetJobInfo accepts with FormatVersion 1 are exported; others show a warning and send an
		/// error event.
		/// </summary>
		public void ExportJob(string jobDirectory, string destZipFile)
		{
			bool goodToGo = true;
			var jobInfo = GetJobInfo(jobDirectory);
			if (jobInfo == null || jobInfo.FormatVersion != 1)
				goodToGo = false;

			if (!goodToGo)
			{
				string errorMessage = "JobFolderError1".Localize(jobDirectory);
				_msgBoxSvc.Show(errorMessage, MessageBoxResponse.Ok, MessageBoxType.Warning);
				
				// .ustat message
				{
					var data = new Dictionary<string, string>();
					data.Add("error", errorMessage);
					ActivityMonitor.Instance.TrackEvent("Jobs", "Export Job", data);
				}
				
				return;
			}

			ZipFile zipFile = null;
			try
			{
				// The total of all file sizes under the folder is the denominator for the progress
				// fraction; an empty folder gives 0, which makes the fraction NaN.
				_totalTransferSize = new DirectoryInfo(jobDirectory).EnumerateFiles("*", System.IO.SearchOption.AllDirectories).Sum(f => f.Length);
				_prevBytesTransferred = _cumulativeBytesTransferred = 0;
				_cancelled = false;

				// An existing file at the destination is removed so the archive is written from
				// scratch.
				if (File.Exists(destZipFile))
					File.Delete(destZipFile);

				zipFile = new ZipFile(destZipFile);
				// Adding with "." puts the folder's files at the archive root, which is where
				// ValidateJobZipFile looks for JobProperties.json on import.
				zipFile.AddDirectory(jobDirectory, ".");
				zipFile.SaveProgress += new EventHandler<SaveProgressEventArgs>(zipFile_SaveProgress);

				RaiseExportJobProgress(ExportJobStatus.Started, 0);
				zipFile.Save();

				// A cancel from a progress handler leaves a partial archive, so it is deleted; a
				// failed delete only logs.
				if (_cancelled)
				{
					try
					{
						File.Delete(destZipFile);
					}
					catch (Exception ex)
					{
						Logger.Warn("Failed to delete cancelled export job zip \"{0}\"".FormatX(destZipFile), ex);
					}
				}
			}
			finally
			{
				// Disposal runs even if Save throws; the handler is detached at the same time.
				if ((Object)zipFile != null)
				{
					zipFile.Dispose();
					zipFile.SaveProgress -= new EventHandler<SaveProgressEventArgs>(zipFile_SaveProgress);
				}
			}

			// .ustat message
			try
			{
				var data = new Dictionary<string, string>();
				data.Add("name", jobInfo.HasGeneratedName ? "" : jobInfo.Name);
				data.Add("nav", jobInfo.JobDefinition != null ? "grid" : "linear");
				data.Add("count", jobInfo.TestCount.ToInvariantString());
				data.Add("modified", jobInfo.Modified.ToUniversalTime().ToBinary().ToString("X16", CultureInfo.InvariantCulture));
				data.Add("uid", jobInfo.UID.ToString());
				ActivityMonitor.Instance.TrackEvent("Jobs", "Export Job", data);
			}
			catch(Exception ex)
			{
				Logger.Warn("Error recording ustats.", ex);
			}
		}

		public event EventHandler<ImportJobProgressEventArgs> ImportJobProgress;

		/// <summary>
		/// Extracts a job zip into a new folder named after the job name stored inside the archive
		/// and returns its JobInfo, or null when the archive is rejected.
		/// </summary>
		public JobInfo ImportJob(string srcZipFile)
		{
			JobInfo resultJobInfo = null;
			ZipFile zipFile = null;

			try
			{
				// The shared counters are reset because the same fields serve both export and
				// import.
				_totalTransferSize = 0;
				_prevBytesTransferred = _cumulativeBytesTransferred = 0;
				_cancelled = false;

				zipFile = ZipFile.Read(srcZipFile);

				foreach( var entry in zipFile )
				{
					_totalTransferSize += entry.UncompressedSize;
				}

				zipFile.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(zipFile_ExtractProgress);

				string jobName;
				// jobDir is only derived for a valid archive; for an invalid one the short-circuit
				// keeps AreEntriesInsideJobDir from being called with null.
				bool isValidZip = ValidateJobZipFile(zipFile, out jobName);
				string jobDir = isValidZip ? DeriveFolderPath(jobName) : null;
				if (!isValidZip || !AreEntriesInsideJobDir(zipFile, jobDir))
				{
					string errorMessage = "JobFolderError2".Localize();
					_msgBoxSvc.Show(errorMessage, MessageBoxResponse.Ok, MessageBoxType.Warning);
				
					// .ustat message
					{
						var data = new Dictionary<string, string>();
						data.Add("error", errorMessage);
						ActivityMonitor.Instance.TrackEvent("Jobs", "Import Job", data);
					}
				
					return null;
				}

				RaiseImportJobProgress(ImportJobStatus.Started, 0);
				// Existing files in the target are overwritten, although DeriveFolderPath has
				// already passed the path through DuplicateNameFixer.FixDirectory.
				zipFile.ExtractAll(jobDir, ExtractExistingFileAction.OverwriteSilently);
					
				// After a cancel the partly extracted folder is removed, so the GetJobInfo call
				// below finds no JobProperties.json and returns null.
				if (_cancelled)
				{
					try
					{
						DeleteDirectory(jobDir);
					}
					catch(Exception ex)
					{
						Logger.Warn("Failed to delete cancelled import job directory \"{0}\"".FormatX(jobDir), ex);
					}
				}

				resultJobInfo = GetJobInfo(jobDir);
			}
			finally
			{
				if ( (Object)zipFile != null )
				{
					zipFile.Dispose();
					zipFile.ExtractProgress -= new EventHandler<ExtractProgressEventArgs>(zipFile_ExtractProgress);
				}
			}

			// .ustat message
			try
			{
				var data = new Dictionary<string, string>();
				data.Add("name", resultJobInfo.HasGeneratedName ? "" : resultJobInfo.Name);
				data.Add("nav", resultJobInfo.JobDefinition != null ? "grid" : "linear");
				data.Add("count", resultJobInfo.TestCount.ToInvariantString());
				data.Add("modified", resultJobInfo.Modified.ToUniversalTime().ToBinary().ToString("X16", CultureInfo.InvariantCulture));
				data.Add("uid", resultJobInfo.UID.ToString());
				ActivityMonitor.Instance.TrackEvent("Jobs", "Import Job", data);
			}
			catch(Exception ex)
			{
				Logger.Warn("Error recording ustats.", ex);
			}

			return resultJobInfo;
		}

		/// <summary>
		/// Deletes the job folder with all its contents and returns false, after logging, if that
		/// fails; telemetry is sent only after a successful delete.
		/// </summary>
		public bool DeleteJob(JobInfo jobInfo)
		{
			bool resultSuccess = false;
			try
			{
				DeleteDirectory(jobInfo.Directory);
				resultSuccess = true;
			}
			catch (Exception ex)
			{
				Logger.Warn("Failed to delete job named \"{0}\".".FormatX(jobInfo.Name), ex);
				resultSuccess = false;
			}

			if (resultSuccess)
			{
				try
				{
					var data = new Dictionary<string, string>();
					data.Add("name", jobInfo.HasGeneratedName ? "" : jobInfo.Name);
					data.Add("nav", jobInfo.JobDefinition != null ? "grid" : "linear");
					data.Add("count", jobInfo.TestCount.ToInvariantString());
					data.Add("modified", jobInfo.Modified.ToUniversalTime().ToBinary().ToString("X16", CultureInfo.InvariantCulture));
					data.Add("uid", jobInfo.UID.ToString());
					ActivityMonitor.Instance.TrackEvent("Jobs", "Delete Job", data);
				}
				catch(Exception ex)
				{
					Logger.Warn("Error recording ustats.", ex);
				}
			}

			return resultSuccess;
		}

		#region Helper

		// ret value: true if to cancel
		bool RaiseImportJobProgress(ImportJobStatus status, double fraction)
		{
			// Handlers set Cancel on the shared args object, so its value after all handlers have
			// run is what is returned.
			ImportJobProgressEventArgs args = new ImportJobProgressEventArgs(status, fraction);
			if( ImportJobProgress != null )
				ImportJobProgress(this, args);

			return args.Cancel;
		}

		// ret value: true if to cancel
		bool RaiseExportJobProgress(ExportJobStatus status, double fraction)
		{
			ExportJobProgressEventArgs args = new ExportJobProgressEventArgs(status, fraction);
			if (ExportJobProgress != null)
				ExportJobProgress(this, args);

			return args.Cancel;
		}

		/// <summary>
		/// BytesTransferred is read as a running count that can drop back, so only positive steps
		/// are added. For example prev 500 then 800 adds 300; a drop to 100 adds nothing and makes
		/// 100 the new base.
		/// </summary>
		void zipFile_SaveProgress(object sender, SaveProgressEventArgs e)
		{
			long bytesIncrease = e.BytesTransferred - _prevBytesTransferred;
			if (bytesIncrease > 0)
				_cumulativeBytesTransferred += bytesIncrease;
			_prevBytesTransferred = e.BytesTransferred;

			double fraction = double.NaN;
			if (0 < _totalTransferSize)
				fraction = (double)_cumulativeBytesTransferred / (double)_totalTransferSize;

			// Any progress event other than Saving_Completed is reported as Zipping.
			var status = e.EventType == ZipProgressEventType.Saving_Completed ? ExportJobStatus.Finished : ExportJobStatus.Zipping;
			// On cancel, the library is told to stop through e.Cancel, ExportJob learns of it
			// through _cancelled, and listeners get a final Cancelled status with the last
			// fraction.
			if (RaiseExportJobProgress(status, fraction))
			{
				e.Cancel = true;
				_cancelled = true;
				RaiseExportJobProgress(ExportJobStatus.Cancelled, fraction);
			}
		}

		/// <summary>
		/// Same accounting as zipFile_SaveProgress, but for extraction; Extracting_AfterExtractAll
		/// maps to Finished and a cancel stops the extraction.
		/// </summary>
		void zipFile_ExtractProgress(object sender, ExtractProgressEventArgs e)
		{
			long bytesIncrease = e.BytesTransferred - _prevBytesTransferred;
			if (bytesIncrease > 0)
				_cumulativeBytesTransferred += bytesIncrease;
			_prevBytesTransferred = e.BytesTransferred;

			double fraction = double.NaN;
			if (0 < _totalTransferSize)
				fraction = (double)_cumulativeBytesTransferred / (double)_totalTransferSize;

			var status = e.EventType == ZipProgressEventType.Extracting_AfterExtractAll ? ImportJobStatus.Finished : ImportJobStatus.Unzipping;
			if (RaiseImportJobProgress(status, fraction))
			{
				e.Cancel = true;
				_cancelled = true;
				RaiseImportJobProgress(ImportJobStatus.Cancelled, fraction);
			}
		}

		#endregion
		
		#region Helper - AnchorFile

		// ReturnType:
		//	null
		//		The folder \"jobFolder\" is not a valid job folder.
		//	non-null
		//		Info
		internal static JobInfo GetJobInfo(string jobFolder)
		{
			// A folder counts as a job only if JobProperties.json exists, parses and holds a
			// non-blank Name; any exception while reading is logged and also yields null.
			string jobPropsFile = Path.Combine(jobFolder, "JobProperties.json");
			if (File.Exists(jobPropsFile))
			{
				try
				{
					var jobProps = new PropertyMap();
					jobProps.ReadJSON(jobPropsFile);

					JobInfo jobInfo = new JobInfo();
					jobInfo.Name = jobProps.GetString("Name");
					if (String.IsNullOrWhiteSpace(jobInfo.Name))
					{
						Logger.Warn("Job properties file \"{0}\" missing job name.", jobPropsFile);
						return null;
					}
					jobInfo.FormatVersion = jobProps.GetInt("FormatVersion");
					jobInfo.HasGeneratedName = jobProps.GetBool("IsGeneratedName");
					jobInfo.JobDefinition = jobProps.GetString("JobDefinition");

					Guid jobUID;
					// An unparsable or missing UID leaves the UID at its default.
					if (Guid.TryParse(jobProps.GetString("UID"), out jobUID))
						jobInfo.UID = jobUID;

					jobInfo.Directory = jobFolder;

					// Modified is the latest write time among JobProperties.json and all .fcir
					// files, and TestCount is the number of .fcir files.
					var jobPropsFileInfo = new FileInfo(jobPropsFile);
					jobInfo.Created = jobPropsFileInfo.CreationTime;
					var modified = jobPropsFileInfo.LastWriteTime;

					var testResultFiles = Directory.GetFiles(jobFolder, "*.fcir");
					foreach (var file in testResultFiles)
					{
						DateTime modify = new FileInfo(file).LastWriteTime;
						if (modify > modified)
							modified = modify;
					}
					jobInfo.Modified = modified;
					jobInfo.TestCount = testResultFiles.Length;

					return jobInfo;
				}
				catch (Exception ex)
				{
					Logger.Error("Failed to read job properties file \"{0}\"".FormatX(jobPropsFile), ex);
				}
			}

			return null;
		}
		
		/// <summary>
		/// Accepts an archive only when a root entry named exactly JobProperties.json exists, is at
		/// most 1024 bytes, parses as JSON, has FormatVersion 1 and a non-blank Name, which is
		/// returned through jobName.
		/// </summary>
		bool ValidateJobZipFile(ZipFile zipFile, out string jobName)
		{
			jobName = null;

			// JobProperties must exist
			var jobPropsEntry = zipFile.Entries.FirstOrDefault(e => e.FileName == "JobProperties.json");
			if (jobPropsEntry == null)
			{
				Logger.Warn("Validation failed. Missing JobProperties.json entry.");
				return false;
			}
			// The size is checked before extracting, so the properties entry is only read into
			// memory when it is small.
			if (jobPropsEntry.UncompressedSize > 1024)
			{
				Logger.Warn("Validation failed. JobProperties.json entry too large ({0} bytes).", jobPropsEntry.UncompressedSize);
				return false;
			}

			MemoryStream strm = new MemoryStream();
			try
			{
				jobPropsEntry.Extract(strm);
				// The stream is rewound because Extract leaves its position at the end of the
				// written data.
				strm.Seek(0, SeekOrigin.Begin);
			}
			catch (Exception ex)
			{
				Logger.Warn("Validation failed. Exception reading JobProperties.json zip entry.", ex);
				return false;
			}

			PropertyMap props = new PropertyMap();
			try
			{
				props.ReadJSON(strm);
			}
			catch (Exception ex)
			{
				Logger.Warn("Validation failed. Exception reading json from JobProperties.json zip stream.", ex);
				return false;
			}

			int formatVersion = props.GetInt("FormatVersion");
			if (formatVersion != 1)
			{
				Logger.Warn("Validation failed. Format version is not 1 but {0}", formatVersion);
				return false;
			}

			jobName = props.GetString("Name");
			if (string.IsNullOrWhiteSpace(jobName))
			{
				Logger.Warn("Validation failed. Job name is missing or white space.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks that the derived job folder lies inside the work-in-progress directory and that
		/// every entry, joined to that folder, resolves inside it. Any exception, such as from path
		/// normalization, counts as a failure.
		/// </summary>
		bool AreEntriesInsideJobDir(ZipFile zipFile, string jobDir)
		{
			try
			{
				if (!IsPathInsideFolder(_wipDir, jobDir))
				{
					Logger.Warn("Validation failed. Job folder \"{0}\" is outside the jobs folder.".FormatX(jobDir));
					return false;
				}

				foreach (var entry in zipFile)
				{
					if (!IsPathInsideFolder(jobDir, Path.Combine(jobDir, entry.FileName)))
					{
						Logger.Warn("Validation failed. Entry \"{0}\" lies outside the job folder.".FormatX(entry.FileName));
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Warn("Validation failed. Exception checking zip entry names.", ex);
				return false;
			}

			return true;
		}

		static bool IsPathInsideFolder(string baseDir, string path)
		{
			// Paths are normalized with GetFullPath so ".." segments are resolved, and a separator
			// is appended to the base. For example base C:\Jobs becomes C:\Jobs\, so C:\Jobs\A
			// passes, C:\JobsOther fails, and C:\Jobs\..\X, normalized to C:\X, fails. The
			// comparison ignores case.
			string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Counts cells whose IsEmpty is false, indexing cells as [column, row]. When that count is
		/// zero, it rebuilds the definition through JobDefinitionEditModel with cell [0,0] given a
		/// test name and replaces the caller's reference.
		/// </summary>
		void FixEmptyFiberMap(ref IJobDefinition jobDef)
		{
			int colCount = jobDef.FiberMapDefinition.ColumnCount;
			int rowCount = jobDef.FiberMapDefinition.RowCount;
			var cells = jobDef.FiberMapDefinition.Cells;
			int emptyCount = 0;
			for (int i = 0; i < rowCount; ++i)
			{
				for (int j = 0; j < colCount; ++j)
				{
					if (!cells[j, i].IsEmpty)
						++emptyCount;
				}
			}
			if (emptyCount == 0)
			{
				var fixedJobDef = new JobDefinitionEditModel(jobDef);
				fixedJobDef.FiberMapDefinition.Cells[0, 0].TestName = "Fiber {#}".Lookup(1);
				jobDef = fixedJobDef.ToDefinition();
			}
		}

		/// <summary>
		/// Returns true when every cell's TestName is null or white space, walking the array by its
		/// own bounds with dimension 0 as columns and dimension 1 as rows.
		/// </summary>
		bool HasEmptyFiberMap(IJobDefinition jobDef)
		{
			var cells = jobDef.FiberMapDefinition.Cells;
			var colEnd = cells.GetUpperBound(0);
			var rowEnd = cells.GetUpperBound(1);
			for (int i = cells.GetLowerBound(0); i <= colEnd; ++i)
			{
				for (int j = cells.GetLowerBound(1); j <= rowEnd; ++j)
				{
					var cell = cells[i,j];
					if (!string.IsNullOrWhiteSpace(cell.TestName)) return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes JobProperties.json with the keys GetJobInfo reads back and returns a matching
		/// JobInfo with a fresh UID. The folder must already exist. TestCount and Modified keep
		/// their defaults here.
		/// </summary>
		JobInfo NewJobInfo(string jobName, bool isGeneratedName, string jobDir, string jobDefinitionName = null)
		{
			var props = new PropertyMap();
			props.SetString("Name", jobName);
			props.SetBool("IsGeneratedName", isGeneratedName);
			Guid jobUID = Guid.NewGuid();
			props.SetString("UID", jobUID.ToString());
			if (jobDefinitionName != null)
				props.SetString("JobDefinition", jobDefinitionName);
			props.SetInt("FormatVersion", 1);
			props.SetString("AppName", "FiberChekPRO");
			props.SetString("AppVersion", FCProEnvironment.AppVersion.ToString());
			props.WriteJSON(Path.Combine(jobDir, "JobProperties.json"));

			return new JobInfo()
					{
						Name = jobName,
						HasGeneratedName = isGeneratedName,
						Directory = jobDir,
						JobDefinition = jobDefinitionName,
						UID = jobUID,
						FormatVersion = 1,
						Created = DateTime.Now,
					};
		}

		/// <summary>
		/// The name is the local year, a two-digit month and day, an underscore and a two-digit
		/// hour and minute, so two jobs started within the same minute get the same name.
		/// </summary>
		static string GenerateJobName()
		{
			var dt = DateTime.Now;
			return String.Format(CultureInfo.InvariantCulture, "{0:d}-{1:d2}-{2:d2}_{3:d2}{4:d2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute);
		}

		/// <summary>
		/// Builds a folder name by keeping ASCII letters, digits and the listed symbols and
		/// replacing every other character with its hex code. For example "A/b" becomes "A2Fb" ('/'
		/// is 0x2F), and a character above 255 such as 0x3A9 becomes "03A9".
		/// </summary>
		string DeriveFolderPath(string jobName)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < jobName.Length; ++i)
			{
				if (IsEnglishAlphaNumeric(jobName[i]))
				{
					sb.Append(jobName[i]);
					continue;
				}

				switch (jobName[i])
				{
				// allowed symbols
				case '-':
				case '.':
				case ',':
				case '[':
				case ']':
				case '%':
				case '(':
				case ')':
				case '_':
				case ' ':
					sb.Append(jobName[i]);
					break;
				default:
					// Characters up to 255 get two hex digits and larger ones four.
					string fmt = jobName[i] > 255 ? "{0:X4}" : "{0:X2}";
					sb.AppendFormat(fmt, (short) jobName[i]);
					break;
				}
			}
			string fileName = sb.ToString();

			// The name is cut so the work-in-progress path plus the name stays within 200
			// characters; for example a 60-character base path leaves 140.
			const int MaxPath = 200;
			int allowedBaseFileNameLen = MaxPath - _wipDir.Length;
			if (fileName.Length > allowedBaseFileNameLen)
				fileName = fileName.Substring(0, allowedBaseFileNameLen);

			return DuplicateNameFixer.FixDirectory(Path.Combine(_wipDir, fileName), 2);
		}

		static bool IsEnglishAlphaNumeric(char c)
		{
			return ('0' <= c && c <= '9') || ('A' <= c && c <= 'Z') || ('a' <= c && c <= 'z');
		}

		/// <summary>
		/// Removes the folder and everything under it; errors propagate to the callers, which log
		/// them.
		/// </summary>
		static void DeleteDirectory(string dir)
		{
			FileSystem.DeleteDirectory(dir, DeleteDirectoryOption.DeleteAllContents);
		}

		#endregion

		#region Helper - Built-in version conversion

		void TryUpdateOldJobs()
		{
			// Converting old jobs touches the disk and may show a message, so it runs on the
			// calling thread, and a failure is logged rather than ending the application.
			try
			{
				TryUpdateOldJobsBackground();
			}
			catch (Exception ex)
			{
				Logger.Error("Failed to convert old job in progress.", ex);
			}
		}

		/// <summary>
		/// Converts a job left in the legacy Work-in-progress folder under My Documents, whose path
		/// is stored in a .current marker file. A failure reading the marker leaves the path null.
		/// </summary>
		void TryUpdateOldJobsBackground()
		{
			string currentJobFile = Path.Combine(Path.Combine(Folders.MyDocuments, "EVTARA", "FiberChekPRO", "Work-in-progress"), ".current");
			string jobJustInProgress = null;
			try
			{
				if (File.Exists(currentJobFile))
					jobJustInProgress = File.ReadAllText(currentJobFile);
			}
			catch { }

			// No job in progress or the job is an empty job.
			if (!Directory.Exists(jobJustInProgress))
			{
				// Directory.Exists returns false for a null path, so a missing marker, an
				// unreadable marker and a vanished folder all end here.
				if (File.Exists(currentJobFile))
					File.Delete(currentJobFile);
				return;
			}

			// A legacy job with no .fcir results is discarded together with its marker.
			if (Directory.GetFiles(jobJustInProgress, "*.fcir").Length == 0)
			{
				File.Delete(currentJobFile);
				DeleteDirectory(jobJustInProgress);
				return;
			}

			// A folder that already has a valid JobProperties.json needs no conversion; the marker
			// is kept, so later starts end here too.
			if (GetJobInfo(jobJustInProgress) != null)
				return;

			// An unreadable definition is ignored and the job is then treated as linear.
			IJobDefinition jobDef = null;
			string jobDefFile = Path.Combine(jobJustInProgress, "JobDefinition.fcjob");
			if (File.Exists(jobDefFile))
			{
				try
				{
					jobDef = JobDefinition.LoadFromXElement(XDocument.Load(jobDefFile).Root);
				}
				catch { }
			}

			// Writes the properties a converted job needs, using the folder name as the job name,
			// marking it generated and setting a fixed AppVersion.
			PropertyMap jobProps = new PropertyMap();
			jobProps.SetString("Name", Path.GetFileName(jobJustInProgress));
			jobProps.SetBool("IsGeneratedName", true);
			jobProps.SetString("UID", Guid.NewGuid().ToString());
			if (jobDef != null)
				jobProps.SetString("JobDefinition", jobDef.Name);
			jobProps.SetInt("FormatVersion", 1);
			jobProps.SetString("AppName", "FiberChekPRO");
			jobProps.SetString("AppVersion", "1.9");
			jobProps.WriteJSON(Path.Combine(jobJustInProgress, "JobProperties.json"));

			PropertyMap testResults = new PropertyMap();
			PropertyMap labels = new PropertyMap();
			string testResultsFile = Path.Combine(jobJustInProgress, "TestResults.json");
			string labelsFile = Path.Combine(jobJustInProgress, "Labels.json");
			// Linear jobs always get fresh TestResults.json and Labels.json built from their .fcir
			// files; grid jobs are indexed only when TestResults.json is missing.
			if (jobDef == null)
			{
				IndexJobDir(jobJustInProgress, testResults, labels);

				testResults.WriteJSON(testResultsFile);
				labels.WriteJSON(labelsFile);

				DefaultTestLabelProvider ltLabelProvider = new DefaultTestLabelProvider(_userInfoStore);
				ltLabelProvider.PersistenceFile = Path.Combine(jobJustInProgress, "LabelProvider.json");
			}
			else
			{
				if (!File.Exists(testResultsFile))
				{
					IndexJobDir(jobJustInProgress, testResults, labels);
					testResults.WriteJSON(testResultsFile);
				}
			}

			// The converted folder is copied into the work-in-progress directory under its old
			// folder name, unless a valid job already sits there.
			string newJobFolder = Path.Combine(_wipDir, Path.GetFileName(jobJustInProgress));
			if (GetJobInfo(newJobFolder) != null)
				return;
			
			MiscUtils.CopyDirectory(jobJustInProgress, newJobFolder, true);
		}

		/// <summary>
		/// Shows a message, then deserializes each .fcir file whose name is an integer and records
		/// its pass state and fiber name under that index. Progress goes out through
		/// ImportJobProgress, so import listeners also see this work.
		/// </summary>
		void IndexJobDir(string jobDir, IPropertyMap testResults, IPropertyMap labels)
		{
			string message = "UpdateJobInProgressMessage".Localize(FCProAppInfo.AppName);
			_msgBoxSvc.Show(message);

			RaiseImportJobProgress(ImportJobStatus.Started, 0);

			var files = Directory.GetFiles(jobDir, "*.fcir");
			int fileCount = files.Length;
			int processCount = 0;

			foreach (var file in files)
			{
				CombinedInspectionResult result = null;
				try
				{
					int testIndex;
					// Files that fail to deserialize, throw, or have non-numeric names are skipped
					// but still count toward progress.
					if (CombinedInspectionResult.Deserialize(file, out result) && Int32.TryParse(Path.GetFileNameWithoutExtension(file), out testIndex))
					{
						testResults.SetBool(testIndex.ToInvariantString(), result.CombinedEvaluation.PassesAll);
						labels.SetString(testIndex.ToInvariantString(), result.FiberName);
					}
				}
				catch { }

				// For example 4 files report 0.25, 0.5, 0.75 and 1.0; with no files the loop never
				// divides and only Started and Finished are raised.
				++processCount;
				RaiseImportJobProgress(ImportJobStatus.Unzipping, (double)processCount / fileCount);
			}

			RaiseImportJobProgress(ImportJobStatus.Finished, 1);
		}

		/// <summary>
		/// Maps keys from a job definition's info, case-insensitively, onto fixed field names, with
		/// several aliases per field. Unknown keys are dropped, and null is returned when nothing
		/// matched.
		/// </summary>
		static IUserInfo ParseUserInfo(IDictionary<string, string> jobInfo)
		{
			var result = new Dictionary<string, InfoField>();

			foreach (var pair in jobInfo)
			{
				switch (pair.Key.ToLower())
				{
				case "company":
				case "company name":
					// The first matching key wins; for example "Tech Name"=A followed by
					// "Operator"=B yields Operator=A.
					if (!result.ContainsKey("Company"))
						result.Add("Company", new InfoField { Name = "Company", Value = pair.Value });
					break;
				case "address":
					if (!result.ContainsKey("Address"))
						result.Add("Address", new InfoField { Name = "Address", Value = pair.Value });
					break;
				case "customer":
					if (!result.ContainsKey("Customer"))
						result.Add("Customer", new InfoField { Name = "Customer", Value = pair.Value });
					break;
				case "location":
					if (!result.ContainsKey("Location"))
						result.Add("Location", new InfoField { Name = "Location", Value = pair.Value });
					break;
				case "operator":
				case "tech name":
					if (!result.ContainsKey("Operator"))
						result.Add("Operator", new InfoField { Name = "Operator", Value = pair.Value });
					break;
				case "operator id":
				case "tech id":
					if (!result.ContainsKey("Operator ID"))
						result.Add("Operator ID", new InfoField { Name = "Operator ID", Value = pair.Value });
					break;
				case "job id":
				case "work order id":
					if (!result.ContainsKey("Job ID"))
						result.Add("Job ID", new InfoField { Name = "Job ID", Value = pair.Value });
					break;
				case "cable id":
					if (!result.ContainsKey("Cable ID"))
						result.Add("Cable ID", new InfoField { Name = "Cable ID", Value = pair.Value });
					break;
				case "connector id":
					if (!result.ContainsKey("Connector ID"))
						result.Add("Connector ID", new InfoField { Name = "Connector ID", Value = pair.Value });
					break;
				case "comments":
				case "job comments":
					if (!result.ContainsKey("Job Comments"))
						result.Add("Job Comments", new InfoField { Name = "Job Comments", Value = pair.Value });
					break;
				}
			}

			if (result.Count > 0)
				return new UserInfo(result.Values);

			return null;
		}

		/// <summary>
		/// Reads TestResults.json into index-to-pass pairs, keeping only integer property names
		/// that hold booleans; for example {"0":true,"2":false,"x":true} gives {0:true, 2:false}.
		/// </summary>
		internal static IDictionary<int, bool> ParseTestResultsFile(string testResultsFile)
		{
			Dictionary<int, bool> testResults = new Dictionary<int, bool>();

			if (File.Exists(testResultsFile))
			{
				try
				{
					var props = new PropertyMap();
					props.ReadJSON(testResultsFile);

					foreach (var propName in props.PropertyNames)
					{
						int i;
						if (Int32.TryParse(propName, out i) && props.CanGetBool(propName))
						{
							bool flag = props.GetBool(propName);
							testResults[i] = flag;
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Warn("Exception reading TestResults.json.", ex);
				}
			}
			else
				Logger.Warn("TestResults.json file is missing");

			return testResults;
		}

		#endregion

		#region Post-member variable declaration

		static readonly ILogger Logger = LoggingService.GetLogger(typeof(JobWorkflowManager));

		#endregion

		#region Member variable

		/// <summary>
		/// Injected collaborators, set once in the constructor.
		/// </summary>
		IJobWorkflow _jobWorkflow;
		IUserInfoStore _userInfoStore;
		IJobDefinitionStore _labelGridStore;
		IMessageBoxService _msgBoxSvc;
		IUnityContainer _container;
		/// <summary>
		/// Root of all job folders; import targets must resolve inside it.
		/// </summary>
		string _wipDir;
		
		/// <summary>
		/// Set by GetExistingJobs and only reported in resume telemetry.
		/// </summary>
		int _lastWIPJobsCount;
		/// <summary>
		/// Transfer counters and cancel flag shared by export and import progress handling and
		/// reset at the start of each operation.
		/// </summary>
		long _totalTransferSize;
		long _prevBytesTransferred;
		long _cumulativeBytesTransferred;
		bool _cancelled;

		#endregion
	}

	#endregion
}
