/*
 * Names the states an ENI project import can be in, from none through completion or error.
 */
namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public enum ProjectImportStatus
    {
        None,
        Importing,
        Cancelled,
        Complete,
        Error,
        CompleteWithError,
    }
}
