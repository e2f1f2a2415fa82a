/*
 * Two 32-bit focus values, Focus and FocusHW, laid out in order as 8 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct FOCUS_VALUE
    {
        public Int32 Focus;
        public Int32 FocusHW;
    };
}
