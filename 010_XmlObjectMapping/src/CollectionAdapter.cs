/*
 * Maps a collection to one XML element, with one child element per item. CollectionAdapter holds
 * the in-memory collection and turns each item to or from an XElement through a converter.
 * DictionaryAdapter, with DictionaryEntryConverter, stores each pair as a KeyValuePair element
 * with Key and Value children. DictionaryConverter wraps a whole dictionary in a DictionaryAdapter
 * so that the dictionary can itself be a value, and the DictionaryAdapter static constructor
 * registers it in XOMConverters for that purpose. Reading replaces the collection's contents from
 * the element, and writing rebuilds the element's children from the collection.
 */
namespace XmlObjectMapping
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Subclasses choose the concrete collection through GetNewCollection and the fallback item
    /// converter through GetDefaultConverter. This base creates the collection object once and
    /// never replaces it. XML loads clear and refill it.
    /// </summary>
    public abstract class CollectionAdapter<TCollection, T> : XOMAdapterBase<ICollection<T>>
        where TCollection : ICollection<T>
    {
        /// <summary>
        /// A null converter is allowed. In that case items are built through T's public
        /// parameterless constructor and IXOMObject, or through the subclass default converter when
        /// T lacks either.
        /// </summary>
        public CollectionAdapter(XName xsourceName, IXOMConverter<T> converter)
        {
            _converter = converter;
            // GetNewCollection runs here, inside the base constructor and before any subclass
            // constructor body, so an override can rely only on its own field initializers.
            this._list = GetNewCollection();
            this._value = this._list;
            this.XSourceName = xsourceName;

            if (null == this._converter)
            {
                // If T doesn't implement the IXOMObject interface or has no public parameterless
                // constructor and the user didn't provide a converter, we use a default converter.
                this._TNewConstructor = typeof(T).GetConstructor(Type.EmptyTypes);
                // Both checks must pass for _converter to stay null. _TNewConstructor is only set
                // on this path, so it stays null when a converter is supplied.
                if (!typeof(IXOMObject).IsAssignableFrom(typeof(T)) || this._TNewConstructor == null)
                {
                    this._converter = GetDefaultConverter();
                }
            }
        }

        protected static readonly object[] Empty = new object[] { };
        /// <summary>
        /// With no converter, the item is built through the parameterless constructor and then
        /// reads itself from e. The constructor checks guarantee that T is an IXOMObject on that
        /// path.
        /// </summary>
        protected virtual T ItemFromXElement(XElement e)
        {
            // Use user provider converter or fallback to T constructor
            if (null != this._converter)
            {
                return this._converter.FromXElement(e);
            }
            else
            {
                T item = (T)this._TNewConstructor.Invoke(Empty);
                ((IXOMObject)item).FromXElement(e);
                return item;
            }
        }

        /// <summary>
        /// The cast holds for the same reason as in ItemFromXElement: _converter is null only when
        /// T implements IXOMObject.
        /// </summary>
        protected XElement ItemToXElement(T item)
        {
            // Use user provider converter or fallback to T constructor
            if (null != this._converter)
            {
                return this._converter.ToXElement(item);
            }
            else
            {
                return ((IXOMObject)item).ToXElement();
            }
        }

        /// <summary>
        /// Typed view of the same object as _list. The cast works because GetNewCollection returns
        /// a TCollection, e.g. a Dictionary&lt;K,V&gt; for IDictionary&lt;K,V&gt;.
        /// </summary>
        public virtual TCollection Collection
        {
            get { return (TCollection)this._list; }
        }

        public IXOMConverter<T> Converter
        {
            get { return this._converter;}
        }

        public override ICollection<T> Value
        {
            get
            {
                return base.Value;
            }
            // The collection instance cannot be swapped. Callers change its contents through
            // Collection, AddValueAsXml or FromXObject.
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Creates the element named XSourceName on first use and keeps it, so later calls rewrite
        /// the children of that same element. Attributes on it, such as Type, stay in place.
        /// </summary>
        public override XObject ToXObject()
        {
            if (this._xobject == null)
            {
                this._xobject = new XElement(this.XSourceName);
            }
            this.UpdateXSource();
            return this._xobject;
        }

        public override void FromParentXElement(XElement parent)
        {
            // Binds to the child named XSourceName, adding an empty one to parent if it is
            // missing, which loads an empty collection.
            this.FromXObject(parent.GetOrCreateElement(this.XSourceName));
        }

        /// <summary>
        /// Only child elements are read; attributes and text are ignored. For a dictionary, a
        /// repeated Key makes Add throw, and the entries read before it stay in the collection.
        /// </summary>
        public override void FromXObject(XObject xobject)
        {
            if (!(xobject is XElement))
            {
                throw new System.ArgumentException("Wrong argument type. Expected XElement");
            }
            this._xobject = xobject;
            // Clearing first makes each load replace the current items rather than append to them.
            this._list.Clear();
            foreach (XElement e in (this._xobject as XElement).Elements())
            {
                T item = ItemFromXElement(e);
                this._list.Add(item);
            }
        }

        /// <summary>
        /// Needs a bound element from ToXObject or FromXObject. Every child element is removed and
        /// one is appended per item, in collection order, so direct edits to the XML children are
        /// lost.
        /// </summary>
        public override void UpdateXSource()
        {
            (this._xobject as XElement).RemoveElements();
            foreach (T item in this._list)
            {
                (this._xobject as XElement).Add(ItemToXElement(item));
            }
        }

        /// <summary>
        /// Parses one item element, e.g.
        /// &lt;KeyValuePair&gt;&lt;Key&gt;a&lt;/Key&gt;&lt;Value&gt;1&lt;/Value&gt;&lt;/KeyValuePair&gt;
        /// for a string-to-int dictionary, and adds it to the collection only. The XML changes on
        /// the next UpdateXSource.
        /// </summary>
        public void AddValueAsXml(string elementXml)
        {
            this._list.Add(ItemFromXElement(XElement.Parse(elementXml)));
        }

        protected abstract ICollection<T> GetNewCollection();
        protected abstract IXOMConverter<T> GetDefaultConverter();
        protected ICollection<T> _list;
        protected IXOMConverter<T> _converter;
        protected ConstructorInfo _TNewConstructor;
    }

    public class DictionaryAdapter<K, V> : CollectionAdapter<IDictionary<K, V>, KeyValuePair<K, V>>
    {
        /// <summary>
        /// Runs once per closed K, V before the first DictionaryAdapter&lt;K,V&gt; exists. From
        /// then on, XOMConverters.Resolve&lt;IDictionary&lt;K,V&gt;&gt; returns a
        /// DictionaryConverter, so a dictionary of that type can be a value inside another
        /// dictionary.
        /// </summary>
        static DictionaryAdapter()
        {
            XOMConverters.Register<IDictionary<K, V>, DictionaryConverter<K, V>>();
        }
        public DictionaryAdapter(XName xsourceName)
            : base(xsourceName, null)
        { }

        public override XObject ToXObject()
        {
            XElement xobject = base.ToXObject() as XElement;
            // Sets a Type attribute, e.g. "IDictionary(String,Int32)" for IDictionary<string,int>.
            xobject.SetAttributeValue("Type", GetXmlSafeGenericTypeName(typeof(IDictionary<K, V>)));
            return xobject;
        }

        protected override ICollection<KeyValuePair<K, V>> GetNewCollection()
        {
            return new Dictionary<K, V>();
        }

        protected override IXOMConverter<KeyValuePair<K, V>> GetDefaultConverter()
        {
            return new DictionaryEntryConverter<K, V>();
        }

        /// <summary>
        /// Removes the backtick arity and uses parentheses, recursing into type arguments. For
        /// example, IList&lt;KeyValuePair&lt;string,int&gt;&gt; has the Name IList`1, which is cut
        /// to IList, giving IList(KeyValuePair(String,Int32)). Non-generic types, arrays included,
        /// keep their plain Name, e.g. Int32[].
        /// </summary>
        public static string GetXmlSafeGenericTypeName(Type t)
        {
            StringBuilder sb = new StringBuilder();
            string name = t.Name;
            if (t.IsGenericType)
            {
                int index = name.IndexOf('`');
                sb.Append(name.Substring(0, index));
                sb.Append("(");
                List<string> args = new List<string>();
                foreach (Type a in t.GetGenericArguments())
                {
                    args.Add(GetXmlSafeGenericTypeName(a));
                }
                sb.Append(String.Join(",", args.ToArray()));
                sb.Append(")");
            }
            else
            {
                sb.Append(name);
            }
            return sb.ToString();
        }
    }

    public class DictionaryConverter<K, V> : XmlObjectMapping.IXOMConverter<IDictionary<K, V>>
    {
        #region IXOMConverter Members

        /// <summary>
        /// Copies the entries into a fresh adapter whose element is named Dictionary. The returned
        /// element has the Type attribute and one KeyValuePair child per entry.
        /// </summary>
        public XElement ToXElement(IDictionary<K, V> item)
        {
            DictionaryAdapter<K, V> adapter = new DictionaryAdapter<K,V>("Dictionary");
            foreach (KeyValuePair<K ,V> kvp in item)
            {
                adapter.Collection.Add(kvp);
            }
            return adapter.ToXObject() as XElement;
        }

        /// <summary>
        /// The element's name is not checked. Its KeyValuePair children are read into a new
        /// Dictionary&lt;K,V&gt;, which is returned.
        /// </summary>
        public IDictionary<K, V> FromXElement(XElement e)
        {
            DictionaryAdapter<K, V> adapter = new DictionaryAdapter<K, V>("Dictionary");
            adapter.FromXObject(e);
            return adapter.Collection;
        }

        #endregion
    }

    /// <summary>
    /// Keys are always invariant-culture strings from the K TypeConverter. Values use the
    /// XOMConverter registered for V when one resolves at construction, nested as a child of Value.
    /// Otherwise they use the V TypeConverter's string.
    /// </summary>
    public class DictionaryEntryConverter<K, V> : XmlObjectMapping.IXOMConverter<KeyValuePair<K, V>>
    {
        public DictionaryEntryConverter()
        {
            this._keyConverter = TypeDescriptor.GetConverter(typeof(K));
            if (null == this._keyConverter)
            {
                throw new Exception(string.Format("Cannot find type converter for type {0}", typeof(K)));
            }

            // Resolution happens once, here, so a converter registered for V later is not seen by
            // this instance.
            this._valueXOMConverter = XmlObjectMapping.XOMConverters.Resolve<V>();
            if (null == this._valueXOMConverter)
            {
                this._valueConverter = TypeDescriptor.GetConverter(typeof(V));
                if (null == this._valueConverter)
                {
                    throw new Exception(string.Format("Cannot find type converter for type {0}", typeof(V)));
                }
            }
        }

        protected TypeConverter _keyConverter;
        protected TypeConverter _valueConverter;
        protected XmlObjectMapping.IXOMConverter<V> _valueXOMConverter;

        #region IXOMConverter<KeyValuePair<K,V>> Members

        public XElement ToXElement(KeyValuePair<K, V> item)
        {
            XElement e = new XElement("KeyValuePair");
            XElement keyE = new XElement("Key");
            keyE.Value = this._keyConverter.ConvertToInvariantString(item.Key);
            XElement valueE = new XElement("Value");
            if (null != this._valueXOMConverter)
            {
                valueE.Add(this._valueXOMConverter.ToXElement(item.Value));
            }
            else
            {
                valueE.Value = this._valueConverter.ConvertToInvariantString(item.Value);
            }
            e.Add(keyE, valueE);
            return e;
        }

        public KeyValuePair<K, V> FromXElement(XElement e)
        {
            // A missing Key or Value element makes this read throw.
            K k = (K)this._keyConverter.ConvertFromInvariantString(e.Element("Key").Value);
            V v = default(V);
            if (null != this._valueXOMConverter)
            {
                // Single throws unless Value holds exactly one child element, the one the
                // registered converter wrote.
                v = this._valueXOMConverter.FromXElement(e.Element("Value").Elements().Single());
            }
            else
            {
                v = (V)this._valueConverter.ConvertFromInvariantString(e.Element("Value").Value);
            }
            return new KeyValuePair<K, V>(k, v);
        }

        #endregion
    }
}
