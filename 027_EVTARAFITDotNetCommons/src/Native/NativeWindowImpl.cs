using System;
using System.Windows.Forms;

namespace EVTARA.FIT.DotNetCommons.Native
{
    /// <summary>
    /// A hidden native window whose messages go to <see cref="WndProcCallback"/> (e.g. a camera driver posting to a
    /// window handle). The handle is created with the object.
    /// </summary>
    public class NativeWindowImpl : NativeWindow, IDisposable
    {
        public delegate void WndProcDelegate(ref Message m);

        public NativeWindowImpl()
        {
            CreateHandle(new CreateParams());
        }

        /// <summary>Called with every message before the default handling.</summary>
        public WndProcDelegate WndProcCallback { get; set; }

        protected override void WndProc(ref Message m)
        {
            WndProcDelegate callback = WndProcCallback;
            if (callback != null) callback(ref m);
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero) DestroyHandle();
            GC.SuppressFinalize(this);
        }
    }
}
