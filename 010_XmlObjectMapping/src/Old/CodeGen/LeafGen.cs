using System.Xml.Schema;
using System.Xml.Linq;

using XmlObjectMapping.Old;

/// <summary>
/// WARNING: FOLLOWING CODE IS TOTALLY AND COMPELTELY UNTESTED!!!
/// </summary>
namespace XmlObjectMapping.Old.CodeGen
{
	internal class LeafGen : ElementGen
	{
		public LeafGen(XElement xelement, XOMNode parent)
			: base(xelement, parent)
		{
		}

		/// <summary>
		/// Leaves produce no nested class.
		/// </summary>
		public override void WriteType()
		{
			// There is no type for a leaf node
		}

		public override void WriteBuildTreeEntry()
		{
			// For Name "Width" and TypeName int this emits _children["Width"] = new
			// XOMLeafNode<int>(...). The property accessors below must use the same key.
			WriteLine("_children[\"{0}\"] = new XOMLeafNode<{1}>(_xelement.GetOrCreateElement(\"{0}\"), this);", Name, TypeName);
		}

		public override void WriteProperty()
		{
			WriteLine("{0} {1} {2}", PropertyModifier, TypeName, PropertyName);
			OpenBrace();
			WriteLine("get {{ return ((XOMLeafNode<{0}>)_children[\"{1}\"]).Value; }}", TypeName, Name);
			WriteLine("set {{ ((XOMLeafNode<{0}>)_children[\"{1}\"]).Value = value; }}", TypeName, Name);
			CloseBrace();
			NewLine();
		}
	}
}
