/*
 * Reads stored sync settings and finds device archive folders that can be synced, runs a sync for
 * one device through the sync client, and sends a usage event describing that run. The constructor
 * takes one snapshot of the sync info and the device list, then subscribes to setup closing. A
 * committed top-level setup reloads the info and the enabled flag. SyncDevice attaches a temporary
 * status listener for the duration of the client run, then merges device data, masked paths,
 * runtime extras and the upload count into the tracked properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Application.StrataSync {
	public class StrataSyncManager : IStrataSyncManager, INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName) {
			var changeHandler = PropertyChanged;
			if (changeHandler != null) {
				changeHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public StrataSyncManager(IStrataSyncClient syncClient, IStrataSyncInfoStore ssInfoStore, IUserInfoStore userInfoStore, IReporting reportingSettings, IEventScope eventScope, IRuntimePropertyScope runtimeProps) {
			_syncClient = syncClient;
			_ssInfoStore = ssInfoStore;
			_userInfoStore = userInfoStore;
			_reportingSettings = reportingSettings;

			// A committed top-level setup close re-reads the sync info, so later syncs using the
			// stored snapshot pick up the new settings.
			eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed).AddHandler(OnSetupClosed);
			_ssInfo = _ssInfoStore.GetStrataSyncInfo();
			HadSuccessfulSync = _ssInfo.HadSuccessfulSync;
			IsStrataSyncEnabled = _ssInfo.IsStrataSyncEnabled;
			// The device scan reads _reportingSettings.Folder, so that field must already be
			// assigned when this line runs.
			_syncableDevices = GetSyncableDevices();
			_runtimeProps = runtimeProps;
		}

		/// <summary>
		/// Set only from the constructor snapshot and raises no change notification, unlike
		/// IsStrataSyncEnabled.
		/// </summary>
		public bool HadSuccessfulSync {
			get { return _hadSuccessfulSync; }
			private set { _hadSuccessfulSync = value; }
		}

		public bool IsStrataSyncEnabled {
			get { return _isSSEnabled; }
			private set {
				// Notifies only on a real change, so reloading an unchanged setting after setup
				// stays silent.
				if (_isSSEnabled != value) {
					_isSSEnabled = value;
					NotifyPropertyChanged("IsStrataSyncEnabled");
				}
			}
		}

		/// <summary>
		/// Gathers file paths depth-first: a folder's own files come before its subfolders' files,
		/// and a missing folder yields an empty list.
		/// </summary>
		private IList<string> ScanExistingFiles(string deviceRootDir) {
			IList<string> files = new List<string>();
			ScanExistingFiles(deviceRootDir, files);
			return files;
		}

		private static void ScanExistingFiles(string curFolder, IList<string> files) {
			if (!Directory.Exists(curFolder)) {
				return;
			}

			string[] existingFiles = Directory.GetFiles(curFolder);
			foreach (string file in existingFiles) {
				files.Add(file);
			}

			string[] subDirs = Directory.GetDirectories(curFolder);
			foreach (string subDir in subDirs) {
				ScanExistingFiles(subDir, files);
			}
		}

		/// <summary>
		/// A folder counts only if its name splits on underscores into exactly two parts and it
		/// holds StrataSync\DeviceInfo.json. For example, "ABC_123" passes, while "ABC" and
		/// "ABC_123_X" are skipped. A missing reporting folder gives an empty list.
		/// </summary>
		public IEnumerable<IStrataSyncDevice> GetSyncableDevices() {
			List<IStrataSyncDevice> syncableDevices = new List<IStrataSyncDevice>();
			if (Directory.Exists(_reportingSettings.Folder)) {
				foreach (string deviceFolder in Directory.EnumerateDirectories(_reportingSettings.Folder)) {
					DirectoryInfo dir = new DirectoryInfo(deviceFolder);
					string folderName = dir.Name;
					string[] parts = folderName.Split('_');
					if (parts.Count() == 2) {
						string infoFile = Path.Combine(deviceFolder, @"StrataSync\DeviceInfo.json");
						if (File.Exists(infoFile)) {
							StrataSyncDevice device = new StrataSyncDevice();
							device.readFromFile(infoFile);
							syncableDevices.Add(device);
						}
					}
				}
			}

			return syncableDevices;
		}

		public void SyncDevice(IStrataSyncDevice device, Action<SyncStatusEventArgs> syncStatusCallback) {
			SyncDevice(device, _ssInfo, syncStatusCallback);
		}

		/// <summary>
		/// Run returns a SyncResult, so the usage event is sent only after the sync has finished.
		/// </summary>
		public void SyncDevice(IStrataSyncDevice device, IStrataSyncInfo ssInfo, Action<SyncStatusEventArgs> syncStatusCallback) {
			Dictionary<string, string> props = new Dictionary<string, string>();
			props.Add("model", device.Model);
			props.Add("serialNo", device.SerialNo);
			props.Add("uniqueID", device.UniqueID);
			// A missing firmware version is reported as "NA" rather than left empty.
			props.Add("firmware", (device.FirmwareVersion != null) ? device.FirmwareVersion.ToString() : "NA");
			props.Add("syncTime", DateTime.Now.ToISO8601String());
			props.Add("lastSync", device.LastSuccessfulSync.ToISO8601String());
			props.Add("syncDir", SimplifyPath(device.ImportDirPath));

			// Subscribing before Run lets every status update from this run reach the callback.
			// Disposing right after detaches it before any later run.
			CallbackHelper callbackHelper = new CallbackHelper(_syncClient, syncStatusCallback);
			// The cast requires the concrete StrataSyncInfo type; any other IStrataSyncInfo
			// implementation throws InvalidCastException here.
			SyncResult syncRes = _syncClient.Run((StrataSyncInfo)ssInfo, device);
			callbackHelper.Dispose();
			Dictionary<string, string> extraProps = _runtimeProps.GetProperty<Dictionary<string, string>>("ImportViewSSProps");
			// Extras are added with Add, so a key that repeats a built-in one such as "model"
			// throws ArgumentException.
			if (extraProps != null) {
				foreach (KeyValuePair<string, string> extraProp in extraProps) {
					props.Add(extraProp.Key, extraProp.Value);
				}
			}
			else {
				props.Add("runFromImpView", "false");
			}
			// Holds the last TotalUploadCount seen during an UploadingFiles status, or 0 if none
			// arrived.
			props.Add("uploadCnt", callbackHelper.UploadCount.ToInvariantString());
			props.Add("result", syncRes.ToString());
			props.Add("accountID", ssInfo.TenantCode);
			ActivityMonitor.Instance.TrackEvent("StrataSync", "Sync Device", props, false);
		}

		/// <summary>
		/// Masks a leading archive folder first, otherwise the user profile folder,
		/// case-insensitively. With Folder set to C:\Data\Archives, C:\Data\Archives\ABC_1 becomes
		/// %Archives%\ABC_1. Escaping keeps backslashes from being read as regex syntax.
		/// </summary>
		private string SimplifyPath(string path) {
			path = Path.GetFullPath(path);
			Regex regex = new Regex("^" + Regex.Escape(Path.GetFullPath(_reportingSettings.Folder)), RegexOptions.IgnoreCase);
			if (regex.IsMatch(path)) {
				path = regex.Replace(path, @"%Archives%");
			}
			else {
				regex = new Regex("^" + Regex.Escape(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), RegexOptions.IgnoreCase);
				if (regex.IsMatch(path)) {
					path = regex.Replace(path, @"%UserProfile%");
				}
			}
			return path;
		}

		private void OnSetupClosed(SetupCloseEventArgs args) {
			// Only committed closes of a setup window with no parent trigger a reload.
			if (args.CommitChanges && args.Source.Parent == null) {
				_ssInfo = _ssInfoStore.GetStrataSyncInfo();
				IsStrataSyncEnabled = _ssInfo.IsStrataSyncEnabled;
			}
		}

		private class CallbackHelper : IDisposable {
			private IStrataSyncClient _syncClient;
			private Action<SyncStatusEventArgs> _callback;

			public CallbackHelper(IStrataSyncClient syncClient, Action<SyncStatusEventArgs> callback) {
				_syncClient = syncClient;
				_syncClient.SyncStatusUpdated += syncClient_SyncStatusUpdated;
				_callback = callback;
			}

			/// <summary>
			/// Forwards every status but updates the count only on UploadingFiles updates.
			/// </summary>
			void syncClient_SyncStatusUpdated(object sender, SyncStatusEventArgs e) {
				if (_callback != null) {
					_callback(e);
				}
				if (e.Status == SyncStatus.UploadingFiles) {
					UploadCount = e.TotalUploadCount;
				}
			}

			/// <summary>
			/// Nulling the fields makes a second Dispose do nothing.
			/// </summary>
			public void Dispose() {
				if (_syncClient != null) {
					_syncClient.SyncStatusUpdated -= syncClient_SyncStatusUpdated;
				}
				_syncClient = null;
				_callback = null;
			}

			public int UploadCount { get; set; }
		}

		private IStrataSyncInfoStore _ssInfoStore;
		private IUserInfoStore _userInfoStore;
		private IStrataSyncClient _syncClient;
		private IStrataSyncInfo _ssInfo;
		private IReporting _reportingSettings;
		private bool _hadSuccessfulSync;
		private bool _isSSEnabled;
		private IEnumerable<IStrataSyncDevice> _syncableDevices;
		private IRuntimePropertyScope _runtimeProps;

	}
}
