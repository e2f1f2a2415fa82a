/*
 * Keeps a live set of serial port names for hardware matching the given IDs, and raises
 * ItemArrived and ItemRemoved as ports come and go. Each port name is cut from the WMI device's
 * Name text, such as "(COM3)". A port is recorded only if SerialStream.Get returns a stream for
 * it. The constructor seeds the set from devices already present before wiring the arrive and
 * remove handlers. Because no subscriber can be attached yet at that point, those first ports
 * raise no events and are visible only through GetAvailableItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using System.Management;
using System.Text.RegularExpressions;
using System.Diagnostics;
using EVTARA.FIT.DotNetCommons;
using System.Collections;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.SmartClassFiber
{
	[Obsolete("Use COMPortStreamDiscovery")]
	public class SerialStreamDiscovery : IDiscoveryBase<SerialStream>, IDisposable
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(SerialStreamDiscovery));
		protected HardwareDiscovery _hardwareDiscovery;
		/// <summary>
		/// Deduplicates port names, so a repeated arrival for a known port raises no second event.
		/// </summary>
		protected Set<string> _availableCOMPorts;

		public SerialStreamDiscovery(params HardwareID[] validHardwareIDs)
            : this((IEnumerable<HardwareID>)validHardwareIDs)
        {
        }
        /// <summary>
        /// Handlers are attached before InitializeNotification so no change reported by
        /// notification is missed.
        /// </summary>
        public SerialStreamDiscovery(IEnumerable<HardwareID> validHardwareIDs)
        {
            _availableCOMPorts = new Set<string>();
            _hardwareDiscovery = new HardwareDiscovery(validHardwareIDs);

            // get our initial list
            foreach (HardwareDiscoveryInfo info in _hardwareDiscovery.GetAvailableDevices())
            {
                TryAddDevice(info);
            }

            _hardwareDiscovery.DeviceArrived += new EventHandler<HardwareDiscoveryEventArgs>(hardwareDiscovery_DeviceArrived);
            _hardwareDiscovery.DeviceRemoved += new EventHandler<HardwareDiscoveryEventArgs>(hardwareDiscovery_DeviceRemoved);
            _hardwareDiscovery.InitializeNotification();
        }




        void hardwareDiscovery_DeviceRemoved(object sender, HardwareDiscoveryEventArgs e)
        {
            TryRemoveDevice(e.Item);
        }

        void hardwareDiscovery_DeviceArrived(object sender, HardwareDiscoveryEventArgs e)
        {
            TryAddDevice(e.Item);
        }

        /// <summary>
        /// A port whose stream can't be obtained is not recorded, so a later arrival for it can
        /// still add it.
        /// </summary>
        private void TryAddDevice(HardwareDiscoveryInfo info)
        {
            string portName = GetCOMPortName(info.WMIObject);
            if (portName == null)
                return;

            SerialStream stream = SerialStream.Get(portName, info.HardwareID);

            // if we don't have permission to open this port, then it is being
            // used by another process of ours
            if (stream == null)
            {
                Logger.Debug("COM Port {0} detected but another process already has it open. Discarding it.", portName);
                return;
            }

            // if we don't already have this port in our collection
            if (_availableCOMPorts.Add(portName))
            {
                Logger.Debug("COM Port arrived: " + portName);

                if (ItemArrived != null)
                    ItemArrived(this, new DiscoveryEventArgs<SerialStream>(stream, DiscoveryEventType.Arrived));
            }
        }

        /// <summary>
        /// Unknown ports are ignored. For a known port, the stream is fetched again, passed to
        /// ItemRemoved handlers and then disposed, so handlers must not keep using it afterwards.
        /// </summary>
        private void TryRemoveDevice(HardwareDiscoveryInfo info)
        {
            string portName = GetCOMPortName(info.WMIObject);

            if (portName != null && _availableCOMPorts.Remove(portName))
            {
                Logger.Debug("COM Port removed: " + portName);

                SerialStream stream = SerialStream.Get(portName, info.HardwareID);

                if (ItemRemoved != null)
                    ItemRemoved(this, new DiscoveryEventArgs<SerialStream>(stream, DiscoveryEventType.Removed));

                if (stream != null && !stream.IsDisposed)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// ".+" is greedy, so the match runs to the last ')' in the name. "USB Serial (COM3)"
        /// yields "(COM3)", and trimming both ends gives "COM3".
        /// </summary>
        public static readonly Regex COMPortRegex = new Regex(@"\(COM.+\)");
        public static string GetCOMPortName(ManagementBaseObject mbo)
        {
            string portName = null;

            try
            {
                string deviceName = mbo["Name"].ToString();

                var match = COMPortRegex.Matches(deviceName).Cast<Match>().FirstOrDefault();

                if (match != null)
                    portName = match.Value.Substring(1, match.Value.Length - 2);
            }
            catch (Exception ex)
            {
                // A missing or null Name property lands here, and the null result makes both
                // callers skip the device.
                Logger.Warn("Failed to get COM port name from ManagementBaseObject.", ex);
            }

            return portName;
        }

        #region IDiscoveryBase<SerialStream> Members

        public IEnumerable<SerialStream> GetAvailableItems()
        {
            // Each call builds a fresh list from port names only, without the hardware ID used
            // when the port arrived.
            return this._availableCOMPorts.Select(s => SerialStream.Get(s)).ToList();
        }

        public event EventHandler<DiscoveryEventArgs<SerialStream>> ItemArrived;

        public event EventHandler<DiscoveryEventArgs<SerialStream>> ItemRemoved;

        #endregion

        public void Dispose()
        {
            // Only the hardware watcher is released; streams for tracked ports are not disposed
            // here.
            _hardwareDiscovery.Dispose();
        }
    }
}
