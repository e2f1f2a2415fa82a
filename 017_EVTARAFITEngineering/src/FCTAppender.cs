/*
 * log4net appender that hands every appended logging event to subscribers of LoggingEventReceived;
 * it keeps nothing, so with no subscribers an event is simply dropped.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Core;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Engineering
{
    public class FCTAppender : AppenderSkeleton
    {
        public event EventHandler45<LoggingEvent> LoggingEventReceived;

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (LoggingEventReceived != null)
            {
                LoggingEventReceived(this, loggingEvent);
            }
        }
    }
}
