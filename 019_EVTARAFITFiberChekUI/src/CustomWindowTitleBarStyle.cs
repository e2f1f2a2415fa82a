/*
 * Names three title bar styles; MainWindow is the zero default value.
 */
namespace EVTARA.FIT.FiberChek.UI
{
    public enum CustomWindowTitleBarStyle
    {
        MainWindow,
        Normal,
        Dialog,
    };
}
