using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Linq;

using XmlObjectMapping.CodeGen;

namespace XmlObjectMapping.TreeSettings.CodeGen
{
	/// <summary>
	/// Leaf types are responsible for the ValueXml and ValueString meta properties.
	/// </summary>
	internal class LeafPropertyGen : PropertyGen
	{
		private bool _skipPropChangeNotification;

		#region Construction
		public LeafPropertyGen(XObject xobject)
			: this(xobject,  false)
		{
		}

		public LeafPropertyGen(XObject xobject,
		                       bool skipPropChangeNotification)
			: base(xobject)
		{
			_skipPropChangeNotification = skipPropChangeNotification;
		}
		#endregion

		protected override string DetermineAdapterType() => "TreeSettingsLeaf";

		#region Construction
		public override IList<String> GetConstructorStatements()
		{
			IList<String> statementList = new List<String>();
			String defaultValueXmlString = InternalUtils.MetaProperty(_xobject, "DefaultValue");
			// With notification skipped the leaf gets a null handler, so its changes raise nothing
			// here and never reach ancestors.
			String propChangedEventSpecifier = _skipPropChangeNotification ? "null" : "base.leaf_PropertyChanged";

         // DefaultValue text goes into a verbatim string literal, with its quotes doubled.
         // Arguments {4} then {3} follow the leaf constructor's order: handler before default.
         if (defaultValueXmlString != null)
			{
            // TreeSettingsLeaf(string name, EventHandler<PropertyChangedEventArgs> eventHandler, string defaultValue)
				statementList.Add(String.Format("{0} = new {1}(\"{2}\", {4}, @\"{3}\");",
					_fieldName, _fieldTypeString, XSourceName, defaultValueXmlString.Replace("\"", "\"\""), propChangedEventSpecifier));
			}
			else
			{
            // TreeSettingsLeaf(string name, EventHandler<PropertyChangedEventArgs> eventHandler)
				statementList.Add(String.Format("{0} = new {1}(\"{2}\", {3});",
					_fieldName, _fieldTypeString, XSourceName, propChangedEventSpecifier));
			}
         // Registered in both collections. The _children key is what CopyFrom matches on.
         statementList.Add(String.Format("_properties.Add({0});", _fieldName));
         statementList.Add(String.Format("_children.Add(\"{0}\", {1});", XSourceName, _fieldName));
			return statementList;
		}

      #endregion
	}
}
