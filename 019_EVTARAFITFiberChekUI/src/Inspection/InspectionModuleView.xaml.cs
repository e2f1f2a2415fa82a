/*
 * Hosts the inspection tab: the constructor wires the view into the region manager and the
 * container, adds a tab button, and subscribes to setup-closed, go-live and language-changed
 * events. Assigning Model makes the selector the DataContext and hooks its calibration, profile
 * and microscope collections; their changes queue background refreshes of the combo boxes or pick
 * a microscope. Each layout measure pass feeds ComputeDesiredWrapping, the DesiredWrapping setter
 * debounces changes with a timer, ActualWrapping queues DoLayout, and DoLayout animates the image
 * controls tile between a single row and a second row. Tile widths are restored from the view
 * settings on Loaded and saved back on Unloaded and on window close, and report windows are opened
 * on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Regions;
using log4net;

using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using CommonEvents = EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons.Threading;

using EVTARA.FIT.Analytics;

using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.Inspection;
using Inspection = EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EventIDs = EVTARA.FIT.FiberChek.Application.EventIDs;
using AutomationProperties = System.Windows.Automation.AutomationProperties;
using EVTARA.FIT.FiberChek.UI.FiberView;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    using System.Collections.Specialized;
    using Microsoft.Practices.Prism.Events;
    using EVTARA.FIT.FiberChek.Services;
    using Window = System.Windows.Window;

	/// <summary>
	/// Interaction logic for InspectionModuleView
	/// </summary>
    public partial class InspectionModuleView : UserControl, ITabView, IReportViewer, INotifyPropertyChanged
    {
        #region Event Declarations

        /// <summary>
        /// Raised only through NotifyPropertyChanged, which the Model setter calls with "Model".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised from tabButton_PreviewClick; a subscriber that sets Cancel stops the tab button
        /// click.
        /// </summary>
        public event CancelEventHandler PreviewSelected;

        #endregion

        #region Fields

        /// <summary>
        /// Created in the constructor and added to the "ModuleViewSelectors" region; its visibility
        /// follows IsHidden and its text is localized again on language change.
        /// </summary>
        private TabButton _myTabButton;
        /// <summary>
        /// Holds the persisted tile widths; a NaN or non-positive value counts as "not stored" and
        /// is ignored by this_Loaded.
        /// </summary>
        private IInspectionView _viewSettings;
        private IReporting _reportingSettings;
        /// <summary>
        /// Set in this_Loaded, so it is null until the first Loaded and the report windows then use
        /// their default placement.
        /// </summary>
        private Window _myWindow;
        private List<ReportViewerWindow> _reportViewers;
        private PrintService _printService;
        private INotificationService _noteSvc;
        private IMessageBoxService _msgBoxSvc;
        private IThreadMarshaller _threadMarshaller;
        private ITabsViewModel _tabsViewModel;
        /// <summary>
        /// Static, so all instances share one logger, created by whichever constructor runs first.
        /// </summary>
        private static ILogger Logger;
        private bool _isHidden;
        /// <summary>
        /// One-shot debounce for wrapping changes, created in InitWrappingMembers with a 300 ms
        /// interval.
        /// </summary>
        private DispatcherTimer _delayTimer;

        #endregion
        
        #region Methods

        /// <summary>
        /// Runs the handlers synchronously on the calling thread before returning.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            // Note: copy the event because subscribers can change it by unsubscribing 
            // during the call; holds reference to methods not subscribers.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName)); // synchronous!
            }
        }
        
        #endregion

        #region Constructors & Dtors

        /// <summary>
        /// Starts at MinValue, so the first wrapping change is always more than 1000 ms "after" the
        /// last one and is applied at once.
        /// </summary>
        System.DateTime _lastWrappingChangeTime = DateTime.MinValue;

        /// <summary>
        /// The region manager is attached to this control before InitializeComponent, and to the
        /// XAML-created region hosts right after it, since those fields only exist once
        /// InitializeComponent has run.
        /// </summary>
        public InspectionModuleView(IUnityContainer container, IRegionManager regionManager, IEventScope eventScope, ILoggerFactory loggerFactory,
            IInspectionView viewSettings, IReporting reportingSettings, PrintService printService, INotificationService noteSvc, IMessageBoxService msgBoxSvc)
        {
            ReferenceCounter.AddReference(this);

            // Only the first instance creates the shared logger; later constructors reuse it.
            if (Logger == null)
            {
                Logger = loggerFactory.CreateLogger("InspectionModuleView");
            }

			RegionManager.SetRegionManager(this, regionManager);

            InitializeComponent();

            RegionManager.SetRegionManager(_testControlsHost, regionManager);
            RegionManager.SetRegionManager(_opmSmallViewHost, regionManager);
            // The fiber view is initialized with the container, then added as an IFiberView
            // implementation and registered as the IZoomPanView instance, so later resolutions of
            // that interface get this view's control.
            _fiberView.Initialize(container);
            container.Resolve<IInterfaceHub<IFiberView>>().AddImplementation(_fiberView);
            container.RegisterInstance<Automation.Inspection.IZoomPanView>(_fiberView);

            _myTabButton = new TabButton();
            FTreeProps.SetNodeName(_myTabButton.button, "InspectionTabBtn");
            _myTabButton.ButtonContent = "Inspection".Localize();
            _myTabButton.Owner = this;
            _myTabButton.OwnersRegionManager = regionManager;
            _myTabButton.OwnersRegionName = "ModuleViews";
            _myTabButton.SortIndex = 0;
            // The click goes through tabButton_PreviewClick so PreviewSelected subscribers get a
            // chance to cancel it.
            _myTabButton.PreviewClick += tabButton_PreviewClick;

            regionManager.TryAddToRegion("ModuleViewSelectors", _myTabButton);
            AutomationProperties.SetAutomationId(_myTabButton, "InspectionTabBtn");

            // Later resolutions of IFiberViewStatusBar get this view's status bar panel.
            container.RegisterInstance<IFiberViewStatusBar>(_statusBarViewPanel);

            // Both device and software setup closing go to the same handler, which reacts only
            // when the source is a calibrations or profiles setup.
            eventScope.GetEvent<CommonEvents.SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed)
                .AddHandler(OnDeviceSetupClosed);
            eventScope.GetEvent<CommonEvents.SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed)
                .AddHandler(OnDeviceSetupClosed);

            // Going live closes the details window opened by ShowHTML, if one is open.
            eventScope.GetEvent(EventIDs.Window.GoLive).EventRaised += OnGoLive;

            // Get notified if culture changes
            eventScope.Root.GetEvent<CultureInfo>(EventIDs.Application.LanguageChanged).AddHandler(OnLanguageChanged);

            _viewSettings = viewSettings;
            Unloaded += this_Unloaded;
            Loaded += this_Loaded;
            // Creates the animation and the debounce timer that the DesiredWrapping and
            // ActualWrapping setters use; both fields stay null until this runs.
            InitWrappingMembers();

            _reportingSettings = reportingSettings;
            _reportViewers = new List<ReportViewerWindow>();
            _printService = printService;
            _noteSvc = noteSvc;
            _msgBoxSvc = msgBoxSvc;

            // Used by the CanExecute notifier below to get back onto the UI thread.
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

            // When the top bar switches between condensed and full, the image controls region host
            // is moved between two tiles.
            _devModuleView.IsTopBarCondensedChanged += devModuleView_IsCondensedChanged;

            _tabsViewModel = container.Resolve<ITabsViewModel>();

            // Watches the path "Model.SetSelectedConnector.CanExecute"; each change is marshalled
            // to the UI thread and, if the view is loaded, wrapping is recomputed 500 ms later
            // from the last measured _availableSize.
            var cmdCheckNotifier = new PropertyChangeNotifier(this, "Model.SetSelectedConnector.CanExecute");
            cmdCheckNotifier.PropertyChanged += (s, o) =>
            {
                _threadMarshaller.InvokeAsync((Action)(() =>
                {
                    if (IsLoaded)
                        _threadMarshaller.DelayInvoke(() =>
                        {
                            DesiredWrapping = ComputeDesiredWrapping(_availableSize);
                        }, TimeSpan.FromMilliseconds(500));
                }));
            };
            // cmdCheckNotifier is only a local, so it is handed to KeepAliveRefs with this view as
            // owner.
            KeepAliveRefs.Add(this, cmdCheckNotifier);
        }

        /// <summary>
        /// Subscribers get fresh args and only their Cancel value is copied back; with no
        /// subscriber the click's args are left as they are.
        /// </summary>
        private void tabButton_PreviewClick(object sender, CancelEventArgs e)
        {
            if(PreviewSelected != null)
            {
                CancelEventArgs args = new CancelEventArgs();
                PreviewSelected(this, args);
                e.Cancel = args.Cancel;
            }
        }

        /// <summary>
        /// Each stored width is applied only when finite and positive; for example, a NaN saved by
        /// this_Unloaded for a zero-width column leaves the XAML default width in place.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            _myWindow = Window.GetWindow(this);
            _myWindow.Closed += window_Closed;

            if(_viewSettings.CalibrationTileWidth.IsFinite() && _viewSettings.CalibrationTileWidth > 0)
            {
                _calsColumn.Width = new GridLength(_viewSettings.CalibrationTileWidth, GridUnitType.Pixel);
            }
            if (_viewSettings.ProfileTileWidth.IsFinite() && _viewSettings.ProfileTileWidth > 0)
            {
                _profilesColumn.Width = new GridLength(_viewSettings.ProfileTileWidth, GridUnitType.Pixel);
            }
            if (_viewSettings.ConnectorTileWidth.IsFinite() && _viewSettings.ConnectorTileWidth > 0)
            {
                _conDefTile.Width = _viewSettings.ConnectorTileWidth;
            }
            // With no stored left panel width, the width is forced to 176 only when the OS version
            // is below 6.0; otherwise the default from the control stays.
            if (_viewSettings.LeftPanelWidth.IsFinite() && _viewSettings.LeftPanelWidth > 0)
            {
                _devModuleView.LeftColumnWidth = _viewSettings.LeftPanelWidth;
            }
            else
            {
                if (IsWinXP())
                {
                     _devModuleView.LeftColumnWidth = 176;
                }
            }

			// Runs here because SelectMicIfNecessary does nothing while IsLoaded is false.
			SelectMicIfNecessary();
        }

        /// <summary>
        /// Compares the full version with 6.0; for example 5.1 gives true and 6.1 gives false.
        /// </summary>
        private static bool IsWinXP()
        {
            return Environment.OSVersion.Version < new Version(6, 0);
        }

        /// <summary>
        /// Picks a microscope only when the view is loaded, the inspection tab is selected, a model
        /// is set, none is selected and at least one is available. Called from this_Loaded and
        /// after microscopes are added.
        /// </summary>
        private void SelectMicIfNecessary()
        {
            if (IsLoaded && _tabsViewModel.SelectedTab == TabView.Inspection &&
                Model != null && Model.SelectedMicroscope == null && Model.AvailableMicroscopes.Count > 0)
            {
                Model.SelectNextAvailableMicroscope.Execute(executionFlag: true);
           }
        }

        /// <summary>
        /// Detaches the window handler attached in this_Loaded, then saves widths; a column width
        /// of zero or less is saved as NaN so the next this_Loaded skips it, and an invalid
        /// connector tile width leaves the previously stored value untouched.
        /// </summary>
        private void this_Unloaded(object sender, RoutedEventArgs e)
        {
            _myWindow.Closed -= window_Closed;

            _viewSettings.CalibrationTileWidth = _calsColumn.ActualWidth <= 0 ? double.NaN : _calsColumn.ActualWidth;
            _viewSettings.ProfileTileWidth = _profilesColumn.ActualWidth <= 0 ? double.NaN : _profilesColumn.ActualWidth;
            if(_conDefTile.Width.IsFinite() && _conDefTile.Width > 0)
            {
                _viewSettings.ConnectorTileWidth = _conDefTile.Width;
            }
            _viewSettings.LeftPanelWidth = _devModuleView.LeftColumnWidth <= 0 ? double.NaN : _devModuleView.LeftColumnWidth;
        }

        /// <summary>
        /// Performs the same save as this_Unloaded, for when the host window closes while this view
        /// is still loaded.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            _viewSettings.CalibrationTileWidth = _calsColumn.ActualWidth <= 0 ? double.NaN : _calsColumn.ActualWidth;
            _viewSettings.ProfileTileWidth = _profilesColumn.ActualWidth <= 0 ? double.NaN : _profilesColumn.ActualWidth;
            if (_conDefTile.Width.IsFinite() && _conDefTile.Width > 0)
            {
                _viewSettings.ConnectorTileWidth = _conDefTile.Width;
            }
            _viewSettings.LeftPanelWidth = _devModuleView.LeftColumnWidth <= 0 ? double.NaN : _devModuleView.LeftColumnWidth;
        }

        /// <summary>
        /// Queued at Background priority, so the refresh runs after higher-priority dispatcher
        /// work; for either setup type, only the two profile combo boxes are refreshed.
        /// </summary>
        private void OnDeviceSetupClosed(CATEventArgs<CommonEvents.SetupCloseEventArgs> e)
        {
			if (e.Arg.Source is ICalibrationsSetup || e.Arg.Source is IProfilesSetupBase)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateCmbBxBindings(_profCmbBx);
                    UpdateCmbBxBindings(_profCmbBx2);
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Forces the Text bindings to read their sources again: first the selection box TextBlock
        /// named "SelectionBox_TextBlock", then the first TextBlock inside each item container.
        /// Items whose container has not been generated return null and are skipped.
        /// </summary>
        private void UpdateCmbBxBindings(ComboBox cmbBx)
        {
            var tb = cmbBx.FindVisualChild<TextBlock>(t => t.Name == "SelectionBox_TextBlock");
            if (tb != null)
            {
                var bindingExpression = BindingOperations.GetBindingExpression(tb, TextBlock.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateTarget();
                }
            }

            for (int i = 0; i < cmbBx.Items.Count; ++i )
            {
                var container = cmbBx.ItemContainerGenerator.ContainerFromIndex(i);
                if (container != null)
                {
                    tb = container.FindVisualChild<TextBlock>();
                    if (tb != null)
                    {
                        var bindingExpression = BindingOperations.GetBindingExpression(tb, TextBlock.TextProperty);
                        if (bindingExpression != null)
                        {
                            bindingExpression.UpdateTarget();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Coalesces bursts: many calibration changes before the queued refresh runs queue only one
        /// refresh, and the flag is cleared inside that refresh so later changes queue again.
        /// </summary>
        private bool _updateCalsCmbBxPending = false;
        private void cals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_updateCalsCmbBxPending)
            {
                _updateCalsCmbBxPending = true;
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateCmbBxPseudoBindings(_calibrationsCmbBx);
                    UpdateCmbBxPseudoBindings(_calibrationsCmbBx2);
                    _updateCalsCmbBxPending = false;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        /// <summary>
        /// Same coalescing as for calibrations, for the two profile combo boxes.
        /// </summary>
        private bool _updateProfsCmbBxPending = false;
        private void profs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_updateProfsCmbBxPending)
            {
                _updateProfsCmbBxPending = true;
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateCmbBxPseudoBindings(_profCmbBx);
                    UpdateCmbBxPseudoBindings(_profCmbBx2);
                    _updateProfsCmbBxPending = false;
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Refreshes the target of the combo box's PseudoBinder binding, if it has one; otherwise
        /// the combo box is left unchanged.
        /// </summary>
        private void UpdateCmbBxPseudoBindings(ComboBox cmbBx)
        {
            var binding = PseudoBinder.GetBinding(cmbBx);
            if (binding != null)
            {
                binding.UpdateTarget();
            }
        }

        /// <summary>
        /// Only Add actions with at least one new item trigger a check; removals and resets do not.
        /// The check is queued, so it runs after this handler has returned.
        /// </summary>
        private void mics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
					SelectMicIfNecessary();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Marked for Unity property injection. DataContext is the backing store, so the getter's
        /// cast throws if DataContext holds a non-null value of another type.
        /// </summary>
        [Dependency]
        public IMPCSelector Model
        {
            get { return (IMPCSelector)DataContext; }
            set 
            { 
                DataContext = value;

                NotifyPropertyChanged("Model");

                // Handlers are attached only to collections that implement
                // INotifyCollectionChanged; the other collections get no automatic combo box
                // refresh or microscope selection.
                if (value != null)
                {
                    var notifier = Model.AvailableCalibrations as INotifyCollectionChanged;
                    if (notifier != null)
                        notifier.CollectionChanged += cals_CollectionChanged;
                    notifier = Model.AvailableProfiles as INotifyCollectionChanged;
                    if (notifier != null)
                        notifier.CollectionChanged += profs_CollectionChanged;
                    notifier = Model.AvailableMicroscopes as INotifyCollectionChanged;
                    if (notifier != null)
                        notifier.CollectionChanged += mics_CollectionChanged;
                }
            }
        }
        
        /// <summary>
        /// Setting the same value does nothing; a change collapses or shows both this view and its
        /// tab button together.
        /// </summary>
        public bool IsHidden
        {
            get { return this._isHidden; }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;

                    // hide or show the module and it's button
                    if (_isHidden)
                    {
                        Visibility = Visibility.Collapsed;
                        _myTabButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Visibility = Visibility.Visible;
                        _myTabButton.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        
        /// <summary>
        /// Re-localizes the tab button text for the new culture.
        /// </summary>
        void OnLanguageChanged(CATEventArgs<CultureInfo> args)
        {
            _myTabButton.ButtonContent = "Inspection".Localize();
        }
        
        /// <summary>
        /// The host is removed from one tile before it is put in the other, because a WPF element
        /// can have only one logical parent at a time; the new state is then reported to the
        /// activity monitor as "true" or "false".
        /// </summary>
        void devModuleView_IsCondensedChanged(object sender, EventArgs e)
        {
            if (_devModuleView.IsTopBarCondensed)
            {
                _imageControlsTile.Content = null;
                _condensedImageControlsTile.Child = _imageControlsRegionHost;
            }
            else
            {
                _condensedImageControlsTile.Child = null;
                _imageControlsTile.Content = _imageControlsRegionHost;
            }

            var dict = new Dictionary<string, string>();
            dict.Add("isCondensed", _devModuleView.IsTopBarCondensed?"true":"false");
            ActivityMonitor.Instance.TrackEvent("Other", "Top Bar Condensed", dict);
        }

        /// <summary>
        /// Measured from the status bar panel, not from the whole control.
        /// </summary>
        public Size ActualSize
        {
            get { return new Size(_statusBarViewPanel.ActualWidth, _statusBarViewPanel.ActualHeight); }
        }

        /// <summary>
        /// Fixed at 320 by 240.
        /// </summary>
        public Size MinimumSize
        {
            get { return new Size(320,240); }
        }

        public bool IsSelected
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// _desiredWrapping is the latest computed wish; _actualWrapping is the layout currently
        /// applied, which follows it only after debouncing.
        /// </summary>
        bool _desiredWrapping = false;
        bool _actualWrapping = false;
        DoubleAnimation _animation;
        /// <summary>
        /// Set by DoLayout and run once by animation_Completed, which then clears it.
        /// </summary>
        Action _animationCompletedAction = null;
        /// <summary>
        /// The height animation lasts 200 ms and the debounce lasts 300 ms.
        /// </summary>
        void InitWrappingMembers()
        {
            _animation = new DoubleAnimation();
            _animation.Completed += animation_Completed;
            _animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            _delayTimer = new DispatcherTimer();
            _delayTimer.Interval = TimeSpan.FromMilliseconds(300);
            _delayTimer.Tick += delayTimer_Tick;
        }
        /// <summary>
        /// The last size given to the measure override; splitter drags, thumb drags, the CanExecute
        /// notifier and ComputeRow1Height reuse it.
        /// </summary>
        Size _availableSize;
        /// <summary>
        /// Captured in DoLayout just before wrapping, while the profile tile still sits in its own
        /// column.
        /// </summary>
        double _profColumnWidthBeforeWrap;
        double _profCmbBxWidthBeforeWrap;
        /// <summary>
        /// Records the offered size, updates the wrapping wish, runs the base measure and then
        /// reports a width of 0 with the base height, so this element asks its parent for no width.
        /// </summary>
        void lcc_OnMeasureOverride(object sender, LayoutCallbackEventArgs e)
        {
            _availableSize = e.InputSize;
            DesiredWrapping = ComputeDesiredWrapping(_availableSize);
            var two = e.BaseLayoutOverride(_availableSize);
            e.OutputSize = new Size(0, two.Height);
            e.Handled = true;
        }
        /// <summary>
        /// Compute whether we want to wrap
        /// </summary>
        bool ComputeDesiredWrapping(Size availableSize)
        {
            // Measuring with an unbounded width gives the image controls tile's natural single-row
            // width.
            var tmpSize = new Size(double.MaxValue, availableSize.Height);
            _imageControlsTile.Measure(tmpSize);
            double unWrappedWidth = 0.0;
            // While wrapped, the profile tile spans two columns, so the width saved before
            // wrapping is used in place of the current column width. Example: 200 + 150 + 180 +
            // 400 = 930 against 900 available gives true.
            if (!_actualWrapping) {
                unWrappedWidth = _calsColumn.ActualWidth + _conDefColumn.ActualWidth + _profilesColumn.ActualWidth + _imageControlsTile.DesiredSize.Width;
            }
            else {
                unWrappedWidth = _calsColumn.ActualWidth + _conDefColumn.ActualWidth + _profColumnWidthBeforeWrap + _imageControlsTile.DesiredSize.Width;
            }
            return unWrappedWidth > availableSize.Width;
        }
        /// <summary>
        /// A change more than 1000 ms after the previous one is applied at once; otherwise the 300
        /// ms timer restarts. Example: a flip at 0 ms is applied, a flip at 400 ms restarts the
        /// timer, and with no further flips it is applied at about 700 ms.
        /// </summary>
        bool DesiredWrapping
        {
            set
            {
                if (_desiredWrapping != value)
                {
                    _desiredWrapping = value;
                    // If there hasn't been a change for a long time, we probably should do it now.
                    if ((System.DateTime.Now - _lastWrappingChangeTime).TotalMilliseconds > 1000)
                    {
                        ActualWrapping = _desiredWrapping;
                    }
                    else {
                        // wait until the timer times out to see if we've stabilized
                        _delayTimer.Stop();
                        _delayTimer.Start();
                    }
                    _lastWrappingChangeTime = System.DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Stopping first makes the timer fire once per restart.
        /// </summary>
        void delayTimer_Tick(object sender, EventArgs e)
        {
            _delayTimer.Stop();
            ActualWrapping = _desiredWrapping;
        }
        /// <summary>
        /// Only a real change queues a layout, at Background priority.
        /// </summary>
        bool ActualWrapping
        {
            set
            {
                if (_actualWrapping != value)
                {
                    _actualWrapping = value;
                    Dispatcher.BeginInvoke((Action)DoLayout, System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }
        /// <summary>
        /// Wrapping: the height is animated up to the image row's height, then the tiles move down.
        /// Unwrapping: the tiles move up first, then the height animates to 0. In both cases the
        /// animation is removed afterwards and Height is set to NaN, which is Auto.
        /// </summary>
        void DoLayout()
        {
            // Starts an animation that shifts the calibration and profile tiles, then shows or hidess a second row with all fiber images
            if (_actualWrapping)
            {
                // animating to condensed

                _profColumnWidthBeforeWrap =  _profilesColumn.ActualWidth;
                // Saved before ShiftTilesDown changes the column span, so the profile combo box
                // can keep its width once wrapped.
                _profCmbBxWidthBeforeWrap = _profCmbBx.ActualWidth;
                _animation.From = _animationSight.ActualHeight;
                _animation.To = ComputeRow1Height();
                _animationCompletedAction = new Action(() =>
                {
                    ShiftTilesDown();
                    // Passing null removes the animation; otherwise its held final value would
                    // override the NaN (Auto) height set next.
                    _animationSight.BeginAnimation(FrameworkElement.HeightProperty, null);
                    _animationSight.Height = double.NaN;
                });
            }
            else
            {
                // animating to single row

                ShiftTilesUp();
                _animation.From = _animationSight.ActualHeight;
                _animation.To = 0;
                _animationCompletedAction = new Action(() =>
                {
                    _animationSight.BeginAnimation(FrameworkElement.HeightProperty, null);
                    _animationSight.Height = double.NaN;
                });
            }
            _animationSight.BeginAnimation(FrameworkElement.HeightProperty, _animation);

        }
        /// <summary>
        /// Measures the image controls tile within the last available size and returns its desired
        /// height.
        /// </summary>
        double ComputeRow1Height()
        {
            _imageControlsTile.Measure(_availableSize);
            return _imageControlsTile.DesiredSize.Height;
        }
        /// <summary>
        /// Moves the image controls tile to row 1 across all four columns, widens the profile tile
        /// to two columns, pins the profile combo box to its pre-wrap width and hides the profile
        /// column splitter.
        /// </summary>
        void ShiftTilesDown()
        {
            Grid.SetColumn(this._imageControlsTile, 0);
            Grid.SetRow(this._imageControlsTile, 1);
            Grid.SetColumnSpan(this._imageControlsTile, 4);
            Grid.SetColumnSpan(this._profilesTile, 2);
            _profCmbBx.MinWidth = _profCmbBxWidthBeforeWrap;
            _profCmbBx.HorizontalAlignment = HorizontalAlignment.Left;
            _profColumnGridSplitter.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Reverses ShiftTilesDown: the image tile goes back to row 0, column 3, both spans return
        /// to 1, and the combo box stretches again.
        /// </summary>
        void ShiftTilesUp()
        {
            Grid.SetColumn(this._imageControlsTile, 3);
            Grid.SetRow(this._imageControlsTile, 0);
            Grid.SetColumnSpan(this._profilesTile, 1);
            Grid.SetColumnSpan(this._imageControlsTile, 1);
            _profCmbBx.MinWidth =  0.0;
            _profCmbBx.HorizontalAlignment = HorizontalAlignment.Stretch;
            _profColumnGridSplitter.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// The action is cleared after running, so a later Completed without a new action from
        /// DoLayout does nothing.
        /// </summary>
        void animation_Completed(object sender, EventArgs e)
        {
            if (_animationCompletedAction != null)
            {
                _animationCompletedAction();
            }
            _animationCompletedAction = null;
        }

        /// <summary>
        /// Resizing columns changes the single-row width, so the wrapping wish is recomputed.
        /// </summary>
        void GridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            DesiredWrapping = ComputeDesiredWrapping(this._availableSize);
        }

        /// <summary>
        /// The connector tile width moves only within 100 to 300; a step that would leave that
        /// range is dropped, not clamped. Example: 280 + 30 = 310 leaves the width at 280.
        /// </summary>
        void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double thisthumb = _conDefTile.Width + e.HorizontalChange;
            if (thisthumb >= 100 && thisthumb <= 300)
            {
                _conDefTile.Width = thisthumb;
                DesiredWrapping = ComputeDesiredWrapping(this._availableSize);
            }
        }

        /// <summary>
        /// The single details window; its Closed handler sets this back to null.
        /// </summary>
        ReportViewerWindow _detailsWindow;
        void OnGoLive(CATEventArgs args)
        {
            if (_detailsWindow != null) _detailsWindow.Close();
        }
        # region IReportViewer
        /// <summary>
        /// Off the UI thread the call re-enters itself through a synchronous Dispatcher.Invoke. Any
        /// open ReportViewerWindow is reused, including one opened by ShowHTML; otherwise a new one
        /// 800 wide is placed 20 below the main window's top at the main window's height and
        /// centered horizontally, for example Left 100 and width 1200 give X = 100 + 0.5 × 400 =
        /// 300.
        /// </summary>
        void IReportViewer.Show(string filePath)
        {
            if (!CheckAccess())
            {
                Dispatcher.Invoke((Action<string>)((this as IReportViewer).Show), filePath);
                return;
            }
            
            Logger.Debug("ReportViewer, path = \"{0}\"", filePath);
            
            var win = System.Windows.Application.Current.Windows.OfType<ReportViewerWindow>().FirstOrDefault();
            if (win == null)
            {
                win = new ReportViewerWindow(Logger);
                win.FilePath = filePath;
                if (_myWindow != null)
                {
                    var rect = new Rect(0, _myWindow.Top + 20, 800, _myWindow.ActualHeight);
                    rect.X = _myWindow.Left + 0.5 * (_myWindow.ActualWidth - 800);
                    win.Show(rect, true);
                }
                else
                {
                    win.Show(true);
                }
            }else
            {
                win.FilePath = filePath;
                // A minimized window is restored before it is activated.
                if (win.WindowState == WindowState.Minimized)
                {
                    win.WindowState = WindowState.Normal;
                }
                win.Activate();
            }
        }

        /// <summary>
        /// Keeps a single 600 by 400 details window centered on the main window; for example Left
        /// 100, Top 50 and a size of 1200 by 800 give (400, 250). An existing window is restored,
        /// activated and given the new HTML.
        /// </summary>
        void IReportViewer.ShowHTML(string html)
        {
            if (!CheckAccess())
            {
                Dispatcher.Invoke((Action<string>)((this as IReportViewer).ShowHTML), html);
                return;
            }

            Logger.Debug("");
            
            if (_detailsWindow == null)
            {
				_detailsWindow = new ReportViewerWindow(Logger);
				// Clearing the field on close makes the next call create a new window.
				_detailsWindow.Closed += (object o, EventArgs a) => _detailsWindow = null;
				_detailsWindow.HTMLContent = html;
				_detailsWindow.ShowMenuBar = false;
				_detailsWindow.IsDetailsWindow = true;
				if (_myWindow != null)
				{
					var xLoc = _myWindow.ActualWidth * 0.5 - (600 * 0.5) + _myWindow.Left;
					var yLoc = _myWindow.ActualHeight * 0.5 - (400 * 0.5) + _myWindow.Top;
					var rect = new Rect(xLoc, yLoc, 600, 400);

					_detailsWindow.Show(rect, true);
				}
				else
				{
					_detailsWindow.Show(true);
				}
			}
            else
            {
                if (_detailsWindow.WindowState == WindowState.Minimized)
                {
                    _detailsWindow.WindowState = WindowState.Normal;
                }
                _detailsWindow.Activate();
                _detailsWindow.HTMLContent = html;
            }
        }
        #endregion
        /// <summary>
        /// Marking the wheel event handled stops the mouse wheel from changing a combo box's
        /// selection.
        /// </summary>
        void cmbBx_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The combo boxes show the model's selection one way; the user's choice goes to the model
        /// through its selection commands.
        /// </summary>
        void cmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Type tests run in the order profile, calibration, connector, and only the first
            // match is considered. A command runs only when the item differs from the model's
            // current selection, so selection changes that come from the model do not execute a
            // command again.
            var cmbBx = (ComboBox)sender;
            var model = DataContext as IMPCSelector;
            if (model == null || cmbBx.SelectedItem == null)
                return;
            var profile = cmbBx.SelectedItem as EVTARA.FIT.FiberChek.Profiles.InspectionProfile;
            var calibration = cmbBx.SelectedItem as EVTARA.FIT.FiberChek.Calibrations.Calibration;
            var connector = cmbBx.SelectedItem as EVTARA.FIT.FiberChek.Connectors.IConnectorDefinition;
            if (profile != null && profile != model.SelectedProfile)
                model.SetSelectedProfile.Execute(profile);
            else if (calibration != null && calibration != model.SelectedCalibration)
                model.SetSelectedCalibration.Execute(calibration);
            else if (connector != null && connector != model.SelectedConnector)
                model.SetSelectedConnector.Execute(connector);
        }
	}
}
