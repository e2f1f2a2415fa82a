/*
 * Code-behind for a zone editor control. It opens a color picker for a zone's outer-diameter color
 * and swallows left mouse presses routed to its preview handler when the parent profile is
 * read-only. ParentProfile is set from outside, and while it is null, clicks pass through.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Setup;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	/// <summary>
	/// Interaction logic for ZoneEditorView.xaml
	/// </summary>
	public partial class ZoneEditorView : UserControl
	{
		public ZoneEditorView()
		{
			InitializeComponent();
		}

		public EVTARA.FIT.FiberChek.Application.Setup.ProfileEditor ParentProfile { get; set; }
		public TabControl ParentTabControl { get; set; }

		private void chooseColorBtn_Click(object sender, RoutedEventArgs e)
		{
			var ui = new EVTARA.FIT.FiberChek.UI.ColorPickerDialog();
			ui.Resources.Add(typeof(Button), this.TryFindResource("ColorPickerButtonStyle"));
			ui.Title = EVTARA.FIT.DotNetCommons.TranslationTables.Lookup("Color Picker");
			ui.Owner = Window.GetWindow(this);
			// The clicked element's DataContext must be a ZoneEditor; the dialog starts from that
			// zone's current outer-diameter color.
			var ze = (sender as FrameworkElement).DataContext as EVTARA.FIT.FiberChek.Application.Setup.ZoneEditor;
			ui.Color = ze.OuterDiameterColor.ToMediaColor();
			if (ui.ShowDialog() == true)
			{
				// The color is added at the front of AvailableColors before it is assigned, so the
				// list already holds it when OuterDiameterColor changes.
				ze.AvailableColors.Insert(0, ui.Color.ToDrawingColor());
				ze.OuterDiameterColor = ui.Color.ToDrawingColor();
			}
		}

		private void areaSumAbsRadBtn_Checked(object sender, RoutedEventArgs e)
		{
			var rb = sender as RadioButton;
			ZoneEditor item  = rb.DataContext as ZoneEditor;
			if(item != null)
			{
				string RadioValue = Convert.ToString(rb.Tag);
			}
		}
		private void ctrl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ParentProfile != null)
				e.Handled = ParentProfile.IsReadOnly;
		}

	}
}
