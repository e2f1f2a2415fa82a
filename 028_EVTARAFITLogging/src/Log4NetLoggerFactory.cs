/*
 * Wraps log4net loggers in Log4NetLogWrapper. A named logger comes from the repository of this
 * assembly; a type's logger comes from the repository LogManager picks for that type.
 */
using System;
using log4net;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// <see cref="ILoggerFactory"/> over log4net's <see cref="LogManager"/>.
    /// </summary>
    public class Log4NetLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string name)
        {
            return new Log4NetLogWrapper(LogManager.GetLogger(typeof(Log4NetLoggerFactory).Assembly, name).Logger);
        }

        public ILogger CreateLogger(Type type)
        {
            return new Log4NetLogWrapper(LogManager.GetLogger(type).Logger);
        }
    }
}
