namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// A command without parameters: Execute dispatches it, ExecuteNow runs it on the calling thread.
    /// </summary>
    public interface ICATCommand : ICATCommandBase
    {
        void Execute();

        void ExecuteNow();
    }

    /// <summary>
    /// A command with one parameter (callers name it executionFlag where it is a flag).
    /// </summary>
    public interface ICATCommand<T> : ICATCommandBase
    {
        void Execute(T executionFlag);

        void ExecuteNow(T parameter);
    }

    public interface ICATCommand<T1, T2> : ICATCommandBase
    {
        void Execute(T1 param1, T2 param2);

        void ExecuteNow(T1 param1, T2 param2);
    }

    public interface ICATCommand<T1, T2, T3> : ICATCommandBase
    {
        void Execute(T1 param1, T2 param2, T3 param3);
    }
}
