using System;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The outcome of a power meter firmware update.
    /// </summary>
    public enum OPMFirmwareResult
    {
        Unknown = 0,
        Success,
        Error,
        AbortingUpdate,
        ResponseTimedOut,
        PrematureBootTimeout,
        BootResponseTimedOut,
        WatchdogCheckCompleted,
        /// <summary>
        /// The meter is reached over Bluetooth; firmware is loaded over the USB tether only.
        /// </summary>
        IsBluetooth
    }

    /// <summary>
    /// Loads firmware into first generation power meters (over USB) and reports the steps of the
    /// update. The firmware images are not part of this library: there is no latest version, and an
    /// update ends with <see cref="OPMFirmwareResult.Error"/> before the meter is touched.
    /// </summary>
    public static class OPMFirmwareUpdater
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(OPMFirmwareUpdater));

        /// <summary>
        /// Occurs when the update starts, with the handle that <see cref="CancelUpdate"/> sets
        /// (with no image an update never starts).
        /// </summary>
        public static event Action<ManualResetEvent> FirmwareUpdateStarted;

        /// <summary>
        /// Occurs when the meter has rebooted into its firmware loader.
        /// </summary>
        public static event Action FirmwareBootComplete;

        public static event Action<OPMFirmwareResult> FirmwareUpdateComplete;

        /// <summary>
        /// Set to ask a running update to stop.
        /// </summary>
        public static bool CancelUpdate { get; set; }

        /// <summary>
        /// The version of the firmware image an update of this meter would load; null without an image.
        /// </summary>
        public static Version GetLatestFirmwareVersion(OPMDeviceHost host)
        {
            return null;
        }

        /// <summary>
        /// Updates the firmware of the meter and waits for the outcome.
        /// </summary>
        public static OPMFirmwareResult UpdateFirmware(OPMDeviceHost host)
        {
            CancelUpdate = false;
            OPMFirmwareResult result;
            var pck = host as PowerChekDeviceHost;
            if (pck != null && pck.ConnectionMode == ConnectionType.Bluetooth)
            {
                result = OPMFirmwareResult.IsBluetooth;
            }
            else
            {
                // No image to load (GetLatestFirmwareVersion): the meter is left as it is.
                Logger.Warn("No firmware image for {0}; not updated.", host.ModelInfo);
                result = OPMFirmwareResult.Error;
            }
            var eh = FirmwareUpdateComplete;
            if (eh != null) { eh(result); }
            return result;
        }

        /// <summary>
        /// Called when a meter came up in its firmware loader, to finish an update that was cut off.
        /// </summary>
        public static void ReflashPowerChek()
        {
            OPMDeviceHost.ReflashPowerChek();
        }
    }
}
