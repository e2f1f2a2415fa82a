using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using XmlObjectMapping.TreeSettings;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// The WPF application of FiberChekPRO: runs the bootstrapper (FCProUIBootstrapper.Configure and Start, which
	/// start the ApplicationModel and with it the first ShellWindow), keeps the list of shell windows, shows the
	/// message boxes of the program and saves the settings.
	/// </summary>
	public partial class App : System.Windows.Application, IMessageBoxServiceEx, INotifyPropertyChanged
	{
		public static ILogger Logger = LoggingService.GetLogger(typeof(App));
		public static ILogger UserActionsLogger = LoggingService.GetLogger("UserActions");

		/// <summary>When true at exit, the program starts itself again.</summary>
		public static bool ShouldRestart { get; set; }

		public static App Instance { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raised when a shell window has been added to <see cref="ShellWindows"/>.</summary>
		public event Action<ShellWindow> NewShellWindow;

		private FCProUIBootstrapper _bootstrapper;
		private ShellWindow _activeWindow;
		private bool _isBusy;
		private BusyDialog _busyDialog;

		public App()
		{
			Instance = this;
			ShellWindows = new List<ShellWindow>();
			CmdLineArgs = Environment.GetCommandLineArgs().Skip(1).ToArray();
			DispatcherUnhandledException += App_DispatcherUnhandledException;
		}

		public string[] CmdLineArgs { get; private set; }

		public List<ShellWindow> ShellWindows { get; private set; }

		public ShellWindow ActiveWindow
		{
			get { return _activeWindow; }
			set
			{
				if (_activeWindow != value)
				{
					_activeWindow = value;
					NotifyPropertyChanged("ActiveWindow");
				}
			}
		}

		public bool MainWindowShown { get; set; }

		/// <summary>The viewer of the user manual, closed at exit.</summary>
		public Process HelpFileProcess { get; set; }

		public IUnityContainer RootContainer { get; private set; }

		public bool IsBusy
		{
			get { return _isBusy; }
			private set
			{
				if (_isBusy != value)
				{
					_isBusy = value;
					NotifyPropertyChanged("IsBusy");
				}
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			CmdLineArgs = e.Args;
			StartupApp();
		}

		/// <summary>
		/// Configures and starts the program: FCProUIBootstrapper → ApplicationModel.Startup → ShellWindow.
		/// </summary>
		public void StartupApp()
		{
			if (_bootstrapper != null)
			{
				return;
			}
			FCProSplash.Show();

			_bootstrapper = new FCProUIBootstrapper();
			_bootstrapper.Configure();
			RootContainer = _bootstrapper.Container;

			// Message boxes of the program are shown by this App from now on (the automation's ApplicationImpl
			// puts itself in between when it is created). IMessageBoxService is registered apart from
			// IMessageBoxServiceEx; it hands on to the IMessageBoxServiceEx switch.
			RootContainer.SetImplementation<IMessageBoxServiceEx>(this);
			var msgBoxSwitch = RootContainer.Resolve<IMessageBoxService>() as IInterfaceSwitch<IMessageBoxServiceEx>;
			var msgBoxServiceEx = RootContainer.Resolve<IMessageBoxServiceEx>();
			if (msgBoxSwitch != null && !ReferenceEquals(msgBoxSwitch, msgBoxServiceEx))
			{
				msgBoxSwitch.SetImplementation(msgBoxServiceEx);
			}

			_bootstrapper.Start();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			try
			{
				if (HelpFileProcess != null && !HelpFileProcess.HasExited)
				{
					HelpFileProcess.CloseMainWindow();
				}
			}
			catch (Exception ex)
			{
				Logger.Debug("Closing the help file viewer failed", ex);
			}

			base.OnExit(e);

			if (ShouldRestart)
			{
				Process.Start(typeof(App).Assembly.Location);
			}
		}

		/// <summary>
		/// An error nobody caught: automation clients (IApplication.UnhandledException) may handle it; otherwise it
		/// is logged, FCProDiagnostics shows it in its error dialog and the program ends.
		/// </summary>
		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			bool eventHasSubscribers;
			var automation = Automation.ApplicationImpl.Instance;
			if (automation != null && automation.RaiseUnhandledExceptionEvent(e.Exception, out eventHasSubscribers))
			{
				e.Handled = true;
				return;
			}
			Logger.Error("Unhandled exception", e.Exception);
			try
			{
				var psi = new ProcessStartInfo(System.IO.Path.Combine(FCProEnvironment.InstallDirectory, "FCProDiagnostics.exe"),
					string.Format("-ExceptionString {0} -DialogMessage {1} -ExceptionTimestamp {2}", QuoteArgument(e.Exception.ToString()),
						QuoteArgument("FiberChekPRO encountered an unexpected error and will close.".Localize()), DateTime.Now.ToString("o")));
				psi.UseShellExecute = false;
				Process.Start(psi);
			}
			catch (Exception ex)
			{
				Logger.Error("Starting the error dialog failed", ex);
			}
			e.Handled = true;
			Shutdown(-1);
		}

		/// <summary>
		/// The argument in quotes, read back as one argument (a backslash run before a quote is doubled).
		/// </summary>
		private static string QuoteArgument(string arg)
		{
			return "\"" + Regex.Replace(arg, @"(\\*)(""|\z)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Length > 0 ? "\\\"" : "")) + "\"";
		}

		public void OnNewShellWindow(ShellWindow window)
		{
			ShellWindows.Add(window);
			if (MainWindow == null || !ShellWindows.Contains(MainWindow))
			{
				MainWindow = window;
			}
			ActiveWindow = window;
			if (NewShellWindow != null)
			{
				NewShellWindow(window);
			}
		}

		public void OnShellWindowClosed(ShellWindow window)
		{
			ShellWindows.Remove(window);
			if (ActiveWindow == window)
			{
				ActiveWindow = ShellWindows.LastOrDefault();
			}
			if (ShellWindows.Count == 0)
			{
				SaveSettings();
				Shutdown();
			}
		}

		public void OnWindowActivated(CustomWindow window)
		{
			var shell = window as ShellWindow;
			if (shell != null)
			{
				ActiveWindow = shell;
			}
		}

		/// <summary>
		/// Writes the application and UI settings back to User_Prefs.xml.
		/// </summary>
		public void SaveSettings()
		{
			if (RootContainer == null)
			{
				return;
			}
			try
			{
				var doc = new XDocument(new XElement("User_Prefs",
					((TreeSettingsNode)RootContainer.Resolve<IFCProAppSettings>()).ToXElement(),
					((TreeSettingsNode)RootContainer.Resolve<IFCProUISettings>()).ToXElement()));
				doc.Save(MiscUtils.PathCombine(FCProEnvironment.AppDataDirectory, "User_Prefs.xml"));
			}
			catch (Exception ex)
			{
				Logger.Error("Saving the settings failed", ex);
			}
		}

		public void ShowBusySpinner()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(ShowBusySpinner));
				return;
			}
			IsBusy = true;
			if (_busyDialog == null)
			{
				_busyDialog = new BusyDialog();
				_busyDialog.Show(ActiveWindow, 500);
			}
		}

		public void HideBusySpinner()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(HideBusySpinner));
				return;
			}
			IsBusy = false;
			if (_busyDialog != null)
			{
				_busyDialog.Close();
				_busyDialog = null;
			}
		}

		#region IMessageBoxServiceEx

		public MessageBoxResponse Show(string message, string caption, MessageBoxResponse possibleResponses, MessageBoxType messageBoxType)
		{
			if (!Dispatcher.CheckAccess())
			{
				return (MessageBoxResponse)Dispatcher.Invoke(new Func<MessageBoxResponse>(
					() => Show(message, caption, possibleResponses, messageBoxType)));
			}
			UserActionsLogger.Info("MessageBox: \"{0}\"", message);
			MessageBoxResult result = ActiveWindow != null
				? MessageBox.Show(ActiveWindow, message, caption, possibleResponses.ToWPF(), messageBoxType.ToWPF())
				: MessageBox.Show(message, caption, possibleResponses.ToWPF(), messageBoxType.ToWPF());
			UserActionsLogger.Info("MessageBox response: \"{0}\"", result);
			return result.FromWPF();
		}

		public MessageBoxResponse Show(string message, string caption, string doNotShowAgainText, ref bool doNotShowAgain, MessageBoxResponse possibleResponses)
		{
			if (!Dispatcher.CheckAccess())
			{
				bool dontShow = doNotShowAgain;
				var response = (MessageBoxResponse)Dispatcher.Invoke(new Func<MessageBoxResponse>(
					() => Show(message, caption, doNotShowAgainText, ref dontShow, possibleResponses)));
				doNotShowAgain = dontShow;
				return response;
			}
			UserActionsLogger.Info("MessageBox: \"{0}\"", message);
			var responses = new[] { MessageBoxResponse.Yes, MessageBoxResponse.No, MessageBoxResponse.OK, MessageBoxResponse.Cancel }
				.Where(r => (possibleResponses & r) == r).ToArray();
			var dlg = new MessageBoxEx() { Owner = ActiveWindow };
			int index = dlg.ShowDialog(message, caption, doNotShowAgainText, ref doNotShowAgain,
				responses.Select(r => TranslationTables.Lookup(r.ToString())).ToArray());
			var result = index >= 0 ? responses[index] : (possibleResponses & MessageBoxResponse.Cancel) != 0 ? MessageBoxResponse.Cancel : MessageBoxResponse.None;
			UserActionsLogger.Info("MessageBox response: \"{0}\"", result);
			return result;
		}

		#endregion IMessageBoxServiceEx

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
