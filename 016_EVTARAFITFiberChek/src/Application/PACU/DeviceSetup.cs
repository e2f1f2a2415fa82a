/*
 * Builds the setup window for one PACU device from three child setups: device info, power settings
 * and firmware update. Each child is resolved from the Unity container with this same device
 * injected. While the window is open, it watches the device manager's list of available devices.
 * It warns and closes itself if its device is removed from that list. Dispose stops that watch.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Application.Properties;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Application.Devices;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
  public class DeviceSetup : SetupGroup, IDeviceSetup
  {
    private readonly IPacuDevice _device;
    private IPacuDeviceManager _deviceMgr;
    private IMessageBoxService _msgBoxSvc;

    public DeviceSetup( IPacuDevice device, IPacuDeviceManager deviceMgr, IUnityContainer container,
      IEventScope eventScope, IMessageBoxService msgBoxSvc, ILoggerFactory loggerFactory )
      : base( new LocalizedString( "{N} Setup", device.DisplayName ), eventScope, loggerFactory,
      MiscUtils.FullName( EventIDs.Window.DeviceSetupPreviewClosed ),
      MiscUtils.FullName( EventIDs.Window.DeviceSetupClosed ) )
    {
      _device = device;
      _deviceMgr = deviceMgr;
      _msgBoxSvc = msgBoxSvc;

      ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += new NotifyCollectionChangedEventHandler(availableDevices_CollectionChanged);

      // Device info receives the device through an object-typed override, and the other two
      // children through an IPacuDevice override, so every child is bound to the device this
      // window was built for.
      AddChild( container.Resolve<EVTARA.FIT.FiberChek.Application.ORCA.DeviceInfoSetup>( new DependencyOverride<object>( device ) ) );
      AddChild( container.Resolve<PowerSettingsSetup>( new DependencyOverride( typeof (IPacuDevice), device ) ) );
      AddChild( container.Resolve<PacuFirmwareUpdateSetup>( new DependencyOverride( typeof (IPacuDevice), device ) ) );
    }

    /// <summary>
    /// Runs on every change to the available list. Only a Remove action whose removed items include
    /// this exact device object shows the warning and calls Close.Execute(false). Additions, or
    /// removals of other devices, leave the window open.
    /// </summary>
    void availableDevices_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      //check if the device we are currently opened is disconnected
      if ( e.Action == NotifyCollectionChangedAction.Remove &&
           e.OldItems != null && e.OldItems.Contains( _device ) )
      {
        _msgBoxSvc.Show( "ErrorCode.DeviceDisconnected".Localize( FCProAppInfo.AppName ), MessageBoxResponse.Ok, MessageBoxType.Warning );
        Close.Execute( false );
      }
    }

    public IPacuDevice Device
    {
      get
      {
        return _device;
      }
    }

    public string DeviceName
    {
      get
      {
        return _device.DisplayName;
      }
    }

    public override void CommitChanges()
    {
      //does nothing because PowerSettingsSetup and FirmwareUpdateSetup handle their own and the device doesn't have
      //anything to do with this setup for PACU
    }

    protected override void DoDispose()
    {
      // The null check, together with nulling the manager below, makes a second dispose do nothing
      // instead of unsubscribing again.
      if( _deviceMgr != null )
      {
        ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged -= availableDevices_CollectionChanged;
        _deviceMgr = null;
      }
    }
  }
}
