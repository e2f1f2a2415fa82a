/*
 * An abstract Unity lifetime manager that passes GetValue, SetValue and RemoveValue straight to a
 * wrapped manager, so a subclass can override just the calls it wants to change.
 */
using System;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.Applications.Unity
{
    public abstract class ForwardingLifetimeManager : LifetimeManager
    {
        protected LifetimeManager _innerManager;

        public ForwardingLifetimeManager(LifetimeManager innerManager)
        {
            // Checking here lets the three overrides call the inner manager without guarding each
            // call.
            if (innerManager == null) throw new ArgumentNullException(nameof(innerManager));
            _innerManager = innerManager;
        }

        public override object GetValue()
        {
            return _innerManager.GetValue();
        }

        public override void RemoveValue()
        {
            _innerManager.RemoveValue();
        }

        public override void SetValue(object newValue)
        {
            _innerManager.SetValue(newValue);
        }
    }
}
