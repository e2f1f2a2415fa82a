/*
 * Contract for associating an owner object with an IMicroscope: get, set or remove that
 * association.
 */
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface IMicroscopeOwnerMap
	{
		object GetOwner(IMicroscope mic);
		void SetOwner(IMicroscope mic, object owner);
		void RemoveOwner(IMicroscope mic);
	}
}
