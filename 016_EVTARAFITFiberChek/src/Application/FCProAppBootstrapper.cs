using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.UnityExtensions;
using CommonServiceLocator;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Applications;
using XmlObjectMapping.TreeSettings;
using EVTARA.FIT.FiberChek.NEW.Settings;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Resources;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.ENI;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Application.Setup;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using IJobWorkflow = EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow;
using IInspectionModule = EVTARA.FIT.FiberChek.Application.Inspection.IInspectionModule;
using DeviceSetup = EVTARA.FIT.FiberChek.Application.ENI.DeviceSetup;
using IMicroscope = EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;
using EVTARA.FIT.FiberChek.Application.Profiles;


namespace EVTARA.FIT.FiberChek.Application
{
	/// <summary>
	/// Initializes objects used by FiberChek application
	/// </summary>
	public class FCProAppBootstrapper : UnityBootstrapper
	{
		// *******************************************************************
		#region Private Variables

		// A static variable to hold our root IUnityContainer instance so its
		// easily accessible from anywhere within the app.
		private static IUnityContainer _RootContainer = null;

		// Startup params
		protected PropertyBag _startupParams = null;

		/// <summary>
		/// Starts as a NullLogger so the Debug calls in the loading and file-association methods
		/// are always safe, even when nothing assigns a real logger.
		/// </summary>
		protected Logging.ILogger CATLogger = new NullLogger();

		#endregion

		#region Initialization

		/// <summary>
		/// Default Constructor
		/// </summary>
		public FCProAppBootstrapper() : base()
		{
			// Each bootstrapper instance adds itself to the reference counter when it is built.
			EVTARA.FIT.Applications.Utils.ReferenceCounter.AddReference(this);
		}

		/// <summary>
		/// Called by Unity at some point after the constructor. Create the application shell.
		/// </summary>
		/// <returns>The new shell instance.</returns>
		protected override DependencyObject CreateShell()
		{
			return null;
		}

		/// <summary>
		/// Called by UnityBootstrapper to create the primary IUnityContainer
		/// instance. We need to override to make sure that the instance is
		/// set into the static variable DefaultRootContainer so that it gets
		/// properly registered as the service locator.
		/// 
		/// NOTE: This is important because we do NOT use the ServiceLocator
		/// elsewhere in the app. We only use the root container as our service
		/// locator. We are NOT using ServiceLocator's ability to use hierarchical
		/// lifetime managers whose child containers with proper lifetimes
		/// can be created and returned using a ServiceLocator.
		/// </summary>
		/// <returns></returns>
		protected override IUnityContainer CreateContainer()
		{
			// Call the base class then grab the root container for our own use
			_RootContainer = base.CreateContainer();

			// Register this container as the root container
			CATUnityExtensions.RootContainer = _RootContainer;

			// Also let the base class use us as the default container
			return _RootContainer;
		}

		/// <summary>
		/// Initialize the service locator
		/// </summary>
		protected override void ConfigureServiceLocator()
		{
			// The lambda resolves from _RootContainer on every ServiceLocator.Current access, not
			// once here, so CreateContainer must have set _RootContainer before anything asks the
			// locator.
			ServiceLocator.SetLocatorProvider(() => 
				_RootContainer.Resolve<IServiceLocator>());
		}

		/// <summary>
		/// Configure the IUnityContainer with the modules and services.
		/// Only services necessary for both atrenue and microscope are done here.
		/// Noting that should be specific to a physical connection (e.g.
		/// microscope or meter) is defined here.
		/// </summary>
		protected override void ConfigureContainer()
		{
			// Call the base class
			base.ConfigureContainer();
			base.Container.AddExtension(new CATContainerExtension());

            // Repeats the assignment made in CreateContainer, so the static always points at the
            // container that has CATContainerExtension added, which is the one all registrations
            // below go into.
            CATUnityExtensions.RootContainer = Container;

			// Register the ILoggerFactory
			Container
				.RegisterType<ILoggerFactory, Log4NetLoggerFactory>(
					new ContainerControlledLifetimeManager())
				;


			// Register the IEventScope
			Container
				.RegisterType<IEventScope, UnityEventScope>(
					new HierarchicalLifetimeManager())
				;


			// Register the IRuntimePropertyScope singleton
			Container
				.RegisterInstance<IRuntimePropertyScope>(new RuntimePropertyScope())
				;

			// Register the IThreadMarshaller
			Container
				.RegisterInstance<IThreadMarshaller>(ThreadMarshallerService.GetThreadMarshaller())
				;

			// Do not continue configuing the container if its supposed to be
			// setup with core services only. The remaining parts are planning
			// on working with hardware which will break if bootstrapping in
			// core services only for testing specific cases.
			if (this.Mode == FCProBootstrapMode.CoreServicesOnly)
			{
				// Everything registered below this point assumes hardware. In CoreServicesOnly
				// mode none of it exists, so resolving those types, or the IReporting and IOPM
				// validators, is not possible in that mode.
				return;
			}

			// Register the IMicroscopeDeviceDiscovery Singleton
			Container
				.RegisterType<IMicroscopeDeviceDiscovery, MicroscopeDeviceDiscovery>(
					new ContainerControlledLifetimeManager())
				;

			// Register the IMicroscopeSettingsStore Singleton
			Container
				.RegisterType<IMicroscopeSettingsStore, Inspection.MicroscopeSettingsStore>(
					new ContainerControlledLifetimeManager())
				;

			// Singleton for the lifetime of the root container, unlike the hierarchical modules
			// below, which get one instance per child container.
			Container.RegisterType<IApplicationModel, ApplicationModel>(
					new ContainerControlledLifetimeManager())
				;

			// Register the IOPMDevHostDiscovery Singleton
			Container
				.RegisterType<IOPMDevHostDiscovery, OPMDeviceHostDiscovery>(
					new ContainerControlledLifetimeManager())
				;

			// Register the IMessageBoxService
			CATUnityExtensions.RegisterInterfaceSwitch<IMessageBoxServiceEx, ConsoleMessageBoxService>(Container,
				new ContainerControlledLifetimeManager());			

			// A separate registration from the interface switch above, mapping IMessageBoxService
			// to the same ConsoleMessageBoxService type.
			Container
				.RegisterType<IMessageBoxService, ConsoleMessageBoxService>(
					new ContainerControlledLifetimeManager());

			// Register the default IReporting settings validator
			Container
				.RegisterType<ISettingsValidator<IReporting>, PathValidator>(
					new ContainerControlledLifetimeManager())
				;

			// Register the default IOPM settings validator
			Container
				.RegisterType<ISettingsValidator<IOPM>, PathValidator>(
					new ContainerControlledLifetimeManager())
				;

			// Register the MicroscopeOwnerMap for storing currently known
			// microscopes and their attached UI components
			Container
				.RegisterType<ORCA.MicroscopeOwnerMap,
					ORCA.MicroscopeOwnerMap>(
						new ContainerControlledLifetimeManager())
				;

			// Register IMPCSelector
			Container
				.RegisterType<IMPCSelector, MPCSelector>(
					new HierarchicalLifetimeManager())
				;

			// Register an IMicroscopeSelector
			Container
				.RegisterType<IMicroscopeSelector, MPCSelector>(
					new HierarchicalLifetimeManager())
				;

			// Register IVideoSource
			Container
				.RegisterType<IVideoSource, MPCSelector>(
					new HierarchicalLifetimeManager())
				;

			// Register IFocusMetricsSource
			Container
				.RegisterType<IFocusMetricsSource, MPCSelector>(
					new HierarchicalLifetimeManager())
				;

			// Register ILiveMicroscopeControls
			Container
				.RegisterType<ILiveMicroscopeControls, MPCSelector>(
					new HierarchicalLifetimeManager())
				;

			// Register IMicroscopeDecorator
			Container
				.RegisterType<IMicroscopeDecorator, MPCSelector>(
					new HierarchicalLifetimeManager())
				;

			// Register the IMicroscopeOwnerMap
			Container
				.RegisterType<IMicroscopeOwnerMap, MicroscopeOwnerMap>(
					new ContainerControlledLifetimeManager())
				;

			// Register the IQuickTestWorkflow TYPE
			Container
				.RegisterType<IQuickTestWorkflow, QuickTestWorkflow>(
					new HierarchicalLifetimeManager())
				;

			// Register the IJobWorkflow TYPE
			Container
				.RegisterType<IJobWorkflow, JobWorkflow>(
					new HierarchicalLifetimeManager())
				;

			// Register the IJobWorkflowManager TYPE
			Container
				.RegisterType<IJobWorkflowManager, JobWorkflowManager>(
					new HierarchicalLifetimeManager())
				;

			// Register the IInspectionWorkflowManager TYPE
			Container
				.RegisterType<IInspectionWorkflowManager, InspectionWorkflowManager>(
					new HierarchicalLifetimeManager())
				;

			// Register the IInspectionModule TYPE
			Container
				.RegisterType<IInspectionModule, InspectionModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the IShellWindowModel TYPE
			Container
				.RegisterType<IShellWindowModel, ShellWindowModel>(
					new HierarchicalLifetimeManager())
				;

			// Register the IOPMModule
			Container
				.RegisterType<IOPMModule, OPMModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the IORCAModule
			Container
				.RegisterType<IOrcaModule, OrcaModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the IPACUModule
			Container
				.RegisterType<IPacuModule, PacuModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the IProfileStoreMap
			Container
				.RegisterType<IProfileStoreMap, ProfileStoreMap>(
					new HierarchicalLifetimeManager())
				;

            // The UseMockENIDevice environment flag picks the ENI discovery. The mock is built
            // through an explicit constructor that takes the name of its ini file.
            if (!FCProEnvironment.GetBool("UseMockENIDevice"))
            {
                // Register factory IENIDeviceHostDiscovery2
                Container.RegisterType<IENIDeviceHostDiscovery2, ENIDeviceHostDiscovery>(new ContainerControlledLifetimeManager());
            }
            else
            {
                // Mocking the ENI Device Host Discovery
                Container.RegisterType<IENIDeviceHostDiscovery2, EVTARA.FIT.ENI.MockObjects.MockENIDeviceHostDiscovery>(
                    new ContainerControlledLifetimeManager(),
                    new InjectionConstructor("MockENIDeviceHostDiscovery.ini"));
            }
			// Register the IENIModule
			Container
				.RegisterType<IENIModule, ENIModule2>(
					new HierarchicalLifetimeManager())
				;

			// Register the DeviceSetup
			Container
				.RegisterType<DeviceSetup, DeviceSetup>(
					new TransientLifetimeManager(),
					new InjectionConstructor(
						typeof(FIT.FiberChek.Application.ENI.IENIDevice2),
						typeof(FIT.FiberChek.Application.ENI.IENIDeviceManager2),
						typeof(IUnityContainer),
						typeof(IEventScope),
						typeof(IMessageBoxService),
						typeof(ILoggerFactory)))
				;

			// Register the IPONModule
			Container
				.RegisterType<IPONModule, PONModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the IBBPowModule
			Container
				.RegisterType<IBBPowModule, BBPowModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the ILossModule
			Container
				.RegisterType<ILossModule, LossModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the IReturnLossModule
			Container
				.RegisterType<IReturnLossModule, ReturnLossModule>(
					new HierarchicalLifetimeManager())
				;

			// Register the IOPMDeviceManager
			Container
				.RegisterType<IOPMDeviceManager, OPMDeviceManager>(
					new ContainerControlledLifetimeManager())
				;

			// Register IDiscovery<IOPMDevice> as a factory
			Container
				.RegisterType<IDiscovery<IOPMDevice>, OPMDeviceManager>(
					new ContainerControlledLifetimeManager())
				;


			// Register the IReadingsLogger
			Container
				.RegisterType<IReadingsLogger, ReadingsLogger>(
					new ContainerControlledLifetimeManager())
				;


			// Register the ISpeechService Singleton
			Container
				.RegisterType<ISpeechService, SpeechService>(
					new ContainerControlledLifetimeManager())
				;

			// Register the IImportWorkflowManager
			Container
				.RegisterType<IImportWorkflowManager, ImportWorkflowManager>(
					new HierarchicalLifetimeManager())
				;

			// Register the IOPMImportWorkflow
			Container
				.RegisterType<IOPMImportWorkflow, OPMImportWorkflow>(
					new HierarchicalLifetimeManager())
				;

			// Register the IENIProjectImportWorkflow
			Container
				.RegisterType<IENIProjectImportWorkflow, ENIProjectImportWorkflow>(
					new HierarchicalLifetimeManager())
				;

			// Register the IORCAImportWorkflow
			Container
				.RegisterType<IOrcaImportWorkflow, OrcaImportWorkflow>(
					new HierarchicalLifetimeManager())
				;

			// Register IJobDefinitionStore as singleton service
			Container
				.RegisterType<IJobDefinitionStore, JobDefinitionStore>(
					new ContainerControlledLifetimeManager())
				;

			// Register ITabsViewModel
			Container
				.RegisterType<ITabsViewModel, TabsViewModel>(
					new HierarchicalLifetimeManager())
				;

			// Register the IPONThresholdSetPCStore
			Container
				.RegisterType<IPONThresholdSetPCStore, PONThresholdSetXmlStore>(
					new ContainerControlledLifetimeManager())
				;

			// Register the IOPMWavelengthTableStore
			Container
				.RegisterType<IOPMWavelengthTableStore, OPMWavelengthTableXmlStore>(
					new ContainerControlledLifetimeManager())
				;

			// Register the IMicroscopeOptions
			Container
				.RegisterType<IMicroscopeOptions, MicroscopeSetup>(
					new TransientLifetimeManager())
				;

			// Register the IConnectorDefinitionStore
			Container
				.RegisterType<IConnectorDefinitionStore, Connectors.PCConnectorDefinitionStore>(
					new ContainerControlledLifetimeManager())
				;

			// Register IPlatformLocationService as singleton
			Container
				.RegisterType<IPlatformLocationService, WindowsLocationService>(
					new ContainerControlledLifetimeManager())
				;

			// Register ILocationService as singleton
			Container
				.RegisterType<ILocationService, LocationService.LocationService>(
					new ContainerControlledLifetimeManager())
			;
		}

		#endregion
		// *******************************************************************
		#region Public Methods

		/// <summary>
		/// Causes the bootstrapper to run the init sequence.
		/// </summary>
		/// <param name="startupParams">If NOT null, the startup parameters</param>
		public void Run(PropertyBag startupParams)
		{
			// Save this for later
			_startupParams = startupParams;

			// Now run the bootstrapper in the base class
			base.Run();
		}
		
		#endregion
		// *******************************************************************
		#region Internal Properties

		/// <summary>
		/// Set the boostrapper mode to the bootstrapper to allow
		/// different modes to not load different things. 
		/// FCProBootstrapMode.Normal causes everything even device
		/// managers to be instantiated. FCProBootstrapMode.CoreServicesOnly
		/// causes only core service to be instantiated allowing the core features
		/// to be exercised independent of devices (e.g. low memory footprint file system).
		/// FCProBootstrapMode.CoreServicesOnly is primarily designed for unit-testing,
		/// but could be used for other features in the future.
		/// </summary>
		protected FCProBootstrapMode Mode
		{
			get;
			set;
		}

		#endregion
		// *******************************************************************
		#region Protected Methods

		/// <summary>
		/// Loads the fiberchek database
		/// </summary>
		protected virtual void LoadDatabase()
		{
			this.CATLogger.Debug("Loading database...");

			// The core database is initialized first, and FCProCore.DB is registered only after
			// this, so the registered instance is the initialized one.
			FCProCore.App.Initialize(FCProEnvironment.AppDataDirectory);
			FCProCore.App.ThreadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

			// Register the IUserInfoStore
			Container
				.RegisterInstance<EVTARA.FIT.FiberChek.Database.IUserInfoStore>(
					FCProCore.DB);

			// Register the IProfileStore
			var profileStore = new LocalProfileStore();
			// The path hangs off AppDataDirectory, so ConfigureEnvironment must run first. With
			// the normal edition it gives
			// <CommonAppData>\EVTARA\FiberChekPRO\Database\Profiles\P5000i.
			profileStore.SourceFolder =
				Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Profiles", "P5000i");
			// This is a named registration, so only Resolve<IProfileStore>("P5000iProfileStore")
			// finds it. An unnamed resolve of IProfileStore does not.
			Container.RegisterInstance<IProfileStore>("P5000iProfileStore", profileStore);

			// A static, process-wide manager. Its scriptlet folder also depends on
			// AppDataDirectory.
			SCFMicroscope.ScriptletMgr = new SCFScriptletManager();
			SCFMicroscope.ScriptletMgr.ScriptletFolder = System.IO.Path.Combine(FCProEnvironment.AppDataDirectory, @"DeviceScriptlets");
		}

		/// <summary>
		/// Load localized resources
		/// </summary>
		protected virtual void LoadLocalizedResources()
		{
			// GetManifestResourceStream returns null when the resource is absent, and the
			// ResourceReader constructor then throws.
			var r = new ResourceReader(
				Assembly.GetAssembly(typeof (FCProAppBootstrapper))
				.GetManifestResourceStream("FiberChekProApp.g.resources")
				);

			foreach (DictionaryEntry entry in r)
			{
				// The resource name is compared without regard to case, and only the first match
				// is loaded. If none matches, no language is loaded and nothing reports it.
				if (entry.Key.ToString().ToLower() == "FiberChekProUI.en-US.xml".ToLower())
				{
					XmlDocument doc = new XmlDocument();
					doc.Load((Stream)entry.Value);

					// The callback must be set before LoadLanguage so it applies while this
					// document is processed.
					TranslationTables.OnProcessStringCallback = ProcessStringCallback;
					TranslationTables.LoadLanguage(doc, "en-US");
					break;
				}
			}
		}

		/// <summary>
		/// Callback used when translation xml is processed.
		/// </summary>
		/// <param name="element"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		protected static bool ProcessStringCallback(XmlElement element, ref string text)
		{
			// The parameter is reassigned to its parent, so the test is about the enclosing
			// element, not the string element itself.
			element = element.ParentNode as XmlElement;
			if (element != null && element.Name == "Context" &&
				element.GetAttribute("Name") == "Zone Criteria")
			{
				// Text directly inside a Context element named "Zone Criteria" is not loaded. All
				// other text loads.
				return false; // skip loading the text
			}
			else
				return true; // continue to the next item
		}

		/// <summary>
		/// Loads settings.  It is up to the derived object to do any additional binding with ViewModel or View.
		/// </summary>
		protected virtual void LoadSettings()
		{
			// When User_Prefs.xml is missing, default settings are used. Nothing here writes the
			// file.
			string settingsFile = MiscUtils.PathCombine(FCProEnvironment.AppDataDirectory, "User_Prefs.xml");
			FCProAppSettings settings;
			if (System.IO.File.Exists(settingsFile))
			{
				settings = new FCProAppSettings(settingsFile);
			}
			else
			{
				settings = new FCProAppSettings();
			}
			// Registers the whole settings tree and runs any registered validators over it.
			RegisterSettingsNode(settings);
		}

		protected void RegisterSettingsNode(ITreeSettingsNode node)
		{
			// Only interfaces declared exactly in the EVTARA.FIT.FiberChek.NEW.Settings
			// namespace count. SingleOrDefault throws if a node implements two of them. A node
			// with none is not registered, and its children are never visited.
			Type nodeInterfaceType = node.GetType().GetInterfaces()
				.Where(i => i.Namespace == "EVTARA.FIT.FiberChek.NEW.Settings").SingleOrDefault();
			if (nodeInterfaceType != null)
			{
				Container.RegisterInstance(nodeInterfaceType, null, node, new ContainerControlledLifetimeManager());

				// Takes the open generic ISettingsValidator<> and closes it over the node's
				// interface. For example, an IReporting node gives ISettingsValidator<IReporting>,
				// which resolves to the PathValidator registered in ConfigureContainer. So the
				// container must be configured before settings load, or validation is silently
				// skipped.
				Type validatorType = typeof(ISettingsValidator<IMicroscope>).GetGenericTypeDefinition();
				validatorType = validatorType.MakeGenericType(nodeInterfaceType);
				if (Container.IsRegistered(validatorType))
				{
					// Validate is looked up by its exact parameter type, which is the interface
					// and not the concrete node type.
					MethodInfo validateMethod = validatorType.GetMethod("Validate", new Type[] { nodeInterfaceType });
					object validator = Container.Resolve(validatorType);
					validateMethod.Invoke(validator, new object[] { node });
				}

				// The children are copied to a list before recursing, so the walk does not
				// enumerate the live Children collection.
				List<ITreeSettingsNode> children = node.Children.Values.ToList();
				for (int i = 0; i < children.Count; i++)
				{
					RegisterSettingsNode(children[i]);
				}
			}
		}

		/// <summary>
		/// Configure the FiberChekPro environment
		/// </summary>
		protected virtual void ConfigureEnvironment()
		{
			string solutionDir = GetVSSolutionDir();
			// Dev mode is on only when GetVSSolutionDir finds a solution folder, which happens
			// only on internal machines.
			FCProEnvironment.IsInDevEnvironment = !string.IsNullOrEmpty(solutionDir);
			if (FCProEnvironment.IsInDevEnvironment)
			{
				FCProEnvironment.InstallDirectory =
					Path.Combine(solutionDir, "Install Directory Loose Files");
			}
			else
			{
				// Uses the executable's folder, so the working directory the program is started
				// from does not change InstallDirectory or the log4net config path.
				FCProEnvironment.InstallDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}

			// The BT edition keeps its data in a separate folder, so the two editions never share
			// settings or a database.
			var prodFolder = FCProEnvironment.IsBTEdition ? "FiberChekPRO-BT" : "FiberChekPRO";
			FCProEnvironment.AppDataDirectory =
				 MiscUtils.PathCombine(
					Folders.CommonAppData,
					"EVTARA",
					prodFolder)
				;
			
			// The first-run flag uses the same User_Prefs.xml name as LoadSettings, so the two
			// must stay in step.
			FCProEnvironment.IsFirstTimeRunning = !File.Exists(Path.Combine(FCProEnvironment.AppDataDirectory, "User_Prefs.xml"));
		}

		/// <summary>
		/// Configures the logging system
		/// </summary>
		protected virtual void ConfigureLogging()
		{
			FileInfo configFile = null;
			// The scratch artifact edition uses the debug log configuration. Every other edition
			// uses Log4NetConfig.xml.
			if (FCProEnvironment.IsScratchArtifactEdition)
			{
				configFile = new FileInfo(
					Path.Combine(FCProEnvironment.InstallDirectory, "Log4NetConfig_Debug.xml"));
			}
			else
			{
				configFile = new FileInfo(
					Path.Combine(FCProEnvironment.InstallDirectory, "Log4NetConfig.xml"));
			}
			log4net.Config.XmlConfigurator.Configure(configFile);

			// Needs the ILoggerFactory registered in ConfigureContainer, so logging is configured
			// only after the container.
			var exceptionLogger = Container.Resolve<ILoggerFactory>().CreateLogger("ExceptionLogger");
			
			// Need the registration here for unit tests since the ExceptionLogger property is not used in the unit tests
			Container.RegisterInstance("ExceptionLogger", exceptionLogger, new ContainerControlledLifetimeManager());
			
            // A static, so every ExceptionUtils caller in the process uses this logger from now
            // on.
            ExceptionUtils.ExceptionLogger = exceptionLogger;
		}

		/// <summary>
		/// Get the visual studio solution directory, if executing environment
		/// is VS debug and release.
		/// </summary>
		/// <returns></returns>
		protected static string GetVSSolutionDir()
		{
			// Off internal machines, null is returned without touching the file system.
			if (!FCProAppInfo.IsInternalMachine)
				return null;

			string ret = null;

			// Any error while walking directories, such as denied access to a parent, is swallowed
			// and gives null, which is treated as not being in a dev environment.
			try
			{
				var curDir = new DirectoryInfo(Environment.CurrentDirectory);
				bool fSolution;
				// Walks upward from the working directory to the root. curDir ends as null when no
				// folder holds a solution file.
				while (curDir != null)
				{
					fSolution = ContainsSolutionFile(curDir);
					if (fSolution)
						break;
					curDir = curDir.Parent;
				}
				if (curDir != null)
				{
					ret = curDir.FullName;
				}
			}
			catch{}

			return ret;
		}

		/// <summary>
		/// Determines if the current directory contains solution file
		/// </summary>
		/// <param name="curDir"></param>
		/// <returns></returns>
		protected static bool ContainsSolutionFile(DirectoryInfo curDir)
		{
			// The extension compare is case-sensitive, so a file ending in ".SLN" is not matched.
			return curDir.GetFiles().Where(f => f.Extension == ".sln").FirstOrDefault() != null;
		}

		/// <summary>
		/// Associates PNG capture files with FiberChekPRO.exe.
		/// </summary>
		protected virtual void AssociatePNGFileExt()
		{
			try
			{
				// Skips registration when running inside the Visual Studio hosting process.
				if (Process.GetCurrentProcess().ProcessName.Contains("vshost"))
					// VS Shadow process, should be fine since Release process in folder "app" gets executed first
					return;

				this.CATLogger.Debug("Associating PNG file extension with FiberChekPRO...");

				string exec = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FiberChekPRO.exe");

				// The ClassesRoot writes have their own catch, so when they fail the per-user Open
				// With entry below is still attempted.
				try
				{
					//  Associate application with png extension
					// Define the type of the extension
					var classes = Registry.ClassesRoot.CreateSubKey("FCProFile");
					classes.SetValue("", "FiberChekPRO Image");

					// Connect it to the '.png' extension
					Registry.ClassesRoot.CreateSubKey(".png").SetValue("", "FCProFile");

					// Defines what to do when this type of extension is executed (passes as argument to our
					// app; if we wanted to do something at the next execution add a subkey here as well
					var openMenu = classes.CreateSubKey("Shell").CreateSubKey("Open");
					openMenu.SetValue("", "Open");
					// The executable path and "%1" are quoted so paths with spaces reach the
					// program as single arguments.
					openMenu.CreateSubKey("Command").SetValue("", "\"" + exec + "\" \"%1\"");

					// Set the logo to be the main application logo
					classes.CreateSubKey("DefaultIcon").SetValue("", exec);
				}
				catch { }

				// Create the Open With registry piece
				RegistryKey openWithKey = Registry.CurrentUser.OpenSubKey(
					@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts",
					true)
					.CreateSubKey(".png");

				// Associate our application with it
				openWithKey.SetValue("Progid", "FCProFile");
			}
			catch (Exception x)
			{
				// Failures are only logged at debug level, and startup carries on without the
				// association.
				this.CATLogger.Debug("Caught exception: " + x.Message);
			}
		}

        /// <summary>
        /// Associates OPM capture files with FiberChekPRO.exe.
        /// </summary>
        protected virtual void AssociateOPMFileExt()
        {
            try
            {
                this.CATLogger.Debug("Associating OPM file extension with FiberChekPRO...");

                string exec = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FiberChekPRO.exe");

                // Same outcome as the .png setup, but done through the shared helper. Any failure
                // lands in the catch below.
                MiscUtils.AssociateAppWithExtension(".opm", "FCProOPMRecord", "FiberChekPRO OPM Records File", exec);
            }
            catch (Exception x)
            {
                this.CATLogger.Debug("Caught exception: " + x.Message);
            }
        }

        /// <summary>
        /// Associates PRO capture files with FiberChekPRO.exe.
        /// </summary>
        protected virtual void AssociatePROFileExt()
        {
            try
            {
                this.CATLogger.Debug("Associating .pro file extension with FiberChekPRO...");

                string exec = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FiberChekPRO.exe");

                //  Associate application with pro extension
                // Define the type of the extension
                var classes = Registry.ClassesRoot.CreateSubKey("FC_Profile");
                classes.SetValue("", "FiberChekPRO Inspection Profile");

                // Connect it to the '.pro' extension
                Registry.ClassesRoot.CreateSubKey(".pro").SetValue("", "FC_Profile");

                // Defines what to do when this type of extension is executed (passes as argument to our
                // app; if we wanted to do something at the next execution add a subkey here as well
                var openMenu = classes.CreateSubKey("Shell").CreateSubKey("Open");
                openMenu.SetValue("", "Open");
                // Unlike the .png command, a .pro file is passed after the -vp switch.
                openMenu.CreateSubKey("Command").SetValue("", "\"" + exec + "\" -vp \"%1\"");

                // Set the logo to be the main application logo
                classes.CreateSubKey("DefaultIcon").SetValue("", exec);
            }
            catch (Exception x)
            {
                // As with the other associations, a failure only logs and does not stop startup.
                this.CATLogger.Debug("Caught exception: " + x.Message);
            }
        }


		#endregion
	}
}
