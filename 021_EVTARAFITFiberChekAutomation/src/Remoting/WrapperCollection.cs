using System;
using System.Linq;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    class WrapperCollection<T>
    {
        private WeakReferenceCollection<IWrapper<T>> _wrappers;
        private Func<T, IWrapper<T>> _newWrapperFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="WrapperCollection&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="newWrapperFunc">The new wrapper func.</param>
        public WrapperCollection(Func<T, IWrapper<T>> newWrapperFunc)
        {
            _newWrapperFunc = newWrapperFunc;
            _wrappers = new WeakReferenceCollection<IWrapper<T>>();
        }

        /// <summary>
        /// Gets the wrapper.
        /// </summary>
        /// <param name="remote">The remote.</param>
        public T  GetWrapper(T remote)
        {
            //get an existing wrapper...
            IWrapper<T> wrapper = _wrappers.FirstOrDefault(w => object.ReferenceEquals(w.RemoteInstance, remote));
            // Lookup is by reference identity, so an equal but distinct remote object gets its own
            // wrapper.
            if (wrapper == null)
            {
                //none found, make a new one...
                wrapper = _newWrapperFunc(remote);
                // Held weakly, so a wrapper nobody references can be collected and a fresh one
                // made next time.
                _wrappers.Add(wrapper);
            }

            // The wrapper must itself implement T; the double cast compiles for any T but throws
            // InvalidCastException at run time if the factory returns a wrapper that is not a T.
            return (T)(object)wrapper;
        }
    }
}
