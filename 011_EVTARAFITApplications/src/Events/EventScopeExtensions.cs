/*
 * Lets callers look events up by enum value instead of by string: each overload turns the enum
 * into a name with FullName and forwards to the matching IEventScope method.
 */
using System;
using Microsoft.Practices.Prism.Events;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{
    public static class EventScopeExtensions
    {
        public static IEvent GetEvent(this IEventScope svc, Enum name)
        {
            return svc.GetEvent(name.FullName());
        }

        public static IEvent<T> GetEvent<T>(this IEventScope svc, Enum name)
        {
            return svc.GetEvent<T>(name.FullName());
        }

        public static IRaisableEvent GetRaisableEvent(this IEventScope svc, Enum name)
        {
            return svc.GetRaisableEvent(name.FullName());
        }

        public static IRaisableEvent<T> GetRaisableEvent<T>(this IEventScope svc, Enum name)
        {
            return svc.GetRaisableEvent<T>(name.FullName());
        }
    }
}
