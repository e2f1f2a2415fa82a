/*
 * Wraps a PacuDeviceHost as an IPacuDevice, passing identity, version, battery, auto-off and
 * firmware calls straight to the host. It builds its display name from a fixed prefix plus parts
 * of the host's label, and retries that when the host reports a Label change. It re-raises the
 * host's ConnectionType and BatteryLevel change notifications as its own. Battery health and
 * charge state from the host are folded into one nullable BatteryStatus.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.Devices;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.Application.ORCA;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
  public class PacuDevice : IPacuDevice
  {
    private PacuDeviceHost _devHost;

    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged( string propertyName )
    {
      if( PropertyChanged != null )
      {
        PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }

    /// <summary>
    /// Guards InitDisplayName, which runs both from the constructor and from the host's
    /// PropertyChanged handler.
    /// </summary>
    private object _lock = new object();

    public PacuDevice( PacuDeviceHost devHost )
    {
      _devHost = devHost;
      _devHost.PropertyChanged += new PropertyChangedEventHandler( devHost_PropertyChanged );

      DisplayName = "FBPP-WiFi";
      InitDisplayName();
    }

    /// <summary>
    /// Extends the name only while it is still the bare 9-character prefix, so this happens at most
    /// once. A null label or one of 9 characters or fewer leaves the name unchanged until a later
    /// Label change. For example, label "ABCDE1234567" gives "FBPP-WiFi-ABCDE-4567": its first five
    /// characters, then its last four.
    /// </summary>
    private void InitDisplayName()
    {
      lock( _lock )
      {
        if( DisplayName.Length <= 9 )
        {
          var label = _devHost.Label;
          //looks like "FBPP-WiFi S/N 935pdc000909"
          if( label != null && label.Length > 9 )
          {
            DisplayName = DisplayName + "-" + label.Substring( 0, 5 );
            DisplayName = DisplayName + "-" + label.Substring( label.Length - 4, 4 );
          }
        }
      }
    }

    /// <summary>
    /// Other host properties are not forwarded. A Label change only updates DisplayName through
    /// InitDisplayName.
    /// </summary>
    private void devHost_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      switch( e.PropertyName )
      {
        case "Label":
          InitDisplayName();
          break;
        case "ConnectionType":
        case "BatteryLevel":
          NotifyPropertyChanged( e.PropertyName );
          break;
      }
    }

    internal PacuDeviceHost DevHost
    {
      get
      {
        return _devHost;
      }
    }

    public string DisplayName { get; private set; }

    public string SerialNumber
    {
      get
      {
        return DevHost.SerialNumber;
      }
    }

    public string Label
    {
      get
      {
        return DevHost.Label;
      }
    }

    public string HardwareVersion
    {
      get
      {
        return DevHost.GetHardwareVersion();
      }
    }

    public string HardwareAssembly
    {
      get
      {
        return DevHost.GetHardwareAssembly();
      }
    }

    public ConnectionType ConnectionType
    {
      get
      {
        return DevHost.ConnectionType;
      }
    }

    public Version CurrentFirmwareVersion
    {
      get
      {
        return DevHost.FirmwareVersion;
      }
    }

    public FirmwareResult UpdateFirmware( byte[] data )
    {
      return _devHost.UpdateFirmware( data );
    }

    public void Reset()
    {
      DevHost.Reset();
    }

    public int BatteryLevel
    {
      get
      {
        return _devHost.BatteryLevel;
      }
    }

    public double BatteryLevelVolts
    {
      get
      {
        return _devHost.BatteryLevelVolts;
      }
    }

    /// <summary>
    /// Health decides first. Null health gives null, NoBattery maps to NoBattery, and Fault or Fail
    /// map to Error. Only any other health falls through to the charge state, where a state not
    /// listed gives null.
    /// </summary>
    public BatteryStatus? BatteryStatus
    {
      get
      {
        switch( _devHost.BatteryHealth )
        {
          case null:
            return null;
          case EVTARA.FIT.SmartClassFiber.BatteryHealth.NoBattery:
            return ORCA.BatteryStatus.NoBattery;
          case EVTARA.FIT.SmartClassFiber.BatteryHealth.Fault:
          case EVTARA.FIT.SmartClassFiber.BatteryHealth.Fail:
            return ORCA.BatteryStatus.Error;
          default:
            switch( _devHost.BatteryChargeState )
            {
              case EVTARA.FIT.SmartClassFiber.BatteryChargeState.Charging:
                return ORCA.BatteryStatus.Charging;
              case EVTARA.FIT.SmartClassFiber.BatteryChargeState.Discharging:
                return ORCA.BatteryStatus.Discharging;
              case EVTARA.FIT.SmartClassFiber.BatteryChargeState.ChargeComplete:
                return ORCA.BatteryStatus.ChargeComplete;
              default:
                return null;
            }
        }
      }
    }

    public AutoOffTime? AutoOffOnBattery
    {
      get
      {
        return _devHost.AutoOffOnBattery;
      }
      set
      {
        _devHost.AutoOffOnBattery = value;
      }
    }

    public AutoOffTime? AutoOffOnPower
    {
      get
      {
        return _devHost.AutoOffOnPower;
      }
      set
      {
        _devHost.AutoOffOnPower = value;
      }
    }
  }
}
