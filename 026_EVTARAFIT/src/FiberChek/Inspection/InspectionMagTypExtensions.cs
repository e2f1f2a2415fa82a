namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// Tells whether an InspectionMagType includes the high mag or the low mag image.
    /// </summary>
    public static class InspectionMagTypExtensions
    {
        /// <summary>
        /// Both counts as including the high image as well as the low one.
        /// </summary>
        public static bool IncludesHigh(this InspectionMagType t)
        {
            return t == InspectionMagType.High || t == InspectionMagType.Both;
        }

        /// <summary>
        /// Both counts as including the low image as well as the high one.
        /// </summary>
        public static bool IncludesLow(this InspectionMagType t)
        {
            return t == InspectionMagType.Low || t == InspectionMagType.Both;
        }
    }
}
