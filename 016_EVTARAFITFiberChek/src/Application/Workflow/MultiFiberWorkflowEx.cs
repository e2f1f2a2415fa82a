/*
 * Extends the multi-fiber workflow with an explicit Start step and an optional fiber group name.
 * Until Start runs, a shared Started evaluator disables the next-fiber, go-to-fiber and test-fiber
 * commands, and Start itself needs the workflow selected, active and not yet started. StartImpl
 * takes start info as a parameter or, when none is given, asks OnStart subscribers for it, then
 * records the group name in the window title and in the results' auxiliary info. Resuming from a
 * data directory restores both, and GoToHomeState clears them.
 */
using System;
using System.Linq;
using System.Text;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;

using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Application.Inspection;
using Microsoft.Practices.Prism.ViewModel;

using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public class MultiFiberWorkflowEx : MultiFiberWorkflow, IMultiFiberWorkflowEx
    {
        #region Members and Constructor

        private ObservableProperty<bool> _startedProp;
        private ObservableProperty<string> _groupNameProp;

        private ParameterizedCATActionCommand<IStartInfo> _startCmd;

        private IShellWindowModel _winModel;

        public MultiFiberWorkflowEx(IUnityContainer container, IMPCSelector mpcSelector,
            IUserInfoStore userInfoStore, IStatusMessageHandler statusMsgHandler, IApplicationStatus appStatus,
            IEventScope eventScope, IMessageBoxService msgBoxSvc, IShellWindowModel winModel)
            : base(container, mpcSelector, userInfoStore, statusMsgHandler, appStatus, eventScope, msgBoxSvc)
        {
            _winModel = winModel;

            _startedProp = new ObservableProperty<bool>(this, "Started", NotifyPropertyChanged, PropertyLogger, false);
            _groupNameProp = new ObservableProperty<string>(this, "GroupName", NotifyPropertyChanged, PropertyLogger, null);

            _startCmd = new ParameterizedCATActionCommand<IStartInfo>(this, "Start", StartImpl, CommandLogger);
            // Start is enabled only while the workflow is selected, active and not yet started,
            // and it re-evaluates whenever one of these three properties changes.
            var startCmdEval = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => IsSelected && IsActive && !Started
            };
            startCmdEval.AddPropertyTrigger(this, "IsSelected");
            startCmdEval.AddPropertyTrigger(this, "IsActive");
            startCmdEval.AddPropertyTrigger(this, "Started");

            _startCmd.ConfigureCanExecuteStrategy(startCmdEval);

            // Don't allow manual stepping unless the user has started the test
            var stepCmdEval = new CanExecuteStrategy(ChainingFunctions.AND);
            // Started feeds the BaseValue of an AND strategy shared by the three stepping
            // commands; the single Evaluate call seeds it, so they begin disabled.
            var startedEval = new PropertyEvaluator<bool>() { EvaluateFunction = () => Started };
            startedEval.AddPropertyTrigger(this, "Started");
            startedEval.AddTarget(stepCmdEval, "BaseValue");
            _nextFiberCmd.AddCanExecuteStrategy(stepCmdEval);
            _goToFiberIndexCmd.AddCanExecuteStrategy(stepCmdEval);
            _testFiberCmd.AddCanExecuteStrategy(stepCmdEval);
            startedEval.Evaluate();
            _keepAliveRefs.Add(stepCmdEval);
            _keepAliveRefs.Add(startedEval);

            // Start Over can be executed in the test has been started. Otherwise
            // we only want to be able to execute it if there are fibers to start
            // over
            var startOverCmdEval = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => TestedFiberCount > 0 || Started
            };
            startOverCmdEval.AddPropertyTrigger(this, "TestedFiberCount");
            startOverCmdEval.AddPropertyTrigger(this, "Started");
            _startOverCmd.ConfigureCanExecuteStrategy(startOverCmdEval);

            // Cast to DefaultMultiFiberTestConfig here because MinFiberNumberDigits is
            // explicitly not on the IMultiFiberTestConfiguration interface
            if (_configuration is DefaultMultiFiberTestConfig)
                ((DefaultMultiFiberTestConfig)(object)_configuration).MinFiberNumberDigits = 3;
        }

        #endregion Members and Constructor
        #region IMultiFiberWorkflowEx impl

        public bool Started
        {
            get { return _startedProp.Value; }
        }

        public string GroupName
        {
            get { return _groupNameProp.Value; }
        }

        public IParameterizedCATCommand<IStartInfo> Start
        {
            get { return _startCmd; }
        }

        /// <summary>
        /// When the user hits "Start"
        /// </summary>

        public event EventHandler<StartEventArgs> OnStart;

        /// <summary>
        /// Resolves the start info, sets the group name, moves to the starting fiber, then marks
        /// the workflow started and out of home state.
        /// </summary>
        private void StartImpl(IStartInfo startInfo)
        {
            // Set this to null no matter what (so that it's is only set when StartImpl is called directly),
            // in case the user cancels, so that the parameter doesn't get cached
            Start.Param = null;

            // Without a parameter, OnStart subscribers receive defaults from user info (the fiber
            // name base and index 0) and may change them; with no subscriber the start does
            // nothing.
            if (startInfo == null)
            {
                if (OnStart == null)
                    return;

                var userInfo = _userInfoStore.GetUserInfo();
                var evt_args = new StartEventArgs(userInfo.FieldSeparatorField.Value)
                {
                    FiberNameBase = userInfo.FiberID.Name,
                    StartingFiberIndex = 0
                };

                OnStart(this, evt_args);
                // If the handler does not accept, the start is abandoned and Started stays false.
                if (!evt_args.Accepted)
                    return;

                // The fiber name base is saved back to the user info store only when the handler
                // changed it.
                if (evt_args.FiberNameBase != userInfo.FiberID.Name)
                {
                    userInfo.FiberID.Name = evt_args.FiberNameBase;
                    _userInfoStore.PutUserInfo(userInfo);
                }

                startInfo = evt_args;
            }

            // The group name is trimmed, and blank or null input clears it to null.
            if (!MiscUtils.IsNullOrWhiteSpace(startInfo.GroupName))
                _groupNameProp.Value = startInfo.GroupName.Trim();
            else
                _groupNameProp.Value = null;
            // Storing the group name in the auxiliary info lets SetDataDirectoryImpl restore it
            // when a saved test is resumed.
            if (!MiscUtils.IsNullOrWhiteSpace(GroupName))
            {
                _winModel.WindowTitle = GroupName;
                _results.AuxInfo.SetString("GroupName", GroupName);
            }

            // A negative starting index is clamped to 0 (for example -2 becomes 0), and the
            // clamped value is written back to the start info.
            startInfo.StartingFiberIndex = Math.Max(0, startInfo.StartingFiberIndex);
            GoToFiberIndexImpl(startInfo.StartingFiberIndex);

            // Started is set only after the move to the starting fiber; it enables the stepping
            // commands and disables Start.
            _startedProp.Value = true;
            IsInHomeState = false;
        }

        protected override void SetDataDirectoryImpl(string cacheDir, bool confirmResume)
        {
            base.SetDataDirectoryImpl(cacheDir, confirmResume);
            // A data directory that leaves the workflow out of home state counts as resumed, so
            // Started is set and the group name and window title come back from the auxiliary
            // info.
            if (!IsInHomeState)
            {
                _startedProp.Value = true;
                _groupNameProp.Value = _results.AuxInfo.GetString("GroupName");
                if (!MiscUtils.IsNullOrWhiteSpace(GroupName))
                    _winModel.WindowTitle = GroupName;
            }
        }


        #endregion IMultiFiberWorkflowEx impl

        public override void GoToHomeState()
        {
            base.GoToHomeState();
            // After the base reset, also clears the start state, group name and window title, sets
            // the current fiber index to -1 and makes Start available again.
            _startedProp.Value = false;
            _groupNameProp.Value = null;
            _winModel.WindowTitle = null;
            CurrentFiberIndex = -1;
            CurrentTestName = null;
        }

        protected override void OnIsSelectedChanged()
        {
            base.OnIsSelectedChanged();
            // Deselecting clears the window title that was set from the group name.
            if (!IsSelected)
                _winModel.WindowTitle = null;
        }

        protected override void OnInspectionSuccess(CombinedInspectionResult result)
        {
            base.OnInspectionSuccess(result);
            // With a group name set, the result's fiber name becomes group, separator and test
            // name; for example "TrayA", "_" and "Fiber_005" give "TrayA_Fiber_005".
            if (CurrentInspectionResult != null && 
                !MiscUtils.IsNullOrWhiteSpace(GroupName))
            {
                var sep = _userInfoStore.GetUserInfo().FieldSeparatorField.Value;
                CurrentInspectionResult.FiberName = GroupName + sep + CurrentTestName;
            }
        }

        protected override string GetSuggestedArchiveFileName()
        {
            // Scenarios: 
            //  1. Fiber Group + Fiber Start Name
            //  2. Jobs 
            //  3. Fiber Start Name
            //  

            var sb = new StringBuilder();

            // A job fiber map names the archive after its job definition. Otherwise the name is
            // the group name plus separator, then the user info fiber name, each part added only
            // when not blank. The lower-cased report format name becomes the extension, and with
            // no parts the result is null.
            var fiberMapCfg = _configuration as Jobs.FiberMap;
            if (fiberMapCfg != null)
            {
                sb.Append(fiberMapCfg.JobDefinitionName);
            }
            else
            {
                var userInfo = _userInfoStore.GetUserInfo();
                if (!MiscUtils.IsNullOrWhiteSpace(GroupName))
                    sb.Append(GroupName + userInfo.FieldSeparatorField.Value);
                if (!MiscUtils.IsNullOrWhiteSpace(userInfo.FiberID.Name))
                    sb.Append(userInfo.FiberID.Name);
            }
            if (sb.Length > 0)
                return sb.ToString() + "." + _reportingSettings.Format.ToString().ToLower();
            else
                return null;
        }

        #region ICaptureDevice Event Handlers

        /// <summary>
        /// The mic button starts the test on its first press and tests the current fiber on later
        /// presses.
        /// </summary>
        protected override void TestFiberOnMicButtonPress()
        {
            if (!Started)
                Start.Execute();
            else
                TestFiber.Execute();
        }

        #endregion // ICaptureDevice Event Handlers
    }
}
