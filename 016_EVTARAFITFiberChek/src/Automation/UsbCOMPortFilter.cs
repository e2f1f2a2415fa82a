/*
 * Wraps another COM port discovery source and republishes only the ports that pass an exclusion
 * filter, keyed by port name. Initialize passes the inner source's current ports through the
 * filter, then subscribes to its arrival and removal events. Until Initialize runs, filter changes
 * are stored but not applied. Changes to the enabled flag, the filter-all flag or either exclusion
 * set trigger OnFilterChanged, which recomputes the allowed set from the inner source and adds or
 * removes the difference.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Automation
{
    public class UsbCOMPortFilter : DiscoveryBase<COMPortInfo, string>, IDisposable
    {
        private IDiscovery<COMPortInfo> _innerDiscovery;
        private HashSet<string> _portNameFilter;
        private HashSet<HardwareID> _hardwareIDFilter;
        private bool _isEnabled;
        private bool _filterAll;
        private bool _isInitialized;

        /// <summary>
        /// Items are identified by PortName through the base class key selector; a null inner
        /// source is rejected.
        /// </summary>
        public UsbCOMPortFilter(IDiscovery<COMPortInfo> innerDiscovery)
            : base(c => c.PortName)
        {
            if (innerDiscovery == null) throw new ArgumentNullException("innerDiscovery");

            _innerDiscovery = innerDiscovery;
            _portNameFilter = new HashSet<string>();
            _hardwareIDFilter = new HashSet<HardwareID>();
        }

        /// <summary>
        /// Runs once; later calls do nothing. Current ports are added before subscribing to the
        /// inner source's events.
        /// </summary>
        public void Initialize()
        {
            if (!_isInitialized)
            {
                foreach (var port in _innerDiscovery.GetAvailableItems())
                {
                    if (IsMatch(port))
                    {
                        AddItem(port);
                    }
                    else
                    {
                        Logger.Info("Device Filter filtered out USB device {0}, {1}", port.PortName, port.HardwareID);
                    }
                }
                _innerDiscovery.ItemArrived += innerDiscovery_ItemArrived;
                _innerDiscovery.ItemRemoved += innerDiscovery_ItemRemoved;
                _isInitialized = true;
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set 
            { 
                if(_isEnabled != value)
                {
                    _isEnabled = value;
                    OnFilterChanged();
                }
            }
        }

        public bool FilterAll
        {
            get { return _filterAll; }
            set 
            { 
                if(_filterAll != value)
                {
                    _filterAll = value;
                    OnFilterChanged();
                }
            }
        }

        public void ApplyPortNameFilter(IEnumerable<string> filter)
        {
            _portNameFilter.Clear();
            foreach (var item in filter)
            {
                _portNameFilter.Add(item);
            }
            OnFilterChanged();
        }

        public void ApplyHardwareIDFilter(IEnumerable<HardwareID> filter)
        {
            _hardwareIDFilter.Clear();
            foreach (var item in filter)
            {
                _hardwareIDFilter.Add(item);
            }
            OnFilterChanged();
        }

        /// <summary>
        /// Replaces both sets and the flag, then recomputes once instead of once per change, as the
        /// separate setters and Apply methods would.
        /// </summary>
        public void ApplyFilter(bool filterAll, IEnumerable<string> portNames, IEnumerable<HardwareID> hardwareIDs)
        {
            _filterAll = filterAll;

            _portNameFilter.Clear();
            foreach (var item in portNames)
            {
                _portNameFilter.Add(item);
            }

            _hardwareIDFilter.Clear();
            foreach (var item in hardwareIDs)
            {
                _hardwareIDFilter.Add(item);
            }

            OnFilterChanged();
        }

        private void innerDiscovery_ItemArrived(object sender, COMPortInfo e)
        {
            if (IsMatch(e))
            {
                AddItem(e);
            }
            else
            {
                Logger.Info("Device Filter filtered out USB device {0}, {1}", e.PortName, e.HardwareID);
            }
        }

        /// <summary>
        /// Only a port that passes the current filter is removed from this source.
        /// </summary>
        private void innerDiscovery_ItemRemoved(object sender, COMPortInfo e)
        {
            if (IsMatch(e))
            {
                RemoveItem(e);
            }
        }

        /// <summary>
        /// Returns true when the port may be exposed. A disabled filter passes everything and
        /// FilterAll blocks everything; otherwise a port is blocked if its name or hardware ID is
        /// listed. Example: enabled, FilterAll off, names {COM3}: COM3 is blocked, and COM4 passes
        /// unless its hardware ID is in the set.
        /// </summary>
        private bool IsMatch(COMPortInfo info)
        {
            if (!_isEnabled)
                return true;
            if (_filterAll)
                return false;
            if (_portNameFilter.Contains(info.PortName))
                return false;
            if (_hardwareIDFilter.Contains(info.HardwareID))
                return false;
            return true;
        }

        private void OnFilterChanged()
        {
            if (!_isInitialized) return;

            // The inner list is materialized once so the comparison below works on a single
            // snapshot.
            var innerPorts = _innerDiscovery.GetAvailableItems().ToArray();
            var knownPorts = GetAvailableItems();
            var allowedPorts = innerPorts.Where(c => IsMatch(c)).ToArray();

            // Ports now allowed but not yet exposed are added; exposed ports no longer allowed are
            // logged and removed.
            var addPorts = allowedPorts.Except(knownPorts);
            var remPorts = knownPorts.Except(allowedPorts);

            foreach (var port in addPorts)
            {
                AddItem(port);
            }

            foreach (var port in remPorts)
            {
                Logger.Info("Device Filter filtered out USB device {0}, {1}", port.PortName, port.HardwareID);
                RemoveItem(port);
            }
        }

        #region IDisposable interface

        /// <summary>
        /// Disposes the inner discovery source only if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            if(_innerDiscovery is IDisposable)
            {
                ((IDisposable)_innerDiscovery).Dispose();
            }
        }

        #endregion

        private static ILogger Logger = LoggingService.GetLogger(typeof(UsbCOMPortFilter));
    }
}
