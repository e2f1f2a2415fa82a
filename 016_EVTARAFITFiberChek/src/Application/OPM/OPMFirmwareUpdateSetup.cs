/*
 * Hooks one OPM device into the shared firmware-update flow of its base class. The constructor
 * subscribes to three static OPMFirmwareUpdater events and fills DeviceVersion, AvailableVersion
 * and CanUpdateFirmware. UpdateFirmwareBackground then runs the device's blocking UpdateFirmware
 * call. While that call runs, the static events turn start, boot and completion into progress
 * events. Completion also maps the device's result to a success or error result with a localized
 * message. Afterwards an analytics record is sent and DeviceVersion is re-read, and DoDispose must
 * run to detach the static handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
   public class OPMFirmwareUpdateSetup : FirmwareUpdateSetupBase
   {
      private IOPMDevice _device;
      private ManualResetEvent _cancelEvent;
      private OPMFirmwareResult _updateResult;

      private FirmwareUpdateResult _result;

      public OPMFirmwareUpdateSetup(IOPMDevice device, IFirmwareCatalogManager catalogMgr, IMessageBoxService msgBoxSvc,
         INotificationService noteSvc, IEventScope eventScope, ILoggerFactory loggerFactory)
         : base(catalogMgr, msgBoxSvc, noteSvc, eventScope, loggerFactory)
      {
         _device = device;
         // The events are static, so every live instance gets every update notification until its
         // DoDispose removes these handlers.
         OPMFirmwareUpdater.FirmwareUpdateStarted += OnFirmwareUpdateStarted;
         OPMFirmwareUpdater.FirmwareBootComplete += OnFirmwareBootComplete;
         OPMFirmwareUpdater.FirmwareUpdateComplete += OnFirmwareUpdateComplete;

         DeviceVersion = GetDeviceVersion();
         AvailableVersion = GetAvailableVersion();
         // Must come after the two lines above, because GetCanUpdateFirmware reads the
         // DeviceVersion and AvailableVersion they set.
         CanUpdateFirmware = GetCanUpdateFirmware();
      }

      public int HardwareVersion
      {
         get { return _device.HardwareVersion; }
      }

      protected override Version GetDeviceVersion()
      {
         return _device.CurrentFirmwareVersion;
      }

      protected override Version GetAvailableVersion()
      {
         // Only hardware version 1 or lower gets a catalog version. Any higher hardware version
         // gets null, which makes GetCanUpdateFirmware return false.
         if (_device.HardwareVersion <= 1)
            return _device.LatestFirmwareVersion;

         return null;
      }

      protected override bool GetCanUpdateFirmware()
      {
         bool CanUpdateFirmware = false;
         // If either version is missing, no update is offered. Equal versions count as updatable,
         // e.g. device 1.14 against available 1.14 gives true. An available version of exactly
         // 1.14 is also accepted even when the device reports something later, such as 1.20.
         if (DeviceVersion != null && AvailableVersion != null)
         {
            // A good version and a newer version
            CanUpdateFirmware = (DeviceVersion <= AvailableVersion) || AvailableVersion == new Version(1, 14);
         }
         return CanUpdateFirmware;
      }

      protected override FirmwareFamily GetFirmwareFamily()
      {
         return FirmwareFamily.OPM;
      }

      private void OnFirmwareUpdateStarted(ManualResetEvent e)
      {
         Logger.Debug("OPM firmware update started");
         _cancelEvent = e;
         // The cancel handle from the updater is kept in _cancelEvent, and the UI is told the
         // device is waiting to boot.
         RaiseUpdateProgressEvent(FirmwareUpdateState.Started, null, FirmwareUpdateResult.Unknown, "Waiting to Boot".Localize());
      }

      private void OnFirmwareBootComplete()
      {
         Logger.Debug("OPM firmware boot complete");
         RaiseUpdateProgressEvent(FirmwareUpdateState.Running, null, FirmwareUpdateResult.Unknown, "Writing Firmware".Localize());
      }

      private void OnFirmwareUpdateComplete(OPMFirmwareResult e)
      {
         Logger.Debug("OPM firmware update complete");
         _updateResult = e;
         // Starts as Error, so every device status except Success, including AbortingUpdate and
         // time-outs, is reported as an error.
         _result = FirmwareUpdateResult.Error;
         if (_updateResult == OPMFirmwareResult.Success)
            _result = FirmwareUpdateResult.Success;

         String result = null;
         // Statuses not listed here leave the message null. IsBluetooth gets a fixed text rather
         // than a localized form of the status itself.
         switch (_updateResult)
         {
            case OPMFirmwareResult.Success:
            case OPMFirmwareResult.AbortingUpdate:
            case OPMFirmwareResult.ResponseTimedOut:
            case OPMFirmwareResult.PrematureBootTimeout:
            case OPMFirmwareResult.BootResponseTimedOut:
            case OPMFirmwareResult.WatchdogCheckCompleted:
               result = _updateResult.Localize();
               break;
            case OPMFirmwareResult.IsBluetooth:
               result = "CannotUpdateFirmwareOverBT".Localize();
               break;
         }
         // Progress 1 marks the finished state.
         RaiseUpdateProgressEvent(FirmwareUpdateState.Finished, 1, _result, result);
      }

      protected override void UpdateFirmwareBackground()
      {
         // Perform the update
         OPMFirmwareResult updateResult = OPMFirmwareResult.Error;
         try
         {
            updateResult = _device.UpdateFirmware();

            Logger.Debug("Update Firmware result: {0}", updateResult);
         }
         catch (Exception e)
         {
            Logger.Error("Exception updating firmware.", e);
         }
         finally
         {
            // Analytics failures are swallowed so the DeviceVersion refresh below still runs.
            try
            {
               Dictionary<String, String> item = new Dictionary<String, String>();
               item.Add("fam", "OPM");
               // Underscores in the device type name become hyphens, e.g. a type named A_B is sent
               // as "A-B".
               item.Add("mod", _device.DeviceType.ToString().Replace('_', '-'));
               // PowerChek devices report their Label as the serial number; others use
               // SerialNumberString.
               if (_device is IPowerChekDevice)
               {
                  item.Add("sno", ((IPowerChekDevice)_device).Label);
               }
               else
               {
                  item.Add("sno", _device.SerialNumberString);
               }
               item.Add("v0", MiscUtils.TryToString(DeviceVersion, "NA"));
               item.Add("v1", MiscUtils.TryToString(AvailableVersion, "NA"));
               // Holds whatever OnFirmwareUpdateComplete last set, or the enum's default if that
               // event never reached this instance.
               item.Add("res0", _result.ToString());
               item.Add("res1", updateResult.ToString());
               ActivityMonitor.Instance.TrackEvent("Device Setup", "Firmware Update", item, false);
            }
            catch
            {
            }
            // update the form version
            DeviceVersion = _device.CurrentFirmwareVersion;
         }
      }

      protected override void DoDispose()
      {
         OPMFirmwareUpdater.FirmwareUpdateStarted -= OnFirmwareUpdateStarted;
         OPMFirmwareUpdater.FirmwareBootComplete -= OnFirmwareBootComplete;
         OPMFirmwareUpdater.FirmwareUpdateComplete -= OnFirmwareUpdateComplete;
      }

      public override ConnectionType GetConnectionType()
      {
         return ConnectionType.USB;
      }

      protected override void FactoryResetBackground()
      {
         // Factory reset has no effect for this device family.
         return;
      }
   }
}
