/*
 * Presents two workflows resolved from the Unity container, a test workflow and a capture
 * workflow, as one automation object with commands, availability flags, a State value and plain
 * .NET events. A private mode records which workflow is currently selected. Commands and flags go
 * to that workflow, and test-only operations do nothing in capture mode. PropertyChanged and
 * CanExecuteChanged notifications from both workflows are turned into this object's own
 * PropertyChanged notifications, and the workflows' CAT events are re-raised as EventHandler
 * events. An image-captured event that arrives while video is live is held back until the source
 * reports that it is frozen.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using Microsoft.Practices.Unity;


namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	////////////////////////////////////////////////////////////////////////////////
	//
	// TestWorkflowImpl: Test workflow
	//
	////////////////////////////////////////////////////////////////////////////////

	internal class TestWorkflowImpl : MarshalByRefObject, ITestWorkflow, INotifyPropertyChanged
	{
		#region Member variables

		private IUnityContainer _container;
		private EVTARA.FIT.FiberChek.Application.Workflow.ITestWorkflow _testWorkflow;
		private ICaptureWorkflow _captureWorkflow;
		private bool _fireInspCompletedEventPending;
		/// <summary>
		/// Set when an image-captured event arrives while its source is still live; cleared, with
		/// ImageCaptured raised, when the test workflow reports IsFrozen true or the capture
		/// workflow reports IsLive false.
		/// </summary>
		private bool _fireImageCaptEventPending;
		private ObservableProperty<TestWorkflowState> _stateProp;

		#endregion Member variables
 
		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		// Notify that a property value has changed
		private void NotifyPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the null check and the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion // INotifyPropertyChanged

		#region Construction

		// Construct a TestWorkflowImpl object
		public TestWorkflowImpl(IUnityContainer container)
		{
			_container = container;

			_captureWorkflow = container.Resolve<ICaptureWorkflow>();
			_captureWorkflow.PropertyChanged += captureWF_PropertyChanged;
			// Every command's CanExecuteChanged from both workflows goes to one handler, which
			// picks the property name to notify from the command's Name.
			_captureWorkflow.SaveImage.CanExecuteChanged += testWFCmd_CanExecuteChanged;
			_captureWorkflow.Capture.CanExecuteChanged += testWFCmd_CanExecuteChanged;
			_captureWorkflow.GoLive.CanExecuteChanged += testWFCmd_CanExecuteChanged;

			_testWorkflow = container.Resolve<EVTARA.FIT.FiberChek.Application.Workflow.ITestWorkflow>();
			_testWorkflow.PropertyChanged += testWF_PropertyChanged;
			_testWorkflow.TestFiber.CanExecuteChanged += testWFCmd_CanExecuteChanged;
			_testWorkflow.SaveImage.CanExecuteChanged += testWFCmd_CanExecuteChanged;
			_testWorkflow.SaveReport.CanExecuteChanged += testWFCmd_CanExecuteChanged;
			_testWorkflow.GoLive.CanExecuteChanged += testWFCmd_CanExecuteChanged;
			_testWorkflow.Capture.CanExecuteChanged += testWFCmd_CanExecuteChanged;

			// NotifyPropertyChanged is handed to the observable property, so State changes are
			// reported to listeners under the name "State".
			_stateProp = new ObservableProperty<TestWorkflowState>(this, "State", NotifyPropertyChanged);

			_testWorkflow.InspectionStartedEvent.AddHandler(OnInspectionStarted);
			_testWorkflow.InspectionImageCaptureCompletedEvent.AddHandler(OnInspectionImageCaptureCompleted);
			_testWorkflow.InspectionCompletedEvent.AddHandler(OnInspectionCompleted);
			_testWorkflow.ImageCapturedEvent.AddHandler(OnImageCapturedEvent);
			// When both workflows expose the same event object, subscribing twice would run
			// OnImageCapturedEvent twice for each capture.
			if (!ReferenceEquals(_captureWorkflow.ImageCapturedEvent, _testWorkflow.ImageCapturedEvent))
			{
				_captureWorkflow.ImageCapturedEvent.AddHandler(OnImageCapturedEvent);
			}
			_testWorkflow.ReportArchiveStartedEvent.AddHandler(OnReportStarted);
			_testWorkflow.ReportArchivedEvent.AddHandler(OnReportCompleted);

			// _mode starts as Test from its field initializer, which runs before this body.
			// OnModeChanged then sets the first State and announces every Can property for
			// whichever mode was chosen.
			if (_captureWorkflow.IsSelected)
			{
				_mode = Mode.Capture;
			}
			OnModeChanged();
		}

		public EVTARA.FIT.FiberChek.Application.Workflow.ITestWorkflow Source
		{
			get { return _testWorkflow; }
		}
		#endregion Construction


		#region Events
		// Catch inspection started event from the workflow object
		private void OnInspectionStarted(CATEventArgs e)
		{
			// Events that are already handled, or that were raised by a source other than the test
			// workflow, are ignored.
			if (e.Handled || e.Source != _testWorkflow)
				return;
			if (InspectionStarted != null)
				InspectionStarted(this, EventArgs.Empty);
		}

		// Catch inspection image capture completed event from the workflow object
		private void OnInspectionImageCaptureCompleted(CATEventArgs e)
		{
			if (e.Handled || e.Source != _testWorkflow)
				return;
			if (InspectionImageCaptureCompleted != null)
				InspectionImageCaptureCompleted(this, EventArgs.Empty);
		}

		// Catch inspection completed event from the workflow object
		private void OnInspectionCompleted(CATEventArgs<CombinedInspectionResult> e)
		{
			if (e.Handled || e.Source != _testWorkflow)
				return;

			// A successful inspection raises InspectionCompleted. Any other code is turned into an
			// ErrorEventArgs through TranslationTables and raises InspectionError instead.
			if (e.Arg.InspectionCode == ErrorCode.Success)
			{
				if (InspectionCompleted != null)
					InspectionCompleted(this, EventArgs.Empty);
			}
			else if (InspectionError != null)
				InspectionError(this, new ErrorEventArgs(TranslationTables.Lookup(e.Arg.InspectionCode)));
		}

		// Catch report started event from the workflow object
		private void OnReportStarted(CATEventArgs e)
		{
			if (e.Handled || e.Source != _testWorkflow)
				return;
			if (ReportStarted != null)
				ReportStarted(this, EventArgs.Empty);
		}

		// Catch report completed event from the workflow object
		private void OnReportCompleted(CATEventArgs<string> e)
		{
			if (e.Handled || e.Source != _testWorkflow)
				return;
			if (ReportCompleted != null)
				ReportCompleted(this, new ReportCompletedEventArgs(e.Arg));
		}

		// Catch image captured event from the test or capture workflow object
		private void OnImageCapturedEvent(CATEventArgs<FCProImage> e)
		{
			if (e.Handled)
				return;
			// Starts as true, so an event from a source that is neither workflow is relayed at
			// once. For the test workflow the flag is its IsFrozen; for the capture workflow it is
			// the opposite of IsLive.
			bool frozen = true;
			if (e.Source == _testWorkflow)
			{
				frozen = _testWorkflow.IsFrozen;
			}
			else if (e.Source == _captureWorkflow)
			{
				frozen = !_captureWorkflow.IsLive;
			}

			if (frozen)
			{
				if (ImageCaptured != null)
					ImageCaptured(this, EventArgs.Empty);
			}
			else
			{
				// Not raised yet; one of the two PropertyChanged handlers raises it once the
				// source reports that it is frozen.
				_fireImageCaptEventPending = true;
			}
		}

		#endregion Events

		#region Event listeners
		// Respond to a PropertyChanged event from the workflow object
		private void testWF_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsActive":
					NotifyPropertyChanged("IsActive");
					break;
				case "IsSelected":
					// The mode switches only when this workflow becomes selected and is not
					// already the current mode. IsActive is announced in every case because it
					// depends on IsSelected.
					if (_testWorkflow.IsSelected && _mode != Mode.Test)
					{
						_mode = Mode.Test;
						OnModeChanged();
					}
					NotifyPropertyChanged("IsActive");
					break;
				case "IsLive":
				case "IsFrozen":
				case "IsArchived":
				case "IsInspected":
					// Flags are checked in priority order Live, Frozen, Archived, Inspected. If
					// none of them is true, State keeps its previous value.
					if (_testWorkflow.IsLive)
						State = TestWorkflowState.Live;
					else if (_testWorkflow.IsFrozen)
						State = TestWorkflowState.Frozen;
					else if (_testWorkflow.IsArchived)
						State = TestWorkflowState.Archived;
					else if (_testWorkflow.IsInspected)
						State = TestWorkflowState.Inspected;
					break;
				case "LastInspectionResult":
					// A new InspectionResultImpl wrapper is built for every change of the source's
					// LastInspectionResult.
					LastInspectionResult = new InspectionResultImpl(_testWorkflow.LastInspectionResult);
					NotifyPropertyChanged("LastInspectionResult");
					break;
				default:
					break;
			}
			if (e.PropertyName == "IsInspected" && _testWorkflow.IsInspected && _fireInspCompletedEventPending)
			{
				_fireInspCompletedEventPending = false;
				if (InspectionCompleted != null)
					InspectionCompleted(this, EventArgs.Empty);
			}
			// This releases an image-captured event that was held back while the test workflow was
			// live.
			if (e.PropertyName == "IsFrozen" && _testWorkflow.IsFrozen && _fireImageCaptEventPending)
			{
				_fireImageCaptEventPending = false;
				if (ImageCaptured != null)
					ImageCaptured(this, EventArgs.Empty);
			}
		}

		// Respond to a PropertyChanged event from the capture workflow object
		private void captureWF_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsActive":
					NotifyPropertyChanged("IsActive");
					break;
				case "IsSelected":
					if (_captureWorkflow.IsSelected && _mode != Mode.Capture)
					{
						_mode = Mode.Capture;
						OnModeChanged();
					}
					NotifyPropertyChanged("IsActive");
					break;
				case "IsLive":
					// Live and frozen changes of the capture workflow affect State only while
					// capture mode is current.
					if (_mode != Mode.Capture) break;
					if (_captureWorkflow.IsLive)
						State = TestWorkflowState.Live;
					else
					{
						State = TestWorkflowState.Frozen;
						if (_fireImageCaptEventPending)
						{
							_fireImageCaptEventPending = false;
							if (ImageCaptured != null)
								ImageCaptured(this, EventArgs.Empty);
						}
					}
					break;
				default:
					break;
			}
		}

		// Respond to a CanExecuteChanged event from one of the workflow's commands
		private void testWFCmd_CanExecuteChanged(object sender, EventArgs e)
		{
			// Senders that are not ICATCommandBase are ignored.
			ICATCommandBase cmd = sender as ICATCommandBase;
			if (cmd == null)
				return;
			switch (cmd.Name)
			{
				// These commands map directly to a Can xxx property:
				case "TestFiber":
				case "SaveReport":
				case "GoLive":
					break;
				// These properties are not used directly by user commands
				case "Save":
					NotifyPropertyChanged("CanSaveImage");
					return;
				case "Capture":
					NotifyPropertyChanged("CanFreezeImage");
					return;
				default:
					return;
			}
			NotifyPropertyChanged("Can" + cmd.Name);
		}
		#endregion // Event listeners

		/// <summary>
		/// Selects which wrapped workflow receives commands and supplies State and the Can flags.
		/// </summary>
		private enum Mode
		{
			Capture,
			Test
		}

		private Mode _mode = Mode.Test;

		/// <summary>
		/// Recomputes State from the workflow of the new mode and announces all five Can
		/// properties, since each one reads _mode.
		/// </summary>
		private void OnModeChanged()
		{
			if (_mode == Mode.Test)
			{
				if (_testWorkflow.IsLive)
					State = TestWorkflowState.Live;
				else if (_testWorkflow.IsFrozen)
					State = TestWorkflowState.Frozen;
				else if (_testWorkflow.IsArchived)
					State = TestWorkflowState.Archived;
				else if (_testWorkflow.IsInspected)
					State = TestWorkflowState.Inspected;
			}
			else // Capture
			{
				// In capture mode, State is only Live or Frozen, taken from the capture
				// workflow's IsLive.
				if (_captureWorkflow.IsLive)
					State = TestWorkflowState.Live;
				else
					State = TestWorkflowState.Frozen;
			}
			NotifyPropertyChanged("CanTestFiber");
			NotifyPropertyChanged("CanFreezeImage");
			NotifyPropertyChanged("CanSaveImage");
			NotifyPropertyChanged("CanSaveReport");
			NotifyPropertyChanged("CanGoLive");
		}

		// Call to check if this workflow is active
		public bool IsActive
		{
			get
			{
				if (_mode == Mode.Test)
				{
					// True only when the current mode's workflow is both active and selected.
					return _testWorkflow.IsActive && _testWorkflow.IsSelected;
				}
				else
				{
					return _captureWorkflow.IsActive && _captureWorkflow.IsSelected;
				}
			}
		}

		// Handle to the inspection workflow state
		public TestWorkflowState State
		{
			get { return _stateProp.Value; }
			private set { _stateProp.Value = value; }
		}

		// Command to test the fiber
		public void TestFiber()
		{
			// Does nothing in capture mode, which matches CanTestFiber being false there.
			if (_mode == Mode.Test)
			{
				_testWorkflow.TestFiber.ExecuteNow();
			}
		}

		// Command to freeze the last captured image
		public void FreezeImage()
		{
			if (_mode == Mode.Test)
			{
				_testWorkflow.Capture.ExecuteNow();
			}
			else
			{
				_captureWorkflow.Capture.ExecuteNow();
			}
		}

		// Command to save the current image of the fiber to a file
		public void SaveImage(string filePath)
		{
			if (_mode == Mode.Test)
			{
				_testWorkflow.SaveImage.ExecuteNow(filePath);
			}
			else
			{
				_captureWorkflow.SaveImage.ExecuteNow(filePath);
			}
		}

		// Command to archive a report from the inspection results
		public void SaveReport(string filePath, string comments)
		{
			if (_mode == Mode.Test)
			{
				// An empty path falls back to the command's stored Param1. For example,
				// SaveReport(null, "ok") with Param1 "a.pdf" runs with "a.pdf". Param1 is cleared
				// afterwards so a later call cannot reuse it.
				if (String.IsNullOrEmpty(filePath) && !String.IsNullOrEmpty(_testWorkflow.SaveReport.Param1))
				{
					filePath = _testWorkflow.SaveReport.Param1;
				}
				_testWorkflow.SaveReport.ExecuteNow(filePath, comments);
				_testWorkflow.SaveReport.Param1 = null;
			}
		}

		// Command to go back to Live video mode
		public void GoLive()
		{
			if (_mode == Mode.Test)
			{
				_testWorkflow.GoLive.ExecuteNow();
			}
			else
			{
				_captureWorkflow.GoLive.ExecuteNow();
			}
		}

		// Query TestFiber availability
		public bool CanTestFiber
		{
			// Always false in capture mode, whatever the command's own state is.
			get { return _mode == Mode.Test && _testWorkflow.TestFiber.CanExecute; }
		}

		// Query FreezeImage availability
		public bool CanFreezeImage
		{
			get
			{
				if (_mode == Mode.Test)
					return _testWorkflow.Capture.CanExecute;
				else
					return _captureWorkflow.Capture.CanExecute;
			}
		}

		// Query SaveImage availability
		public bool CanSaveImage
		{
			get
			{
				if (_mode == Mode.Test)
					return _testWorkflow.SaveImage.CanExecute;
				else
					return _captureWorkflow.SaveImage.CanExecute;
			}
		}

		// Query SaveReport availability
		public bool CanSaveReport
		{
			// Reports are available only in test mode.
			get { return _mode == Mode.Test && _testWorkflow.SaveReport.CanExecute; }
		}

		// Query GoLive availability
		public bool CanGoLive
		{
			get
			{
				if (_mode == Mode.Test)
					return _testWorkflow.GoLive.CanExecute;
				else
					return _captureWorkflow.GoLive.CanExecute;
			}
		}

		// Access to the last inspection/analysis result
		public IInspectionResult LastInspectionResult
		{
			// Null until the test workflow first reports a LastInspectionResult change.
			get; private set;
		}

		/// <summary>
		/// Each event is raised only when it has subscribers, and it runs on the thread that
		/// delivered the source event or property change.
		/// </summary>
		public event EventHandler InspectionStarted;
		public event EventHandler InspectionImageCaptureCompleted;
		public event EventHandler InspectionCompleted;
		public event EventHandler<ErrorEventArgs> InspectionError;
		public event EventHandler ReportStarted;
		public event EventHandler<ReportCompletedEventArgs> ReportCompleted;
		public event EventHandler ImageCaptured;
	}
}
