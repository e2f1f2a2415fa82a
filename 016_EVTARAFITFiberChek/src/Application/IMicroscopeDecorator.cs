/*
 * Wraps a microscope as a video source, live-control source and focus-metrics source, and exposes
 * a separate event for the wrapped microscope's property changes.
 */
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IMicroscopeDecorator : IVideoSource, ILiveMicroscopeControls, INotifyPropertyChanged, IFocusMetricsSource
    {
        IMicroscope Microscope { get; }

        event PropertyChangedEventHandler MicroscopePropertyChanged;
    }
}
