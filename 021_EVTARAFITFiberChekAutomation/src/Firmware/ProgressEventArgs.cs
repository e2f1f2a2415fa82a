/*
 * Serializable event payload holding a progress value, set once by the constructor.
 */
using System;

namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
	[Serializable]
	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs( double progress ) { Progress = progress; }
		public double Progress { get; private set; }
	}
}
