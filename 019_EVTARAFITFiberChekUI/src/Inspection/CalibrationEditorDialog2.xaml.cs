/*
 * Runs a modal calibration dialog around a microscope view, driving a calibration editor through
 * auto calibration, manual sizing-line adjustment, manual lighting exposure and focus-limit
 * editing. Show wires the editor, its sizing and lighting calibrators and the microscope decorator
 * into the view and its overlays, subscribes to their change events, then blocks in ShowDialog and
 * returns whether OK committed. Slow editor calls run on the thread pool, and their results come
 * back through the Dispatcher; property handlers re-post themselves when raised off the UI thread.
 * Sizing line positions are held in pixels by the calibrator and as fractions of image width or
 * height by the line control, and each side converts on change. OK, Cancel, the editor's Closed
 * event and a plain window close all funnel into one teardown, which the _manuallyClosing flag
 * keeps from running twice.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.Logging;
using IMicroscope = EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;
using ZoomPanViewer = EVTARA.FIT.FiberChek.Graphix.ZoomPanViewer;
using Color = EVTARA.FIT.FiberChek.Graphix.Color;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	public partial class CalibrationEditorDialog2 : CustomWindow
	{
		#region Private Data

		private CalibrationEditor2 _editor;
		private ISizingCalibrator _sizingCalibrator;
		private IMessageBoxService _msgBoxSvc;
		private ICircleFinder _circleFinder;
		private IHistogramCalculator _histogramCalc;
		private IMicroscope _micSettings;

		/// <summary>
		/// Stays false unless OK passes every check, and is what Show returns.
		/// </summary>
		private bool _commitChanges;

		private MicroscopeView _micView;

		private SpatialCalLines _spatialCalLines;
		/// <summary>
		/// Slider value n maps to zoom 1.1^n through exp(n·ln 1.1), so slider 0 is zoom 1 and
		/// slider 10 is about 2.59; the slider handler uses exp and the viewer handler uses log, so
		/// the two stay in step.
		/// </summary>
		private double _zoomCoefficient = Math.Log(1.1);

		private OverlayView _liveOverlayView;
		private GraphicOverlay _liveOverlay;
		private OverlayView _stillOverlayView;
		private GraphicOverlay _stillOverlay;

		private ZoomPanViewer _zoomPanViewer;

		// Hidden dev. tool
		private bool _showLiveCircle;

		/// <summary>
		/// True only while the auto-cal success path opens the sizing expander, so its Expanded
		/// handler skips starting a manual sizing calibration.
		/// </summary>
		private bool _programmaticallyExpanded;
		/// <summary>
		/// Set before teardown begins so that OnClosing and editor_Closed do not close the editor
		/// or detach handlers a second time.
		/// </summary>
		private bool _manuallyClosing;

		#endregion

		#region Constructors

		public CalibrationEditorDialog2()
		{
			InitializeComponent();

			// Developer tools stay visible only on internal machines.
			if (!Diagnostics.FCProAppInfo.IsInternalMachine)
				_devToolsExpander.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// The live view gets an overlay for the live fiber and ROI circles. The still view gets a
		/// grid holding the still overlay and the sizing lines, with the lines added last so they
		/// sit on top and take the mouse.
		/// </summary>
		public CalibrationEditorDialog2(
			ShellWindow mainWindow,
			ILoggerFactory loggerFactory,
			IMessageBoxService msgBoxSvc,
			IMicroscope micSettings)
			: this()
		{
			_msgBoxSvc = msgBoxSvc;
			_micSettings = micSettings;

			Owner = mainWindow;
			// Matches the owner window's size at construction time.
			Width = mainWindow.ActualWidth;
			Height = mainWindow.ActualHeight;

			_micView = new MicroscopeView(loggerFactory, new Applications.Events.NullEventScope(), null);
			_micViewContainer.Child = _micView;

			_liveOverlay = new GraphicOverlay();
			_liveOverlayView = new OverlayView() { CurrentOverlay = _liveOverlay };

			_micView.LiveView.AuxiliaryChild = _liveOverlayView;

			_spatialCalLines = new SpatialCalLines();
			_stillOverlay = new GraphicOverlay();
			_stillOverlayView = new OverlayView() { CurrentOverlay = _stillOverlay };

			var layoutGrid = new System.Windows.Controls.Grid();
			layoutGrid.Children.Add(_stillOverlayView);
			layoutGrid.Children.Add(_spatialCalLines);

			_micView.StillView.AuxiliaryChild = layoutGrid;

			
			_spatialCalLines.PropertyChanged += spatialCalLines_PropertyChanged;

			// Zoom changes on the still image are forwarded to the overlay, the line control and
			// the slider.
			_zoomPanViewer = _micView.StillView.ZoomPanViewer;
			_zoomPanViewer.ZoomChanged += zoomPanViewer_ZoomChanged;

			Loaded += this_Loaded;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Blocks until the dialog closes. Editor and calibrator events are hooked before
		/// ShowDialog because Loaded starts editor.Load, whose notifications need the handlers.
		/// </summary>
		public bool Show(CalibrationEditor2 editor)
		{
			_editor = editor;
			DataContext = editor; // Bind to whole editor for current cal name

			// Cache a few common variables for code readability
			_circleFinder = _editor.LightingCalibrator.CircleFinder;
			_histogramCalc = _editor.LightingCalibrator.HistogramCalculator;

			_micView.VideoSource = _editor.MicroscopeDecorator;
			_micView.MicroscopeControls = _editor.MicroscopeDecorator;

			_focusMeter.DataContext = _editor.MicroscopeDecorator;
			// The numeric focus label is bound only when the microscope settings ask for it.
			if (_micSettings.ShowNumberOnFQM)
				_focusLabel.DataContext = _editor.MicroscopeDecorator;

			if (!_editor.Microscope.SupportsAutoFocus)
				_autoFocusBtn.Visibility = Visibility.Collapsed;

			_editor.PropertyChanged += editor_PropertyChanged;

			// (Better to do this in code-beind than XAML, because XAML/WPF does weird grouping stuff with RadioButtons)
			if (_editor.LightingCalType == LightingCalType.Nominal)
				_liveRadBtn.Visibility = _stillRadBtn.Visibility = Visibility.Collapsed;

			// Register for stuff
			_sizingCalibrator = _editor.SizingCalibrator;
			_sizingCalibrator.PropertyChanged += sizingCalibrator_PropertyChanged;

			_editor.LightingCalibrator.NewVideoFrameProcessed += OnNewVideoFrameProcessed;
			
			_editor.Closed += editor_Closed;

			// Circle-finder settings start out bound to the sizing calibrator's finder.
			_circleFinderGrpBx.DataContext = _editor.SizingCalibrator.CircleFinder;

			ShowDialog();
			return _commitChanges;
		}

		#endregion

		#region Event Handlers

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			// Load runs off the UI thread; its property changes reach the UI through
			// editor_PropertyChanged, which re-dispatches.
			ThreadPoolHelper.Enqueue(() => _editor.Load());
		}

		private void calNameTxtBx_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Caps the name at 40 UTF-8 bytes. If the current text plus the typed text reaches 40
			// bytes or more (38 bytes plus a 2-byte "é" is 40), the keystroke is swallowed and the
			// combined text is cut by LimitByteCount with a limit of 40.
			if (Encoding.UTF8.GetByteCount(_calNameTxtBx.Text + e.Text) >= 40)
			{
				e.Handled = true;
				_calNameTxtBx.Text = MiscUtils.LimitByteCount(_calNameTxtBx.Text + e.Text, 40, Encoding.UTF8);
			}
		}

		private void runAutoBtn_Click(object sender, RoutedEventArgs e)
		{
			// Leaves manual lighting and collapses sizing and focus before the automatic run.
			_editor.EndManualLightingCal();
			_sizeAdjExpander.IsExpanded = false;
			_focusExpander.IsExpanded = false;

			ThreadPoolHelper.Enqueue(() =>
			{
				// Blocks a pool thread for the whole run; Invoke then waits for the UI thread to
				// handle the result.
				var result = _editor.RunAutoCalibration();
				Dispatcher.Invoke(new Action<CalibrationResult>(OnAutoCalFinished), result);
			});
		}

		private void OnAutoCalFinished(CalibrationResult result)
		{
			switch (result)
			{
				case CalibrationResult.Success:
				{
					_manualLightingExpander.IsExpanded = false;

					// Opens size adjustment with the flag set, so the Expanded handler does not
					// start a separate manual sizing calibration on top of the auto result.
					_programmaticallyExpanded = true;
					_sizeAdjExpander.IsExpanded = true;
					_programmaticallyExpanded = false;
					break;
				}
				// Only these results show a message. UserCancelled and Aborted stay silent, and
				// any other value does nothing.
				case CalibrationResult.FocusTooLow:
				case CalibrationResult.GeneralError:
				case CalibrationResult.CircleFindFailed:
				{
					var msg = result.Localize();
					_msgBoxSvc.Show(msg, "", MessageBoxResponse.Ok, MessageBoxType.Media);
					break;
				}
				case CalibrationResult.UserCancelled:
				case CalibrationResult.Aborted:
					break;
			}
		}

     	private void cancelAutoBtn_Click(object sender, RoutedEventArgs e)
		{
			_editor.CancelAutoCalibration();
		}

		private void autoFocusBtn_Click(object sender, RoutedEventArgs e)
		{
			_editor.Microscope.RunAutoFocus();
		}

		/// <summary>
		/// Shows a focus fraction in (0, 1] as a whole percent, e.g. 0.456 gives "46". Zero,
		/// negatives, values above 1 and non-doubles give an empty label.
		/// </summary>
		private void focusLabelConverter_ConvertCallback(object sender, ValueConverterCallbackArgs e)
		{
			e.ConvertedValue = "";

			if (e.Value is double)
			{
				double value = (double)e.Value;
				if (0f < value && value <= 1f)
					e.ConvertedValue = (value * 100).ToInvariantString("f0");
			}
		}

        private void sizeAdjExpander_Expanded(object sender, RoutedEventArgs e)
		{
            _focusExpander.IsExpanded = false;
			// A user expansion starts manual sizing and closes manual lighting. The auto-cal path
			// expands programmatically and skips both.
			if (!_programmaticallyExpanded)
			{
				_manualLightingExpander.IsExpanded = false;

				// User is manually expanding-- tell editor to put microscope into right state
				ThreadPoolHelper.Enqueue(() =>
				{
					var result = _editor.BeginManualSizingCal();

					// Success is silent; only failures are posted back to the UI for a message.
					if (result != CalibrationResult.Success)
						Dispatcher.BeginInvoke(new Action<CalibrationResult>(OnBeginManualSizingCalResult), result);
				});
			}
		}

		private void OnBeginManualSizingCalResult(CalibrationResult result)
		{
			var msg = result.Localize();
			_msgBoxSvc.Show(msg, "", MessageBoxResponse.Ok, MessageBoxType.Media);
		}

        private void sizeAdjExpander_Collapsed(object sender, RoutedEventArgs e)
		{
		}

		private void leftBtn_Click(object sender, RoutedEventArgs e)
		{
			_spatialCalLines.NudgeLeft();
		}

		private void rightBtn_Click(object sender, RoutedEventArgs e)
		{
			_spatialCalLines.NudgeRight();
		}

		private void upBtn_Click(object sender, RoutedEventArgs e)
		{
			_spatialCalLines.NudgeUp();
		}

		private void downBtn_Click(object sender, RoutedEventArgs e)
		{
			_spatialCalLines.NudgeDown();
		}

		private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Sync zoom pan viewer with slider
			_zoomPanViewer.SetZoom(Math.Exp(e.NewValue * _zoomCoefficient));
		}

		private void zoomPanViewer_ZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Overlay and lines receive the zoom of the image they sit on.
			_stillOverlayView.ParentZoom = e.NewValue;
			_spatialCalLines.ParentZoom = e.NewValue;

			// Sync slider with zoom pan viewer
			_zoomSlider.Value = Math.Log(e.NewValue) / _zoomCoefficient;
		}

		private void snapToEstimateBtn_Click(object sender, RoutedEventArgs e)
		{
			// Ask size cal. to make its lines snap over to their estimate locations
			_sizingCalibrator.SnapToEstimate();
		}

		private void manualLightingExpander_Expanded(object sender, RoutedEventArgs e)
		{
			// Editor is in expert mode
			_sizeAdjExpander.IsExpanded = false;
			_editor.BeginManualLightingCal();
			// Expanding raises no ManualExposureType change, so the handler is called directly to
			// set the radio buttons to the editor's current type.
			editor_PropertyChanged(_editor, new PropertyChangedEventArgs("ManualExposureType"));
		}

		private void manualLightingExpander_Collapsed(object sender, RoutedEventArgs e)
		{
			_editor.EndManualLightingCal();
		}

		private void incExposureBtn_Click(object sender, RoutedEventArgs e)
		{
			// Steps by the microscope's exposure increment.
			_exposureSlider.Value += _editor.Microscope.ExposureStep;
		}

		private void decExposureBtn_Click(object sender, RoutedEventArgs e)
		{
			_exposureSlider.Value -= _editor.Microscope.ExposureStep;
		}

		/// <summary>
		/// Each of the four radio handlers combines its own choice with the other group's current
		/// state to pick one of four exposure types, e.g. low mag with Live checked gives
		/// LowMagLive.
		/// </summary>
		private void lowMagRadBtn_Checked(object sender, RoutedEventArgs e)
		{
			if (_liveRadBtn.IsChecked == true)
				_editor.ManualExposureType = ManualExposureType.LowMagLive;
			else
				_editor.ManualExposureType = ManualExposureType.LowMagStill;
		}

		private void highMagRadBtn_Checked(object sender, RoutedEventArgs e)
		{
			if (_liveRadBtn.IsChecked == true)
				_editor.ManualExposureType = ManualExposureType.HighMagLive;
			else
				_editor.ManualExposureType = ManualExposureType.HighMagStill;
		}

		private void liveRadBtn_Checked(object sender, RoutedEventArgs e)
		{
			if (_lowMagRadBtn.IsChecked == true)
				_editor.ManualExposureType = ManualExposureType.LowMagLive;
			else
				_editor.ManualExposureType = ManualExposureType.HighMagLive;
		}

		private void stillRadBtn_Checked(object sender, RoutedEventArgs e)
		{
			if (_lowMagRadBtn.IsChecked == true)
				_editor.ManualExposureType = ManualExposureType.LowMagStill;
			else
				_editor.ManualExposureType = ManualExposureType.HighMagStill;
		}

		private void doneBtn_Click(object sender, RoutedEventArgs e)
		{
			_manualLightingExpander.IsExpanded = false;
		}

		private void focusExpander_Expanded(object sender, RoutedEventArgs e)
		{
			_sizeAdjExpander.IsExpanded = false;
			_editor.BeginEditFocusLimits();
		}

        private void liveCFRadBtn_Checked(object sender, RoutedEventArgs e)
		{
			// Checked can fire while the XAML is being built, before Show has set _editor.
			if (!IsLoaded)
				return;
			
			// A checked sender points the group box at the lighting (live) circle finder;
			// otherwise it edits the sizing finder.
			if (((System.Windows.Controls.RadioButton)sender).IsChecked == true)
				_circleFinderGrpBx.DataContext = _editor.LightingCalibrator.CircleFinder;
			else
				_circleFinderGrpBx.DataContext = _editor.SizingCalibrator.CircleFinder;
		}

		private void showLiveCircleChkBx_Checked(object sender, RoutedEventArgs e)
		{
			_showLiveCircle = _showLiveCircleChkBx.IsChecked == true;
		}

		private void okayBtn_Click(object sender, RoutedEventArgs e)
		{
			// Validate if user wants to save before actually saving
			if (string.IsNullOrEmpty(_editor.CalibrationName))
			{
				var msg = TranslationTables.Lookup("NoCalibrationNameMessage");
				_msgBoxSvc.Show(msg, MessageBoxResponse.Ok, MessageBoxType.Information);
				// Focus is queued at Background priority so it runs after higher-priority
				// dispatcher work following the message box.
				Dispatcher.BeginInvoke(
					new Action(() => _calNameTxtBx.Focus()),
					System.Windows.Threading.DispatcherPriority.Background);
			}
			else if (!_editor.IsNameValid())
			{
				var msg = TranslationTables.Lookup("CalibrationNameExistsMessage");
				_msgBoxSvc.Show(msg, MessageBoxResponse.Ok, MessageBoxType.Information);
				Dispatcher.BeginInvoke(
					new Action(() => _calNameTxtBx.Focus()),
					System.Windows.Threading.DispatcherPriority.Background);
			}
			else if (!_editor.IsUmppValid())
			{
				// The message names the two panels that can produce a valid scale.
				var msg = TranslationTables.Lookup("InvalidMPPWarning", "Auto Adjust Optical Settings".Localize(), "Size Adjustment".Localize());
				_msgBoxSvc.Show(msg, MessageBoxResponse.Ok, MessageBoxType.Information);
			}
			else
			{
				// Flags are set before Close so OnClosing skips teardown. Changes are committed
				// before the editor is closed.
				_manuallyClosing = true;
				_commitChanges = true;
				_editor.CommitChanges();
				_editor.Close();
				Dispose();
				Close();
			}
		}

		private void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			_manuallyClosing = true;
			_editor.Close();
			Dispose();
			Close();
		}

      	private void editor_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The editor raises changes from pool threads as well, so the handler re-posts itself
			// to the UI thread.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new PropertyChangedEventHandler(editor_PropertyChanged), sender, e);
				return;
			}

			switch (e.PropertyName)
			{
				case "IsLive":
				{
					_micView.IsLive = _editor.IsLive;

					// Sync FQM with LiveVideoView or CapturedImageView
					if (_editor.IsLive)
						_focusMeter.DataContext = _editor.MicroscopeDecorator;
					else
						_focusMeter.DataContext = new CapturedImageFocusMetrics(_sizingCalibrator.CapturedImage);
					break;
				}
				case "ManualExposureType":
				{
					switch (_editor.ManualExposureType)
					{
						case ManualExposureType.LowMagLive:
							_lowMagRadBtn.IsChecked = true;
							_liveRadBtn.IsChecked = true;
							break;
						case ManualExposureType.LowMagStill:
							_lowMagRadBtn.IsChecked = true;
							_stillRadBtn.IsChecked = true;
							break;
						case ManualExposureType.HighMagLive:
							_highMagRadBtn.IsChecked = true;
							_liveRadBtn.IsChecked = true;
							break;
						case ManualExposureType.HighMagStill:
							_highMagRadBtn.IsChecked = true;
							_stillRadBtn.IsChecked = true;
							break;
					}
					break;
				}
				case "IsAutoCalRunning":
				{
					// Hidden rather than Collapsed, so the layout does not shift during a run.
					_runAutoBtn.Visibility = _editor.IsAutoCalRunning ? Visibility.Hidden : Visibility.Visible;
					break;
				}
			}
		}

		private void sizingCalibrator_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Always sync captured images
			switch(e.PropertyName)
			{
				case "CapturedImage":
					UpdateSizingImage(_sizingCalibrator.CapturedImage);
					break;

				case "LeftLinePx":
				case "RightLinePx":
				case "TopLinePx":
				case "BottomLinePx":
					UpdateSpatialCalLines(e.PropertyName);
					break;
			} 
		}

		/// <summary>
		/// A null frame clears the still image and its circle. Otherwise the image is shown with
		/// the frame's fiber circle, if it has one, as the only overlay circle.
		/// </summary>
		private void UpdateSizingImage(MicroscopeFrameData frame)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action<MicroscopeFrameData>(UpdateSizingImage), frame);
				return;
			}

			FiberCircle fiberCircle = null;
			if (frame != null)
			{
				_micView.StillView.CapturedImage = new FCProImage(frame);
				fiberCircle = frame.Metadata.FiberCircle;
			}
			else
				_micView.StillView.CapturedImage = null;

			_stillOverlay.Circles.Clear();
			if (fiberCircle != null)
				_stillOverlay.Circles.Add(fiberCircle.CreateOverlay());
			_stillOverlayView.Redraw();

			// The focus meter follows a new still image only while the view is not live.
			if (!_editor.IsLive)
				_focusMeter.DataContext = new CapturedImageFocusMetrics(frame);
		}

		private void UpdateSpatialCalLines(string propertyName)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action<string>(UpdateSpatialCalLines), propertyName);
				return;
			}
			
			// Skipped when there is no image or it has zero size, which avoids dividing by zero.
			// LeftLinePx 320 on a 1280-wide image becomes LeftScaled 0.25.
			if (_sizingCalibrator.CapturedImage != null && _sizingCalibrator.CapturedImage.Width != 0 && _sizingCalibrator.CapturedImage.Height != 0)
			{
				switch (propertyName)
				{
					case "LeftLinePx":
						_spatialCalLines.LeftScaled = _sizingCalibrator.LeftLinePx / _sizingCalibrator.CapturedImage.Width;
						break;

					case "RightLinePx":
						_spatialCalLines.RightScaled = _sizingCalibrator.RightLinePx / _sizingCalibrator.CapturedImage.Width;
						break;

					case "TopLinePx":
						_spatialCalLines.TopScaled = _sizingCalibrator.TopLinePx / _sizingCalibrator.CapturedImage.Height;
						break;

					case "BottomLinePx":
						_spatialCalLines.BottomScaled = _sizingCalibrator.BottomLinePx / _sizingCalibrator.CapturedImage.Height;
						break;
				}
			}
		}

		/// <summary>
		/// Reverse of UpdateSpatialCalLines: LeftScaled 0.25 on a 1280-wide image sets LeftLinePx
		/// to 320. Nothing is written while no still image is loaded.
		/// </summary>
		private void spatialCalLines_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Check to see if the still (calibration) image is loaded
			if (_sizingCalibrator.CapturedImage != null)
			{
				switch (e.PropertyName)
				{
					case "LeftScaled":
						_sizingCalibrator.LeftLinePx = _spatialCalLines.LeftScaled * _sizingCalibrator.CapturedImage.Width;
						break;

					case "RightScaled":
						_sizingCalibrator.RightLinePx = _spatialCalLines.RightScaled * _sizingCalibrator.CapturedImage.Width;
						break;

					case "TopScaled":
						_sizingCalibrator.TopLinePx = _spatialCalLines.TopScaled * _sizingCalibrator.CapturedImage.Height;
						break;

					case "BottomScaled":
						_sizingCalibrator.BottomLinePx = _spatialCalLines.BottomScaled * _sizingCalibrator.CapturedImage.Height;
						break;
				}
			}
		}
		
		/// <summary>
		/// Runs on the thread that raises the event. Circles are rebuilt here under a lock, and
		/// only the redraw and histogram update are posted, without waiting, to the UI thread.
		/// </summary>
		private void OnNewVideoFrameProcessed(MicroscopeFrameData frame)
		{
			UpdateLiveCircle(frame.Metadata.FiberCircle, _circleFinder.LastKnownLocation, true);

			Dispatcher.BeginInvoke(
				new Action(
					delegate
					{
						_liveOverlayView.Redraw();
						_histogramView.Histogram = frame.Histogram;
					}));
		}

		private void UpdateLiveCircle(FiberCircle fiberCircle, FiberCircle lastKnownCircle, bool includeROI)
		{
			// Synthesize live circle from automatic passes and last known circle
			var synthLiveCircle = fiberCircle ?? lastKnownCircle;
			CircleOverlay liveCircle = null;
			CircleOverlay roiCircle = null;

			// The blue live circle appears only when the hidden developer checkbox is on.
			if (synthLiveCircle != null && _showLiveCircle)
			{
				liveCircle = synthLiveCircle.CreateOverlay();
				liveCircle.PenColor = Color.Blue;
				if (fiberCircle == null)
					liveCircle.StrokeDashArray = new int[] { 5, 10 };
			}

			// The ROI circle is drawn only for a user-defined region. A fixed circle wins;
			// otherwise a band is added around the live circle.
			if (includeROI && _histogramCalc.ROIType == RegionOfInterestType.UserDefined)
			{
				if (_histogramCalc.FixedCircle != null)
				{
					// Show defined circle
					roiCircle = _histogramCalc.FixedCircle.CreateOverlay();
				}
				else if (synthLiveCircle != null)
				{
					// Show proportional band around live circle
					roiCircle = synthLiveCircle.CreateOverlay();
					double proportional = 0;
					
					// Converts the added radius from microns to pixels and then to a fraction of
					// frame width. For example, 10 µm at 0.5 µm/px on a 640-px frame is 10/0.5/640
					// = 0.03125. A zero scale or zero added radius leaves the ROI the same size as
					// the live circle.
					if (synthLiveCircle.UMPerPixel > 0.0 && _histogramCalc.AddedRadiusUM != 0)
						proportional = _histogramCalc.AddedRadiusUM / synthLiveCircle.UMPerPixel / synthLiveCircle.FrameWidth;

					roiCircle.Radius += proportional;
				}
			}

			// Locks the overlay while its circle list is replaced, because this runs off the UI
			// thread.
			lock (_liveOverlay)
			{
				_liveOverlay.Circles.Clear();

				if (liveCircle != null)
					_liveOverlay.Circles.Add(liveCircle);

				if (roiCircle != null)
					_liveOverlay.Circles.Add(roiCircle);
			}
		}

		/// <summary>
		/// Kill dialog
		/// </summary>
		private void editor_Closed(object sender, EventArgs e)
		{
			// When the editor closes on its own, the dialog runs the Cancel path. It does nothing
			// if the dialog started the close itself.
			if (!_manuallyClosing)
				cancelBtn_Click(null, null);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// The window refuses to close while the editor reports busy.
			if (_editor != null && _editor.IsBusy)
			{
				e.Cancel = true;
				return;
			}

			// A close that did not come from OK or Cancel still closes the editor and detaches
			// handlers, but commits nothing, so Show returns false.
			if (!_manuallyClosing)
			{
				_manuallyClosing = true;
				_editor.Close();
				Dispose();
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Unhooks the view and the handlers attached in Show so the editor and calibrators no
		/// longer reach back into this window. Close must still be called separately.
		/// </summary>
		private void Dispose()
		{
			// Break the object web
			_micView.VideoSource = null;
			_micView.MicroscopeControls = null;

			_editor.PropertyChanged -= editor_PropertyChanged;

			_editor.LightingCalibrator.NewVideoFrameProcessed -= OnNewVideoFrameProcessed;
			_sizingCalibrator.PropertyChanged -= sizingCalibrator_PropertyChanged;

			// Need to detach some behaviors
			foreach (var behavior in System.Windows.Interactivity.Interaction.GetBehaviors(_focusMeter))
				behavior.Detach();
		}

		#endregion
	}
}
