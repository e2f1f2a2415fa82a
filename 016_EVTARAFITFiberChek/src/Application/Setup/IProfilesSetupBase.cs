/*
 * Common profile setup contract: a left-right chooser of inspection profiles, the selected
 * profile, commands to create, duplicate, view, edit and delete profiles, and a flag reporting
 * whether a profile has been edited.
 */
using cat = EVTARA.FIT.Applications.Commanding;
using Profiles = EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IProfilesSetupBase
	{
		ILeftRightChooser<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> Chooser { get; }
		EVTARA.FIT.FiberChek.Profiles.InspectionProfile SelectedProfile { get; }

		cat.ICATCommand NewProfile { get; }
		cat.ICATCommand DuplicateProfile { get; }
		cat.ICATCommand ViewProfile { get; }
		cat.ICATCommand EditProfile { get; }
		cat.ICATCommand DeleteProfile { get; }

		bool HasEditedProfile { get; }
	}
}
