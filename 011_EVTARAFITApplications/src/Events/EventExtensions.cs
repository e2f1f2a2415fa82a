/*
 * Adds convenience methods for events and scopes. AddHandler wraps a plain Action or Action<T> in
 * a HandlerWrapper, a DelegateReference that holds the handler weakly. It keeps the wrapper in a
 * static list and subscribes the wrapper's CATEventArgs handler instead. Each call of a wrapper
 * first prunes wrappers whose handler target has been collected. Register looks events up by an
 * enum's full name, and RaiseEvent builds the args, raises them and hands them back so the caller
 * can read Handled or a changed Arg.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{    
    public static class EventExtensions
    {
        /// <summary>
        /// Shared by every event. Entries leave only through PruneWrappers, which runs only when
        /// some wrapper is invoked, so a handler removed through its token keeps its wrapper here
        /// until its target is collected and a later prune runs.
        /// </summary>
        private static List<DelegateReference> _wrappers = new List<DelegateReference>();


        public static IAddHandlerToken AddHandler(this IEvent e, Action handler)
        {
            var wrapper = new HandlerWrapper(handler, new Action(PruneWrappers));
            _wrappers.Add(wrapper);
            
            return e.AddHandler(wrapper.Handler);
        }

        /// <summary>
        /// The payload is ignored: the wrapper calls the handler with no arguments.
        /// </summary>
        public static IAddHandlerToken AddHandler<T>(this IEvent<T> e, Action handler)
        {
            var wrapper = new HandlerWrapper<T>(handler, new Action(PruneWrappers));
            _wrappers.Add(wrapper);

            return e.AddHandler(wrapper.Handler);
        }

        public static IAddHandlerToken AddHandler<T>(this IEvent<T> e, Action<T> handler)
        {
            var wrapper = new HandlerWrapper<T>(handler, new Action(PruneWrappers));
            _wrappers.Add(wrapper);

            return e.AddHandler(wrapper.Handler);
        }

        public static IRaisableEvent Register(this IEventScope svc, Type ownerType, Enum name)
        {
            return svc.Register(ownerType, name.FullName());
        }

        public static IRaisableEvent<T> Register<T>(this IEventScope svc, Type ownerType, Enum name)
        {
            return svc.Register<T>(ownerType, name.FullName());
        }

        /// <summary>
        /// Returns the args so the caller can see whether a handler set Handled.
        /// </summary>
        public static CATEventArgs RaiseEvent(this IRaisableEvent e)
        {
            var args = new CATEventArgs();
            e.RaiseEvent(args);
            return args;
        }

        public static CATEventArgs RaiseEvent(this IRaisableEvent e, object source)
        {
            var args = new CATEventArgs(source);
            e.RaiseEvent(args);
            return args;
        }

        public static CATEventArgs<T> RaiseEvent<T>(this IRaisableEvent<T> e, T payload)
        {
            var args = new CATEventArgs<T>(payload);
            e.RaiseEvent(args);
            return args;
        }

        public static CATEventArgs<T> RaiseEvent<T>(this IRaisableEvent<T> e, object source, T payload)
        {
            var args = new CATEventArgs<T>(source, payload);
            e.RaiseEvent(args);
            return args;
        }

        /// <summary>
        /// After a removal, i is stepped back so the item that moved into slot i is checked too;
        /// with [dead, dead, live], both dead entries go and the live one stays.
        /// </summary>
        private static void PruneWrappers()
        {
            for (int i = 0; i < _wrappers.Count; i++)
            {
                if (_wrappers[i].Target == null)
                {
                    _wrappers.RemoveAt(i);
                    i--;
                }
            }
        }

        private class HandlerWrapper : DelegateReference
        {
            private Action _onHandlerInvokedCallback;
            public readonly Action<CATEventArgs> Handler;

            public HandlerWrapper(Action handler, Action onHandlerInvokedCallback)
                : base(handler, false)
            {
                _onHandlerInvokedCallback = onHandlerInvokedCallback;
                Handler = HandlerMethod;
            }

            private void HandlerMethod(CATEventArgs args)
            {
                // Pruning runs before every call, even when this wrapper's own target is gone.
                _onHandlerInvokedCallback();                
                // Target is null once the weakly held handler is gone, and the call is then
                // skipped silently.
                var action = Target as Action;
                if (action != null)
                {
                    action();
                }
            }
        }


        private class HandlerWrapper<T> : DelegateReference
        {            
            /// <summary>
            /// Chooses which delegate type Target is cast to, as set by the constructor used.
            /// </summary>
            private bool _genericAction;
            private Action _onHandlerInvokedCallback;
            public readonly Action<CATEventArgs<T>> Handler;

            public HandlerWrapper(Action<T> handler, Action onHandlerInvokedCallback)
                : base(handler, false)
            {
                _onHandlerInvokedCallback = onHandlerInvokedCallback;
                _genericAction = true;
                Handler = HandlerMethod;
            }

            public HandlerWrapper(Action handler, Action onHandlerInvokedCallback)
                : base(handler, false)
            {
                _onHandlerInvokedCallback = onHandlerInvokedCallback;
                _genericAction = false;
                Handler = HandlerMethod;
            }

            private void HandlerMethod(CATEventArgs<T> args)
            {
                _onHandlerInvokedCallback();
                if (_genericAction)
                {
                    var action = Target as Action<T>;
                    if (action != null)
                    {
                        action(args.Arg);
                    }
                }
                else
                {
                    var action = Target as Action;
                    if (action != null)
                    {
                        action();
                    }
                }
            }
        }

    }
}
