/*
 * Adds profile import and export commands to the base profiles setup, with events raised when an
 * imported or exported profile name conflicts.
 */
using cat = EVTARA.FIT.Applications.Commanding;
using Profiles = EVTARA.FIT.FiberChek.Profiles;
using System;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IPCProfilesSetup : IProfilesSetupBase
	{
		cat.ICATCommand ImportProfiles { get; }

		cat.ICATCommand ExportProfiles { get; }

		event EventHandler<NameConflictEventArgs> ImportProfileConflict;
		event EventHandler<NameConflictEventArgs> ExportProfileConflict;
	}
}
