namespace EVTARA.FIT.Applications.Events
{
    /// <summary>
    /// Returned by AddHandler; removes that handler again.
    /// </summary>
    public interface IAddHandlerToken
    {
        void RemoveHandler();
    }
}
