/*
 * Three frame colours; Gray is the zero default value.
 */
namespace EVTARA.FIT.FiberChek.UI
{
    public enum FrameColor
    {
        Gray,
        Green,
        Red,
    };
}
