using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
	/// <summary>
	/// A list of event handlers that may take a more derived argument type than <typeparamref name="T"/>:
	/// each handler is called only with arguments of its own type.
	/// </summary>
	/// <typeparam name="T">The base type of the event arguments.</typeparam>
	public class CovariantEventHandler<T> where T : EventArgs
	{
		private readonly List<KeyValuePair<Delegate, Action<object, T>>> _handlers = new List<KeyValuePair<Delegate, Action<object, T>>>();

		public void Add<U>(EventHandler<U> handler) where U : T
		{
			if (handler == null)
				return;
			lock (_handlers)
				_handlers.Add(new KeyValuePair<Delegate, Action<object, T>>(handler, (s, e) => { if (e is U) handler(s, (U)e); }));
		}

		public void Remove<U>(EventHandler<U> handler) where U : T
		{
			lock (_handlers)
			{
				var i = _handlers.FindLastIndex(p => Equals(p.Key, handler));
				if (i >= 0)
					_handlers.RemoveAt(i);
			}
		}

		public void RemoveAll()
		{
			lock (_handlers)
				_handlers.Clear();
		}

		/// <summary>
		/// Calls each handler whose argument type the given argument has.
		/// </summary>
		public void Invoke(object sender, T e)
		{
			KeyValuePair<Delegate, Action<object, T>>[] handlers;
			lock (_handlers)
				handlers = _handlers.ToArray();
			foreach (var h in handlers)
				h.Value(sender, e);
		}
	}
}
