/*
 * Keeps an app-data folder of firmware packages for seven firmware families in step with a cloud
 * catalog, and exposes the merged result as a master catalog. Initialize copies packages from the
 * install folder into app data. It then writes a local catalog info JSON describing what is on
 * disk, merges that with the last saved cloud catalog JSON into a master catalog info JSON, and
 * loads the master catalog from it. CheckForUpdates fetches a fresh cloud catalog over REST and
 * redoes the merge. DownloadPackage fetches one package into app data and rebuilds both info
 * files. After each rebuild, the per-family update infos are refreshed in place. Initialize must
 * run first because it sets every folder and file path the other members use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber.Firmware;
using EVTARA.FIT.SST;
using RestSharp;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
	public class FirmwareCatalogManager : IFirmwareCatalogManager
	{
		private static ILogger Logger = LoggingService.GetLogger(typeof(FirmwareCatalogManager));

		/// <summary>
		/// Makes Initialize a one-time call; later calls return at once.
		/// </summary>
		private bool _isInitialized;
		private string _installCatDir;
		private string _appDataCatDir;
		private FirmwareCatalog _masterCatalog;
		private PropertyMap _masterCatalogInfo;
		private string _localCatalogInfoFile;
		private string _cloudCatalogInfoFile;
		private string _masterCatalogInfoFile;
		/// <summary>
		/// One entry per family, created once and then changed in place by UpdateUpdateInfos, so
		/// views bound to these objects receive PropertyChanged notifications.
		/// </summary>
		private FirmwarePackageUpdateInfo[] _packageUpdateInfos;

		/// <summary>
		/// The client, wait handle and result describe the single download in progress;
		/// DownloadPackage, the WebClient event handlers and CancelDownload all read and write
		/// them.
		/// </summary>
		private WebClientEx _webClient;
		private ManualResetEvent _downloadWaitHandle;
		private DownloadResult _downloadResult;

		/// <summary>
		/// Passed into the master catalog and held around every rebuild after a download or update
		/// check, so the two rebuild paths cannot interleave.
		/// </summary>
		private object _lock = new object();

		public FirmwareCatalogManager()
		{
			// Index i here matches index i of FirmwareFamilies and PackageDisplayNames, and
			// UpdateUpdateInfos relies on the same seven-slot alignment.
			_packageUpdateInfos = new FirmwarePackageUpdateInfo[7];
			for (int i = 0; i < 7; i++)
				_packageUpdateInfos[i] = new FirmwarePackageUpdateInfo(FirmwareFamilyUtils.FirmwareFamilies[i], FirmwareFamilyUtils.PackageDisplayNames[i]);

			// Wraps a list of the same objects, so later property changes on the array's elements
			// show through this read-only view.
			PackageUpdateInfos = new System.Collections.ObjectModel.ReadOnlyCollection<IFirmwarePackageUpdateInfo>(
				_packageUpdateInfos.Cast<IFirmwarePackageUpdateInfo>().ToList()
				);
        }

		public void Initialize()
		{
			if (_isInitialized)
				return;

			_installCatDir = Path.Combine(FCProEnvironment.InstallDirectory, "ResourceCatalog");
			_appDataCatDir = Path.Combine(FCProEnvironment.AppDataDirectory, "ResourceCatalog");
			_localCatalogInfoFile = Path.Combine(_appDataCatDir, "LocalCatalogInfo.json");
			_cloudCatalogInfoFile = Path.Combine(_appDataCatDir, "CloudCatalogInfo.json");
			_masterCatalogInfoFile = Path.Combine(_appDataCatDir, "MasterCatalogInfo.json");

			if (!Directory.Exists(_appDataCatDir))
				Directory.CreateDirectory(_appDataCatDir);

			// Step 1, copy factory-installed or user-installed packages to app data, if newer.
			bool packagesCopied = false;
			foreach (string packageName in FirmwareFamilyUtils.PackageNames)
			{
				// The |= operator evaluates every call, so each package is copied if needed even
				// after an earlier one already returned true.
				packagesCopied |= CopyIfNewerOrLocked(packageName);
			}

			// Step 2, build local catalog info file.
			if (packagesCopied || !File.Exists(_localCatalogInfoFile))
			{
				BuildLocalCatalogInfo();
				// Marking the flag after a local rebuild forces step 3 as well, so the master info
				// is never older than the local info it is built from.
				packagesCopied = true;
			}

			// Step 3, build master catalog info file.
			if (packagesCopied || !File.Exists(_masterCatalogInfoFile))
			{
				BuildMasterCatalogInfo();
			}
			else // Step 4, else open existing master catalog info file.
			{
				_masterCatalogInfo = new PropertyMap();
				SSTUtils.ReadJSON(_masterCatalogInfoFile, _masterCatalogInfo);
			}

			// Step 5, open master catalog.
			_masterCatalog = new FirmwareCatalog(_lock);
			// Loads from the in-memory map built or read above, with the app data folder as the
			// second argument, rather than re-reading the master info file.
			_masterCatalog.LoadFrom(_masterCatalogInfo, _appDataCatDir);

			UpdateUpdateInfos();

			_isInitialized = true;
		}

		public IFirmwareCatalog MasterCatalog
		{
			get { return _masterCatalog; }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<IFirmwarePackageUpdateInfo> PackageUpdateInfos { get; private set; }

		/// <summary>
		/// Returns Unknown without downloading when the master catalog has no package info for the
		/// family.
		/// </summary>
		public DownloadResult DownloadPackage(FirmwareFamily family, Action<double> progressCallback)
		{
			_downloadResult = DownloadResult.Unknown;

			IFirmwarePackageInfo packageInfo = _masterCatalog.GetPackageInfo(family);
			if (packageInfo == null)
			{
				Logger.Warn(string.Format("Package info for family {0} is null.", family));
				return _downloadResult;
			}

			return DownloadPackage(packageInfo, progressCallback);
		}


		public DownloadResult DownloadPackage(IFirmwarePackageInfo packageInfo, Action<double> progressCallback)
		{
			// Sets the TLS 1.2 protocol process-wide before the HTTPS download.
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
			
			 _downloadResult = DownloadResult.Unknown;

			if (packageInfo == null)
			{
				Logger.Warn("Package info is null.");
				return _downloadResult;
			}

			// NeedsDownload is set by Merge for revisions present only in the cloud catalog;
			// packages already on disk are refused here with Unknown.
			if (!packageInfo.NeedsDownload)
			{
				Logger.Warn(string.Format("Package rev {0} for family {1} does not need to be downloaded.", packageInfo.Revision, packageInfo.Family));
				return _downloadResult;
			}

			Uri uri = new Uri(packageInfo.RemotePath);
			Logger.Debug("Downloading firmware package. Family: {0}, Version: {1}, Url: {2}", packageInfo.Family, packageInfo.DisplayVersion, packageInfo.RemotePath);

			// The package lands in a temp file first and reaches the catalog folder only after a
			// successful download.
			string tempFile = Path.GetTempFileName();
			_downloadWaitHandle = new ManualResetEvent(false);

			try
			{
				_webClient = new WebClientEx();
				_webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
				_webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
				_webClient.TimedOut += webClient_TimedOut;

				// The progress callback travels as the async user state and is read back in
				// webClient_DownloadProgressChanged; the last argument is a 10 000 ms timeout.
				_webClient.DownloadFileAsync(uri, tempFile, progressCallback, (int)TimeSpan.FromSeconds(10).TotalMilliseconds);
				// Blocks the calling thread until webClient_DownloadFileCompleted sets the handle.
				_downloadWaitHandle.WaitOne();
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("Exception downloading file from {0}", uri), e);
				_downloadResult = DownloadResult.Error_Other;
			}
			finally
			{
				_webClient.DownloadProgressChanged -= webClient_DownloadProgressChanged;
				_webClient.DownloadFileCompleted -= webClient_DownloadFileCompleted;
				_webClient.TimedOut -= webClient_TimedOut;
				_webClient.Dispose();
				_webClient = null;
				_downloadWaitHandle = null;
			}
			
			// Unknown after the wait means no handler or exception recorded a failure. For
			// example, a timeout leaves Error_LostConnection here, and a cancel leaves
			// UserCancelled.
			if (_downloadResult == DownloadResult.Unknown)
				_downloadResult = DownloadResult.Success;

			Logger.Debug("Download result: {0}", _downloadResult);

			if (_downloadResult != DownloadResult.Success)
			{
				File.Delete(tempFile);
			}
			else
			{
				lock (_lock)
				{
					// The stored file takes the last path segment of the remote URL, overwriting
					// any file of that name.
					string destFile = Path.Combine(_appDataCatDir, Path.GetFileName(packageInfo.RemotePath));
					File.Copy(tempFile, destFile, true);
					File.Delete(tempFile);

					// Rebuild local and master catalog info files.
					BuildLocalCatalogInfo();
					BuildMasterCatalogInfo();

					// Reload the master catalog.
					ReloadMasterCatalog();

					UpdateUpdateInfos();
				}
			}

			// Usage tracking runs after the result is final, and its errors are swallowed so they
			// cannot change what is returned.
			try
			{
				Dictionary<string, string> dict = new Dictionary<string, string>();
				dict.Add("fam", packageInfo.Family.ToString());
				dict.Add("ver", packageInfo.DisplayVersion);
				dict.Add("rev", packageInfo.Revision.ToInvariantString());
				dict.Add("fr", packageInfo is IFactoryResetPackageInfo ? "1" : "0");
				dict.Add("res", _downloadResult.ToString());

				// If the progressCallback is the method in the Firmware Catalog Setup, we should log it so we know if the Firmware was 
				// downloaded from the first go (during software setup) or if the firmware didn't download at setup and from other method
				if (progressCallback != null)
				{
					// The fwcs flag is 1 only when the callback's method is declared on
					// FirmwareCatalogSetup; with no callback the flag is omitted.
					var parentCallingType = progressCallback.Method.DeclaringType;
					var wasFromSoftwareSetup = parentCallingType == typeof(FirmwareCatalogSetup);

					dict.Add("fwcs", wasFromSoftwareSetup ? "1" : "0");
				}

				ActivityMonitor.Instance.TrackEvent("Software Setup", "Download Firmware", dict, false);
			}
			catch { }

			return _downloadResult;
		}

		private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			Action<double> progressCallback = e.UserState as Action<double>;
			if (progressCallback == null)
				return;

			// Stays NaN when the total size is unknown (zero or negative); otherwise, for example,
			// 5 MB received of 20 MB gives 0.25.
			double fractionComplete = double.NaN;
			if (e.TotalBytesToReceive > 0)
				fractionComplete = (double)e.BytesReceived / (double)e.TotalBytesToReceive;

			progressCallback(fractionComplete);
		}

		private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// An earlier UserCancelled or Error_LostConnection is kept, so only an unexplained
			// error becomes Error_Other; the handle is set in every case to release
			// DownloadPackage.
			if (_downloadResult != DownloadResult.UserCancelled &&
				_downloadResult != DownloadResult.Error_LostConnection && 
				e.Error != null)
			{
				_downloadResult = DownloadResult.Error_Other;
				Logger.Error("Error downloading file.", e.Error);
			}

			if (_downloadWaitHandle != null)
				_downloadWaitHandle.Set();
		}

		private void webClient_TimedOut(object sender, EventArgs e)
		{
			// Only records the reason; the wait is released by DownloadFileCompleted, which keeps
			// this value.
			_downloadResult = DownloadResult.Error_LostConnection;
			Logger.Warn("File download timed out.");
		}

		public void CancelDownload()
		{
			if (_webClient != null)
			{
				Logger.Debug("User cancelled.");
				// Set before CancelAsync so the completed handler sees UserCancelled and does not
				// replace it.
				_downloadResult = DownloadResult.UserCancelled;
				_webClient.CancelAsync();
			}
		}

		/// <summary>
		/// Returns true when the install copy was written over the app-data copy. A .locked.fwp
		/// file is used in place of the plain .fwp on either side. A locked source counts as
		/// int.MaxValue and is copied to the locked destination name, so it wins even when both
		/// sides are locked, and is then recopied on every start. A locked destination without a
		/// locked source counts as int.MaxValue and is never replaced. Otherwise, for example,
		/// source rev 12 and destination rev 10 means a copy.
		/// </summary>
		private bool CopyIfNewerOrLocked(string packageName)
		{
			string sourceFwPackage = Path.Combine(_installCatDir, packageName + ".fwp");
			string destFwPackage = Path.Combine(_appDataCatDir, packageName + ".fwp");

			string sourceFwPackageLocked = Path.Combine(_installCatDir, packageName + ".locked.fwp");
			string destFwPackageLocked = Path.Combine(_appDataCatDir, packageName + ".locked.fwp");

			bool sourceIsLocked = false;
			bool destIsLocked = false;
			if (File.Exists(sourceFwPackageLocked))
			{
				sourceIsLocked = true;
				sourceFwPackage = sourceFwPackageLocked;
			}
			if (File.Exists(destFwPackageLocked))
			{
				destIsLocked = true;
				destFwPackage = destFwPackageLocked;
			}

			int sourceRev = FirmwarePackageBase.GetPackageRevision(sourceFwPackage);
			int destRev = FirmwarePackageBase.GetPackageRevision(destFwPackage);

			if (sourceIsLocked)
			{
				sourceRev = int.MaxValue;
				destFwPackage = destFwPackageLocked;
			}
			else if (destIsLocked)
			{
				destRev = int.MaxValue;
			}

			if (sourceRev > destRev)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(destFwPackage));
				File.Copy(sourceFwPackage, destFwPackage, true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Copies only when the source revision is strictly higher, but creates the destination
		/// folder either way; returns whether a copy was made.
		/// </summary>
		private bool CopyIfNewer(string sourcePackage, string destPackage)
		{
			int sourceRev = FirmwarePackageBase.GetPackageRevision(sourcePackage);
			int destRev = FirmwarePackageBase.GetPackageRevision(destPackage);

			Directory.CreateDirectory(Path.GetDirectoryName(destPackage));
			if (sourceRev > destRev)
				File.Copy(sourcePackage, destPackage, true);

			return sourceRev > destRev;
		}

		/// <summary>
		/// Rewrites the local info file from the .fwp and .frp files in app data. The
		/// IsFactoryResetPackage flag in each package's info decides which info type is built.
		/// </summary>
		private void BuildLocalCatalogInfo()
		{
			// Add all packages from the app data folder.
			FirmwareCatalog diskCatalog = new FirmwareCatalog();
			foreach (string packageFile in Directory.GetFiles(_appDataCatDir, "*.fwp").Concat(Directory.GetFiles(_appDataCatDir, "*.frp")))
			{
				IPropertyMap pkgInfoMap = FirmwarePackageBase.GetPackageInfo(packageFile);
				FirmwarePackageInfoBase pkgInfo = null;
				if (pkgInfoMap.GetBool("IsFactoryResetPackage"))
				{
					pkgInfo = new SCFFactoryResetPackageInfo(pkgInfoMap);
				}
				else
				{
					pkgInfo = new SCFFirmwarePackageInfo(pkgInfoMap);
				}
				pkgInfo.LocalPath = packageFile;
				diskCatalog.GetPackageInfosList(pkgInfo.Family).Add(pkgInfo);
			}

			foreach (FirmwareFamily family in FirmwareFamilyUtils.FirmwareFamilies)
			{
				// Let's say our catalog on disk has both 8.19 and 8.29.
				// Lock is applied to 8.19 only.
				// The correct result should be 8.19 only.
				IList<IFirmwarePackageInfo> pkgInfosList = diskCatalog.GetPackageInfosList(family);
				// Factory reset packages are left out of both the lock test and the removal, so
				// they survive beside a locked firmware package.
				if (pkgInfosList.Any(p => !(p is IFactoryResetPackageInfo) && p.IsLocked))
				{
					for (int i = pkgInfosList.Count - 1; i >= 0; i--)
					{
						IFirmwarePackageInfo pkgInfo = pkgInfosList[i];
						if (!(pkgInfo is IFactoryResetPackageInfo) && !pkgInfo.IsLocked)
							pkgInfosList.RemoveAt(i);
					}
				}
			}

			diskCatalog.WriteToFile(_localCatalogInfoFile);
		}

		/// <summary>
		/// Starts from the local info file. Families with no cloud entries, or all families when
		/// there is no cloud file, keep their local list unchanged. Otherwise firmware is merged
		/// keeping the three newest revisions, and factory reset packages keeping the newest one.
		/// The result replaces _masterCatalogInfo and is written to disk.
		/// </summary>
		private void BuildMasterCatalogInfo()
		{
			FirmwareCatalog localCatalog = new FirmwareCatalog(_localCatalogInfoFile);

			if (File.Exists(_cloudCatalogInfoFile))
			{
				FirmwareCatalog cloudCatalog = new FirmwareCatalog(_cloudCatalogInfoFile);

				foreach (FirmwareFamily family in FirmwareFamilyUtils.FirmwareFamilies)
				{
					List<IFirmwarePackageInfo> pkgInfos = cloudCatalog.GetPackageInfos(family).ToList();
					if (pkgInfos.Count > 0)
					{
						List<IFirmwarePackageInfo> cloudPackages = pkgInfos.Where(p => !(p is IFactoryResetPackageInfo)).ToList();
						List<IFactoryResetPackageInfo> cloudFrPackages = pkgInfos.OfType<IFactoryResetPackageInfo>().ToList();
						IList<IFirmwarePackageInfo> localPackages = localCatalog.GetPackageInfosList(family);
						List<IFirmwarePackageInfo> diskPackages = localPackages.Where(p => !(p is IFactoryResetPackageInfo)).ToList();
						List<IFactoryResetPackageInfo> diskFrPackages = localPackages.OfType<IFactoryResetPackageInfo>().ToList();

						IList<IFirmwarePackageInfo> packages = Merge(cloudPackages, diskPackages, 3);
						IList<IFirmwarePackageInfo> frPackages = Merge(cloudFrPackages, diskFrPackages, 1);

						localPackages.Clear();
						localPackages.AddRange(packages);
						localPackages.AddRange(frPackages);
					}
				}
			}

			_masterCatalogInfo = new PropertyMap();
			localCatalog.CopyTo(_masterCatalogInfo);
			SSTUtils.WriteJSON(_masterCatalogInfo, _masterCatalogInfoFile);
		}

		/// <summary>
		/// A locked non-factory-reset disk package is returned alone. Otherwise disk and cloud
		/// entries are joined by revision, with the disk entry kept on a tie and cloud-only entries
		/// flagged NeedsDownload. Example: disk 10 and 12, cloud 12, 14 and 15, keepCount 3 gives
		/// 15 and 14 (to download) and 12 (disk).
		/// </summary>
		private IList<IFirmwarePackageInfo> Merge(IEnumerable<IFirmwarePackageInfo> cloudList, IEnumerable<IFirmwarePackageInfo> masterList, int keepCount)
		{
			// A locked package takes precedence over other packages.
			IFirmwarePackageInfo lockedPackage = masterList.FirstOrDefault(p => !(p is IFactoryResetPackageInfo) && p.IsLocked);
			if (lockedPackage != null)
				return new List<IFirmwarePackageInfo> { lockedPackage };

			Dictionary<int, IFirmwarePackageInfo> packageDict =
				masterList.ToDictionary(p => p.Revision);

			foreach (IFirmwarePackageInfo packageInfo in cloudList)
			{
				if (!packageDict.ContainsKey(packageInfo.Revision))
				{
					((FirmwarePackageInfoBase)packageInfo).NeedsDownload = true;
					packageDict.Add(packageInfo.Revision, packageInfo);
				}
			}

			return packageDict.Values.OrderByDescending(p => p.Revision).Take(keepCount).ToList();
		}

		private void ReloadMasterCatalog()
		{
			// Reloads into the existing object, so anyone holding MasterCatalog sees the new
			// contents.
			_masterCatalog.LoadFrom(_masterCatalogInfo, _appDataCatDir);
		}

		/// <summary>
		/// Compares one local and one cloud package per family as read from the two info files.
		/// </summary>
		private void UpdateUpdateInfos()
		{
			FirmwareCatalog localCatalog = new FirmwareCatalog(_localCatalogInfoFile);
			FirmwareCatalog cloudCatalog = new FirmwareCatalog(_cloudCatalogInfoFile);

			for (int i = 0; i < 7; i++)
			{
				FirmwareFamily family = FirmwareFamilyUtils.FirmwareFamilies[i];
				IFirmwarePackageInfo localPkg = localCatalog.GetPackageInfo(family);
				IFirmwarePackageInfo cloudPkg = cloudCatalog.GetPackageInfo(family);
				FirmwarePackageUpdateInfo pkgUpdateInfo = _packageUpdateInfos[i];

				int localRev = 0;
				int cloudRev = 0;
				double cloudSize = 0;

				bool isLocked = false;
				if (localPkg != null)
				{
					pkgUpdateInfo.LocalDisplayVersion = localPkg.DisplayVersion;
					localRev = localPkg.Revision;

					isLocked = localPkg.IsLocked;
					// A locked local package counts as int.MaxValue and hides the cloud version,
					// so NeedsDownload stays false for it.
					if (isLocked)
						localRev = int.MaxValue;
				}
				else
					pkgUpdateInfo.LocalDisplayVersion = "NA".Localize();

				if (cloudPkg != null && !isLocked)
				{
					pkgUpdateInfo.CloudDisplayVersion = cloudPkg.DisplayVersion;
					cloudRev = cloudPkg.Revision;
					cloudSize = cloudPkg.SizeMB;
				}
				else
					pkgUpdateInfo.CloudDisplayVersion = "NA".Localize();

				// For example, local rev 10 with cloud rev 12 at 45.3 MB gives NeedsDownload true
				// and a size text built from "45.3" in the current culture; with no local package,
				// localRev stays 0.
				pkgUpdateInfo.NeedsDownload = cloudRev > localRev;

				if (pkgUpdateInfo.NeedsDownload && cloudSize > 0)
				{
					string sizeText = string.Format(MainThread.CurrentCulture, "{0:f1}", cloudSize);
					pkgUpdateInfo.Size = "{#} MB".Localize(sizeText);
				}
				else
				{
					pkgUpdateInfo.Size = "NA".Localize();
				}
			}
		}

		/// <summary>
		/// Any failure, including a bad response, is logged as a warning and not thrown. A response
		/// code other than OK leaves every file and the catalog unchanged. The local info is not
		/// rebuilt because the files on disk have not changed.
		/// </summary>
		public void CheckForUpdates()
		{
			try
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				Logger.Debug("Calling FirmwareService...");

				const string defaultBaseUri = "https://firmware-service.example/";

				// The configured FirmwareServiceBaseUrl setting overrides the built-in base
				// address unless it is empty or whitespace.
				string baseUri = FCProEnvironment.GetString("FirmwareServiceBaseUrl");
				if (string.IsNullOrWhiteSpace(baseUri))
					baseUri = defaultBaseUri;

				var client = new RestClient(baseUri);
				var request = new RestRequest(Method.GET);

				request.Resource = "firmwaresvc/v2/catalog";
                PopulateUpdateRequest(request);
				IRestResponse response = client.Execute(request);
				Logger.Debug("Http status code: " + response.StatusCode);
				PropertyMap jsonResponse = new PropertyMap();
				SSTUtils.ReadJSONString(response.Content, jsonResponse);

				string responseCode = jsonResponse.GetString("responseCode");
				Logger.Debug("Response code: " + responseCode);

				if (responseCode == "OK")
				{
					lock (_lock)
					{
						PropertyMap cloudCatalogInfo = new PropertyMap();
						// Only the result object of the response is stored as the cloud catalog
						// info.
						cloudCatalogInfo.CopyFrom(jsonResponse.GetPropertyMap("result"));
						SSTUtils.WriteJSON(cloudCatalogInfo, _cloudCatalogInfoFile);
						BuildMasterCatalogInfo();
						ReloadMasterCatalog();
						UpdateUpdateInfos();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Warn("Error checking for firmware updates.", ex);
			}
		}

        /// <summary>
        /// The app name and version are always sent. The pre-release flag is added only when
        /// AcceptPreReleaseUpdates is on, and the user name only on an internal machine.
        /// </summary>
        private void PopulateUpdateRequest(RestRequest request)
        {
            const string appName = "FCPro";

            request.AddQueryParameter("appName", appName);
            request.AddQueryParameter("appVersion", FCProEnvironment.AppVersion.ToString());

            if (FCProAppInfo.AcceptPreReleaseUpdates)
            {
                request.AddQueryParameter("acceptPreReleaseUpdates", "true");
            }

            if (FCProAppInfo.IsInternalMachine)
            {
                request.AddQueryParameter("userName", Environment.UserName);
            }
        }
	}

	/// <summary>
	/// Display row for one firmware family. The LocalDisplayVersion, CloudDisplayVersion,
	/// NeedsDownload and Skip setters raise PropertyChanged only when the value actually changes.
	/// </summary>
	public class FirmwarePackageUpdateInfo : IFirmwarePackageUpdateInfo, System.ComponentModel.INotifyPropertyChanged
	{
		private string _localDisplayVersion;
		private string _cloudDisplayVersion;
		private bool _needsDownload;
        private bool _skip;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		public FirmwarePackageUpdateInfo(FirmwareFamily family, string displayName)
		{
			Family = family;
			DisplayName = displayName;

			// Both versions show the localized "NA" until UpdateUpdateInfos fills them in.
			_localDisplayVersion = _cloudDisplayVersion = "NA".Localize();
			_needsDownload = false;
		}

		public FirmwareFamily Family
		{
			get;
			private set;
		}

		public string DisplayName
		{
			get;
			private set;
		}

		public string Size
		{
			get;
			set;
		}

		public string LocalDisplayVersion
		{
			get { return _localDisplayVersion; }
			set
			{
				if (_localDisplayVersion != value)
				{
					_localDisplayVersion = value;
					NotifyPropertyChanged("LocalDisplayVersion");
				}
			}
		}

		public string CloudDisplayVersion
		{
			get { return _cloudDisplayVersion; }
			set
			{
				if (_cloudDisplayVersion != value)
				{
					_cloudDisplayVersion = value;
					NotifyPropertyChanged("CloudDisplayVersion");
				}
			}
		}

		public bool NeedsDownload
		{
			get { return _needsDownload; }
			set
			{
				if (_needsDownload != value)
				{
					_needsDownload = value;
					NotifyPropertyChanged("NeedsDownload");
				}
			}
		}

        public bool Skip
        {
            get { return _skip; }
            set
            {
                if (_skip != value)
                {
                    _skip = value;
                    NotifyPropertyChanged("Skip");
                }
            }
        }
	}

	/// <summary>
	/// Progress report for a firmware update. Properties can be set only through the constructors,
	/// and the three-argument form passes a null StatusText.
	/// </summary>
	public class FirmwareUpdateProgressEventArgs : EventArgs
	{
		public FirmwareUpdateProgressEventArgs()
		{
		}

		public FirmwareUpdateProgressEventArgs(FirmwareUpdateState state, double? fractionComplete, FirmwareUpdateResult result)
			: this(state, fractionComplete, result, null)
		{
		}
	
		public FirmwareUpdateProgressEventArgs(FirmwareUpdateState state, double? fractionComplete, FirmwareUpdateResult result, string statusText)
		{
			this.State = state;
			this.FractionComplete = fractionComplete;
			this.Result = result;
			this.StatusText = statusText;
		}

		public FirmwareUpdateState State { get; private set; }
		public string StatusText { get; private set; }
		public double? FractionComplete { get; private set; }
		public FirmwareUpdateResult Result { get; private set; }
	}
}
