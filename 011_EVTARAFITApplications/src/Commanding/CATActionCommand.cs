using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// A command that wraps a <see cref="System.Action_0"/> delegate. The CanExecute functionality can be customized by configuring 
    /// the <see cref="ICanExecuteStrategy"/> that defines it.
    /// </summary>
    public class CATActionCommand : CATCommandBase, ICATCommand
    {
        private Action _action;

        public CATActionCommand(object owner, string name, Action action, ICanExecuteStrategy strategy, ILogger logger)
            : base(owner, name, strategy, logger)
        {
            _action = action;
        }

        /// <summary>
        /// Same as passing null to the base, which also creates a default CanExecuteStrategy.
        /// </summary>
        public CATActionCommand(object owner, string name, Action action, ILogger logger = null)
            : this(owner, name, action, new CanExecuteStrategy(), logger)
        {
        }

        #region ICATCommand Members

        /// <summary>
        /// This is the method that is called by the UI and typically any codebehind when using command binding vs using
        /// the ICommand interface to execute the command.
        /// </summary>
        public virtual void Execute()
        {
            Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);
            // Queued at DispatchedPriority (Background unless changed) when the dispatcher is
            // asynchronous. CanExecute and IsSupported are sampled now, when the DispatchedCommand
            // is created.
            var d = DispatchedCommand.Create(this, new Action(OnExecute), Logger);

            CommandDispatcher.Current.Dispatch(d);
        }

        /// <summary>
        /// This Execute method synchronously calls the action command in the CommandDispatcher.
        /// </summary>
        public virtual void ExecuteNow()
        {
            Logger.Trace("{0}.{1} Invoking command...", _ownerTypeName, _name);
            var d = DispatchedCommand.Create(this, new Action(OnExecute), Logger);
            // Send makes CommandDispatcher invoke synchronously. The CanExecute and IsSupported
            // checks and the error reporting still apply.
            d.DispatchedPriority = System.Windows.Threading.DispatcherPriority.Send;
            CommandDispatcher.Current.Dispatch(d);
        }

        #endregion

        protected override void ICommand_Execute(object parameter)
        {
            this.Execute();
        }

        /// <summary>
        /// The actual action that is invoked on execute.
        /// </summary>
        private void OnExecute()
        {
            // Of the commands here, only this one raises Executing, and it passes null parameters.
            // A handler that sets Cancel skips the action, leaving only a trace.
            if (!this.OnExecuting(null))
            {
                _action();
            }
            else
            {
                Logger.Trace("{0}.{1} Command cancelled.", _ownerTypeName, _name);
            }
        }
    }

    /// <summary>
    /// A command that wraps a <see cref="System.Action_1"/> delegate. This is the same as a <see cref="ParameterizedCATActionCommand_1"/> except that it 
    /// isn't bindable to UI and doesn't support relational command objects with customizable Command objects.
    /// </summary>
    /// <typeparam name="T">The type of the parameter that should be passed to the action on execute.</typeparam>
    public class CATActionCommand<T> : CATCommandBase, ICATCommand<T>
    {
        private Action<T> _action;

        public CATActionCommand(object owner, string name, Action<T> action, ILogger logger = null)
            : base(owner, name, null, logger)
        {
            _action = action;
        }

        #region ICATCommand<T> Members

        public virtual void Execute(T parameter)
        {
            // The action goes straight into the DispatchedCommand, so Executing is not raised and
            // cannot cancel this command.
            var d = DispatchedCommand.Create<T>(this, _action, parameter, Logger);
            Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);

            CommandDispatcher.Current.Dispatch(d);
        }

        /// <summary>
        /// This Execute method synchronously calls the action command in the CommandDispatcher.
        /// </summary>
        public virtual void ExecuteNow(T parameter)
        {
            var d = DispatchedCommand.Create<T>(this, _action, parameter, Logger);
            d.DispatchedPriority = System.Windows.Threading.DispatcherPriority.Send;
            CommandDispatcher.Current.Dispatch(d);
        }
        #endregion

        protected override void ICommand_Execute(object parameter)
        {
            // The cast throws InvalidCastException for an argument of another type, and
            // NullReferenceException for null when T is a value type.
            this.Execute((T)parameter);
        }
    }

    /// <summary>
    /// A command that wraps an <see cref="Action_1"/> delegate. Selection commands are a special type of changed commands are are designed to work specifically
    /// with a type of items controller that provides a property that holds the currently selected item and a collection of available items. The command should determine
    /// from it's owner context for which item it's changing the selection and set that item's IsSelected property corresponding with it's execution and IsSelected state.
    /// </summary>
    /// <typeparam name="T">The type of the parameter that should be passed to the action on execute.</typeparam>
    public class SelectionCommand<T> : CATActionCommand<T>, ISelectionCommand
    {
        public SelectionCommand(object owner, string name, Action<T> action, bool handleUISelection, ILogger logger) : base(owner, name, action, logger)
        {
            // Stored only; this class does not read it. The shorter constructor passes true.
            this.HandleUISelection = handleUISelection;
        }

        public SelectionCommand(object owner, string name, Action<T> action, ILogger logger)
            : this(owner, name, action, true, logger)
        {
        }

        public bool HandleUISelection { get; private set; }
    }

    /// <summary>
    /// A command that wraps an <see cref="Action_1"/> delegate. This variety of command takes the purely code-driven <see cref="CATActionCommand1"/> and makes it into a
    /// relational command type that utilizes a Command object to provide CanExecute functionality and to be bindable with the UI.
    /// </summary>
    /// <typeparam name="T">The type of the parameter that should be passed to the action on execute.</typeparam>
    public class ParameterizedCATActionCommand<T> : CATActionCommand<T>, IParameterizedCATCommand<T>
    {
        private T _param;

        /// <summary>
        /// Constructor for ParameterizedCATActionCommand.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="name"></param>
        /// <param name="action"></param>
        /// <param name="logger"></param>
        public ParameterizedCATActionCommand(object owner, string name, Action<T> action, ILogger logger) 
            : base(owner, name, action, logger)
        {
        }

        protected override void ICommand_Execute(object parameter)
        {
            // The binding's parameter is ignored; the command always runs with Param.
            base.Execute(this.Param);
        }

        #region IParameterizedCATCommand_1 Members

        public T Param
        {
            get
            {
                return _param;
            }

            set
            {
                // Notifies only on a real change per EqualityComparer<T>.Default, so assigning the
                // same value raises no PropertyChanged.
                if (!EqualityComparer<T>.Default.Equals(_param, value))
                {
                    _param = value;
                    NotifyPropertyChanged("Param");
                }
            }
        }

        /// <summary>
        /// Executes the command by dispatching it.
        /// </summary>
        public void Execute()
        {
            base.Execute(this.Param);
        }

        /// <summary>
        /// Executes the command synchronously.
        /// </summary>
        public void ExecuteNow()
        {
            base.ExecuteNow(this.Param);
        }
        #endregion
    }

    /// <summary>
    /// A command that wraps an <see cref="Action_2"/> delegate. Though this command supports <see cref="ICanExecuteStrategy"/> for CanExecute functionality,
    /// the underlying action that is wrapped will be executed in an unconditional way.
    /// </summary>
    /// <typeparam name="T">The type of the parameter that should be passed to the action on execute.</typeparam>
    public class CATActionCommand<T1, T2> : CATCommandBase, ICATCommand<T1, T2>
    {
        private Action<T1,T2> _action;

        public CATActionCommand(object owner, string name, Action<T1,T2> action, ILogger logger) 
            : base(owner, name, null, logger)
        {
            _action = action;
        }

        protected override void ICommand_Execute(object parameter)
        {
            // Executing through ICommand throws because a single ICommand parameter cannot supply
            // both arguments. ParameterizedCATActionCommand<T1, T2> overrides this using Param1
            // and Param2.
            throw new NotSupportedException();
        }

        #region ICATCommand`2 Members

        public void Execute(T1 param1, T2 param2)
        {
            var d = DispatchedCommand.Create<T1, T2>(this, _action, param1, param2, Logger);
            Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);
            CommandDispatcher.Current.Dispatch(d);
        }

        /// <summary>
        /// This Execute method synchronously calls the action command in the CommandDispatcher.
        /// </summary>
        public void ExecuteNow(T1 param1, T2 param2)
        {
            var d = DispatchedCommand.Create<T1, T2>(this, _action, param1, param2, Logger);
            d.DispatchedPriority = System.Windows.Threading.DispatcherPriority.Send;
            CommandDispatcher.Current.Dispatch(d);
        }
        #endregion
     }

    /// <summary>
    /// A <see cref="CATActionCommand{T1, T2}"/> whose parameters are held in the <see cref="Param1"/> and <see cref="Param2"/> properties.
    /// </summary>
    public class ParameterizedCATActionCommand<T1, T2> : CATActionCommand<T1, T2>, IParameterizedCATCommand<T1, T2>
    {
        private T1 _param1;
        private T2 _param2;

        public ParameterizedCATActionCommand(object owner, string name, Action<T1,T2> action, ILogger logger) 
            : base(owner, name, action, logger)
        {
        }

        protected override void ICommand_Execute(object parameter)
        {
            // Replaces the base override, which throws, so this type can be executed through
            // ICommand.
            this.Execute(this.Param1, this.Param2);
        }

        #region IParameterizedCATCommand_2 Members

        public T1 Param1
        {
            get { return _param1; }

            set
            {
                if (!EqualityComparer<T1>.Default.Equals(_param1, value))
                {
                    _param1 = value;
                    NotifyPropertyChanged("Param1");
                }
            }
        }

        public T2 Param2
        {
            get { return _param2; }

            set
            {
                if (!EqualityComparer<T2>.Default.Equals(_param2, value))
                {
                    _param2 = value;
                    NotifyPropertyChanged("Param2");
                }
            }
        }

        /// <summary>
        /// Executes the command by dispatching it.
        /// </summary>
        public void Execute()
        {
            this.Execute(this.Param1, this.Param2);
        }

        /// <summary>
        /// Executes the command synchronously.
        /// </summary>
        public void ExecuteNow()
        {
            this.ExecuteNow(this.Param1, this.Param2);
        }
        #endregion
    }

    /// <summary>
    /// Three-argument variant. It offers only the dispatched Execute, and executing it through
    /// ICommand throws NotSupportedException.
    /// </summary>
    public class CATActionCommand<T1, T2, T3> : CATCommandBase, ICATCommand<T1, T2, T3>
    {
        private Action<T1, T2, T3> _action;

        public CATActionCommand(object owner, string name, Action<T1, T2, T3> action, ILogger logger)
            : base(owner, name, null, logger)
        {
            _action = action;
        }

        protected override void ICommand_Execute(object parameter)
        {
            throw new NotSupportedException();
        }

        #region ICATCommand`3 Members

        public void Execute(T1 param1, T2 param2, T3 param3)
        {
            Logger.Trace("{0}.{1} Dispatching command...", _ownerTypeName, _name);

            CommandDispatcher.Current.Dispatch(DispatchedCommand.Create<T1, T2, T3>(this, _action, param1, param2, param3, Logger));
        }
        #endregion
    }
}
