/*
 * Code-behind for a WPF control with a quick-save text box, a comments box and a test button for a
 * quick-test workflow. The constructor gives the control its own child region manager and
 * subscribes to the report-archived and inspection-completed events. Loaded and Unloaded attach
 * and detach a handler that keeps the quick-save field's visibility in line with the reporting
 * settings. When an inspection completes, focus moves to the quick-save box, and pressing Return
 * there runs the model's SaveReport. The injected Model also becomes the DataContext.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using ImageButton = EVTARA.FIT.DotNetCommons.WPFUtils.ImageButton;
using System.Linq;
using Microsoft.Practices.Prism.Regions;
using Window = System.Windows.Window;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	/// <summary>
	/// Interaction logic for TestControls.xaml
	/// </summary>
	public partial class TestControls : UserControl
	{
		#region Member Variables

        /// <summary>
        /// Supplies Method and EnableEldeLorXml for the visibility rule, and raises SettingChanged.
        /// </summary>
        readonly IReporting _reportingSettings;

        bool _showCommentsField;
        /// <summary>
        /// Found on Loaded and null if there is no Window ancestor. Used to clear keyboard focus
        /// after a quick save.
        /// </summary>
        Window _myWindow;

        IQuickTestWorkflow _model;
	    
		#endregion
		
		#region Constructors

         public TestControls(IReporting reportingSettings, IEventScope eventScope, IRegionManager regionMgr)
         {
             ReferenceCounter.AddReference(this);

             // http://msdn.microsoft.com/en-us/library/ff653606.aspx -- Choosing a RegionManager in Prism 4
             // http://compositewpf.codeplex.com/Thread/View.aspx?ThreadId=206558 -- Problem scoping Regions
             RegionManager.SetRegionManager(this, regionMgr.CreateRegionManager());

             InitializeComponent();

             _reportingSettings = reportingSettings;

             // we want this event to be handled before any layout engine reshuffling of the controls
             eventScope.GetEvent<string>(EventIDs.Window.ReportArchived).AddHandler(OnReportArchived, SubscriptionPrecedence.MaxPrecedence);
             // Registered without a precedence, unlike the archive handler above.
             eventScope.GetEvent<CombinedInspectionResult>(EventIDs.Window.InspectionCompleted).AddHandler(OnInspectionCompleted);

             Loaded += this_Loaded;
             Unloaded += this_Unloaded;

             // Starts collapsed to match _showCommentsField's default of false, so that the first
             // ShowCommentsField = true actually shows it.
             _commentsTxtBxContainer.Visibility = Visibility.Collapsed;
         }
		
		#endregion
		
		#region Event Handling

         void this_Loaded(object sender, RoutedEventArgs e)
         {
             // Subscribing here and unsubscribing in Unloaded pairs each Loaded with one Unloaded,
             // so the handler is attached at most once per load cycle.
             _reportingSettings.SettingChanged += reporting_SettingChanged;

             // Refreshed on load because the setting may have changed while the control was
             // unloaded.
             UpdateQuickSaveVisibility();

             // Takes the last Window in the VisualAncestors sequence.
             _myWindow = this.VisualAncestors().OfType<Window>().LastOrDefault();
         }

         void this_Unloaded(object sender, RoutedEventArgs e)
         {
             _reportingSettings.SettingChanged -= reporting_SettingChanged;
         }
        
         void reporting_SettingChanged(XmlObjectMapping.TreeSettings.ITreeSettingsNode sender, string pathToLeaf)
         {
             // Only a change to the "Method" leaf triggers a refresh. An EnableEldeLorXml change
             // alone does not.
             if (pathToLeaf == "Method")
             {
                 UpdateQuickSaveVisibility();
             }
         }

         #endregion

		#region Methods

         void UpdateQuickSaveVisibility()
         {
             // The quick-save field is shown only for AlmeTra reporting, and on the BT edition
             // only when EnableEldeLorXml is off.
             if (_reportingSettings.Method == ReportingMethod.AlmeTra && (!FCProEnvironment.IsBTEdition || !_reportingSettings.EnableEldeLorXml))
             {
                 _quickSaveTxtBxContainer.Visibility = Visibility.Visible;
             }
             else
             {
                 _quickSaveTxtBxContainer.Visibility = Visibility.Collapsed;
                 // Clearing the text keeps a hidden field from holding a name that the next
                 // visible save would reuse.
                 _quickSaveTxtBx.Text = string.Empty;
             }
         }

         void quickSaveTxtBx_KeyDown(object sender, KeyEventArgs e)
         {
             // Return with an empty box, a missing model or a non-executable command does nothing.
             if (e.Key == Key.Return && !string.IsNullOrEmpty(_quickSaveTxtBx.Text) && Model != null && Model.SaveReport.CanExecute)
             {
                 Model.SaveReport.Execute();

                 // Cleared only after Execute.
                 _quickSaveTxtBx.Text = null;

                 if (_myWindow != null)
                 {
                     // Deferred at Background priority so that focus is cleared after the
                     // dispatcher's pending higher-priority work.
                     Dispatcher.BeginInvoke(new Action(() => FocusManager.SetFocusedElement(_myWindow, null)), DispatcherPriority.Background);
                 }
             }
         }

         void OnInspectionCompleted()
         {
             // The inverse of the visibility rule in UpdateQuickSaveVisibility, plus an early
             // return for a workflow that isn't selected.
             if (!this.Model.IsSelected || _reportingSettings.Method != ReportingMethod.AlmeTra || (FCProEnvironment.IsBTEdition && _reportingSettings.EnableEldeLorXml))
             {
                 return;
             }

             // Queued at Background priority so that the focus call runs after the event's other
             // pending dispatcher work.
             Dispatcher.BeginInvoke(new Action(() =>
             {
                 _quickSaveTxtBx.FocusTextBox();

                 // Selecting the leftover text lets the next keystrokes replace it.
                 if (!string.IsNullOrEmpty(_quickSaveTxtBx.Text))
                 {
                     _quickSaveTxtBx.SelectAll();
                 }
             }), DispatcherPriority.Background);
         }

         void OnReportArchived(CATEventArgs<string> e)
         {
             // Only the selected workflow's control clears its fields.
             if (!this.Model.IsSelected)
             {
                 return;
             }

             _quickSaveTxtBx.Text = String.Empty;
             _commentsTxtBx.Text = String.Empty;

             var parent = Window.GetWindow(this);
             // Focus is given to the window itself, which takes it off both text boxes.
             if (parent != null) FocusManager.SetFocusedElement(parent, parent);
         }

        #endregion

        #region Properties

        /// <summary>
        /// Unity sets this property on build-up, and the setter also makes it the DataContext for
        /// the XAML bindings.
        /// </summary>
        [Dependency]
        public IQuickTestWorkflow Model
        {
            get { return _model; }
            set { DataContext = _model = value; }
        }

         internal bool ShowCommentsField
         {
             get { return _showCommentsField; }
             set
             {
                 // Visibility is touched only when the value actually changes.
                 if (_showCommentsField != value)
                 {
                     _showCommentsField = value;
                     if (_showCommentsField)
                     {
                         _commentsTxtBxContainer.Visibility = Visibility.Visible;
                     }
                     else
                     {
                         _commentsTxtBxContainer.Visibility = Visibility.Collapsed;
                     }
                 }
             }
         }

        /// <summary>
        /// Stored as ImageButton's IsHighlighted attached property on _testBtn, so reads reflect
        /// whatever that property holds.
        /// </summary>
        internal bool HighlightTestBtn
        {
            get { return ImageButton.GetIsHighlighted(_testBtn); }
            set { ImageButton.SetIsHighlighted(_testBtn, value); }
        }

        #endregion
    }
}
