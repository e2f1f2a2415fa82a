/*
 * Adds one typed, readable and writable Value to the shared mapped-object members.
 */
namespace XmlObjectMapping
{
    public interface IXOMAdapter<T> : IXOMObjectBase
    {
        T Value { get; set; }
    }
}
