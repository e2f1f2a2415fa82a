/*
 * Code-behind for a setup view that reads its StrataSync settings from the DataContext once
 * loaded, copies the proxy password between the password box and the model by hand, and starts a
 * device sync. The sync button first forces account-ID validation. It then opens a non-modal
 * status dialog and hands that dialog's callback helper to the model's sync call, so progress
 * reaches the dialog. The view holds at most one dialog, and closing it disposes the helper. Two
 * converter callbacks show an unset sync date as a centred "--".
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.UI.StrataSync;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	public partial class StrataSyncSetupView
	{
		#region Fields (4) 

		/// <summary>
		/// Null until Loaded, and stays null if the DataContext is not a StrataSyncSetup; every
		/// handler checks it before use.
		/// </summary>
		private StrataSyncSetup _model;
		private CommonStatusDialog _dialog;
		private SyncStatusDialog.CallbackHelper _ssSyncCallbacks;
		/// <summary>
		/// Starts false so an empty account ID is not flagged before the first sync attempt; it is
		/// set true on that click and never reset here.
		/// </summary>
		private bool _validateAccountID;

		#endregion Fields 

		#region Constructors (1) 

		public StrataSyncSetupView()
		{
			InitializeComponent();
		}

		#endregion Constructors 

		#region Event Handlers (8) 

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			_model = DataContext as StrataSyncSetup;
			if (_model != null)
			{
				var settings = _model.StrataSyncInfo;

				// Expand the proxy panel when any proxy value is set
				if (!(settings.ProxyServer.IsNullOrEmpty() && settings.ProxyPort.IsNullOrEmpty() && settings.ProxyUsername.IsNullOrEmpty() && settings.ProxyPassword.IsNullOrEmpty()))
				{ 
					_proxySettingsExpander.IsExpanded = true;
				}

				// PasswordBox.Password cannot be data-bound, so the value is pushed in here and
				// copied back in proxyPasswordBox_PasswordChanged.
				_proxyPasswordBox.Password = settings.ProxyPassword;
			}
		}

		private void requestQuoteBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_model != null)
			{
				_model.RequestQuote();
			}
		}

		private void accountID_ValidationCallback(object sender, ValidationRuleCallbackArgs e)
		{
			e.Result = ValidationResult.ValidResult;
			// Fails only for empty or whitespace input, and only after a sync has been attempted.
			if (_validateAccountID && e.Value.TryToString().IsNullOrWhiteSpace())
			{
				e.Result = new ValidationResult(false, "Enter an account ID");
			}
		}

		private void proxyPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (_model != null)
			{
				_model.StrataSyncInfo.ProxyPassword = _proxyPasswordBox.Password;
			}
		}

		private void dialog_Closed(object sender, EventArgs e)
		{
			// Detached before the field is cleared so the closed dialog no longer calls back into
			// this view.
			_dialog.Closed -= dialog_Closed;
			_dialog = null;
			if (_ssSyncCallbacks != null)
			{
				_ssSyncCallbacks.Dispose();
			}
		}

		private void syncDeviceBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_model != null)
			{
				_validateAccountID = true;
				// Pushing the text to the source makes the validation callback run now that
				// _validateAccountID is true.
				var exp = BindingOperations.GetBindingExpression(_accountIDTxtBx, TextBox.TextProperty);
				exp.UpdateSource();
				if (_accountIDTxtBx.Text.IsNullOrWhiteSpace())
				{
					// Focus is deferred to Background priority so it runs after the current click
					// handling completes.
					Dispatcher.BeginInvoke(new Action(() =>
					                                  _accountIDTxtBx.Focus()), System.Windows.Threading.DispatcherPriority.Background);
					return;
				}

				// The handler is removed first so closing the old dialog does not run
				// dialog_Closed's cleanup.
				if (_dialog != null)
				{
					_dialog.Closed -= dialog_Closed;
					_dialog.Close();
				}

				_ssSyncCallbacks = new SyncStatusDialog.CallbackHelper();
				_dialog = new SyncStatusDialog(_ssSyncCallbacks);
				_dialog.Closed += dialog_Closed;
				// Owner is the nearest ancestor Window, or null if none is found.
				_dialog.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
				_dialog.Show();
				// SelectedItem is passed as is, so the model gets null when nothing is selected.
				_model.SyncDevice(devicesList.SelectedItem as IStrataSyncDevice, _ssSyncCallbacks.GetCallback());
			}
		}

		private void syncDateConverter_ConvertCallback(object sender, ValueConverterCallbackArgs e)
		{
			// Values that are not DateTimeOffset leave ConvertedValue untouched.
			if (e.Value is DateTimeOffset)
			{
				var time = ((DateTimeOffset) e.Value).LocalDateTime;
				if (time == DateTime.MinValue)
				{
					e.ConvertedValue = "--";
					return;
				}
				e.ConvertedValue = time;
			}
		}
		private void syncDateConverter_ConvertCallback2(object sender, ValueConverterCallbackArgs e)
		{
			if (e.Value is DateTimeOffset)
			{
				var time = ((DateTimeOffset)e.Value).LocalDateTime;
				if (time == DateTime.MinValue)
				{
					// Same MinValue test as the date converter, so the "--" placeholder is centred
					// and real dates are left-aligned.
					e.ConvertedValue = TextAlignment.Center;
					return;
				}
				e.ConvertedValue = TextAlignment.Left;
			}
		}

		#endregion Event Handlers 
	}
}
