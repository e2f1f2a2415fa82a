/*
 * Hosts one top-level application window and wires it to the rest of the program: the constructor
 * attaches a Prism region manager, subscribes to window-scoped and app-wide (Root) events and
 * keeps every subscription token so OnClosing can remove them. The window is not shown directly;
 * once boot completes, _show is queued on the dispatcher, gives the window the next WindowID,
 * registers it with App and sizes it from saved settings, startup parameters or the active window.
 * Menu handlers and Ctrl shortcuts open, save and track files, while Shift two-key sequences run
 * device and maintenance actions. Closing can be vetoed by a preview event; otherwise bounds are
 * saved, shutdown is flagged for the last window and the per-window container is disposed.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.OPM.Diagnostics;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation;
using TabView = EVTARA.FIT.FiberChek.Application.TabView;
using FCProAppInfo = EVTARA.FIT.FiberChek.Diagnostics.FCProAppInfo;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.UI.Analytics;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.FiberChek.UI.Inspection;
using EVTARA.FIT.FiberChek.UI.OPM;
using EVTARA.FIT.FiberChek.UI.Setup;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using IWindow = EVTARA.FIT.FiberChek.NEW.Settings.IWindow;
using Window = System.Windows.Window;
using MessageBoxResponse = EVTARA.FIT.Applications.MessageBoxResponse;
using MessageBoxType = EVTARA.FIT.Applications.MessageBoxType;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary> main app window </summary>
	public partial class ShellWindow : CustomWindow, ISetupProvider, ICustomWindow, IDisposable
	{
		#region Fields
		/// <summary>
		/// Shared by every window instance; the first constructor to run creates it from the
		/// container's logger factory and later windows reuse it.
		/// </summary>
		static ILogger Logger;
        /// <summary>
        /// Receives one comma-separated row per successful LED normalization run started from the
        /// Shift+L+N sequence.
        /// </summary>
        static ILogger MfgLogger = LoggingService.GetLogger("Mfg_LEDNormalizationLog"); // Mfg log for LED normalization
		/// <summary>
		/// Counts constructed windows for the whole process and is only ever incremented, so the
		/// second window built gets node name "ShellWindow2" even if the first has since closed.
		/// </summary>
		static int _WindowNumber = 0;

        /// <summary>
        /// Set only when boot has not completed at construction time; OnBootCompleted removes it so
        /// the window is shown once.
        /// </summary>
        private IAddHandlerToken bootupCompletedToken;
		private bool _disposing = false;
		/// <summary>
		/// Each subscription made in the constructor is stored here so OnClosing can remove every
		/// handler before the container is disposed.
		/// </summary>
		private List<IAddHandlerToken> _handlerTokens;
		private IUnityContainer _container;
		private IRegionManager _regionMgr;
		private TabViewsController _tabViewsController;
		private ITabsViewModel _tabsViewModel;
		private IWindow _windowSettings;
		private IReporting _reportingSettings;
		/// <summary>
		/// Raised in OnClosing before anything is saved; a handler that sets Handled keeps the
		/// window open.
		/// </summary>
		private IRaisableEvent _windowClosedEvent;
		private IRaisableEvent _previewClosedEvent;
		private RecentItemsList<string> _recentFiles;
		/// <summary>
		/// Raised on the Root scope by TryShutdownApp. Every shell window subscribes to the same
		/// Root event in its constructor, so one raise reaches all open windows, and each closes
		/// itself unless the event was already handled.
		/// </summary>
		private IRaisableEvent _previewAppShutdownEvent;
		private IRaisableEvent _firstWindowShownEvent;
		private IRaisableEvent _appShutdownStartedEvent;
		/// <summary>
		/// Created lazily by Shift+S+O and reused; Shift+H+O compares against this instance so it
		/// removes only the overlay this window put up.
		/// </summary>
		private OverlayView _mfgRingsOverlayView;
		/// <summary>
		/// Optional property bag resolved by the name "StartupParams"; null when not registered,
		/// and every reader checks for that.
		/// </summary>
		private PropertyBag _startupParams;
		/// <summary>
		/// Last key pressed while Shift alone was held; HandleSpecialKeyStrokes matches it with the
		/// current key and resets it to None for any other modifier state.
		/// </summary>
		private Key _prevKey = Key.None;
		#endregion Fields

		#region Constructors
		/// <summary></summary>
		public ShellWindow(IRegionManager regionManager, IApplicationModel appModel, IEventScope eventSvc, IUnityContainer container,
			IWindow windowSettings, IReporting reportingSettings)
		{
            ReferenceCounter.AddReference(this);
			// move these up so that many of them are created before InitializeComponents which contains
			// an event hookup (after a comletely innocuous action) that triggers the setting of these properties
			_tabViewsController = new TabViewsController(container, regionManager);
			_tabsViewModel = container.Resolve<ITabsViewModel>();
			// Attaching the region manager before InitializeComponent lets regions declared in the
			// window's markup register with this manager as they are created.
			RegionManager.SetRegionManager(this, regionManager);

			this.InitializeComponent();

			// Only the first window builds the static logger; later constructors skip this.
			if (Logger == null)
				Logger = container.Resolve<ILoggerFactory>().CreateLogger(typeof(ShellWindow).Name);

			// Either path ends in OnBootCompleted, which defers the actual show, so the window is
			// never shown from inside this constructor.
			if (appModel.IsBootupComplete)
				OnBootCompleted();
			else
				bootupCompletedToken = eventSvc.Root.GetEvent(EventIDs.Application.BootupCompleted).AddHandler(OnBootCompleted);

            // Software setup, file, archive and go-live events come from this window's scope;
            // device setup closing, window activation and app shutdown are taken from the Root
            // scope and so are shared by all windows.
            _handlerTokens = new List<IAddHandlerToken>();
            // Inspection start/stop/new "go live"
            IAddHandlerToken token = eventSvc.GetEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened).AddHandler(OnSoftwareSetupOpened);
			_handlerTokens.Add(token);
			token = eventSvc.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed).AddHandler(OnSetupClosed);
			_handlerTokens.Add(token);
			token = eventSvc.Root.GetEvent<SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed).AddHandler(OnSetupClosed);
			_handlerTokens.Add(token);
            token = eventSvc.GetEvent<string>(EventIDs.Window.ReportArchived).AddHandler(OnReportArchived, SubscriptionPrecedence.Default);
			_handlerTokens.Add(token);
			token = eventSvc.GetEvent<string>(EventIDs.Window.ImageSaved).AddHandler(OnFileSaved);
			_handlerTokens.Add(token);
			token = eventSvc.GetEvent<string>(EventIDs.Window.FileOpened).AddHandler(OnFileOpened);
			_handlerTokens.Add(token);

			token = eventSvc.GetEvent(EventIDs.Window.GoLive).AddHandler(OnGoLive);
			_handlerTokens.Add(token);
            token = eventSvc.Root.GetEvent<object>(EventIDs.Application.ActivateWindow).AddHandler(OnActivateWindowEvent);
            _handlerTokens.Add(token);

            token = eventSvc.GetEvent<ISetupGroup>(EventIDs.Window.DeviceSetupOpened).AddHandler(OnDeviceSetupOpened);
			_handlerTokens.Add(token);

			token = eventSvc.Root.GetEvent(EventIDs.Application.Preview_App_Shutdown).AddHandler(OnPreviewAppShutdown);
			_handlerTokens.Add(token);

			// Raisable handles are looked up once here and raised later by OnClosing, OnClosed,
			// this_Loaded and TryShutdownApp.
			_windowClosedEvent = eventSvc.GetRaisableEvent(EventIDs.Window.WindowClosed);
			_previewClosedEvent = eventSvc.GetRaisableEvent(EventIDs.Window.PreviewWindowClosed);
			_previewAppShutdownEvent = eventSvc.Root.GetRaisableEvent(EventIDs.Application.Preview_App_Shutdown);
			_appShutdownStartedEvent = eventSvc.Root.GetRaisableEvent(EventIDs.Application.AppShutdownStarted);
			_firstWindowShownEvent = eventSvc.Root.Register(typeof(ShellWindow), EventIDs.Application.FirstWindowShown);

			_container = container;
			_regionMgr = regionManager;

			// Watches the module selector's SelectedItem so moduleViews_ContentChanged can swap in
			// a placeholder when no module is selected.
			_moduleViewsContainer.AddPropertyChanged(Selector.SelectedItemProperty, moduleViews_ContentChanged);
			// Module selector entries are ordered by their SortIndex property, smallest first.
			_moduleViewSelectorsControl.Items.SortDescriptions.Add(new SortDescription("SortIndex", ListSortDirection.Ascending));
			Loaded += this_Loaded;	// has to be done last here to avoid race condition, as it is being fired during "InitializeComponent"

			_windowSettings = windowSettings;
			_reportingSettings = reportingSettings;
			// A startup "OpenFile" value sets the title bar from the file name before the window
			// is shown. Example: "C:\x\Report1.PDF" gives extension ".pdf" after lowercasing and
			// title "Report1"; an ".opm" file leaves the title unchanged.
			_startupParams = container.TryResolve<PropertyBag>("StartupParams");
			if (_startupParams != null && _startupParams.HasProperty("OpenFile"))
			{
				string filePath = _startupParams.GetString("OpenFile");
				if (!string.IsNullOrEmpty(filePath))
				{
					string fileName = Path.GetFileNameWithoutExtension(filePath);
					string extension = Path.GetExtension(filePath).ToLowerInvariant();
					switch (extension) {
						case ".opm":
							break;
						default:
							TitleBarText = fileName;
                            // When the "IXNOTIA" feature pack is installed every title gets a "- "
                            // prefix, so the example above becomes "- Report1"; OnFileSaved,
                            // OnFileOpened and winModel_PropertyChanged apply the same rule.
                            if (FCProEnvironment.InstalledFeaturePacks.Contains("IXNOTIA"))
                            {
                                TitleBarText = "- " + TitleBarText;
                            }
							break;
					}
				}
			}

			// No shell window registered yet means this is the first one, so the app-wide
			// IsFirstWindowShown flag is cleared here and set back to true in this_Loaded after
			// the window has loaded.
			var app = System.Windows.Application.Current as EVTARA.FIT.FiberChek.UI.App;
			if (app != null && app.ShellWindows.Count == 0)
			{
				container.Resolve<IRuntimePropertyScope>().Root.SetProperty(false, "IsFirstWindowShown");
			}

			var appSettings = container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IFCProAppSettings>();
          	// Binds the menu check mark two ways to the app setting, so toggling the item writes
          	// the setting directly.
          	_autoCheckUpdatesMI.SetupBinding(MenuItem.IsCheckedProperty, appSettings, "AutoCheckForSoftwareUpdates");
			_wifiAdapterIndicator.Initialize(new PacuIndicatorVM(this._container));
            // Only windows after the first get a numbered node name; the first keeps its default.
            _WindowNumber++;
            if (_WindowNumber > 1)
            {
                FTreeProps.SetNodeName(this, "ShellWindow" + _WindowNumber);
            }
		}
		#endregion Constructors 

		#region Properties
		/// <summary>
		/// Injected by Unity after construction through the Dependency attribute. The setter moves
		/// the PropertyChanged subscription to the new model and makes it the DataContext;
		/// assigning null, as Dispose does, detaches the old model and clears the binding source.
		/// </summary>
		[Dependency]
		public IShellWindowModel Model {
			get { return _model; }

			set {
				if (_model != value)
				{
					if (_model != null)
					{
						_model.PropertyChanged -= winModel_PropertyChanged;
					}

					_model = value;
					DataContext = value;

					if (_model != null)
						_model.PropertyChanged += winModel_PropertyChanged;
				}
			}
		} IShellWindowModel _model;

		//May need to set WindowID manually, since it is unable to create instance with a constructor parameter
		public int WindowID { get; set; }

		/// <summary>
		/// Set at the start of OnClosing and reset when the close is vetoed; IsClosed is set only
		/// once OnClosed runs.
		/// </summary>
		public bool IsClosing { get; private set; }
		public bool IsClosed { get; private set; }

        public ToastControl ToastControl {
            get { return _toastControl; }
        }

        object _fileMenuContents;
		#endregion Properties

		/// <summary>
		/// App.ActiveWindow is the window that _show cascades new windows from, so it must track
		/// the most recently activated shell.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			// if this window is being activated, then let the app know.
			var app = System.Windows.Application.Current as App;
			if (app != null)
			{
				app.ActiveWindow = this;
			}
		}

		/// <summary>
		/// The WindowClosed event is raised once and its handle cleared so a repeated OnClosed
		/// raises nothing. MainWindow passes to the remaining window with the lowest WindowID, or
		/// becomes null when no other shell window is left.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			this.IsClosed = true;
			base.OnClosed(e);

			if (_windowClosedEvent != null)
			{
				var eventArgs = new CATEventArgs(this);
				_windowClosedEvent.RaiseEvent(eventArgs);
				_windowClosedEvent = null;
			}
			//Change MainWindow if it was this window
			var app = System.Windows.Application.Current as App;
			if (app != null)
			{
				app.MainWindow = app.ShellWindows.OrderBy(win => win.WindowID).FirstOrDefault(w => (w != this));
			}
		}

		/// <summary>
		/// Order matters: the preview event goes out first, and a veto from it or from an earlier
		/// handler (e.Cancel) cancels the close and clears App.ShouldRestart. Only a close that
		/// proceeds saves bounds, unsubscribes, notifies the app and model and disposes the
		/// container.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			IsClosing = true;
			base.OnClosing(e);

            var eventArgs = new CATEventArgs(this);
            _previewClosedEvent.RaiseEvent(eventArgs);

            if (eventArgs.Handled || e.Cancel)
			{
				e.Cancel = true;
                IsClosing = false;
                App.ShouldRestart = false;
				return;
			}

			// ActualWidth and ActualHeight are saved rather than Width and Height, so the stored
			// size is the rendered one; _show reads these values when the next window opens.
			_windowSettings.Top = Top;
			_windowSettings.Left = Left;
			_windowSettings.Width = ActualWidth;
			_windowSettings.Height = ActualHeight;
			_windowSettings.IsMaximized = IsMaximized;

			foreach (var token in _handlerTokens)
			{
				token.RemoveHandler();
			}

			var app = System.Windows.Application.Current as App;
			if (app != null)
			{
				// The app still counts this window at this point, since app.OnShellWindowClosed
				// runs below, so a count of one means the last shell window is closing and
				// shutdown is flagged before it is unregistered.
				if (app.ShellWindows.Count == 1)
				{
					_container.Resolve<IRuntimePropertyScope>().Root.SetProperty(true, "HasShutdownStarted");
					_appShutdownStartedEvent.RaiseEvent();
				}

				app.OnShellWindowClosed(this);
			}

			if (Model != null)
			{
				Model.OnWindowClosed();
			}

			if (_container != null)
			{
				_container.Dispose();
			}
		}

		#region Methods
		#region Event Handlers
		/// <summary>
		/// The token is removed so the handler fires once. Showing is queued at Background
		/// priority, so it runs after the constructor has returned and higher-priority dispatcher
		/// work is done, even when boot was already complete.
		/// </summary>
		void OnBootCompleted()
		{
			if (bootupCompletedToken != null)
				bootupCompletedToken.RemoveHandler();

			this.Dispatcher.BeginInvoke(new Action(_show), DispatcherPriority.Background);
		}

		/// <summary>
		/// Registers the window with the app, works out its initial state and bounds, then shows it
		/// in one of three ways: maximized, at the default location, or at explicit bounds.
		/// </summary>
		void _show()
		{
			bool isFirstWindowShown = true;
			var app = System.Windows.Application.Current as App;

			if (app != null)
			{
				// Read before OnNewShellWindow registers this window. Example: with windows
				// holding IDs 0 and 1 open, this window gets ID 2; the first window keeps its
				// default ID of 0.
				isFirstWindowShown = app.ShellWindows.Count == 0;

				var appWindow = app.ShellWindows.OrderBy(win => win.WindowID).LastOrDefault();
				if (appWindow != null)
				{
					WindowID = appWindow.WindowID + 1;
				}
				app.OnNewShellWindow(this);
			}

            if (isFirstWindowShown)
            {
                FCProSplash.OnJustBeforeFirstWinShow();
            }

            // there's an issue on Windows 8 that automatically adds window titles to the automation name,
            // so we'll explicitly set it here, or it'll wind up being 'ShellWindow1' or 'ShellWindow2', etc.
            AutomationProperties.SetName(this, "FiberChekPRO.ShellWindow." + WindowID);
            AutomationProperties.SetHelpText(this, "FiberChekPRO.ShellWindow." + WindowID);
            AutomationProperties.SetAutomationId(this, "FiberChekPRO.ShellWindow." + WindowID);

			// first, the initial sizing of the window
			WindowState defaultState = (_windowSettings.IsMaximized) ? WindowState.Maximized : WindowState.Normal;
            // Every show path below passes this as true, so the window stays resizable.
            bool allowResize = true;            
			WindowStartupLocation defaultLocation = WindowStartupLocation.Manual;
			bool hideWindow = false;

            // make sure windows opened after the first are not maximized, and not in the same bounds as the
            // window they are being stacked upon. Base is in the WindowSettings state file, so we'll force
            // those after the first one opened on down
			_windowSettings.IsMaximized = false;
			// forceMax and forceDefLocation pick the first two show paths in the final branch;
			// both stay false for hidden windows.
			bool forceMax = false;
			bool forceDefLocation = false;
            // since it is being opened over top of another window, do not want to mess with the
            // settings file, so the bounds here represent a second window being positioned slightly below-right
            double left = _windowSettings.Left;
            double top = _windowSettings.Top;
            // A saved size of NaN means no size was stored, so fixed defaults of 1021 by 755 are
            // used.
            double width = double.IsNaN(_windowSettings.Width) ? 1021 : _windowSettings.Width;
            double height = double.IsNaN(_windowSettings.Height) ? 755 : _windowSettings.Height;
            // HideWindow wins over the other startup options: when it is present, ShowInTaskbar,
            // InitialState and InitialBounds are all ignored. Each InitialBounds member is
            // nullable and overrides only its own value, so bounds with only Width set keep the
            // saved position and height.
            if (_startupParams != null)
            {
                if (_startupParams.HasProperty("HideWindow"))
                {
                    hideWindow = _startupParams.GetBool("HideWindow");
                }
                else
                {
                    if (_startupParams.HasProperty("ShowInTaskbar"))
                    {
                        ShowInTaskbar = _startupParams.GetBool("ShowInTaskbar");
                    }
                    if (_startupParams.HasProperty("InitialState"))
                    {
                        defaultState = (WindowState)_startupParams.Get("InitialState");
                    }
                    if (_startupParams.HasProperty("InitialBounds"))
                    {
                        WindowBounds startBounds = (WindowBounds)_startupParams.Get("InitialBounds");
                        if (startBounds.X.HasValue)
                        {
                            left = startBounds.X.Value;
                        }
                        if (startBounds.Y.HasValue)
                        {
                            top = startBounds.Y.Value;
                        }
                        if (startBounds.Width.HasValue)
                        {
                            width = startBounds.Width.Value;
                        }
                        if (startBounds.Height.HasValue)
                        {
                            height = startBounds.Height.Value;
                        }
                    }
                }
            }
			// Forced maximizing and the default location both skip hidden windows. The
			// default-location test looks at the saved Top, not at a Top supplied through startup
			// bounds.
			if (defaultState == WindowState.Maximized && !hideWindow)
			{
				forceMax = true;
			}
			if (double.IsNaN(_windowSettings.Top) && !hideWindow)
			{
				forceDefLocation = true;
			}
			// A hidden window always starts in the Normal state, even if settings or startup
			// parameters asked for Maximized.
			if (hideWindow)
			{
				defaultState = WindowState.Normal;
			}

			// Later windows cascade from the active window and copy its rendered size, which
			// replaces saved and startup bounds. Example: an active window at (100, 50) sized 1021
			// by 755 opens the new one at (120, 70) with the same size. app is non-null here,
			// since isFirstWindowShown is false only when an App exists.
			if (!isFirstWindowShown)
			{
				var firstWindow = app.ActiveWindow;
				if (firstWindow != null)
				{
					left = firstWindow.Left + 20;
					top = firstWindow.Top + 20;
					width = firstWindow.ActualWidth;
					height = firstWindow.ActualHeight;
				}
			}
			// A NaN top at this point still means no position, so the window is centered on screen
			// instead of placed manually.
			if (double.IsNaN(top))
			{
				defaultLocation = WindowStartupLocation.CenterScreen;
			}
			// Enforces a 320 by 240 floor; a saved width of 200, for example, becomes 320.
			width = Math.Max(320, width);
			height = Math.Max(240, height);
			Rect bounds = new Rect(left, top, width, height);

			// forceMax takes precedence over forceDefLocation, and only when neither applies are
			// the computed bounds and state used.
			if (forceMax)
			{
				this.ShowMaximized();
			}
			else if (forceDefLocation)
			{
				this.Show(true);
			}
			else
			{
				Window w = this;

				// Manual sizing keeps content measurement from overriding the bounds passed to
				// Show or ShowHidden.
				w.SizeToContent = SizeToContent.Manual;
				w.WindowStartupLocation = defaultLocation;

				w.WindowState = defaultState;

                if (hideWindow)
                {
                    w.ShowHidden(bounds, allowResize);
                }
                else
                {
                    w.Show(bounds, allowResize);
                }
			}
		}

		/// <summary>
		/// Marks the app's main window as shown. For the first shell window it queues closing the
		/// splash, setting IsFirstWindowShown and raising FirstWindowShown at Background priority,
		/// then brings an already open records viewer back to the front. It also syncs the
		/// test-mode menu, the edition menus and label, and the API docs item.
		/// </summary>
		void this_Loaded(object sender, RoutedEventArgs e)
		{
			var app = System.Windows.Application.Current as App;
			if (app != null)
			{
				app.MainWindowShown = true;
				if (app.ShellWindows.Count == 1)
				{
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
						FCProSplash.Close(500);
						_container.Resolve<IRuntimePropertyScope>().Root.SetProperty(true, "IsFirstWindowShown");
						_firstWindowShownEvent.RaiseEvent(new CATEventArgs(this));
					}), DispatcherPriority.Background);

					var recordsViewerWin = app.Windows
						.OfType<FCProRecordsViewer>()
						.FirstOrDefault();
					if (recordsViewerWin != null)
					{
						recordsViewerWin.Activate();
					}
				}
			}
			// Tab changes are followed only from load onward; each change of SelectedTab goes to
			// TrackCurrentPageView.
			_tabsViewModel.PropertyChanged += tabsViewModel_PropertyChanged;

			// build 1058 replaces the "JavaScript" new/load menu items with Quick Test/Job Workflow
			if (_reportingSettings.Layout == ReportLayout.Basic)
			{
				// Setting IsChecked raises quickTestMI_Checked, but because the stored layout
				// already matches, that handler only updates icons and unchecks the other item. A
				// layout that is neither Basic nor Advanced leaves both items unchecked.
				_quickTestMI.IsChecked = true;
				_quickTestModeIcon.Visibility = Visibility.Visible;
				_jobModeIcon.Visibility = Visibility.Collapsed;
			}
			else if (_reportingSettings.Layout == ReportLayout.Advanced)
			{
				_jobWorkflowMI.IsChecked = true;
				_jobModeIcon.Visibility = Visibility.Visible;
				_quickTestModeIcon.Visibility = Visibility.Collapsed;
			}

            if (FCProEnvironment.InstalledFeaturePacks.Contains("IXNOTIA"))
            {
                // Only the item that switches to the other edition is made visible, so the running
                // edition never offers a restart into itself.
                if (FCProEnvironment.IsIXNOTIAEdition) 
                    _restartAsSTDEditionMI.Visibility = Visibility.Visible; 
                else
                    _restartAsIXNOTIAEditionMI.Visibility = Visibility.Visible;
                // The edition label lives in the window's template and is found by name among
                // visual children; when absent it is skipped.
                var editionLabel = this.VisualChildren().OfType<TextBlock>().FirstOrDefault(f => f.Name == "TitleBarEditionLabel");
                if (editionLabel != null)
                {
                    editionLabel.Visibility = Visibility.Visible;
                    editionLabel.Text = FCProEnvironment.IsIXNOTIAEdition ? "(Carrier Edition)" : "(Standard Edition)";
                }
            }

			// The API docs item is hidden when the install has no Automation folder;
			// apiDocsMI_Click checks the folder again before opening it.
			var apidocsPath = Path.Combine(FCProEnvironment.InstallDirectory, "Automation");
			if(!Directory.Exists(apidocsPath))
			{
				_apiDocsMI.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Runs in every open shell window, because each one subscribes to the Root event; a
		/// handler earlier in the chain can set Handled to stop the closes. Close itself can still
		/// be vetoed in OnClosing.
		/// </summary>
		void OnPreviewAppShutdown(CATEventArgs e)
		{
			if (!e.Handled)
			{
				this.Close();
			}
		}

		/// <summary>
		/// The event argument is mapped to a container, and only the window owning that same
		/// container restores itself from minimized, activates and marks the event handled.
		/// </summary>
		void OnActivateWindowEvent(CATEventArgs<object> e)
		{
			if (e.Arg.ContainerFromObject() == _container)
			{
				if (WindowState == WindowState.Minimized)
				{
					WindowState = WindowState.Normal;
				}

				Activate();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Growth is applied as given, while shrinking is clamped so the selected tab does not go
		/// below its minimum width. The formula is min(max(min, actual + delta) - actual, 0).
		/// Example: tab width 800, minimum 600, delta -300 gives max(600, 500) - 800 = -200, so the
		/// window shrinks by 200 and the caller gets -200 back as the amount applied.
		/// </summary>
		double ICustomWindow.ChangeWidth(double delta)
		{
			if (delta < 0)
			{
				double maxValue = Double.MaxValue;
				double minValue = 0;

				if (_tabViewsController.SelectedTab != null)
				{
					maxValue = _tabViewsController.SelectedTab.ActualSize.Width;
					minValue = _tabViewsController.SelectedTab.MinimumSize.Width;
					minValue = Math.Max(0, minValue);
				}
				
				delta = Math.Min(Math.Max(minValue, (maxValue + delta)) - maxValue, 0);
			}

			this.Width = this.ActualWidth + delta;
			return delta;
		}

		/// <summary>
		/// Same clamping as ChangeWidth, using the selected tab's height and minimum height.
		/// </summary>
		double ICustomWindow.ChangeHeight(double delta)
		{
			if (delta < 0)
			{
				double maxValue = Double.MaxValue;
				double minValue = 0;

				if (_tabViewsController.SelectedTab != null)
				{
					maxValue = _tabViewsController.SelectedTab.ActualSize.Height;
					minValue = _tabViewsController.SelectedTab.MinimumSize.Height;
					minValue = Math.Max(0, minValue);
				}
				
				delta = Math.Min(Math.Max(minValue, (maxValue + delta)) - maxValue, 0);
			}

			this.Height = this.ActualHeight + delta;
			return delta;
		}

		/// <summary>
		/// OnSourceInitialized is the earliest point where the native window handle exists; it is
		/// stored for ICustomWindow.Handle and WndProc is hooked into its message stream.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
            base.OnSourceInitialized(e);
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            _handle = hwndSource.Handle;
            hwndSource.AddHook(WndProc);
		}

        IntPtr _handle;
        IntPtr ICustomWindow.Handle
        {
            get { return _handle; }
        }

		/// <summary>
		/// Reads as false before the input-blocking border exists; the setter writes straight to
		/// the border.
		/// </summary>
		bool ICustomWindow.BlockUserInput {
            get {
			    return _inputBlockingBorder == null ? false : _inputBlockingBorder.BlockAllUserInput;
            }
			set {
                _inputBlockingBorder.BlockAllUserInput = value;
			}
		}

		/// <summary>
		/// The _disposing flag makes repeat calls return at once. Each region's views are copied
		/// before removal because Remove changes the collection being iterated. Setting Model to
		/// null unsubscribes from it and clears the DataContext.
		/// </summary>
		public void Dispose()
		{
			if (_disposing) return;
			_disposing = true;
			_moduleViewsContainer.RemovePropertyChanged(Selector.SelectedItemProperty, moduleViews_ContentChanged);
            // remove all regions and views from the window?
			foreach (var region in _regionMgr.Regions.ToList())
			{
				foreach (var view in (new List<object>(region.Views)).ToList())
				{
					region.Remove(view);
				}
			}

            // Has something to do with the views within the ModuleViews region, need to remove it from SimpleSelector
            RegionManager.SetRegionManager(this, null);
			if (_container != null)
			{
				_container.Dispose();
			}

			//Remove references to globals
			_container = null;
			_regionMgr = null;
			_windowSettings = null;
			
			//Remove references to events
			_previewClosedEvent = null;
			Model = null;
		}
		#endregion Event Handlers

		#region Easter Egg Handlers

		#region Code from PacuCtrl
		/// <summary>
		/// Ctrl shortcuts require Control as the only modifier, so Ctrl+Shift+N does nothing here.
		/// Ctrl+O and Ctrl+E reuse the menu handlers with null arguments. The special-keystroke
		/// check runs after every unhandled key, so it also resets the Shift sequence.
		/// </summary>
		protected override void OnKeyDown (KeyEventArgs e)
		{
			base.OnKeyDown (e);
			if (e.Handled)	// some other handler handled it
				return;
			if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{	// Control-keystrokes
        		if (e.Key == Key.N)
				{	// Ctrl-N => Open New Window
					Model.NewWindow.Execute();
        		}
				else if (e.Key == Key.O)
				{
					openMenuItem_Click(null, null);
				}
				else if (e.Key == Key.S)
				{
					// Ctrl+S runs whatever command fileMenu_SubmenuOpened last bound to the save
					// item, if any.
					if (_saveMenuItem.Command != null)
						_saveMenuItem.Command.Execute(null);
				}
				else if (e.Key == Key.E)
				{
					exitMenuItem_Click(null, null);
				}
			}
			HandleSpecialKeyStrokes(e);
		}

		/// <summary>
		/// Recognizes two-key sequences typed while Shift stays held: each key is stored in
		/// _prevKey and compared with the next one. Example: Shift+F, L, N runs F+L and then L+N,
		/// because L becomes the previous key. Pressing Shift again puts the Shift key itself in
		/// _prevKey and breaks the pair, and any key without Shift resets the sequence.
		/// </summary>
		private void HandleSpecialKeyStrokes(KeyEventArgs e)
		{
			if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
			{
				if (_prevKey == Key.F && e.Key == Key.L)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+F+L");

					//shift+F+L: Force LEDS and calibate all microscopes
					// Added 3/3/2016 - added PACU (P3002-7851): Connect Quick Connect, then press SHIFT+F+L.
					var micSelector = UnityContainerHelper.TryResolve<EVTARA.FIT.FiberChek.Application.IMPCSelector>(_container);
					// Acts only on a selected SCF microscope and only when it reports that LED
					// normalization is needed; any exception from these calls is caught and
					// discarded.
					if (micSelector != null && micSelector.SelectedMicroscope != null
						&& micSelector.SelectedMicroscope is SCFMicroscope) //Apply to Dolphin only
					{
						try
						{
							var currentMicroscope = micSelector.SelectedMicroscope as SCFMicroscope;
							if (currentMicroscope.NeedsLEDNormalization)
							{
								currentMicroscope.PatchLEDandCals();
							}
						}
						catch
						{
						}
					}
				}

				// Available only in the manufacturing edition. A busy notice covers the run and is
				// dismissed in the finally block even if normalization throws. A successful call
				// logs serial number, quoted low shutter, high shutter, colour offset and PASS or
				// FAIL; a call that returns false shows the failure box without logging a row.
				if (_prevKey == Key.L && e.Key == Key.N && FCProEnvironment.IsMfgEdition)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+L+N");

					//shift+L+N: LED normalization
					var notificationSvc = UnityContainerHelper.TryResolve<INotificationService>(_container);
					BusyItem busyItem = null;
					var micSelector = UnityContainerHelper.TryResolve<EVTARA.FIT.FiberChek.Application.IMPCSelector>(_container);
					if (micSelector != null && micSelector.SelectedMicroscope != null
						&& micSelector.SelectedMicroscope is SCFMicroscope) //Apply to Dolphin only
					{
						try
						{
							if (notificationSvc != null)
							{
								busyItem = notificationSvc.PostBusyItem(new EVTARA.FIT.DotNetCommons.LocalizedString("LED Normalization Running...", true));
							}

							var currentMicroscope = micSelector.SelectedMicroscope as SCFMicroscope;
							LEDNormalizeResult ledResult;
							if (currentMicroscope.LEDNormalize(out ledResult))
							{
								MfgLogger.Debug("{0},\"{1}\",{2},{3},{4}", currentMicroscope.SerialNumber, ledResult.LowShutter, ledResult.HighShutter, ledResult.ColorOffest, ledResult.Pass ? "PASS" : "FAIL");
								if (ledResult.Pass)
								{
									MessageBox.Show("LED Normalization Success!");
								}
								else
								{
									MessageBox.Show("LED Normalization Failed!");
								}
							}
							else
							{
								MessageBox.Show("LED Normalization Failed!");
							}
						}
						finally
						{
							if (busyItem != null)
							{
								busyItem.Dismiss();
							}
						}
					}
				}

				// The variable is set at process scope, so it stays set for the rest of this run.
				// Every available SCF microscope is then reset with the USB2 speed name, not just
				// the selected one.
				if (_prevKey == Key.F && e.Key == Key.S)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+F+S");

					//shift+F+S: mfg "FS" scan verification
					Environment.SetEnvironmentVariable("p5kForceFS", "true", EnvironmentVariableTarget.Process);
					var micSelector = UnityContainerHelper.TryResolve<EVTARA.FIT.FiberChek.Application.IMPCSelector>(_container);
					if (micSelector != null)
					{
						foreach (var mic in micSelector.AvailableMicroscopes)
						{
							if (mic is SCFMicroscope)
							{
								((SCFMicroscope)mic).ResetUSB(USBSpeed.USB2.ToString());
							}
						}
					}
				}

				// A legacy selected microscope gets its advanced dialog; in every other case,
				// including no selection, a diagnostic window opens for each SCF binary message
				// stream.
				if (_prevKey == Key.M && e.Key == Key.D)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+M+D");
					var micSelector = UnityContainerHelper.TryResolve<EVTARA.FIT.FiberChek.Application.IMPCSelector>(_container);
					if (micSelector != null && micSelector.SelectedMicroscope != null && micSelector.SelectedMicroscope.MicroscopeType.IsLegacy())
					{
						micSelector.SelectedMicroscope.ShowAdvancedDialog();
					}
					else
					{
						//show hack diagnostic window (advanced scf tests - debug only)
						foreach (var scfMsgStream in SCFBinaryMsgStream.GetAllStreams())
						{
							scfMsgStream.ShowDiagWindow(true);
						}
					}
				}

				// Works for any selected microscope type, not only SCF devices.
				if (_prevKey == Key.C && e.Key == Key.F)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+C+F");

					var micSelector = UnityContainerHelper.TryResolve<EVTARA.FIT.FiberChek.Application.IMPCSelector>(_container);
					if (micSelector != null && micSelector.SelectedMicroscope != null)
					{
						micSelector.SelectedMicroscope.CalibrateFocusMotor();
					}
				}

				// Manufacturing-only overlay on the live view: circles centred at (0.5, 0.5) in
				// coordinates where the lines span 0 to 1, one red with radius 1/6 and three blue
				// with radii 65/240, 82/240 and 100/240, all 2 wide, plus a 1-pixel yellow
				// crosshair. The overlay object is rebuilt on each press and the view is reused.
				if (_prevKey == Key.S && e.Key == Key.O && FCProEnvironment.IsMfgEdition)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+S+O");

                    var microscopeView = UnityContainerHelper.TryResolve<IMicroscopeView>(_container) as MicroscopeView;
					if (microscopeView != null)
					{
						GraphicOverlay overlay = new GraphicOverlay();
						var overlayCircle = new CircleOverlay(0.5, 0.5, 1.0 / 6.0, 2, Graphix.Color.Red);
						overlay.Circles.Add(overlayCircle);
						overlayCircle = new CircleOverlay(0.5, 0.5, 65.0 / 240.0, 2, Graphix.Color.Blue);
						overlay.Circles.Add(overlayCircle);
						overlayCircle = new CircleOverlay(0.5, 0.5, 82.0 / 240.0, 2, Graphix.Color.Blue);
						overlay.Circles.Add(overlayCircle);
						overlayCircle = new CircleOverlay(0.5, 0.5, 100.0 / 240.0, 2, Graphix.Color.Blue);
						overlay.Circles.Add(overlayCircle);
						var lineOverlay = new LineOverlay();
						lineOverlay.X1 = lineOverlay.X2 = 0.5;
						lineOverlay.Y1 = 0;
						lineOverlay.Y2 = 1;
						lineOverlay.PenColor = Graphix.Color.Yellow;
						lineOverlay.PenWidthPx = 1;
						overlay.Lines.Add(lineOverlay);
						lineOverlay = new LineOverlay();
						lineOverlay.Y1 = lineOverlay.Y2 = 0.5;
						lineOverlay.X1 = 0;
						lineOverlay.X2 = 1;
						lineOverlay.PenColor = Graphix.Color.Yellow;
						lineOverlay.PenWidthPx = 1;
						overlay.Lines.Add(lineOverlay);
						if (_mfgRingsOverlayView == null)
						{
							_mfgRingsOverlayView = new OverlayView();
						}
						_mfgRingsOverlayView.CurrentOverlay = overlay;
						microscopeView.LiveView.AuxiliaryChild = _mfgRingsOverlayView;
					}
				}

				// Clears the auxiliary child only when it is this window's ring overlay, so other
				// overlays are left in place.
				if (_prevKey == Key.H && e.Key == Key.O && FCProEnvironment.IsMfgEdition)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+H+O");

                    var microscopeView = UnityContainerHelper.TryResolve<IMicroscopeView>(_container) as MicroscopeView;
					if (microscopeView != null && microscopeView.LiveView.AuxiliaryChild == _mfgRingsOverlayView)
					{
						microscopeView.LiveView.AuxiliaryChild = null;
					}
				}

				// Needs the concrete device manager; when no devices exist, nothing happens.
				if (_prevKey == Key.F && e.Key == Key.F)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+F+F");

					//shift+F+F: force ORCA status polling
					var orcaDevMgr = _container.Resolve<EVTARA.FIT.FiberChek.Application.ORCA.IOrcaDeviceManager>() as EVTARA.FIT.FiberChek.Application.ORCA.OrcaDeviceManager;
					if (orcaDevMgr != null && orcaDevMgr.AvailableDevices != null && orcaDevMgr.AvailableDevices.Count > 0)
					{
						var firstOrca = orcaDevMgr.AvailableDevices.First();
						if (firstOrca != null)
						{
							firstOrca.UpdateInProgress = true;
						}
					}
				}

				// Camera-family devices save low and high magnification buffers as CAM_LOW.buf and
				// CAM_HIGH.buf in a temp folder, zip that folder to the chosen file and delete it;
				// other SCF devices write one buffer straight to the chosen file. Errors are
				// caught and discarded.
				if (_prevKey == Key.S && e.Key == Key.B)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+S+B");

					//shift+S+B: Save camera buffer
                    var micSelector = UnityContainerHelper.TryResolve<EVTARA.FIT.FiberChek.Application.IMPCSelector>(_container);
					if (micSelector != null && micSelector.SelectedMicroscope != null && micSelector.SelectedMicroscope is SCFMicroscope)
					{
						try
						{
							var currentMicroscope = micSelector.SelectedMicroscope as SCFMicroscope;
							var saveFileDlg = new System.Windows.Forms.SaveFileDialog();
							if (currentMicroscope.DeviceFamily == EVTARA.FIT.Devices.DeviceFamily.Camera)
							{
								saveFileDlg.Filter = "Zip Files (*.zip)|*.zip";
							}
							else
							{
								saveFileDlg.Filter = "Camera Buffer(*.buf)|*.buf|All Files(*.*)|*.*";
							}
							if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
							{
								if (currentMicroscope.DeviceFamily == EVTARA.FIT.Devices.DeviceFamily.Camera)
								{
                                    var smartFiberFileLow = currentMicroscope.GetCurrentCameraBuffer(MagnificationType.Low);
                                    var smartFiberFileHigh = currentMicroscope.GetCurrentCameraBuffer(MagnificationType.High);
									if (smartFiberFileLow != null && smartFiberFileHigh != null)
									{
										var bufTempPath = Path.Combine(Path.GetTempPath(), "CamBufTemp");
										Directory.CreateDirectory(bufTempPath);
										File.WriteAllBytes(Path.Combine(bufTempPath, "CAM_LOW.buf"), smartFiberFileLow.Data);
										File.WriteAllBytes(Path.Combine(bufTempPath, "CAM_HIGH.buf"), smartFiberFileHigh.Data);
										var zipFile = new Ionic.Zip.ZipFile(saveFileDlg.FileName);
										zipFile.AddDirectory(bufTempPath, ".");
										zipFile.Save();
										bufTempPath.DeleteDirectory();
										MessageBox.Show(saveFileDlg.FileName + " was successfully saved.");
									}
									else
									{
										MessageBox.Show("Unable to get camera buffers to save");
									}
								}
								else
								{
									var smartFiberFile = currentMicroscope.GetCurrentCameraBuffer();
									if (smartFiberFile != null)
									{
										File.WriteAllBytes(saveFileDlg.FileName, smartFiberFile.Data);
										MessageBox.Show(saveFileDlg.FileName + " was successfully saved.");
									}
									else
									{
										MessageBox.Show("Unable to get a camera buffer to save");
									}
								}
							}
						}
						catch
						{
						}
					}
				}

				// Only one diagnostics window is kept: an open one is activated, otherwise a new
				// one is built from a container-resolved model.
				if (_prevKey == Key.P && e.Key == Key.D)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+P+D");

					var openedWin = System.Windows.Application.Current.Windows.OfType<PowerChekDiagnosticsWindow>().FirstOrDefault();
					if (openedWin != null)
					{
						openedWin.Activate();
					}
					else
					{
						var powerChekDiagWin = new PowerChekDiagnosticsWindow(_container.Resolve<PowerChekDiagnosticsModel>());
						powerChekDiagWin.Show();
					}
				}

                // After confirmation the Database folder goes to the recycle bin right away. The
                // prefs file is deleted and the app relaunched in the Exit handler, so both happen
                // after the shutdown sequence has run. The new process gets the current edition
                // and a flag that skips copying app data.
                if (_prevKey == Key.R && e.Key == Key.D)
                {
                    App.UserActionsLogger.Info("Easter egg SHIFT+R+D");

                    var message = "Are you sure you want to revert your database and settings to their default states?\r\n\r\n";
                    message += "Click \"OK\" to revert and restart FiberChekPRO.";
                    if (_container.Resolve<IMessageBoxService>().Show(message, MessageBoxResponse.Ok | MessageBoxResponse.Cancel, MessageBoxType.Warning) == MessageBoxResponse.Ok)
                    {
                        var dataBasePath = Path.Combine(FCProEnvironment.AppDataDirectory, "Database");
                        FileSystem.DeleteDirectory(dataBasePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);

                        var prefsPath = Path.Combine(FCProEnvironment.AppDataDirectory, "User_Prefs.xml");
                        var appPath = Path.Combine(FCProEnvironment.InstallDirectory, "FiberChekPRO.exe");
                        // In the development environment the executable is looked up in the
                        // current directory instead of the install directory; the restart and
                        // diagnostics handlers below use the same rule.
                        if (FCProEnvironment.IsInDevEnvironment)
                        {
                            appPath = Path.Combine(Environment.CurrentDirectory, "FiberChekPRO.exe");
                        }

                        var edition = FCProEnvironment.IsIXNOTIAEdition ? "IXNOTIA" : "STD";
                        System.Windows.Application.Current.Exit += (o, a) =>
                        {
                            try
                            {
                                FileSystem.DeleteFile(prefsPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                            }
                            catch
                            {
                            }

                            Process.Start(appPath, "-env:SkipCopyAppData true -env:Edition " + edition);
                        };

                        System.Windows.Application.Current.Shutdown();
                    }
                }

                // Clears all input blocking on this window, the same flag read through
                // ICustomWindow.BlockUserInput.
                if (_prevKey == Key.U && e.Key == Key.B)
                {
                    App.UserActionsLogger.Info("Easter egg SHIFT+U+B");

                    _inputBlockingBorder.BlockAllUserInput = false;
                }
                // Added 10/25/2016: User Guide: Version X , Open folder containing the FiberCheck product information and log files in Windows Explorer.
				if (_prevKey == Key.C && e.Key == Key.D)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+C+D");

					//shift+C+D : Open folder containing the FiberCheck product information and log files in Windows Explorer.

					var appPath = FCProEnvironment.InstallDirectory;
					if (FCProEnvironment.IsInDevEnvironment)
					{
						appPath = Environment.CurrentDirectory;
					}
                    try
                    {
                        Process.Start(appPath);
                    }
                    catch
                    {
                    }

					_prevKey = e.Key;
					return;
				}

                // Added 10/25/2016: User Guide: Version X: Open the folder <AdvancedSetup> in windows explorer
                if (_prevKey == Key.A && e.Key == Key.D)
                {
                    App.UserActionsLogger.Info("Easter egg SHIFT+A+D");

                    //shift+A+D : Open the folder “..AdvancedSetup\\FiberChekPRO” in windows explorer

                    var appPath = FCProEnvironment.AppDataDirectory;
                    try
                    {
                        Process.Start(appPath);
                    }
                    catch
                    {
                    }

                    _prevKey = e.Key;
                    return;
                }

                // Runs a chosen JSON scriptlet; a schema below 1 is rejected as invalid. The
                // target is the selected microscope, or the first available one only when nothing
                // is selected, so a selected non-SCF device yields the "No devices" warning.
                if (_prevKey == Key.R && e.Key == Key.S)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+R+S");

					var saveDlgParams = new FileDialogParams();
					saveDlgParams.Filter = "JSON Files (*.json)|*.json";

					var fileDialogService = _container.Resolve<IFileDialogService>();
					var filePath = fileDialogService.GetOpenFilePath(saveDlgParams);
					if (filePath != null)
					{
						var scriptlet = new SCFScriptlet(filePath);
						if (scriptlet.Schema < 1)
						{
							_container.Resolve<IMessageBoxService>().Show("Invalid device scriptlet file", MessageBoxResponse.Ok, MessageBoxType.Error);
						}
						else
						{
							SCFMicroscope firstDolphin = null;
							var devSelector = _container.Resolve<IMicroscopeSelector>();
							if (devSelector.SelectedMicroscope != null)
							{
								firstDolphin = devSelector.SelectedMicroscope as SCFMicroscope;
							}
							else
							{
								firstDolphin = devSelector.AvailableMicroscopes.FirstOrDefault() as SCFMicroscope;
							}

							if (firstDolphin == null)
							{
								_container.Resolve<IMessageBoxService>().Show("No devices to run scriptlet on", MessageBoxResponse.Ok, MessageBoxType.Warning);
							}
							else
							{
								var scrMgr = new SCFScriptletManager();
								scrMgr.RunScriptlet(scriptlet, firstDolphin.DolphinDevHost);
							}
						}
					}
				}

                // Decouple the Easter egg - SF_BinaryMessageCommands script writer as it is annoying to people.
				if (_prevKey == Key.C && e.Key == Key.S && FCProAppInfo.IsInternalMachine)
				{
                    App.UserActionsLogger.Info("Easter egg SHIFT+C+S");

					var saveDlgParams = new FileDialogParams();
					saveDlgParams.Filter = "JSON Files (*.json)|*.json";

					var fileDialogService = _container.Resolve<IFileDialogService>();
					var filePath = fileDialogService.GetOpenFilePath(saveDlgParams);
					if (filePath != null)
					{
						var scriptlet = new SCFScriptlet(filePath);
						if (scriptlet.Schema > 0)
						{
							if (scriptlet.CmdFormat == 0)
							{
								scriptlet.Save(filePath, 1);
							}
							if (scriptlet.CmdFormat == 1)
							{
								scriptlet.Save(filePath, 0);
							}
						}
					}
				}
				// Internal machines only: hands a chosen zip to the quick test workflow, which is
				// cast to its concrete type, as an injected connector test.
				if (_prevKey == Key.I && e.Key == Key.M && FCProAppInfo.IsInternalMachine)
				{
					//shift+i+M:
					var openDlgParams = new FileDialogParams();
					openDlgParams.Filter = "Zip Files (*.zip)|*.zip";
					var fileDialogService = _container.Resolve<IFileDialogService>();
					var filePath = fileDialogService.GetOpenFilePath(openDlgParams);
					if (filePath != null)
					{
						var model = (QuickTestWorkflow)_container.Resolve<IQuickTestWorkflow>();
						model.InjectConnectorTest(filePath, null);
					}
				}
				// Every Shift-only keypress ends here, storing the key for the next comparison.
				_prevKey = e.Key;
				return;
			}
			// Any modifier state other than Shift alone breaks a pending sequence.
			_prevKey = Key.None;
		}
		#endregion
		#endregion Easter Egg Handlers

		/// <summary>
		/// A fresh placeholder view fills the container whenever no module view is selected and is
		/// removed as soon as one is.
		/// </summary>
		void moduleViews_ContentChanged(object sender, EventArgs e)
		{
			if (_moduleViewsContainer.SelectedItem != null)
			{
				_noModulesViewContainer.Child = null;
			}
			else
			{
				_noModulesViewContainer.Child = new NoModulesView();
			}
		}

		/// <summary>
		/// The setup view covers the module content, and the setup menu, test-mode menu and tab
		/// well stay disabled until OnSetupClosed re-enables them, so no second setup or tab switch
		/// can start meanwhile.
		/// </summary>
		void OnSoftwareSetupOpened(ISetupGroup setup)
		{
			var viewResolver = _container.Resolve<IAutoResolver>("SetupViews");
			var swSettings = _container.Resolve<ISoftwareSetup>();
            var runtime = _container.Resolve<IRuntimePropertyScope>();
			var view = new SoftwareSetupView(viewResolver, swSettings, runtime);
			view.Model = setup;

			_setupViewContainer.Child = view;

			_setupMenu.IsEnabled = _testModeMI.IsEnabled = _tabWell.IsEnabled = false;
		}

		/// <summary>
		/// Handles both software and device setup closes. Only a top-level group (no parent)
		/// removes the setup view, while the controls are re-enabled on every close. Device closes
		/// come from the Root scope, so a device setup closing in any window reaches this handler
		/// too.
		/// </summary>
		void OnSetupClosed(SetupCloseEventArgs args)
		{
			if (args.Source.Parent == null)	// only do this for top-level setup
			{
				_setupViewContainer.Child = null;
				this.TrackCurrentPageView();
			}
			_setupMenu.IsEnabled = _testModeMI.IsEnabled = _tabWell.IsEnabled = true;
		}

		/// <summary>
		/// Same takeover as software setup, but the view is built without software settings.
		/// </summary>
		void OnDeviceSetupOpened(ISetupGroup setup)
		{
			var viewResolver = _container.Resolve<IAutoResolver>("SetupViews");
            var runtime = _container.Resolve<IRuntimePropertyScope>();
			var view = new DeviceSetupView(viewResolver, runtime);
			view.Model = setup;

			_setupViewContainer.Child = view;

			_setupMenu.IsEnabled = _testModeMI.IsEnabled = _tabWell.IsEnabled = false;
		}

		/// <summary>
		/// Saved files always set the title (with the feature-pack prefix rule) and join the recent
		/// list.
		/// </summary>
		void OnFileSaved(CATEventArgs<string> args)
        {
            var path = args.Arg;
            var name = Path.GetFileNameWithoutExtension(path);
            TitleBarText = name;
            if (FCProEnvironment.InstalledFeaturePacks.Contains("IXNOTIA"))
            {
                TitleBarText = "- " + TitleBarText;
            }

            //RecentFiles can get deleted if FiberChekPRO is at MaxProEvalTime, need to make sure it exists
            if (RecentFiles != null)
            {
                RecentFiles.AddItem(path);
            }
		}

		/// <summary>
		/// Can be raised off the UI thread; in that case the handler posts itself to the dispatcher
		/// with the same arguments and returns, so the logging and title change run on the UI
		/// thread.
		/// </summary>
		void OnReportArchived(CATEventArgs<string> args)
        {
			if (!this.Dispatcher.CheckAccess())
			{
                Dispatcher.BeginInvoke(new Action<CATEventArgs<string>>(OnReportArchived), args);
				return;
			}
			var path = args.Arg;
			Logger.Debug("Report archived to path \"{0}\"", path);

			OnFileOpened(args);
		}

		/// <summary>
		/// .html, .pdf and .opm files leave the title unchanged; every opened file joins the recent
		/// list. Example: "Job.PDF" lowercases to ".pdf" and keeps the current title. Each .opm
		/// opening also shows a new records viewer window for that path.
		/// </summary>
		void OnFileOpened(CATEventArgs<string> args)
		{
			var path = args.Arg;
			var name = Path.GetFileNameWithoutExtension(path);

			var extension = Path.GetExtension(path).ToLowerInvariant();
			switch (extension)
            {
				case ".html":
				case ".pdf":
				case ".opm":
					break;
				default:
					TitleBarText = name;
                    if (FCProEnvironment.InstalledFeaturePacks.Contains("IXNOTIA"))
                    {
                        TitleBarText = "- " + TitleBarText;
                    }
                    break;
			}

            //RecentFiles can get deleted if FiberChekPRO is at MaxProEvalTime, need to make sure it exists
            if (RecentFiles != null)
            {
                RecentFiles.AddItem(path);
            }

			if(extension == ".opm")
            {
				new FCProRecordsViewer() { FilePath = path }.Show();
			}
		}

		/// <summary>
		/// Only a go-live raised by an inspection workflow clears the title; other sources leave
		/// it.
		/// </summary>
		void OnGoLive(CATEventArgs args)
		{
			if (args.Source is IInspectionWorkflow)
			{
				this.TitleBarText = String.Empty;
			}
		}
		
		void tabsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedTab")
			{
				this.TrackCurrentPageView();
			}
		}
		
		/// <summary>
		/// Skipped while a setup view covers the tabs. Tabs other than Inspection, OPM and Import
		/// are reported under the no-modules page name.
		/// </summary>
		internal void TrackTabPageView()
		{
			if (_setupViewContainer.Child != null)	// they page is overridden by config page
				return;
			switch (_tabsViewModel.SelectedTab)
			{
				case TabView.Inspection:
					ActivityMonitor.Instance.TrackPageView(PageNames.InspectionTab);
					break;
				case TabView.OPM:
					ActivityMonitor.Instance.TrackPageView(PageNames.OPMTab);
					break;
				case TabView.Import:
					ActivityMonitor.Instance.TrackPageView(PageNames.ImportTab);
					break;
				default:
					ActivityMonitor.Instance.TrackPageView(PageNames.NoModules);
					break;
			}
		}
		
		internal void TrackCurrentPageView()
		{
		}

		/// <summary>
		/// Mirrors the model's WindowTitle into the title bar, with the same feature-pack prefix
		/// rule used for files.
		/// </summary>
		void winModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			//Setting window title
			if (e.PropertyName == "WindowTitle" && _model != null)
			{
                TitleBarText = _model.WindowTitle;
                if (FCProEnvironment.InstalledFeaturePacks.Contains("IXNOTIA"))
                {
                    TitleBarText = "- " + TitleBarText;
                }
			}
		}
		#endregion Methods

		#region ISetupProvider interface implementation
		/// <summary>
		/// Adds the language and view setup groups to the given setup group, in that order.
		/// </summary>
		void ISetupProvider.ProvideSetup(ISetupGroup setupGroup)
		{
			setupGroup.AddChild(_container.Resolve<LanguageSetup>());
			setupGroup.AddChild(_container.Resolve<ViewSetup>());
		}
		#endregion ISetupProvider interface implementation

		#region Menu event handlers
		/// <summary>
		/// Modal About box centred on and owned by this window.
		/// </summary>
		void aboutMI_Click(object sender, RoutedEventArgs e)
		{
			Logger.Debug("");

			var dlg = new About();
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dlg.Owner = this;
			dlg.ShowDialog();
		}

		/// <summary>
		/// Opens the manual with the shell and stores the process on the App. If launching throws,
		/// the same path opens in an in-app report viewer instead. The event is tracked in both
		/// cases.
		/// </summary>
		void userManualMI_Click(object sender, RoutedEventArgs e)
		{
			Logger.Debug("");

			string path = string.Empty;
			path = this.GetHelpFilePath(path);

			try
			{
                Process process = Process.Start(path);
                var app = System.Windows.Application.Current as App;
                if (app != null)
                {
                    app.HelpFileProcess = process;
                }
            }
            catch (Exception ex)
            {
				Logger.Debug("", ex);
                ReportViewerWindow win = new ReportViewerWindow(Logger);
				win.FilePath = path;
				win.Show();
			}
			ActivityMonitor.Instance.TrackEvent("Other", "Open User Manual", "", false);
		}

        string GetHelpFilePath(string path) {
            return Path.Combine(FCProEnvironment.InstallDirectory, "FiberChekPRO User Manual.en-us.pdf");
        }

		/// <summary>
		/// Finds the "ModuleViews" region and activates its first inspection view; a missing region
		/// or view leaves the selection as it is.
		/// </summary>
		void inspectionTabBtn_Click(object sender, RoutedEventArgs e)
		{
			var view = _regionMgr.Regions.Where(r => r.Name == "ModuleViews").FirstOrDefault();
			if (view != null)
			{
				var inspView = view.Views.OfType<InspectionModuleView>().FirstOrDefault();
				if (inspView != null)
				{
					view.Activate(inspView);
				}
			}
		}

		/// <summary>
		/// Same lookup as the inspection button, activating the first OPM view instead.
		/// </summary>
		void opmTabBtn_Click(object sender, RoutedEventArgs e)
		{
			var view = _regionMgr.Regions.Where(r => r.Name == "ModuleViews").FirstOrDefault();
			if (view != null)
			{
				var opmView = view.Views.OfType<OPMLargeView>().FirstOrDefault();
				if (opmView != null)
				{
					view.Activate(opmView);
				}
			}
		}

		/// <summary>
		/// Device setup commands are rebuilt from every registered provider each time the menu
		/// opens and sorted by Name; the separator shows only when at least one command exists.
		/// setupMenu_SubmenuClosed clears the list.
		/// </summary>
		void setupMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
            var cmds = new List<ICATCommand>();

            foreach (var devCmdProvider in _container.Instances<IDeviceSetupCommandProvider>())
			{
				cmds.AddRange(devCmdProvider.GetSetupCommands());
			}

			_devSetupCmdsContainer.Collection = cmds.OrderBy(c => c.Name).ToArray();
			_setupMenuSeparator.Visibility = cmds.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        void setupMenu_SubmenuClosed(object sender, RoutedEventArgs e)
        {
			_devSetupCmdsContainer.Collection = null;
        }

		/// <summary>
		/// The filter index starts at 1 and is replaced by the saved preference when one is
		/// registered. After a file is picked, the index the user ended on is saved back; a
		/// cancelled or empty pick changes nothing. Tracking keeps the extension's case: "a.PDF" is
		/// tracked as "ext_PDF".
		/// </summary>
		void openMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var saveDlgParams = new FileDialogParams();
			saveDlgParams.Filter = "Reports(*.htm, *.html,*.pdf)|*.html;*.htm;*.pdf|Images(*.jpg,*.jpeg,*.bmp,*.png,*.gif)|*.png;*.bmp;*.jpg;*.jpeg;*.gif|OPM Records(*.opm)|*.opm|All Files(*.*)|*.*";
			saveDlgParams.FilterIndex = 1;

            var prefs = _container.TryResolve<IFCProUISettings>();
            if (prefs != null)
            {
                saveDlgParams.FilterIndex = prefs.OpenFileFilterIndex;
            }

			var fileDialogService = _container.Resolve<IFileDialogService>();
			var filePath = fileDialogService.GetOpenFilePath(saveDlgParams);
			if (!string.IsNullOrEmpty(filePath))
			{
				Model.OpenFile.Execute(filePath);

                if (prefs != null)
                {
                    prefs.OpenFileFilterIndex = saveDlgParams.FilterIndex;
                }

                ActivityMonitor.Instance.TrackEvent("Other", "File Open", "ext_" + Path.GetExtension(filePath).TrimStart('.'), false);
            }
		}

		/// <summary>
		/// Only tracks the event; the label uses the next ID, so window 0 reports "id_1".
		/// </summary>
		void newWinMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ActivityMonitor.Instance.TrackEvent("Other", "New Window", "id_" + (WindowID + 1).ToInvariantString(), false);
		}

		void saveMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ActivityMonitor.Instance.TrackEvent("Other", "File Save", "", false);
		}

		/// <summary>
		/// Resolved lazily by the name "RecentFiles"; while resolution yields null it is retried on
		/// each access, and callers check for null.
		/// </summary>
		private RecentItemsList<string> RecentFiles
		{
			get
			{
                if (_recentFiles == null)
                {
                    _recentFiles = _container.TryResolve<RecentItemsList<string>>("RecentFiles");
                }
                return _recentFiles;
			}
		}

		/// <summary>
		/// On the inspection tab with a quick test workflow selected, Save is bound to that
		/// workflow's SaveImage command; otherwise the earlier command is kept. Save is enabled
		/// only when a command is bound. Recent-file items show the file name and keep the full
		/// path in Tag for recentFilesMenu_Click; entries that throw while building are skipped.
		/// </summary>
		void fileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			var inspectionModule = _tabViewsController.SelectedTab as EVTARA.FIT.FiberChek.UI.Inspection.InspectionModuleView;
			if (inspectionModule != null)
			{
				var inspWorkflowManager = _container.ResolveExisting<EVTARA.FIT.FiberChek.Application.Workflow.IInspectionWorkflowManager>();
				if (inspWorkflowManager != null)
				{
					var selectedWorkflow = inspWorkflowManager.SelectedWorkflow;
					var quicktestWorkflow = selectedWorkflow as EVTARA.FIT.FiberChek.Application.Workflow.IQuickTestWorkflow;
					if (quicktestWorkflow != null)
					{
						_saveMenuItem.Command = quicktestWorkflow.SaveImage as ICommand;
					}
				}
			}
			_saveMenuItem.IsEnabled = (_saveMenuItem.Command != null);

            _recentFilesMenu.Items.Clear();
            // Updated recent files menu
            if (RecentFiles != null) {
                foreach (var path in RecentFiles) {
                    try {
                        MenuItem item = new MenuItem();
                        item.Header = Path.GetFileName(path);
                        item.Tag = path;
                        _recentFilesMenu.Items.Add(item);
                    } catch {
                    }
                }
            }
			var auxItems = new List<IMenuItem>();
			foreach (var provider in _container.Instances<IFileMenuItemProvider>())
			{
				auxItems.AddRange(provider.GetMenuItems());
			}

            _fileMenuAuxItems.Collection = auxItems;
		}

		/// <summary>
		/// Clicks bubble up from the generated items, so e.Source is the clicked item and its Tag
		/// holds the full path.
		/// </summary>
		void recentFilesMenu_Click(object sender, RoutedEventArgs e)
		{
			var item = e.Source as FrameworkElement;
			if (item != null)
			{
				var path = item.Tag as string;
				if (!string.IsNullOrEmpty(path))
				{
                    Model.OpenFile.Execute(path);
                    ActivityMonitor.Instance.TrackEvent("Other", "File Open Recent", "ext_" + Path.GetExtension(path).TrimStart('.'), false);
				}
			}
		}

		void exitMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ActivityMonitor.Instance.TrackEvent("Other", "File Exit", "", false);
			TryShutdownApp();
		}

		/// <summary>
		/// Raising the Root preview event reaches every shell window, this one included, and each
		/// closes through OnPreviewAppShutdown unless a handler marks the event handled.
		/// </summary>
		void TryShutdownApp()
		{
			var eventArgs = new CATEventArgs(this);
			_previewAppShutdownEvent.RaiseEvent(eventArgs);
		}

        /// <summary>
        /// The dialog comes from the container and is modal, owned by this window.
        /// </summary>
        void extractArchiveMI_Click(object sender, RoutedEventArgs e)
        {
            var dlg = _container.Resolve<ExtractArchiveDialog>();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

		void startJob_Click(object sender, RoutedEventArgs e)
		{
		}

		void newJob_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.SaveFileDialog() {
				Title = "Save Job Definition",
				Filter = "Job Definition files (*.fcjob)|*.fcjob"
			};
			dlg.ShowDialog();
		}

		void editJob_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.OpenFileDialog() {
				Title = "Open Job Definition",
				Filter = "Job Definition files (*.fcjob)|*.fcjob"
			};
			dlg.ShowDialog();
		}
		#endregion Menu event handlers

		/// <summary>
		/// Deferred to Background priority so the refit uses the updated screen area once pending
		/// layout work is done.
		/// </summary>
		private void OnScreenWorkingAreaChanged(object sender, System.EventArgs e)
		{
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.EnsureFitsOnScreen();
            }), System.Windows.Threading.DispatcherPriority.Background);
		}

        // system setting, device, display, color and theme changes can reset the menu drop alignment
        const int WM_WININICHANGE = 0x001A;
        const int WM_DEVICECHANGE = 0x0219;
        const int WM_DISPLAYCHANGE = 0x007E;
        const int WM_THEMECHANGED = 0x031A;
        const int WM_SYSCOLORCHANGE = 0x0015;

        /// <summary>
        /// Each listed system message queues a reset of popup alignment. The hook never sets
        /// handled and returns zero, so WPF still processes every message normally.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_WININICHANGE://WM_SETTINGCHANGE
                case WM_DEVICECHANGE:
                case WM_DISPLAYCHANGE:
                case WM_SYSCOLORCHANGE:
                case WM_THEMECHANGED:
			        this.Dispatcher.BeginInvoke(new Action(EnsureStandardPopupAlignment), DispatcherPriority.Background);
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reflects the private static field that backs SystemParameters.MenuDropAlignment; it is
        /// null if the field is not found, and the reset then does nothing.
        /// </summary>
        static readonly System.Reflection.FieldInfo _menuDropAlignmentField;
        /// <summary>
        /// Runs once before the first ShellWindow is used and applies the alignment reset at once;
        /// WndProc reapplies it after system changes.
        /// </summary>
        static ShellWindow()
        {
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            EnsureStandardPopupAlignment();
        }

        /// <summary>
        /// When the system reports right-aligned menu drops, the backing field is overwritten with
        /// false so menus and popups open in the standard direction.
        /// </summary>
        static void EnsureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                _menuDropAlignmentField.SetValue(null, false);
            }
        }

		internal TabViewsController TabViewsController
		{
			get { return _tabViewsController; }
		}

		/// <summary>
		/// Shared Checked handler that makes the two test-mode items act as a radio pair. The other
		/// item is unchecked inside the _uncheckedInCode guard so quickTestMI_Unchecked does not
		/// re-check it. Settings are written, the workflow updated and "mode_QuickTest" or
		/// "mode_Job" tracked only when the layout actually changes.
		/// </summary>
		void quickTestMI_Checked(object sender, RoutedEventArgs e)
		{
			var reportLayout = ReportLayout.Basic;
			if (sender == _quickTestMI)
				reportLayout = ReportLayout.Basic;
			else if (sender == _jobWorkflowMI)
				reportLayout = ReportLayout.Advanced;

			if (sender == _quickTestMI)
			{
				_quickTestModeIcon.Visibility = Visibility.Visible;
				_jobModeIcon.Visibility = Visibility.Collapsed;
				_uncheckedInCode = true;
				_jobWorkflowMI.IsChecked = false;
				_uncheckedInCode = false;
			}
			else if (sender == _jobWorkflowMI)
			{
				_jobModeIcon.Visibility = Visibility.Visible;
				_quickTestModeIcon.Visibility = Visibility.Collapsed;
				_uncheckedInCode = true;
				_quickTestMI.IsChecked = false;
				_uncheckedInCode = false;
			}

			if (_reportingSettings.Layout != reportLayout)
			{
				_reportingSettings.Layout = reportLayout;

				var manager = _container.Resolve<IInspectionWorkflowManager>() as InspectionWorkflowManager;
				if (manager != null)
				{
					manager.UpdateSelectedWorkflow();
				}

				string reportTypeName = "Job";
				if (reportLayout == ReportLayout.Basic)
					reportTypeName = "QuickTest";
				
				ActivityMonitor.Instance.TrackEvent("Jobs", "Change Test Mode", "mode_" + reportTypeName, false);
			}
		}

		/// <summary>
		/// A user click that unchecks the active item is undone at once, so one mode always stays
		/// checked; unchecks made by quickTestMI_Checked pass through.
		/// </summary>
		void quickTestMI_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_uncheckedInCode)
				return;
			
			if (sender == _quickTestMI)
			{
				_quickTestMI.IsChecked = true;
			}
			else if (sender == _jobWorkflowMI)
			{
				_jobWorkflowMI.IsChecked = true;
			}
		}

		/// <summary>
		/// True only while quickTestMI_Checked unchecks the other item.
		/// </summary>
		bool _uncheckedInCode;

		/// <summary>
		/// After confirmation, relaunches as the standard edition once the app has exited.
		/// UseShellExecute is false because the environment block is only passed on in that mode,
		/// which lets the known app variables be removed so the new process does not inherit them.
		/// </summary>
		void restartAsSTDEditionMI_Click(object sender, RoutedEventArgs e)
		{
            string msg = "SwitchToSTDEditionWarning".Localize();
			var response = _container.Resolve<IMessageBoxService>().Show(msg, MessageBoxResponse.Ok | MessageBoxResponse.Cancel, MessageBoxType.Warning);
			if (response == MessageBoxResponse.Ok)
			{
				var appPath = Path.Combine(FCProEnvironment.InstallDirectory, "FiberChekPRO.exe");
				if (FCProEnvironment.IsInDevEnvironment)
				{
					appPath = Path.Combine(Environment.CurrentDirectory, "FiberChekPRO.exe");
				}
				var psi = new ProcessStartInfo(appPath, "-env:Edition STD");
				psi.UseShellExecute = false;
                foreach (var name in FCProEnvironment.KnownVariables.GetAll())
                    psi.EnvironmentVariables.Remove(name);
				System.Windows.Application.Current.Exit += (o, a) => Process.Start(psi);
				System.Windows.Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Same relaunch sequence as restartAsSTDEditionMI_Click, passing the IXNOTIA edition
		/// instead.
		/// </summary>
		void restartAsIXNOTIAEditionMI_Click(object sender, RoutedEventArgs e)
		{
            string msg = "SwitchToIXNOTIAEditionWarning".Localize();
			var response = _container.Resolve<IMessageBoxService>().Show(msg, MessageBoxResponse.Ok | MessageBoxResponse.Cancel, MessageBoxType.Warning);
			if (response == MessageBoxResponse.Ok)
			{
				var appPath = Path.Combine(FCProEnvironment.InstallDirectory, "FiberChekPRO.exe");
				if (FCProEnvironment.IsInDevEnvironment)
				{
					appPath = Path.Combine(Environment.CurrentDirectory, "FiberChekPRO.exe");
				}
				var psi = new ProcessStartInfo(appPath, "-env:Edition IXNOTIA");
				psi.UseShellExecute = false;
                foreach (var name in FCProEnvironment.KnownVariables.GetAll())
                    psi.EnvironmentVariables.Remove(name);
				System.Windows.Application.Current.Exit += (o, a) => Process.Start(psi);
				System.Windows.Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Launches the diagnostics executable directly, without the shell, from the install
		/// directory or the current directory in the development environment.
		/// </summary>
		void diagnosticsMI_Click(object sender, RoutedEventArgs e)
		{
			var appPath = Path.Combine(FCProEnvironment.InstallDirectory, "FCProDiagnostics.exe");
			if(FCProEnvironment.IsInDevEnvironment)
			{
				appPath = Path.Combine(Environment.CurrentDirectory, "FCProDiagnostics.exe");
			}
			var psi = new ProcessStartInfo(appPath);
			psi.UseShellExecute = false;
			Process.Start(psi);
		}

		/// <summary>
		/// Opens the Automation folder with the shell only if it exists, the same check this_Loaded
		/// uses to hide the menu item.
		/// </summary>
		void apiDocsMI_Click(object sender, RoutedEventArgs e)
		{
			var apidocsPath = Path.Combine(FCProEnvironment.InstallDirectory, "Automation");
			if(Directory.Exists(apidocsPath))
			{
				Process.Start(apidocsPath);
			}
		}
	}
}
