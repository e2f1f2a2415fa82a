/*
 * Language settings: the available cultures, the selected culture, and a flag for using the PC's
 * language, all observable. CommitChanges is hidden from editors.
 */
using System.ComponentModel;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.Automation
{
	public interface ILanguageOptions : INotifyPropertyChanged
	{
		IImmutableArray<CultureInfo> AvailableLanguages { get; }

		[ObservableProperty]
		CultureInfo SelectedLanguage { get; set; }

		[ObservableProperty]
		bool UsePCsLanguage { get; set; }

		[EditorBrowsable( EditorBrowsableState.Never )]
		void CommitChanges();
	}
}
