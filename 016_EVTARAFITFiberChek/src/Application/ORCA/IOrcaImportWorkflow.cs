/*
 * Extends the smart fiber import workflow for ORCA devices with the selected device, counts of new
 * inspection reports, captured images, grouped reports and OPM readings, a switch to import only
 * new data, and an event raised on an import file name conflict.
 */
using Import = EVTARA.FIT.FiberChek.Application.Import;
using Workflow = EVTARA.FIT.FiberChek.Application.Workflow;
using Microscopes = EVTARA.FIT.FiberChek.Microscopes;
using System;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	/// <summary>
	/// Interface to the data import/export workflow specific to ORCA devices.
	/// </summary>
	public interface IOrcaImportWorkflow : Import.ISmartFiberImportWorkflow
	{
		IOrcaDevice SelectedDevice { get; }

		int NewInspectionReportCount { get; }
		int NewCapturedImageCount { get; }
		int NewGroupedReportCount { get; }
		int NewOPMReadingsCount { get; }

		bool ImportOnlyNewData { get; set; }

		event EventHandler<NameConflictEventArgs> ImportFileConflict;

		Application.StrataSync.IStrataSyncDevice GetStrataSyncDevice();

	}
}
