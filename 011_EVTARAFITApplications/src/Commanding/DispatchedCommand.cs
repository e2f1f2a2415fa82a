/*
 * Wraps one command invocation as a delegate plus boxed arguments so that a dispatcher can run it
 * later. Each Create overload matches one Action arity and builds an instance through the matching
 * Init, which copies the command's CanExecute, IsSupported and DispatchedPriority at that moment.
 * Execute checks the copied flags and then invokes the delegate dynamically. On failure it logs
 * the inner exception under a generated id and raises a shared exception event. The exception
 * logger and event are resolved once, in the static constructor, and shared by all instances.
 */
using System;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using System.Windows.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// A command that was dispatched to the <see cref="ICommandDispatcher"/>.
    /// </summary>
    public class DispatchedCommand
    {
        /// <summary>
        /// Shared by all instances and set once in the static constructor, from the root container
        /// when the lookup succeeds.
        /// </summary>
        private static ILogger _ExceptionLogger;
        /// <summary>
        /// Raised with the failing command after its exception is logged; it is a NullEvent when
        /// the container lookup fails.
        /// </summary>
        private static IRaisableEvent<DispatchedCommand> _ExceptionEvent;

        private ICATCommandBase _command;
        private ICATCommandBase _dispatchedBy;
        /// <summary>
        /// Typed as Delegate so one field can hold any of the four Action arities; Execute calls it
        /// through DynamicInvoke.
        /// </summary>
        private Delegate _execDelegate;
        private ILogger _logger;
        /// <summary>
        /// Boxed arguments in the order of the delegate's parameters.
        /// </summary>
        private object[] _parameters;
        /// <summary>
        /// Snapshots taken in Init. Execute checks these and not the command's current values, so a
        /// change after dispatch neither stops nor allows a run.
        /// </summary>
        private bool _canExecute;
        private bool _isSupported;

        static DispatchedCommand()
        {
            // Any exception from either lookup, such as a missing registration, makes both fields
            // fall back to the defaults in the catch block.
            try
            {
                _ExceptionLogger = CATUnityExtensions.RootContainer.Resolve<ILogger>("ExceptionLogger");
                _ExceptionEvent = CATUnityExtensions.RootContainer.Resolve<IEventScope>().GetRaisableEvent<DispatchedCommand>("CommandException");
            }
            catch (Exception)
            {
                _ExceptionLogger = LoggingService.GetLogger(typeof(DispatchedCommand));
                _ExceptionEvent = new NullEvent<DispatchedCommand>();
            }
        }

        /// <summary>
        /// Instances come only from these Create overloads, so the private constructor and its Init
        /// always run together, and each overload ties the delegate's arity to the command's.
        /// </summary>
        public static DispatchedCommand Create(ICATCommand command, Action execAction, ILogger logger)
        {
            return new DispatchedCommand().Init(command, execAction, logger);
        }

        public static DispatchedCommand Create<T>(ICATCommand<T> command, Action<T> execAction, T param, ILogger logger)
        {
            return new DispatchedCommand().Init<T>(command, execAction, param, logger);
        }

        public static DispatchedCommand Create<T1, T2>(ICATCommand<T1, T2> command, Action<T1, T2> execAction, T1 param1, T2 param2, ILogger logger)
        {
            return new DispatchedCommand().Init<T1, T2>(command, execAction, param1, param2, logger);
        }

        public static DispatchedCommand Create<T1, T2, T3>(ICATCommand<T1, T2, T3> command, Action<T1, T2, T3> execAction, T1 param1, T2 param2, T3 param3, ILogger logger)
        {
            return new DispatchedCommand().Init<T1, T2, T3>(command, execAction, param1, param2, param3, logger);
        }

        private DispatchedCommand()
        {
        }

        private DispatchedCommand Init(ICATCommand command, Action execAction, ILogger logger)
        {
            // An empty array, not null, so DynamicInvoke is called with zero arguments for the
            // parameterless Action.
            _parameters = new object[]{};
            _command = command;
            _execDelegate = execAction;
            _logger = logger;
            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            // Copied so the dispatcher can read the priority from this object. Callers may
            // overwrite it afterwards, as ExecuteNow does with Send.
            this.DispatchedPriority = command.DispatchedPriority;
            
            return this;
        }

        private DispatchedCommand Init<T>(ICATCommand<T> command, Action<T> execAction, T param, ILogger logger)
        {
            _parameters = new object[]{param};
            _command = command;
            _execDelegate = execAction;
            _logger = logger;
            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            this.DispatchedPriority = command.DispatchedPriority;
            
            return this;
        }

        private DispatchedCommand Init<T1, T2>(ICATCommand<T1, T2> command, Action<T1, T2> execAction, T1 param1, T2 param2, ILogger logger)
        {
            _parameters = new object[] { param1, param2 };
            _command = command;
            _execDelegate = execAction;
            _logger = logger;
            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            this.DispatchedPriority = command.DispatchedPriority;
            return this;
        }

        private DispatchedCommand Init<T1, T2, T3>(ICATCommand<T1, T2, T3> command, Action<T1, T2, T3> execAction, T1 param1, T2 param2, T3 param3, ILogger logger)
        {
            _parameters = new object[] { param1, param2, param3 };
            _command = command;
            _execDelegate = execAction;
            _logger = logger;
            _canExecute = command.CanExecute;
            _isSupported = command.IsSupported;
            this.DispatchedPriority = command.DispatchedPriority;
            return this;
        }

        /// <summary>
        /// Writes the message to the command's logger if defined.
        /// </summary>
        private void Trace(string s, params object[] args)
        {
            // Create does not check the logger, so a null one is tolerated here and tracing is
            // skipped.
            if (_logger != null)
            {
                _logger.Trace(s, args);
            }
        }

        private static string[] ParseStackTrace(string stackTrace)
        {
            // Splits on CRLF only and drops empty entries, so each remaining element is one line
            // of the stack text.
            return stackTrace.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Builds "FullTypeName: message", then the given stack text on a new line; the ": message"
        /// part is left out when the message is null or empty.
        /// </summary>
        private static string FormatException(Exception e, string stackTrace)
        {
            string exceptionText = e.GetType().FullName;

            if (!String.IsNullOrEmpty(e.Message))
            {
                exceptionText += ": " + e.Message;
            }

            return exceptionText + Environment.NewLine + stackTrace;
        }

        /// <summary>
        /// Executes the dispatched command.
        /// </summary>
        public void Execute()
        {
            // Returns silently when the snapshot said the command could not run; only a trace
            // records it.
            if (!_canExecute)
            {
                Trace("{0}.{1} Execute called but CanExecute is false.", _command.OwnerName, _command.Name);
                return;
            }

            if (!_isSupported)
            {
                Trace("{0}.{1} Execute called but IsSupported is false.", _command.OwnerName, _command.Name);
                return;
            }

            try
            {
                Trace("{0}.{1} Executing...", _command.OwnerName, _command.Name);
                // DynamicInvoke wraps an exception thrown by the action in a
                // TargetInvocationException, which is why the handler reads InnerException for the
                // real error.
                _execDelegate.DynamicInvoke(_parameters);
                Trace("{0}.{1} Execution Finished.", _command.OwnerName, _command.Name);
            }
            catch (Exception ex)
            {
                // Frames of the caught wrapper exception; only its FrameCount is used, to pick one
                // entry from the wrapper's stack text.
                var stackTrace = new StackTrace(ex);
                ExceptionObject = ex.InnerException;
                ExceptionString = ex.InnerException.ToString();
                // Appends the line at index FrameCount - 1 of the wrapper's stack text; when each
                // frame yields one line, this is the last line listed.
                ExceptionString += Environment.NewLine + ParseStackTrace(ex.StackTrace)[stackTrace.FrameCount - 1];

                //record time
                var now = DateTime.Now;
                // Stored in the exception's Data so that handlers of the exception event see the
                // same time that went into the id.
                ExceptionObject.Data["Timestamp"] = now;
                
                //exception ID made of a hash of the exception followed by the timestamp
                var timestampString = now.ToBinary().ToString("X16", CultureInfo.InvariantCulture);
                var exceptionID = ex.InnerException.ToString();
                // Only the first 750 characters of the exception text are hashed, so two failures
                // that differ only after that point get the same hash part.
                if(exceptionID.Length > 750)
                {
                    exceptionID = exceptionID.Substring(0,750);
                }
                // Cast to uint so that negative hashes still format as eight hex digits (for
                // example, -1 becomes FFFFFFFF). The id is that hash, a dash, and the timestamp's
                // ToBinary value as 16 hex digits.
                exceptionID = ((uint) (exceptionID.GetHashCode())).ToString("X8", CultureInfo.InvariantCulture);
                var id = string.Format("{0}-{1}", exceptionID, timestampString);

                string dispatchedBy = "";
                if (_dispatchedBy != null)
                {
                    // Names the command that was executing when this one was dispatched, as
                    // recorded by CommandDispatcher.Dispatch.
                    dispatchedBy = string.Format("(dispatched by {0}.{1}) ", _dispatchedBy.OwnerName, _dispatchedBy.Name);
                }

                // Argument order differs from placeholder order: {2} is the exception text, {3}
                // the dispatched-by text and {4} the id.
                _ExceptionLogger.Error("The command {0}.{1} {3}threw an exception (id={4}):\n{2}", _command.OwnerName, _command.Name, ExceptionString, dispatchedBy, id);

                // When an event exists, the exception is reported through it and swallowed, so the
                // dispatcher carries on. Only without one is it rethrown.
                if (_ExceptionEvent != null)
                {
                    _ExceptionEvent.RaiseEvent(new CATEventArgs<DispatchedCommand>(this, this));
                }
                else
                {
                    throw;
                }
            }
        }

        public ICATCommandBase Command
        {
            get { return _command; }
        }

        /// <summary>
        /// Set by the dispatcher before execution; it stays null when no command was executing at
        /// dispatch time.
        /// </summary>
        public ICATCommandBase DispatchedBy
        {
            get { return _dispatchedBy; }
            set { _dispatchedBy = value; }
        }

        public DispatcherPriority DispatchedPriority { get; set; }


        /// <summary>
        /// Set only after a failed Execute: the inner exception text plus one stack line.
        /// ExceptionObject holds the inner exception itself.
        /// </summary>
        public string ExceptionString { get; private set; }

        public Exception ExceptionObject { get; private set; }
    }
}
