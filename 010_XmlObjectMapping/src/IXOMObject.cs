/*
 * IXOMObject is for types that map themselves to an element. IXOMConverter maps values of T to and
 * from elements from outside the type.
 */
namespace XmlObjectMapping
{
    using System.Xml.Linq;

    public interface IXOMObject : IXOMObjectBase
    {
        XElement XSource { get; }
        XElement ToXElement();
        void FromXElement(XElement e);
    }

    public interface IXOMConverter<T>
    {
        XElement ToXElement(T item);
        T FromXElement(XElement e);
    }
}
