using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Windows.Threading;
using System.Windows;
using EVTARA.FIT.Logging;
using System.Collections;
using EVTARA.FIT.Applications.Events;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// The core dispatcher that implements <see cref="ICommandDispatcher"/>.
    /// </summary>
    public class CommandDispatcher : ICommandDispatcher
    {
        /// <summary>
        /// The application's command dispatcher.
        /// </summary>
        public static ICommandDispatcher Current;

        // keep it around in case we need to change it as needed
        protected IThreadMarshaller _dispatcher;
        /// <summary>
        /// Commands currently running on the dispatcher, innermost on top. A command dispatched
        /// from inside another one records the outer command as its DispatchedBy.
        /// </summary>
        protected Stack<ICATCommandBase> _executingCommands;

        static CommandDispatcher()
        {
            // Current is created the first time the type is used. Every CATActionCommand
            // dispatches through Current, so replacing it (for example with
            // NoDispatchCommandDispatcher) changes how all commands run.
            Current = new CommandDispatcher(ThreadMarshallerService.GetThreadMarshaller());
        }

        public CommandDispatcher(IThreadMarshaller dispatcher)
        {
            _dispatcher = dispatcher;
            this.IsAsync = true;
            _executingCommands = new Stack<ICATCommandBase>();
        }

        /// <summary>
        /// Dispatches the command and invokes the action on the <see cref="IThreadMarshaller"/>.
        /// </summary>
        public void Dispatch(DispatchedCommand command)
        {
            if (_executingCommands.Count > 0)
            {
                // Only set when dispatch happens while another command is executing through this
                // dispatcher.
                command.DispatchedBy = _executingCommands.Peek();
            }
           
            // Send priority forces a synchronous Invoke even when IsAsync is true; this is how
            // ExecuteNow runs at once. Every other priority is queued with InvokeAsync.
            if ((command.DispatchedPriority != System.Windows.Threading.DispatcherPriority.Send) && (IsAsync))
            {
                _dispatcher.InvokeAsync(new Action<DispatchedCommand>(DispatchedExecute), command);
            }
            else
            {
                _dispatcher.Invoke(new Action<DispatchedCommand>(DispatchedExecute), command);
            }
        }

        private void DispatchedExecute(DispatchedCommand command)
        {
            // Pushed before running, so commands dispatched during execution see this one as their
            // dispatcher.
            _executingCommands.Push(command.Command);

            command.Execute();

            if (_executingCommands.Count > 0)
            {
                _executingCommands.Pop();
            }
        }

        public ICATCommandBase ExecutingCommand
        {
            get 
            {
                if (_executingCommands.Count > 0)
                {
                    return _executingCommands.Peek();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Determines whether commands execute asynchronously (i.e. they are dispatched).
        /// </summary>
        /// <value>Defaults to <c>true</c>.</value>
        public bool IsAsync { get; set; }

        public IThreadMarshaller Dispatcher
        {
            get { return _dispatcher; }
        }
    }
}
