/*
 * Handle for one firmware update: Start it, then follow ProgressUpdated and Completed or block in
 * WaitForCompletion, and Close it.
 */
using System;

namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
	public interface IFirmwareUpdater
	{
		void Start();
		bool Close();

		event EventHandler<ProgressEventArgs> ProgressUpdated;
		event EventHandler<CompletedEventArgs> Completed;

		bool WaitForCompletion( int timeoutMS );
		double Progress { get; }
		CompletedEventArgs Result { get; }
	}
}
