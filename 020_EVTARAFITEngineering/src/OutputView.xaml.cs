/*
 * Hosts a log table that shows one window's device message log, with its settings kept in a JSON
 * file beside the assembly. On first load, the settings file is created from embedded defaults if
 * it is absent. The settings are then loaded into the view model, and the model is handed to the
 * table and filtered to this window's logger. The settings are saved again when the hosting window
 * closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Logging.Viewer;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// Interaction logic for OutputView.xaml
    /// </summary>
    public partial class OutputView : UserControl
    {
        private string _settingsFilePath;
        private ViewModel _model;

        public OutputView()
        {
            InitializeComponent();
            _model = new ViewModel();

            // The table follows this control's AutoScroll, which defaults to true.
            this._table.SetupBinding(LoggingEventTable.AutoScrollProperty, this, "AutoScroll");

            this.Loaded += this_Loaded;
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            else
            {
                // Unsubscribing makes the setup run only once, even if Loaded fires again.
                this.Loaded -= this_Loaded;

                // The settings file sits beside the executing assembly, not in the current
                // directory.
                _settingsFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "OutputViewSettings.json");


                if (!System.IO.File.Exists(_settingsFilePath))
                {
                    System.IO.File.WriteAllBytes(_settingsFilePath, Properties.Resources.DefaultOutputViewSettings);
                }
                

                _model.LoadSettings(_settingsFilePath);
                _model.UpdateLayoutPattern();

                // Output tab doesn't use the Bookmarks feature
                if (_model.ColumnProperties.ContainsKey("Bookmarks"))
                {
                    _model.ColumnProperties["Bookmarks"].IsVisible = false;
                }

                this.DataContext = _model;

                _table.Model = _model;

                // WindowID must be set before the control loads: with WindowID 2, the first
                // inclusion filter becomes Logger == "DeviceMsgLogger2".
                _model.InclusionFilter.Children[0].Query = string.Format("Logger == \"DeviceMsgLogger{0}\"", WindowID);

                // Kick off an automatic connection
                if (_model.PersistentSettings.CanGetBool("OutputEnabled") && _model.PersistentSettings.GetBool("OutputEnabled"))
                {
                    // Connects only when OutputEnabled is present in the settings and is true.
                    _model.ConnectRealTime(Logging.Viewer.ConnectionType.DotNetIPC, "FITCommTest", false);
                }

                // Without a host window, the settings are not saved automatically.
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    // Make sure we save the settings if the app closes, even if the user doesn't manually save
                    window.Closed += (o, a) =>
                        {
                            _model.SaveSettings(_settingsFilePath);
                        };
                }
            }
        }

        #region Properties

        public LoggingEventTable Table
        {
            get { return _table; }
        }

        public int WindowID { get; set; }

        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.Register("AutoScroll", typeof(bool), typeof(OutputView), new FrameworkPropertyMetadata(true));
        public bool AutoScroll
        {
            get { return (bool)GetValue(AutoScrollProperty); }
            set { SetValue(AutoScrollProperty, value); }
        }

        #endregion
    }
}
