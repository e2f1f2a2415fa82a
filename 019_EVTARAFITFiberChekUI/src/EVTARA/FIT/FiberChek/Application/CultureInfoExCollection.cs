/*
 * Builds the read-only list of language choices: one entry per available UI culture plus a final
 * entry flagged as the PC default, and tracks which one is selected. The constructor resolves the
 * saved culture name from the UI settings to the closest entry, rewrites the stored name when it
 * is invalid or only approximate, and subscribes to every entry. When an entry becomes selected,
 * the handler deselects the previous one, writes the choice back to the settings (an empty string
 * for the PC default) and raises SelectedCulture and LanguageChanged notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Application
{
    public class CultureInfoExCollection : System.Collections.ObjectModel.ReadOnlyCollection<CultureInfoEx>,
                                           INotifyPropertyChanged
    {
        private CultureInfoEx _selected;
        private CultureInfoEx _PCDefault;
        private IFCProUISettings _uiSettings;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            var temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler LanguageChanged;

        private void NotifyLanguageChanged()
        {
            var temp = LanguageChanged;
            if (temp != null)
                temp(this, EventArgs.Empty);
        }

        public CultureInfoExCollection(IEnumerable<CultureInfo> availableUICultures, CultureInfo pcDefault,
                                       IFCProUISettings uiSettings)
            : base(new List<CultureInfoEx>())
        {
            // The PC-default entry is created here but appended only after the lookups below, so
            // FindClosestMatch cannot return it during construction.
            _PCDefault = new CultureInfoEx(pcDefault.Name, true);
            _uiSettings = uiSettings;
            Items.AddRange(availableUICultures.Select(c => new CultureInfoEx(c.Name)).ToList());

            // An empty or missing saved name means the user chose the PC default; the PC culture
            // then goes through the same closest-match search.
            var hasNoSavedLanguage = string.IsNullOrEmpty(uiSettings.Culture);
            CultureInfo savedLanguage=null;
            if (hasNoSavedLanguage )
            {
                savedLanguage=pcDefault ;
            }
            else
            {
                try
                {
                    // An unparsable name leaves savedLanguage null, which FindClosestMatch turns
                    // into null and so into the en-US fallback below.
                    savedLanguage = new CultureInfo(uiSettings.Culture);
                }
                catch (ArgumentException)
                {
                    //user saved an invalid language name
                }
            }
            
            var savedEx = FindClosestMatch(savedLanguage);
            

            if(savedEx ==null)
            {
                //reset to en-US if the saved language is invalid
                uiSettings.Culture = "en-US";
                // Single throws unless exactly one available culture is named en-US.
                _selected = Items.Where(c => c.Name == "en-US").Single();
            }
            
            else
            {
                //user selected to use the sys default
                if(hasNoSavedLanguage && savedEx.Name ==_PCDefault.Name)
                {
                    // Only an exact name match selects the flagged entry; if the PC culture
                    // matched approximately, e.g. de-AT to de-DE, the ordinary de-DE entry is
                    // selected instead.
                    _selected = _PCDefault;
                }
                else
                {
                    _selected = savedEx;
                }

                //store the valid culture name if the saved one only matched approximately
                if(!hasNoSavedLanguage && savedEx.Name!=uiSettings.Culture)
                {
                    // Example: saved "fr-CA" with only fr-FR available fails the exact-name
                    // lookup, matches by parent "fr", and the setting is rewritten to fr-FR.
                    uiSettings.Culture = savedEx.Name;
                }
            }
            Items.Add(_PCDefault);
            // Setting IsSelected here reaches no handler, because the subscriptions are added only
            // afterwards.
            _selected.IsSelected = true;
            foreach (var cultureInfoEx in Items)
            {
                cultureInfoEx.PropertyChanged += cultureInfoEx_PropertyChanged;
            }
        }


        /// <summary>
        /// Neutral cultures such as "fr" match entries whose parent is "fr"; specific cultures
        /// match by exact name; if that finds nothing, any entry sharing the culture's parent is
        /// tried. LastOrDefault takes the last match in list order.
        /// </summary>
        public CultureInfoEx FindClosestMatch(CultureInfo culture)

        {
            CultureInfoEx result = null;
            if (culture == null) return null;

            if (culture.IsNeutralCulture)
                result = Items.Where(c => c.Parent.Name == culture.Name).LastOrDefault();
            else if (culture != CultureInfo.InvariantCulture)
                result = Items.Where(c => c.Name == culture.Name).LastOrDefault();
            if (result == null)
                result = Items.Where((c) => c.Parent.Name == culture.Parent.Name).LastOrDefault();

            return result;
        }

        private void cultureInfoEx_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to true are handled; deselecting the previous entry re-enters this
            // handler with false and is ignored.
            if (e.PropertyName == "IsSelected" && ((CultureInfoEx) sender).IsSelected)
            {
                if (_selected != null)
                {
                    _selected.IsSelected = false;
                }
                _selected = (CultureInfoEx) sender;

                //=====persist the choice
                if (_selected.IsPCDefault)
                {
                    // The PC default is stored as an empty name, which the constructor reads back
                    // as having no saved language.
                    _uiSettings.Culture = string.Empty;
                }
                else
                {
                    _uiSettings.Culture = _selected.Name;
                }
                NotifyPropertyChanged("SelectedCulture");
                NotifyLanguageChanged();

            }
        }

        public CultureInfoEx SelectedCulture
        {
            get
            {
                return _selected;
            }
        }

    }
}
