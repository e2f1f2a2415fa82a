/*
 * Concrete selector that raises SelectedItemChanged with the old and new items and lets callers
 * edit the available items directly; each item method forwards to the underlying
 * ObservableCollection.
 */
using System;
using System.Collections.Generic;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications
{
	public class SelectorHelper<T> : SelectorBase<T>
	{
		public SelectorHelper()
		{ }

		public SelectorHelper(ILoggerFactory loggerFactory) :
			base(loggerFactory)
		{ }

		public SelectorHelper(ILogger propertyLogger, ILogger commandLogger) :
			base(propertyLogger, commandLogger)
		{ }

		public event Action<T,T> SelectedItemChanged;
		protected override void OnSelectedItemChanged(T oldItem, T newItem)
		{
			if (SelectedItemChanged != null)
				SelectedItemChanged(oldItem, newItem);
		}
		
		public void AddItem(T item)
		{
			base.AvailableItemsInternal.Add(item);
		}

		/// <summary>
		/// Insert throws ArgumentOutOfRangeException when index is negative or greater than the
		/// current count.
		/// </summary>
		public void InsertItem(int index, T item)
		{
			base.AvailableItemsInternal.Insert(index, item);
		}

		public void RemoveItem(T item)
		{
			base.AvailableItemsInternal.Remove(item);
		}

		public void RemoveItemAt(int index)
		{
			base.AvailableItemsInternal.RemoveAt(index);
		}
	}
}
