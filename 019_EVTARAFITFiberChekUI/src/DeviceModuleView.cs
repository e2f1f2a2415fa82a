using System;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// The frame of a device tab (the Inspection tab's InspectionModuleView): hosts the tab's content, and holds
	/// whether its top bar is condensed (the image controls move out of the top bar then) and the width of
	/// its left column. Child views such as InspectedImageControls bind to IsTopBarCondensed.
	/// </summary>
	public class DeviceModuleView : ContentControl
	{
		public static readonly DependencyProperty IsTopBarCondensedProperty = DependencyProperty.Register(
			"IsTopBarCondensed", typeof(bool), typeof(DeviceModuleView),
			new FrameworkPropertyMetadata(false, (d, e) => ((DeviceModuleView)d).OnIsTopBarCondensedChanged()));

		public static readonly DependencyProperty LeftColumnWidthProperty = DependencyProperty.Register(
			"LeftColumnWidth", typeof(double), typeof(DeviceModuleView), new FrameworkPropertyMetadata(176.0));

		/// <summary>Raised when <see cref="IsTopBarCondensed"/> changes.</summary>
		public event EventHandler IsTopBarCondensedChanged;

		public bool IsTopBarCondensed
		{
			get { return (bool)GetValue(IsTopBarCondensedProperty); }
			set { SetValue(IsTopBarCondensedProperty, value); }
		}

		public double LeftColumnWidth
		{
			get { return (double)GetValue(LeftColumnWidthProperty); }
			set { SetValue(LeftColumnWidthProperty, value); }
		}

		private void OnIsTopBarCondensedChanged()
		{
			if (IsTopBarCondensedChanged != null)
			{
				IsTopBarCondensedChanged(this, EventArgs.Empty);
			}
		}
	}
}
