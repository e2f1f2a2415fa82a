/*
 * Adapts a PowerChek host to the generic OPM device model. Host freeze, store and delete events
 * are re-raised with this wrapper as sender. The frozen flag combines a device-side freeze with a
 * stopped polling timer. The stored-tip list is loaded lazily on a pool thread and filled through
 * the thread marshaller, and it is rewritten by a command that replaces every tip on the device.
 * Display units are derived from the host's reference and watts modes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
using System.Threading;


namespace EVTARA.FIT.FiberChek.Application.OPM
{
   public class PowerChekDevice : OPMDevice, IPowerChekDevice
   {
      private CATActionCommand<int> _setSelectedTipIndexCmd;
      private CATActionCommand<IEnumerable<StoredTip>> _setStoredTipsCmd;
      private ObservableCollection<StoredTip> _storedTips;
      private ReadOnlyObservableCollection<StoredTip> _readOnlyStoredTips;

      /// <summary>
      /// _tipInitBegun blocks a second load from being queued while the first is still running.
      /// _tipsInitialized only turns true once the loaded tips are in the collection.
      /// </summary>
      private bool _tipsInitialized = false;
      private bool _tipInitBegun = false;

      private PowerChekDeviceHost _pckDevice;

      /// <summary>
      /// Two independent freeze sources. AreReadingsFrozen is their OR, so readings stay frozen
      /// until both are cleared.
      /// </summary>
      private bool _isPollingStopped = false;
      private bool _isDeviceFrozen = false;

      /// <summary>
      /// Backing delegates for the overridden events, letting handlers receive this wrapper rather
      /// than the host as sender.
      /// </summary>
      private EventHandler<EventArgs<IReadingValues>> _valueStoredDelegate;
      private EventHandler _valueDeletedDelegate;

      private IThreadMarshaller _threadMarshaller;

      private CATActionCommand _startScreenCalCmd;

      public PowerChekDevice(PowerChekDeviceHost device, ILoggerFactory loggerFactory, IEventScope eventScope, INotificationService noteSvc, IThreadMarshaller threadMarshaller)
         : base(device, loggerFactory, eventScope, noteSvc)
      {
         _threadMarshaller = threadMarshaller;
         _pckDevice = device;
         _pckDevice.ReadingsFrozen += device_ReadingsFrozen;
         _pckDevice.ReadingsUnfrozen += device_ReadingsUnfrozen;

         _pckDevice.ValueStored += device_ValueStored;
         _pckDevice.ValueDeleted += device_ValueDeleted;

         _setSelectedTipIndexCmd = new CATActionCommand<int>(this, "SetSelectedTipIndex", SetSelectedTipIndexImpl, OPMDevice.CommandLogger);
         _storedTips = new ObservableCollection<StoredTip>();
         _setStoredTipsCmd = new CATActionCommand<IEnumerable<StoredTip>>(this, "SetStoredTips", SetStoredTipsImpl, OPMDevice.CommandLogger);

         _startScreenCalCmd = new CATActionCommand(this, "StartScreenCalibration", StartScreenCalImpl, OPMDevice.CommandLogger);

         // Reference mode takes precedence over watts mode, and dBm is the fallback.
         // device_PropertyChanged repeats the same rule, so both places must change together.
         if (_device.IsInRefMode)
         {
            _units.Value = PowerUnits.dB;
         }
         else if (_pckDevice.IsInWattsMode)
         {
            _units.Value = PowerUnits.mW;
         }
         else
         {
            _units.Value = PowerUnits.dBm;
         }
      }

      /// <summary>
      /// The frozen readings passed in are not used; only the flag matters here.
      /// </summary>
      private void device_ReadingsFrozen(IReadingValues readings)
      {
         _isDeviceFrozen = true;
         AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
      }

      private void device_ReadingsUnfrozen()
      {
         _isDeviceFrozen = false;
         AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
      }

      private void device_ValueStored(IReadingValues readings)
      {
         if (_valueStoredDelegate != null)
         {
            _valueStoredDelegate(this, new EventArgs<IReadingValues>(readings));
         }
      }

      private void device_ValueDeleted()
      {
         if (_valueDeletedDelegate != null)
         {
            _valueDeletedDelegate(this, System.EventArgs.Empty);
         }
      }

      /// <summary>
      /// Starting polling disables the start command, enables the stop command and clears the
      /// polling half of the frozen state.
      /// </summary>
      protected override void StartReadingsImpl()
      {
         _readingsTimer.Start();
         _startReadings.CanExecuteStrategy.BaseValue = false;
         _stopReadings.CanExecuteStrategy.BaseValue = true;
         _isPollingStopped = false;
         AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
      }

      protected override void StopReadingsImpl()
      {
         _readingsTimer.Stop();
         _startReadings.CanExecuteStrategy.BaseValue = true;
         _stopReadings.CanExecuteStrategy.BaseValue = false;
         _isPollingStopped = true;
         AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
      }

      #region INamedObject Functions

      public override string DisplayName
      {
         get
         {
            // The name is built once and cached without notification. Product number 42 yields a
            // "0042" suffix. Without product info the "????" suffix is cached and, being
            // non-empty, is not rebuilt later.
            if (_displayName.Value.IsNullOrEmpty())
            {
               string powerChekName = "PowerChek‑";
               if (_pckDevice.ProductInfo != null)
               {
                  powerChekName += string.Format("{0:d4}", _pckDevice.ProductInfo.ProductNumber);
               }
               else
               {
                  powerChekName += "????";
               }
               _displayName.SetValueWithoutNotify(powerChekName);
            }
            return _displayName.Value;
         }
      }

      #endregion


      public override event EventHandler<EventArgs<IReadingValues>> ValueStored
      {
         add { this._valueStoredDelegate += value; }
         remove { this._valueStoredDelegate -= value; }
      }

      public override event EventHandler ValueDeleted
      {
         add { this._valueDeletedDelegate += value; }
         remove { this._valueDeletedDelegate -= value; }
      }

      public int SelectedTipIndex
      {
         get { return this._pckDevice.SelectedTipIndex; }
      }

      public ICATCommand<int> SetSelectedTipIndex
      {
         get { return this._setSelectedTipIndexCmd; }
      }

      /// <summary>
      /// The host query runs on a pool thread. The collection and TipsInitialized are then updated
      /// through the thread marshaller, so listeners see those changes on the marshaller's thread.
      /// </summary>
      public void BeginInitializeTips()
      {
         if (!this._tipsInitialized && !this._tipInitBegun)
         {
            _tipInitBegun = true;
            ThreadPool.QueueUserWorkItem(o =>
            {
               IList<StoredTip> tips;
               this._pckDevice.GetStoredTips(out tips);
               this._threadMarshaller.Invoke(new Action(() =>
               {
                  foreach (var tip in tips)
                  {
                     this._storedTips.Add(tip);
                  }
                  this.TipsInitialized = true;
               }));
            });
         }
      }

      public bool TipsInitialized
      {
         get
         {
            return this._tipsInitialized;
         }
         private set
         {
            // Raises a notification only on a real change, so setting it to true twice notifies
            // once.
            if (this._tipsInitialized != value)
            {
               this._tipsInitialized = value;
               NotifyPropertyChanged("TipsInitialized");
            }
         }
      }

      public ReadOnlyObservableCollection<StoredTip> StoredTips
      {
         get
         {
            // The first read creates the wrapper and starts the load, so callers get an empty
            // collection that fills in later.
            if (this._readOnlyStoredTips == null)
            {
               this._readOnlyStoredTips = new ReadOnlyObservableCollection<StoredTip>(this._storedTips);
               this.BeginInitializeTips();
            }
            return this._readOnlyStoredTips;
         }
      }

      public ICATCommand<IEnumerable<StoredTip>> SetStoredTips
      {
         get { return this._setStoredTipsCmd; }
      }

      public int StoredTipCapacity
      {
         // A fixed capacity of 10, not queried from the device.
         get { return 10; }
      }


      public string Label
      {
         get { return this._pckDevice.Label; }
      }

      public DateTime ManufacturingDate
      {
         get { return this._pckDevice.ManufacturingDate; }
      }

      public string UniqueID
      {
         // Combines the host's device type and label with an underscore, e.g. a type named X with
         // label L gives "X_L".
         get { return (((OPMDeviceHost)_pckDevice).DeviceType.ToString() + "_" + _pckDevice.Label); }
      }

      public ConnectionType ConnectionMode
      {
         get { return _pckDevice.ConnectionMode; }
      }

      public ICATCommand StartScreenCalibration 
      {
         get { return _startScreenCalCmd; }
      }

      public void Reset()
      {
         this._pckDevice.Reset();
      }

      private void SetSelectedTipIndexImpl(int tipIndex)
      {
         _pckDevice.SelectedTipIndex = tipIndex;
      }

      private void SetStoredTipsImpl(IEnumerable<StoredTip> storedTips)
      {
         // Replaces every tip on the device by deleting all, adding each new one, and re-reading
         // the list. A failed add is only traced and does not stop the rest. The local list
         // changes only if the final read succeeds, and the whole run is bounded by the 60000
         // passed to RunAndWait.
         PseudoWaitHandle.RunAndWait(() =>
            {
               bool success;
               var responded = this._pckDevice.DeleteTips(out success);
               Logger.Trace("DeleteTips: responded - {0}, success - {1}", responded, success);
               foreach (var tip in storedTips)
               {
                  responded = this._pckDevice.AddTip(tip, out success);
                  Logger.Trace("AddTip: responded - {0}, success - {1}", responded, success);
               }
               IList<StoredTip> updatedStoredTips;
               if (this._pckDevice.GetStoredTips(out updatedStoredTips))
               {
                  this._storedTips.Clear();
                  foreach (var tip in updatedStoredTips)
                  {
                     this._storedTips.Add(tip);
                  }
               }

            }, 60000);
      }

      private void StartScreenCalImpl()
      {
         bool success;
         this._pckDevice.StartPowerChekScreenCal(out success);
      }

      #region OPMDeviceBase Functions
      protected override void SetUnitsImpl(PowerUnits units)
      {
         // Sends host unit code 1 for dBm, 0 for dB and 2 for mW; any other unit sends nothing.
         switch (units)
         {
            case PowerUnits.dBm:
               _pckDevice.SetPowerUnits(1);
               break;

            case PowerUnits.dB:
               _pckDevice.SetPowerUnits(0);
               break;

            case PowerUnits.mW:
               _pckDevice.SetPowerUnits(2);
               break;
         }
      }
      #endregion

      protected override void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Mode changes re-derive the display units. Tip index and connection mode changes are
         // re-announced under the same names so that bindings on this wrapper update.
         switch (e.PropertyName)
         {
            case "IsInRefMode":
            case "IsInWattsMode":
               if (_device.IsInRefMode)
               {
                  _units.Value = PowerUnits.dB;
               }
               else if (_pckDevice.IsInWattsMode)
               {
                  _units.Value = PowerUnits.mW;
               }
               else
               {
                  _units.Value = PowerUnits.dBm;
               }
               break;

            case "SelectedTipIndex":
               NotifyPropertyChanged("SelectedTipIndex");
               break;

            case "ConnectionMode":
               NotifyPropertyChanged("ConnectionMode");
               break;
         }
      }
   }
}
