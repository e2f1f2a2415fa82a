/*
 * Shows or hides a quick-save name box according to the reporting Method setting, and saves the
 * current image under the typed name when Enter is pressed. The reporting settings arrive through
 * the constructor and are watched only between Loaded and Unloaded. The save command comes from
 * Model, which is the control's DataContext. After each save, the box is emptied and keyboard
 * focus in the outermost window is cleared.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	using System.Windows.Controls;
	using System.Windows.Input;
	using EVTARA.FIT.Applications.Utils;
	using EVTARA.FIT.DotNetCommons.WPFUtils;
	using EVTARA.FIT.FiberChek.Application.Workflow;
	using Microsoft.Practices.Unity;
    using EVTARA.FIT.FiberChek.NEW.Settings;
    using System.Windows;
    using System;
    using System.Linq;
    using Window = System.Windows.Window;

	public partial class CaptureControls : UserControl
	{
        EVTARA.FIT.FiberChek.NEW.Settings.IReporting _reportingSettings;
        public CaptureControls(EVTARA.FIT.FiberChek.NEW.Settings.IReporting reportingSettings)
		{
			ReferenceCounter.AddReference(this);
			this.InitializeComponent();
            _reportingSettings = reportingSettings;
            Loaded += this_Loaded;
            Unloaded += this_Unloaded;
		}

        /// <summary>
        /// Visibility is refreshed on every load because Method may have changed while the control
        /// was unloaded. LastOrDefault over the Window ancestors picks the outermost window, which
        /// is kept for clearing focus after a save.
        /// </summary>
        void this_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _reportingSettings.SettingChanged += reporting_SettingChanged;
            UpdateQuickSaveVisibility();
            myWindow = this.VisualAncestors().OfType<Window>().LastOrDefault();
        }

        /// <summary>
        /// Unsubscribing here means the settings object no longer holds a delegate to this control
        /// while it is unloaded.
        /// </summary>
        void this_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _reportingSettings.SettingChanged -= reporting_SettingChanged;
        }

        /// <summary>
        /// Only a change to the Method leaf affects this control; any other path is ignored.
        /// </summary>
        void reporting_SettingChanged(XmlObjectMapping.TreeSettings.ITreeSettingsNode sender, string pathToLeaf)
        {
            if (pathToLeaf == "Method")
            {
                UpdateQuickSaveVisibility();
            }
        }

        void UpdateQuickSaveVisibility()
        {
            if (_reportingSettings.Method == ReportingMethod.QuickSave)
            {
                _quickSaveTxtBxContainer.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _quickSaveTxtBxContainer.Visibility = System.Windows.Visibility.Collapsed;
                //Clear the text box in case the user just changed from QuickSave and left a name in it
                _quickSaveTxtBx.Text = string.Empty;
            }
        }

        private Window myWindow;

        /// <summary>
        /// Enter saves only when the box has text, Model is set and SaveImage can execute;
        /// otherwise the key is ignored. Focus is cleared at Background priority, so it runs after
        /// the current input handling finishes.
        /// </summary>
        private void quickSaveTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !string.IsNullOrEmpty(_quickSaveTxtBx.Text) && this.Model != null && this.Model.SaveImage.CanExecute)
            {
                this.Model.SaveImage.ExecuteNow(_quickSaveTxtBx.Text);
                _quickSaveTxtBx.Text = null;
                if (myWindow != null)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        System.Windows.Input.FocusManager.SetFocusedElement(myWindow, null);       
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }
		/// <summary>
		/// Unity can set this property by injection. The getter's cast throws if DataContext holds
		/// some other type, and returns null when DataContext is null.
		/// </summary>
		[Dependency]
		public IQuickTestWorkflow Model
		{
			get { return (IQuickTestWorkflow)this.DataContext; }
			set { this.DataContext = value; }
		}
	}
}
