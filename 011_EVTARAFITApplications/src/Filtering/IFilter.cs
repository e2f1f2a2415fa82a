using System;

namespace EVTARA.FIT.Applications.Filtering
{
    /// <summary>
    /// Decides whether an item passes; raises NeedsRefresh when its answers may have changed.
    /// </summary>
    public interface IFilter
    {
        event EventHandler NeedsRefresh;

        bool Passes(object item);
    }
}
