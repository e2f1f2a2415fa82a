/*
 * Exposes the application's optical power meter manager to automation clients as a remotable
 * object, with notifications sent through both PropertyChanged and PropertyChangedRemote. The
 * constructor wraps each available meter in an OPMDeviceImpl. It creates observable properties
 * that raise both events, and binds units, auto-wavelength mode, reading interval and the
 * commands' CanExecute states one way from the manager. When the selected meter changes,
 * OnSelectedOPMChanged moves a subscription to that meter's property changes, and
 * curOPM_PropertyChanged turns raw reading values into CurrentReading, its type, frequency and
 * wavelength. Most setters do not store a value; they execute the meter's command and let the
 * application push the result back through the bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using USBPowerMeter = EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Analytics;


namespace EVTARA.FIT.FiberChek.Automation.OPM
{
    /// <summary>
    /// API wrapper for <see cref="IOPMModule"/>.
    /// </summary>
    public class OPMModuleImpl : MarshalByRefObject, IOPMModule, INotifyPropertyChanged, INotifyPropertyChangedRemote
    {
        /// <summary>
        /// Resolves the device manager and is handed to each OPMDeviceImpl wrapper the binder
        /// creates.
        /// </summary>
        private IUnityContainer _container;
        private IOPMDeviceManager _deviceMgr;

        /// <summary>
        /// Mirrors the manager's AvailableOPMs, creating a new OPMDeviceImpl for each application
        /// device; GetWrapper searches this list to map a selection to its wrapper.
        /// </summary>
        private ReadOnlyObservableCollectionBinder<Application.OPM.IOPMDevice, IOPMDevice> _availableOPMs;
        /// <summary>
        /// Identity binder whose source is swapped to the current meter's StoredWavelengths, or set
        /// to null, in OnSelectedOPMChanged.
        /// </summary>
        private ReadOnlyObservableCollectionBinder<int, int> _availableWavelengths;

        /// <summary>
        /// Each observable property below raises NotifyPropertyChanged under the public property
        /// name it was created with, so one assignment reaches clients of both events.
        /// </summary>
        private ObservableProperty<IOPMDevice> _selectedOPMProp;
        private ObservableProperty<double> _currentReadingProp;
        private ObservableProperty<int> _frequencyProp;
        private ObservableProperty<OPMReadingValueType> _readingTypeProp;
        private ObservableProperty<OPMPowerUnits> _unitsProp;
        private ObservableProperty<int> _wavelengthProp;
        private ObservableProperty<bool> _isAutoWavelengthModeProp;
        private ObservableProperty<double> _readingIntervalProp;
        private ObservableProperty<IFormattedOPMReading> _formattedReadingProp;

        /// <summary>
        /// Mirror the CanExecute state of application commands; some are also forced to false in
        /// OnSelectedOPMChanged when no meter is selected.
        /// </summary>
        private ObservableProperty<bool> _canSetSelectedOPM;
        private ObservableProperty<bool> _canSetUnits;
        private ObservableProperty<bool> _canSetWavelength;
        private ObservableProperty<bool> _canSetAutoWavelengthMode;
        private ObservableProperty<bool> _canSetReference;
        private ObservableProperty<bool> _canLogCurrentReading;
        private ObservableProperty<bool> _canStartReadings;
        private ObservableProperty<bool> _canStopReadings;

        /// <summary>
        /// Wrapper whose Source currently has curOPM_PropertyChanged attached; kept so the handler
        /// can be detached when the selection changes.
        /// </summary>
        private OPMDeviceImpl _currentDevice;

        /// <summary>
        /// Notice that we have to implement both <see cref="INotifyPropertyChanged"/> and
        /// <see cref="INotifyPropertyChangedRemote"/>. This is because the Automation API
        /// client may want to attach to either property change notification mechanisms.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<RemotePropertyChangedEventArgs> PropertyChangedRemote;
        /// <summary>
        /// The two checks are separate, so a client attached to only one mechanism is still
        /// notified; the remote event is raised through EventHelper with the field passed by ref.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (PropertyChangedRemote != null)
                EventHelper.Raise(ref PropertyChangedRemote, this, new RemotePropertyChangedEventArgs(propertyName));
        }


        public OPMModuleImpl(IUnityContainer container)
        {
            _container = container;
            // Resolved first because the binders and bindings below all read from the manager.
            _deviceMgr = _container.Resolve<IOPMDeviceManager>();

            _availableOPMs = new ReadOnlyObservableCollectionBinder<Application.OPM.IOPMDevice, IOPMDevice>(
                _deviceMgr.AvailableOPMs, d => new OPMDeviceImpl(d, _container));
            _availableWavelengths = new ReadOnlyObservableCollectionBinder<int, int>(i => i);

            // Current is null when not running inside a WPF application, and then no dispatcher is
            // assigned to the binders here.
            if (System.Windows.Application.Current != null)
            {
                _availableOPMs.Dispatcher = System.Windows.Application.Current.Dispatcher;
                _availableWavelengths.Dispatcher = System.Windows.Application.Current.Dispatcher;
            }

            // Bind on domain model and send notification
            _currentReadingProp = new ObservableProperty<double>(this, "CurrentReading", NotifyPropertyChanged);
            _frequencyProp = new ObservableProperty<int>(this, "CurrentFrequency", NotifyPropertyChanged);
            _unitsProp = new ObservableProperty<OPMPowerUnits>(this, "Units", NotifyPropertyChanged);
            _readingTypeProp = new ObservableProperty<OPMReadingValueType>(
                this, "CurrentReadingType", NotifyPropertyChanged);
            _wavelengthProp = new ObservableProperty<int>(this, "Wavelength", NotifyPropertyChanged);
            _isAutoWavelengthModeProp = new ObservableProperty<bool>(
                this, "IsAutoWavelengthMode", NotifyPropertyChanged);
            _readingIntervalProp = new ObservableProperty<double>(
                this, "ReadingInterval", NotifyPropertyChanged);
            _formattedReadingProp = new ObservableProperty<IFormattedOPMReading>(
                this, "CurrentFormattedReading", NotifyPropertyChanged);

            // Bind "settable" properties. The automation implementation binds the value up to
            // FCFP to replicate how the user interaction works. The app will apply the setting to the
            // device if possible, and push the value back down to all of its consumers (including automation)
            // so that everyone is in sync.
            PropertyBinder.Bind(this, _unitsProp, "Value", _deviceMgr, "SelectedOPM.Units", PropertyBinderMode.OneWay,
                null, v => v != null ? (OPMPowerUnits)v : _unitsProp.Value);
            // The Units binding above keeps the last value when the source gives null; this
            // binding and the next pass no converter.
            PropertyBinder.Bind(this, _isAutoWavelengthModeProp, "Value", _deviceMgr, "SelectedOPM.IsAutoWavelengthMode", 
                PropertyBinderMode.OneWay);
            PropertyBinder.Bind(this, _readingIntervalProp, "Value", _deviceMgr, "SelectedOPM.ReadingInterval", PropertyBinderMode.OneWay);
            // ReadingInterval is the one value stored locally: the public setter writes
            // _readingIntervalProp and this handler forwards it to the selected meter. A value
            // arriving through the binding also passes through here and is written back to the
            // meter.
            _readingIntervalProp.Cast<INotifyPropertyChanged>().PropertyChanged += delegate
                {
                    // With no selected meter the new interval stays only in the local property.
                    if (_deviceMgr.SelectedOPM != null)
                        _deviceMgr.SelectedOPM.ReadingInterval = _readingIntervalProp.Value;
                };

            // "Can" properties
            _canSetSelectedOPM = new ObservableProperty<bool>(this, "CanSetSelectedOPM", NotifyPropertyChanged);
            _canSetUnits = new ObservableProperty<bool>(this, "CanSetUnits", NotifyPropertyChanged);
            _canSetWavelength = new ObservableProperty<bool>(this, "CanSetWavelength", NotifyPropertyChanged);
            _canSetAutoWavelengthMode = new ObservableProperty<bool>(this, "CanSetAutoWavelengthMode", NotifyPropertyChanged);
            _canSetReference = new ObservableProperty<bool>(this, "CanSetReference", NotifyPropertyChanged);
            _canLogCurrentReading = new ObservableProperty<bool>(this, "CanLogCurrentReading", NotifyPropertyChanged);
            _canStartReadings = new ObservableProperty<bool>(this, "CanStartReadings", NotifyPropertyChanged);
            _canStopReadings = new ObservableProperty<bool>(this, "CanStopReadings", NotifyPropertyChanged);

            // Bound to the manager's own command rather than through SelectedOPM, and not reset in
            // OnSelectedOPMChanged when the selection becomes null.
            PropertyBinder.Bind(this, _canSetSelectedOPM, "Value", _deviceMgr, "SetSelectedOPM.CanExecute", PropertyBinderMode.OneWay);
            PropertyBinder.Bind(this, _canSetUnits, "Value", _deviceMgr, "SelectedOPM.SetUnits.CanExecute", PropertyBinderMode.OneWay);
            PropertyBinder.Bind(this, _canSetWavelength, "Value", _deviceMgr, "SelectedOPM.SetWavelength.CanExecute", PropertyBinderMode.OneWay);
            PropertyBinder.Bind(this, _canSetAutoWavelengthMode, "Value", _deviceMgr, "SelectedOPM.SetIsAutoWavelengthMode.CanExecute", PropertyBinderMode.OneWay);
            PropertyBinder.Bind(this, _canSetReference, "Value", _deviceMgr, "SelectedOPM.SetReference.CanExecute", PropertyBinderMode.OneWay);
            // Reads the logger's command from the manager, so it is independent of which meter is
            // selected.
            PropertyBinder.Bind(this, _canLogCurrentReading, "Value", _deviceMgr, "ReadingsLogger.LogCurrentReading.CanExecute", PropertyBinderMode.OneWay);
            PropertyBinder.Bind(this, _canStartReadings, "Value", _deviceMgr, "SelectedOPM.StartReadings.CanExecute", PropertyBinderMode.OneWay);
            PropertyBinder.Bind(this, _canStopReadings, "Value", _deviceMgr, "SelectedOPM.StopReadings.CanExecute", PropertyBinderMode.OneWay);

            // "Computed" / format conversion properties
            _selectedOPMProp = new ObservableProperty<IOPMDevice>(this, "SelectedOPM", NotifyPropertyChanged);
            // Attached before the binding below is made, so a value the binding writes cannot skip
            // OnSelectedOPMChanged.
            _selectedOPMProp.Cast<INotifyPropertyChanged>().PropertyChanged += OnSelectedOPMChanged;

            // The converter maps the application device to its wrapper; a device not present in
            // AvailableOPMs becomes null.
            PropertyBinder.Bind(this, _selectedOPMProp, "Value", _deviceMgr, "SelectedOPM", PropertyBinderMode.OneWay,
                null, o => GetWrapper((Application.OPM.IOPMDevice)o));
        }

        /// <summary>
        /// Linear search comparing each wrapper's Source by reference; returns null when nothing
        /// matches.
        /// </summary>
        private IOPMDevice GetWrapper(Application.OPM.IOPMDevice device)
        {
            return AvailableOPMs.Cast<OPMDeviceImpl>().FirstOrDefault(d => d.Source == device);
        }

        private void OnSelectedOPMChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the generic event args carry the new wrapper, which is read from NewValue
            // below.
            var args = e as PropertyChangedEventArgs<IOPMDevice>;
            // Unsubscribe from old device
            if (_currentDevice != null)
                _currentDevice.Source.Cast<INotifyPropertyChanged>().PropertyChanged -= curOPM_PropertyChanged;
            // A NewValue that is not an OPMDeviceImpl becomes null and takes the no-meter branch.
            _currentDevice = args.NewValue as OPMDeviceImpl;
            // Subscribe to new device
            if (_currentDevice != null)
            {
                _currentDevice.Source.Cast<INotifyPropertyChanged>().PropertyChanged += curOPM_PropertyChanged;
                // Rebinds StoredWavelengths to the new meter's list.
                _availableWavelengths.Source = _currentDevice.Source.StoredWavelengths;
            }
            else
            {
                // Resets clients to neutral values: no wavelengths, the device-dependent Can flags
                // off, zero reading and frequency, a Value reading type and no formatted reading.
                // Flags bound through the manager itself and the wavelength property are left as
                // they are.
                _availableWavelengths.Source = null;
                _canSetUnits.Value = false;
                _canSetWavelength.Value = false;
                _canSetAutoWavelengthMode.Value = false;
                _canSetReference.Value = false;
                _canStartReadings.Value = false;
                CurrentReading = 0;
                CurrentReadingType = OPMReadingValueType.Value;
                CurrentFrequency = 0;
                CurrentFormattedReading = null;
            }
        }

        /// <summary>
        /// Receives change notifications from the selected meter's application object and copies
        /// the relevant values into this wrapper's properties.
        /// </summary>
        private void curOPM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentReadingValues":
                    {
                        // A null snapshot leaves every reading property unchanged.
                        var readingValues = _currentDevice.Source.CurrentReadingValues;
                        if (readingValues != null)
                        {
                            // Above maps to positive infinity, Below to negative infinity, NaN and
                            // Idle to NaN, so the value orders correctly against finite readings
                            // while CurrentReadingType says why. A type not listed leaves the
                            // reading and its type as they were.
                            switch (readingValues.ReadingType)
                            {
                                case USBPowerMeter.ReadingValueType.Reading:
                                {
                                    // In mW mode, the dBm reading is converted to linear power.
                                    double reading = readingValues.Reading;
                                    // Raw readings are in dBm; with mW units they are turned into
                                    // linear power unless the meter is in reference mode, where
                                    // the raw value is passed on. For example, -10 dBm gives
                                    // 10^(-10/10) = 0.1 mW and 3 dBm gives about 1.995 mW. In
                                    // every other unit the value is passed through unchanged.
                                    if (Units == OPMPowerUnits.mW && !readingValues.IsRefMode)
                                        reading = Math.Pow(10, reading/10);
                                    // Value marks a finite numeric reading.
                                    CurrentReading = reading;
                                    CurrentReadingType = OPMReadingValueType.Value;
                                    break;
                                }
                                case USBPowerMeter.ReadingValueType.Above:
                                    CurrentReading = double.PositiveInfinity;
                                    CurrentReadingType = OPMReadingValueType.Above;
                                    break;
                                case USBPowerMeter.ReadingValueType.Below:
                                    CurrentReading = double.NegativeInfinity;
                                    CurrentReadingType = OPMReadingValueType.Below;
                                    break;
                                case USBPowerMeter.ReadingValueType.NaN:
                                case USBPowerMeter.ReadingValueType.Idle:
                                    CurrentReading = double.NaN;
                                    CurrentReadingType = OPMReadingValueType.NaN;
                                    break;
                            }
                            // Frequency and wavelength are updated for every snapshot, whatever
                            // its type; the wavelength goes straight to the field because the
                            // public Wavelength setter executes a device command instead.
                            CurrentFrequency = readingValues.Frequency;
                            _wavelengthProp.Value = readingValues.Wavelength;
                        }
                    }
                    break;
                case "CurrentFormattedReading":
                    // The formatted strings are copied into a new FormattedOPMReading object, or
                    // empty strings if the meter has none.
                    _formattedReadingProp.Value = GetFormattedOPMReading(_currentDevice.Source.CurrentFormattedReading);
                    break;
            }
        }

        /// <summary>
        /// Copies the four formatted strings into a FormattedOPMReading; a null input gives
        /// all-empty strings, so the result itself is never null.
        /// </summary>
        private static IFormattedOPMReading GetFormattedOPMReading(FormattedReadingValue readingValues)
        {
            string reading = string.Empty;
            string units = string.Empty;
            string wavelength = string.Empty;
            string frequency = string.Empty;
            if (readingValues != null)
            {
                reading = readingValues.Reading;
                units = readingValues.Units;
                wavelength = readingValues.Wavelength;
                frequency = readingValues.Frequency;
            }
            return new FormattedOPMReading(reading, units, wavelength, frequency);
        }

        /// <summary>
        /// The wrapper collection built by _availableOPMs, not the manager's own list.
        /// </summary>
        public ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs
        {
            get { return _availableOPMs.Target; }
        }

        public IOPMDevice SelectedOPM
        {
            get { return _selectedOPMProp.Value; }
            set
            {
                // Switches command dispatch to synchronous so the selection command has run when
                // the setter returns, then restores the caller's previous mode.
                var isAsync = CommandDispatcher.Current.IsAsync;
                CommandDispatcher.Current.IsAsync = false;
                _deviceMgr.SetSelectedOPM.ExecuteNow(value.Cast<OPMDeviceImpl>().Source);
                CommandDispatcher.Current.IsAsync = isAsync;
            }
        }

        /// <summary>
        /// These Can getters record usage with RecordAPICallOnce, while actions and setters use
        /// RecordAPICall.
        /// </summary>
        public bool CanSetSelectedOPM
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canSetSelectedOPM.Value;
            }
        }

        public double CurrentReading
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _currentReadingProp.Value;
            }
            // Written only by the reading handler and the no-meter reset, which raise
            // notifications through the observable property.
            private set { _currentReadingProp.Value = value; }
        }

        public int CurrentFrequency
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _frequencyProp.Value;
            }
            private set { _frequencyProp.Value = value; }
        }

        public OPMReadingValueType CurrentReadingType
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _readingTypeProp.Value;
            }
            private set { _readingTypeProp.Value = value; }
        }

        public IFormattedOPMReading CurrentFormattedReading
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _formattedReadingProp.Value;
            }
            private set { _formattedReadingProp.Value = value; }
        }

        /// <summary>
        /// The getter returns the value pushed back from the selected meter; the setter only asks
        /// the meter to change. With a direct numeric cast, OPMPowerUnits and PowerUnits must keep
        /// matching numeric values.
        /// </summary>
        public OPMPowerUnits Units
        {
            get { return _unitsProp.Value; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                // With no current meter the request is recorded but otherwise ignored, and Units
                // keeps its old value.
                if (_currentDevice != null)
                    _currentDevice.Source.SetUnits.ExecuteNow((PowerUnits)value);
            }
        }

        public bool CanSetUnits
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canSetUnits.Value;
            }
        }

        /// <summary>
        /// Follows the current meter's stored wavelengths and is empty or unbound while no meter is
        /// selected.
        /// </summary>
        public ReadOnlyObservableCollection<int> StoredWavelengths
        {
            get { return _availableWavelengths.Target; }
        }

        /// <summary>
        /// The getter reflects the wavelength reported with each reading snapshot, not necessarily
        /// the last value set.
        /// </summary>
        public int Wavelength
        {
            get { return _wavelengthProp.Value; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                if (_currentDevice != null)
                    _currentDevice.Source.SetWavelength.ExecuteNow(value);
            }
        }

        public bool CanSetWavelength
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canSetWavelength.Value;
            }
        }

        /// <summary>
        /// Same pattern as Units: the setter executes the meter's command and the new state returns
        /// through the binding.
        /// </summary>
        public bool IsAutoWavelengthMode
        {
            get { return _isAutoWavelengthModeProp.Value; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                if (_currentDevice != null)
                    _currentDevice.Source.SetIsAutoWavelengthMode.ExecuteNow(value);
            }
        }

        public bool CanSetAutoWavelengthMode
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canSetAutoWavelengthMode.Value;
            }
        }

        /// <summary>
        /// Does nothing beyond recording the call when no meter is selected.
        /// </summary>
        public void SetReference()
        {
            AutomationUstats.RecordAPICall();
            if (_currentDevice != null)
                _currentDevice.Source.SetReference.ExecuteNow();
        }

        public bool CanSetReference
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canSetReference.Value;
            }
        }

        /// <summary>
        /// Notes are assigned first so they are in place on the logger when the log command
        /// executes; the logger comes from the manager, not from the selected meter.
        /// </summary>
        public void LogCurrentReading(string optionalNotes)
        {
            AutomationUstats.RecordAPICall();
            _deviceMgr.ReadingsLogger.CurrentLogNotes = optionalNotes;
            _deviceMgr.ReadingsLogger.LogCurrentReading.ExecuteNow();
        }

        public bool CanLogCurrentReading
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canLogCurrentReading.Value;
            }
        }

        /// <summary>
        /// The setter writes the local property; the handler attached in the constructor forwards
        /// the value to the selected meter.
        /// </summary>
        public double ReadingInterval
        {
            get { return _readingIntervalProp.Value; }
            set
            {
                AutomationUstats.RecordAPICall(value);
                _readingIntervalProp.Value = value;
            }
        }

        /// <summary>
        /// Checks the manager's SelectedOPM directly rather than _currentDevice.
        /// </summary>
        public void StartReadings()
        {
            AutomationUstats.RecordAPICall();
            if (_deviceMgr.SelectedOPM != null)
                _deviceMgr.SelectedOPM.StartReadings.ExecuteNow();
        }

        /// <summary>
        /// Same check as StartReadings; with no selected meter the call is only recorded.
        /// </summary>
        public void StopReadings()
        {
            AutomationUstats.RecordAPICall();
            if (_deviceMgr.SelectedOPM != null)
                _deviceMgr.SelectedOPM.StopReadings.ExecuteNow();
        }

        /// <summary>
        /// Bound to the selected meter's StartReadings command and forced to false when no meter is
        /// selected.
        /// </summary>
        public bool CanStartReadings
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canStartReadings.Value;
            }
        }

        /// <summary>
        /// Bound to the selected meter's StopReadings command; the no-meter reset does not change
        /// it.
        /// </summary>
        public bool CanStopReadings
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _canStopReadings.Value;
            }
        }

    }
}
