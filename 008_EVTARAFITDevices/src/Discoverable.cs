namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Wraps any value so that a discovery can report it.
	/// </summary>
	public class Discoverable<T> : IDiscoverable
	{
		public Discoverable(T item)
		{
			Item = item;
		}

		public T Item { get; private set; }

		public static explicit operator Discoverable<T>(T item)
		{
			return new Discoverable<T>(item);
		}

		public static implicit operator T(Discoverable<T> discoverable)
		{
			return discoverable.Item;
		}
	}
}
