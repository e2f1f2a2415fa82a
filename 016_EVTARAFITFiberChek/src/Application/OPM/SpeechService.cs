/*
 * Speaks text through the SAPI voice object and lets the user choose one of the installed voices.
 * The constructor enumerates the voices once into a dictionary keyed by description, and both
 * commands are enabled only if at least one voice was found. The same voice list and selection are
 * exposed twice, as the speech service and as a string selector, and both views are backed by the
 * same fields.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using SpeechLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class SpeechService : ISpeechService,ISelector<String>, INotifyPropertyChanged
    {
        private IDictionary<String, SpObjectToken> _voices;
        private ReadOnlyObservableCollection<String> _availableItems;
        private SpVoice _speaker;
        private CATActionCommand<String> _speakTextCmd;
        private ObservableProperty<String> _selectedVoice;
        private CATActionCommand<String> _setSelectedVoiceCmd;
        private ILogger Logger;
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// Ctor
        public SpeechService(ILoggerFactory loggerFactory)
        {
            Logger = loggerFactory.CreateLogger(GetType().Name);
            _voices = new Dictionary<string, SpObjectToken>();
            _speaker = new SpVoice();

            // Dictionary.Add throws if two installed voices share a description, so construction
            // fails in that case.
            foreach (SpObjectToken v in _speaker.GetVoices("", ""))
            {
                _voices.Add(v.GetDescription(), v);
            }
            // This list is a snapshot, so voices installed later are not listed.
            _availableItems = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(_voices.Keys));

            _selectedVoice = new ObservableProperty<string>(this, "SelectedVoice", NotifyPropertyChanged);
            _setSelectedVoiceCmd = new CATActionCommand<string>(this, "SetSelectedVoice", SetSelectedVoiceImpl);
            _setSelectedVoiceCmd.CanExecuteStrategy.BaseValue = _voices.Count > 0;

            _speakTextCmd = new CATActionCommand<string>(this, "SpeakText", SpeakTextImpl);
            _speakTextCmd.CanExecuteStrategy.BaseValue = _voices.Count > 0;
        }
        public IEnumerable<String> AvailableVoices
        {
            get { return _voices.Keys; }
        }
        public String SelectedVoice
        {
            get { return _selectedVoice.Value; }
        }
        public ICATCommand<String> SetSelectedVoice
        {
            get { return _setSelectedVoiceCmd; }
        }
        public ICATCommand<String> SpeakText
        {
            get { return _speakTextCmd; }
        }

        /// <summary>
        /// Speech runs on a thread-pool thread so the caller does not wait. The purge flag discards
        /// any text still being spoken or queued, so a new request replaces the old one. Failures
        /// are logged and not rethrown.
        /// </summary>
        private void SpeakTextImpl(String text)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    _speaker.Speak(text, SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);
                }
                catch (Exception x)
                {
                    Logger.Error("Error speaking text.", x);
                }
            });
        }

        /// <summary>
        /// Names not in the dictionary are ignored, and the current voice and SelectedVoice stay
        /// unchanged. The voice is set on the speaker before SelectedVoice changes.
        /// </summary>
        private void SetSelectedVoiceImpl(String voice)
        {
            if (_voices.ContainsKey(voice))
            {
                _speaker.Voice = _voices[voice];
                _selectedVoice.Value = voice;
            }
        }

        String ISelector<string>.SelectedItem { get { return _selectedVoice.Value; } }
        ICATCommand<string> ISelector<string>.SetSelectedItem { get { return _setSelectedVoiceCmd; } }
        ReadOnlyObservableCollection<string> ISelector<string>.AvailableItems { get { return _availableItems; } }
    }
}
