/*
 * Device-specific interface classes that reuse all message handling from SCFDeviceInterfaceBase2
 * and differ only in the interfaces they declare and a few fixed answers. The Orca power-meter
 * variant turns off video frame processing and reports itself as ORCA, needing no unlock. The BTM
 * variant also keeps the device type given at construction, so callers can tell which model they
 * have.
 */
using System;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.ObjectProxies;
using EVTARA.FIT.Devices;
using OrcaDeviceType = EVTARA.FIT.SmartClassFiber.SCFDeviceType;

namespace EVTARA.FIT.SmartClassFiber
{
    public class OrcaDevInterface2 : SCFDeviceInterfaceBase2
    {
        public OrcaDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream) {}
    }
    
    public class OrcaOPMDevInterface2 : OrcaDevInterface2, USBPowerMeter.IOPMDeviceInterface
    {
        public OrcaOPMDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream)
        {
            // we don't want images to get queued up and saved if we close the application
            // while the device is still connected (because stream is not disposed right away).
            ProcessVideoFrames = false;
        }

        #region IOPMDeviceInterface
        /// <summary>
        /// Fixed answers for the power-meter interface: no unlock, reported as ORCA and not as
        /// OLP87.
        /// </summary>
        public bool PerformUnlock
        {
            get { return false; }
        }

        public bool IsORCA
        {
            get { return true;  }
        }

        public bool IsOLP87
        {
            get { return false; }
        }

        public void Reconnect(IDeviceIOStream ioStream) {}

        public event EventHandler Reconnected;
        #endregion
    }

    public class DolphinDevInterface2 : SCFDeviceInterfaceBase2, FiberChek.Microscopes.IMicroscopeDevInterface2
    {
        public DolphinDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream) {}
    }
    
    public class OrcaPCMDevInterface2 : OrcaDevInterface2, FiberChek.Microscopes.IMicroscopeDevInterface2
    {
        public OrcaPCMDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream) { }
    }

    public class OrcaBTMDevInterface2 : OrcaDevInterface2, FiberChek.Microscopes.IMicroscopeDevInterface2
    {
        OrcaDeviceType _deviceType;

        public OrcaBTMDevInterface2(IMessageStream<byte[]> byteStream, OrcaDeviceType deviceType)
            : base(byteStream)
        {
            _deviceType = deviceType;
        }

        /// <summary>
        /// True only when the device type passed to the constructor is FVAi_2400.
        /// </summary>
        public bool SupportsAutoFocus
        {
            get { return _deviceType == OrcaDeviceType.FVAi_2400; }
        }

        public OrcaDeviceType DeviceType
        {
            get { return _deviceType; }
        }
    }
}
