/*
 * Stages of exporting a job, numbered from Started = 0.
 */
namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public enum ExportJobStatus
    {
        Started,
        Zipping,
        Finished,
        Cancelled
    }
    
}
