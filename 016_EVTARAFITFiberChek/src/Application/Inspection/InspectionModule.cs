/*
 * Wires the inspection features into the application when the container calls Load. It resolves
 * the MPC selector and the workflow manager, and it opens a file named in the startup parameters
 * once the shell window model has loaded. It also attaches AutoAutoFocusBehavior and
 * TestOnMFBehavior to the TestFiber command of the quick-test and job workflows. Setup pages are
 * offered only outside document-only mode, which holds while the inspection module is absent from
 * the registered device modules.
 */
using Microsoft.Practices.Unity;
using System.Collections.Specialized;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class InspectionModule : IInspectionModule
    {
        IUnityContainer _container;
        IEventScope _eventScope;
        IMPCSelector _mpcSelector;
        IInspectionWorkflowManager _workflowMgr;

        bool _loaded;

        private bool _documentOnlyMode;
        private IAddHandlerToken _windowLoadedEvtToken;
        private PropertyBag _startupParams;
        private IFCProAppSettings _appSettings;

        [InjectionConstructor]
        public InspectionModule(IUnityContainer container, IEventScope eventScope,
            [Dependency("StartupParams")] PropertyBag startupParams,
            IFCProAppSettings appSettings)
        {
            _container = container;
            _eventScope = eventScope;
            _startupParams = startupParams;

            // Document-only mode holds while this interface's full name is missing from the
            // registered device modules. In that case the module also subscribes so it notices the
            // name being added later.
            _documentOnlyMode = !appSettings.RegistredDeviceModules.Contains(typeof(IInspectionModule).FullName);
            if (_documentOnlyMode)
            {
                // The settings are kept only in this case, so Dispose unsubscribes only when the
                // handler was added.
                _appSettings = appSettings;
                _appSettings.RegistredDeviceModules.CollectionChanged += registredDeviceModules_CollectionChanged;
            }
        }

        void registredDeviceModules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions clear the flag; removing the name later does not set it again.
            if (e.NewItems != null && e.NewItems.OfType<string>().Contains(typeof(IInspectionModule).FullName))
            {
                _documentOnlyMode = false;
            }
        }

        [InjectionMethod]
        public void Load()
        {
            // A second Load returns here instead of resolving and subscribing twice.
            if (_loaded)
                return;
            _loaded = true;

            _mpcSelector = _container.Resolve<IMPCSelector>();
            _workflowMgr = _container.Resolve<IInspectionWorkflowManager>();

            var winModel = _container.ResolveExisting<IShellWindowModel>();
            // If the window model is missing or not yet loaded, the handler waits for the
            // WindowModelLoaded event; otherwise it runs at once with no event args.
            if (winModel == null || !winModel.IsLoaded)
            {
                _windowLoadedEvtToken = _eventScope.GetEvent(EventIDs.Window.WindowModelLoaded).AddHandler(OnWindowModelLoaded);
            }
            else
            {
                OnWindowModelLoaded(null);
            }

            // Both workflows get the same wiring: a resolved AutoAutoFocusBehavior and a
            // TestOnMFBehavior attached to their TestFiber command, with the latter also added as
            // the ITestOnMFBehavior instance.
            _container.ResolveExistingOrCallBack((IQuickTestWorkflow qtWorkflow) =>
                {
                    var autoAutoFocus = _container.Resolve<AutoAutoFocusBehavior>();

                    autoAutoFocus.AttachCommand(qtWorkflow.TestFiber);

                    var testOnMFBehavior = _container.Resolve<TestOnMFBehavior>();
                    _container.AddInstance<ITestOnMFBehavior>(testOnMFBehavior);
                    testOnMFBehavior.AttachCommand(qtWorkflow.TestFiber, qtWorkflow);
                });

            _container.ResolveExistingOrCallBack((IJobWorkflow jobWorkflow) =>
            {
                var autoAutoFocus = _container.Resolve<AutoAutoFocusBehavior>();

                autoAutoFocus.AttachCommand(jobWorkflow.TestFiber);

                var testOnMFBehavior = _container.Resolve<TestOnMFBehavior>();
                _container.AddInstance<ITestOnMFBehavior>(testOnMFBehavior);
                testOnMFBehavior.AttachCommand(jobWorkflow.TestFiber, jobWorkflow);
            });
        }

        private void OnWindowModelLoaded(CATEventArgs e)
        {
            // unsubscribe handler
            if (_windowLoadedEvtToken != null)
                _windowLoadedEvtToken.RemoveHandler();

            // if app was started with open file argument, open it
            if (_startupParams.HasProperty("OpenFile"))
            {
                // An empty OpenFile value opens nothing.
                var file = _startupParams.GetString("OpenFile");
                if (!string.IsNullOrEmpty(file))
                    _container.Resolve<IQuickTestWorkflow>().OpenFile(file);
            }
        }

        #region ISetupProvider Members

        void EVTARA.FIT.Applications.Setup.ISetupProvider.ProvideSetup(EVTARA.FIT.Applications.Setup.ISetupGroup setupGroup)
        {
            if (!_documentOnlyMode)
            {
                // The profile setup is resolved with FCProCore.DB supplied as its IProfileStore.
                setupGroup.AddChild(_container.Resolve<PCProfilesSetup>(new DependencyOverride<IProfileStore>(FCProCore.DB)));
                setupGroup.AddChild(_container.Resolve<ReportOptionsSetup>());
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_appSettings != null)
                _appSettings.RegistredDeviceModules.CollectionChanged -= registredDeviceModules_CollectionChanged;
        }

        #endregion
    }
}
