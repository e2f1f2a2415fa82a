/*
 * Shared base for adapters. _xobject is the XML node an adapter is bound to, and it stays null
 * until ToXObject or FromXObject binds one.
 */
namespace XmlObjectMapping
{
    using System.Xml.Linq;

    public abstract class XOMObjectBase : IXOMObjectBase
    {
        #region IXOMObjectBase Members

        public abstract XObject ToXObject();

        public abstract void FromParentXElement(XElement parent);

        public abstract void FromXObject(XObject xobject);

        public virtual XName XSourceName { get; protected set; }

        public abstract void UpdateXSource();

        #endregion

        protected XObject _xobject;
    }
}
