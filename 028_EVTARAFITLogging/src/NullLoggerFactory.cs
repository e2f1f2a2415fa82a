using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// An <see cref="ILoggerFactory"/> that hands out <see cref="NullLogger"/>s.
    /// </summary>
    public class NullLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string name)
        {
            return new NullLogger();
        }

        public ILogger CreateLogger(Type type)
        {
            return new NullLogger();
        }
    }
}
