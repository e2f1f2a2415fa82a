namespace EVTARA.FIT.SST
{
    /// <summary>
    /// The kind of value a property map or property list entry holds.
    /// </summary>
    public enum SSTType
    {
        Null,
        Bool,
        Int,
        Long,
        Double,
        String,
        DateTimeOffset,
        PropertyMap,
        PropertyList
    }
}
