/*
 * Two unit kinds; Micron aliases Absolute, so both equal zero.
 */
namespace EVTARA.FIT.FiberChek.Profiles
{
    public enum UnitType
    {
        Absolute,
        Percentage,
        Micron = Absolute
    }
}
