namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// The value ranges overlap, so the region for an overlapping value depends on the caller's
    /// logic. NONE means focus is unknown; NULL means the focus bar is disabled.
    /// </summary>
    public enum FocusRegion
    {
        /// <summary>
        /// Focus values ranging from -10000 to 3200 (slightly shifted left to allow for overlap) are
        /// considered Unacceptable or colored RED
        /// </summary>
        RED,

        /// <summary>
        /// Focus values ranging from 2826 to 4799 (slightly shifted right to allow for overlap) are
        /// considered Questionable or colored YELLOW
        /// </summary>
        YELLOW,

        /// <summary>
        /// Focus values ranging from 4774 to 10000 are considered Best or colored Green
        /// </summary>
        GREEN,

        /// <summary>
        /// Focus value cannot be determined. Autofocus or spatial calibration is needed.
        /// </summary>
        NONE,

        /// <summary>
        /// Focus-bar/bluestripe ribbon is disabled
        /// </summary>
        NULL,
        Red = RED,
        Green = GREEN,
        None = NONE,
        Undefined = NULL,
        Unknown = NULL,
        Invalid = NULL,
        NearField,
        WholeImage,
        F,
        Center
    }
}
