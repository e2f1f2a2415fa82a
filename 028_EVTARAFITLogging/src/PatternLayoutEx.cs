using log4net.Layout;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// The pattern layout the log viewer renders its columns with; the patterns it is given
    /// (%date, %level, %message, %type, %method, %line, %exception, %logger, %thread) are
    /// log4net's own conversions.
    /// </summary>
    public class PatternLayoutEx : PatternLayout
    {
        public PatternLayoutEx()
        {
        }

        public PatternLayoutEx(string pattern)
            : base(pattern)
        {
        }
    }
}
