/*
 * Names each outcome the helpers can report as a string constant whose value spells its own name,
 * and turns a code into readable text through GetMessage. Helper methods return codes such as
 * NO_PROFILE, and NonSuccessResultException builds its message from the same lookup, so each code
 * and its text stay paired in this one class.
 */
namespace FCPro.Automation.Helpers
{
    public static class ResultCodes
    {
        public const string NONE = "NONE";

        public const string SUCCESS = "SUCCESS";

        public const string NOT_CONNECTED = "NOT_CONNECTED";

        public const string ALREADY_CONNECTED_LOCAL = "ALREADY_CONNECTED_LOCAL";

        public const string REMOTE_START_FAILED = "REMOTE_START_FAILED";

        public const string REMOTE_CONNECT_FAILED = "REMOTE_CONNECT_FAILED";

        public const string ALREADY_CONNECTED_REMOTE = "ALREADY_CONNECTED_REMOTE";

        /// <summary>
        /// SetupForInspection returns this when AvailableMicroscopes is empty, before it touches
        /// the test workflow.
        /// </summary>
        public const string NO_MICROSCOPE = "NO_MICROSCOPE";

        /// <summary>
        /// This is checked before any attempt to go live, so an inactive workflow is never asked to
        /// change state.
        /// </summary>
        public const string TEST_WORKFLOW_INACTIVE = "TEST_WORKFLOW_INACTIVE";

        /// <summary>
        /// Returned when WaitForTestReady does not report ready within the caller's timeout, which
        /// is 15000 ms unless another value is passed.
        /// </summary>
        public const string TIMED_OUT_WAIT_FOR_TEST_READY = "TIMED_OUT_WAIT_FOR_TEST_READY";

        /// <summary>
        /// Name matching uses ==, so it is exact and case sensitive: asking for "default" does not
        /// find a profile named "Default".
        /// </summary>
        public const string PROFILE_NOT_FOUND = "PROFILE_NOT_FOUND";

        /// <summary>
        /// This differs from PROFILE_NOT_FOUND: it means nothing is selected at all after any
        /// requested selection, even when no name was given.
        /// </summary>
        public const string NO_PROFILE = "NO_PROFILE";

        /// <summary>
        /// Like PROFILE_NOT_FOUND, but the name is searched in AvailableCalibrations, the list the
        /// helpers use for optical settings.
        /// </summary>
        public const string OPTICAL_SETTING_NOT_FOUND = "OPTICAL_SETTING_NOT_FOUND";

        public const string NO_OPTICAL_SETTING = "NO_OPTICAL_SETTING";

        public const string CANNOT_GO_LIVE = "CANNOT_GO_LIVE";

        public const string CANNOT_TEST_FIBER = "CANNOT_TEST_FIBER";

        public const string AUTO_FOCUS_FAILED = "AUTO_FOCUS_FAILED";

        public const string NO_TEST_RESULT = "NO_TEST_RESULT";

        public const string INVALID_MAGNIFICATION = "INVALID_MAGNIFICATION";

        public const string REPORT_ALREADY_SAVED = "REPORT_ALREADY_SAVED";

        public const string NOT_INSPECTED = "NOT_INSPECTED";

        public const string CANNOT_SAVE_REPORT = "CANNOT_SAVE_REPORT";

        /// <summary>
        /// GetCustomFieldValue reports this for an unknown name, while RemoveCustomField returns
        /// SUCCESS in that case.
        /// </summary>
        public const string FIELD_NOT_FOUND = "FIELD_NOT_FOUND";

        public const string CANNOT_FREEZE_IMAGE = "CANNOT_FREEZE_IMAGE";

        public const string CANNOT_SAVE_IMAGE = "CANNOT_SAVE_IMAGE";

        /// <summary>
        /// Valid indexes run from 0 to count minus one: with 3 profiles, 2 is accepted, while 3 and
        /// -1 give this code.
        /// </summary>
        public const string INDEX_OUT_OF_BOUNDS = "INDEX_OUT_OF_BOUNDS";

        /// <summary>
        /// Its value matches the ResultCode that NonSuccessResultException sets when it wraps an
        /// inner exception.
        /// </summary>
        public const string API_ERROR = "API_ERROR";

        /// <summary>
        /// Returns an empty string for NONE and SUCCESS, fixed text for each other known code, and,
        /// for anything else, a message that echoes the code; a null code falls to the default and
        /// shows as empty quotes.
        /// </summary>
        public static string GetMessage(string resultCode)
        {
            // The string switch compares ordinally, so a code in a different case, such as
            // "success", is treated as unknown.
            switch (resultCode)
            {
                case NONE:
                case SUCCESS:
                    return "";
                case NOT_CONNECTED:
                    return "The helper is not connected to an underlying instance of IApplication or IWindow.";
                case ALREADY_CONNECTED_LOCAL:
                    return "Cannot start or connect to a remote instance because the helper is already connected to a local instance of FiberChekPRO.";
                case REMOTE_START_FAILED:
                    return "Failed to start and/or connect to a remote instance of FiberChekPRO. This can occur if the wait timeout elapses before FiberChekPRO has finished starting up.";
                case REMOTE_CONNECT_FAILED:
                    return "Failed to connect to a remote instance of FiberChekPRO for an unknown reason";
                case ALREADY_CONNECTED_REMOTE:
                    return "Cannot start or connect to a local instance because the helper is already connected to a remote instance of FiberChekPRO.";
                case NO_MICROSCOPE:
                    return "There is no microscope connected to FiberChekPRO.";
                case TEST_WORKFLOW_INACTIVE:
                    return "The underlying ITestWorkflow is inactive. Ensure that FiberChekPRO is not in a setup screen and that Quick Test mode is selected.";
                case TIMED_OUT_WAIT_FOR_TEST_READY:
                    return "Timed out waiting for FiberChekPRO to be ready to test.";
                case PROFILE_NOT_FOUND:
                    return "A profile with the given name was not found.";
                case NO_PROFILE:
                    return "There is no analysis profile selected in FiberChekPRO. Ensure that the current microscope has at least one analysis profile.";
                case OPTICAL_SETTING_NOT_FOUND:
                    return "An optical setting with the given name was not found.";
                case NO_OPTICAL_SETTING:
                    return "There is no optical setting selected in FiberChekPRO. Ensure that the current microscope has at least one optical setting.";
                case CANNOT_GO_LIVE:
                    return "Cannot go to a live image. Ensure that a microscope is connected to FiberChekPRO.";
                case CANNOT_TEST_FIBER:
                    return "Cannot run a fiber inspection. Ensure that the current microscope has its Capture Button Behavior set to TEST.";
                case AUTO_FOCUS_FAILED:
                    return "Auto Focus failed. Ensure that the fiber is properly inserted.";
                case NO_TEST_RESULT:
                    return "The underlying ITestWorkflow.LastInspectionResult is null for an unknown reason.";
                case INVALID_MAGNIFICATION:
                    return "The given magnification string invalid. It must be either 'LOW' or 'HIGH'.";
                case REPORT_ALREADY_SAVED:
                    return "Cannot generate another report because one has already been generated for the current test result.";
                case NOT_INSPECTED:
                    return "Cannot generate a report because FiberChekPRO is not in the Inspected state.";
                case CANNOT_SAVE_REPORT:
                    return "Cannot generate a report for an unknown reason.";
                case FIELD_NOT_FOUND:
                    return "A custom field with the given name was not found.";
                case CANNOT_FREEZE_IMAGE:
                    return "Cannot freeze image for an unknown reason.";
                case CANNOT_SAVE_IMAGE:
                    return "Cannot save image for an unknown reason.";
                case INDEX_OUT_OF_BOUNDS:
                    return "The given index is outside the bounds of the array of available items. The index must be greater than or equal to zero and less than the number of available items.";
                case API_ERROR:
                    return "An exception was thrown by the underlying API call. Check HelperBase.LastError or HelperBase.LastErrorString for details.";
                default:
                    return "Unknown result code '" + resultCode + "'";
            }
        }
    }
}
