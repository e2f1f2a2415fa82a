/*
 * Drives the inspection workflow of the connected application and reports each outcome as a result
 * code. Connecting runs the base connection logic, then hooks message-box suppression and connects
 * two child helpers (setup and report settings) to the window. The inspection module, test
 * workflow and live image controls are fetched from the window on first use and cached, and their
 * events are subscribed at that moment. Each public operation checks the connection and then its
 * preconditions in a fixed order, returning the first failing code through SetLastResultCode.
 * Exceptions from the API become API_ERROR. Event handlers record the last auto-focus status and
 * the last inspection error message.
 */
using System;
using System.IO;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace FCPro.Automation.Helpers
{
    /// <summary>
    /// The OnConnected and OnDisconnected overrides extend the base ones, so ConnectOrStartLocal,
    /// ConnectOrStartRemote, Disconnect and Dispose also set up and tear down the inspection state.
    /// </summary>
    public class InspectionHelper : ConnectionHelper
    {
        /// <summary>
        /// These codes are returned alongside the base codes SUCCESS, NOT_CONNECTED and API_ERROR;
        /// with ThrowOnNonSuccessResult set, any of them raises NonSuccessResultException instead.
        /// </summary>
        public const string TEST_WORKFLOW_INACTIVE = "TEST_WORKFLOW_INACTIVE";
        public const string CANNOT_GO_LIVE = "CANNOT_GO_LIVE";
        public const string NO_MICROSCOPE = "NO_MICROSCOPE";
        public const string NO_PROFILE = "NO_PROFILE";
        public const string NO_OPTICAL_SETTING = "NO_OPTICAL_SETTING";
        public const string CANNOT_TEST_FIBER = "CANNOT_TEST_FIBER";
        public const string AUTO_FOCUS_FAILED = "AUTO_FOCUS_FAILED";
        public const string NO_TEST_RESULT = "NO_TEST_RESULT";
        public const string INVALID_MAGNIFICATION = "INVALID_MAGNIFICATION";
        /// <summary>
        /// Also compared with the upper-cased string from LastTestResult; the save methods treat a
        /// test result whose name upper-cases to ERROR the same as no result.
        /// </summary>
        public const string ERROR = "ERROR";
        public const string CANNOT_SAVE_IMAGE = "CANNOT_SAVE_IMAGE";
        public const string CANNOT_FREEZE_IMAGE = "CANNOT_FREEZE_IMAGE";
        public const string CANNOT_SAVE_REPORT = "CANNOT_SAVE_REPORT";
        public const string NOT_INSPECTED = "NOT_INSPECTED";
        public const string REPORT_ALREADY_SAVED = "REPORT_ALREADY_SAVED";

        /// <summary>
        /// Tells whether app_PreviewMessageBoxShown should be subscribed. If set before connecting,
        /// only the flag is stored and OnConnected subscribes later; if set after connecting, the
        /// setter subscribes at once.
        /// </summary>
        private bool _suppressMsgBoxes;
        private IInspectionModule _inspModule;
        private ITestWorkflow _testWorkflow;
        private ILiveImageControls _liveImageControls;
        /// <summary>
        /// Written only by liveImageControls_FocusMotorEvent when AutoFocusFinished arrives, and
        /// read by TestFiber after RunAutoFocus.
        /// </summary>
        private AutoFocusStatus _lastAFErrorCode;

        /// <summary>
        /// Created lazily by the SetupHelper and ReportHelper getters, using whatever _win holds at
        /// that first access.
        /// </summary>
        private InspectionSetupHelper _setupHelper;
        private ReportSettingsHelper _reportHelper;
        
        public InspectionHelper()
        {
        }

        /// <summary>
        /// Wraps an application object obtained elsewhere. UNKNOWN matches neither LOCAL nor
        /// REMOTE, so a later ConnectOrStartLocal or ConnectOrStartRemote returns SUCCESS without
        /// reporting ALREADY_CONNECTED_LOCAL or ALREADY_CONNECTED_REMOTE.
        /// </summary>
        public InspectionHelper(IApplication app)
        {
            OnConnected(app);

            _connectionType = "UNKNOWN";
        }

        public InspectionHelper(IWindow win)
        {
            // OnConnected sets _win to the application's main window and connects the child
            // helpers to it; the given window then replaces _win, and the child helpers are
            // connected again to the given window.
            OnConnected(win.Application);

            _win = win;
            SetupHelper.Connect(_win);
            ReportHelper.Connect(_win);

            _connectionType = "UNKNOWN";
        }


        /// <summary>
        /// base.OnConnected must run first because it sets _app and _win, which the message-box
        /// subscription and the child Connect calls both need.
        /// </summary>
        protected override void OnConnected(IApplication app)
        {
            base.OnConnected(app);

            if (_suppressMsgBoxes)
            {
                _app.PreviewMessageBoxShown += app_PreviewMessageBoxShown;
            }

            SetupHelper.Connect(_win);
            ReportHelper.Connect(_win);
        }

        /// <summary>
        /// _app is captured before base.OnDisconnected sets it to null; without the copy, the
        /// message-box handler could not be detached from the old application.
        /// </summary>
        protected override void OnDisconnected()
        {
            IApplication app = _app;
            base.OnDisconnected();
            if (app != null && _suppressMsgBoxes)
            {
                app.PreviewMessageBoxShown -= app_PreviewMessageBoxShown;
            }
            // Detaching the handlers stops events from the old workflow and focus motor from
            // changing LastTestErrorMessage or _lastAFErrorCode after a disconnect.
            if (_testWorkflow != null)
            {
                _testWorkflow.InspectionCompleted -= testWorkflow_InspectionCompleted;
                _testWorkflow.InspectionError -= testWorkflow_InspectionError;
            }
            if (_liveImageControls != null)
            { 
                _liveImageControls.FocusMotorEvent -= liveImageControls_FocusMotorEvent;
            }
            if (_setupHelper != null)
            {
                _setupHelper.Dispose();
            }
            if (_reportHelper != null)
            {
                _reportHelper.Dispose();
            }
            // Clearing the caches makes the next InspectionModule, TestWorkflow and
            // LiveImageControls access fetch fresh objects from the newly connected window and
            // subscribe again.
            _inspModule = null;
            _testWorkflow = null;
            _liveImageControls = null;
        }

        /// <summary>
        /// Delegates to the setup helper. TryChildHelperCall catches the child's exception and
        /// copies its API error, and SetLastResultCode then records the code on this helper,
        /// throwing here if enabled. The wait defaults to 15000 ms.
        /// </summary>
        public string SetupForInspection(int waitForTestReadyTimeoutMS = 15000)
        {
            string resultCode = TryChildHelperCall(SetupHelper, () => { return SetupHelper.SetupForInspection(waitForTestReadyTimeoutMS); });

            return SetLastResultCode(resultCode);
        }

        public string SetupForInspection(string profileName, string opticalSettingName, int waitForTestReadyTimeoutMS = 15000)
        {
            string resultCode = TryChildHelperCall(SetupHelper, () => { return SetupHelper.SetupForInspection(profileName, opticalSettingName, waitForTestReadyTimeoutMS); });

            return SetLastResultCode(resultCode);
        }

        /// <summary>
        /// The checks run in a fixed order: connection, active workflow, microscope, profile,
        /// optical setting, live state, CanTestFiber, then auto-focus. For example, in the
        /// Inspected state with CanGoLive true, it goes live, waits up to 1000 ms for test
        /// readiness, and only then checks CanTestFiber.
        /// </summary>
        public string TestFiber()
        {
            try
            {
                if (!IsConnected)
                {
                    return NotConnected();
                }

                // The first TestWorkflow access after connecting also subscribes the inspection
                // completed and error events.
                if (!TestWorkflow.IsActive)
                {
                    return SetLastResultCode(TEST_WORKFLOW_INACTIVE);
                }

                if (InspectionModule.SelectedMicroscope == null)
                {
                    return SetLastResultCode(NO_MICROSCOPE);
                }

                if (InspectionModule.SelectedProfile == null)
                {
                    return SetLastResultCode(NO_PROFILE);
                }

                if (InspectionModule.SelectedCalibration == null)
                {
                    return SetLastResultCode(NO_OPTICAL_SETTING);
                }

                if (TestWorkflow.State != TestWorkflowState.Live)
                {
                    if (!TestWorkflow.CanGoLive)
                    {
                        return SetLastResultCode(CANNOT_GO_LIVE);
                    }
                    TestWorkflow.GoLive();
                    TestWorkflow.WaitForTestReady(1000);
                }
                if (!TestWorkflow.CanTestFiber)
                {
                    return SetLastResultCode(CANNOT_TEST_FIBER);
                }
                // Auto-focus runs only when no focus region is set yet. Its status comes from the
                // focus-motor event handler, so RunAutoFocus is expected to raise AutoFocusFinished
                // before it returns; otherwise the status from an earlier run is read.
                if (LiveImageControls.CurrentFocusRegion == FocusRegion.Undefined && LiveImageControls.CanRunAutoFocus)
                {
                    LiveImageControls.RunAutoFocus();
                    if (this._lastAFErrorCode != AutoFocusStatus.afsSucceeded)
                    {
                        return SetLastResultCode(AUTO_FOCUS_FAILED);
                    }
                }
                TestWorkflow.TestFiber();

                // Reports NO_TEST_RESULT when TestFiber returns without leaving a
                // LastInspectionResult.
                if (TestWorkflow.LastInspectionResult == null)
                {
                    return SetLastResultCode(NO_TEST_RESULT);
                }

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        /// The handler is added or removed only when the value changes, so setting the same value
        /// twice never subscribes it twice.
        /// </summary>
        public bool SuppressMessageBoxes
        {
            get
            {
                return _suppressMsgBoxes;
            }
            set
            {
                if (_suppressMsgBoxes != value)
                { 
                    _suppressMsgBoxes = value;
                    if (_app != null)
                    { 
                        if (_suppressMsgBoxes)
                        {
                            _app.PreviewMessageBoxShown += app_PreviewMessageBoxShown;
                        }
                        else
                        {
                            _app.PreviewMessageBoxShown -= app_PreviewMessageBoxShown;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the upper-cased ToString of the last TestResult, or NullValue when not connected
        /// or when no result exists. As a getter it still changes LastResultCode, and on an API
        /// exception the returned value is the string API_ERROR.
        /// </summary>
        public string LastTestResult
        {
            get
            {
                try
                {
                    if (!IsConnected)
                    {
                        NotConnected();
                        return NullValue;
                    }

                    // Set before the reads, so a NullValue return for a missing result still
                    // leaves LastResultCode at SUCCESS.
                    Success();

                    if (TestWorkflow.LastInspectionResult == null)
                    {
                        return NullValue;
                    }

                    return TestWorkflow.LastInspectionResult.TestResult.ToString().ToUpper();
                }
                catch (NonSuccessResultException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    return OnApiError(e);
                }
            }
        }


        /// <summary>
        /// Set only by the workflow event handlers: NullValue on a completed inspection, the error
        /// text on an inspection error. It stays null until the first such event.
        /// </summary>
        public string LastTestErrorMessage { get; private set; }

        /// <summary>
        /// Magnification is matched case-insensitively to LOW or HIGH before the test result is
        /// checked, so "high" and "High" both work, while "medium" returns INVALID_MAGNIFICATION.
        /// </summary>
        public string SaveTestResultImage(string filePath, string magnification, bool scratchView, bool includeOverlays, int width, int height)
        {
            try
            {
                if (!IsConnected)
                {
                    return NotConnected();
                }
                Magnification magn;
                if (String.Equals("LOW", magnification, StringComparison.InvariantCultureIgnoreCase))
                {
                    magn = Magnification.Low;
                }
                else if (String.Equals("HIGH", magnification, StringComparison.InvariantCultureIgnoreCase))
                {
                    magn = Magnification.High;
                }
                else
                {
                    return SetLastResultCode(INVALID_MAGNIFICATION);
                }

                // Reading LastTestResult sets LastResultCode as a side effect; a value equal to
                // NullValue or ERROR stops here with NO_TEST_RESULT.
                string testResult = LastTestResult;
                if (testResult == NullValue || testResult == ERROR)
                { 
                    return SetLastResultCode(NO_TEST_RESULT);
                }

                TestWorkflow.LastInspectionResult.SaveImage(filePath, magn, scratchView, includeOverlays, width, height);

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        public string SaveTestResultXml(string filePath)
        {
            try
            {
                if (!IsConnected)
                {
                    return NotConnected();
                }

                string testResult = LastTestResult;
                if (testResult == NullValue || testResult == ERROR)
                {
                    return SetLastResultCode(NO_TEST_RESULT);
                }

                // File.WriteAllText creates the file or overwrites an existing one with the XML
                // text.
                string xml = TestWorkflow.LastInspectionResult.GetDetailsXml();
                File.WriteAllText(filePath, xml);

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        /// A report can only be saved from the Inspected state, and only once. The user info is
        /// committed through the report helper before SaveReport.
        /// </summary>
        public string SaveTestResultReport(string filePath, string testComments)
        {
            try
            {
                if (!IsConnected)
                {
                    return NotConnected();
                }

                // Archived (report saved) is checked first to give a clearer code than NOT_INSPECTED for the
                // same non-Inspected state.
                if (TestWorkflow.State == TestWorkflowState.Archived)
                {
                    return SetLastResultCode(REPORT_ALREADY_SAVED);
                }

                if (TestWorkflow.State != TestWorkflowState.Inspected)
                {
                    return SetLastResultCode(NOT_INSPECTED);
                }

                if (!TestWorkflow.CanSaveReport)
                {
                    return SetLastResultCode(CANNOT_SAVE_REPORT);
                }

                // Any non-success code from the report helper, including one it threw, is passed
                // through as this method's result, and SaveReport is skipped.
                string resultCode = TryChildHelperCall(ReportHelper, () => { return ReportHelper.CommitUserInfo(); });
                if (resultCode != "SUCCESS")
                { 
                    return SetLastResultCode(resultCode);
                }

                TestWorkflow.SaveReport(filePath, testComments);

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        /// Unlike TestFiber and FreezeImage, it does not check profile or optical setting and does
        /// not wait for test readiness after GoLive.
        /// </summary>
        public string GoLive()
        {
            try
            {
                if (!IsConnected)
                {
                    return NotConnected();
                }
                if (!TestWorkflow.IsActive)
                {
                    return SetLastResultCode(TEST_WORKFLOW_INACTIVE);
                }

                if (InspectionModule.SelectedMicroscope == null)
                {
                    return SetLastResultCode(NO_MICROSCOPE);
                }

                if (TestWorkflow.State != TestWorkflowState.Live)
                {
                    if (!TestWorkflow.CanGoLive)
                    {
                        return SetLastResultCode(CANNOT_GO_LIVE);
                    }
                    TestWorkflow.GoLive();
                }

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        /// Reaches the live state the same way TestFiber does, waiting up to 1000 ms, and then
        /// requires CanFreezeImage before freezing.
        /// </summary>
        public string FreezeImage()
        {
            try
            {
                if (!IsConnected)
                {
                    return NotConnected();
                }
                if (!TestWorkflow.IsActive)
                {
                    return SetLastResultCode(TEST_WORKFLOW_INACTIVE);
                }

                if (InspectionModule.SelectedMicroscope == null)
                {
                    return SetLastResultCode(NO_MICROSCOPE);
                }

                if (TestWorkflow.State != TestWorkflowState.Live)
                {
                    if (!TestWorkflow.CanGoLive)
                    {
                        return SetLastResultCode(CANNOT_GO_LIVE);
                    }
                    TestWorkflow.GoLive();
                    TestWorkflow.WaitForTestReady(1000);
                }
                if (!TestWorkflow.CanFreezeImage)
                {
                    return SetLastResultCode(CANNOT_FREEZE_IMAGE);
                }
                TestWorkflow.FreezeImage();

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        /// A Frozen image can be saved without a selected microscope. Only the Inspected and
        /// Archived states go live again first; Live and Frozen are saved as they are.
        /// </summary>
        public string SaveImage(string filePath)
        {
            try
            {
                if (!IsConnected)
                {
                    return NotConnected();
                }
                if (!TestWorkflow.IsActive)
                {
                    return SetLastResultCode(TEST_WORKFLOW_INACTIVE);
                }

                TestWorkflowState state = TestWorkflow.State;

                if (state != TestWorkflowState.Frozen && InspectionModule.SelectedMicroscope == null)
                {
                    return SetLastResultCode(NO_MICROSCOPE);
                }

                if (state == TestWorkflowState.Inspected || state == TestWorkflowState.Archived)
                {
                    if (!TestWorkflow.CanGoLive)
                    {
                        return SetLastResultCode(CANNOT_GO_LIVE);
                    }
                    TestWorkflow.GoLive();
                    TestWorkflow.WaitForTestReady(1000);
                }
                if (!TestWorkflow.CanSaveImage)
                {
                    return SetLastResultCode(CANNOT_SAVE_IMAGE);
                }
                TestWorkflow.SaveImage(filePath);

                return Success();
            }
            catch (NonSuccessResultException)
            {
                throw;
            }
            catch (Exception e)
            {
                return OnApiError(e);
            }
        }

        /// <summary>
        /// Returns false both when not connected and on an API error, so callers must check
        /// LastResultCode to tell these apart from a workflow that is not live.
        /// </summary>
        public bool IsLive
        {
            get
            {
                try
                {
                    if (!IsConnected)
                    {
                        NotConnected();
                        return false;
                    }
                    Success();
                    return TestWorkflow.State == TestWorkflowState.Live;
                }
                catch (NonSuccessResultException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    OnApiError(e);
                    return false;
                }
            }
        }


        /// <summary>
        /// Created on first access with the current _win, which is null if accessed before
        /// connecting (for example through setting ThrowOnNonSuccessResult). OnConnected calls
        /// Connect on it with the real window.
        /// </summary>
        public InspectionSetupHelper SetupHelper
        {
            get
            {
                if (_setupHelper == null)
                {
                    _setupHelper = new InspectionSetupHelper(_win);
                }
                return _setupHelper;
            }
        }

        public ReportSettingsHelper ReportHelper
        {
            get
            {
                if (_reportHelper == null)
                {
                    _reportHelper = new ReportSettingsHelper(_win);
                }
                return _reportHelper;
            }
        }


        /// <summary>
        /// Passes the flag to both child helpers so their failures throw. Reading the getters here
        /// creates the child helpers if they do not exist yet. Dispose sets this flag to false, and
        /// the false value reaches the children through this override.
        /// </summary>
        protected override void SetThrowOnNonSuccessResult(bool value)
        {
            base.SetThrowOnNonSuccessResult(value);
            SetupHelper.ThrowOnNonSuccessResult = value;
            ReportHelper.ThrowOnNonSuccessResult = value;
        }


        /// <summary>
        /// Writes the message text to the console and marks the event as handled.
        /// </summary>
        private void app_PreviewMessageBoxShown(object sender, MessageBoxEventArgs e)
        {
            Console.WriteLine("MESSAGE BOX: " + e.Message);
            e.Handled = true;
        }

        /// <summary>
        /// Needs a non-null _win, so it is valid only after connecting. The cached module is
        /// cleared in OnDisconnected.
        /// </summary>
        private IInspectionModule InspectionModule
        {
            get
            {
                if (_inspModule == null)
                {
                    _inspModule = _win.GetInspectionModule();
                }
                return _inspModule;
            }
        }

        /// <summary>
        /// Events are subscribed once per cached workflow instance. OnDisconnected detaches them
        /// and clears the cache, so reconnecting subscribes the new workflow.
        /// </summary>
        private ITestWorkflow TestWorkflow
        {
            get
            {
                if (_testWorkflow == null)
                {
                    _testWorkflow = InspectionModule.TestWorkflow;
                    _testWorkflow.InspectionCompleted += testWorkflow_InspectionCompleted;
                    _testWorkflow.InspectionError += testWorkflow_InspectionError;
                }
                return _testWorkflow;
            }
        }

        private ILiveImageControls LiveImageControls
        {
            get
            {
                if (_liveImageControls == null)
                {
                    _liveImageControls = InspectionModule.LiveImageControls;
                    _liveImageControls.FocusMotorEvent += liveImageControls_FocusMotorEvent;
                }
                return _liveImageControls;
            }
        }

        private void testWorkflow_InspectionCompleted(object sender, EventArgs e)
        {
            LastTestErrorMessage = NullValue;
        }

        private void testWorkflow_InspectionError(object sender, EVTARA.FIT.FiberChek.Automation.ErrorEventArgs e)
        {
            LastTestErrorMessage = e.ErrorMessage;
        }

        /// <summary>
        /// Only AutoFocusFinished updates the stored status; all other focus motor event types are
        /// ignored.
        /// </summary>
        private void liveImageControls_FocusMotorEvent(object sender, FocusMotorEventArgs e)
        {
            if (e.EventType == FocusMotorEventType.AutoFocusFinished)
            {
                _lastAFErrorCode = e.ErrorCode;
            }
        }
    }
}
