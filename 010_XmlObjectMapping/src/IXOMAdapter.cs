/*
 * Contract for an XML-mapped node that exposes one typed value through Value.
 */
namespace XmlObjectMapping
{
    public interface IXOMAdapter<T> : IXOMObjectBase
    {
        T Value { get; set; }
    }
}
