using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Utils;
using System.ComponentModel;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// This is the base class for all commands. You should not derive directly from this class, instead derive from one of its generic siblings.
    /// </summary>
    public abstract class CATCommandBase : ICATCommandBase
    {
        /// <summary>
        /// Combines the base CanExecute value with every strategy added or pushed. CanExecute
        /// reports its EffectiveValue.
        /// </summary>
        protected ICanExecuteStrategy _canExecuteStrategy;
        protected PropertyEvaluator<bool> _canExecPropertyEvaluator;

        /// <summary>
        /// The 'definition' of multiple CanExecute strategies that have been pushed.
        /// </summary>
        protected IDictionary<object, ICollection<IStrategyChain<bool>>> _canExecValuesStack;

        protected IIsSupportedStrategy _isSupportedStrategy;
        protected PropertyEvaluator<bool> _isSupportedPropEvaluator;

        protected ILogger Logger;
        protected object _owner;
        protected string _name;
        protected string _ownerTypeName;

        /// <summary>
        /// One delegate backs both the public CanExecuteChanged and the explicit
        /// ICommand.CanExecuteChanged, so subscribers of either are notified together.
        /// </summary>
        private EventHandler _canExecuteChangedDel;  //this is used for the CanExecuteChanged event

        /// <summary>
        /// This is for use from derived classes that implement their own ICommand_Execute(obj) method to dispatch to the overloaded methods.
        /// </summary>
        protected abstract void ICommand_Execute(object parameter);

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        protected CATCommandBase(object owner, string name, ICanExecuteStrategy strategy, ILogger logger)
        {
            // A null strategy gets a fresh CanExecuteStrategy, so _canExecuteStrategy is never
            // null after construction.
            if (strategy == null)
            {
                _canExecuteStrategy = new CanExecuteStrategy();
            }
            else
            {
                _canExecuteStrategy = strategy;
            }

            _isSupportedStrategy = new IsSupportedStrategy();

            _owner = owner;
            // Name and owner fall back to placeholders because both appear in every trace and
            // error message.
            _name = name ?? "[NoName]";
            
            if (_owner != null)
            {
                _ownerTypeName = _owner.GetType().Name.Replace("+", ".");
            }
            else
            {
                _ownerTypeName = "[NoType]";
            }

            // NullLogger keeps later Logger calls free of null checks.
            if (logger == null)
            {
                Logger = new NullLogger();
            }
            else
            {
                Logger = logger;
            }

            // Background by default, so Execute queues behind higher-priority dispatcher work.
            // ExecuteNow overrides this with Send.
            DispatchedPriority = DispatcherPriority.Background;

            // Strategy changes are re-raised with this command as sender: as PropertyChanged for
            // bindings and as CanExecuteChanged for ICommand consumers.
            _canExecuteStrategy.CanExecuteChanged += (o, e) => 
                {
                    NotifyPropertyChanged("CanExecute");
                    if(_canExecuteChangedDel != null) _canExecuteChangedDel(this, EventArgs.Empty);
                };
            _isSupportedStrategy.IsSupportedChanged += (o,e) =>
                {
                    NotifyPropertyChanged("IsSupported");
                    if (IsSupportedChanged != null)
                    {
                        IsSupportedChanged(this, EventArgs.Empty);
                    }
                };

            // Indexing an absent requester creates an empty collection, so PushCanExecuteValue can
            // add without checking for the key.
            _canExecValuesStack = new AutoAddDictionary<object, ICollection<IStrategyChain<bool>>>(() => new WeakReferenceCollection<IStrategyChain<bool>>());
        }

        public ICanExecuteStrategy CanExecuteStrategy 
        {
            get { return _canExecuteStrategy; }
        }

        public virtual bool CanExecute
        {
            get
            {
                return _canExecuteStrategy.EffectiveValue;
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChangedDel += value; }
            remove { _canExecuteChangedDel -= value; }
        }

        public void AddCanExecuteStrategy(IStrategyChain<bool> strategy)
        {
            _canExecuteStrategy.Add(strategy);
        }
        public void RemoveCanExecuteStrategy(IStrategyChain<bool> strategy)
        {
            _canExecuteStrategy.Remove(strategy);
        }

        public virtual void ConfigureCanExecuteStrategy(PropertyEvaluator<bool> propertyEvaluator)
        {
            // The previous evaluator is disposed so only one evaluator drives BaseValue.
            if (_canExecPropertyEvaluator != null)
            {
                _canExecPropertyEvaluator.Dispose();
            }
            _canExecPropertyEvaluator = propertyEvaluator;
            _canExecPropertyEvaluator.AddTarget(_canExecuteStrategy, "BaseValue");
            // Evaluate right away, so BaseValue reflects the current state instead of waiting for
            // the first change.
            _canExecPropertyEvaluator.Evaluate();
        }
        
        /// <summary>
        /// Pushes the specified value onto the 'stack' of CanExecute strategies managed by the command.
        /// </summary>
        /// <param name="requester">The object requesting the CanExecute push. This is used as a key to track the pushed CanExecute strategies allowing Pops without
        /// knowledge of the values being pushed.</param>
        /// <param name="value">The CanExecute value to push.</param>
        /// <param name="chainingFunc">The chaining function that will be used for this particular CanExecute value.</param>
        public virtual void PushCanExecuteValue(object requester, bool value, Func<bool, bool, bool> chainingFunc)
        {
            // The requester is the dictionary key that a later Pop needs, so null is rejected.
            if (requester == null)
                throw new ArgumentNullException("requester");

            // Each push gets its own strategy. One requester may push several values, and a single
            // Pop removes them all.
            CanExecuteStrategy strategy = new CanExecuteStrategy(chainingFunc);
            strategy.BaseValue = value;
            KeepAliveRefs.Add(requester, strategy);
            _canExecuteStrategy.Add(strategy);
            _canExecValuesStack[requester].Add(strategy);
        }

        /// <summary>
        /// Pops off all of the CanExecute strategies that are associated with the specified requester.
        /// </summary>
        /// <param name="requester">The object that was used as the key when pushing the original CanExecute value(s).</param>
        public virtual void PopCanExecuteValues(object requester)
        {
            if (requester == null)
                throw new ArgumentNullException("requester");

            // ContainsKey comes first because indexing directly would auto-add an empty entry.
            // Popping a requester that never pushed does nothing.
            if (_canExecValuesStack.ContainsKey(requester))
            {
                ICollection<IStrategyChain<bool>> strategies = _canExecValuesStack[requester];
                foreach (IStrategyChain<bool> strategy in strategies)
                {
                    _canExecuteStrategy.Remove(strategy);
                    KeepAliveRefs.Remove(requester, strategy);
                }
                // The entry is emptied but kept, so the same requester can push again.
                strategies.Clear();
            }
        }

        public IIsSupportedStrategy IsSupportedStrategy
        {
            get { return _isSupportedStrategy; }
        }

        public bool IsSupported
        {
            get
            {
                return _isSupportedStrategy.EffectiveValue;
            }
        }

        public event EventHandler IsSupportedChanged;

        public void AddIsSupportedStrategy(IStrategyChain<bool> strategy)
        {
            _isSupportedStrategy.Add(strategy);
        }
        public void RemoveIsSupportedStrategy(IStrategyChain<bool> strategy)
        {
            _isSupportedStrategy.Remove(strategy);
        }
        public virtual void ConfigureIsSupportedStrategy(PropertyEvaluator<bool> propertyEvaluator)
        {
            // Evaluate right away, so BaseValue reflects the current state.
            _isSupportedPropEvaluator = propertyEvaluator;
            _isSupportedPropEvaluator.AddTarget(_isSupportedStrategy, "BaseValue");
            _isSupportedPropEvaluator.Evaluate();
        }

        #region ICommand Members
        /// <summary>
        /// The parameter is ignored; the result is the same as CanExecute.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute;
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add { _canExecuteChangedDel +=value; }
            remove { _canExecuteChangedDel -= value; }
        }

        void ICommand.Execute(object parameter)
        {
            this.ICommand_Execute(parameter);
        }
        #endregion

        public string Name
        {
            get { return _name; }
        }

        public string OwnerName
        {
            get { return _ownerTypeName; }
        }

        /// <summary>
        /// The <see cref="DispatcherPriority"/> on which this will be executing after being dispatched.
        /// </summary>
        /// <value>Defaults to <c>DispatcherPriority.Background</c>, which is the lowest priority that the dispatcher handles.</value>
        public DispatcherPriority DispatchedPriority { get; set; }

        /// <summary>
        /// Raised just prior to actual execution of the command allowing for parameters to be passed and for the execution to be cancelled.
        /// </summary>
        public event EventHandler<ExecutingEventArgs> Executing;
        
        /// <summary>
        /// Raises the <see cref="Executing"/> event.
        /// </summary>
        /// <returns><c>True</c> if the event was cancelled.</returns>
        protected bool OnExecuting(object[] parameters)
        {
            // With no subscribers the result is false, meaning not cancelled. Parameters may be
            // null.
            bool retval = false;

            if (Executing != null)
            {
                var args = new ExecutingEventArgs(parameters);

                Executing(this, args);

                retval = args.Cancel;
            }

            return retval;
        }
    }
}
