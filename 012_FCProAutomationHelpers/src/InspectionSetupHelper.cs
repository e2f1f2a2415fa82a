using System;
using System.Linq;

namespace FCPro.Automation.Helpers
{
    /// <summary>
    /// Wraps one FiberChekPRO window for inspection setup. Each public member records a result code
    /// through the HelperBase calls and, for string results, returns it. The inspection module and
    /// test workflow are fetched lazily and cached until Dispose.
    /// </summary>
    public class InspectionSetupHelper : HelperBase
    {
        private EVTARA.FIT.FiberChek.Automation.IWindow _win;
        private EVTARA.FIT.FiberChek.Automation.Inspection.IInspectionModule _inspModule;
        private EVTARA.FIT.FiberChek.Automation.Inspection.ITestWorkflow _testWorkflow;

        /// <summary>
        /// The window may be null here. Every public member checks IsConnected first, so a null
        /// window gives NOT_CONNECTED rather than an exception.
        /// </summary>
        public InspectionSetupHelper(EVTARA.FIT.FiberChek.Automation.IWindow win)
        {
            _win = win;
        }

        //==================================================================================================
        #region IApiHelper Interface Methods/Properties
        //==================================================================================================

        /// <summary>
        /// Connects to the local instance of FiberChekPRO.
        /// </summary>
        /// <param name="win">The IWindow to use.</param>
        public void Connect(EVTARA.FIT.FiberChek.Automation.IWindow win)
        {
            // The cached module and workflow are cleared so that the next use fetches them from
            // this window.
            _win = win;
            _inspModule = null;
            _testWorkflow = null;
        }

        /// <summary>
        /// Gets whether or not this helper is connected to an underlying instance of IApplication or IWindow.
        /// </summary>
        public override bool IsConnected
        {
            // Connection only means a window reference is held. It does not prove that the
            // application behind it still responds.
            get { return (_win != null); }
        }

        /// <summary>
        /// Cleans up resources and disconnects from the local instance of FiberChekPRO.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the cached module and workflow makes the next Connect fetch fresh ones from
            // the new window.
            _win = null;
            _inspModule = null;
            _testWorkflow = null;
        }

        #endregion

        //==================================================================================================
        #region Public "Setup" Methods
        //==================================================================================================

        public string SetupForInspection(int waitForTestReadyTimeoutMS = 15000)
        {
            // Passing null for both names keeps whatever profile and optical setting are already
            // selected. Only their presence is checked.
            return SetupForInspection(null, null, waitForTestReadyTimeoutMS);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns its code: connection,
        /// microscope, workflow active, live and ready, then profile, then optical setting. A
        /// profile or setting is chosen only after the workflow is ready. Names must match exactly
        /// (ordinal, case-sensitive), and the first match wins when names repeat.
        /// </summary>
        public string SetupForInspection(string profileName, string opticalSettingName, int waitForTestReadyTimeoutMS = 15000)
        {
            try
            {
                // Check for a connection
                if (!IsConnected)
                {
                    // Report options and the import-tab flag must only be touched once a window
                    // exists, because both need _win.
                    return NotConnected();
                }

                // Make sure report options are set to something that won't cause FCPro to pop up any unknown
                // dialog boxes 
                SetupReportOptions();

                // For some reason, when FCPro starts up with a profile that has EndFaceAnalysis enabled, it 
                // defaults to the "Import from TIP/FLS" tab.  If we leave it there, we cannot run auto-focus, 
                // which requires having the test workflow go live.
                // So, we set this property  to make sure that FCPro defaults to the "Select microscope" tab
                // instead.  This appears to fix the problem.
                _win.AutoSelectImportTab = false;

                // If no microscope is connected, then return an error code
                if (InspectionModule.AvailableMicroscopes.Count == 0)
                {
                    // Without a microscope the later workflow and profile steps have nothing to
                    // act on, so setup stops here.
                    return SetLastResultCode(ResultCodes.NO_MICROSCOPE);
                }

                // If the test workflow isn't active, return an error code
                if (!TestWorkflow.IsActive)
                {
                    return SetLastResultCode(ResultCodes.TEST_WORKFLOW_INACTIVE);
                }

                // If the test workflow is showing a paused image, then go live to fix it
                if ((TestWorkflow.State != EVTARA.FIT.FiberChek.Automation.Inspection.TestWorkflowState.Live) &&
                     TestWorkflow.CanGoLive)
                {
                    // GoLive is only attempted when CanGoLive allows it. If it is not allowed,
                    // WaitForTestReady below decides the outcome through its timeout.
                    TestWorkflow.GoLive();
                }

                // Wait until FCPro is showing live video (and ready to test a fiber).
                if (!TestWorkflow.WaitForTestReady(waitForTestReadyTimeoutMS))
                {
                    // The timeout is in milliseconds and defaults to 15000. On timeout no profile
                    // or optical setting is changed.
                    return SetLastResultCode(ResultCodes.TIMED_OUT_WAIT_FOR_TEST_READY);
                }

                // If profile name was specified, then try to select it
                if (profileName != null)
                {
                    // Search for the profile by name
                    var profile = InspectionModule.AvailableProfiles.Where(p => p.Name == profileName).FirstOrDefault();
                    // An unknown name fails the whole setup. The current selection is not used as
                    // a fallback.
                    if (profile == null)
                    {
                        return SetLastResultCode(ResultCodes.PROFILE_NOT_FOUND);
                    }
                    else
                    {
                        // Found the profile
                        InspectionModule.SetSelectedProfile(profile);
                    }
                }

                // Ensure that a selected profile exists and return a code if not.
                if (InspectionModule.SelectedProfile == null)
                {
                    // This also catches the case where no name was given and the application has
                    // no selection of its own.
                    return SetLastResultCode(ResultCodes.NO_PROFILE);
                }

                // If optical setting name was specified, then try to select it
                if (opticalSettingName != null)
                {
                    // Search for the optical setting by name
                    var setting = InspectionModule.AvailableCalibrations.Where(c => c.Name == opticalSettingName).FirstOrDefault();
                    if (setting == null)
                    {
                        // A profile selected earlier in this call stays selected even when setup
                        // fails here.
                        return SetLastResultCode(ResultCodes.OPTICAL_SETTING_NOT_FOUND);
                    }
                    else
                    {
                        // Found the setting
                        InspectionModule.SetSelectedCalibration(setting);
                    }
                }

                // Ensure that a selected optical setting exists and return a code if not.
                if (InspectionModule.SelectedCalibration == null)
                {
                    // Reaching Success means a microscope, an active ready workflow, a profile and
                    // an optical setting all exist at this moment.
                    return SetLastResultCode(ResultCodes.NO_OPTICAL_SETTING);
                }

                // All done
                return Success();
            }
            catch (NonSuccessResultException ex)
            {
                // Rethrown unchanged so that a result exception raised by a HelperBase call is not
                // turned into API_ERROR by the catch below.
                throw;
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        #endregion

        //==================================================================================================
        #region Public Microscope Methods/Properties
        //==================================================================================================

        //--------------------------------------------------
        /// <summary>
        /// Gets the display name of the connected microscope or returns null if there is no connected microscope.
        /// </summary>
        //--------------------------------------------------
        public string MicroscopeName
        {
            // On no connection or no microscope the result is NullValue. Only the code set
            // alongside it tells the two cases apart.
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                // Success is recorded before the call. An exception then overwrites it with
                // API_ERROR through OnApiError.
                Success();
                try
                {
                    // Return null if there is no microscope connected.
                    if (InspectionModule.SelectedMicroscope == null) { return NullValue; }

                    // Return the microscope's display name
                    return InspectionModule.SelectedMicroscope.DisplayName;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
        }

        #endregion

        //==================================================================================================
        #region Public Analysis Profile Methods/Properties
        //==================================================================================================

        //--------------------------------------------------
        /// <summary>
        /// Gets the name of the selected profile or returns null if there is no selected profile.
        /// </summary>
        //--------------------------------------------------
        public string ProfileName
        {
            // Reads the current selection without changing it. NullValue comes back both when not
            // connected and when nothing is selected.
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    // Return null if there is no selected profile
                    if (InspectionModule.SelectedProfile == null) { return NullValue; }

                    // Return the name of the selected profile
                    return InspectionModule.SelectedProfile.Name;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Gets the number of available analysis profiles.
        /// </summary>
        //--------------------------------------------------
        public int ProfileCount
        {
            // Not connected gives 0, but an API error gives -1. Callers can tell these apart from
            // an empty list only by checking the result code.
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return 0;
                }

                Success();
                try
                {
                    // Return the number of available profiles
                    return InspectionModule.AvailableProfiles.Count;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return -1;
                }
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Gets the name of the available profile at the given index.
        /// </summary>
        //--------------------------------------------------
        public string GetProfileName(int index)
        {
            // Check for a connection
            if (!IsConnected)
            {
                NotConnected();
                return NullValue;
            }

            // Success is set only inside the bounds branch, so an out-of-range index leaves
            // INDEX_OUT_OF_BOUNDS as the last code.
            try
            {
                // Make sure the given index is in bounds
                if (0 <= index && index < InspectionModule.AvailableProfiles.Count)
                {
                    Success();

                    // Return the desired profile name
                    return InspectionModule.AvailableProfiles[index].Name;
                }
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                OnApiError(ex);
                return NullValue;
            }

            // index is invalid
            return SetLastResultCode(ResultCodes.INDEX_OUT_OF_BOUNDS);
        }

        //--------------------------------------------------
        /// <summary>
        /// Gets an array containing the names of all available profiles.
        /// </summary>
        //--------------------------------------------------
        public string[] GetProfileNames()
        {
            // Check for a connection
            if (!IsConnected)
            {
                NotConnected();
                return new string[0];
            }

            // Names are copied into a new array, so later changes to the list do not affect it.
            // Duplicate names are kept.
            Success();
            try
            {
                // Return an array of profile names
                var profiles = InspectionModule.AvailableProfiles.Select(p => p.Name);
                return profiles.ToArray();
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                OnApiError(ex);
                return new string[0];
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Selects the available profile at the given index.
        /// </summary>
        //--------------------------------------------------
        public string SelectProfile(int index)
        {
            // The index bound is checked against the live list at call time. A list that shrinks
            // between ProfileCount and this call gives INDEX_OUT_OF_BOUNDS.
            try
            {
                // Check for a connection
                if (!IsConnected)
                {
                    return NotConnected();
                }

                // Make sure the given index is in bounds
                if (index < 0 || InspectionModule.AvailableProfiles.Count <= index)
                {
                    return SetLastResultCode(ResultCodes.INDEX_OUT_OF_BOUNDS);
                }

                // Select the desired profile
                InspectionModule.SetSelectedProfile(index);
                return Success();
            }
            catch (NonSuccessResultException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Selects the available profile with the given name.
        /// </summary>
        //--------------------------------------------------
        public string SelectProfile(string name)
        {
            // A null name matches only a profile whose Name is null. Otherwise it gives
            // PROFILE_NOT_FOUND.
            try
            {
                // Check for a connection
                if (!IsConnected)
                {
                    return NotConnected();
                }

                // Search for the profile by name
                var profile = InspectionModule.AvailableProfiles.Where(p => p.Name == name).FirstOrDefault();
                if (profile == null)
                {
                    return SetLastResultCode(ResultCodes.PROFILE_NOT_FOUND);
                }

                // Select the desired profile
                InspectionModule.SetSelectedProfile(profile);
                return Success();
            }
            catch (NonSuccessResultException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        #endregion

        //==================================================================================================
        #region Public Optical Setting Methods/Properties
        //==================================================================================================

        //--------------------------------------------------
        /// <summary>
        /// Gets the name of the selected optical setting or returns null if there is no selected optical setting.
        /// </summary>
        //--------------------------------------------------
        public string OpticalSettingName
        {
            // Optical settings are the module's calibrations. This reads SelectedCalibration.
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    // Return null if there is no selected optical setting
                    if (InspectionModule.SelectedCalibration == null) { return NullValue; }

                    // Return the name of the selected optical setting
                    return InspectionModule.SelectedCalibration.Name;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Gets the number of available optical settings.
        /// </summary>
        //--------------------------------------------------
        public int OpticalSettingCount
        {
            // Same return rules as ProfileCount: 0 when not connected, -1 on an API error.
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return 0;
                }

                Success();
                try
                {
                    // Return the number of available optical settings
                    return InspectionModule.AvailableCalibrations.Count;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return -1;
                }
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Gets the name of the available optical setting at the given index.
        /// </summary>
        //--------------------------------------------------
        public string GetOpticalSettingName(int index)
        {
            // Check for a connection
            if (!IsConnected)
            {
                NotConnected();
                return NullValue;
            }

            // As with GetProfileName, an out-of-range index returns the INDEX_OUT_OF_BOUNDS code
            // string instead of a name.
            try
            {
                // Make sure the given index is in bounds
                if (0 <= index && index < InspectionModule.AvailableCalibrations.Count)
                {
                    Success();

                    // Return the desired optical setting name
                    return InspectionModule.AvailableCalibrations[index].Name;
                }
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                OnApiError(ex);
                return NullValue;
            }

            // index is invalid
            return SetLastResultCode(ResultCodes.INDEX_OUT_OF_BOUNDS);
        }

        //--------------------------------------------------
        /// <summary>
        /// Gets an array containing the names of all available optical settings.
        /// </summary>
        //--------------------------------------------------
        public string[] GetOpticalSettingNames()
        {
            // Check for a connection
            if (!IsConnected)
            {
                NotConnected();
                return new string[0];
            }

            Success();
            try
            {
                // Return an array of optical setting names
                var settings = InspectionModule.AvailableCalibrations.Select(c => c.Name);
                return settings.ToArray();
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                OnApiError(ex);
                return new string[0];
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Selects the available optical setting at the given index.
        /// </summary>
        //--------------------------------------------------
        public string SelectOpticalSetting(int index)
        {
            // The bound is taken from AvailableCalibrations, the same list that
            // SetSelectedCalibration indexes.
            try
            {
                // Check for a connection
                if (!IsConnected)
                {
                    return NotConnected();
                }

                // Make sure the given index is in bounds
                if (index < 0 || InspectionModule.AvailableCalibrations.Count <= index)
                {
                    return SetLastResultCode(ResultCodes.INDEX_OUT_OF_BOUNDS);
                }

                // Select the desired optical setting
                InspectionModule.SetSelectedCalibration(index);
                return Success();
            }
            catch (NonSuccessResultException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Selects the available optical setting with the given name.
        /// </summary>
        //--------------------------------------------------
        public string SelectOpticalSetting(string name)
        {
            // Matching is exact and ordinal, and the first of any duplicate names is selected.
            try
            {
                // Check for a connection
                if (!IsConnected)
                {
                    return NotConnected();
                }

                // Search for the setting by name
                var setting = InspectionModule.AvailableCalibrations.Where(c => c.Name == name).FirstOrDefault();
                if (setting == null)
                {
                    return SetLastResultCode(ResultCodes.OPTICAL_SETTING_NOT_FOUND);
                }

                // Select the desired optical setting
                InspectionModule.SetSelectedCalibration(setting);
                return Success();
            }
            catch (NonSuccessResultException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        #endregion

        //==================================================================================================
        #region Private Helpers
        //==================================================================================================

        private EVTARA.FIT.FiberChek.Automation.Inspection.IInspectionModule InspectionModule
        {
            // Fetched once per connection and then reused. A call while _win is null would throw,
            // so callers check IsConnected first.
            get
            {
                if (_inspModule == null)
                {
                    _inspModule = _win.GetInspectionModule();
                }

                return _inspModule;
            }
        }

        private EVTARA.FIT.FiberChek.Automation.Inspection.ITestWorkflow TestWorkflow
        {
            // Taken from the cached module, so it stays tied to the window that was current when
            // it was first read.
            get
            {
                if (_testWorkflow == null)
                {
                    _testWorkflow = InspectionModule.TestWorkflow;
                }

                return _testWorkflow;
            }
        }

        /// <summary>
        /// A CSV layout is replaced with PDF, and the method is forced to CreateReport. Other
        /// layouts are left as they are.
        /// </summary>
        private void SetupReportOptions()
        {
            // Get the current report options
            var config = _win.GetConfig();
            var ropts  = config.ReportOptions;
            // The config is committed only when something changed, so an unchanged configuration
            // is never written back.
            bool shouldCommitConfig = false;

            // Ensure that the Layout is PDF
            if (ropts.Layout == EVTARA.FIT.FiberChek.Automation.Inspection.ReportLayout.CsvFile)
            {
                ropts.Layout = EVTARA.FIT.FiberChek.Automation.Inspection.ReportLayout.Pdf;
                shouldCommitConfig = true;
            }

            // Ensure that the Report method is set to Manual (reports are created by SaveReport)
            if (ropts.Method != EVTARA.FIT.FiberChek.Automation.Inspection.ReportingMethod.Manual)
            {
                ropts.Method = EVTARA.FIT.FiberChek.Automation.Inspection.ReportingMethod.Manual;
                shouldCommitConfig = true;
            }

            // Commit if necessary
            if (shouldCommitConfig)
            {
                // The same config object is committed, so any other unsaved edits it holds are
                // written too.
                _win.CommitConfig(config);
            }
        }

        #endregion
    }
}
