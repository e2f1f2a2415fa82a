using EVTARA.FIT.Logging;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// The logger that controls use for exceptions they catch; the program sets it at start-up.
    /// </summary>
    public static class ExceptionUtils
    {
        public static ILogger ExceptionLogger { get; set; }
    }
}
