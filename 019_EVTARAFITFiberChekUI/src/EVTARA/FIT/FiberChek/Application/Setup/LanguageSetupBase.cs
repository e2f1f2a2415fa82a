/*
 * Backs a language setup group: it offers the supported languages sorted by code, starts with the
 * active translation language selected, and holds the pending choice of a specific language or the
 * PC default until CommitChanges. Committing compares against snapshots taken at construction or
 * at the last commit and writes the choice to the UI settings. Only when the effective language
 * differs from the current one does it call the subclass's DoSetLanguage, raise the application
 * LanguageChanged event and track the change.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public abstract class LanguageSetupBase : SetupGroup
    {
        private IEnumerable<CultureInfo> _cultures;
        private IFCProUISettings _uiSettings;
        private IRuntimePropertyScope _runtimeProperties;

        private CultureInfo _selectedLang;
        private bool _usePCDefault;

        private CultureInfo _initSelectedLang;
        private bool _initUsePCDefault;


        public LanguageSetupBase(IEventScope eventScope, ILoggerFactory loggerFactory, IFCProUISettings uiSettings,
                                 IRuntimePropertyScope runtimeProperties)
            : base("Language", eventScope, loggerFactory, EventIDs.Window.ShowLanguageSetup.FullName(), EventIDs.Window.HideLanguageSetup.FullName())
        {
            // Codes are sorted as strings, so the list follows codes such as de-DE, en-US rather
            // than display names.
            var cultures = TranslationTables.SupportedLanguages.OrderBy(s => s).Select(s => new CultureInfo(s)).ToList();

            // Null if the active translation language is not among the supported ones;
            // CurrentLanguage then starts null too.
            _selectedLang = cultures
                .Where(c => c.Name == TranslationTables.ActualLanguage )
                .FirstOrDefault();

            _uiSettings = uiSettings;
            _cultures = cultures;


            CurrentLanguage = _selectedLang;
            // An empty saved culture means the PC default is in use, the same convention
            // CultureInfoExCollection reads and writes.
            _usePCDefault = string.IsNullOrEmpty(_uiSettings.Culture);
            _runtimeProperties = runtimeProperties;


            // Snapshots of the starting state; CommitChanges compares against them to detect
            // pending edits.
            _initSelectedLang = _selectedLang;
            _initUsePCDefault = _usePCDefault;
        }




        #region Properties

        public IEnumerable<CultureInfo> Languages
        {
            get { return _cultures; }

        }

        public CultureInfo CurrentLanguage { get; private set; }

        public CultureInfo SelectedLanguage
        {
            get { return _selectedLang; }
            set
            {
                
                // CultureInfo defines no == operator, so this check and the one in CommitChanges
                // compare references; an equal culture built elsewhere still counts as a change.
                if (_selectedLang != value)
                {
                    _selectedLang = value;
                    NotifyPropertyChanged("SelectedLanguage");
                }
            }
        }


        public bool UsePCDefault
        {
            get { return _usePCDefault; }
            set
            {

                if (_usePCDefault != value)
                {
                    _usePCDefault = value;
                    NotifyPropertyChanged("UsePCDefault");
                    // A second property name, UsePCsLanguage, is raised as well for bindings that
                    // use it.
                    NotifyPropertyChanged("UsePCsLanguage");

                }
            }
        }

        #endregion

        public override void CommitChanges()
        {
            // Nothing is written unless the flag or the chosen language differs from the snapshot.
            if (_usePCDefault != _initUsePCDefault || _initSelectedLang != _selectedLang)
            {
                CultureInfo newLang = null;
                if (_usePCDefault)
                {
                    // The PC default resolves to the runtime property PCDefaultBestMatch, while
                    // the setting itself stores an empty name.
                    newLang = _runtimeProperties.GetProperty<CultureInfo>("PCDefaultBestMatch");
                    _uiSettings.Culture = string.Empty;
                }
                else
                {
                    newLang = _selectedLang;
                    _uiSettings.Culture = _selectedLang.Name;


                }

                // Example: switching UsePCDefault on while the best PC match is en-US and en-US is
                // current clears the setting but triggers no switch, event or tracking.
                if (newLang.Name != CurrentLanguage.Name)
                {
                    //=======change the UI culture
                    DoSetLanguage(newLang.Name);
                    //=======notify interested parties
                    //UI & devices
                    _eventScope.Root.GetRaisableEvent<CultureInfo>(EventIDs.Application.LanguageChanged)
                        .RaiseEvent(newLang);
                    //=======track 
                    var dataMap = new Dictionary<string, string>();
                    // The PC language is added to the tracking data only when the runtime property
                    // is present.
                    var sysCulture = _runtimeProperties.GetProperty<CultureInfo>("PCDefault");
                    if (sysCulture != null)
                        dataMap.Add("sysLang", sysCulture.EnglishName);
                    // CurrentLanguage is updated after tracking, so later commits compare
                    // against the active language.
                    dataMap.Add("oldLang", CurrentLanguage.Name);
                    dataMap.Add("newLang", newLang.Name);
                    ActivityMonitor.Instance.TrackEvent("Software Setup", "Change Language", dataMap, false);
                    CurrentLanguage = newLang;
                }

                // Snapshots are refreshed after every committed edit, even without a switch, so
                // the next commit compares against what was saved.
                _initSelectedLang = _selectedLang;
                _initUsePCDefault = _usePCDefault;

            }
        }

        /// <summary>
        /// Called with the new culture name before the LanguageChanged event is raised.
        /// </summary>
        protected abstract void DoSetLanguage(string langID);


    }
}
