/*
 * Generates a dictionary-valued settings leaf backed by a TreeSettingsDictionaryLeaf field,
 * created from its name alone and registered in _properties and _children.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Linq;

using XmlObjectMapping.CodeGen;

namespace XmlObjectMapping.TreeSettings.CodeGen
{
   internal class DictionaryLeafPropertyGen : PropertyGen
   {
		public DictionaryLeafPropertyGen(XObject xobject)
			: base(xobject)
		{
		}

      protected override string DetermineAdapterType() => "TreeSettingsDictionaryLeaf";

      public override IList<String> GetConstructorStatements()
		{
			IList<String> statementList = new List<String>();
			statementList.Add(String.Format("{0} = new {1}(\"{2}\");", _fieldName, _fieldTypeString, XSourceName));
			statementList.Add(String.Format("_properties.Add({0});", _fieldName));
			statementList.Add(String.Format("_children.Add(\"{0}\", {1});", XSourceName, _fieldName));
			return statementList;
		}

		public override IList<String> GetGetStatements()
		{
			List<String> statementList = new List<String>();
			// The getter returns the adapter's Collection cast to the declared PropertyType; when
			// HasGet is false the list stays empty and no getter is emitted.
			if (HasGet)
				statementList.Add(String.Format("{0} get {{ return ({1}){2}.Collection; }}",
					GetModifier, PropertyType, _fieldName).Trim());
			return statementList;
		}
	}
}
