/*
 * Converts items of type T to an XElement and back again.
 */
using System.Xml.Linq;

namespace XmlObjectMapping
{
    public interface IXOMConverter<T>
    {
        XElement ToXElement(T item);
        T FromXElement(XElement e);
    }
}
