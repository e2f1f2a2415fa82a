/*
 * Serializable record of a command, its argument, a response string, a timeout and two flags, with
 * no logic of its own.
 */
namespace EVTARA.FIT.SmartClassFiber
{
    [System.Serializable]
    public class SCFCmdResponse
    {
        public string Cmd { get; set; }
        public string Arg { get; set; }
        public string Response { get; set; }
        public int TimeOut { get; set; }
        public bool TimedOut { get; set; }
        public bool CmdError { get; set; }
    }
}
