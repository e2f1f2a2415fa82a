/*
 * Payloads for CAT events: Handled lets a handler stop further handlers, and Source optionally
 * names the sender. The generic form adds Arg, which handlers may replace, while OriginalArg keeps
 * the value passed to the constructor.
 */
using Microsoft.Practices.Prism.Events;

namespace EVTARA.FIT.Applications.Events
{
    public class CATEventArgs
    {
        public CATEventArgs() { }
        
        public CATEventArgs(object source)
        {
            Source = source;
        }

        #region Propterties

        public bool Handled { get; set; }
        public object Source { get; protected set; }

        #endregion
    }


    public class CATEventArgs<T> : CATEventArgs
    {
        public CATEventArgs()
        { }


        public CATEventArgs(T arg)
            : this(null, arg)
        { }


        public CATEventArgs(object source, T arg)
        {
            Source = source;
            Arg = arg;
            OriginalArg = arg;
        }


        public T Arg { get; set; }


        public T OriginalArg { get; protected set; }


    }
}
