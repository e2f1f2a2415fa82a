/*
 * Drives a firmware update or a factory reset of an ORCA-type device from a setup page. The
 * constructor reads the package info that the base Initialize call leaves behind. It builds one
 * selectable entry per available language pack and computes a time estimate. Load then matches
 * those selections to the languages enabled on the device and keeps the estimate in step with
 * later selection changes. UpdateFirmwareBackground and FactoryResetBackground raise progress
 * events, map the device-level result into _result and report the attempt to ActivityMonitor.
 * DoFinalClose reads _result and _isFactoryReset to decide whether to reset the device or send the
 * video-on command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SmartClassFiber.Firmware;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class OrcaFirmwareUpdateSetup : FirmwareUpdateSetupBase
    {
        /// <summary>
        /// Several helpers act only when this is the concrete OrcaDevice, whose DevHost carries the
        /// commands and the connection type.
        /// </summary>
        IOrcaDevice _device;
        IOrcaDeviceManager _deviceMgr;
        /// <summary>
        /// Defaults to USB and is replaced by the host's connection type only for an OrcaDevice; it
        /// is tested with HasFlag, so a combined value that includes USB counts as USB.
        /// </summary>
        ConnectionType _cxnType;
        /// <summary>
        /// Minutes added to the estimate per selected language pack: 1.0 over USB, 1.5 otherwise.
        /// </summary>
        double _minutesPerLangPack;
        /// <summary>
        /// Outcome of the last update or factory reset; DoFinalClose reads it to choose between
        /// resetting the device and sending video-on.
        /// </summary>
        FirmwareUpdateResult _result;
        /// <summary>
        /// Set by FactoryResetBackground so that a successful close sends the factory-reset command
        /// rather than a plain host reset.
        /// </summary>
        bool _isFactoryReset;

        #region Constructor
        public OrcaFirmwareUpdateSetup(IOrcaDevice device, IOrcaDeviceManager deviceMgr, IFirmwareCatalogManager catalogMgr, IMessageBoxService msgBoxSvc, INotificationService noteSvc, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(catalogMgr, msgBoxSvc, noteSvc, eventScope, loggerFactory)
        {
            _device = device;
            _deviceMgr = deviceMgr;
            _cxnType = ConnectionType.USB;
            if (_device is OrcaDevice)
                _cxnType = ((OrcaDevice)_device).DevHost.ConnectionType;
            // _firmwarePackageInfo and _factoryResetPackageInfo are read only after Initialize, so
            // the language list and the factory-reset flags below depend on what it leaves in
            // them.
            Initialize();

            // Every available pack starts selected, and DoLoad later narrows this to what the
            // device has enabled. When the package info is not SCF-typed, the list stays empty and
            // the estimate is just 0.5 minutes.
            List<ItemSelection<CultureInfo>> pkgs = new List<ItemSelection<CultureInfo>>();
            ISCFFirmwarePackageInfo fwPkgInfo = _firmwarePackageInfo as ISCFFirmwarePackageInfo;
            if (fwPkgInfo != null)
            {
                foreach (var langPkgInfo in fwPkgInfo.AvailableLanguagePacks)
                {
                    ItemSelection<CultureInfo> item = new ItemSelection<CultureInfo>(langPkgInfo);
                    item.IsSelected = true;
                    pkgs.Add(item);
                }
            }
            LanguageSelections = new System.Collections.ObjectModel.ReadOnlyCollection<ItemSelection<CultureInfo>>(pkgs);

            _minutesPerLangPack = 1.0;

            // Example: two selected packs over a non-USB connection give 1.5 × 2 + 0.5 = 3.5
            // minutes.
            if (!_cxnType.HasFlag(ConnectionType.USB))
                _minutesPerLangPack = 1.5;
            UpdateEstimatedTime();

            // Per-pack selection is offered only when the catalog version reaches the device's
            // language-enabling version and the device is not a screenless Viper. Only then is
            // IsLoaded cleared, so Load will run DoLoad.
            HasLanguagePacks = true;
            if (AvailableVersion >= device.LanguageEnablingVersion && !device.IsScreenlessViper)
            {
                SupportsLanguagePackSelection = true;
                IsLoaded = false;
            }
            // Factory reset is offered only when the device firmware is at least the reset
            // package's version. Without such a package, both properties keep their previous
            // values.
            var fwFRPkgInfo = _factoryResetPackageInfo as ISCFFactoryResetPackageInfo;
            if (fwFRPkgInfo != null)
            {
                FactoryResetVersion = fwFRPkgInfo.Version;
                SupportsFactoryReset = DeviceVersion >= FactoryResetVersion;
            }
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// Runs at most once per load: later calls are skipped once IsLoaded is true. DoLoad runs
        /// on the thread pool, and IsLoading stays true until it returns.
        /// </summary>
        public override void Load()
        {
            if (!IsLoaded)
            {
                IsLoading = true;
                ThreadPoolHelper.Enqueue(() =>
                {
                    DoLoad();
                    IsLoading = false;
                    IsLoaded = true;
                });
            }
        }
        private void DoLoad()
        {
            //get the list of cultural languages installed on the device.  Select only those that are installed,
            //then track further selection changes.
            IList<CultureInfo> enabledCultures = _device.GetEnabledLanguages();
            foreach (var cultureSelection in LanguageSelections)
            {
                cultureSelection.IsSelected = enabledCultures.Contains(cultureSelection.Item);
                // The handler is attached after IsSelected is assigned, so the initial matching
                // does not recompute the estimate once per item. The single call below covers all
                // of them.
                cultureSelection.PropertyChanged += langSelection_PropertyChanged;
            }
            UpdateEstimatedTime();
        }

        protected override Version GetDeviceVersion()
        {
            return _device.DeviceFirmwareVersion;
        }
        /// <summary>
        /// Returns null when the catalog package is not SCF-typed, which makes GetCanUpdateFirmware
        /// return false.
        /// </summary>
        protected override Version GetAvailableVersion()
        {
            ISCFFirmwarePackageInfo scfPkgInfo = FirmwarePackageInfo as ISCFFirmwarePackageInfo;
            return (scfPkgInfo == null ? null : scfPkgInfo.Version);
        }
        protected override bool GetCanUpdateFirmware()
        {
            //we can always update firmware as long as the available version is higher or equal the device version.
            bool result = false;
            if (DeviceVersion != null && AvailableVersion != null)
                result = DeviceVersion <= AvailableVersion;

            //MV-440 (as of v1.3.473.2655), ORCA devices only support on-the-fly firmware update if connected via USB.
            if (result && !_cxnType.HasFlag(ConnectionType.USB) && FirmwareFamily == FirmwareFamily.ORCA)
                result = DeviceVersion >= new Version("1.3.473.2655");

            return result;
        }
        protected override FirmwareFamily GetFirmwareFamily()
        {
            return _device.DeviceType.GetFirmwareFamily();
        }
        #endregion

        #region Private
        /// <summary>
        /// Only IsSelected changes affect the estimate; any other property notification from a
        /// selection item is ignored.
        /// </summary>
        void langSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
                UpdateEstimatedTime();
        }
        void UpdateEstimatedTime()
        {
            // Example: three selected packs over USB give 3 × 1.0 + 0.5 = 3.5 minutes. This runs
            // on the thread pool from DoLoad and on whatever thread changes a selection.
            int count = LanguageSelections.Count(s => s.IsSelected);
            EstimatedUpdateTime = (_minutesPerLangPack * count) + 0.5;
            NotifyPropertyChanged("EstimatedUpdateTime");
        }
        //called from backgound thread
        protected override void UpdateFirmwareBackground()
        {
            // Listeners get Started, then Running with the fractions passed to the device
            // manager's callback, then Finished with 1.0. Finished is raised from the finally
            // block, so it follows even when the update throws.
            Logger.Debug("Update firmware started");
            RaiseUpdateProgressEvent(FirmwareUpdateState.Started, default(double?), FirmwareUpdateResult.Unknown);

            // Starts as Error, so an exception before UpdateFirmware returns maps to an error
            // result in the finally block.
            FirmwareResult res = FirmwareResult.Error;
            try
            {
                // Focus limits are reset and video is switched off before the update. Video is
                // switched back on only by DoFinalClose after an error or cancel.
                ResetFocusLimits();
                SendVidOff();
                Action<double> updateProgressCallback = (double p) =>
                {
                    RaiseUpdateProgressEvent(FirmwareUpdateState.Running, p, FirmwareUpdateResult.Unknown);
                };

                //get the selected cultures to be installed on the device
                var firmwarePkg = _catalogMgr.MasterCatalog.GetPackage(FirmwareFamily) as ISCFFirmwarePackage;
                CultureInfo[] selectedLanguages = LanguageSelections.Where(s => s.IsSelected).Select(s => s.Item).ToArray();
                // A screenless Viper ignores the user's selection and always receives the en-US
                // pack alone.
                if (_device.IsScreenlessViper)
                    selectedLanguages = new CultureInfo[] { new CultureInfo("en-US") };
                res = _deviceMgr.UpdateFirmware(_device, updateProgressCallback, firmwarePkg, selectedLanguages);
                Logger.Debug("Update Firmware result: {0}", res);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception updating firmware.", ex);
            }
            finally
            {
                // Any result other than the three listed, including the initial Error, leaves
                // _result as Error with no detail. A reboot-required success still counts as
                // Success but carries a localized detail message.
                _result = FirmwareUpdateResult.Error;
                string errorDetail = null;
                switch (res)
                {
                    case FirmwareResult.Success:
                        _result = FirmwareUpdateResult.Success;
                        break;
                    case FirmwareResult.SuccessRebootRequired:
                        _result = FirmwareUpdateResult.Success;
                        errorDetail = "FirmwareSuccess_ManualReboot".Localize();
                        break;
                    case FirmwareResult.ConnectionLost:
                        errorDetail = "Firmware Connection Lost".Localize();
                        break;
                }
                RaiseUpdateProgressEvent(FirmwareUpdateState.Finished, 1.0, _result, errorDetail);

                //log the attempt with provider as well (MV-95)
                try
                {
                    // res0 holds the mapped result and res1 the raw device result, for example
                    // Success and SuccessRebootRequired. langs joins the selected culture names
                    // with commas and is sent only when per-pack selection was offered.
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("fam", FirmwareFamily.ToString());
                    props.Add("mod", _device.Model);
                    props.Add("sno", _device.Label);
                    props.Add("v0", DeviceVersion.TryToString("NA"));
                    props.Add("v1", AvailableVersion.TryToString("NA"));
                    props.Add("res0", _result.ToString());
                    props.Add("res1", res.ToString());
                    if (HasLanguagePacks && SupportsLanguagePackSelection)
                        props.Add("langs", string.Join(",", LanguageSelections.Where(s => s.IsSelected).Select(s => s.Item.Name)));
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Firmware Update", props, false);
                }
                catch { } //never let an issue with reporting it ruin the user's client experience!
            }
            // Refreshed after every attempt, successful or not, so later checks such as
            // GetCanUpdateFirmware compare against what the device now reports.
            DeviceVersion = _device.DeviceFirmwareVersion;
        }
        /// <summary>
        /// SendVidOff and SendVidOn do nothing for devices that are not OrcaDevice.
        /// </summary>
        private void SendVidOff()
        {
            OrcaDevice orca = _device as OrcaDevice;
            if (orca == null)
                return;

            orca.DevHost.SendCommand("VID OFF");
        }
        private void SendVidOn()
        {
            OrcaDevice orca = _device as OrcaDevice;
            if (orca == null)
                return;
            
            orca.DevHost.SendCommand("VID ON");
        }
        /// <summary>
        /// Only the ViperFI and ViperID device types receive WIFI DISABLE; this runs only before a
        /// factory reset.
        /// </summary>
        private void TurnOffWifi()
        {
            OrcaDevice orca = _device as OrcaDevice;
            if (orca == null)
                return;

            if (orca.DeviceType == SCFDeviceType.ViperFI || orca.DeviceType == SCFDeviceType.ViperID)
            {
                orca.DevHost.SendCommand("WIFI DISABLE");
            }
        }
        /// <summary>
        /// Applies only to OrcaV2 devices with a known firmware version below 1.6.1059.2221; a null
        /// version skips it. Calibrations 0 through 9 each get two commands, twenty in all.
        /// </summary>
        private void ResetFocusLimits()
        {
            OrcaDevice orca = _device as OrcaDevice;
            if (orca == null)
                return;

            //fix for MV-1193
            if ((orca.DeviceFamily == DeviceFamily.OrcaV2) && orca.DeviceFirmwareVersion != null && orca.DeviceFirmwareVersion < new Version(1,6,1059,2221))
            {
                //first cals, reset min & nominal focus
                for (int i = 0; i < 10; i++)
                {
                    orca.DevHost.SendCommand(string.Format("CAL {0} MINFOCUS 0",i));
                    orca.DevHost.SendCommand(string.Format("CAL {0} NOMINALFOCUS 0", i));
                }
            }
        }
        /// <summary>
        /// Takes one of three paths. A connected OrcaDevice gets a plain host Reset after a
        /// firmware update, or RST NOCOMMIT after a factory reset. Any other device goes to the
        /// device manager's ResetDevice, which ignores factoryReset. A disconnected host is only
        /// logged.
        /// </summary>
        private void ResetDevice(bool factoryReset)
        {
            Logger.Debug("Resetting Device...");
            OrcaDevice orca = _device as OrcaDevice;
            if (orca != null)
            {
                if (orca.DevHost.IsConnected)
                {
                    if (!factoryReset)
                        orca.DevHost.Reset();
                    else
                    {
                        orca.DevHost.SendCommand("RST NOCOMMIT"); // CTS-940
                    }
                }
                else
                    Logger.Debug("Device not connected. Skipping reset.");
            }
            else
            {
                _deviceMgr.ResetDevice(_device);
            }
        }

        /// <summary>
        /// Unlike the constructor, which falls back to USB, this reports None for devices that are
        /// not OrcaDevice.
        /// </summary>
        public override ConnectionType GetConnectionType()
        {
            if (_device is OrcaDevice)
            {
                OrcaDevice dev = _device as OrcaDevice;
                return dev.DevHost.ConnectionType;
            }
            else
            {
                return ConnectionType.None;
            }
        }
        #endregion

        #region Factory Reset stuff
        protected override void FactoryResetBackground()
        {
            Logger.Debug("Factory reset started");
            _isFactoryReset = true;
            RaiseFactoryResetProgressEvent(FirmwareUpdateState.Started, default(double?), FirmwareUpdateResult.Unknown, null);

            // progress keeps the last callback value for the error mapping and the telemetry.
            // Example: three images give steps = 7, so a callback value of 4 reports about 0.57.
            int progress = 0;
            int steps = 0;
            FactoryResetResult res = FactoryResetResult.Error;
            // Reset to Unknown here; a result outside the switch below leaves it Unknown, and
            // DoFinalClose then neither resets the device nor sends video-on.
            _result = FirmwareUpdateResult.Unknown;
            SendVidOff();
            TurnOffWifi();
            try
            {
                // If the package is not an ISCFFactoryResetPackage, the ImageInfos access throws.
                // The catch then leaves res as Error with steps still 0.
                var firmwarePkg = _catalogMgr.MasterCatalog.GetPackage(_factoryResetPackageInfo) as ISCFFactoryResetPackage;
                //each image == 2 steps, plus intialization step.
                steps = (2 * firmwarePkg.ImageInfos.Count) + 1;
                Action<int> updateProgressCallback = (int p) =>
                {
                    progress = p;
                    RaiseFactoryResetProgressEvent(FirmwareUpdateState.Running, (double)p / (double)steps, FirmwareUpdateResult.Unknown, null);
                };
                // The direct cast throws for a device that is not an OrcaDevice, and that is
                // reported as an Error result.
                res = ((OrcaDevice)_device).DevHost.FactoryReset(firmwarePkg, updateProgressCallback);
                Logger.Debug("Factory reset result: {0}, progress: {1}", res, progress);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception doing factory reset.", ex);
            }
            finally
            {
                string errorDetails = null;
                // Unlike the firmware path, a reboot-required reset counts as an error here. For
                // Error, progress 0 or at least 2 selects Error1, or Error2 for the Mava family.
                // Any other value, such as 1 after the first callback, selects Error3.
                switch (res)
                {
                    case FactoryResetResult.Success:
                        _result = FirmwareUpdateResult.Success;
                        errorDetails = res.Localize();
                        break;
                    case FactoryResetResult.SuccessRebootRequired:
                    case FactoryResetResult.ConnectionLost:
                    case FactoryResetResult.DeployProgramOffline:
                        _result = FirmwareUpdateResult.Error;
                        errorDetails = res.Localize();
                        break;
                    case FactoryResetResult.Error:
                        _result = FirmwareUpdateResult.Error;
                        if ((progress == 0) || (progress >= 2))
                        {
                            if (FirmwareFamily != FirmwareFamily.Mava)
                                errorDetails = "FactoryResetResult.Error1".Localize();
                            else
                                errorDetails = "FactoryResetResult.Error2".Localize();
                        }
                        else
                        {
                            // See CTS-1003
                            errorDetails = "FactoryResetResult.Error3".Localize();
                        }

                        break;
                }
                //raise completion event
                RaiseFactoryResetProgressEvent(FirmwareUpdateState.Finished, 1.0, _result, errorDetails);

                //log the attempt
                try
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("fam", FirmwareFamily.ToString());
                    props.Add("mod", _device.Model);
                    props.Add("sno", _device.Label);
                    props.Add("v0", DeviceVersion.TryToString("NA"));
                    props.Add("v1", FactoryResetVersion.TryToString("NA"));
                    props.Add("res0", _result.ToString());
                    props.Add("res1", res.ToString());
                    // Records the last progress over the total, such as 4/7. frcount is the reply
                    // to an FR COUNT query with a 500 timeout, sent only to an OrcaDevice. A
                    // failed or empty reply falls into the catch below, so the event is then not
                    // tracked.
                    props.Add("prog", progress.ToInvariantString() + "/" + steps.ToInvariantString());
                    if (_device is OrcaDevice)
                    {
                        OrcaDevice orcaDevice = (OrcaDevice)_device;
                        SCFCmdResponse resp = orcaDevice.DevHost.SendAndReceive("FR COUNT", 500);
                        props.Add("frcount", resp.Response);
                    }
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "Factory Reset", props, false);
                }
                catch { } //never let an issue with reporting it ruin the user's client experience!
            }
            // Refreshed after every reset attempt, as in the firmware path.
            DeviceVersion = _device.DeviceFirmwareVersion;
        }

        public override void DoFinalClose(bool changesCommitted)
        {
            // Success resets the device using the path chosen by _isFactoryReset, and Error or
            // UserCancelled sends video-on. Unknown, as when no operation ran, does neither. The
            // base close runs afterwards.
            if (_result == FirmwareUpdateResult.Success)
                ResetDevice(_isFactoryReset);
            else if ((_result == FirmwareUpdateResult.Error) || (_result == FirmwareUpdateResult.UserCancelled))
                SendVidOn();
            base.DoFinalClose(changesCommitted);
        }
        #endregion
    }
}
