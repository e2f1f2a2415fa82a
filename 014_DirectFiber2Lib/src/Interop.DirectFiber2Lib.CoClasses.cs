#pragma warning disable 465 // Finalize: the cleanup method that the provider's Dispose calls by this name.

namespace DirectFiber2Lib
{
    using System;
    using System.Runtime.InteropServices;

    // Interop glue that the type library import provides and that the files beside this one
    // lack: the coclass interfaces (each with the IID of its coclass's default interface, and
    // CoClass naming the class that `new` on the interface creates) and the `_Event` interface
    // through which .NET events on a coclass reach its connection point provider.

    [ComImport]
    [Guid("9B59C36C-194E-460F-BA6D-767960E4B19D")]
    [CoClass(typeof(DirectFiber2BWCameraClass))]
    public interface DirectFiber2BWCamera : ICamera, ICameraEvents_Event
    {
    }

    [ComImport]
    [Guid("9B59C36C-194E-460F-BA6D-767960E4B19D")]
    [CoClass(typeof(DirectFiber2BWHighResCameraClass))]
    public interface DirectFiber2BWHighResCamera : ICamera, ICameraEvents_Event
    {
    }

    [ComImport]
    [Guid("1AC7F598-194B-4B92-945C-718518E69935")]
    [CoClass(typeof(DirectFiber2CameraClass))]
    public interface DirectFiber2Camera : IColorCamera, ICameraEvents_Event
    {
    }

    [ComImport]
    [Guid("2D64C7C0-D094-4559-BCC7-B9488F3BC485")]
    [CoClass(typeof(DirectFiber2CameraCreatorClass))]
    public interface DirectFiber2CameraCreator : ICameraCreator
    {
    }

    /// <summary>
    /// Events of the coclasses that source ICameraEvents, served by ICameraEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(ICameraEvents), typeof(ICameraEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface ICameraEvents_Event
    {
        event ICameraEvents_OnReceiveImageEventHandler OnReceiveImage;
    }

    internal sealed partial class ICameraEvents_EventProvider
    {
        // The provider keeps its add_/remove_ methods; the interface event forwards to them.
        event ICameraEvents_OnReceiveImageEventHandler ICameraEvents_Event.OnReceiveImage { add { add_OnReceiveImage(value); } remove { remove_OnReceiveImage(value); } }

        /// <summary>
        /// The cleanup that Dispose runs: unadvises every sink still connected and releases the
        /// connection point.
        /// </summary>
        void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) return;
                foreach (ICameraEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
