/*
 * Supplies video frames to subscribers through the NewVideoFrame event.
 */
using System;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application
{
    public interface IVideoSource
    {
        event Action<IVideoFrameData> NewVideoFrame;
    }
}
