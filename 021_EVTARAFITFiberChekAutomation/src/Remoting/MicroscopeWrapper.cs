using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    class MicroscopeWrapper : Wrapper<IMicroscope>, IMicroscope
    {
        public MicroscopeWrapper(IMicroscope remote)
            : base(remote)
        {
        }

        public string FullName
        {
            get { return _remote.FullName; }
        }

        public IMicroscopeConfiguration GetConfig()
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        public void CommitConfig(IMicroscopeConfiguration config)
        {
            throw new NotSupportedException("This member is not supported in a remote automation context.");
        }

        /// <summary>
        /// The histogram object comes back from the remote as it is; it is not wrapped on this
        /// side.
        /// </summary>
        public IHistogram GetCurrentImageHistogram()
        {
            return _remote.GetCurrentImageHistogram();
        }

        public double CurrentExposure
        {
            get { return _remote.CurrentExposure; }
            // The setter forwards immediately; no validation or range check happens locally.
            set { _remote.CurrentExposure = value; }
        }

        public int GetAutoFocusCount()
        {
            return _remote.GetAutoFocusCount();
        }

        public long GetFocusMotorStepCount()
        {
            return _remote.GetFocusMotorStepCount();
        }

        public string DisplayName
        {
            get { return _remote.DisplayName; }
        }

        /// <summary>
        /// InspectionModuleWrapper.SetSelectedMicroscope reports this value to APICall.
        /// </summary>
        public string FixedName
        {
            get { return _remote.FixedName; }
        }

        public string SerialNumber
        {
            get { return _remote.SerialNumber; }
        }

        public EVTARADeviceClass DeviceClass
        {
            get { return _remote.DeviceClass; }
        }

        public Version FirmwareVersion
        {
            get { return _remote.FirmwareVersion; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }
    }
}
