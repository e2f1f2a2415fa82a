/*
 * Tree node holding a typed value parsed from its element's Value attribute through T's
 * TypeConverter; SyncToXml writes the current value back as invariant text.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;

namespace XmlObjectMapping.Old
{
	public class XOMLeafNode<T> : XOMNode  
	{
		protected T _value;

		protected TypeConverter _typeConverter;

		public XOMLeafNode(XElement xelement, XOMNode parent)
			: base(xelement, parent)
		{
			_typeConverter = FindConverter();
			String val = null;
			if (_xelement.Attribute("Value") != null)
				val = _xelement.Attribute("Value").Value;
			// An absent or empty attribute leaves default(T) and skips conversion.
			if (!String.IsNullOrEmpty(val))
				_value = (T)_typeConverter.ConvertFromInvariantString(val);
			else
				_value = default(T);
		}

		protected static TypeConverter FindConverter()
		{
			TypeConverter converter = null;
			converter = TypeDescriptor.GetConverter(typeof(T));
			if (converter == null)
				throw new Exception(String.Format("Cannot find type converter for type {0}", typeof(T)));
			return converter;
		}

		public T Value
		{
			get { return _value; }
			set
			{
				_value = value;
			}
		}

		/// <summary>
		/// Does not call the base recursion, so child nodes under a leaf are not synced.
		/// </summary>
		public override void SyncToXml()
		{
			_xelement.SetAttributeValue("Value", _typeConverter.ConvertToInvariantString(_value));
		}
	}
}
