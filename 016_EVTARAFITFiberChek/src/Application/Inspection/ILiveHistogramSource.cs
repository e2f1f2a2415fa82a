/*
 * Declares a single event that hands each new live Histogram to its subscribers.
 */
using System;
using Graphix = EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public interface ILiveHistogramSource
    {
        event Action<Graphix.Histogram> NewLiveHistogram;
        
    }
}
