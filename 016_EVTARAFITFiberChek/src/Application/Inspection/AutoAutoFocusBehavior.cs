/*
 * Runs an automatic focus just before the test-fiber command executes, and cancels the test when
 * that focus does not report success. The constructor subscribes to the window auto-focus event,
 * and AttachCommand hooks the command's Executing event. During Executing, the focus command runs
 * synchronously through ExecuteNow. The auto-focus handler records the outcome in a shared flag,
 * which the Executing handler reads straight after. The test therefore goes ahead only if a
 * Completed event with SUCCESS arrives before ExecuteNow returns.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Implements the before test auto-auto-focus behavior
    /// </summary>
    public class AutoAutoFocusBehavior
    {
        IFocusMetricsSource _focusMetrics;
        IMicroscopeSelector _micSelector;
        ILiveMicroscopeControls _liveMicControls;
        ICATCommand _testFiberCmd;
        /// <summary>
        /// Outcome of the most recent auto-focus; it is cleared before each run and set only by a
        /// Completed event.
        /// </summary>
        bool _autoFocusSuccess;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoAutoFocusBehavior(IFocusMetricsSource focusMetrics
            , IMicroscopeSelector micSelector
            , ILiveMicroscopeControls liveMicControls
            , IEventScope eventScope)
        {
            _focusMetrics = focusMetrics;
            _micSelector = micSelector;
            _liveMicControls = liveMicControls;
            eventScope.GetEvent<AutoFocusEventArgs>(EventIDs.Window.AutoFocusEvent).AddHandler(OnAutoFocusEvent);
        }

        /// <summary>
        /// Used by the client of this class to attach the test fiber command on
        /// which the auto-auto fucus is triggered
        /// </summary>
        public void AttachCommand(ICATCommand testFiberCommand)
        {
            _testFiberCmd = testFiberCommand;
            _testFiberCmd.Executing += new EventHandler<ExecutingEventArgs>(testFiberCmd_Executing);
        }

        void testFiberCmd_Executing(object sender, ExecutingEventArgs e)
        {
            // Auto-focus is tried only when no other handler has cancelled yet, the near-field
            // region is active, a selected microscope supports auto-focus, and the focus command
            // can run; otherwise the command goes ahead untouched.
            if ((e.Cancel == false)
                && (_focusMetrics.CurrentFocusRegion == FocusRegion.NearField)
                && (_micSelector.SelectedMicroscope != null)
                && (_micSelector.SelectedMicroscope.SupportsAutoFocus)
                && _liveMicControls.RunAutoFocus.CanExecute)
            {
                // Reset first, so a result left over from an earlier run cannot let this test
                // through.
                _autoFocusSuccess = false;
                _liveMicControls.RunAutoFocus.ExecuteNow();
                if (_autoFocusSuccess == false)
                {
                    e.Cancel = true;
                }
            }
        }

        void OnAutoFocusEvent(CATEventArgs<AutoFocusEventArgs> e)
        {
            AutoFocusEventArgs arg = e.Arg;
            if (arg.EventType == AutoFocusEventType.Completed)
            {
                _autoFocusSuccess = (arg.ErrorCode == ErrorCode.SUCCESS);
            }
        }
    }
}
