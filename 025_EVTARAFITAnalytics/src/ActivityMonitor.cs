/*
 * Turns application events, page views, timings, sessions and errors into ActivityInfo hits and
 * hands them to an HttpRequestManager for sending. Startup must run first: it copies settings onto
 * the manager and reloads hits left from earlier runs. When a config URL is set, it holds new hits
 * in a pre-config queue while a thread-pool job resolves the endpoint and filter and then drains
 * that queue. Each hit is built by NewActivityInfo, which stamps the shared parameters, and goes
 * through Enqueue under a lock shared with that job. Static helpers encode label dictionaries as
 * escaped key/value strings and decode them again.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace EVTARA.FIT.Analytics
{
	public class ActivityMonitor
	{
		/// <summary>
		/// Process-wide instance; the public constructor still allows separate monitors, each with
		/// its own state.
		/// </summary>
		public static readonly ActivityMonitor Instance = new ActivityMonitor();
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(ActivityMonitor));

		/// <summary>
		/// Separates the pairs in a label string; KVPKVPDelim separates a key from its value inside
		/// one pair.
		/// </summary>
		private const char KVPDelim = '~';
		private const char KVPKVPDelim = '_';

		private HttpRequestManager _httpMgr;
		private AnalyticsConfig    _config;
		private bool               _started;
		private bool               _configured;
		/// <summary>
		/// Created only when a config URL is set; holds hits until BackgroundConfigure sets
		/// _configured.
		/// </summary>
		private Queue<ActivityInfo> _preConfigQueue;
		private bool               _isEnabled = true;
		/// <summary>
		/// Guards _configured, the pre-config queue and the hand-off to _httpMgr between callers
		/// and BackgroundConfigure.
		/// </summary>
		private object             _lock = new object();

		public ActivityMonitor()
		{
			IsEnabled = true;
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				// Logs only on a real change, so repeated sets stay quiet.
				if (_isEnabled != value)
				{
					_isEnabled = value;
					Logger.Debug("ActivityMonitor " + (_isEnabled ? "enabled" : "disabled"));
				}
			}
		}

		public void Startup(AnalyticsConfig config)
		{
			Logger.Debug("ActivityMonitor Startup");

			if (config == null)
			{
				throw new ArgumentNullException("config");
			}

			// Shutdown clears _started, so a stopped monitor can be started again.
			if (_started)
			{
				throw new InvalidOperationException("Already started!");
			}

			_config = config;

			_httpMgr = new HttpRequestManager();

			var backlog = GetBacklog();

			// Without a config URL the configured destination is used as is and hits go straight
			// to the manager.
			if (_config.ConfigUrl == null)
			{
				_configured = true;
			}
			else
			{
				_preConfigQueue = new Queue<ActivityInfo>();
				// The queue exists before the job is queued, so Enqueue calls made before the job
				// finishes land in it.
				ThreadPool.QueueUserWorkItem(BackgroundConfigure, _config.ConfigUrl);
			}

			_httpMgr.FailedSendRetryInterval = _config.FailedSendRetryInterval;
			_httpMgr.FailedSendRetryMaxCount = _config.FailedSendRetryMaxCount;
			_httpMgr.CheckInternetInterval = _config.CheckInternetInterval;
			_httpMgr.QueueLengthLimit = _config.QueueLengthLimit;
			_httpMgr.UserAgent = _config.UserAgent;
			_httpMgr.StorageFolder = _config.StorageFolder;

			foreach (var info in backlog)
			{
				// Backlog hits pass false for the write flag; while configuration is pending they
				// wait in the pre-config queue like new hits and are later passed on with true.
				Enqueue(info, false);
			}

			// Set last, so Track calls made during Startup are dropped by CheckState.
			_started = true;
		}

		/// <summary>
		/// Collects hits from earlier runs: every parsable line of the backlog file, which is then
		/// deleted, followed by the storage folder's .txt files, one hit per file.
		/// </summary>
		private IEnumerable<ActivityInfo> GetBacklog()
		{
			IList<ActivityInfo> infos = new List<ActivityInfo>();

			if (File.Exists(_config.BacklogStorageFile))
			{
				var infos1 = new List<ActivityInfo>();

				string[] lines = new string[0];

				try
				{
					lines = File.ReadAllLines(_config.BacklogStorageFile);
				}
				catch (Exception ex)
				{
					Logger.Error(String.Format("Failed to read backlog file \"{0}\"", _config.BacklogStorageFile), ex);
				}

				foreach (var line in lines)
				{
					try
					{
						infos1.Add(ActivityInfo.FromPersistentString(line));
					}
					catch (Exception ex)
					{
						// A bad line is logged and skipped; the remaining lines still load.
						Logger.Warn("{0} error parsing ActivityInfo from line \"{1}\"", ex.GetType().Name, line);
					}
				}

				infos.AddRange(infos1);

				try
				{
					File.Delete(_config.BacklogStorageFile);
				}
				catch (Exception ex)
				{
					Logger.Error(String.Format("Failed to delete backlog file \"{0}\"", _config.BacklogStorageFile), ex);
				}
			}

			// When StorageFolder exists its result is added to the backlog-file entries.
			if (Directory.Exists(_config.StorageFolder))
			{
				var infos2 = new List<ActivityInfo>();

				var infoFilesPath = Directory.GetFiles(_config.StorageFolder, "*.txt");

				foreach (var infoFilePath in infoFilesPath)
				{
					string line = null;

					ActivityInfo info1 = null;

					try
					{
						line = File.ReadAllText(infoFilePath);
					}
					catch (Exception ex)
					{
						Logger.Warn(String.Format("Failed to read ActivityInfo file \"{0}\"", infoFilePath), ex);
					}

					if (line != null)
					{
						try
						{
							info1 = ActivityInfo.FromPersistentString(line);
						}
						catch (Exception ex)
						{
							Logger.Warn("{0} error parsing ActivityInfo from line \"{1}\"", ex.GetType().Name, line);
						}
					}

					if (info1 != null)
					{
						// Hits older than seven days have their file deleted and are not resent;
						// files that could not be read or parsed stay on disk.
						if ((DateTime.UtcNow - info1.Timestamp).TotalDays > 7)
						{
							try
							{
								File.Delete(infoFilePath);
							}
							catch (Exception ex)
							{
								Logger.Warn(String.Format("Failed to delete ActivityInfo file \"{0}\"", infoFilePath), ex);
							}
						}
						else
						{
							infos2.Add(info1);
						}
					}
				}

				// Oldest first, so the cap below keeps the newest hits.
				infos2 = infos2.OrderBy(i => i.Timestamp).ToList();

				// Keeps the last QueueLengthLimit entries: 5 files with a limit of 3 copy indexes
				// 2 to 4. Backlog-file entries are not counted against the limit.
				if (infos2.Count > _config.QueueLengthLimit)
				{
					var newInfos = new ActivityInfo[_config.QueueLengthLimit];
					infos2.CopyTo(infos2.Count - newInfos.Length, newInfos, 0, newInfos.Length);

					infos = infos.Concat(newInfos).ToList();
				}
				else
				{
					infos = infos.Concat(infos2).ToList();
				}
			}

			return infos;
		}

		public void Shutdown(int waitTimeout)
		{
			// Returns at once when not started, so TrackCrash can call it in any state.
			if (!_started) return;

			Logger.Debug("ActivityMonitor Shutdown");

			_httpMgr.Shutdown(waitTimeout);

			_started = false;
			// Replacing the manager reference lets a pending BackgroundConfigure see a different
			// _httpMgr and leave its queue undrained.
			_httpMgr = null;
			_config  = null;
		}

		public int QueueCount
		{
			get
			{
				// Reports 0 before Startup and after Shutdown.
				if (_httpMgr != null && _httpMgr.ThreadProcQueue != null)
				{
					return _httpMgr.ThreadProcQueue.Count;
				}
				return 0;
			}
		}

		public void StartSession()
		{
			Logger.Debug("ActivityMonitor StartSession");

			if (!CheckState()) return;

			var info = NewActivityInfo();
			info.SetParam("sc", "start");

			Enqueue(info);
		}

		public void EndSession()
		{
			Logger.Debug("ActivityMonitor EndSession");

			if (!CheckState()) return;

			var info = NewActivityInfo();
			info.SetParam("sc", "end");

			Enqueue(info);
		}

		public void TrackEvent(string category, string action, IDictionary<string,string> labelProps, bool isNonInteractive = false)
		{
			// Matching events are dropped before a label is built. The filter is set only after
			// BackgroundConfigure fetches it, so earlier events pass; the string overload and the
			// helpers that call it directly never consult it.
			if (_config.Filter != null && _config.Filter.IsMatch(category, action, labelProps))
            {
				return;
            }

			TrackEvent(category, action, GetKVPLabelString(labelProps), isNonInteractive);
		}

		public void TrackEvent(string category, string action, string label, bool isNonInteractive = false)
		{
			Logger.Debug("ActivityMonitor TrackEvent: {0}, {1}, {2}", category, action, label);

			if (!CheckState()) return;

			var info = NewActivityInfo();
			info.SetParam("t", "event");

			// A blank category, action or label is left out rather than sent empty.
			if (!String.IsNullOrWhiteSpace(category))
			{
				info.SetParam("ec", category);
			}

			if (!String.IsNullOrWhiteSpace(action))
			{
				info.SetParam("ea", action);
			}

			if (!String.IsNullOrWhiteSpace(label))
			{
				info.SetParam("el", label);
			}

			if (isNonInteractive)
			{
				info.SetParam("ni", "1");
			}

			Enqueue(info);
		}

		public void TrackAppInstall(bool isReinstall = false)
		{
			Dictionary<string, string> labelProps = new Dictionary<string, string>();

			// Pairs are flattened by GetKVPLabelString; tss is local time in invariant-culture
			// format.
			labelProps.Add("tss", DateTime.Now.ToString(CultureInfo.InvariantCulture));
			labelProps.Add("os", ComputerInfo.OS);
			labelProps.Add("ci", ComputerInfo.Mfg + " " + ComputerInfo.Model + " " + ComputerInfo.EnclosureType);
			labelProps.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");
			labelProps.Add("av", _config.ApplicationVersion);
			labelProps.Add("ri", isReinstall ? "1" : "0");
		
			TrackEvent("ApplicationLifecycle", "Install", GetKVPLabelString(labelProps));
		}

		public void TrackAppUninstall()
		{
			Dictionary<string, string> labelProps = new Dictionary<string, string>();

			labelProps.Add("tss", DateTime.Now.ToString(CultureInfo.InvariantCulture));
			labelProps.Add("os", ComputerInfo.OS);
			labelProps.Add("ci", ComputerInfo.Mfg + " " + ComputerInfo.Model + " " + ComputerInfo.EnclosureType);
			labelProps.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");
			labelProps.Add("av", _config.ApplicationVersion);

			TrackEvent("ApplicationLifecycle", "Uninstall", GetKVPLabelString(labelProps));
		}

		public void TrackAppUpdate(Version newVersion)
		{
			Dictionary<string, string> labelProps = new Dictionary<string, string>();

			labelProps.Add("tss", DateTime.Now.ToString(CultureInfo.InvariantCulture));
			labelProps.Add("os", ComputerInfo.OS);
			labelProps.Add("ci", ComputerInfo.Mfg + " " + ComputerInfo.Model + " " + ComputerInfo.EnclosureType);
			labelProps.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");
			labelProps.Add("av", _config.ApplicationVersion);
			// ToString(4) needs all four version parts; a Version built with fewer throws
			// ArgumentException.
			labelProps.Add("av2", newVersion.ToString(4));

			TrackEvent("ApplicationLifecycle", "Update", GetKVPLabelString(labelProps));
		}

		public void TrackException(string message, System.Exception e, bool isKnownError)
		{
			Dictionary<string, string> labelProps = new Dictionary<string, string>();

			if (!String.IsNullOrWhiteSpace(message))
			{
				labelProps.Add("msg", message);
			}

			// hresult0 comes from the outer exception and hresult1 from the innermost one, so for
			// e wrapping A wrapping B, hresult1 is B's; zero values are left out.
			int hr = MiscUtils.GetHResult(e);

			if (hr != 0)
			{
				labelProps.Add("hresult0", hr.ToString("X8", CultureInfo.InvariantCulture));
			}

			System.Exception innerEx = e.InnerException;

			if (innerEx != null)
			{
				while (innerEx.InnerException != null)
				{
					innerEx = innerEx.InnerException;
				}

				hr = MiscUtils.GetHResult(innerEx);

				if (hr != 0)
				{
					labelProps.Add("hresult1", hr.ToString("X8", CultureInfo.InvariantCulture));
				}
			}

			string exStr = e.ToString();

			// Exception.ToString includes the stack trace and inner exceptions, so the whole chain
			// goes into the label.
			labelProps.Add("ex", exStr);

			TrackEvent("Error", isKnownError ? "Known Exception" : "Unhandled Exception", GetKVPLabelString(labelProps));
		}

		public void TrackCrash(string message, System.Exception e)
		{
			Dictionary<string, string> labelProps = new Dictionary<string, string>();

			// Unlike TrackException, a null message or exception is accepted; the ex entry then
			// reads null.
			labelProps.Add("msg", message ?? "");

			int hr = e != null ? MiscUtils.GetHResult(e) : 0;

			if (hr != 0)
			{
				labelProps.Add("hresult0", hr.ToString("X8", CultureInfo.InvariantCulture));
			}

			System.Exception innerEx = e != null ? e.InnerException : null;

			if (innerEx != null)
			{
				while (innerEx.InnerException != null)
				{
					innerEx = innerEx.InnerException;
				}

				hr = MiscUtils.GetHResult(innerEx);

				if (hr != 0)
				{
					labelProps.Add("hresult1", hr.ToString("X8", CultureInfo.InvariantCulture));
				}
			}

			string exStr = "null";

			if (e != null)
			{
				exStr = e.ToString();
			}

			labelProps.Add("ex", exStr);

			// After the Shutdown below, the monitor is stopped and further Track calls are ignored
			// until Startup runs again.
			TrackEvent("Error", "Crash", GetKVPLabelString(labelProps));

			// try to send this pending crash info - hopefully the caller will give us enough time to do so
			Shutdown(1000);
		}

		public void TrackAppStartup()
		{
			TrackEvent("ApplicationLifecycle", "Startup", "");
		}

		public void TrackPageView(string pageName)
		{
			Logger.Debug("ActivityMonitor TrackPageView: {0}", pageName);

			if (!CheckState()) return;

			var info = NewActivityInfo();
			info.SetParam("t", "appview");
			info.SetParam("cd", pageName);

			Enqueue(info);
		}

		public void TrackTiming(string category, string variable, int timeMS)
		{
			Logger.Debug("ActivityMonitor TrackTiming: {0}, {1}, {2}", category, variable, timeMS);

			if (!CheckState()) return;

			var info = NewActivityInfo();
			info.SetParam("t", "timing");

			if (!String.IsNullOrWhiteSpace(category))
			{
				info.SetParam("utc", category);
			}

			if (!String.IsNullOrWhiteSpace(variable))
			{
				info.SetParam("utv", variable);
			}

			// utt is set whatever the value, including zero or negative times.
			info.SetParam("utt", timeMS.ToString(CultureInfo.InvariantCulture));

			Enqueue(info);
		}

		private bool CheckState()
		{
			// Both must hold: Startup has run and monitoring is enabled.
			return _started && IsEnabled;
		}

		private ActivityInfo NewActivityInfo()
		{
			var info = new ActivityInfo();

			AddSharedParams(info, _config);

			return info;
		}

		/// <summary>
		/// Shared fields are set before the call-specific ones. ScreenWidth 1920 and ScreenHeight
		/// 1080 give sr 1920x1080; the pair is skipped when both are 0 or less, and ClientID is
		/// written in hyphenated D form.
		/// </summary>
		private static void AddSharedParams(ActivityInfo info, AnalyticsConfig config)
		{
			info.Endpoint = config.Destination;
			info.IsInternalMachine = config.IsInternalMachine;
			info.SetParam("v", "1");
			info.SetParam("tid", config.TrackingID);
			info.SetParam("cid", config.ClientID.ToString("D"));
			info.SetParam("aip", "1");

			if (!String.IsNullOrWhiteSpace(config.ApplicationName))
			{
				info.SetParam("an", config.ApplicationName);
			}

			if (!String.IsNullOrWhiteSpace(config.ApplicationVersion))
			{
				info.SetParam("av", config.ApplicationVersion);
			}

			if (!String.IsNullOrWhiteSpace(config.UserLanguage))
			{
				info.SetParam("ul", config.UserLanguage);
			}

			if (config.ScreenWidth > 0 || config.ScreenHeight > 0)
			{
				info.SetParam("sr", String.Format(CultureInfo.InvariantCulture, "{0}x{1}", config.ScreenWidth, config.ScreenHeight));
			}
		}

		private void Enqueue(ActivityInfo info, bool writeToFile = true)
		{
			lock (_lock)
			{
				// The flag check and the queue choice happen under the lock BackgroundConfigure
				// holds while draining, so no hit can slip in between draining and setting
				// _configured.
				if (!_configured)
				{
					_preConfigQueue.Enqueue(info);
					return;
				}
				else
				{
					_httpMgr.Enqueue(info, writeToFile);
				}
			}
		}

		/// <summary>
		/// Works on snapshots of the manager and config, so a Shutdown during the network calls
		/// cannot null them mid-run.
		/// </summary>
		private void BackgroundConfigure(object arg)
		{
			var httpMgr = _httpMgr;
			var config = _config;

			if (httpMgr == null || config == null) return;

			// If no site answers within the 3000 timeout, sending is turned off and neither
			// endpoint nor filter is fetched; the queue is still drained below.
			if (!HttpRequestManager.CheckInternetConnection(new List<Uri>()
					{
						new Uri("http://www.microsoft.com"),
						new Uri("http://www.baidu.com"),
						new Uri("http://www.google.com")
					},
					3000))
			{
				httpMgr.IsSendEnabled = false;
			}
			else
			{
				var configUrl = (Uri)arg;

				Uri endpoint = GetEndpoint(configUrl);

				if (endpoint != null)
				{
					config.Destination = endpoint;
				}

				if(config.FilterUrl != null)
                {
					config.Filter = GetFilter(config.FilterUrl);
                }
			}

			lock (_lock)
			{
				// A Shutdown or restart during configuration replaced _httpMgr; the held hits then
				// stay in _preConfigQueue.
				if (_httpMgr != httpMgr) return;

				while (_preConfigQueue.Count > 0)
				{
					var info = _preConfigQueue.Dequeue();

					// Held hits carry the destination known when they were created, so it is
					// replaced with the one just resolved.
					info.Endpoint = config.Destination;

					httpMgr.Enqueue(info, true);
				}

				_configured = true;
			}
		}

		private Uri GetEndpoint(Uri configUrl)
		{
			try
			{
				// SecurityProtocol is process-wide, so this TLS 1.2 setting also applies to later
				// connections elsewhere in the process.
				if (configUrl.Scheme == Uri.UriSchemeHttps)
				{
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				}

				var request = (HttpWebRequest)WebRequest.Create(configUrl);
				request.Timeout = 10000;
				request.Method = "GET";

				var response = request.GetResponse() as HttpWebResponse;

				if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					using (var sr = new StreamReader(response.GetResponseStream()))
					{
						// The whole response body is taken as the endpoint URI; a body that is not
						// a valid URI throws and ends as null.
						return new Uri(sr.ReadToEnd());
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.Warn("Error getting endpoint url from config url <{0}>: \"{1}, {2}\"", configUrl, ex.GetType().Name, ex.Message);
			}

			// Null makes BackgroundConfigure keep the current destination.
			return null;
		}

		private UstatsFilter GetFilter(Uri filterUrl)
		{
			try
			{
				if (filterUrl.Scheme == Uri.UriSchemeHttps)
				{
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				}

				var request = (HttpWebRequest)WebRequest.Create(filterUrl);
				request.Timeout = 10000;
				request.Method = "GET";

				var response = request.GetResponse() as HttpWebResponse;

				if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					string content;

					using (var sr = new StreamReader(response.GetResponseStream()))
					{
						content = sr.ReadToEnd();
					}

					try
					{
						// A copy of the filter JSON is saved in StorageFolder; write failures,
						// including a null folder, are ignored.
						File.WriteAllText(Path.Combine(_config.StorageFolder, "UstatsFilter.json"), content);
					}
					catch
					{
					}

					// Deserialization errors reach the outer catch and yield null, leaving
					// config.Filter null.
					return JsonConvert.DeserializeObject<UstatsFilter>(content);
				}
			}
			catch (Exception ex)
			{
				Logger.Warn("Error getting ustats filter from url <{0}>: \"{1}, {2}\"", filterUrl, ex.GetType().Name, ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Each key and value is escaped for '_' and joined with it, then each pair is escaped for
		/// '~' and joined with it: {k:v, m:n} gives k_v~m_n. A null value becomes an empty string.
		/// </summary>
		public static string GetKVPLabelString(IDictionary<string, string> map)
		{
			var kvpStrs = new List<string>();

			foreach (var pair in map)
			{
				kvpStrs.Add(SmartJoin(new[] { pair.Key, pair.Value }, KVPKVPDelim));
			}

			return SmartJoin(kvpStrs.ToArray(), KVPDelim);
		}

		/// <summary>
		/// Reverses GetKVPLabelString: key a_b with value c is stored as a\\_b_c and decodes back
		/// to a_b and c. Pieces that do not split into exactly two parts are dropped, and a
		/// repeated key keeps its last value.
		/// </summary>
		public static IDictionary<string, string> ParseKVPLabelString(string label)
		{
			var map = new Dictionary<string, string>();

			var kvpStrs = SmartSplit(label, KVPDelim);

			foreach (var kvpStr in kvpStrs)
			{
				var pair = SmartSplit(kvpStr, KVPKVPDelim);

				if (pair.Length == 2)
				{
					map[pair[0]] = pair[1];
				}
			}

			return map;
		}

		internal static string Escape(string input, char charToEscape)
		{
			// Backslashes are doubled first, so the backslash added before each delimiter is not
			// doubled again.
			input = Regex.Replace(input ?? "", @"\\", @"\\");
			input = Regex.Replace(input, charToEscape.ToString(), @"\" + charToEscape.ToString());
			return input;
		}

		internal static string Unescape(string input, char charToEscape)
		{
			// Undoes Escape in reverse order: escaped delimiters first, then doubled backslashes.
			input = Regex.Replace(input, @"\\" + charToEscape.ToString(), charToEscape.ToString());
			input = Regex.Replace(input, @"\\\\", @"\");
			return input;
		}

		internal static string SmartJoin(string[] array, char delim)
		{
			var array2 = new string[array.Length];

			for (int i = 0; i < array.Length; i++)
			{
				array2[i] = Escape(array[i] ?? "", delim);
			}

			return String.Join(delim.ToString(), array2);
		}

		internal static string[] SmartSplit(string joined, char delim)
		{
			// A delimiter splits when no backslash precedes it, or when the backslashes before it
			// form an even run with no further backslash in front; those backslashes are
			// themselves escaped, so the delimiter is not.
			var array = Regex.Split(joined, @"(?<=((?<!\\)(\\\\)+(?!\\)))" + delim.ToString() + "|(?<!" + @"\\" + ")" + delim.ToString());

			var array2 = new string[array.Length];

			for (int i = 0; i < array.Length; i++)
			{
				array2[i] = Unescape(array[i], delim);
			}

			return array2;
		}
	}
}
