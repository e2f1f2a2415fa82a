/*
 * Window contract: resize by width or height deltas returning a double, native handle, and input
 * blocking.
 */
using System;

namespace EVTARA.FIT.FiberChek.UI
{
    public interface ICustomWindow
    {
        double ChangeWidth(double delta);
        double ChangeHeight(double delta);
        IntPtr Handle { get; }
        bool BlockUserInput { get; set; }
    }
}
