/*
 * Runs firmware updates for a PACU device on top of FirmwareUpdateSetupBase. It supplies the
 * device's current version, the catalog package's version and the update routine. The update
 * reports Started and Finished progress, records an analytics event and then re-reads the device
 * version. If that update succeeded, the device is reset when the setup finally closes.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SmartClassFiber.Firmware;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
  public class PacuFirmwareUpdateSetup : FirmwareUpdateSetupBase
  {
    private IPacuDevice _device;
    private FirmwareUpdateResult _result;

    public PacuFirmwareUpdateSetup( IPacuDevice device, IFirmwareCatalogManager catalogMgr,
      IMessageBoxService msgBoxSvc, INotificationService noteSvc,
      IEventScope eventScope, ILoggerFactory loggerFactory )
      : base( catalogMgr, msgBoxSvc, noteSvc, eventScope, loggerFactory )
    {
      _device = device;
      Initialize();
    }

    protected override Version GetDeviceVersion()
    {
      return _device.CurrentFirmwareVersion;
    }

    /// <summary>
    /// Returns null when no package info is set or it is not an SCF package. With a null available
    /// version, GetCanUpdateFirmware returns false.
    /// </summary>
    protected override Version GetAvailableVersion()
    {
      var pkg = FirmwarePackageInfo as ISCFFirmwarePackageInfo;
      return (pkg == null) ? null : pkg.Version;
    }

    /// <summary>
    /// Allows an update only when both versions are known and the device's version is not newer.
    /// For example, device 1.2 with package 1.2 or 1.3 gives true, while device 1.4 with package
    /// 1.3 gives false.
    /// </summary>
    protected override bool GetCanUpdateFirmware()
    {
      bool canUpdate = false;

      if( DeviceVersion != null && AvailableVersion != null )
      {
        canUpdate = DeviceVersion <= AvailableVersion;
      }

      return canUpdate;
    }

    protected override FirmwareFamily GetFirmwareFamily()
    {
      return FirmwareFamily.FBPPWiFi;
    }

    protected override void UpdateFirmwareBackground()
    {
      Logger.Debug( "Update firmware started" );
      RaiseUpdateProgressEvent( FirmwareUpdateState.Started, null, FirmwareUpdateResult.Unknown );
      // Starts as Error, so a missing package or a thrown exception is reported as a failed
      // update.
      SmartClassFiber.FirmwareResult updateResult = SmartClassFiber.FirmwareResult.Error;

      try
      {
        var SCFwPkg = ( _catalogMgr.MasterCatalog.GetPackage( FirmwareFamily.FBPPWiFi ) ) as ISCFFirmwarePackage;

        if( SCFwPkg != null )
        {
          var data = SCFwPkg.GetHex();
          updateResult = _device.UpdateFirmware( data );
        }
        Logger.Debug( "Update Firmware result: {0}", updateResult );
      }
      catch (Exception ex)
      {
        Logger.Error( "Exception updating firmware.", ex );
      }
      finally
      {
        // Only an explicit Success from the device counts as success. This is the value
        // DoFinalClose checks before resetting the device.
        _result = EVTARA.FIT.FiberChek.Application.Firmware.FirmwareUpdateResult.Error;
        if( updateResult == SmartClassFiber.FirmwareResult.Success )
        {
          _result = EVTARA.FIT.FiberChek.Application.Firmware.FirmwareUpdateResult.Success;
        }

        RaiseUpdateProgressEvent( FirmwareUpdateState.Finished, 1, _result );

        //analytics
        try
        {
          // Any failure while building or sending the analytics event is swallowed, so it cannot
          // change the update's outcome.
          var extraInfo = new Dictionary<string, string>();
          extraInfo.Add( "fam", FirmwareFamily.ToString() );
          extraInfo.Add( "mod", "Pacu" );
          extraInfo.Add( "sno", _device.Label );
          extraInfo.Add( "v0", MiscUtils.TryToString( DeviceVersion, "NA" ) );
          extraInfo.Add( "v1", MiscUtils.TryToString( AvailableVersion, "NA" ) );
          extraInfo.Add( "res0", _result.ToString() );
          extraInfo.Add( "res1", updateResult.ToString() );
          ActivityMonitor.Instance.TrackEvent( "Device Setup", "Firmware Update", extraInfo, false );
        }
        catch { }
      }

      // Read again after the update, so DeviceVersion reflects whatever the device now reports.
      DeviceVersion = _device.CurrentFirmwareVersion;
    }

    public override ConnectionType GetConnectionType()
    {
      return ConnectionType.All;
    }

    protected override void FactoryResetBackground()
    {

    }

    /// <summary>
    /// The device is reset only after a successful update in this setup, and before the base class
    /// finishes closing.
    /// </summary>
    public override void DoFinalClose( bool changesCommitted )
    {
      if( _result == EVTARA.FIT.FiberChek.Application.Firmware.FirmwareUpdateResult.Success )
      {
        Logger.Debug( "Resetting Device..." );
        _device.Reset();
      }

      base.DoFinalClose( changesCommitted );
    }
  }
}
