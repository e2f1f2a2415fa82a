/*
 * Pairs a string handle with a SmartFiberFileStatus in two settable properties.
 */
namespace EVTARA.FIT.SmartClassFiber
{
    public class StoreFileStatus
    {
        public string Handle { get; set; }
        public SmartFiberFileStatus Status { get; set; }
    }
}
