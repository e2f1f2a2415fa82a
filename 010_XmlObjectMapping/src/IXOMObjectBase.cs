/*
 * Common contract for anything bound to an XML node: create or update the node, or bind to it
 * directly or through a parent.
 */
namespace XmlObjectMapping
{
    using System.Xml.Linq;

    public interface IXOMObjectBase
    {
        XName XSourceName { get; }
        void UpdateXSource();

        XObject ToXObject();
        void FromParentXElement(XElement parent);
        void FromXObject(XObject xobject);
    }
}
