/*
 * Read-only OPM settings: the auto-log intervals on offer and timing values in milliseconds for
 * button presses and readings.
 */
using System;
using System.Collections.ObjectModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Config
{
    public interface IOPM : INotifySettingChanged, ITreeSettingsNode
    {
        ReadOnlyCollection<TimeSpan> AvailableAutoLogIntervals { get; }

        int BriefButtonPressDurMS { get; }

        int ButtonHoldDurMS { get; }

        int RequestReadingIntervalMS { get; }

        int PauseReadingDurMS { get; }
    }
}
