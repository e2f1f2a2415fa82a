namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// A command that also executes with parameters it holds.
    /// </summary>
    public interface IParameterizedCATCommand<T> : ICATCommand<T>
    {
        T Param { get; set; }

        void Execute();

        void ExecuteNow();
    }

    public interface IParameterizedCATCommand<T1, T2> : ICATCommand<T1, T2>
    {
        T1 Param1 { get; set; }

        T2 Param2 { get; set; }

        void Execute();

        void ExecuteNow();
    }
}
