using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Database;

using Microsoft.Practices.Unity;
using XmlObjectMapping;







namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public abstract class SoftwareSetupBase : EVTARA.FIT.Applications.Setup.SetupGroup
    {
        IUserInfoStore _externalUserInfoStore;
        SoftwareSetupUserInfoStore _setupSharedStore;
        protected IUnityContainer _rootContainer;
        protected IUnityContainer _windowContainer;
        IReporting _reportingOptionsMaster;
        IReporting _reportingOptionsClone;
        SoftwareSetupReportingOptions _reportingOptionsWrapper;

        #region Abstract Methods
        protected abstract void AddChildren();
        #endregion

        public SoftwareSetupBase(IEventScope eventSvc, ILoggerFactory loggerFactory, IUnityContainer container, LocalizedString name)
            : base(name, eventSvc, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName())

        {
            this._windowContainer = container;
            this._rootContainer = container.Root();
            _externalUserInfoStore = this._rootContainer.Resolve<IUserInfoStore>();
            // The shared store wraps the real store; its changes are passed on only when
            // CommitChanges is called.
            _setupSharedStore = new SoftwareSetupUserInfoStore(_externalUserInfoStore);
            this._rootContainer.RegisterInstance<IUserInfoStore>(_setupSharedStore);
            _reportingOptionsMaster = _rootContainer.Resolve<IReporting>();
            // The reporting options are edited on a deep clone made through the tree settings
            // node, so the master stays as it was until a commit.
            _reportingOptionsClone = ((XmlObjectMapping.TreeSettings.ITreeSettingsNode)_reportingOptionsMaster).Clone() as IReporting;
            _reportingOptionsWrapper = new SoftwareSetupReportingOptions(_reportingOptionsClone);
            _rootContainer.RegisterInstance<IReporting>(_reportingOptionsWrapper);

            // Child groups that resolve IUserInfoStore or IReporting during this call receive the
            // setup copies. It runs from the base constructor, so any field initialised in a
            // derived constructor body is not yet set here.
            AddChildren();

            // Puts the originals back so that code outside this setup window keeps resolving the
            // real instances.
            _rootContainer.RegisterInstance<IUserInfoStore>(_externalUserInfoStore);
            _rootContainer.RegisterInstance<IReporting>(_reportingOptionsMaster);
        }

        /// <summary>
        /// The clone's values are copied into the master node, and then the shared store commits
        /// its changes to the external store.
        /// </summary>
        public override void CommitChanges() {
            ((XmlObjectMapping.TreeSettings.ITreeSettingsNode)_reportingOptionsMaster).CopyFrom((XmlObjectMapping.TreeSettings.ITreeSettingsNode)_reportingOptionsClone);
            _setupSharedStore.CommitChanges();
        }

        public event Action FinalClosedEvent;
        protected override void CloseImpl(bool commitChanges) {
            base.CloseImpl(commitChanges);
            // FinalClosedEvent fires only if the base close actually left the group closed.
            if (IsClosed && FinalClosedEvent != null)
                FinalClosedEvent();
        }

        #region Exiting the application properly

        /// <summary>
        /// The reporting wrapper is disposed only here, after the base final close.
        /// </summary>
        public override void DoFinalClose(bool changesCommitted) {
            base.DoFinalClose(changesCommitted);
            _reportingOptionsWrapper.Dispose();
        }
        #endregion
    }
}
