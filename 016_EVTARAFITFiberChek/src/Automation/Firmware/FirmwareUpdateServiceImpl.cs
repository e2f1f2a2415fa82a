/*
 * Serves automation callers that query, update or factory-reset SmartClassFiber microscope
 * firmware. Version queries read a package from a given file or from the firmware catalog and
 * compare it with the device's installed firmware. The Open methods check state, find the device's
 * setup command, and finish on the UI thread. There the service sets a runtime property, executes
 * the command, and waits on _waitHandle, with a timeout of 10000, until its DeviceSetupOpened
 * handlers report a loaded FirmwareUpdateSetupBase; that setup is then wrapped in a
 * FirmwareUpdaterImpl or SystemResetterImpl. _updaterOpen and _overridenFamily stay set until the
 * returned object raises Closed.
 */
using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SmartClassFiber.Firmware;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Setup;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Application.Setup;
using IMicroscope = EVTARA.FIT.FiberChek.Automation.Inspection.IMicroscope;

namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another AppDomain use this service through
    /// a proxy rather than a copy.
    /// </summary>
    public class FirmwareUpdateServiceImpl : MarshalByRefObject, IFirmwareUpdateService
    {
        IUnityContainer _container;
        IFirmwareCatalog _fwCatalog;
        IOrcaDeviceMap _orcaDeviceMap;
        IShellWindowModel _shellWindowModel;

        /// <summary>
        /// Non-null only while GetUpdaterUIThread is waiting, so setups opened by the user never
        /// signal it.
        /// </summary>
        PseudoWaitHandle _waitHandle;
        /// <summary>
        /// Written by OnDeviceSetupOpened and read by GetUpdaterUIThread. It is cleared before each
        /// open and again after the updater takes it.
        /// </summary>
        FirmwareUpdateSetupBase _updateSetup;
        IThreadMarshaller _threadMarshaller;

        /// <summary>
        /// True from the moment an updater is returned until it raises Closed, which limits the
        /// service to one open updater or resetter.
        /// </summary>
        bool _updaterOpen;
        /// <summary>
        /// The family whose catalog list got a caller's package at index 0. FirmwareFamily.None
        /// means updater_Closed has nothing to remove.
        /// </summary>
        FirmwareFamily _overridenFamily;

        /// <summary>
        /// The setup-opened handlers are subscribed here, so they are in place before any Open call
        /// executes a setup command.
        /// </summary>
        public FirmwareUpdateServiceImpl(IUnityContainer container, IFirmwareCatalog fwCatalog, IShellWindowModel shellWindowModel)
        {
            _container = container;
            _fwCatalog = fwCatalog;
            _shellWindowModel = shellWindowModel;

            _threadMarshaller = _container.Resolve<IThreadMarshaller>();

            IEventScope eventScope = _container.Resolve<IEventScope>();
            
            eventScope.GetEvent<DeviceSetup>(
                EventIDs.Window.DeviceSetupOpened).AddHandler(OnOrcaDeviceSetupOpened);
            eventScope.GetEvent<MicDeviceSetup>(
                EventIDs.Window.DeviceSetupOpened).AddHandler(OnMicDeviceSetupOpened);
        }

        /// <summary>
        /// Resolved on first use; only non-handheld microscopes in OpenUpdater need it.
        /// </summary>
        IOrcaDeviceMap OrcaDeviceMap
        {
            get
            {
                if (_orcaDeviceMap == null)
                {
                    _orcaDeviceMap = _container.Resolve<IOrcaDeviceMap>();
                }
                return _orcaDeviceMap;
            }
        }

        public Version GetAvailableUpdateVersion(IMicroscope mic)
        {
            // The call is recorded, with a null name when mic is null, before the argument check,
            // so calls that throw are still counted.
            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null });

            if (mic == null)
            {
                throw new ArgumentNullException("mic");
            }

            return GetAvailableUpdateVersion(mic, null);
        }

        /// <summary>
        /// Returns null for a non-SCF microscope, a missing package, or a package whose family
        /// differs from the device's. Otherwise it returns the package's version.
        /// </summary>
        public Version GetAvailableUpdateVersion(IMicroscope mic, string packageFilePath)
        {
            string hash = "0";
            if (packageFilePath != null)
            {
                // Only an eight-digit lowercase hex hash of the path is recorded: a hash of -1
                // becomes "ffffffff", and a null path is recorded as "0".
                hash = packageFilePath.GetHashCode().ToString("x8");
            }

            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null, hash });

            if (mic == null)
            {
                throw new ArgumentNullException("mic");
            }

            // mic must be a MicroscopeImpl; any other IMicroscope makes this cast throw
            // InvalidCastException.
            SCFMicroscope scfMic = ((MicroscopeImpl)mic).Source as SCFMicroscope;
            if (scfMic == null)
            {
                return null;
            }

            FirmwareFamily family = SCFUtils.GetFirmwareFamily(scfMic.DeviceType);
            SCFFirmwarePackageInfo packageInfo = null;
            // A path that does not exist falls back silently to the catalog package for the
            // device's family.
            if (packageFilePath != null && File.Exists(packageFilePath))
            {
                packageInfo = new SCFFirmwarePackageInfo(FirmwarePackageBase.GetPackageInfo(packageFilePath));
            }
            else
            {
                packageInfo = _fwCatalog.GetPackageInfo(family) as SCFFirmwarePackageInfo;
            }
            if (packageInfo == null)
            {
                return null;
            }

            if (family != packageInfo.Family)
            {
                Logger.Warn("Device family is {0} but given firmware package is for {1}", family, packageInfo.Family);
                return null;
            }

            // For All_IP5000i the version is looked up from the package by device model and
            // installed firmware version. Other families use the package's single Version.
            if (family == FirmwareFamily.All_IP5000i)
            {
                return packageInfo.GetVersion(scfMic.Model, scfMic.FirmwareVersion);
            }
            return packageInfo.Version;
        }

        public bool CanUpdateFirmware(IMicroscope mic)
        {
            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null });

            if (mic == null)
            {
                throw new ArgumentNullException("mic");
            }

            return CanUpdateFirmware(mic, null);
        }

        public bool CanUpdateFirmware(IMicroscope mic, string packageFilePath)
        {
            string hash = "0";
            if (packageFilePath != null)
            {
                hash = packageFilePath.GetHashCode().ToString("x8");
            }

            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null, hash });

            if (mic == null)
            {
                throw new ArgumentNullException("mic");
            }

            Version pkgVersion = GetAvailableUpdateVersion(mic, packageFilePath);
            Version devVersion = mic.FirmwareVersion;
            // Equal versions count as updatable. Package 2.1.0 against device 2.1.0 gives true,
            // package 2.0.0 against 2.1.0 gives false, and a null on either side gives false.
            if (pkgVersion != null && devVersion != null && pkgVersion >= devVersion)
            {
                return true;
            }

            return false;
        }

        public Version GetSystemResetVersion(IMicroscope mic)
        {
            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null });

            if (mic == null)
            {
                throw new ArgumentNullException("mic");
            }

            SCFMicroscope scfMic = ((MicroscopeImpl)mic).Source as SCFMicroscope;
            if (scfMic == null)
            {
                return null;
            }
            FirmwareFamily family = SCFUtils.GetFirmwareFamily(scfMic.DeviceType);

            if (family == FirmwareFamily.All_IP5000i)
            {
                // Takes the first factory-reset package for the family. If it is not the IP5000i
                // type, the as-cast yields null and no version is returned.
                IP5000iFactoryResetPackageInfo packageInfo =
                    _fwCatalog.GetPackageInfos(family).OfType<IFactoryResetPackageInfo>().FirstOrDefault()
                        as IP5000iFactoryResetPackageInfo;
                if (packageInfo == null)
                {
                    return null;
                }

                return packageInfo.GetVersion(scfMic.Model, scfMic.FirmwareVersion);
            }
            else
            {
                ISCFFactoryResetPackageInfo packageInfo =
                    _fwCatalog.GetPackageInfos(family).OfType<IFactoryResetPackageInfo>().FirstOrDefault()
                        as ISCFFactoryResetPackageInfo;
                if (packageInfo == null)
                {
                    return null;
                }

                return packageInfo.Version;
            }
        }

        public bool CanSystemReset(IMicroscope mic)
        {
            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null });

            if (mic == null)
            {
                throw new ArgumentNullException("mic");
            }

            Version pkgVersion = GetSystemResetVersion(mic);
            Version devVersion = mic.FirmwareVersion;
            // The comparison runs opposite to CanUpdateFirmware: a reset package 1.5 with device
            // 2.0 gives true, and 2.1 with device 2.0 gives false.
            if (pkgVersion != null && devVersion != null && pkgVersion <= devVersion)
            {
                return true;
            }

            return false;
        }

        public IFirmwareUpdater OpenUpdater(IMicroscope mic)
        {
            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null });

            return OpenUpdater(mic, false, null);
        }

        public IFirmwareUpdater OpenUpdater(IMicroscope mic, string packageFilePath)
        {
            string hash = "0";
            if (packageFilePath != null)
            {
                hash = packageFilePath.GetHashCode().ToString("x8");
            }

            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null, hash });

            return OpenUpdater(mic, false, packageFilePath);
        }

        public ISystemResetter OpenSystemResetter(IMicroscope mic)
        {
            Analytics.AutomationUstats.RecordAPICall(new object[] { mic != null ? mic.DisplayName : null });

            // The private method builds a SystemResetterImpl whenever systemReset is true, so this
            // cast holds for any non-null result.
            return (ISystemResetter)OpenUpdater(mic, true, null);
        }

        /// <summary>
        /// Throws for a null mic, an open setup or an already open updater. The later checks log a
        /// warning and return null instead.
        /// </summary>
        FirmwareUpdaterImpl OpenUpdater(IMicroscope mic, bool systemReset, string packageFilePath)
        {
            if (mic == null)
            {
                throw new ArgumentNullException("mic");
            }

            if (_shellWindowModel.IsSetupOpen)
            {
                throw new InvalidOperationException(
                    "Cannot call OpenUpdater or OpenSystemResetter when software or device setup is already open.");
            }

            if (_updaterOpen)
            {
                throw new InvalidOperationException(
                    "Cannot call OpenUpdater or OpenSystemResetter when an IFirmwareUpdate or ISystemResetter instance is already open.");
            }

            if (!systemReset && !CanUpdateFirmware(mic, packageFilePath))
            {
                Logger.Warn("OpenUpdater called but no update available");
                return null;
            }

            if (systemReset && !CanSystemReset(mic))
            {
                Logger.Warn("OpenSystemResetter called but cannot system reset device");
                return null;
            }

            SCFMicroscope scfMic = ((MicroscopeImpl)mic).Source as SCFMicroscope;
            if (scfMic == null)
            {
                return null;
            }

            string setupPanelName = null;
            // Handheld microscopes use a setup panel named after the microscope. For other
            // families, the name comes from the Orca device found for the microscope's source.
            if (scfMic.DeviceFamily == DeviceFamily.Handheld)
            {
                setupPanelName = scfMic.DisplayName;
            }
            else
            {
                IOrcaDevice orca = OrcaDeviceMap.TryFindPhysicalDevice(((MicroscopeImpl)mic).Source);
                if (orca == null)
                {
                    Logger.Warn("Failed to find IOrca instance for IMicroscope instance!");
                    return null;
                }
                setupPanelName = orca.DisplayName;
            }


            // Searches the commands of every registered IDeviceSetupCommandProvider and takes the
            // first whose Name equals the panel name.
            ICATCommand setupCmd = _container.Instances<IDeviceSetupCommandProvider>()
                .SelectMany(p => p.GetSetupCommands()).FirstOrDefault(c => c.Name == setupPanelName);
            if (setupCmd == null)
            {
                Logger.Warn("Failed to find device setup command for device named \"{0}\"", setupPanelName);
                return null;
            }

            // The setup work runs on the UI thread. A background caller is marshalled there and
            // blocks until the result returns.
            if (MainThread.IsCurrentThread)
            {
                return GetUpdaterUIThread(setupCmd, systemReset, packageFilePath);
            }
            else
            {
                return GetUpdaterBgThread(setupCmd, systemReset, packageFilePath);
            }
        }

        FirmwareUpdaterImpl GetUpdaterUIThread(ICATCommand setupCmd, bool systemReset, string packageFilePath)
        {
            // If we were given a package, insert it into the catalog
            if (packageFilePath != null && File.Exists(packageFilePath))
            {
                // The caller's package goes to index 0 of its family's catalog list, so catalog
                // lookups find it first while the updater is open. This requires the injected
                // catalog to be a FirmwareCatalog.
                SCFFirmwarePackageInfo packageInfo = new SCFFirmwarePackageInfo(FirmwarePackageBase.GetPackageInfo(packageFilePath));
                packageInfo.LocalPath = packageFilePath;
                FirmwareFamily family = packageInfo.Family;

                ((FirmwareCatalog)_fwCatalog).GetPackageInfosList(family).Insert(0, packageInfo);
                _overridenFamily = family;
            }

            // Clearing the setup drops one found by an earlier opening. A non-null _waitHandle
            // tells the setup-opened handlers that this method is waiting.
            _updateSetup = null;
            _waitHandle = new PseudoWaitHandle();

            IRuntimePropertyScope propScope = _container.Resolve<IRuntimePropertyScope>();
            propScope.SetProperty(true, "NavigateToFirmwareUpdate");

            setupCmd.Execute();

            // Succeeds once a handler calls Set for a loaded firmware setup. The handle is dropped
            // right after, so later setup openings stop signalling.
            bool waitResult = _waitHandle.WaitOne(10000);
            _waitHandle = null;

            if (!waitResult)
            {
                Logger.Warn("Timed out waiting for firmware update setup to load.");
                return null;
            }

            if (_updateSetup == null)
            {
                Logger.Warn("Failed to get instance of firmware update setup.");
                return null;
            }

            IMessageBoxService msgBoxSvc = _container.Resolve<IMessageBoxService>();

            FirmwareUpdaterImpl ret;
            if (!systemReset)
            {
                ret = new FirmwareUpdaterImpl(_updateSetup, msgBoxSvc, _threadMarshaller);
            }
            else
            {
                ret = new SystemResetterImpl(_updateSetup, msgBoxSvc, _threadMarshaller);
            }
            _updateSetup = null;
            // Subscribing to Closed lets updater_Closed release the single-updater slot and the
            // inserted package.
            ret.Closed += updater_Closed;
            _updaterOpen = true;

            return ret;
        }

        FirmwareUpdaterImpl GetUpdaterBgThread(ICATCommand setupCmd, bool systemReset, string packageFilePath)
        {
            // Dispatcher.Invoke runs GetUpdaterUIThread synchronously on the application's UI
            // thread, so the calling thread blocks through the whole wait. The object result is
            // cast back.
            return (FirmwareUpdaterImpl)System.Windows.Application.Current.Dispatcher.Invoke(
                new Func<ICATCommand, bool, string, FirmwareUpdaterImpl>(GetUpdaterUIThread),
                setupCmd, systemReset, packageFilePath);
        }

        void OnOrcaDeviceSetupOpened(CATEventArgs<DeviceSetup> e)
        {
            OnDeviceSetupOpened(e.Arg);
        }

        void OnMicDeviceSetupOpened(CATEventArgs<MicDeviceSetup> e)
        {
            OnDeviceSetupOpened(e.Arg);
        }

        /// <summary>
        /// Runs for every DeviceSetupOpened, including setups opened by hand, but signals only
        /// while _waitHandle is set. An unloaded setup defers the signal to
        /// updateSetup_PropertyChanged.
        /// </summary>
        void OnDeviceSetupOpened(ISetupGroup setup)
        {
            _updateSetup = setup.Children.OfType<FirmwareUpdateSetupBase>().FirstOrDefault();
            if (_updateSetup == null)
            {
                return;
            }

            if (_waitHandle != null)
            {
                if (_updateSetup.IsLoaded)
                {
                    _waitHandle.Set();
                }
                else
                {
                    _updateSetup.PropertyChanged += updateSetup_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Unsubscribes as soon as IsLoaded turns true, so each setup signals at most once through
        /// this path.
        /// </summary>
        void updateSetup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLoaded" && _updateSetup != null && _updateSetup.IsLoaded)
            {
                _updateSetup.PropertyChanged -= updateSetup_PropertyChanged;
                if (_waitHandle != null)
                {
                    _waitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Undoes the open: it frees the slot and, if a caller's package was inserted, removes
        /// index 0 of that family's list, where GetUpdaterUIThread put it.
        /// </summary>
        void updater_Closed(object sender, EventArgs e)
        {
            ((FirmwareUpdaterImpl)sender).Closed -= updater_Closed;
            _updaterOpen = false;

            if (_overridenFamily != FirmwareFamily.None)
            {
                ((FirmwareCatalog)_fwCatalog).GetPackageInfosList(_overridenFamily).RemoveAt(0);
                _overridenFamily = FirmwareFamily.None;
            }
        }

        static ILogger Logger = LoggingService.GetLogger(typeof(FirmwareUpdateServiceImpl));
    }
}
