/*
 * Extends CultureInfo with a selection state that raises PropertyChanged, a flag marking the entry
 * that stands for the PC's own default language, and a display name taken from the translation
 * tables where one exists. The flag changes identity: GetHashCode inverts the base hash, and
 * Equals compares hash codes only, so a flagged entry never equals an unflagged one of the same
 * culture.
 */
using System.ComponentModel;
using System.Globalization;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application
{
    public class CultureInfoEx : CultureInfo, INotifyPropertyChanged
    {
        private bool isPCDefault;
        public event PropertyChangedEventHandler PropertyChanged;

        private bool m_isSeletected;

        private void NotifyPropertyChanged(string propertyName)
        {
            var temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName));
        }


        public CultureInfoEx(string name) : base(name)
        {

        }

        public CultureInfoEx(string name, bool isPCDefault) : this(name)
        {
            this.isPCDefault = isPCDefault;
        }

        public bool IsPCDefault
        {
            get { return isPCDefault; }
        }


        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (isPCDefault)
                hash = ~hash;
            return hash;
        }

        public override bool Equals(object value)
        {
            // Accepts any CultureInfo, not only CultureInfoEx, so a plain CultureInfo matches the
            // unflagged entry of its culture but not the flagged one.
            return value != null
                   && typeof (CultureInfo).IsAssignableFrom(value.GetType())
                   && value.GetHashCode() == GetHashCode();
        }

        public bool IsSelected
        {
            get { return m_isSeletected; }
            set
            {
                if (m_isSeletected != value)
                {
                    m_isSeletected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }


        public override string NativeName
        {
            get
            {

                // The flagged entry shows the translated DefaultLanguage text whatever its
                // culture; others prefer a translation keyed by culture name, e.g. "fr-FR", then
                // fall back to the framework's native name.
                if (isPCDefault)
                    return TranslationTables.Lookup("DefaultLanguage");

                if (TranslationTables.ContainsKey(Name))
                    return TranslationTables.Lookup(Name);

                return base.NativeName;
            }
        }
    }
}
