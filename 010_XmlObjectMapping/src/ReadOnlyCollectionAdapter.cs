/*
 * Maps a read-only view of a list to XML. Items load into an inner List<T>, and callers see them
 * only through a ReadOnlyCollection that wraps that same list.
 */
namespace XmlObjectMapping
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Collections.ObjectModel;

    public class ReadOnlyCollectionAdapter<T> : CollectionAdapter<ReadOnlyCollection<T>, T>
    {
        protected ReadOnlyCollection<T> _exposedCollection;

        public ReadOnlyCollectionAdapter(XName xsourceName)
            : base(xsourceName, null)
        { }

        public override XObject ToXObject()
        {
            XElement xobject = base.ToXObject() as XElement;
            xobject.SetAttributeValue("Type", DictionaryAdapter<string, string>.GetXmlSafeGenericTypeName(typeof(ReadOnlyCollection<T>)));
            return xobject;
        }

        public override ReadOnlyCollection<T> Collection
        {
            get { return this._exposedCollection; }
        }

        /// <summary>
        /// Called from the base constructor, which stores the returned list as _list. The view
        /// wraps that list, so loads that refill _list show through Collection without rebuilding
        /// the view.
        /// </summary>
        protected override ICollection<T> GetNewCollection()
        {
            List<T> list = new List<T>();
            this._exposedCollection = new ReadOnlyCollection<T>(list);
            return list;
        }

        protected override IXOMConverter<T> GetDefaultConverter()
        {
            return new ElementContentConverter<T>();
        }
    }
}
