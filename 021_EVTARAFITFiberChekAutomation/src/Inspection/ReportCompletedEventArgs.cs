/*
 * Serializable event payload carrying the file path of a completed report.
 */
using System;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	[Serializable]
	public class ReportCompletedEventArgs : EventArgs
	{
		public ReportCompletedEventArgs( string filePath ) { this.FilePath = filePath; }
		public string FilePath { get; private set; }
	}
}
