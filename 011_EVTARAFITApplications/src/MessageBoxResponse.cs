using System;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// The buttons a message box offers, and the one that closed it. Flags: the combined values are ORs of
    /// the single buttons. The other names are aliases callers use.
    /// </summary>
    [Flags]
    public enum MessageBoxResponse : byte
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 4,
        No = 8,
        OKCancel = OK | Cancel,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel,
        Ok = OK,
        Okay = OK,
        OkOnly = OK,
        OkCancel = OKCancel,
        YES = Yes,
        NO = No
    }
}
