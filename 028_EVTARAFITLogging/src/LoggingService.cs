using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Static access to the loggers of the log4net repository configured by the program
    /// (XmlConfigurator), for classes that have no <see cref="ILoggerFactory"/> at hand.
    /// </summary>
    public static class LoggingService
    {
        private static readonly ILoggerFactory _factory = new Log4NetLoggerFactory();

        public static ILogger GetLogger(Type type)
        {
            return _factory.CreateLogger(type);
        }

        public static ILogger GetLogger(string name)
        {
            return _factory.CreateLogger(name);
        }
    }
}
