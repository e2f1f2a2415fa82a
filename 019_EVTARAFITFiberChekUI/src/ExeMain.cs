using System;
using System.IO;
using System.Linq;
using CommandLineParser;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// Entry point of FiberChekPRO.exe. Reads the command line and opens the boot log before the App starts.
	/// 
	/// FiberChekPRO.exe [file] [-ViewProfile] [-env:Name value ...]
	/// </summary>
	public static class ExeMain
	{
		private static BootLogger _logger;
		private static FCProCommandLine _cmdLineArgs;

		/// <summary>The boot log, written until log4net is configured by the bootstrapper.</summary>
		public static BootLogger Logger
		{
			get { return _logger ?? (_logger = new BootLogger()); }
		}

		/// <summary>The parsed command line (empty when the program is hosted through the automation API).</summary>
		public static FCProCommandLine CmdLineArgs
		{
			get { return _cmdLineArgs ?? (_cmdLineArgs = new FCProCommandLine(new string[0])); }
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Logger.Log("FiberChekPRO.exe " + string.Join(" ", args));

			_cmdLineArgs = new FCProCommandLine(args);

			System.Windows.Forms.Application.EnableVisualStyles(); // must come before App is instantiated
			var app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}

	/// <summary>
	/// The arguments of FiberChekPRO.exe: an optional file to open (the first parameter) and the -ViewProfile
	/// option. The -env: options are read by FCProEnvironment.
	/// </summary>
	public class FCProCommandLine
	{
		public FCProCommandLine(string[] args)
		{
			var cmdLine = CommandLineArgs.Parse(args);
			FileName = cmdLine.Params.FirstOrDefault();
			ViewProfile = cmdLine.HasOption("ViewProfile");
		}

		public string FileName { get; private set; }

		public bool ViewProfile { get; private set; }
	}

	/// <summary>
	/// Writes the start of the program to a log file of its own (%TEMP%\FiberChekPRO\Boot_*.log).
	/// </summary>
	public class BootLogger
	{
		private readonly object _lock = new object();

		public BootLogger()
		{
			Directory = Path.Combine(Path.GetTempPath(), "FiberChekPRO");
			FilePath = Path.Combine(Directory, string.Format("Boot_{0:yyyyMMdd_HHmmss}_{1}.log",
				DateTime.Now, System.Diagnostics.Process.GetCurrentProcess().Id));
		}

		public string Directory { get; private set; }

		public string FilePath { get; private set; }

		public void Log(string message)
		{
			try
			{
				lock (_lock)
				{
					System.IO.Directory.CreateDirectory(Directory);
					File.AppendAllText(FilePath, string.Format("{0:HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine));
				}
			}
			catch
			{
				// The boot log must never stop the program.
			}
		}

		/// <summary>
		/// Deletes the boot logs that are older than the given number of days.
		/// </summary>
		public void TryDeleteOlderLogs(int days)
		{
			try
			{
				foreach (var file in new DirectoryInfo(Directory).GetFiles("Boot_*.log"))
				{
					if (file.LastWriteTime < DateTime.Now.AddDays(-days))
					{
						file.Delete();
					}
				}
			}
			catch
			{
			}
		}
	}
}
