using System.Windows;
using System.Windows.Controls.Primitives;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// A toggle button (the tab buttons, the scratch view button) that raises PreviewClick before it toggles;
	/// a handler that marks the event handled cancels the click.
	/// </summary>
	public class CustomToggleButton : ToggleButton
	{
		public static readonly RoutedEvent PreviewClickEvent = EventManager.RegisterRoutedEvent(
			"PreviewClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(CustomToggleButton));

		public event RoutedEventHandler PreviewClick
		{
			add { AddHandler(PreviewClickEvent, value); }
			remove { RemoveHandler(PreviewClickEvent, value); }
		}

		protected override void OnClick()
		{
			var args = new RoutedEventArgs(PreviewClickEvent, this);
			RaiseEvent(args);
			if (!args.Handled)
			{
				base.OnClick();
			}
		}
	}
}
