namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// A command run when something is selected; says whether the UI selection itself is handled.
    /// </summary>
    public interface ISelectionCommand
    {
        bool HandleUISelection { get; }
    }
}
