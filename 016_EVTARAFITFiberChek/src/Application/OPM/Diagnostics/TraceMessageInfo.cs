/*
 * Holds one traced byte message: its type, its text form, its direction and channel, and when it
 * was created.
 */
using System;
using System.Diagnostics;

namespace EVTARA.FIT.FiberChek.Application.OPM.Diagnostics
{
    public class TraceMessageInfo
    {
        public TraceMessageInfo()
        { }

        public TraceMessageInfo(string msgType, string message, bool isOutgoing, bool isBluetooth)
        {
            this.Timestamp = DateTime.Now - _StartTime;
            this.MessageType = msgType;
            this.Message = message;
            this.IsOutgoing = isOutgoing;
            this.IsBluetooth = isBluetooth;
        }

        public TimeSpan Timestamp { get; private set; }
        public String Message { get; private set; }
        public String MessageType { get; private set; }
        public bool IsOutgoing { get; private set; }
        public bool IsBluetooth { get; private set; }

        /// <summary>
        /// Captured once, so each Timestamp is the time elapsed since the process started rather
        /// than a wall-clock time.
        /// </summary>
        private static DateTime _StartTime = Process.GetCurrentProcess().StartTime;
    }
}
