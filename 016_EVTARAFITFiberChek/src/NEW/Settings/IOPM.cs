/*
 * Writable OPM settings: where log and import files go and what they are named, auto-logging, and
 * speech. It keeps the same millisecond timing values as the config version, which can only be
 * read.
 */
using System;
using System.Collections.ObjectModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IOPM : INotifySettingChanged, ITreeSettingsNode
    {
        string LogFileDir { get; set; }

        string LogFileBaseName { get; set; }

        string ImportFileDir { get; set; }

        string ImportFileBaseName { get; set; }

        bool IsAutoLoggingEnabled { get; set; }

        /// <summary>
        /// The interval used while IsAutoLoggingEnabled is true. The options a user is offered come
        /// from AvailableAutoLogIntervals.
        /// </summary>
        TimeSpan AutoLoggingInterval { get; set; }

        bool IsSpeechEnabled { get; set; }

        string SelectedVoice { get; set; }

        /// <summary>
        /// This is an ObservableCollection, unlike the ReadOnlyCollection in the config IOPM, so
        /// callers can add or remove intervals and watch the changes.
        /// </summary>
        ObservableCollection<TimeSpan> AvailableAutoLogIntervals { get; }

        int BriefButtonPressDurMS { get; }

        int ButtonHoldDurMS { get; }

        int RequestReadingIntervalMS { get; }

        int PauseReadingDurMS { get; }
    }
}
