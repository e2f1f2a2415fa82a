/*
 * Mapped object that converts itself to and from an XElement and exposes its source element.
 */
using System.Xml.Linq;


namespace XmlObjectMapping
{
    public interface IXOMObject : IXOMObjectBase
    {
        XElement ToXElement();
        void FromXElement(XElement e);

        XElement XSource { get; }
    }
}
