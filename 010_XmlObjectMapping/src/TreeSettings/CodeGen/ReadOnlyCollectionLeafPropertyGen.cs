/*
 * Generates a ReadOnlyCollection settings leaf backed by TreeSettingsReadOnlyCollectionLeaf and
 * keeps the declared property type unchanged. Default items come from a
 * <PropertyName>.DefaultValues child in the generation namespace and are added as XML right after
 * construction; no change handler is passed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Linq;

using XmlObjectMapping.CodeGen;

namespace XmlObjectMapping.TreeSettings.CodeGen
{
	internal class ReadOnlyCollectionLeafPropertyGen : PropertyGen
	{
   
		private List<String> _initValueXmlStrings;

		public ReadOnlyCollectionLeafPropertyGen(XObject xobject)
			: base(xobject)
		{
			Usings.Add("System.Collections.ObjectModel");

			// Account for DefaultValues

			_initValueXmlStrings = new List<String>();
			// The name is the generation namespace plus PropertyName and ".DefaultValues", so a
			// property Items matches Items.DefaultValues in that namespace; FirstOrDefault keeps
			// only the first match.
			XElement dvElement = ((XElement)xobject).Elements()
				.Where(e => e.Name == (InternalUtils.GenNS + PropertyName) + ".DefaultValues").FirstOrDefault();
			if (dvElement != null)
				foreach (XElement e in dvElement.Elements())
					_initValueXmlStrings.Add(e.ToString());
		}

      protected override string DetermineAdapterType() => "TreeSettingsReadOnlyCollectionLeaf";

      public override IList<String> GetConstructorStatements()
		{
			IList<String> statementList = new List<String>();
			statementList.Add(String.Format("{0} = new {1}(\"{2}\");",
				_fieldName, _fieldTypeString, XSourceName));
			foreach (String s in _initValueXmlStrings)
			{
				// Doubling quotes keeps the XML text intact inside the verbatim literal.
				statementList.Add(String.Format("{0}.AddValueAsXml(@\"{1}\");", _fieldName, s.Replace("\"", "\"\"")));
			}
			statementList.Add(String.Format("_properties.Add({0});", _fieldName));
			statementList.Add(String.Format("_children.Add(\"{0}\", {1});", XSourceName, _fieldName));
			return statementList;
		}

		public override IList<String> GetGetStatements()
		{
			List<String> statementList = new List<String>();
			if (HasGet)
				statementList.Add(String.Format("{0} get {{ return ({1}){2}.Collection; }}",
					GetModifier, PropertyType, _fieldName).Trim());
			return statementList;
		}
	}
}
