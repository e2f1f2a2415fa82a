namespace EVTARA.FIT.SST
{
    /// <summary>
    /// One named value of a property map, as enumerated by the map.
    /// </summary>
    public class PropertyMapEntry
    {
        public PropertyMapEntry(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public SSTType Type { get { return SSTValue.TypeOf(Value); } }
    }
}
