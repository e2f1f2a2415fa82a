/*
 * Exposes the base language setup through the ILanguageOptions interface, with explicit members
 * that forward to the base class. Loading a language means loading its translation tables. Each
 * interface setter records the call with AutomationUstats before it changes the base value. The
 * list of available languages is wrapped in an immutable array on first read, and later reads
 * return that same instance.
 */
using System.ComponentModel;
using System.Globalization;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Events;


namespace EVTARA.FIT.FiberChek.UI.Setup {

	public class LanguageSetup : LanguageSetupBase, ILanguageOptions, INotifyPropertyChanged {

		#region Ctor & Init

		public LanguageSetup(IEventScope eventScope, ILoggerFactory loggerFactory,
				IFCProUISettings uiSettings, IRuntimePropertyScope runtimeProperties) :
			base(eventScope, loggerFactory, uiSettings, runtimeProperties) {
		}

		#endregion


		#region Protected Methods

		protected override void DoSetLanguage(string langID) {
			TranslationTables.LoadLanguage(langID);
		}

		#endregion


		#region ILanguageOptions Members

		IImmutableArray<CultureInfo>
        ILanguageOptions.AvailableLanguages {
			get {
				// The wrapper is created once from Languages and then reused, so it reflects
				// Languages as it was on the first read.
				if (_immutableLangs == null) {
					_immutableLangs =
						new ImmutableArray<CultureInfo>(Languages);
				}
				return _immutableLangs;
			}
		}

		CultureInfo ILanguageOptions.SelectedLanguage {
			get { return SelectedLanguage; }
			set {
				// The call is recorded before the change, so it is counted even if the base setter
				// then fails.
				AutomationUstats.RecordAPICall(value);
				SelectedLanguage = value; 
			}
		}

		bool ILanguageOptions.UsePCsLanguage {
			get { return UsePCDefault; }
			set {
				AutomationUstats.RecordAPICall(value);
				UsePCDefault = value; 
			}
		}

		void ILanguageOptions.CommitChanges() {
			CommitChanges();
		}

		#endregion


		#region Private Fields

		private IImmutableArray<CultureInfo> _immutableLangs;

		#endregion

	}

}
