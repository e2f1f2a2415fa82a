/*
 * Generates an observable list settings leaf. An IList property type is rewritten to
 * ObservableCollection, and default items come from a child element named
 * <PropertyName>.DefaultValues in the generation namespace. The emitted constructor creates a
 * TreeSettingsListLeaf wired to leaf_PropertyChanged, adds each default item as XML, then
 * registers the field.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Linq;

using XmlObjectMapping.CodeGen;

namespace XmlObjectMapping.TreeSettings.CodeGen
{
	internal class ListLeafPropertyGen : PropertyGen
	{
		private List<String> _initValueXmlStrings;

		public ListLeafPropertyGen(XObject xobject)
			: base(xobject)
		{
			// The replacement acts on the whole type string, e.g. IList<int> becomes
			// ObservableCollection<int>.
			PropertyType = PropertyType.Replace("IList", "ObservableCollection");
			Usings.Add("System.Collections.ObjectModel");
			  
			// Account for DefaultValues

			_initValueXmlStrings = new List<String>();
			XElement dvElement = ((XElement)xobject).Elements()
				.Where(e => e.Name == (InternalUtils.GenNS + PropertyName) + ".DefaultValues").FirstOrDefault();
			if (dvElement != null)
				foreach (XElement e in dvElement.Elements())
					_initValueXmlStrings.Add(e.ToString());
		}

      protected override string DetermineAdapterType() => "TreeSettingsListLeaf";

      public override IList<String> GetConstructorStatements()
		{
			IList<String> statementList = new List<String>();
			statementList.Add(String.Format("{0} = new {1}(\"{2}\", base.leaf_PropertyChanged);", 
				_fieldName, _fieldTypeString, XSourceName));
			foreach (string s in _initValueXmlStrings)
				statementList.Add(String.Format("{0}.AddValueAsXml(@\"{1}\");", _fieldName, s.Replace("\"", "\"\"")));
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
