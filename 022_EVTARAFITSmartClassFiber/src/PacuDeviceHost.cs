/*
 * Hosts a networked device that reports which hardware is attached to its two USB ports, and
 * exposes those attachments as TCP streams. Each USB status change reconfigures one of two stream
 * discoverers (ports 5004 and 5005), and their arrival and removal events are re-raised as this
 * host's own. The constructor only wires up properties, discovery and heartbeat handlers;
 * InitConnections must then be called to unlock the device, request the first USB status and
 * battery level, and start battery polling. The heartbeat slows while a port reports a connection
 * and speeds up again when a stream arrives, and up to two lost heartbeats in a row are ignored. A
 * power event, Dispose, or the delayed dispose after Reset shuts down discovery and the poll
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Communication.Discovery;
using System.Net.Sockets;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    public class PacuDeviceHost : SCFDeviceHostBase, IDiscovery<TCPDeviceStream>
    {
        /// <summary>
        /// Used as the stream address whenever the constructor gets no IP address function.
        /// </summary>
        internal const string DefaultIPAddress = "192.168.0.100";
        /// <summary>
        /// Slow battery poll period, and also how long fast polling may last if no level arrives.
        /// </summary>
        const int BatteryPollInterval = 60 * 1000; // 1 minute

        #region privates

        private ReadOnlyDeviceProperty<HardwareID[]> _usbStatusProp;
        private TCPDeviceStreamDiscovery _portADisco, _portBDisco;
        private HardwareID _portAConnection;
        private HardwareID _portBConnection;
        private Func<string> _ipAddressFunc;
        /// <summary>
        /// Lost heartbeats suppressed since the last regained heartbeat; kept between 0 and 2.
        /// </summary>
        private int _lostHeartbeatCount = 0;
        private DeviceEvent _powerOffEvent;
        private ReadOnlyDeviceProperty<int> _batteryLevel;
        private ReadOnlyDeviceProperty<double> _batteryLevelVolts;
        private ReadOnlyDeviceProperty<BatteryChargeState?> _batteryChargeState;
        private ReadOnlyDeviceProperty<BatteryHealth?> _batteryHealth;
        private System.Timers.Timer _batteryLevelPollTimer;
        /// <summary>
        /// Environment.TickCount taken when polling starts, so the poll handler can stop fast
        /// polling after BatteryPollInterval even if no level ever arrives.
        /// </summary>
        private int _batteryPollStartTime;

        #region AutoOff properties

        private DeviceProperty<AutoOffTime?> _autoOffOnBatteryProp;
        private DeviceProperty<AutoOffTime?> _autoOffOnPowerProp;

        #endregion

        #endregion

        public PacuDeviceHost(SCFDeviceInterfaceBase deviceInterface, Func<string> getIPAddressFunc)
            : base(deviceInterface)
        {
            _usbStatusProp = new ReadOnlyDeviceProperty<HardwareID[]>("USBStatus", "USBStatus", _deviceInterface);
            _usbStatusProp.PropertyChanged += usbStatusProp_PropertyChanged;

            _powerOffEvent = new DeviceEvent("Power");
            _powerOffEvent.MessageReceived += powerOffEvent_MessageReceived;

            // The default of -1 means no level has been received yet; the poll handler treats any
            // value of 0 or more as a real reading.
            _batteryLevel = new ReadOnlyDeviceProperty<int>("BatteryLevel",
                                                            "BatteryLevel",
                                                            _deviceInterface,
                                                            -1);
            _batteryLevelVolts = new ReadOnlyDeviceProperty<double>("BatteryLevelVolts",
                                                                    "BatteryLevelVolts",
                                                                   _deviceInterface,
                                                                   _abortAllWaitingHandle);
            _batteryChargeState = new ReadOnlyDeviceProperty<BatteryChargeState?>("BatteryChargeState",
                                                                    "BatteryChargeState",
                                                                   _deviceInterface,
                                                                   _abortAllWaitingHandle);
            _batteryHealth = new ReadOnlyDeviceProperty<BatteryHealth?>("BatteryHealtH",
                                                                        "BatteryHealth",
                                                                        _deviceInterface,
                                                                        _abortAllWaitingHandle);
            _autoOffOnBatteryProp = new DeviceProperty<AutoOffTime?>("AutoOffOnBattery",
                                                                         "AutoOff_OnBattery",
                                                                         _deviceInterface,
                                                                         _abortAllWaitingHandle);
            _autoOffOnPowerProp = new DeviceProperty<AutoOffTime?>("AutoOffOnPower",
                                                                      "AutoOff_OnPower",
                                                                      _deviceInterface,
                                                                      _abortAllWaitingHandle);

            RegisterAllMembers(typeof(PacuDeviceHost));

            // Port A streams are found on TCP port 5004 and port B on 5005; neither has an address
            // until its USB port reports a connection.
            _portADisco = new TCPDeviceStreamDiscovery(5004, null);
            _portADisco.RestartDelayMS = DEFAULT_UNLOCK_TIMEOUT;
            _portADisco.ItemArrived += portDisco_ItemArrived;
            _portADisco.ItemRemoved += portDisco_ItemRemoved;

            _portBDisco = new TCPDeviceStreamDiscovery(5005, null);
            _portBDisco.RestartDelayMS = DEFAULT_UNLOCK_TIMEOUT;
            _portBDisco.ItemArrived += portDisco_ItemArrived;
            _portBDisco.ItemRemoved += portDisco_ItemRemoved;

            // A null function falls back to the fixed default address.
            _ipAddressFunc = getIPAddressFunc ?? new Func<string>(() => DefaultIPAddress); // default to lbUSB Pacu default IP addr

            var scfDevInt = deviceInterface as SCFDeviceInterfaceBase;
            if (scfDevInt != null)
            {
                // Together these let up to two heartbeat losses be cancelled before the interface
                // acts on one; a regained heartbeat clears the count.
                scfDevInt.LostHeartbeat += scfDevInt_LostHeartbeat;
                scfDevInt.RegainedHeartbeat += scfDevInt_RegainedHeartbeat;
                scfDevInt.ConnectionTypeChanged += (o, e) => NotifyPropertyChanged("ConnectionType");
            }

            // Polls every 5000 ms at first, until a level is known; it does not run until
            // InitConnections starts it.
            _batteryLevelPollTimer = new System.Timers.Timer(5000);
            _batteryLevelPollTimer.Elapsed += batteryLevelPollTimer_Elapsed;
        }

        #region public interface

        /// <summary>
        /// Buffer size (0 keeps the default) and array pooling of the two module streams.
        /// </summary>
        public void SetModuleStreamOptions(int bufferSize, bool useByteArrayPool)
        {
            foreach (var disco in new[] { _portADisco, _portBDisco })
            {
                // Send and receive buffers of both discoverers get the same size.
                disco.ReceiveBufferSize = disco.SendBufferSize = bufferSize;
                disco.UseByteArrayPoolForStreams = useByteArrayPool;
            }
        }

        // Separated out from constructor so it can run in the device ctor threadpool thread
        public void InitConnections()
        {
            if (!IsUnlocked)
                TryUnlock();

            // Requesting the USB status is what first fills in the port connections through
            // usbStatusProp_PropertyChanged.
            _usbStatusProp.RequestValue();
            _batteryLevel.RequestValue();
            _batteryLevelPollTimer.Start();
            // Taken right after the timer starts, so the 60-second fast-poll window counts from
            // here.
            _batteryPollStartTime = Environment.TickCount;
        }

        #endregion
        #region callbacks/event handlers

        void portDisco_ItemArrived(object sender, TCPDeviceStream e)
        {
            // A stream has appeared, so the heartbeat goes back to the fast 1500 ms interval.
            ResumeHeartbeat();

            // Re-raised with this host as sender, so subscribers never see the individual
            // discoverers.
            if (ItemArrived != null)
                ItemArrived(this, e);
        }

        void portDisco_ItemRemoved(object sender, TCPDeviceStream e)
        {
            if (ItemRemoved != null)
                ItemRemoved(this, e);
        }

        void usbStatusProp_PropertyChanged(object sender, PropertyChangedEventArgs<HardwareID[]> args)
        {
            var portStatuses = args.NewValue;
            // A status with fewer than two entries leaves both ports as they were; entries after
            // the second are ignored.
            if (portStatuses.Length < 2)
                return;

            PortAConnection = portStatuses[0];
            PortBConnection = portStatuses[1];
        }

        #endregion

        #region internal properties/methods

        private HardwareID PortAConnection
        {
            get { return _portAConnection; }
            set
            {
                // Only a real change does anything, so repeated identical statuses don't
                // reconfigure discovery. For example, a status of [X, None] gives port A the
                // hardware ID X, its stream format and the IP address, and gives port B a null
                // address.
                if (_portAConnection != value)
                {
                    _portAConnection = value;

                    bool connPresent = _portAConnection != HardwareID.None;

                    // optimization: reduce heartbeat frequency when we have a valid connection so we consume less resources
                    if (connPresent)
                        SlowHeartbeat();
                    _portADisco.HardwareID = _portAConnection;
                    _portADisco.StreamFormat = GetStreamFormat(_portAConnection);
                    // The IP address function is called again on each change, so a changed address
                    // is picked up on the next attachment.
                    _portADisco.IPAddress = connPresent ? _ipAddressFunc() : null;
                }
            }
        }

        private HardwareID PortBConnection
        {
            get { return _portBConnection; }
            set
            {
                if (_portBConnection != value)
                {
                    _portBConnection = value;

                    bool connPresent = _portBConnection != HardwareID.None;

                    // optimization: reduce heartbeat frequency when we have a valid connection so we consume less resources
                    if (connPresent)
                        SlowHeartbeat();
                    _portBDisco.HardwareID = _portBConnection;
                    _portBDisco.StreamFormat = GetStreamFormat(_portBConnection);
                    _portBDisco.IPAddress = connPresent ? _ipAddressFunc() : null;
                }
            }
        }

        /// <summary>
        /// Compares against the first ID of the Minnow and PowerChek lists, then the whole SCF
        /// list, in that order; any other ID gives null.
        /// </summary>
        private static string GetStreamFormat(HardwareID hardwareID)
        {
            if (hardwareID == USBPowerMeter.OPMHardwareIDs.Minnow[0])
                return "Minnow";
            else if (hardwareID == USBPowerMeter.OPMHardwareIDs.PowerChek[0])
                return "PowerChek";
            else if (HardwareIDs.All.Contains(hardwareID))
                return "SCF";
            else
                return null;
        }

        void scfDevInt_LostHeartbeat(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the first two losses: count 0 cancels and becomes 1, count 1 cancels and
            // becomes 2, and the third loss goes through uncancelled, with the count staying at 2
            // until a heartbeat is regained.
            if (_lostHeartbeatCount < 2)
            {
                e.Cancel = true;
                _lostHeartbeatCount++;
            }
        }

        void scfDevInt_RegainedHeartbeat(object sender, EventArgs e)
        {
            _lostHeartbeatCount = 0;
        }

        /// <summary>
        /// Follows the interface, then its composite stream, then the TCP binary stream; if any
        /// step is a different type, the interval stays as it was.
        /// </summary>
        private void SlowHeartbeat()
        {
            var scfDevInt = _deviceInterface as SCFDeviceInterfaceBase;
            if (scfDevInt != null)
            {
                var msgStream = scfDevInt.MsgStream as SCFCompositeStream;
                if (msgStream != null)
                {
                    var streamDev = msgStream.TCPStream as SCFBinaryMsgStream;
                    if (streamDev != null)
                        streamDev.HeartbeatIntervalMS = 5000;
                }
            }
        }

        private void ResumeHeartbeat()
        {
            var scfDevInt = _deviceInterface as SCFDeviceInterfaceBase;
            if (scfDevInt != null)
            {
                var msgStream = scfDevInt.MsgStream as SCFCompositeStream;
                if (msgStream != null)
                {
                    var streamDev = msgStream.TCPStream as SCFBinaryMsgStream;
                    if (streamDev != null)
                        streamDev.HeartbeatIntervalMS = 1500;
                }
            }
        }


        #region Power event

        /// <summary>
        /// A power message from the device ends this host just as Dispose does.
        /// </summary>
        private void powerOffEvent_MessageReceived()
        {
            Dispose();
        }

        #endregion

        #endregion

        #region IDiscovery<TCPDeviceStream> Members

        public IEnumerable<TCPDeviceStream> GetAvailableItems()
        {
            // Results of both discoverers, port A's first.
            return _portADisco.GetAvailableItems().Concat(_portBDisco.GetAvailableItems());
        }

        public event EventHandler45<TCPDeviceStream> ItemArrived;

        public event EventHandler45<TCPDeviceStream> ItemRemoved;

        #endregion

        public override void Dispose()
        {
            // Base teardown runs first, then both discoverers, then the battery timer.
            base.Dispose();
            
            _portADisco.Dispose();
            _portBDisco.Dispose();
            _batteryLevelPollTimer.Stop();
        }

        #region firmware upgrade methods/properties

        /// <summary>
        /// Both the version and the upgrade data come from the same bundled Pacu firmware resource.
        /// </summary>
        public Version LatestFirmwareVersion { get { return FirmwareResources.Pacu.Version; } }

        public FirmwareResult UpdateFirmware()
        {
            return UpdateFirmware(FirmwareResources.Pacu.Data);
        }

        #endregion

        public override void Reset()
        {
            base.Reset();

            // SCF firmware resets ethernet by removing the module driver and reinserting
            // the module driver.  While this is happening, the PC will get a disco and then
            // lose it - which triggers 2 unintended device removes.  Wait and then dispose.
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Runs on a pool thread, so Reset returns at once while Dispose follows
                // DEFAULT_TIMEOUT later.
                Thread.Sleep(DEFAULT_TIMEOUT);
                Dispose();
            });
        }

        void batteryLevelPollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Each tick asks again because the battery level has no event.
            _batteryLevel.RequestValue();

            // after battery level is successfully returned, lengthen the poll (required because battery level has no event)
            if (_batteryLevel.Value >= 0 || Environment.TickCount - _batteryPollStartTime > BatteryPollInterval)
            {
                // Example: at 5000 ms ticks, if a level first arrives on the third tick, later
                // ticks come every 60000 ms. If none arrives, the switch happens on the first tick
                // more than 60000 ms after InitConnections.
                _batteryLevelPollTimer.Interval = BatteryPollInterval;
            }
        }

        #region Battery Management

        public int BatteryLevel
        {
            get
            {
                // Returns the cached value without waiting, so it reads -1 until the device has
                // reported a level.
                return _batteryLevel.Value;
            }
        }

        public double BatteryLevelVolts
        {
            get
            {
                // Blocks up to DEFAULT_TIMEOUT waiting for a reply.
                double val;
                _batteryLevelVolts.GetValue(DEFAULT_TIMEOUT, out val);
                return val;
            }
        }

        public BatteryChargeState? BatteryChargeState
        {
            get
            {
                BatteryChargeState? val;
                // A GetValue that fails within DEFAULT_TIMEOUT is reported as null rather than as
                // an exception.
                if (_batteryChargeState.GetValue(DEFAULT_TIMEOUT, out val))
                    return val;
                return null;
            }
        }

        public BatteryHealth? BatteryHealth
        {
            get
            {
                BatteryHealth? val;
                if (_batteryHealth.GetValue(DEFAULT_TIMEOUT, out val))
                    return val;
                return null;
            }
        }

        public AutoOffTime? AutoOffOnBattery
        {
            get
            {
                // The device is only asked once, while no value has been received; after that the
                // cached value is returned.
                if (!_autoOffOnBatteryProp.ValueInitialized)
                {
                    AutoOffTime? retVal;
                    _autoOffOnBatteryProp.GetValue(DEFAULT_TIMEOUT, out retVal);
                }
                return _autoOffOnBatteryProp.Value;
            }
            set
            {
                // Null is rejected because the device is always sent a concrete time.
                if (!value.HasValue)
                    throw new ArgumentNullException("value");

                _autoOffOnBatteryProp.SetValue(DEFAULT_TIMEOUT, value.Value);
            }
        }

        public AutoOffTime? AutoOffOnPower
        {
            get
            {
                // Same fetch-once rule as AutoOffOnBattery.
                if (!_autoOffOnPowerProp.ValueInitialized)
                {
                    AutoOffTime? retVal;
                    _autoOffOnPowerProp.GetValue(DEFAULT_TIMEOUT, out retVal);
                }
                return _autoOffOnPowerProp.Value;
            }
            set
            {
                if (!value.HasValue)
                    throw new ArgumentNullException("value");

                // Writes to the device, waiting up to DEFAULT_TIMEOUT.
                _autoOffOnPowerProp.SetValue(DEFAULT_TIMEOUT, value.Value);
            }
        }

        #endregion
    }
}
