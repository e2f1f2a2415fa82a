/*
 * Holds the OPM settings branch, with one collection leaf of auto-log intervals and four integer
 * millisecond timings. The constructor fills each leaf with a default given as text and registers
 * it under the same name in both _properties and _children, so XML elements of that name map onto
 * it. The public accessors only read values, so a change has to come through XML loading or
 * through copying a branch.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;

using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Config
{
	public class OPM : TreeSettingsNode, IOPM
	{
		private TreeSettingsReadOnlyCollectionLeaf<TimeSpan> _availableAutoLogIntervals;
		private TreeSettingsLeaf<int> _briefButtonPressDurMS;
		private TreeSettingsLeaf<int> _buttonHoldDurMS;
		private TreeSettingsLeaf<int> _requestReadingIntervalMS;
		private TreeSettingsLeaf<int> _pauseReadingDurMS;

		#region Constructors...

		public OPM(TreeSettingsNode parent, string name)
			: base(parent, name)
		{
			// Seven intervals are preset in ascending order: 5 s, 15 s, 30 s, 1 min, 5 min, 15 min
			// and 30 min.
			_availableAutoLogIntervals = new TreeSettingsReadOnlyCollectionLeaf<TimeSpan>("AvailableAutoLogIntervals");
			_availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:05</TimeSpan>");
			_availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:15</TimeSpan>");
			_availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:30</TimeSpan>");
			_availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:01:00</TimeSpan>");
			_availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:05:00</TimeSpan>");
			_availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:15:00</TimeSpan>");
			_availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:30:00</TimeSpan>");
			_properties.Add(_availableAutoLogIntervals);
			_children.Add("AvailableAutoLogIntervals", _availableAutoLogIntervals);
			// Unlike the interval collection, each integer leaf is wired to leaf_PropertyChanged.
			_briefButtonPressDurMS = new TreeSettingsLeaf<int>("BriefButtonPressDurMS", leaf_PropertyChanged, "1000");
			_properties.Add(_briefButtonPressDurMS);
			_children.Add("BriefButtonPressDurMS", _briefButtonPressDurMS);
			_buttonHoldDurMS = new TreeSettingsLeaf<int>("ButtonHoldDurMS", leaf_PropertyChanged, "2000");
			_properties.Add(_buttonHoldDurMS);
			_children.Add("ButtonHoldDurMS", _buttonHoldDurMS);
			_requestReadingIntervalMS = new TreeSettingsLeaf<int>("RequestReadingIntervalMS", leaf_PropertyChanged, "200");
			_properties.Add(_requestReadingIntervalMS);
			_children.Add("RequestReadingIntervalMS", _requestReadingIntervalMS);
			// The defaults are 1000 ms for a brief press, 2000 ms for a hold, a reading every 200
			// ms and a 2000 ms pause.
			_pauseReadingDurMS = new TreeSettingsLeaf<int>("PauseReadingDurMS", leaf_PropertyChanged, "2000");
			_properties.Add(_pauseReadingDurMS);
			_children.Add("PauseReadingDurMS", _pauseReadingDurMS);
			XSourceName = "OPM";
		}

		public OPM(XElement xelement, TreeSettingsNode parent, string name)
			: this(parent, name)
		{
			// This runs after this(parent, name), so the defaults are set first and the XML
			// replaces only the elements it contains.
			FromXElement(xelement);
		}

		#endregion
		
		#region Accessors...

		/// <summary>
		/// Returns the leaf's read-only view, so callers cannot add or remove intervals through it.
		/// </summary>
		public ReadOnlyCollection<TimeSpan> AvailableAutoLogIntervals
		{
			get { return _availableAutoLogIntervals.Collection; }
		}

		public int BriefButtonPressDurMS
		{
			get { return _briefButtonPressDurMS.Value; }
		}

		public int ButtonHoldDurMS
		{
			get { return _buttonHoldDurMS.Value; }
		}

		public int RequestReadingIntervalMS
		{
			get { return _requestReadingIntervalMS.Value; }
		}

		public int PauseReadingDurMS
		{
			get { return _pauseReadingDurMS.Value; }
		}

		#endregion

		public void CopyBranchFrom(OPM other)
		{
			((ITreeSettingsNode)this).CopyFrom(other);
		}

		public OPM CloneBranch()
		{
			return (OPM)((ITreeSettingsNode)this).Clone();
		}

		protected override TreeSettingsNode New(TreeSettingsNode parent, String name)
		{
			// Returns a node with default values under the given parent and name.
			return new OPM(parent, name);
		}
	}
}
