/*
 * Names where a test was taken, by label and workflow id.
 */
namespace EVTARA.FIT.Zalronex.Cdm
{
    public class CdmTestLocation : JsonObject
    {
        public string Label { get; set; }
        public string WorkflowId { get; set; }
    }
}
