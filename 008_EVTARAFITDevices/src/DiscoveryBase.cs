using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Devices.Legacy
{
	/// <summary>
	/// Abstract implementation of <see cref="IDiscoveryBase{T}"/>.
	/// </summary>
	/// <typeparam name="T">The type of discovered items.</typeparam>
	/// <typeparam name="K">The type of key.</typeparam>
	public abstract class DiscoveryBase<T, K> : IDiscoveryBase<T>
		where T : IDiscoverable
	{
		/// <summary>
		/// Computes the key for a discovered item.
		/// </summary>
		private readonly Func<T, K> _keyFunc;
		/// <summary>
		/// Stores the collection of discovered items, indexed by their key.
		/// </summary>
		private readonly IDictionary<K, T> _items;

		#region Thread-Safety Locks

		/// <summary>
		/// Locks the items dictionary.
		/// </summary>
		protected readonly object _itemsLock = new object();

		#endregion

		/// <summary>
		/// Represents the method that will handle the device arrived event.
		/// </summary>
		protected readonly CovariantEventHandler<DiscoveryEventArgs<T>> _arrivedEvent;
		/// <summary>
		/// Represents the method that will handle the device removed event.
		/// </summary>
		protected readonly CovariantEventHandler<DiscoveryEventArgs<T>> _removedEvent;
		/// <summary>
		/// Returns the item itself.
		/// </summary>
		/// <param name="item">The item to get.</param>
		/// <returns>The item itself.</returns>
		protected static T DefaultKeySelector(T item) { return item; }

		/// <summary>
		/// Initializes an instance of this class with the default key comparer.
		/// </summary>
		/// <param name="keySelector">A function that computes the key for an item.</param>
		protected DiscoveryBase(Func<T, K> keySelector)
			: this(keySelector, EqualityComparer<K>.Default)
		{
		}
		/// <summary>
		/// Initializes an instance of this class with a specified key computation function and
		/// key comparer.
		/// </summary>
		/// <param name="keySelector">A function that computes the key for an item.</param>
		/// <param name="keyComparer">An equality comparer for keys.</param>
		protected DiscoveryBase(Func<T,K> keySelector, IEqualityComparer<K> keyComparer)
		{
			_keyFunc = keySelector;
			_items = new Dictionary<K,T>(keyComparer);
			_arrivedEvent = new CovariantEventHandler<DiscoveryEventArgs<T>>();
			_removedEvent = new CovariantEventHandler<DiscoveryEventArgs<T>>();
		}

		protected bool SuppressEvents { get; set; }

		/// <summary>
		/// Allows derived classes to perform an operation before the <see cref="GetAvailableItems"/>
		/// method is called.
		/// </summary>
		protected virtual void PreviewGetAvailableItems() { }
		/// <summary>
		/// Adds the specified item to the set of discovered items.
		/// </summary>
		/// <param name="item"></param>
		protected bool AddItem(T item)
		{
			// The key is computed outside the lock, so the key selector must not rely on the
			// dictionary's state.
			var key = this._keyFunc(item);
			var added = false;
			lock (_itemsLock)
			{
				// Adding a duplicate key keeps the first item and fires no event; the method then
				// returns false.
				if (!this._items.ContainsKey(key))
				{
					this._items.Add(key, item);
					added = true;
				}
			}
			// Events are raised outside the lock so that handlers can call back into this object
			// without deadlocking.
			if (added && !SuppressEvents)
				this._arrivedEvent.Invoke(this, this.NewDiscoveryEventArgs(item, DiscoveryEventType.ItemArrived));
			return added;
		}
		/// <summary>
		/// Removes the specified item from the set of discovered items based on its key.
		/// </summary>
		/// <param name="item"></param>
		protected bool RemoveItem(T item)
		{
			var key = this._keyFunc(item);
			var removed = false;
			lock (_itemsLock)
			{
				// Removal goes by key, so any item with an equal key removes the stored one, and
				// the event carries the item that was passed in.
				if (this._items.ContainsKey(key))
				{
					this._items.Remove(key);
					removed = true;
				}
			}
			if (removed && !SuppressEvents)
				this._removedEvent.Invoke(this, NewDiscoveryEventArgs(item, DiscoveryEventType.ItemRemoved));
			return removed;
		}
		/// <summary>
		/// Allows derived classes to create discovery event arguments corresponding to themselves.
		/// </summary>
		/// <param name="item">The item discovered.</param>
		/// <param name="eventType">Whether the item was added or removed.</param>
		/// <returns>The new event arguments.</returns>
		protected virtual DiscoveryEventArgs<T> NewDiscoveryEventArgs(T item, DiscoveryEventType eventType)
		{
			return new DiscoveryEventArgs<T>(item, eventType);
		}
		/// <summary>
		/// Returns the dictionary of items currently visible to the discovery object used to add
		/// or remove items.
		/// </summary>
		protected IDictionary<K, T> Items
		{
			// This returns the live dictionary without the lock; callers have to take _itemsLock
			// themselves.
			get { return this._items; }
		}

		/// <summary>
		/// Returns the current set of discovered items.
		/// </summary>
		/// <returns>An enumerable of discovered items.</returns>
		public IEnumerable<T> GetAvailableItems()
		{
			// The hook runs before the snapshot, so derived classes can refresh the items first.
			this.PreviewGetAvailableItems();
			List<T> items;
			lock (this._itemsLock)
			{
				// A copy is returned, so callers can enumerate it while items keep being added or
				// removed.
				items = this._items.Values.ToList();
			}
			return items;
		}

		public event EventHandler<DiscoveryEventArgs<T>> ItemArrived
		{
			add { this._arrivedEvent.Add(value); }
			remove { this._arrivedEvent.Remove(value); }
		}
		public event EventHandler<DiscoveryEventArgs<T>> ItemRemoved
		{
			add { this._removedEvent.Add(value); }
			remove { this._removedEvent.Remove(value); }
		}
	} // end DiscoveryBase
}
