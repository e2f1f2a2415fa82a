using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation
{
    /// <summary>
    /// Provides data for events relating to the custom message boxes that FiberChek PRO shows to the user.
    /// </summary>
    public class MessageBoxEventArgs : HandledEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the MessageBoxEventArgs class with the specified message text, 
        /// set of possible responses, and message box type.
        /// </summary>
        /// <param name="message">The message text of the message box.</param>
        /// <param name="possibleResponses">The set of possible responses that can be given by the user.</param>
        /// <param name="messageBoxType">The message box type.</param>
        public MessageBoxEventArgs(string message, MessageBoxResponse possibleResponses, MessageBoxType messageBoxType)
        {
            // The message box data is fixed at construction; only Response and Handled are meant
            // for the handler to change.
            this.Message = message;
            this.PossibleResponses = possibleResponses;
            // Yes is the default answer; a handler that sets Handled without choosing a Response
            // answers Yes, even if Yes is not among PossibleResponses.
            this.Response = MessageBoxResponse.Yes;
            this.MessageBoxType = messageBoxType;
        }

        /// <summary>
        /// Gets the set of possible responses that can be given by the user.
        /// </summary>
        public MessageBoxResponse PossibleResponses { get; private set; }

        /// <summary>
        /// Gets and sets a specific response that should be given by this automation tool.
        /// </summary>
        public MessageBoxResponse Response { get; set; }

        /// <summary>
        /// Gets the message box type.
        /// </summary>
        public MessageBoxType MessageBoxType { get; private set; }

        /// <summary>
        /// Gets the message text.
        /// </summary>
        public string Message { get; private set; }
    }
}
