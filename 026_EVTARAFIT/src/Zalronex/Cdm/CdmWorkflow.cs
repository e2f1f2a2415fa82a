/*
 * Links a document to a numeric workflow id and a work order id.
 */
namespace EVTARA.FIT.Zalronex.Cdm
{
    public class CdmWorkflow : JsonObject
    {
        public long WorkflowId { get; set; }
        public string WorkOrderId { get; set; }
    }
}
