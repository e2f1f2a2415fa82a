/*
 * Two-state outcome: Success is 0 and Failure is 1.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum ResponseType
    {
        Success = 0,
        Failure
    }
}
