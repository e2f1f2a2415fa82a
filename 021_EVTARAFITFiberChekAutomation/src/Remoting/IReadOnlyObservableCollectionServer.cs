using System;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
	/// <summary>
	/// Exposes a server-side collection to a client as a snapshot and a stream of changes.
	/// </summary>
	public interface IReadOnlyObservableCollectionServer<T> : IDisposable
	{
		T[] GetItems();
		event EventHandler<RemoteCollectionChangedEventArgs> CollectionChanged;
	}
}
