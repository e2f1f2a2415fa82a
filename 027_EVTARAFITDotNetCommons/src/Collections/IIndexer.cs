namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// An indexed property: value by key.
    /// </summary>
    public interface IIndexer<TKey, TValue>
    {
        TValue this[TKey key] { get; set; }
    }
}
