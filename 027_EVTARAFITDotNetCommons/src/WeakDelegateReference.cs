/*
 * Holds a delegate either strongly, or as a weak reference to its target plus the method and
 * delegate type. In the weak case it builds an equivalent delegate on each Target read for as long
 * as the target lives.
 */
using System;
using System.Reflection;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Refers to a delegate without keeping its target alive (unless asked to); <see cref="Target"/> is null
    /// once the target has been collected.
    /// </summary>
    public class WeakDelegateReference
    {
        readonly Delegate _strong;
        readonly WeakReference _target;
        readonly MethodInfo _method;
        readonly Type _delegateType;

        public WeakDelegateReference(Delegate target) : this(target, false)
        {
        }

        public WeakDelegateReference(Delegate target, bool keepReferenceAlive)
        {
            if (target == null) throw new ArgumentNullException("target");
            // A static method has no target to hold weakly, so it is kept strongly like a
            // keepReferenceAlive delegate, and IsAlive then always stays true.
            if (keepReferenceAlive || target.Target == null)
            {
                _strong = target;
            }
            else
            {
                _target = new WeakReference(target.Target);
                _method = target.Method;
                _delegateType = target.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (_strong != null) return _strong;
                object target = _target.Target;
                // Each read creates a new delegate instance.
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }

        public bool IsAlive
        {
            get { return _strong != null || _target.IsAlive; }
        }
    }
}
