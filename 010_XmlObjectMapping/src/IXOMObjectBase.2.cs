/*
 * Members shared by mapped objects: an XName, conversion to an XObject, and loading from a parent
 * element or an XObject.
 */
using System.Xml.Linq;

namespace XmlObjectMapping
{
    public interface IXOMObjectBase
    {
        XName XSourceName { get; }

        XObject ToXObject();
        void FromParentXElement(XElement parent);
        void FromXObject(XObject xobject);
        void UpdateXSource();
    }
}
