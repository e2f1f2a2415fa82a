using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A discovery that keeps the connection paths of devices expected to come back (for
	/// example after a firmware update), so that their return is taken as the same device.
	/// </summary>
	public interface ISupportResurrection
	{
		bool AddResurrectionCandidate(object connectionPathID);
		bool RemoveResurrectionCandidate(object connectionPathID);
		IEnumerable<object> ResurrectionCandidates { get; }
	}
}
