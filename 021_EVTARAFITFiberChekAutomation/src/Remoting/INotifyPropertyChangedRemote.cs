using System;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
	/// <summary>
	/// Property changes of a server object in a form that crosses the remoting boundary.
	/// </summary>
	public interface INotifyPropertyChangedRemote
	{
		event EventHandler<RemotePropertyChangedEventArgs> PropertyChangedRemote;
	}
}
