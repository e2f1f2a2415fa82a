/*
 * Provides a window whose message hook rewrites the size limits passed to it, plus a Thumb
 * subclass that starts a drag from touch. InvisibleBorderWindow attaches MyWinProc once its HWND
 * exists. For message 36, the hook reads a MINMAXINFO from lParam, raises the maximum and track
 * sizes, and writes the struct back. WindowChromeThumb turns a touch already over the grip into a
 * left-button press so the usual Thumb drag begins.
 */
#region

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

#endregion

namespace EVTARA.FIT.FiberChek.UI
{
    public partial class InvisibleBorderWindow
    {
        //
        // For Min/Max window support in WndProc
        //
        [StructLayout(LayoutKind.Sequential)]
        internal struct MINMAXINFO
        {
            /// <summary>
            /// Fields are read straight from native memory in this order with sequential layout, so
            /// reordering or retyping them corrupts every marshalled value.
            /// </summary>
            internal POINT ptReserverd;
            internal POINT ptMaxSize;
            internal POINT ptMaxPosition;
            internal POINT ptMinTrackSize;
            internal POINT ptMaxTrackSize;
        };

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            internal int X;
            internal int Y;
        }

        public InvisibleBorderWindow()
        {
            InitializeComponent();
        }

        //
        // Hook our WndProc to handle certain messages
        //
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var wih = new WindowInteropHelper(this);
            wih.EnsureHandle();
            HwndSource hwndSource = HwndSource.FromHwnd(wih.Handle);
            hwndSource.AddHook(MyWinProc);
        }

        private IntPtr MyWinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 36)
            {
                var mmi = (MINMAXINFO) Marshal.PtrToStructure(lParam, typeof (MINMAXINFO));
                // Only the size fields are rewritten, to 10000 on each axis, and the struct is
                // copied back so the caller sees them; handled stays false, so default processing
                // continues.
                if (mmi.ptMaxSize.X > 0) // -1 can be passed as well when the window is just regularly sized
                {
                    mmi.ptMaxSize.X = 10000;
                    mmi.ptMaxSize.Y = 10000;
                    mmi.ptMaxTrackSize.X = 10000;
                    mmi.ptMaxTrackSize.Y = 10000;
                    Marshal.StructureToPtr(mmi, lParam, true);
                }
            }
            return IntPtr.Zero;
        }
    }

    public class WindowChromeThumb : Thumb
    {
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Thumb begins dragging from OnMouseLeftButtonDown, so calling it when a touch is
            // already over the grip starts a drag without a separate press.
            if (AreAnyTouchesOver)
            {
                var mouseButtonEventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
                                               {
                                                   RoutedEvent = e.RoutedEvent
                                               };
                base.OnMouseLeftButtonDown(mouseButtonEventArgs);
            }
        }
    }
}
