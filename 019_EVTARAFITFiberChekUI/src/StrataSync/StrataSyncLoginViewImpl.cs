/*
 * Shows the sign-in dialog as the login view, moving the call onto the shell window's UI thread
 * when needed and reporting the token with no network error.
 */
using System;
using System.Windows;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.FiberChek.UI.StrataSync
{
	class StrataSyncLoginViewImpl : IStrataSyncLoginView
	{
		private ShellWindow _shellWindow;

		public StrataSyncLoginViewImpl(ShellWindow shellWindow)
		{
			_shellWindow = shellWindow;
		}

		#region IStrataSyncLoginView Members

		public LoginResult DoLogin()
		{
			
			if (!_shellWindow.Dispatcher.CheckAccess()) {
				return (LoginResult)_shellWindow.Dispatcher.Invoke(new Func<LoginResult>(DoLogin));
			}
			
			Cursor savedCursor = Mouse.OverrideCursor;
			// The override cursor is cleared so a busy cursor does not cover the dialog, then
			// restored once the dialog closes.
			Mouse.OverrideCursor = (Cursor)null;
			string accessToken = new SSLoginDialog() { Owner = (Window)_shellWindow }.DoLogin();
			Mouse.OverrideCursor = savedCursor;
			return new LoginResult(accessToken, false);
		}

		#endregion
	}
}
