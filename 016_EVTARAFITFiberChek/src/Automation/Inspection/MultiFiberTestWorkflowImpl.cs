/*
 * Exposes a MultiFiberWorkflow to automation clients through IMultiFiberTestWorkflow. The
 * constructor subscribes to the workflow's property changes, to the CanExecuteChanged events of
 * its commands, and to its inspection and report events. The handlers turn these into
 * PropertyChanged notifications and plain .NET events raised with this wrapper as sender. Action
 * methods such as TestFiber or GoLive run the matching workflow command, and the Can properties
 * read that command's CanExecute. Where the two sides use different types, configurations and
 * inspection results are passed across through adapter objects.
 */
using System;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    /// <summary>
    /// Derives from MarshalByRefObject so it can be used by reference across application-domain
    /// boundaries.
    /// </summary>
    internal class MultiFiberTestWorkflowImpl: MarshalByRefObject, IMultiFiberTestWorkflow, INotifyPropertyChanged
    {
        private MultiFiberWorkflow _workflow;
        private InspectionResultImpl _curInspResult;
        /// <summary>
        /// Holds inspection result wrappers by weak reference. GetInspectionResult reuses a wrapper
        /// whose Source matches before it creates a new one.
        /// </summary>
        private EVTARA.FIT.DotNetCommons.WeakReferenceCollection<InspectionResultImpl> _indexedResultCache;
        /// <summary>
        /// Cached automation-side view of the workflow configuration. Configuration fills it
        /// lazily, and SetConfiguration replaces it.
        /// </summary>
        private IMultiFiberTestConfiguration _config;
        /// <summary>
        /// When this is set, the next change that makes IsInspected true raises InspectionCompleted
        /// once (see workflow_PropertyChanged).
        /// </summary>
        private bool _fireInspCompletedEventPending = false;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Wires up every forwarding path before the wrapper is used: workflow property changes,
        /// the CanExecuteChanged events of five commands, and the five inspection and report CAT
        /// events.
        /// </summary>
        public MultiFiberTestWorkflowImpl(MultiFiberWorkflow realWorkflow)
        {
            _workflow = realWorkflow;
            _workflow.PropertyChanged += workflow_PropertyChanged;
            _workflow.TestFiber.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.GoLive.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.SaveReport.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.StartOver.CanExecuteChanged += workflowCmd_CanExecuteChanged;
            _workflow.ViewCurrentInspection.CanExecuteChanged += workflowCmd_CanExecuteChanged;

            _indexedResultCache = new EVTARA.FIT.DotNetCommons.WeakReferenceCollection<InspectionResultImpl>();

            _workflow.InspectionStartedEvent.AddHandler(OnInspectionStarted);
            _workflow.InspectionImageCaptureCompletedEvent.AddHandler(OnInspectionImageCaptureCompleted);
            _workflow.InspectionCompletedEvent.AddHandler(OnInspectionCompleted);
            _workflow.ReportArchiveStartedEvent.AddHandler(OnReportStarted);
            _workflow.ReportArchivedEvent.AddHandler(OnReportCompleted);
        }

        /// <summary>
        /// Re-raises an event only if it comes from this wrapper's own workflow and is not yet
        /// marked handled, using this object as sender and empty args. The other CAT event handlers
        /// below apply the same filter.
        /// </summary>
        private void OnInspectionStarted(EVTARA.FIT.Applications.Events.CATEventArgs e)
        {
            if (!e.Handled && e.Source == _workflow && InspectionStarted != null)
            {
                InspectionStarted(this, EventArgs.Empty);
            }
        }

        private void OnInspectionImageCaptureCompleted(EVTARA.FIT.Applications.Events.CATEventArgs e)
        {
            if (!e.Handled && e.Source == _workflow && InspectionImageCaptureCompleted != null)
            {
                InspectionImageCaptureCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Splits completion by result code. Success raises InspectionCompleted, and any other code
        /// raises InspectionError with the text TranslationTables.Lookup returns for that code.
        /// </summary>
        private void OnInspectionCompleted(EVTARA.FIT.Applications.Events.CATEventArgs<EVTARA.FIT.FiberChek.Inspection.CombinedInspectionResult> e)
        {
            if (!e.Handled && e.Source == _workflow)
            {
                // handle success
               if (e.Arg.InspectionCode == EVTARA.FIT.FiberChek.ErrorCode.Success)
               {
                  if (InspectionCompleted != null)
                     InspectionCompleted(this, EventArgs.Empty);
               }
               // handle failure
               else
               {
                  if (InspectionError != null)
                     InspectionError(this, new Automation.ErrorEventArgs(DotNetCommons.TranslationTables.Lookup(e.Arg.InspectionCode)));
               }
            }
        }

        private void OnReportStarted(EVTARA.FIT.Applications.Events.CATEventArgs e)
        {
            if (!e.Handled && e.Source == _workflow && ReportStarted != null)
            {
                ReportStarted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Passes the event's string argument unchanged inside ReportCompletedEventArgs.
        /// </summary>
        private void OnReportCompleted(EVTARA.FIT.Applications.Events.CATEventArgs<string> e)
        {
            if (!e.Handled && e.Source == _workflow && ReportCompleted != null)
            {
                ReportCompleted(this, new ReportCompletedEventArgs(e.Arg));
            }
        }


        /// <summary>
        /// Maps workflow property names onto this interface's property names. Names not listed in
        /// the switch raise no notification.
        /// </summary>
        private void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Both flags feed the combined IsActive property, so a change to either one is
                // reported as IsActive.
                case "IsActive":
                case "IsSelected":
                    NotifyPropertyChanged("IsActive");
                    break;

                case "IsLive":
                case "TestedFiberCount":
                case "CurrentFiberIndex":
                case "CurrentTestResult":
                case "CurrentTestName":
                case "CurrentTestComments":
                    NotifyPropertyChanged(e.PropertyName);
                    break;

                // Rebuilds the wrapper before notifying, so a listener that reads
                // CurrentInspectionResult in its handler already sees the new value. A null
                // workflow result clears it.
                case "CurrentInspectionResult":
                    if (_workflow.CurrentInspectionResult != null)
                    {
                        _curInspResult = new InspectionResultImpl(_workflow.CurrentInspectionResult);
                    }
                    else
                    {
                        _curInspResult = null;
                    }
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }

           // The flag is cleared before the event is raised, so a later IsInspected change does
           // not fire InspectionCompleted a second time.
           if (e.PropertyName == "IsInspected" && _workflow.IsInspected && _fireInspCompletedEventPending)
           {
              _fireInspCompletedEventPending = false;
              // fire success event
              if (InspectionCompleted != null)
              {
                  InspectionCompleted(this, EventArgs.Empty);
              }
           }
        }

        /// <summary>
        /// Turns a command's CanExecuteChanged into a property notification named after the
        /// command. For example, a command whose Name is GoLive produces CanGoLive, which matches
        /// the CanGoLive property. Senders that are not ICATCommandBase are ignored.
        /// </summary>
        void workflowCmd_CanExecuteChanged(object sender, EventArgs e)
        {
            EVTARA.FIT.Applications.Commanding.ICATCommandBase cmd = sender as EVTARA.FIT.Applications.Commanding.ICATCommandBase;
            if (cmd != null)
            {
                NotifyPropertyChanged("Can"+cmd.Name);
            }
        }

        #region IMultiFiberTestWorkflow Members

        internal IMultiFiberWorkflow Source { get { return _workflow; } }

        public bool IsActive
        {
            // True only when the workflow is both active and selected.
            get { return _workflow.IsActive && _workflow.IsSelected; }
        }

        public bool IsLive
        {
            get { return _workflow.IsLive; }
        }

        /// <summary>
        /// On the first read, uses the workflow's configuration directly if it already implements
        /// the automation interface, and otherwise wraps it in MultiFiberTestConfigImpl. On later
        /// reads, a cached MultiFiberTestConfigImpl is rebuilt whenever the workflow's
        /// configuration object has changed, so it keeps tracking the workflow. Any other
        /// configuration stored by SetConfiguration is returned as it is.
        /// </summary>
        public IMultiFiberTestConfiguration Configuration 
        {
            get{ 
                if (_config == null)
                {
                    _config = _workflow.Configuration as IMultiFiberTestConfiguration;
                    if (_config == null)
                        _config = new MultiFiberTestConfigImpl(_workflow.Configuration);
                }
                else if (_config is MultiFiberTestConfigImpl && 
                         ((MultiFiberTestConfigImpl)_config).Source != _workflow.Configuration)
                {
                    _config = new MultiFiberTestConfigImpl(_workflow.Configuration);
                }
                return _config; 
            }
        }

        /// <summary>
        /// Does nothing when given the reference already stored. A non-null configuration reaches
        /// the workflow directly if it also implements the application interface, and otherwise
        /// inside a MultiFiberTestConfigWrapper. Null clears the workflow's configuration.
        /// </summary>
        public void SetConfiguration(IMultiFiberTestConfiguration configuration)
        {
            if (_config != configuration)
            {
                _config = configuration;
                if (configuration != null)
                {
                    EVTARA.FIT.FiberChek.Application.Workflow.IMultiFiberTestConfiguration sourceConfig = _config as EVTARA.FIT.FiberChek.Application.Workflow.IMultiFiberTestConfiguration;
                    if (sourceConfig == null)
                        sourceConfig = new MultiFiberTestConfigWrapper(_config);

                    _workflow.SetConfiguration(sourceConfig);
                }
                else
                {
                    _workflow.SetConfiguration(null);
                }
            }
        }

        /// <summary>
        /// The action methods below each run the workflow command of the same name through
        /// ExecuteNow, passing any argument through.
        /// </summary>
        public void TestFiber()
        {
            _workflow.TestFiber.ExecuteNow();
        }

        public void GoToFiberIndex(int index)
        {
            _workflow.GoToFiberIndex.ExecuteNow(index);
        }

        public void ViewCurrentInspection()
        {
            _workflow.ViewCurrentInspection.ExecuteNow();
        }

        public void GoLive()
        {
            _workflow.GoLive.ExecuteNow();
        }

        public void SaveReport(string filePath)
        {
            _workflow.SaveReport.ExecuteNow(filePath, "");
        }

        public void StartOver()
        {
            _workflow.StartOver.ExecuteNow();
        }

        public int TestedFiberCount
        {
            get { return _workflow.TestedFiberCount; }
        }

        public int CurrentFiberIndex
        {
            get { return _workflow.CurrentFiberIndex; }
        }

        public bool? CurrentTestResult
        {
            get { return _workflow.CurrentTestResult; }
        }

        public string CurrentTestName
        {
            get { return _workflow.CurrentTestName; }
        }

        public string CurrentTestComments
        {
            get { return _workflow.CurrentTestComments; }
            set { _workflow.CurrentTestComments = value; }
        }

        /// <summary>
        /// Returns the wrapper built in workflow_PropertyChanged rather than creating a new one on
        /// each read.
        /// </summary>
        public IInspectionResult CurrentInspectionResult
        {
            get { return _curInspResult; }
        }

        /// <summary>
        /// Returns null when the workflow holds no result at index. Otherwise it reuses a cached
        /// wrapper whose Source is that result, or creates a new InspectionResultImpl for it.
        /// </summary>
        public IInspectionResult GetInspectionResult(int index)
        {
            IInspectionResult workingInspResult = null;
            EVTARA.FIT.FiberChek.Inspection.CombinedInspectionResult combinedInspResult = _workflow.InspectionResults.Get(index);
            if (combinedInspResult != null)
            {
                workingInspResult = _indexedResultCache.FirstOrDefault(i => (i.Source == combinedInspResult));
                if (workingInspResult == null)
                {
                    workingInspResult = new InspectionResultImpl(combinedInspResult);
                }
            }
            return workingInspResult;
        }

        public void ClearInspectionResult(int index)
        {
            _workflow.ClearInspectionResult.ExecuteNow(index);
        }

        /// <summary>
        /// These properties query the command's CanExecute each time they are read, rather than
        /// caching the last notified value.
        /// </summary>
        public bool CanTestFiber
        {
            get { return _workflow.TestFiber.CanExecute; }
        }

        public bool CanGoToFiberIndex(int index)
        {
            return _workflow.CanGoToFiberIndex(index);
        }

        public bool CanGoLive
        {
            get { return _workflow.GoLive.CanExecute; }
        }

        public bool CanSaveReport
        {
            get { return _workflow.SaveReport.CanExecute; }
        }

        public bool CanStartOver
        {
            get { return _workflow.StartOver.CanExecute; }
        }

        public bool CanViewCurrentInspection
        {
            get { return _workflow.ViewCurrentInspection.CanExecute; }
        }

        /// <summary>
        /// These events are raised only by the CAT event handlers above, and InspectionCompleted is
        /// also raised by workflow_PropertyChanged.
        /// </summary>
        public event EventHandler InspectionStarted;

        public event EventHandler InspectionImageCaptureCompleted;

        public event EventHandler InspectionCompleted;

        public event EventHandler<Automation.ErrorEventArgs> InspectionError;

        public event EventHandler ReportStarted;

        public event EventHandler<ReportCompletedEventArgs> ReportCompleted;

        #endregion
    }
}
