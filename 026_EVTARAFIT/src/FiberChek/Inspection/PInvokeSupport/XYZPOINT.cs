/*
 * Three 32-bit integer coordinates in sequential order, 12 bytes in total.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    public struct XYZPOINT
    {
        public int x;
        public int y;
        public int z;
    };
}
