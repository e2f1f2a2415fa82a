namespace EVTARA.FIT.Applications
{

    /// <summary>
    /// <para>An extended interface to a message box service that lets an application create and present
    /// informational, warning, or error messages and gives the user the opportunity to choose not to show the
    /// message again in the future.</para>
    /// </summary>
    /// 
    /// <remarks>
    /// <para>The developer provides an implementation of this interface that calls into the
    /// application's message box whose message box window has a "Don't show this again" checkbox.</para>
    /// 
    /// <para>If the user chooses not to use the message box in the future and the implementation of the
    /// <see cref="IMessageBoxServiceEx.Show"/> method remembers that preference, the feature can be restored to its default setting.</para>
    /// </remarks>
    public interface IMessageBoxServiceEx : IMessageBoxService
    {

        /// <summary>
        /// <para>Attempts to show a message box to the user that supports the "don't show this again..." functionality.</para>
        /// </summary>
        /// 
        /// <param name="message">
        /// <para>The message to display.</para>
        /// </param>
        /// 
        /// <param name="caption">
        /// <para>The message box caption.</para>
        /// </param>
        /// 
        /// <param name="doNotShowAgainText">
        /// <para>The text that should appear next to the message box's "don't show this again..." checkbox. 
        /// If the text is not supported or recognized by the implementation of the <see cref="IMessageBoxServiceEx.Show"/>
        /// method, the method will display the message anyway.</para>
        /// </param>
        /// 
        /// <param name="doNotShowAgain">
        /// <para>As input, if true, indicates the message was previously selected not to be shown again (in which case
        /// this method should behave in a "silent" manner and return immediately.) As output, if <paramref name="doNotShowAgain"/>
        /// was true upon entry or if the user checked the "don't show this again..." checkbox when the message box was shown,
        /// then <paramref name="doNotShowAgain"/> will be true on return.</para>
        /// </param>
        /// 
        /// <param name="possibleResponses">
        /// <para>Specifies which responses are allowed and optionally sets a default response</para>
        /// </param>
        MessageBoxResponse Show(string message, string caption, string doNotShowAgainText, ref bool doNotShowAgain, MessageBoxResponse possibleResponses);
    }
}
