using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// A named logger. Messages with arguments are formatted with <see cref="string.Format(string, object[])"/>
    /// only when the level is enabled; a message without arguments is written as it is.
    /// </summary>
    public interface ILogger
    {
        /// <summary>The logger's name (the type name or the name given to the factory).</summary>
        string Name { get; }

        bool IsFineTraceEnabled { get; }
        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        void FineTrace(object message);
        void FineTrace(string message, Exception exception);
        void FineTrace(string format, params object[] args);

        void Trace(object message);
        void Trace(string message, Exception exception);
        void Trace(string format, params object[] args);

        void Debug(object message);
        void Debug(string message, Exception exception);
        void Debug(string format, params object[] args);
        void DebugFormat(string format, params object[] args);

        void Info(object message);
        void Info(string message, Exception exception);
        void Info(string format, params object[] args);
        void InfoFormat(string format, params object[] args);

        void Warn(object message);
        void Warn(string message, Exception exception);
        void Warn(string format, params object[] args);
        void WarnFormat(string format, params object[] args);

        void Error(object message);
        void Error(string message, Exception exception);
        void Error(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);

        void Fatal(object message);
        void Fatal(string message, Exception exception);
        void Fatal(string format, params object[] args);
    }
}
