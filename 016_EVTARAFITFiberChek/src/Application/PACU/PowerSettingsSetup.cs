using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Analytics;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
  /// <summary>
  /// Auto power-off page. Values are read from the probe in the background and written back only
  /// when they differ from what was read.
  /// </summary>
  public class PowerSettingsSetup : SetupGroup
  {
    private IPacuDevice _device;

    private AutoOffTime? _autoOffOnBattery;
    private AutoOffTime? _autoOffOnPower;

    /// <summary>
    /// Index 0 holds the on-battery value and index 1 the on-power value as first read, for change
    /// detection and analytics.
    /// </summary>
    private AutoOffTime[] _initAutoOffs;

    public PowerSettingsSetup( IPacuDevice device, IEventScope eventScope, ILoggerFactory loggerFactory )
      : base( "Device Settings", eventScope, loggerFactory, MiscUtils.FullName( EventIDs.Window.DeviceSetupPreviewClosed ),
      MiscUtils.FullName( EventIDs.Window.DeviceSetupClosed ) )
    {
      _device = device;
      _initAutoOffs = new AutoOffTime[2];
      IsLoaded = false;
    }
    
    // activated lazily by view
    public override void Load()
    {
      // already loaded?
      if( !IsLoaded )
      {
        // load asynchronously
        System.Threading.ThreadPool.QueueUserWorkItem( _ => DoLoad() );
      }
    }

    // DO NOT CALL DIRECTLY
    private void DoLoad()
    {
      AutoOffTime? autoOffOnBattery;
      AutoOffTime? autoOffOnPower;
      autoOffOnBattery = autoOffOnPower = null;

      // These reads run on a thread-pool thread, not on the caller's thread. A null reading leaves
      // both the field and its initial entry unchanged.
      autoOffOnBattery = _device.AutoOffOnBattery;
      if( autoOffOnBattery != null )
      {
        AutoOffOnBattery = _initAutoOffs[0] = autoOffOnBattery.Value;
      }
      autoOffOnPower = _device.AutoOffOnPower;
      if( autoOffOnPower != null )
      {
        AutoOffOnPower = _initAutoOffs[1] = autoOffOnPower.Value;
      }

      // Set last, so CommitChanges does nothing until both values have been read.
      IsLoaded = true;
      //this thread within the ThreadPool will return at the end
    }

    public bool SupportsDateTime
    {
      get { return false; }
    }

    public bool SupportsCentrationLimit
    {
      get { return false; }
    }

    public bool SupportsAutoOff
    {
      get { return true; }
    }

    public bool SupportsScreensaver  //refers to whether the standby backlight dimming and shutoff is enabled
    {
      get { return false; }
    }

    //for PACU, this is not currently used- it refers to the new combined "POWER OPTIONS" section for Screensaver/Standby
    //and Auto OFF, but for PACU it is split so go with the AutoOFF setting for now
    public bool SupportsPowerOptions
    {
      get { return SupportsAutoOff || SupportsScreensaver; }
    }

    public AutoOffTime? AutoOffOnBattery
    {
      get
      {
        return _autoOffOnBattery;
      }
      set
      {
        // PropertyChanged is raised only when the value really changes.
        var p = _autoOffOnBattery;
        if( p != value )
        {
          _autoOffOnBattery = value;
          NotifyPropertyChanged( "AutoOffOnBattery" );
        }
      }
    }

    public AutoOffTime? AutoOffOnPower
    {
      get
      {
        return _autoOffOnPower;
      }
      set
      {
        var p = _autoOffOnPower;
        if( p != value )
        {
          _autoOffOnPower = value;
          NotifyPropertyChanged( "AutoOffOnPower" );
        }
      }
    }

    public bool SupportsCaptureMode
    {
      get
      {
        return false;
      }
    }

    public bool SupportsInspectOutsideZones
    {
      get
      {
        return false;
      }
    }

    public bool SupportsAutoFocus
    {
      get
      {
        return false;
      }
    }

    public override void CommitChanges()
    {
      // Before loading finishes the fields are still null, and writing them would overwrite the
      // probe's settings.
      if( !IsLoaded )
      {
        return;
      }

      var changed = false;

      //don't have a check against _initAutoOff if the setting is not supported as it would never be equal
      if( SupportsAutoOff )
      {
        // Each setting is written only if it differs from its loaded value, so an untouched page
        // sends nothing.
        if( _autoOffOnBattery != _initAutoOffs[0] )
        {
          _device.AutoOffOnBattery = _autoOffOnBattery;
          changed = true;
        }
        if( _autoOffOnPower != _initAutoOffs[1] )
        {
          _device.AutoOffOnPower = _autoOffOnPower;
          changed = true;
        }
      }
      //analytics
      if( changed )
      {
        // Values are logged as invariant integers. Any failure here is swallowed, so it never
        // affects the settings already written.
        try
        {
          var extraInfo = new Dictionary<string, string>();
          extraInfo.Add( "dev", "FBPP-WiFi" );
          extraInfo.Add( "AOB0", ((int)_initAutoOffs[0]).ToInvariantString() );
          extraInfo.Add( "AOB1", ((int)_autoOffOnBattery.Value).ToInvariantString() );
          extraInfo.Add( "AOP0", ((int)_initAutoOffs[1]).ToInvariantString() );
          extraInfo.Add( "AOP1", ((int)_autoOffOnPower.Value).ToInvariantString() );
          ActivityMonitor.Instance.TrackEvent( "Device Setup", "Change Power Settings", extraInfo, false );
        }
        catch { }
      }
    }
  }
}
