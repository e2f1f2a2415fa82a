/*
 * Exposes a JobWorkflow to automation clients as a multi-fiber test workflow and as that
 * workflow's configuration. The constructor subscribes to the workflow's property changes, command
 * CanExecuteChanged events and CAT events. The handlers re-raise these as this object's
 * PropertyChanged and plain events, skipping events already handled or raised by another workflow.
 * Client calls record their usage and then run the matching workflow command. A new job is started
 * through the workflow manager whenever the workflow is selected while in its home state, and
 * again, queued on the thread marshaller, after StartedOver.
 */
using System;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    internal class MultiFiberTestWorkflowImpl2 : MarshalByRefObject, IMultiFiberTestWorkflow, INotifyPropertyChanged, IMultiFiberTestConfiguration
    {
        /// <summary>
        /// This is the wrapped workflow, through which all of this class's commands, properties and
        /// events pass.
        /// </summary>
        private JobWorkflow _workflow;
        private IJobWorkflowManager _workflowManager;
        private IUserInfoStore _userInfoStore;
        /// <summary>
        /// Holds the wrapper over the current fiber's inspection. It is replaced on each
        /// CurrentResult change that yields an inspection and is null until the first one.
        /// </summary>
        private InspectionResultImpl _curInspResult;
        /// <summary>
        /// GetInspectionResult searches this for an existing wrapper over the same result object.
        /// </summary>
        private WeakReferenceCollection<InspectionResultImpl> _indexedResultCache;
        private IMultiFiberTestConfiguration _config;
        /// <summary>
        /// When set, the next IsInspected change that finds the workflow inspected raises
        /// InspectionCompleted once and clears the flag.
        /// </summary>
        private bool _fireInspCompletedEventPending;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handlers are attached before the home-state check, so changes raised while StartJob
        /// opens a job already reach them.
        /// </summary>
        public MultiFiberTestWorkflowImpl2(JobWorkflow realWorkflow, IJobWorkflowManager workflowManager, IUserInfoStore userInfoStore)
        {
            _workflowManager = workflowManager;
            _userInfoStore = userInfoStore;
            _workflow = realWorkflow;

            _workflow.PropertyChanged += workflow_PropertyChanged;
            _workflow.TestFiber.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.GoLive.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.SaveReport.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.DiscardJob.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.ViewCurrentInspection.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _indexedResultCache = new WeakReferenceCollection<InspectionResultImpl>();

            _workflow.InspectionStartedEvent.AddHandler(OnInspectionStarted);
            _workflow.InspectionImageCaptureCompletedEvent.AddHandler(OnInspectionImageCaptureCompleted);
            _workflow.InspectionCompletedEvent.AddHandler(OnInspectionCompleted);
            _workflow.ReportArchiveStartedEvent.AddHandler(OnReportStarted);
            _workflow.ReportArchivedEvent.AddHandler(OnReportCompleted);
            _workflow.StartedOver += workflow_StartedOver;
            
            if (_workflow.IsSelected && _workflow.IsInHomeState)
                StartJob();
        }

        /// <summary>
        /// Handled events, and events whose source is another workflow, are not forwarded; each CAT
        /// handler below uses the same filter.
        /// </summary>
        private void OnInspectionStarted(CATEventArgs e)
        {
            if (!e.Handled && e.Source == _workflow && InspectionStarted != null)
                InspectionStarted(this, EventArgs.Empty);
        }

        private void OnInspectionImageCaptureCompleted(CATEventArgs e)
        {
            if (!e.Handled && e.Source == _workflow && InspectionImageCaptureCompleted != null)
                InspectionImageCaptureCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Success raises InspectionCompleted. Any other code raises InspectionError with a
        /// message: fixed text for a user cancel, or otherwise the TranslationTables entry looked
        /// up by the code's name.
        /// </summary>
        private void OnInspectionCompleted(CATEventArgs<CombinedInspectionResult> e)
        {
            if (!e.Handled && e.Source == _workflow)
            {
                if (e.Arg.InspectionCode == ErrorCode.Success)
                {
                    if (InspectionCompleted != null)
                        InspectionCompleted(this, EventArgs.Empty);
                }
                else
                {
                    if (InspectionError != null)
                    {
                        var err = "";
                        if (e.Arg.InspectionCode == ErrorCode.UserCanceled)
                            err = "User Canceled";
                        else
                            err = TranslationTables.Lookup(e.Arg.InspectionCode.ToString());
                        InspectionError(this, new ErrorEventArgs(err));
                    }
                }
            }
        }

        private void OnReportStarted(CATEventArgs e)
        {
            if (!e.Handled && e.Source == _workflow && ReportStarted != null)
                ReportStarted(this, EventArgs.Empty);
        }

        private void OnReportCompleted(CATEventArgs<string> e)
        {
            if (!e.Handled && e.Source == _workflow && ReportCompleted != null)
                ReportCompleted(this, new ReportCompletedEventArgs(e.Arg));
        }

        private void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Both workflow flags feed this object's combined IsActive, so a change to either
                // is reported under that one name.
                case "IsActive":
                case "IsSelected":
                    NotifyPropertyChanged("IsActive");
                    break;
                // These names are the same on both sides and pass straight through.
                case "IsLive":
                case "TestedFiberCount":
                case "CurrentFiberIndex":
                case "CurrentTestResult":
                case "CurrentTestName":
                case "CurrentTestComments":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
                // A single-fiber result is used directly. For a connector test, the first viewable
                // fiber is chosen: states [hidden, viewable, viewable] give index 1, and index 0
                // is used when no fiber is viewable.
                case "CurrentResult":
                    IFiberInspection fiberInsp = _workflow.CurrentResult as IFiberInspection;
                    if (fiberInsp == null)
                    {
                        IConnectorTest connTest = _workflow.CurrentResult as IConnectorTest;
                        if (connTest != null)
                        {
                            int fiberIndex = 0;
                            for (int i = 0; i < connTest.FiberStates.Count; ++i)
                            {
                                if (connTest.FiberStates[i].IsViewable())
                                {
                                    fiberIndex = i;
                                    break;
                                }
                            }
                            fiberInsp = connTest.GetFiber(fiberIndex) as IFiberInspection;
                        }
                    }
                    // Without an inspection, the previous wrapper stays in place and no change is
                    // reported.
                    if (fiberInsp != null && fiberInsp.Inspection != null)
                    {
                        _curInspResult = new InspectionResultImpl(fiberInsp.Inspection);
                        this.NotifyPropertyChanged("CurrentInspectionResult");
                    }
                    break;
            }

            if (e.PropertyName == "IsInspected")
            {
                if (_workflow.IsInspected && _fireInspCompletedEventPending)
                {
                    _fireInspCompletedEventPending = false;
                    if (InspectionCompleted != null)
                        InspectionCompleted(this, EventArgs.Empty);
                }
            }

            // Selecting a workflow that sits in its home state starts a new job, just as the
            // constructor does.
            if (e.PropertyName == "IsSelected" && _workflow.IsSelected && _workflow.IsInHomeState)
            {
                StartJob();
            }
        }

        /// <summary>
        /// Command names become property names by adding the prefix Can, so TestFiber gives
        /// CanTestFiber.
        /// </summary>
        private void workflowCmd_CanExecuteChanged(object sender, EventArgs e)
        {
            var cmd = sender as ICATCommandBase;
            if (cmd != null)
            {
                NotifyPropertyChanged("Can" + cmd.Name);
            }
        }

        /// <summary>
        /// The restart is queued through the thread marshaller rather than run inside the
        /// StartedOver handler.
        /// </summary>
        private void workflow_StartedOver(object sender, EventArgs e)
        {
            ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(new Action(StartJob));
        }

        private void StartJob()
        {
            _workflowManager.StartNewJob(null, new DefaultTestLabelProvider(_userInfoStore));
        }

#region IMultiFiberTestWorkflow Members
        internal IJobWorkflow Source
        {
            get { return _workflow; }
        }

		/// <summary>
		/// Reports active only when the workflow is both active and selected.
		/// </summary>
		public bool IsActive
		{
			get 
            {
                AutomationUstats.RecordAPICallOnce();

				return _workflow.IsActive && _workflow.IsSelected;
            }
		}

        public bool IsLive
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.IsLive;
            }
        }

        /// <summary>
        /// The configuration is this object itself, which answers from the workflow's
        /// LabelProvider.
        /// </summary>
        public IMultiFiberTestConfiguration Configuration
        {
            get { return this; }
        }
        /// <summary>
        /// Always throws after recording the call, so the configuration cannot be replaced.
        /// </summary>
        public void SetConfiguration(IMultiFiberTestConfiguration configuration)
        {
            AutomationUstats.RecordAPICall();

            throw new NotSupportedException("This version of the Automation API does not accept custom IMultiFiberTestConfiguration implementations. Contact Zalronex support for further assistance.");
        }

        /// <summary>
        /// Each command method records the call and runs the workflow command at once. The Can*
        /// properties below report whether that command may run.
        /// </summary>
        public void TestFiber()
        {
            AutomationUstats.RecordAPICall();

            _workflow.TestFiber.ExecuteNow();
        }

        public void GoToFiberIndex(int index)
        {
            AutomationUstats.RecordAPICall(index);

            _workflow.GoToFiberIndex.ExecuteNow(index);
        }

        public void ViewCurrentInspection()
        {
            AutomationUstats.RecordAPICall();

            _workflow.ViewCurrentInspection.ExecuteNow();
        }

        public void GoLive()
        {
            AutomationUstats.RecordAPICall();

            _workflow.GoLive.ExecuteNow();
        }

        public void SaveReport(string filePath)
        {
            AutomationUstats.RecordAPICall();

            _workflow.SaveReport.ExecuteNow(filePath, "");
        }

        public void StartOver()
        {
            AutomationUstats.RecordAPICall();

            _workflow.DiscardJob.ExecuteNow();
        }

        public event EventHandler InspectionStarted;
        public event EventHandler InspectionImageCaptureCompleted;
        public event EventHandler InspectionCompleted;
        public event EventHandler<ErrorEventArgs> InspectionError;
        public event EventHandler ReportStarted;
        public event EventHandler<ReportCompletedEventArgs> ReportCompleted;

        public int TestedFiberCount
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.TestedFiberCount;
            }
        }

        public int CurrentFiberIndex
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.CurrentFiberIndex;
            }
        }

        public bool? CurrentTestResult
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.CurrentTestResult;
            }
        }

        public string CurrentTestName
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.CurrentTestName;
            }
        }

        public string CurrentTestComments
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.CurrentTestComments;
            }
            set 
            {
                AutomationUstats.RecordAPICall();

                _workflow.CurrentTestComments = value;
            }
        }

        /// <summary>
        /// Returns the wrapper built in workflow_PropertyChanged rather than doing a fresh lookup.
        /// </summary>
        public IInspectionResult CurrentInspectionResult
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _curInspResult;
            }
        }
        /// <summary>
        /// Returns null when the workflow holds no result at that index. Otherwise it reuses a
        /// cached wrapper whose Source is the same object, or builds a new one.
        /// </summary>
        public IInspectionResult GetInspectionResult(int index)
        {
            AutomationUstats.RecordAPICall(index);

            InspectionResultImpl result = null;
            var combinedInspResult = _workflow.InspectionResults.Get(index);
            if (combinedInspResult != null)
            {
                result = _indexedResultCache.FirstOrDefault(i => i.Source == combinedInspResult);
                if (result == null)
                    result = new InspectionResultImpl(combinedInspResult);
            }
            return result;
        }
        public void ClearInspectionResult(int index)
        {
            AutomationUstats.RecordAPICall(index);

            _workflow.ClearInspectionResult.ExecuteNow(index);
        }

        public bool CanTestFiber
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.TestFiber.CanExecute;
            }
        }
        /// <summary>
        /// Unlike the other Can* members, this asks a workflow method directly and passes the
        /// index.
        /// </summary>
        public bool CanGoToFiberIndex(int index)
        {
            AutomationUstats.RecordAPICall(index);

            return _workflow.CanGoToFiberIndex(index);
        }
        public bool CanGoLive
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.GoLive.CanExecute;
            }
        }
        public bool CanSaveReport
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.SaveReport.CanExecute;
            }
        }
        public bool CanStartOver
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.DiscardJob.CanExecute;
            }
        }
        public bool CanViewCurrentInspection
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _workflow.ViewCurrentInspection.CanExecute;
            }
        }
#endregion

#region IMultiFiberTestConfiguration Members
        /// <summary>
        /// Returns the label provider's count only when the provider reports a fixed count, and
        /// null when there is no provider or it is open-ended.
        /// </summary>
        int? IMultiFiberTestConfiguration.FixedSize
        {
            get 
            {
                if (_workflow.LabelProvider != null && _workflow.LabelProvider.IsFixedCount)
                    return _workflow.LabelProvider.Count;
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string when the workflow has no label provider.
        /// </summary>
        string IMultiFiberTestConfiguration.GetTestName(int fiberIndex)
        {
            if (_workflow.LabelProvider != null)
                return _workflow.LabelProvider.GetTestLabel(fiberIndex);
            return "";
        }

        /// <summary>
        /// Gives the same label as GetTestName, and isLive has no effect on it.
        /// </summary>
        string IMultiFiberTestConfiguration.GetUILabel(int fiberIndex, bool isLive)
        {
            if (_workflow.LabelProvider != null)
                return _workflow.LabelProvider.GetTestLabel(fiberIndex);
            return "";
        }
#endregion

    
    }
}
