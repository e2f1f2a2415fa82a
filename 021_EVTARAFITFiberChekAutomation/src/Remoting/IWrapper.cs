namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
	/// <summary>
	/// A client-side object that stands for a remote one.
	/// </summary>
	public interface IWrapper<T>
	{
		T RemoteInstance { get; }
	}
}
