/*
 * Lists the two kinds of save dialog, Standard and AlmeTra; Standard is the zero default.
 */
namespace EVTARA.FIT.FiberChek.UI.BT
{
    public enum BTSaveDialogType
    {
        Standard,
        AlmeTra
    }
}
