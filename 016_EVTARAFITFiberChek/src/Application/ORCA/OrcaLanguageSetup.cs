/*
 * Lets the user switch the display language of an ORCA device among the languages enabled on it.
 * Load runs DoLoad once on the thread pool to read the device's current and enabled languages.
 * DoLoad then marshals the command enablement so UpdateDevice is enabled only when more than one
 * language exists. Running UpdateDevice writes SelectedLanguage to the device, reads it back to
 * confirm and reports the outcome in a message box. CommitChanges is empty, so nothing more is
 * written on commit.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class OrcaLanguageSetup : SetupGroup
    {
        public event Action<string> UpdateStatus;

        public const string Status_Started = "Status_Started";
        public const string Status_Finished = "Status_Finished";
        public const string Status_FinishedWithError = "Status_FinishedWithError";

        CultureInfo _currentLang;
        CultureInfo _selectedLang;
        IEnumerable<CultureInfo> _cultures;
        CATActionCommand _updateDeviceCmd;
        IOrcaDevice _device;
        INotificationService _noteSvc;
        IMessageBoxService _msgBoxSvc;

        public OrcaLanguageSetup(IEventScope eventScope, ILoggerFactory loggerFactory, INotificationService noteSvc, IOrcaDevice device, IMessageBoxService msgBoxSvc)
            : base((LocalizedString)"Language", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            ReferenceCounter.AddReference(this);
            _noteSvc = noteSvc;
            _device = device;
            _msgBoxSvc = msgBoxSvc;
            _updateDeviceCmd = new CATActionCommand(this, "UpdateDevice", UpdateDeviceImp);
            // Starts disabled and is enabled only by DoLoad, so it cannot run before the languages
            // are known.
            _updateDeviceCmd.CanExecuteStrategy.BaseValue = false;
            IsLoaded = false;
        }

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
        void DoLoad()
        {
            CurrentLanguage = _device.SelectedLanguage;
            SelectedLanguage = CurrentLanguage;
            Languages = _device.GetEnabledLanguages();
            Action setCSCE = () =>
            {
                // With a single language there is nothing to switch to, so the command stays
                // disabled. The flag is set through the thread marshaller rather than directly on
                // the pool thread.
                _updateDeviceCmd.CanExecuteStrategy.BaseValue = (_cultures.Count() > 1);
            };
            ThreadMarshallerService.GetThreadMarshaller().Invoke(setCSCE);
        }

        public IEnumerable<CultureInfo> Languages 
        {
            get { return _cultures; }
            private set
            {
                // Compares references, so only a different collection instance raises the
                // notification.
                if (_cultures != value)
                {
                    _cultures = value;
                    NotifyPropertyChanged("Languages");
                }
            }
        }
        public CultureInfo CurrentLanguage
        {
            get { return _currentLang; }
            private set
            {
                // CultureInfo does not overload !=, so this compares references; a new instance
                // for the same culture still notifies.
                if (_currentLang != value)
                {
                    _currentLang = value;
                    NotifyPropertyChanged("CurrentLanguage");
                }
            }
        }
        public CultureInfo SelectedLanguage
        {
            get { return _selectedLang; }
            set
            {
                if (_selectedLang != value)
                {
                    _selectedLang = value;
                    NotifyPropertyChanged("SelectedLanguage");
                }
            }
        }
        public ICATCommand UpdateDevice { get{ return _updateDeviceCmd; } }

        private void UpdateDeviceImp()
        {
            // Success needs SetSelectedLanguage to return true and the device to report a language
            // with the same Name afterwards. Example: wanted fr-FR but the device still reports
            // en-US gives false. An exception also counts as failure.
            bool changeResult = true;
            var busyItem = _noteSvc.PostBusyItem("OrcaLanguageSetup.UpdateDevice");
            try
            {
                changeResult = _device.SetSelectedLanguage(SelectedLanguage);
                //ensure the language was set
                CultureInfo selected = _device.SelectedLanguage;
                CultureInfo wanted = SelectedLanguage;
                changeResult &= (selected != null && wanted != null && selected.Name == wanted.Name);
            }
            catch (Exception ex)
            {
                changeResult = false;
                Logger.Error(string.Format("Caught exception of type {0} while changing device language.", ex.GetType().Name), ex);
            }
            // Dismissed after the try and catch, so the busy indicator clears on both outcomes
            // before any message box appears.
            busyItem.Dismiss();
            if (changeResult)
            {
                CurrentLanguage = SelectedLanguage;
                // Raises the notification even when the setter above saw the same instance and
                // skipped it.
                NotifyPropertyChanged("CurrentLanguage");
                _msgBoxSvc.Show("Language successfully changed.");
            }
            else
                _msgBoxSvc.Show("Failed to set device language.", MessageBoxResponse.OK, MessageBoxType.Warning);
        }

        public override void CommitChanges()
        {
        }
    }
}
