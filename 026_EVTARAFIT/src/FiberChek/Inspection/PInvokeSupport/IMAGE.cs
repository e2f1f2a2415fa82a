using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    /// <summary>
    /// Header of an 8-bit grayscale image handed to ImageEngine.dll (LoadInputImage). The pixels
    /// themselves are passed as the separate ImageData argument; the header only names them
    /// through an opaque handle, so the struct stays blittable.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct IMAGE
    {
        [MarshalAs(UnmanagedType.U4)]
        public UInt32 Width;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 Height;

        /// <summary>
        /// Scale in nanometers per pixel.
        /// </summary>
        [MarshalAs(UnmanagedType.R4)]
        public float NMPerPixel;

        [MarshalAs(UnmanagedType.I4)]
        public int Flags;

        private IntPtr _dataHandle;

        public IMAGE(UInt32 width, UInt32 height, float nmPerPixel, int flags)
        {
            Width = width;
            Height = height;
            NMPerPixel = nmPerPixel;
            Flags = flags;
            _dataHandle = IntPtr.Zero;
        }

        /// <summary>
        /// The pixel bytes, Width * Height, row by row. The header keeps only a weak handle to them:
        /// the caller keeps the array alive while the image is used.
        /// </summary>
        public byte[] Data
        {
            get { return _dataHandle == IntPtr.Zero ? null : GCHandle.FromIntPtr(_dataHandle).Target as byte[]; }
            set
            {
                if (_dataHandle != IntPtr.Zero)
                    GCHandle.FromIntPtr(_dataHandle).Free();
                _dataHandle = value == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(value, GCHandleType.Weak));
            }
        }
    }
}
