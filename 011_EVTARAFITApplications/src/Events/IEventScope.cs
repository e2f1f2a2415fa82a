using System;

namespace EVTARA.FIT.Applications.Events
{
    /// <summary>
    /// A set of named events. An owner registers an event to raise it; others get it to handle it. Scopes
    /// form a tree up to the root.
    /// </summary>
    public interface IEventScope
    {
        IEvent GetEvent(string name);

        IEvent<T> GetEvent<T>(string name);

        IRaisableEvent GetRaisableEvent(string name);

        IRaisableEvent<T> GetRaisableEvent<T>(string name);

        IRaisableEvent Register(Type ownerType, string eventName);

        IRaisableEvent<T> Register<T>(Type ownerType, string eventName);

        IEventScope Parent { get; }

        IEventScope Root { get; }
    }
}
