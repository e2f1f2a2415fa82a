/*
 * Watches which microscope, optical power meter (OPM) and Orca device is currently in use and,
 * when one becomes active, runs device checks and shows user prompts for new firmware,
 * out-of-range calibration, missing pass/fail analysis, optical-setting updates, LED
 * normalization, unresponsive devices and unsupported legacy hardware. Each active device is
 * recomputed by a PropertyEvaluator from the selected tab and workflow state. The result is stored
 * in an ObservableProperty whose change runs NotifyPropertyChanged, and that method calls the
 * matching On...Activated handler. Every prompt goes through DoNotify, which holds it until the
 * first window has been shown and then queues it on the UI thread. Session "already notified" sets
 * are registered by name on the root container, while "do not ask again" choices are kept in the
 * app settings maps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SmartClassFiber.Firmware;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using System.Globalization;
using System.Windows;
using System.Xml.XPath;
using System.Xml.Linq;
using IMicroscope = EVTARA.FIT.FiberChek.Microscopes.IMicroscope;
using MessageBoxResponse = EVTARA.FIT.Applications.MessageBoxResponse;
using MessageBoxType = EVTARA.FIT.Applications.MessageBoxType;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Raises PropertyChanged for its own observable properties, so the property-path triggers it
    /// registers on itself can follow nested paths such as
    /// InspectionWorkflowMgr.SelectedWorkflow.IsActive.
    /// </summary>
    public class DeviceMonitor : INotifyPropertyChanged
    {
        /// <summary>
        /// Static and created by the first constructed instance only; later instances reuse that
        /// logger and ignore their own factory.
        /// </summary>
        private static ILogger Logger;

        private IFirmwareCatalog _fwCatalog;
        private IMessageBoxServiceEx _msgBoxSvc;
        private IUnityContainer _container;
        private IThreadMarshaller _threadMarshaller;
        private IEventScope _eventScope;
        private IShellWindowModel _windowModel;
        private Set<int> _notifiedDevHashCodes;
        /// <summary>
        /// Session-wide record of prompts already queued; Add returning false means "seen before".
        /// Keys mix microscope serials, Orca serials, OPM serials as hex strings, and OPM hex
        /// serials with a "-wavelengths" suffix.
        /// </summary>
        private Set<string> _notifiedDevSerNos;
        private Set<string> _notifyNoPassFail;
        /// <summary>
        /// Keyed by microscope label, not serial; filled only when the user declines the
        /// optical-settings update.
        /// </summary>
        private Set<string> _notifiedBTDevices;
        /// <summary>
        /// Serials whose LED normalization need was already checked this session, whether or not a
        /// prompt followed.
        /// </summary>
        private Set<string> _notifiedNeedLEDCal;
        /// <summary>
        /// Keys are the localized message text followed by the Orca object's hash code in hex, so
        /// one message is shown at most once per Orca instance.
        /// </summary>
        private Set<string> _oneTimeMessages;
        private IFCProAppSettings _appSettings;
        private ITabsViewModel _tabsViewModel;
        /// <summary>
        /// Held so DoNotify can tell whether the first-window subscription already exists.
        /// </summary>
        private IAddHandlerToken _firstWindowHandlerToken;
        /// <summary>
        /// Multicast delegate of prompts queued before the first window appears; OnFirstWindowShown
        /// invokes them in the order they were added.
        /// </summary>
        private Action _firstWindowActions;
        private IRaisableEvent<IMicroscope> _micActivatedEvent;

        private ObservableProperty<IInspectionWorkflowManager> _inspWFMgr;
        private ObservableProperty<IMPCSelector> _micSelector;
        private ObservableProperty<IMicroscope> _activeMicProp;
        private PropertyEvaluator<IMicroscope> _activeMicEval;
        private PropertyChangeNotifier _calChangeNotifier;
        private ObservableProperty<IImportWorkflowManager> _importWorkflowMgrProp;
        private ObservableProperty<IWorkflow> _opmModuleProp;
        private ObservableProperty<IOPMDeviceManager> _opmDeviceMgrProp;
        private ObservableProperty<IOPMDevice> _activeOPMProp;
        private PropertyEvaluator<IOPMDevice> _activeOPMEval;
        private PropertyChangeNotifier _opmInitializedNotifier;
        /// <summary>
        /// Mirror of the OPM module's IsActive, kept as a property of this object so the OPM
        /// evaluator can trigger on it.
        /// </summary>
        private bool _opmModuleIsActive;
        private IOrcaDeviceMap _orcaDeviceMap;
        private ObservableProperty<IOrcaDevice> _activeOrcaProp;
        private PropertyEvaluator<IOrcaDevice> _activeOrcaEval;
        
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every ObservableProperty created in the constructor calls back here. Listeners are told
        /// first; then, for the three active-device properties only, the activation handler runs
        /// when the new value is non-null, so clearing an active device runs no checks.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            switch(propertyName)
            {
                case "ActiveMicroscope": if (this.ActiveMicroscope != null) this.OnMicroscopeActivated(this.ActiveMicroscope); break;
                case "ActiveOPM": if (this.ActiveOPM != null) this.OnOPMActivated(this.ActiveOPM); break;
                case "ActiveOrca": if (this.ActiveOrca != null) this.OnOrcaActivated(this.ActiveOrca); break;
            }
        }

        /// <summary>
        /// Sets up, in order, the microscope evaluator, the shared notification sets, the OPM
        /// evaluator, the Orca evaluator and the first-window subscription. Each observable
        /// property must exist before an evaluator adds triggers on its path, and the container
        /// callbacks fill those properties in, which in turn fires the triggers.
        /// </summary>
        public DeviceMonitor(IFirmwareCatalog fwCatalog, IUnityContainer container, IShellWindowModel windowModel, ITabsViewModel tabsViewModel, IFCProAppSettings appSettings, IEventScope eventScope, IMessageBoxServiceEx msgBoxSvc, ILoggerFactory loggerFactory)
        {
            if (null == Logger) Logger = loggerFactory.CreateLogger("DeviceMonitor");

            _fwCatalog = fwCatalog;
            _container = container;
            _windowModel = windowModel;
            _msgBoxSvc = msgBoxSvc;
            _eventScope = eventScope;
            _tabsViewModel = tabsViewModel;
            _appSettings = appSettings;
            // Raised from OnMicroscopeActivated; a handler that sets Handled stops this class from
            // running its own microscope checks.
            _micActivatedEvent = _eventScope.GetRaisableEvent<IMicroscope>(EventIDs.Window.MicroscopeActivated);
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            // Unresponsive devices are reported by event with their message stream rather than
            // through the active-device path, so they are caught even when no microscope becomes
            // active.
            _eventScope.GetEvent<SCFBinaryMsgStream>(EventIDs.Application.UnresponsiveDeviceConnected).AddHandler(this.OnUnresponsiveDevice);

            #region Microscope

            _inspWFMgr = new ObservableProperty<IInspectionWorkflowManager>(this, "InspectionWorkflowMgr", this.NotifyPropertyChanged);
            _micSelector = new ObservableProperty<IMPCSelector>(this, "MicroscopeSelector", this.NotifyPropertyChanged);
            _activeMicProp = new ObservableProperty<IMicroscope>(this, "ActiveMicroscope", this.NotifyPropertyChanged);
            // Whenever a trigger below changes, the evaluator calls GetActiveMicroscope and writes
            // the result to _activeMicProp.Value, which then runs
            // NotifyPropertyChanged("ActiveMicroscope").
            _activeMicEval = new PropertyEvaluator<IMicroscope>(_activeMicProp, "Value");
            _activeMicEval.EvaluateFunction = GetActiveMicroscope;
            _activeMicEval.AddPropertyTrigger(_tabsViewModel, "SelectedTab");
            // These dotted paths start at properties of this object that stay null until the
            // container callbacks below assign them; assigning them raises the change the paths
            // follow.
            _activeMicEval.AddPropertyTrigger(this, "InspectionWorkflowMgr.SelectedWorkflow.IsActive");
            _activeMicEval.AddPropertyTrigger(this, "InspectionWorkflowMgr.SelectedWorkflow.IsLive");
            _activeMicEval.AddPropertyTrigger(this, "MicroscopeSelector.SelectedMicroscope");

            // The lambda stores the manager whenever the container supplies it, and storing it
            // raises "InspectionWorkflowMgr" for the triggers above.
            _container.ResolveExistingOrCallBack<IInspectionWorkflowManager>((m) => _inspWFMgr.Value = m);

            _container.ResolveExistingOrCallBack<IMPCSelector>((m) =>
            {
                // The selector is stored before the PropertyChanged subscription, so the
                // "MicroscopeSelector.SelectedMicroscope" trigger sees the new selector first.
                _micSelector.Value = m;
                ((INotifyPropertyChanged)_micSelector.Value).PropertyChanged += micSelector_PropertyChanged;
            });

            // Follows the selector's SelectedCalibration through this object's MicroscopeSelector
            // property, so any calibration switch leads to CheckCalibrationValid.
            _calChangeNotifier = new PropertyChangeNotifier(this, "MicroscopeSelector.SelectedCalibration");
            _calChangeNotifier.PropertyChanged += this.OnCalibrationChanged;

            // Each set is looked up by name first and, when absent, created and registered on the
            // root container, so a later lookup with the same name returns this same instance
            // rather than a fresh empty set.
            _notifiedDevHashCodes = _container.TryResolve<Set<int>>("_notifiedDevHashCodes");
            if (null == _notifiedDevHashCodes)
            {
                _notifiedDevHashCodes = new Set<int>();
                _container.Root().RegisterInstance<Set<int>>("_notifiedDevHashCodes", _notifiedDevHashCodes);
            }

            _notifiedDevSerNos = _container.TryResolve<Set<string>>("_notifiedDevSerNos");
            if (null == _notifiedDevSerNos)
            {
                _notifiedDevSerNos = new Set<string>();
                _container.Root().RegisterInstance<Set<string>>("_notifiedDevSerNos", _notifiedDevSerNos);
            }

            _notifyNoPassFail = _container.TryResolve<Set<string>>("_notifyNoPassFail");
            if(null == _notifyNoPassFail)
            {
                _notifyNoPassFail = new Set<string>();
                _container.Root().RegisterInstance<Set<string>>("_notifyNoPassFail", _notifyNoPassFail);
            }

            _notifiedBTDevices = _container.TryResolve<Set<string>>("_notifiedBTDevices");
            if (null == _notifiedBTDevices)
            {
                _notifiedBTDevices = new Set<string>();
                _container.Root().RegisterInstance<Set<string>>("_notifiedBTDevices", _notifiedBTDevices);
            }

            _notifiedNeedLEDCal = _container.TryResolve<Set<string>>("_notifiedNeedLEDCal");
            if (null == _notifiedNeedLEDCal)
            {
                _notifiedNeedLEDCal = new Set<string>();
                _container.Root().RegisterInstance<Set<string>>("_notifiedNeedLEDCal", _notifiedNeedLEDCal);
            }

            _oneTimeMessages = _container.TryResolve<Set<string>>("_oneTimeMessages");
            if (null == _oneTimeMessages)
            {
                _oneTimeMessages = new Set<string>();
                _container.Root().RegisterInstance<Set<string>>("_oneTimeMessages", _oneTimeMessages);
            }

            #endregion

            #region OPM

            // The import workflow manager drives both the OPM and Orca evaluators when the Import
            // tab is selected.
            _importWorkflowMgrProp = new ObservableProperty<IImportWorkflowManager>(this, "ImportWorkflowMgr", this.NotifyPropertyChanged);
            _container.ResolveExistingOrCallBack<IImportWorkflowManager>((m) => _importWorkflowMgrProp.Value = m);

            _opmModuleProp = new ObservableProperty<IWorkflow>(this, "OPMModule", this.NotifyPropertyChanged);
            _opmDeviceMgrProp = new ObservableProperty<IOPMDeviceManager>(this, "OPMDeviceMgr", this.NotifyPropertyChanged);
            _activeOPMProp = new ObservableProperty<IOPMDevice>(this, "ActiveOPM", this.NotifyPropertyChanged);
            _activeOPMEval = new PropertyEvaluator<IOPMDevice>(_activeOPMProp, "Value");
            // GetActiveOPM is re-run when the tab, the module's active state, the OPM selection or
            // the import selection changes.
            _activeOPMEval.EvaluateFunction = GetActiveOPM;
            _activeOPMEval.AddPropertyTrigger(_tabsViewModel, "SelectedTab");
            _activeOPMEval.AddPropertyTrigger(this, "OPMModuleIsActive");
            _activeOPMEval.AddPropertyTrigger(this, "OPMDeviceMgr.SelectedOPM");
            _activeOPMEval.AddPropertyTrigger(this, "ImportWorkflowMgr.SelectedDevice");
            _activeOPMEval.AddPropertyTrigger(this, "ImportWorkflowMgr.SelectedWorkflow.IsActive");

            // Tracks IsInitialized on whatever OPM is currently active; the handler below acts
            // only when the reported value is the boolean true.
            _opmInitializedNotifier = new PropertyChangeNotifier(_activeOPMProp, "Value.IsInitialized");
            _opmInitializedNotifier.PropertyChanged += (string s, object obj) => { if (obj is bool && (bool)obj) this.OnOPMInitialized(); };

            _container.ResolveExistingOrCallBack<IOPMModule>((m) =>
            {
                _opmModuleProp.Value = m as IWorkflow;
                // Copies the module's current state once before subscribing, so a module that is
                // already active is seen without waiting for a change.
                this.OPMModuleIsActive = this.OPMModule.IsActive;
                ((INotifyPropertyChanged)m).PropertyChanged += opmModule_PropertyChanged;
            });

            _container.ResolveExistingOrCallBack<IOPMDeviceManager>((m) =>
            {
                _opmDeviceMgrProp.Value = m;
            });

            #endregion

            // The Orca device is derived partly from the active OPM and microscope, so those two
            // properties are among its triggers.
            _activeOrcaProp = new ObservableProperty<IOrcaDevice>(this, "ActiveOrca", this.NotifyPropertyChanged);
            _activeOrcaEval = new PropertyEvaluator<IOrcaDevice>(_activeOrcaProp, "Value");
            _activeOrcaEval.EvaluateFunction = GetActiveOrca;
            // _orcaDeviceMap is a plain field, so the callback below raises "OrcaDeviceMap" by
            // hand to fire this trigger.
            _activeOrcaEval.AddPropertyTrigger(this, "OrcaDeviceMap");
            _activeOrcaEval.AddPropertyTrigger(_tabsViewModel, "SelectedTab");
            _activeOrcaEval.AddPropertyTrigger(this, "ImportWorkflowMgr.SelectedDevice");
            _activeOrcaEval.AddPropertyTrigger(this, "ImportWorkflowMgr.SelectedWorkflow.IsActive");
            _activeOrcaEval.AddPropertyTrigger(this, "ActiveOPM");
            _activeOrcaEval.AddPropertyTrigger(this, "ActiveMicroscope");

            _container.ResolveExistingOrCallBack<IOrcaDeviceMap>((m) =>
            {
                _orcaDeviceMap = m;
                this.NotifyPropertyChanged("OrcaDeviceMap");
            });

            // The token is kept so DoNotify does not subscribe a second time.
            _firstWindowHandlerToken = _eventScope.Root.GetEvent(EventIDs.Application.FirstWindowShown).AddHandler(this.OnFirstWindowShown);
        }

        /// <summary>
        /// Runs the prompts deferred by DoNotify, then starts the legacy-hardware scan on a pool
        /// thread. The deferred prompts run on whatever thread raises the event, not through the
        /// marshaller.
        /// </summary>
        private void OnFirstWindowShown()
        {
            if (null != _firstWindowActions)
            {
                _firstWindowActions();
                // Cleared after running so the same queued prompts are not shown again if the
                // event fires later.
                _firstWindowActions = null;
            }

            // The scan enumerates hardware, so it runs off the calling thread; its own message box
            // is marshalled back to the UI thread.
            ThreadPoolHelper.Enqueue(this.CheckForUnsupportedLegacyDevices);
        }

        /// <summary>
        /// Single path for all user prompts. Once the runtime property "IsFirstWindowShown" is true
        /// the action is queued on the UI thread; before that it is appended to _firstWindowActions
        /// and the first-window subscription is made if no token is held.
        /// </summary>
        private void DoNotify(Action notifyAction)
        {
            if (_container.Resolve<IRuntimePropertyScope>().Root.GetProperty<bool>("IsFirstWindowShown"))
            {
                _threadMarshaller.InvokeAsync(notifyAction);
            }
            else 
            {
                if (null == _firstWindowHandlerToken)
                {
                    _firstWindowHandlerToken = _eventScope.Root.GetEvent(EventIDs.Application.FirstWindowShown).AddHandler(this.OnFirstWindowShown);
                }

                _firstWindowActions += notifyAction;
            }
        }

        /// <summary>
        /// The Handled flag is checked and set first, so among handlers sharing this event only the
        /// first to run shows a warning for a given stream.
        /// </summary>
        private void OnUnresponsiveDevice(CATEventArgs<SCFBinaryMsgStream> args)
        {
            if (args.Handled) return;
            args.Handled = true;

            this.DoNotify(() => NotifyDeviceNotResponding(args.Arg));
        }

        #region Microscope

        public IInspectionWorkflowManager InspectionWorkflowMgr
        {
            get { return _inspWFMgr.Value; }
        }

        public IMicroscopeSelector MicroscopeSelector
        {
            get { return _micSelector.Value; }
        }

        /// <summary>
        /// Read-only; only the evaluator writes the underlying property, via GetActiveMicroscope.
        /// </summary>
        public IMicroscope ActiveMicroscope
        {
            get { return _activeMicProp.Value; }
        }

        private void micSelector_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Writes one multi-line debug entry; each format string takes the newline as argument {1},
        /// so every field begins on its own indented line.
        /// </summary>
        private static void LogMicroscopeInfo(IMicroscope mic)
        {
            string nl = Environment.NewLine;

            StringBuilder msg = new StringBuilder("Micrscope Activated:");

            msg.AppendFormat("{1}    Full Name  : {0}", mic.FullName, nl);
            msg.AppendFormat("{1}    Disp. Name : {0}", mic.DisplayName, nl);
            msg.AppendFormat("{1}    Serial No. : {0}", mic.SerialNumber, nl);

            // Label, model and firmware version are available only on the SCF microscope type, so
            // other microscopes log just the three common fields.
            if(mic is SCFMicroscope)
            {
                SCFMicroscope scfMic = (SCFMicroscope)mic;
                string label = scfMic.Label;
                string model = scfMic.Model;
                Version firmwareVer = scfMic.FirmwareVersion;

                msg.AppendFormat("{1}    Label : {0}", label, nl);
                msg.AppendFormat("{1}    Model : {0}", model, nl);
                msg.AppendFormat("{1}    Firmware Ver. : {0}", firmwareVer, nl);
            }

            Logger.Debug(msg.ToString());
        }

        private void OnCalibrationChanged(string s, object o)
        {
            if (_windowModel.IsSetupOpen) return;   // microscope is not enabled when setup open

            this.CheckCalibrationValid();
        }

        /// <summary>
        /// A microscope counts as active only on the Inspection tab and only while the selected
        /// inspection workflow is a quick test or job workflow that is both active and live. For
        /// example, a job workflow that is active but not live yields null, and
        /// NotifyPropertyChanged then runs no checks.
        /// </summary>
        private IMicroscope GetActiveMicroscope()
        {
            if (_tabsViewModel.SelectedTab == TabView.Inspection)
            {
                #region Quick Test
                if(null != this.MicroscopeSelector && null != this.MicroscopeSelector.SelectedMicroscope && null != this.InspectionWorkflowMgr)
                {
                    IQuickTestWorkflow qtWf = this.InspectionWorkflowMgr.SelectedWorkflow as IQuickTestWorkflow;
                    if (null != qtWf && qtWf.IsActive && qtWf.IsLive) return this.MicroscopeSelector.SelectedMicroscope;

                    IJobWorkflow jobWf = this.InspectionWorkflowMgr.SelectedWorkflow as IJobWorkflow;
                    if (null != jobWf && jobWf.IsActive && jobWf.IsLive) return this.MicroscopeSelector.SelectedMicroscope;
                }

                #endregion
            }
            return null;
        }

        /// <summary>
        /// Logs the device and raises the activation event; if no handler marks it handled, an
        /// unresponsive microscope gets the generic warning and a resetting one gets nothing.
        /// Otherwise the firmware and pass/fail checks run inline, and the optical-settings and LED
        /// checks are queued through the marshaller.
        /// </summary>
        private void OnMicroscopeActivated(IMicroscope mic)
        {
            LogMicroscopeInfo(mic);

            var args = new CATEventArgs<IMicroscope>(this, mic);
            _micActivatedEvent.RaiseEvent(args);

            if (args.Handled) return;

            if (mic.IsNotResponding)
            {
                this.DoNotify(NotifyDeviceNotResponding);
            }
            else if(!mic.IsResetting)
            {
                bool hasNewFirmware = CheckNewFirmware(mic);
                CheckNoPassFailAnalysis(mic);
                // The optical-settings check runs only in that edition and only when this
                // activation did not just queue a firmware prompt.
                if (FCProEnvironment.IsBTEdition && !hasNewFirmware)
                    _threadMarshaller.InvokeAsync<IMicroscope>(this.CheckHasUpToDateBTCals, mic);
                _threadMarshaller.InvokeAsync<IMicroscope>(this.CheckNeedsLEDCal, mic);
            }
        }

        /// <summary>
        /// Returns true only when a firmware prompt was queued. The device must be an SCF
        /// microscope with a catalog package, a known latest version newer than its current
        /// firmware, and either family UHP_208 or LSA or a USB connection. For example, current
        /// 1.1, latest 1.2 and first activation this session leads to the prompt unless the skip
        /// map stores "1.2" for this serial.
        /// </summary>
        private bool CheckNewFirmware(IMicroscope mic)
        {
            SCFMicroscope scfMic = mic as SCFMicroscope;
            if (null == scfMic) return false;

            var scfFwPkg = _fwCatalog.GetPackageInfo(FirmwareFamily.SCF_P5000i) as IP5000iFirmwarePackageInfo;
            if (null == scfFwPkg) return false;

            var latestVersion = scfFwPkg.GetVersion(scfMic.Model, scfMic.CurrentFirmware);
            if (null == latestVersion || scfMic.CurrentFirmware >= latestVersion) return false;

            if (scfMic.DeviceFamily != DeviceFamily.UHP_208 && scfMic.DeviceFamily != DeviceFamily.LSA && !scfMic.ConnectionType.HasFlag(EVTARA.FIT.Communication.ConnectionType.Usb)) return false;

            // Add records the serial even when the skip map later suppresses the prompt, so the
            // skip map is consulted at most once per serial per session.
            bool hasNotifiedBefore = !_notifiedDevSerNos.Add(mic.SerialNumber);
            if (!hasNotifiedBefore && _appSettings.SkipFWUpgradeMap.ContainsKey(mic.SerialNumber))
            {
                // The skip entry suppresses only the exact latest version the user declined; a
                // newer release compares unequal and prompts again.
                hasNotifiedBefore = _appSettings.SkipFWUpgradeMap[mic.SerialNumber] == latestVersion.ToString();
            }

            if (!hasNotifiedBefore)
            {
                this.DoNotify(() => NotifyNewFirmware(mic, latestVersion));
            }

            return !hasNotifiedBefore;
        }

        /// <summary>
        /// Allowed microns-per-pixel range is 0.1 to 2, widened to 0.1 to 6 for the LSA system
        /// type. For example, 2.5 warns on a probe but not on an LSA system. There is no dedup set
        /// here, so each out-of-range calibration change warns again.
        /// </summary>
        private void CheckCalibrationValid()
        {
            IMicroscope mic = _micSelector.Value.SelectedMicroscope;
            Calibration cal = _micSelector.Value.SelectedCalibration;
            if (null == mic || null == cal) return;

            double maxMpp = mic.DeviceType == SCFDeviceType.LsaSystem ? 6 : 2;

            if (cal.MicronsPerPixel < 0.1 || cal.MicronsPerPixel > maxMpp)
            {
                this.DoNotify(() => this.NotifyInvalidCalibration(mic));
            }
        }

        /// <summary>
        /// Prompts when an SCF microscope streams USB video but has pass/fail analysis disabled, at
        /// most once per serial per session and never after the user ticked "do not show again".
        /// </summary>
        private void CheckNoPassFailAnalysis(IMicroscope mic)
        {
            SCFMicroscope scf = mic as SCFMicroscope;

            if (null != scf && scf.IsUSBVideoEnabled && !scf.IsPassFailEnabled)
            {
                // The serial goes into the session set before the persistent skip is checked, so a
                // skipped device is not re-examined this session.
                bool shouldNotify = _notifyNoPassFail.Add(mic.SerialNumber);

                if(shouldNotify)
                {
                    shouldNotify = !_appSettings.SkipNotifyNoPassFailMap.ContainsKey(mic.SerialNumber);
                }

                if (shouldNotify)
                {
                    this.DoNotify(() => NotifyNoPassFailAnalysis(scf));
                }
            }
        }

        #region Updating BT Cals

        /// <summary>
        /// Applies only in that edition and only to the UH, UHP and UHP_208 families. The prompt is
        /// skipped when the label was declined this session or is already listed as updated in
        /// settings; other families fall through the switch with no action.
        /// </summary>
        private void CheckHasUpToDateBTCals(IMicroscope mic)
        {
            if (!FCProEnvironment.IsBTEdition) return;

            SCFMicroscope scf = mic as SCFMicroscope;
            if (null == scf) return;

            switch (scf.DeviceFamily)
            {
                case DeviceFamily.UH:
                case DeviceFamily.UHP:
                case DeviceFamily.UHP_208:
                    string label = scf.Label;

                    if (!_notifiedBTDevices.Contains(label) && !_appSettings.BTUpdatedProbes_221.Contains(label))
                    {
                        this.DoNotify(() => this.NotifyNeedUpdateBTCals(scf, label));
                    }
                    break;
            }
        }

        /// <summary>
        /// Generic warning used when an activated microscope reports it is not responding and no
        /// device stream is at hand.
        /// </summary>
        private void NotifyDeviceNotResponding()
        {
            _msgBoxSvc.Show(
                "UnresponsiveDeviceWarning".Localize(),
                MessageBoxResponse.Ok,
                MessageBoxType.Information
            );
        }

        /// <summary>
        /// Picks a localized message key by device family. For UH_208, UHP_208 and LSA a non-USB
        /// connection selects the _NP key and USB reuses the UHP key. Families not listed get the
        /// generic warning. The key is formatted with the application name and the probe display
        /// name, which is replaced by a fixed name for hardware IDs in the Viper set.
        /// </summary>
        private void NotifyDeviceNotResponding(SCFBinaryMsgStream stream)
        {
            string appName = "FiberChekPRO";

            string suffix = null;
            switch (stream.DeviceFamily)
            {
                case DeviceFamily.UH: suffix = "UnresponsiveDeviceWarning_UH"; break;
                case DeviceFamily.UHP: suffix = "UnresponsiveDeviceWarning_UHP"; break;
                case DeviceFamily.UHP2: suffix = "UnresponsiveDeviceWarning_UHP2"; break;
                case DeviceFamily.UH_208:
                case DeviceFamily.UHP_208:
                case DeviceFamily.LSA:
                    if (!stream.ConnectionType.HasFlag(EVTARA.FIT.Communication.ConnectionType.Usb))
                    {
                        suffix = "UnresponsiveDeviceWarning_NP";
                    }
                    else
                    {
                        suffix = "UnresponsiveDeviceWarning_UHP";
                    }
                    break;
            }

            string msg;
            if (suffix != null)
            {
                string probeName = stream.DeviceFamily.GetDisplayName();

                if (HardwareIDs.Viper.Contains(stream.HardwareID))
                    probeName = "FVAm";

                msg = suffix.Localize(appName, probeName);
            }
            else
            {
                msg = "UnresponsiveDeviceWarning".Localize();
            }

            _msgBoxSvc.Show(
                msg,
                MessageBoxResponse.Ok,
                MessageBoxType.Information
            );
        }

        /// <summary>
        /// The checkbox stores the declined latest version against the serial, which
        /// CheckNewFirmware compares on later sessions; answering Yes opens the matching firmware
        /// setup page.
        /// </summary>
        private void NotifyNewFirmware(IMicroscope mic, Version latestVersion)
        {
            var msg = "NewFirmwareMessage".Localize(mic.DisplayName);
            bool dontShowCheckVal = false;

            var mbResult = _msgBoxSvc.Show(msg, "", "Do not ask me again.".Localize(), ref dontShowCheckVal, MessageBoxResponse.Yes | MessageBoxResponse.No);

            if (dontShowCheckVal) _appSettings.SkipFWUpgradeMap[mic.SerialNumber] = latestVersion.ToString();

            if (mbResult == MessageBoxResponse.Yes)
            {
                this.NavigateToFirmwareUpdate(mic.DisplayName);
            }
        }

        /// <summary>
        /// Shows the prompt on the UI thread and then records a tracking event with the display
        /// name, label and whether "do not show again" was ticked.
        /// </summary>
        private void NotifyNoPassFailAnalysis(SCFMicroscope mic)
        {
            _threadMarshaller.InvokeAsync(() =>
            {
                var msg = "NotifyNoPassFail".Localize().FormatAux(mic.DisplayName, "Main Window/Setup".Localize(), "Licensing".Localize());
                bool dontShowCheckVal = false;

                _msgBoxSvc.Show(msg, "", "Do not show again.".Localize(), ref dontShowCheckVal, MessageBoxResponse.Ok);

                if (dontShowCheckVal) _appSettings.SkipNotifyNoPassFailMap[mic.SerialNumber] = true;

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("dispName", mic.DisplayName);
                dict.Add("label", mic.Label);
                dict.Add("dontShowAgain", dontShowCheckVal ? "true" : "false");
                ActivityMonitor.Instance.TrackEvent("Device Monitor", "Notify No Pass Fail Analysis", dict);
            });
        }

        private void NotifyInvalidCalibration(IMicroscope mic)
        {
            // mic.Calibration may be null here, and it is checked again before logging below.
            string msg = TranslationTables.Lookup("InvalidCalibrationWarning", mic.Calibration?.Name, mic.DisplayName);
            _msgBoxSvc.Show(msg, MessageBoxResponse.Ok, MessageBoxType.Information);

            // The microns-per-pixel value is added only when a calibration exists, formatted with
            // two decimals in invariant culture, e.g. 2.5 becomes "2.50".
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("dispName", mic.DisplayName);
            if (null != mic.Calibration) dict.Add("calMPP", mic.Calibration.MicronsPerPixel.ToString("f2", CultureInfo.InvariantCulture));
            ActivityMonitor.Instance.TrackEvent("Device Monitor", "Notify Invalid Calibration", dict);
        }

        /// <summary>
        /// On Yes, the update runs under a busy indicator and blocks in RunAndWait until done,
        /// after which the label is stored as updated so the prompt never returns. On No, the label
        /// is muted for this session only, or permanently when the checkbox was ticked.
        /// </summary>
        private void NotifyNeedUpdateBTCals(SCFMicroscope scf, string label)
        {
            string msg = $"It appears that the optical settings on the microscope with the serial number \"{label}\" need to be updated. Would you like to update them now?{Environment.NewLine}{Environment.NewLine}";
            msg += "If you have already seen this message for this device, you may safely choose \"No\".";

            bool dontShow = false;
            var res = _msgBoxSvc.Show(msg, "", "Do not ask me again.", ref dontShow, MessageBoxResponse.Yes | MessageBoxResponse.No);

            if (res == MessageBoxResponse.Yes)
            {
                var bi = _container.Resolve<INotificationService>().PostBusyItem("DeviceMonitor.UpdateBTCals", "Updating optical settings...");
                PseudoWaitHandle.RunAndWait(() =>
                {
                    this.UpdateBTCals(scf);
                });
                _appSettings.BTUpdatedProbes_221.Add(label);
                bi.Dismiss();
            }
            else
            {
                _notifiedBTDevices.Add(label);
                if (dontShow) _appSettings.BTUpdatedProbes_221.Add(label);
            }
        }

        /// <summary>
        /// Rebuilds the microscope's calibration list from the install database's defaults for this
        /// microscope's FullName, keeping the device's own active "Standard Tips (with BAP1)" entry
        /// if it has one. SortIndex is renumbered 0, 1, 2... in the order the dictionary yields the
        /// values, and at most 15 are committed with an empty auxiliary list.
        /// </summary>
        private void UpdateBTCals(SCFMicroscope scf)
        {
            string dbPath = Path.Combine(FCProEnvironment.InstallDirectory, "Database", "Database2.xml");

            var root = XDocument.Load(dbPath).Root;

            var calElements = root.XPathSelectElements($"/Database/Calibrations/Microscope[@Name=\"{scf.FullName}\"]/Calibration");

            // Keyed by Name, so ToDictionary throws if the database holds two calibrations with
            // the same name for this microscope.
            var defaultCals = calElements.Select((XElement e) =>
            {
                Calibration cal = new Calibration();
                cal.FromXElement(e);
                return cal;
            })
            .ToDictionary((Calibration c) => c.Name);   //always use the default calibration settings, except for standard tip single point, which can be customized

            // Only active calibrations are kept; keying by Name likewise throws on duplicate
            // active names.
            var currencCals = scf.GetCalibrations().Where(c => c.Metadata.IsActive).ToDictionary((Calibration c) => c.Name);   //use the customized calibration settings for standard tip (with BAP1) single point, if any

            List<Calibration> emptyAuxMppList = new List<Calibration>();

            ICalibrationStore store = scf;

            // This single entry is the only one taken from the device; every other name keeps the
            // database default.
            if (currencCals.ContainsKey("Standard Tips (with BAP1)"))
                defaultCals["Standard Tips (with BAP1)"] = currencCals["Standard Tips (with BAP1)"];

            int si = 0;
            foreach (Calibration c in defaultCals.Values)
            {
                c.Metadata.SortIndex = si++;
            }

            store.CommitChanges(defaultCals.Values.Take(15), emptyAuxMppList);
        }

        /// <summary>
        /// Runs once per serial per session: the serial is recorded whether or not normalization is
        /// needed, so a device that later starts needing it is not prompted again until restart.
        /// Microscopes without a serial are skipped.
        /// </summary>
        private void CheckNeedsLEDCal(IMicroscope mic)
        {
            SCFMicroscope scf = mic as SCFMicroscope;

            if (null != scf && scf.SerialNumber != null && !_notifiedNeedLEDCal.Contains(scf.SerialNumber))
            {
                bool needsLEDCal = scf.NeedsLEDNormalization;
                _notifiedNeedLEDCal.Add(scf.SerialNumber);

                if(needsLEDCal)
                {
                    this.DoNotify(() => NotifyNeedsLEDCal(scf));
                }
            }
        }

        /// <summary>
        /// Builds six numbered instruction lines. When the Orca map finds a physical Orca hosting
        /// this microscope, the adapter name, the Orca's display name and the alternate first step
        /// are used instead of the defaults.
        /// </summary>
        private void NotifyNeedsLEDCal(SCFMicroscope scf)
        {
            string appName = "Standard Tips (with BAP1)";
            string hostName = scf.DisplayName;
            string extraMsg = "NotifyNeedsLEDNormalization1A".Localize();

            if (null != _orcaDeviceMap)
            {
                IOrcaDevice orca = _orcaDeviceMap.TryFindPhysicalDevice(scf);

                if (null != orca)
                {
                    appName = "Simplex Adapter (FMAE)";
                    hostName = orca.DisplayName;
                    extraMsg = "NotifyNeedsLEDNormalization1B".Localize();
                }
            }

            string msg = "NotifyNeedsLEDNormalization".Localize().FormatAux(appName) + Environment.NewLine +
                         "    1. " + extraMsg + Environment.NewLine +
                         "    2. " + "NotifyNeedsLEDNormalization2".Localize().FormatAux("Main Window/Setup".Localize(), hostName) + Environment.NewLine +
                         "    3. " + "NotifyNeedsLEDNormalization3".Localize().FormatAux("Optical Settings".Localize()) + Environment.NewLine +
                         "    4. " + "NotifyNeedsLEDNormalization4".Localize().FormatAux(appName) + Environment.NewLine +
                         "    5. " + "NotifyNeedsLEDNormalization5".Localize().FormatAux("Auto Adjust Optical Settings".Localize()) + Environment.NewLine +
                         "    6. " + "NotifyNeedsLEDNormalization6".Localize().FormatAux("OK".Localize());
                         

            // string.Format fills any remaining {0} and {1} placeholders in the assembled text
            // with the adapter name and host name.
            _msgBoxSvc.Show(string.Format(msg, appName, hostName));

            // Recorded after the message box returns, with the microscope's display name and
            // label.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("dispName", scf.DisplayName);
            dict.Add("label", scf.Label);
            ActivityMonitor.Instance.TrackEvent("Device Monitor", "Notify Needs LED Normalization", dict);
        }

        #endregion

        #endregion

        #region OPM

        public IImportWorkflowManager ImportWorkflowMgr
        {
            get { return _importWorkflowMgrProp.Value; }
        }

        public IWorkflow OPMModule
        {
            get { return _opmModuleProp.Value; }
        }

        /// <summary>
        /// The setter raises a change only when the value really differs, and that change is what
        /// re-runs the OPM evaluator.
        /// </summary>
        public bool OPMModuleIsActive
        {
            get { return _opmModuleIsActive; }
            private set
            {
                if(_opmModuleIsActive != value)
                {
                    _opmModuleIsActive = value;
                    this.NotifyPropertyChanged("OPMModuleIsActive");
                }
            }
        }

        public IOPMDeviceManager OPMDeviceMgr
        {
            get { return _opmDeviceMgrProp.Value; }
        }

        public IOPMDevice ActiveOPM
        {
            get { return _activeOPMProp.Value; }
        }

        /// <summary>
        /// Only IsActive is forwarded; other module property changes are ignored.
        /// </summary>
        private void opmModule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsActive")
            {
                this.OPMModuleIsActive = this.OPMModule.IsActive;
            }
        }

        /// <summary>
        /// Inspection tab gives no OPM. Import tab gives the selected import device when its
        /// workflow is active and the device is an OPM. Any other tab gives the module's selected
        /// OPM while the module is active. For example, on the Import tab with an inactive import
        /// workflow the result is null even if the module has a selected OPM.
        /// </summary>
        private IOPMDevice GetActiveOPM()
        {
            if(_tabsViewModel.SelectedTab == TabView.Inspection)
            {
                return null;
            }
            else if (_tabsViewModel.SelectedTab == TabView.Import)
            {
                if(null != this.ImportWorkflowMgr && null != this.ImportWorkflowMgr.SelectedWorkflow && this.ImportWorkflowMgr.SelectedWorkflow.IsActive && null != this.ImportWorkflowMgr.SelectedDevice)
                {
                    if (this.ImportWorkflowMgr.SelectedDevice.ActualDevice is IOPMDevice)
                        return this.ImportWorkflowMgr.SelectedDevice.ActualDevice as IOPMDevice;
                }
            }
            else if (null != this.OPMModule && this.OPMModule.IsActive && null != this.OPMDeviceMgr && null != this.OPMDeviceMgr.SelectedOPM)
            {
                if (this.OPMDeviceMgr.SelectedOPM.DeviceType == USBPowerMeter.DeviceType.Virtual_Powermeter && _tabsViewModel.SelectedTab == TabView.Inspection) return null;
                return this.OPMDeviceMgr.SelectedOPM;
            }

            return null;
        }

        /// <summary>
        /// USB_P5000i and virtual power meters skip all checks. A threshold outside -99..99 on an
        /// OPMDevice is reset to 0 and reported, with tracking errors ignored. A firmware prompt
        /// follows whenever the current and latest versions differ, deduplicated like the
        /// microscope check but keyed by the hex serial.
        /// </summary>
        private void OnOPMActivated(IOPMDevice opm)
        {
            Logger.Debug("OPM Activated: " + opm.DisplayName);

            if (opm.DeviceType == USBPowerMeter.DeviceType.USB_P5000i || opm.DeviceType == USBPowerMeter.DeviceType.Virtual_Powermeter) return;

            //check threshold setting is in allowed range.
            if(opm is OPMDevice)
            {
                double threshold = ((OPMDevice)opm).DevHost.Threshold;

                if (threshold > 99 || threshold < -99)
                {
                    ((OPMDevice)opm).DevHost.SetThreshold(0);

                    try 
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        dict.Add("threshold", threshold.ToInvariantString());
                        dict.Add("model", opm.DeviceType.ToString().Replace("_", "-"));
                        ActivityMonitor.Instance.TrackEvent("Device Monitor", "OPM Threshold Out of Range", dict);
                    }
                    catch 
                    {
                    }
                }
            }

            if(opm.CurrentFirmwareVersion != opm.LatestFirmwareVersion)
            {
                string sn = FormatByteArray(opm.SerialNumber);
                bool hasNotifiedBefore = !_notifiedDevSerNos.Add(sn);
                if(!hasNotifiedBefore && _appSettings.SkipFWUpgradeMap.ContainsKey(sn))
                {
                    hasNotifiedBefore = _appSettings.SkipFWUpgradeMap[sn] == opm.LatestFirmwareVersion.ToString();
                }

                if (!hasNotifiedBefore)
                {
                    this.DoNotify(() => NotifyNewFirmware(opm));
                }
            }
        }

        /// <summary>
        /// Reached only when the active OPM's IsInitialized turns true. An OPM with no stored
        /// wavelengths gets one warning per session; the "-wavelengths" suffix keeps this key apart
        /// from the firmware key in the same set.
        /// </summary>
        private void OnOPMInitialized()
        {
            IOPMDevice opm = _activeOPMProp.Value;
            if (null == opm) return;

            if (opm.StoredWavelengths.Count == 0)
            {
                string sn = FormatByteArray(opm.SerialNumber) + "-wavelengths";
                bool hasNotifiedBefore = !_notifiedDevSerNos.Add(sn);
                if (!hasNotifiedBefore)
                {
                    this.DoNotify(() => this.NotifyNoStoredWavelengths(opm));
                }
            }
        }

        /// <summary>
        /// Same pattern as the microscope version, except the skip map is keyed by the hex form of
        /// the byte serial.
        /// </summary>
        private void NotifyNewFirmware(IOPMDevice opm)
        {
            string msg = "NewFirmwareMessage".Localize(opm.DisplayName);
            bool dontShowCheckVal = false;

            var mbResult = _msgBoxSvc.Show(msg, "", "Do not ask me again.".Localize(), ref dontShowCheckVal, MessageBoxResponse.Yes | MessageBoxResponse.No);

            if (dontShowCheckVal)
            {
                string sn = FormatByteArray(opm.SerialNumber);
                _appSettings.SkipFWUpgradeMap[sn] = opm.LatestFirmwareVersion.ToString();
            }

            if (mbResult == MessageBoxResponse.Yes)
            {
                this.NavigateToFirmwareUpdate(opm.DisplayName);
            }
        }

        private void NotifyNoStoredWavelengths(IOPMDevice opm)
        {
            string msg = "ZeroStoredWavelengthsWarning".Localize(opm.DisplayName);
            _msgBoxSvc.Show(msg);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits with no separator, e.g. {0x0A, 0xFF} gives
        /// "0AFF"; an empty array gives an empty string.
        /// </summary>
        private static string FormatByteArray(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                sb.AppendFormat("{0:X2}", bytes[i]);
            }

            return sb.ToString().TrimEnd();
        }

        #endregion

        #region ORCA

        public IOrcaDevice ActiveOrca
        {
            get { return _activeOrcaProp.Value; }
        }

        public IOrcaDeviceMap OrcaDeviceMap
        {
            get { return _orcaDeviceMap; }
        }

        /// <summary>
        /// Checks in priority order: factory reset in progress, update in progress, missing files.
        /// The first that applies becomes a one-time message per Orca instance. Otherwise firmware
        /// is compared with the catalog: older prompts for an update, deduplicated by serial and
        /// skip map; equal goes on to compare the secondary OPM firmware; newer does nothing.
        /// </summary>
        private void OnOrcaActivated(IOrcaDevice orca)
        {
            Logger.Debug("Orca Activated: " + orca.DisplayName);

            string msg = null;
            // Hash code in hex, e.g. 42 gives "2A"; appended to the message text to form the
            // _oneTimeMessages key.
            string hash = orca.GetHashCode().ToString("X");

            bool isFmaeFRInProgress = orca.IsFRInProgress;

            if(isFmaeFRInProgress)
            {
                msg = "FRInProgressWarning".Localize(orca.DisplayName);
            }
            else if(orca.UpdateInProgress)
            {
                msg = "FWUpdateInProgressWarning".Localize(orca.DisplayName);
            }
            else if (orca.NeedsUpdate)
            {
                msg = "MissingFilesWarning".Localize();
                // This key is localized without arguments and then filled with the display name
                // through string.Format.
                msg = string.Format(msg, orca.DisplayName);
            }

            if (null != msg)
            {
                if (_oneTimeMessages.Add(msg+hash))
                {
                    this.DoNotify(() =>
                    {
                        _msgBoxSvc.Show(
                           msg,
                           MessageBoxResponse.Ok,
                           MessageBoxType.Information
                        );
                    });
                }
            }
            else
            {
                // The firmware package is chosen by the family that the Orca's device type maps
                // to; a package of another kind or without a version ends the check.
                FirmwareFamily family = orca.DeviceType.GetFirmwareFamily();
                var fwPkg = _fwCatalog.GetPackageInfo(family) as ISCFFirmwarePackageInfo;
                if (null == fwPkg) return;

                var latestVersion = fwPkg.Version;
                if (null == latestVersion) return;

                if (orca.DeviceFirmwareVersion < latestVersion)
                {
                    bool hasNotifiedBefore = !_notifiedDevSerNos.Add(orca.SerialNumber);
                    if (!hasNotifiedBefore && _appSettings.SkipFWUpgradeMap.ContainsKey(orca.SerialNumber))
                    {
                        hasNotifiedBefore = _appSettings.SkipFWUpgradeMap[orca.SerialNumber] == latestVersion.ToString();
                    }

                    if (!hasNotifiedBefore)
                    {
                        this.DoNotify(() => NotifyNewFirmware(orca, latestVersion));
                    }
                }
                else if(orca.DeviceFirmwareVersion == latestVersion)
                {
                    IOrcaFrimwarePackageInfo orcaPkg = fwPkg as IOrcaFrimwarePackageInfo;

                    // With main firmware current, a secondary OPM firmware older than the
                    // package's shows the update-in-progress message, once per Orca instance. A
                    // device that reports no secondary version is skipped.
                    if (null != orcaPkg && null != orca.V2OpmFirmwareVersion && orca.V2OpmFirmwareVersion < orcaPkg.V2OpmFirmwareVersion)
                    {
                        msg = "FWUpdateInProgressWarning".Localize(orca.DisplayName);

                        if (_oneTimeMessages.Add(msg+hash))
                        {
                            DoNotify(() =>
                            {
                                _msgBoxSvc.Show(
                                   msg,
                                   MessageBoxResponse.Ok,
                                   MessageBoxType.Information
                                );
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inspection tab gives no Orca. Import tab gives the selected import device when its
        /// workflow is active and the device is an Orca. Any other tab asks the device map for the
        /// physical Orca behind the active OPM first and then behind the active microscope.
        /// </summary>
        private IOrcaDevice GetActiveOrca()
        {
            if(_tabsViewModel.SelectedTab == TabView.Inspection)
            {
                return null;
            }
            else if (_tabsViewModel.SelectedTab == TabView.Import)
            {
                if (null != this.ImportWorkflowMgr && null != this.ImportWorkflowMgr.SelectedWorkflow && this.ImportWorkflowMgr.SelectedWorkflow.IsActive && null != this.ImportWorkflowMgr.SelectedDevice)
                {
                    if (this.ImportWorkflowMgr.SelectedDevice.ActualDevice is IOrcaDevice)
                    {
                        return this.ImportWorkflowMgr.SelectedDevice.ActualDevice as IOrcaDevice;
                    }
                }
            }
            else if(null != _orcaDeviceMap)
            {
                IOrcaDevice d = _orcaDeviceMap.TryFindPhysicalDevice(this.ActiveOPM);
                if(null != d) return d;

                d = _orcaDeviceMap.TryFindPhysicalDevice(this.ActiveMicroscope);
                if (null != d) return d;
            }

            return null;
        }

        /// <summary>
        /// Same pattern as the microscope firmware prompt, keyed by the Orca serial.
        /// </summary>
        private void NotifyNewFirmware(IOrcaDevice orca, Version latestVersion)
        {
            string msg = "NewFirmwareMessage".Localize(orca.DisplayName);
            bool dontShowCheckVal = false;

            var mbResult = _msgBoxSvc.Show(msg, "", "Do not ask me again.".Localize(), ref dontShowCheckVal, MessageBoxResponse.Yes | MessageBoxResponse.No);

            if (dontShowCheckVal) _appSettings.SkipFWUpgradeMap[orca.SerialNumber] = latestVersion.ToString();

            if (mbResult == MessageBoxResponse.Yes)
            {
                this.NavigateToFirmwareUpdate(orca.DisplayName);
            }
        }

        #endregion

        /// <summary>
        /// Check for 2.1.1.5547 hw ids.  If detected, notify the user that these are no longer supported.  Call once only on startup.
        /// </summary>
        private void CheckForUnsupportedLegacyDevices()
        {
            // An empty ID filter is passed, and every item returned is kept; each ID string is cut
            // to its first 17 characters so it can be compared with the lines of the embedded
            // legacy ID list.
            HardwareDiscovery2 discovery = new HardwareDiscovery2(Enumerable.Empty<HardwareID>());

            var currHwIDs = new HashSet<string>(discovery.GetAvailableItems().Select((HardwareDiscoveryInfo h) =>
           {
               string s = h.HardwareID.ToString();

               if (s.Length > 17) s = s.Substring(0, 17);

               return s;
           }));

            discovery.Dispose();

            // Nothing is connected, so the resource is not read at all.
            if (currHwIDs.Count == 0) return;

            bool isLegacyDeviceConnected = false;
            string hwid = null;
            // Reads the embedded list line by line and stops after the first line found among the
            // connected IDs; hwid then holds that matching line.
            using (MemoryStream ms = new MemoryStream(EVTARA.FIT.FiberChek.Application.Properties.Resources.LegacyHardwareIDs))
            using (StreamReader sr = new StreamReader(ms))
            {
                string legacyHwIDs;
                while (null != (legacyHwIDs = sr.ReadLine()) && !isLegacyDeviceConnected)
                {
                   isLegacyDeviceConnected = currHwIDs.Contains(legacyHwIDs);
                   hwid = legacyHwIDs;
                }
            }

            if (isLegacyDeviceConnected)
            {
                var msg = "The following devices are no longer supported by FiberChekPRO:\r\n\r\n";
                msg += "FBP Analog Probe Microscopes\r\n";
                msg += "FBP P5000 Digital Probe Microscopes\r\n";
                msg += "FVD/FVA Series Benchtop Microscopes\r\n\r\n";
                msg += "The last version that supports these devices is version 2.1.1.5547.\r\n";
                msg += "IMPORTANT: If you plan to downgrade to 2.1.1.5547, you must uninstall this version first.";

               // This method runs on a pool thread, so the message box is queued on the UI thread
               // instead of shown here. It bypasses DoNotify because it is called only from
               // OnFirstWindowShown.
               _threadMarshaller.InvokeAsync(() => _msgBoxSvc.Show(msg, MessageBoxResponse.Ok, MessageBoxType.Information));
                
                // Tracking failures are swallowed so they cannot end the pool thread's work;
                // "navigated" is always reported as "NA".
                try
                {
                   Dictionary<string, string> dict = new Dictionary<string, string>();
                   dict.Add("hid", hwid ?? "");
                   dict.Add("navigated", "NA");
                   ActivityMonitor.Instance.TrackEvent("Device Monitor", "Legacy Device Connected", dict);
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// Does nothing while the main window is hidden or closed; with no window registered it
        /// continues. Outside setup it runs the first setup command from any provider whose Name
        /// equals the device display name, after setting the runtime flag
        /// "NavigateToFirmwareUpdate". No matching command means no action, and inside setup only a
        /// warning is logged.
        /// </summary>
        private void NavigateToFirmwareUpdate(string deviceName)
        {
            IWindow window = _container.ResolveExisting<IWindow>();

            if(null != window)
            {
                if (window.IsHidden) return;
                if (window.IsClosed) return;
            }

            if (_windowModel.IsSetupOpen == false)
            {
                var perfFWUpdateCmd = _container.Instances<IDeviceSetupCommandProvider>().SelectMany((p) => p.GetSetupCommands()).Where((c) => c.Name == deviceName).FirstOrDefault();

                if (null != perfFWUpdateCmd)
                {
                    _container.Resolve<IRuntimePropertyScope>().SetProperty(true, "NavigateToFirmwareUpdate");
                    perfFWUpdateCmd.Execute();
                }
            }
            else 
            {
                Logger.Warn("Cannot navigate to firmware update page when already in setup.");
            }
        }
    }
}
