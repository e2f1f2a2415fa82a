using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// An <see cref="ILogger"/> that writes nothing and has every level disabled; the default of
    /// classes that were given no logger.
    /// </summary>
    public class NullLogger : ILogger
    {
        /// <summary>
        /// Empty rather than null, so code that uses the name needs no null check.
        /// </summary>
        public string Name { get { return string.Empty; } }

        /// <summary>
        /// All checks are false, so callers that guard costly message building with them skip it
        /// entirely.
        /// </summary>
        public bool IsFineTraceEnabled { get { return false; } }
        public bool IsTraceEnabled { get { return false; } }
        public bool IsDebugEnabled { get { return false; } }
        public bool IsInfoEnabled { get { return false; } }
        public bool IsWarnEnabled { get { return false; } }
        public bool IsErrorEnabled { get { return false; } }
        public bool IsFatalEnabled { get { return false; } }

        /// <summary>
        /// Every argument is ignored, including null messages or a malformed format string, so none
        /// of these calls can throw.
        /// </summary>
        public void FineTrace(object message) { }
        public void FineTrace(string message, Exception exception) { }
        public void FineTrace(string format, params object[] args) { }
        public void Trace(object message) { }
        public void Trace(string message, Exception exception) { }
        public void Trace(string format, params object[] args) { }
        public void Debug(object message) { }
        public void Debug(string message, Exception exception) { }
        public void Debug(string format, params object[] args) { }
        public void DebugFormat(string format, params object[] args) { }
        public void Info(object message) { }
        public void Info(string message, Exception exception) { }
        public void Info(string format, params object[] args) { }
        public void InfoFormat(string format, params object[] args) { }
        public void Warn(object message) { }
        public void Warn(string message, Exception exception) { }
        public void Warn(string format, params object[] args) { }
        public void WarnFormat(string format, params object[] args) { }
        public void Error(object message) { }
        public void Error(string message, Exception exception) { }
        public void Error(string format, params object[] args) { }
        public void ErrorFormat(string format, params object[] args) { }
        public void Fatal(object message) { }
        public void Fatal(string message, Exception exception) { }
        public void Fatal(string format, params object[] args) { }
    }
}
