/*
 * Describes a view that is given a video source, an image-captured event and live microscope
 * controls, and that carries a settable live flag.
 */
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IMicroscopeView
    {
        IVideoSource VideoSource { get; set; }

        IEvent<FCProImage> ImageCapturedEvent { get; set; }

        ILiveMicroscopeControls MicroscopeControls { get; set; }

        bool IsLive { get; set; }
    }
}
