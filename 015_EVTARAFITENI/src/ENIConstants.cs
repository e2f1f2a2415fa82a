namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines Supported ENI device types
    /// </summary>
    public enum ENIDeviceType
    {
        /// <summary>
        /// Unknown device
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 85
        /// </summary>
        OLP_85 = 1,
        /// <summary>
        /// 85P
        /// </summary>
        OLP_85P = 2,
        /// <summary>
        /// 87
        /// </summary>
        OLP_87 = 3,
        /// <summary>
        /// 87P
        /// </summary>
        OLP_87P = 4,
        /// <summary>
        /// OLT 85
        /// </summary>
        OLT_85 = 5,
        /// <summary>
        /// OLT 85P
        /// </summary>
        OLT_85P = 6,
        /// <summary>
        /// ORL 85
        /// </summary>
        ORL_85 = 7,
        /// <summary>
        /// OLS 85
        /// </summary>
        OLS_85 = 8,
        /// <summary>
        /// OLTS 85
        /// </summary>
        OLTS_85 = 9,
        /// <summary>
        /// OLTS 85P
        /// </summary>
        OLTS_85P = 10
    }

    /// <summary>
    /// Defines fiber polarity types
    /// </summary>
    public enum FIBER_POLARITY
    {
        /// <summary>
        /// Not applicable
        /// </summary>
        NA = 0,
        /// <summary>
        /// Polarity A
        /// </summary>
        A = 1,
        /// <summary>
        /// Polarity B
        /// </summary>
        B = 2,
        /// <summary>
        /// Polarity C
        /// </summary>
        C = 3
    }

    /// <summary>
    /// Defines optical measurement modes
    /// </summary>
    public enum OpticalMeasurementMode
    {
        /// <summary>
        /// Absolute measurement
        /// </summary>
        Absolute = 0,
        /// <summary>
        /// Relative measurement
        /// </summary>
        Relative = 1,
        /// <summary>
        /// Pass/fail measurement
        /// </summary>
        PassFail = 2
    }

    /// <summary>
    /// Defines optical power units
    /// </summary>
    public enum OpticalPowerUnit
    {
        /// <summary>
        /// Decibel-milliwatts
        /// </summary>
        dBm = 0,
        /// <summary>
        /// Watts
        /// </summary>
        Watts = 1
    }

    /// <summary>
    /// Defines the status of a reading
    /// </summary>
    public enum ReadingStatus
    {
        /// <summary>
        /// Invalid reading
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// Reading is in range
        /// </summary>
        InRange = 1,
        /// <summary>
        /// Reading is under range
        /// </summary>
        UnderRange = 2,
        /// <summary>
        /// Reading is over range
        /// </summary>
        OverRange = 3
    }
}
