/*
 * A modal dialog that lets the user pick a subset of items of type T from a check list, with a
 * three-state "select all" checkbox kept in step with the list. Show sets the caption, the items
 * and whether everything starts selected, runs ShowDialog, and returns the selection through an
 * out parameter together with whether OK was pressed. The base class holds the checkbox logic: two
 * guard flags stop "select all" and item selection changes from triggering each other, and a third
 * flag merges bursts of selection changes into one queued recount at background priority.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.UI
{
	public class SelectItemsDialog<T> : SelectItemsDialogBase, IItemsChooserView<T>
	{
		private IEnumerable<T> _items;

		public SelectItemsDialog()
			: base()
		{
			// For example, a T named Port gives the node name "SelectPortsDialog".
			FTreeProps.SetNodeName(this, "Select" + typeof(T).Name + "sDialog");
			FTreeProps.SetIsRootNode(this, true);
		}

		/// <summary>
		/// Unity uses this constructor; the shell window becomes the owner so the dialog stays on
		/// top of it.
		/// </summary>
		[InjectionConstructor]
		public SelectItemsDialog(ShellWindow shellWindow)
			: this()
		{
			this.Owner = shellWindow;
		}

		public IEnumerable<T> Items
		{
			get { return _items; }
			set
			{
				_items = value;
				_listBox.ItemsSource = value;
			}
		}

		public IEnumerable<T> SelectedItems
		{
			// A lazy query over the list's live selection, so it reflects the selection at the
			// time it is enumerated; items that are not T are skipped.
			get { return _listBox.SelectedItems.OfType<T>(); }
		}

		public bool Show(string caption, bool initiallySelectAll, IEnumerable<T> itemsToSelect,
			out IEnumerable<T> selectedItems)
		{
			this.Title = caption;
			this.SelectAllOnLoad = initiallySelectAll;
			this.Items = itemsToSelect;
			// Gives true only for DialogResult true; Cancel or closing the window gives false.
			bool result = this.ShowDialog() == true;
			// The selection is returned even when the dialog was cancelled, so callers must check
			// the return value.
			selectedItems = this.SelectedItems;
			return result;
		}
	}

	/// <summary>
	/// Base class exists to get around namespace issues with using Extended WPF Toolkit's CheckListBox
	/// control inside another assembly, like the Prism assemblies.
	/// </summary>
	public partial class SelectItemsDialogBase : CustomWindow, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Set while code changes item selection, so listBox_ItemSelectionChanged does not queue a
		/// recount for each change.
		/// </summary>
		bool _ignoreSelectionChangedEvent;
		/// <summary>
		/// Set while UpdateChkBxState writes the checkbox, so selectAllChkBx_Checked does not push
		/// that value back onto every item.
		/// </summary>
		bool _ignoreChkBoxCheckedEvent;
		/// <summary>
		/// True while a recount is queued and not yet run, so many selection events lead to one
		/// UpdateChkBxState call.
		/// </summary>
		bool _queuedUpdateChkBxState;

		public SelectItemsDialogBase()
		{
			InitializeComponent();
			this.Loaded += this_Loaded;
		}

		/// <summary>
		/// The path "." displays each item itself.
		/// </summary>
		private string _displayMemberPath = ".";

		public string DisplayMemberPath
		{
			get { return _displayMemberPath; }
			set
			{
				_displayMemberPath = value;
				_listBox.DisplayMemberPath = value;
			}
		}

		public bool SelectAllOnLoad { get; set; }

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.SelectAllOnLoad)
			{
				_ignoreSelectionChangedEvent = true;
				foreach (var item in _listBox.VisualChildren().OfType<Xceed.Wpf.Toolkit.Primitives.SelectorItem>().ToList())
				{
					item.IsSelected = true;
				}
				_ignoreSelectionChangedEvent = false;
				_selectAllChkBx.IsChecked = true;
			}
			// Background priority runs this after layout, so the size first taken from the content
			// is then fixed.
			this.Dispatcher.BeginInvoke(new Action(() => // Adding this so window size doesn't change when scrolling
				{
					SizeToContent = SizeToContent.Manual;
					this.MinWidth = this.MinHeight = 150;
					this.MaxWidth = this.MaxHeight = int.MaxValue;
				}), System.Windows.Threading.DispatcherPriority.Background);
		}

		private void okayBtn_Click(object sender, RoutedEventArgs e)
		{
			if (System.Windows.Interop.ComponentDispatcher.IsThreadModal) // If the window is shown using ShowDialog()
			{
				// Setting DialogResult on a window not shown with ShowDialog throws, hence the
				// check.
				this.DialogResult = true;
			}
			this.Close();
		}

		private void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			if (System.Windows.Interop.ComponentDispatcher.IsThreadModal) // If the window is shown using ShowDialog()
			{
				this.DialogResult = false;
			}
			this.Close();
		}

		private void selectAllChkBx_Checked(object sender, RoutedEventArgs e)
		{
			if (_ignoreChkBoxCheckedEvent)
			{
				return;
			}
			_ignoreSelectionChangedEvent = true;
			foreach (var item in _listBox.VisualChildren().OfType<Xceed.Wpf.Toolkit.Primitives.SelectorItem>().ToList())
			{
				// Each item takes the checkbox's state: true selects it, while false or null
				// deselects it.
				item.IsSelected = _selectAllChkBx.IsChecked == true;
			}
			_ignoreSelectionChangedEvent = false;
		}

		private void listBox_ItemSelectionChanged(object sender, Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs e)
		{
			if (_ignoreSelectionChangedEvent == false && _queuedUpdateChkBxState == false)
			{
				_queuedUpdateChkBxState = true;
				this.Dispatcher.BeginInvoke(new Action(UpdateChkBxState), System.Windows.Threading.DispatcherPriority.Background);
			}
		}

		private void UpdateChkBxState()
		{
			_queuedUpdateChkBxState = false;
			var listItems = _listBox.VisualChildren().OfType<Xceed.Wpf.Toolkit.Primitives.SelectorItem>().ToList();
			// With no item containers the checkbox is left as it is.
			if (listItems.Count == 0)
			{
				return;
			}
			var selectedItemCount = listItems.Where(x => x.IsSelected).Count();
			_ignoreChkBoxCheckedEvent = true;
			// For example, 3 of 5 selected gives null (indeterminate), 5 of 5 gives checked and 0
			// of 5 gives unchecked.
			if (selectedItemCount == listItems.Count)
			{
				_selectAllChkBx.IsChecked = true;
			}
			else if (selectedItemCount == 0)
			{
				_selectAllChkBx.IsChecked = false;
			}
			else
			{
				_selectAllChkBx.IsChecked = null;
			}
			_ignoreChkBoxCheckedEvent = false;
		}
	}
}
