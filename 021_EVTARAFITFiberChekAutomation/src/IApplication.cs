using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.Remoting;

namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// This interface represents an instance of a FiberChekPro application.
	/// </summary>
	public interface IApplication
	{
		/// <summary>
		/// FiberChekPro usually runs with the message pump owned by a thread in the current process.
		/// Use this method to make FiberChekPro run with its own message pump.  FiberChekPro will not Exit when its last Window is closed, but
		/// Shutdown can be called to cause it to close and exit.  This method will block the current thead until the
		/// FiberChekPro application is shut down.
		/// </summary>
		[Obsolete("This method is obsolete. Use EVTARA.FIT.FiberChek.Automation.FiberChekPRO.RunLocal instead.")]
		void Run();

		/// <summary>
		/// Starts the FiberChekPro application without blocking.
		/// </summary>
		[Obsolete("This method is obsolete. Use EVTARA.FIT.FiberChek.Automation.FiberChekPRO.StartLocal instead.")]
		void Start(bool useCurrentThread);

		/// <summary>
		/// Close all open windows and then exit the application
		/// </summary>
		void Shutdown();


		/// <summary>
		/// The application's main window. It may not exist yet, so see WaitForMainWindow.
		/// </summary>
		IWindow MainWindow { get; }


		/// <summary>
		/// Wait for the application main window to exist.
		/// Note: during shutdown, the main window may get closed, making this an unreliable
		/// method that times out more often than it should.  Shutdown() will handle all the active
		/// shutdown steps, so there should be no need to call this again afterward.
		/// </summary>
		/// <param name="waitTimeoutMS"></param>
		/// <returns></returns>
		bool WaitForMainWindow( int waitTimeoutMS );


		/// <summary>
		/// Gets all open windows
		/// </summary>
		ReadOnlyObservableCollection<IWindow> Windows { get; }

		/// <summary>
		/// Opens a new window
		/// </summary>
		/// <returns></returns>
		IWindow OpenNewWindow();
		/// <summary>
		/// When hideWindow is true, the window is opened without being shown.
		/// </summary>
		IWindow OpenNewWindow( bool hideWindow );
		/// <summary>
		/// Opens the window with the given bounds, taskbar visibility and state.
		/// </summary>
		IWindow OpenNewWindow( WindowBounds initialBounds, bool showInTaskbar, WindowState initialState );

		/// <summary>
		/// Occurs when a new Window is opened
		/// </summary>
		event EventHandler<WindowEventArgs> NewWindowOpened;

		/// <summary>
		/// Occurs when a message box is about to be shown.
		/// This can be used to modify the content or style of the message box, or cancel it from being shown.
		/// </summary>
		event EventHandler<MessageBoxEventArgs> PreviewMessageBoxShown;

		/// <summary>
		/// Retrieve the version of the application.
		/// </summary>
		Version GetFCProVersion();

		/// <summary>
		/// Retrieve the version of the Automation API.
		/// </summary>
		Version GetAPIVersion();

		/// <summary>
		/// Occurs when an unhandled exception occurs inside the application.
		/// </summary>
		event EventHandler<ExceptionEventArgs> UnhandledException;

		/// <summary>
		/// Creates an instance of a ImageView that can display a JPG/PNG/TIF image, including those created by FiberChekPRO.
		/// For displaying images created by FiberChekPRO, the view will contain a toolstrip with buttons to control overlay visibility and zoom.
		/// </summary>
		/// <returns></returns>
		IImageView NewImageView();

		/// <summary>
		/// Occurs when the application is shutting down
		/// </summary>
		event EventHandler Exited;
	}


	/// <summary>
	/// A client view of an application running in another process, reached through remoting. It
	/// must be disposed or disconnected to release the connection.
	/// </summary>
	public interface IApplicationClient : IApplication, IDisposable
	{
		/// <summary>
		/// Gets a value indicating whether the client is connected to a FiberChekPRO process.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Returns the Process ID of the connected FiberChekPRO process
		/// </summary>
		int RemoteProcessID { get; }

		/// <summary>
		/// Returns the path to the executable of the connected FiberChekPRO process
		/// </summary>
		string RemoteExePath { get; }


		/// <summary>
		/// Occurs when the connection between the FiberChekPRO client and server disappears.
		/// </summary>
		event EventHandler Disconnected;

		/// <summary>
		/// Cleanly disconnects the server from the client.
		/// Do not use the client object after calling this method.
		/// </summary>
		void Disconnect();

		/// <summary>
		/// [INTERNAL USE ONLY] Returns the API object for direct manipulation of the remote application.
		/// This bypasses any .NET remoting constructs in place for automation.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		IApplication RemoteServer { get; }

	}
}
