/*
 * Keeps an address-keyed collection of opened Bluetooth streams for devices whose class-of-device
 * value is in a given list, and offers listing, pairing and connecting calls on top of it. A
 * one-second timer scan queues removals for streams whose device now reports disconnected, and
 * arrivals for listed, unconnected, reachable devices. PairAndConnect queues an arrival too, then
 * blocks on a wait handle until it is handled. ThreadProcRoutine handles each queued DiscoveryItem
 * under _collectionsLock, which is also handed to the base class: it builds a stream with the
 * factory, opens it and adds it, or removes and disposes one. When no radio is found at
 * construction, the queue, timer and event hookup never start, and the public calls return empty,
 * false or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using EVTARA.FIT.Communication.Discovery;
using System.Timers;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using System.Threading;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Devices;
using BluetoothStream = EVTARA.FIT.Communication.Streams.BluetoothStream;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Tracks the Bluetooth streams of the devices of the given classes (e.g. PowerChek, 0x800114),
    /// keyed by device address; each stream is made by the given factory and opened. Arrivals and
    /// removals run one at a time on a single queue thread, while a timer polls for new or dropped
    /// devices.
    /// </summary>
    public class BluetoothDiscovery : DiscoveryBase<BluetoothStream, BluetoothAddress>, IBluetoothDiscovery
    {
        #region Member Variables

        private static ILogger Logger = LoggingService.GetLogger("BluetoothDiscovery");
        /// <summary>
        /// Guards the stream collection and is shared with the base class, so base-class item
        /// changes and the checks here exclude each other.
        /// </summary>
        private readonly object _collectionsLock = new object();
        /// <summary>
        /// Guards _inRangeEventSet, which the radio InRange event and GetAvailableUnpairedDevices
        /// touch from different threads.
        /// </summary>
        private readonly object _inRangeLock = new object();

        private ThreadProcQueue<DiscoveryItem> _threadProcQueue;
        /// <summary>
        /// Devices the timer scan has already queued for connection, so later scans do not queue
        /// them again; an entry is removed only once its stream opens.
        /// </summary>
        private Set<BluetoothDeviceInfo> _pendingConnections;
        private System.Timers.Timer _inRangePollTimer;
        /// <summary>
        /// While either flag is set the timer handler returns at once, so a scan never overlaps
        /// another scan or a stream being opened.
        /// </summary>
        private bool _scanning;
        private bool _connecting;
        /// <summary>
        /// Null except during GetAvailableUnpairedDevices; while null, InRange events are dropped.
        /// </summary>
        private Set<BluetoothDeviceInfo> _inRangeEventSet;
        private bool _machineSupportsBluetooth;
        private readonly int[] _classOfDevice;
        private readonly Func<BluetoothDeviceInfo, BluetoothStream> _streamFactory;

        #endregion

        #region Instantiation

        public BluetoothDiscovery(int[] classOfDevice, Func<BluetoothDeviceInfo, BluetoothStream> streamFactory)
            : base(
                d => d.DeviceInfo.DeviceAddress
            )
        {
            _classOfDevice = classOfDevice;
            _streamFactory = streamFactory;

            // Makes the base class lock on the same object as this class.
            _lock = _collectionsLock;
            
            // Checked once here; every later call relies on this value.
            _machineSupportsBluetooth = BluetoothRadio.AllRadios.Count() > 0;

            // start asynchronous operation
            _threadProcQueue = new ThreadProcQueue<DiscoveryItem>(ThreadProcRoutine);
			// The queue only runs when a radio exists, which is why PairAndConnect returns early
			// without one: its item would never be handled.
			if ( _machineSupportsBluetooth ) {
				_threadProcQueue.Start();
			}

            // setup a polling method to check for in range devices
            _pendingConnections = new Set<BluetoothDeviceInfo>();
            _inRangePollTimer = new System.Timers.Timer();
            _inRangePollTimer.Elapsed += inRangePollTimer_Elapsed;
            // The handler stops the timer and restarts it when done, so each scan begins about
            // 1000 ms after the previous one finished.
            _inRangePollTimer.Interval = 1000.0;
			if ( _machineSupportsBluetooth ) {
				_inRangePollTimer.Start();
			}

			// listen for events
			if ( _machineSupportsBluetooth ) {
                BluetoothWin32Events events = BluetoothWin32Events.GetInstance();
                // The InRange events only feed the fallback in GetAvailableUnpairedDevices;
                // polling does not depend on them.
                if (events != null) {
                    events.InRange += events_InRange;
				}
			}
        }

	    #endregion

		#region Asynchronous Operation

		private void inRangePollTimer_Elapsed(object sender, ElapsedEventArgs e) {
			if (_scanning || _connecting ) { return; }
            _scanning = true;
            // Stopping the timer keeps a second Elapsed from firing mid-scan; the finally restarts
            // it even if discovery throws.
            _inRangePollTimer.Stop();
            try {
            
            // clear out streams that are no longer connected
            foreach (var stream in GetAvailableItems()) {
                // refresh the connection status of all BT streams
                stream.DeviceInfo.Refresh();
                // Refresh updates Connected, so a device that dropped is queued for removal here.
                if (!stream.DeviceInfo.Connected)
                {
                    Logger.Debug("BluetoothStream not connected anymore.");
                    _threadProcQueue.Enqueue(new DiscoveryItem(stream.DeviceInfo, false));
                }
            }
                
            using (var client = new BluetoothClient()) {
                // With the library's parameters (max 255, authenticated, remembered, no unknown,
                // not discoverable-only) this lists known devices without an inquiry for new ones.
                var discoveryDevices = client.DiscoverDevices(255, true, true, false, false);
                
                foreach (var item in discoveryDevices) {
                    // The in-range probe is a remote service query, so it comes last and only runs
                    // when the cheaper checks pass.
                    if (IsListedClass(item) && !item.Connected && !_pendingConnections.Contains(item) && IsInRange(item)) {
                        Logger.Debug("Queueing added device {0}", item.DeviceAddress);
						
                        // start connecting the device
                        _pendingConnections.Add(item);
                        _threadProcQueue.Enqueue(new DiscoveryItem(item, true));
                    }
                }
            }
			
            } finally {
			_scanning = false;
			_inRangePollTimer.Start();
            }
        }

        /// <summary>
        /// Exact match of the class-of-device integer against the list; an empty list matches
        /// nothing.
        /// </summary>
        private bool IsListedClass(BluetoothDeviceInfo deviceInfo) {
            return _classOfDevice.Contains(deviceInfo.ClassOfDevice.ValueAsInt32);
        }

        /// <summary>
        /// A service-record query for the serial port service serves as a reachability probe. Only
        /// SocketException means out of range; other exceptions reach the caller, and in the timer
        /// handler the finally still restarts the timer.
        /// </summary>
        private bool IsInRange(BluetoothDeviceInfo deviceInfo) {
            try {
                deviceInfo.GetServiceRecords(BluetoothService.SerialPort);
                return true;
            } catch (System.Net.Sockets.SocketException) {
            }
            return false;
        }

        private void ThreadProcRoutine(DiscoveryItem item) {
            BluetoothAddress deviceAddress = item.DeviceInfo.DeviceAddress;
            if ( item.IsArrival ) {
                lock ( _collectionsLock ) {
                    // An address already in the collection counts as a success without making a
                    // new stream.
                    if ( !Items.ContainsKey(deviceAddress) ) {
                        // Pauses timer scans while the stream opens; the lock is held throughout,
                        // so collection readers wait too.
                        _connecting = true;
                        BluetoothStream btStream = _streamFactory(item.DeviceInfo);
                        bool connected = false;
                        try {
                            // A null factory result, a false Open or a throwing Open all count as
                            // failure.
                            connected = btStream != null && btStream.Open();
                        } catch (Exception ex) {
                            Logger.Debug("Connecting {0} failed: {1}", deviceAddress, ex.Message);
                        }
                        // On failure the stream is disposed and any waiter is released with
                        // Successful false.
                        if (!connected) {
                            if (btStream != null) { btStream.Dispose(); }
                            Logger.Warn("Failed to connect BT stream " + deviceAddress);
                            item.Successful = false;
                            if (item.ConnectWaitHandle != null) { item.ConnectWaitHandle.Set(); }
                        } else {
                            _pendingConnections.Remove(item.DeviceInfo);

                            // If something else disposes the stream later, btStream_Closed queues
                            // its removal.
                            btStream.Disposed += btStream_Closed;
                            Logger.Debug("Successfully connected BT stream " + deviceAddress);
                                
                            Logger.Trace("Adding BT stream {0}...", deviceAddress);
                            AddItem(btStream);
                            Logger.Trace("Added BT stream " + deviceAddress);

                            item.Successful = true;
                            if (item.ConnectWaitHandle != null) { item.ConnectWaitHandle.Set(); }
                        }

                        _connecting = false;
                    } else {
                        item.Successful = true;
                        if (item.ConnectWaitHandle != null) { item.ConnectWaitHandle.Set(); }
                    }
                }
            } else {
                // A removal for an address not in the collection does nothing, so repeated
                // removals for one device from polling, the Disposed event or UnpairDevice are
                // absorbed.
                lock ( _collectionsLock ) {
                    if ( Items.ContainsKey(deviceAddress) ) {
                        BluetoothStream btStream = Items[deviceAddress];
                        // Unhooked before Dispose so disposing here does not queue yet another
                        // removal through btStream_Closed.
                        btStream.Disposed -= btStream_Closed;

                        Logger.Trace("Removing BT stream {0}...", deviceAddress);
                        RemoveItem(btStream);
                        Logger.Trace("Removed BT stream " + deviceAddress);

                        btStream.Dispose();

                        item.Successful = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only queues the removal; the collection changes on the queue under the lock.
        /// </summary>
        private void btStream_Closed(object sender, EventArgs e)
        {
            BluetoothStream bluetoothStream = sender as BluetoothStream;
            if (bluetoothStream != null)
            {
                Logger.Trace("Bluetooth stream closed {0}", bluetoothStream.ConnectionString);
                _threadProcQueue.Enqueue(new DiscoveryItem(bluetoothStream.DeviceInfo, false));
            }
        }

        private void events_InRange(object sender, BluetoothWin32RadioInRangeEventArgs e) {
			lock ( _inRangeLock ) {
				if ( _inRangeEventSet != null && e.Device != null && IsListedClass(e.Device) ) {
					_inRangeEventSet.Add(e.Device);
				}
			}
        }

        #endregion

        #region IBluetoothDiscovery Members

        /// <summary>
        /// Each stream's device info is refreshed so its flags are current; the result is a
        /// snapshot list.
        /// </summary>
        public IEnumerable<BluetoothDeviceInfo> GetAvailablePairedDevices() {
            List<BluetoothDeviceInfo> infos = new List<BluetoothDeviceInfo>();
			
			if ( _machineSupportsBluetooth ) {

				lock ( _collectionsLock ) {
					foreach ( BluetoothStream btStream in GetAvailableItems() ) {
						btStream.DeviceInfo.Refresh();
						infos.Add(btStream.DeviceInfo);
					}
				}
			}

			return infos;
        }

		public IEnumerable<BluetoothDeviceInfo> GetAvailableUnpairedDevices()
		{
            Set<BluetoothDeviceInfo> items = new Set<BluetoothDeviceInfo>();
			
			if ( _machineSupportsBluetooth ) {
				lock ( _inRangeLock ) {
					// A fresh set just before discovery, so only InRange events raised during this
					// call are collected.
					_inRangeEventSet = new Set<BluetoothDeviceInfo>();
				}

				using (var client = new BluetoothClient()) {
					// discover devices that are unauthenticated and in range
					var discoBtDev = from bdi in client.DiscoverDevicesInRange() where (IsListedClass(bdi) && !bdi.Authenticated) select bdi;
					items.AddRange(discoBtDev);
				}

				// not all drivers will support DiscoverDevicesInRange,
				// so as backup use the BluetoothWin32 events that we have been collecting
				if (items.Count == 0) {
					lock ( _inRangeLock ) {
						if ( _inRangeEventSet != null ) {
							items.AddRange(_inRangeEventSet);
						}
						// Setting null stops collecting until the next call.
						_inRangeEventSet = null;
					}
				}
			}

            return items;
		}

		public IEnumerable<BluetoothDeviceInfo> GetAllPairedDevices() {
            List<BluetoothDeviceInfo> infos = new List<BluetoothDeviceInfo>();

			if ( _machineSupportsBluetooth ) {

				using (var client = new BluetoothClient()) {
					// Same known-device discovery as the timer scan, filtered here to listed
					// classes that are authenticated.
					var discoveryDevices = client.DiscoverDevices(255, true, true, false, false);

					// add the authenticated devices
					foreach (var info in discoveryDevices) {
						if (IsListedClass(info) && info.Authenticated) {
							infos.Add(info);
						}
					}
				}
			}

			return infos;
		}

        /// <summary>
        /// Returns true at once for an address already in the collection; otherwise queues an
        /// arrival and waits for the queue's result.
        /// </summary>
        public bool PairAndConnect(BluetoothDeviceInfo deviceInfo)
        {
            if (deviceInfo == null) {
                throw new ArgumentNullException("deviceInfo");
            }
			
			if ( !_machineSupportsBluetooth ) {
				return false;
			}

            // check to see if the device is already connected
            lock ( _collectionsLock ) {
                if ( Items.ContainsKey(deviceInfo.DeviceAddress) ) {
                    Logger.Debug("Bluetooth device at address \"{0}\" already paired and connected. Ignoring request.", deviceInfo.DeviceAddress);
                    return true;
                }
            }
			

            // connect to the requested PowerChek Bluetooth
            ManualResetEvent waitHandle = new ManualResetEvent(false);
            DiscoveryItem item = new DiscoveryItem(deviceInfo, true);
            item.ConnectWaitHandle = waitHandle;
            _threadProcQueue.Enqueue(item);
            // 1000 * 60 = 60000 ms; on timeout Successful keeps its false default, so false is
            // returned.
            waitHandle.WaitOne(1000 * 60);  // wait up to 1 minute for the device to connect

            // update flags based on what the connection process signaled
            deviceInfo.Refresh();
            return item.Successful;
        }

        /// <summary>
        /// No null check here: with a radio present, a null argument fails on the address access.
        /// </summary>
        public void UnpairDevice(BluetoothDeviceInfo deviceInfo)
        {
			if ( !_machineSupportsBluetooth ) {
				return;
			}

            // remove the device from the system workspace
            BluetoothSecurity.RemoveDevice(deviceInfo.DeviceAddress);

            // mark the stream as closed in order to gracefully terminate thread
            lock ( _collectionsLock ) {
            if ( Items.ContainsKey(deviceInfo.DeviceAddress) ) {
                Items[deviceInfo.DeviceAddress].Dispose();

                // The queued removal takes the stream out of the collection on the queue under the
                // lock.
                _threadProcQueue.Enqueue(new DiscoveryItem(deviceInfo, false));
            }
            }
        }

        #endregion

		#region Helper Classes

		/// <summary>
		/// One queued arrival or removal. Only PairAndConnect sets ConnectWaitHandle; the queue
		/// writes Successful before setting the handle, and the waiter reads it afterwards.
		/// </summary>
		private class DiscoveryItem {
			public bool IsArrival;
			public BluetoothDeviceInfo DeviceInfo;
			public EventWaitHandle ConnectWaitHandle;
			public bool Successful;

			public DiscoveryItem() {
			}

			public DiscoveryItem(BluetoothDeviceInfo deviceInfo, bool isArrival) {
				IsArrival = isArrival;
				DeviceInfo = deviceInfo;
			}
		}

		#endregion
	}
}
