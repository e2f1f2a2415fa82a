/*
 * Handle for one system reset, with the same Start, progress, completion, wait and Close shape as
 * IFirmwareUpdater.
 */
using System;

namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
	public interface ISystemResetter
	{
		void Start();
		bool Close();

		event EventHandler<ProgressEventArgs> ProgressUpdated;
		event EventHandler<CompletedEventArgs> Completed;

		bool WaitForCompletion(int timeoutMS);
		double Progress { get; }
		CompletedEventArgs Result { get; }
	}
}
