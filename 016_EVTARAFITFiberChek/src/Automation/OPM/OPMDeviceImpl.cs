/*
 * Presents an application OPM device to automation clients. It exposes the device's name, serial
 * number, firmware and type. It hands out GeneralSetup configuration objects bound to the device
 * and commits them. During a commit the OPM workflow is paused and then restored. Configurations
 * handed out are tracked weakly, so CommitConfig accepts only this device's own objects without
 * keeping them alive.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using EVTARA.FIT.FiberChek.Application.OPM;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.FiberChek.Automation.OPM
{
    class OPMDeviceImpl : MarshalByRefObject, IOPMDevice, IJDSUDeviceInfo
    {
        string _serialNo;
        IUnityContainer _container;
        /// <summary>
        /// Holds only weak references, so configurations that clients drop can still be collected.
        /// </summary>
        WeakReferenceCollection<IOPMDeviceConfiguration> _configs = new WeakReferenceCollection<IOPMDeviceConfiguration>();
        
        public OPMDeviceImpl(EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice source, IUnityContainer container)
        {
            Source = source;
            // Removes a parenthesised number and the whitespace before it. For example, "OPM (2)"
            // becomes "OPM".
            FixedName = Regex.Replace(Source.DisplayName, @"\s*\(\d+\)", "");
            _container = container;
        }

        public EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice Source { get; private set; }

        public string DisplayName
        {
            get { return Source.DisplayName; }
        }

        public string FixedName { get; private set; }

        public string SerialNumber
        {
            get
            {
                if (_serialNo == null && Source.SerialNumber != null)
                {
                    // Reads the first four bytes with BitConverter in the machine's byte order and
                    // formats them as eight uppercase hex digits. On a little-endian machine,
                    // bytes 01 00 00 00 give "0x00000001". Fewer than four bytes throws. The
                    // result is cached once computed.
                    _serialNo = "0x" + BitConverter.ToUInt32(Source.SerialNumber, 0).ToString("X8");
                }
                return _serialNo;
            }
        }

        public EVTARADeviceClass DeviceClass
        {
            get { return EVTARADeviceClass.OPM; }
        }

        public Version FirmwareVersion
        {
            get { return Source.CurrentFirmwareVersion; }
        }

        public OPMDeviceType DeviceType
        {
            get { return (OPMDeviceType)Source.DeviceType; }
        }

        public IOPMDeviceConfiguration GetConfig()
        {
            AutomationUstats.RecordAPICall();
            // The override binds the new GeneralSetup to this device's source. It is recorded so
            // CommitConfig can verify where it came from.
            var config = _container.Resolve<GeneralSetup>(new DependencyOverride<EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice>(Source));
            _configs.Add(config);
            return config;
        }

        public void CommitConfig(IOPMDeviceConfiguration config)
        {
            AutomationUstats.RecordAPICall();
            if (!_configs.Contains(config))
                throw new ArgumentException("The given configuration object did not come from this device.");

            // The workflow's current IsActive state is saved and switched off. The commit runs
            // between two 300 ms sleeps, and then the saved state is restored.
            var workflow = _container.Resolve<IOPMModule>() as EVTARA.FIT.FiberChek.Application.Workflow.IWorkflow;
            bool isActive = false;
            if (workflow != null)
            {
                isActive = workflow.IsActive;
                workflow.IsActive = false;
            }
            PseudoWaitHandle.Sleep(300);
            (config as GeneralSetup).CommitChanges();
            PseudoWaitHandle.Sleep(300);
            if (workflow != null)
                workflow.IsActive = isActive;
        }
    }
}
