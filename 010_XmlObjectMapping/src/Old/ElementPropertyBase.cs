using System.Xml.Linq;

namespace XmlObjectMapping.Old
{
	/// <summary>
	/// Base class for generated element properties
	/// 
	/// e.g., this would be base class of the "IgnoreSection" property, 
	/// whose text form is provided by a TypeConverter.
	/// </summary>
   public abstract class ElementPropertyBase<T> : XOMAdapterBase<T>
   {
		/// <summary>
		/// Update the xsource object with the property values, and return it
		/// Note, the compiler can't handle this one, so yo'll have to type it
		/// return (XElement)ToXObject();
		/// </summary>
		/// <returns>XObject to be inserted into a TreeElement container</returns>
		public override XObject ToXObject()
		{
			// Created once, named XSourceName. Later calls refresh and return the same instance,
			// so an element already placed in a tree updates in place.
			if (XSource == null)
				XSource = new XElement(XSourceName);

			UpdateXSource();
			return XSource;
		}

		public XElement XSource { get; protected set; }

	    protected ElementPropertyBase() { }
   }
}
