/*
 * Hosts one window of a device communication test tool. The window builds a FITCommTest model,
 * loads its JSON settings (writing embedded defaults on first run) and binds the model as
 * DataContext. User actions go to that model, mostly on thread-pool threads: connecting by COM
 * port, custom string or IP:port, sending commands, and uploading data or firmware. Model property
 * changes come back through model_PropertyChanged, which subscribes to the device's image, XML and
 * file events; those handlers marshal to the UI thread and offer save dialogs when the matching
 * menu items are checked. Closing the window turns video off, disposes the model, saves settings
 * and closes the child windows.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Engineering.IP;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using TreeView = System.Windows.Forms.TreeView;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Control = System.Windows.Forms.Control;
using MessageBox = System.Windows.MessageBox;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using System.Net.NetworkInformation;
using System.Net.Sockets;

#endregion

namespace EVTARA.FIT.Engineering
{
	// ConnectionType and UpdateFirmwareResult (same members) are declared in FITDeviceFactory.cs.

	/// <summary>
	///    Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof (MainWindow));
		/// <summary>
		/// Counts constructed windows so each one gets a distinct ID: the first gets 0, the second
		/// 1, and so on.
		/// </summary>
		private static int _InstanceCounter = 0;

		/// <summary>
		/// Static, so one open/closed flag is shared by all MainWindow instances in the process; it
		/// drives the TCP button's caption toggle.
		/// </summary>
		private static Boolean _TCPConnectionState = false;

		private int _windowID;
		private FITCommTest _model;
		private MicroscopeView _micViewWindow;
		private AuxControlsForm _auxControlsForm;
		private BatchCommands _batchCommands;
		/// <summary>
		/// The microscope, aux-control and Wi-Fi discovery fields each hold at most one open
		/// window, and their close handlers reset the field to null; the first two also record
		/// their open state in settings so this_Loaded can reopen them.
		/// </summary>
		private WifiDiscovery _wifiDiscoveryWindow;

		public MainWindow()
		{
			_windowID = _InstanceCounter;
			_InstanceCounter++;

			InitializeComponent();

			// The ID is given to the output view and the model so the output of several windows
			// can be told apart.
			_outputView.WindowID = _windowID;
		    PopulateIP();
			_model = new FITCommTest(_windowID);
			_model.PropertyChanged += model_PropertyChanged;

			// The settings file lives in the current working directory, so the file that is read
			// and written depends on where the process was started.
			String settingsPath = Path.Combine(Environment.CurrentDirectory, "CommTestSettings.json");
			if (!File.Exists(settingsPath))
			{
				File.WriteAllBytes(settingsPath, Properties.Resources.DefaultSettings);
			}
			_model.LoadSettings(settingsPath);

			DataContext = _model;
			Loaded += this_Loaded;

			// Holding Shift while a window is being constructed wipes all persisted properties.
			if (Control.ModifierKeys == Keys.Shift)
			{
				PersistentProperties.ClearAllProperties();
			}
		}

	    public FITCommTest Model
		{
			get { return _model; }
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// VID OFF is sent before Dispose, while the model still holds the device.
			if (_model.Device != null)
			{
				_model.Device.SendAndReceive("VID", "OFF");
			}
			_model.Dispose();

			_model.SaveSettings(Path.Combine(Environment.CurrentDirectory, "CommTestSettings.json"));

			// Close handlers are detached before closing, so they do not flip the show flags or
			// touch the disposed model. Because settings were saved just above with the flags
			// still true, this_Loaded reopens these windows on the next launch.
			if (_micViewWindow != null)
			{
				_micViewWindow.Closed -= micViewWindow_Closed;
				_micViewWindow.Close();
			}

			if (_auxControlsForm != null)
			{
				_auxControlsForm.FormClosed -= auxControlsForm_FormClosed;
				_auxControlsForm.Close();
			}

			// The TCP test window is shared by the whole application, so closing any MainWindow
			// closes it.
			TcpCommTestWindow tct = Application.Current.Windows.OfType<TcpCommTestWindow>().FirstOrDefault();
			if (tct != null)
			{
				tct.Close();
			}
		}

		private void titleConverter_ConvertCallback(Object sender, ValueConverterCallbackArgs e)
		{
			// Example: a key of "COM3" gives the title "FIT Comm Test (COM3)"; a null or blank key
			// gives the bare title.
			var key = e.Value as String;
			if (!String.IsNullOrWhiteSpace(key))
			{
				e.ConvertedValue = "FIT Comm Test" + $" ({key})";
			}
			else
			{
				e.ConvertedValue = "FIT Comm Test";
			}
		}

		private void this_Loaded(Object sender, RoutedEventArgs e)
		{
			// The click handlers are reused with null arguments to restore child windows that were
			// open when settings were last saved.
			if (Model.Settings.GetBool("ShowMicroscopeView"))
			{
				micViewMI_Click(null, null);
			}
			if (Model.Settings.GetBool("ShowAuxControls"))
			{
				auxCtrlsMI_Click(null, null);
			}

			// Discovery is queued at Background priority, so it runs only after higher-priority
			// dispatcher work such as layout and rendering of the loaded window.
			Dispatcher.BeginInvoke((Action) (() =>
			{
				_model.InitDiscovery();
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		private void usbComPorts_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			// Model is still null while InitializeComponent runs, before the constructor assigns
			// _model, so selection events raised then are ignored.
			if (Model == null)
			{
				return;
			}
			var comPort = _usbComPorts.SelectedItem as String;
			// Selecting the port that is already connected does nothing. Otherwise Connect runs on
			// a pool thread so the UI does not block while the port opens.
			if (comPort != null && Model.ConnectionString != comPort)
			{
				ThreadPool.QueueUserWorkItem(o =>
				{
					Model.Connect(comPort);
				});
			}
		}

		private void sendTxtBx_KeyDown(Object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return &&
				Model != null &&
				Model.Device != null)
			{
				// Marking the key handled keeps Return from reaching the text box; the typed text
				// is sent as is.
				e.Handled = true;
				Model.Device.Send(sendTxtBx.Text);
			}
		}

		private void unlockBtn_Click(Object sender, RoutedEventArgs e)
		{
			if (Model != null && Model.Device != null)
			{
				ThreadPool.QueueUserWorkItem(o =>
				{
					// Waits up to 1000 on a pool thread; the result is only logged.
					var retval = Model.Unlock(1000);
					FITCommTest.Logger.Debug("Unlocked = " + retval);
				});
			}
		}

		private void showLoggerColumnMI_Click(Object sender, RoutedEventArgs e)
		{
			_outputView.Table.SyncFromColumnSettings();
		}

		private void devInitCmdsMI_Click(Object sender, RoutedEventArgs e)
		{
			var dialog = new DeviceInitCmdsDialog(Model.DeviceInitCommands);
			dialog.Owner = this;
			dialog.Show();
		}

		private void postUnlockCmdsMI_Click(Object sender, RoutedEventArgs e)
		{
			var dialog = new DeviceInitCmdsDialog(Model.PostUnlockCommands);
			dialog.Owner = this;
			dialog.Show();
		}

		private void clearOutputMI_Click(Object sender, RoutedEventArgs e)
		{
			_outputView.Table.Model.DataSource.Clear();
		}

		private void customCxnTxtBx_PreviewKeyDown(Object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				e.Handled = true;
				var cxnStr = _customCxnTxtBx.Text;
				if (Model.ConnectionString != cxnStr)
				{
					ThreadPool.QueueUserWorkItem(o =>
					{
						Model.Connect(cxnStr);
					});
				}
			}
		}

		private void newWindowMI_Click(Object sender, RoutedEventArgs e)
		{
			var win = new MainWindow();
			// Placement is set in Loaded, offset 20 right and down from this window; for example,
			// Left 100 and Top 50 give 120 and 70.
			win.Loaded += (o, a) =>
			{
				win.Left = this.Left + 20;
				win.Top = this.Top + 20;
			};
			win.Show();
		}

		private void micViewMI_Click(Object sender, RoutedEventArgs e)
		{
			if (_micViewWindow != null)
			{
				_micViewWindow.Activate();
				return;
			}

			// The flag is set before showing so OnClosed saves it as true while the window is
			// open.
			Model.Settings.SetBool("ShowMicroscopeView", true);
			_micViewWindow = new MicroscopeView();
			_micViewWindow.Model = Model;
			_micViewWindow.Closed += micViewWindow_Closed;
			_micViewWindow.Loaded += micViewWindow_Loaded;
			_micViewWindow.Show();
		}

		private void batchCmdsMI_Click(Object sender, RoutedEventArgs e)
		{
			if (_batchCommands != null)
			{
				_batchCommands.Activate();
				return;
			}
			_batchCommands = new BatchCommands(this);
			_batchCommands.Model = Model;
			_batchCommands.Show();
		}

		private void micViewWindow_Loaded(Object sender, RoutedEventArgs e)
		{
			// The handler is removed after its first run so later Loaded events do not steal focus
			// again.
			_micViewWindow.Loaded -= micViewWindow_Loaded;
			// Deferred through the dispatcher so this window reactivates after the microscope
			// window finishes its own activation.
			Dispatcher.BeginInvoke((Action) (() =>
			{
				Activate();
			}));
		}

		private void micViewWindow_Closed(Object sender, EventArgs e)
		{
			Model.Settings.SetBool("ShowMicroscopeView", false);
			_micViewWindow.Closed -= micViewWindow_Closed;
			_micViewWindow = null;
		}

		private void auxCtrlsMI_Click(Object sender, RoutedEventArgs e)
		{
			if (_auxControlsForm != null)
			{
				_auxControlsForm.Activate();
				return;
			}

			Model.Settings.SetBool("ShowAuxControls", true);
			_auxControlsForm = new AuxControlsForm(this, Model);
			_auxControlsForm.FormClosed += auxControlsForm_FormClosed;
			_auxControlsForm.Show();
		}

		private void auxControlsForm_FormClosed(Object sender, FormClosedEventArgs e)
		{
			Model.Settings.SetBool("ShowAuxControls", false);
			_auxControlsForm.FormClosed -= auxControlsForm_FormClosed;
			_auxControlsForm = null;
		}

		private void uploadBtn_Click(Object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog();
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The whole file is read on the UI thread. Empty files are refused before any
				// transfer starts, and the upload result is reported from the pool thread.
				var data = File.ReadAllBytes(dialog.FileName);
				if (data.Length == 0)
				{
					MessageBox.Show("Cannot upload file of length 0");
					return;
				}
				ThreadPool.QueueUserWorkItem(o =>
				{
					var success = Model.UploadData(data);
					if (success)
					{
						MessageBox.Show("Upload Successful");
					}
					else
					{
						MessageBox.Show("Upload Failed");
					}
				});
			}
		}

		private void updateFWBtn_Click(Object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog();
			dialog.Filter = "hex files (*.hex)|*.hex|All files (*.*)|*.*";
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				var data = File.ReadAllBytes(dialog.FileName);
				if (data.Length == 0)
				{
					MessageBox.Show("Hex file is empty!");
					return;
				}
				ThreadPool.QueueUserWorkItem(o =>
				{
					UpdateFirmware(data);
				});
			}
		}

		/// <summary>
		/// Runs synchronously and blocks the caller for the whole update; the button handler calls
		/// it from a pool thread. Results not matched below show no message.
		/// </summary>
		public void UpdateFirmware(Byte[] hexData)
		{
			var result = Model.UpdateFirmware(hexData);
			switch (result)
			{
				case UpdateFirmwareResult.Success:
					MessageBox.Show("Firmware update successful! Reset Probe (RST) to run new firmware");
					break;
				case UpdateFirmwareResult.UploadHexFailed:
					MessageBox.Show("Failed to upload hex file");
					break;
                case UpdateFirmwareResult.FlashTimedOut:
                    MessageBox.Show("Upload successful but timed out flashing firmware.");
                    break;
				case UpdateFirmwareResult.FlashFailed:
					MessageBox.Show("Upload successful but flash failed.");
					break;
				case UpdateFirmwareResult.InvalidHexFile:
					MessageBox.Show("Invalid hex file");
					break;
				case UpdateFirmwareResult.Unknown:
					MessageBox.Show("Unknown error");
					break;
			}
		}

		private void tcpCommTestMI_Click(Object sender, RoutedEventArgs e)
		{
			// Looks the window up application-wide rather than per MainWindow, so every MainWindow
			// activates the same single instance.
			var window = Application.Current.Windows.OfType<TcpCommTestWindow>().FirstOrDefault();
			if (window != null)
			{
				window.Activate();
				return;
			}
			window = new TcpCommTestWindow();
			window.Show();
		}

        //Searches through NICs that have wifi and are connected, then populates the IP using the last one.
        private void PopulateIP()
        {
            // Returned when no interface that is up and wireless has an IPv4 address; IPv6
            // addresses are skipped.
            string ip = "127.0.0.1";
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var specificInterface in nics)
            {
                if (specificInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    if (specificInterface.OperationalStatus == OperationalStatus.Up)
                    {//connected as a client to a network via wifi
                        foreach (var ipInfo in specificInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ip = ipInfo.Address.ToString();
                            }
                        }
                    }                    
                }
            }
            _IPTextBox.Text = ip;
        }
        private void RefreshIPButtonClick(Object sender, RoutedEventArgs e)
        {
            PopulateIP();
        }
        private void TCPConnectButtonClick(Object sender, RoutedEventArgs e)
        {
            //if state = closed then set to open
            //otherwise set state to closed
            if (!_TCPConnectionState)
            {
                _tcpConnectButton.Content = "Close TCP Connection";
                _customCxnTxtBx.Text = _IPTextBox.Text + ":" + _TCPTextBox.Text;
                var cxnStr = _customCxnTxtBx.Text;
                if (Model.ConnectionString != cxnStr)
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        Model.Connect(cxnStr);
                    });
                }
                // The state flips to open as soon as the connect is queued. If the model later
                // clears ConnectionString, model_PropertyChanged resets the flag and caption.
                _TCPConnectionState = true;
            }
            else
            {
                _tcpConnectButton.Content = "Open TCP Connection";
                Model.Disconnect();
                _TCPConnectionState = false;
            }
            
            return;
        }

        private void wifiDiscoveryWindow_Closed(Object sender, EventArgs e)
        {
            _wifiDiscoveryWindow = null;
            // Re-reads the wireless addresses so the IP box matches the interfaces as they are
            // when discovery closes.
            PopulateIP();
        }

        private void OpenWifiDiscovery(Object sender, RoutedEventArgs e)
        {
            if (_wifiDiscoveryWindow != null)
            {
                _wifiDiscoveryWindow.Activate();
                return;
            }

            _wifiDiscoveryWindow = new WifiDiscovery();
            _wifiDiscoveryWindow.Closed += wifiDiscoveryWindow_Closed;
            // Shown offset 400 right and 100 down from this window.
            _wifiDiscoveryWindow.Left = this.Left + 400;
            _wifiDiscoveryWindow.Top = this.Top + 100;
            _wifiDiscoveryWindow.Show();
            
        }

        private void rebroadcastBtn_Click(Object sender, RoutedEventArgs e)
        {
            if ((rebroadcastBtn.IsChecked == true) && (rebroadcastBtn.IsChecked.HasValue))
            {
                // The bridge uses the current IP and port boxes; unchecking the toggle stops it.
                Model.StartTCPBridge(_IPTextBox.Text, MiscUtils.TryParseInt(_TCPTextBox.Text));
            }
            else
            {
                Model.StopTCPBridge();
            }
            return;
        }
		private void parseFWMI_Click(Object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog();
			dialog.Filter = "hex files (*.hex)|*.hex|All files (*.*)|*.*";
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				var hexData = File.ReadAllBytes(dialog.FileName);
				Version ver = null;
				// The version is first parsed with the default arguments. On any exception it
				// retries with an alternate argument, and if that also throws, ver stays null and
				// the failure message is shown.
				try
				{
					ver = FirmwareResources.ParseFirmwareVersion(hexData);
				}
				catch
				{
					try
					{
						ver = FirmwareResources.ParseFirmwareVersion(hexData, "020000042000DA");
					}
					catch
					{
						// Ignoring as didn't work with alternate stat addr
					}
				}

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

		/// <summary>
		/// Connect runs on pool threads, so this can be raised off the UI thread; UI changes are
		/// marshalled through the dispatcher.
		/// </summary>
		private void model_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "ConnectionString":
					if (String.IsNullOrWhiteSpace(_model.ConnectionString))
					{
						Dispatcher.BeginInvoke((Action) (() =>
						{
							_tcpConnectButton.Content = "Open TCP Connection";
							_TCPConnectionState = false;
						}));
					}
					break;
				case "Device":
					// Each time Device changes to a non-null value, this window's save handlers
					// are attached to the new device's events.
					if (_model.Device != null)
					{
						_model.Device.NewStillImage += device_NewStillImage;
						_model.Device.NewFeatureMap += device_NewFeatureMap;
						_model.Device.NewInspectionXml += device_NewInspectionXml;
						_model.Device.FileMessage += device_FileMessage;
					}
					break;
			}
		}

		private void runCmdFileMI_Click(Object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog();
			dialog.Filter = "text files (*.txt)|*.txt|All files (*.*)|*.*";
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The file is read before the device check, so a missing device silently drops the
				// commands.
				var cmds = File.ReadAllLines(dialog.FileName);
				if (Model.Device == null)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(o =>
				{
					foreach (var cmd in cmds)
					{
						// Lines starting with "#" are treated as comments; all other lines, blank
						// ones included, are sent in file order on a pool thread.
						if (!cmd.StartsWith("#"))
						{
							Model.Device.Send(cmd);
						}
					}
				});
			}
		}

		private void device_NewStillImage(Object sender, VideoImageEventArgs e)
		{
			// The device event can arrive on any thread, so the checked state and the dialog are
			// handled on the UI thread.
			Dispatcher.BeginInvoke((Action) (() =>
			{
				if (_saveImagesMI.IsChecked)
				{
					var dialog = new SaveFileDialog();
					dialog.Filter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp";
					dialog.Title = "Save Image";
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						// Copies the received pixels into a new 8-bit grayscale image of the same
						// width and height; the copy length comes from the destination buffer.
						var image = new Image8BitGrayscale(e.Image.Width, e.Image.Height);
						Array.Copy(e.Image.Image, image.Data, image.Data.Length);
						ImageFormat format;
						try
						{
							// The format comes from the chosen file's extension, not from the
							// dialog's filter; an unsupported extension shows the message and
							// saves nothing.
							format = GetImageFormat(dialog.FileName);
						}
						catch (ArgumentException ex)
						{
							MessageBox.Show(ex.Message);
							return;
						}
						GraphicsEngine.Current.Save(image, dialog.FileName, format);
					}
				}
			}));
		}

		private static ImageFormat GetImageFormat(String path)
		{
			// Example: "shot.JPG" gives ".JPG", which is trimmed to "JPG", lowercased to "jpg" and
			// mapped to Jpeg. Gif is accepted even though the save filter does not offer it.
			var extension = Path.GetExtension(path);
			if (String.IsNullOrEmpty(extension))
			{
				throw new ArgumentException("No image file extension!");
			}
			if (extension.StartsWith("."))
			{
				extension = extension.Substring(1, extension.Length - 1);
			}
			switch (extension.ToLowerInvariant())
			{
				case "png":
					return ImageFormat.Png;
				case "bmp":
					return ImageFormat.Bmp;
				case "gif":
					return ImageFormat.Gif;
				case "jpg":
				case "jpeg":
					return ImageFormat.Jpeg;
			}
			var ex = new ArgumentException("Unsupported image extension: " + extension);
			// The rejected extension is attached to the exception's Data under "extension" for
			// callers that inspect it.
			ex.Data["extension"] = extension;
			throw ex;
		}

		private void device_NewFeatureMap(Object sender, VideoImageEventArgs e)
		{
			Dispatcher.BeginInvoke((Action) (() =>
			{
				if (_saveFeatureMapsMI.IsChecked)
				{
					var dialog = new SaveFileDialog();
					dialog.Title = "Save Feature Map";
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						System.Windows.Forms.MessageBox.Show("Not Implemented", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}));
		}

		private void device_NewInspectionXml(Object sender, String e)
		{
			Dispatcher.BeginInvoke((Action) (() =>
			{
				if (_saveInspectionXmlMI.IsChecked)
				{
					var dialog = new SaveFileDialog();
					dialog.Title = "Save Inspection Xml";
					dialog.Filter = "Xml (*.xml)|*.xml";
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						// The XML string from the device is written as it arrived, overwriting any
						// existing file.
						File.WriteAllText(dialog.FileName, e);
					}
				}
			}));
		}

		private void device_FileMessage(Object sender, SmartFiberFile e)
		{
			Dispatcher.BeginInvoke((Action) (() =>
			{
				if (_saveFilesMI.IsChecked)
				{
					var dialog = new SaveFileDialog();
					dialog.Title = "Save File";
					// The dialog is pre-filled with the name the device sent, and the raw bytes
					// are written unchanged.
					dialog.FileName = e.Name;
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						File.WriteAllBytes(dialog.FileName, e.Data);
					}
				}
			}));
		}
	}
}
