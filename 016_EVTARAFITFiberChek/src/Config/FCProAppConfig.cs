/*
 * Holds the application-wide settings tree, a root node named FCProAppConfig whose single child is
 * an OPM node. The shared Instance is built on first use: the constructor sets the defaults, then
 * ConfigSettings.xml overwrites them when that file exists.
 */
using System;
using System.IO;
using System.Xml.Linq;

using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Config
{
	public class FCProAppConfig : TreeSettingsNode, IFCProAppConfig
	{
		private OPM _oPM;

		#region Constructors...

		public static readonly FCProAppConfig Instance;

		static FCProAppConfig()
		{
			try
			{
				Instance = new FCProAppConfig();
				string sourceFilePath = "ConfigSettings.xml";
				// The file is looked up in the install directory when one is set, and otherwise by
				// the bare relative name.
				if (!string.IsNullOrEmpty(FCProEnvironment.InstallDirectory))
				{
					sourceFilePath =
						System.IO.Path.Combine(FCProEnvironment.InstallDirectory, "ConfigSettings.xml");
				}
				if (File.Exists(sourceFilePath))
				{
					XDocument xdoc = XDocument.Load(sourceFilePath);
					Instance.FromXElement(xdoc.Root);
				}
			}
			catch (Exception e)
			{
				// Any failure is only printed, so Instance keeps whatever values it held when the
				// error struck, or stays null if construction itself threw.
				Console.WriteLine(e);
			}
		}

		public FCProAppConfig()
			: base(null /* parent */, "FCProAppConfig")
		{
			// The OPM child must be in both _properties and _children before FromXElement runs in
			// the loading constructors.
			_oPM = new OPM(this, "OPM");
			_properties.Add(_oPM);
			_children.Add("OPM", _oPM);
			XSourceName = "FCProAppConfig";
		}

		public FCProAppConfig(string sourceFilePath) : this()
		{
			XDocument xdoc = XDocument.Load(sourceFilePath);
			FromXElement(xdoc.Root);
		}

		public FCProAppConfig(XElement xelement) : this()
		{
			FromXElement(xelement);
		}

		#endregion
		
		#region Accessors...

		public IOPM OPM
		{
			get { return _oPM; }
		}

		#endregion

		public void CopyBranchFrom(FCProAppConfig other)
		{
			((ITreeSettingsNode)this).CopyFrom(other);
		}

		public FCProAppConfig CloneBranch()
		{
			return (FCProAppConfig)((ITreeSettingsNode)this).Clone();
		}

		protected override TreeSettingsNode New(TreeSettingsNode parent, String name)
		{
			// Parent and name are ignored, so every new node is a root with the fixed name
			// FCProAppConfig.
			return new FCProAppConfig();
		}
	}
}
