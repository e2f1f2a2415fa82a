/*
 * Bootstraps the WPF inspection application in two phases that the host calls in order. Configure
 * resolves directories and environment variables, sets up logging, runs the base container setup,
 * registers views and region mappings, runs configuration plugins, then loads the database, user
 * settings and localized resources. Start then sends startup analytics, makes sure the archive
 * folder is writable, hands startup parameters to the application model, loads plugins and opens
 * the optional remote automation channel. FCProEnvironment variables are the shared state read and
 * written throughout, and most steps depend on earlier ones having set InstallDirectory and
 * AppDataDirectory. Settings files from older releases are upgraded in place as they are loaded.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using DotNetCommons = EVTARA.FIT.DotNetCommons;
using log4net;
using log4net.Config;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;

using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Connectors;
using EVTARA.FIT.FiberChek.Application.CustomerAnalytics;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Application.FCMobile;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.Settings;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.FiberChek.Database;
using FieldSeparator = EVTARA.FIT.FiberChek.Database.FieldSeparator;
using BuildType = EVTARA.FIT.FiberChek.Diagnostics.BuildType;
using FCProAppInfo = EVTARA.FIT.FiberChek.Diagnostics.FCProAppInfo;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Services;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.UI.BT;
using EVTARA.FIT.FiberChek.UI.Connectors;
using EVTARA.FIT.FiberChek.UI.ENI;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.FiberChek.UI.ORCA;
using EVTARA.FIT.FiberChek.UI.Firmware;
using EVTARA.FIT.FiberChek.UI.Import;
using EVTARA.FIT.FiberChek.UI.Inspection;
using EVTARA.FIT.FiberChek.UI.Jobs;
using EVTARA.FIT.FiberChek.UI.OPM;
using EVTARA.FIT.FiberChek.UI.Setup;
using EVTARA.FIT.FiberChek.UI.SoftwareUpdate;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SST;
using Window = System.Windows.Window;
using IJobWorkflow = EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow;

#endregion // Using Directives


namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// Extends the base application bootstrapper with UI container registrations, view-to-region
	/// routing, settings migration and startup analytics; most steps are virtual so a subclass can
	/// replace them.
	/// </summary>
	public class FCProUIBootstrapper : FCProAppBootstrapper
	{
		#region Constructors

		/// <summary>
		/// Log4net logger for thread marshaller messages; it is assigned only in ConfigureLogging
		/// when EnableThreadingServiceLogging is true, and WPFThreadMarshallerLog writes through
		/// it.
		/// </summary>
		protected log4net.Core.ILogger ThreadingLogger;
		/// <summary>
		/// Process start time captured in ConfigureAndStartAnalytics; it stays null if reading it
		/// failed, and OnFirstWindowShown then leaves out the elapsed time.
		/// </summary>
		private DateTime? _processStartTime = null;

		/// <summary>
		/// Delegates to the logger constructor with null, which leaves CATLogger as a NullLogger
		/// until ConfigureLogging replaces it.
		/// </summary>
		public FCProUIBootstrapper() : this(null)
		{ }

		/// <summary>
		/// True until WPFThreadMarshallerLog has written its one-time divider line.
		/// </summary>
		protected bool _firstLoggingEvent = true;

		public FCProUIBootstrapper(ILogger bootLogger)
		{
			// A null boot logger is replaced by a NullLogger, so the debug calls made before
			// ConfigureLogging never run against a null CATLogger.
			if (bootLogger == null)
			{
				this.CATLogger = new NullLogger();
			}
			else
			{
				this.CATLogger = bootLogger;
			}
		}
		#endregion // Constructors

		#region Public Methods

		/// <summary>
		/// Performs all operations required for bootstrapping the application.<para/>
		/// This method calls the methods <see cref="ConfigureEnvironment"/>, <see cref="ConfigureLogging"/>, 
		/// <see cref="LoadDatabase"/>, <see cref="LoadSettings"/>, and <see cref="LoadLocalizedResources"/>.
		/// </summary>
		public virtual void Configure()
		{
			// The environment comes first because ConfigureLogging picks its config file from
			// InstallDirectory, which ConfigureEnvironment fills in.
			ConfigureEnvironment();
			ConfigureLogging();
			CATLogger.Debug("=================================================================================================");
			CATLogger.Debug("Starting up FiberChekPro...");
			Version ver = FCProEnvironment.AppVersion;
			CATLogger.Debug("Version {0}.{1}.{2}.{3:d2}", ver.Major, ver.Minor, ver.Build, ver.Revision);
			CATLogger.Debug("Processs ID " + Process.GetCurrentProcess().Id);
			// An unset or blank Edition variable is logged as STD; only this log line uses the
			// value.
			string edition = Environment.GetEnvironmentVariable("Edition");
			if (string.IsNullOrWhiteSpace(edition))
				edition = "STD";
			CATLogger.Debug("Edition: {0}", edition);
			CATLogger.Debug("Current Working Directory: \"{0}\"", Environment.CurrentDirectory);
			CATLogger.Debug("Intall Directory: \"{0}\"", FCProEnvironment.InstallDirectory);
			CATLogger.Debug("Application Data Directory: \"{0}\"", FCProEnvironment.AppDataDirectory);
			CATLogger.Debug("Current User: " + Environment.UserName);

			StringBuilder txtBuf = new StringBuilder();

			txtBuf.AppendLine("Process environment variables:");

			// Dumps every known environment variable except per-edition flags matching
			// ^Is\w+Edition$ (a name such as IsFooEdition is skipped), printing <null> for unset
			// ones.
			foreach (var varName in FCProEnvironment.KnownVariables.GetAll())
			{
				if (!Regex.IsMatch(varName, "^Is\\w+Edition$"))
					txtBuf.AppendFormat("    {0} : {1}{2}", varName, Environment.GetEnvironmentVariable(varName) ?? "<null>", Environment.NewLine);
			}

			// IsCOMHosted is always appended last, defaulting to false when unset, with no
			// trailing newline.
			txtBuf.AppendFormat("    IsCOMHosted : {0}", Environment.GetEnvironmentVariable("IsCOMHosted") ?? "false");

			CATLogger.Debug(txtBuf.ToString());

			// Subscribed before base.Run so that objects built while the container is configured
			// are also logged and placed into their UI regions by OnObjectConstructorCompleted.
			CATContainerExtension.ConstructorCompleted += OnObjectConstructorCompleted;

			base.Run(true);

			// View registration resolves IAutoResolver and the ViewTypeToRegionNameMap from the
			// container, so it must follow base.Run.
			ConfigureViewRegistry();

			ConfigureExceptionLogger();

			// Plugins are discovered before CallConfigurationPlugins, which iterates the
			// discovered configuration plugin types; the plugins themselves are loaded only later
			// in Start.
			PluginManager.Instance.DiscoverPlugins();

			CallConfigurationPlugins();

			// IsFirstTimeRunning was decided in ConfigureEnvironment before any prefs were copied
			// from an older install, so a migrating user still takes this path.
			if (FCProEnvironment.IsFirstTimeRunning)
			{
				DoFirstTimeRunningConfiguration();
			}

			// LoadLocalizedResources resolves IFCProUISettings and reads its Culture, so the
			// database and settings are loaded before it.
			LoadDatabase();
			LoadSettings();
			LoadLocalizedResources();

			// The native engine DLLs are copied into place unless the command line asks for
			// ViewProfile.
			if (!ExeMain.CmdLineArgs.ViewProfile)
				ConfigureFITNativeDlls();
		}

		/// <summary>
		/// Performs app-specific startup operations.<para/>
		/// This method resolves the <see cref="IApplicationModel"/> from the container and calls its Startup method.
		/// </summary>
		public virtual void Start()
		{
			CATLogger.Debug("");

			// Analytics starts first, so the Startup event is recorded before any dialog or window
			// appears; it also captures the process start time that OnFirstWindowShown uses later.
			ConfigureAndStartAnalytics();

			ConfigureCustomerAnalytics();

			// May show folder dialogs, or shut the application down, when the archive folder is
			// not writable; this happens before the application model starts.
			EnsureArchivesAccess();

			// Get notified when the first window has been shown.
			Container.Resolve<IEventScope>().GetEvent(EventIDs.Application.FirstWindowShown).AddHandler(OnFirstWindowShown, SubscriptionPrecedence.Low);

			// Startup parameters are registered under the name StartupParams before the
			// application model starts, so it can resolve them; OpenFile carries a file name given
			// on the command line.
			PropertyBag startupParams = new PropertyBag();
			if (ExeMain.CmdLineArgs.FileName != null)
				startupParams.Set("OpenFile", ExeMain.CmdLineArgs.FileName);
			Container.RegisterInstance<PropertyBag>("StartupParams", startupParams);

			// NoWindow is true whenever any application plugin types were discovered; HideWindow
			// is set only when StartHidden is true and is absent otherwise.
			bool noWindow = PluginManager.Instance.AppPluginTypes.Count > 0;
			if (FCProEnvironment.GetBool("StartHidden"))
				startupParams.Set("HideWindow", true);
			startupParams.Set("NoWindow", noWindow);

			var applicationController = Container.Resolve<IApplicationModel>();
			applicationController.Startup();

			// Plugins are loaded only after the application model has started.
			PluginManager.Instance.LoadPlugins();

			// This method sets up remote automation if /env:RemoteAutomationPort <port> was used to 
			// execute FiberChekPRO.exe after that port is already known and set in FCProEnvironment.
			ConfigureRemoteAutomation();

			// Runs after remote automation is set up, so the recorded port and start mode reflect
			// it.
			RecordAutomationStartup();
			CATLogger.Debug("Finished boot strapping. Dispatched commands may start executing...");
		}

		/// <summary>
		/// Sends a Startup Finished analytics event with the display scale, whether any device is
		/// present and the milliseconds since process start; every failure is swallowed so this
		/// handler never disturbs the first window.
		/// </summary>
		private void OnFirstWindowShown(CATEventArgs obj)
		{
			try
			{
				Dictionary<string, string> props = new Dictionary<string, string>();

				// The first open window is taken as the main one; with no window the dpi entry is
				// left out.
				Window mainWindow = System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault();
				if (mainWindow != null)
				{
					PresentationSource source = PresentationSource.FromVisual(mainWindow);
					if (source != null && source.CompositionTarget != null)
					{
						Matrix matrix = source.CompositionTarget.TransformToDevice;
						// M11 is the horizontal device scale, so a 144-dpi display gives 1.5 and
						// dpi is reported as 150.
						double dpiFactor = matrix.M11;
						props.Add("dpi", MiscUtils.ToInvariantString(dpiFactor * 100));
					}
				 
				}

				// Device lookup has its own catch, so a failure there drops only the anyDevs
				// entry, not the whole event.
				try
				{
					bool anyDevs = AnyDevices();
					props.Add("anyDevs", anyDevs ? "true" : "false");
				}
				catch
				{
				}

				// Example: a process started at 10:00:00.000 whose first window shows at
				// 10:00:03.4567 reports etime 3457.
				if (this._processStartTime != null)
				{
					double elapsedMilliseconds = (DateTime.Now - this._processStartTime.Value).TotalMilliseconds;
					props.Add("etime", MiscUtils.ToInvariantString(Math.Round(elapsedMilliseconds)));
				}

				ActivityMonitor.Instance.TrackEvent("ApplicationLifecycle", "Startup Finished", props, false);
			}
			catch
			{
			}
		}


		/// <summary>
		/// Returns true at the first of four device sources that reports an available item; a
		/// source not registered in the container is skipped through TryResolve, and false means
		/// none had any.
		/// </summary>
		private bool AnyDevices()
		{
			var microscopeDiscovery = Container.TryResolve<MicroscopeDeviceDiscovery>();
			if (microscopeDiscovery != null && microscopeDiscovery.GetAvailableItems().Any())
				return true;

			var orcaDeviceManager = Container.TryResolve<IOrcaDeviceManager>();
			if (orcaDeviceManager != null && orcaDeviceManager.AvailableDevices.Any())
				return true;

			var opmDeviceManager = Container.TryResolve<IOPMDeviceManager>();
			if (opmDeviceManager != null && opmDeviceManager.AvailableOPMs.Any())
				return true;

			var pacuDiscovery = Container.TryResolve<IDiscovery<PacuDeviceHost>>();
			if (pacuDiscovery != null && pacuDiscovery.GetAvailableItems().Any())
				return true;

			return false;
		}
		#endregion // Public Methods

		#region Private Methods

		/// <summary>
		/// Reads CAConfig.json from the app data directory and validates it; a missing file, a read
		/// error, a parse error, a blank required string or a non-positive poll interval each log a
		/// warning and return without configuring CAManager.
		/// </summary>
		private void ConfigureCustomerAnalytics()
		{
			// Only Dralevo edition of FiberChekPRO opts in for Customer Analytics
			if (!FCProEnvironment.IsDralevoEdition)
				return;

			App.Logger.Debug("Configuring customer analytics...");

			string configFilePath = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "CAConfig.json");

			if (!System.IO.File.Exists(configFilePath))
			{
				App.Logger.Warn("Failed to configure customer analytics: missing CAConfig.json file.");
				return;
			}

			string json = null;
			try
			{
				json = System.IO.File.ReadAllText(configFilePath);
			}
			catch (Exception ex)
			{
				App.Logger.Warn("Failed to configure customer analytics: Exception reading config file.", ex);
				return;
			}

			bool serError = false;
			// The Error callback records that some part of the JSON failed to deserialize, which
			// is checked right after the call.
			var ser = new JsonSerializerSettings();
			ser.Error = (o, a) =>
			{
				serError = true;
			};

			var config = JsonConvert.DeserializeObject<CAConfig>(json, ser);

			if (serError)
			{
				App.Logger.Warn("Failed to configure customer analytics: Error deserializing CAConfig from CAConfig.json");
				return;
			}

			if (config.LoginUserName.IsNullOrWhiteSpace())
			{
				App.Logger.Warn("Failed to configure customer analytics: Missing LogingUserName");
				return;
			}

			if (config.LoginPassword.IsNullOrWhiteSpace())
			{
				App.Logger.Warn("Failed to configure customer analytics: Missing LoginPassword");
				return;
			}

			if (config.AssetUniqueID.IsNullOrWhiteSpace())
			{
				App.Logger.Warn("Failed to configure customer analytics: Missing AssetUniqueID");
				return;
			}

			if (config.FileType.IsNullOrWhiteSpace())
			{
				App.Logger.Warn("Failed to configure customer analytics: Missing FileType");
				return;
			}

			if (config.UploadPollInterval <= 0)
			{
				App.Logger.Warn("Failed to configure customer analytics: Missing UploadPollInterval");
				return;
			}

			if (config.ConnectionPollInterval <= 0)
			{
				App.Logger.Warn("Failed to configure customer analytics: Missing ConnectionPollInterval");
				return;
			}

			// StorageDir is always overwritten with a folder under the app data directory,
			// whatever the file contains.
			config.StorageDir = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "CustomerAnalytics");

			// Uses its own token store name, separate from the one registered for the sync login
			// in ConfigureContainer.
			var tokenStore = new WindowsAccessTokenStore("CustomerAnalyticsTokenStore");
			var userInfoStore = this.Container.Resolve<IUserInfoStore>();
			var locationService = this.Container.Resolve<ILocationService>();
			CAManager.Instance.Configure(config, tokenStore, userInfoStore, locationService);
		}

		/// <summary>
		/// Builds the analytics config, starts the activity monitor with a fresh session and sends
		/// one Startup event carrying hosting mode, plugin counts, backlog size, update-check
		/// settings and elapsed startup time; afterwards it forwards a pending installer log if one
		/// exists.
		/// </summary>
		private void ConfigureAndStartAnalytics()
		{
			var config = GetAnalyticsConfig();

			// Backlog size is the line count of the backlog file, so a file of 37 lines reports
			// AnalyticsBacklogCount 37; any read error leaves it at 0 and the entry is omitted.
			int numberOfBacklogEvents = 0;
			try
			{
				if (File.Exists(config.BacklogStorageFile))
				{
					numberOfBacklogEvents = File.ReadAllLines(config.BacklogStorageFile).Length;
				}
			}
			catch
			{
			}

			// IsEnabled is set before Startup so the disable flag is in force from the start.
			if (FCProEnvironment.GetBool("DisableActivityMonitor"))
			{
				ActivityMonitor.Instance.IsEnabled = false;
			}

			ActivityMonitor.Instance.Startup(config);
			ActivityMonitor.Instance.StartSession();//Start a new session over whenever the activity monitor starts

			var startupProps = new Dictionary<string, string>();
			if (FCProEnvironment.IsAutomationHosted)
				startupProps.Add("IsAutomationHosted", "true");

			// IsCOMHosted is compared with true ignoring case.
			if (MiscUtils.EqualsIgnoreCase("true", FCProEnvironment.GetString("IsCOMHosted")))
				startupProps.Add("IsCOMHosted", "true");

			if (PluginManager.Instance.AppPluginTypes.Count > 0)
				startupProps.Add("AppPluginsCount", MiscUtils.ToInvariantString(PluginManager.Instance.AppPluginTypes.Count));

			if (PluginManager.Instance.WindowPluginTypes.Count > 0)
				startupProps.Add("WinPluginCount", MiscUtils.ToInvariantString(PluginManager.Instance.WindowPluginTypes.Count));

			if (numberOfBacklogEvents > 0)
				startupProps.Add("AnalyticsBacklogCount", MiscUtils.ToInvariantString(numberOfBacklogEvents));

			var settings = this.Container.Resolve<IFCProAppSettings>();
			startupProps.Add("CheckSWUD", settings.AutoCheckForSoftwareUpdates.ToString());
			startupProps.Add("CheckFWDL", settings.AutoCheckForFWDownloads.ToString());

			// Reading the process start time can throw; if it does, etime is omitted here and
			// _processStartTime stays null.
			try
			{
				this._processStartTime = Process.GetCurrentProcess().StartTime;
				double elapsedMilliseconds = (DateTime.Now - this._processStartTime.Value).TotalMilliseconds;

				startupProps.Add("etime", MiscUtils.ToInvariantString(Math.Round(elapsedMilliseconds)));
			}
			catch
			{
			}

			ActivityMonitor.Instance.TrackEvent("ApplicationLifecycle", "Startup", startupProps, false);

			// A file named InstallerLog in the install directory holds a base64 string; it is
			// decoded as UTF-8 text, posted as an event, and deleted only after a successful post,
			// so a failed post is tried again on the next start.
			var installerLogPath = System.IO.Path.Combine(FCProEnvironment.InstallDirectory, "InstallerLog");
			if (System.IO.File.Exists(installerLogPath))
			{
				string content = null;
				try
				{
					content = System.IO.File.ReadAllText(installerLogPath);
				}
				catch
				{
					// Maybe the file is still open from the install process. Just ignore this log
				}

				if (content != null)
				{
					content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
					bool sent = SendInstallerEvent(content, config.IsInternalMachine);
					if (sent)
					{
						try
						{
							System.IO.File.Delete(installerLogPath);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Assembles analytics settings from defaults, environment overrides, the machine registry
		/// key and files in the app data directory.
		/// </summary>
		private AnalyticsConfig GetAnalyticsConfig()
		{
			var config = new AnalyticsConfig();

			string configUrl = "https://stats.example/ustatssvc?cmd=getgaendpoint";
			// A GAConfigUrl environment variable replaces the default endpoint URL.
			if (FCProEnvironment.GetString("GAConfigUrl") != null)
				configUrl = FCProEnvironment.GetString("GAConfigUrl");

			config.ConfigUrl = new Uri(configUrl);

			// The full four-part app version, followed by a space and an edition name for three of
			// the editions.
			string appVersion = FCProEnvironment.AppVersion.ToString(4);

			string appName = "FiberChekPRO";

			config.ApplicationName = appName;
			config.ApplicationVersion = appVersion;

			if (FCProEnvironment.IsATTEdition)
				config.ApplicationVersion += " VALDARIX";
			else if (FCProEnvironment.IsDalradexEdition)
				config.ApplicationVersion += " Dalradex";
			else if (FCProEnvironment.IsBTEdition)
				config.ApplicationVersion += " BT";

			// MachineID under the machine's registry key becomes the client ID; IsInternalMachine
			// is set from the registry only when stored as an integer, and then it is true for any
			// value above 0.
			var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\EVTARA\\FiberChekPRO");
			config.ClientID = new Guid((string)regKey.GetValue("MachineID"));
			object val = regKey.GetValue("IsInternalMachine");
			if (val != null && val is int)
			{
				config.IsInternalMachine = (int)val > 0;
			}

			bool dev = true;
			dev = false;
			// The internal tracking ID is used for internal machines and the other one for
			// everyone else.
			if (config.IsInternalMachine | dev)
			{
				config.TrackingID = "<GA_TRACKING_ID_INTERNAL>";
			}
			else
			{
				config.TrackingID = "<GA_TRACKING_ID>";
			}

			config.BacklogStorageFile = Path.Combine(FCProEnvironment.AppDataDirectory, "ActivityBacklog.json");
			// Caps the queued event count at 1000.
			config.QueueLengthLimit = 1000;

			config.StorageFolder = Path.Combine(FCProEnvironment.AppDataDirectory, "ActivityBacklog");
			Directory.CreateDirectory(config.StorageFolder);

			// A GAConfig variable holding JSON is read into a property map and copied over the
			// config, so it can override fields set above; a malformed value is logged and
			// ignored.
			string gaConfig = FCProEnvironment.GetString("GAConfig");
			if (!string.IsNullOrEmpty(gaConfig))
			{
				var setting = new PropertyMap();
				try
				{
					SSTUtils.ReadJSONString(gaConfig, setting);
					config.CopyFrom(setting);
				}
				catch (Exception ex)
				{
					CATLogger.Debug("Caught exception loading Google Analytics config from Environment.xml", ex);
				}
			}

			string ustatsFilterUrl = "https://stats.example/ustatssvc?cmd=getfilterv1";
			config.FilterUrl = new Uri(ustatsFilterUrl);

			// Load Filter
			try
			{
				// A filter cached as UstatsFilter.json in the storage folder is used if present;
				// read or parse failures only log a warning and leave Filter unset.
				string file = System.IO.Path.Combine(config.StorageFolder, "UstatsFilter.json");
				if (System.IO.File.Exists(file))
				{
					var filter = JsonConvert.DeserializeObject<UstatsFilter>(System.IO.File.ReadAllText(file));
					config.Filter = filter;
				}
			}
			catch (Exception ex)
			{
				this.CATLogger.Warn("Caught exception loading ustats filter from file.", ex);
			}

			return config;
		}

		/// <summary>
		/// Posts the event string as UTF-8 text and reports success only for an HTTP 200 response;
		/// any exception, including the one the request raises for an error status, yields false.
		/// </summary>
		private bool SendInstallerEvent(string eventString, bool isInternal)
		{
			HttpWebResponse response = null;
			try
			{
				var server = "https://stats.example";

				var url = server + "/ustatssvc?cmd=record";

				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Method = "POST";
				req.ContentType = "text/plain; charset=utf-8";
				req.KeepAlive = false;

				using (var sw = new StreamWriter(req.GetRequestStream()))
				{
					sw.Write(eventString);
				}

				response = req.GetResponse() as HttpWebResponse;

			}
			catch
			{
				// Ignore all exceptions, not needed for functionality
			}

			return response != null && response.StatusCode == HttpStatusCode.OK;
		}

		/// <summary>
		/// Opens an IPC remoting channel only when RemoteAutomationPort is set, publishes the
		/// automation objects on it, then signals a named event so a process waiting for startup
		/// learns the channel is ready.
		/// </summary>
		private void ConfigureRemoteAutomation()
		{
			// Configure remote automation binary IPC channel. We also create the singleton when the configured port is not null
			string remotePort = FCProEnvironment.GetString("RemoteAutomationPort");
			if (!string.IsNullOrEmpty(remotePort))
			{
				// Create an IPC server channel with custom name, port, and transport sink providers
				Hashtable properties = new Hashtable();
				properties["port"] = remotePort;
				properties["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
				properties["name"] = "FCPro";
				properties["portName"] = "localhost:" + remotePort;  // Set to avoid overlapping IPC channel names
				// only the current user's processes may connect to the channel
				properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
				BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
				provider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;

				// No client sink provider is passed; the server provider with full type filtering
				// handles incoming binary messages.
				IpcChannel ipcChannel = new IpcChannel(properties, null, provider);

				bool disableSecurity = FCProEnvironment.GetBool("DisableRemoteAutomationSecurity");
				ChannelServices.RegisterChannel(ipcChannel, !disableSecurity); // Secured by default

				// Register our remote object types
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(Automation.ApplicationImpl), "Application", WellKnownObjectMode.Singleton);
				// Singleton mode shares one object among all callers, SingleCall creates a new
				// object for each call; ApplicationImpl and InternalApi are shared, the helper is
				// per call.
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(Automation.FCProAutomationHelper), "FCProAutomationHelper", WellKnownObjectMode.SingleCall);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(Automation.InternalApi), "InternalApi", WellKnownObjectMode.Singleton);

				// Force the singleton to be initialized - otherwise it only gets initialized on first access
				if (Automation.ApplicationImpl.Instance == null)
					Automation.ApplicationImpl.GetOrCreateInstance();

				// Set the event handle to indicate we're done initializing
				try
				{
					// The event name is the fixed prefix FCPro followed by the port, so port 8100
					// gives FCPro8100.
					EventWaitHandle re = EventWaitHandle.OpenExisting("FCPro" + remotePort);
					re.Set();
				}
				catch
				{
					// If the event doesn't exist, ignore it
				}
			}
		}

		/// <summary>
		/// Fills the static AutomationSession from the command line and environment, then, when
		/// automation is in use, sends a Startup analytics event with short keys.
		/// </summary>
		private void RecordAutomationStartup()
		{
			var cmdLine = ((App)System.Windows.Application.Current).CmdLineArgs;
			// The pre-launch pattern needs at least six arguments, flags at even positions and
			// their values at odd ones, as in -env:RemoteAutomationPort 8100 -env:StartHidden true
			// -env:NoSplash true; flag names are compared ignoring case.
			if (cmdLine != null && cmdLine.Length > 5)
			{
				if (MiscUtils.EqualsIgnoreCase(cmdLine[0], "-env:RemoteAutomationPort")
					&& MiscUtils.EqualsIgnoreCase(cmdLine[2], "-env:StartHidden")
					&& MiscUtils.EqualsIgnoreCase(cmdLine[4], "-env:NoSplash")
					)
				{
					AutomationSession.StartMode = AutomationStartMode.BATPreLaunch;
				}
			}

			// For hosted automation, COM hosting overrides any earlier start mode, Standalone is
			// used only when nothing else set one, and the local app type is looked up only while
			// it is still Unknown.
			if (FCProEnvironment.IsAutomationHosted)
			{
				if (FCProEnvironment.GetBool("IsCOMHosted"))
					AutomationSession.StartMode = AutomationStartMode.LegacyCOM;

				if (AutomationSession.StartMode == AutomationStartMode.Unknown)
					AutomationSession.StartMode = AutomationStartMode.Standalone;

				if(AutomationSession.LocalAppType == AppType.Unknown)
					AutomationSession.LocalAppType = AutomationUstats.GetLocalAppType();
			}

			AutomationSession.RemotePort = FCProEnvironment.GetString("RemoteAutomationPort") ?? "";
			AutomationSession.StartHidden = FCProEnvironment.GetBool("StartHidden");
			AutomationSession.NoSplash = FCProEnvironment.GetBool("NoSplash");
			AutomationSession.AppPluginsCount = PluginManager.Instance.AppPluginTypes.Count;
			AutomationSession.WinPluginsCount = PluginManager.Instance.WindowPluginTypes.Count;

			if (AutomationSession.HasAutomation)
			{
				var props = new Dictionary<string, string>();

				props.Add("sm", AutomationSession.StartMode.ToString());

				// Hidden and splash flags are sent only when the start mode is known.
				if (AutomationSession.StartMode != AutomationStartMode.Unknown)
				{
					props.Add("sh", AutomationSession.StartHidden ? "1" : "0");
					props.Add("ns", AutomationSession.NoSplash ? "1" : "0");
				}

				props.Add("lat", AutomationSession.LocalAppType.ToString());
				props.Add("rat", AutomationSession.RemoteAppType.ToString());

				if (!AutomationSession.RemotePort.IsNullOrWhiteSpace())
					props.Add("rp", AutomationSession.RemotePort);

				props.Add("apc", MiscUtils.ToInvariantString(AutomationSession.AppPluginsCount));
				props.Add("wpc", MiscUtils.ToInvariantString(AutomationSession.WinPluginsCount));

				var names = PluginManager.Instance.GetPluginAssyNames();

				if(names.Length > 0)
				{
					props.Add("pns", string.Join(",", names));
				}

				// For a remote start the event is sent from the thread pool after waiting up to
				// 5000 ms for the remote side to connect, so rat can carry the remote app type
				// learned by then; after a timeout it goes out with whatever value is current.
				if (!AutomationSession.IsRemoteStart)
					ActivityMonitor.Instance.TrackEvent("Automation", "Startup", props, false);
				else
				{
					ThreadPoolHelper.Enqueue(() =>
					{
						AutomationSession.RemoteConnectEvent.WaitOne(5000);
						props["rat"] = AutomationSession.RemoteAppType.ToString();
						ActivityMonitor.Instance.TrackEvent("Automation", "Startup", props, false);
					});

					
				}
			}
		}

		/// <summary>
		/// Creates each discovered configuration plugin through its public parameterless
		/// constructor and lets it add registrations to the container; types without such a
		/// constructor are skipped silently, and an exception from one plugin is logged without
		/// stopping the others.
		/// </summary>
		protected virtual void CallConfigurationPlugins()
		{
			foreach (var pluginType in PluginManager.Instance.ConfigPluginTypes)
			{
				var ctor = pluginType.GetConstructor(new Type[0]);
				if (ctor != null)
				{
					try
					{
						var plugin = (IUnityConfigPlugin)ctor.Invoke(new object[0]);
						plugin.Configure(Container);
					}
					catch (Exception ex)
					{
						CATLogger.Warn(String.Format("Error calling {0} type \"{1}\"", typeof(IUnityConfigPlugin).Name, pluginType.FullName), ex);
					}
				}
			}
		}


		/// <summary>
		/// Runs after the container builds an object; for types whose namespace starts with the
		/// application's root prefix it logs the container index and short type name, and when the
		/// exact type is in ViewTypeToRegionNameMap it adds the instance to that named region.
		/// </summary>
		protected virtual void OnObjectConstructorCompleted(EVTARA.FIT.Applications.Unity.ResolveEventArgs args)
		{
			if (args.BuilderContext.Existing != null && args.Container != null)
			{
				if (args.BuilderContext.Existing.GetType().Namespace.StartsWith("EVTARA.FIT"))
				{
					var index = args.Container.GetContainerIndex();

					var mytype = args.BuilderContext.Existing.GetType();
					// The root prefix and its dot are cut from the namespace, so a class Foo in
					// the UI namespace is logged as FiberChek.UI.Foo.
					string fullName = mytype.Namespace.Replace("EVTARA.FIT.", "") + "." + MiscUtils.GenericFriendlyName(mytype);
					CATLogger.FineTrace("Container index: {0}, Type: {1}", index, fullName);

					IDictionary<Type, string> viewTypeToRegionNameMap = args.Container
						.Resolve<IDictionary<Type, string>>("ViewTypeToRegionNameMap");

					string regionName;
					// The lookup uses the exact runtime type, so a subclass of a mapped view is
					// not placed automatically.
					if (viewTypeToRegionNameMap.TryGetValue(args.BuilderContext.Existing.GetType(), out regionName))
					{
						CATLogger.FineTrace("Adding to region named: " + regionName);
						args.Container.Resolve<IRegionManager>().TryAddToRegion(regionName, args.BuilderContext.Existing);
					}
				}
			}
			return;
		}


		/// <summary>
		/// Executed only on the first run of FCPro. A first run is determined if the
		/// user prefs file does not exist.
		/// </summary>
		protected virtual void DoFirstTimeRunningConfiguration()
		{
			// Only one edition has first-run work, and only when a user database already exists:
			// calibrations for four microscope models are replaced with the installed ones and the
			// file is saved, then two profiles are copied in when missing.
			if (FCProEnvironment.IsBTEdition)
			{
				// The installed database is loaded before the user database is checked, so a
				// missing install copy raises here for that edition.
				var btInstallDb = XDocument.Load(System.IO.Path.Combine(FCProEnvironment.InstallDirectory, "Database", "Database.xml"));

				var userDbPath = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Database.xml");
				if (System.IO.File.Exists(userDbPath))
				{
					var btUserDbaase = XDocument.Load(userDbPath);

					UpdateBTCals(btInstallDb, btUserDbaase, "Digital FBP Model 1100");
					UpdateBTCals(btInstallDb, btUserDbaase, "Digital FBP Model 1200");
					UpdateBTCals(btInstallDb, btUserDbaase, "Digital FBP Model 1300");
					UpdateBTCals(btInstallDb, btUserDbaase, "Digital FBP Model 2000");

					// Write the updated database back to disk
					btUserDbaase.Save(System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Database.xml"));

					// Copy 2 more profiles to app data which are now used by BT
					var profilesToCopy = new[] { @"MPO%002FMTP_Ribbon,_MM.pro", @"SFP_Flat_Lens.pro", };
					foreach (var profileFile in profilesToCopy)
					{
						var installProfile = System.IO.Path.Combine(FCProEnvironment.InstallDirectory, "Database", "Profiles", profileFile);
						var userProfile = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Profiles", profileFile);

						// Copy the profile to the user profiles dir if the user doesn't already have a profile with the same name
						if (System.IO.File.Exists(installProfile)
							&& !System.IO.File.Exists(userProfile))
						{
							System.IO.File.Copy(installProfile, userProfile);
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves one Microscope calibration element, matched by its Name attribute, from the
		/// install document into the user document's Calibrations element, replacing any user entry
		/// with that name; nothing changes when the install document lacks it. Because the element
		/// is detached from instDB, a second call with the same name finds nothing there.
		/// </summary>
		private void UpdateBTCals(XDocument instDB, XDocument userDB, string micFullName)
		{
			var btCalElem = instDB.Root.XPathSelectElement("/Database/Calibrations/Microscope[@Name=\"" + micFullName + "\"]");

			if (btCalElem != null)
			{
				// Replace the matching cal (if any) with the new one
				var oldElem = userDB.Root.XPathSelectElement("/Database/Calibrations/Microscope[@Name=\"" + micFullName + "\"]");
				if (oldElem != null)
					oldElem.Remove();

				btCalElem.Remove();
				userDB.Root.Element("Calibrations").Add(btCalElem);
			}
		}

		/// <summary>
		/// Creates a logger named ExceptionLogger, registers it as a container singleton under that
		/// name and hands it to ExceptionUtils for exception reporting.
		/// </summary>
		protected virtual void ConfigureExceptionLogger()
		{
			var logger = Container.Resolve<ILoggerFactory>().CreateLogger("ExceptionLogger");

			Container.RegisterInstance<ILogger>("ExceptionLogger", logger, new ContainerControlledLifetimeManager());
			ExceptionUtils.ExceptionLogger = logger;
			CATLogger.Debug("Added ExceptionLogger");
		}

		/// <summary>
		/// Adds UI registrations after the base ones, except in SmartClassFiberOnly mode, which
		/// adds none. HierarchicalLifetimeManager gives one instance per container,
		/// ContainerControlledLifetimeManager one instance shared with child containers, and
		/// TransientLifetimeManager a new instance on each resolve.
		/// </summary>
		protected override void ConfigureContainer()
		{
			base.ConfigureContainer();

			if (Mode == FCProBootstrapMode.SmartClassFiberOnly)
				return;

			CATLogger.Debug("Configuring container...");

			Container.RegisterType<IRegionManager, RegionManager>(new HierarchicalLifetimeManager());

			// Shell
			Container.RegisterType<ShellWindow>(new HierarchicalLifetimeManager());

			Container.RegisterType<IAutoResolver, AutoResolver>(
				new HierarchicalLifetimeManager());

			// A second, named resolver for setup pages, built with the container, the name
			// SetupViews and false; ConfigureViewRegistry resolves it by that name.
			Container.RegisterType<IAutoResolver, AutoResolver>("SetupViews",
				new HierarchicalLifetimeManager(),
				new InjectionConstructor(new ResolvedParameter<IUnityContainer>(), "SetupViews", false));

			#region ImageView

			Container.RegisterInterfaceHub<IFiberView, FiberViewInterfaceHub>(new HierarchicalLifetimeManager());
			Container.RegisterType<IMicroscopeView, MicroscopeView>();

			#endregion // ImageView

			#region OPM

			Container.RegisterType<RootLevelHandler, RootLevelHandler>(new ContainerControlledLifetimeManager());

			#endregion // OPM

			
			#region Profile setup and verification

			Container.RegisterType<IProfileEditorView, ProfileEditorDialog>(new TransientLifetimeManager());
			Container.RegisterType<IVerifyProfilePassword, ProfilePasswordVerifier>(new TransientLifetimeManager());
			Container.RegisterType<IVerifyPassword, PasswordVerifier>(new TransientLifetimeManager());
			Container.RegisterType<IAddPasswordProtection, PasswordVerifier>(new TransientLifetimeManager());
			Container.RegisterType<IProfileToMicAssociationEditorView, AssociateMicroscopesDialog>(new TransientLifetimeManager());

			#endregion

			#region Other stuff

			Container.RegisterType<IReportViewer, InspectionModuleView>(new HierarchicalLifetimeManager());
			// The region map is one shared dictionary created through its parameterless
			// constructor; ConfigureViewRegistry fills it and OnObjectConstructorCompleted reads
			// it.
			Container.RegisterType<IDictionary<Type, string>, Dictionary<Type, string>>("ViewTypeToRegionNameMap", new ContainerControlledLifetimeManager(), new InjectionConstructor());

			Container.RegisterType<IFlashTimer, FlashTimer>(new HierarchicalLifetimeManager());

			Container.RegisterType<ICalibrationEditorView, CalibrationEditorViewImpl>(new TransientLifetimeManager());
			Container.RegisterType<PrintService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<IJobDefinitionEditorView, JobEditorDialog>();

			Container.RegisterType<IPONThresholdSetEditorView, PONThresholdSetEditorDialog>(new TransientLifetimeManager());

			Container.RegisterType<IConnectorDefinitionEditorView, ConnectorEditorDialog>(new TransientLifetimeManager());

			Container.RegisterType<ILanguageOptions, LanguageSetup>(new TransientLifetimeManager());

			Container.RegisterType<IBTDialogService, BTDialogServiceImpl>(new TransientLifetimeManager());

			Container.RegisterType(typeof(IItemsChooserView<>), typeof(SelectItemsDialog<>), new TransientLifetimeManager());

			Container.RegisterType<IOPMWavelengthTableEditorView, OPMWavelengthTableEditorDialog>(new TransientLifetimeManager());

			Container.RegisterType<INotificationService, NotificationServiceImpl>(new HierarchicalLifetimeManager());

			Container.RegisterType<IFileDialogService, FileDialogServiceImpl>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IJobChooserView, ChooseJobDialog>(new TransientLifetimeManager());
			Container.RegisterType<IStrataSyncLoginView, StrataSync.StrataSyncLoginViewImpl>(new TransientLifetimeManager());
			Container.RegisterType<IQuoteRequestView, StrataSync.QuoteRequestDialog>(new TransientLifetimeManager());
			// The token store is registered as a ready instance, under a store name distinct from
			// the customer analytics one.
			Container.RegisterInstance<IAccessTokenStore>(new WindowsAccessTokenStore("StrataSyncTokenStore"));
			Container.RegisterType<IStrataSyncManager2, StrataSyncManager2>(new ContainerControlledLifetimeManager());
			#endregion // Other stuff	

			
		}

		/// <summary>
		/// Maps interfaces to the views that implement them on the auto resolver, and view types to
		/// the region names they are placed in when built. One interface can have several
		/// registrations, such as the four views behind the quick test workflow.
		/// </summary>
		protected virtual void ConfigureViewRegistry()
		{
			CATLogger.Debug("Configuring view registry...");
			var resolver = Container.Resolve<IAutoResolver>();

			// ShellWindow controller is ShellWindow
			resolver.Register<IShellWindowModel, ShellWindow>();

			// Default Inspection Module is InspectionModuleView
			resolver.Register<IInspectionModule, InspectionModuleView>();

			// Also user controls that are testing mode specific.
			resolver.Register<IQuickTestWorkflow, QuickTestWorkflowViewController>();
			resolver.Register<IQuickTestWorkflow, CaptureControls>();
			resolver.Register<IQuickTestWorkflow, InspectedImageControls2>();
			resolver.Register<IQuickTestWorkflow, FiberView.FCProImageView>();

			resolver.Register<IJobWorkflow, JobWorkflowViewController>();
			resolver.Register<IJobWorkflow, InspectedImageControls2>();
			resolver.Register<IJobWorkflow, FiberView.FCProImageView>();

			// Camera controller is all the MPC user Controls
			resolver.Register<IMPCSelector, MicroscopeView>();
			resolver.Register<IMPCSelector, MicImageControls>();

			// Entries added here are read by OnObjectConstructorCompleted whenever one of these
			// view types is built, placing it into the named region.
			var viewTypeToRegionNameMap = Container.Resolve<IDictionary<Type, string>>("ViewTypeToRegionNameMap");
			viewTypeToRegionNameMap[typeof(InspectionModuleView)] = "ModuleViews";
			viewTypeToRegionNameMap[typeof(MicImageControls)] = "ImageControls";
			viewTypeToRegionNameMap[typeof(InspectedImageControls2)] = "ImageControls";
			viewTypeToRegionNameMap[typeof(CaptureControls)] = "TestControls";

			// Large module views and setup pages use SingleOnAppBootstrapper; registrations with
			// no argument take the resolver's default.
			var lifetime = AutoResolverLifetimeType.SingleOnAppBootstrapper;
			resolver.Register<IOPMModule, OPMLargeView>(lifetime);
			resolver.Register<IOPMModule, OPMSmallView>();

			viewTypeToRegionNameMap[typeof(OPMLargeView)] = "ModuleViews";
			// The small view goes to its own region, while the large one shares ModuleViews.
			viewTypeToRegionNameMap[typeof(OPMSmallView)] = "OPMSmallView";
			resolver.Register<IOPMModule, RootLevelHandler>();

			resolver.Register<ITestGridNavigator, TestGridNavigatorWindow>(AutoResolverLifetimeType.Transient);
			resolver.Register<ILinearTestNavigator, LinearTestNavigatorWindow>(AutoResolverLifetimeType.Transient);

			resolver.Register<IImportWorkflowManager, ImportView>();
			resolver.Register<IOPMImportWorkflow, OPMImportView>();
			resolver.Register<IOrcaImportWorkflow, OrcaImportView>();
			resolver.Register<IENIProjectImportWorkflow, ENIProjectImportView>();
			viewTypeToRegionNameMap[typeof(EVTARA.FIT.FiberChek.UI.Import.ImportView)] = "ModuleViews";
			viewTypeToRegionNameMap[typeof(EVTARA.FIT.FiberChek.UI.Import.OPMImportView)] = "ImportTabContent";
			viewTypeToRegionNameMap[typeof(EVTARA.FIT.FiberChek.UI.Import.OrcaImportView)] = "ImportTabContent";
			viewTypeToRegionNameMap[typeof(EVTARA.FIT.FiberChek.UI.Import.ENIProjectImportView)] = "ImportTabContent";

			#region Setup Resolver

			// Setup pages go on the separately named resolver, keyed by their setup model type.
			var setupResolver = Container.Resolve<IAutoResolver>("SetupViews");

			setupResolver.Register<LanguageSetup, LanguageSetupView>(lifetime);
			setupResolver.Register<ViewSetup, ViewSetupPage>(lifetime);
			setupResolver.Register<MicroscopeSetup, MicroscopePage>(lifetime);
			setupResolver.Register<CompanyInfoSetup, CompanyInfoPage>(lifetime);
			setupResolver.Register<JobInfoSetup, JobInfoPage>(lifetime);
			setupResolver.Register<PCProfilesSetup, FCProProfilesSetupPage>(lifetime);
			setupResolver.Register<ReportOptionsSetup, ReportOptionsPage>(lifetime);

			setupResolver.Register<OPMSoftwareSetup, OPMSoftwareSetupView>(lifetime);
			setupResolver.Register<GeneralSetup, GeneralSetupView>(lifetime);
			setupResolver.Register<PowerChekTipSetup, PowerChekTipSetupView>(lifetime);

			setupResolver.Register<ICalibrationsSetup, CalibrationsSetupPage>(lifetime);
			setupResolver.Register<NTSCSetup, NTSCSetupView>(lifetime);
			setupResolver.Register<USBSettings, USBSettingsView>(lifetime);
			setupResolver.Register<FCMobileSupportSetup, FCMobileSupportSetupView>(lifetime);
			setupResolver.Register<LicensingSetup, LicensingPage>(lifetime);

			setupResolver.Register<DeviceProfilesSetup, DeviceProfilesSetupPage>(lifetime);
			setupResolver.Register<DeviceSettingsSetup, DeviceSettingsView>(lifetime);
			setupResolver.Register<StoredWavelengthsSetup, StoredWavelengthEditor>(lifetime);
			setupResolver.Register<OrcaLanguageSetup, OrcaLanguageSetupView>(lifetime);
			setupResolver.Register<IJobDefinitionManager, JobDefinitionsPage>(lifetime);

			setupResolver.Register<ENIGeneralSetup2, ENIGeneralSetupView>(lifetime);
			setupResolver.Register<IPONThresholdSetsDeviceSetup, PONThresholdSetsDeviceSetupPage>(lifetime);
			setupResolver.Register<IPONThresholdSetsPCSetup, PONThresholdSetsPCSetupPage>(lifetime);
			setupResolver.Register<BluetoothSetup, BluetoothSetupView>(lifetime);

			setupResolver.Register<IOPMWavelengthTablesPCSetup, OPMWavelengthTablesPCSetupPage>(lifetime);
			setupResolver.Register<IOPMWavelengthTablesDeviceSetup, OPMWavelengthTablesDeviceSetupPage>(lifetime);
			setupResolver.Register<IOLTWavelengthTablesPCSetup, OLTWavelengthTablesPCSetupPage>(lifetime);
			setupResolver.Register<IOLTWavelengthTablesDeviceSetup, OLTWavelengthTablesDeviceSetupPage>(lifetime);
			setupResolver.Register<IORLWavelengthTablesPCSetup, ORLWavelengthTablesPCSetupPage>(lifetime);
			setupResolver.Register<IORLWavelengthTablesDeviceSetup, ORLWavelengthTablesDeviceSetupPage>(lifetime);
			setupResolver.Register<TantorWifiSetup, TantorWifiSetupView>(lifetime);

			setupResolver.Register<DeviceInfoSetup, DeviceInfoView>(lifetime);
			// DeviceSettingsView also serves as the page for power settings.
			setupResolver.Register<PowerSettingsSetup, DeviceSettingsView>(lifetime);
			setupResolver.Register<DeviceUserInfoSetup, DeviceUserInfoSetupView>(lifetime);

			setupResolver.Register<SCFConnectorDefinitionSetup, SCFConnectorSetupPage>(lifetime);

			setupResolver.Register<PCConnectorDefinitionSetup, PCConnectorSetupPage>(lifetime);

			setupResolver.Register<FirmwareCatalogSetup, FirmwareCatalogSetupView>(lifetime);
			setupResolver.Register<IFirmwareUpdateSetup, FirmwareUpdateSetupView>(lifetime);
			setupResolver.Register<StrataSyncSetup2, StrataSyncSetupView2>(lifetime);

			// The application model is registered on the main resolver, not the setup one.
			resolver.Register<IApplicationModel, SoftwareUpdateMgr>();
			#endregion // Setup Resolver
		}

		/// <summary>
		/// Loads environment variables and fills in each directory and flag that was not set
		/// explicitly, prepares the temp and app data folders, optionally reverts or migrates user
		/// data from an older version, and sets report engine defaults; IsVariableSet guards each
		/// value so an explicit variable always wins.
		/// </summary>
		protected override void ConfigureEnvironment()
		{
			ExeMain.Logger.Log("Configuring Environment...");

			FCProEnvironment.Load();

			string vsSolutionDir = GetVSSolutionDir();

			// Dev mode is assumed when a solution directory was found, unless IsInDevEnvironment
			// is set explicitly.
			if (!FCProEnvironment.IsVariableSet("IsInDevEnvironment"))
				FCProEnvironment.IsInDevEnvironment = !string.IsNullOrEmpty(vsSolutionDir);

			// Determine what the install directory is
			if (!FCProEnvironment.IsVariableSet("InstallDirectory"))
			{
				string installDir = null;
				// In dev mode the install directory is a folder of loose files in the solution;
				// otherwise it is the assembly's folder, or the working directory when that is
				// empty.
				if (FCProEnvironment.IsInDevEnvironment)
				{
					installDir = Path.Combine(vsSolutionDir, "Install Directory Loose Files");
				}
				else
				{
					var asm = typeof(App).Assembly;

					installDir = Path.GetDirectoryName(typeof(App).Assembly.Location);

					if (MiscUtils.IsNullOrEmpty(installDir))
						installDir = Environment.CurrentDirectory;
				}

				FCProEnvironment.InstallDirectory = installDir;
			}

			// Set the temporary directory
			if (!FCProEnvironment.IsVariableSet("TempDir"))
				FCProEnvironment.TempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FiberChekPRO", "Temp");
			// The temp directory is emptied on each start, or created if missing.
			if (System.IO.Directory.Exists(FCProEnvironment.TempDir))
				MiscUtils.ClearDirectoryContents(FCProEnvironment.TempDir);
			else
				System.IO.Directory.CreateDirectory(FCProEnvironment.TempDir);


			string appDirName = Path.GetFileName(FCProEnvironment.InstallDirectory);

			// In dev mode the folder name comes from the install path's hash, so separate working
			// copies get separate data; the four hash bytes are folded to two by XOR, e.g. bytes
			// 12 34 56 78 give 44 4C, read as the 16-bit value 4C44 on a little-endian machine,
			// giving a name that starts with 4C44.
			if (FCProEnvironment.IsInDevEnvironment)
			{
				byte[] hashBytes = System.BitConverter.GetBytes(FCProEnvironment.InstallDirectory.GetHashCode());
				byte[] rnd = new byte[2];
				for (int i = 0; i < 2; ++i)
					rnd[i] = (byte)(hashBytes[i] ^ hashBytes[i + 2]);

				appDirName = String.Format("{0:X4}.FiberChekPRO", System.BitConverter.ToUInt16(rnd, 0));
			}

			string editionPart = "";
			if (FCProEnvironment.IsATTEdition)
				editionPart = " ATT";
			else if (FCProEnvironment.IsDalradexEdition)
				editionPart = " Dalradex";
			else if (FCProEnvironment.IsBTEdition)
				editionPart = " BT";

			string debugPart = "";

			// Setup application data folder
			if (!FCProEnvironment.IsVariableSet("AppDataDirectory"))
			{
				var appDataDir = appDirName + editionPart + debugPart;

				// Fix for the unfiltered edition to work on BT machines. Because its "official"
				// edition code is actually STD, it tries to create a directory starting with "BT BT".
				if (FCProEnvironment.IsBTEdition)
					appDataDir = appDataDir.Replace("BT BT", "BT");

				FCProEnvironment.AppDataDirectory = System.IO.Path.Combine(DotNetCommons.Folders.CommonAppData, "Zalronex", appDataDir);
				System.IO.Directory.CreateDirectory(FCProEnvironment.AppDataDirectory);

				// Useful for setup loading plugin configurations in development.
				if (FCProEnvironment.IsInDevEnvironment)
				{
					System.IO.File.WriteAllText(System.IO.Path.Combine(
						FCProEnvironment.AppDataDirectory, "InstallDirectory.txt"),
						FCProEnvironment.InstallDirectory);
				}
			}

			// Determine if this is the first time FiberChekPro is running.
			if (!FCProEnvironment.IsVariableSet("IsFirstTimeRunning"))
				FCProEnvironment.IsFirstTimeRunning = !System.IO.File.Exists(System.IO.Path.Combine(
					FCProEnvironment.AppDataDirectory, "User_Prefs.xml"));

			// SkipCopyAppData turns off the migration below; the first-run flag above was fixed
			// before it, so migrated prefs do not change it.
			bool skipCopyAppData = FCProEnvironment.GetBool("SkipCopyAppData");

			// RevertDatabase asks for confirmation, sends the Database folder and User_Prefs.xml
			// to the recycle bin, and skips migration so the deleted data is not restored from an
			// older version.
			if (FCProEnvironment.GetBool("RevertDatabase"))
			{
				var result = MessageBox.Show("Are you sure you want to revert your database and settings to their default states?", "", MessageBoxButton.YesNo);
				if (result == MessageBoxResult.Yes)
				{
					skipCopyAppData = true;

					Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "Database"), Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
					Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "User_Prefs.xml"), Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
				}
			}

			// Maybe copy user prefs and database from previous or other edition versions (if available)
			if (!skipCopyAppData)
			{
				// Looks for the newest older data folder with the same edition suffix, counting
				// down from 1.9; failing that, one edition falls back to the suffix-less folders
				// from 2.0 down, and the STD edition falls back to one other edition's folders
				// from 1.9 down.
				var prevVersion = GetPreviousAppDataDir(editionPart, debugPart, 1.9);
				if (!prevVersion.Exists)
				{
					if (FCProEnvironment.IsATTEdition)
						prevVersion = GetPreviousAppDataDir("", debugPart, 2.0);
					else if (MiscUtils.EqualsIgnoreCase(FCProEnvironment.EditionCode, "STD"))
						prevVersion = GetPreviousAppDataDir(" ATT", debugPart, 1.9);
				}

				// Only missing files are filled in: prefs come from NEW_User_Prefs.xml when
				// present, else User_Prefs.xml, and the whole Database folder is copied only when
				// Database.xml is absent.
				if (prevVersion != null && prevVersion.Exists)
				{
					// Copy the previous user preference file if there is none yet
					var userPrefsPath = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "User_Prefs.xml");
					if (!System.IO.File.Exists(userPrefsPath))
					{
						var previousPrefsPath = System.IO.Path.Combine(prevVersion.FullName, "NEW_User_Prefs.xml");
						if (!System.IO.File.Exists(previousPrefsPath))
							previousPrefsPath = System.IO.Path.Combine(prevVersion.FullName, "User_Prefs.xml");

						if (System.IO.File.Exists(previousPrefsPath))
							System.IO.File.Copy(previousPrefsPath, userPrefsPath);
					}

					// Copy the previous database if there is none yet
					var prevDatabaseDir = System.IO.Path.Combine(prevVersion.FullName, "Database");
					if (System.IO.Directory.Exists(prevDatabaseDir))
					{
						if (!System.IO.File.Exists(System.IO.Path.Combine(
							FCProEnvironment.AppDataDirectory, "Database", "Database.xml")))
							MiscUtils.CopyDirectory(prevDatabaseDir, System.IO.Path.Combine(
								FCProEnvironment.AppDataDirectory, "Database"), true);
					}
				}

				// Database2.xml is seeded once from Database.xml; LoadSettings later saves
				// migrated user info into Database2.xml.
				string db1 = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Database.xml");
				string db2 = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Database2.xml");

				if (System.IO.File.Exists(db1) && !System.IO.File.Exists(db2))
				{
					System.IO.File.Copy(db1, db2);
				}
			}

			// Some essential folders if they aren't already set.
			if (!FCProEnvironment.IsVariableSet("PluginDirectory"))
				FCProEnvironment.PluginDirectory = System.IO.Path.Combine(
					FCProEnvironment.InstallDirectory, "Plugins");
			if (!FCProEnvironment.IsVariableSet("JobDefinitionsDirectory"))
				FCProEnvironment.JobDefinitionsDirectory = DotNetCommons.MiscUtils.PathCombine(
					FCProEnvironment.AppDataDirectory, "Database", "JobDefinitions");
			if (!FCProEnvironment.IsVariableSet("JobsWIPDirectory"))
				FCProEnvironment.JobsWIPDirectory = System.IO.Path.Combine(
					DotNetCommons.Folders.MyDocuments, "Zalronex", "FiberChekPRO", "Work-in-progress");

			if (FCProEnvironment.GetBool("DisableFTree"))
				FunctionalTree.Disabled = true;

			// Any defaults for new reporting have to be set before loading application properties
			// where there reporting objects are created or defaulted to true
			bool? mpoNewEngine = null;
			// A group variable such as Reports.MPO.NewEngine sets the default for each unset
			// per-report variable of its group, and true is used when the group is unset too; e.g.
			// Reports.MPO.NewEngine=false with nothing else set makes all three MPO entries false.
			if (FCProEnvironment.IsVariableSet("Reports.MPO.NewEngine"))
				mpoNewEngine = FCProEnvironment.GetBool("Reports.MPO.NewEngine");
			foreach (var name in new string[] { "Reports.MPO.Live.NewEngine",
											"Reports.MPO.Import.Single.NewEngine",
											"Reports.MPO.Import.Grouped.NewEngine" })
			{
				if (!FCProEnvironment.IsVariableSet(name))
					FCProEnvironment.SetBool(name, mpoNewEngine ?? true);
			}

			// The same rule applies to the two Simplex entries.
			bool? simplexNewEngine = null;
			if (FCProEnvironment.IsVariableSet("Reports.Simplex.NewEngine"))
				simplexNewEngine = FCProEnvironment.GetBool("Reports.Simplex.NewEngine");
			foreach (var name in new string[] { "Reports.Simplex.Live.Single.NewEngine",
											"Reports.Simplex.Import.Single.NewEngine" })
			{
				if (!FCProEnvironment.IsVariableSet(name))
					FCProEnvironment.SetBool(name, simplexNewEngine ?? true);
			}
		}

		/// <summary>
		/// Walks back one tenth of a version at a time from startingVersion and returns the first
		/// directory that exists, or the last one tried when none does; the walk stops once the
		/// value is no longer above 1.2. The minor part is rounded to absorb double drift: 1.9
		/// minus 0.1 is stored as about 1.7999, and Math.Round(17.999) % 10 gives 8.
		/// </summary>
		private static DirectoryInfo GetPreviousAppDataDir(string editionPart, string debugPart, double startingVersion)
		{
			double versionPart = startingVersion;
			DirectoryInfo ret = null;
			do
			{
				int majorPart = (int)versionPart;
				int minorPart = ((int)Math.Round(versionPart * 10)) % 10;
				ret = new DirectoryInfo(GetAppDataDir(new Version(majorPart, minorPart), editionPart, debugPart));
				versionPart -= 0.1;
			}
			while (versionPart > 1.2 && !ret.Exists);

			return ret;
		}

		/// <summary>
		/// Versions with major 2 and up live under one common app data subfolder, older versions
		/// under another.
		/// </summary>
		internal static string GetAppDataDir(Version version, string editionPart, string debugPart)
		{
			var appDataDirName = GetAppDataDirName(version, editionPart, debugPart);

			return System.IO.Path.Combine(DotNetCommons.Folders.CommonAppData,
				version.Major >= 2 ? "Zalronex" : "EVTARA",
				appDataDirName);
		}

		/// <summary>
		/// From 1.6 the name holds the two-part version and the edition suffix; from 1.3 to 1.5
		/// only the version; before 1.3 no version at all, and only one edition suffix gives a
		/// separate name. E.g. version 1.4 with any edition gives the base name, a space and 1.4.
		/// </summary>
		internal static string GetAppDataDirName(Version version, string editionPart, string debugPart)
		{
			string versionString = version.ToString(2);
			if (version >= new Version("1.6"))
				return "FiberChekPRO " + versionString + editionPart + debugPart;
			else if (version >= new Version("1.3"))
				return "FiberChekPRO " + versionString + debugPart;
			else
			{
				if (editionPart == " BT")
					return "FiberChekPRO-BT" + debugPart;
				else
					return "FiberChekPRO" + debugPart;
			}
		}

		/// <summary>
		/// Starts from this assembly's version and replaces it with the latest version FCProAppInfo
		/// finds in the install folder; a failure there is logged and the assembly version is
		/// returned.
		/// </summary>
		private static Version GetLatestAssyVersion()
		{
			Version ver = typeof(App).Assembly.GetName().Version;
			string installDir = Path.GetDirectoryName(typeof(App).Assembly.Location);

			try
			{
				ver = FCProAppInfo.GetLatestAssyVersion(installDir);
			}
			catch (Exception ex)
			{
				ExeMain.Logger.Log(String.Format("WARN: Caught exception getting latest assembly version:\n\t{0}: {1}", ex.GetType().Name, ex.Message));
			}

			return ver;
		}


		/// <summary>
		/// Configures log4net from the debug or release XML file in the install directory, replaces
		/// the boot CATLogger with a log4net wrapper, and applies environment switches for thread
		/// marshaller, console and device message logging.
		/// </summary>
		protected override void ConfigureLogging()
		{
			ExeMain.Logger.Log("Configuring Logging...");
			FileInfo logConfigInfo = null;
			if (FCProEnvironment.IsScratchArtifactEdition || FCProEnvironment.IsInDevEnvironment)
				logConfigInfo = new FileInfo(Path.Combine(FCProEnvironment.InstallDirectory, "Log4NetConfig_Debug.xml"));
			else
				logConfigInfo = new FileInfo(Path.Combine(FCProEnvironment.InstallDirectory, "Log4NetConfig.xml"));

			XmlConfigurator.Configure(logConfigInfo);
			CATLogger = new Log4NetLogWrapper(log4net.Core.LoggerManager.GetLogger(typeof(App).Assembly, typeof(App)));

			// Thread marshaller logging defaults to on for internal machines running a non-release
			// build, unless the variable was set explicitly.
			bool logThreading = FCProAppInfo.IsInternalMachine;
			logThreading &= FCProAppInfo.GetMyInfo().BuildType != BuildType.Release;
			if (logThreading)
			{
				if (!FCProEnvironment.IsVariableSet("EnableThreadingServiceLogging"))
					FCProEnvironment.SetBool("EnableThreadingServiceLogging", true);
			}

			if (FCProEnvironment.GetBool("EnableThreadingServiceLogging"))
			{
				ThreadingLogger = log4net.Core.LoggerManager.GetLogger(typeof(App).Assembly, "ThreadingService");
				WPFThreadMarshaller.LogDelegate = WPFThreadMarshallerLog;
			}

			// Outside dev mode, console appenders are silenced by raising their threshold to Off,
			// unless EnableConsoleLogging is set.
			if (!FCProEnvironment.IsInDevEnvironment && !FCProEnvironment.GetBool("EnableConsoleLogging"))
			{
				foreach (log4net.Appender.ConsoleAppender apd in log4net.LogManager.GetRepository().GetAppenders().OfType<log4net.Appender.ConsoleAppender>())
				{
					apd.Threshold = log4net.Core.Level.Off;
				}
			}

			if (FCProEnvironment.GetBool("SCFDeviceMsgStream.IsTraceLoggingDisabled_Global"))
			{
				SCFBinaryMsgStream.IsTraceLoggingEnabled_Global = false;
			}

			if (FCProEnvironment.GetBool("LogHeartbeatOnShift"))
			{
				SCFBinaryMsgStream.LogHeartbeatOnShift = true;
			}

			ExeMain.Logger.TryDeleteOlderLogs(10);

		}
		/// <summary>
		/// Writes each marshaller message at Debug level under the marshaller's type, preceded once
		/// by a divider line.
		/// </summary>
		protected virtual void WPFThreadMarshallerLog(string msg)
		{
			if (_firstLoggingEvent)
			{
				string divider = "================================================================";
				this.ThreadingLogger.Log(typeof(WPFThreadMarshaller), log4net.Core.Level.Debug, divider, null);
				_firstLoggingEvent = false;
			}

			this.ThreadingLogger.Log(typeof(WPFThreadMarshaller), log4net.Core.Level.Debug, msg,null);
		}
		/// <summary>
		/// Builds the list of UI cultures from the LanguageSources resource dictionary, picks the
		/// selected culture, and loads translations either through the internal translation tables
		/// or the base implementation, then applies edition-specific terminology.
		/// </summary>
		protected override void LoadLocalizedResources()
		{
			CATLogger.Debug("Loading localized resources...");

			// Extract additional languages supported to a collection.
			var cis = new List<CultureInfo>();
			if (System.Windows.Application.Current != null)
			{
				var langSources = System.Windows.Application.Current.TryFindResource("LanguageSources") as ResourceDictionary;
				if (langSources != null)
				{
					// Each string key must be a valid culture name, since a CultureInfo is built
					// from it; keys are sorted so the culture list and the source table follow the
					// same order, and only values that are a Uri are registered as sources.
					cis.AddRange(langSources.Keys.OfType<string>().OrderBy(s => s).Select(s => new CultureInfo(s)));

					Uri uri = null;
					foreach (string name in langSources.Keys.OfType<string>().OrderBy(s => s))
					{
						uri = langSources[name] as Uri;
						if (uri != null)
						{
							TranslationTables.LanguageSources.Add(name, uri);
						}
					}
				}
				else
				{
					CATLogger.Error("Something really bad happened! Cannot find language sources in resources xaml.");
				}
			}

			// With no language sources found, en-US is the only culture.
			if (cis.Count == 0)
				cis.Add(new CultureInfo("en-US"));

			var uiSettings = Container.Resolve<IFCProUISettings>();

			var uiCis = new CultureInfoExCollection(cis, Thread.CurrentThread.CurrentUICulture, uiSettings);
			Container.RegisterInstance<CultureInfoExCollection>("AvailableUICultures", uiCis, new ContainerControlledLifetimeManager());

			// The closest available culture to the thread's UI culture is stored as
			// PCDefaultBestMatch, falling back to en-US; the unmatched culture is stored as
			// PCDefault.
			var currentCulture = Thread.CurrentThread.CurrentUICulture;
			var bestMatch = uiCis.FindClosestMatch(currentCulture);
			if (bestMatch == null)
				bestMatch = new CultureInfoEx("en-US");

			// On the PC, this corresponds to the value sent to the driver as country code on device handshake
			Container.Resolve<IRuntimePropertyScope>().SetProperty(currentCulture, "PCDefault");
			Container.Resolve<IRuntimePropertyScope>().SetProperty(bestMatch, "PCDefaultBestMatch");

			// DAT-13872 Force Windows control to the name "en-US" instead of one of our custom 
			// ones which might vary from the default.
			Thread.CurrentThread.CurrentUICulture = uiCis.SelectedCulture;

			// The formatting culture is changed only when a culture is stored in the UI settings;
			// otherwise number and date formats stay as the system set them.
			if (!MiscUtils.IsNullOrEmpty(uiSettings.Culture))
			{
				Thread.CurrentThread.CurrentCulture = uiCis.SelectedCulture;
			}

			// Translation engine functionality
			TranslationTables.OnProcessStringCallback = FCProAppBootstrapper.ProcessStringCallback;

			// Any registered language source selects the internal translation engine, which loads
			// the selected culture by name.
			if (TranslationTables.LanguageSources.Count > 0)
			{
				// By virtue of ther resource dictionary names, means we are going to
				// use the internal translation engine
				TranslationTables.LoadLanguage(uiCis.SelectedCulture.Name);
			}
			else
				base.LoadLocalizedResources();

			// Adding BT specific terminology as runtime only.
			if (FCProEnvironment.IsBTEdition)
			{
				TranslationTables.SetRuntimeEntry("Location", "POI");
				TranslationTables.SetRuntimeEntry("Job ID", "Job No./WM Task No.");
				TranslationTables.SetRuntimeEntry("Cable ID", "Circuit");
				TranslationTables.SetRuntimeEntry("Job Comments", "Notes");
				TranslationTables.SetRuntimeEntry("AboutText", "Zalronex FiberChekPRO Version {0} BT Edition");

				TranslationTables.SetRuntimeEntry("ReportLayout.EldeLorXml", "AlmeTra Xml");
				TranslationTables.SetRuntimeEntry("AlmeTraXmlSaved", "AlmeTra Xml report saved to \"{0}\"", new KeyValuePair<string, string>("IsCloseable", "True"));
			}

			if (FCProEnvironment.IsATTEdition)
			{
				// Replacement labels are passed through Localize so they appear in the selected
				// language.
				TranslationTables.SetRuntimeEntry("Cable ID", "Rack".Localize());
				TranslationTables.SetRuntimeEntry("Report/Cable ID", "Rack".Localize());

				TranslationTables.SetRuntimeEntry("Connector ID", "Panel/Shelf".Localize());
				TranslationTables.SetRuntimeEntry("Report/Connector ID", "Panel/Shelf".Localize());

				TranslationTables.SetRuntimeEntry("Fiber ID", "Port".Localize());
				TranslationTables.SetRuntimeEntry("Report/Fiber ID", "Port".Localize());

				TranslationTables.SetRuntimeEntry("AboutText", "Zalronex FiberChekPRO Version {0} VALDARIX Edition");
			}

			// FoceStringMap Old to New for DAT-21079. Better error detail/recovery description.
			TranslationTables.SetKeyMapping(ErrorCode.OperationAborted.FullName(),
				"OperationAbortedError");

			// For a culture other than en-US, a resource dictionary keyed by that culture name, if
			// found, has each entry copied over the application resource with the same key.
			if (!uiCis.SelectedCulture.Name.Equals("en-US"))
			{
				var app = System.Windows.Application.Current;
				var resDict = app.TryFindResource(uiCis.SelectedCulture.Name) as ResourceDictionary;
				if (resDict != null)
				{
					foreach (var key in resDict.Keys)
					{
						app.Resources[key] = resDict[key];
					}
				}
			}
		}



		/// <summary>
		/// Loads User_Prefs.xml into the app and UI settings objects, upgrading older schemas step
		/// by step, or creates defaults with edition-specific values; then registers them, applies
		/// the Shift-key reset, saves migrated user info, builds the recent files list and clamps
		/// UI scaling.
		/// </summary>
		protected override void LoadSettings()
		{
			CATLogger.Debug("Loading settings...");

			///////////////////////////////////////////
			// Application settings node
			///////////////////////////////////////////

			string settingsPath = DotNetCommons.MiscUtils.PathCombine(
				FCProEnvironment.AppDataDirectory, "User_Prefs.xml");

			XDocument settingsDoc = null;

			#region Load User_Prefs.xml from the corresponding file or create empty settings tree ...

			if (System.IO.File.Exists(settingsPath))
			{
				try
				{
					settingsDoc = XDocument.Load(settingsPath);
					CATLogger.Debug("Loading from existing file...");
				}
				catch (System.Exception ex) // Maybe someone tried to mess with the settings
				{
					CATLogger.Error(@"Unable to load existing settings file, using defaults", ex);

					// Just in case unable to load the settings file, at least attempt to delete it
					// for when the user runs again and they will get new settings.
					System.IO.File.Delete(settingsPath);

					settingsDoc = null;
				}
			}

			#endregion

			#region Create an empty settings tree or update existing settings

			FCProAppSettings appSettings = null;
			FCProUISettings uiSettings = null;

			XDocument userInfoDbDoc = null;

			// User info is read from Database.xml before the settings are parsed because the 1.4
			// upgrade moves naming fields into it.
			UserInfo createdUserInfo = TryCreateUserInfo(out userInfoDbDoc);

			if (settingsDoc != null)
			{
				var appSettingsRootSD = (from e in settingsDoc.Root.DescendantsAndSelf()
										 where e.Name == "FCProAppSettings"
										 select e).FirstOrDefault();

				// The original settings file exists ... 
				// they are parsed and corresponding scheme will be upgraded, if nessesary ...
				if (appSettingsRootSD != null)
				{
					//////////////////////////////////
					// Migrate 1.3 user info to 1.4
					//////////////////////////////////
					if (createdUserInfo != null)
					{
						// If the old file held none of the moved fields, the user info and its
						// document are dropped so Database2.xml is not rewritten below.
						if (!TryUpdateSettingsToVer1_4(appSettingsRootSD, createdUserInfo))
						{
							createdUserInfo = null;
							userInfoDbDoc = null;
						}
					}

					// Upgrades run oldest first; each adds or converts only what is missing or
					// still in the old form, so running them on a current file changes nothing.
					UpdateAppSettingsToVer1_5(appSettingsRootSD);
					UpdateAppSettingsToVer1_6(appSettingsRootSD);
					UpdateAppSettingsToVer1_7(appSettingsRootSD);
					UpdateAppSettingsToVer2_2(appSettingsRootSD);
					UpdateAppSettingsToVer2_3(appSettingsRootSD);

					appSettings = new FCProAppSettings(appSettingsRootSD);
					// The version-stamped change is applied after the XML upgrades, on the
					// settings object.
					UpdateAppSettings(appSettings);
				}

				var uiSettingsRoot = (from e in settingsDoc.Root.DescendantsAndSelf()
									  where e.Name == "FCProUISettings"
									  select e).FirstOrDefault();

				if (uiSettingsRoot != null)
				{
					uiSettings = new FCProUISettings(uiSettingsRoot);
				}
			}
			else
			{
				// The original settings file does not exist; empty settings tree that consists of default settings will be created
				CATLogger.Debug("No existing file. Creating new settings objects...");
			}

			// A missing file, a missing FCProAppSettings element or a deleted unreadable file all
			// lead to defaults here; two editions default to the Word2003 report format.
			if (appSettings == null)
			{
				appSettings = new FCProAppSettings();

				if (FCProEnvironment.IsATTEdition)
					appSettings.Reporting.Format = ReportFormat.Word2003;

				if (FCProEnvironment.IsBTEdition)
				{
					appSettings.Reporting.Format = ReportFormat.Word2003;
					appSettings.Reporting.EnableEldeLorXml = true;
					appSettings.AutoCheckForFWDownloads = false;
				}
			}

			if (uiSettings == null)
			{
				uiSettings = new FCProUISettings();

				if (FCProEnvironment.IsBTEdition)
				{
					// For BT Edition set this as a default en-GB.
					uiSettings.Culture = "en-GB";
				}
			}
			#endregion

			RegisterSettingsNode(appSettings);
			RegisterSettingsNode(uiSettings);

			// Reset the UI state settings when the Shift key is pressed
			if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift)
			{
				CATLogger.Debug("Resetting UI settings to default values...");
				ResetUIStateSettings(uiSettings);
			}

			#region Update settings and save them if original settings are available ...

			string oldUserPrefsPath = DotNetCommons.MiscUtils.PathCombine(
				FCProEnvironment.AppDataDirectory, "User_Prefs.xml");
			if (System.IO.File.Exists(oldUserPrefsPath)
				&& !System.IO.File.Exists(settingsPath))
			{
				var oldSettingsDoc = XDocument.Load(oldUserPrefsPath);
				UpdateSettings(oldSettingsDoc, appSettings, uiSettings, createdUserInfo);

				try
				{
					System.IO.File.Delete(oldUserPrefsPath);
				}
				catch { }
			}

			// Writes each field's value back into its XML element, then saves the whole document
			// to Database2.xml; a save failure is logged and startup goes on.
			if (userInfoDbDoc != null && createdUserInfo != null)
			{
				foreach (InfoField field in createdUserInfo.Fields)
				{
					field.UpdateXSource();
				}

				try
				{
					userInfoDbDoc.Save(DotNetCommons.MiscUtils.PathCombine(
						FCProEnvironment.AppDataDirectory, "Database", "Database2.xml"));
				}
				catch (Exception ex)
				{
					CATLogger.Error("Caught Exception:", ex);
				}
			}
			#endregion // Update settings and save them if original settings are available ...

			#region Recent Files

			// Keeps at most 8 entries; the stored list is walked in reverse and files that no
			// longer exist are dropped.
			var recentFiles = new RecentItemsList<string>(8);

			foreach (string file in uiSettings.RecentFiles.Reverse())
			{
				if (System.IO.File.Exists(file))
					recentFiles.AddItem(file);
			}

			Container.RegisterInstance<RecentItemsList<string>>("RecentFiles", recentFiles, new ContainerControlledLifetimeManager());
			#endregion // Recent Files

			// Scaling outside 0.75 to 1.5 is reset to 1, e.g. 2.0 becomes 1 while 1.25 is kept,
			// and the result is also published as the GlobalUIScaling application resource.
			double uiScaling = uiSettings.GlobalUIScaling;

			if (uiScaling < 0.75)
				uiScaling = 1;
			if (uiScaling > 1.5)
				uiScaling = 1;

			uiSettings.GlobalUIScaling = uiScaling;

			if (System.Windows.Application.Current != null)
				System.Windows.Application.Current.Resources["GlobalUIScaling"] = uiSettings.GlobalUIScaling;

		}



		/// <summary>
		/// Writes the document as UTF-16 with four-space indentation; CloseOutput makes closing the
		/// writer also close the file.
		/// </summary>
		protected static void SaveXDocToFile(XDocument xdoc, string fullPath)
		{
			XmlWriterSettings xws = new XmlWriterSettings();
			xws.Indent = true;
			xws.CloseOutput = true;
			xws.IndentChars = "    ";
			xws.Encoding = Encoding.Unicode;
			XmlWriter xw = XmlWriter.Create(fullPath, xws);
			xdoc.Save(xw);
			xw.Close();
		}

		/// <summary>
		/// Clears layout-related UI settings; sizes and positions are set to NaN so no stored value
		/// remains.
		/// </summary>
		protected static void ResetUIStateSettings(IFCProUISettings uiSettings)
		{
			var window = uiSettings.Window;
			var iv = uiSettings.InspectionView;

			// Reset default window size and position
			window.IsMaximized = false;
			window.Width = window.Height = double.NaN;
			window.Left = window.Top = double.NaN;

			// Reset thumbnail tile width
			iv.CalibrationTileWidth = iv.ProfileTileWidth = iv.LeftPanelWidth = double.NaN;

			// Place the software setup tree at its default state
			uiSettings.SoftwareSetup.SelectedGroupName = String.Empty;

			// Reset the font size
			uiSettings.GlobalUIScaling = 1;

			// Also clear any persisted properties (from dependency properties)
			DotNetCommons.WPFUtils.PersistentProperties.ClearAllProperties();
		}

		/// <summary>
		/// An unparsable or missing schema version counts as 0.0; anything below 2.4.1, such as
		/// 2.3, gets IncludeConnectorImage turned on once and the version raised to 2.4.1, so a
		/// later choice by the user is not overwritten on the next start.
		/// </summary>
		private void UpdateAppSettings(FCProAppSettings appSettings)
		{
			Version currentVersion;

			if (!Version.TryParse(appSettings.SchemaVersion, out currentVersion))
				currentVersion = new Version(0, 0);

			if (currentVersion < new Version("2.4.1"))
			{
				// Update the app settings schema
				appSettings.SchemaVersion = "2.4.1";

				appSettings.Reporting.IncludeConnectorImage = true;
			}

		}

		/// <summary>
		/// Adds TestOnMFDelay with value 1000 under Microscope only when it is absent.
		/// </summary>
		private void UpdateAppSettingsToVer2_3(XElement appSettingsRoot)
		{
			var micSetting = appSettingsRoot.Element("Microscope");
			if (micSetting.Element("TestOnMFDelay") == null)
			{
				micSetting.Add(new XElement("TestOnMFDelay", new XAttribute("Value", "1000")));
			}
		}

		/// <summary>
		/// AutoCheckForFWDownloads is added as True, or False for one edition, only when missing;
		/// for that edition an existing Reporting element also gains EnableEldeLorXml=True if it
		/// lacks it.
		/// </summary>
		private void UpdateAppSettingsToVer2_2(XElement appSettingsRoot)
		{
			if (appSettingsRoot.Element("AutoCheckForFWDownloads") == null)
			{
				string valueStr = FCProEnvironment.IsBTEdition ? "False" : "True";
				appSettingsRoot.Add(new XElement("AutoCheckForFWDownloads", new XAttribute("Value", valueStr)));
			}

			if (FCProEnvironment.IsBTEdition)
			{
				XElement reporting = appSettingsRoot.Element("Reporting");

				// For existing users upgrading to BT
				if (reporting != null)
				{
					if (reporting.Element("EnableEldeLorXml") == null)
					{
						reporting.Add(new XElement("EnableEldeLorXml", new XAttribute("Value", "True")));
					}
				}
			}
			
		}

		/// <summary>
		/// Existing files without these two Reporting entries get both turned on.
		/// </summary>
		private void UpdateAppSettingsToVer1_7(XElement appSettingsRoot)
		{
			XElement reporting = appSettingsRoot.Element("Reporting");

			if (reporting != null)
			{
				// For existing users upgrading from prior releases
				if (reporting.Element("GenerateDetailedReports") == null)
				{
					reporting.Add(new XElement("GenerateDetailedReports", new XAttribute("Value", "True")));
				}

				// For existing users upgrading from prior releases
				if (reporting.Element("MergeDetailsToOneDoc") == null)
				{
					reporting.Add(new XElement("MergeDetailsToOneDoc", new XAttribute("Value", "True")));
				}
			}
		}
		/// <summary>
		/// A SkipFWUpgradeMap stored with integer values is switched to a string-valued map and
		/// emptied of its old entries.
		/// </summary>
		private void UpdateAppSettingsToVer1_6(XElement appSettingsRoot)
		{
			var skipFWUpgradeMap = appSettingsRoot.Element("SkipFWUpgradeMap");

			if (skipFWUpgradeMap != null && MiscUtils.GetAttributeValue(skipFWUpgradeMap, "Type") == "IDictionary(String,Int32)")
			{
				skipFWUpgradeMap.SetAttributeValue("Type", "IDictionary(String,String)");
				foreach (var child in skipFWUpgradeMap.Elements().ToList())
				{
					child.Remove();
				}
			}
		}
		/// <summary>
		/// Adds AutoCheckForSoftwareUpdates=True when absent.
		/// </summary>
		private void UpdateAppSettingsToVer1_5(XElement appSettingsRoot)
		{
			// For existing users upgrading from prior releases
			if (appSettingsRoot.Element("AutoCheckForSoftwareUpdates") == null)
			{
				appSettingsRoot.Add(
					new XElement("AutoCheckForSoftwareUpdates",
						new XAttribute("Value", "True")));
			}
		}

		/// <summary>
		/// Moves report naming data from the Reporting settings into user info: Incrementer/Current
		/// and Step become the fiber ID index and increment, and NamingSeparator, parsed ignoring
		/// case, becomes the separator string. The old elements are removed even when their values
		/// fail to parse. Returns true when at least one value was found; e.g. Current=12 with no
		/// Step or separator sets Index to 12 and returns true.
		/// </summary>
		protected virtual bool TryUpdateSettingsToVer1_4(XElement appSettingsRoot, UserInfo userInfo)
		{
			XElement reportSettings = appSettingsRoot.Element("Reporting");
			int? reportIndex = null;
			int? reportStep = null;
			string separator = null;

			XAttribute attr = null;

			if (reportSettings != null)
			{

				XElement incrementerElement = reportSettings.Element("Incrementer");
				if (incrementerElement != null)
				{
					XElement element = incrementerElement.Element("Current");
					if (element != null)
					{
						attr = element.Attribute("Value");
						if (attr != null)
						{
							int temp;
							if (int.TryParse(attr.Value, out temp))
							{
								reportIndex = temp;
							}
						}
					}

					element = incrementerElement.Element("Step");
					if (element != null)
					{
						attr = element.Attribute("Value");
						if (attr != null)
						{
							int temp;
							if (int.TryParse(attr.Value, out temp))
							{
								reportStep = temp;
							}
						}
					}

					incrementerElement.Remove();
				}

				XElement naming = reportSettings.Element("NamingSeparator");
				if (naming != null)
				{
					attr = naming.Attribute("Value");
					if (attr != null)
					{
						try
						{
							separator = ((FieldSeparator)Enum.Parse(typeof(FieldSeparator), attr.Value, true)).StringValue();
						}
						catch
						{
							// Do nothing.
						}
					}

					naming.Remove();
				}
			}

			if (reportIndex != null || reportStep != null || separator != null)
			{
				if (reportIndex != null)
				{
					userInfo.FiberID.Index = (int)reportIndex;
				}
				if (reportStep != null)
				{
					userInfo.FiberID.Increment = (int)reportStep;
				}
				if (separator != null)
				{
					userInfo.FieldSeparatorField.Value = separator;
				}
				return true;

			}

			return false;
		}

		/// <summary>
		/// Copies values from an old flat prefs document into the new settings objects, one
		/// top-level element at a time; each Do method sets a property only when its value parses,
		/// leaving the default otherwise.
		/// </summary>
		protected virtual void UpdateSettings(
			XDocument xdoc,
			FCProAppSettings appSettings,
			FCProUISettings uiSettings,
			UserInfo userInfo)
		{
			CATLogger.Debug("Updated settings from 1.2 format to 1.3 format...");

			DoMicroscopeElement(xdoc.Root.Element("Microscope"), appSettings);

			DoPM2AppElement(xdoc.Root.Element("PM2AppSettings"), appSettings);

			DoSelectionsElement(xdoc.Root.Element("Selections"), appSettings);

			DoRecentFilesElement(xdoc.Root.Element("RecentFiles"), uiSettings);

			DoReportingElement(xdoc.Root.Element("Reporting"), appSettings, userInfo);

			DoUIElement(xdoc.Root.Element("UI"), uiSettings);
		}

		/// <summary>
		/// Dotted names such as AutoFocus.RunOnInsert are looked up through TryGetValue on the
		/// Microscope element.
		/// </summary>
		protected virtual void DoMicroscopeElement(XElement microscope, FCProAppSettings appSettings)
		{
			bool autoFocusRunOnInsert;
			if (UtilityExtensionMethods.TryParseBool(microscope.TryGetValue("AutoFocus.RunOnInsert"), out autoFocusRunOnInsert))
			{
				appSettings.Microscope.AutoFocus.RunOnInsert = autoFocusRunOnInsert;
			}

			bool autoFocusTestOnAutoFocus;
			if (UtilityExtensionMethods.TryParseBool(microscope.TryGetValue("AutoFocus.TestOnAutoFocus"), out autoFocusTestOnAutoFocus))
			{
				appSettings.Microscope.AutoFocus.TestOnAutoFocus = autoFocusTestOnAutoFocus;
			}

			// Enum values are parsed into an object and then cast to the enum type.
			object captureButtonBehavior;
			if (UtilityExtensionMethods.TryParseEnum<CaptureButtonBehavior>(microscope.TryGetValue("CaptureButtonBehavior"), out captureButtonBehavior))
			{
				appSettings.Microscope.CaptureButtonBehavior = MiscUtils.Cast<CaptureButtonBehavior>(captureButtonBehavior);
			}

			bool isAutoCenterOn;
			if (UtilityExtensionMethods.TryParseBool(microscope.TryGetValue("IsAutoCenterOn"), out isAutoCenterOn))
			{
				appSettings.Microscope.IsAutoCenterOn = isAutoCenterOn;
			}

			bool p5000iFindDefectsOutsizeZones;
			if (UtilityExtensionMethods.TryParseBool(microscope.TryGetValue("P5000i.FindDefectsOutsizeZones"), out p5000iFindDefectsOutsizeZones))
			{
				appSettings.Microscope.P5000i.FindDefectsOutsizeZones = p5000iFindDefectsOutsizeZones;
			}
		}

		/// <summary>
		/// Old OPM logging values: strings are copied only when non-empty and the interval only
		/// when TimeSpan.TryParse accepts it, such as 00:05:00 for five minutes.
		/// </summary>
		protected virtual void DoPM2AppElement(XElement pm2, FCProAppSettings appSettings)
		{
			string logFileDir = pm2.TryGetValue("LogFileDir");
			if (!DotNetCommons.MiscUtils.IsNullOrEmpty(logFileDir))
			{
				appSettings.OPM.LogFileDir = logFileDir;
			}

			string logFileBaseName = pm2.TryGetValue("LogFileBaseName");
			if (!DotNetCommons.MiscUtils.IsNullOrEmpty(logFileBaseName))
			{
				appSettings.OPM.LogFileBaseName = logFileBaseName;
			}

			bool IsAutoLoggingEnabled;
			if (UtilityExtensionMethods.TryParseBool(pm2.TryGetValue("IsAutoLoggingEnabled"), out IsAutoLoggingEnabled))
			{
				appSettings.OPM.IsAutoLoggingEnabled = IsAutoLoggingEnabled;
			}

			TimeSpan AutoLoggingInterval;
			if (TimeSpan.TryParse(pm2.TryGetValue("AutoLoggingInterval"), out AutoLoggingInterval))
			{
				appSettings.OPM.AutoLoggingInterval = AutoLoggingInterval;
			}

			bool IsSpeechEnabled;
			if (UtilityExtensionMethods.TryParseBool(pm2.TryGetValue("IsSpeechEnabled"), out IsSpeechEnabled))
			{
				appSettings.OPM.IsSpeechEnabled = IsSpeechEnabled;
			}

			string SelectedVoice = pm2.TryGetValue("SelectedVoice");
			if (!MiscUtils.IsNullOrEmpty(SelectedVoice))
			{
				appSettings.OPM.SelectedVoice = SelectedVoice;
			}
		}

		/// <summary>
		/// Old selection values; the magnification entries are parsed as enum names.
		/// </summary>
		protected virtual void DoSelectionsElement(XElement selections, FCProAppSettings appSettings)
		{
			string microscope = selections.TryGetValue("Microscope");
			if (!DotNetCommons.MiscUtils.IsNullOrEmpty(microscope))
			{
				appSettings.Selections.Microscope = microscope;
			}

			object preferredLiveMag;
			if (UtilityExtensionMethods.TryParseEnum<MagnificationType>(selections.TryGetValue("PreferredLiveMag"), out preferredLiveMag))
			{
				appSettings.Selections.PreferredLiveMag = MiscUtils.Cast<MagnificationType>(preferredLiveMag);
			}

			object preferredInspectedMag;
			if (UtilityExtensionMethods.TryParseEnum<MagnificationType>(selections.TryGetValue("PreferredInspectedMag"), out preferredInspectedMag))
			{
				appSettings.Selections.PreferredInspectedMag = MiscUtils.Cast<MagnificationType>(preferredInspectedMag);
			}

			bool ShowScratchView;
			if (UtilityExtensionMethods.TryParseBool(selections.TryGetValue("ShowScratchView"), out ShowScratchView))
			{
				appSettings.Selections.ShowScratchView = ShowScratchView;
			}

			bool showOverlays;
			if (UtilityExtensionMethods.TryParseBool(selections.TryGetValue("ShowOverlays"), out showOverlays))
			{
				appSettings.Selections.ShowOverlays = showOverlays;
			}
		}

		protected virtual void DoRecentFilesElement(XElement recentFiles, FCProUISettings uiSettings)
		{
			// Keep all files, not just the ones that exist
			if (recentFiles != null)
			{
				foreach (XElement file in recentFiles.Elements("Value"))
				{
					uiSettings.RecentFiles.Add(file.Value);
				}
			}

		}

		/// <summary>
		/// Incrementer and separator values go into user info and are skipped when there is none.
		/// </summary>
		protected virtual void DoReportingElement(XElement reporting, FCProAppSettings appSettings, UserInfo userInfo)
		{
			object layout;
			if (UtilityExtensionMethods.TryParseEnum<ReportLayout>(reporting.TryGetValue("Layout"), out layout))
			{
				appSettings.Reporting.Layout = MiscUtils.Cast<ReportLayout>(layout);
			}

			object format;
			if (UtilityExtensionMethods.TryParseEnum<ReportFormat>(reporting.TryGetValue("Format"), out format))
			{
				appSettings.Reporting.Format = MiscUtils.Cast<ReportFormat>(format);
			}

			object displayAfterArchive;
			if (UtilityExtensionMethods.TryParseEnum<ReportDisplay>(reporting.TryGetValue("DisplayAfterArchive"), out displayAfterArchive))
			{
				appSettings.Reporting.DisplayAfterArchive = MiscUtils.Cast<ReportDisplay>(displayAfterArchive);
			}

			object autoArchiveMethod;
			if (UtilityExtensionMethods.TryParseEnum<ReportingMethod>(reporting.TryGetValue("Method"), out autoArchiveMethod))
			{
				appSettings.Reporting.Method = MiscUtils.Cast<ReportingMethod>(autoArchiveMethod);
			}

			string autoArchiveFolder = reporting.TryGetValue("Folder");
			if (!DotNetCommons.MiscUtils.IsNullOrEmpty(autoArchiveFolder))
			{
				appSettings.Reporting.Folder = autoArchiveFolder;
			}

			int autoArchiveIncrementerCurrent;
			if (UtilityExtensionMethods.TryParseInt(reporting.TryGetValue("Incrementer.Current"), out autoArchiveIncrementerCurrent)
				&& userInfo != null)
			{
				userInfo.FiberID.Index = autoArchiveIncrementerCurrent;
			}

			int autoArchiveIncrementerStep;
			if (UtilityExtensionMethods.TryParseInt(reporting.TryGetValue("Incrementer.Step"), out autoArchiveIncrementerStep)
				&& userInfo != null)
			{
				userInfo.FiberID.Increment = autoArchiveIncrementerStep;
			}
			bool saveSupportFiles;
			if (UtilityExtensionMethods.TryParseBool(reporting.TryGetValue("SaveSupportFiles"), out saveSupportFiles))
			{
				appSettings.Reporting.SaveSupportFiles = saveSupportFiles;
			}

			bool enableScratchView;
			if (UtilityExtensionMethods.TryParseBool(reporting.TryGetValue("EnableScratchView"), out enableScratchView))
			{
				appSettings.Reporting.EnableScratchView = enableScratchView;
			}

			bool linkOPMWithReport;
			if (UtilityExtensionMethods.TryParseBool(reporting.TryGetValue("LinkOPMWithReport"), out linkOPMWithReport))
			{
				appSettings.Reporting.LinkOPMWithReport = linkOPMWithReport;
			}

			object fieldSeparator;
			if (UtilityExtensionMethods.TryParseEnum<FieldSeparator>(reporting.TryGetValue("NamingSeparator"), out fieldSeparator)
				&& userInfo != null)
			{
				userInfo.FieldSeparatorField.Value = MiscUtils.Cast<FieldSeparator>(fieldSeparator).StringValue();
			}
		}

		/// <summary>
		/// Old UI values; the Culture copied here is what LoadLocalizedResources later reads to
		/// decide whether to change the formatting culture.
		/// </summary>
		protected virtual void DoUIElement(XElement ui, FCProUISettings uiSettings)
		{
			int openFileFilterIndex;
			if (UtilityExtensionMethods.TryParseInt(ui.TryGetValue("OpenFileFilterIndex"), out openFileFilterIndex))
			{
				uiSettings.OpenFileFilterIndex = openFileFilterIndex;
			}

			string printSettings = ui.TryGetValue("PrintSettings");
			if (!DotNetCommons.MiscUtils.IsNullOrEmpty(printSettings))
			{
				uiSettings.PrintSettings = printSettings;
			}

			string culture = ui.TryGetValue("Culture");
			if (!DotNetCommons.MiscUtils.IsNullOrEmpty(culture))
			{
				uiSettings.Culture = culture;
			}


		}
		/// <summary>
		/// Builds user info from the InfoField children of UserInfo in Database.xml. Returns null
		/// when the file is missing or reading fails; after a failure past loading, xdoc can still
		/// hold the document, so callers check both.
		/// </summary>
		protected virtual UserInfo TryCreateUserInfo(out XDocument xdoc)
		{
			string userInfoPath = DotNetCommons.MiscUtils.PathCombine(FCProEnvironment.AppDataDirectory, "Database", "Database.xml");
			UserInfo userInfo = null;
			xdoc = null;

			try
			{
				if (!System.IO.File.Exists(userInfoPath))
					return null;

				xdoc = XDocument.Load(userInfoPath);
				var infoFields = new List<InfoField>();
				foreach (var fieldElement in xdoc.Root.Element("UserInfo").Elements().Where(e => e.Name == "InfoField"))
				{
					InfoField newField = new InfoField();
					newField.FromXElement(fieldElement);


					infoFields.Add(newField);
				}

				userInfo = new UserInfo(infoFields);
			}
			catch
			{
				// Just leave the userInfo to null and create a new one later
			}

			return userInfo;
		}

		/// <summary>
		/// Each engine DLL is taken from an environment override or a bundled default version and
		/// copied to a fixed name in the application folder.
		/// </summary>
		private void ConfigureFITNativeDlls()
		{
			ConfigureImageEngineDll();
			ConfigureEvalEngineDll();
			ConfigureSharedFocusDll();
		}

		/// <summary>
		/// Quotes are trimmed from the override, and a relative path is resolved against the app
		/// folder and normalized, e.g. Engines\x.dll becomes the app folder plus Engines\x.dll; an
		/// invalid or missing path falls back to the bundled version under ImageEngines.
		/// </summary>
		private void ConfigureImageEngineDll()
		{
			string appFolder = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);

			string imageEnginePath = FCProEnvironment.GetString("ImageEnginePath");

			if (!imageEnginePath.IsNullOrWhiteSpace())
			{
				imageEnginePath = imageEnginePath.Trim("\"'".ToCharArray());

				CATLogger.Debug("ImageEnginePath = \"{0}\"", imageEnginePath);

				try
				{
					if (!System.IO.Path.IsPathRooted(imageEnginePath))
					{
						imageEnginePath = System.IO.Path.Combine(appFolder, imageEnginePath);
					}

					imageEnginePath = System.IO.Path.GetFullPath(imageEnginePath);
				}
				catch
				{
					CATLogger.Warn(string.Format("Invalid ImageEnginePath \"{0}\". Using latest image engine path.", imageEnginePath));
					imageEnginePath = null;
				}
			}

			if (!imageEnginePath.IsNullOrWhiteSpace() && !System.IO.File.Exists(imageEnginePath))
			{
				CATLogger.Warn(string.Format("ImageEnginePath \"{0}\" does not exist. Using latest image engine path.", imageEnginePath));
			}

			// Also falls back when the override file does not exist, after the warning above.
			if (imageEnginePath.IsNullOrWhiteSpace() || !System.IO.File.Exists(imageEnginePath))
			{
				imageEnginePath = System.IO.Path.Combine(appFolder, @"ImageEngines\ImageEngine_v302.dll");
			}

			CATLogger.Debug("Copying image engine from path \"{0}\"...", imageEnginePath);

			FileCopy(imageEnginePath, System.IO.Path.Combine(appFolder, "ImageEngine.dll"));
		}

		/// <summary>
		/// Same rule as the image engine, using EvalEnginePath and the bundled eval engine.
		/// </summary>
		private void ConfigureEvalEngineDll()
		{
			string appFolder = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);

			string evalEnginePath = FCProEnvironment.GetString("EvalEnginePath");

			if (!evalEnginePath.IsNullOrWhiteSpace())
			{
				evalEnginePath = evalEnginePath.Trim("\"'".ToCharArray());

				CATLogger.Debug("EvalEnginePath = \"{0}\"", evalEnginePath);

				try
				{
					if (!System.IO.Path.IsPathRooted(evalEnginePath))
					{
						evalEnginePath = System.IO.Path.Combine(appFolder, evalEnginePath);
					}

					evalEnginePath = System.IO.Path.GetFullPath(evalEnginePath);
				}
				catch
				{
					CATLogger.Warn(string.Format("Invalid EvalEnginePath \"{0}\". Using latest eval engine path.", evalEnginePath));
					evalEnginePath = null;
				}
			}

			if (!evalEnginePath.IsNullOrWhiteSpace() && !System.IO.File.Exists(evalEnginePath))
			{
				CATLogger.Warn(string.Format("EvalEnginePath \"{0}\" does not exist. Using latest eval engine path.", evalEnginePath));
			}

			if (evalEnginePath.IsNullOrWhiteSpace() || !System.IO.File.Exists(evalEnginePath))
			{
				evalEnginePath = System.IO.Path.Combine(appFolder, @"ImageEngines\EvalEngine_v0.dll");
			}

			CATLogger.Debug("Copying eval engine from path \"{0}\"...", evalEnginePath);

			FileCopy(evalEnginePath, System.IO.Path.Combine(appFolder, "EvalEngine.dll"));
		}

		/// <summary>
		/// Same rule again, using SharedFocusPath and the bundled shared focus DLL.
		/// </summary>
		private void ConfigureSharedFocusDll()
		{
			string appFolder = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);

			string sharedFocusPath = FCProEnvironment.GetString("SharedFocusPath");

			if (!sharedFocusPath.IsNullOrWhiteSpace())
			{
				sharedFocusPath = sharedFocusPath.Trim("\"'".ToCharArray());

				CATLogger.Debug("SharedFocusPath = \"{0}\"", sharedFocusPath);

				try
				{
					if (!System.IO.Path.IsPathRooted(sharedFocusPath))
					{
						sharedFocusPath = System.IO.Path.Combine(appFolder, sharedFocusPath);
					}

					sharedFocusPath = System.IO.Path.GetFullPath(sharedFocusPath);
				}
				catch
				{
					CATLogger.Warn(string.Format("Invalid SharedFocusPath \"{0}\". Using latest shared focus path.", sharedFocusPath));
					sharedFocusPath = null;
				}
			}

			if (!sharedFocusPath.IsNullOrWhiteSpace() && !System.IO.File.Exists(sharedFocusPath))
			{
				CATLogger.Warn(string.Format("SharedFocusPath \"{0}\" does not exist. Using latest shared focus path.", sharedFocusPath));
			}

			if (sharedFocusPath.IsNullOrWhiteSpace() || !System.IO.File.Exists(sharedFocusPath))
			{
				sharedFocusPath = System.IO.Path.Combine(appFolder, @"ImageEngines\SharedFocus_v260.dll");
			}

			CATLogger.Debug("Copying shared focus from path \"{0}\"...", sharedFocusPath);

			FileCopy(sharedFocusPath, System.IO.Path.Combine(appFolder, "SharedFocus.dll"));
		}

		/// <summary>
		/// Skips the copy when both paths resolve to the same full path ignoring case, avoiding a
		/// copy of a file onto itself; otherwise the destination is overwritten.
		/// </summary>
		private static void FileCopy(string srcPath, string destPath)
		{
			if (!DotNetCommons.MiscUtils.EqualsIgnoreCase(
				Path.GetFullPath(srcPath),
				Path.GetFullPath(destPath)))
			{
				System.IO.File.Copy(srcPath, destPath, true);
			}
		}

		/// <summary>
		/// Checks that the report archive folder is writable; if not, repeatedly offers a default
		/// folder under My Documents or a folder picker until a writable one is chosen, records the
		/// outcome, and either saves the new folder or shuts the application down when the user
		/// cancels.
		/// </summary>
		private void EnsureArchivesAccess()
		{
			var reportSettings = Container.Resolve<IReporting>();

			var reportsDir = reportSettings.Folder;


			if (!HasWriteAccess(reportsDir))
			{
				var defaultPath = System.IO.Path.Combine(Folders.MyDocuments, "Zalronex", "FiberChekPRO", "Archives");
				bool defaultPathWorks = HasWriteAccess(defaultPath);

				string newPath = null;

				// Each round shows the dialog again with the last rejected path as the old path; a
				// null result ends the loop as a cancel.
				int attemptCount = 0;
				do
				{
					newPath = GetNewArchvesPath(reportsDir, defaultPath, defaultPathWorks);
					reportsDir = newPath;
					attemptCount++;
				} while (newPath != null && !HasWriteAccess(newPath));

				// Report to analytics
				var props = new Dictionary<string, string>();
				// Records whether the default was picked, whether it was writable, a cancel, the
				// number of rounds, and a hash of the user name as eight hex digits instead of the
				// name itself.
				props.Add("choseDefaultPath", defaultPath == newPath ? "1" : "0");
				props.Add("newPathAccess", defaultPathWorks ? "1" : "0");
				props.Add("canceled", newPath == null ? "1" : "0");
				props.Add("count", MiscUtils.ToInvariantString(attemptCount));
				props.Add("user", string.Format("{0:X8}", MiscUtils.TryGetHashCode(Environment.UserName)));

				ActivityMonitor.Instance.TrackEvent("Other", "Notify No Archives Access", props, false);

				// Saving through the application keeps the new folder for the next start.
				if (newPath != null)
				{
					reportSettings.Folder = newPath;
					((App)System.Windows.Application.Current).SaveSettings();
				}
				else
				{
					System.Windows.Application.Current.Shutdown();
				}
			}
		}

		/// <summary>
		/// Creates the directory if needed, then writes and deletes an empty TestAccess.txt; access
		/// counts as granted once the write succeeds, even if the delete then fails, and any
		/// exception, including one from a null or invalid path, gives false.
		/// </summary>
		private bool HasWriteAccess(string directory)
		{
			bool hasAccess = false;
			try
			{
				if (!Directory.Exists(directory))
					Directory.CreateDirectory(directory);

				var path = System.IO.Path.Combine(directory, "TestAccess.txt");
				System.IO.File.WriteAllText(path, "");
				hasAccess = true;
				System.IO.File.Delete(path);
			}
			catch (Exception)
			{

			}

			return hasAccess;
		}

		/// <summary>
		/// Shows the no-access dialog and returns the offered default path when it is accepted, a
		/// folder from the picker when the user chooses to browse, or null when the dialog or the
		/// picker is cancelled.
		/// </summary>
		private string GetNewArchvesPath(string oldPath, string newPath, bool newPathHasAccess)
		{
			// Explicit shutdown mode keeps the application running when this dialog, possibly the
			// only window so far, closes; the normal mode is restored before returning.
			System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

			var dialog = new NoArchivesAccessDialog();

			dialog.OldPath = oldPath;
			dialog.NewPath = newPath;
			dialog.NewPathHasAccess = newPathHasAccess;

			string changedPath = null;
			if (dialog.ShowDialog() == true)
			{
				if (dialog.ShouldChooseNewPath)
				{
					var fbd = new System.Windows.Forms.FolderBrowserDialog();

					if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						changedPath = fbd.SelectedPath;
					}
				}
				else
				{
					changedPath = dialog.NewPath;
				}
			}

			System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;

			return changedPath;
		}


		#endregion // Private Methods
	}
}
