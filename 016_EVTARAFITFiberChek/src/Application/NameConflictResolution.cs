/*
 * Names the choices for resolving a name clash: replace, skip, rename, or cancel all.
 */
namespace EVTARA.FIT.FiberChek.Application
{
    public enum NameConflictResolution
    {
        Replace,
        Skip,
        Rename,
        CancelAll
    }
}
