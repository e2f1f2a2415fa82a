using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Hands out named loggers; registered in the container so that classes get their logger injected.
    /// </summary>
    public interface ILoggerFactory
    {
        ILogger CreateLogger(string name);
        ILogger CreateLogger(Type type);
    }
}
