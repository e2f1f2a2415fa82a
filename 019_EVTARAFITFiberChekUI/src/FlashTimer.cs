/*
 * Drives an on/off flashing state on the dispatcher thread, flipping On at each timer tick and
 * passing every new state to the Flash subscribers. Start reports the initial state at once, waits
 * initialDelay for the first tick, then switches to the regular interval, and the timer stops
 * itself after maxTickCount ticks.
 */
using System;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI
{
    public class FlashTimer : IFlashTimer
    {
        private DispatcherTimer _timer;
        private MultiCastWeakDelegate _handlers;
        private int _curTickCount;
        private int _maxTickCount;
        private int _intervalMS;

        public FlashTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += timer_Tick;
            _handlers = new MultiCastWeakDelegate();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            On = !On;
            ++_curTickCount;
            // Example: Start(500, 3, true, 100) reports true at once, then false at about 100 ms,
            // true at 600 and false at 1100, and stops there.
            if (_curTickCount >= _maxTickCount)
            {
                _timer.Stop();
            }
            else if (_curTickCount == 1)
            {
                // Only the first tick waits initialDelay; later ticks come every intervalMS. With
                // maxTickCount 1 the timer stops before reaching this branch, so the interval is
                // never switched.
                _timer.Interval = TimeSpan.FromMilliseconds(_intervalMS);
            }
            // Runs after Stop, so the last toggle is still reported.
            _handlers.DynamicInvoke(On);
        }

        #region IFlashTimer interface members

        public event Action<bool> Flash
        {
            add { _handlers += value; }
            remove { _handlers -= value; }
        }

        public bool On
        {
            get;
            private set;
        }

        public void Start(int intervalMS, int maxTickCount, bool initialState)
        {
            // With no separate delay given, the first tick also waits intervalMS.
            Start(intervalMS, maxTickCount, initialState, intervalMS);
        }

        public void Start(int intervalMS, int maxTickCount, bool initialState, int initialDelay)
        {
            // Stopping first lets a second Start restart a running sequence from a zero count.
            _timer.Stop();
            _timer.Interval = TimeSpan.FromMilliseconds(initialDelay);
            _intervalMS = intervalMS;
            _curTickCount = 0;
            _maxTickCount = maxTickCount;
            On = initialState;
            _handlers.DynamicInvoke(On);
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public int CurrentTickCount
        {
            get { return _curTickCount; }
        }

        public int MaxTickCount
        {
            get { return _maxTickCount; }
        }

        #endregion
    }
}
