namespace EVTARA.FIT.SST
{
    /// <summary>
    /// A property map that can be cleared as a whole.
    /// </summary>
    public class IndexedPropertyMap : PropertyMap
    {
        public void ClearAll() { Clear(); }
    }
}
