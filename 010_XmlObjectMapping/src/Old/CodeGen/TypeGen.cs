/*
 * Emits a class deriving from XOMNode for one element. The class has a constructor calling
 * BuildTree, a BuildTree override registering each ElementGen child under its element name, one
 * property per child, and then each child's nested type. Type modifiers come from a
 * comma-separated TypeModifiers attribute and default to public.
 */
using System;
using System.Xml.Schema;
using System.Linq;
using System.Xml.Linq;

using XmlObjectMapping.Old;

namespace XmlObjectMapping.Old.CodeGen
{
	internal class TypeGen : ElementGen
	{
		public TypeGen(XElement xelement, XOMNode parent)
			: base(xelement, parent)
		{
		}

		public override void PrepareForGen()
		{
			base.PrepareForGen();
			String typeModifiers = _xelement.GetAttributeValue(GenNS + "TypeModifiers");
			if (typeModifiers != null)
			{
				// "public, sealed" splits into "public" and " sealed", and the loop trims them to
				// public and sealed.
				TypeModifiers = typeModifiers.Split(new char[] { ',' });
				for (int i = 0; i < TypeModifiers.Length; i++)
					TypeModifiers[i] = TypeModifiers[i].Trim();
			}
			else
				TypeModifiers = Enumerable.Repeat("public", 1).ToArray();
		}

		public string[] TypeModifiers { get; private set; }

		public override void WriteType()
		{
			WriteLine("{0} class {1} : XOMNode", String.Join(" ", TypeModifiers), TypeName);
			OpenBrace();
			WriteLine("public {0}(XElement xelement, XOMNode parent)", TypeName);
			WriteLine("{0}: base(xelement, parent)", IndentString);
			OpenBrace();
			WriteLine("BuildTree();");
			CloseBrace();
			NewLine();

			WriteLine("protected override void BuildTree()");
			OpenBrace();
			WriteLine("_children.Clear();");
			foreach (ElementGen g in _children.OfType<ElementGen>())
				g.WriteBuildTreeEntry();
			CloseBrace();
			NewLine();

			foreach (ElementGen g in _children.OfType<ElementGen>())
				g.WriteProperty();

			// Child types are written inside this class body, so they become nested classes.
			foreach (ElementGen g in _children.OfType<ElementGen>())
				g.WriteType();

			--IndentLevel;
			CloseBrace();
			NewLine();
		}

		public override void WriteBuildTreeEntry()
		{
			WriteLine("_children[\"{0}\"] = new {1}(_xelement.GetOrCreateElement(\"{0}\"), this);", Name, TypeName);
		}

		public override void WriteProperty()
		{
			WriteLine("{0} {1} {2}", PropertyModifier, TypeName, PropertyName);
			OpenBrace();
			// Branch properties get only a getter, which casts the stored child node to its
			// generated type.
			WriteLine("get {{ return ({0})_children[\"{1}\"]; }}", TypeName, Name);
			CloseBrace();
			NewLine();
		}
	}
}
