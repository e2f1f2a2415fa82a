/*
 * Wraps another Unity lifetime manager and passes each value stored through it to the
 * BuildCompleted subscribers.
 */
using System;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.Applications.Unity
{
    public class NotifyBuildCompleteLifetimeManager : ForwardingLifetimeManager
    {
        public event Action<object> BuildCompleted;


        #region Constructors

        public NotifyBuildCompleteLifetimeManager(Action<object> eventHandler, LifetimeManager innerManager) : this(innerManager)
        {
            this.BuildCompleted += eventHandler;
        }

        public NotifyBuildCompleteLifetimeManager(LifetimeManager innerManager) : base(innerManager)
        {
        }

        #endregion Constructors


        /// <summary>
        /// The base stores the value before subscribers are called with it; with no subscriber
        /// attached, this only stores.
        /// </summary>
        public override void SetValue(object newValue)
        {
            base.SetValue(newValue);

            // Notify the subscriber if there is one
            if (BuildCompleted != null)
                BuildCompleted(newValue);
        }
    }
}
