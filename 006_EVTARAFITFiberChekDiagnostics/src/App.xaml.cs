using System;
using System.Windows;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// ExeMain decides before startup whether the run only shows an error report. In that case
		/// the app shuts down without opening the main window.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			if (ExeMain.ShowErrorDialog)
			{
				ErrorDialog.Show(null, ExeMain.DialogMessage, null, ExeMain.ExceptionString, ExeMain.ExceptionTimestamp);
				Shutdown();
				return;
			}

			//Launch the main window
			DiagnosticsWindow wnd = new DiagnosticsWindow();
			wnd.Show();
        
		}

		/// <summary>
		/// Provides last chance handling for errors that occur in event handlers, data bindings, etc, 
		/// but are not handled by other means.
		/// 
		/// Ensures that any unhandled exceptions may be logged to our log file instead of allowing
		/// them to crash the application.
		/// </summary>
		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			//Mark the event as handled so that the application does not crash
			e.Handled = true;

			//Log the exception if we're logging
			if (ExeMain.Logger != null)
			{
				ExeMain.Logger.ErrorFormat("Unhandled exception:{0}{1}", Environment.NewLine, e.Exception != null ? e.Exception.ToString() : e.ToString());
			}
		}
	}
}
