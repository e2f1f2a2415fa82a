using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// The few Windows calls the program makes directly: posting a window message, keeping the
    /// computer awake while a microscope is in use, and the height of the task bar.
    /// </summary>
    public static class Win32Invoke
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Keeps the system from going to sleep until the program ends. Only Windows has the call;
        /// elsewhere there is nothing to do.
        /// </summary>
        public static void PreventSleep()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }

        /// <summary>
        /// Also keeps the display on.
        /// </summary>
        public static void KeepSystemAwake()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        /// <summary>
        /// Height in pixels of the part of the primary screen the task bar takes.
        /// </summary>
        public static int TaskbarHeight
        {
            get { return Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height; }
        }
    }
}
