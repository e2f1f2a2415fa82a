using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// The members every command shares: its names, whether it can execute and is supported (each from a
    /// chain of strategies), and the priority it is dispatched with.
    /// </summary>
    public interface ICATCommandBase : ICommand
    {
        string Name { get; }

        string OwnerName { get; }

        new bool CanExecute { get; }

        new event EventHandler CanExecuteChanged;

        void AddCanExecuteStrategy(IStrategyChain<bool> strategy);

        void RemoveCanExecuteStrategy(IStrategyChain<bool> strategy);

        /// <summary>
        /// Chains a value onto CanExecute for the requester until <see cref="PopCanExecuteValues"/>.
        /// </summary>
        void PushCanExecuteValue(object requester, bool value, Func<bool, bool, bool> chainingFunction);

        void PopCanExecuteValues(object requester);

        bool IsSupported { get; }

        event EventHandler IsSupportedChanged;

        void AddIsSupportedStrategy(IStrategyChain<bool> strategy);

        void RemoveIsSupportedStrategy(IStrategyChain<bool> strategy);

        DispatcherPriority DispatchedPriority { get; }

        event EventHandler<ExecutingEventArgs> Executing;
    }
}
