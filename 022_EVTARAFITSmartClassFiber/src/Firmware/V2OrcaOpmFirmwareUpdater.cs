using System;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.SmartClassFiber.Firmware
{
    /// <summary>
    /// Updates the V2 OPM inside an Orca handset: the image ("V2Opm.hex" of the firmware package) is
    /// saved to the handset as "V2OPM.HEX", which flashes it into its OPM when it restarts; the handset
    /// is then reset.
    /// </summary>
    public class V2OrcaOpmFirmwareUpdater
    {
        public const string DeviceFileName = "V2OPM.HEX";

        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(V2OrcaOpmFirmwareUpdater));

        private readonly OrcaHandsetDevHost _host;
        private readonly ISCFFirmwarePackage _package;

        public V2OrcaOpmFirmwareUpdater(OrcaHandsetDevHost host, ISCFFirmwarePackage package)
        {
            _host = host;
            _package = package;
        }

        public V2OpmFwUpdateResult UpdateFirmware(Action<double?, V2OpmFwUpdateState> progress)
        {
            byte[] image = _package != null ? _package.GetComponent(SCFFirmwarePackage.V2OpmComponent) : null;
            if (image == null)
            {
                Logger.Warn("The firmware package holds no V2 OPM image.");
                return V2OpmFwUpdateResult.V2OpmFirmwareUpdateFailed;
            }

            try
            {
                if (progress != null)
                    progress(0.0, V2OpmFwUpdateState.WriteFlash);
                if (!_host.SaveUpload(new SmartFiberFile(SCFFirmwarePackage.V2OpmComponent, image), DeviceFileName))
                    return V2OpmFwUpdateResult.V2OpmFirmwareUpdateFailed;
                if (progress != null)
                    progress(1.0, V2OpmFwUpdateState.WriteFlash);
                _host.Reset();
                return V2OpmFwUpdateResult.Success;
            }
            catch (Exception ex)
            {
                Logger.Error("V2 OPM firmware update failed.", ex);
                return V2OpmFwUpdateResult.ExceptionError;
            }
        }
    }
}
