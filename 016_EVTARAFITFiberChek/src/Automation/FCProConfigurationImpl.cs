/*
 * Gives automation clients the application's configuration sections, each built from the Unity
 * container on first access and then cached. CommitChanges persists only the sections that were
 * touched. Report options and user info share one SoftwareSetupUserInfoStore wrapper, which
 * whichever of the two getters runs first creates. The intended order is to read sections, change
 * them, then call CommitChanges once. The object derives from MarshalByRefObject, so remote
 * callers work on this instance rather than on a copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.OPM;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using Microsoft.Practices.Unity;


namespace EVTARA.FIT.FiberChek.Automation
{
    public class FCProConfigurationImpl : MarshalByRefObject, IFCProConfiguration, INotifyPropertyChanged
    {
        /// <summary>
        /// Taken at construction. ReportOptions uses it to move its work onto the marshaller's
        /// thread.
        /// </summary>
        IThreadMarshaller _threadMarshaller;
        IUnityContainer _container;
        ILanguageOptions _langOptions;
        IMicroscopeOptions _micOptions;
        IOPMOptions _opmOptions;
        ReportOptionsSetup _reportOptions;
        PCProfilesSetup _profilesSetup;
        Dictionary<MicroscopeType, ImmutableArray<IConfigurableProfile>> _configProfilesMap;
        IUserInfoStore _userInfoStore;
        UserInfo _userInfo;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public FCProConfigurationImpl(IUnityContainer container)
        {
            _container = container;
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            _configProfilesMap = new Dictionary<MicroscopeType, ImmutableArray<IConfigurableProfile>>();
        }

        public ILanguageOptions LanguageOptions
        {
            get
            {
                if (_langOptions == null)
                    _langOptions = _container.Resolve<ILanguageOptions>();

                return _langOptions;
            }
        }

        public IMicroscopeOptions MicroscopeOptions
        {
            get
            {
                // MicroscopeSetup is built directly from three resolved services. CommitChanges
                // later casts the field back to MicroscopeSetup, so it must stay that concrete
                // type.
                if (_micOptions == null)
                    _micOptions = new MicroscopeSetup(_container.Resolve<IEventScope>(), _container.Resolve<EVTARA.FIT.Logging.ILoggerFactory>(), _container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope>());

                return _micOptions;
            }
        }

        public IReportOptions ReportOptions
        {
            get
            {
                // Called from a foreign thread, the getter re-runs itself on the marshaller's
                // thread and returns that result. The store and the ReportOptionsSetup are
                // therefore created only there.
                if (_threadMarshaller.IsInvokeRequired())
                    return (IReportOptions)_threadMarshaller.Invoke((Func<IReportOptions>)(() => { return ReportOptions; }));

                if (_userInfoStore == null)
                    _userInfoStore = new SoftwareSetupUserInfoStore(_container.Resolve<IUserInfoStore>());
                
                if (_reportOptions == null)
                    _reportOptions = _container.Resolve<ReportOptionsSetup>(new DependencyOverride<IUserInfoStore>(_userInfoStore));

                return _reportOptions;
            }
        }

        public IOPMOptions OPMOptions
        {
            get
            {
                if (_opmOptions == null)
                    _opmOptions = _container.Resolve<OPMSoftwareSetup>(
                        new ParameterOverride("availableVoices", Enumerable.Empty<string>()));

                return _opmOptions;
            }
        }

        public IImmutableArray<IConfigurableProfile> GetProfiles(Inspection.IMicroscope microscope)
        {
            // Each call records an API-usage statistic. It then builds a fresh array that wraps
            // every database profile as a ProfileImpl tagged with MicroscopeType.Elements.
            AutomationUstats.RecordAPICall();
            return new ImmutableArray<IConfigurableProfile>(from p in FCProCore.DB.GetProfiles()
                                                            select new ProfileImpl(p, MicroscopeType.Elements));
        }

        public IUserInfo UserInfo
        {
            get
            {
                if (_userInfoStore == null)
                    _userInfoStore = new SoftwareSetupUserInfoStore(_container.Resolve<IUserInfoStore>());

                // Read from the store once. Callers then edit this cached instance, and
                // CommitChanges writes it back.
                if (_userInfo == null)
                    _userInfo = _userInfoStore.GetUserInfo();

                return _userInfo;
            }
        }

        /// <summary>
        /// Commits in this order: language, microscope, report, workflow refresh, OPM link flag,
        /// user info, store. Sections never accessed stay null and are skipped.
        /// </summary>
        public void CommitChanges()
        {
            if (_langOptions != null)
                _langOptions.CommitChanges();

            // Set only when microscope or report settings were committed. Only then is the
            // selected workflow refreshed.
            bool tempCommit = false;
            if (_micOptions != null)
            {
                ((MicroscopeSetup)_micOptions).CommitChanges();
                tempCommit = true;
            }
            if (_reportOptions != null)
            {
                _reportOptions.CommitChanges();
                tempCommit = true;
            }

            var wm = _container.ResolveExisting<IInspectionWorkflowManager>();
            // If no workflow manager is returned, nothing is refreshed. Otherwise the manager is
            // cast to the concrete InspectionWorkflowManager.
            if (wm != null && tempCommit)
                ((EVTARA.FIT.FiberChek.Application.Inspection.InspectionWorkflowManager)wm).UpdateSelectedWorkflow();

            // OPM options are not committed here. Only LinkReadingsWithFiberAnalysis is copied
            // onto the reporting service.
            if (_opmOptions != null)
                _container.Resolve<IReporting>().LinkOPMWithReport =
                    _opmOptions.LinkReadingsWithFiberAnalysis;

            // The user info is put into the store here only when report options were never
            // created.
            if (_userInfo != null && _reportOptions == null)
                _userInfoStore.PutUserInfo(_userInfo);

            // The cast is valid because either getter creates the wrapper before setting _userInfo
            // or _reportOptions. The wrapper is committed whenever either one exists.
            if (_userInfo != null || _reportOptions != null)
                ((SoftwareSetupUserInfoStore)_userInfoStore).CommitChanges();
        }

    }
}
