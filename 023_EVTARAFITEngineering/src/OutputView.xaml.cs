/*
 * Hosts a logging event table bound to a view model that shows live log events for one device
 * window. The constructor creates the model and binds the table's auto-scroll to this control's
 * AutoScroll property, and the rest waits for Loaded. On Loaded, a settings file beside the
 * executing assembly is written from a built-in default if it is absent, then loaded, and it is
 * saved again when the host window closes. WindowID must be set before Loaded, because it chooses
 * which logger's events the inclusion filter lets through.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using EVTARA.FIT.Logging.Viewer;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Engineering.Properties;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// Interaction logic for OutputView.xaml
    /// </summary>
    public partial class OutputView
    {
        public LoggingEventTable Table { get { return _table; } }
        private string _settingsFilePath;
        private ViewModel _model;
        public int WindowID { get; set; }

        public OutputView()
        {
            InitializeComponent();

            // Create the view model
            _model = new ViewModel();

            _table.SetupBinding(LoggingEventTable.AutoScrollProperty, this, "AutoScroll");

            // Do as much as we can outside Loaded
            Loaded += this_Loaded;
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Returning early in the designer means no file is written and no connection is made
            // there.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            _settingsFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "OutputViewSettings.json");

            if (!File.Exists(_settingsFilePath))
            {
                File.WriteAllBytes(_settingsFilePath, Properties.Resources.DefaultOutputViewSettings);
            }

            _model.LoadSettings(_settingsFilePath);
            _model.UpdateLayoutPattern();

            // Set the view's data context to the model
            DataContext = _model;
            _table.Model = _model;

            // For example, WindowID 3 gives the query Logger == "DeviceMsgLogger3"; this needs the
            // loaded settings to hold at least one inclusion filter child.
            _model.InclusionFilter.Children[0].Query = string.Format("Logger == \"DeviceMsgLogger{0}\"", WindowID);
            _model.ConnectRealTime(ConnectionType.Nlog, "FITCommTest", false);

            // Save settings on close
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                // Settings are only saved if the control is inside a window at Loaded; otherwise
                // changes are not kept.
                window.Closed += (o, a) =>
                {
                    _model.SaveSettings(_settingsFilePath);
                };
            }
        }

        public bool AutoScroll
        {
            get { return (bool)GetValue(AutoScrollProperty); }
            set { SetValue(AutoScrollProperty, value); }
        }

        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.Register("AutoScroll", typeof(bool), typeof(OutputView), new FrameworkPropertyMetadata(true));
    }
}
