/*
 * Serializable value with a column's visibility, display position and width, as public fields.
 */
using System;
using System.Xml.Serialization;

namespace EVTARA.FIT.Logging.Viewer
{
	[Serializable]
	public struct ColumnSettings
	{
		#region Members
		public bool Visibility;
		public int DisplayIndex;
		public double Width;
		#endregion
	}
}
