/*
 * Extends the remote handled args for message boxes. Message, PossibleResponses and MessageBoxType
 * are copied once at construction, while Response reads and writes the wrapped MessageBoxEventArgs
 * so that a reply set through a proxy reaches the original.
 */
namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// Subtituted in place of MessageBoxEventArgs when communicating across the remoting boundary.
    /// </summary>
    public class RemoteMessageBoxEventArgs : RemoteHandledEventArgs
    {
        MessageBoxEventArgs _args;

        /// <summary>
        /// Passing args to the base as well makes Handled and Response act on the same object.
        /// </summary>
        public RemoteMessageBoxEventArgs(MessageBoxEventArgs args) : base(args)
        {
            _args = args;
            Message = args.Message;
            PossibleResponses = args.PossibleResponses;
            MessageBoxType = args.MessageBoxType;
        }

        public MessageBoxResponse PossibleResponses { get; private set; }

        public MessageBoxResponse Response
        {
            get
            {
                return _args.Response;
            }
            set
            {
                _args.Response = value;
            }
        }

        public MessageBoxType MessageBoxType { get; private set; }
        public string Message { get; private set; }
    }


}
