/*
 * Adapts a command that acts on a device to the parameterless command interface by keeping one
 * fixed device and passing it on every execute call. Can-execute and support state, strategy
 * changes, pushed values and event subscriptions are all forwarded to the wrapped command, so its
 * state is the wrapper's state. Only Device and Name are held by the wrapper itself. Any object
 * parameter passed in through the ICommand interface is ignored.
 */
using System;


namespace EVTARA.FIT.FiberChek.Application.Devices
{
    public class DeviceSetupCommandWrapper<TDevice> : EVTARA.FIT.Applications.Commanding.ICATCommand
    {
        EVTARA.FIT.Applications.Commanding.ICATCommand<TDevice> _deviceSetupCommand;

        public DeviceSetupCommandWrapper(EVTARA.FIT.Applications.Commanding.ICATCommand<TDevice> deviceSetupCommand, TDevice device, string deviceDisplayName)
        {
            // The wrapped command is the only argument checked, because every member forwards to
            // it; device and display name are stored as given, even if null.
            if (deviceSetupCommand == null)
                throw new ArgumentNullException("deviceSetupCommand");

            _deviceSetupCommand = deviceSetupCommand;
            Device = device;
            Name = deviceDisplayName;
        }

        #region DeviceSetupCommandWrapper Members

        public TDevice Device
        {
            get;
            private set;
        }

        #endregion

        #region ICATCommand Members

        public void Execute()
        {
            _deviceSetupCommand.Execute(Device);
        }

        /// <summary>
        /// Same forwarding as Execute, but through the wrapped command's ExecuteNow; how that
        /// differs from Execute is decided by the wrapped command.
        /// </summary>
        public void ExecuteNow()
        {
            _deviceSetupCommand.ExecuteNow(Device);
        }

        public event EventHandler<EVTARA.FIT.Applications.Commanding.ExecutingEventArgs> Executing;

        /// <summary>
        /// Handlers are attached to the wrapped command itself, so removing one needs the same
        /// delegate instance that was added.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { _deviceSetupCommand.CanExecuteChanged += value; }
            remove { _deviceSetupCommand.CanExecuteChanged -= value; }
        }

        public bool CanExecute
        {
            get { return _deviceSetupCommand.CanExecute; }
        }

        public void AddCanExecuteStrategy(EVTARA.FIT.Applications.IStrategyChain<bool> strategy)
        {
            _deviceSetupCommand.AddCanExecuteStrategy(strategy);
        }

        public void RemoveCanExecuteStrategy(EVTARA.FIT.Applications.IStrategyChain<bool> strategy)
        {
            _deviceSetupCommand.RemoveCanExecuteStrategy(strategy);
        }

        public void PushCanExecuteValue(object requester, bool value, Func<bool, bool, bool> chainingFunction)
        {
            _deviceSetupCommand.PushCanExecuteValue(requester, value, chainingFunction);
        }

        public void PopCanExecuteValues(object requester)
        {
            _deviceSetupCommand.PopCanExecuteValues(requester);
        }

        public event EventHandler IsSupportedChanged
        {
            add { _deviceSetupCommand.IsSupportedChanged += value; }
            remove { _deviceSetupCommand.IsSupportedChanged -= value; }
        }

        public bool IsSupported
        {
            get { return _deviceSetupCommand.IsSupported; }
        }

        public void AddIsSupportedStrategy(EVTARA.FIT.Applications.IStrategyChain<bool> strategy)
        {
            _deviceSetupCommand.AddIsSupportedStrategy(strategy);
        }

        public void RemoveIsSupportedStrategy(EVTARA.FIT.Applications.IStrategyChain<bool> strategy)
        {
            _deviceSetupCommand.RemoveIsSupportedStrategy(strategy);
        }

        /// <summary>
        /// Taken from the display name given at construction, whereas OwnerName is read live from
        /// the wrapped command.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        public string OwnerName
        {
            get { return _deviceSetupCommand.OwnerName; }
        }

        public System.Windows.Threading.DispatcherPriority DispatchedPriority
        {
            get { return _deviceSetupCommand.DispatchedPriority; }
        }

        #endregion

        #region System.Windows.Input.ICommand Members

        /// <summary>
        /// Explicit implementation that ignores the parameter and reports the wrapped command's
        /// current state.
        /// </summary>
        bool System.Windows.Input.ICommand.CanExecute(object parameter)
        {
            return _deviceSetupCommand.CanExecute;
        }

        /// <summary>
        /// The parameter is ignored; the stored Device is passed, exactly as in Execute().
        /// </summary>
        public void Execute(object parameter)
        {
            _deviceSetupCommand.Execute(Device);
        }

        #endregion

    }
}
