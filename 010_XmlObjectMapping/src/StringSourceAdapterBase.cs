/*
 * Maps a typed value to a single XML string through the TypeConverter for T, using the invariant
 * culture in both directions. StringSourceAdapterBase does the conversion and leaves where the
 * string lives to GetSourceString and SetSourceString. AttributeAdapter keeps the string in one
 * XAttribute. Subclasses call InitTypeConverter in their constructors, before any sync.
 */
namespace XmlObjectMapping
{
    using System;
    using System.ComponentModel;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public abstract class StringSourceAdapterBase<T> : XOMAdapterBase<T>
    {
        protected TypeConverter _typeConverter;

        protected void InitTypeConverter()
        {
            // TypeDescriptor picks the converter by type, e.g. Int32Converter for int. A type with
            // no specific converter gets the general TypeConverter.
            this._typeConverter = TypeDescriptor.GetConverter(typeof(T));
            if (this._typeConverter == null)
            {
                throw new Exception(string.Format("Cannot find type converter for type {0}", typeof(T)));
            }
        }
     
        protected virtual void SyncFromSourceString()
        {
            string svalue = this.GetSourceString();
            // Null or empty text, such as a missing attribute or an empty element, becomes
            // default(T) instead of going through the converter.
            if (!string.IsNullOrEmpty(svalue))
            {
                this._value = (T)this._typeConverter.ConvertFromInvariantString(svalue);
            }
            else
            {
                this._value = default(T);
            }
        }

        protected virtual void SyncToSourceString()
        {
            // The invariant culture keeps the text the same on every machine, e.g. 1.5 is written
            // as "1.5" whatever the current culture.
            string svalue = this._typeConverter.ConvertToInvariantString(this._value);
            this.SetSourceString(svalue);
        }

        protected abstract string GetSourceString();

        protected abstract void SetSourceString(string svalue);
    }

    /// <summary>
    /// Maps a value to one attribute. Unlike the element adapters, it binds to the XAttribute
    /// itself.
    /// </summary>
    public class AttributeAdapter<T> : StringSourceAdapterBase<T>
    {
        public AttributeAdapter(XName attributeName)
        {
            this.AttributeName = attributeName;
            this.InitTypeConverter();
        }

        public XName AttributeName { get; set; }
        public override XName XSourceName
        {
            get { return this.AttributeName; }
            protected set { this.AttributeName = value; }
        }

        public override void UpdateXSource()
        {
            this.SyncToSourceString();
        }

        protected override string GetSourceString()
        {
            if (this._xobject != null)
            {
                return (this._xobject as XAttribute).Value;
            }
            return null;
        }

        protected override void SetSourceString(string svalue)
        {
            if (this._xobject != null)
            {
                (this._xobject as XAttribute).Value = svalue;
            }
        }

        public override XObject ToXObject()
        {
            if (this._xobject == null)
            {
                // Created unparented with empty text, then filled. A caller such as
                // GeneratedXOMObjectBase.ToXElement adds it to an element.
                this._xobject = new XAttribute(this.AttributeName, string.Empty);
            }
            this.UpdateXSource();
            return this._xobject;
        }

        public override void FromParentXElement(XElement parent)
        {
            // Adds an empty attribute to parent when it is missing, so the value loads as
            // default(T).
            this.FromXObject(parent.GetOrCreateAttribute(this.AttributeName));
        }

        public override void FromXObject(XObject xobject)
        {
            if (!(xobject is XAttribute))
            {
                throw new System.ArgumentException("Wrong argument type. Expected XAttribute");
            }
            this._xobject = xobject as XAttribute;
            this.SyncFromSourceString();
        }
    }
}
