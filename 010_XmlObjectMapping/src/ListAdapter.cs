/*
 * Maps a list to an element with one child per item and tags the element with a Type attribute
 * such as IList(Int32). ElementContentConverter handles plain items by running each one through an
 * ElementContentAdapter.
 */
namespace XmlObjectMapping
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Items are stored as child elements. A T without IXOMObject or without a parameterless
    /// constructor is stored as element text.
    /// </summary>
    public class ListAdapter<T> : CollectionAdapter<IList<T>, T>
    {
        public ListAdapter(XName xsourceName)
            : base(xsourceName, null)
        { }

        public override XObject ToXObject()
        {
            XElement xobject = base.ToXObject() as XElement;
            // GetXmlSafeGenericTypeName is static, so the DictionaryAdapter type arguments only
            // select a closed class to call it on.
            xobject.SetAttributeValue("Type", DictionaryAdapter<string, string>.GetXmlSafeGenericTypeName(typeof(IList<T>)));
            return xobject;
        }

        protected override ICollection<T> GetNewCollection()
        {
            return new List<T>();
        }

        protected override IXOMConverter<T> GetDefaultConverter()
        {
            return new ElementContentConverter<T>();
        }
    }

    public class ElementContentConverter<T> : XmlObjectMapping.IXOMConverter<T>
    {
        #region IXOMConverter Members

        /// <summary>
        /// Each item becomes an element named after T with the value as its text, e.g. 5 as
        /// &lt;Int32&gt;5&lt;/Int32&gt;.
        /// </summary>
        public XElement ToXElement(T item)
        {
            ElementContentAdapter<T> adapter = new ElementContentAdapter<T>();
            adapter.Value = item;
            return adapter.ToXObject() as XElement;
        }

        /// <summary>
        /// The element's name is not checked, and empty text reads as default(T).
        /// </summary>
        public T FromXElement(XElement e)
        {
            ElementContentAdapter<T> adapter = new ElementContentAdapter<T>();
            adapter.FromXObject(e);
            return adapter.Value;
        }

        #endregion
    }
}
