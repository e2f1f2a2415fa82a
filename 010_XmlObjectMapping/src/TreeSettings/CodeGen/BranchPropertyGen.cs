/*
 * Generates a read-only property for a settings branch. Its type is the ClassName metadata, or
 * else the element's local name. The constructor statements create the branch with this as parent
 * and register it in both _properties and _children.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Linq;

using XmlObjectMapping.CodeGen;

namespace XmlObjectMapping.TreeSettings.CodeGen
{
	internal class BranchPropertyGen : PropertyGen
	{
		public BranchPropertyGen(XObject xobject)
			: base(xobject)
		{
			PropertyType = InternalUtils.MetaProperty(xobject, "ClassName", InternalUtils.Name(xobject).LocalName);
			_fieldTypeString = PropertyType;
		}

      protected override bool UseAdapter() => false;

      protected override void ParseAccessorsString(string s)
		{
			base.ParseAccessorsString(s);
			// Setters are cleared after parsing whatever the accessor string says, matching the
			// empty GetSetStatements.
			HasSet = false;
			HasPublicSet = false;
		}

		public override IList<string> GetConstructorStatements()
		{
			List<string> statementList = new List<string>();
			statementList.Add(String.Format("{0} = new {1}(this, \"{2}\");", _fieldName, _fieldTypeString, XSourceName));
			statementList.Add(String.Format("_properties.Add({0});", _fieldName));
            statementList.Add(String.Format("_children.Add(\"{0}\", {1});", XSourceName, _fieldName));
			return statementList;
		}

		public override IList<string> GetGetStatements()
		{
			// Trim removes the leading space when GetModifier is empty.
			return new List<string>() { String.Format("{0} get {{ return {1}; }}", GetModifier, _fieldName).Trim() };
		}

		public override IList<string> GetSetStatements()
		{
			return new List<string>() { };
		}
	}
}
