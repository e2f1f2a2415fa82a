using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// An object that stands for a value (e.g. a view model of one list entry) and tells when the value it
    /// holds has been changed.
    /// </summary>
    public interface IWrapper<T>
    {
        T Item { get; set; }

        event EventHandler ItemChanged;
    }
}
