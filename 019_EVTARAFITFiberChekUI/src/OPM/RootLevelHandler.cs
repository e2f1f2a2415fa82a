using System;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.OPM;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Communication;
using System.Linq;
using System.Collections.Generic;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Reacts at the application level to logged readings and meter button events: it restarts the
    /// meter, records usage, and speaks or beeps.
    /// </summary>
    public class RootLevelHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RootLevelHandler"/> class.
        /// </summary>
        /// <param name="speechService">The speech service.</param>
        /// <param name="eventScope">The event scope.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="deviceMgr">The device MGR.</param>
        /// <param name="readingsLogger">The readings logger.</param>
        /// <param name="micDisco">The mic disco.</param>
        public RootLevelHandler(ISpeechService speechService, IEventScope eventScope, IOPM settings, IOPMDeviceManager deviceMgr, IReadingsLogger readingsLogger, IMicroscopeDeviceDiscovery micDisco)
        {
            this._speechService = speechService;
            // Subscribes on the root event scope, so every logged reading in the application
            // reaches this handler.
            eventScope.Root.GetEvent<ReadingsLoggedEventArgs>(EventIDs.Application.OPMReadingsLogged).AddHandler(this.OnOPMReadingsLogged);
            this._settings = settings;
            this._readingsLogger = readingsLogger;
            this._deviceMgr = deviceMgr;
            // Goes through the property setter so the button handlers are attached to the meter
            // that is already selected.
            this.SelectedDevice = this._deviceMgr.SelectedOPM;
            this._deviceMgr.PropertyChanged += new PropertyChangedEventHandler(this.deviceMgr_PropertyChanged);
            this._micDisco = micDisco;
        }

        /// <summary>
        /// Called when [OPM readings logged].
        /// </summary>
        /// <param name="e">The <see cref="EVTARA.FIT.Applications.Events.CATEventArgs&lt;EVTARA.FIT.FiberChek.Application.OPM.ReadingsLoggedEventArgs&gt;"/> instance containing the event data.</param>
        private void OnOPMReadingsLogged(CATEventArgs<ReadingsLoggedEventArgs> e)
        {
            //stop readings and restart readings due to formula change needs to refresh readings
            if (this._deviceMgr.SelectedOPM != null && global::System.Windows.Application.Current != null)
            {
                // Stops the meter, then starts it again 2 seconds later on the dispatcher, so the
                // readings refresh after the formula changes.
                this._deviceMgr.SelectedOPM.StopReadings.Execute();
                // The device is captured now so the delayed start goes to this meter even if the
                // selection changes within the 2 seconds.
                IOPMDevice currDevice = this._deviceMgr.SelectedOPM;
                global::System.Windows.Application.Current.Dispatcher.DelayInvoke(() => currDevice.StartReadings.Execute(), 2000);
            }


            //activity monitoring code

            if (this._deviceMgr.SelectedOPM != null && global::System.Windows.Application.Current != null)
            {
                //model log
                Dictionary<string, string> props = new Dictionary<string, string>();
                props.Add("opm", this._deviceMgr.SelectedOPM.DisplayName);   //model name

                IPowerChekDevice pChekDevice = this._deviceMgr.SelectedOPM as IPowerChekDevice;
                if (pChekDevice != null)
                {
                    props.Add("lbl", pChekDevice.Label);
                    // Any connection mode other than USB is recorded as "BT".
                    props.Add("mode", pChekDevice.ConnectionMode == ConnectionType.USB ? "USB" : "BT");
                }

                //microscope model
                var microsc = _micDisco.GetAvailableItems().FirstOrDefault();
                // Only the first available microscope is recorded; when there is none, the literal
                // "null" is sent.
                props.Add("mic", microsc != null ? microsc.DisplayName : "null");

                props.Add("ale", _settings.IsAutoLoggingEnabled ? "1" : "0");   //auto-log enabled?
                
                if (_settings.IsAutoLoggingEnabled)
                    props.Add("ali", _settings.AutoLoggingInterval.TotalSeconds.ToInvariantString());   //auto-log interval in seconds

                if (_readingsLogger != null)
                    props.Add("alr", _readingsLogger.IsAutoLoggingRunning ? "1" : "0");   //running?

                props.Add("se", this._settings.IsSpeechEnabled ? "1" : "0");   //speech enabled?

                // Usage is recorded before the speech check, so it happens whether or not speech
                // is enabled.
                ActivityMonitor.Instance.TrackEvent("OPM", "Log Reading", props, false);
            }

            //handle speech - if speech is not enabled don't go any further
            if (!this._settings.IsSpeechEnabled)
                return;

            //get reading value and format to speech
            string readingStr = "";
            OPMRecord rdgValue = e.Arg.ReadingValues;
            FormattedReadingValue formatedRdgValues = e.Arg.FormattedReadingValues;
            var readingType = ((IReadingValues)rdgValue).ReadingType;
            if (readingType == ReadingValueType.Invalid)
            {
                // Spelled as two words, presumably so the speech engine says "in valid" and does
                // not read the word another way.
                readingStr = "In valid Value";
            }
            else if (readingType == ReadingValueType.Upper)
            {
                readingStr = "High Value";
            }
            else if (readingType == ReadingValueType.Lower)
            {
                readingStr = "Low Value";
            }
            else
            {
                // Out-of-range and invalid readings are spoken as fixed phrases; only a normal
                // reading is spoken with its number.
                readingStr = formatedRdgValues.Reading;
                string units = formatedRdgValues.Units;
                switch (units)
                {
                    case "W":
                        // Unit symbols are spelled out for speech; an unknown unit is dropped, so
                        // only the number is spoken.
                        units = "watts";
                        break;
                    case "mW":
                        units = "milliwatts";
                        break;
                    case "µW":
                        units = "micro watts";
                        break;
                    case "nW":
                        units = "nano watts";
                        break;
                    case "pW":
                        units = "pico watts";
                        break;
                    case "dBm":
                        units = "dee bee em";
                        break;
                    case "dB":
                        units = "dee bee";
                        break;
                    default:
                        units = "";
                        break;
                }
                readingStr = readingStr + " " + units;
            }
            //send the formatted reading string for the speech service
            _speechService.SpeakText.Execute(readingStr);
        }

        /// <summary>
        /// Gets or sets the selected device.
        /// </summary>
        /// <value>The selected device.</value>
        private IOPMDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // Handlers move only when the device actually changes, so a repeated assignment
                // never subscribes twice.
                if (_selectedDevice != value)
                {
                    if (_selectedDevice != null)
                    {
                        // Detaching from the old device first stops it from still calling back
                        // after it is deselected.
                        _selectedDevice.ButtonPressed -= selectedDevice_ButtonPressed;
                        _selectedDevice.ButtonHeld -= selectedDevice_ButtonHeld;
                    }
                    _selectedDevice = value;
                    if (_selectedDevice != null)
                    {
                        _selectedDevice.ButtonPressed += selectedDevice_ButtonPressed;
                        _selectedDevice.ButtonHeld += selectedDevice_ButtonHeld;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the deviceMgr control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void deviceMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedOPM")
            {
                this.SelectedDevice = _deviceMgr.SelectedOPM;
            }
        }

        /// <summary>
        /// Handles the ButtonPressed event of the selectedDevice control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void selectedDevice_ButtonPressed(object sender, EventArgs e)
        {
            // The beep stands in for speech, so a button press beeps only when speech is off;
            // EADAPTER devices never beep.
            if (!this._settings.IsSpeechEnabled && ((IOPMDevice)sender).DeviceType != DeviceType.EADAPTER)
                ThreadPool.QueueUserWorkItem(o => global::System.Console.Beep(750, 350));
        }

        /// <summary>
        /// Handles the ButtonHeld event of the selectedDevice control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void selectedDevice_ButtonHeld(object sender, EventArgs e)
        {
            // A held button beeps longer and at a higher pitch whether or not speech is on, except
            // on EADAPTER devices.
            if (((IOPMDevice)sender).DeviceType != DeviceType.EADAPTER)
                ThreadPool.QueueUserWorkItem(o => global::System.Console.Beep(1000, 750));
        }

        private ISpeechService _speechService;
        private IOPM _settings;
        private IOPMDeviceManager _deviceMgr;
        private IOPMDevice _selectedDevice;
        private IReadingsLogger _readingsLogger;
        private IMicroscopeDeviceDiscovery _micDisco;
    }
}
