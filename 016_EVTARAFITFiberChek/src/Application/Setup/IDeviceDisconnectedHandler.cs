namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// A friendly way to prompt the user upon device disconnection.
	/// </summary>
	public interface IDeviceDisconnectedHandler
	{
		/// <summary>
		/// Prompts the user after a disconnect; the result gives the user's choice.
		/// </summary>
		bool OnDeviceDisconnected();
	}
}
