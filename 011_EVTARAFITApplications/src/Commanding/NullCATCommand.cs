/*
 * Placeholder commands, one parameterless and one with a single parameter, that are disabled from
 * construction and do nothing when executed. Both pass nulls to CATCommandBase, which then
 * supplies a default strategy, a NullLogger and the names [NoName] and [NoType].
 */
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// A null command.
    /// </summary>
    public class NullCATCommand : CATCommandBase, ICATCommand
    {
        public NullCATCommand() : base(null, null, null, null) 
        { 
            // A false BaseValue makes CanExecute false, so bound UI shows the command as disabled.
            this.CanExecuteStrategy.BaseValue = false;
        }

        #region ICATCommand Members

        public void Execute()
        {      
        }

        public void ExecuteNow()
        {
        }
        #endregion

        /// <summary>
        /// Execution through ICommand is ignored too.
        /// </summary>
        protected override void ICommand_Execute(object parameter)
        {
        }
    }

    /// <summary>
    /// A null command.
    /// </summary>
    public class NullCATCommand<T> : CATCommandBase, ICATCommand<T>
    {
        public NullCATCommand() : base(null, null, null, null)
        {
            this.CanExecuteStrategy.BaseValue = false;
        }

        #region ICATCommand Members

        public void Execute(T param)
        {
        }

        public void ExecuteNow(T param)
        {
        }
        #endregion

        protected override void ICommand_Execute(object parameter)
        {
        }
    }
}
