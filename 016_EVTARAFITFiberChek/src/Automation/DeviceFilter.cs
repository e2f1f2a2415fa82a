/*
 * Lets automation callers configure which USB COM ports discovery exposes, from JSON text or a
 * JSON file. DeviceFilter deserializes a DeviceFilterConfig and expands its device families into
 * hardware IDs. It hands the port names, hardware IDs and filter-all flag to the UsbCOMPortFilter
 * it wraps, and forwards IsEnabled and FilterAll changes to that filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Zalronex;
using Newtonsoft.Json;

namespace EVTARA.FIT.FiberChek.Automation
{
    /// <summary>
    /// Derives from MarshalByRefObject so remote callers use a proxy to this instance rather than a
    /// copy.
    /// </summary>
    public class DeviceFilter : MarshalByRefObject, IDeviceFilter
    {
        private bool _isEnabled;
        private bool _filterAll;

        public UsbCOMPortFilter UsbCOMPorts { get; set; }

        /// <summary>
        /// Malformed JSON is logged and ignored, leaving the current filter unchanged, and nothing
        /// is applied while UsbCOMPorts is unset. Example:
        /// {"UsbCOMPorts":{"FilterAll":false,"PortNames":["COM3"],"Families":[]}} hides only COM3
        /// once the filter is enabled.
        /// </summary>
        public void ApplyFilter(string json)
        {
            DeviceFilterConfig config = null;
            try
            {
                config = JsonConvert.DeserializeObject<DeviceFilterConfig>(json, JsonSettings.Default);
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Warn((object)"Exception parsing Device Filter json", ex);
            }

            if (config != null)
            {
                if (UsbCOMPorts != null)
                {
                    var allPorts = config.UsbCOMPorts.Families.SelectMany(f => SCFUtils.GetHardwareIDs(f));
                    UsbCOMPorts.ApplyFilter(config.UsbCOMPorts.FilterAll, config.UsbCOMPorts.PortNames, allPorts);
                    // Set through the field because ApplyFilter has already passed the flag to
                    // UsbCOMPorts; the setter would forward it again.
                    _filterAll = config.UsbCOMPorts.FilterAll;
                }
            }
        }

        /// <summary>
        /// A missing file or blank content leaves the filter as it is.
        /// </summary>
        public void ApplyFilterFromPath(string jsonFile)
        {
            if (System.IO.File.Exists(jsonFile))
            {
                var json = System.IO.File.ReadAllText(jsonFile);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    this.ApplyFilter(json);
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set 
            {
                // Only a real change is forwarded, so repeated assignments do not make the wrapped
                // filter recompute.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    if (UsbCOMPorts != null)
                    {
                        UsbCOMPorts.IsEnabled = value;
                    }
                }
            }
        }

        public bool FilterAll
        {
            get { return _filterAll; }
            set 
            {
                if (_filterAll != value)
                {
                    _filterAll = value;
                    if (UsbCOMPorts != null)
                    {
                        UsbCOMPorts.FilterAll = value;
                    }
                }
            }
        }
    }

    public class DeviceFilterConfig
    {
        /// <summary>
        /// The nested config is created up front so it is non-null even when the JSON omits
        /// UsbCOMPorts.
        /// </summary>
        public DeviceFilterConfig()
        {
            UsbCOMPorts = new UsbCOMPortFilterConfig();
        }

        public UsbCOMPortFilterConfig UsbCOMPorts { get; private set; }
    }

    public class UsbCOMPortFilterConfig
    {
        public UsbCOMPortFilterConfig()
        {
            PortNames = new List<string>();
            Families = new List<DeviceFamily>();
        }

        public bool FilterAll { get; set; }

        public IList<string> PortNames { get; private set; }

        public IList<DeviceFamily> Families { get; private set; }
    }
}
