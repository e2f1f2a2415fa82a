/*
 * Extends the import workflow for OPM devices with the selected device, the number of readings
 * stored on it, a command to delete them, and an event raised when that deletion succeeds.
 */
using System;
using cat = EVTARA.FIT.Applications.Commanding;
using Import = EVTARA.FIT.FiberChek.Application.Import;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
	public interface IOPMImportWorkflow : Import.IImportWorkflow
	{
		IOPMDevice SelectedDevice { get; }
		Application.StrataSync.IStrataSyncDevice GetStrataSyncDevice();

		int StoredReadingCount { get; }
		cat.ICATCommand DeleteStoredReadings { get; }

		event Action DeleteCompletedSuccessfully;
	}
}
