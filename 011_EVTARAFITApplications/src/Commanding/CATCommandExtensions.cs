namespace EVTARA.FIT.Applications.Commanding
{
    public static class CATCommandExtensions
    {
        /// <summary>
        /// An overloaded version of PushCanExecuteValue that assumes the AND chaining function for the value.
        /// </summary>
        public static void PushCanExecuteValue(this ICATCommandBase command, object requester, bool value)
        {
            // Pair with PopCanExecuteValues on the same requester; the value stays in the chain
            // until then.
            command.PushCanExecuteValue(requester, value, ChainingFunctions.AND);
        }
    }
}
