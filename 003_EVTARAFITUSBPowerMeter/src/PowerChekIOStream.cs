/*
 * Routes reads and writes through one of two named streams, "BT" or "USB", and the USB stream wins
 * whenever it is present. Setting USBStream switches input, output and Mode to USB. Clearing
 * USBStream falls back to Bluetooth when a Bluetooth stream is held. Mode raises ModeChanged and
 * then PropertyChanged, and only on a real change. ConnectionPathID identifies the device by
 * SerialNumber rather than by either stream.
 */
using System;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using System.ComponentModel;


namespace EVTARA.FIT.USBPowerMeter
{
    public class PowerChekIOStream : DeviceIOStreamRouter, IPowerChekStream
    {
        #region Member Variables
        
        /// <summary>
        /// Which stream input and output are routed to; changed only through the private Mode
        /// setter.
        /// </summary>
        private PowerChekStreamMode _mode;
        
		#endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName) {
            var eh = PropertyChanged;
            if (eh != null) { eh(this, new PropertyChangedEventArgs(propertyName)); }
        }

        #endregion

        #region Instantiation
        
        /// <summary>
        /// Create a PowerChek IOStream based on an existing Bluetooth low-level stream.
        /// </summary>
        public PowerChekIOStream(BluetoothStream btStream) {
            // Goes through the setter, so with no USB stream it also routes to Bluetooth and sets
            // Mode to BT.
            this.BTStream = btStream;
        }

		/// <summary>
		/// Create a PowerChek IOStream based on an existing USB low-level stream.
		/// </summary>
		public PowerChekIOStream ( HIDIOStream usbStream ) {
			this.USBStream = usbStream;
		}

        #endregion

        #region Public Accessors

		public BluetoothStream BTStream {
			get {
                return this.GetStream("BT") as BluetoothStream;
			}
			internal set {
				// Assigning the same stream again does nothing, not even a notification.
				if ( this.BTStream != value ) {
					// remove any current open stream
					this.RemoveStream("BT");
					if (value != null) {
						this.AddStream("BT", value);
					}
					NotifyPropertyChanged("BTStream");

					// possibly revert to Bluetooth
					if ( this.USBStream == null && value != null ) {
						this.SetInput("BT");
						this.SetOutput("BT");
						this.Mode = PowerChekStreamMode.BT;
					}
				}
			}
		}

		public HIDIOStream USBStream {
			get {
                return this.GetStream("USB") as HIDIOStream;
			}
			internal set {
                // Three cases: a new USB stream forces USB mode; clearing it with a Bluetooth
                // stream present falls back to BT; clearing it with neither only raises the
                // notification, and Mode keeps its last value.
                if (this.USBStream != value)
                {
                    // remove any current open stream
                    this.RemoveStream("USB");
                    if (value != null)
                    {
                        this.AddStream("USB", value);
                        NotifyPropertyChanged("USBStream");

                        // force our mode to USB
                        this.SetInput("USB");
                        this.SetOutput("USB");
                        this.Mode = PowerChekStreamMode.USB; return;
                    }
                    if (this.BTStream != null)
                    {
                        NotifyPropertyChanged("USBStream");

                        // revert to Bluetooth
                        this.SetInput("BT");
                        this.SetOutput("BT");
                        this.Mode = PowerChekStreamMode.BT; return;
                    }
                    NotifyPropertyChanged("USBStream");
                }
			}
		}

        public uint SerialNumber {
            get;
            internal set;
        }

        /// <summary>
        /// Identify the connection path by the serial number.
        /// </summary>
        public override object ConnectionPathID {
            get {
                // Eight uppercase hex digits, zero-padded: a serial number of 0x1A2B gives
                // "00001A2B".
                return SerialNumber.ToString("X8");
            }
        }

        /// <summary>
        /// Raise change notifications when the active stream mode changes.
        /// </summary>
        public PowerChekStreamMode Mode {
            get {
                return _mode;
            }
            private set {
                // Equal values are ignored, so neither event fires on a repeated assignment.
                if (_mode != value) {
                    _mode = value;
					if ( ModeChanged != null ) { ModeChanged(this, new EventArgs<PowerChekStreamMode>(_mode)); }
                	NotifyPropertyChanged("Mode");
				}
			}
        }
        
        public event EventHandler<EventArgs<PowerChekStreamMode>> ModeChanged;

        #endregion

		#region IPowerChekStream Members

        public object Discoverer {
            get;
            set;
        }
        #endregion
    }
}
