/*
 * Hosts a device communication test window that discovers a device and connects to it over a COM
 * port or TCP. It sends typed or scripted commands, shows the logged output, and saves images,
 * feature maps, inspection XML and files that the device pushes. The constructor loads the
 * window's XAML, builds the plugins and the FITCommTest model, and lets each plugin initialize
 * against the model before settings load from a JSON file. The Loaded handler then starts
 * discovery and notifies the plugins. Most device calls run on the thread pool, and their results
 * come back to the UI through the Dispatcher. OnClosed turns video off, disposes the model, saves
 * settings and closes the child windows.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Engineering.Automation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Logging.Viewer;
using EVTARA.FIT.SmartClassFiber;
using WinForms = System.Windows.Forms;
using EVTARA.FIT.Engineering.IP;

namespace EVTARA.FIT.Engineering
{
	public partial class ShellWindow : Window
	{
		/// <summary>
		/// Shared by every ShellWindow instance and by subclasses.
		/// </summary>
		protected static ILogger Logger = LoggingService.GetLogger(typeof(ShellWindow));

		/// <summary>
		/// A value from 0 to 999 that identifies this window. It is given to the output view and
		/// the model so that each window's traffic can be told apart.
		/// </summary>
		private int _windowID;
		private FITCommTest _model;
		private MicroscopeView _micViewWindow;
		private CollectionViewSource _recentCmdsCVS;
		private RecentItemsList<string> _recentCmds;
		/// <summary>
		/// The AutoCompleteBox's original filter, captured before RecentCmdsFilter replaces it so
		/// that the replacement can still delegate to it.
		/// </summary>
		private AutoCompleteFilterPredicate<string> _startsWithFilter;
		/// <summary>
		/// Set when "." is typed into an empty command box so that the drop-down lists every recent
		/// command. It is cleared when the drop-down closes.
		/// </summary>
		private bool _passAllCmds;
		private string _settingsFile;
		private IList<IFITCommTestPlugin> _plugins;
		private bool _myContentLoaded;
		/// <summary>
		/// Counts the windows created in this process, so that windows opened later get different
		/// IDs.
		/// </summary>
		private static int _InstanceCounter = 0;
		/// <summary>
		/// Static, so one TCP open/closed flag is shared by every ShellWindow in the process, not
		/// kept per window.
		/// </summary>
		private static bool _TCPConnectionState = false;
		public CommandLineParser.CommandLineArgs CLArgs { get; set; }

		public MenuItem PluginsMI
		{
			get { return _pluginsMenu; }
		}

		/// <summary>
		/// Named elements are only usable after MyInitializeComponent. The model must exist before
		/// plugins initialize, settings load or the polarity box is set.
		/// </summary>
		public ShellWindow()
		{
			// get window id (combines instance counter and process id)
			this._windowID = (_InstanceCounter + Process.GetCurrentProcess().Id) % 1000;

			// increment instance counter
			_InstanceCounter++;

			// process xaml
			this.MyInitializeComponent();
			this._outputView.WindowID = _windowID;
			this.PopulateIP();

			// The plugins are built before the model, but they only see the model in OnInitialize,
			// which runs after the model is created.
			_plugins = PluginManager2.Instance.ConstructPlugins();

			// create device discovery
			this._model = new FITCommTest(_windowID);
			this._model.PropertyChanged += model_PropertyChanged;

			// have the plugins process the model
			foreach (var plugin in _plugins)
			{
				plugin.OnInitialize(_model);
			}

			// determine settings file path
			this._settingsFile = this.GetSettingsFilePath();

			// if settings file is not supplied use the default
			if (MiscUtils.IsNullOrEmpty(_settingsFile))
			{
				// GetSettingsFilePath is virtual and returns null here, so the base window falls
				// back to CommTestSettings.json in the current directory.
				_settingsFile = Path.Combine(Environment.CurrentDirectory, "CommTestSettings.json");
			}

			// write out default settings file
			if (!File.Exists(_settingsFile))
			{
				// On first run, the embedded default settings are written out so that LoadSettings
				// always has a file to read.
				File.WriteAllBytes(_settingsFile, Properties.Resources.DefaultSettings);
			}

			// load settings
			this._model.LoadSettings(_settingsFile);

			// set the view model
			this.DataContext = this._model;

			// register for event
			this.Loaded += this_Loaded;

			// reset global zoom settings if shift key depressed
			if (System.Windows.Forms.Control.ModifierKeys == WinForms.Keys.Shift)
			{
				// Holding Shift while a window is created wipes the persisted properties before
				// anything reads them.
				PersistentProperties.ClearAllProperties();
			}

			// init last cmds
			this._recentCmdsCVS = this.Resources["RecentCmdsCVS"] as CollectionViewSource;
			// The recent-command list is capped at 30 entries and shown through the RecentCmdsCVS
			// resource declared in the XAML.
			this._recentCmds = new RecentItemsList<string>(30);
			this._recentCmdsCVS.Source = this._recentCmds;

			// override default autocompletebox filter so that empty search string returns all results
			this._startsWithFilter = this.sendTxtBx.TextFilter;
			// The replacement delegates to the original starts-with filter unless _passAllCmds is
			// set.
			this.sendTxtBx.TextFilter = this.RecentCmdsFilter;

			// init values of ui elements
			this._tcpPolarityCmdBx.SelectedIndex = (int)this._model.ConnectionPolarity;
		}

		/// <summary>
		/// Initializes the component.
		/// </summary>
		private void MyInitializeComponent()
		{
			if (this._myContentLoaded)
			{
				return;
			}
			this._myContentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/FITCommTestLite;component/shellwindow.xaml", System.UriKind.Relative);
			System.IO.Stream s = ((System.IO.Packaging.PackagePart)typeof(Application).GetMethod("GetResourceOrContentPart", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { resourceLocater })).GetStream();
			Uri _baseUri = (Uri)typeof(BaseUriHelper).GetProperty("PackAppBaseUri", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null, null);
			Uri absoluteUri = new Uri(_baseUri, resourceLocater);
			ParserContext pc = new ParserContext();
			pc.BaseUri = absoluteUri;
			typeof(System.Windows.Markup.XamlReader).GetMethod("LoadBaml", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { s, pc, this, true });
		}

		/// <summary>
		/// Subclasses return a settings path here. A null or empty result makes the constructor use
		/// the default file.
		/// </summary>
		protected virtual string GetSettingsFilePath()
		{
			// no default implementation
			return null;
		}

		/// <summary>
		/// Gets the model.
		/// </summary>
		/// <value>
		/// The model.
		/// </value>
		public FITCommTest Model
		{
			get { return this._model; }
		}

		/// <summary>
		/// Called when [closed].
		/// </summary>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		protected override void OnClosed(EventArgs e)
		{
			// Video is turned off before Dispose, while the device link is still usable. Settings
			// are saved after Dispose.
			base.OnClosed(e);

			// turn video off
			if (_model.Device != null)
			{
				var model = _model.Device.Model;
				// FiberChek and Sidewinder models get a message-filter command. Any other model
				// with a non-empty name gets the VID OFF request, which waits 500 for a reply. A
				// device with no model name gets nothing.
				if (MiscUtils.EqualsIgnoreCase(model, "FiberChek") || MiscUtils.EqualsIgnoreCase(model, "Sidewinder"))
				{
					_model.Device.Send("MsgFilter V UW Off");
				}
				else if (!string.IsNullOrEmpty(model))
				{
					var resp = this._model.Device.SendAndReceive("VID", "OFF", 500);
				}
			}

			// dispose model
			this._model.Dispose();

			// save settings
			this._model.SaveSettings(_settingsFile);

			// close micro window
			if (this._micViewWindow != null)
			{
				// Closed is unhooked first so that micViewWindow_Closed does not run.
				// ShowMicroscopeView therefore stays true and the microscope view reopens on the
				// next load.
				this._micViewWindow.Closed -= micViewWindow_Closed;
				this._micViewWindow.Close();
			}

			// close tcp win
			var tcpWin = Application.Current.Windows.OfType<TcpCommTestWindow>().FirstOrDefault();
			// Only one TCP test window exists per application, so closing any shell window closes
			// it.
			if (tcpWin != null)
				tcpWin.Close();
		}

		private void titleConverter_ConvertCallback(object sender, ValueConverterCallbackArgs e)
		{
			var str = e.Value as string;
			if (!string.IsNullOrWhiteSpace(str))
			{
				// A non-blank bound value is appended in parentheses. For example, "COM3" gives
				// "FIT Comm Test (COM3)", while null or whitespace gives the bare title.
				e.ConvertedValue = "FIT Comm Test (" + str + ")";
			}
			else
			{
				e.ConvertedValue = "FIT Comm Test";
			}
		}

		/// <summary>
		/// Called when [loaded].
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			this.OnLoaded();
		}

		/// <summary>
		/// Virtual so that subclasses can extend the load-time behaviour. The base version reopens
		/// the microscope view if it was open when the window last closed.
		/// </summary>
		protected virtual void OnLoaded()
		{
			// auto show microscope view?
			if (this.Model.Settings.GetBool("ShowMicroscopeView"))
			{
				this.micViewMI_Click(null, null);
			}

			// start device discovery
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				this._model.InitDiscovery();

				foreach (var plugin in this._plugins)
				{
					plugin.OnWindowShown(this);

					var clp = plugin as ICLIPlugin;
					// A plugin runs in command-line mode only when there are exactly two
					// parameters, the first is "plugin" and the second matches the plugin's name,
					// ignoring case. For example, "plugin Foo" runs the plugin named "foo".
					if (this.CLArgs != null && this.CLArgs.ParamsCount == 2
						&& this.CLArgs.Params[0].ToLowerInvariant() == "plugin"
						&& clp != null && clp.GetPluginName().ToLowerInvariant() == this.CLArgs.Params[1].ToLowerInvariant())
					{
						clp.RunCLI(this.CLArgs);
					}
				}
			}),
			DispatcherPriority.Background);
		}

		/// <summary>
		/// Handles the SelectionChanged event of the _usbComPorts control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void usbComPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged can fire while the XAML loads, which is before the model is
			// assigned.
			if (this.Model == null)
				return;

			var comPort = _usbComPorts.SelectedItem as string;
			// Reconnects only when the selected port differs from the current connection. Connect
			// runs on the thread pool to keep the UI responsive.
			if (comPort != null && this.Model.ConnectionString != comPort)
			{
				ThreadPool.QueueUserWorkItem((o) =>
				{
					this.Model.Connect(comPort);
				});
			}
		}

		/// <summary>
		/// Handles the KeyDown event of the _sendTxtBx control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
		private void sendTxtBx_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return && this.Model != null && this.Model.Device != null)
			{
				e.Handled = true;

				var str = sendTxtBx.Text;
				// The text is sent as typed, with no trimming. A lone "." is sent but never
				// recorded, because it is the key that opens the full list.
				this.Model.Device.Send(str);
				if (str == ".")
					return;

				this._recentCmds.AddItem(str);
				// The view refresh is posted rather than done inline, so it happens after the key
				// event finishes.
				this.Dispatcher.BeginInvoke((Action)(() =>
				{
					this._recentCmdsCVS.View.Refresh();
				}));
			}
			else if (e.Key == Key.OemPeriod)
			{
				// A period pressed while the box is still blank switches the filter to show every
				// recent command.
				if (String.IsNullOrWhiteSpace(this.sendTxtBx.Text))
					this._passAllCmds = true;
			}
		}

		private void sendTxtBx_DropDownClosed(object sender, RoutedPropertyChangedEventArgs<bool> e)
		{
			this._passAllCmds = false;
		}

		private bool RecentCmdsFilter(string search, string item)
		{
			if (this._passAllCmds)
				return true;
			return this._startsWithFilter(search, item);
		}

		/// <summary>
		/// Handles the Click event of the unlockBtn control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void unlockBtn_Click(object sender, RoutedEventArgs e)
		{
			if (this.Model != null && this.Model.Device != null)
			{
				ThreadPool.QueueUserWorkItem((o) =>
				{
					// Unlock runs off the UI thread, and only its result is logged.
					bool result = this.Model.Unlock(1000);
					FITCommTest.Logger.Debug("Unlocked = " + result);
				});
			}
		}

		/// <summary>
		/// Handles the Click event of the showLoggerColumnMI control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void showLoggerColumnMI_Click(object sender, RoutedEventArgs e)
		{
			this._outputView.Table.SyncFromColumnSettings();
		}

		/// <summary>
		/// Handles the Click event of the devInitCmdsMI control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void devInitCmdsMI_Click(object sender, RoutedEventArgs e)
		{
			// The dialog is modeless and edits the model's DeviceInitCommands collection that is
			// passed in.
			new DeviceInitCmdsDialog(this.Model.DeviceInitCommands)
			{
				Owner = this
			}.Show();
		}

		private void postUnlockCmdsMI_Click(object sender, RoutedEventArgs e)
		{
			// Uses the same dialog type as the init commands, bound instead to the commands run
			// after unlock.
			new DeviceInitCmdsDialog(this.Model.PostUnlockCommands)
			{
				Owner = this
			}.Show();
		}

		private void clearOutputMI_Click(object sender, RoutedEventArgs e)
		{
			this._outputView.Table.Model.DataSource.Clear();
		}

		private void customCxnTxtBx_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				e.Handled = true;

				// Enter connects with the raw connection string typed in the box, using the same
				// skip-if-unchanged rule as the COM port selector.
				var cxnStr = this._customCxnTxtBx.Text;
				if (this.Model.ConnectionString != cxnStr)
				{
					ThreadPool.QueueUserWorkItem((o) =>
					{
						this.Model.Connect(cxnStr);
					});
				}
			}
		}

		private void newWindowMI_Click(object sender, RoutedEventArgs e)
		{
			// CreateNewWindow is virtual, so a subclass window opens another instance of its own
			// kind.
			var win = this.CreateNewWindow();
			win.Loaded += (o, a) =>
			{
				// Once it has loaded, the new window is offset 20 units right and down from this
				// one so that the two do not sit on top of each other.
				win.Left = this.Left + 20;
				win.Top = this.Top + 20;
			};

			win.Show();
		}

		protected virtual ShellWindow CreateNewWindow()
		{
			return new ShellWindow();
		}

		private void micViewMI_Click(object sender, RoutedEventArgs e)
		{
			// Each shell keeps at most one microscope view. A second click brings the existing
			// view to the front.
			if (this._micViewWindow != null)
			{
				this._micViewWindow.Activate();
				return;
			}

			// The flag is persisted in settings so that OnLoaded can reopen the view next time.
			this.Model.Settings.SetBool("ShowMicroscopeView", true);
			this._micViewWindow = new MicroscopeView();
			this._micViewWindow.Model = this.Model;
			this._micViewWindow.Closed += new EventHandler(micViewWindow_Closed);
			_micViewWindow.Loaded += micViewWindow_Loaded;
			this._micViewWindow.Show();
		}

		private void micViewWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// This runs one time only. It then posts Activate so that focus returns to the shell
			// after the new view has taken it.
			_micViewWindow.Loaded -= micViewWindow_Loaded;
			this.Dispatcher.BeginInvoke((Action)(() => { this.Activate(); }));
		}

		private void micViewWindow_Closed(object sender, EventArgs e)
		{
			// Closing the view by hand clears the flag and the reference, which lets
			// micViewMI_Click create a fresh view later.
			this.Model.Settings.SetBool("ShowMicroscopeView", false);
			this._micViewWindow.Closed -= micViewWindow_Closed;
			this._micViewWindow = null;
		}

		private void uploadBtn_Click(object sender, RoutedEventArgs e)
		{
			var pickFileDlg = new WinForms.OpenFileDialog();
			if (pickFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// get data
				var data = File.ReadAllBytes(pickFileDlg.FileName);
				// Empty files are rejected before any transfer starts. The upload itself runs on
				// the thread pool and reports through a message box.
				if (data.Length == 0)
				{
					MessageBox.Show("Cannot upload file of length 0");
					return;
				}

				// send data
				ThreadPool.QueueUserWorkItem((o) =>
				{
					if (this.Model.UploadData(data))
						MessageBox.Show("Upload Successful");
					else
						MessageBox.Show("Upload Failed");
				});
			}
		}

		private void updateFWBtn_Click(object sender, RoutedEventArgs e)
		{
			var pickFileDlg = new WinForms.OpenFileDialog();
			pickFileDlg.Filter = "hex files (*.hex)|*.hex|All files (*.*)|*.*";
			if (pickFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// get data
				var data = File.ReadAllBytes(pickFileDlg.FileName);
				if (data.Length == 0)
				{
					MessageBox.Show("Hex file is empty!");
					return;
				}

				ThreadPool.QueueUserWorkItem((o) =>
				{
					// Runs on the thread pool, so the model's firmware update does not block the
					// UI.
					this.UpdateFirmware(data);
				});
			}
		}

		public void UpdateFirmware(byte[] hexData)
		{
			var resp = this.Model.UpdateFirmware(hexData);
			// Each known result maps to its own message. A value not listed here shows nothing.
			switch (resp)
			{
				case UpdateFirmwareResult.Succeeded:
					MessageBox.Show("Firmware update successful! Reset Probe (RST) to run new firmware");
					break;
				case UpdateFirmwareResult.FailedUpload:
					MessageBox.Show("Failed to upload hex file");
					break;
				case UpdateFirmwareResult.TimedOutFlashing:
					MessageBox.Show("Upload successful but timed out flashing firmware.");
					break;
				case UpdateFirmwareResult.FlashFailed:
					MessageBox.Show("Upload successful but flash failed.");
					break;
				case UpdateFirmwareResult.BadHex:
					MessageBox.Show("Invalid hex file");
					break;
				case UpdateFirmwareResult.UnknownError:
					MessageBox.Show("Unknown error");
					break;
			}
		}

		private void tcpCommTestMI_Click(object sender, RoutedEventArgs e)
		{
			// The search covers all windows of the application, so every shell window shares one
			// TCP test window.
			var tcpWin = Application.Current.Windows.OfType<TcpCommTestWindow>().FirstOrDefault();
			if (tcpWin != null)
			{
				tcpWin.Activate();
				return;
			}

			tcpWin = new TcpCommTestWindow();
			tcpWin.Show();
		}

		/// <summary>
		/// Gets the Wifi IP that the tool is running on and populates the IP text box
		/// </summary>
		private void PopulateIP()
		{
			// Falls back to loopback when no wireless interface is up. If several IPv4 addresses
			// qualify, the last one found wins, because each match overwrites the previous one.
			string myip = "127.0.0.1";
			NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface netif in interfaces)
			{
				if (netif.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && netif.OperationalStatus == OperationalStatus.Up)
				{
					var addresses = netif.GetIPProperties().UnicastAddresses;
					foreach (UnicastIPAddressInformation ip in addresses)
					{
						if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
						{
							myip = ip.Address.ToString();
						}
					}
				}
			}

			_IPTextBox.Text = myip;
		}

		/// <summary>
		/// For the refresh IP button press
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RefreshIPButtonClick( object sender, RoutedEventArgs e )
		{
			this.PopulateIP();
		}

		/// <summary>
		/// For the start button press in the TCP Client box.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TCPConnectButtonClick( object sender, RoutedEventArgs e )
		{
			// This toggles the shared static state. Opening builds "ip:port" from the two text
			// boxes and connects in the background. Closing disconnects at once.
			if ( _TCPConnectionState == false )
			{
				_tcpConnectButton.Content = "Close TCP Connection";

				this._customCxnTxtBx.Text = this._IPTextBox.Text + ":" + this._TCPTextBox.Text;
				var cxnStr = this._customCxnTxtBx.Text;
				if ( this.Model.ConnectionString != cxnStr )
				{
					ThreadPool.QueueUserWorkItem( ( o ) =>
					{
						// If the connection ends in client mode with no device, the button and the
						// shared state are reset on the UI thread.
						this.Model.Connect( cxnStr );

						// client connection failed: reset the connect button
						if ( this.Model.ConnectionPolarity == ConnectionPolarity.Client && this.Model.Device == null )
						{
							this.Dispatcher.BeginInvoke(
								( Action )( ( ) =>
								{
									_TCPConnectionState = false;
									_tcpConnectButton.IsChecked = false;
									_tcpConnectButton.Content = "Open TCP Connection";
								} ) );
						}
					} );
				}

				// The state becomes true immediately, before the background connect finishes, and
				// also when the connection string was unchanged and no connect was queued.
				_TCPConnectionState = true;
			}
			else
			{
				_tcpConnectButton.Content = "Open TCP Connection";
				this.Model.Disconnect();
				_TCPConnectionState = false;
			}


		}



		private void rebroadcastBtn_Click(object sender, RoutedEventArgs e)
		{


			// The toggle button's checked state decides the action. The port text is parsed with 0
			// passed as the fallback value.
			if ( rebroadcastBtn.IsChecked == true )
			{
				rebroadcastBtn.Content = "Stop TCP Bridge";

				// Start rebroadcasting
				Model.StartTCPBridge( _IPTextBox.Text, MiscUtils.TryParseInt( _TCPTextBox.Text, 0 ) );
			}
			else
			{
				rebroadcastBtn.Content = "Start TCP Bridge";

				// Stop rebroadcasting
				Model.StopTCPBridge();
			}

		}

		/// <summary>
		/// Opens the older main window, whose Aux Controls, Batch Commands and Wifi Discovery
		/// tools are not in this shell.
		/// </summary>
		private void classicWindowMI_Click(object sender, RoutedEventArgs e)
		{
			new MainWindow().Show();
		}

		private void parseFWMI_Click(object sender, RoutedEventArgs e)
		{
			var pickFileDlg = new WinForms.OpenFileDialog();
			pickFileDlg.Filter = "hex files (*.hex)|*.hex|All files (*.*)|*.*";
			if (pickFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				var data = File.ReadAllBytes(pickFileDlg.FileName);
				// Only reads the version out of the chosen hex file. Nothing is sent to the
				// device.
				var ver = FirmwareResources.ParseFirmwareVersion(data);
				if (ver != null)
				{
					MessageBox.Show(ver.ToString());
				}
				else
				{
					MessageBox.Show("Failed to parse version");
				}
			}
		}

		private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "ConnectionString":
					// A cleared connection string resets the TCP button and the shared flag. The
					// work is posted through the Dispatcher so that it applies whichever thread
					// raised the event.
					if (string.IsNullOrWhiteSpace(_model.ConnectionString))
					{
						this.Dispatcher.BeginInvoke((Action)(() =>
						{
							_tcpConnectButton.IsChecked = false;
							_tcpConnectButton.Content = "Open TCP Connection";
							_TCPConnectionState = false;

						} ));
					}
					break;
				case "Device":
					// Each time a non-null device is assigned, this window's four save handlers
					// are subscribed to that device.
					if (_model.Device != null)
					{
						_model.Device.NewStillImage += device_NewStillImage;
						_model.Device.NewFeatureMap += device_NewFeatureMap;
						_model.Device.NewInspectionXml += this.device_NewInspectionXml;
						_model.Device.FileMessage += this.device_FileMessage;
					}
					break;
			}
		}

		private void runCmdFileMI_Click(object sender, RoutedEventArgs e)
		{
			var pickFileDlg = new WinForms.OpenFileDialog();

			pickFileDlg.Filter = "text files (*.txt)|*.txt|All files (*.*)|*.*";
			if (pickFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The file is read before the device is checked. Lines starting with "#" are
				// skipped, blank lines are still sent, and every line is sent in file order on a
				// pool thread.
				var cmdList = File.ReadAllLines(pickFileDlg.FileName);
				if (this.Model.Device == null)
					return;

				ThreadPool.QueueUserWorkItem((o) =>
				{
					foreach (var cmd in cmdList)
					{
						if (!cmd.StartsWith("#"))
							this.Model.Device.Send(cmd);
					}
				});
			}
		}

		private void device_NewStillImage(object sender, VideoImageEventArgs e)
		{
			this.OnNewStillImage(e);
		}

		/// <summary>
		/// Virtual hooks like this one let subclasses change how pushed data is handled. Dialogs
		/// are shown through the Dispatcher because device events are handled here without knowing
		/// the calling thread.
		/// </summary>
		protected virtual void OnNewStillImage(VideoImageEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (this._saveImagesMI.IsChecked)
				{
					var dlg = new WinForms.SaveFileDialog();
					dlg.Filter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp|Raw Binary (*.bin)|*.bin";
					dlg.Title = "Save Image";
					if (dlg.ShowDialog() == WinForms.DialogResult.OK)
					{
						ImageFormat format;
						try
						{
							// A missing or unsupported extension throws ArgumentException, which
							// is reported and ends the save.
							format = GetImageFormat(dlg.FileName);
						}
						catch (ArgumentException ex)
						{
							MessageBox.Show(ex.Message);
							return;
						}
						if (format == ImageFormat.Unknown)
						{
							// A .bin choice writes the device's original bytes unchanged.
							File.WriteAllBytes(dlg.FileName, e.Image.OriginalBytes);
						}
						else
						{
							// Other formats copy clone.Data.Length pixels into a new 8-bit
							// grayscale image, which the graphics engine then encodes in that
							// format.
							var clone = new Image8BitGrayscale(e.Image.Width, e.Image.Height);
							Array.Copy(e.Image.Image, clone.Data, clone.Data.Length);
							GraphicsEngine.Current.Save(clone, dlg.FileName, format);
						}
					}
				}
			}));
		}

		private static ImageFormat GetImageFormat(string path)
		{
			// For example, "shot.JPEG" gives ".JPEG", then "JPEG", which is lowercased to "jpeg"
			// and mapped to Jpeg.
			var extension = Path.GetExtension(path);
			if (string.IsNullOrEmpty(extension))
				throw new ArgumentException("No image file extension!");

			if (extension.StartsWith("."))
				extension = extension.Substring(1, extension.Length - 1);

			switch (extension.ToLowerInvariant())
			{
				case ("png"):
					return ImageFormat.Png;
				case ("bmp"):
					return ImageFormat.Bmp;
				case ("gif"):
					return ImageFormat.Gif;
				case ("jpg"):
				case ("jpeg"):
					return ImageFormat.Jpeg;
				case ("bin"):
					// "bin" maps to Unknown, and OnNewStillImage reads Unknown as "write the raw
					// original bytes".
					return ImageFormat.Unknown;
				case ("raw"):
					return ImageFormat.Raw;
				default:
					// The rejected extension is also stored in the exception's Data so that
					// callers can read it.
					var ex = new ArgumentException("Unsupported image extension: " + extension);
					ex.Data["extension"] = extension;
					throw ex;
			}
		}

		private void device_NewFeatureMap(object sender, VideoImageEventArgs e)
		{
			this.OnNewFeatureMap(e);
		}

		protected virtual void OnNewFeatureMap(VideoImageEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (this._saveFeatureMapsMI.IsChecked)
				{
					var dlg = new WinForms.SaveFileDialog();
					dlg.Filter = "Raw Binary (*.bin)|*.bin";
					dlg.Title = "Save Feature Map";
					if (dlg.ShowDialog() == WinForms.DialogResult.OK)
					{
						// Feature maps are only ever saved as their original bytes.
						File.WriteAllBytes(dlg.FileName, e.Image.OriginalBytes);
					}
				}
			}));
		}

		private void device_NewInspectionXml(object sender, string e)
		{
			this.OnNewInspectionXml(e);
		}

		protected virtual void OnNewInspectionXml(string e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (this._saveInspectionXmlMI.IsChecked)
				{
					var dlg = new WinForms.SaveFileDialog();
					dlg.Title = "Save Inspection Xml";
					dlg.Filter = "Xml (*.xml)|*.xml";
					if (dlg.ShowDialog() == WinForms.DialogResult.OK)
					{
						// The XML string is written as received.
						File.WriteAllText(dlg.FileName, e);
					}
				}
			}));
		}

		private void device_FileMessage(object sender, SmartFiberFile e)
		{
			this.OnFileMessage(e);
		}

		protected virtual void OnFileMessage(SmartFiberFile e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (this._saveFilesMI.IsChecked)
				{
					var dlg = new WinForms.SaveFileDialog();
					dlg.Title = "Save File";
					// The save dialog starts with the name that came with the file.
					dlg.FileName = e.Name;
					if (dlg.ShowDialog() == WinForms.DialogResult.OK)
					{
						File.WriteAllBytes(dlg.FileName, e.Data);
					}
				}
			}));
		}

		private void saveOutputMI_Click(object sender, RoutedEventArgs e)
		{
			var saveDlg = new WinForms.SaveFileDialog();
			saveDlg.Title = "Save Output";
			if (saveDlg.ShowDialog() == WinForms.DialogResult.OK)
			{
				// Saves the logging events held by the output table to the chosen file.
				this._outputView.Table.Model.RenderLoggingEventsToFile(saveDlg.FileName);
			}
		}

		private void versionMI_Click(object sender, RoutedEventArgs e)
		{
			Assembly assembly = this.GetType().Assembly;
			var ver = assembly.GetName().Version;
			// Shows the assembly version, the file's last write time and the manifest module's
			// version id, one per line.
			var lastWrite = new FileInfo(assembly.Location).LastWriteTime.ToString();
			var mvid = assembly.ManifestModule.ModuleVersionId;
			MessageBox.Show(ver + "\r\n" + lastWrite + "\r\n" + mvid);
		}

		private void outputEnabledMI_Click(object sender, RoutedEventArgs e)
		{
			if (_menuItemOutputEnabled.IsChecked)
			{
				// Live output is received from the IPC node "FITCommTest" (the IPCAppender of Log4NetConfig_FITCommTest.xml).
				this._outputView.Table.Model.ConnectRealTime(Logging.Viewer.ConnectionType.DotNetIPC, "FITCommTest", false);
			}
			else
			{
				// When unchecked, the output table stops receiving live events. Events already
				// shown stay in the table.
				this._outputView.Table.Model.DisconnectRealTime();
			}
		}

		private void pluginSettingsMI_Click(object sender, RoutedEventArgs e)
		{
			// The dialog is modal and bound directly to the plugin manager singleton.
			new PluginSettingsDialog
			{
				Owner = this,
				DataContext = PluginManager2.Instance
			}.ShowDialog();
		}

		private void tcpPolarityCmdBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A null check is needed because SelectionChanged can fire during XAML loading, before
			// the model exists.
			if (this._model != null)
			{
				this._model.ConnectionPolarity = (ConnectionPolarity)this._tcpPolarityCmdBx.SelectedIndex;
			}
		}
	}
}
