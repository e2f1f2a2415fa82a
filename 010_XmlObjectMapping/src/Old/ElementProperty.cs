/*
 * Holds one typed value read from and written back to the Value attribute of an XElement,
 * converting text with T's TypeConverter under invariant culture. FromXElement loads the value.
 * Changes to Value stay in memory until UpdateXSource or ToXElement writes them to the attribute.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;

namespace XmlObjectMapping.Old
{
	/// <summary>
	/// Used for generated element properties (e.g. dialog height).
	/// </summary>
	public class ElementProperty<T>
	{
	    protected XElement _xelement;

	    protected T _value;

		protected TypeConverter _typeConverter;

		public ElementProperty()
		{
			TypeConverter converter = null;
			converter = TypeDescriptor.GetConverter(typeof(T));
			if (converter == null)
				throw new Exception(String.Format("Cannot find type converter for type {0}", typeof(T)));
			_typeConverter = converter;
		}

		public ElementProperty(XElement xelement)
			: this()
		{
		    FromXElement(xelement);
		}

	    public void FromXElement(XElement xelement)
		{
			if (xelement == null)
				throw new ArgumentNullException("xelement");
			_xelement = xelement;

			String val = null;
			if (_xelement.Attribute("Value") != null)
				val = _xelement.Attribute("Value").Value;
			// A missing or empty Value attribute gives default(T), e.g. 0 for int, without a
			// conversion attempt.
			if (!String.IsNullOrEmpty(val))
				_value = (T)_typeConverter.ConvertFromInvariantString(val);
			else
				_value = default(T);
		}

		/// <summary>
		/// Updates the internal XElement and returns it for writing to disk or insertion into the conf file.
		/// </summary>
		/// <returns></returns>
		public XElement ToXElement(XName name)
		{
			// A new element with the given name is created only when none was loaded; a loaded
			// element keeps its own name.
			if (_xelement == null)
				_xelement = new XElement(name);
			UpdateXSource();
			return _xelement;
		}

		public T Value
		{
			get { return _value; }
			set
			{
				_value = value;
			}
		}

		public void UpdateXSource()
		{
			if (_xelement != null)
				_xelement.SetAttributeValue("Value", _typeConverter.ConvertToInvariantString(_value));
		}
	}
}
