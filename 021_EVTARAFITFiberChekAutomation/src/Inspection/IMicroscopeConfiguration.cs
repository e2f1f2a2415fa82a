/*
 * Per-microscope profile configuration: the profiles the device could hold, an observable
 * collection of those on it, and methods to add or remove one.
 */
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IMicroscopeConfiguration
	{
		IImmutableArray<IConfigurableCalibration> GetCalibrations();
		IImmutableArray<IConfigurableProfile> AvailableProfiles { get; }
		ReadOnlyObservableCollection<IConfigurableProfile> ProfilesOnDevice { get; }
		void RemoveProfileOnDevice( IConfigurableProfile profile );
		void AddProfileOnDevice( IConfigurableProfile profile );
	}
}
