/*
 * Base for objects that hold a current selection out of a list of available items and report
 * changes through INotifyPropertyChanged. Both constructor paths end in PseudoConstructor, which
 * builds the SelectedItem property, the SetSelectedItem command and the item collections. A
 * selection change flows from the command to the virtual SetSelectedItemImpl and into the
 * observable property. It comes back out through selItemProp_PropertyChanged as a call to
 * OnSelectedItemChanged with the old and new values.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications
{
	public abstract class SelectorBase<T> : ISelector<T>, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		protected SelectorBase() :
			this(new NullLoggerFactory())
		{ }

		protected SelectorBase(ILoggerFactory loggerFactory)
		{
			if (loggerFactory == null)
				loggerFactory = new NullLoggerFactory();

			// GetType() gives the runtime subclass even inside this base constructor, so both
			// logger names are built from the derived type's friendly name plus a
			// ".ObservableProperty" or ".Command" suffix.
			ILogger propertyLogger = loggerFactory.CreateLogger(MiscUtils.GenericFriendlyName(this.GetType()) + ".ObservableProperty");
			ILogger commandLogger = loggerFactory.CreateLogger(MiscUtils.GenericFriendlyName(this.GetType()) + ".Command");
			PseudoConstructor(propertyLogger, commandLogger);
		}

		protected SelectorBase(ILogger propertyLogger, ILogger commandLogger)
		{
			PseudoConstructor(propertyLogger, commandLogger);
		}

		private void PseudoConstructor(ILogger propertyLogger, ILogger commandLogger)
		{
			_selectedItemProp = new ObservableProperty<T>(this, "SelectedItem", NotifyPropertyChanged, propertyLogger);
			_selectedItemProp.Cast<INotifyPropertyChanged>().PropertyChanged += selItemProp_PropertyChanged;
			_setSelectedItemCmd = new CATActionCommand<T>(this, "SetSelectedItem", SetSelectedItemImpl, commandLogger);

			_availableItems = new ObservableCollection<T>();
			// Callers see only this read-only wrapper; subclasses change the list through
			// AvailableItemsInternal, and the wrapper reflects those changes.
			AvailableItems = new ReadOnlyObservableCollection<T>(_availableItems);
		}

		private void selItemProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The cast assumes the property raises PropertyChangedEventArgs<T>; that type is what
			// carries the old and new values handed to OnSelectedItemChanged.
			var castArgs = (PropertyChangedEventArgs<T>)e;
			OnSelectedItemChanged(castArgs.OldValue, castArgs.NewValue);
		}

		public T SelectedItem
		{
			get { return _selectedItemProp.Value; }
		}

		protected virtual void OnSelectedItemChanged(T oldItem, T newItem)
		{ }

		public ICATCommand<T> SetSelectedItem
		{
			get { return _setSelectedItemCmd; }
		}

		protected virtual void SetSelectedItemImpl(T item)
		{
			_selectedItemProp.Value = item;
		}

		public ReadOnlyObservableCollection<T> AvailableItems
		{
			get;
			private set;
		}

		protected ObservableCollection<T> AvailableItemsInternal
		{
			get { return _availableItems; }
		}

		protected ObservableProperty<T> _selectedItemProp;
		protected CATActionCommand<T> _setSelectedItemCmd;
		private ObservableCollection<T> _availableItems;
	}
}
