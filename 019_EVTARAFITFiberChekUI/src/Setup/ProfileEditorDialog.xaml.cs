/*
 * Code-behind for a modal WPF dialog that edits an inspection profile held by a ProfileEditor
 * model, which serves as the window's DataContext. Assigning Profile unhooks the old model and
 * tears down its zone views. It then builds one tab and one diagram ring per zone after the fixed
 * setup tab at index 0, and subscribes to the model's change, preview and close events. Those
 * events keep tabs, control enablement and the summary table in step with later edits. Show
 * assigns Profile and then blocks in ShowDialog. The OK button checks the name, the ferrule
 * diameter and each zone in that order, and only when all pass does it set the commit flag that
 * Show returns. Other handlers manage a detachable summary-table window, password entry, moving
 * content into a scroll viewer when the window gets narrow, and clamped resizing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Setup;
using FCProAppInfo = EVTARA.FIT.FiberChek.Diagnostics.FCProAppInfo;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.UI.Analytics;
using Microsoft.Practices.Unity;
using Windows = System.Windows;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for ProfileEditorDialog.xaml
    /// </summary>
    public partial class ProfileEditorDialog : CustomWindow, IProfileEditorView
    {
        /// <summary>
        /// Set only by ShowAsViewer; the deferred Loaded work reads it to decide whether to open
        /// the metadata viewer.
        /// </summary>
        private bool m_isViewer;
        /// <summary>
        /// Result returned by IProfileEditorView.Show; only the OK path in okayCancelBtn_Click sets
        /// it true, after every validation step has passed.
        /// </summary>
        private bool _commitChanges;
        /// <summary>
        /// Root of the injected runtime property scope; stays null when the parameterless
        /// constructor is used, which is why removePasswordBtn_Click checks it before use.
        /// </summary>
        private IRuntimePropertyScope _runtimeProperties;
        private ZoneRingsOverlay zonesDiagram;
        /// <summary>
        /// Count of zone tabs and diagram rings currently built; profile_NumZonesChanged adds or
        /// removes the difference between this and the model's NumberOfZones.
        /// </summary>
        private int prevNumZones;
        /// <summary>
        /// Zone editor view that was shown last, used to carry its sub-tab and expander state over
        /// to the next zone tab the user selects.
        /// </summary>
        private ZoneEditorView m_prevZone;
        /// <summary>
        /// Stays false while the user types so an empty name is not flagged yet; the OK button
        /// turns it on before forcing validation.
        /// </summary>
        private bool _validateHasName;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ProfileEditorDialog()
        {
            // The diagram bindings below are made against this window with a "DataContext." path,
            // so they follow every later DataContext replacement done by the Profile setter
            // without being rebuilt.
            InitializeComponent();
            zonesDiagram = this._zonesView.ZoneRings;
            zonesDiagram.SetupBinding(ZoneRingsOverlay.CladdingDiameterProperty, this, "DataContext.CladdingDiameter",
                                      BindingMode.OneWay);
            zonesDiagram.SetupBinding(ZoneRingsOverlay.CoreDiameterProperty, this, "DataContext.CoreDiameter",
                                      BindingMode.OneWay);
        }

        /// <summary>
        /// Unity uses this constructor; it chains to the default one so the XAML is loaded before
        /// the container and property scope are handed on.
        /// </summary>
        [InjectionConstructor]
        public ProfileEditorDialog(IRuntimePropertyScope properties, IUnityContainer container)
            : this()
        {
            // Only the root scope is kept, so the unlocked-profile list that
            // removePasswordBtn_Click edits is the application-wide one.
            _runtimeProperties = properties.Root;
            _zonesView.Container = container;
        }

        /// <summary>
        /// Sets the model first so zone tabs exist before the window is shown, then blocks in
        /// ShowDialog until the dialog closes; Cancel, the window close box or a failed OK leave
        /// the returned flag false.
        /// </summary>
        bool IProfileEditorView.Show(ProfileEditor model)
        {
            Profile = model;

            // The owner comes from the running App's ActiveWindow; when the current application is
            // not that App type, no owner is set.
            var app = Windows.Application.Current as App; // cannot use dependency prop due to MessageBoxService scheme
            if (app != null)
                this.Owner = app.ActiveWindow;

            ActivityMonitor.Instance.TrackPageView(PageNames.ProfileEditorDialog);

            // Modal call; control returns here only after okayCancelBtn_Click, profile_Closed or
            // the user closes the window.
            this.ShowDialog();
            return _commitChanges;
        }

        /// <summary>
        /// Opens the already-assigned profile read-only in a taskbar-visible window, with the file
        /// menu shown so other profiles can be loaded into it.
        /// </summary>
        internal void ShowAsViewer()
        {
            this.m_isViewer = true;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowInTaskbar = true;
            this.Profile.OverrideIsReadOnly = true;

            if (this.Profile != null)
            {
                // A profile counts as new when its property bag holds a "NewUID" entry; that only
                // changes the title suffix.
                bool isNew = (this.Profile.SourceProfile.GetFromPropertyBag("NewUID") != null);
                // UID is printed as 16 upper-case hex digits, so a UID of 255 gives "{UID =
                // 00000000000000FF}", followed by " (new)" when applicable.
                this.Title = string.Format("{0} {{UID = {1:X16}{2}}}", Profile.Name, Profile.SourceProfile.UID, isNew ? " (new)" : "");
            }
            this._menu.Visibility = Visibility.Visible;

            this.ShowDialog();
        }

        /// <summary>
        /// Work is queued twice on the dispatcher: the outer pass runs after first layout so
        /// ActualWidth values are real, and the inner pass waits until the summary table added in
        /// the outer pass has been measured.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                                                       {
                                                           // Lock Setup tab column width so
                                                           // the Access Locked padlock doesn't move
                                                           // and so the FF text box doesn't
                                                           // shrink when padlock becomes visible
                                                           this.tabControlColumn.Width = new GridLength(
                                                               this.tabControlColumn.ActualWidth,
                                                               GridUnitType.Pixel);

                                                           // Capping the name box at its first laid-out width
                                                           // keeps a long name from widening the column that
                                                           // was just frozen.
                                                           this.profNameTxtBx.MaxWidth = this.profNameTxtBx.ActualWidth;

                                                           // NaN means "leave Left alone"; a number is set only
                                                           // when the advanced summary table is about to widen
                                                           // the window.
                                                           double leftOffset = double.NaN;
                                                           if ((this.Profile != null) &&
                                                               (this.Profile.HasAdvancedCriteria))
                                                           {
                                                               if (this.Owner != null)
                                                               {
                                                                   // Centers the dialog horizontally over its owner,
                                                                   // e.g. owner Left 100 and width 1200 with a dialog
                                                                   // 800 wide gives 100 + 0.5 * 400 = 300.
                                                                   leftOffset = this.Owner.Left +
                                                                       .5 * (this.Owner.ActualWidth - this.ActualWidth);
                                                               }

                                                               // Manual sizing is switched on before the larger
                                                               // table is inserted, so the window keeps its size
                                                               // rather than growing to fit it.
                                                               this.SizeToContent = SizeToContent.Manual;
                                                               this.profTblContainer.Child = new ProfileSummaryTable
                                                               {
                                                                   HideAdvancedCriteria = false
                                                               };
                                                           }

                                                           // Normal priority places this after the layout pass
                                                           // that measures the new child content.
                                                           this.Dispatcher.BeginInvoke(new Action(() =>
                                                                                                      {
                                                                                                          // Set leftOffset to be relative to the FCP window
                                                                                                          if (!Double.IsNaN(leftOffset))
                                                                                                              this.Left = leftOffset;

                                                                                                          // We must delay this call until we have measured the child content
                                                                                                          this.
                                                                                                              EnsureFitsOnScreen(true, false);

                                                                                                          // EnsureFitsOnScreen may adjust size, so sizing is
                                                                                                          // set back to Manual afterwards to stop content
                                                                                                          // changes from resizing the window again.
                                                                                                          this.
                                                                                                              SizeToContent
                                                                                                              =
                                                                                                              SizeToContent
                                                                                                              .
                                                                                                              Manual;

                                                                                                          // The metadata viewer opens only for viewer mode on
                                                                                                          // an internal machine, and is placed directly below
                                                                                                          // this window's left edge after it is shown, when
                                                                                                          // its own size is known.
                                                                                                          if ((this.m_isViewer) &&
                                                                                                              (FCProAppInfo.IsInternalMachine))
                                                                                                          {
                                                                                                              var pmv = new ProfileMetadataViewer
                                                                                                                            {
                                                                                                                                ProfileMetadata = this.Profile.SourceProfile.Metadata,
                                                                                                                                Owner = this
                                                                                                                            };

                                                                                                              pmv.Show();

                                                                                                              pmv.Left =
                                                                                                                  this.Left;
                                                                                                              pmv.Top =
                                                                                                                  this.
                                                                                                                      GetBottom
                                                                                                                      ();
                                                                                                          }
                                                                                                      }),
                                                                                               DispatcherPriority.Normal);
                                                       }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The Inspection Profile which this dialog is using.
        /// </summary>
        public ProfileEditor Profile
        {
            // Returns null whenever the DataContext is not a ProfileEditor, which the many null
            // checks on Profile guard against.
            get { return this.DataContext as ProfileEditor; }
            // Setting the same instance again does nothing; a new model first has every zone view
            // of the old one removed and its handlers detached, so events from the old model no
            // longer touch this window.
            set
            {
                if (this.DataContext != value)
                {
                    if (this.Profile != null)
                    {
                        // With NumberOfZones equal to Zones.Count, doubling makes the change in
                        // profile_NumZonesChanged equal to minus the count; e.g. 3 zones gives
                        // prev 6 and a change of 3 - 6 = -3, removing three tabs and rings.
                        this.prevNumZones = this.Profile.Zones.Count * 2; // assume we're removing all zones
                        this.profile_NumZonesChanged();

                        this.Profile.PropertyChanged -= this.profile_PropertyChanged;
                        this.Profile.PreviewDisableAvancedCriteria -= this.profile_PreviewDisableAdvancedCriteria;
                        this.Profile.Closed -= this.profile_Closed;
                    }

                    this.DataContext = value;
                    // Starting from zero makes the change equal to the new model's NumberOfZones,
                    // so every zone gets a tab and ring.
                    this.prevNumZones = 0; // set to zero, because we want to add all zones (probably 2)
                    this.profile_NumZonesChanged();
                    // Run once here so control enablement matches the new model's fiber type
                    // before any FiberType change event arrives.
                    this.profile_FiberTypeChanged();

                    // These handlers are removed again when another model is assigned.
                    value.PropertyChanged += this.profile_PropertyChanged;
                    value.PreviewDisableAvancedCriteria += this.profile_PreviewDisableAdvancedCriteria;
                    value.Closed += this.profile_Closed;

                    // If a new Profile was constructed from an existing one, then we need to get the summary table built now
                    if (this.Profile.HasAdvancedCriteria)
                    {
                        ((ProfileSummaryTable)this.profTblContainer.Child).HideAdvancedCriteria = true;
                    }

                    // The strength threshold is shown only in this edition; okayCancelBtn_Click
                    // writes the edited text back into the property bag.
                    if (FCProEnvironment.IsScratchArtifactEdition)
                    {
                        object val = this.Profile.SourceProfile.GetFromPropertyBag("StrengthThreshold");
                        if (val != null)
                        {
                            this.strengthThresholdTxtBlk.Text = val.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Events from the model are routed by property name; names not listed here are ignored.
        /// </summary>
        private void profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NumberOfZones":
                    this.profile_NumZonesChanged();
                    break;

                case "FiberType":
                    this.profile_FiberTypeChanged();
                    break;

                // The summary table lives either in the detached summaryWindow or inline in
                // profTblContainer; this case empties whichever host is active before the shared
                // code below puts a fresh table in it.
                case "HasAdvancedCriteria":
                    if (this.summaryWindow != null)
                    {
                        this.summaryWindow.Content = null;
                        this.summaryWindow.SizeToContent = SizeToContent.WidthAndHeight;
                    }
                    else
                    {
                        this.profTblContainer.Child = null;
                    }

                    // Fall-through
                    goto case "HasPitChipCriteria";

                case "HasDirtCriteria":
                case "HasPitChipCriteria":
                    // A new ProfileSummaryTable is created so it picks up the changed criteria
                    // set; it takes its data from the inherited DataContext.
                    if (this.summaryWindow != null)
                    {
                        this.summaryWindow.Content = new ProfileSummaryTable();
                    }
                    else
                    {
                        this.profTblContainer.Child = new ProfileSummaryTable();
                    }

                    break;
            }
        }

        /// <summary>
        /// The two bend-loss fiber types disable core-diameter entry and every scratch-related
        /// control; any other fiber type re-enables all of them.
        /// </summary>
        private void profile_FiberTypeChanged()
        {
            bool isBendingLoss = (this.Profile.FiberType == FiberType.BendLossDatacenter
                || this.Profile.FiberType == FiberType.BendLossFieldRecorder);

            this.coreDiameterBtnGrp.IsEnabled = !isBendingLoss;
            this.coreDiameterTxtBx.IsEnabled = !isBendingLoss;

            // Scratch searching is turned off in the model as well, so a bend-loss profile cannot
            // keep scratch flags set while the controls that change them are disabled.
            if (isBendingLoss)
            {
                this.Profile.FindScratches = false;
                this.Profile.FindDarkScratches = false;
            }
            
            // Scratch Detect Controls
            this.findScratchesChkBx.IsEnabled = !isBendingLoss;
            this.findScratchesTxtBlk.IsEnabled = !isBendingLoss;

            // Scratch Detect Sensitivity Sliders
            this.overalInspCritGrpBx.IsEnabled = !isBendingLoss;
            this.cladPitSensSldr.IsEnabled = !isBendingLoss;
            this.cladPitSensTxtBlk.IsEnabled = !isBendingLoss;
            this.ferrDirtSensSldr.IsEnabled = !isBendingLoss;
            this.ferrDirtSensTxtBlk.IsEnabled = !isBendingLoss;
            this.scratchSensSldr.IsEnabled = !isBendingLoss;
            this.scratchSensTxtBlk.IsEnabled = !isBendingLoss;
        }

        /// <summary>
        /// Adds or removes ring/tab pairs to move from prevNumZones to NumberOfZones; zone i goes
        /// to tab i + 1 because tab 0 is the setup tab.
        /// </summary>
        private void profile_NumZonesChanged()
        {
            int zoneCountChange = this.Profile.NumberOfZones - this.prevNumZones;
            if (zoneCountChange > 0)
            {
                // Growing from 2 to 3 zones adds only Zones[2], creating a ring and a tab at index
                // 3; existing zone tabs are kept.
                for (int i = this.prevNumZones; i < this.Profile.NumberOfZones; ++i)
                {
                    this.zonesDiagram.AddZone(this.Profile.Zones[i]);

                    var tabItem = new TabItem();
                    {
                        var zeView = new ZoneEditorView();
                        {
                            zeView.DataContext = this.Profile.Zones[i];
                            zeView.ParentProfile = this.Profile;
                            zeView.ParentTabControl = this.tabControl;
                        }
                        tabItem.Content = zeView;

                        // The header follows the zone's Name one way and is cut to 20 characters
                        // by StringTruncator.
                        tabItem.SetupBinding(HeaderedContentControl.HeaderProperty, this.Profile.Zones[i], "Name",
                                             BindingMode.OneWay, new StringTruncator { MaxLength = 20 });
                    }
                    this.tabControl.Items.Add(tabItem);
                }
            }
            else
            {
                // Shrinking removes from the end, e.g. 3 to 1 removes the last two rings and the
                // last two tabs, so the removed views are the highest-numbered zones.
                for (int i = 0; i < -zoneCountChange; ++i)
                {
                    this.zonesDiagram.RemoveZone();
                    this.tabControl.Items.RemoveAt(this.tabControl.Items.Count - 1);
                }
            }

            this.zonesDiagram.InvalidateVisual();
            // Recorded last so the next change event is measured from the count just built.
            this.prevNumZones = this.Profile.NumberOfZones;
        }

        /// <summary>
        /// Called before the model clears its advanced criteria; choosing Cancel marks the event
        /// handled, which the model reads as a refusal.
        /// </summary>
        private void profile_PreviewDisableAdvancedCriteria(HandleableEventArgs e)
        {
            string message = TranslationTables.Lookup("ClearAdvanceCriteriaWarning");

            if (((IMessageBoxService)Windows.Application.Current).Show(message, "", MessageBoxResponse.OK | MessageBoxResponse.Cancel, MessageBoxType.Informational) == MessageBoxResponse.Cancel)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The model can ask the dialog to close itself; Close here does not set DialogResult or
        /// the commit flag.
        /// </summary>
        private void profile_Closed()
        {
            this.Close();
        }

        private void chooseColorBtn_Click(object sender, RoutedEventArgs e)
        {
            // The exact type check means only a plain Button starting the event opens the picker,
            // not classes derived from Button.
            if ((e.OriginalSource != null) && e.OriginalSource.GetType() == typeof(Button))
            {
                var colorDialog = new ColorPickerDialog();
                colorDialog.Owner = Window.GetWindow(this);

                // The sender's DataContext is the zone's ZoneEditor, so the picker starts from
                // that zone's current outer-diameter color.
                var zoneProp = ((FrameworkElement)sender).DataContext as ZoneEditor;
                colorDialog.Color = zoneProp.OuterDiameterColor.ToMediaColor();
                if (colorDialog.ShowDialog() ?? false)
                {
                    // A newly picked color is inserted at the front of the zone's color list
                    // before being assigned, so the new value is present in the list.
                    zoneProp.AvailableColors.Insert(0, colorDialog.Color.ToDrawingColor());
                    zoneProp.OuterDiameterColor = colorDialog.Color.ToDrawingColor();
                }
            }
        }

        /// <summary>
        /// Tab index minus one gives the zone shown on the diagram; index 0, the setup tab, clears
        /// the selection.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Profile != null)
            {
                int selIndex = this.tabControl.SelectedIndex;
                if (selIndex >= 1)
                {
                    this.zonesDiagram.SelectedZone = this.Profile.Zones[selIndex - 1];
                }
                else
                {
                    this.zonesDiagram.SelectedZone = null;
                }
            }

            // SelectionChanged bubbles up from nested selectors such as each zone view's own tab
            // control, so only changes of this outer tab control run the view-sync code below.
            if (e.Source == this.tabControl)
            {
                // Deferred so SelectedContent already holds the newly selected tab's view.
                this.Dispatcher.BeginInvoke(new Action(() =>
                                                           {
                                                               var selZeView = this.tabControl.SelectedContent as ZoneEditorView;
                                                               if (selZeView != null)
                                                               {
                                                                   if (this.m_prevZone != null)
                                                                   {
                                                                       // Copying the previous zone's sub-tab and expander
                                                                       // state keeps the user on the same page when
                                                                       // switching between zones.
                                                                       selZeView.tabControl.SelectedIndex = this.m_prevZone.tabControl.SelectedIndex;
                                                                       selZeView.contaminationExpander.IsExpanded = this.m_prevZone.contaminationExpander.IsExpanded;
                                                                       selZeView.pitsAndChipsExpander.IsExpanded = this.m_prevZone.pitsAndChipsExpander.IsExpanded;
                                                                       // Removing the handler before the += below means a
                                                                       // zone view that is revisited is not subscribed
                                                                       // twice.
                                                                       selZeView.tabControl.SelectionChanged -= this.zoneTabControl_SelectionChanged;
                                                                   }

                                                                   this.m_prevZone = selZeView;
                                                                   selZeView.tabControl.SelectionChanged += this.zoneTabControl_SelectionChanged;

                                                                   var zEditor = selZeView.DataContext as ZoneEditor;
                                                                   if (zEditor != null)
                                                                   {
                                                                       // Expanders are forced open when the zone has the
                                                                       // matching criteria, overriding the state copied
                                                                       // above.
                                                                       if (zEditor.HasPitChipCriteria)
                                                                           selZeView.pitsAndChipsExpander.IsExpanded = true;

                                                                       if (zEditor.HasDirtCriteria)
                                                                           selZeView.contaminationExpander.IsExpanded = true;

                                                                       // Sub-tab 0 is not left selected for a zone whose
                                                                       // IsScratchesEnabled is false; sub-tab 1 is chosen
                                                                       // instead.
                                                                       if (!zEditor.IsScratchesEnabled && selZeView.tabControl.SelectedIndex == 0)
                                                                           selZeView.tabControl.SelectedIndex = 1;
                                                                   }

                                                                   // The diagram draws the exclusion zone only while a
                                                                   // zone's sub-tab 2 is selected;
                                                                   // zoneTabControl_SelectionChanged keeps this in step
                                                                   // afterwards.
                                                                   this.zonesDiagram.ShowExclusionZone = (selZeView.tabControl.SelectedIndex == 2);
                                                               }
                                                           }));
            }
        }

        /// <summary>
        /// Subscribed only on the zone view last selected, so sub-tab changes update the
        /// exclusion-zone display of the zone currently shown.
        /// </summary>
        void zoneTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selZeView = this.tabControl.SelectedContent as ZoneEditorView;
            if (selZeView != null)
            {
                this.zonesDiagram.ShowExclusionZone = (selZeView.tabControl.SelectedIndex == 2);
            }
        }

        private void maxNumScratchesNumBx_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var numTxtBx = (Control)sender;
            // Runs on every enable change, but only the switch to disabled writes the value, and
            // only when a model is loaded.
            if (!numTxtBx.IsEnabled && this.Profile != null)
            {
                // Max Num Scratches is redundant with Max Length when Oper+Focus = Scratches Only
                // but for backwards-compatibility we don't want to remove this value,
                // so just set it to be infinite.
                this.Profile.MaximumNumScratches.Value = int.MaxValue;
            }
        }

        private void areaSumAbsRadBtn_Checked(object sender, RoutedEventArgs e)
        {
            var thisRadBtn = (RadioButton)sender;
            var oper_crit = thisRadBtn.DataContext as ZoneEditor;
        }

        /// <summary>
        /// Marking the preview event handled stops the mouse press before the control sees it, so
        /// read-only profiles cannot be changed by clicking.
        /// </summary>
        private void ctrl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Profile != null)
                e.Handled = this.Profile.IsReadOnly;
        }

        /// <summary>
        /// Non-null only while the summary table is shown in its own window; the table is then
        /// absent from profTblContainer.
        /// </summary>
        private ProfileSummaryWindow summaryWindow;

        /// <summary>
        /// A second click only brings the open summary window forward rather than creating another.
        /// </summary>
        private void expandProfTblBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.summaryWindow != null)
            {
                this.summaryWindow.Activate();
            }
            else
            {
                this.summaryWindow = new ProfileSummaryWindow();
                {
                    // The inline table is dropped and a new one made for the window, which shares
                    // this dialog's DataContext and so shows the same model.
                    this.profTblContainer.Child = null;
                    this.summaryWindow.Content = new ProfileSummaryTable();
                    this.summaryWindow.DataContext = this.DataContext;
                    this.summaryWindow.SizeToContent = SizeToContent.WidthAndHeight;
                    this.summaryWindow.Owner = this;
                    this.summaryWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.summaryWindow.CanMaximize = false;
                    this.summaryWindow.CanMinimize = false;
                    this.summaryWindow.ShowInTaskbar = false;
                }

                // Manual sizing keeps the dialog from shrinking when the inline table is removed.
                this.SizeToContent = SizeToContent.Manual;
                this.expandProfTblBtn.Hide();

                this.summaryWindow.Closed += (o, a) =>
                                                 {
                                                     // The table returns inline only if the setup tab is
                                                     // selected when the window closes; the field is
                                                     // cleared in every case so the next click makes a
                                                     // new window.
                                                     if (this.tabControl.SelectedIndex == 0)
                                                     {
                                                         var child = this.summaryWindow.Content as UIElement;
                                                         this.summaryWindow.Content = null;
                                                         this.expandProfTblBtn.Show();
                                                         this.profTblContainer.Child = child;
                                                     }

                                                     this.summaryWindow = null;
                                                 };
                this.summaryWindow.Show();
            }
        }

        /// <summary>
        /// Checks run in order and the first failure wins: empty name (only after OK), name already
        /// in use, character limit, then UTF-8 byte limit; read-only profiles or no model pass
        /// without checks.
        /// </summary>
        private void nameTxtBx_ValidationCallback(object sender, ValidationRuleCallbackArgs e)
        {
            e.Result = ValidationResult.ValidResult;

            if (this.Profile != null && !this.Profile.IsReadOnly)
            {
                string name = e.Value as string;
                if (this._validateHasName && name.IsNullOrWhiteSpace())
                {
                    e.Result = new ValidationResult(false, TranslationTables.Lookup("NoProfileNameMessage"));
                }
                else if (!this.Profile.CheckName(e.Value as string))
                {
                    e.Result = new ValidationResult(false, TranslationTables.Lookup("ProfileNameExistsMessage"));
                }
                else if ((this.profNameTxtBx.MaxLength > 0) && (name.Length >= this.profNameTxtBx.MaxLength))
                {
                    // The translated message uses a "{#}" marker, which is turned into "{0}" so
                    // string.Format can insert the limit.
                    e.Result = new ValidationResult(false, string.Format(TranslationTables.Lookup("NameTooLongError").Replace("{#}", "{0}"), this.profNameTxtBx.MaxLength));
                }
                else if (Encoding.UTF8.GetByteCount(name) > this.Profile.NameMaxByteCount)
                {
                    e.Result = new ValidationResult(false, "The name is too long.".Localize());
                }
            }
        }

        /// <summary>
        /// Accepts any value that is not a double, such as a failed conversion, and rejects doubles
        /// outside 25 to 16000 inclusive.
        /// </summary>
        private void ferruleDiam_ValidationCallback(object sender, ValidationRuleCallbackArgs e)
        {
            e.Result = ValidationResult.ValidResult;
            if (e.Value != null && e.Value is double)
            {
                double ferruleDiam = (double)e.Value;

                const double minDiameter = 25;
                const double maxDiameter = 16000;

                if (ferruleDiam < minDiameter || ferruleDiam > maxDiameter)
                {
                    e.Result = new ValidationResult(false, "Enter a value between {#1} and {#2}".Localize(minDiameter, maxDiameter));
                }
            }
        }

        /// <summary>
        /// Handles both buttons; e.Handled doubles as a "stay open" flag, set whenever a validation
        /// step fails.
        /// </summary>
        private void okayCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            bool okay = (sender == this.okayBtn);
            if (okay && this.Profile != null && !this.Profile.IsReadOnly)
            {
                // Enabling the empty-name check and pushing the text to the source forces the name
                // rule to run again now, even if the user never edited the field.
                this._validateHasName = true;
                profNameTxtBx.GetBindingExpression(PoppableTextBox.TextProperty).UpdateSource();
                var error1 = Validation.GetErrors(profNameTxtBx).Select(er => er.ErrorContent.TryToString()).FirstOrDefault();
                if (error1 != null)
                {
                    e.Handled = true;
                    tabControl.SelectedIndex = 0;
                    // Focus is queued at Background priority so it happens after the tab switch to
                    // the setup page has been rendered.
                    this.Dispatcher.BeginInvoke(new Action(() => profNameTxtBx.FocusTextBox()), DispatcherPriority.Background);
                }
                else
                {
                    error1 = Validation.GetErrors(_ferruleDiam).Select(er => er.ErrorContent.TryToString()).FirstOrDefault();

                    if (error1 != null)
                    {
                        e.Handled = true;
                        tabControl.SelectedIndex = 0;
                        this.Dispatcher.BeginInvoke(new Action(() => _ferruleDiam.Focus()), DispatcherPriority.Background);
                    }
                    else
                    {
                        // The first zone reporting an error is shown; its tab is the zone index
                        // plus one.
                        ZoneEditor errZone = Profile.Zones.FirstOrDefault(z => z.Error != null);
                        if (errZone != null)
                        {
                            e.Handled = true;
                            var zoneIndex = this.Profile.Zones.IndexOf(errZone);
                            this.tabControl.SelectedIndex = zoneIndex + 1; // to account for setup tab being zero
                            var message = errZone.Error;
                            // Errors whose key starts with "ExclusionZone" belong to sub-tab 2 of
                            // the zone view, which is selected so the failing field is visible.
                            if (errZone.ErrorKey != null && errZone.ErrorKey.StartsWith("ExclusionZone"))
                            {
                                var sel = this.tabControl.SelectedItem as TabItem;
                                if (sel != null)
                                {
                                    var zeView = sel.Content as ZoneEditorView;
                                    if (zeView != null)
                                    {
                                        zeView.tabControl.SelectedIndex = 2;
                                    }
                                }
                            }

                            this.Dispatcher.BeginInvoke(new Action(() =>
                                                                       {
                                                                           // The control to focus is found by matching its
                                                                           // validation error text to the zone's error message;
                                                                           // when none matches, nothing gets focus.
                                                                           var erCtrl =
                                                                               tabControl.VisualChildren().OfType
                                                                                   <Control>().FirstOrDefault(
                                                                                       c =>
                                                                                       Validation.GetErrors(c).
                                                                                           FirstOrDefault(
                                                                                               er =>
                                                                                               er.ErrorContent.
                                                                                                   TryToString() == message)
                                                                                           != null);
                                                                           if (erCtrl != null)
                                                                               erCtrl.Focus();
                                                                       }),
                                                        DispatcherPriority.Background);
                        }
                        else
                        {
                            if (FCProEnvironment.IsScratchArtifactEdition)
                            {
                                // The value is stored only if the text parses as a double; empty
                                // or unparsable text leaves the property bag unchanged.
                                double val = double.MaxValue;
                                if (!MiscUtils.IsNullOrEmpty(this.strengthThresholdTxtBlk.Text) && double.TryParse(this.strengthThresholdTxtBlk.Text, out val))
                                {
                                    this.Profile.SourceProfile.PutInPropertyBag("StrengthThreshold", val);
                                }
                            }
                            // Reached only when name, ferrule and all zones pass, and only for an
                            // editable profile.
                            this._commitChanges = true;
                        }
                    }
                }
            }

            // Cancel always closes with DialogResult false; OK closes with DialogResult true
            // unless a check above kept the dialog open.
            if (!e.Handled)
            {
                this.DialogResult = okay;
                this.Close();
            }
        }

        /// <summary>
        /// The password dialog stays open until its verify callback returns true, which requires a
        /// non-empty entry that equals the verify field.
        /// </summary>
        private void addPasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            var pasDlg = new PasswordDialog();
            {
                pasDlg.ShowVerifyField = true;
                pasDlg.MessageText = "Profile/NewPassword".Localize();
                pasDlg.Owner = this;
                pasDlg.CustomVerifyCallback = () =>
                                                  {
                                                      bool okay = true;
                                                      if (pasDlg.EnteredPassword.IsNullOrEmpty())
                                                      {
                                                          ((IMessageBoxService)Windows.Application.Current).Show("EmptyPasswordError".Localize(), "", MessageBoxResponse.OK, MessageBoxType.Error);
                                                          okay = false;
                                                      }
                                                      else if (pasDlg.EnteredPassword != pasDlg.VerifyPassword)
                                                      {
                                                          ((IMessageBoxService)Windows.Application.Current).Show("UnmatchedPasswordError".Localize(), "", MessageBoxResponse.OK, MessageBoxType.Warning);
                                                          okay = false;
                                                      }

                                                      return okay;
                                                  };
            }

            if (pasDlg.ShowDialog() == true)
            {
                MD5 md5 = MD5.Create();
                // The password's UTF-16 bytes are hashed and the 16-byte digest is stored as 24
                // characters of Base64 text; the model is unchanged if the dialog is cancelled.
                byte[] rawHash = md5.ComputeHash(Encoding.Unicode.GetBytes(pasDlg.EnteredPassword));
                this.Profile.PasswordHash = Convert.ToBase64String(rawHash);
            }
        }

        private void removePasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the hash removes the password, and the profile's name is also dropped from
            // the shared "UnlockedProfiles" list when that list exists in the runtime scope.
            this.Profile.PasswordHash = string.Empty;
            if ((this._runtimeProperties != null) && this._runtimeProperties.IsPropertySet<List<string>>("UnlockedProfiles"))
            {
                this._runtimeProperties.GetProperty<List<string>>("UnlockedProfiles").Remove(this.Profile.Name);
            }
        }

        #region ResizeWindow
        /// <summary>
        /// Widens the window by the specified amount
        /// </summary>
        public double ChangeWidth(double delta)
        {
            // Width never goes below 600 and the change actually applied is returned, e.g.
            // ActualWidth 700 with delta -200 gives 500, clamped to 600, returning -100.
            double newWidth = this.ActualWidth + delta;
            newWidth = Math.Max(newWidth, 600);
            double dWidth = newWidth - this.ActualWidth;

            this.Width = newWidth;
            return dWidth;
        }

        /// <summary>
        /// Heightens the window by the specified amount
        /// </summary>
        public double ChangeHeight(double delta)
        {
            // Same clamping as ChangeWidth with a 400 floor, e.g. ActualHeight 450 with delta -100
            // gives 350, clamped to 400, returning -50.
            double newHeight = this.ActualHeight + delta;
            newHeight = Math.Max(newHeight, 400);
            double dHeight = newHeight - this.ActualHeight;

            this.Height = newHeight;
            return dHeight;
        }
        #endregion
        #region WindowHandle

        /// <summary>
        /// The Win32 window handle exists only once the HwndSource is created, so Handle is read
        /// here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Set Other Needed Values
            base.OnSourceInitialized(e);

            // Gets Handle On Window
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            Handle = hwndSource.Handle;
        }

        /// <summary>
        /// Gets the handle of A WPF window
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Blocks any actions done to the window if true
        /// </summary>
        public bool BlockUserInput { get; set; }
        #endregion

        /// <summary>
        /// Root grid width at the moment content was moved into the scroll viewer; used to decide
        /// when to move it back.
        /// </summary>
        private double triggerWidth;

        /// <summary>
        /// Two states switch here: content inside nonScroller, stretching with the window, or
        /// inside scrollViewer with a fixed right column so it scrolls instead of squeezing the
        /// zones view.
        /// </summary>
        private void rootGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            // (0) if ZV hits it's min width
            //  && window is resizing (j/c Clear Profiles button get clicked)
            //  && the content isn't following it's container
            // then resize root grid so that the content won it's needed space
            if ((this._zonesView.ActualWidth <= this._zonesView.MinWidth) && (e.WidthChanged) && (this.nonScroller.Child != null))
            {
                // The right column is frozen at its current pixel width before the content moves,
                // so the content keeps the space it needs.
                this.triggerWidth = this.rootGrid.ActualWidth;
                this.rightColumn.Width = new GridLength(this.rightColumn.ActualWidth, GridUnitType.Pixel);
                this.nonScroller.Child = null;
                this.scrollViewer.Content = this.content;
            }
            // (1) so long as we think the ZV is hitting it's min width in the future
            //  && the window is enlarging (i.e., user started re-sizing)
            //  && the content is NOT attached to the container
            // then restore it's relationship w/the window
            else if ((this.rootGrid.ActualWidth > (this.triggerWidth + 10.0f)) && (e.WidthChanged) && (this.nonScroller.Child == null))
            {
                this.scrollViewer.Content = null;
                this.nonScroller.Child = this.content;
                // Star sizing lets the right column follow the window again.
                this.rightColumn.Width = new GridLength(1.0, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Loads a profile file into the open dialog through the Profile setter, which rebuilds
        /// every zone tab; any exception from loading is caught and the current profile and title
        /// are kept.
        /// </summary>
        private void openFileMI_Click(object sender, RoutedEventArgs e)
        {
            if (FileDialogs.OpenFile())
            {
                try
                {
                    var profile = new InspectionProfile(FileDialogs.SelectedPath);
                    this.Profile = new ProfileEditor(profile);
                    bool isNew = (this.Profile.SourceProfile.GetFromPropertyBag("NewUID") != null);
                    // Same title format as ShowAsViewer: name, UID as 16 hex digits, and " (new)"
                    // when the "NewUID" bag entry exists.
                    this.Title = string.Format("{0} {{UID = {1:X16}{2}}}", Profile.Name, Profile.SourceProfile.UID, isNew ? " (new)" : "");
                }
                catch { }
            }
        }

        /// <summary>
        /// Used to truncate string lengths for display
        /// </summary>
        [ValueConversion(typeof(string), typeof(string))]
        class StringTruncator : IValueConverter
        {
            /// <summary>
            /// Maximum length of the displayed text, including the three-character "..." suffix.
            /// </summary>
            public int MaxLength { get; set; }

            /// <summary>
            /// Non-string values become null, strings at or under MaxLength pass unchanged, and
            /// longer ones are cut.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string str = value as string;
                if ((str != null) && (str.Length > this.MaxLength))
                {
                    // With MaxLength 20, a 25-character name becomes its first 17 characters plus
                    // "...", 20 characters in all.
                    str = str.Substring(0, this.MaxLength - 3) + "...";
                }
                return str;
            }

            /// <summary>
            /// The converter is used only on one-way header bindings, so converting back is never
            /// needed.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
