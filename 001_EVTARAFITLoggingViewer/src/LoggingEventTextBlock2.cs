/*
 * WPF TextBox that shows a log4net LoggingEvent taken from its DataContext. The text is rendered
 * through a pattern layout built from the LayoutPattern attached property. A change to either the
 * event or the pattern re-renders the text, and the text is null while no event is set. On first
 * load the height is fixed at 100 if the content reached that cap, and then the cap is lifted.
 */
using log4net.Core;
using log4net.Layout;
using System.Windows;

namespace EVTARA.FIT.Logging.Viewer
{
	using System.Text;
	using System.Windows.Controls;
	using System.IO;

	public class LoggingEventTextBlock2 : TextBox
	{
		/// <summary>
		/// Registered as attached, but the change callback acts only on a LoggingEventTextBlock2;
		/// on any other object the value is stored and ignored.
		/// </summary>
		public static readonly DependencyProperty LayoutPatternProperty =
			DependencyProperty.RegisterAttached("LayoutPattern", typeof(string), typeof(LoggingEventTextBlock2),
				new FrameworkPropertyMetadata(null, OnLayoutPatternChanged));

		public static string GetLayoutPattern(DependencyObject d)
		{
			return (string)d.GetValue(LayoutPatternProperty);
		}

		public static void SetLayoutPattern(DependencyObject d, string value)
		{
			d.SetValue(LayoutPatternProperty, value);
		}

		private static void OnLayoutPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is LoggingEventTextBlock2)
				(d as LoggingEventTextBlock2).OnLayoutPatternChanged(e.NewValue as string);
		}



		LoggingEvent _event;
		PatternLayout _patternLayout;
		MainWindow3 _window = null;

		public LoggingEventTextBlock2()
			: base()
		{
			DataContextChanged += new DependencyPropertyChangedEventHandler(this_DataContextChanged);
			Loaded += new RoutedEventHandler(this_Loaded);
			this.MaxHeight = 100; // set the max height to 100
		}

		public string ColumnName
		{
			get;
			set;
		}

		/// <summary>
		/// Taller content stays fixed at 100. Shorter content keeps its natural height once
		/// MaxHeight becomes unlimited.
		/// </summary>
		void this_Loaded(object sender, System.EventArgs e)
		{
			if (this.ActualHeight >= this.MaxHeight)
				this.Height = 100; // setting the height to 100 only if the actual height reached the max height
			this.MaxHeight = double.PositiveInfinity; // once the actual height is calculated again setting the max height to double.Max 
		}

		void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SetEvent(e.NewValue as LoggingEvent);
		}

		private void SetEvent(LoggingEvent value)
		{
			// Reference check: setting the same event again skips rendering.
			if (_event != value)
			{
				_event = value;
				if (_event != null && _patternLayout != null)
					Text = Render(_event, _patternLayout);
				else
					Text = null;
			}
		}

		private void OnLayoutPatternChanged(string newValue)
		{
			// A null pattern becomes an empty one, so a layout exists after the first change.
			_patternLayout = new PatternLayoutEx(newValue ?? "");
			if (_event != null)
				Text = Render(_event, _patternLayout);
			else
				Text = null;
		}

		static string Render(LoggingEvent loggingEvent, PatternLayout patternLayout)
		{
			StringBuilder builder = new StringBuilder();
			StringWriter writer = new StringWriter(builder);
			patternLayout.Format(writer, loggingEvent);
			string message = builder.ToString();
			writer.Dispose();
			return message;
		}
	}

}
