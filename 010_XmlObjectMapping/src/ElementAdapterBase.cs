/*
 * Maps one typed value to an XML element, stored either as the element's text
 * (ElementContentAdapter) or as one attribute on it (ElementAttributeAdapter, attribute Value
 * unless another name is given). ElementAdapterBase binds the element and routes reads and writes
 * through the string conversion of StringSourceAdapterBase. The subclasses decide where in the
 * element the string lives. The value reaches XML only on UpdateXSource or ToXObject, and is read
 * back only on FromXObject or FromParentXElement.
 */
namespace XmlObjectMapping
{
    using System;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public abstract class ElementAdapterBase<T> : StringSourceAdapterBase<T>
    {
        public XName ElementName { get; set; }

        /// <summary>
        /// XSourceName and ElementName are one value. Setting either changes the name used for
        /// later binds and new elements.
        /// </summary>
        public override XName XSourceName
        {
            get { return this.ElementName; }
            protected set { this.ElementName = value; }
        }

        public override void FromParentXElement(XElement parent)
        {
            // Creates the child in parent if it is missing. A new child has no text or attribute,
            // so the value loads as default(T).
            this.FromXObject(parent.GetOrCreateElement(this.ElementName));
        }

        public override void FromXObject(XObject xobject)
        {
            if (!(xobject is XElement))
            {
                throw new System.ArgumentException("Wrong argument type. Expected XElement");
            }
            this._xobject = xobject;
            SyncFromSourceString();
        }

        public override void UpdateXSource()
        {
            this.SyncToSourceString();
        }

        /// <summary>
        /// Builds an unparented element on first use and reuses it afterwards, writing the current
        /// value into it on each call.
        /// </summary>
        public override XObject ToXObject()
        {
            if (this._xobject == null)
            {
                this._xobject = new XElement(this.ElementName);
            }
            this.UpdateXSource();
            return this._xobject;
        }
    }

    public class ElementContentAdapter<T> : ElementAdapterBase<T>
    {
        /// <summary>
        /// The element name defaults to the short type name, e.g. Int32 for int.
        /// </summary>
        public ElementContentAdapter() : this(typeof(T).Name) { }

        public ElementContentAdapter(XName elementName)
        {
            this.ElementName = elementName;
            this.InitTypeConverter();
        }

        protected override string GetSourceString()
        {
            if (this._xobject != null)
            {
                // XElement.Value joins all descendant text, so text inside nested child elements
                // is read as part of the string.
                return (this._xobject as XElement).Value;
            }
            return null;
        }

        protected override void SetSourceString(string svalue)
        {
            // Does nothing until an element is bound. Setting Value replaces any child nodes with
            // the text.
            if (this._xobject != null)
            {
                (this._xobject as XElement).Value = svalue;
            }
        }
    }

    public class ElementAttributeAdapter<T> : ElementAdapterBase<T>
    {
        public ElementAttributeAdapter() : this(typeof(T).Name) { }

        public ElementAttributeAdapter(XName elementName)
            : this(elementName, "Value", null) 
        { }

        public ElementAttributeAdapter(XName elementName, string initValueStr)
            : this(elementName, "Value", initValueStr)
        { }

        public ElementAttributeAdapter(XName elementName, XName attributeName, string initValueStr)
        {
            this.ElementName = elementName;
            this.AttributeName = attributeName;
            this.InitTypeConverter();
            // A null or empty initValueStr leaves the value at default(T). Otherwise the string is
            // parsed with the invariant culture, e.g. "42" becomes 42 for int.
            if (!string.IsNullOrEmpty(initValueStr))
            {
                this._value = (T)this._typeConverter.ConvertFromInvariantString(initValueStr);
            }
        }

        public XName AttributeName { get; set; }

        protected override string GetSourceString()
        {
            // A missing attribute yields null, which SyncFromSourceString maps to default(T).
            if (this._xobject != null && (this._xobject as XElement).Attribute(this.AttributeName) != null)
            {
                return (this._xobject as XElement).Attribute(this.AttributeName).Value;
            }
            return null;
        }

        protected override void SetSourceString(string svalue)
        {
            // Creates or overwrites the attribute. A null string removes it, as SetAttributeValue
            // does.
            if (this._xobject != null)
            {
                (this._xobject as XElement).SetAttributeValue(this.AttributeName, svalue);
            }
        }
    }
}
