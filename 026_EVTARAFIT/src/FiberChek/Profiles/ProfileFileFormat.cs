/*
 * Names two profile file formats; internal, so only this assembly sees it.
 */
namespace EVTARA.FIT.FiberChek.Profiles
{
    internal enum ProfileFileFormat
    {
        FC2COM,
        FCProDotNet
    }
}
