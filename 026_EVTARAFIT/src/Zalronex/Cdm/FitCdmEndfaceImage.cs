/*
 * Three bitmaps of one endface: the fiber alone, the fiber with overlays, and the overlays alone.
 */
namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmEndfaceImage : JsonObject
    {
        public FitCdmBitmap FiberImage { get; set; }
        public FitCdmBitmap FiberAndOverlaysImage { get; set; }
        public FitCdmBitmap OverlaysImage { get; set; }
    }
}
