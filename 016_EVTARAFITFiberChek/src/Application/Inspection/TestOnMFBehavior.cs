/*
 * Runs the Test Fiber command automatically when the microscope comes into focus. The command's
 * Executing event toggles an armed state (IsReady) when the user presses it. Focus-metric updates
 * start a delay timer when the region changes to Green while armed, and stop it on any other
 * change. When the timer elapses, it runs the command and records analytics. TestOnMFMode decides
 * whether the behavior is enabled and whether red focus or fiber insertion can also arm it.
 * _testOnMFTriggered tells the Executing handler whether a run came from the timer or from the
 * user.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Timers;

	using EVTARA.FIT.FiberChek.NEW.Settings;
	using EVTARA.FIT.Applications.Commanding;
	using EVTARA.FIT.FiberChek.Microscopes;
	using XmlObjectMapping.TreeSettings;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.SmartClassFiber;
    using EVTARA.FIT.FiberChek.Application.Workflow;
    using EVTARA.FIT.Analytics;
    using EVTARA.FIT.DotNetCommons;
    using IMicroscopeSettings = EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;
	
	public class TestOnMFBehavior : ITestOnMFBehavior, INotifyPropertyChanged
	{
		private bool _isReady;
		private bool _isEnabled;

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		IMicroscopeSettings _microscopeSettings;
		IFocusMetricsSource _focusMetrics;
		/// <summary>
		/// Set just before the timer calls Execute and cleared in the Executing handler, so that
		/// handler can tell an automatic run from a user press.
		/// </summary>
		bool _testOnMFTriggered;
		/// <summary>
		/// The interval comes from the TestOnMFDelay setting in milliseconds; Elapsed fires on a
		/// thread-pool thread.
		/// </summary>
		Timer _testOnMFDelayTimer;

		/// <summary>
		/// Unknown makes the next focus update count as a change, whatever region it reports.
		/// </summary>
		private FocusRegion _lastFocusRegion = FocusRegion.Unknown;
		private IMPCSelector _micSelector;
		private ICATCommand _testFiberCmd;
        private IInspectionWorkflow _workflow;


		public TestOnMFBehavior(IMicroscopeSettings microscopeSettings, IFocusMetricsSource focusMetrics, IMPCSelector micSelector, IEventScope eventScope)
		{
			_microscopeSettings = microscopeSettings;
			_microscopeSettings.SettingChanged += new SettingChangedEventHandler(microscopeSettings_SettingChanged);
			_focusMetrics = focusMetrics;
			_focusMetrics.NewFocusMetrics += new EventHandler<FocusMetricsEventArgs>(focusMetrics_NewFocusMetrics);
			_testOnMFDelayTimer = new Timer(_microscopeSettings.TestOnMFDelay);
			_testOnMFDelayTimer.Elapsed += new ElapsedEventHandler(testOnMFDelayTimer_Elapsed);

			_micSelector = micSelector;
            _micSelector.PropertyChanged += micSelector_PropertyChanged;

            eventScope.GetEvent(EventIDs.Window.FiberInserted).EventRaised += OnFiberInserted;

			// Applies the current mode at once, so _isEnabled and fiber detection match the
			// settings before any event arrives; the timer stays stopped.
			this.microscopeSettings_SettingChanged(null, "TestOnMFMode");
		}


		public bool IsReady
		{
			get { return _isReady; }
			private set
			{
				// PropertyChanged is raised only on a real change.
				if (_isReady != value)
				{
					_isReady = value;
					this.NotifyPropertyChanged("IsReady");
				}
			}
		}

		public void AttachCommand(ICATCommand testFiberCommand, IInspectionWorkflow workflow)
		{
			// The focus and timer handlers call into the command stored here.
			_testFiberCmd = testFiberCommand;
			_testFiberCmd.Executing += new EventHandler<ExecutingEventArgs>(testFiberCmd_Executing);

            _workflow = workflow;
		}

        public IInspectionWorkflow Workflow
        {
            get { return _workflow; }
        }

        void testFiberCmd_Executing(object sender, ExecutingEventArgs e)
        {
            // When disabled, the command runs unchanged. A user press toggles IsReady and cancels
            // execution, so the test does not run. A timer-driven run is allowed through and
            // disarms the behavior.
            if (_isEnabled == true)
            {
                if (_testOnMFTriggered == false)
                {
                    // the focus toggle button was pressed, toggle the state
                    _lastFocusRegion = FocusRegion.Unknown; // magic!
                    this.IsReady = (this.IsReady == true) ? false : true;
                    e.Cancel = true;
                }
                else // the scope has event triggered the Test fiber command
                {
                    // turn off the FT button
                    this.IsReady = false;
                    _testOnMFTriggered = false;
                }
            }
        }

		void focusMetrics_NewFocusMetrics(object sender, FocusMetricsEventArgs e)
		{
			FocusRegion region = e.CurrentFocusRegion;

			// Only transitions matter. For example, Yellow to Green while armed and executable
			// starts the timer, and Green to Yellow stops it before it fires.
			if (region != _lastFocusRegion)
			{
				// yes, there has been a change in focus
				if (_isReady == true) // then FT has been pressed
				{
					if (region == FocusRegion.Green)
					{
						if (_testFiberCmd.CanExecute == true)
						{
							// start the delay timer
							_testOnMFDelayTimer.Start();
						}
					}
					else
					{
						// stop the delay timer
						_testOnMFDelayTimer.Enabled = false;
					}
				}
				else // otherwise the FT button is not ready
				{
					//check to see if scope goes red to green or red to yellow
					if (region == FocusRegion.Red)
					{
						// automatically press FT button on transition to red
						if (_microscopeSettings.TestOnMFMode == TestOnMFMode.TestBtnOrRedFocus)
						{
							// turn on the "test on MF" behavior
							this.IsReady = true;
						}
					}
				}
			}
			// Recorded on every update, so a repeated region is not a transition.
			_lastFocusRegion = region;
		}

        void testOnMFDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The flag is set before Execute so the Executing handler sees a timer-driven run. The
			// timer is stopped in all cases, giving one shot per entry into Green.
			if (_testFiberCmd.CanExecute == true && _testOnMFTriggered == false)
			{
				_testOnMFTriggered = true;
				_testFiberCmd.Execute();
                RecordUstats();
			}
			// stop the timer
			_testOnMFDelayTimer.Stop();
		}


        void microscopeSettings_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
		{
			if (pathToLeaf == "TestOnMFDelay")
			{
				// The delay takes effect the next time the timer is started.
				_testOnMFDelayTimer.Interval = _microscopeSettings.TestOnMFDelay;
			}
			if (pathToLeaf == "TestOnMFMode")
			{
				switch (_microscopeSettings.TestOnMFMode)
				{
					case TestOnMFMode.TestBtnOnly:
					case TestOnMFMode.TestBtnOrRedFocus:
                    case TestOnMFMode.TestBtnOrInsertion:
						_isEnabled = true;
                        // Reapplies fiber-insertion detection to the current scope whenever the
                        // mode enables the behavior.
                        micSelector_PropertyChanged(null, new PropertyChangedEventArgs("SelectedMicroscope"));
						break;
					default:
						// Other modes only disable the behavior; IsReady keeps its value.
						_isEnabled = false;
						break;
				}
			}
		}

        void micSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedMicroscope")
            {
                var m = _micSelector.SelectedMicroscope;
                // Fiber-insertion detection is only turned on here, never off.
                if (m != null && _microscopeSettings.TestOnMFMode == TestOnMFMode.TestBtnOrInsertion)
                {
                    // we need to enable fiber detection 
                    m.IsCheckFiberInsertionEnabled = true;
                }
            }
        }

        protected virtual void OnFiberInserted(CATEventArgs args)
        {
            // Insertion arms the behavior only in TestBtnOrInsertion mode, once a command is
            // attached and can execute.
            if (_testFiberCmd != null && _testFiberCmd.CanExecute == true && _microscopeSettings.TestOnMFMode == TestOnMFMode.TestBtnOrInsertion)
            {
                IsReady = true;
            }
        }

        void RecordUstats()
        {
            try
            {
                // Only the parts that are present are recorded, and any failure is swallowed so
                // that analytics cannot break the test.
                Dictionary<string, string> props = new Dictionary<string, string>();
                SCFMicroscope scope = _micSelector.SelectedMicroscope as SCFMicroscope;
                if (scope != null)
                {
                    props.Add("mic", scope.FullName);
                    props.Add("lbl", scope.Label);
                    props.Add("dvt", scope.DeviceType.ToString());
                    if (scope.CurrentFirmware != null)
                        props.Add("fw", scope.CurrentFirmware.ToString());
                }
                var profile = _micSelector.SelectedProfile;
                if (profile != null)
                {
                    props.Add("prof", profile.Name);
                    props.Add("ft", profile.FiberType.ToString());
                }
                var cal = _micSelector.SelectedCalibration;
                if (cal != null)
                {
                    props.Add("cal", cal.Name);
                }
                props.Add("testOnMFMode", _microscopeSettings.TestOnMFMode.ToString());
                props.Add("testOnMFDelay", _microscopeSettings.TestOnMFDelay.ToInvariantString());
                ActivityMonitor.Instance.TrackEvent("Inspection", "Auto-test On In Focus", props);
            }
            catch { } // don't care, just don't take down the app
        }
	}
}
