/*
 * Carries a focus quality reading, a second value passed in as focusHW, and the focus region they
 * belong to. All three are read-only to event handlers.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application
{
    public class FocusMetricsEventArgs : EventArgs
    {
        public FocusMetricsEventArgs(double focus, double focusHW, EVTARA.FIT.FiberChek.Microscopes.FocusRegion region)
        {
            CurrentFocusQuality = focus;
            CurrentFocusQualityMax = focusHW;
            CurrentFocusRegion = region;
        }

        public double CurrentFocusQuality { get; private set; }
        /// <summary>
        /// Set from the constructor's focusHW argument; nothing here checks it against
        /// CurrentFocusQuality.
        /// </summary>
        public double CurrentFocusQualityMax { get; private set; }
        public EVTARA.FIT.FiberChek.Microscopes.FocusRegion CurrentFocusRegion { get; private set; }
    }
}
