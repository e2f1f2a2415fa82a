using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Represents logged HID device interface discovery.
    /// </summary>
    public class HIDOPMDeviceInterfaceDiscovery : DeviceInterfaceDiscoveryBase<IOPMDeviceInterface, string>, ISupportResurrection
    {
        private const int MaxRetryCount = 10;

        private static ILogger Logger = LoggingService.GetLogger("HIDOPMDeviceInterfaceDiscovery");

        #region Fields

        /// <summary>
        /// Only these vendor/product pairs are matched, both for notifier events and for path
        /// enumeration; any other USB device is ignored.
        /// </summary>
        private static readonly ReadOnlyArray<HardwareID> DiscoverableHardwareIDs = new ReadOnlyArray<HardwareID>(
            new[]
            {
                new HardwareID(0x3eb, 0x2013), // USB HID HW ID
                new HardwareID(0x158e, 0x2022), // PowerChek HID HW ID
                new HardwareID(0x158e, 0x2021), // PowerChek USB CDC HW ID
                new HardwareID(0x3eb, 0x2FED) // ZeusU Lifieber Loader HW ID
            },
            true);

        private bool disposed;

        /// <summary>
        /// USB Device Notifier
        /// </summary>
        private IDeviceNotifier usbDeviceNotifier;

        /// <summary>
        /// Flag indicating an attach or remove event transpired
        /// </summary>
        private bool expectNewDevice = false;

        /// <summary>
        /// List of devices to ignore in discovery and open when attached (list of powercheks that have sent a tantor with null screens)
        /// </summary>
        private Set<string> _resurrectionCandidates = new Set<string>();

        /// <summary>
        /// List of actually removed resurrectionCandidates
        /// </summary>
        private Set<string> _actuallyRemovedResCandidates = new Set<string>();

        /// <summary>
        /// List of open paths
        /// </summary>
        private Set<string> _actualOpenPaths = new Set<string>();

        #endregion

        /// <summary>
        /// Initializes a new HIDDeviceInterfaceDiscovery instance.
        /// </summary>
        public HIDOPMDeviceInterfaceDiscovery()
            : base(di => (string)di.ConnectionPathID)
        {
            // Subscribing here means events can arrive before any caller asks for items; Dispose
            // disables the notifier and unsubscribes.
            usbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
            usbDeviceNotifier.OnDeviceNotify += usbDevNotifier_OnDeviceNotify;
        }

        private void usbDevNotifier_OnDeviceNotify(object sender, DeviceNotifyEventArgs e)
        {
            if (e.Device != null)
            {
                Logger.Debug("{0}, {1}, {2}", e.Device.IdProduct, e.Device.IdVendor, e.EventType);
                HardwareID changed = new HardwareID(e.Device.IdVendor, e.Device.IdProduct);

                //added or removed USB device is HID we want
                if (DiscoverableHardwareIDs.Contains(changed))
                {
                    // Other event types are ignored. Only an arrival sets expectNewDevice, because
                    // a removal's path is already gone when enumeration runs.
                    if (e.EventType == EventType.DeviceArrival ||
                        e.EventType == EventType.DeviceRemoveComplete)
                    {
                        if (e.EventType == EventType.DeviceArrival)
                            expectNewDevice = true;

                        ReenumerateDevices();
                    }
                }
            }
        }

        /// <summary>
        /// Rereads all available HID device interfaces and updates the internal list of items.
        /// </summary>
        private void ReenumerateDevices()
        {
			OPMDeviceHost.ReflashPowerChek();

            Logger.Debug("Re-enumerating available HID device interfaces...");
            var freshPaths = FindOpenDevicePaths();
            Logger.Debug("Found {0} open path(s)", freshPaths.Count);

            // After an arrival the new path may not be listed yet, so enumeration is repeated up
            // to MaxRetryCount more times. For example, with 2 open paths it keeps retrying while
            // 2 or fewer are found.
            if (expectNewDevice)
            {
                int i;
                for (i = 0; i < MaxRetryCount && freshPaths.Count <= _actualOpenPaths.Count; freshPaths = FindOpenDevicePaths(), i++)
                { }

                // Returns without changing open paths or items, and expectNewDevice is cleared, so
                // the next enumeration processes whatever paths it finds.
                if (freshPaths.Count <= _actualOpenPaths.Count)
                {
                    Logger.Warn("Did not find the expected added device path");
                    expectNewDevice = false;
                    return;
                }
                Logger.Debug("Found expected device path on retry # {0}", i);
            }

            expectNewDevice = false;
            // A snapshot is needed because the Except queries below are lazy and the loops change
            // _actualOpenPaths while they are enumerated.
            var oldPaths = _actualOpenPaths.ToArray();

            //Find out which devices were attached/removed, add or remove as required
            var newPaths = freshPaths.Except(oldPaths);
            var removedPaths = oldPaths.Except(freshPaths);

            foreach (var path in newPaths)
            {
                if (!_resurrectionCandidates.Contains(path))
                {
					// Paths carrying the PowerChek HID ids get a PowerChek interface; every other
					// matched id is handled as a Minnow device.
					if (path.Contains("hid#vid_158e&pid_2022"))
					{
						this.AddDevice(new PowerChekDeviceInterface(new PowerChekHIDStream(path, this), this));
					}
					else
					{
						this.AddDevice(new MinnowDeviceInterface(new MinnowStream(path, this), this));
					}
                    _actualOpenPaths.Add(path);
                }
                else
                {
                    _actualOpenPaths.Add(path);
                    // A candidate kept its interface in Items when it was removed, so it gets a
                    // fresh stream instead of being added again. This requires Items to still hold
                    // the path key.
                    var pcdi = this.Items[path];
                    if (pcdi is PowerChekDeviceInterface pckDI)
                        pckDI.Reconnect(new PowerChekHIDStream(path, this));
                    else if (pcdi is MinnowDeviceInterface minDI)
                        minDI.Reconnect(new MinnowStream(path, this));
                    _resurrectionCandidates.Remove(path);
                    _actuallyRemovedResCandidates.Remove(path);
                }
            }

            foreach (var path in removedPaths)
            {
                _actualOpenPaths.Remove(path);
                var toRemove = this.Items[path];
                toRemove.Disconnect();
                // Candidates are disconnected but left in Items; recording them lets
                // RemoveResurrectionCandidate drop them later.
                if (!_resurrectionCandidates.Contains(path))
                {
                    this.RemoveDevice(toRemove);
                }
                else
                {
                    _actuallyRemovedResCandidates.Add(path);
                }
            }
        }

        /// <summary>
        /// Rereads the attached device interfaces if the connection path has updated and updates the list of cached items accordingly.
        /// </summary>
        protected override void PreviewGetAvailableItems()
        {
            // Every request for items re-enumerates, not only requests made after notifier events.
            ReenumerateDevices();
        }

        /// <summary>
        /// Adds a device to the list of resurrection candidates
        /// </summary>
        /// <param name="connectionPathID"></param>
        /// <returns></returns>
        public bool AddResurrectionCandidate(object connectionPathID)
        {
            // Keyed by ToString() so entries compare against the string path keys used in Items.
            return _resurrectionCandidates.Add(connectionPathID.ToString());
        }

        /// <summary>
        /// Removes a device from the list of resurrection candidates.
        /// </summary>
        /// <param name="connectionPathID"></param>
        /// <returns></returns>
        public bool RemoveResurrectionCandidate(object connectionPathID)
        {
            var connPathId = connectionPathID.ToString();
            // A candidate whose device is already gone was skipped by the removal loop, so it is
            // removed from Items here, whatever kind of interface is stored.
            if (_actuallyRemovedResCandidates.Contains(connPathId))
            {
                var toRemove = this.Items[connPathId];
                this.RemoveDevice(toRemove);
                _actuallyRemovedResCandidates.Remove(connPathId);
            }
            return _resurrectionCandidates.Remove(connectionPathID.ToString());
        }

        /// <summary>
        /// Gets the enumerable collection of HID paths that are ok to be removed from the device interface discovery list
        /// </summary>
        public IEnumerable<object> ResurrectionCandidates
        {
            get
            {
                // Returns a copy, so callers can enumerate it while candidates are added or
                // removed.
                return _resurrectionCandidates.Cast<object>().ToArray();
            }
        }

        /// <summary>
        /// Retuns a list of device paths that are open (HID devices are single-user)
        /// </summary>
        public static IList<string> FindOpenDevicePaths()
        {
            Logger.Debug("finding open device paths...");
            IList<string> retVal = new List<string>();

            foreach (var hwId in DiscoverableHardwareIDs)
            {
                // HardwareID(0x3eb, 0x2FED) gives "vid_03eb&pid_2fed"; x4 pads to four lower-case
                // hex digits.
                var desiredID = string.Format(CultureInfo.InvariantCulture, "vid_{0:x4}&pid_{1:x4}", hwId.VID, hwId.PID);

                // retrieve the identifier for Win32 that uniquely identifies what a HID is
                var classGuid = Win32Usb.HIDGuid;

                // now use that GUID to get a list of all HIDs in the system
                var hInfoSet = Win32Usb.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, 0x00000012u); // DIGCF_PRESENT | DIGCF_DEVICEINTERFACE
                try
                {
                    // retrieve the interface details for each HID in the list
                    var oInterfaceData = new Win32Usb.DeviceInterfaceData();
                    // SetupAPI requires the size field to be set before the enumeration call.
                    oInterfaceData.Size = Marshal.SizeOf(oInterfaceData);

                    // Stops at the first index where the call returns false. The whole HID list is
                    // walked once per hardware ID.
                    for (int i = 0; Win32Usb.SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref classGuid, (uint)i, ref oInterfaceData); i++)
                    {
                        // iterate through the list of HIDs, retrieving the path to that HID
                        var potentialDevicePath = GetDevicePath(hInfoSet, ref oInterfaceData);
                        if (potentialDevicePath != null && potentialDevicePath.IndexOf(desiredID) >= 0)
                        {
                            // Logs a value from 0 to 1023 derived from the path hash instead of
                            // the path itself.
                            Logger.Debug("EVTARA device found, path hash = {0}", Math.Abs(potentialDevicePath.GetHashCode() % 1024));
                            retVal.Add(potentialDevicePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a HIDDeviceException; the finally still destroys
                    // the info set.
                    throw HIDDeviceException.GenerateError(ex.ToString());
                }
                finally
                {
                    // clean up our list
                    Win32Usb.SetupDiDestroyDeviceInfoList(hInfoSet);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves an individual device path from Win32/Windows
        /// </summary>
        static string GetDevicePath(IntPtr hInfoSet, ref Win32Usb.DeviceInterfaceData oInterface)
        {
            try
            {
                // get the buffer size for this particular device
                uint iBufferSize = 0;
                // The first call has no buffer and only reports the required size, so it is
                // expected to fail. Only that failure leads on to the real request.
                if (!Win32Usb.SetupDiGetDeviceInterfaceDetail(
                    hInfoSet, ref oInterface, IntPtr.Zero, 0, ref iBufferSize, IntPtr.Zero))
                {
                    // allocate the detail structure and retrieve the device path.
                    Win32Usb.DeviceInterfaceDetailData
                     oDetail = new Win32Usb.DeviceInterfaceDetailData();
                    // SetupAPI wants the size of the fixed header, not the marshalled struct: 8
                    // with 64-bit packing and 5 with 32-bit packing.
                    if (Marshal.SizeOf(typeof(IntPtr)) == 8)
                        oDetail.Size = 8; //64 bit
                    else
                        oDetail.Size = 5; //32 bit
                    if (Win32Usb.SetupDiGetDeviceInterfaceDetail(
                            hInfoSet, ref oInterface, ref oDetail, iBufferSize, ref iBufferSize, IntPtr.Zero))
                        return oDetail.DevicePath;
                }
            }
            catch (Exception ex) // Catch any exceptions sent by the P/Invoke libraries - stops us crashing.
            {
                Logger.Debug(ex.Message);
            }
            // A null path makes the caller skip this interface.
            return null; // Didn't find a device, return null.
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the device interface discovery.
        /// </summary>
        public override void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disposes internal IO streams.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (usbDeviceNotifier != null)
                    {
                        usbDeviceNotifier.Enabled = false;
                        usbDeviceNotifier.OnDeviceNotify -= usbDevNotifier_OnDeviceNotify;
                    }

                    // Disposes every interface still in Items, including disconnected resurrection
                    // candidates.
                    foreach (var item in Items.Values)
                    {
                        item.Dispose();
                    }
                }
                usbDeviceNotifier = null;
                disposed = true;
            }
        }

        #endregion //IDisposable members
    }
}
