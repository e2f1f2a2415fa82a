namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Marks an object that a discovery mechanism can report (streams, device interfaces, device hosts).
	/// </summary>
	public interface IDiscoverable
	{
	}
}
