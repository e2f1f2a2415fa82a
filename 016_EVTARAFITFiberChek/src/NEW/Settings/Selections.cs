/*
 * Holds the user's selection settings: the chosen microscope, maps from microscope type to profile
 * name and from microscope name to per-fiber-type names, the preferred magnifications and two view
 * toggles. Each setting is a leaf registered in both _properties and _children under its XML name.
 * Scalar leaves carry a text default and are wired to leaf_PropertyChanged, while the two
 * dictionary leaves have neither. The scalar properties read and write through the leaf Value,
 * while the maps expose only the leaf's Collection.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;

using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
	public class Selections : TreeSettingsNode, ISelections
	{
		private TreeSettingsLeaf<string> _microscope;
		private TreeSettingsDictionaryLeaf<MicroscopeType, string> _micTypeToProfNameMap;
		private TreeSettingsDictionaryLeaf<string, IDictionary<FiberType, string>> _micNameToCalsMap;
		private TreeSettingsLeaf<MagnificationType> _preferredLiveMag;
		private TreeSettingsLeaf<MagnificationType> _preferredInspectedMag;
		private TreeSettingsLeaf<bool> _showScratchView;
		private TreeSettingsLeaf<bool> _showOverlays;

		#region Constructors...

		static Selections()
		{
			// A static constructor runs before the first instance is made, so this converter is
			// registered before any MicNameToCalsMap leaf maps its nested dictionary values.
			XOMConverters.Register<IDictionary<FiberType, string>, DictionaryConverter<FiberType, string>>();
		}

		public Selections(TreeSettingsNode parent, string name)
			: base(parent, name)
		{
			// No default is given, unlike the other scalar leaves.
			_microscope = new TreeSettingsLeaf<string>("Microscope", leaf_PropertyChanged);
			_properties.Add(_microscope);
			_children.Add("Microscope", _microscope);
			_micTypeToProfNameMap = new TreeSettingsDictionaryLeaf<MicroscopeType, string>("MicTypeToProfNameMap");
			_properties.Add(_micTypeToProfNameMap);
			_children.Add("MicTypeToProfNameMap", _micTypeToProfNameMap);
			// Each value of this map is itself a dictionary from FiberType to string, which is why
			// the converter above is needed.
			_micNameToCalsMap = new TreeSettingsDictionaryLeaf<string, IDictionary<FiberType, string>>("MicNameToCalsMap");
			_properties.Add(_micNameToCalsMap);
			_children.Add("MicNameToCalsMap", _micNameToCalsMap);
			// Both magnification leaves default to High; ShowScratchView defaults to False and
			// ShowOverlays to True.
			_preferredLiveMag = new TreeSettingsLeaf<MagnificationType>("PreferredLiveMag", leaf_PropertyChanged, "High");
			_properties.Add(_preferredLiveMag);
			_children.Add("PreferredLiveMag", _preferredLiveMag);
			_preferredInspectedMag = new TreeSettingsLeaf<MagnificationType>("PreferredInspectedMag", leaf_PropertyChanged, "High");
			_properties.Add(_preferredInspectedMag);
			_children.Add("PreferredInspectedMag", _preferredInspectedMag);
			_showScratchView = new TreeSettingsLeaf<bool>("ShowScratchView", leaf_PropertyChanged, "False");
			_properties.Add(_showScratchView);
			_children.Add("ShowScratchView", _showScratchView);
			_showOverlays = new TreeSettingsLeaf<bool>("ShowOverlays", leaf_PropertyChanged, "True");
			_properties.Add(_showOverlays);
			_children.Add("ShowOverlays", _showOverlays);
			XSourceName = "Selections";
		}

		public Selections(XElement xelement, TreeSettingsNode parent, string name)
			: this(parent, name)
		{
			// The defaults set by this(parent, name) stay for any element that the XML lacks.
			FromXElement(xelement);
		}

		#endregion
		
		#region Accessors...

		public string Microscope
		{
			get { return _microscope.Value; }
			set { _microscope.Value = value; }
		}

		/// <summary>
		/// There is no setter, so callers change the map through the returned Collection rather
		/// than by replacing it.
		/// </summary>
		public IDictionary<MicroscopeType, string> MicTypeToProfNameMap
		{
			get { return _micTypeToProfNameMap.Collection; }
		}

		public IDictionary<string, IDictionary<FiberType, string>> MicNameToCalsMap
		{
			get { return _micNameToCalsMap.Collection; }
		}

		public MagnificationType PreferredLiveMag
		{
			get { return _preferredLiveMag.Value; }
			set { _preferredLiveMag.Value = value; }
		}

		public MagnificationType PreferredInspectedMag
		{
			get { return _preferredInspectedMag.Value; }
			set { _preferredInspectedMag.Value = value; }
		}

		public bool ShowScratchView
		{
			get { return _showScratchView.Value; }
			set { _showScratchView.Value = value; }
		}

		public bool ShowOverlays
		{
			get { return _showOverlays.Value; }
			set { _showOverlays.Value = value; }
		}

		#endregion

		public void CopyBranchFrom(Selections other)
		{
			((ITreeSettingsNode)this).CopyFrom(other);
		}

		public Selections CloneBranch()
		{
			return (Selections)((ITreeSettingsNode)this).Clone();
		}

		protected override TreeSettingsNode New(TreeSettingsNode parent, String name)
		{
			// Unlike FCProAppConfig.New, this keeps the given parent and name.
			return new Selections(parent, name);
		}
	}
}
