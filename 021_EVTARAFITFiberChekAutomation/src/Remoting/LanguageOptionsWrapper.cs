/*
 * Forwards language settings to a remote ILanguageOptions, passing each new value to
 * AutomationUtils.APICall before assigning it remotely. The list of available languages is fetched
 * once and then served from the cache. Subscribing to PropertyChanged throws, because it is not
 * supported remotely.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    class LanguageOptionsWrapper : Wrapper<ILanguageOptions>, ILanguageOptions
    {
        IImmutableArray<CultureInfo> _availableLanguages;

        public LanguageOptionsWrapper(ILanguageOptions remote)
            : base(remote)
        {
        }

        public IImmutableArray<CultureInfo> AvailableLanguages
        {
            get
            {
                // A null result from the remote is not cached, so the remote is asked again on the
                // next read.
                if (_availableLanguages == null)
                    _availableLanguages = _remote.AvailableLanguages;
                return _availableLanguages;
            }
        }

        public CultureInfo SelectedLanguage
        {
            get { return _remote.SelectedLanguage; }
            set
            {
                AutomationUtils.APICall(value);
                _remote.SelectedLanguage = value;
            }
        }

        public bool UsePCsLanguage
        {
            get { return _remote.UsePCsLanguage; }
            set
            {
                AutomationUtils.APICall(value);
                _remote.UsePCsLanguage = value;
            }
        }

        /// <summary>
        /// Forwarded without an APICall report, unlike the two setters.
        /// </summary>
        public void CommitChanges()
        {
            _remote.CommitChanges();
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }
    }
}
