using System;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using System.Threading;
using EVTARA.FIT.Communication;
using System.ComponentModel;
using System.Windows.Forms;

namespace EVTARA.FIT.SmartClassFiber
{
    public class BTMDeviceHost : DolphinDeviceHost, IDisposable
    {
        #region Events

        public event EventHandler AutoFocusedOnFiberInserted;
        public event EventHandler TestStarted;
        public event EventHandler AutoFocusStarted;
        public event EventHandler45<AutoFocusResultCode> AutoFocusFinished;
        public event EventHandler SaveButtonPressed;

        #endregion

        #region Private members
        private DeviceFunction<AutoFocusResultCode> _AutoFocusCmd;
        private DeviceEvent<AutoFocusResultCode?> _autoFocusDeviceEvent;
        private DeviceFunction<FocusMotorCalResult> _FocusMotorCalibrate;
        private DeviceCommand _FocusMotorEnable;
        private DeviceCommand _FocusMotorDisable;
        private DeviceProperty<bool> _AutoFocusOnInsert;
        private DeviceProperty<bool> _TestOnAutoFocus;
        private DeviceProperty<bool> _NotifyAFOnInsert;
        private DeviceCommand<int> _FocusMotorMoveRel;
        private DeviceEvent<int> _FocusMotorMoveComplete;
        private DeviceEvent<int> _AutoFocusOnInsertComplete;
        private DeviceEvent _testStartedDeviceEvent;
        private DeviceProperty<OverlayMode> _testImageOverlays;
        private DeviceEvent _saveStartedEvent;
        private DeviceEvent _saveFinishedEvent;
        private DeviceEvent _saveButtonPressed;
        private DeviceEvent _powerOffEvent;
        private DeviceProperty<string> _selectedProfileHandle;
        private DeviceProperty<int> _selectedCalIndex;
        private DeviceProperty<bool?> _showCenteringLimit;
        private DeviceEvent<int> _testAutoFocusButtonEvent;
        private object _movementLock = new object();
        private int _movesInProgress = 0;
        private int _queuedSteps = 0;       //this is used to account for motormoverel calls while motor is busy
        private bool _deviceIsBusy = false;
        private int _lostHeartbeatCount = 0;
        private DeviceProperty<int> _minCentrationUm;
        private DateTime _lastSentCalIndexTime;
        private DateTime _lastReceivedCalIndexTime;
        private int _lastSentCalIndex = -1;
        private string _ssid;
        #endregion

        #region Constructor
        public BTMDeviceHost(SCFDeviceInterfaceBase2 deviceInterface)
            : this((IDeviceInterface)deviceInterface)
        {
        }

        public BTMDeviceHost(SCFDeviceInterfaceBase deviceInterface)
            : this((IDeviceInterface)deviceInterface)
        {
        }

        public BTMDeviceHost(IDeviceInterface deviceInterface)
            : base(deviceInterface)
        {
            _AutoFocusCmd = new DeviceFunction<AutoFocusResultCode>("AutoFocus", _deviceInterface, _abortAllWaitingHandle);
            _autoFocusDeviceEvent = new DeviceEvent<AutoFocusResultCode?>("AutoFocus");
            _autoFocusDeviceEvent.MessageReceived += new Action<AutoFocusResultCode?>(autoFocusDeviceEvent_MessageReceived);
            _FocusMotorMoveRel = new DeviceCommand<int>("FocusMotorMoveRel", _deviceInterface);
            _FocusMotorEnable = new DeviceCommand("FocusMotorEnable", _deviceInterface);
            _FocusMotorDisable = new DeviceCommand("FocusMotorDisable", _deviceInterface);
            _FocusMotorCalibrate = new DeviceFunction<FocusMotorCalResult>("FocusMotorCalibrate", _deviceInterface);
            _FocusMotorMoveComplete = new DeviceEvent<int>("FocusMotorMoveComplete");
            _AutoFocusOnInsertComplete = new DeviceEvent<int>("AutoFocusOnInsertComplete");
            _NotifyAFOnInsert = new DeviceProperty<bool>("NotifyAFOnInsert", "NotifyAFOnInsert", _deviceInterface);
            _FocusMotorMoveComplete.MessageReceived += new Action<int>(_OnMoveFinished);
            _AutoFocusOnInsertComplete.MessageReceived += new Action<int>(_OnAutoFocusOnInsertFinished);
            _minCentrationUm = new DeviceProperty<int>("MinCentrationUM", "MinCentrationUM", _deviceInterface);

            _AutoFocusOnInsert = new DeviceProperty<bool>("AutoFocusOnInsert", "AutoFocusOnInsert", _deviceInterface);
            _TestOnAutoFocus = new DeviceProperty<bool>("TestOnAutoFocus", "TestOnAutoFocus", _deviceInterface);
            _testStartedDeviceEvent = new DeviceEvent("TestStarted");
            _testStartedDeviceEvent.MessageReceived += new Action(testStartedDeviceEvent_MessageReceived);
            _testImageOverlays = new DeviceProperty<OverlayMode>("TestedImageOverlays", "TestedImageOverlays", _deviceInterface);
            _saveStartedEvent = new DeviceEvent("SaveStarted");
            _saveFinishedEvent = new DeviceEvent("SaveFinished");
            _saveButtonPressed = new DeviceEvent("SaveButtonPressed");

            _saveStartedEvent.MessageReceived += new Action(saveStartedEvent_MessageReceived);
            _saveFinishedEvent.MessageReceived += new Action(saveFinishedEvent_MessageReceived);
            _saveButtonPressed.MessageReceived += new Action(saveButtonPressed_MessageReceived);

            _powerOffEvent = new DeviceEvent("Power");
            _powerOffEvent.MessageReceived += new Action(powerOffEvent_MessageReceived);

            _selectedProfileHandle = new DeviceProperty<string>("SelectedProfileHandle", "AppliedProfile", _deviceInterface);
            _selectedCalIndex = new DeviceProperty<int>("SelectedCalibrationIndex", "SelectedCalibrationIndex", _deviceInterface);
            _selectedCalIndex.PropertyChanged += new PropertyChangeEventHandler<int>(selectedCalIndex_PropertyChanged);

            _showCenteringLimit = new DeviceProperty<bool?>("ShowCenteringLimit", "ShowCenteringLimit", _deviceInterface);
            _testAutoFocusButtonEvent = new DeviceEvent<int>("TestAutoFocusButton");
            _testAutoFocusButtonEvent.MessageReceived += new Action<int>(testAutoFocusButtonEvent_MessageReceived);

            // Registration runs after every device member has been created above.
            RegisterAllMembers(typeof(BTMDeviceHost));

            //fwd events like ConnectionType changed
            SCFDeviceInterfaceBase scfDev = deviceInterface as SCFDeviceInterfaceBase;
            // Heartbeat tolerance and ConnectionType notifications apply only when the interface
            // is an SCFDeviceInterfaceBase.
            if (scfDev != null)
            {
                scfDev.LostHeartbeat += new CancelEventHandler(scfDevInterface_LostHeartbeat);
                scfDev.RegainedHeartbeat += new EventHandler(scfDevInterface_RegainedHeartbeat);
                scfDev.ConnectionTypeChanged += delegate
                {
                    NotifyPropertyChanged("ConnectionType");
                };
            }
        }
        

        #endregion

        /// <summary>
        /// A null code marks the start of autofocus and sets the busy flag. A non-null code marks
        /// the end and clears it.
        /// </summary>
        void autoFocusDeviceEvent_MessageReceived(AutoFocusResultCode? value)
        {
            _lostHeartbeatCount = 0;
            if( value == null )
            {
                _deviceIsBusy = true;    //autofocus is starting
                if (AutoFocusStarted != null)
                    AutoFocusStarted(this, EventArgs.Empty);
            }
            if (value != null)
            {
                _deviceIsBusy = false;   //autofocus is done
                if (AutoFocusFinished != null)
                    AutoFocusFinished(this, value.Value);
            }
        }

        /// <summary>
        /// An "AutoFocus" message with data completes the waiting AutoFocus() call. Every
        /// "AutoFocus" message, with or without data, also reaches the event, where null data means
        /// started and a value means finished.
        /// </summary>
        protected override void OnInputMessage(InterfaceMessage msg)
        {
            if (msg.MessageType is string && (string)msg.MessageType == "AutoFocus")
            {
                if (msg.Data != null)
                    _AutoFocusCmd.OnInputMessage(msg);
                _autoFocusDeviceEvent.OnInputMessage(msg);
            }
            else
                base.OnInputMessage(msg);
        }


        void testStartedDeviceEvent_MessageReceived()
        {
            _lostHeartbeatCount = 0;
            _deviceIsBusy = true;    //test or autofocus or is starting
            if (TestStarted != null)
                TestStarted(this, EventArgs.Empty);
        }

        protected override void testFinishedDeviceEvent_MessageReceived(ImportedImagePackage package)
        {
            _lostHeartbeatCount = 0;
            _deviceIsBusy = false;   //test is done
            base.testFinishedDeviceEvent_MessageReceived(package);
        }

        // DESCRIPTION: Specifies whether the device sends a notification upon AutoFocus on fiber insert
        public bool NotifyAFOnInsert
        {
            // The value is read from the device only the first time; after that the cached Value
            // is returned, even if the read timed out.
            get
            {
                bool value = false;
                if (!_NotifyAFOnInsert.ValueInitialized)
                    _NotifyAFOnInsert.GetValue(WaitTimeOut.Default, out value);
                return _NotifyAFOnInsert.Value;
            }
            set
            {
                _NotifyAFOnInsert.SetValue(WaitTimeOut.Default, value);
            }
        }

        // DESCRIPTION: Specifies whether the device is to perform an automatic Test upon automatic AutoFocusOnInsert (only applicable when AutoFocusOnInsert is True)
        public bool TestOnAutoFocus
        {
            get
            {
                bool value = false;
                if (!_TestOnAutoFocus.ValueInitialized)
                    _TestOnAutoFocus.GetValue(WaitTimeOut.Default, out value);
                return _TestOnAutoFocus.Value;
            }
            set
            {
                _TestOnAutoFocus.SetValue(WaitTimeOut.Default, value);
            }
        }

        // DESCRIPTION: Specifies whether the device is to perform an automatic AutoFocus upon insertion of a fiber into the probe
        public bool AutoFocusOnInsert
        {
            get
            {
                bool value = false;
                if (!_AutoFocusOnInsert.ValueInitialized)
                    _AutoFocusOnInsert.GetValue(WaitTimeOut.Default, out value);
                return _AutoFocusOnInsert.Value;
            }
            set
            {
                _AutoFocusOnInsert.SetValue(WaitTimeOut.Default, value);
            }
        }
        private void _OnAutoFocusOnInsertFinished(int status)
        {
            if (AutoFocusedOnFiberInserted != null)
                AutoFocusedOnFiberInserted(this, new EventArgs());
        }

        /// <summary>
        /// Counts down the moves in flight. When the last one finishes and steps are still queued,
        /// the remainder goes out on a pool thread, because FocusMotorMoveRel takes the same lock
        /// and sends to the device.
        /// </summary>
        private void _OnMoveFinished(int position)
        {
            lock (_movementLock)
            {
                // A completion that arrives with no move counted is ignored, so the counter never
                // goes below zero.
                if (_movesInProgress > 0)
                {
                    _movesInProgress--;
                    if (_movesInProgress == 0 && _queuedSteps > 0)
                        ThreadPool.QueueUserWorkItem(delegate { FocusMotorMoveRel(0); });   //send remaining steps
                }
            }
        }

        public void FocusMotorMoveRel(int steps)
        {
            int pendingSteps;
            // Moves and leftover steps are counted under one lock, so a move-complete event racing
            // a new request can neither lose steps nor push more than three moves out to the
            // device.
            lock (_movementLock)
            {
                // At most three relative moves are outstanding at once. Beyond that, steps are
                // added into _queuedSteps, so a burst of small requests turns into one larger move
                // instead of a long device queue.
                if (_movesInProgress < 3)  //allow up to 3 moves in the queue
                {
                    // Steps held back earlier are folded into this move, so the net travel matches
                    // the sum of all the requests.
                    pendingSteps = steps + _queuedSteps;
                    _movesInProgress++;
                    _queuedSteps = 0;
                    _FocusMotorMoveRel.Execute(pendingSteps);
                }
                else
                    _queuedSteps += steps;
            }
        }

        /// <summary>
        /// Returns true if the current Dolphin supports centration limits
        /// </summary>
        public bool SupportsCentrationLimits
        {
            get
            {
                // True only for an Orca interface whose device type IsSturgeon accepts.
                OrcaBTMDevInterface orca = _deviceInterface as OrcaBTMDevInterface;
                return orca != null && OrcaHandsetDevHost.IsSturgeon(orca.DeviceType);
            }
        }

        /// <summary>
        /// Blocks with no timeout until the device reports a calibration result.
        /// </summary>
        public bool CalibrateFocusMotor(out FocusMotorCalResult result)
        {
            return _FocusMotorCalibrate.ExecuteAndWait(WaitTimeOut.Forever, out result);
        }

        /// <summary>
        /// Blocks with no timeout until the device returns a result code, then waits
        /// DEFAULT_TIMEOUT more before returning.
        /// </summary>
        public AutoFocusResultCode AutoFocus()
        {
            AutoFocusResultCode afResult = AutoFocusResultCode.Success;

            _AutoFocusCmd.ExecuteAndWait(WaitTimeOut.Forever, out afResult);

            Thread.Sleep(DEFAULT_TIMEOUT);

            return afResult;
        }

        public void EnableMotor()
        {
            _FocusMotorEnable.Execute();
        }

        public void DisableMotor()
        {
            _FocusMotorDisable.Execute();
        }

        /// <summary>
        /// The minimum allowed Centration error in um. If this value is less than zero, the firmware will disable Centration Error checks
        /// </summary>
        public int? MinCentrationUM
        {
            get
            {
                int value;
                // Fetches from the device once if nothing is cached. If that times out, a warning
                // is logged and the cached Value is read anyway.
                if (!_minCentrationUm.ValueInitialized && !_minCentrationUm.GetValue(WaitTimeOut.Default, out value))
                    SCFDeviceHostBase.Logger.Warn("Timed out getting min centration um.");
                return _minCentrationUm.Value < 0 ? null : (int?)_minCentrationUm.Value;
            }
            set
            {
                _minCentrationUm.RequestSetValue(value == null ? -1 : value.Value);
            }
        }

        /// <summary>
        /// Indicates whether or not Overlays are included in the Tested Image.
        /// </summary>
        public OverlayMode? TestedImageOverlays
        {
            // Always null on hardware other than FiberChek, and also null when the first read
            // times out.
            get
            {
                if (HardwareType != DolphinHardwareType.FiberChek)
                    return null;
                OverlayMode value;
                if (!_testImageOverlays.ValueInitialized && !_testImageOverlays.GetValue(WaitTimeOut.Default, out value))
                {
                    SCFDeviceHostBase.Logger.Warn("Timed out getting overlays property.");
                    return null;
                }
                return _testImageOverlays.Value;
            }
            // Setting is ignored on hardware other than FiberChek. On FiberChek, null throws.
            set
            {
                //illegal to set for Dolphin
                if (HardwareType != DolphinHardwareType.FiberChek)
                    return;
                if (value == null)
                    throw new ArgumentNullException("value");
                _testImageOverlays.RequestSetValue(value.Value);
            }
        }

        /// <summary>
        /// Mark the start of an Import operation for Dolphin.  This is used because Dolphin
        /// does not send a START import message.  So this makes sure that upon import start, we
        /// set the device as busy.  
        /// </summary>
        public void StartImport()
        {
            _deviceIsBusy = true;
            _lostHeartbeatCount = 0;
        }
        public void EndImport()
        {
            _deviceIsBusy = false;
            _lostHeartbeatCount = 0;
        }
        /// <summary>
        /// A lost heartbeat is cancelled only while the device reports itself busy (test,
        /// autofocus, save or import), and only for the first three misses in a row. The fourth
        /// miss is passed on, and so is every miss while the device is idle.
        /// </summary>
        private void scfDevInterface_LostHeartbeat(object sender, CancelEventArgs e)
        {
            if( _deviceIsBusy && _lostHeartbeatCount < 3 )
                e.Cancel = true;    //ignore loss of communication
            // Misses are counted even when they are cancelled. Any device message or a regained
            // heartbeat resets the count to zero.
            _lostHeartbeatCount++;
        }
        private void scfDevInterface_RegainedHeartbeat(object sender, EventArgs e)
        {
            _lostHeartbeatCount = 0;
        }
        void saveStartedEvent_MessageReceived()
        {
            _deviceIsBusy = true;    //autofocus, test or save started
            _lostHeartbeatCount = 0;
        }

        void saveFinishedEvent_MessageReceived()
        {
            _deviceIsBusy = false;   //autofocus, test or save finished
            _lostHeartbeatCount = 0;
        }

        void saveButtonPressed_MessageReceived()
        {
            if( SaveButtonPressed != null )
                SaveButtonPressed(this, EventArgs.Empty );
        }
        /// <summary>
        /// A power message disposes this host.
        /// </summary>
        void powerOffEvent_MessageReceived()
        {
            Dispose();
        }

        /// <summary>
        /// Get/Set the active profile
        /// </summary>
        public string SelectedProfileHandle
        {
            // Returns null when there is no cached value and the read from the device fails.
            get
            {
                string v;
                if (!_selectedProfileHandle.ValueInitialized && !_selectedProfileHandle.GetValue(WaitTimeOut.Default, out v))
                    return null;
                return _selectedProfileHandle.Value;
            }
            set
            {
                _selectedProfileHandle.RequestSetValue(value);
            }
        }

        /// <summary>
        /// Select a calibration to use for testing.  calIndex is the zero-based index calibration to select
        /// </summary>
        /// <param name="calIndex">Zero-based index of the calibration to select</param>
        public override void SelectCalibration(int calIndex)
        {
            SelectedCalibrationIndex = calIndex;
        }

        /// <summary>
        /// Reads the selected calibration index from the device, waiting up to timeoutMS; index is
        /// left as it was when the device does not answer.
        /// </summary>
        public bool GetSelectedCalibrationIndex(ref int index, int timeoutMS)
        {
            int value;
            if (!_selectedCalIndex.GetValue(timeoutMS, out value))
                return false;
            index = value;
            return true;
        }

        /// <summary>
        /// Zero-based index of the selected calibration
        /// </summary>
        public int SelectedCalibrationIndex
        {
            // Returns -1 when there is no cached value and the read from the device fails.
            get
            {
                int res;
                if (!_selectedCalIndex.ValueInitialized && !_selectedCalIndex.GetValue(WaitTimeOut.Default, out res))
                    return -1;
                return _selectedCalIndex.Value;
            }
            // Sends only real changes. The value compared against is whichever side wrote last:
            // the device value if a change was received after the last send, otherwise the value
            // this host last sent.
            set
            {
                int cachedVal;
                // Comparing the two timestamps decides who owns the value, so a device-side change
                // is not hidden by an older send from the app.
                if (_selectedCalIndex.ValueInitialized && _lastReceivedCalIndexTime > _lastSentCalIndexTime)
                    cachedVal = _selectedCalIndex.Value;    //phone owns the value, so use that as the cached value
                else
                    cachedVal = _lastSentCalIndex;          //app owns the value, so its the value the app last sent to the phone

                // Because _lastSentCalIndex starts at -1, the first set of any valid index is
                // always sent.
                if (value != cachedVal)        //dont notify the dolphin of "no-change" updates..
                {
                    _lastSentCalIndexTime = DateTime.Now;
                    _lastSentCalIndex = value;
                    _selectedCalIndex.RequestSetValue(value);
                }
                
            }
        }

        /// <summary>
        /// Records when the device changed the index, for the ownership check in the
        /// SelectedCalibrationIndex setter.
        /// </summary>
        void selectedCalIndex_PropertyChanged(object sender, PropertyChangedEventArgs<int> args)
        {
            //record the time the SCF changes the value.  This is needed to determine ownship of the value (
            //when this last sent value is different from the property value)
            _lastReceivedCalIndexTime = DateTime.Now;
        }

        /// <summary>
        /// Sets the high-exposure setting.
        /// </summary>
        public override double HighExposure
        {
            // Resetting the sent time and index makes the next calibration select be sent even
            // when the index is the same. The device applies the new exposure only when it
            // receives an index.
            set
            {
                //zero the received/sent times b/c exposure can be changed while calibration index is unchanged.  We need
                //to send the updated calindex value to the phone so it will update the exposure time
                _lastSentCalIndexTime = DateTime.MinValue;
                _lastSentCalIndex = -1;
                base.HighExposure = value;
            }
        }
        /// <summary>
        /// Returns true if centration limits are in use..  this can change when a different
        /// glass type is selected.  Null if the hardware doesn't support it.
        /// </summary>
        public bool? ShowCenteringLimit
        {
            get
            {
                if (!_showCenteringLimit.ValueInitialized)
                {
                    bool? displayLimits;
                    _showCenteringLimit.GetValue(WaitTimeOut.Default, out displayLimits);
                }
                // Null when the device answered the read with an error.
                return _showCenteringLimit.ReturnedError ? null : _showCenteringLimit.Value;
            }
            set
            {
                _showCenteringLimit.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// Return the FiberChek's SSID or null if it can't be determined. This is only valid for FACE.
        /// </summary>
        public string SSID
        {
            // Built once and cached. Before that it is attempted only on FiberChek hardware; if
            // the label read fails or the serial is 9 characters or fewer, the result stays null
            // and is tried again on the next get.
            get
            {
                if (_ssid == null && HardwareType == DolphinHardwareType.FiberChek)
                {
                    string serial;
                    if (GetLabel(out serial, 750) && serial != null && serial.Length > 9)
                        _ssid = "FiberChek-" + serial.Substring(0, 5) + "-" + serial.Substring(serial.Length - 4, 4);
                }
                return _ssid;
            }
        }

        #region Connectors, auto calibration, chamfer focus

        /// <summary>
        /// Raised when the unit reports a press of its test or auto-focus button ("BUTTON=flags": bit 0
        /// the test button, bit 1 the auto-focus button).
        /// </summary>
        public event Action<int> TestAutoFocusButtonPressed;

        void testAutoFocusButtonEvent_MessageReceived(int flags)
        {
            var handler = TestAutoFocusButtonPressed;
            if (handler != null)
                handler(flags);
        }

        /// <summary>
        /// The connector definitions stored on the unit: handle to handle ("CONNECTOR MAP" answers the
        /// handles separated by spaces); null when the unit does not answer.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> LoadConnectorMap()
        {
            string response;
            if (!TryGetResponse("CONNECTOR MAP", null, 5000, out response))
                return null;
            return response.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToDictionary(h => h, h => h);
        }

        /// <summary>
        /// Reads one connector definition ("CONNECTOR GET handle"; the answer is "KEY value" items
        /// separated by ';': NAME, FIBERTYPE, ROWS, COLS, ROWSPACINGUM, COLSPACINGUM, FIBERS as one 0/1
        /// per grid cell, row by row).
        /// </summary>
        public SCFConnectorDefinition GetConnector(string handle)
        {
            string response;
            if (!TryGetResponse("CONNECTOR GET", handle, 5000, out response))
                return null;
            var def = new SCFConnectorDefinition { FileHandle = handle };
            foreach (string item in response.Split(';'))
            {
                string[] parts = item.Trim().Split(new[] { ' ' }, 2);
                string value = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                switch (parts[0].ToUpperInvariant())
                {
                    case "NAME": def.Name = value; break;
                    case "FIBERTYPE": def.FiberType = value; break;
                    case "ROWS": def.RowCount = MiscUtils.TryParseInt(value, 0); break;
                    case "COLS": def.ColumnCount = MiscUtils.TryParseInt(value, 0); break;
                    case "ROWSPACINGUM": def.RowSpacingUM = MiscUtils.TryParseDouble(value, 0); break;
                    case "COLSPACINGUM": def.ColumnSpacingUM = MiscUtils.TryParseDouble(value, 0); break;
                    case "FIBERS":
                        foreach (char c in value)
                            def.Fibers.Add(c == '1');
                        break;
                }
            }
            return def;
        }

        /// <summary>
        /// Stores a connector definition on the unit, over the file of the handle, or as a new file when
        /// the handle is null ("CONNECTOR PUT handle|NEW items", items as GetConnector reads them).
        /// </summary>
        public bool SaveConnector(SCFConnectorDefinition connector, string handle)
        {
            string items = string.Join(";", new[]
            {
                "NAME " + connector.Name,
                "FIBERTYPE " + connector.FiberType,
                "ROWS " + connector.RowCount.ToInvariantString(),
                "COLS " + connector.ColumnCount.ToInvariantString(),
                "ROWSPACINGUM " + connector.RowSpacingUM.ToInvariantString(),
                "COLSPACINGUM " + connector.ColumnSpacingUM.ToInvariantString(),
                "FIBERS " + new string(connector.Fibers.Select(f => f ? '1' : '0').ToArray())
            });
            string response;
            return TryGetResponse("CONNECTOR PUT", (handle ?? "NEW") + " " + items, 5000, out response);
        }

        public bool DeleteConnector(string handle)
        {
            string response;
            return TryGetResponse("CONNECTOR DELETE", handle, 5000, out response);
        }

        /// <summary>
        /// The handle of the connector the unit tests with ("CONNECTOR SELECT"); null when the unit does
        /// not answer.
        /// </summary>
        public string SelectedConnectorHandle
        {
            get
            {
                string handle = null;
                GetSelectedConnectorHandle(ref handle, DEFAULT_TIMEOUT);
                return handle;
            }
            set
            {
                string response;
                TryGetResponse("CONNECTOR SELECT", value, DEFAULT_TIMEOUT, out response);
            }
        }

        public bool GetSelectedConnectorHandle(ref string handle, int timeout)
        {
            string response;
            if (!TryGetResponse("CONNECTOR SELECT", null, timeout, out response))
                return false;
            handle = response;
            return true;
        }

        public bool GetSelectedProfileHandle(ref string handle, int timeout)
        {
            string value;
            if (!_selectedProfileHandle.GetValue(timeout, out value))
                return false;
            handle = value;
            return true;
        }

        /// <summary>
        /// The state of each fiber of the last connector test, one number per grid cell
        /// ("CONNECTOR RESULTS"; values as ConnTestFiberState); empty when there is none.
        /// </summary>
        public int[] LastConnectorTestResults
        {
            get
            {
                string response;
                if (!TryGetResponse("CONNECTOR RESULTS", null, DEFAULT_TIMEOUT, out response))
                    return new int[0];
                return response.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(r => MiscUtils.TryParseInt(r, 0)).ToArray();
            }
        }

        /// <summary>
        /// Tests the fiber at the index of the selected connector ("CONNECTOR TEST index") and gives the
        /// package of the test, as the unit sends it when a test finishes.
        /// </summary>
        public bool GetConnectorFiberTest(int index, out ImportedImagePackage package, int timeout)
        {
            ImportedImagePackage received = null;
            using (var done = new ManualResetEvent(false))
            {
                EventHandler45<ImportedImagePackage> onFinished = (s, p) => { received = p; done.Set(); };
                TestFinished += onFinished;
                try
                {
                    SendCommand("CONNECTOR TEST " + index.ToInvariantString());
                    done.WaitOne(timeout);
                }
                finally
                {
                    TestFinished -= onFinished;
                }
            }
            package = received;
            return package != null;
        }

        public bool GetConnectorImage(out SCFConnectorImage image, int timeout)
        {
            image = null;
            byte[] data;
            if (!GetConnectorImage(out data))
                return false;
            image = SCFConnectorImage.FromBinary(data);
            return true;
        }

        /// <summary>
        /// True when the unit can calibrate itself ("AUTOCAL" is known).
        /// </summary>
        public bool SupportsAutoCal
        {
            get
            {
                if (_supportsAutoCal == null)
                    _supportsAutoCal = IsCommandSupported("AUTOCAL");
                return _supportsAutoCal.Value;
            }
        }
        private bool? _supportsAutoCal;

        public bool IsAutoCalEnabled
        {
            get
            {
                string response;
                return TryGetResponse("AUTOCAL", null, DEFAULT_TIMEOUT, out response) && MiscUtils.EqualsIgnoreCase(response, BoolOnOff.ON.ToString());
            }
            set
            {
                string response;
                TryGetResponse("AUTOCAL", (value ? BoolOnOff.ON : BoolOnOff.OFF).ToString(), DEFAULT_TIMEOUT, out response);
            }
        }

        /// <summary>
        /// Moves the stage along X by a number of motor steps ("PANX PHYSICAL steps").
        /// </summary>
        public void PhysicalPanX(int steps)
        {
            SendCommand("PANX PHYSICAL " + steps.ToInvariantString());
        }

        /// <summary>
        /// Moves the stage along X by a number of steps and lets the unit re-center ("PANX AUTO steps").
        /// </summary>
        public void AutoPanX(int steps)
        {
            SendCommand("PANX AUTO " + steps.ToInvariantString());
        }

        public bool GetAutoFocusCount(out int value)
        {
            string response;
            value = 0;
            return TryGetResponse("AUTOFOCUS COUNT", null, DEFAULT_TIMEOUT, out response) && int.TryParse(response, out value);
        }

        public bool GetFocusMotorStepCount(out long value)
        {
            string response;
            value = 0;
            return TryGetResponse("FOCUSMOTOR STEPCOUNT", null, DEFAULT_TIMEOUT, out response) && long.TryParse(response, out value);
        }

        public bool IsHostBusy
        {
            get { return HostBusy; }
            set { HostBusy = value; }
        }

        /// <summary>
        /// Moves the focus by the chamfer focus offset ("FOCUSMOTOR CHAMFER").
        /// </summary>
        public void ChamferFocusMove()
        {
            SendCommand("FOCUSMOTOR CHAMFER");
        }

        /// <summary>
        /// The focus offset, in motor steps, from the fiber end face to its chamfer ("CHAMFEROFFSET").
        /// </summary>
        public int ChamferFocusOffset
        {
            get
            {
                string response;
                return TryGetResponse("CHAMFEROFFSET", null, DEFAULT_TIMEOUT, out response) ? MiscUtils.TryParseInt(response, 0) : 0;
            }
            set
            {
                string response;
                TryGetResponse("CHAMFEROFFSET", value.ToInvariantString(), DEFAULT_TIMEOUT, out response);
            }
        }

        #endregion
    }
}
