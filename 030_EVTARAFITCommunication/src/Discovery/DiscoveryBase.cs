using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Communication.Discovery
{
	/// <summary>
	/// A set of discovered items indexed by a key computed from each item. Adding an item whose
	/// key is already present, or removing one whose key is absent, does nothing and raises no
	/// event.
	/// </summary>
	/// <typeparam name="T">The type of discovered items.</typeparam>
	/// <typeparam name="K">The type of key.</typeparam>
	public abstract class DiscoveryBase<T, K> : IDiscovery<T>
	{
		private readonly Func<T, K> _keySelector;
		private readonly IDictionary<K, T> _items;

		/// <summary>
		/// Locks <see cref="Items"/>; a derived class may set it to share a lock of its own.
		/// </summary>
		protected object _lock = new object();

		protected DiscoveryBase(Func<T, K> keySelector)
			: this(keySelector, EqualityComparer<K>.Default)
		{
		}

		protected DiscoveryBase(Func<T, K> keySelector, IEqualityComparer<K> keyComparer)
		{
			_keySelector = keySelector;
			_items = new Dictionary<K, T>(keyComparer);
		}

		/// <summary>
		/// The discovered items by key; take <see cref="_lock"/> while using it.
		/// </summary>
		protected IDictionary<K, T> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// Lets a derived class refresh the items before <see cref="GetAvailableItems"/> takes them.
		/// </summary>
		protected virtual void PreviewGetAvailableItems()
		{
		}

		/// <summary>
		/// Adds the item and raises <see cref="ItemArrived"/> (outside the lock).
		/// </summary>
		protected bool AddItem(T item)
		{
			var key = _keySelector(item);
			lock (_lock)
			{
				if (_items.ContainsKey(key))
					return false;
				_items.Add(key, item);
			}
			OnItemArrived(item);
			return true;
		}

		/// <summary>
		/// Removes the item with the same key and raises <see cref="ItemRemoved"/> (outside the lock).
		/// </summary>
		protected bool RemoveItem(T item)
		{
			var key = _keySelector(item);
			lock (_lock)
			{
				if (!_items.Remove(key))
					return false;
			}
			OnItemRemoved(item);
			return true;
		}

		protected virtual void OnItemArrived(T item)
		{
			var handler = ItemArrived;
			if (handler != null)
				handler(this, item);
		}

		protected virtual void OnItemRemoved(T item)
		{
			var handler = ItemRemoved;
			if (handler != null)
				handler(this, item);
		}

		/// <summary>
		/// A snapshot of the discovered items.
		/// </summary>
		public IEnumerable<T> GetAvailableItems()
		{
			PreviewGetAvailableItems();
			lock (_lock)
				return _items.Values.ToList();
		}

		public event EventHandler45<T> ItemArrived;
		public event EventHandler45<T> ItemRemoved;
	}

	/// <summary>
	/// A discovery set whose items are added and removed by its user.
	/// </summary>
	public class DiscoveryHelper<T, K> : DiscoveryBase<T, K>
	{
		public DiscoveryHelper(Func<T, K> keySelector)
			: base(keySelector)
		{
		}

		public DiscoveryHelper(Func<T, K> keySelector, IEqualityComparer<K> keyComparer)
			: base(keySelector, keyComparer)
		{
		}

		public new bool AddItem(T item)
		{
			return base.AddItem(item);
		}

		public new bool RemoveItem(T item)
		{
			return base.RemoveItem(item);
		}
	}
}
