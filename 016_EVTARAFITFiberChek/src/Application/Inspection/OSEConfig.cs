/*
 * Reads a JSON configuration that lists device families and device types to include or exclude.
 * LoadConfig deserializes OSEConfig.json with the shared JSON settings. OSEDeviceMappings holds
 * the four lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Zalronex;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class OSEConfig : JsonObject
    {
        const string FileName = "OSEConfig.json";

        public OSEConfig()
        {
            // A new config always starts with empty mappings rather than null.
            DeviceMappings = new OSEDeviceMappings();
        }

        public int SchemaVersion
        {
            get;
            protected set;
        }

        public OSEDeviceMappings DeviceMappings
        {
            get;
            protected set;
        }

        /// <summary>
        /// The relative file name resolves against the process's current directory. Returns null
        /// both when the file is missing and when reading or parsing throws; the second case is
        /// logged as a warning. Callers must handle null.
        /// </summary>
        public static OSEConfig LoadConfig()
        {
            try
            {
                if (File.Exists(FileName))
                {
                    return JsonConvert.DeserializeObject<OSEConfig>(File.ReadAllText(FileName), JsonSettings.Default);
                }
            }
            catch (Exception e)
            {
                LoggingService.GetLogger(typeof(OSEConfig)).Warn("Exception loading " + FileName, e);
            }

            return null;
        }
    }

    public class OSEDeviceMappings
    {
        public OSEDeviceMappings()
        {
            // All four lists start empty; with private setters, they are filled through the list
            // instances.
            IncludedDeviceFamilies = new List<DeviceFamily>();
            IncludedDeviceTypes = new List<SCFDeviceType>();
            ExcludedDeviceFamilies = new List<DeviceFamily>();
            ExcludedDeviceTypes = new List<SCFDeviceType>();
        }

        public IList<DeviceFamily> IncludedDeviceFamilies
        {
            get;
            private set;
        }

        public IList<SCFDeviceType> IncludedDeviceTypes
        {
            get;
            private set;
        }

        public IList<DeviceFamily> ExcludedDeviceFamilies
        {
            get;
            private set;
        }

        public IList<SCFDeviceType> ExcludedDeviceTypes
        {
            get;
            private set;
        }
    }
}
