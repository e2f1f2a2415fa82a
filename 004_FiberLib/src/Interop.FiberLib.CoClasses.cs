#pragma warning disable 465 // Finalize: the cleanup method that the providers' Dispose calls by this name.

namespace FiberLib {
    using System;
    using System.Runtime.InteropServices;

    // Interop glue that the type library import provides and that the files beside this one
    // lack: the coclass interfaces (what `new FiberImage()` style creation and the coclasses'
    // own member types name) and the `_Event` interfaces through which .NET events on a
    // coclass reach its connection point provider.

    /// <summary>
    /// Each coclass interface carries the IID of the coclass's default interface, and
    /// CoClass names the class that `new` on the interface creates.
    /// </summary>
    [ComImport]
    [Guid("0F450414-CA27-4F9F-A2F7-1BC73A22B3E7")]
    [CoClass(typeof(FiberBitmapClass))]
    public interface FiberBitmap : IBitmap
    {
    }

    [ComImport]
    [Guid("7376D73B-8B9E-4F69-8E2D-15199733E83D")]
    [CoClass(typeof(FiberBufferClass))]
    public interface FiberBuffer : IDIBImage, IPictureExEvents_Event
    {
    }

    [ComImport]
    [Guid("9CFF3E24-FD1A-4272-BCBE-FEFD1FE3F6D4")]
    [CoClass(typeof(FiberCircleGraphicOverlayClass))]
    public interface FiberCircleGraphicOverlay : ICircleGraphicOverlay
    {
    }

    [ComImport]
    [Guid("043AF74B-58EE-45FF-B04B-BE65FE2F9787")]
    [CoClass(typeof(FiberHistogramClass))]
    public interface FiberHistogram : IHistogram
    {
    }

    [ComImport]
    [Guid("4FC6E0FA-8ECA-4E79-8593-1EE05CFE8EC0")]
    [CoClass(typeof(FiberHistogramDialogClass))]
    public interface FiberHistogramDialog : IHistogramDialog, IHistogramDialogEvents_Event
    {
    }

    [ComImport]
    [Guid("39FE4778-2F31-46E0-AFEF-0AF92F26A15F")]
    [CoClass(typeof(FiberImageClass))]
    public interface FiberImage : IImageVPAEx, IPictureExEvents_Event
    {
    }

    [ComImport]
    [Guid("F48FF2DF-6F85-4179-A1A4-96BB8C5AA48D")]
    [CoClass(typeof(FiberImageViewClass))]
    public interface FiberImageView : IImageViewDisp, IImageViewEventsDisp_Event
    {
    }

    [ComImport]
    [Guid("EF8AB3F7-9010-4AE1-ADB8-D8D9C69F79F6")]
    [CoClass(typeof(FiberLineCaliperClass))]
    public interface FiberLineCaliper : ILineCaliper
    {
    }

    [ComImport]
    [Guid("F0B8E272-149D-41AD-9DA0-6DFDAB23BA06")]
    [CoClass(typeof(FiberLineGraphicOverlayClass))]
    public interface FiberLineGraphicOverlay : ILineGraphicOverlay
    {
    }

    [ComImport]
    [Guid("97520849-F4DF-4687-82AD-14BA512D6E10")]
    [CoClass(typeof(FiberPolygonClass))]
    public interface FiberPolygon : IPolygon
    {
    }

    [ComImport]
    [Guid("74198221-74F8-4EC8-AE06-65C96C59AD32")]
    [CoClass(typeof(FiberStructuringElementClass))]
    public interface FiberStructuringElement : IStructuringElement
    {
    }

    [ComImport]
    [Guid("CF7E4F67-6089-4990-B05E-94E8D76F452B")]
    [CoClass(typeof(FiberTextGraphicOverlayClass))]
    public interface FiberTextGraphicOverlay : ITextGraphicOverlay
    {
    }

    [ComImport]
    [Guid("7BC93A81-73D2-46B7-A7D7-88E12AF76EB0")]
    [CoClass(typeof(FiberVBHelperClass))]
    public interface FiberVBHelper : IVBHelper
    {
    }

    /// <summary>
    /// The region of interest interfaces: their IIDs and members are not among these files,
    /// so they are plain managed interfaces that the coclasses below implement; nothing
    /// calls them through COM.
    /// </summary>
    public interface IRegionOfInterest {
    }

    public interface IShapeRegionOfInterest : IRegionOfInterest {
    }

    public interface ISplineImage {
    }

    public interface FiberShapeRegionOfInterest : IShapeRegionOfInterest {
    }

    public interface FiberSplineImage : ISplineImage {
    }

    /// <summary>
    /// Events of the picture objects (image and buffer), served by IPictureExEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(IPictureExEvents), typeof(IPictureExEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface IPictureExEvents_Event {
        event IPictureExEvents_OnRenderEventHandler OnRender;
    }

    /// <summary>
    /// Events of the image view, served by IImageViewEventsDisp_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(IImageViewEventsDisp), typeof(IImageViewEventsDisp_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface IImageViewEventsDisp_Event {
        event IImageViewEventsDisp_OnMouseMoveEventHandler OnMouseMove;
        event IImageViewEventsDisp_OnToolTipEventHandler OnToolTip;
    }

    /// <summary>
    /// Events of the histogram dialog, served by IHistogramDialogEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(IHistogramDialogEvents), typeof(IHistogramDialogEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface IHistogramDialogEvents_Event {
        event IHistogramDialogEvents_OnAdjustThresholdEventHandler OnAdjustThreshold;
        event IHistogramDialogEvents_OnAdjustThresholdAndParameterEventHandler OnAdjustThresholdAndParameter;
        event IHistogramDialogEvents_OnCloseEventHandler OnClose;
    }

    // The providers keep their add_/remove_ methods; the interface events forward to them.
    internal sealed partial class IPictureExEvents_EventProvider {
        event IPictureExEvents_OnRenderEventHandler IPictureExEvents_Event.OnRender { add { add_OnRender(value); } remove { remove_OnRender(value); } }

        /// <summary>
        /// The cleanup that Dispose runs: unadvises every sink still connected and releases the
        /// connection point.
        /// </summary>
        void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) return;
                foreach (IPictureExEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }

    internal sealed partial class IImageViewEventsDisp_EventProvider {
        event IImageViewEventsDisp_OnMouseMoveEventHandler IImageViewEventsDisp_Event.OnMouseMove { add { add_OnMouseMove(value); } remove { remove_OnMouseMove(value); } }
        event IImageViewEventsDisp_OnToolTipEventHandler IImageViewEventsDisp_Event.OnToolTip { add { add_OnToolTip(value); } remove { remove_OnToolTip(value); } }

        /// <summary>
        /// The cleanup that Dispose runs: unadvises every sink still connected and releases the
        /// connection point.
        /// </summary>
        void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) return;
                foreach (IImageViewEventsDisp_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }

    internal sealed partial class IHistogramDialogEvents_EventProvider {
        event IHistogramDialogEvents_OnAdjustThresholdEventHandler IHistogramDialogEvents_Event.OnAdjustThreshold { add { add_OnAdjustThreshold(value); } remove { remove_OnAdjustThreshold(value); } }
        event IHistogramDialogEvents_OnAdjustThresholdAndParameterEventHandler IHistogramDialogEvents_Event.OnAdjustThresholdAndParameter { add { add_OnAdjustThresholdAndParameter(value); } remove { remove_OnAdjustThresholdAndParameter(value); } }
        event IHistogramDialogEvents_OnCloseEventHandler IHistogramDialogEvents_Event.OnClose { add { add_OnClose(value); } remove { remove_OnClose(value); } }

        /// <summary>
        /// The cleanup that Dispose runs: unadvises every sink still connected and releases the
        /// connection point.
        /// </summary>
        void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) return;
                foreach (IHistogramDialogEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
