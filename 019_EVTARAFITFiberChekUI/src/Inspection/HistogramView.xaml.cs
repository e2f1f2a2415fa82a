/*
 * Draws a 256-bin histogram as a bar chart in an 8-bit indexed bitmap and shows its summary
 * statistics beside it. HistogramGraphic keeps a 256 by 256 WriteableBitmap whose palette has the
 * bar colour at index 1 and transparency elsewhere, and Render fills each column up from the
 * bottom in proportion to its bin. HistogramView hands a new Histogram to its HistogramGraphic and
 * writes the mean, deviation, median, mode, max and min into text blocks, or clears them for null.
 */
namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using EVTARA.FIT.FiberChek.Graphix;

	public class HistogramGraphic : EVTARA.FIT.DotNetCommons.WPFUtils.ProtectedContentControl
	{
		private WriteableBitmap bmpSource;
		private BitmapPalette  colorPalette;
		private System.Windows.Controls.Image image;
		private EVTARA.FIT.FiberChek.Graphix.Histogram histogram;

		public HistogramGraphic() : base()
		{
			var colorList = new System.Collections.Generic.List<System.Windows.Media.Color>();
			for (int i = 0; i < 256; i++)
				colorList.Add(System.Windows.Media.Colors.Transparent);

			// Index 1 is the only opaque entry, since Render writes 1 for bar pixels and leaves 0
			// elsewhere. Color here returns whatever the property holds at construction, by
			// default red.
			colorList[1] = Color;

			this.colorPalette = new System.Windows.Media.Imaging.BitmapPalette(colorList);
			this.bmpSource = new WriteableBitmap(256, 256, 96, 96, System.Windows.Media.PixelFormats.Indexed8, this.colorPalette );

			this.image = new System.Windows.Controls.Image();
			this.image.Stretch = System.Windows.Media.Stretch.Fill;
			this.image.Source = this.bmpSource;
			this.ProtectedChild = this.image;
		}

		public System.Windows.Media.Color Color
		{
			get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((HistogramGraphic) d).OnColorChanged(e);
		}

		protected virtual void OnColorChanged(DependencyPropertyChangedEventArgs e)
		{
			// A BitmapPalette cannot be edited in place, so the colours are copied, entry 1 is
			// replaced, and a new bitmap is made with the new palette. The new bitmap starts
			// blank, so the redraw is needed.
			var colors = new System.Collections.Generic.List<System.Windows.Media.Color>(this.colorPalette.Colors);
			colors[1] = this.Color;
			this.colorPalette = new System.Windows.Media.Imaging.BitmapPalette(colors);
			this.bmpSource = new WriteableBitmap(256, 256, 96, 96, System.Windows.Media.PixelFormats.Indexed8, this.colorPalette);
			this.image.Source = this.bmpSource;

			this.Render();
		}

		public static readonly DependencyProperty ColorProperty =
			DependencyProperty.Register("Color", typeof(System.Windows.Media.Color),
			typeof(HistogramGraphic), new FrameworkPropertyMetadata(System.Windows.Media.Colors.Red,
			new PropertyChangedCallback(OnColorChanged)));


		public Histogram Histogram {
			get { return this.histogram; }
			set {
				histogram = value;
				// The setter may run on any thread. Off the UI thread the redraw is queued on the
				// dispatcher, because the bitmap may only be written on its owning thread.
				if (!this.CheckAccess())
					base.Dispatcher.BeginInvoke(new Action(Render));
				else
					Render();
			}
		}

		private void Render() {

			if (this.histogram == null) return;
			byte[] imgArr = new byte[65536];

			for (int col = 0; col < 256; col++) {
				// Bar height is the bin scaled against the tallest bin. Bin 50 with BinMax 200
				// gives 50/200*256 = 64, so rows 0 to 63 are set, which are pixel rows 255 up to
				// 192 of that column.
				var val = (int)( (double)histogram.Bins[col] / (double)histogram.BinMax * 256.0);

				for (int row = 0; row < val; row++)
					imgArr[256 * (255 - row) + col] = 1;
			}

			bmpSource.WritePixels(new Int32Rect(0, 0, 256, 256), imgArr, 256, 0, 0);
		}
	}

	public partial class HistogramView : System.Windows.Controls.UserControl
	{
		static HistogramView()
		{
			uint[] bins = new uint[256];
			Random rnd = new Random();
			for (int i = 0; i < 256; i++)
				bins[i] = System.Convert.ToUInt32(Math.Sin(Math.PI * i / 256.0) * (256.0 - 11.0) + rnd.Next(10));
			MockData = new Histogram(bins);
		}

		public static object MockData { get; private set; }

		public Histogram Histogram
		{
			get { return this.histoGraphic.Histogram; }
			set
			{
				// Unlike HistogramGraphic.Histogram, this setter changes nothing when called off
				// the UI thread.
				if (!this.Dispatcher.CheckAccess())
					return;

				this.histoGraphic.Histogram = value;
				if (value != null)
				{
					this.meanTB.Text = value.Mean.ToString("f1", CultureInfo.CurrentCulture);
					this.stdevTB.Text = value.Stdev.ToString("f1", CultureInfo.CurrentCulture);
					this.medianTB.Text = value.Median.ToString(CultureInfo.CurrentCulture);
					// A positive Mode_Aux is shown with one decimal in place of the integer Mode.
					if (value.Mode_Aux > 0.0f)
						this.modeTB.Text = value.Mode_Aux.ToString("f1", CultureInfo.CurrentCulture);
					else
						this.modeTB.Text = value.Mode.ToString(CultureInfo.CurrentCulture);

					this.maxTB.Text = value.Max.ToString(CultureInfo.CurrentCulture);
					this.minTB.Text = value.Min.ToString(CultureInfo.CurrentCulture);
				}
				else
				{
					this.meanTB.Text = "";
					this.stdevTB.Text = "";
					this.medianTB.Text = "";
					this.modeTB.Text = "";
					this.maxTB.Text = "";
					this.minTB.Text = "";
				}
			}
		}

		public HistogramView()
		{
			this.InitializeComponent();
		}
	}
}
