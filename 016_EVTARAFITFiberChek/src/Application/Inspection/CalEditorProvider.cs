/*
 * Picks which calibration editor to build for a microscope and resolves it from the Unity
 * container, passing the microscope, calibration and existing calibration names as dependency
 * overrides. The choice rests on a set of included device types that is rebuilt on every call: it
 * starts from a built-in default, gains the configured types and families, then loses the
 * configured exclusions.
 */
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Microscopes;
using System;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Devices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class CalEditorProvider
    {
        static ISet<SCFDeviceType> _DefaultInclusions = new HashSet<SCFDeviceType> { SCFDeviceType.VFL480 };
        IUnityContainer _container;

        public CalEditorProvider(IUnityContainer container)
        {
            _container = container; 
        }

        public ICalibrationEditorBase GetCalEditor(IMicroscope microscope, Calibration cal, IEnumerable<string> existingCalNames)
        {
            // The two editors get the microscope under different override types: IMicroscope here,
            // MicroscopeBase below.
            if (UseNewCalEditor(microscope.DeviceType))
                return _container.Resolve<CalibrationEditor2>(
                    new DependencyOverride(typeof(IMicroscope), microscope),
                    new DependencyOverride(typeof(Calibration), cal),
                    new DependencyOverride(typeof(IEnumerable<string>), existingCalNames));

            return _container.Resolve<CalibrationEditor>(
                new DependencyOverride(typeof(MicroscopeBase), microscope),
                new DependencyOverride(typeof(Calibration), cal),
                new DependencyOverride(typeof(IEnumerable<string>), existingCalNames));
        }

        public static bool UseNewCalEditor(SCFDeviceType deviceType)
        {
            // The config is reloaded on every call; if loading gives null, a default OSEConfig is
            // used instead.
            var config = OSEConfig.LoadConfig() ?? new OSEConfig();
            
            // Copying keeps the shared static default set unchanged by the adds and removes below.
            var incDeviceTypes = new HashSet<SCFDeviceType>(_DefaultInclusions);            
            foreach (var type in config.DeviceMappings.IncludedDeviceTypes)
                incDeviceTypes.Add(type);            
            foreach (var family in config.DeviceMappings.IncludedDeviceFamilies)
                foreach (var type in SCFUtils.GetDeviceTypes(family))
                    incDeviceTypes.Add(type);
            
            // Exclusions run after all inclusions, so they win. For example, excluding VFL480
            // sends it to the older editor even though it is a default.
            foreach (var type in config.DeviceMappings.ExcludedDeviceTypes)
                incDeviceTypes.Remove(type);
            foreach (var family in config.DeviceMappings.ExcludedDeviceFamilies)
                foreach (var type in SCFUtils.GetDeviceTypes(family))
                    incDeviceTypes.Remove(type);
            
            return incDeviceTypes.Contains(deviceType);
        }
    }
}
