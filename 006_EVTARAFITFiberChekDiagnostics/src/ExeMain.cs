using System;
using System.Globalization;
using CommandLineParser;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	/// <summary>
	/// Entry point of FCProDiagnostics.exe. Reads the command line before the App starts: with no arguments the
	/// diagnostics window opens; with -ExceptionString the run only shows the ErrorDialog for that error.
	/// 
	/// FCProDiagnostics.exe -ExceptionString "text" [-DialogMessage "text"] [-ExceptionTimestamp "2024-01-31T12:00:00.0000000Z"]
	/// </summary>
	internal static class ExeMain
	{
		/// <summary>The program's log; a running FCProDiagnostics also writes it into its DiagnosticsLog.txt.</summary>
		public static log4net.ILog Logger { get; private set; }

		/// <summary>True when the command line asks for the error dialog instead of the diagnostics window.</summary>
		public static bool ShowErrorDialog { get; private set; }

		public static string DialogMessage { get; private set; }

		public static string ExceptionString { get; private set; }

		/// <summary>When the error happened; the time of this start when the command line does not give it.</summary>
		public static DateTime ExceptionTimestamp { get; private set; }

		[STAThread]
		public static void Main(string[] args)
		{
			Logger = log4net.LogManager.GetLogger(typeof(ExeMain));

			var cmdLine = CommandLineArgs.Parse(args);
			ShowErrorDialog = cmdLine.HasOption("ExceptionString");
			DialogMessage = cmdLine.GetOptionArg("DialogMessage");
			ExceptionString = cmdLine.GetOptionArg("ExceptionString");
			DateTime timestamp;
			// The round-trip ("o") form keeps the DateTimeKind, which the exception ID encodes.
			if (!DateTime.TryParse(cmdLine.GetOptionArg("ExceptionTimestamp"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out timestamp))
			{
				timestamp = DateTime.Now;
			}
			ExceptionTimestamp = timestamp;

			var app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
