/*
 * Builds the general device setup page for an optical power meter. At construction it copies the
 * device's stored wavelengths and threshold into local editable state. The UI or the automation
 * interface then edits that copy, and CommitChanges writes the differences back to the device and
 * logs analytics events for what changed. ValidateInputs reports an empty list, or one longer than
 * the device's capacity, through ValidationFailed. PowerChek devices get a wider wavelength range
 * and the screen calibration and reset commands. ReadingsLoggedEventArgs carries a logged record,
 * optional formatted values and notes.
 */
using System;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SCF = EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Automation.OPM;
using MessageBoxResponse = EVTARA.FIT.Applications.MessageBoxResponse;
using MessageBoxType = EVTARA.FIT.Applications.MessageBoxType;

namespace EVTARA.FIT.FiberChek.Application.OPM {
    public class ReadingsLoggedEventArgs {
        public ReadingsLoggedEventArgs(OPMRecord readingValues, FormattedReadingValue formattedReadings, string notes) {
            ReadingValues = readingValues;
            FormattedReadingValues = formattedReadings;
            Notes = notes;
        }

        /// <summary>
        /// This overload leaves FormattedReadingValues null; its public setter lets it be filled in
        /// afterwards.
        /// </summary>
        public ReadingsLoggedEventArgs(OPMRecord readingValues, string notes) {
            ReadingValues = readingValues;
            Notes = notes;
        }

        public OPMRecord ReadingValues { get; private set; }
        public FormattedReadingValue FormattedReadingValues { get; set; }
        public string Notes { get; private set; }
    }

    public class GeneralSetup : SetupGroup, IValidateInputs, IOPMDeviceConfiguration {
        IOPMDevice _device;
        ObservableProperty<double> _thresholdProp;
        IMessageBoxService _msgBoxSvc;
        /// <summary>
        /// Captured once at construction so CommitChanges can tell whether the threshold was edited
        /// and log the old and new values.
        /// </summary>
        double _originalThreshold;
        CATActionCommand _startScreenCalCmd, _resetDeviceCmd;

        /// <summary>
        /// Both views are created lazily on first access through the IOPMDeviceConfiguration
        /// members and then reused.
        /// </summary>
        IImmutableArray<int> _defaultWaves;
        ReadOnlyObservableCollection<int> _availableWaves;

        public GeneralSetup(
            IOPMDevice device,
            IEventScope eventScope,
            IMessageBoxService msgBoxSvc,
            ILoggerFactory loggerFactory)
            : base((LocalizedString)"General", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName()) {
            _device = device;
            DefaultWavelengths = OPMDeviceHost.DefaultWavelengths;
            // A copy, so edits stay local until CommitChanges diffs it against the device's own
            // list.
            StoredWavelengths = new ObservableCollection<int>(_device.StoredWavelengths);
            // Changes raise events through this class's NotifyPropertyChanged override, so every
            // Threshold change also raises PowerThreshold.
            _thresholdProp = new ObservableProperty<double>(this, "Threshold", NotifyPropertyChanged);
            _thresholdProp.Value = this._device.Threshold;
            _originalThreshold = _thresholdProp.Value;
            _msgBoxSvc = msgBoxSvc;
            // PowerChek devices expose 750–1700, other devices 800–1650; these are only published
            // as properties, and AddWavelength checks its own fixed 780–1800 range.
            if (_device is IPowerChekDevice) {
                MinAllowableWavelength = 750;
                MaxAllowableWavelength = 1700;
            } else {
                MinAllowableWavelength = 800;
                MaxAllowableWavelength = 1650;
            }
            _startScreenCalCmd = new CATActionCommand(this, "StartScreenCalibration", StartScreenCalImpl);
            // Both commands are marked supported only for PowerChek devices, and their handlers
            // also re-check the device type before acting.
            _startScreenCalCmd.IsSupportedStrategy.BaseValue = _device is IPowerChekDevice;
            _resetDeviceCmd = new CATActionCommand(this, "ResetDevice", ResetDeviceImpl);
            _resetDeviceCmd.IsSupportedStrategy.BaseValue = _device is IPowerChekDevice;
        }

        public int MinAllowableWavelength { get; private set; }
        public int MaxAllowableWavelength { get; private set; }
        public ObservableCollection<int> StoredWavelengths { get; private set; }
        public ReadOnlyCollection<int> DefaultWavelengths { get; private set; }
        public bool ShowThresholdEditor {
            get {
                // The threshold editor is hidden only for OLPsx devices.
                return _device.DeviceType != DeviceType.OLPsx;
            }
        }
        public double Threshold {
            get {
                return _thresholdProp.Value;
            }
            set {
                _thresholdProp.Value = value;
            }
        }

        public ICATCommand StartScreenCalibration {
            get {
                return _startScreenCalCmd;
            }
        }

        void StartScreenCalImpl() {
            IPowerChekDevice pckDevice = _device as IPowerChekDevice;
            if (pckDevice != null) {
                // Calibration is started synchronously through ExecuteNow before the message box
                // is shown.
                pckDevice.StartScreenCalibration.ExecuteNow();
                _msgBoxSvc.Show("ScreenCalMessage".Localize());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "PowerChek Start Screen Calibration", "", false);
            }
        }

        public ICATCommand ResetDevice {
            get {
                return _resetDeviceCmd;
            }
        }

        void ResetDeviceImpl() {
            IPowerChekDevice pckDevice = _device as IPowerChekDevice;
            // Nothing happens unless the device is a PowerChek and the user answers Yes.
            if (pckDevice != null &&
                (_msgBoxSvc.Show("ConfirmRestartDevice".Localize(), MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Question) == MessageBoxResponse.Yes)) {
                // Closes the enclosing setup window when this group has one, otherwise this group
                // itself, passing false.
                if (this.Parent != null) {
                    this.Parent.Close.Execute(false);
                } else {
                    this.Close.Execute(false);
                }
                // The reset is queued through the thread marshaller rather than run inline in the
                // close path.
                ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(new Action(() => {
                    pckDevice.Reset();
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "PowerChek Reset Device", "", false);
                }));
            }
        }

        public override void CommitChanges() {
            // Set differences in both directions: with the device holding {850, 1300} and the edit
            // {850, 1310, 1550}, addList is {1310, 1550} and removeList is {1300}; Except also
            // collapses duplicates.
            int[] addList = StoredWavelengths.Except(_device.StoredWavelengths).ToArray();
            int[] removeList = _device.StoredWavelengths.Except(StoredWavelengths).ToArray();
            Logger.Debug("User added: " + string.Join(", ", addList.Select(i => i.ToString()).ToArray()));
            Logger.Debug("User removed: " + string.Join(", ", removeList.Select(i => i.ToString()).ToArray()));
            // Removals are sent before additions; the threshold is sent on every commit, even when
            // unchanged.
            _device.RemoveStoredWavelengths.Execute(removeList);
            _device.AddStoredWavelengths.Execute(addList);
            _device.SetThreshold.Execute(Threshold);

            // Only counts are logged, and only when the wavelength list actually changed.
            if (addList.Length != 0 || removeList.Length != 0) {
                var data = new Dictionary<string, string> {
                    { "opm", _device.DisplayName },
                    { "add", addList.Length.ToInvariantString() },
                    { "rem", removeList.Length.ToInvariantString() }
                };
                ActivityMonitor.Instance.TrackEvent("Device Setup", "OPM Edit Wavelength", data, false);
            }
            // Exact double comparison against the construction-time value; both values are logged
            // with two decimals in invariant culture.
            if (_originalThreshold != Threshold) {
                var data = new Dictionary<string, string> {
                    { "opm", _device.DisplayName },
                    { "val0", string.Format(CultureInfo.InvariantCulture, "{0:f2}", _originalThreshold) },
                    { "val1", string.Format(CultureInfo.InvariantCulture, "{0:f2}", Threshold) }
                };
                ActivityMonitor.Instance.TrackEvent("Device Setup", "OPM Change Threshold", data, false);
            }
        }

        #region IValidateInputs Members

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        /// <summary>
        /// Only the first failing rule is reported, and false is returned even when nobody handles
        /// ValidationFailed.
        /// </summary>
        public bool ValidateInputs() {
            bool rt = true;
            if (StoredWavelengths.Count == 0) {
                string message = "ZeroStoredWavelengthsError".Localize();
                rt = false;
                if (ValidationFailed != null) {
                    ValidationFailed(this, new ValidationFailedEventArgs("StoredWavelengths.Count", message));
                }
            } else if (StoredWavelengths.Count > _device.MaxAllowableStoredWavelengths) {
                rt = false;
                if (ValidationFailed != null) {
                    ValidationFailed(this, new ValidationFailedEventArgs("StoredWavelengths.Count",
                        "MaxStoredWavelengthError".Localize().FormatAux(_device.MaxAllowableStoredWavelengths)));
                }
            }
            return rt;
        }

        #endregion

        protected override void NotifyPropertyChanged(string propertyName) {
            base.NotifyPropertyChanged(propertyName);
            if (propertyName == "Threshold") {
                base.NotifyPropertyChanged("PowerThreshold");
            }
        }

        #region IOPMDeviceConfiguration Members

        /// <summary>
        /// Built once from DefaultWavelengths and cached; later changes to that collection are not
        /// picked up.
        /// </summary>
        IImmutableArray<int> IOPMDeviceConfiguration.DefaultWavelengths {
            get {
                if (_defaultWaves == null) {
                    _defaultWaves = new ImmutableArray<int>(DefaultWavelengths);
                }
                return _defaultWaves;
            }
        }

        public ReadOnlyObservableCollection<int> AvailableWavelengths {
            get {
                if (_availableWaves == null) {
                    // Wraps StoredWavelengths rather than copying it, so automation clients see
                    // later edits live.
                    _availableWaves = new ReadOnlyObservableCollection<int>(this.StoredWavelengths);
                }
                return _availableWaves;
            }
        }

        public void AddWavelength(int wavelength) {
            // The call is recorded before the range check, so rejected values are counted as well.
            AutomationUstats.RecordAPICall(wavelength);
            if (wavelength < 780 || wavelength > 1800) {
                throw new ArgumentOutOfRangeException("wavelength", "The wavelength must be between 780 and 1800, inclusive.");
            }
            StoredWavelengths.SortedInsert(wavelength);
        }

        public void RemoveWavelength(int wavelength) {
            AutomationUstats.RecordAPICall(wavelength);
            // Removing a value that is not in the list does nothing.
            StoredWavelengths.Remove(wavelength);
        }

        public void SetAvailableWavelengths(IEnumerable<int> newWavelengths) {
            AutomationUstats.RecordAPICall();
            // Replaces the whole list with the new values in ascending order; duplicates are kept,
            // and no range check is applied here.
            StoredWavelengths.Clear();
            foreach (int wl in newWavelengths.OrderBy(i=>i)) {
                StoredWavelengths.Add(wl);
            }
        }

        public int WavelengthsCapacity {
            get { return _device.MaxAllowableStoredWavelengths; }
        }

        public double PowerThreshold {
            get {
                return this.Threshold;
            }
            set {
                AutomationUstats.RecordAPICall(value);
                // The range check applies only to this automation setter; the Threshold setter
                // used by the UI has none.
                if (value < -99.99 || value > 99.99) {
                    throw new ArgumentOutOfRangeException("value", "The value must be between -99.99 and 99.99, inclusive.");
                }
                this.Threshold = value;
            }
        }

        #endregion
    }
}
