namespace EVTARA.FIT.ENI.TIER1
{
    /// <summary>
    /// Defines the discipline of the device
    /// </summary>
    public enum RLDeviceType
    {
        /// <summary>
        /// Remote device
        /// </summary>
        Remote = 0,
        /// <summary>
        /// Local device
        /// </summary>
        Local = 1
    }
}
