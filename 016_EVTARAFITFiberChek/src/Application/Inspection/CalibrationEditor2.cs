using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using System.Windows.Forms;
using EVTARA.FIT.Devices;
using BusyItem = EVTARA.FIT.Applications.BusyItem;
using IMicroscope = EVTARA.FIT.FiberChek.Microscopes.IMicroscope;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// This class is for use in the MPC's Calibration Editor.
    /// </summary>
    public class CalibrationEditor2 : ICalibrationEditorBase, INotifyPropertyChanged
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(CalibrationEditor2));
        private IMicroscope _microscope;
        private Calibration _calibration;
        private IMicroscopeDecorator _micDecorator;
        private IMPCSelector _mpcSelector;
        private INotificationService _noteSvc;
        private int _micsInitialCalIndex = -1;

        private ICircleFinder _liveCircleFinder;
        private ICircleFinder _stillCircleFinder;
        private IExposureFinder _exposureFinder;
        private IHistogramProcessor _histogramProcessor;
        private ILightingCalibrator _lightingCal;
        private ISizingCalibrator _sizingCal;
        private IAutoCenterer _autoCenterer;

        private string _calibrationName;
        private double _lowMagUmpp;
        private double _minUmpp = 0.1;
        private double _maxUmpp = 2.0;
        private FiberType _fiberType;
        private double _claddingDiameter;
        private string _statusText;
        private bool _isBusy;
        private bool _isLive;
        private bool _isAutoCalRunning;
        private double _progress;
        private LightingCalType _lightingCalType;
        private bool _isInManualLightingCal;
        private double _manualExposure;
        private ManualExposureType _manualExposureType;
        private bool _canEditFocusLimits;
        private double _recommendedFocus;
        private double _minimumFocus;

        private IEnumerable<string> _existingCalNames;
        private double _singleExp;
        private double _lowLiveExp;
        private double _lowStillExp;
        private double _highLiveExp;
        private double _highStillExp;
        private ManualResetEvent _micSelectedWait;
        private BusyItem _busyItem;
        private bool _userCanceled;
        private bool _abortAll;
        private FiberCircle _lowMagSizingCircle;
        private bool _isClosed;
        private double _cuttlefishFixedUmpp = 5.85;
        private bool _enableFocusLimitsSetting;
        private FiberCircle _centerInHighMagCircle;
        private bool _userOverrodeFixedUmpp = false;


        /// <summary>
        /// See the INotifyPropertyChanged interface.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region //public interface

        #region //ctor        

        public CalibrationEditor2(IMicroscope microscope, Calibration calibration, IEnumerable<string> existingCalNames,
            IMicroscopeDecorator micDecorator, IMPCSelector mpcSelector, INotificationService noteSvc, EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope micSettings)
        {
            _microscope = microscope;
            _calibration = calibration;
            _existingCalNames = existingCalNames ?? new string[0];
            _micDecorator = micDecorator;
            _mpcSelector = mpcSelector;
            _noteSvc = noteSvc;

            _calibrationName = calibration.Name;
            _microscope.PropertyChanged += microscope_PropertyChanged;

            #region //Subcomponent instantiation and initialization
            //Construct subcomponents:
            _liveCircleFinder = new CircleFinder();
            _stillCircleFinder = new CircleFinder();
            var histCalc = new HistogramCalculator();
            _exposureFinder = new ExposureFinder2(_microscope);
            _histogramProcessor = new HistogramProcessor();
            _lightingCal = new LightingCalibrator2(_microscope, _liveCircleFinder, histCalc, _histogramProcessor, _exposureFinder);
            _sizingCal = new SizingCalibrator(_microscope, _stillCircleFinder);
            
            // Starts as live so the live circle finder runs as soon as the page loads.
            _isLive = true; //This originally made it so the default setting has the circle fitter start working as soon as the Calibration page loads, basically without the spin-lock

            //more subcomponent initialization
            _exposureFinder.PropertyChanged += exposureFinder_PropertyChanged;
            _sizingCal.PropertyChanged += sizingCal_PropertyChanged;
            _liveCircleFinder.MicroscopeType = _stillCircleFinder.MicroscopeType = _microscope.DeviceType;
            
            if (_microscope.DeviceFamily == DeviceFamily.FC_Pro_ELITE)
                _lightingCalType = LightingCalType.Quad;

            if (IsCuttlefish)
            {
                //cuttlefish defaults to Triple; on an internal machine, holding Ctrl switches it to Quad
                if (FCProAppInfo.IsInternalMachine && Control.ModifierKeys == Keys.Control)
                {
                    _lightingCalType = LightingCalType.Quad;
                }
                else
                {
                    _lightingCalType = LightingCalType.Triple;
                }
            }

            _singleExp = _calibration.LowMagExposureLive;

            if (_lightingCalType == LightingCalType.Single)
            {
                // In Single mode one exposure stands for all four, read from the low mag live
                // value.
                _lowLiveExp = _lowStillExp = _highLiveExp = _highStillExp = _singleExp;
            }
            else
            {
                _lowLiveExp = _calibration.LowMagExposureLive;
                _lowStillExp = _calibration.LowMagExposureStill;
                _highLiveExp = _calibration.HighMagExposureLive;
                _highStillExp = _calibration.HighMagExposureStill;
            }

            if (IsCuttlefish)
            {
                _minUmpp = 0.2;
                _maxUmpp = 12;

                double umpp;
                // A configured fixed scale is used only when it parses and is positive; otherwise
                // 5.85 stays.
                if (double.TryParse(FCProEnvironment.GetString("FVAi-2030.FixedSizing.Value"), out umpp) && umpp > 0)
                    _cuttlefishFixedUmpp = umpp;
            }

            // Both finders reject circles whose scale falls outside these limits, and IsUmppValid
            // uses the same ones.
            _stillCircleFinder.MinimumUMPP = _liveCircleFinder.MinimumUMPP = _minUmpp;
            _stillCircleFinder.MaximumUMPP = _liveCircleFinder.MaximumUMPP = _maxUmpp;

            _autoCenterer = new AutoCenterer(microscope, _liveCircleFinder);
            _autoCenterer.UpdateIntervalMS = 500;
            _enableFocusLimitsSetting = micSettings.EnableFocusLimitsEditor;
            #endregion
        }

        #endregion

        #region  //Bindable Properties

        /// <summary>
        /// Refer to the "CalibrationName" section near the beginning of the spec: "Technet/FiberChek Pro/FC Pro User Interface/FO Inspect/
        /// Calibration Procedures/FC Pro Microscope Calibration 1.0.docx.".
        /// </summary>
        public string CalibrationName
        {
            get { return _calibrationName; }
            set
            {
                if (_calibrationName != value)
                {
                    _calibrationName = value;
                    NotifyPropertyChanged("CalibrationName");
                }
            }
        }

        /// <summary>
        /// This is actually just a proxy for the calibration's MicronsPerPixel.
        /// It is used as the data binding associated with the theoretical image size.
        /// </summary>
        public double LowMagUmpp
        {
            get { return _lowMagUmpp; }
            private set
            {
                if (_lowMagUmpp != value)
                {
                    _lowMagUmpp = value;
                    NotifyPropertyChanged("LowMagUmpp");
                    // The still finder works from the low mag scale, which is halved at high mag;
                    // this mirrors the Magnification handler so both finders stay consistent
                    // whichever of the two changes first.
                    _stillCircleFinder.ApproximateUMPP = _lowMagUmpp * (IsLowMag ? 1 : 0.5);
                    // The live finder's scale is doubled at low video resolution because each live
                    // pixel then covers twice the area; for example, 1.2 umpp at low mag gives 1.2
                    // still and 2.4 live, and at high mag 0.6 still and 0.6 or 1.2 live.
                    _liveCircleFinder.ApproximateUMPP = _stillCircleFinder.ApproximateUMPP * (IsLowResolution ? 2 : 1);
                    // The microscope only takes the scale while video runs; the VideoState handler
                    // pushes the same value again when video starts, so setting it here while
                    // stopped would be redundant.
                    if (_microscope.VideoState == VideoState.Started)
                        _microscope.LowMagUmpp = _lowMagUmpp;
                }
            }
        }

        /// <summary>
        /// Corresponds to the active profile's fiber type.
        /// Note that if the FiberType is set to "Unknown", it uses the cladding diameter for sizing
        /// because the cladding diameter will comply with the connector specs. This
        /// is a workaround due to us still not having the theoretical calibration values
        /// that are required to pickup the epoxy value and size using zirconia.
        /// </summary>
        public FiberType FiberType
        {
            get { return _fiberType; }
            set
            {
                if (_fiberType != value)
                {
                    _fiberType = value;
                    NotifyPropertyChanged("FiberType");
                    _liveCircleFinder.FiberType = value;
                    _stillCircleFinder.FiberType = value;
                    OnFiberTypeChanged();
                }
            }
        }

        /// <summary>
        /// Corresponds to the active profile's cladding diameter.
        /// </summary>
        public double CladdingDiameter
        {
            get { return _claddingDiameter; }
            set
            {
                if (_claddingDiameter != value)
                {
                    _claddingDiameter = value;
                    NotifyPropertyChanged("CladdingDiameter");
                    _liveCircleFinder.CladdingDiameterUM = value;
                    _stillCircleFinder.CladdingDiameterUM = value;
                }
            }
        }

        /// <summary>
        /// A short status message intended to be displayed to the user in the UI.
        /// </summary>
        public string StatusText
        {
            get { return _statusText; }
            private set
            {
                if (_statusText != value)
                {
                    _statusText = value;
                    NotifyPropertyChanged("StatusText");
                }
            }
        }

        /// <summary>
        /// Indicates whether or not the calibrator is currently busy.
        /// Because some common operations such as updating the lighting params take some time
        /// to perform, we block the properties and methods in this class while we are busy.
        /// For example, you can't change the circle sensitivity or cladding while busy.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                    // Each busy state posts one notification and clearing busy dismisses it, so
                    // IsBusy must not be set behind the property.
                    if (_isBusy)
                        _busyItem = _noteSvc.PostBusyItem("CalEditorBusy");
                    else _noteSvc.TryDismissItem(ref _busyItem);
                }
            }
        }

        /// <summary>
        /// Dataware-bindable flag to indicate whether or not the microscope is playing video.
        /// </summary>
        public bool IsLive
        {
            get { return _isLive; }
            private set
            {
                if (_isLive != value)
                {
                    _isLive = value;
                    NotifyPropertyChanged("IsLive");
                }
            }
        }

        /// <summary>
        /// This property will return true while the automated portion of the calibration is running.
        /// </summary>
        public bool IsAutoCalRunning
        {
            get { return _isAutoCalRunning; }
            private set
            {
                if (_isAutoCalRunning != value)
                {
                    _isAutoCalRunning = value;
                    NotifyPropertyChanged("IsAutoCalRunning");
                }
            }
        }

        /// <summary>
        /// This value is a representation of the progress being made in the automated calibration.
        /// Appropriate for display in progress bars.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            private set
            {
                if (_progress != value)
                {
                    _progress = value;
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Gets the microscope we are using for calibration.
        /// </summary>
        public IMicroscope Microscope
        {
            get { return _microscope; }
        }

        /// <summary>
        /// Gets the microscope decorator we are using for calibration.
        /// </summary>
        public IMicroscopeDecorator MicroscopeDecorator
        {
            get { return _micDecorator; }
        }

        public ILightingCalibrator LightingCalibrator
        {
            get { return _lightingCal; }
        }

        public ISizingCalibrator SizingCalibrator { get { return _sizingCal; } }

        #endregion

        #region //Methods
        /// <summary>
        /// Returns true so long as the user-specified name is either the same as the initial name
        /// or is available.
        /// </summary>
        public bool IsNameValid()
        {
            // Keeping the original name is always valid, even if that name is in the list of
            // existing names.
            if (_calibrationName == _calibration.Name)
                return true;
            return !_existingCalNames.Contains(_calibrationName);
        }

        /// <summary>
        /// Returns true so long as the user-specified Umpp falls within the defined limits.
        /// </summary>
        public bool IsUmppValid()
        {
            return _minUmpp <= _lowMagUmpp && _lowMagUmpp <= _maxUmpp;
        }

        /// <summary>
        /// Invoked by the binding to put this class in a ready state. 
        /// Initial values may be set here that we require from the microscope. 
        /// Any values that we set must be corresponding initialized and moved to a busy state indicating that we are initializing 
        /// microscope values.
        /// </summary>
        public void Load()
        {
            Logger.Debug("Loading...");
            IsBusy = true;
            var result = CalibrationResult.Success;

            try
            {
                SelectMicIfNecessary();

                //keep track of cal that is currently selected in parking lot, so we can re-select
                //it on exit (if it is not the same as the calibration that is about to be edited).
                StoredCalibration inLot = ((SCFMicroscope)_microscope).FindStoredCalibration(_microscope.Calibration.Name);
                if (inLot != null)
                    _micsInitialCalIndex = inLot.MemorySlot;

                // Magnification, circle finder settings and fiber type must be set before video
                // starts, because the first live frame is used to decide whether a coarse cal is
                // needed.
                GoLowMag();
                InitCircleFinder();
                OnFiberTypeChanged();
                _autoCenterer.IsEnabled = true;
                _lightingCal.IsLiveProcessingEnabled = true;
                _microscope.StartVideo(); //Calibration starts out by playing video
                
                // Waits up to 5 seconds for a live frame; on timeout the coarse cal check is
                // skipped and Load still ends normally.
                if(!_lightingCal.WaitForNextLiveFrame(5*1000))
                {
                    result = CalibrationResult.GeneralError;
                    Logger.Warn("Timed out waiting for next live frame");
                }
                else
                {
                    bool needsLowMagCal = NeedsCoarseCal();
                    Logger.Debug("Needs coarse cal = {0}", needsLowMagCal);
                    if(needsLowMagCal)
                    {
                        Logger.Debug("Running coarse cal...");
                        CalibrationResult calRes = RunCoarseCal();
                        Logger.Debug("Coarse cal result = {0}", calRes);
                        if(calRes == CalibrationResult.Success)
                            _lowMagSizingCircle = _sizingCal.FiberCircle;
                        else
                            result = calRes;
                    }
                }
            }
            catch(Exception ex)
            {
                result = CalibrationResult.GeneralError;
                // Exceptions are logged and the result is only logged, so the UI learns nothing
                // from Load's outcome except the status text.
                Logger.Error("Exception in Load.", ex); //swallow exceptions
            }

            StatusText = "FocusFiberMessage".Localize();
            IsBusy = false;
            Logger.Debug("Load finished. Result = " + result);
        }

        /// <summary>
        /// Runs the automated portion of the calibration.
        /// It assumes we have arrived here 'by the book' by clicking Password/Continue from the MPC's MaintenanceMenu page.
        /// 
        /// Return values are provided to inform the UI of what has happened in the automatic calibration.
        /// </summary>
        /// <returns></returns>
        public CalibrationResult RunAutoCalibration()
        {
            Logger.Debug("Running auto calibration...");

            StatusText = null;
            IsBusy = true;
            IsAutoCalRunning = true;
            // Both flags are cleared so a cancel from an earlier run does not end this one at
            // once.
            _userCanceled = _abortAll = false;
            // The fixed Cuttlefish scale applies again after an auto cal, until the user runs the
            // manual sizing cal.
            _userOverrodeFixedUmpp = false;
            var result = CalibrationResult.Success;

            try
            {
                IsLive = true;
                _microscope.StartVideo(); //make sure we start video again in case it was stopped during manual cal
                _microscope.Magnification = MagnificationType.Low; //apparently, this needs to be explicit when user goes back into edit mode after having edited live cal params

                if (!_lightingCal.WaitForNextLiveFrame(5 * 1000))
                {
                    Logger.Warn("Timed out waiting for next live frame");
                    result = CalibrationResult.GeneralError;
                }
                else
                {
                    StatusText = "LightingCalibrator.ProgressType.InitialEstimate".Localize();
                    CalibrationResult calResult = RunCoarseCal();
                    if (!_abortAll)
                    {
                        Logger.Debug("Coarse cal result = {0}", calResult);
                        if (calResult != CalibrationResult.Success)
                        {
                            result = calResult;
                        }
                        else
                        {
                            _lowMagSizingCircle = _sizingCal.FiberCircle;

                            calResult = RunFineCal();
                            if (!_abortAll)
                            {
                                Logger.Debug("Fine cal result = {0}", calResult);
                                if (calResult != CalibrationResult.Success)
                                    result = calResult;
                                else
                                    IsLive = false;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Exception running auto cal", ex); //swallow exceptions
                result = CalibrationResult.GeneralError;
                StatusText = null;
            }

            // Cancel and abort override whatever the steps returned, because an aborted search can
            // still return a failure.
            if (_userCanceled)
                result = CalibrationResult.UserCancelled;
            else if (_abortAll)
                result = CalibrationResult.Aborted;

            switch (result)
            {
                case CalibrationResult.Success:
                    StatusText = "LightingCalibrator.LightingResult.Success/NoSpatial".Localize();
                    break;
                case CalibrationResult.UserCancelled:
                    StatusText = "LightingCalibrator.LightingResult.UserAborted".Localize();
                    break;
                case CalibrationResult.CircleFindFailed:
                case CalibrationResult.FocusTooLow:
                case CalibrationResult.GeneralError:
                    StatusText = null;
                    break;
                case CalibrationResult.Aborted:
                    StatusText = null;
                    break;
            }

            IsBusy = false;
            IsAutoCalRunning = false;
            Logger.Debug("Finished auto calibration. Result = " + result);
            return result;
        }

        /// <summary>
        /// This is intended to be called by the UI when the user presses the Cancel button
        /// that is visible during the automated portion of calibrating.
        /// </summary>
        public void CancelAutoCalibration()
        {
            // The flags are checked between steps; Abort also stops a search already in progress.
            _userCanceled = true;
            _abortAll = true;
            _exposureFinder.Abort();
        }

        /// <summary>
        /// This is intended to be called from the UI in response to the user pressing
        /// the corresponding button in the Sizing pane. When this is called, we must
        /// assume that the microscope is perfectly focused (or at least is very close
        /// to optimal focus).
        /// The UI manually ramps down the focus position to ensure that the focus bar
        /// lands precisely in region C or B when capturing.
        /// 
        /// Return values are provided to inform the UI of what has happened.
        /// </summary>
        public CalibrationResult BeginManualSizingCal()
        {
            IsBusy = true;
            CalibrationResult result = CalibrationResult.Success;
            // Marks the measured scale as the one to save, even on a Cuttlefish and even if this
            // sizing run fails.
            _userOverrodeFixedUmpp = true;

            try
            {
                if (!CenterInHighMag()) //required by sizer
                {
                    result = CalibrationResult.CircleFindFailed;
                    Logger.Warn("Failed to find the low mag live circle.");
                }
                else
                {
                    _sizingCal.CaptureAndCompute();
                    if (_sizingCal.FiberCircle == null)
                        result = CalibrationResult.CircleFindFailed;
                    else //sizer succeeded
                        IsLive = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in BeginManualSizingCal", ex); //swallow exceptions
                result = CalibrationResult.GeneralError;
            }

            IsBusy = false;
            Logger.Debug("BeginManualSizingCal result = " + result);
            return result;
        }

        /// <summary>
        /// Gets the lighting calibration type. This may be used to determine what slider displays to make
        /// available to the user in the UI when editing the lighting calibration parameters.
        /// </summary>
        public LightingCalType LightingCalType { get { return _lightingCalType; } }
        
        /// <summary>
        /// This is intended to be called from the UI when the user presses the corresponding button
        /// in the Lighting pane.
        /// </summary>
        public void BeginManualLightingCal()
        {
            if (!IsBusy)
                IsInManualLightingCal = true;
        }

        /// <summary>
        /// This is intended to be called from the UI when the user exits the Lighting pane
        /// </summary>
        public void EndManualLightingCal()
        {
            IsInManualLightingCal = false;
        }

        public bool IsInManualLightingCal
        {
            get { return _isInManualLightingCal; }
            // Only entering the mode changes the microscope; leaving it leaves video and
            // magnification as they are.
            private set
            {   
                if (_isInManualLightingCal != value)
                {
                    _isInManualLightingCal = value;
                    NotifyPropertyChanged("IsInManualLightingCal");
                    if(_isInManualLightingCal)
                    {
                        IsLive = true;
                        _histogramProcessor.EnableMovingAve = false;
                        _microscope.StartVideo();
                        // Manual editing starts on the live exposure for the current mag, and the
                        // moving average is off so the histogram answers each slider move right
                        // away.
                        _manualExposureType = IsLowMag ? ManualExposureType.LowMagLive : ManualExposureType.HighMagLive;
                        NotifyPropertyChanged("ManualExposureType");
                        OnManualExposureTypeChanged();
                    }
                }
            }
        }

        public double ManualExposure
        {
            get { return _manualExposure; }
            set
            {   
                if (_manualExposure != value)
                {
                    _manualExposure = value;
                    NotifyPropertyChanged("ManualExposure");
                    OnManualExposureChanged();
                }
            }
        }

        public ManualExposureType ManualExposureType
        {
            get { return _manualExposureType; }
            set
            {   
                if (_manualExposureType != value)
                {
                    _manualExposureType = value;
                    NotifyPropertyChanged("ManualExposureType");
                    OnManualExposureTypeChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not we support user editing of the focus limits for the current fiber type.
        /// </summary>
        public bool CanEditFocusLimits
        {
            get { return _canEditFocusLimits; }
            private set
            {
                if (_canEditFocusLimits != value)
                {
                    _canEditFocusLimits = value;
                    NotifyPropertyChanged("CanEditFocusLimits");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum focus of the calibration.
        /// </summary>
        public double MinimumFocus
        {
            get { return _minimumFocus; }
            set
            {
                if (_minimumFocus != value)
                {
                    _minimumFocus = value;                    
                    NotifyPropertyChanged("MinimumFocus");
                    OnMinFocusChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the recommended focus of the calibration.
        /// </summary>
        public double RecommendedFocus
        {
            get { return _recommendedFocus; }
            set
            {
                if (_recommendedFocus != value)
                {
                    _recommendedFocus = value;                    
                    NotifyPropertyChanged("RecommendedFocus");
                    OnRecommendedFocusChanged();
                }
            }
        }

        /// <summary>
        /// This is intended to be called by the UI when the user first presses the corresponding button in the Focus pane,
        /// before they move the focus slider.
        /// </summary>
        public void BeginEditFocusLimits()
        {            
            // CanEditFocusLimits is rechecked along with IsBusy so editing does not start in the
            // middle of a calibration step.
            if (!IsBusy && CanEditFocusLimits) //we could just check CanEditFocusLimits (since it cannot be true when busy), but I want to be explicit here
            {
                IsLive = true;
                _microscope.StartVideo();
            }
        }

        void OnFiberTypeChanged()
        {
            // Epoxy125, PM and MM never allow focus limit edits; other types allow them only when
            // the microscope supports 1.7 focus and the setting enables the editor.
            switch(_fiberType)
            {
                case FiberType.Epoxy125:
                case FiberType.PM:
                case FiberType.MM:
                    CanEditFocusLimits = false;
                    break;
                default:
                    if (_microscope.Supports1Dot7Focus)
                        CanEditFocusLimits = _enableFocusLimitsSetting;

                    // Reloads the limits from the calibration for the new fiber type, since stored
                    // 0 values map to per-type defaults.
                    UpdateDefaultFocusLimits();
                    break;
            }           
        }

        void OnManualExposureChanged()
        {
            if(_isInManualLightingCal)
            {                
                // The exposure is applied to the live image at once so the user sees the effect
                // while dragging the slider.
                _microscope.Exposure = _manualExposure;
                //milk the new exposure time for everything we can
                _singleExp = _manualExposure;
                // Each lighting cal type ties its exposures together differently, so one manual
                // value fills every slot that shares it; for example, Double writes both low mag
                // slots from one value.
                switch (_lightingCalType)
                {
                    case LightingCalType.Single:
                        _lowStillExp = _highLiveExp = _highStillExp = _lowLiveExp = _singleExp;
                        break;
                    case LightingCalType.Double:
                        switch (_manualExposureType)
                        {
                            case ManualExposureType.LowMagLive:
                            case ManualExposureType.LowMagStill:
                                _lowLiveExp = _lowStillExp = _manualExposure;
                                break;
                            case ManualExposureType.HighMagLive:
                            case ManualExposureType.HighMagStill:
                                _highLiveExp = _highStillExp = _manualExposure;
                                // Only still exposures are sent to the microscope's still setting;
                                // live ones are applied through Exposure above.
                                _microscope.ExposureStill = _manualExposure;
                                break;
                        }
                        break;
                    case LightingCalType.Triple:
                        switch (_manualExposureType)
                        {
                            case ManualExposureType.LowMagLive:
                            case ManualExposureType.LowMagStill:
                                _lowLiveExp = _lowStillExp = _manualExposure;
                                break;
                            case ManualExposureType.HighMagLive:
                                _highLiveExp = _manualExposure;
                                break;
                            case ManualExposureType.HighMagStill:
                                _highStillExp = _manualExposure;
                                _microscope.ExposureStill = _manualExposure;
                                break;
                        }
                        break;
                    default:
                        switch (_manualExposureType)
                        {
                            case ManualExposureType.LowMagLive:
                                _lowLiveExp = _manualExposure;
                                break;
                            case ManualExposureType.LowMagStill:
                                _lowStillExp = _manualExposure;
                                break;
                            case ManualExposureType.HighMagLive:
                                _highLiveExp = _manualExposure;
                                break;
                            case ManualExposureType.HighMagStill:
                                _highStillExp = _manualExposure;
                                _microscope.ExposureStill = _manualExposure;
                                break;
                        }
                        break;
                }
            }
        }

        void OnManualExposureTypeChanged()
        {
            if(_isInManualLightingCal)
            {   
                switch(_manualExposureType)
                {
                    case ManualExposureType.LowMagLive:
                        _microscope.Magnification = MagnificationType.Low;
                        _microscope.Exposure = _lowLiveExp;
                        // Cuttlefish meters inside a 500 micron radius circle even in live and low
                        // mag modes; the others meter the whole image except for high mag still.
                        _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
                        if (IsCuttlefish)
                        {
                            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                            _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                            _lightingCal.HistogramCalculator.AddedRadiusUM = 500 - _claddingDiameter / 2;
                        }
                        break;
                    case ManualExposureType.LowMagStill:
                        _microscope.Magnification = MagnificationType.Low;
                        _microscope.Exposure = _lowStillExp;
                        _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
                        if (IsCuttlefish)
                        {
                            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                            _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                            _lightingCal.HistogramCalculator.AddedRadiusUM = 500 - _claddingDiameter / 2;
                        }
                        break;
                    case ManualExposureType.HighMagLive:
                        _microscope.Magnification = MagnificationType.High;
                        _microscope.Exposure = _highLiveExp;
                        _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
                        if (IsCuttlefish)
                        {
                            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                            _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                            _lightingCal.HistogramCalculator.AddedRadiusUM = 500 - _claddingDiameter / 2;
                        }
                        break;
                    case ManualExposureType.HighMagStill:
                        _microscope.Magnification = MagnificationType.High;
                        _microscope.Exposure = _highStillExp;
                        _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                        _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                        _lightingCal.HistogramCalculator.AddedRadiusUM = 0;
                        break;
                }
                // Reads back the value the microscope actually accepted so the slider shows what
                // is in effect.
                _manualExposure = _microscope.Exposure;
                NotifyPropertyChanged("ManualExposure");
            }
        }

        void SelectMicIfNecessary()
        {
            // Blocks until the selector reports the microscope initialized; the handler is removed
            // afterwards so a later selection does not signal a stale event.
            if (_mpcSelector.SelectedMicroscope != _microscope)
            {
                _micSelectedWait = new ManualResetEvent(false);
                _mpcSelector.SelectedMicroscopeInitialized += OnSelectedMicroscopeInitialized;
                _mpcSelector.SetSelectedMicroscope.ExecuteNow(_microscope);
                // This waits with no timeout, so Load hangs if the event never fires.
                _micSelectedWait.WaitOne();
                _mpcSelector.SelectedMicroscopeInitialized -= OnSelectedMicroscopeInitialized;
            }
        }

        void OnSelectedMicroscopeInitialized(object sender, EventArgs e)
        {
            _micSelectedWait.Set();
        }

        //re-implementations of the following MPC methods:
        // - MPC.CE.SelectProfile()
        // - MPC.Misc.UpdateConnDispParams()
        void InitCircleFinder()
        {
            FiberType fiberType = FiberType.Unknown;
            double claddingdia = 125;
            double cladDirt = 0.5;

            // Only a fresh calibration that is not a copy takes its fiber settings from the
            // selected profile; any other case keeps the calibration's own fiber type.
            if (_calibration.Metadata.IsNewCalibration && !_calibration.Metadata.IsCopy && _mpcSelector.SelectedProfile != null)
            {
                fiberType = _mpcSelector.SelectedProfile.FiberType;
                claddingdia = _mpcSelector.SelectedProfile.CladdingDiameter;
                cladDirt = _mpcSelector.SelectedProfile.CladdingDirtSensitivity;
            }
            else
            {
                fiberType = _calibration.FiberType;

                //get a suitable value for cladding diameter and sensitivity from the first available matching profile
                var prof = _mpcSelector.AvailableProfiles.FirstOrDefault(p => p.FiberType == fiberType);
                if (prof != null)
                {
                    claddingdia = prof.CladdingDiameter;
                    cladDirt = prof.CladdingDirtSensitivity;
                }
                else
                {
                    //default to 250 for PANDA or MMF                    
                    if (fiberType == FiberType.PM || fiberType == FiberType.MM)
                        claddingdia = 250;
                }
            }

            // Cuttlefish finds circles with the dirt sensitivity at zero.
            if (IsCuttlefish)
                cladDirt = 0;

            // FiberType and CladdingDiameter are set through their properties so both circle
            // finders get the values.
            FiberType = fiberType;                     
            CladdingDiameter = claddingdia;
            _liveCircleFinder.Sensitivity = cladDirt;
            _stillCircleFinder.Sensitivity = cladDirt;
            
            // The stored MicronsPerPixel is doubled to get the editor's low mag scale, which
            // CommitChanges and GetCalValues halve again; the Cuttlefish uses its fixed scale
            // instead of the stored one.
            LowMagUmpp = IsCuttlefish ? _cuttlefishFixedUmpp : _calibration.MicronsPerPixel*2;
        }

        //re-implementation of the MPC logic located in MPC.CE.NeedsCoarseCal() that decides whether or not
        //we need to perform the computations that determine the initial exposure value and initial Umpp value.
        bool NeedsCoarseCal()
        {
            // A fresh calibration that is not a copy has no exposure or scale yet, so the coarse
            // search must run.
            if (_calibration.Metadata.IsNewCalibration && !_calibration.Metadata.IsCopy)
                return true;

            if (_micDecorator.CurrentFocusRegion == FocusRegion.F) //laserscope will return this if user left focus pull tab hidden
                return true;

            // Without a circle in the last live frame the current exposure is taken as unusable.
            if (_lightingCal.LastLiveFrameRaw.Metadata.FiberCircle == null)
                return true;

            return false;
        }

        //re-implementation of the MPC logic located in MPC.CE.RunAutomatedOp()
        //This runs in two cases only:
        // - If the current operation is a new calibration "Copy" operation or "AI-2000 New Cal" operation (tab switching also does this)
        //   This case is determined by the NeedsCoarseCal() method.
        // - If we are carrying out the coarse operation as a necessary part of the larger complete 'RunAutomatedOp' outside of this method.
        CalibrationResult RunCoarseCal()
        {
            Progress = 0;

            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
            if (IsCuttlefish)
            {
                _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                // On a Cuttlefish the coarse search meters only inside a fixed circle in the
                // middle of a 640 by 480 frame, because its fiber circle is not yet known at this
                // stage.
                _lightingCal.HistogramCalculator.FixedCircle = new FiberCircle(320, 240, 208.3, 640, 480);
            }

            _exposureFinder.TargetMetric = TargetMetric.SaturationThreshold;
            double firstGood;

            //searching too low can cause the histogram to start to look abnormal (no more gaussian shape) which causes fiber circle finding to fail.
            //for example, the search can reduce exposure arbitrarily until all pixels of the capture are greater than the saturation threshold, which is not what we want.
            bool result = _exposureFinder.FindExposure(_microscope.Exposure, out firstGood);

            // The fixed circle is cleared and the whole image restored afterwards so later finds
            // do not keep metering against it.
            if (IsCuttlefish)
            {
                _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
                _lightingCal.HistogramCalculator.FixedCircle = null;
            }

            // A failed search is reported before an abort is checked, so an aborted search that
            // also returns false ends up as GeneralError here; RunAutoCalibration then turns it
            // into Aborted or UserCancelled from the flags.
            if (!result)
            {
                return CalibrationResult.GeneralError;
            }
            else if (_abortAll)
            {
                return CalibrationResult.Aborted;
            }

            Progress = 100;

            //re-find the fiber circle now that we have an initial exposure and have captured an image with this setting.
            _sizingCal.CaptureAndCompute();
            if (_sizingCal.CapturedImage == null)
            {
                Logger.Warn("CaptureAndCompute failed to capture image.");
                return CalibrationResult.GeneralError;
            }
            else if (_sizingCal.FiberCircle == null)
            {
                return CalibrationResult.CircleFindFailed;
            }

            //the capture leaves the video paused; the calibration editor wants live video, so start it again
            _microscope.StartVideo(); //calibration editor always starts off in live video mode
            if(!_lightingCal.WaitForNextLiveFrame(5*1000))
            {
                Logger.Warn("Timed out waiting for next live frame.");
                return CalibrationResult.GeneralError;
            }

            // Capturing can leave the focus reading in region F for a moment, so this waits up to
            // 8 times 250 ms before treating low focus as real.
            for (int i = 0; i < 8; ++i) //wait up to 2 seconds (1/4 second chunks) for focus to go back to init
            {
                if (_micDecorator.CurrentFocusRegion != FocusRegion.F)
                    break;
                Thread.Sleep(250);
            }
            
            //This case should be rare, because by this point focus should be back to normal, otherwise we could not have found the fiber circle.
            if (_micDecorator.CurrentFocusRegion == FocusRegion.F)
            {
                return CalibrationResult.FocusTooLow;
            }

             
            return CalibrationResult.Success;
        }

        //re-implementation os the MPC logic located in MPC.CE.RunAutomatedOp()
        //This runs for every complete cal operation.
        //it expects the low mag fiber circle to already be set to the calibrator's _lowMagSizingCircle field set from the coarse cal
        //when done, it will update the _lowMagSizingCircle and _calibratorObj's values for MicronsPerPixel and the four exposure settings.
        CalibrationResult RunFineCal()
        {
            // The fine cal sizes against the circle found by the coarse cal, so it cannot run on
            // its own.
            if(_lowMagSizingCircle == null)
            {
                Logger.Warn("Something went wrong. _lowMagSizingCircle is null. Theoretically we should never get here.");
                return CalibrationResult.GeneralError;
            }

            bool result = RunLightingCal();
            if (_abortAll) return CalibrationResult.Aborted;
            if (!result) return CalibrationResult.GeneralError; 

            // Centering also switches to high mag; when already at high mag the result from the
            // lighting cal stands.
            if (IsLowMag)
                result = CenterInHighMag(); //required by sizer
            if (_abortAll) return CalibrationResult.Aborted;
            if (!result)
            {
                Logger.Warn("Failed to find the low mag live circle.");
                return CalibrationResult.CircleFindFailed;
            }

            _sizingCal.CaptureAndCompute();
            if(_sizingCal.CapturedImage == null)
            {
                Logger.Warn("CaptureAndCompute failed to capture image.");
                return CalibrationResult.GeneralError;
            }
            else if(_sizingCal.FiberCircle == null)
            {
                return CalibrationResult.CircleFindFailed;
            }
            
            return CalibrationResult.Success;
        }

        //re-implementation MPC logic located in LightingCalibrator.DoCalibration* methods.
        bool RunLightingCal()
        {
            if (_lightingCalType == LightingCalType.Single)
            {
                return RunLightingCal_Single();
            }
            if (_lightingCalType == LightingCalType.Double)
            {
                return RunLightingCal_Double();
            }
            if (_lightingCalType == LightingCalType.Triple)
            {
                return RunLightingCal_Triple();
            }
            return RunLightingCal_Quad();
        }

        bool RunLightingCal_Single()
        {
            StatusText = "LightingCalibrator.ProgressType.SingleLightCalStarted".Localize();
            Progress = 0;

            _exposureFinder.TargetMetric = TargetMetric.SaturationPercent;
            _exposureFinder.SaturationPercent = 0.5;
            _exposureFinder.SettlingFrameCount = 10; //default
            _histogramProcessor.EnableMovingAve = false;
            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;

            // On failure or abort the exposure fields may already hold the finder's partial
            // output, and they are not restored.
            bool result = _exposureFinder.FindExposure(_microscope.Exposure, out _singleExp);
            if (_abortAll || !result) return false;

            _lowLiveExp = _lowStillExp = _highLiveExp = _highStillExp = _singleExp;

            Progress = 100;
            return true;
        }

        bool RunLightingCal_Double()
        {
            StatusText = "LightingCal_Double_Part1".Localize();
            Progress = 0;

            GoLowMag();

            _exposureFinder.TargetMetric = TargetMetric.SaturationPercent;
            _exposureFinder.SaturationPercent = 0.5;
            _exposureFinder.SettlingFrameCount = 10; //default
            _histogramProcessor.EnableMovingAve = false;
            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
            if (IsCuttlefish)
            {
                _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                // Widens the metered circle to a 500 micron radius whatever the cladding; for
                // example, 125 micron cladding adds 437.5 microns.
                _lightingCal.HistogramCalculator.AddedRadiusUM = 500 - _claddingDiameter / 2;
            }

            bool result = _exposureFinder.FindExposure(_microscope.Exposure, out _lowLiveExp);
            if (_abortAll || !result) return false;

            _lowStillExp = _lowLiveExp;
            StatusText = "LightingCal_Double_Part2".Localize();
            Progress = 0;

            if (!CenterInHighMag())
            {
                Logger.Warn("Failed to find low mag live circle.");
                return false;
            }

            _exposureFinder.SaturationPercent = 0.5;

            result = _exposureFinder.FindExposure(_microscope.Exposure, out _highLiveExp);
            if (_abortAll || !result) return false;

            _highStillExp = _highLiveExp;
            // The still exposure is also pushed to the microscope so captures use it at once.
            _microscope.ExposureStill = _highStillExp;

            Progress = 100;
            return true;
        }

        //low mag live and still share one exposure; high mag live and still are found separately
        bool RunLightingCal_Triple()
        {
            StatusText = "LightingCal_Triple_Part1".Localize();
            Progress = 0;

            GoLowMag();

            _exposureFinder.TargetMetric = TargetMetric.SaturationPercent;
            _exposureFinder.SaturationPercent = 0.5;
            // The triple cal settles over 20 frames with a moving average, unlike the single,
            // double and quad cals which use 10 frames without one.
            _exposureFinder.SettlingFrameCount = 20;
            _histogramProcessor.EnableMovingAve = true;
            _histogramProcessor.AverageStats = true;
            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
            if (IsCuttlefish)
            {
                _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                _lightingCal.HistogramCalculator.AddedRadiusUM = 500 - _claddingDiameter / 2;
            }

            bool result = _exposureFinder.FindExposure(_microscope.Exposure, out _lowLiveExp);
            if (_abortAll || !result) return false;

            _lowStillExp = _lowLiveExp;

            StatusText = "LightingCal_Triple_Part2".Localize();
            Progress = 0;

            if (!CenterInHighMag())
            {
                Logger.Warn("Failed to find low mag live circle.");
                return false;
            }

            _exposureFinder.SaturationPercent = 0.5;

            result = _exposureFinder.FindExposure(_microscope.Exposure, out _highLiveExp);
            if (_abortAll || !result) return false;

            StatusText = "LightingCal_Triple_Part3".Localize();
            Progress = 0;

            // High mag still meters only inside the fiber circle with no added radius, so the
            // cladding itself sets the histogram mean.
            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
            _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
            _lightingCal.HistogramCalculator.AddedRadiusUM = 0;
            _exposureFinder.TargetMetric = TargetMetric.HistogramMean;
            _exposureFinder.HistogramTarget = 175;

            result = _exposureFinder.FindExposure(_microscope.Exposure, out _highStillExp);
            if (_abortAll || !result) return false;

            _microscope.ExposureStill = _highStillExp;

            Progress = 100;
            return true;
        }

        bool RunLightingCal_Quad()
        {
            StatusText = "LightingCalibrator.ProgressType.LowMagLiveStarted".Localize();
            Progress = 0;

            GoLowMag();

            _exposureFinder.TargetMetric = TargetMetric.SaturationPercent;
            _exposureFinder.SaturationPercent = 0.5;
            _exposureFinder.SettlingFrameCount = 10; //default
            _histogramProcessor.EnableMovingAve = false;
            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.WholeImage;
            if (IsCuttlefish)
            {
                _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
                _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
                _lightingCal.HistogramCalculator.AddedRadiusUM = 500-_claddingDiameter/2;
            }

            bool result = _exposureFinder.FindExposure(_microscope.Exposure, out _lowLiveExp);
            if (_abortAll || !result) return false;
                        
            StatusText = "LightingCalibrator.ProgressType.LowMagStillStarted".Localize();
            Progress = 0;

            _exposureFinder.SaturationPercent = 1;

            result = _exposureFinder.FindExposure(_microscope.Exposure, out _lowStillExp);
            // Only the abort is checked here; a failed low mag still search does not stop the quad
            // cal, and whatever exposure the finder returned is kept.
            if (_abortAll) return false;

            StatusText = "LightingCalibrator.ProgressType.HighMagLiveStarted".Localize();
            Progress = 0;

            if (!CenterInHighMag())
            {
                Logger.Warn("Failed to find low mag live circle.");
                return false;
            }

            _exposureFinder.SaturationPercent = 0.5;
            result = _exposureFinder.FindExposure(_microscope.Exposure, out _highLiveExp);
            if (_abortAll || !result) return false;

            StatusText = "LightingCalibrator.ProgressType.HighMagStillStarted".Localize();
            Progress = 0;

            _lightingCal.HistogramCalculator.ROIType = RegionOfInterestType.FiberCircle;
            _lightingCal.HistogramCalculator.ROIPolarity = RegionOfInterestPolarity.Inside;
            _lightingCal.HistogramCalculator.AddedRadiusUM = 0;
            _exposureFinder.TargetMetric = TargetMetric.HistogramMean;
            _exposureFinder.HistogramTarget = 175;
            // The Cuttlefish aims its high mag still histogram mean at 140 instead of 175.
            if(IsCuttlefish)
                _exposureFinder.HistogramTarget = 140;
            
            result = _exposureFinder.FindExposure(_microscope.Exposure, out _highStillExp);
            if (_abortAll || !result) return false;

            _microscope.ExposureStill = _highStillExp;

            Progress = 100;
            return true;
        }

        void CenterFiber(FiberCircle fiberCircle)
        {
            double dx = fiberCircle.XCenter / fiberCircle.FrameWidth;
            double dy = fiberCircle.YCenter / fiberCircle.FrameHeight;
            // The circle centre is scaled to a 640 by 480 frame and offset from its middle; for
            // example, a circle at 400 of 640 pans X by 80.
            _microscope.PanX = (int) Math.Round(dx*640 - 320);
            _microscope.PanY = (int) Math.Round(dy*480 - 240);
        }

        //records the circle even if it is not centered in fov
        bool CenterInHighMag()
        {
            // The auto centerer is stopped while switching magnification and panning so it does
            // not move the view at the same time; it stays off if no circle is found.
            _autoCenterer.IsEnabled = false;
            GoLowMag();

            // Polls up to 8 times 250 ms, about 2 seconds, for the live finder to have a result
            // before falling back to a direct search on the last raw frame.
            for (int i = 0; i < 8; ++i) //be sure circle finder has found anything
            {
                if (_liveCircleFinder.LastFindSucceeded)
                    break;
                Thread.Sleep(250);
            }

            //liveCircleFinder is too early in the loading/copy operation, so try to find it here
            FiberCircle circle = _liveCircleFinder.LastKnownLocation;
            if (!_liveCircleFinder.LastFindSucceeded)
            {
                var fdata = _lightingCal.LastLiveFrameRaw;
                if (fdata != null)
                    circle = _liveCircleFinder.FindCircleInRange(fdata);
            }

            // The circle is kept even when it is null so GetCalValues reports the outcome of the
            // last attempt.
            _centerInHighMagCircle = circle;

            if (circle == null)
                return false;

            // The circle was found at low mag, and its position relative to the frame is what pans
            // the high mag view onto the fiber.
            GoHighMag();            
            CenterFiber(circle);
            _autoCenterer.IsEnabled = true;
            return true;
        }

        #region //Non-Trivial properties

        bool IsLowMag { get { return (_microscope.Magnification == MagnificationType.Low); } }

        bool IsLowResolution { get { return (_microscope.VideoResolution == VideoResolution.Low); } }

        void GoLowMag()
        {
            if (!IsLowMag)
            {
                _microscope.Magnification = MagnificationType.Low;
                // Gives the optics a second to settle after the magnification change before the
                // next frame is used.
                Thread.Sleep(1000);
            }
        }

        void GoHighMag()
        {
            if (IsLowMag)
            {
                _microscope.Magnification = MagnificationType.High;
                Thread.Sleep(1000);
            }
        }

        bool IsCuttlefish { get { return (_microscope.DeviceType == SCFDeviceType.SCF_CUTTLEFISH_1); } }

        #endregion

        #region //Event handlers

        void microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Magnification":
                    _stillCircleFinder.ApproximateUMPP = _lowMagUmpp * (IsLowMag ? 1 : 0.5);
                    _liveCircleFinder.ApproximateUMPP = _stillCircleFinder.ApproximateUMPP * (IsLowResolution ? 2 : 1);
                    if (_isInManualLightingCal)
                    {
                        switch (_manualExposureType)
                        {
                            case ManualExposureType.LowMagLive:
                            case ManualExposureType.HighMagLive:
                                // A magnification change made elsewhere switches the manual target
                                // to the matching mag while keeping live or still, so the slider
                                // edits the exposure for what is shown.
                                ManualExposureType = IsLowMag ? ManualExposureType.LowMagLive : ManualExposureType.HighMagLive;
                                break;
                            case ManualExposureType.LowMagStill:
                            case ManualExposureType.HighMagStill:
                                ManualExposureType = IsLowMag ? ManualExposureType.LowMagStill : ManualExposureType.HighMagStill;
                                break;
                        }
                    }
                    break;
                case "VideoResolution":
                    _liveCircleFinder.ApproximateUMPP = _stillCircleFinder.ApproximateUMPP * (IsLowResolution ? 2 : 1);
                    break;
                case "VideoState":
                    if (_microscope.VideoState == VideoState.Started)
                        _microscope.LowMagUmpp = _lowMagUmpp;
                    break;
            }
        }

        void exposureFinder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            double currentExp;

            switch (e.PropertyName)
            {
                //When the exposure finder assigns either of these values, we should report to the UI that we are making progress.
                case "LowerBound":
                case "UpperBound":
                    // The search window narrows as the finder converges, so 100 minus its width
                    // rises toward 100; this assumes the bounds span at most 100.
                    currentExp = 100 - (_exposureFinder.UpperBound - _exposureFinder.LowerBound); //in (0,100)
                    // For any target metric other than the default, progress is bent by (e^x -
                    // 1)/(e - 1) so early steps count for less; for example, a width of 50 gives x
                    // = 0.5 and about 37.8 percent instead of 50.
                    if (_exposureFinder.TargetMetric != default(TargetMetric))
                    {
                        currentExp /= 100;
                        // The curve maps 0 to 0 and 1 to 100, so the progress range stays 0 to
                        // 100.
                        currentExp = 100 * (Math.Exp(currentExp) - 1) / (Math.E - 1);
                    }
                    Progress = currentExp;
                    break;
            }
        }

        void sizingCal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MicronsPerPixel")
                LowMagUmpp = _sizingCal.MicronsPerPixel*(IsLowMag ? 1 : 2);
        }

        #endregion

        /// <summary>
        /// This method serves as the adapter between this class's internal state and the external API.
        /// During the course of editing a calibration, this class is the authority on what the fiber type and lighting cal settings are.
        /// (We don't know a priori what fiber type the user is going to calibrate yet).
        /// </summary>
        public void CommitChanges()
        {   
            //transfer internal state back into input _calibration object
            _calibration.Name = _calibrationName;
            _calibration.FiberType = _fiberType;

            //handle exposures
            if (_lightingCalType == LightingCalType.Single)
            {
                _calibration.LowMagExposureLive = _singleExp;
                _calibration.HighMagExposureLive = _singleExp;
                _calibration.LowMagExposureStill = _singleExp;
                _calibration.HighMagExposureStill = _singleExp;
            }
            else
            {
                _calibration.LowMagExposureLive = _lowLiveExp;
                _calibration.HighMagExposureLive = _highLiveExp;
                _calibration.LowMagExposureStill = _lowStillExp;
                _calibration.HighMagExposureStill = _highStillExp;
            }

            //handle Umpp
            var umpp = _lowMagUmpp;
            // On a Cuttlefish the fixed scale wins unless the user ran the manual sizing cal in
            // this session; auto cal clears the override, so only a manual sizing run keeps the
            // measured scale.
            if (IsCuttlefish && !_userOverrodeFixedUmpp)
                umpp = _cuttlefishFixedUmpp;

            // The editor keeps the low mag scale at twice the stored value, so storing half
            // reverses the doubling done in InitCircleFinder; for example, 2.4 umpp in the editor
            // is saved as 1.2.
            _calibration.MicronsPerPixel = umpp*0.5;

            //and focus, um-pix
            if (_canEditFocusLimits)
            {
                _calibration.MinRawFocus = ToDeviceFocusLimit(_minimumFocus, true);
                _calibration.NominalRawFocus = ToDeviceFocusLimit(_recommendedFocus, false);
            }                         
        }

        /// <summary>
        /// This method serves as the adapter between the external API and internal state of this class.
        /// This method is called after auto cal has been run to extract the results.
        /// </summary>
        public void GetCalValues(out Calibration cal, out FiberCircle centerInHighMagCircle)
        {
            cal = new Calibration();

            //handle exposures
            if (_lightingCalType == LightingCalType.Single)
            {
                cal.LowMagExposureLive = _singleExp;
                cal.HighMagExposureLive = _singleExp;
                cal.LowMagExposureStill = _singleExp;
                cal.HighMagExposureStill = _singleExp;
            }
            else
            {
                cal.LowMagExposureLive = _lowLiveExp;
                cal.HighMagExposureLive = _highLiveExp;
                cal.LowMagExposureStill = _lowStillExp;
                cal.HighMagExposureStill = _highStillExp;
            }

            //handle Umpp
            cal.MicronsPerPixel = _lowMagUmpp*0.5;

            centerInHighMagCircle = _centerInHighMagCircle;
            
            //This function should not handle focus information, only cal values and circle refernce.
        }
    
        /// <summary>
        /// calls abort on exposurefinder if it is still running
        /// </summary>
        public void Close()
        {
            // Close may be called more than once; only the first call cleans up.
            if (_isClosed) return;
            _isClosed = true;

            IsBusy = false;

            // Stops any search still running before its subcomponents are disposed.
            _abortAll = true;
            _exposureFinder.Abort();

            //helpful for debugging
            if (_lightingCalType == LightingCalType.Single)
                Logger.Debug("Cal values: {0:f1}, {1:f3}", _singleExp, _lowMagUmpp);
            else
                Logger.Debug("Cal values: {0:f1}, {1:f1}, {2:f1}, {3:f1}, {4:f3}", _lowLiveExp, _lowStillExp, _highLiveExp, _highStillExp, _lowMagUmpp);


            _microscope.PropertyChanged -= microscope_PropertyChanged;
            
            _lightingCal.Dispose();
            _liveCircleFinder.Dispose();
            _stillCircleFinder.Dispose();
            _lightingCal.ExposureFinder.Dispose();
            _autoCenterer.Dispose();
            
            if (_microscope.IsConnected)
            {
                _microscope.StartVideo(); //back to Parking Lot Pg 2
                // Only re-selects a slot found in Load; -1 means there was none.
                if (_micsInitialCalIndex >= 0)
                {
                    _microscope.SendCommand("SEL " + _micsInitialCalIndex.ToInvariantString());
                }
            }
            
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        #endregion

        #endregion

        public event EventHandler Closed;

        void OnMinFocusChanged()
        {
            // Keeps the recommended focus above the minimum; 0 means unset, so it never pushes the
            // recommended value.
            if (_minimumFocus != 0 && _minimumFocus >= _recommendedFocus)
                RecommendedFocus = _minimumFocus + 1;

            double val = ToDeviceFocusLimit(_minimumFocus, true);
            // The limit is sent to the device straight away so the live focus bar reflects the
            // edit before the calibration is saved.
            _microscope.SendCommand("MINFOCUS " + ((int)val).ToString());
        }

        void OnRecommendedFocusChanged()
        {
            // Clearing the recommended focus also clears the minimum, since a minimum without a
            // recommended value is not kept.
            if (_recommendedFocus == 0)
                MinimumFocus = 0;
            else if (_recommendedFocus<=_minimumFocus)
                MinimumFocus = _recommendedFocus - 1;

            double val = ToDeviceFocusLimit(_recommendedFocus, false);
            _microscope.SendCommand("NOMINALFOCUS " + ((int)val).ToString());
        }

        double ToFCProFocusLimit(double value, bool isMinFocus)
        {
            // 255 is how the device marks an unset limit, and the editor shows an unset limit as
            // 0.
            if(value == 255) //device value for a focus limit that is not set
                return 0;
            // A device value of 0 means the fiber type's default, so the editor shows that default
            // focus value instead.
            if(value == 0)
            {
                if (isMinFocus)
                    return (double)FocusBar.GetDefaultMinimumFocus(new EVTARA.FIT.FiberChek.Microscopes.FiberInfo(_fiberType, 0, 0));
                return (double)FocusBar.GetDefaultRecommendedFocus(new EVTARA.FIT.FiberChek.Microscopes.FiberInfo(_fiberType, 0, 0));
            }
            return value;
        }

        /// <summary>
        /// Reverses ToFCProFocusLimit: 0 in the editor becomes 255 (unset), and a value equal to
        /// the fiber type's default is stored as 0 so it keeps following the default.
        /// </summary>
        double ToDeviceFocusLimit(double value, bool isMinFocus)
        {
            if(value == 0)
                return 255; //device value for a focus limit that is not set
            if(isMinFocus)
            {
                if(value == (double)FocusBar.GetDefaultMinimumFocus(new EVTARA.FIT.FiberChek.Microscopes.FiberInfo(_fiberType, 0, 0)))
                    return 0;
            }
            else
            {
                if(value == (double)FocusBar.GetDefaultRecommendedFocus(new EVTARA.FIT.FiberChek.Microscopes.FiberInfo(_fiberType, 0, 0)))
                    return 0;
            }
            return value;
        }

        void UpdateDefaultFocusLimits()
        {
            if (_canEditFocusLimits)
            {
                _minimumFocus = ToFCProFocusLimit(_calibration.MinRawFocus, true);
                _recommendedFocus = ToFCProFocusLimit(_calibration.NominalRawFocus, false);
                NotifyPropertyChanged("MinimumFocus");
                NotifyPropertyChanged("RecommendedFocus");
            }
        }
    }
}
