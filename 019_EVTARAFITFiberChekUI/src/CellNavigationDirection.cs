/*
 * Enumerates four cell-to-cell directions plus None, which is the zero default value.
 */
namespace EVTARA.FIT.FiberChek.UI
{
    public enum CellNavigationDirection
    {
        None,
        Left,
        Right,
        Up,
        Down,
    };
}
