using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// How an SCFMicroscope shares work with its device: who centers the fiber, whether the device
    /// boosts the contrast of USB video, the live video size, whether the device inspects, and
    /// whether the host finds the fiber with the native hole finder.
    /// </summary>
    public class SCFMicroscopeOptions
    {
        public SCFMicroscopeOptions(bool deviceAutoCenter, ImageContrast enhanceUSBContrast, LiveVideoParameters liveVideoSize, bool performInspectionOnDevice, bool usePInvokeHoleFinder)
        {
            DeviceAutoCenter = deviceAutoCenter;
            EnhanceUSBContrast = enhanceUSBContrast;
            LiveVideoSize = liveVideoSize;
            PerformInspectionOnDevice = performInspectionOnDevice;
            UsePInvokeHoleFinder = usePInvokeHoleFinder;
        }

        public bool DeviceAutoCenter { get; set; }

        public ImageContrast EnhanceUSBContrast { get; set; }

        public LiveVideoParameters LiveVideoSize { get; set; }

        public bool PerformInspectionOnDevice { get; set; }

        public bool UsePInvokeHoleFinder { get; set; }
    }
}
