namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Specifies the exposure finder algorithm type.
    /// </summary>
    public enum ExpFinderAlgorithm
    {
        /// <summary>
        /// The classic multi-state algorithm used in CI-7000 for a bouncing light source.
        /// </summary>
        Classic,

        /// <summary>
        /// The new foreground finder algorithm that uses a gaussian to model the foreground
        /// signal.  It adaptively moves the mean of the gaussian closer to the target
        /// value until it is within tolerance.
        /// </summary>
        ProportionalControl,
        Linear
    }
}
