/*
 * Typed InvokeAsync overloads for an Action of one or two arguments; each hands the action and its
 * arguments to the marshaller's own InvokeAsync(Delegate, params object[]).
 */
using System;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Typed forms of the <see cref="IThreadMarshaller"/> calls.
    /// </summary>
    public static class ThreadMarshallerExtensions
    {
        public static void InvokeAsync<T>(this IThreadMarshaller marshaller, Action<T> action, T arg)
        {
            marshaller.InvokeAsync(action, arg);
        }

        public static void InvokeAsync<T1, T2>(this IThreadMarshaller marshaller, Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            marshaller.InvokeAsync(action, arg1, arg2);
        }
    }
}
