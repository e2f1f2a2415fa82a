/*
 * Adapts a log4net core logger to the program's ILogger. Every level-named method goes through one
 * of two private helpers: Write takes a message object and an optional exception, and WriteFormat
 * takes a format string and its arguments. Both pass this wrapper's type to log4net as the caller
 * boundary.
 */
using System;
using System.Globalization;
using log4net.Core;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// <see cref="ILogger"/> over a log4net logger. FineTrace writes at <see cref="Level.Finest"/>,
    /// Trace at <see cref="Level.Trace"/>, the others at the log4net level of the same name.
    /// </summary>
    public class Log4NetLogWrapper : ILogger
    {
        /// <summary>
        /// Given to log4net as the stack boundary, so the frame just above this type becomes the
        /// caller and location info names the code that called the wrapper.
        /// </summary>
        private static readonly Type _declaringType = typeof(Log4NetLogWrapper);
        private readonly log4net.Core.ILogger _logger;

        public Log4NetLogWrapper(log4net.Core.ILogger logger)
        {
            _logger = logger;
        }

        public string Name
        {
            get { return _logger.Name; }
        }

        /// <summary>
        /// Each check asks about the same log4net level its methods write at, so the check and the
        /// write for a level agree.
        /// </summary>
        public bool IsFineTraceEnabled { get { return _logger.IsEnabledFor(Level.Finest); } }
        public bool IsTraceEnabled { get { return _logger.IsEnabledFor(Level.Trace); } }
        public bool IsDebugEnabled { get { return _logger.IsEnabledFor(Level.Debug); } }
        public bool IsInfoEnabled { get { return _logger.IsEnabledFor(Level.Info); } }
        public bool IsWarnEnabled { get { return _logger.IsEnabledFor(Level.Warn); } }
        public bool IsErrorEnabled { get { return _logger.IsEnabledFor(Level.Error); } }
        public bool IsFatalEnabled { get { return _logger.IsEnabledFor(Level.Fatal); } }

        private void Write(Level level, object message, Exception exception)
        {
            // No enabled check is made here; log4net's Log decides. The message object is passed
            // on unchanged.
            _logger.Log(_declaringType, level, message, exception);
        }

        private void WriteFormat(Level level, string format, object[] args)
        {
            // Checked first, so a disabled level costs no string.Format call and no ToString on
            // the arguments.
            if (!_logger.IsEnabledFor(level))
            {
                return;
            }
            // With null or no arguments the format is logged verbatim, so text holding braces
            // never reaches string.Format. Otherwise the invariant culture is used: "took {0} s"
            // with 1.5 gives "took 1.5 s" under any thread culture.
            string message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            // The exception is null on this path, because the format overloads take none.
            _logger.Log(_declaringType, level, message, null);
        }

        public void FineTrace(object message) { Write(Level.Finest, message, null); }
        public void FineTrace(string message, Exception exception) { Write(Level.Finest, message, exception); }
        public void FineTrace(string format, params object[] args) { WriteFormat(Level.Finest, format, args); }

        public void Trace(object message) { Write(Level.Trace, message, null); }
        public void Trace(string message, Exception exception) { Write(Level.Trace, message, exception); }
        public void Trace(string format, params object[] args) { WriteFormat(Level.Trace, format, args); }

        public void Debug(object message) { Write(Level.Debug, message, null); }
        public void Debug(string message, Exception exception) { Write(Level.Debug, message, exception); }
        public void Debug(string format, params object[] args) { WriteFormat(Level.Debug, format, args); }
        /// <summary>
        /// Each *Format method makes the same call as the matching params overload.
        /// </summary>
        public void DebugFormat(string format, params object[] args) { WriteFormat(Level.Debug, format, args); }

        public void Info(object message) { Write(Level.Info, message, null); }
        public void Info(string message, Exception exception) { Write(Level.Info, message, exception); }
        public void Info(string format, params object[] args) { WriteFormat(Level.Info, format, args); }
        public void InfoFormat(string format, params object[] args) { WriteFormat(Level.Info, format, args); }

        public void Warn(object message) { Write(Level.Warn, message, null); }
        public void Warn(string message, Exception exception) { Write(Level.Warn, message, exception); }
        public void Warn(string format, params object[] args) { WriteFormat(Level.Warn, format, args); }
        public void WarnFormat(string format, params object[] args) { WriteFormat(Level.Warn, format, args); }

        public void Error(object message) { Write(Level.Error, message, null); }
        public void Error(string message, Exception exception) { Write(Level.Error, message, exception); }
        public void Error(string format, params object[] args) { WriteFormat(Level.Error, format, args); }
        public void ErrorFormat(string format, params object[] args) { WriteFormat(Level.Error, format, args); }

        public void Fatal(object message) { Write(Level.Fatal, message, null); }
        public void Fatal(string message, Exception exception) { Write(Level.Fatal, message, exception); }
        public void Fatal(string format, params object[] args) { WriteFormat(Level.Fatal, format, args); }
    }
}
