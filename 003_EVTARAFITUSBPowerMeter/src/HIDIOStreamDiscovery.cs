/*
 * Tracks which USB HID devices from a fixed vendor/product list are present, and keeps one open
 * HIDIOStream per device path in the base discovery's item set. A LibUsbDotNet notifier fires on
 * arrival or removal of a listed device and triggers a rescan. PreviewGetAvailableItems triggers
 * the same rescan. Each rescan lists present HID interface paths through SetupAPI and diffs them
 * against the paths already opened. New paths get a PowerChekHIDStream or MinnowStream, and
 * vanished paths are closed and removed. Scans and stream disposal share _actualOpenPaths and
 * Items under _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using EVTARA.FIT.Devices;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify.Info;
using LibUsbDotNet.DeviceNotify;

namespace EVTARA.FIT.USBPowerMeter
{
	public class HIDIOStreamDiscovery : DiscoveryBase<HIDIOStream, String>, IDisposable
    {
        /// <summary>
        /// Vendor/product pairs, VID first then PID, that this discovery handles.
        /// FindOpenDevicePaths scans for each pair in turn, and the notifier handler ignores every
        /// other device.
        /// </summary>
        private static readonly ReadOnlyArray<HardwareID> DiscoverableHardwareIDs = new ReadOnlyArray<HardwareID>(
            new HardwareID[]{
                new HardwareID(1003, 8211),
                new HardwareID(5518, 8226),
                new HardwareID(5518, 8225),
                new HardwareID(1003, 12269),
            },
            true
        );

        private static ILogger Logger = LoggingService.GetLogger("HIDIOStreamDiscovery");



        private Set<String> _resurrectionCandidates = new Set<string>();
        private Set<String> _actuallyRemovedResCandidates = new Set<string>();
        /// <summary>
        /// Paths that currently have an open stream in Items. Each scan diffs against this set, and
        /// it is changed only under _lock.
        /// </summary>
        private Set<String> _actualOpenPaths = new Set<string>();

        private IDeviceNotifier usbDeviceNotifier;
        
        private bool disposed;
        /// <summary>
        /// Set by an arrival notification and cleared by the next scan. That scan then rescans
        /// until the path count grows.
        /// </summary>
        private bool expectNewDevice;

        private const int MaxRetryCount = 10;

        private object _lock = new object();

        /// <summary>
        /// The key selector makes each stream's ConnectionPathID string its key in Items, which is
        /// why removal can index Items by path. The notifier is opened here, so hot-plug events can
        /// arrive as soon as construction ends.
        /// </summary>
        public HIDIOStreamDiscovery()
            : base(di => (String)di.ConnectionPathID)
        {
            // Initialize UsbDeviceNotifier
            usbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
            usbDeviceNotifier.OnDeviceNotify += new EventHandler<DeviceNotifyEventArgs>(usbDevNotifier_OnDeviceNotify);
        }

        private void usbDevNotifier_OnDeviceNotify(object sender, DeviceNotifyEventArgs e)
        {
            if (e.Device != null)
            {
                Logger.Debug("{0}, {1}, {2}", e.Device.IdProduct, e.Device.IdVendor, e.EventType);
                HardwareID id = new HardwareID(e.Device.IdVendor, e.Device.IdProduct);
                // Only arrival and complete removal of a listed device cause a rescan. Other event
                // types and unlisted IDs are just logged.
                if (DiscoverableHardwareIDs.Contains(id) && (e.EventType == EventType.DeviceArrival || e.EventType == EventType.DeviceRemoveComplete))
                {
                    if (e.EventType == EventType.DeviceArrival) expectNewDevice = true;
                    ReenumerateDevices(); 
                }
            }
        }

        // Re-enumerate currently available HID device stream items.
        private void ReenumerateDevices()
        {
            OPMDeviceHost.ReflashPowerChek();

            Logger.Debug("Re-enumerating available HID device streams...");
            var pathsNow = FindOpenDevicePaths();
            Logger.Debug("Found {0} open path(s)", pathsNow.Count);
            if (expectNewDevice)
            {
                expectNewDevice = false;
                int i = 0;
                // After an arrival the new interface may not be listed yet, so this rescans up to
                // MaxRetryCount times while the count is not above the known count. Example: with
                // 2 open paths, scans returning 2, 2, 3 stop at i = 2.
                for (; i < MaxRetryCount && pathsNow.Count <= _actualOpenPaths.Count; i++, pathsNow = FindOpenDevicePaths()) ;
                // If ten rescans find no extra path, this scan gives up and leaves the sets and
                // Items untouched.
                if (pathsNow.Count <= _actualOpenPaths.Count)
                {
                    Logger.Warn("Did not find the expected added device path");
                    return;
                }
                else Logger.Debug("Found expected device path on retry # {0}", i);                
            }
            HardwareID hardwareId;

            // Serializes a scan with stream_Disposed, since both change _actualOpenPaths and
            // Items.
            lock (_lock)
            {
                // Snapshot taken inside the lock, so a concurrent scan sees the paths this one
                // opened, and the set differences are not computed against a set modified inside
                // the loops below.
                var oldPaths = _actualOpenPaths.ToArray();

                var addedPaths = pathsNow.Except(oldPaths);
                var removedPaths = oldPaths.Except(pathsNow);

                foreach (var path in addedPaths)
                {
                    // New path
                    HardwareID.TryParse(path, out hardwareId);
                    HIDIOStream stream = null;
                    try
                    {
                        // PIDs 8226 and 8225 get a PowerChekHIDStream, and every other listed ID
                        // gets a MinnowStream.
                        if (hardwareId.PID == 8226 || hardwareId.PID == 8225)
                            stream = new PowerChekHIDStream(path, this);
                        else
                            stream = new MinnowStream(path, this);
                        // The path is recorded only after the stream constructor succeeds. A
                        // device that fails with a sharing violation therefore shows up as added
                        // again on the next scan and is retried.
                        stream.Disposed += new EventHandler(stream_Disposed);
                        _actualOpenPaths.Add(path);
                        AddItem(stream);
                    }
                    catch (HIDDeviceException ex)
                    {
                        // handling Device in use exception (ERROR_SHARING_VIOLATION)
                        if (ex.Win32Error == 32)
                        {
                            Logger.Warn("Failed to open device because it is being used by another process.");
                        }
                        else
                        {
                            // Any other open failure leaves the scan. Streams already added in
                            // this loop stay registered.
                            throw;
                        }
                    }
                }
                foreach (var path in removedPaths)
                {
                    _actualOpenPaths.Remove(path);
                    // Former path
                    var stream = Items[path];
                    // The handler is detached before Close, so stream_Disposed does not run for a
                    // stream that this loop removes itself.
                    stream.Disposed -= new EventHandler(stream_Disposed);
                    stream.Close();
                    RemoveItem(stream);
                }
            }
        }

        /// <summary>
        /// Handles a stream disposed outside a scan. It drops the stream from both _actualOpenPaths
        /// and Items, so if the device is still present the next scan treats its path as new.
        /// </summary>
        void stream_Disposed(object sender, EventArgs e)
        {
            HIDIOStream deviceIOStream  =sender as HIDIOStream;
            if(deviceIOStream != null)
                lock (_lock)
                {
                    deviceIOStream.Disposed -= new EventHandler(stream_Disposed);
                    _actualOpenPaths.Remove((String)deviceIOStream.ConnectionPathID);
                    RemoveItem(deviceIOStream);
                }
        }

        /// <summary>
        /// Runs a full rescan, so the items held afterwards match the devices present now.
        /// </summary>
        protected override void PreviewGetAvailableItems()
        {
            ReenumerateDevices();
        }

        /// <summary>
        /// Returns every present HID interface path that contains a listed ID, formatted as
        /// four-digit lowercase hex. For example, HardwareID(5518, 8226) matches paths containing
        /// "vid_158e&amp;pid_2022". The list is empty if nothing matches.
        /// </summary>
        public static IList<String> FindOpenDevicePaths()
        {
            Logger.Debug("finding open device paths...");
            IList<String> paths = new List<string>();

            foreach (HardwareID hid in DiscoverableHardwareIDs)
            {
                string vidPidStr = string.Format(CultureInfo.InvariantCulture, @"vid_{0:x4}&pid_{1:x4}", hid.VID, hid.PID);

                Guid hidGuid = Win32Usb.HIDGuid;
                // A new information set is built per hardware ID, and the finally block frees it
                // even when enumeration throws.
                IntPtr hInfoSet = Win32Usb.SetupDiGetClassDevs(ref hidGuid, null, System.IntPtr.Zero,
                    0x10 | 2); // 0x10 = DIGCF_DEVICEINTERFACE; 2 = DIGCF_PRESENT

                try
                {
                    Win32Usb.DeviceInterfaceData oInterface = new Win32Usb.DeviceInterfaceData();
                    oInterface.Size = Marshal.SizeOf(oInterface);

                    int idx = 0;
                    // Interfaces are fetched by increasing index until the call returns false,
                    // which ends the list.
                    while (Win32Usb.SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref hidGuid, (uint)idx, ref oInterface))
                    {
                        string path = GetDevicePath(hInfoSet, ref oInterface);
                        
                        // Paths whose detail lookup failed come back null and are skipped.
                        if (path != null && path.IndexOf(vidPidStr) >= 0)
                        {
                            // Only a 0–1023 hash of the path is logged, not the path itself.
                            Logger.Debug("EVTARA device found, path hash = {0}", Math.Abs(path.GetHashCode() % 1024));
                            paths.Add(path);
                        }

                        idx++;
                    }
                }
                catch (Exception ex)
                {
                    // Any enumeration failure is rethrown as a HIDDeviceException carrying the
                    // full exception text.
                    throw HIDDeviceException.GenerateError(ex.ToString());
                }
                finally
                {
                    // Free up memory by destroying the list created
                    Win32Usb.SetupDiDestroyDeviceInfoList(hInfoSet);
                }
            }

            return paths;
        }

        /// <summary>
        /// Uses the two-call SetupAPI pattern. The first call, with no buffer, is expected to fail
        /// and report the needed length in iLength. The second call fills the detail structure with
        /// that length.
        /// </summary>
        private static String GetDevicePath(IntPtr hInfoSet, ref Win32Usb.DeviceInterfaceData oInterface)
        {
            try
            {
                // Get length of structure
                uint iLength = 0;
                if (false == Win32Usb.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface,
                    System.IntPtr.Zero, 0, ref iLength, System.IntPtr.Zero))
                {
                    Win32Usb.DeviceInterfaceDetailData devicedetail = new Win32Usb.DeviceInterfaceDetailData();
                    // The Size field must hold the size of the structure's fixed header, not the
                    // buffer, and that size differs between 64-bit and 32-bit processes.
                    if (System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8)
                        devicedetail.Size = 8;
                    else
                        devicedetail.Size = 5;

                    // Read the device path into the detail structure
                    if (Win32Usb.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref devicedetail,
                        iLength, ref iLength, System.IntPtr.Zero))
                    {
                        return devicedetail.DevicePath;
                    }
                }
            }

            catch (Exception e)
            { Logger.Debug(e.Message); }

            // Reached when either call fails or throws, so callers get null instead of an
            // exception.
            return null;

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Dispose
        private void Dispose(bool disposing)
        {
            // The disposed flag turns repeat calls into no-ops.
            if (!disposed)
            {
                if (disposing)
                {
                    // close devices and stop existing threads
                    if (usbDeviceNotifier != null)
                    {
                        // Release DeviceNotifier if it is created before and stop listening event
                        usbDeviceNotifier.Enabled = false;
                        usbDeviceNotifier.OnDeviceNotify -= new EventHandler<DeviceNotifyEventArgs>(usbDevNotifier_OnDeviceNotify);
                    }
                    // Every open stream is disposed along with the discovery.
                    foreach (var item in Items.Values)
                    {
                        item.Dispose();
                    }
                }
                usbDeviceNotifier = null;
                disposed = true;
            }
        }
    }
}
