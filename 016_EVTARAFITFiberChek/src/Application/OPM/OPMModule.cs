/*
 * On first load, connects the OPM device manager to a readings logger, applies the stored OPM and
 * reporting settings, and subscribes to the software-setup opened and closed events so committed
 * OPM setup changes are applied again. It also adds an OPM setup page to the setup group. Through
 * IWorkflow.IsActive it pauses and resumes the device manager: deactivation stops readings and
 * pushes false CanExecute values, keyed by this module, onto the selection, start-readings and log
 * commands. Activation pops those values, restarts readings and selects a device if none is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Practices.Unity;
using Setting = EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;
using System.ComponentModel;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class OPMModule : IOPMModule, IModule, ISetupProvider, IWorkflow, INotifyPropertyChanged
    {
        private IUnityContainer _container;
        /// <summary>
        /// Load is also an injection method, so this flag makes repeated calls do the setup only
        /// once.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Holds the event handler tokens for as long as the module lives.
        /// </summary>
        private List<object> _keepAliveRefs;
        private IOPMDeviceManager _deviceMgr;
        private ObservableProperty<bool> _isActive;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public OPMModule(IUnityContainer container)
        {
            EVTARA.FIT.Applications.Utils.ReferenceCounter.AddReference(this);
            _container = container;

            _isActive = new ObservableProperty<bool>(this, "IsActive", NotifyPropertyChanged, null, true);
        }

        [InjectionMethod]
        public void Load()
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;
            _deviceMgr = _container.Resolve<IOPMDeviceManager>();
            // The logger is assigned to the manager before settings are applied, because
            // SyncSettingsToLogger below reads it back from the manager.
            _deviceMgr.ReadingsLogger = _container.Resolve<IReadingsLogger>();

            _keepAliveRefs = new List<object>();

            IEventScope eventScope = _container.Resolve<IEventScope>();

            IEvent<ISetupGroup> openEvent = eventScope.GetEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened);
            IEvent<SetupCloseEventArgs> closeEvent = eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed);

            IAddHandlerToken openHandlerToken = openEvent.AddHandler(OnSoftwareSetupOpened);
            IAddHandlerToken closeHandlerToken = closeEvent.AddHandler(OnSoftwareSetupClosed);

            _keepAliveRefs.Add(openHandlerToken);
            _keepAliveRefs.Add(closeHandlerToken);

            Setting.IOPM  iOpm = _container.Resolve<Setting.IOPM>();
            Setting.IReporting iReports = _container.Resolve<Setting.IReporting>();
            // At load the voice is checked only when speech is enabled; after a committed setup
            // change it is checked regardless.
            if (iOpm.IsSpeechEnabled)
            {
                ValidateAndSyncSelectedVoice(iOpm);
            }

            SyncSettingsToLogger(_deviceMgr.ReadingsLogger, iOpm, iReports.Folder);
        }

        /// <summary>
        /// If the stored voice is empty or not among the available voices, the first available
        /// voice (null if there are none) is written back into the settings; e.g. stored "X" with
        /// voices [A, B] becomes A. The result is then applied to the speech service.
        /// </summary>
        private void ValidateAndSyncSelectedVoice(Setting.IOPM settings)
        {
            ISpeechService speechSvc = _container.Resolve<ISpeechService>();

            if (settings.SelectedVoice.IsNullOrEmpty() ||
                !speechSvc.AvailableVoices.Contains(settings.SelectedVoice))
            {
                settings.SelectedVoice = speechSvc.AvailableVoices.FirstOrDefault();
            }

            speechSvc.SetSelectedVoice.Execute(settings.SelectedVoice);
        }

        /// <summary>
        /// This function is called after all modules have been loaded by the ModuleLoader
        /// </summary>
        public void ProvideSetup(ISetupGroup setupGroup)
        {
            ISpeechService speechSvc = _container.Resolve<ISpeechService>();

            // The available voices are passed to the setup page through its "availableVoices"
            // constructor parameter.
            OPMSoftwareSetup opmSetup = _container.Resolve<OPMSoftwareSetup>(
                                        new ParameterOverride("availableVoices", speechSvc.AvailableVoices));


            setupGroup.AddChild(opmSetup);
        }

        private void OnSoftwareSetupOpened(ISetupGroup setupGroup)
        {
        }

        private void OnSoftwareSetupClosed(SetupCloseEventArgs args)
        {
            // Reacts only when the closed page is OPMSoftwareSetup and its changes were committed;
            // here the log directory comes from the page's ArchiveFolder instead of the reporting
            // folder used at load.
            if (args.Source is OPMSoftwareSetup && args.CommitChanges)
            {
                IReadingsLogger logger = _container.Resolve<IReadingsLogger>();
                Setting.IOPM settings = args.Source.Cast<OPMSoftwareSetup>().Settings; 
                string logFileDir = args.Source.Cast<OPMSoftwareSetup>().ArchiveFolder;
                SyncSettingsToLogger(logger, settings, logFileDir);

                ValidateAndSyncSelectedVoice(settings);
            }
        }

        private void SyncSettingsToLogger(IReadingsLogger logger, Setting.IOPM settings, String logFileDir)
        {
            // When auto logging is disabled, any running auto logging is stopped before the flag
            // is cleared; interval, directory and base name are then copied whatever the flag is.
            if (!settings.IsAutoLoggingEnabled)
            {
                logger.StopAutoLogging.Execute();
            }

            logger.SetIsAutoLoggingEnabled.Execute(settings.IsAutoLoggingEnabled);
            logger.AutoLoggingInterval = settings.AutoLoggingInterval;
            logger.LogFileDirectory = logFileDir;
            logger.LogFileBaseName = settings.LogFileBaseName;
        }
        #region IWorkflow Members

        bool IWorkflow.IsActive
        {
            get
            {
                return _isActive.Value;
            }
            set
            {
                // Only an actual change calls OnIsActiveChanged, so each push of CanExecute values
                // is matched by exactly one pop.
                if (_isActive.Value != value)
                {
                    _isActive.Value = value;
                    OnIsActiveChanged();
                }
            }
        }

        bool IWorkflow.IsSelected
        {
            get { return true; }
        }

        IWorkflowManager IWorkflow.WorkflowManager
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// The pushes and pops are keyed by this module, so other sources of CanExecute values are
        /// left alone. On activation, StartReadings is popped before it is executed so that it can
        /// run, and the first listed device is selected if nothing is selected.
        /// </summary>
        void OnIsActiveChanged()
        {
            if (_isActive.Value == false)
            {
                if (_deviceMgr.SelectedOPM != null)
                {
                    _deviceMgr.SelectedOPM.StopReadings.Execute();
                    _deviceMgr.SelectedOPM.StartReadings.PushCanExecuteValue(this, false);
                }
                _deviceMgr.SetSelectedOPM.PushCanExecuteValue(this, false);
                _deviceMgr.ReadingsLogger.LogCurrentReading.PushCanExecuteValue(this, false);
            }
            else
            {
                if (_deviceMgr.SelectedOPM != null)
                {
                    _deviceMgr.SelectedOPM.StartReadings.PopCanExecuteValues(this);
                    _deviceMgr.SelectedOPM.StartReadings.Execute();
                }
                _deviceMgr.SetSelectedOPM.PopCanExecuteValues(this);
                _deviceMgr.ReadingsLogger.LogCurrentReading.PopCanExecuteValues(this);

                if (_deviceMgr.AvailableOPMs.Count > 0 && _deviceMgr.SelectedOPM == null)
                {
                    _deviceMgr.SetSelectedOPM.Execute(_deviceMgr.AvailableOPMs[0]);
                }
                if (_deviceMgr.AvailableOPMs.Count == 0 && _deviceMgr.SetSelectedOPM != null)
                {
                    _deviceMgr.SetSelectedOPM.Execute(null);
                }
            }
        }
    }
}
