/*
 * Lists the two ways a PowerChek connection can be made.
 */
namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public enum PowerChekConnectionMode
    {
        USB,
        Bluetooth
    }
}
