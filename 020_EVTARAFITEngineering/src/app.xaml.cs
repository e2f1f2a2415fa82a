/*
 * Starts the application: installs crash handlers, turns on visual styles, configures log4net,
 * loads plugin settings and discovers plugins, then opens the shell window with the parsed command
 * line. Unhandled exceptions are appended to a crash log. Those raised on the UI dispatcher are
 * also shown in a message box and marked handled, so the application keeps running. Plugin
 * settings are read at startup and written at exit, both from the same path in the current
 * directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using EVTARA.FIT.Engineering.Automation;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    internal partial class App : Application
    {
        internal Type AppenderType;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Installed first, so failures in the later startup steps are logged too.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(currentDomain_UnhandledException);

            System.Windows.Forms.Application.EnableVisualStyles();

            ConfigureLogging();

            PluginManager2.Instance.LoadSettings(Path.Combine(Environment.CurrentDirectory, "PluginManagerSettings.json"));
            PluginManager2.Instance.DiscoverPlugins();

            ShellWindow window = new ShellWindow();
            window.CLArgs = CommandLineParser.CommandLineArgs.Parse(e.Args);
            window.Show();
        }

        private void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                OnUnhandledException(ex);
            }
        }

        private void ConfigureLogging()
        {
            AppenderType = typeof(EVTARA.FIT.Logging.IPCAppender);
            // The log4net config is looked up beside the assembly, while plugin settings come from
            // the current directory.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Log4NetConfig_FITCommTest.xml")));
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            OnUnhandledException(e.Exception);
            e.Handled = true;

            MessageBox.Show(e.Exception.ToString());
        }

        private void OnUnhandledException(Exception e)
        {
            try
            {
                string message = string.Format("[{0}] {1} - {2}\r\n", DateTime.Now, Process.GetCurrentProcess().Id, e.ToString());
                // CrashLog.txt is a relative path, so it lands in the current directory. Any
                // failure while writing it is swallowed, so logging cannot throw from inside an
                // exception handler.
                File.AppendAllText("CrashLog.txt", message);
            }
            catch { }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            PluginManager2.Instance.SaveSettings(Path.Combine(Environment.CurrentDirectory, "PluginManagerSettings.json"));
        }
    }
}
