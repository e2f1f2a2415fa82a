/*
 * Timer contract that raises Flash with a boolean state, counts ticks against a maximum, and can
 * start with an initial state and optional initial delay.
 */
using System;

namespace EVTARA.FIT.FiberChek.UI
{
    public interface IFlashTimer
    {
        event Action<bool> Flash;
        bool On { get; }
        int CurrentTickCount { get; }
        int MaxTickCount { get; }
        void Start(int intervalMS, int maxTickCount, bool initialState);
        void Start(int intervalMS, int maxTickCount, bool initialState, int initialDelay);
        void Stop();
    }
}
