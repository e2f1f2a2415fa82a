/*
 * Generates a TreeSettingsNode subclass for one settings element. BuildProperties classifies each
 * non-metadata, non-ignored child: any with real children becomes a branch; otherwise the Type
 * metadata prefix picks a list, dictionary or read-only collection leaf, and anything else becomes
 * a plain leaf. The IsTreeSettingsRoot metadata switches the emitted constructors between a
 * parameterless root form and a parent/name form, and changes New to match. The empty constructor
 * concatenates every property generator's statements before setting XSourceName.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Linq;

using XmlObjectMapping.CodeGen;

namespace XmlObjectMapping.TreeSettings.CodeGen
{
   internal class SettingsNodeGen : ClassGen
	{
		private bool _isRoot;

		public SettingsNodeGen(XElement xelement, ICodeGenContext context)
			: base(xelement, /*implicitPropDef := */ true, /*derived := */ true, context)
		{
			// A missing attribute defaults to "false"; an unparsable value leaves _isRoot false,
			// since TryParse sets false on failure.
			bool parsed = Boolean.TryParse(InternalUtils.MetaProperty(_xelement, "IsTreeSettingsRoot", "false"), out _isRoot);
			Usings.Add(typeof(TreeSettingsNode).Namespace);
		}

		#region Property Building
		protected override void BuildProperties(Boolean implicitPropDef)
		{
			foreach (XElement xe in _xelement.Elements().Where(e => e.Name.Namespace != GenNS && !e.Ignore()))
			{
				// A node is a branch if it has children (and the children aren't just metaproperties)
				if (xe.Elements().Where(e1 => e1.Name.Namespace != GenNS && !e1.Ignore()).Count() > 0)
					_propGens.Add(new BranchPropertyGen(xe));
				else if (xe.MetaProperty("Type", "").StartsWith("IList"))
					_propGens.Add(new ListLeafPropertyGen(xe));
				else if (xe.MetaProperty("Type", "").StartsWith("IDictionary"))
					_propGens.Add(new DictionaryLeafPropertyGen(xe));
				else if (xe.MetaProperty("Type", "").StartsWith("ReadOnlyCollection"))
					_propGens.Add(new ReadOnlyCollectionLeafPropertyGen(xe));
				else
				{
               // Observability defaults to true; an unparsable value becomes false, which turns
               // change notification off for that leaf.
               var s = xe.MetaProperty("IsObservable", "true");
               bool b = false;
               Boolean.TryParse(s, out b);
					_propGens.Add(new LeafPropertyGen(xe, !b));
				}
			}
			// Each generator's usings are merged into the class, e.g.
			// System.Collections.ObjectModel from list leaves.
			foreach (PropertyGen pg in _propGens)
				Usings.AddRange(pg.Usings);
		}
		#endregion

		#region Code Writing



		protected override void WriteClassDeclarationLine()
		{
			// With GenerateInterface set, a class Foo also declares IFoo.
			if (GenerateInterface)
				WriteLine("{0} class {1} : TreeSettingsNode, I{1}",
					String.Join(" ", TypeModifiers), TypeName);
			else
				WriteLine("{0} class {1} : TreeSettingsNode",
					String.Join(" ", TypeModifiers), TypeName);
		}

		protected override void WriteConstructors()
		{
			#region Empty constructor (used to construct from existing data)
			if (_isRoot)
			{
				WriteLine("public {0}()", TypeName);
				WriteLine("{0}: base(null, \"{1}\")", _writer.IndentString, _xelement.Name.LocalName);
			}
			else
			{
				WriteLine("public {0}(TreeSettingsNode parent, String name)", TypeName);
				WriteLine("{0}: base(parent, name)", _writer.IndentString, _xelement.Name.LocalName);
			}
			OpenBrace();
			foreach (PropertyGen pg in _propGens)
			{
				foreach (String s in pg.GetConstructorStatements())
					WriteLine(s);
			}
			WriteLine("XSourceName = \"{0}\";", _xelement.Name.LocalName);
			CloseBrace();
			NewLine();
			#endregion

			#region File path-based constructor (must appear after impl-specific constructor)
			// Only roots get a file constructor; it chains to the parameterless one, then loads
			// the document's root element.
			if (_isRoot)
			{
				WriteLine("public {0}(String sourceFilePath)", TypeName);
				WriteLine("{0}: this()", _writer.IndentString);
				OpenBrace();
				WriteLine("FromXElement(XDocument.Load(sourceFilePath).Root);");
				CloseBrace();
				NewLine();
			}
			#endregion

			#region XElement constructor
			// This constructor chains to the matching empty constructor, so all properties exist
			// before FromXElement fills them.
			if (_isRoot)
			{
				WriteLine("public {0}(XElement xelement)", TypeName);
				WriteLine("{0}: this()", _writer.IndentString);
			}
			else
			{
				WriteLine("public {0}(XElement xelement, TreeSettingsNode parent, String name)", TypeName);
				WriteLine("{0}: this(parent, name)", _writer.IndentString);
			}
			OpenBrace();
			WriteLine("FromXElement(xelement);");
			CloseBrace();
			#endregion
		}

		protected override void WriteAuxiliaryCode()
		{
			// Copy from another instance
			WriteLine("public void CopyBranchFrom({0} other)", TypeName);
			OpenBrace();
			WriteLine("((ITreeSettingsNode)this).CopyFrom(other);");
			CloseBrace();
			NewLine();
			// Clone this one branch
			WriteLine("public {0} CloneBranch()", TypeName);
			OpenBrace();
			WriteLine("return ({0})((ITreeSettingsNode)this).Clone();", TypeName);
			CloseBrace();
			NewLine();
			// Implementation of blank object creator (required for Clone).
			WriteLine("protected override TreeSettingsNode New(TreeSettingsNode parent, String name)");
			OpenBrace();
			// New must match the emitted constructors: a root has only a parameterless one, so
			// parent and name are dropped.
			if (_isRoot)
				WriteLine("return new {0}();", TypeName);
			else
				WriteLine("return new {0}(parent, name);", TypeName);
			CloseBrace();
			NewLine();
		}

		protected override void WriteInterfaceDeclarationLine()
		{
			//Always define an interface, so that the ITreeSettingsNode interface is available.
            var lst = new List<string>(Interfaces);
            // The class's own interface name is removed so IFoo does not list itself as a base.
            // The three notification and tree interfaces are then always added, so the empty-list
            // branch below never applies.
            lst.Remove("I" + TypeName);
            lst.Add("System.ComponentModel.INotifyPropertyChanged");
            lst.Add("INotifySettingChanged");
            lst.Add("ITreeSettingsNode");
            var interfaces = lst.ToArray();
				WriteLine("public interface I{0}{1}", TypeName, interfaces.Length == 0 ? "" : " : " + String.Join(", ", interfaces));
		}
		#endregion
	}
}
