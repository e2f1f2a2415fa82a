/*
 * Two defect categories: Dirt is 0 and Chip is 1.
 */
namespace EVTARA.FIT.FiberChek.Inspection
{
    public enum DefectType
    {
        Dirt,
        Chip
    }
}
