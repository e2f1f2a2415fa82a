/*
 * Stages of importing a job, numbered from Started = 0.
 */
namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public enum ImportJobStatus
    {
        Started,
        Unzipping,
        Finished,
        Cancelled
    }    
}
