/*
 * Keeps the observable list of connected PACU devices, wrapping each PacuDeviceHost that discovery
 * reports in a new PacuDevice. Its SetupDevice command opens a DeviceSetup window for one of those
 * devices by raising the DeviceSetupOpened event with it. The list is seeded from the hosts
 * discovery already knows at construction. It then follows discovery's arrival and removal events
 * until Dispose detaches them.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.SmartClassFiber;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Regions;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
  public class PacuDeviceManager : IPacuDeviceManager, IDeviceSetupCommandProvider, IDisposable
  {
    // Local device_data objects supplied when Discovering a FiberChek Device
    private ObservableCollection<IPacuDevice> _availableDevices;
    private IDiscovery<PacuDeviceHost> _devHostDisco;
    private CATActionCommand<IPacuDevice> _setupDeviceCmd;
    private IRaisableEvent<DeviceSetup> _deviceSetupEvent;
    private IUnityContainer _container;

    public PacuDeviceManager( IDiscovery<PacuDeviceHost> devHostDisco,
      IUnityContainer container, IEventScope eventScope )
    {
      // Callers only get the read-only wrapper, and all changes go through AddDevice and
      // RemoveDevice. DeviceSetup listens to this wrapper's CollectionChanged to notice when its
      // device is removed.
      _availableDevices = new ObservableCollection<IPacuDevice>();
      AvailableDevices = new ReadOnlyObservableCollection<IPacuDevice>( _availableDevices );

      _devHostDisco = devHostDisco;
      _setupDeviceCmd = new CATActionCommand<IPacuDevice>( this, "SetupDevice", SetupDeviceImpl );

      foreach( var devHost in devHostDisco.GetAvailableItems() )
      {
        AddDevice( devHost );
      }

      devHostDisco.ItemArrived += devHostDisco_ItemArrived;
      devHostDisco.ItemRemoved += devHostDisco_ItemRemoved;

      _container = container;
      _deviceSetupEvent = eventScope.Register<DeviceSetup>( GetType(), EventIDs.Window.DeviceSetupOpened );
    }

    private void devHostDisco_ItemArrived( object sender, PacuDeviceHost devHost )
    {
      AddDevice( devHost );
    }

    private void devHostDisco_ItemRemoved( object sender, PacuDeviceHost devHost )
    {
      RemoveDevice( devHost );
    }

    private void AddDevice( PacuDeviceHost devHost )
    {
      _availableDevices.Add( new PacuDevice( devHost ) );
    }

    private void RemoveDevice( PacuDeviceHost devHost )
    {
      // Matches by host reference, since each PacuDevice was created around the host object
      // discovery passed in. A host with no matching device is ignored.
      var bc = _availableDevices.OfType<PacuDevice>().FirstOrDefault( d => d.DevHost == devHost );
      if( bc != null )
      {
        _availableDevices.Remove( bc );
      }
    }

    /// <summary>
    /// If the device was removed after the command was bound to it, nothing happens and no setup
    /// window opens.
    /// </summary>
    private void SetupDeviceImpl( IPacuDevice device )
    {
      //make sure this device is still available
      if( _availableDevices.Contains( ( device ) ) )
      {
        var devSetup = _container.Resolve<DeviceSetup>( new DependencyOverride( typeof (IPacuDevice), device ) );
        var cea = new CATEventArgs<DeviceSetup>( this, devSetup );
        _deviceSetupEvent.RaiseEvent( cea );
      }
    }

    public ReadOnlyObservableCollection<IPacuDevice> AvailableDevices { get; private set; }

    public ICATCommand<IPacuDevice> SetupDevice
    {
      get
      {
        return _setupDeviceCmd;
      }
    }

    /// <summary>
    /// Builds a fresh list on every call, with one wrapper for each device present at that moment,
    /// labelled with its DisplayName. Devices that arrive later need another call.
    /// </summary>
    public IEnumerable<ICATCommand> GetSetupCommands()
    {
      var cmds = new List<ICATCommand>();

      foreach( var device in AvailableDevices )
      {
        cmds.Add( new DeviceSetupCommandWrapper<IPacuDevice>( SetupDevice, device, device.DisplayName ) );
      }

      return cmds;
    }

    /// <summary>
    /// The null check makes every Dispose after the first do nothing.
    /// </summary>
    public void Dispose()
    {
      if( _devHostDisco != null )
      {
        _devHostDisco.ItemArrived -= devHostDisco_ItemArrived;
        _devHostDisco.ItemRemoved -= devHostDisco_ItemRemoved;
        _devHostDisco = null;

        _availableDevices.Clear();
      }
    }
  }
}
