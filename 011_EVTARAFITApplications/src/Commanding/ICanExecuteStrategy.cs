using System;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// The strategy chain that decides a command's CanExecute.
    /// </summary>
    public interface ICanExecuteStrategy : IStrategyChain<bool>
    {
        event EventHandler CanExecuteChanged;
    }
}
