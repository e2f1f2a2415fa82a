/*
 * Module whose only setup contribution is the PON threshold-set page; its load step is empty.
 */
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class PONModule : IPONModule
    {
        private IUnityContainer _container;

        public PONModule(IUnityContainer container)
        {
            this._container = container;
        }

        #region IModule Members

        public void Load()
        {
        }

        #endregion

        #region ISetupProvider Members

        public void ProvideSetup(ISetupGroup setupGroup)
        {
            // Resolving through the container lets Unity supply the page's constructor
            // dependencies, such as its store, message box service and editor factory.
            ISetupGroup thrSetup = this._container.Resolve<PONThresholdSetsPCSetup>();
            setupGroup.AddChild(thrSetup);
        }

        #endregion
    }
}
