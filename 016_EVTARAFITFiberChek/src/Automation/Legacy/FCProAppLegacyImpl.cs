/*
 * Adapts the running FiberChek application to a legacy COM-style automation interface. Property
 * reads and writes and method calls become calls on the main window's inspection module, test
 * workflow, OPM module and stored config, and application events are turned back into the legacy
 * events. Most members first test IsInvokeRequired and, when called off the UI thread, re-enter
 * themselves through the Dispatcher, so the real work runs on the dispatcher thread while the
 * caller blocks. Config-backed settings follow a GetConfig, change, CommitConfig sequence. Where
 * the new model has no value, legacy enums get the cast value -1.
 */
using System;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.OPM;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using System.IO;
using EVTARA.FIT.FiberChek.Application.Setup;
using IInspectionModule = EVTARA.FIT.FiberChek.Automation.Inspection.IInspectionModule;
using ITestWorkflow = EVTARA.FIT.FiberChek.Automation.Inspection.ITestWorkflow;
using IOPMModule = EVTARA.FIT.FiberChek.Automation.OPM.IOPMModule;
using IMicroscope = EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;

namespace EVTARA.FIT.FiberChek.Automation.Legacy
{
    /// <summary>
    /// Because the class derives from MarshalByRefObject, callers in another application domain
    /// work through a proxy to this instance, so each call and event reaches this one object.
    /// </summary>
    public class FCProAppLegacyImpl : MarshalByRefObject, IFCProLegacyCOM, IFCProLegacyCOMEvents
    {
        #region Events

        /// <summary>
        /// Each event here is raised only from the private handlers in the Event Handler region,
        /// and each handler checks for subscribers first, so an application event that arrives with
        /// no subscriber is dropped.
        /// </summary>
        public event OnCameraButtonDelegate OnCameraButton;
        public event OnFocusChangedDelegate OnFocusChanged;
        public event OnTestStartedDelegate OnTestStarted;
        public event OnTestCompleteDelegate OnTestComplete;
        public event OnFreezeCameraDelegate OnFreezeCamera;
        public event OnLiveCameraDelegate OnLiveCamera;
        public event OnClosingDelegate OnClosing;
        public event OnPowerReadingChangedDelegate OnPowerReadingChanged;
        public event OnReportCompleteDelegate OnReportComplete;
        public event OnReportStartingDelegate OnReportStarting;
        public event OnFocusingDelegate OnFocusing;
        public event OnImageAcquisitionCompleteDelegate OnImageAcquisitionComplete;
        public event OnViewActivatedDelegate OnViewActivated;
        public event OnFiberInsertedDelegate OnFiberInserted;

        #endregion

        #region Fields

        /// <summary>
        /// Kept after construction so services such as IAutoFocus, IReadingsLogger, IMicroscope,
        /// IMicroscopeSelector and IOPMImportWorkflow can be resolved on demand in individual
        /// members.
        /// </summary>
        private IUnityContainer _container;

        private IInspectionModule _inspModule;
        /// <summary>
        /// Test workflow taken from the inspection module; it drives freeze, live, test and save
        /// actions and supplies the State and LastInspectionResult that many getters consult.
        /// </summary>
        private ITestWorkflow _testWorkflow;
        private IOPMModule _opmModule;
        private IWindow _window;
        private IApplication _app;
        /// <summary>
        /// Second workflow, resolved from the container; only its GoLive and ReportArchived events
        /// and its SaveReport command parameter are used here, alongside _testWorkflow.
        /// </summary>
        private IQuickTestWorkflow _realTestWorfklow;
        /// <summary>
        /// Resolved lazily on first use by SetPowerMeterNotes or LogPowerReading, then reused by
        /// both.
        /// </summary>
        private IReadingsLogger _opmReadingsLogger;

        /// <summary>
        /// Static, so one logger is shared by all instances; it is created by the first constructor
        /// call that finds it null.
        /// </summary>
        private static ILogger Logger;

        /// <summary>
        /// True only while Calibrate is running the microscope setup command;
        /// micDevSetupOpened_EventRaised reads it to tell a calibration request from any other
        /// opening of device setup.
        /// </summary>
        private bool _calledCalibrate;

        /// <summary>
        /// Short aliases for the automation magnification values, compared against the nullable
        /// magnification read from the image controls.
        /// </summary>
        private const EVTARA.FIT.FiberChek.Automation.Inspection.Magnification LowMag = EVTARA.FIT.FiberChek.Automation.Inspection.Magnification.Low;
        private const EVTARA.FIT.FiberChek.Automation.Inspection.Magnification HighMag = EVTARA.FIT.FiberChek.Automation.Inspection.Magnification.High;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads app.MainWindow at once and takes the inspection and OPM modules from it, so the
        /// main window must already be set when this object is built.
        /// </summary>
        public FCProAppLegacyImpl(IUnityContainer container, Dispatcher dispatcher, IApplication app)
        {
            if (Logger == null)
            {
                Logger = container.Resolve<ILoggerFactory>().CreateLogger(GetType());
            }

            _container = container;
            Dispatcher = dispatcher;
            _app = app;

            _window = app.MainWindow;
            // This subscription is what later raises OnClosing.
            _window.Closed += window_Closed;

            _inspModule = _window.GetInspectionModule();
            _testWorkflow = _inspModule.TestWorkflow;

            // Live and report-archived notifications come from this workflow, while inspection
            // completion and image capture come from _testWorkflow.
            _realTestWorfklow = _container.Resolve<IQuickTestWorkflow>();

            _opmModule = _window.GetOPMModule();


            var ea = _container.Resolve<IEventScope>();

            // Device setup opening is watched so that Calibrate can steer the setup view to its
            // calibrations page; see micDevSetupOpened_EventRaised.
            ea.GetEvent<MicDeviceSetup>(EventIDs.Window.DeviceSetupOpened).EventRaised += micDevSetupOpened_EventRaised;

            // Chrome eventing
            ea.GetEvent<ButtonEventArgs>(EventIDs.Window.MicroscopeButtonEvent).AddHandler(OnMicroscopeButtonEvent);
            // Each subscription from here maps one application event to one legacy event:
            // inspection start to OnTestStarted, capture complete to OnImageAcquisitionComplete,
            // workflow completion to OnTestComplete, image capture to OnFreezeCamera and go-live
            // to OnLiveCamera.
            ea.GetEvent(EventIDs.Window.InspectionStarted).AddHandler(OnInspectionStartedEvent);
            ea.GetEvent(EventIDs.Window.InspectionImageCaptureComplete).AddHandler(OnInspectionImageCaptureCompleteEvent);
            _testWorkflow.InspectionCompleted += testWorflow_InspectionCompleted;
            _testWorkflow.ImageCaptured += testWorflow_ImageCaptured;
            _realTestWorfklow.GoLiveEvent.AddHandler(OnGoLiveEvent);

            // Archive start and completion map to OnReportStarting and OnReportComplete;
            // completion carries a string argument that is forwarded unchanged.
            ea.GetEvent(EventIDs.Window.ReportArchiveStarted).AddHandler(OnReportArchiveStartedEvent);
            _realTestWorfklow.ReportArchivedEvent.AddHandler(OnReportArchivedEvent);

            // Fiber insertion maps to OnFiberInserted, and autofocus events map to OnFocusing with
            // a translated status.
            ea.GetEvent(EventIDs.Window.FiberInserted).AddHandler(OnFiberInsertedEvent);

            ea.GetEvent<AutoFocusEventArgs>(EventIDs.Window.AutoFocusEvent).AddHandler(OnAutoFocusEvent);
        }


        #endregion

        #region Event Handler

        
        /// <summary>
        /// Passes the focus-button and capture-button states from the event arguments as the two
        /// legacy parameters, in that order.
        /// </summary>
        private void OnMicroscopeButtonEvent(CATEventArgs<ButtonEventArgs> e)
        {
            var args = e.Arg;
            if (OnCameraButton != null)
            {
                OnCameraButton(args.FocusButtonPressed, args.CaptureButtonPressed);
            }
        }

        private void OnInspectionStartedEvent(CATEventArgs e)
        {
            if (OnTestStarted != null)
            {
                OnTestStarted();
            }
        }

        private void OnInspectionImageCaptureCompleteEvent(CATEventArgs e)
        {
            if (OnImageAcquisitionComplete != null)
            {
                OnImageAcquisitionComplete();
            }
        }

        /// <summary>
        /// Translates the workflow's last result into the legacy TestResult. Pass and Fail map
        /// directly, while a missing result, NotSet or any other value is reported as the cast
        /// value -1.
        /// </summary>
        private void testWorflow_InspectionCompleted(object sender, EventArgs e)
        {
            if (OnTestComplete != null)
            {
                var atcResult = EVTARA.FIT.FiberChek.Automation.Inspection.TestResult.NotSet;
                // Starts as -1 so that every case the two checks below do not match falls through
                // as no result.
                TestResult legacyResult = (TestResult)(-1);

                if (_testWorkflow.LastInspectionResult != null)
                    atcResult = _testWorkflow.LastInspectionResult.TestResult;
                if (atcResult == EVTARA.FIT.FiberChek.Automation.Inspection.TestResult.Pass)
                    legacyResult = TestResult.Pass;
                else if (atcResult == EVTARA.FIT.FiberChek.Automation.Inspection.TestResult.Fail)
                    legacyResult = TestResult.Fail;
                
                OnTestComplete(legacyResult);
            }
        }

        /// <summary>
        /// Raised when the workflow captures an image; the legacy interface reports this as the
        /// camera freezing.
        /// </summary>
        private void testWorflow_ImageCaptured(object sender, EventArgs e)
        {
            if (OnFreezeCamera != null)
            {
                OnFreezeCamera();
            }
        }

        private void OnGoLiveEvent(CATEventArgs e)
        {
            if (OnLiveCamera != null)
            {
                OnLiveCamera();
            }
        }

        private void window_Closed(object sender, EventArgs e)
        {
            if (OnClosing != null)
            {
                OnClosing();
            }
        }

        private void OnReportArchiveStartedEvent(CATEventArgs e)
        {
            if (OnReportStarting != null)
            {
                OnReportStarting();
            }
        }

        private void OnReportArchivedEvent(CATEventArgs<string> e)
        {
            if (OnReportComplete != null)
            {
                OnReportComplete(e.Arg);
            }
        }

        private void OnFiberInsertedEvent(CATEventArgs e)
        {
            if (OnFiberInserted != null)
            {
                OnFiberInserted();
            }
        }

        /// <summary>
        /// legacyStatus starts as Passed, so any event type other than Started or Ended, and any
        /// Ended error code not listed in the switch, is reported as Passed. For example, Ended
        /// with AutoFocusFailed gives TimedOut, and Ended with AutoFocusMotorMoveError gives
        /// HardwareError.
        /// </summary>
        private void OnAutoFocusEvent(CATEventArgs<AutoFocusEventArgs> e)
        {
            if (OnFocusing != null)
            {
                var legacyStatus = AutoFocusStatus.Passed;

                if (e.Arg.EventType == AutoFocusEventType.Started)
                    legacyStatus = AutoFocusStatus.Started;
                else if (e.Arg.EventType == AutoFocusEventType.Ended)
                {
                    switch (e.Arg.ErrorCode)
                    {
                        case ErrorCode.NoError:
                            legacyStatus = AutoFocusStatus.Passed;
                            break;
                        case ErrorCode.AutoFocusFailed:
                            legacyStatus = AutoFocusStatus.TimedOut;
                            break;
                        case ErrorCode.AutoFocusMotorMoveError:
                            legacyStatus = AutoFocusStatus.HardwareError;
                            break;
                        case ErrorCode.LowFocusValue:
                            legacyStatus = AutoFocusStatus.LowFocusValue;
                            break;
                        case ErrorCode.OutOfRangeAutoFocus:
                            legacyStatus = AutoFocusStatus.OutOfRange;
                            break;
                        case ErrorCode.AutoFocusAborted:
                            legacyStatus = AutoFocusStatus.Aborted;
                            break;
                    }
                }

                OnFocusing(legacyStatus);
            }
        }

        #endregion

        /// <summary>
        /// Dispatcher of the UI thread, passed to the constructor; IsInvokeRequired and every
        /// Invoke helper rely on it.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get;
            set;
        }

        #region IFCProLegacyCOM Members

        /// <summary>
        /// Run and Start both have empty bodies and return at once.
        /// </summary>
        public void Run()
        {
        }

        /// <summary>
        /// Returns the main window captured in the constructor.
        /// </summary>
        public IWindow GetStandardInterface()
        {
            return _window;
        }

        public void Start(bool useCallingThread)
        {
        }

        public bool TestFiberEnabled
        {
            get { return GetTestFiberEnabled(); }
        }

        /// <summary>
        /// On a foreign thread this hands itself to the dispatcher and returns whatever the
        /// UI-thread call returned; on the UI thread it reads the workflow directly. The other
        /// enabled flags below follow the same pattern.
        /// </summary>
        private bool GetTestFiberEnabled()
        {
            if (IsInvokeRequired)
                return Invoke(GetTestFiberEnabled);

            return _testWorkflow.CanTestFiber;
        }

        public bool ArchiveEnabled
        {
            get { return GetArchiveEnabled(); }
        }

        private bool GetArchiveEnabled()
        {
            if (IsInvokeRequired)
                return Invoke(GetArchiveEnabled);
            return _testWorkflow.CanSaveReport;
        }

        public bool FreezeEnabled
        {
            get { return GetFreezeEnabled(); }
        }

        private bool GetFreezeEnabled()
        {
            if (IsInvokeRequired)
                return Invoke(GetFreezeEnabled);
            return _testWorkflow.CanFreezeImage;
        }

        public bool LiveEnabled
        {
            get { return GetLiveEnabled(); }
        }

        private bool GetLiveEnabled()
        {
            if (IsInvokeRequired)
                return Invoke(GetLiveEnabled);
            return _testWorkflow.CanGoLive;
        }

        public bool ShowOverlays
        {
            get
            {
                return GetShowOverlays();
            }
            set
            {
                // The setter logs before dispatch, so the trace is written once, on the caller's
                // thread.
                Logger.Trace("ShowOverlays = {0}", value);
                SetShowOverlays(value);
            }
        }

        private bool GetShowOverlays()
        {
            if (IsInvokeRequired)
                return Invoke(GetShowOverlays);
            return _inspModule.InspectedImageControls.ShowOverlays;
        }

        /// <summary>
        /// Off the UI thread the method re-invokes itself synchronously and then returns, so the
        /// control is changed only once, on the dispatcher thread.
        /// </summary>
        private void SetShowOverlays(bool value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetShowOverlays, value);
                return;
            }
            _inspModule.InspectedImageControls.SetShowOverlays(value);
        }

        public int Hwnd { get; set; }

        public int NumberOfProfiles
        {
            get
            {
                return GetNumberOfProfiles();
            }
        }

        /// <summary>
        /// Count of profiles in the inspection module's list; ActiveProfile and GetProfileName
        /// index into this same list.
        /// </summary>
        private int GetNumberOfProfiles()
        {
            if (IsInvokeRequired)
                return Invoke(GetNumberOfProfiles);
            return _inspModule.AvailableProfiles.Count;
        }

        public int ActiveProfile
        {
            get
            {
                return GetActiveProfile();
            }
            set
            {
                Logger.Trace("ActiveProfile = {0}", value);
                SetActiveProfile(value);
            }
        }

        /// <summary>
        /// Returns the zero-based position of the selected profile in AvailableProfiles, or -1 when
        /// no profile is selected.
        /// </summary>
        private int GetActiveProfile()
        {
            if (IsInvokeRequired)
                return Invoke(GetActiveProfile);

            if (_inspModule.SelectedProfile == null)
                return -1;

            return _inspModule.AvailableProfiles.IndexOf(_inspModule.SelectedProfile);
        }

        /// <summary>
        /// The index goes straight to SetSelectedProfile, so the module decides how values outside
        /// the list are treated.
        /// </summary>
        private void SetActiveProfile(int value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetActiveProfile, value);
                return;
            }

            _inspModule.SetSelectedProfile(value);
        }

        /// <summary>
        /// Unlike its neighbours this always goes through Dispatcher.Invoke, even on the UI thread,
        /// where a synchronous Dispatcher.Invoke runs the delegate directly.
        /// </summary>
        public string GetProfileName(int Index)
        {
            return (string)Dispatcher.Invoke(new Func<string>(() => { return _inspModule.AvailableProfiles[Index].Name; }));
        }

        public TestResult InspectionResult
        {
            get { return GetInspectionResult(); }
        }

        /// <summary>
        /// A null result or NotSet gives the cast value -1, Pass gives Pass, and every other value
        /// gives Fail. The completion event handler instead reports a value other than Pass or Fail
        /// as -1, so the two can differ for such a value.
        /// </summary>
        private TestResult GetInspectionResult()
        {
            if (IsInvokeRequired)
                return Invoke(GetInspectionResult);

            EVTARA.FIT.FiberChek.Automation.Inspection.TestResult? result = null;
            if (_inspModule.TestWorkflow.LastInspectionResult != null)
            {
                result = _inspModule.TestWorkflow.LastInspectionResult.TestResult;
            }

            if (result != null && result != EVTARA.FIT.FiberChek.Automation.Inspection.TestResult.NotSet)
                return result == EVTARA.FIT.FiberChek.Automation.Inspection.TestResult.Pass ? TestResult.Pass : TestResult.Fail;
            return (TestResult)(-1);
        }

        public string Microscope
        {
            get
            {
                return GetMicroscopeName();
            }
        }

        /// <summary>
        /// Full name of the selected microscope, or null when none is selected.
        /// </summary>
        private string GetMicroscopeName()
        {
            if (IsInvokeRequired)
                return Invoke(GetMicroscopeName);
            if (_inspModule.SelectedMicroscope != null)
                return _inspModule.SelectedMicroscope.FullName;
            return null;
        }

        /// <summary>
        /// The bar visibility and bar location members throw NotSupportedException on every call.
        /// </summary>
        public int GetBarVisible(int Index)
        {
            throw new NotSupportedException();
        }

        public void PutBarVisible(int Index, int pVal)
        {
            throw new NotSupportedException();
        }

        public int GetBarLocation(int index)
        {
            throw new NotSupportedException();
        }

        public void PutBarLocation(int Index, int pVal)
        {
            throw new NotSupportedException();
        }

        public Magnification Magnification
        {
            get
            {
                return GetMagnification();
            }
            set
            {
                Logger.Trace("Magnification = {0}", value);
                SetMagnification(value);
            }
        }

        /// <summary>
        /// Reads the live view's magnification: null gives the cast value -1, the low value gives
        /// Low, and any other value gives High.
        /// </summary>
        private Magnification GetMagnification()
        {
            if (IsInvokeRequired)
                return Invoke(GetMagnification);

            EVTARA.FIT.FiberChek.Automation.Inspection.Magnification? mag = _inspModule.LiveImageControls.Magnification;
            if (mag == null)
                return (Magnification)(-1);
            else
                return mag == LowMag ? Magnification.Low : Magnification.High;
        }

        /// <summary>
        /// A legacy value of -1 is rejected with ArgumentOutOfRangeException. High maps to High and
        /// every other value maps to Low. The check runs after dispatch, so for a call from another
        /// thread the exception comes out of the dispatched call.
        /// </summary>
        private void SetMagnification(Magnification value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetMagnification, value);
                return;
            }

            if (value == (Magnification)(-1))
                throw new ArgumentOutOfRangeException();

            var mag = value == Magnification.High ? EVTARA.FIT.FiberChek.Automation.Inspection.Magnification.High : EVTARA.FIT.FiberChek.Automation.Inspection.Magnification.Low;
            // When the workflow is Live or Frozen it gets a GoLive call before the change; in any
            // other state the magnification is set without that call.
            if (_testWorkflow.State == TestWorkflowState.Live || _testWorkflow.State == TestWorkflowState.Frozen)
                _testWorkflow.GoLive();  // this call is supposed to do nothing in the current state, delaying the magnification change until camera is Live
            _inspModule.LiveImageControls.SetMagnification(mag);
        }

        /// <summary>
        /// Calls Dispatcher.Invoke directly because no helper overload takes a Func with an
        /// InspectionImage argument.
        /// </summary>
        public bool GetInspectionImageAvailable(InspectionImage inspectionImage)
        {
            if (IsInvokeRequired)
                return (bool)Dispatcher.Invoke(new Func<InspectionImage, bool>(GetInspectionImageAvailable), inspectionImage);

            // While the workflow is Live or Frozen, no inspected image is reported as available.
            // Otherwise each legacy image maps to one flag on the inspected image controls, and
            // unlisted values give false.
            if (_inspModule.TestWorkflow.State == TestWorkflowState.Live || _inspModule.TestWorkflow.State == TestWorkflowState.Frozen)
                return false;

            var iic = _inspModule.InspectedImageControls;
            switch (inspectionImage)
            {
                default:
                    return false;
                case InspectionImage.Low:
                    return iic.HasLowMagImage;
                case InspectionImage.High:
                    return iic.HasHighMagImage;
                case InspectionImage.HighScratchView:
                    return iic.HasScratchViewImage;
            }
        }

        public InspectionImage InspectionImage
        {
            get
            {
                return GetInspectionImage();
            }
            set
            {
                Logger.Trace("InspectionImage = {0}", value);
                SetInspectionImage(value);
            }
        }

        private InspectionImage GetInspectionImage()
        {
            if (IsInvokeRequired)
                return Invoke(GetInspectionImage);

            // spec: Return InspectionImage.NoImage (-1) when state is not freeze. didn't implement Links since it requires extra effort to map to old object model
            if (_inspModule.TestWorkflow.State == TestWorkflowState.Live || _inspModule.TestWorkflow.State == TestWorkflowState.Frozen)
                return (InspectionImage)(-1);

            // Low magnification gives Low. High magnification gives High or HighScratchView
            // depending on ShowScratchView. A null magnification gives -1.
            var mag = _inspModule.InspectedImageControls.Magnification;
            if (mag == null)
                return (InspectionImage)(-1);
            else if (mag == LowMag)
                return InspectionImage.Low;
            else if (!_inspModule.InspectedImageControls.ShowScratchView)
                return InspectionImage.High;
            else
                return InspectionImage.HighScratchView;
        }

        private void SetInspectionImage(InspectionImage value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetInspectionImage, value);
                return;
            }

            // spec: setting to an unset value does nothing
            if (_inspModule.TestWorkflow.State == TestWorkflowState.Live || _inspModule.TestWorkflow.State == TestWorkflowState.Frozen)
                return;

            // Unlisted values return without change. High explicitly clears scratch view after
            // setting the magnification, so an earlier HighScratchView choice does not persist,
            // while Low leaves the scratch view flag as it was.
            switch (value)
            {
                default:
                    return;
                case InspectionImage.Low:
                    _inspModule.InspectedImageControls.SetMagnification(Inspection.Magnification.Low);
                    break;
                case InspectionImage.High:
                    _inspModule.InspectedImageControls.SetMagnification(Inspection.Magnification.High);
                    _inspModule.InspectedImageControls.SetShowScratchView(false);
                    break;
                case InspectionImage.HighScratchView:
                    _inspModule.InspectedImageControls.SetMagnification(Inspection.Magnification.High);
                    _inspModule.InspectedImageControls.SetShowScratchView(true);
                    break;
            }
        }

        /// <summary>
        /// Current focus quality from the live controls; FocusMeterHighWaterMark reads the matching
        /// maximum.
        /// </summary>
        public double FocusMeterValue
        {
            get { return GetFocusMeterValue(); }
        }

        private double GetFocusMeterValue()
        {
            if (IsInvokeRequired)
                return (double)Dispatcher.Invoke(new Func<double>(GetFocusMeterValue));
            return _inspModule.LiveImageControls.CurrentFocusQuality;
        }

        public int NumberOfCalibrations
        {
            get { return GetNumberOfCalibration(); }
        }

        /// <summary>
        /// Calibration count; ActiveCalibration, GetCalibrationName and GetCalibrationXML all index
        /// into the same AvailableCalibrations list.
        /// </summary>
        private int GetNumberOfCalibration()
        {
            if (IsInvokeRequired)
                return Invoke(GetNumberOfCalibration);
            return _inspModule.AvailableCalibrations.Count;
        }

        public int ActiveCalibration
        {
            get { return GetActiveCalibration(); }
            set
            {
                Logger.Trace("ActiveCalibration = {0}", value);
                SetActiveCalibration(value);
            }
        }

        /// <summary>
        /// Zero-based index of the selected calibration, or -1 when none is selected.
        /// </summary>
        private int GetActiveCalibration()
        {
            if (IsInvokeRequired)
                return Invoke(GetActiveCalibration);
            if (_inspModule.SelectedCalibration == null)
                return -1;
            return _inspModule.AvailableCalibrations.IndexOf(_inspModule.SelectedCalibration);
        }

        private void SetActiveCalibration(int index)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetActiveCalibration, index);
                return;
            }

            _inspModule.SetSelectedCalibration(index);
        }

        /// <summary>
        /// The index is zero-based and matches the positions returned by ActiveCalibration.
        /// </summary>
        public string GetCalibrationName(int Index)
        {
            if (IsInvokeRequired)
                return (string)Dispatcher.Invoke(new Func<int, string>(GetCalibrationName), Index);
            return _inspModule.AvailableCalibrations[Index].Name;
        }

        public bool AutoCenter
        {
            get { return GetAutoCenter(); }
            set
            {
                Logger.Trace("AutoCenter = {0}", value);
                SetAutoCenter(value);
            }
        }

        private bool GetAutoCenter()
        {
            if (IsInvokeRequired)
                return Invoke(GetAutoCenter);
            // Only an explicit true from the live controls reads as on.
            return _inspModule.LiveImageControls.IsAutoCenterOn == true;
        }

        /// <summary>
        /// Enabling first forces the workflow live if it is in any other state, then switches a
        /// low-magnification view to high, and only then turns auto-center on. Disabling skips both
        /// steps and just clears the flag.
        /// </summary>
        private void SetAutoCenter(bool value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetAutoCenter, value);
                return;
            }

            if (value)
            {
                if (_testWorkflow.State != TestWorkflowState.Live) // you can't enable autocenter when image is frozen
                    _testWorkflow.GoLive();
                if (_inspModule.LiveImageControls.Magnification == LowMag)
                    _inspModule.LiveImageControls.SetMagnification(Automation.Inspection.Magnification.High);
            }
            _inspModule.LiveImageControls.SetIsAutoCenterOn(value);
        }

        /// <summary>
        /// Both accessors throw NotImplementedException.
        /// </summary>
        public bool AutoMagnify
        {
            set
            {
                throw new NotImplementedException();    // Spec: not support for the old app
            }
            get
            {
                throw new NotImplementedException();    // Spec: not support for the old app
            }
        }

        public double FocusMeterHighWaterMark
        {
            get { return GetFocusMeterHighWaterMark(); }
        }

        private double GetFocusMeterHighWaterMark()
        {
            if (IsInvokeRequired)
                return (double)Dispatcher.Invoke(new Func<double>(GetFocusMeterHighWaterMark));
            return _inspModule.LiveImageControls.CurrentFocusQualityMax;
        }

        public bool TestAfterAutoFocus
        {
            get
            {
                // The getter reads the IAutoFocus service resolved from the container, on the
                // calling thread and without dispatch, while the setter writes the
                // MicroscopeOptions of the config instead.
                return _container.Resolve<IAutoFocus>().TestOnAutoFocus;
            }
            set
            {
                Logger.Trace("TestAfterAutoFocus = {0}", value);
                SetTestAfterAutoFocus(value);
            }
        }

        private void SetTestAfterAutoFocus(bool value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetTestAfterAutoFocus, value);
                return;
            }

            // Takes the config from the window, changes one option, then commits it; the other
            // config-backed setters below use the same three steps.
            var config = _window.GetConfig();
            config.MicroscopeOptions.TestOnAutoFocus = value;
            _window.CommitConfig(config);
        }

        public bool AutoFocusOnInsert
        {
            get
            {
                // Same split as TestAfterAutoFocus: the value is read from IAutoFocus and written
                // through the config's AutoFocusOnInsertFiber option.
                return _container.Resolve<IAutoFocus>().RunOnInsert;
            }
            set
            {
                Logger.Trace("AutoFocusOnInsert = {0}", value);
                SetAutoFocusOnInsert(value);
            }
        }

        private void SetAutoFocusOnInsert(bool value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetAutoFocusOnInsert, value);
                return;
            }

            var config = _window.GetConfig();
            config.MicroscopeOptions.AutoFocusOnInsertFiber = value;
            _window.CommitConfig(config);
        }

        public int ConnectedPowerMeterCount
        {
            get { return GetConnectedPowerMeterCount(); }
        }

        private int GetConnectedPowerMeterCount()
        {
            if (IsInvokeRequired)
                return Invoke(GetConnectedPowerMeterCount);
            // Number of OPMs the module lists as available.
            return _opmModule.AvailableOPMs.Count;
        }

        public bool IsAutomation { get; set; }

        public bool AutoFocusEnabled
        {
            get { return GetAutoFocusEnabled(); }
        }

        private bool GetAutoFocusEnabled()
        {
            if (IsInvokeRequired)
                return Invoke(GetAutoFocusEnabled);
            // Reflects whether the live controls currently allow an autofocus run.
            return _inspModule.LiveImageControls.CanRunAutoFocus;
        }

        public OPMPowerUnits PowerMeterUnits
        {
            get
            {
                return GetPowerMeterUnits();
            }
            set
            {
                Logger.Trace("PowerMeterUnits = {0}", value);
                SetPowerMeterUnits(value);
            }
        }

        private OPMPowerUnits GetPowerMeterUnits()
        {
            if (IsInvokeRequired)
                return Invoke(GetPowerMeterUnits);
            return _opmModule.Units;
        }

        private void SetPowerMeterUnits(OPMPowerUnits value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetPowerMeterUnits, value);
                return;
            }

            // Writes the units straight onto the OPM module; PowerMeterFormat forwards to this
            // same path.
            _opmModule.Units = value;
        }

        public string PowerMeterNotes
        {
            set
            {
                Logger.Trace("PowerMeterNotes = {0}", value);
                SetPowerMeterNotes(value);
            }
        }

        private void SetPowerMeterNotes(string notes)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetPowerMeterNotes, notes);
                return;
            }

            // The readings logger is resolved the first time it is needed and kept in
            // _opmReadingsLogger, which LogPowerReading shares.
            if (_opmReadingsLogger == null)
                _opmReadingsLogger = _container.Resolve<IReadingsLogger>();

            _opmReadingsLogger.CurrentLogNotes = notes;
        }

        public OPMDeviceType PowerMeterDeviceId
        {
            get { return GetPowerMeterDeviceId(); }
        }

        private OPMDeviceType GetPowerMeterDeviceId()
        {
            if (IsInvokeRequired)
                return Invoke(GetPowerMeterDeviceId);

            // Reads the device type from the selected OPM, so a meter must already be selected.
            return _opmModule.SelectedOPM.DeviceType;
        }

        public string FiberChek2Version
        {
            get { return FCProEnvironment.AppVersion.ToString(4); }
        }

        public Automation.Inspection.CaptureButtonBehavior CaptureButtonBehavior
        {
            get
            {
                return GetCaptureButtonBehavior();
            }
            set
            {
                Logger.Trace("CaptureButtonBehavior = {0}", value);
                SetCaptureButtonBehavior(value);
            }
        }

        private EVTARA.FIT.FiberChek.Automation.Inspection.CaptureButtonBehavior GetCaptureButtonBehavior()
        {
            if (IsInvokeRequired)
                return Invoke(GetCaptureButtonBehavior);

            // Reads the IMicroscope service's setting and converts it to the automation enum with
            // Convert; the setter writes the config instead.
            return _container.Resolve<IMicroscope>().CaptureButtonBehavior.Convert();
        }


        private void SetCaptureButtonBehavior(EVTARA.FIT.FiberChek.Automation.Inspection.CaptureButtonBehavior value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetCaptureButtonBehavior, value);
                return;
            }

            var config = _window.GetConfig();
            config.MicroscopeOptions.CaptureButtonBehavior = value;
            _window.CommitConfig(config);
        }

        /// <summary>
        /// StandBy, StillImageZoomOnClick and the similar members below throw
        /// NotImplementedException from both accessors.
        /// </summary>
        public bool StandBy
        {
            get
            {
                throw new NotImplementedException();    // Post-DR1: not supported in the first version
            }
            set
            {
                throw new NotImplementedException();    // Post-DR1: not supported in the first version
            }
        }

        public string InspectionXML
        {
            get { return GetInspectionXML(); }
        }

        /// <summary>
        /// Builds the details XML of the last inspection, using the user info from the current
        /// config; returns null when there is no result yet.
        /// </summary>
        private string GetInspectionXML()
        {
            if (IsInvokeRequired)
                return Invoke(GetInspectionXML);

            if (_testWorkflow.LastInspectionResult != null)
            {
                var userInfo = _window.GetConfig().UserInfo;
                return _testWorkflow.LastInspectionResult.GetDetailsXml(userInfo);
            }
            return null;
        }

        public string MicroscopeSerialNo
        {
            get { return GetMicroscopeSerialNo(); }
        }

        /// <summary>
        /// Serial number of the selected microscope, or null when none is selected.
        /// </summary>
        private string GetMicroscopeSerialNo()
        {
            if (IsInvokeRequired)
                return Invoke(GetMicroscopeSerialNo);

            if (_inspModule.SelectedMicroscope != null)
                return _inspModule.SelectedMicroscope.SerialNumber;
            return null;
        }

        public bool IsFiberInserted
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool StillImageZoomOnClick
        {
            get
            {
                throw new NotImplementedException(); // Post-DR1: not supported in the first version
            }
            set
            {
                throw new NotImplementedException();    // Post-DR1: not supported in the first version
            }
        }

        /// <summary>
        /// Looks the profile file up through the profile database, loading it from the path if it
        /// is not already known, and returns its name; GetProfileVersion does the same lookup and
        /// returns Revision.
        /// </summary>
        public string GetProfileNameFromFile(string profilePath)
        {
            if (IsInvokeRequired)
                return (string)Dispatcher.Invoke(new Func<string, string>(GetProfileNameFromFile), profilePath);
            return FCProCore.DB.GetExistingOrLoadFromPath(profilePath).Name;
        }

        public int GetProfileVersion(string profilePath)
        {
            if (IsInvokeRequired)
                return (int)Dispatcher.Invoke(new Func<string, int>(GetProfileVersion), profilePath);
            return (FCProCore.DB.GetExistingOrLoadFromPath(profilePath).Revision);
        }

        /// <summary>
        /// Casts the calibration at the zero-based index to its implementation type and serializes
        /// its source to an XML string.
        /// </summary>
        public string GetCalibrationXML(int index)
        {
            if (IsInvokeRequired)
                return (string)Dispatcher.Invoke(new Func<int, string>(GetCalibrationXML), index);

            return _inspModule.AvailableCalibrations[index].Cast<CalibrationImpl>().Source.ToXElement().ToString();
        }

        public bool LowMagInspectionEnabled
        {
            set
            {
                throw new NotImplementedException();
            }
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool HighMagInspectionEnabled
        {
            set
            {
                throw new NotImplementedException();
            }
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool StitchInspectionResults
        {
            set
            {
                throw new NotImplementedException();   // Post-DR1: not supported in the first version
            }
            get
            {
                throw new NotImplementedException();   // Post-DR1: not supported in the first version
            }
        }

        public bool HighlightFailures
        {
            set
            {
                throw new NotImplementedException();
            }
            get
            {
                throw new NotImplementedException();
            }
        }

        public string FriendlyVersion
        {
            get { return FCProEnvironment.AppVersion.ToString(3); }
        }

        /// <summary>
        /// Both accessors throw NotSupportedException.
        /// </summary>
        public string UnicodeArchiveName
        {
            get
            {
                throw new NotSupportedException(); // Post-DR1: not supported in the first version
            }
            set
            {
                throw new NotSupportedException(); // Post-DR1: not supported in the first version
            }
        }

        public string PowerMeterNames
        {
            get { return GetPowerMeterNames(); }
        }

        /// <summary>
        /// Comma-separated display names of the available OPMs, in list order; with no meters the
        /// result is an empty string.
        /// </summary>
        private string GetPowerMeterNames()
        {
            if (IsInvokeRequired)
                return Invoke(GetPowerMeterNames);

            return string.Join(",", _opmModule.AvailableOPMs.Select(p => p.DisplayName).ToArray());
        }

        /// <summary>
        /// Alias of PowerMeterUnits that logs under its own name before forwarding.
        /// </summary>
        public OPMPowerUnits PowerMeterFormat
        {
            set
            {
                Logger.Trace("PowerMeterFormat = {0}", value);
                PowerMeterUnits = value;
            }
            get
            {
                return PowerMeterUnits;
            }
        }

        public string Wavelengths
        {
            get { return GetWavelengths(); }
        }

        /// <summary>
        /// Wavelengths are formatted with the invariant culture, so a fractional value keeps "."
        /// and cannot be confused with the "," separator; for example 1310 and 1550 give
        /// "1310,1550".
        /// </summary>
        private string GetWavelengths()
        {
            if (IsInvokeRequired)
                return Invoke(GetWavelengths);

            return string.Join(",", _opmModule.StoredWavelengths.Select(w => w.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        public int ActiveMicroscope
        {
            set
            {
                Logger.Trace("ActiveMicroscope = {0}", value);
                SetActiveMicroscope(value);
            }
            get
            {
                return GetActiveMicroscope();
            }
        }

        /// <summary>
        /// Zero-based index of the selected microscope in AvailableMicroscopes, or -1 when none is
        /// selected.
        /// </summary>
        private int GetActiveMicroscope()
        {
            if (IsInvokeRequired)
                return Invoke(GetActiveMicroscope);
            if (_inspModule.SelectedMicroscope != null)
                return _inspModule.AvailableMicroscopes.IndexOf(_inspModule.SelectedMicroscope);
            return -1;
        }

        /// <summary>
        /// The index goes straight to SetSelectedMicroscope.
        /// </summary>
        private void SetActiveMicroscope(int value)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetActiveMicroscope, value);
                return;
            }
            _inspModule.SetSelectedMicroscope(value);
        }

        public int NumberOfMicroscopes
        {
            get { return GetNumberOfMicroscopes(); }
        }

        /// <summary>
        /// Unlike most setters, the centration members log nothing; each set commits the config,
        /// and each get reads the config again from the window.
        /// </summary>
        public bool EnableCentrationTest
        {
            set
            {
                SetEnableCentrationTest(value);
            }
            get
            {
                return GetEnableCentrationTest();
            }
        }

        private void SetEnableCentrationTest(bool enable)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetEnableCentrationTest, enable);
                return;
            }
            var config = _window.GetConfig();
            config.MicroscopeOptions.EnableCentrationTest = enable;
            _window.CommitConfig(config);
        }

        private bool GetEnableCentrationTest()
        {
            if (IsInvokeRequired)
                return Invoke(GetEnableCentrationTest);
            var config = _window.GetConfig();
            return config.MicroscopeOptions.EnableCentrationTest;
        }

        public double VerticalCentrationLimit
        {
            set
            {
                SetVerticalCentrationLimit(value);
            }
            get
            {
                return GetVerticalCentrationLimit();
            }
        }

        private void SetVerticalCentrationLimit(double limit)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetVerticalCentrationLimit, limit);
                return;
            }
            var config = _window.GetConfig();
            config.MicroscopeOptions.VerticalCentrationLimit = limit;
            _window.CommitConfig(config);
        }

        private double GetVerticalCentrationLimit()
        {
            if (IsInvokeRequired)
                return (double)Dispatcher.Invoke(new Func<double>(GetVerticalCentrationLimit));
            var config = _window.GetConfig();
            return config.MicroscopeOptions.VerticalCentrationLimit;
        }

        public double HorizontalCentrationLimit
        {
            set
            {
                SetHorizontalCentrationLimit(value);
            }
            get
            {
                return GetHorizontalCentrationLimit();
            }
        }

        private void SetHorizontalCentrationLimit(double limit)
        {
            if (IsInvokeRequired)
            {
                Invoke(SetHorizontalCentrationLimit, limit);
                return;
            }
            var config = _window.GetConfig();
            config.MicroscopeOptions.HorizontalCentrationLimit = limit;
            _window.CommitConfig(config);
        }

        private double GetHorizontalCentrationLimit()
        {
            if (IsInvokeRequired)
                return (double)Dispatcher.Invoke(new Func<double>(GetHorizontalCentrationLimit));
            var config = _window.GetConfig();
            return config.MicroscopeOptions.HorizontalCentrationLimit;
        }

        private int GetNumberOfMicroscopes()
        {
            if (IsInvokeRequired)
                return Invoke(GetNumberOfMicroscopes);
            return _inspModule.AvailableMicroscopes.Count;
        }

        /// <summary>
        /// Zero-based index into AvailableMicroscopes; the entry is cast to a device info interface
        /// to read its display name.
        /// </summary>
        public string GetMicroscopeName(int index)
        {
            if (IsInvokeRequired)
                return (string)Dispatcher.Invoke(new Func<int, string>(GetMicroscopeName), index);
            return ((IJDSUDeviceInfo)(_inspModule.AvailableMicroscopes[index])).DisplayName;
        }

        //
        // API methods
        //

        public void Freeze()
        {
            // The trace comes before the dispatch check, so a call from another thread is logged
            // twice: once on the caller's thread and again when the dispatched re-entry runs. The
            // other API methods below that trace first behave the same way.
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(Freeze);
                return;
            }

            _testWorkflow.FreezeImage();
        }

        public void Live()
        {
            // Subscribers see OnLiveCamera through the go-live event of _realTestWorfklow, not
            // directly from this call.
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(Live);
                return;
            }

            _testWorkflow.GoLive();
        }

        /// <summary>
        /// Print and PrintAs throw NotSupportedException.
        /// </summary>
        public void PrintAs()
        {
            throw new System.NotSupportedException();
        }

        public void Print()
        {
            throw new System.NotSupportedException();
        }

        public void SaveAs()
        {
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(SaveAs);
                return;
            }

            _testWorkflow.SaveImage(null);    // calling with null will raise save dialog, however, GetStandardInterface() still returns null because image is not saved in automation with image name = null
        }

        /// <summary>
        /// Saves the current image under the given name through the workflow; SaveAs passes null
        /// instead.
        /// </summary>
        public void Save(string FileName)
        {
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(Save, FileName);
                return;
            }
            _testWorkflow.SaveImage(FileName);
        }

        public void TestFiber()
        {
            // Starts an inspection; its start and result reach callers through OnTestStarted and
            // OnTestComplete.
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(TestFiber);
                return;
            }
            _testWorkflow.TestFiber();
        }

        public void ArchiveAs()
        {
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Dispatcher.Invoke(new Action(ArchiveAs));
                return;
            }

            // old app: This method raises the same save archive dialog that appears if you use the mouse.
            _testWorkflow.SaveReport("", "");
        }

        public void Archive(string FolderName, string BaseName, string SerialNumber, string LotNumber, string IL, string RL)
        {
            // FolderName and BaseName are combined into the report path, so folder "out" and base
            // "f1" give out\f1 on Windows, and the second SaveReport argument is passed empty.
            Logger.Trace("{0}, {1}, {2}, {3}, {4}, {5}", FolderName, BaseName, SerialNumber, LotNumber, IL, RL);

            if (IsInvokeRequired)
            {
                // The six arguments travel through the SixStringAction delegate, so the dispatched
                // re-entry receives them unchanged.
                Dispatcher.Invoke(new SixStringAction(Archive), FolderName, BaseName, SerialNumber, LotNumber, IL, RL);
                return;
            }

            _testWorkflow.SaveReport(Path.Combine(FolderName, BaseName), "");
        }

        /// <summary>
        /// Does nothing when no microscope is selected. Otherwise the flag is raised around the
        /// setup command, so that a device-setup-opened event arriving during it is recognised as a
        /// calibration request.
        /// </summary>
        public void Calibrate()
        {
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(Calibrate);
                return;
            }

            if (_inspModule.SelectedMicroscope != null)
            {
                _calledCalibrate = true;
                _container.Resolve<IMicroscopeSelector>().SetupMicroscope.ExecuteNow(_inspModule.SelectedMicroscope.Cast<MicroscopeImpl>().Source);
                // The flag is cleared as soon as ExecuteNow returns, so only device-setup events
                // raised while the command runs see it set.
                _calledCalibrate = false;
            }
        }

        /// <summary>
        /// When raised during Calibrate, this queues a selection of the first CalibrationsSetup
        /// child of the setup at Background priority, so the setup shows its calibrations. That
        /// priority lets higher-priority dispatcher work queued by the opening finish first. If
        /// there is no calibrations child, nothing is selected.
        /// </summary>
        private void micDevSetupOpened_EventRaised(CATEventArgs<MicDeviceSetup> args)
        {
            if (_calledCalibrate)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var groupSetup = args.Arg.Children.OfType<CalibrationsSetup>().FirstOrDefault();
                    if (groupSetup != null)
                        args.Arg.SetSelectedChild.Execute(groupSetup);
                }), DispatcherPriority.Background);
            }
        }

        public void FocusMotorMove(int steps)
        {
            // from spec: Sanity method (changes the focus level, not maintained)

            if (IsInvokeRequired)
            {
                Invoke(FocusMotorMove, steps);
                return;
            }
            // Passes the step count straight to the focus motor of the live controls.
            _inspModule.LiveImageControls.MoveFocusMotor(steps);
        }

        /// <summary>
        /// The out parameter is set here, and the dispatch lives in AutoFocusImpl, because the
        /// Invoke helpers take only parameterless or single-argument delegates and cannot carry an
        /// out parameter.
        /// </summary>
        public void AutoFocus(out int step)
        {
            Logger.Trace("");

            step = 0;
            AutoFocusImpl(); // from spec: step - Has never been implemented so it always returns 0.
        }

        private void AutoFocusImpl()
        {
            if (IsInvokeRequired)
            {
                Invoke(AutoFocusImpl);
                return;
            }

            _inspModule.LiveImageControls.RunAutoFocus();
        }

        public void SelectPowerMeter()
        {
            throw new NotSupportedException();
        }

        public void SelectWavelength()
        {
            throw new NotSupportedException();
        }

        public void SetDBReference()
        {
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(SetDBReference);
                return;
            }
            // Calls SetReference on the OPM module on the UI thread.
            _opmModule.SetReference();
        }

        public void LogPowerReading()
        {
            Logger.Trace("");

            if (IsInvokeRequired)
            {
                Invoke(LogPowerReading);
                return;
            }

            // Resolves the readings logger if needed, then runs its log-current-reading command at
            // once.
            if (_opmReadingsLogger == null)
                _opmReadingsLogger = _container.Resolve<IReadingsLogger>();
            _opmReadingsLogger.LogCurrentReading.ExecuteNow();
        }

        public void Close()
        {
            Logger.Trace("");
            // Shuts the application down straight from the calling thread, without the dispatch
            // check the other methods use.
            _app.Shutdown();
        }

        public void SetQuickSaveNamePath(string newPath, string newFileName)
        {
            Logger.Trace("{0}, {1}", newPath, newFileName);

            if (IsInvokeRequired)
            {
                Dispatcher.Invoke(new Action<string, string>(SetQuickSaveNamePath), newPath, newFileName);
                return;
            }
            // Sets the first parameter of the quick workflow's SaveReport command to the combined
            // path; for example path "out" and name "f1" give out\f1 on Windows.
            _realTestWorfklow.SaveReport.Param1 = Path.Combine(newPath, newFileName);
        }

        /// <summary>
        ///  We don't support this functionality anymore because it's not intuitive for the user
        /// </summary>
        public void ImportPowerMeterData()
        {
            throw new NotImplementedException();
        }

        public void ArchiveInspectionFiles(string path, string baseName)
        {
            Logger.Trace("{0}, {1}", path, baseName);

            if (IsInvokeRequired)
            {
                Dispatcher.Invoke(new Action<string, string>(ArchiveInspectionFiles), path, baseName);
                return;
            }

            // spec: New methods for getting Image information (see requirements)

            var lastResult = _inspModule.TestWorkflow.LastInspectionResult;
            // Nothing is written when there is no last result or its source is null. Otherwise
            // three PNG files go into the given folder; with base "f1" they are "f1[lowmag].png",
            // "f1[highmag].png" and "f1[highmag-scratchview].png".
            if (lastResult == null)
                return;
            var result = lastResult.Cast<InspectionResultImpl>().Source;

            if (result != null)
            {
                CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.LowMagImage, Path.Combine(path, baseName + "[lowmag].png"));
                CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMagImage, Path.Combine(path, baseName + "[highmag].png"));
                CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMagScratchViewImage, Path.Combine(path, baseName + "[highmag-scratchview].png"));
            }
        }

        /// <summary>
        /// Two stores are updated. If the profile file is already known to the profile database,
        /// the selected microscope's config profile with the same name gets the flag, and the
        /// config is committed. Then, in every case, the profile is loaded or reused, its IsActive
        /// entry for the selected microscope's type is set, and the profile is written back to the
        /// same path.
        /// </summary>
        public void ActivateProfile(string path, bool isActive)
        {
            Logger.Trace("{0}, {1}", path, isActive);

            if (IsInvokeRequired)
            {
                Dispatcher.Invoke(new Action<string, bool>(ActivateProfile), path, isActive);
                return;
            }

            var existingProfile = FCProCore.DB.GetExistingFromPath(path); // have to check if the existing profile exists in order to update also the Config.bin when it's necessary
            if (existingProfile != null)
            {
                var config = _window.GetConfig();
                var configProfile = config.GetProfiles(_inspModule.SelectedMicroscope).FirstOrDefault(p => p.Name == existingProfile.Name);
                if (configProfile != null)
                {
                    configProfile.IsActive = isActive;
                    _window.CommitConfig(config);
                }
            }

            var profile = FCProCore.DB.GetExistingOrLoadFromPath(path);
            var mt = _inspModule.SelectedMicroscope.Cast<MicroscopeImpl>().Source.MicroscopeType;
            // The file's active flag is stored per microscope type, keyed by the selected
            // microscope's type.
            profile.Metadata.IsActive[mt] = isActive;
            profile.WriteToFile(path);
        }

        public void SetUnicodeCompanyInformation(string companyName, string location, string operatorName, string productType, string userField1, string userField2)
        {
            Logger.Trace("{0}, {1}, {2}, {3}, {4}, {5}", companyName, location, operatorName, productType, userField1, userField2);

            if (IsInvokeRequired)
            {
                Dispatcher.Invoke(new SixStringAction(SetUnicodeCompanyInformation), companyName, location, operatorName, productType, userField1, userField2);
                return;
            }

            var config = _window.GetConfig();
            // Cast to the concrete UserInfo so the fields can be set and the custom fields edited.
            var userInfo = (UserInfo)config.UserInfo;
            userInfo.Company = companyName;
            userInfo.Location = location;
            userInfo.Operator = operatorName;
            // Custom fields are rebuilt only when at least one user field is non-empty. All
            // existing fields are removed, and each non-empty user field is added under its label.
            // If exactly one was added, the first earlier field is put back, so earlier fields [A,
            // B] with userField1 "x" and userField2 empty end as [User Field 1 = x, A]. When both
            // are empty, the custom fields stay as they were.
            if (!MiscUtils.IsNullOrEmpty(userField1) || !MiscUtils.IsNullOrEmpty(userField2))
            {
                // The existing fields are listed before RemoveAllCustomFields, so the first one
                // can still be re-added below.
                var customFields = userInfo.CustomFields.ToList();
                userInfo.RemoveAllCustomFields();
                int customFieldCount = 0;
                if (!MiscUtils.IsNullOrEmpty(userField1))
                {
                    userInfo.AddCustomField("User Field 1", userField1);
                    customFieldCount++;
                }
                if (!MiscUtils.IsNullOrEmpty(userField2))
                {
                    userInfo.AddCustomField("User Field 2", userField2);
                    customFieldCount++;
                }
                if (customFieldCount == 1 && customFields.Count > 0)
                    userInfo.AddCustomField(customFields[0]);
            }
            _window.CommitConfig(config);
        }

        public void SetWavelength(int wavelength, bool autoMode)
        {
            Logger.Trace("{0}, {1}", wavelength, autoMode);

            if (IsInvokeRequired)
            {
                Dispatcher.Invoke(new Action<int, bool>(SetWavelength), wavelength, autoMode);
                return;
            }

            // Auto mode is set first; the wavelength argument is applied only when auto mode is
            // off and is otherwise ignored.
            _opmModule.IsAutoWavelengthMode = autoMode;
            if (!autoMode)
                _opmModule.Wavelength = wavelength;
        }

        public void SetPowerMeter(string deviceName)
        {
            Logger.Trace(deviceName);

            if (IsInvokeRequired)
            {
                Invoke(SetPowerMeter, deviceName);
                return;
            }

            // Picks the first available OPM whose display name equals deviceName, compared
            // ordinally and case-sensitively; with no match the current selection stays.
            var device = _opmModule.AvailableOPMs.FirstOrDefault(d => d.DisplayName.Equals(deviceName));
            if (device != null)
            {
                _opmModule.SelectedOPM = device;
            }
        }

        public int GetNewFiberViewHwnd()
        {
            // spec: This method is a sanity method. It returns 0 but it does set the method status to FiberSizingPassed (or error). FiberChek 2.0 does not support FiberSizeing in the application the actual version Fiber Sizeing is a stand alone product.
            return 0;
        }

        public OPMReading CurrentOPMReading
        {
            get { return GetCurrentOPMReading(); }
        }

        /// <summary>
        /// Units, wavelength and auto-wavelength mode are always filled. With no OPM selected, the
        /// reading type stays Dark and the power and frequency fields are not set; with a meter
        /// selected, the live reading, its type and its frequency come from the module.
        /// </summary>
        private OPMReading GetCurrentOPMReading()
        {
            if (IsInvokeRequired)
                return Invoke(GetCurrentOPMReading);

            OPMReading result = new OPMReading();
            result.ReadingType = OPMReadingValueType.Dark;
            result.Units = _opmModule.Units;            
            result.Wavelength = _opmModule.Wavelength;
            result.IsAutoWavelength = _opmModule.IsAutoWavelengthMode;            
            if (_opmModule.SelectedOPM != null)
            {
                result.PowerReading = _opmModule.CurrentReading;
                result.ReadingType = _opmModule.CurrentReadingType;
                result.Frequency = _opmModule.CurrentFrequency;
            }
            return result;
        }

        /// <summary>
        /// Returns early when no meter is selected or the path is empty. A valid path with any
        /// other extension gets ".csv" appended, so "readings" becomes "readings.csv" and
        /// "readings.txt" becomes "readings.txt.csv", while "data.CSV" is kept because the
        /// extension is lower-cased before the comparison.
        /// </summary>
        public void ImportStoredOPMReadings(string filePath)
        {
            Logger.Trace(filePath);

            if (IsInvokeRequired)
            {
                Invoke(ImportStoredOPMReadings, filePath);
                return;
            }

            if (_opmModule.SelectedOPM == null || string.IsNullOrEmpty(filePath))
                return;

            if (MiscUtils.IsValidPath(filePath) && Path.GetExtension(filePath).ToLowerInvariant() != ".csv")
                filePath += ".csv";

            var importWorkflow = _container.Resolve<IOPMImportWorkflow>();
            // The import workflow keeps its own device list. The entry whose ActualDevice is the
            // selected OPM is selected and refreshed, then the destination is set and Import runs.
            // With no such entry nothing is imported.
            var sourceDevice = importWorkflow.AvailableDevices.Where(d => d.ActualDevice == _opmModule.SelectedOPM).FirstOrDefault();
            if (sourceDevice != null)
            {
                importWorkflow.SetSelectedDevice.ExecuteNow(sourceDevice);
                importWorkflow.Refresh();
                importWorkflow.ImportDestinationPath = filePath;
                importWorkflow.Import.ExecuteNow();
            }
        }

        #endregion
        
        #region Helpers
        /// <summary>
        /// True when called from a thread other than the dispatcher's, since CheckAccess returns
        /// true only on the dispatcher's own thread.
        /// </summary>
        private bool IsInvokeRequired
        {
            get
            {
                return !Dispatcher.CheckAccess();
            }
        }

        /// <summary>
        /// Typed wrappers around the synchronous Dispatcher.Invoke: the caller blocks until the
        /// delegate has run on the UI thread, and the object result is cast back to the expected
        /// type.
        /// </summary>
        private bool Invoke(Func<bool> func)
        {
            return (bool)Dispatcher.Invoke(func);
        }

        private int Invoke(Func<int> func)
        {
            return (int)Dispatcher.Invoke(func);
        }

        private string Invoke(Func<string> func)
        {
            return (string)Dispatcher.Invoke(func);
        }

        private void Invoke(Action action)
        {
            Dispatcher.Invoke(action);
        }

        private void Invoke(Action<string> action, string arg)
        {
            Dispatcher.Invoke(action, arg);
        }

        private void Invoke(Action<int> action, int arg)
        {
            Dispatcher.Invoke(action, arg);
        }

        private void Invoke(Action<bool> action, bool arg)
        {
            Dispatcher.Invoke(action, arg);
        }

        /// <summary>
        /// Generic forms for enum and other types without a dedicated overload, such as
        /// OPMPowerUnits, Magnification and OPMReading.
        /// </summary>
        private void Invoke<T>(Action<T> action, T arg)
        {
            Dispatcher.Invoke(action, arg);
        }

        private T Invoke<T>(Func<T> func)
        {
            return (T)Dispatcher.Invoke(func);
        }

        /// <summary>
        /// Delegate type used to dispatch Archive and SetUnicodeCompanyInformation, each of which
        /// takes six strings.
        /// </summary>
        public delegate void SixStringAction(string arg0, string arg1, string arg2, string arg3, string arg4, string arg5);

        #endregion
    }
}
