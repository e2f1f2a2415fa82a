namespace EVTARA.FIT.Applications.Setup
{
    /// <summary>
    /// Adds its setup pages to a setup group.
    /// </summary>
    public interface ISetupProvider
    {
        void ProvideSetup(ISetupGroup setupGroup);
    }
}
