/*
 * Module for the ENI application that only keeps the Unity container it is built with; its load
 * step and setup hook are empty, so it registers nothing and adds no setup children.
 */
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class BBPowModule : IBBPowModule
    {
        private IUnityContainer _container;

        public BBPowModule(IUnityContainer container)
        {
            this._container = container;
        }

        #region IModule Members

        public void Load()
        {
        }

        #endregion

        #region ISetupProvider Members

        public void ProvideSetup(EVTARA.FIT.Applications.Setup.ISetupGroup setupGroup)
        {
        }

        #endregion
    }
}
