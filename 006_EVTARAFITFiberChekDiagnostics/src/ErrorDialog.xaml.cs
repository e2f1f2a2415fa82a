using System;
using System.Windows;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	/// <summary>
	/// Shows an error: the message, the error ID (DiagUtils.GetExceptionID) that support can match against the
	/// logs, and the exception text.
	/// </summary>
	internal partial class ErrorDialog : Window
	{
		public ErrorDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the dialog modally. The exception text is exceptionString, or the exception's own text when
		/// exceptionString is null; owner and exception may be null.
		/// </summary>
		public static void Show(Window owner, string message, Exception exception, string exceptionString, DateTime exceptionTimestamp)
		{
			if (exceptionString == null && exception != null)
			{
				exceptionString = exception.ToString();
			}

			var dlg = new ErrorDialog();
			if (owner != null)
			{
				dlg.Owner = owner;
			}
			dlg.messageTxt.Text = message ?? "";
			dlg.errorIdTxt.Text = "Error ID: " + (exception != null ? DiagUtils.GetExceptionID(exception) : DiagUtils.GetExceptionID(exceptionString ?? "", exceptionTimestamp));
			dlg.detailsTxt.Text = exceptionString ?? "";
			dlg.ShowDialog();
		}
	}
}
