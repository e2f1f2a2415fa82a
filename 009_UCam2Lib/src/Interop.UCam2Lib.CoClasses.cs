namespace UCam2Lib
{
    using System;
    using System.Runtime.InteropServices;

    // Interop glue that the type library import provides and that the files beside this one
    // lack: the coclass interfaces (each with the IID of its coclass's default interface, and
    // CoClass naming the class that `new` on the interface creates) and the `_Event` interface
    // through which .NET events on a coclass reach its connection point provider.

    [ComImport]
    [Guid("2D64C7C0-D094-4559-BCC7-B9488F3BC485")]
    [CoClass(typeof(UCam2CameraCreatorClass))]
    public interface UCam2CameraCreator : ICameraCreator
    {
    }

    [ComImport]
    [Guid("9B59C36C-194E-460F-BA6D-767960E4B19D")]
    [CoClass(typeof(UCam2USB2CameraClass))]
    public interface UCam2USB2Camera : ICamera, ICameraEvents_Event
    {
    }

    [ComImport]
    [Guid("1AC7F598-194B-4B92-945C-718518E69935")]
    [CoClass(typeof(UCam2USB2ColorCameraClass))]
    public interface UCam2USB2ColorCamera : IColorCamera, ICameraEvents_Event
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
}
