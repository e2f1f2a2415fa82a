/*
 * Resolves the type name, property name and property modifier an element generator emits, reading
 * attributes in the generation namespace and falling back to the element's local name and
 * "public".
 */
using System;
using System.Xml.Schema;
using System.Xml.Linq;

using XmlObjectMapping.Old;

namespace XmlObjectMapping.Old.CodeGen
{
	internal abstract class ElementGen : GeneratorBase
	{
		public ElementGen(XElement xelement, XOMNode parent) : base(xelement, parent) { }

		public override void PrepareForGen()
		{
			base.PrepareForGen();
			TypeName = _xelement.GetAttributeValue(GenNS + "Type");
			if (TypeName == null)
			{
				TypeName = _xelement.Name.LocalName;
			}
			// PropertyName falls back to the already-resolved TypeName, so <Width gen:Type="int"/>
			// gets the property name "int", not "Width".
			PropertyName = _xelement.GetAttributeValue(GenNS + "PropertyName");
			if (PropertyName == null)
			{
				PropertyName = TypeName;
			}
			PropertyModifier = _xelement.GetAttributeValue(GenNS + "PropertyModifier");
			if (PropertyModifier == null)
			{
				PropertyModifier = "public";
			}
		}

		public string TypeName { get; protected set; }
		public string PropertyName { get; protected set; }
		public string PropertyModifier { get; private set; }
}
}
