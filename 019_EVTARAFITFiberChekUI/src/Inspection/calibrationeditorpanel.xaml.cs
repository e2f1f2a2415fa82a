/*
 * Code-behind for the panel that edits one calibration, bound to a CalibrationEditor held as the
 * DataContext. It subscribes to events from the editor, its microscope and its lighting
 * calibrator, and re-posts microscope events onto the UI thread before touching controls. The
 * editor's Mode and the three expanders drive each other: a mode change opens the matching
 * expander, and opening an expander sets the matching mode, except while auto lighting calibration
 * runs. The exposure slider writes to the microscope's exposure, and the zoom slider and
 * ZoomPanViewer are kept in step on a logarithmic scale. Handlers are attached when the editor is
 * assigned, detached on Unloaded and re-attached on Loaded.
 */
using System;
using System.Text;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Application.Inspection;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Application.Settings;
using System.Windows.Data;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Properties;
using EVTARA.FIT.SmartClassFiber;
using System.Windows.Threading;
using EVTARA.FIT.FiberChek.Calibrations.Calibrator;
using ZoomPanViewer = EVTARA.FIT.FiberChek.Graphix.ZoomPanViewer;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for CalibrationEditorPanel.xaml
    /// </summary>
    public partial class CalibrationEditorPanel : UserControl
    {
        /// <summary>
        /// Set through the MicroscopeView property; the still view inside it is searched once for a
        /// ZoomPanViewer, which is then cached in _zoomPanViewer.
        /// </summary>
        MicroscopeView m_micView = null;
        ZoomPanViewer _zoomPanViewer = null;
        /// <summary>
        /// Natural log of 1.1, so each whole step of the zoom slider multiplies the zoom by 1.1.
        /// For example, slider 10 gives 1.1^10, about 2.59 times.
        /// </summary>
        double zoomCoefficient = Math.Log(1.1);

        public CalibrationEditorPanel()
        {
            InitializeComponent();

            // Hide this since we're never going to bind it/this would only be used for in field repair.
            mppGrid.Visibility = Visibility.Collapsed;
            // Stays collapsed unless the CalibrationEditor setter finds one of the MPP device
            // types.
            dynamicMPPGrid.Visibility = Visibility.Collapsed;

            // Loaded and Unloaded pair up so the panel's subscriptions on the editor and
            // microscope are dropped while it is out of the visual tree and restored when it
            // returns.
            this.Loaded += new RoutedEventHandler(this_Loaded);
            this.Unloaded += new RoutedEventHandler(this_Unloaded);

            // Each Tag records which ExposureType its radio button stands for.
            lowMagRadBtn.Tag = CalibrationEditor.ExposureType.LowMag;
            highMagRadBtn.Tag = CalibrationEditor.ExposureType.HighMag;
            liveRadBtn.Tag = CalibrationEditor.ExposureType.Live;
            stillRadBtn.Tag = CalibrationEditor.ExposureType.Still;

        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-adds the handlers removed on Unloaded; removing first keeps each handler added only once.
            CalibrationEditor editor = CalibrationEditor;
            if (editor != null)
            {
                // Removing an event handler that is not attached does nothing, so this call is
                // harmless on the first Loaded.
                this_Unloaded(sender, e);
                editor.PropertyChanged += new PropertyChangedEventHandler(calibrator_PropertyChanged);
                editor.AutoCalibrationFinished += new EventHandler<EVTARA.FIT.DotNetCommons.EventArgs<EVTARA.FIT.FiberChek.Calibrations.Calibrator.LightingCalibrator.LightingResult>>(calibrator_AutoCalFinished);

                if (editor.Microscope != null)
                {
                    editor.Microscope.NewVideoFrame += new Action<MicroscopeFrameData>(microscope_NewVideoFrame);
                    editor.Microscope.PropertyChanged += new PropertyChangedEventHandler(microscope_PropertyChanged);

                    // Here the lighting calibrator is only hooked when a microscope is present,
                    // matching the nesting in the setter.
                    if (editor.LightingCalibrator != null)
                    {
                        editor.LightingCalibrator.ProgressUpdated += new Action<LightingCalibrator.ProgressEventArgs>(lightingCal_ProgressUpdated);
                    }
                }
            }
        }

        void this_Unloaded(object sender, RoutedEventArgs e)
        {
            if (CalibrationEditor != null)
            {
                CalibrationEditor.PropertyChanged -= new PropertyChangedEventHandler(calibrator_PropertyChanged);
                CalibrationEditor.AutoCalibrationFinished -= new EventHandler<EVTARA.FIT.DotNetCommons.EventArgs<EVTARA.FIT.FiberChek.Calibrations.Calibrator.LightingCalibrator.LightingResult>>(calibrator_AutoCalFinished);

                if (CalibrationEditor.Microscope != null)
                {
                    CalibrationEditor.Microscope.NewVideoFrame -= new Action<MicroscopeFrameData>(microscope_NewVideoFrame);
                    CalibrationEditor.Microscope.PropertyChanged -= new PropertyChangedEventHandler(microscope_PropertyChanged);
                }
                if (CalibrationEditor.LightingCalibrator != null)
                {
                    CalibrationEditor.LightingCalibrator.ProgressUpdated -= new Action<LightingCalibrator.ProgressEventArgs>(lightingCal_ProgressUpdated);
                }
            }

        }

        /// <summary>
        /// The getter casts DataContext directly. It gives null when DataContext is null and throws
        /// InvalidCastException when it holds any other type. The setter assigns DataContext first,
        /// so the getter returns the new value while the handlers are being attached.
        /// </summary>
        internal CalibrationEditor CalibrationEditor
        {
            get
            {
                return (CalibrationEditor)DataContext;
            }
            set
            {
                DataContext = value;

                if (value != null)
                {
                    value.PropertyChanged += new PropertyChangedEventHandler(calibrator_PropertyChanged);
                    value.AutoCalibrationFinished += new EventHandler<EVTARA.FIT.DotNetCommons.EventArgs<EVTARA.FIT.FiberChek.Calibrations.Calibrator.LightingCalibrator.LightingResult>>(calibrator_AutoCalFinished);
                }

                if (value != null && value.Microscope != null)
                {
                    if (value.Microscope != null)
                    {
                        value.Microscope.NewVideoFrame += new Action<MicroscopeFrameData>(microscope_NewVideoFrame);
                        value.Microscope.PropertyChanged += new PropertyChangedEventHandler(microscope_PropertyChanged);

                        // Make sure that the exposure time reported by the microscope is immediately set onto the exposure slider the
                        // moment the cal instance is created.  Very important, otherwise the Save button remains disabled during editing
                        // unless the users adjusts the exposure.  Determine it by referencing the value found in the cal object.  They'll
                        // always be the same for either a new calibration instance or a pre-existing one.
                        exposureSlider.Value = value.Calibration.LowMagExposureLive;

                        // Show the dynamic MPP settings only for the MPP probe types.
                        SCFMicroscope scfMic = value.Microscope as SCFMicroscope;
                        if (scfMic != null)
                        {
                            // Only the MPP device types listed show the dynamic MPP grid. Any
                            // other SCF type, or a non-SCF microscope, leaves its current
                            // visibility unchanged.
                            switch (scfMic.DeviceType)
                            {
                                case SCFDeviceType.MPP200:
                                case SCFDeviceType.MPP200_Integration:
                                case SCFDeviceType.MPP100:
                                case SCFDeviceType.MPP100_Integration:
                                case SCFDeviceType.MPP7000:
                                case SCFDeviceType.MPP8000:
                                case SCFDeviceType.MPP8000_Integration:
                                    dynamicMPPGrid.Visibility = Visibility.Visible;
                                    break;
                            }

                        } // if (scfMic...

                    } // if ( value.Microscope...

                    // This sits inside the microscope check, so a lighting calibrator's progress
                    // is only shown when the editor also has a microscope.
                    if ( value.LightingCalibrator != null )
                    {
                        value.LightingCalibrator.ProgressUpdated += new Action<LightingCalibrator.ProgressEventArgs>(lightingCal_ProgressUpdated);
                    }

                } 

            } // set
        }

        internal MicroscopeView MicroscopeView
        {
            get
            {
                return m_micView;
            }
            set
            {
                m_micView = value;

                if (m_micView != null)
                {
                    // FindVisualChild searches the still view's visual tree. If no ZoomPanViewer
                    // is found, the zoom slider has no effect, because zoomSlider_ValueChanged
                    // checks for null.
                    _zoomPanViewer = m_micView.StillView.FindVisualChild<ZoomPanViewer>();

                    if (_zoomPanViewer != null)
                    {
                        // The handler is added every time a non-null view is assigned.
                        _zoomPanViewer.ZoomChanged += new RoutedPropertyChangedEventHandler<double>(zoomPanViewer_ZoomChanged);
                        _zoomPanViewer.MaximumZoom = 6; // Tentative value to make sure that you can zoom in deep enough to see the individual pixels
                    }

                }
            }
        }

        /// <summary>
        /// Assigned from outside this panel; the four nudge buttons do nothing while it is null.
        /// </summary>
        internal SpatialCalLines SpatialCalLines
        {
            get;
            set;
        }

        void zoomPanViewer_ZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Converts a zoom factor into a slider position, the inverse of
            // zoomSlider_ValueChanged. For example, zoom 2 gives ln 2 / ln 1.1, about 7.27.
            zoomSlider.Value = (double)Math.Log(e.NewValue) / zoomCoefficient;
        }

        /// <summary>
        /// Reacts only to ApplyingPreset progress. A null Value switches the bar to indeterminate;
        /// otherwise the value is shown directly.
        /// </summary>
        private void lightingCal_ProgressUpdated(LightingCalibrator.ProgressEventArgs e)
        {
            if (e.Type == LightingCalibrator.ProgressType.ApplyingPreset)
            {
                if (!e.Value.HasValue)
                {
                    progressBar.IsIndeterminate = true;
                }
                else
                {
                    progressBar.IsIndeterminate = false;
                    progressBar.Value = (double)e.Value;
                }
                
                // The auto calibration is dispatched onto the UI thread, so pending window
                // messages are pumped here to let the progress bar repaint while it runs.
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Detaches the bar from its container so the caller can place it elsewhere, because a WPF
        /// element can have only one parent. The IsAutoLightingCalRunning handler still shows and
        /// hides this same instance wherever it ends up.
        /// </summary>
        public ProgressBar GetProgressBar()
        {
            progressBarContainer.Child = null;
            return progressBar;
        }


        /// <summary>
        /// Mode changes are ignored while auto lighting calibration runs. Opening an expander here
        /// raises its Expanded handler, which assigns back the mode that is already current. A New
        /// calibration with an empty name puts the focus in the name box instead.
        /// </summary>
        void calibrator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mode")
            {
                if (!CalibrationEditor.IsAutoLightingCalRunning)
                {
                    if (CalibrationEditor.Mode == CalibrationEditor.CalMode.NebulaCentroid)
                    {
                        manaulLightingExpander.IsExpanded = false;
                        sizeAdjExpander.IsExpanded = true;
                        focusExpander.IsExpanded = false;
                    }
                    // If we are in manual calibration mode, open the exposure/lighting settings.
                    else if ( CalibrationEditor.Mode == CalibrationEditor.CalMode.Manual )
                    {
                        manaulLightingExpander.IsExpanded = true;
                        sizeAdjExpander.IsExpanded = false;
                        focusExpander.IsExpanded = false;
                    }
                    else if (CalibrationEditor.Mode == CalibrationEditor.CalMode.FMR)
                    {
                        manaulLightingExpander.IsExpanded = false;
                        sizeAdjExpander.IsExpanded = false;
                        focusExpander.IsExpanded = true;
                    }
                    else if (CalibrationEditor.Mode == CalibrationEditor.CalMode.New && CalibrationEditor.Calibration.Name.IsNullOrEmpty())
                    {
                        calNameTxtBx.FocusTextBox();
                    }
                }
            }
            else if (e.PropertyName == "IsAutoLightingCalRunning")
            {
                if (CalibrationEditor.IsAutoLightingCalRunning)
                {
                    // Hidden keeps the button's layout space, while Collapsed removes the bar's
                    // space once the run ends.
                    runAutoBtn.Visibility = Visibility.Hidden;
                    progressBar.Visibility = Visibility.Visible;                    
                }
                else
                {
                    runAutoBtn.Visibility = Visibility.Visible;
                    progressBar.Visibility = Visibility.Collapsed;
                }
            }
        }

        void calibrator_AutoCalFinished(object sender, EVTARA.FIT.DotNetCommons.EventArgs<EVTARA.FIT.FiberChek.Calibrations.Calibrator.LightingCalibrator.LightingResult> e)
        {
        }

        void microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Microscope events can arrive off the UI thread. The same handler is queued
            // asynchronously on the Dispatcher with the same arguments, and this call returns
            // without touching any control.
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new PropertyChangedEventHandler(microscope_PropertyChanged), sender, e);
                return;
            }

            if (e.PropertyName == "Exposure")
            {
                // This triggers exposureSlider_ValueChanged, which writes the value back to the
                // microscope. Slider raises ValueChanged only when the value actually changes, so
                // the round trip stops there.
                exposureSlider.Value = CalibrationEditor.Microscope.Exposure;
            }
        }

        void microscope_NewVideoFrame(MicroscopeFrameData frame)
        {
            // Same thread hand-off as microscope_PropertyChanged; each frame's histogram is shown
            // only after it reaches the UI thread.
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<MicroscopeFrameData>(microscope_NewVideoFrame), frame);
                return;
            }

            histogramView.Histogram = frame.Histogram;
        }

        void runAutoCalBtn_Click(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, so the click finishes and higher-priority dispatcher
            // work such as rendering runs first. The calibration itself still runs on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CalibrationEditor.RunAutoLightingCalibration();
                }), DispatcherPriority.Background);
        }

        void incExposureBtn_Click(object sender, RoutedEventArgs e)
        {
            // The slider keeps Value within its Minimum and Maximum. The change then reaches the
            // microscope through exposureSlider_ValueChanged.
            exposureSlider.Value += CalibrationEditor.Microscope.ExposureStep;
        }

        void decExposureBtn_Click(object sender, RoutedEventArgs e)
        {
            exposureSlider.Value -= CalibrationEditor.Microscope.ExposureStep;
        }

        void exposureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While auto calibration runs, the slider only mirrors the exposure the calibrator
            // sets through microscope_PropertyChanged, and nothing is written back.
            if (!CalibrationEditor.IsAutoLightingCalRunning)
            {
                CalibrationEditor.Microscope.Exposure = e.NewValue;
            }

        }


        void exposureSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            // There is no support for "Dragging" within an active microscope pipeline. This is because
            // the camera requires that the pipeline be stopped in the firm, instead of "nudging" it.
            // This means that for drag operations, each change of the exposure value will momentarily
            // stop the pipeline and result in some undesirable flickering.
        }

        void exposureSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        void runAutoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same deferred start as runAutoCalBtn_Click.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                CalibrationEditor.RunAutoLightingCalibration();
            }), DispatcherPriority.Background);            
        }

        void upBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SpatialCalLines != null)
            {
                SpatialCalLines.NudgeUp();
            }
        }

        void downBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SpatialCalLines != null)
            {
                SpatialCalLines.NudgeDown();
            }
        }

        void leftBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SpatialCalLines != null)
            {
                SpatialCalLines.NudgeLeft();
            }
        }

        void rightBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SpatialCalLines != null)
            {
                SpatialCalLines.NudgeRight();
            }
        }

        void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_zoomPanViewer != null)
            {
                // Inverse of zoomPanViewer_ZoomChanged. For example, slider 10 gives Exp(10 × ln
                // 1.1), about 2.59.
                _zoomPanViewer.SetZoom(Math.Exp(e.NewValue * zoomCoefficient));
            }
        }

        void snapToEstimateBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CalibrationEditor != null)
            {
                CalibrationEditor.SnapToEstimated();
            }
        }

        void manualLightingExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // We want to make sure that we turn on the live manual lighting mode unless the automatic lighting calibration is running.
            if (CalibrationEditor != null && !CalibrationEditor.IsAutoLightingCalRunning)
            {
                // The Mode change then reaches calibrator_PropertyChanged, which collapses the
                // other two expanders.
                CalibrationEditor.Mode = CalibrationEditor.CalMode.Manual;
            }
        }

        void manualLightingExpander_Collapsed(object sender, RoutedEventArgs e)
        {
        }

        void cancelAutoBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CalibrationEditor != null)
            {
                CalibrationEditor.CancelAutoLightingCalibration();
            }
        }

        void doneBtn_Click(object sender, RoutedEventArgs e)
        {
            manaulLightingExpander.IsExpanded = false;
        }

        void manaulLightingExpander_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the preview mouse-down as handled keeps the click from reaching the expander
            // header, so it can't be toggled during an auto run.
            e.Handled = CalibrationEditor != null && CalibrationEditor.IsAutoLightingCalRunning;
        }

        void sizeAdjExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // We want to make sure that we turn on the NebulaCentroid mode if the mode is not NebulaCentroid mode.
            if (CalibrationEditor != null && !CalibrationEditor.IsAutoLightingCalRunning)
            {
                // As with the manual expander, calibrator_PropertyChanged then sets the other
                // expanders to match NebulaCentroid.
                CalibrationEditor.Mode = CalibrationEditor.CalMode.NebulaCentroid;
            }
        }



        void sizeAdjExpander_Collapsed(object sender, RoutedEventArgs e)
        {
        }

        void calNameTxtBx_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Make sure that we don't go past a name's maximum length, measured in UTF-8 bytes.

            if (System.Text.Encoding.UTF8.GetByteCount(calNameTxtBx.Text + e.Text) >= 40)
            {
                // The check and the replacement both treat the typed text as added at the end of
                // the current text. Once the total reaches 40 UTF-8 bytes, the keystroke is
                // rejected and the text is replaced by the combined string after LimitByteCount.
                e.Handled = true;
                calNameTxtBx.Text = (calNameTxtBx.Text + e.Text).LimitByteCount(40, Encoding.UTF8);
            }

        }

        void focusExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // We want to make sure that we turn on the focus metric mode unless the automatic lighting calibration is running.
            if (CalibrationEditor != null && !CalibrationEditor.IsAutoLightingCalRunning)
            {
                // The FMR mode change collapses the other two expanders through
                // calibrator_PropertyChanged.
                CalibrationEditor.Mode = CalibrationEditor.CalMode.FMR;
            }
        }

        void focusExpander_Collapsed(object sender, RoutedEventArgs e)
        {
        }

        private void focusLabelConverter_ConvertCallback(object sender, ValueConverterCallbackArgs e)
        {
            e.ConvertedValue = "";
            // Only doubles in (0, 1] get a label, shown as a whole-number percentage. For example,
            // 0.456 becomes "46". Zero, negatives, values above 1 and non-double values give an
            // empty string.
            if (e.Value is double)
            {
                double v = (double)e.Value;
                if (0 < v && v <= 1)
                {
                    e.ConvertedValue = (v * 100).ToInvariantString("f0");
                }
            }
        }
    }

    /// <summary>
    /// The ConverterParameter must be a boxed bool; a string such as "True" from XAML would fail
    /// the cast. True returns GetMag and false returns GetVideo. ConvertBack passes the value
    /// through unchanged.
    /// </summary>
    class ExposureTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CalibrationEditor.ExposureType exposureType = (CalibrationEditor.ExposureType)value;
            if ((bool)parameter)
            {
                return exposureType.GetMag();
            }
            return exposureType.GetVideo();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
