using System.Collections.Generic;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// The replies to a command that the device answers in several parts, collected until the
    /// completion echo came back (see SCFGenericDevice2.SendAndReceiveMultiPart).
    /// </summary>
    public class SCFMultiPartResponse
    {
        public SCFMultiPartResponse()
        {
            Responses = new List<SCFStringMessage>();
        }

        public string SendCmd { get; set; }
        public string ReceiveCmd { get; set; }
        public string CompletionEcho { get; set; }
        public int TimeOut { get; set; }
        public bool TimedOut { get; set; }
        public List<SCFStringMessage> Responses { get; private set; }
    }
}
