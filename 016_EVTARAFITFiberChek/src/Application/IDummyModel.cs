namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Placeholder model, see <see cref="DummyModel"/>.
    /// </summary>
    public interface IDummyModel
    {
    }
}
