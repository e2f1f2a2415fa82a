/*
 * Exposes a remote profile's name to local callers, reading it through the wrapped remote object.
 */
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// A client-side wrapper for remote profile objects
    /// </summary>
    internal class ProfileWrapper : Wrapper<IProfile>, IProfile
    {
        public ProfileWrapper(IProfile remote)
            : base(remote)
        {
        }

        #region IProfile Members

        public string Name
        {
            get 
            {
                // Nothing is cached: each read goes to the remote.
                return _remote.Name;
            }
        }

        #endregion

    }
}
