/*
 * Mapped-object contract in the Old namespace; unlike the other IXOMObject, its XSource element
 * also has a setter.
 */
using System.Xml.Linq;

namespace XmlObjectMapping.Old
{
    public interface IXOMObject
    {
        XElement ToXElement();

        void FromXElement(XElement e);

        XElement XSource { get; set; }

        void UpdateXSource();
    }
}
