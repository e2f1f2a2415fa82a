using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.Practices.Unity;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;

using EVTARA.FIT.Logging;

using Newtonsoft.Json;

using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Database;


namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Implementation of ITestWorkflow.
	/// </summary>
	class TestWorkflowImpl2 : MarshalByRefObject, ITestWorkflow
	{
		private IUnityContainer _container;
		private IQuickTestWorkflow _workflow;
		enum Mode { Capture, Test };
		private Mode _mode = Mode.Test;
		private bool _fireInspCompletedEventPending;
		private bool _fireImageCaptEventPending;
		private IUserInfoStore _userInfoStore;

		public TestWorkflowImpl2(IUnityContainer container) {
			_container = container;
			// Bridges the quick-test workflow to automation clients: its PropertyChanged, command
			// CanExecuteChanged and CAT events all feed the local State and forwarded events.
			_workflow = container.Resolve<IQuickTestWorkflow>();
			((INotifyPropertyChanged)_workflow).PropertyChanged += new PropertyChangedEventHandler(workflow_PropertyChanged);
			_workflow.SaveImage.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			_workflow.Capture.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			_workflow.GoLive.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			_workflow.TestFiber.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			_workflow.SaveImage.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			_workflow.SaveReport.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			_workflow.GoLive.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			_workflow.Capture.CanExecuteChanged += new EventHandler(testWFCmd_CanExecuteChanged);
			// The State property must exist before OnModeChanged below, which sets State and
			// raises notifications through it.
			_stateProp = new ObservableProperty<TestWorkflowState>(this, "State", NotifyPropertyChanged);
			_workflow.InspectionStartedEvent.AddHandler(new Action<CATEventArgs>(OnInspectionStarted));
			_workflow.InspectionImageCaptureCompletedEvent.AddHandler(new Action<CATEventArgs>(OnInspectionImageCaptureCompleted));
			_workflow.InspectionCompletedEvent.AddHandler(new Action<CATEventArgs<CombinedInspectionResult>>(OnInspectionCompleted));
			_workflow.ImageCapturedEvent.AddHandler(new Action<CATEventArgs<FCProImage>>(OnImageCapturedEvent));
			_workflow.ReportArchiveStartedEvent.AddHandler(new Action<CATEventArgs>(OnReportStarted));
			_workflow.ReportArchivedEvent.AddHandler(new Action<CATEventArgs<string>>(OnReportCompleted));

			// Freeze mode maps to Capture, and every other workflow mode maps to Test; the same
			// mapping is applied again when "Mode" changes.
			if (_workflow.Mode == QuickTestMode.Freeze)
				_mode = Mode.Capture;
			OnModeChanged();

			_userInfoStore = container.Resolve<IUserInfoStore>();
			// The wait handle is created last, so any CanExecuteChanged for "TestFiber" raised
			// during the subscriptions above would reach a null handle.
			_testReadyWait = new ManualResetEvent(false);
		}

		/// <summary>
		/// Gets the underlying object that implements the test workflow, IQuickTestWorkflow.
		/// </summary>
		public IQuickTestWorkflow Source
		{
			get { return _workflow; }
		}

		/// <summary>
		/// Event raised when the inspection process has started in the test view.
		/// </summary>
		public event EventHandler InspectionStarted;
		private void OnInspectionStarted(CATEventArgs e) {
			// Only events from this instance's workflow that are not yet handled are forwarded;
			// events from other sources on the same CAT event are ignored.
			if (!e.Handled && e.Source == _workflow) {
				if (InspectionStarted != null)
					EventHelper.Raise(ref InspectionStarted, this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Event raised after the image has been captured, but before the inspection process
		/// has completed in the test view.
		/// </summary>
		public event EventHandler InspectionImageCaptureCompleted;
		private void OnInspectionImageCaptureCompleted(CATEventArgs e) {
			if (!e.Handled && e.Source == _workflow) {
				if (InspectionImageCaptureCompleted != null)
					EventHelper.Raise(ref InspectionImageCaptureCompleted, this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Event raised after the inspection process has completed successfully in the test view.
		/// </summary>
		public event EventHandler InspectionCompleted;

		/// <summary>
		/// Event raised after the inspection process has been ended/completed with an error.
		/// </summary>
		public event EventHandler<ErrorEventArgs> InspectionError;
		private void OnInspectionCompleted(CATEventArgs<CombinedInspectionResult> e) {
			if (!e.Handled && e.Source == _workflow) {
				// Success raises InspectionCompleted; any other code raises InspectionError, with
				// UserCanceled given a fixed message and other codes translated.
				if (e.Arg.InspectionCode == ErrorCode.Success) {
					if (InspectionCompleted != null) {
						EventHelper.Raise(ref InspectionCompleted, this, EventArgs.Empty);
					}
				}
				else {
					if (InspectionError != null) {
						string msg;
						if (e.Arg.InspectionCode == ErrorCode.UserCanceled)
							msg = "User Canceled";
						else
							msg = TranslationTables.Lookup(e.Arg.InspectionCode.ToString());
						EventHelper.Raise(ref InspectionError, this, new ErrorEventArgs(msg));
					}
				}
			}
		}

		/// <summary>
		/// Event raised when report generation starts in the test view.
		/// </summary>
		public event EventHandler ReportStarted;
		private void OnReportStarted(CATEventArgs e) {
			if (!e.Handled && e.Source == _workflow) {
				if (ReportStarted != null)
					EventHelper.Raise(ref ReportStarted, this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Event raised when report generation has completed in the test view.
		/// </summary>
		public event EventHandler<ReportCompletedEventArgs> ReportCompleted;
		private void OnReportCompleted(CATEventArgs<string> e) {
			if (!e.Handled && e.Source == _workflow) {
				if (ReportCompleted != null)
					EventHelper.Raise(ref ReportCompleted, this, new ReportCompletedEventArgs(e.Arg));
			}
		}

		#region Event handling
		/// <summary>
		/// Event raised when the image is captured in the test workflow.
		/// </summary>
		public event EventHandler ImageCaptured;
		private void OnImageCapturedEvent(CATEventArgs<FCProImage> e) {
			// When the workflow is not frozen yet, the notification is held back and raised on the
			// next transition to frozen (IsLive false in Capture mode, or IsFrozen true).
			if (!e.Handled) {
				if (_workflow.IsFrozen) {
					if (ImageCaptured != null)
						EventHelper.Raise(ref ImageCaptured, this, EventArgs.Empty);
				}
				else {
					_fireImageCaptEventPending = true;
				}
			}
		}

		/// <summary>
		/// Event handler that handles the PropertyChanged event of the workflow.
		/// </summary>
		/// <param name="sender">The object that triggered the event.</param>
		/// <param name="e">An object that contains information about the event.</param>
		private void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case "IsSelected":
				case "IsActive":
					NotifyPropertyChanged("IsActive");
					break;
				case "Mode":
					if (_workflow.Mode == QuickTestMode.Freeze)
						_mode = Mode.Capture;
					else
						_mode = Mode.Test;
					OnModeChanged();
					break;
				case "IsLive":
					// In Capture mode only Live and Frozen exist, so leaving live always means
					// Frozen and releases any held ImageCaptured event.
					if (_mode == Mode.Capture) {
						if (_workflow.IsLive)
							State = TestWorkflowState.Live;
						else {
							State = TestWorkflowState.Frozen;
							if (_fireImageCaptEventPending) {
								_fireImageCaptEventPending = false;
								if (ImageCaptured != null)
									EventHelper.Raise(ref ImageCaptured, this, EventArgs.Empty);
							}
						}
					} else goto case "IsFrozen";
					break;
				case "IsFrozen":
				case "IsArchived":
				case "IsInspected":
					// Flags are checked in a fixed priority order: live, frozen, archived,
					// inspected; if none is set, State keeps its previous value.
					if (_workflow.IsLive) {
						State = TestWorkflowState.Live;
					} else if (_workflow.IsFrozen) {
						State = TestWorkflowState.Frozen;
					} else if (_workflow.IsArchived) {
						State = TestWorkflowState.Archived;
					} else if (_workflow.IsInspected) {
						State = TestWorkflowState.Inspected;
					}
					break;
				case "CurrentResult":
					IFiberInspection inspection = _workflow.CurrentResult as IFiberInspection;
					// For a multi-fiber connector test, the first viewable fiber is reported; when
					// none is viewable, fiber 0 is used.
					if (inspection == null) {
						IConnectorTest iconnTest = _workflow.CurrentResult as IConnectorTest;
						if (iconnTest != null) {
							int viewableIndex = 0;
							for (int i = 0; i < iconnTest.FiberStates.Count; ++i) {
								if (iconnTest.FiberStates[i].IsViewable()) {
									viewableIndex = i;
									break;
								}
							}
							inspection = iconnTest.GetFiber(viewableIndex) as IFiberInspection;
						}
					}
					// LastInspectionResult keeps its previous value when the new result carries no
					// inspection data.
					if (inspection != null && inspection.Inspection != null) {
						LastInspectionResult = new InspectionResultImpl(inspection.Inspection, _userInfoStore);
						NotifyPropertyChanged("LastInspectionResult");
					}
					break;
			}

			// _fireInspCompletedEventPending is never set in this class, so this branch only runs
			// if a derived or reflective caller sets it.
			if (e.PropertyName == "IsInspected" && _workflow.IsInspected && _fireInspCompletedEventPending) {
				_fireInspCompletedEventPending = false;
				if (InspectionCompleted != null)
					EventHelper.Raise(ref InspectionCompleted, this, EventArgs.Empty);
			}
			if (e.PropertyName == "IsFrozen" && _workflow.IsFrozen && _fireImageCaptEventPending) {
				_fireImageCaptEventPending = false;
				if (ImageCaptured != null)
					EventHelper.Raise(ref ImageCaptured, this, EventArgs.Empty);
			}
		}
		#endregion

		void testWFCmd_CanExecuteChanged(object sender, EventArgs e) {
			var command = sender as ICATCommandBase;
			if (command != null) {
				switch (command.Name) {
					case "TestFiber":
					case "SaveReport":
					case "GoLive":
					// The notified name is "Can" plus the command name, so these cases must match
					// the Can* property names exactly.
					NotifyPropertyChanged("Can"+command.Name);
					if (command.Name == "TestFiber") {
						// This releases WaitForTestReady as soon as testing becomes possible.
						if (command.CanExecute)
							_testReadyWait.Set();
					}
					break;
					// The save-image command reports its name as "Save", and Capture maps to
					// FreezeImage, so these names are translated explicitly.
					case "Save":
						NotifyPropertyChanged("CanSaveImage");break;
					case "Capture":
						NotifyPropertyChanged("CanFreezeImage");break;
				}
			}
		}

		void OnModeChanged() {
			if (_mode == Mode.Test) {
				if (_workflow.IsLive) {
					State = TestWorkflowState.Live;
				}
				else if (_workflow.IsFrozen) {
					State = TestWorkflowState.Frozen;
				}
				else if (_workflow.IsArchived) {
					State = TestWorkflowState.Archived;
				}
				else if (_workflow.IsInspected) {
					State = TestWorkflowState.Inspected;
				}
			}
			else {
				if (_workflow.IsLive)
					State = TestWorkflowState.Live;
				else
					State = TestWorkflowState.Frozen;
			}
			// After a mode switch, every Can* flag is re-announced, because CanTestFiber depends
			// on the mode and not only on the command.
			NotifyPropertyChanged("CanTestFiber");
			NotifyPropertyChanged("CanFreezeImage");
			NotifyPropertyChanged("CanSaveImage");
			NotifyPropertyChanged("CanSaveReport");
			NotifyPropertyChanged("CanGoLive");
		}

		/// <summary>
		/// Returns a value indicating whether the workflow is active ("Test" button has been pressed).
		/// </summary>
		/// <value>True if the workflow is active, False otherwise.</value>
		public bool IsActive {
			get {
				AutomationUstats.RecordAPICallOnce();
				// The workflow counts as active only while it is both active and the selected
				// view.
				return _workflow.IsActive && _workflow.IsSelected;
			}
		}

		#region State IPC support
		private ObservableProperty<TestWorkflowState> _stateProp;
		/// <summary>
		/// Gets the state of the workflow.
		/// </summary>
		/// <seealso cref="TestWorkflowState"/>
		public TestWorkflowState State {
			get {
				AutomationUstats.RecordAPICallOnce();
				return _stateProp.Value;
			}
			private set {
				_stateProp.Value = value;
			}
		}
		#endregion

		#region Actions
		/// <summary>
		/// Tests the fiber the next time in fiber pass is seen.
		/// </summary>
		public void TestFiber() {
			AutomationUstats.RecordAPICall();
			// In Capture mode the call is silently ignored.
			if (_mode == Mode.Test)
				_workflow.TestFiber.ExecuteNow();
		}
		/// <summary>
		/// Freezes the image in the test workflow.
		/// </summary>
		public void FreezeImage() {
			AutomationUstats.RecordAPICall();
			_workflow.Capture.ExecuteNow();
		}
		/// <summary>
		/// Saves current image in the test workflow to a file.
		/// </summary>
		/// <param name="filePath"><para>The path of the file that the image will be saved to. Must be specified.</para></param>
		public void SaveImage(string filePath) {
			AutomationUstats.RecordAPICall();
			_workflow.SaveImage.ExecuteNow(filePath);
		}
		/// <summary>
		/// Saves current test results (inspection record and image) to a report file.
		/// </summary>
		/// <param name="filePath">The path of the zipped file (zip file extension will be forced if not present) to save the test results into.</param>
		public void SaveReport(string filePath, string comments) {
			AutomationUstats.RecordAPICall();
			if (_mode == Mode.Test) {
				// When no path is given, a path already stored on the command is used; the stored
				// path is then cleared, so it applies to one save only.
				if (string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(_workflow.SaveReport.Param1))
					filePath = _workflow.SaveReport.Param1;
				_workflow.SaveReport.ExecuteNow(filePath, comments);
				_workflow.SaveReport.Param1 = null;
			}
		}
		/// <summary>
		/// Stops inspecting the current end face and puts the workflow back in to 'live'/camera mode.
		/// </summary>
		public void GoLive() {
			AutomationUstats.RecordAPICall();
			_workflow.GoLive.ExecuteNow();
		}

		private ManualResetEvent _testReadyWait;
		/// <summary>
		/// Waits for the focus to stabilize so that the image is in focus and TestFiber can be called.
		/// </summary>
		/// <param name="timeoutMS">Maximum time to wait (in milliseconds).</param>
		/// <returns>True if the workflow is ready for a test, False if the timeout was exceeded.</returns>
		public bool WaitForTestReady(int timeoutMS) {
			AutomationUstats.RecordAPICall(timeoutMS);
			if (CanTestFiber)
				return true;
			// Reset happens before waiting, so an earlier Set does not satisfy this call;
			// CanTestFiber is checked again because the signal may come from a stale change.
			_testReadyWait.Reset();
			// A signal that arrives between the first check and Reset is lost, but the recheck
			// after the timeout still reports readiness correctly.
			return _testReadyWait.WaitOne(timeoutMS) && CanTestFiber;
		}
		#endregion

		#region Property getters
		/// <summary>
		/// Gets a value indicating whether the TestFiber() function can be called.
		/// </summary>
		public bool CanTestFiber {
			get {
				AutomationUstats.RecordAPICallOnce();
				return _mode == Mode.Test && _workflow.TestFiber.CanExecute;
			}
		}
		/// <summary>
		/// Gets a value indicating whether the FreezeImage() function can be called.
		/// </summary>
		public bool CanFreezeImage {
			get {
				AutomationUstats.RecordAPICallOnce();
				return _workflow.Capture.CanExecute;
			}
		}
		/// <summary>
		/// Gets a value indicating whether the SaveImage() function can be called.
		/// </summary>
		public bool CanSaveImage {
			get {
				AutomationUstats.RecordAPICallOnce();
				return _workflow.SaveImage.CanExecute;
			}
		}
		/// <summary>
		/// Gets a value indicating whether the SaveReport() function can be called.
		/// </summary>
		public bool CanSaveReport {
			get {
				AutomationUstats.RecordAPICallOnce();
				return _workflow.SaveReport.CanExecute;
			}
		}
		/// <summary>
		/// Gets a value indicating whether the GoLive() function can be called.
		/// </summary>
		public bool CanGoLive {
			get {
				AutomationUstats.RecordAPICallOnce();
				return _workflow.GoLive.CanExecute;
			}
		}
		/// <summary>
		/// Gets a <see cref="IInspectionResult"/> that contains the data for the most recent inspection result.
		/// </summary>
		public IInspectionResult LastInspectionResult {
			get {
				AutomationUstats.RecordAPICallOnce();
				return _lastInspectionResult;
			}
			private set {
				_lastInspectionResult = value;
			}
		}
		private IInspectionResult _lastInspectionResult;
		#endregion

		#region INotifyPropertyChanged, INotifyPropertyChangedRemote Members

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<RemotePropertyChangedEventArgs> PropertyChangedRemote;

		private void NotifyPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				// Local listeners are invoked directly, while remote listeners go through
				// EventHelper.
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			if (PropertyChangedRemote != null) {
				EventHelper.Raise(ref PropertyChangedRemote, this, new RemotePropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
