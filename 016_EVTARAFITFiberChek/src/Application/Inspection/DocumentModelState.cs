/*
 * An immutable value holding the view settings for an inspection document: magnification, overlay
 * visibility and scratch view visibility.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public struct DocumentModelState
    {
        /// <summary>
        /// The starting state has low magnification, overlays shown and the scratch view hidden.
        /// </summary>
        public static readonly DocumentModelState Default = new DocumentModelState(MagnificationType.Low, true, false);

        public readonly MagnificationType Magnification;
        public readonly bool ShowOverlays;
        public readonly bool ShowScratchView;

        public DocumentModelState(MagnificationType mag, bool showOverlays, bool showScratchView)
        {
            Magnification = mag;
            ShowOverlays = showOverlays;
            ShowScratchView = showScratchView;
        }
    }
}
