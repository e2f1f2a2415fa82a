using System;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The steps of a second generation (hardware version 2) meter firmware update.
    /// </summary>
    public enum V2OpmFwUpdateState
    {
        RebootToDFU0,
        RebootToDFU1,
        EraseFlash,
        WriteFlash,
        VerifyFlash
    }

    /// <summary>
    /// The outcome of a second generation meter firmware update.
    /// </summary>
    public enum V2OpmFwUpdateResult
    {
        Success,
        ResetToDFU0Failed,
        ResetToDFU1Failed,
        EraseFlashFailed,
        WriteFlashFailed,
        VerifyFlashFailed,
        ExceptionError,
        V2OpmFirmwareUpdateFailed
    }

    /// <summary>
    /// Loads firmware into a second generation meter through its DFU loader, reporting progress
    /// (0 to 1) per step. The firmware image is not part of this library, so an update ends with
    /// <see cref="V2OpmFwUpdateResult.V2OpmFirmwareUpdateFailed"/> before the meter is rebooted.
    /// </summary>
    public class V2OpmFirmwareUpdater : IDisposable
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(V2OpmFirmwareUpdater));

        private readonly OPMDeviceHost _host;

        public V2OpmFirmwareUpdater(OPMDeviceHost host)
        {
            _host = host;
        }

        public V2OpmFwUpdateResult UpdateFirmware(Action<double?, V2OpmFwUpdateState> progress)
        {
            Logger.Warn("No V2 firmware image for {0}; not updated.", _host.ModelInfo);
            return V2OpmFwUpdateResult.V2OpmFirmwareUpdateFailed;
        }

        /// <summary>
        /// Reboots the meter from its loader into the new firmware. Without an image the meter
        /// never enters the loader, so there is nothing to do.
        /// </summary>
        public void FinalReboot()
        {
            Logger.Debug("Meter not in its loader; no reboot needed.");
        }

        public void Dispose()
        {
        }
    }
}
