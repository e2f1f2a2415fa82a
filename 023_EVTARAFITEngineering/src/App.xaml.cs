/*
 * Starts the application by enabling Windows Forms visual styles, loading log4net settings, and
 * showing the main window; unhandled dispatcher exceptions are marked handled and shown in a
 * message box, so the application keeps running.
 */
using log4net.Config;
using System;
using System.Windows;
using System.Windows.Forms;

namespace EVTARA.FIT.Engineering
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {   // set explicitly since we are now using WindowsForms lib and not Presentation
            System.Windows.Forms.Application.EnableVisualStyles();
            // Logging is configured before the main window is built, so anything logged during its
            // construction uses these settings.
            ConfigureLogging();

            MainWindow myMainWindow = new MainWindow();
            myMainWindow.Show();
        }

        private void ConfigureLogging()
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo("Log4NetConfig.xml");
            XmlConfigurator.Configure(fileInfo);
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            System.Windows.MessageBox.Show(e.Exception.ToString());
        }
    }
}
