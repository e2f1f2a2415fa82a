namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// <para>An interface to a message box service that lets an application create and present
    /// informational, warning, or error messages.</para>
    /// </summary>
    /// 
    /// <remarks>
    /// <para>The developer provides an implementation of this interface that calls into the
    /// application's message box implementation.</para>
    /// </remarks>
    public interface IMessageBoxService
    {
        /// <summary>
        /// <para>Attempts to show a message box to the user.</para>
        /// </summary>
        /// 
        /// <param name="message">
        /// <para>The message to display</para>
        /// </param>
        /// 
        /// <param name="caption">
        /// <para>The message box caption.</para>
        /// </param>
        /// 
        /// <param name="possibleResponses">
        /// <para>Specifies which responses are allowed and optionally sets a default response.</para>
        /// </param>
        /// 
        /// <param name="messageBoxType">
        /// <para>Specifies the message box type, imprinting an icon that indicates Information, Warning, or Error.</para>
        /// </param>
        MessageBoxResponse Show(string message, string caption, MessageBoxResponse possibleResponses, MessageBoxType messageBoxType);
    }
}
