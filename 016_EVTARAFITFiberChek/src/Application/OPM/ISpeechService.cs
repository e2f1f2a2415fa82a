using System.Collections.Generic;
using System.ComponentModel;
using cat = EVTARA.FIT.Applications.Commanding;
using spk = EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
	/// <summary>
	/// Interface to a voice synthesis service for OPMs.
	/// </summary>
	public interface ISpeechService : spk.ISelector<string>, INotifyPropertyChanged
	{
		/// <summary>
		/// Voice names the synthesizer can use.
		/// </summary>
		IEnumerable<string> AvailableVoices { get; }
		string SelectedVoice { get; }
		cat.ICATCommand<string> SetSelectedVoice { get; }

		/// <summary>
		/// Speaks the given text with the selected voice.
		/// </summary>
		cat.ICATCommand<string> SpeakText { get; }
	}
}
