namespace EVTARA.FIT.SST
{
    /// <summary>
    /// A property map that can be cleared as a whole, and read and set by name through an indexer
    /// (as bindings such as PersistentSettings[DataSource.IsFile] do).
    /// </summary>
    public class IndexedPropertyMap : PropertyMap
    {
        /// <summary>The value of a name, null when it is missing.</summary>
        public object this[string name]
        {
            get { return Find(name); }
            set { Set(name, value); }
        }

        public void ClearAll() { Clear(); }
    }
}
