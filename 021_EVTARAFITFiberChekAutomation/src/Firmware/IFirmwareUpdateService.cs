/*
 * Contract for checking and launching firmware updates and system resets on a microscope. Each
 * operation follows the same shape: a version query, a Can check, and an Open call that returns an
 * IFirmwareUpdater or ISystemResetter object to drive the work.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Automation.Firmware
{
	public interface IFirmwareUpdateService
	{
		/// <summary>
		/// The overloads that take an explicit package file path are hidden from editors; the
		/// microscope-only overloads below are the visible ones.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		Version GetAvailableUpdateVersion( IMicroscope mic, string packageFilePath );
		[EditorBrowsable( EditorBrowsableState.Never )]
		bool CanUpdateFirmware( IMicroscope mic, string packageFilePath );
		[EditorBrowsable( EditorBrowsableState.Never )]
		IFirmwareUpdater OpenUpdater( IMicroscope mic, string packageFilePath );

		Version GetAvailableUpdateVersion( IMicroscope mic );
		bool CanUpdateFirmware( IMicroscope mic );
		IFirmwareUpdater OpenUpdater( IMicroscope mic );

		Version GetSystemResetVersion( IMicroscope mic );
		bool CanSystemReset( IMicroscope mic );
		ISystemResetter OpenSystemResetter( IMicroscope mic );
	}
}
