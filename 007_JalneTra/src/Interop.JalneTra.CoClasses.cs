#pragma warning disable 465 // Finalize: the cleanup method that the provider's Dispose calls by this name.

namespace JalneTra
{
    using System;
    using System.Runtime.InteropServices;

    // Interop glue that the type library import provides and that the files beside this one
    // lack: the coclass interfaces (each with the IID of its coclass's default interface, and
    // CoClass naming the class that `new` on the interface creates) and the `_Event` interface
    // through which .NET events on a coclass reach its connection point provider.

    [ComImport]
    [Guid("D540E3CB-D320-42cf-B7C3-C36F3D9AC05F")]
    [CoClass(typeof(DetailedInspectionResultClass))]
    public interface DetailedInspectionResult : IDetailedInspectionResult
    {
    }

    [ComImport]
    [Guid("77B0C3CD-0515-4adb-866D-AF475EB0FCDE")]
    [CoClass(typeof(InspectFiberClass))]
    public interface InspectFiber : IInspectFiber, IInspectFiberAdviseSink_Event
    {
    }

    [ComImport]
    [Guid("77B0C3CD-0515-4adb-866D-AF475EB0FCDE")]
    [CoClass(typeof(InspectJewelFiberClass))]
    public interface InspectJewelFiber : IInspectFiber
    {
    }

    [ComImport]
    [Guid("77B0C3CD-0515-4adb-866D-AF475EB0FCDE")]
    [CoClass(typeof(InspectRibbonFiberClass))]
    public interface InspectRibbonFiber : IInspectFiber, IInspectFiberAdviseSink_Event
    {
    }

    [ComImport]
    [Guid("EAFF6165-50CB-4256-9B1C-84168DB34B3C")]
    [CoClass(typeof(InspectionCriteriaClass))]
    public interface InspectionCriteria : IInspectionCriteria
    {
    }

    [ComImport]
    [Guid("8BF1EC4B-3DAA-4E14-9357-785438347E01")]
    [CoClass(typeof(InspectionHelperClass))]
    public interface InspectionHelper : IInspectionHelperDisp
    {
    }

    [ComImport]
    [Guid("4A7726BE-DEF6-494C-95A3-B712F2EE5EBB")]
    [CoClass(typeof(InspectionResultClass))]
    public interface InspectionResult : IInspectionResult, IInspectionResultAux
    {
    }

    [ComImport]
    [Guid("40754747-0E6A-435E-A21C-071A2A414F09")]
    [CoClass(typeof(InspectionZoneClass))]
    public interface InspectionZone : IInspectionZone
    {
    }

    [ComImport]
    [Guid("035AE710-FF44-4EB6-B1FA-576557F5D11E")]
    [CoClass(typeof(ProfileLineGraphicOverlayClass))]
    public interface ProfileLineGraphicOverlay : IProfileLineGraphicOverlay
    {
    }

    [ComImport]
    [Guid("E083CD5A-C966-4E25-913C-B1A716C1857E")]
    [CoClass(typeof(ScratchClass))]
    public interface Scratch : IScratch
    {
    }

    [ComImport]
    [Guid("EA9B9EDB-5198-45B9-A9AA-D3B4C36653CC")]
    [CoClass(typeof(ScratchGraphicOverlayClass))]
    public interface ScratchGraphicOverlay : IScratchGraphicOverlay
    {
    }

    [ComImport]
    [Guid("D563DC4F-2B7D-4089-9586-118EBF9C95B2")]
    [CoClass(typeof(StitchInspectionResultsClass))]
    public interface StitchInspectionResults : IStitchedGraphicOverlay
    {
    }


    /// <summary>
    /// The zone result and particle objects: their coclasses are not among these files, and the
    /// IIDs and members of their base interfaces are not known. The coclass interfaces carry
    /// the IID of the Aux interface that the callers use on these objects, so a returned
    /// object is asked for an interface it answers.
    /// </summary>
    public interface IInspectionZoneResult
    {
    }

    public interface IParticle
    {
    }

    [ComImport]
    [Guid("BA414174-0CD1-4D95-B104-9FCA8E78211E")]
    public interface InspectionZoneResult : IInspectionZoneResultAux
    {
    }

    [ComImport]
    [Guid("27498AE4-ACA4-4C31-BACB-988F8CD51517")]
    public interface Particle : IParticleAux
    {
    }

    /// <summary>
    /// Events of the coclasses that source IInspectFiberAdviseSink, served by IInspectFiberAdviseSink_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(IInspectFiberAdviseSink), typeof(IInspectFiberAdviseSink_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface IInspectFiberAdviseSink_Event
    {
        event IInspectFiberAdviseSink_OnContinueInspectionEventHandler OnContinueInspection;
    }

    internal sealed partial class IInspectFiberAdviseSink_EventProvider
    {
        // The provider keeps its add_/remove_ methods; the interface event forwards to them.
        event IInspectFiberAdviseSink_OnContinueInspectionEventHandler IInspectFiberAdviseSink_Event.OnContinueInspection { add { add_OnContinueInspection(value); } remove { remove_OnContinueInspection(value); } }

        /// <summary>
        /// The cleanup that Dispose runs: unadvises every sink still connected and releases the
        /// connection point.
        /// </summary>
        void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) return;
                foreach (IInspectFiberAdviseSink_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
