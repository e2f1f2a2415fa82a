/*
 * Returns the most recent focus value.
 */
namespace EVTARA.FIT.FiberChek.Microscopes
{
    public interface IFocusBar
    {
        FocusValue Last();
    }
}
