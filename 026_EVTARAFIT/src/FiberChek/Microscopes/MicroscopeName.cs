/*
 * Loads a set of alternative microscope names from an XML element and keeps that element as its
 * source. Writing back is not supported: ToXElement and UpdateXSource both throw
 * NotSupportedException.
 */
using System;
using EVTARA.FIT.FiberChek.Database;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Microscopes
{
	internal class MicroscopeName : IFCProDBPersistable
	{
		public string FC2FullName { get; set; }
		public string FC2ShortName { get; set; }
		public string FCProFullName { get; set; }
		public string FCProShortName { get; set; }
		public string AutoFocusShortName { get; set; }

		public XElement ToXElement()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// FC2FullName, FC2ShortName, FCProFullName and FCProShortName are required attributes; if
		/// one is absent, reading Value throws. AutoFocusShortName is optional and keeps its
		/// previous value when it is absent.
		/// </summary>
		public void FromXElement(XElement e)
		{
			FC2FullName = e.Attribute("FC2FullName").Value;
			FC2ShortName = e.Attribute("FC2ShortName").Value;
			FCProFullName = e.Attribute("FCProFullName").Value;
			FCProShortName = e.Attribute("FCProShortName").Value;
			if (e.Attribute("AutoFocusShortName") != null)
			{
				AutoFocusShortName = e.Attribute("AutoFocusShortName").Value;
			}
			XSource = e;
		}

		#region IFCProDBPersistable Members

		public XElement XSource
		{
			get;
			set;
		}

		public void UpdateXSource()
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
