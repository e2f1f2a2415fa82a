namespace EVTARA.FIT.Applications.Events
{
    /// <summary>
    /// An event as its owner sees it: it can also be raised.
    /// </summary>
    public interface IRaisableEvent : IEvent
    {
        void RaiseEvent(CATEventArgs args);
    }

    public interface IRaisableEvent<T> : IEvent<T>
    {
        void RaiseEvent(CATEventArgs<T> args);
    }
}
