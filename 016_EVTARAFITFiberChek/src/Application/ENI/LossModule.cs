using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using log4net;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Holds the container it is given, but loading and providing setup add nothing for now, so
    /// registering this module has no visible effect.
    /// </summary>
    public class LossModule : ILossModule, EVTARA.FIT.Applications.IModule, EVTARA.FIT.Applications.Setup.ISetupProvider
    {
        private IUnityContainer _container;

        /// <summary>
        /// Initializes new Instance of LossModule
        /// </summary>
        public LossModule(IUnityContainer container)
        {
            // Stored for later use; the constructor does not check it for null.
            _container = container;
        }

        #region IModule implementation

        /// <summary>
        /// Loads the module
        /// </summary>
        public void Load()
        {

        }

        #endregion

        #region ISetupProvider implementation

        /// <summary>
        /// Called to provide the PC Setup View Model (Preview and Device Setup)
        /// to the setup view model provider (aggregator).
        /// </summary>
        /// <param name="setupGroup">the device setup group to use to add the group preview model and setup node</param>
        public void ProvideSetup(EVTARA.FIT.Applications.Setup.ISetupGroup setupGroup)
        {
        }

        #endregion

    }
}
