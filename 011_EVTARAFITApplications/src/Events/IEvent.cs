using System;

namespace EVTARA.FIT.Applications.Events
{
    /// <summary>
    /// An event that handlers can be added to, in an order of precedence.
    /// </summary>
    public interface IEvent
    {
        event Action<CATEventArgs> EventRaised;

        IAddHandlerToken AddHandler(Action<CATEventArgs> handler);

        IAddHandlerToken AddHandler(Action<CATEventArgs> handler, SubscriptionPrecedence precedence);

        void RemoveHandler(Action<CATEventArgs> handler);
    }

    public interface IEvent<T>
    {
        event Action<CATEventArgs<T>> EventRaised;

        IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler);

        IAddHandlerToken AddHandler(Action<CATEventArgs<T>> handler, SubscriptionPrecedence precedence);

        void RemoveHandler(Action<CATEventArgs<T>> handler);
    }
}
