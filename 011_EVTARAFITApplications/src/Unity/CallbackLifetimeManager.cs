/*
 * A Unity lifetime manager that stores nothing itself: get, set and remove are handed to
 * caller-supplied delegates, and a null delegate makes that call do nothing, so GetValue then
 * returns null.
 */
using System;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.Applications.Unity
{
    public class CallbackLifetimeManager : LifetimeManager
    {
        /// <summary>
        /// With only a getter, whatever the container passes to SetValue is dropped, and every
        /// GetValue comes from the callback.
        /// </summary>
        public CallbackLifetimeManager(Func<object> getValueCallback)
            : this(getValueCallback, null, null)
        {
        }

        public CallbackLifetimeManager(Func<object> getValueCallback,
            Action<object> setValueCallback, Action removeValueCallback)
        {
            _getValueFunc = getValueCallback;
            _setValueFunc = setValueCallback;
            _removeValueFunc = removeValueCallback;
        }

        Func<object> _getValueFunc;
        Action<object> _setValueFunc;
        Action _removeValueFunc;

        public override object GetValue()
        {
            return _getValueFunc?.Invoke();
        }

        public override void SetValue(object newValue)
        {
            _setValueFunc?.Invoke(newValue);
        }

        public override void RemoveValue()
        {
            _removeValueFunc?.Invoke();
        }
    }
}
