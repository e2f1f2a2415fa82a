/*
 * A modal WPF dialog that hosts a calibration editor. Show binds the editor to a microscope view
 * and a control panel, subscribes to the editor's events and property changes, then blocks in
 * ShowDialog and returns whether the user accepted. Once the window has loaded, the editor is
 * started at background dispatcher priority. A live overlay draws a fiber circle and crosshairs
 * from microscope and editor state, and a still overlay draws the circle stored in the image of
 * interest. The window closes through OK, through Cancel, or when the editor closes on its own,
 * and OnClosing refuses to close while the editor is busy.
 */
using System;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.FiberChek.Graphix;
using CollectionExtensions = EVTARA.FIT.DotNetCommons.Collections.CollectionExtensions;
using System.Collections.Generic;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.UI.Analytics;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using Microsoft.Practices.Unity;
using LocalizationExtensions = EVTARA.FIT.DotNetCommons.LocalizationExtensions;
using ExtensionMethods = EVTARA.FIT.DotNetCommons.WPFUtils.ExtensionMethods;
using TranslationTables = EVTARA.FIT.DotNetCommons.TranslationTables;
using System.ComponentModel;
using IMicroscope = EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;
using ZoomPanViewer = EVTARA.FIT.FiberChek.Graphix.ZoomPanViewer;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public partial class CalibrationEditorDialog : CustomWindow
    {
        #region Private variables
        private ShellWindow _mainWindow;
        private CalibrationEditor _editor;
        private ILoggerFactory _loggerFactory;
        private IMicroscopeView _microscopeView;
        private SpatialCalLines _spatialCalLines;
        /// <summary>
        /// Becomes the result of Show; it is set true only when OK passes every check and set false
        /// when the editor closes by itself.
        /// </summary>
        private bool _commitChanges;
        /// <summary>
        /// Shared between UpdateLiveCircleOverlay and RedrawLiveOverlayView, which both lock on it
        /// so its shapes are never drawn while being rebuilt.
        /// </summary>
        GraphicOverlay _liveOverlay;
        OverlayView _liveOverlayView;
        OverlayView _stillOverlayView;
        List<LineOverlay> _crosshairs;
        /// <summary>
        /// Set by the OK and Cancel paths before closing the editor so that editor_Closed leaves
        /// _commitChanges alone.
        /// </summary>
        private bool _manuallyClosing;
        /// <summary>
        /// Last key pressed while only Shift was held, used to detect two-key Shift sequences; any
        /// key pressed without exactly Shift resets it.
        /// </summary>
        Key _prevKey;
        private IMicroscope _micSettings;
        #endregion Private variables

        /// <summary>
        /// Only stores dependencies; Show must be called afterwards to bind an editor and open the
        /// window, and the Loaded handler is what starts the editor.
        /// </summary>
        public CalibrationEditorDialog(ShellWindow mainWindow, IMicroscope micSettings, ILoggerFactory loggerFactory)
        {
            InitializeComponent();

            this.StartupLocation = WindowStartupLocation.CenterOwner;

            _mainWindow = mainWindow;
            _micSettings = micSettings;
            _loggerFactory = loggerFactory;

            _spatialCalLines = new SpatialCalLines();
            this.Loaded += this_Loaded;
        }

        /// <summary>
        /// Everything below is wired before ShowDialog, which blocks until the window closes, so
        /// the return value reflects how it closed.
        /// </summary>
        public Boolean Show(CalibrationEditor editor)
        {
            DataContext = editor;

            _editor = editor;

            _editor.CalibrationEventScope.GetEvent(EventIDs.Window.GoLive).EventRaised += goLiveEvent_EventRaised;
            _editor.CalibrationEventScope.GetEvent<FCProImage>(EventIDs.Window.ImageCaptured).EventRaised += imageCaptEvent_EventRaised;
            _editor.Closed += editor_Closed;

            // A new microscope view is built on every call and placed in the container, replacing
            // any previous child.
            MicroscopeView microscopeView = new MicroscopeView(_loggerFactory,_editor.CalibrationEventScope, null);
            microscopeView.VideoSource = _editor.MicroscopeDecorator;
            microscopeView.MicroscopeControls = _editor.MicroscopeDecorator;
            _microscopeView = microscopeView;
            _micViewContainer.Child = microscopeView;

            _statusTxtBlk.Text = _editor.StatusText;
            _panel.CalibrationEditor = _editor;
            _panel.MicroscopeView = microscopeView;
            _panel.focusMeter.DataContext = _editor.MicroscopeDecorator;
            // The focus label is bound only when the microscope settings ask for a number on the
            // focus meter.
            if (true == _micSettings.ShowNumberOnFQM)                
                _panel.focusLabel.DataContext = _editor.MicroscopeDecorator;
            _panel.SpatialCalLines = _spatialCalLines;
            _focusMeterContainer.Child = _panel.GetProgressBar();

            // Each edge of the spatial calibration lines is bound to the matching editor property,
            // so dragging or editing either side keeps them in step.
            _spatialCalLines.SetupBinding(SpatialCalLines.LeftScaledProperty, _editor, "Left");
            _spatialCalLines.SetupBinding(SpatialCalLines.RightScaledProperty, _editor, "Right");
            _spatialCalLines.SetupBinding(SpatialCalLines.TopScaledProperty, _editor, "Top");
            _spatialCalLines.SetupBinding(SpatialCalLines.BottomScaledProperty, _editor, "Bottom");

            var calLinesVisibilityEvaluator = new PropertyEvaluator<Visibility>(_spatialCalLines, "Visibility");
            // The lines are visible only in Spatial mode; the trigger re-runs this on every Mode
            // change, and the explicit Evaluate sets the initial state.
            calLinesVisibilityEvaluator.EvaluateFunction = delegate
            {
                return _editor.Mode == CalibrationEditor.CalMode.Spatial ? Visibility.Visible : Visibility.Hidden;
            };
            calLinesVisibilityEvaluator.AddPropertyTrigger(_editor, "Mode");
            calLinesVisibilityEvaluator.Evaluate();
            KeepAliveRefs.Add(this, calLinesVisibilityEvaluator);

            // The still overlay starts hidden and is toggled with Shift+S then Shift+O; in the
            // grid it sits below the calibration lines, which are added after it.
            _stillOverlayView = new OverlayView();
            _stillOverlayView.Visibility = Visibility.Hidden;
            Grid viewPlusCal = new Grid();
            viewPlusCal.Children.Add(_stillOverlayView);
            viewPlusCal.Children.Add(_spatialCalLines);
            microscopeView.StillView.AuxiliaryChild = viewPlusCal;

            // Keeps the calibration lines scaled to the still view's current zoom.
            ZoomPanViewer.AddZoomChangedHandler(microscopeView.StillView, (o, e) => _spatialCalLines.ParentZoom = e.NewValue);

            _liveOverlay = new GraphicOverlay();
            _liveOverlayView = new OverlayView();
            _liveOverlayView.CurrentOverlay = _liveOverlay;
            microscopeView.LiveView.AuxiliaryChild = _liveOverlayView;

            _editor.Microscope.PropertyChanged += mic_PropertyChanged;
            _editor.PropertyChanged += editor_PropertyChanged;

            // Built once; UpdateLiveCircleOverlay adds these two lines to the live overlay only at
            // fifty magnification in centering or fiber size mode.
            _crosshairs = new List<LineOverlay>();
            _crosshairs.Add(new LineOverlay(0.5, 0.5, 0, 1, 1, Graphix.Color.Blue));
            _crosshairs.Add(new LineOverlay(0, 1, 0.5, 0.5, 1, Graphix.Color.Blue));

            Owner = _mainWindow;
            // The dialog takes the main window's current size and is owned by it, matching the
            // CenterOwner startup location.
            Width = _mainWindow.ActualWidth;
            Height = _mainWindow.ActualHeight;
            ActivityMonitor.Instance.TrackPageView(PageNames.CalibrationEditorDialog);
            ShowDialog();
            return _commitChanges;
        }

        private void imageCaptEvent_EventRaised(CATEventArgs<Graphix.FCProImage> e)
        {
            // A captured image switches to the still view and the focus meter shows metrics
            // computed from that image.
            _microscopeView.IsLive = false;
            _panel.focusMeter.DataContext = new CapturedImageFocusMetrics(e.Arg);
        }

        private void goLiveEvent_EventRaised(CATEventArgs e)
        {
            // Going live restores the live view and rebinds the focus meter to the microscope
            // decorator.
            _microscopeView.IsLive = true;
            _panel.focusMeter.DataContext = _editor.MicroscopeDecorator;
        }

        // Called when the editor is closed by a source other than this dialog.  For example, if the camera is cancelled
        void editor_Closed(object sender, EventArgs e)
        {
            // When OK or Cancel started the close, this is skipped so the result already chosen
            // there is kept.
            if (!_manuallyClosing)
            {
                _commitChanges = false;
                Close();
            }
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting the editor at background priority lets the window finish its pending
            // higher-priority dispatcher work, such as layout and rendering, first.
            Dispatcher.BeginInvoke(new Action(() => {
                _editor.Start();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order: empty name, name already in use, then an invalid MPP value; the
            // first failure marks the event handled, shows a warning and keeps the dialog open.
            if (String.IsNullOrEmpty(_editor.CalibrationName))
            {
                e.Handled = true;
                var message = TranslationTables.Lookup("NoCalibrationNameMessage");
                _mainWindow.Model.Container.Resolve<IMessageBoxService>().Show(message, MessageBoxResponse.OK, MessageBoxType.Warning);
                // Focus is moved back to the name box after the message box has been dealt with.
                Dispatcher.BeginInvoke(new Action(() => { _panel.calNameTxtBx.FocusTextBox(); }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else if (!_editor.CheckName())
            {
                e.Handled = true;
                var message = TranslationTables.Lookup("CalibrationNameExistsMessage");
                _mainWindow.Model.Container.Resolve<IMessageBoxService>().Show(message, MessageBoxResponse.OK, MessageBoxType.Warning);
                Dispatcher.BeginInvoke(new Action(() => { _panel.calNameTxtBx.FocusTextBox(); }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else if (!_editor.IsMPPValid())
            {
                e.Handled = true;
                var message = TranslationTables.Lookup("InvalidMPPWarning", LocalizationExtensions.Localize("Auto Adjust Optical Settings"), LocalizationExtensions.Localize("Size Adjustment"));
                _mainWindow.Model.Container.Resolve<IMessageBoxService>().Show(message, MessageBoxResponse.OK, MessageBoxType.Warning);
            }
            else
                _commitChanges = true;

            // The flag is set before the editor closes so that its Closed event does not reset
            // _commitChanges.
            if (!e.Handled)
            {
                _manuallyClosing = true;
                _editor.Close();
                Close();
            }
        }


        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // _commitChanges is left as it is, which on this path is its default of false.
            _manuallyClosing = true;
            _editor.Close();
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // While the editor is busy the close is cancelled and the window stays open.
            if (_editor.IsBusy)
                e.Cancel = true;
            else
            {
                // Handlers are removed before the editor is closed so editor_Closed and the
                // overlay updates no longer fire for this dialog.
                _editor.Microscope.PropertyChanged -= mic_PropertyChanged;
                _editor.PropertyChanged -= editor_PropertyChanged;
                _editor.Closed -= editor_Closed;
                _editor.Close();
            }

            base.OnClosing(e);
        }

        void mic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only properties that affect where the fiber circle is shown, or whether it is shown
            // at all, trigger a rebuild; this handler does not marshal to the UI thread, which is
            // why the overlay update locks and its redraw is dispatched.
            switch (e.PropertyName)
            {
                case "FiberCircle":
                case "IsFiberTrackingEnabled":
                case "Magnification":
                case "PanX":
                case "PanY":
                    UpdateLiveCircleOverlay();
                    break;
            }
        }

        void editor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Re-posts itself with the same arguments on the UI thread and returns, so the
                // switch below always runs there.
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(editor_PropertyChanged), sender, e);
                return;
            }

            switch (e.PropertyName)
            {
                case "Mode":
                case "IsAutoLightingCalRunning":
                    UpdateLiveCircleOverlay();
                    break;
                case "IsBusy":
                    // Shows the wait cursor while busy; null restores the default cursor.
                    Cursor = _editor.IsBusy ? Cursors.Wait : null;
                    break;
                case "StatusText":
                    _statusTxtBlk.Text = _editor.StatusText;
                    break;
                case "ImageOfInterest":
                    UpdateStillCircleOverlay();
                    break;
            }
        }

        private void UpdateLiveCircleOverlay()
        {
            if (_editor == null)
                return;

            CircleOverlay circleOverlay = null;

            var microscope = _editor.Microscope;

            FiberCircle fiberLoc = microscope.GetFiberLocation();
            // isIFP is true only for an SCF microscope whose device family is IFMP.
            var isIFP = microscope is SCFMicroscope && ((SCFMicroscope)microscope).DeviceFamily == Devices.DeviceFamily.IFMP;

            // The circle is shown when a fiber location exists and either tracking is on at 250
            // magnification in FiberSize mode with no auto-lighting calibration running, or the
            // device is IFMP with a multimode fiber.
            if (fiberLoc != null && (
                (microscope.IsFiberTrackingEnabled && microscope.Magnification == MagnificationType.TwoHundredAndFifty && _editor.Mode == CalibrationEditor.CalMode.FiberSize && !_editor.IsAutoLightingCalRunning) ||
                (isIFP && _editor.Calibration.FiberType == FiberType.MM)
            ))
            {
                circleOverlay = fiberLoc.CreateOverlay();
                // Draws the circle dashed: 5 units on, 10 off.
                circleOverlay.StrokeDashArray = new int[] { 5, 10 };
            }

            lock (this._liveOverlay)
            {
                // Circles and lines are cleared and refilled inside one lock, so a redraw sees
                // either the old set or the new one.
                _liveOverlay.Circles.Clear();
                if (circleOverlay != null)
                    _liveOverlay.Circles.Add(circleOverlay);

                _liveOverlay.Lines.Clear();
                //only display cross-hairs in 50X for V4.  At two hundred, it is not a help but rather a hindrance because the actual center of the fiber is not aligned with the center of the image.
                if (_editor.Microscope.Magnification == MagnificationType.Fifty && !_editor.IsAutoLightingCalRunning)
                {
                    // Crosshairs are added only in the centering and fiber size modes.
                    if (_editor.Mode == CalibrationEditor.CalMode.CalCentering || _editor.Mode == CalibrationEditor.CalMode.FiberSize)
                    {
                        CollectionExtensions.AddRange(_liveOverlay.Lines, _crosshairs);
                    }
                }
            }

            // The redraw comes after the lock is released; RedrawLiveOverlayView takes the same
            // lock itself.
            RedrawLiveOverlayView();

        }

        private void RedrawLiveOverlayView()
        {
            if (!Dispatcher.CheckAccess())
            {
                // Re-posts itself to the UI thread and returns.
                Dispatcher.BeginInvoke(new Action(RedrawLiveOverlayView));
                return;
            }

            //  This could have been invoked from a background thread via UpdateLiveCircleOverlay().  Since the shapes are still being modified
            //  on the background thread, we need to aquire a lock to prevent Redraw from being called while the shapes are still being modified.
            //  It's unlikely, but possible.
            lock (this._liveOverlay)
            {
                _liveOverlayView.Redraw();
            }
        }

        private void UpdateStillCircleOverlay()
        {
            if (_editor == null)
                return;

            // If the image has no fiber circle, the previous still overlay is left in place rather
            // than cleared.
            if (_editor.ImageOfInterest != null && _editor.ImageOfInterest.Metadata.FiberCircle != null)
            {
                var o = new GraphicOverlay();
                var circle = _editor.ImageOfInterest.Metadata.FiberCircle.CreateOverlay();
                circle.StrokeDashArray = new int[] { 5, 10 };
                o.Circles.Add(circle);
                _stillOverlayView.CurrentOverlay = o;
            }
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Only plain Shift counts, not Shift combined with other modifiers; for example,
            // Shift+M sets _prevKey to M, and a following Shift+D opens the advanced microscope
            // dialog.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
            {
                if (_prevKey == Key.M && e.Key == Key.D)
                    _editor.Microscope.ShowAdvancedDialog();

                if (_prevKey == Key.S && e.Key == Key.O)
                {
                    if (_stillOverlayView.Visibility == Visibility.Hidden)
                        _stillOverlayView.Visibility = Visibility.Visible;
                    else
                        _stillOverlayView.Visibility = Visibility.Hidden;
                }

                // Updated after both checks so that each check compares against the key before
                // this one.
                _prevKey = e.Key;
            }
            else
            {
                _prevKey = Key.None;
            }
        }
    }
}
