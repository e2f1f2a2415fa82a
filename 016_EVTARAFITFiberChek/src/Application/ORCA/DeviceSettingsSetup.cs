/*
 * Backs a device-settings page for a device and its microscope. The constructor uses the device
 * family, device type and microscope to decide which option groups are supported. Load reads the
 * current values on a thread-pool thread, and the bound properties raise change notifications as
 * values are set. Each loaded value is kept twice, as an editable copy and as a snapshot taken at
 * load. CommitChanges writes back only values that differ from their snapshot, then reports
 * centration, power and chamfer changes to analytics. While the page is loaded and selected, a
 * five-second timer refreshes the device clock, and the clock can also be synchronized on demand.
 */
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class DeviceSettingsSetup : SetupGroup
    {
        #region Fields

        private IMessageBoxService _msgBoxSvc;
        private IOrcaDevice _device;
        /// <summary>
        /// Microscope whose inspection settings are edited. The constructor falls back to the
        /// device's LogicalPCM when none is passed in.
        /// </summary>
        private SCFMicroscope _scfMic;
        private CATActionCommand _syncDateTimeCmd;

        private bool _showCentrationLimit;
        private int? _centrationLimit;
        private bool _showCentrationLimitInit;
        /// <summary>
        /// Each *Init field is a load-time snapshot paired with the editable field above it, and is
        /// read only by the comparisons in CommitChanges.
        /// </summary>
        private int? _centrationLimitInit;

        private AutoOffTime? _autoOffOnBattery;
        private AutoOffTime? _autoOffOnPower;
        private AutoOffTime? _screensaverOnBattery;
        private AutoOffTime? _screensaverOnPower;
        /// <summary>
        /// Load-time snapshot of the power options in fixed slots: 0 auto-off on battery, 1
        /// auto-off on power, 2 screensaver on battery, 3 screensaver on power. A slot keeps the
        /// array's default element when the device reported null for it.
        /// </summary>
        private AutoOffTime[] _initAutoOffs;

        /// <summary>
        /// Polls the device clock every 5000 ms. System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, so UpdateDateTime must not assume the UI thread.
        /// </summary>
        private System.Timers.Timer _dateTimePollTimer;

        private INotificationService _noteSvc;

        /// <summary>
        /// Text shown until the first successful clock read.
        /// </summary>
        private string _deviceDateTime = "NA".Localize();
        private CaptureButtonMode _captureBtnMode;
        private CaptureButtonMode _captureBtnModeInit;

        private bool _inspectOutsideZones;
        private bool _inspectOutsideZonesInit;

        private bool _testOnAutoFocus;
        private bool _testOnAutoFocusInit;
        private bool _autoFocusOnInsert;
        private bool _autoFocusOnInsertInit;

        private int _chamferFocusOffset;
        private int _chamferFocusOffsetInit;

        #endregion


        #region Construction and Destruction

        public DeviceSettingsSetup(IOrcaDevice device, SCFMicroscope scfMic, IEventScope eventScope, IMessageBoxService msgBoxSvc, INotificationService noteSvc, ILoggerFactory loggerFactory)
            : base("Device Settings", eventScope, loggerFactory,
                EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _msgBoxSvc = msgBoxSvc;
            _device = device;
            _noteSvc = noteSvc;
            _scfMic = scfMic == null ? _device.LogicalPCM : scfMic;

            // Date and time are offered whenever a device exists; the microscope settings depend
            // on _scfMic instead.
            SupportsDateTime = _device != null;
            _syncDateTimeCmd = new CATActionCommand(this, "SyncDateTime", SyncDateTimeImpl, loggerFactory.CreateLogger("DateTimeSetup.Command"));

            if (_scfMic != null)
            {
                SupportsCentrationLimit = _scfMic.SupportsCentrationLimits;

                // Capture mode is read here rather than in DoLoad, so its snapshot reflects
                // construction time.
                _captureBtnMode = _captureBtnModeInit = _scfMic.CaptureButtonMode;
                SupportsCaptureMode = _scfMic.SupportsCaptureMode;
                SupportsAutoFocus = _scfMic.SupportsAutoFocus;
            }

            if (device != null)
            {
                var family = device.DeviceFamily;
                // Only these two families get power options. A screenless model keeps auto-off but
                // loses the screensaver.
                if (family == DeviceFamily.EUSBXfp || family == DeviceFamily.EUSBXfp100)
                {
                    SupportsScreensaver = SupportsAutoOff = true;
                    if (device.IsScreenlessViper)
                        SupportsScreensaver = false;
                }
                // Every device counts as having a battery except the stand-alone connector family
                // and the CHF_SCF2 type.
                if (family != DeviceFamily.StandAloneConnector && device.DeviceType != SCFDeviceType.CHF_SCF2)
                    HasBattery = true;
                // The chamfer focus offset is offered for this single device type only.
                SupportsChamferFocusOffset = device.DeviceType == SCFDeviceType.CHF_SCF1_EL_CHAMFER;
            }

            _initAutoOffs = new AutoOffTime[4];
            _dateTimePollTimer = new System.Timers.Timer(5000);
            _dateTimePollTimer.Elapsed += dateTimePollTimer_Elapsed;
            // Nothing is read from the device until Load is called; until loading starts,
            // OnIsSelectedChanged and CommitChanges do nothing.
            IsLoaded = false;
        }

        private void dateTimePollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateDateTime();
        }
        #endregion


        #region SetupGroup Impl

        /// <summary>
        /// Starts or stops clock polling as the page is selected or deselected, but only once
        /// loading has begun. On selection the first read is queued to the thread pool so the
        /// caller does not wait on the device, and the timer covers later reads.
        /// </summary>
        protected override void OnIsSelectedChanged()
        {
            if (IsLoaded || IsLoading)
            {
                if (SupportsDateTime)
                {
                    if (IsSelected)
                    {
                        ThreadPool.QueueUserWorkItem((_) =>
                        {
                            UpdateDateTime();
                        });
                        _dateTimePollTimer.Start();
                    }
                    else
                    {
                        _dateTimePollTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// IsLoading is set before DoLoad is queued so that selection changes during the load
        /// already start polling. The early return makes calls after a finished load do nothing.
        /// </summary>
        public override void Load()
        {
            if (IsLoaded)
                return;

            IsLoading = true;
            ThreadPool.QueueUserWorkItem((_) =>
                {
                    DoLoad();
                });
        }

        /// <summary>
        /// Runs on a thread-pool thread. Reads every supported setting into both its editable
        /// property and its snapshot, and the properties raise change notifications as they are
        /// set. Polling starts here whether or not the page is selected.
        /// </summary>
        private void DoLoad()
        {
            if (SupportsDateTime)
            {
                UpdateDateTime();
                _dateTimePollTimer.Start();
            }

            if (SupportsCentrationLimit)
            {
                // IsLoaded is still false here, so the CentrationLimit setter does not force
                // ShowCentrationLimit on. The flag is then taken from the device, with null read
                // as false.
                CentrationLimit = _centrationLimitInit = _scfMic.MinCentrationUM;
                ShowCentrationLimit = _showCentrationLimitInit = _scfMic.ShowCenteringLimit ?? false;
            }

            AutoOffTime? time = null;
            if (SupportsAutoOff)
            {
                // auto off when on battery
                time = _device.AutoOffOnBattery;
                // A null reading leaves both the property and its snapshot slot unchanged; the
                // same holds for the three readings below.
                if (time != null)
                    AutoOffOnBattery = _initAutoOffs[0] = (AutoOffTime)time;

                // auto off when on power
                time = _device.AutoOffOnPower;
                if (time != null)
                    AutoOffOnPower = _initAutoOffs[1] = (AutoOffTime)time;
            }

            if (SupportsScreensaver)
            {
                // screensaver when on battery
                time = _device.ScreensaverOnBattery;
                if (time != null)
                    ScreensaverOnBattery = _initAutoOffs[2] = (AutoOffTime)time;

                // screensaver when on power
                time = _device.ScreensaverOnPower;
                if (time != null)
                    ScreensaverOnPower = _initAutoOffs[3] = (AutoOffTime)time;
            }

            if (_scfMic != null)
            {
                // Inspect-outside-zones is loaded whenever a microscope exists, with no support
                // flag checked.
                InspectOutsideZones = _inspectOutsideZonesInit = _scfMic.InspectOutsideZones;
                if (SupportsAutoFocus)
                {
                    TestOnAutoFocus = _testOnAutoFocusInit = _scfMic.TestOnAutoFocus;
                    AutoFocusOnInsert = _autoFocusOnInsertInit = _scfMic.AutoFocusOnInsert;
                }
            }

            if (SupportsChamferFocusOffset && _scfMic != null)
            {
                ChamferFocusOffset = _chamferFocusOffsetInit = _scfMic.ChamferFocusOffset;
            }
            
            // IsLoaded is set before IsLoading is cleared, so once loading has begun
            // OnIsSelectedChanged never sees both false.
            IsLoaded = true;
            IsLoading = false;
        }

        /// <summary>
        /// DateTime.MinValue counts as a failed read and keeps the previous text. Formatting uses
        /// the main thread's culture because this runs on timer and thread-pool threads.
        /// </summary>
        private void UpdateDateTime()
        {
            if (_device != null)
            {
                var devDateTime = _device.CurrentDateTime;
                if (devDateTime != DateTime.MinValue)
                {
                    CurrentDateTime = devDateTime.ToString(MainThread.CurrentCulture);
                }
            }
        }

        #endregion


        #region Date & Time

        public bool SupportsDateTime { get; private set; }

        public string CurrentDateTime
        {
            get { return _deviceDateTime; }
            private set
            {
                // Notifies only when the text actually changes.
                if (_deviceDateTime != value)
                {
                    _deviceDateTime = value;
                    NotifyPropertyChanged("CurrentDateTime");
                }
            }
        }

        public ICATCommand SyncDateTime
        {
            get { return _syncDateTimeCmd; }
        }

        /// <summary>
        /// Stops polling during the sync so a timer read cannot overwrite the result. It then
        /// compares the clock read back with the local time taken just before syncing. Duration
        /// makes the check symmetric: a start of 10:00:00 and a readback of 10:00:03 give 3 s and
        /// success, while a readback of 09:59:45 gives 15 s and failure. Polling resumes only if
        /// the page is still selected and loaded.
        /// </summary>
        private void SyncDateTimeImpl()
        {
            if (_device != null)
            {
                var success = false;

                PseudoWaitHandle.RunAndWait(() =>
                {
                    // The busy indicator is dismissed inside the same block once the readback is
                    // done, before the result message box is shown.
                    var busy = _noteSvc.PostBusyItem("SCFSyncDateTime", "");

                    _dateTimePollTimer.Stop();
                    DateTime beginSync = DateTime.Now;
                    _device.SyncDateTime();
                    var currDateTime = _device.CurrentDateTime;
                    var delta = currDateTime - beginSync;
                    success = delta.Duration().TotalSeconds < 10.0; // 10 seconds is imprecise measure of success here
                    CurrentDateTime = currDateTime.ToString();

                    busy.Dismiss();

                    if (IsSelected && IsLoaded)
                        _dateTimePollTimer.Start();
                });

                if (success)
                    _msgBoxSvc.Show("Synchronization successful.".Localize());
                else
                    _msgBoxSvc.Show("Synchronization failed.".Localize(), MessageBoxResponse.Ok, MessageBoxType.Error);

                // The empty catch swallows analytics failures so they cannot affect the sync
                // result already shown.
                try
                {
                    var dict = new Dictionary<string, string>();
                    dict.Add("dev", _device.DisplayName);
                    dict.Add("success", success.ToString());
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Sync Date Time", dict);
                }
                catch { }
            }
        }

        #endregion


        #region Centration Limits

        public bool SupportsCentrationLimit { get; private set; }

        public bool ShowCentrationLimit
        {
            get { return _showCentrationLimit; }
            set
            {
                if (_showCentrationLimit != value)
                {
                    _showCentrationLimit = value;
                    NotifyPropertyChanged("ShowCentrationLimit");
                }
            }
        }

        public int? CentrationLimit
        {
            get { return _centrationLimit; }
            set
            {
                if (_centrationLimit != value)
                {
                    _centrationLimit = value;
                    NotifyPropertyChanged("CentrationLimit");

                    // After load, entering a positive limit turns the display flag on; for
                    // example, setting 5 shows it. Null or 0 leaves the flag as it is, so clearing
                    // the limit never hides it.
                    if (IsLoaded && _centrationLimit != null && _centrationLimit > 0)
                    {
                        ShowCentrationLimit = true;
                    }
                }
            }
        }

        #endregion


        #region Power Options

        public bool SupportsAutoOff { get; private set; }
        public bool SupportsScreensaver { get; private set; }
        public bool HasBattery { get; private set; }
        /// <summary>
        /// True when at least one of the two power option groups is supported.
        /// </summary>
        public bool SupportsPowerOptions { get { return SupportsAutoOff || SupportsScreensaver; } }

        public AutoOffTime? AutoOffOnBattery
        {
            get { return _autoOffOnBattery; }
            set
            {
                if (_autoOffOnBattery != value)
                {
                    _autoOffOnBattery = value;
                    NotifyPropertyChanged("AutoOffOnBattery");
                }
            }
        }

        public AutoOffTime? AutoOffOnPower
        {
            get { return _autoOffOnPower; }
            set
            {
                if (_autoOffOnPower != value)
                {
                    _autoOffOnPower = value;
                    NotifyPropertyChanged("AutoOffOnPower");
                }
            }
        }

        public AutoOffTime? ScreensaverOnBattery
        {
            get { return _screensaverOnBattery; }
            set
            {
                if (_screensaverOnBattery != value)
                {
                    _screensaverOnBattery = value;
                    NotifyPropertyChanged("ScreensaverOnBattery");
                }
            }
        }

        public AutoOffTime? ScreensaverOnPower
        {
            get { return _screensaverOnPower; }
            set
            {
                if (_screensaverOnPower != value)
                {
                    _screensaverOnPower = value;
                    NotifyPropertyChanged("ScreensaverOnPower");
                }
            }
        }

        #endregion


        #region Capture Mode

        public bool SupportsCaptureMode { get; private set; }

        public CaptureButtonMode CaptureButtonMode
        {
            get { return _captureBtnMode; }
            set
            {
                if (_captureBtnMode != value)
                {
                    _captureBtnMode = value;
                    NotifyPropertyChanged("CaptureButtonMode");
                }
            }
        }

        #endregion


        #region DirectView Settings

        /// <summary>
        /// Always true, so this option is offered for every device.
        /// </summary>
        public bool SupportsInspectOutsideZones { get { return true; } }
        public bool InspectOutsideZones
        {
            get { return _inspectOutsideZones; }
            set
            {
                if (_inspectOutsideZones != value)
                {
                    _inspectOutsideZones = value;
                    NotifyPropertyChanged("InspectOutsideZones");
                }
            }
        }

        #endregion

        #region Autofocus Settings
        public bool SupportsAutoFocus { get; private set; }

        public bool TestOnAutoFocus
        {
            get { return _testOnAutoFocus; }
            set
            {
                if (_testOnAutoFocus != value)
                {
                    _testOnAutoFocus = value;
                    NotifyPropertyChanged("TestOnAutoFocus");
                }
            }
        }

        public bool AutoFocusOnInsert
        {
            get { return _autoFocusOnInsert; }
            set
            {
                if (_autoFocusOnInsert != value)
                {
                    _autoFocusOnInsert = value;
                    NotifyPropertyChanged("AutoFocusOnInsert");
                }
            }
        }
        #endregion

        #region Chamfer Focus
        public bool SupportsChamferFocusOffset { get; private set; }

        public int ChamferFocusOffset
        {
            get { return _chamferFocusOffset; }
            set
            {
                if (_chamferFocusOffset != value)
                {
                    _chamferFocusOffset = value;
                    NotifyPropertyChanged("ChamferFocusOffset");
                }
            }
        }
        #endregion
        #region SetupGroup Impl

        /// <summary>
        /// Does nothing before load, so unread defaults are never written. Each supported setting
        /// is compared with its load-time snapshot and written only when it differs, and the
        /// snapshots are not updated here. Flags set along the way decide which analytics events
        /// follow.
        /// </summary>
        public override void CommitChanges()
        {
            if (!IsLoaded)
                return;

            // Set when either centration value changes; it gates the centration analytics event.
            var antiOverride = false;

            if (this.SupportsCentrationLimit)
            {
                if (_showCentrationLimit != _showCentrationLimitInit)
                {
                    antiOverride = true;
                    _scfMic.ShowCenteringLimit = _showCentrationLimit;
                }

                if (_centrationLimit != _centrationLimitInit)
                {
                    antiOverride = true;
                    _scfMic.MinCentrationUM = _centrationLimit;
                }
            }

            var commitPowerOpts = false;
            if (SupportsAutoOff)
            {
                var time = _autoOffOnBattery;
                // Lifted nullable comparison: a null current value counts as different from any
                // value in the slot.
                if (time != _initAutoOffs[0])
                {
                    _device.AutoOffOnBattery = _autoOffOnBattery;
                    commitPowerOpts = true;
                }
                time = _autoOffOnPower;
                if (time != _initAutoOffs[1])
                {
                    _device.AutoOffOnPower = _autoOffOnPower;
                    commitPowerOpts = true;
                }
            }

            if (SupportsScreensaver)
            {
                var time = _screensaverOnBattery;
                if (time != _initAutoOffs[2])
                {
                    _device.ScreensaverOnBattery = _screensaverOnBattery;
                    commitPowerOpts = true;
                }
                time = _screensaverOnPower;
                if (time != _initAutoOffs[3])
                {
                    _device.ScreensaverOnPower = _screensaverOnPower;
                    commitPowerOpts = true;
                }
            }

            if (_scfMic != null)
            {
                // Capture mode and inspect-outside-zones are written whenever a microscope exists,
                // with no support flag checked.
                if (_captureBtnMode != _captureBtnModeInit)
                {
                    _scfMic.CaptureButtonMode = _captureBtnMode;
                }

                if (_inspectOutsideZones != _inspectOutsideZonesInit)
                {
                    _scfMic.InspectOutsideZones = _inspectOutsideZones;
                }

                if (SupportsAutoFocus)
                {
                    if (_testOnAutoFocus != _testOnAutoFocusInit)
                    {
                        _scfMic.TestOnAutoFocus = _testOnAutoFocus;
                    }

                    if (_autoFocusOnInsert != _autoFocusOnInsertInit)
                    {
                        _scfMic.AutoFocusOnInsert = _autoFocusOnInsert;
                    }
                }
            }

            // In this method the flag only gates the chamfer analytics event below.
            var needLastValueReset = false;
            if (SupportsChamferFocusOffset && _scfMic != null && ChamferFocusOffset != _chamferFocusOffsetInit)
            {
                _scfMic.ChamferFocusOffset = ChamferFocusOffset;
                needLastValueReset = true;
            }

            //
            // track
            //

            if (antiOverride)
            {
                try
                {
                    var dict = new Dictionary<string, string>();
                    var devName = _device.DisplayName;
                    // Display names that begin with this prefix are sent as the prefix alone. Null
                    // limits below are sent as "none".
                    if (devName.StartsWith("FiberChek")) { devName = "FiberChek"; }
                    dict.Add("dev", devName);
                    dict.Add("val0", _centrationLimitInit != null ? _centrationLimitInit.ToInvariantString() : "none");
                    dict.Add("val1", _centrationLimit != null ? _centrationLimit.ToInvariantString() : "none");
                    dict.Add("show0", _showCentrationLimitInit ? "1" : "0");
                    dict.Add("show1", _showCentrationLimit ? "1" : "0");
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Change Centration Limit", dict);
                }
                catch { }
            }

            if (commitPowerOpts)
            {
                try
                {
                    var dict = new Dictionary<string, string>();
                    var devName = _device.DisplayName;
                    if (devName.StartsWith("FiberChek")) { devName = "FiberChek"; }
                    dict.Add("dev", devName);
                    if (SupportsAutoOff)
                    {
                        dict.Add("AOB0", ((int)_initAutoOffs[0]).ToInvariantString());
                        // .Value throws if the current setting is null, and the empty catch then
                        // drops the whole power event.
                        dict.Add("AOB1", ((int)_autoOffOnBattery.Value).ToInvariantString());
                        dict.Add("AOP0", ((int)_initAutoOffs[1]).ToInvariantString());
                        dict.Add("AOP1", ((int)_autoOffOnPower.Value).ToInvariantString());
                    }
                    if (SupportsScreensaver)
                    {
                        dict.Add("SSB0", ((int)_initAutoOffs[2]).ToInvariantString());
                        dict.Add("SSB1", ((int)_screensaverOnBattery.Value).ToInvariantString());
                        dict.Add("SSP0", ((int)_initAutoOffs[3]).ToInvariantString());
                        dict.Add("SSP1", ((int)_screensaverOnPower.Value).ToInvariantString());
                    }
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Change Power Settings", dict);
                }
                catch { }
            }

            if (needLastValueReset)
            {
                try
                {
                    var dict = new Dictionary<string, string>();
                    dict.Add("val0", _chamferFocusOffsetInit.ToInvariantString());
                    dict.Add("val1", _chamferFocusOffset.ToInvariantString());
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Change Chamfer Focus Offset", dict);
                }
                catch { }
            }
        }

        #endregion

        /// <summary>
        /// Stops the timer before disposing it and clears the field so that a second call skips the
        /// block.
        /// </summary>
        protected override void DoDispose()
        {
            if (_dateTimePollTimer != null)
            {
                _dateTimePollTimer.Stop();
                _dateTimePollTimer.Dispose();
                _dateTimePollTimer = null;
            }
        }
    }
}
