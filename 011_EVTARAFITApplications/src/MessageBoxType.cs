namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// The style of message box shown. The other names are aliases callers use.
    /// </summary>
    public enum MessageBoxType
    {
        Normal,
        Warning,
        Error,
        Question,
        Information = Normal,
        Informational = Normal,
        Modal = Normal,
        Media = Normal,
        Exclamation = Warning,
        ExclamationMark = Warning,
        Critical = Error,
        ErrorMessage = Error,
        Failure = Error,
        Confirmation = Question
    }
}
