using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Automation;


namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
	/// <summary>
	/// Drives the firmware update wizard without a user by pressing Next whenever it becomes
	/// enabled, and turns wizard state into progress and completion events.
	/// </summary>
	class FirmwareUpdaterImpl : MarshalByRefObject, IFirmwareUpdater
	{
		protected bool _isSystemReset;
		protected FirmwareUpdateSetupBase _updateSetup;
		protected FirmwareUpdateWizard _wizard;
		protected IThreadMarshaller _threadMarshaller;
		protected static ILogger Logger = LoggingService.GetLogger(typeof(FirmwareUpdateServiceImpl));

		protected FirmwareUpdaterImpl() {
		}

		public FirmwareUpdaterImpl(FirmwareUpdateSetupBase updateSetup, IMessageBoxService msgBoxSvc, IThreadMarshaller threadMarshaller) {
			_updateSetup = updateSetup;
			_threadMarshaller = threadMarshaller;
			_completedWait = new ManualResetEvent(false);
			InitFromWizard(new FirmwareUpdateWizard(updateSetup, msgBoxSvc));
		}

		protected virtual void InitFromWizard(FirmwareUpdateWizard wizard) {
			_wizard = wizard;
			_wizard.PropertyChanged += wizard_PropertyChanged;
			_wizard.Closed += wizard_Closed;
			// A factory reset wizard is a subclass of the update wizard, and this flag records
			// which kind is driven.
			_isSystemReset = wizard is FactoryResetWizard;
		}

		#region Operations

		public virtual void Start() {
			AutomationUstats.RecordAPICall();
			if (_updateSetup.SupportsLanguagePackSelection) {
				// When language packs are offered, en-US is selected if it is present; other
				// existing selections are left unchanged.
				var english = _updateSetup.LanguageSelections.FirstOrDefault(i => (i.Item.Name == "en-US"));
				if (english != null)
					english.IsSelected = true;
			}
			if (_updateSetup.NeedsDownload) {
				// Completion is reported as a failure without starting the wizard, so waiters are
				// released at once.
				OnCompleted(false, "The firmware needs to be downloaded. Go to FiberChekPRO Setup > Firmware to download.");
				return;
			}
			_wizard.Start();
		}
		public virtual bool Close() {
			AutomationUstats.RecordAPICall();
			if (_wizardClosed) {
				return false;
			}
			// Closing is refused while the update is running, so a flash in progress cannot be
			// aborted through this call.
			if (_updateStarted && !_updateFinished) {
				return false;
			}
			_wizardClosed = true;
			if (_updateFinished) {
				// A finished wizard is confirmed with OK; an unstarted one is closed through its
				// parent's Close command.
				_wizard.OK();
			}
			else {
				_updateSetup.Parent.Close.Execute(false);
			}
			if (_wizard != null) {
				_wizard.PropertyChanged -= wizard_PropertyChanged;
				_wizard.Closed -= wizard_Closed;
				_wizard = null;
			}
			if (Closed != null)
				Closed.Invoke(this, EventArgs.Empty);

			return true;
		}

		#endregion

        #region Events

        /// <summary>
        /// Event raised to indicate that the progress of the firmware upgrade has changed.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressUpdated;
        private bool _updateStarted;
        private bool _updateFinished;
        private bool _updateSuccess;

        /// <summary>
        /// Event raised to indicate that the firmware upgrade is finished.
        /// </summary>
        public event EventHandler<CompletedEventArgs> Completed;
		
		/// <summary>
		/// Blocks and waits for the firmware update operation to finish.
		/// </summary>
		/// <param name="timeoutMS">The maximum number of milliseconds that the method should block.</param>
		/// <returns>
		/// True if the operation was complete; False if the operation is timed out.
		/// </returns>
		public virtual bool WaitForCompletion(int timeoutMS) {
			AutomationUstats.RecordAPICall(timeoutMS);
			return _completedWait.WaitOne(timeoutMS);
		}

		private bool _advanceDispatched;
		private double _updateProgress;
		private bool _wizardClosed;
		protected ManualResetEvent _completedWait;

		/// <summary>
        /// Gets a value indicating the progress of the firmware upgrade as a percent value from 0 to 1.
        /// </summary>
        public double Progress {
            get {
				return _updateProgress;
			}
		}
		/// <summary>
		/// Gets a CompletedEventArgs indicating if the update was successful.
		/// Returns null if the update operation is still in process.
		/// </summary>
		public CompletedEventArgs Result { get; private set; }
		/// <summary>
		/// Event raised after the wizard window is closed.
		/// </summary>
		public event EventHandler Closed;

		private void wizard_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case "IsNextButtonEnabled":
				case "CurrentStep": {
						// The flag allows at most one queued advance at a time, however many
						// property changes arrive before it runs.
						if (!_advanceDispatched) {
							_advanceDispatched = true;
							// The advance is queued on the marshaller's thread, not run inside the
							// change notification, so Next is not re-entered from the wizard's own
							// event.
							_threadMarshaller.InvokeAsync((Action)AdvanceWizard);
						}
						if (_wizard.CurrentStep == FirmwareUpdateWizardStep.Update)
							_updateStarted = true;
						break;
					}
				case "UpdateProgress": {
						UpdateProgress = _wizard.UpdateProgress;
						break;
					}
				case "IsFinished": {
						// This marks the update finished before completion is raised, so a Close
						// from a Completed handler is allowed.
						_updateFinished = true;
						if (_wizard.FirmwareUpdateResult == FirmwareUpdateResult.Success)
							OnCompleted(true, null);
						else
							OnCompleted(false, _wizard.StatusText);
						break;
					}
			}
		}
		private void wizard_Closed(object sender, EventArgs e) {
			if (_wizardClosed)
				return;
			_wizardClosed = true;
			// When the wizard itself closes, the handlers are detached here without touching the
			// wizard, and Closed is raised.
			if (_wizard != null) {
				_wizard.PropertyChanged -= wizard_PropertyChanged;
				_wizard.Closed -= wizard_Closed;
				_wizard = null;
			}
			if (Closed != null)
				Closed.Invoke(this, EventArgs.Empty);
		}

		private void AdvanceWizard() {
			_advanceDispatched = false;
			// The enabled state is read again when the queued call runs, because it may have
			// changed since the call was queued.
			if (_wizard != null && _wizard.IsNextButtonEnabled) {
				_wizard.Next();
			}
		}

		private double UpdateProgress
		{
			set {
				// The event is raised only when the value changes, so repeated identical progress
				// reports are ignored.
				if (_updateProgress != value) {
					_updateProgress = value;
					if (ProgressUpdated != null)
						ProgressUpdated.Invoke(this, new ProgressEventArgs(_updateProgress));
				}
			}
		}

		protected void OnCompleted(bool success, string failureReason) {
			if (success)
				_updateSuccess = true;
			var args = new CompletedEventArgs(success, failureReason);
			// Result is set before the event and the wait handle, so both handlers and waiters see
			// it; the handle is never reset, so later waits return at once.
			Result = args;
			if (Completed != null)
				Completed.Invoke(this, args);
			_completedWait.Set();
		}
		#endregion
	}
}
