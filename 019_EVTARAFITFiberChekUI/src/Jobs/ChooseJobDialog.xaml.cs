/*
 * A modal dialog that lists job definitions sorted by name and returns the one the user picked.
 * Show puts the sorted list into DataContext and opens the window with ShowDialog. If the dialog
 * ends with OK, Show returns SelectedJobDef; otherwise it returns null. Double-clicking a list
 * item acts like the OK button, and SelectedJobDef raises PropertyChanged so bindings can follow
 * the selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using EVTARA.FIT.FiberChek.Application.Jobs;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
	public partial class ChooseJobDialog : CustomWindow, INotifyPropertyChanged, IJobChooserView
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private IJobDefinition _selectedJobDef;

		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		public ChooseJobDialog()
		{
			InitializeComponent();
		}

		[InjectionConstructor]
		public ChooseJobDialog(ShellWindow shellWindow)
			: this()
		{
			Owner = shellWindow;
		}

		public IJobDefinition SelectedJobDef
		{
			get { return _selectedJobDef; }
			set
			{
				if (_selectedJobDef != value)
				{
					_selectedJobDef = value;
					NotifyPropertyChanged("SelectedJobDef");
				}
			}
		}


		public IEnumerable<IJobDefinition> AvailableJobDefs
		{
			// The cast throws if DataContext holds something other than a sequence of job
			// definitions.
			get { return (IEnumerable<IJobDefinition>)this.DataContext; }
			set { this.DataContext = value; }
		}

		private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var o = e.OriginalSource as DependencyObject;
			if (o != null)
			{
				// Only double-clicks that land inside a list item count, so clicks on the
				// scrollbar or empty list space do nothing.
				var l = o.VisualAncestors().OfType<ListBoxItem>().FirstOrDefault();
				if (l != null)
				{
					this.okayBtn_Click(null, null);
				}
			}
		}

		private void okayBtn_Click(object sender, RoutedEventArgs e)
		{
			// DialogResult may only be set on a window opened with ShowDialog, so it is set only
			// while the thread is modal; in every case the window closes.
			if (ComponentDispatcher.IsThreadModal)
			{
				DialogResult = true;
			}
			Close();
		}

		private void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			if (ComponentDispatcher.IsThreadModal)
			{
				DialogResult = false;
			}
			Close();
		}

		public IJobDefinition Show(IEnumerable<IJobDefinition> availableJobDefinitions)
		{
			// ToList fixes the sorted order once, so every enumeration by the view sees the same
			// list.
			AvailableJobDefs = availableJobDefinitions.OrderBy(j => j.Name).ToList();

			if (ShowDialog() == true)
			{
				// Can still be null after OK if nothing was selected.
				return _selectedJobDef;
			}
			return null;
		}
	}
}
