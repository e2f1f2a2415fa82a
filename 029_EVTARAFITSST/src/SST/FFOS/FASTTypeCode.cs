namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// The one-byte tag that WriteObject puts before a value of unknown static type.
    /// </summary>
    internal enum FASTTypeCode : byte
    {
        Null = 0,
        Boolean = 1,
        Int32 = 2,
        Int64 = 3,
        Double = 4,
        String = 5,
        DateTime = 6,
        Bytes = 7,
        FAST = 8,
        Serialized = 9
    }
}
