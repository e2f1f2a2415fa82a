/*
 * Draws concentric rings over a view: an optional filled cladding disk, one outline per registered
 * ZoneEditor, a translucent band plus a crosshatched exclusion band for the selected zone, and the
 * core ring on top. AddZone subscribes to a zone's PropertyChanged so changes to drawn properties
 * trigger a repaint, and RemoveZone and ClearZones unsubscribe. Setters that affect the picture
 * call InvalidateVisual only when the value really changes, and OnRender recomputes everything
 * each time. With AutoSize on, the largest diameter is fitted to the control and centered; with it
 * off, ScaleFactor, XCenter and YCenter place the rings, adjusted by the Inc/Dec and Nudge
 * methods.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Setup;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	class ZoneRingsOverlay : FrameworkElement
	{

		#region Overlay Brushes

		private static readonly System.Windows.Media.Brush CoreRingBrush = System.Windows.Media.Brushes.White;
		private static readonly System.Windows.Media.Brush CladdingRingBrush = System.Windows.Media.Brushes.Yellow;
		private static readonly System.Windows.Media.Brush CladdingFillBrush = new System.Windows.Media.SolidColorBrush(Color.FromRgb(196, 196, 196));
		/// <summary>
		/// Crosshatch brush for exclusion bands, built per instance in the constructor.
		/// </summary>
		private System.Windows.Media.Brush _exclusionZoneBrush;

		#endregion

		#region Dependency properties

		// Core and cladding diameter are DependencyProperties because they need to trigger a re-render when they're changed.
		// ScaleFactor, xCenter, and yCenter are not marked as DependencyProperties because nothing really needs to know when
		// they are changed.

		public static readonly DependencyProperty CoreDiameterProperty =
			DependencyProperty.Register("CoreDiameter", typeof(double), typeof(ZoneRingsOverlay),
			new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnCoreDiameterChanged)));

		public static readonly DependencyProperty CladdingDiameterProperty =
			DependencyProperty.Register("CladdingDiameter", typeof(double), typeof(ZoneRingsOverlay),
			new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnCladdingDiameterChanged)));

		public static readonly DependencyProperty ShowExclusionZoneProperty =
			DependencyProperty.Register("ShowExclusionZone", typeof(bool), typeof(ZoneRingsOverlay),
			new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnShowExclusionZoneChanged)));

		public double CoreDiameter
		{
			get { return (double)GetValue(CoreDiameterProperty); }
			set { SetValue(CoreDiameterProperty, value); }
		}

		private static void OnCoreDiameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ZoneRingsOverlay)d).OnCoreDiameterChanged(e);
		}

		protected virtual void OnCoreDiameterChanged(DependencyPropertyChangedEventArgs e)
		{
			this.InvalidateVisual();
		}

		public double CladdingDiameter
		{
			get { return (double)GetValue(CladdingDiameterProperty); }
			set { SetValue(CladdingDiameterProperty, value); }
		}

		private static void OnCladdingDiameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ZoneRingsOverlay)d).OnCladdingDiameterChanged(e);
		}

		protected virtual void OnCladdingDiameterChanged(DependencyPropertyChangedEventArgs e)
		{
			this.InvalidateVisual();
		}

		public bool ShowExclusionZone
		{
			get { return (bool)GetValue(ShowExclusionZoneProperty); }
			set { SetValue(ShowExclusionZoneProperty, value); }
		}

		private static void OnShowExclusionZoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ZoneRingsOverlay)d).OnShowExclusionZoneChanged(e);
		}

		protected virtual void OnShowExclusionZoneChanged(DependencyPropertyChangedEventArgs e)
		{
			this.InvalidateVisual();
		}

		#endregion // Dependency properties

		#region Private member variables

		// zones

		private List<ZoneEditor> m_zones;

		#endregion // Private member variables

			

		#region Constructors
		public ZoneRingsOverlay()
		{
			// Zones are kept in registration order, which is also the order they are drawn in.
			m_zones = new List<ZoneEditor>();

			// The exclusion brush is parsed from inline XAML: a 10-by-10 absolute tile holding two
			// gray diagonals, repeated to form a crosshatch.
			XmlReader r = System.Xml.XmlReader.Create(
				new StringReader(@"
						<VisualBrush xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
									 xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
									 TileMode=""Tile"" Viewport=""0,0,10,10""
									 ViewportUnits=""Absolute"" Viewbox=""0,0,10,10""
									 ViewboxUnits=""Absolute"">
							<VisualBrush.Visual>
								<Canvas>
									<Path Stroke=""Gray"" Data=""M 0 0 l 10 10"" />
									<Path Stroke=""Gray"" Data=""M 0 10 l 10 -10"" />
								</Canvas>
							</VisualBrush.Visual>
						</VisualBrush>
						"));
			_exclusionZoneBrush = (System.Windows.Media.Brush)System.Windows.Markup.XamlReader.Load(r);
		}
		#endregion

		#region Selected Zone
		private ZoneEditor m_selectedZone;

		/// <summary>
		/// Assigning the same zone again does nothing, while a different zone or null repaints. The
		/// highlight follows this reference, not an index.
		/// </summary>
		public ZoneEditor SelectedZone
		{
			get { return m_selectedZone; }
			set
			{
				if (m_selectedZone != value) 
				{
					m_selectedZone = value;
					InvalidateVisual();
				}
			}
		}

		#endregion

		#region Zone Functions
		/// <summary>
		/// Adding does not repaint by itself, so the zone shows up on the next render. Adding the
		/// same zone twice subscribes twice and lists it twice.
		/// </summary>
		public void AddZone(ZoneEditor zone)
		{
			zone.PropertyChanged += zone_PropertyChanged;
			m_zones.Add(zone);
		}

		/// <summary>
		/// Only properties that OnRender reads trigger a repaint; other zone changes are ignored.
		/// </summary>
		void zone_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "InnerDiameter":
				case "OuterDiameter":
				case "OuterDiameterColor":
				case "EnableExclusionZone":
				case "ExclusionZoneInnerDiameter":
				case "ExclusionZoneOuterDiameter":
					InvalidateVisual();
					break;
			}
		}

		/// <summary>
		/// Removes only the most recently added zone and does nothing on an empty list. It does not
		/// request a repaint.
		/// </summary>
		public void RemoveZone()
		{
			if (m_zones.Count > 0)
			{
				m_zones[m_zones.Count - 1].PropertyChanged -= this.zone_PropertyChanged;
				m_zones.RemoveAt(m_zones.Count - 1);
			}
		}

		/// <summary>
		/// Unsubscribes every zone before clearing, so the overlay no longer hears their changes.
		/// No repaint is requested.
		/// </summary>
		public void ClearZones()
		{
			foreach (ZoneEditor zone in m_zones)
			{
				zone.PropertyChanged -= this.zone_PropertyChanged;
			}

			m_zones.Clear();
		}
		#endregion

		#region Scale Factor

		/// <summary>
		/// Pixels per micron is this value times ActualWidth, so at 400 pixels wide the default
		/// gives 1.0. It is used only when AutoSize is false.
		/// </summary>
		private double _scaleFactor = 0.0025;	// this is pixels per micron at magnification factor 1.0

		public double ScaleFactor
		{
			get
			{
				return _scaleFactor;
			}

			set
			{
				if (_scaleFactor != value)
				{
					_scaleFactor = value;
					InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// Raises pixels per micron by 1/cladding, which grows the cladding ring's diameter by one
		/// pixel; a CladdingDiameter of 0 falls back to 125. Example: width 400, ScaleFactor 0.0025
		/// and cladding 125 draw a 125-pixel cladding, and 126 pixels afterwards.
		/// </summary>
		public void IncScaleFactor()
		{
			double cladding = CladdingDiameter;
			if (cladding == 0)
				cladding = 125;
			ScaleFactor = (_scaleFactor * ActualWidth + 1.0 / cladding) / ActualWidth;
		}

		/// <summary>
		/// Mirror of IncScaleFactor: shrinks the cladding ring's diameter by one pixel, e.g. from
		/// 125 to 124 pixels in the same case.
		/// </summary>
		public void DecScaleFactor()
		{
			double cladding = CladdingDiameter;
			if (cladding == 0)
				cladding = 125;
			ScaleFactor = (_scaleFactor * ActualWidth - 1.0 / cladding) / ActualWidth;
		}

		#endregion

		#region Mag

		private bool _isHighMag = false;	// FALSE indicates 200x mag, TRUE indicates 400x mag

		/// <summary>
		/// Switching to true doubles ScaleFactor and switching back halves it, so a round trip
		/// restores the scale. Setting the current value again changes nothing.
		/// </summary>
		public bool IsHighMag
		{
			get { return _isHighMag; }
			set
			{
				if (_isHighMag != value)
				{
					_isHighMag = value;
					if (_isHighMag)
						ScaleFactor *= 2.0;
					else
						ScaleFactor *= 0.5;
				}
			}
		}

		#endregion // Mag

		#region Center

		/// <summary>
		/// The center is stored as fractions rather than pixels, so it stays at the same relative
		/// spot when the control resizes. It is read only when AutoSize is false.
		/// </summary>
		private double _xCenter = 0.5;		// fraction of Width
		private double _yCenter = 0.5;		// fraction of Height

		public double XCenter
		{
			get { return _xCenter; }
			set
			{
				if (_xCenter != value)
				{
					_xCenter = value;
					InvalidateVisual();
				}
			}
		}

		public double YCenter
		{
			get { return _yCenter; }
			set
			{
				if (_yCenter != value)
				{
					_yCenter = value;
					InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// Each nudge moves the center one pixel at the current size; up and left subtract, down
		/// and right add. Example: height 400 and YCenter 0.5 give 199/400 = 0.4975.
		/// </summary>
		public void NudgeUp()
		{
			YCenter = (_yCenter * ActualHeight - 1) / ActualHeight;
		}

		public void NudgeDown()
		{
			YCenter = (_yCenter * ActualHeight + 1) / ActualHeight;
		}

		public void NudgeLeft()
		{
			XCenter = (_xCenter * ActualWidth - 1) / ActualWidth;
		}

		public void NudgeRight()
		{
			XCenter = (_xCenter * ActualWidth + 1) / ActualWidth;
		}

		#endregion // Center

		#region Autosizing

		private bool _autoSize = true;
		/// <summary>
		/// ShowCladdingDisk chooses between a gray-filled and a transparent cladding disk.
		/// </summary>
		private bool _showCladdingDisk = true;

		public bool AutoSize
		{
			get { return _autoSize; }
			set
			{
				if (_autoSize != value)
				{
					_autoSize = value;
					InvalidateVisual();
				}
			}
		}

		public bool ShowCladdingDisk
		{
			get { return _showCladdingDisk; }
			set
			{
				if (_showCladdingDisk != value)
				{
					_showCladdingDisk = value;
					InvalidateVisual();
				}
			}
		}

		#endregion // Autosizing
				
		#region Private util functions

		/// <summary>
		/// With AutoSize, takes the largest zone outer diameter or cladding diameter, clamps it to
		/// 125..3000 and fits it to the shorter side. Example: a 400x300 control with largest
		/// diameter 250 gives 300/250 = 1.2; a largest diameter of 50 is raised to 125, giving 2.4.
		/// </summary>
		private double GetPixelsPerMicron()
		{
			if (_autoSize)
			{
				// find bounding diameter of zones
				double diameter = 0;
				for (int i = 0; i < m_zones.Count; i++)
				{
					diameter = Math.Max(diameter, m_zones[i].OuterDiameter);
				}
				
				// Account for cladding where profile diameters are unavailable.
				diameter = Math.Max(diameter, CladdingDiameter);
				
				// don't any smaller than a standard cladding diameter
				// NOT anything bigger than a large bubble
				diameter = Math.Max(125, Math.Min(diameter, 3000));
				return Math.Min(ActualWidth, ActualHeight) / diameter;
			}
			else
			{
				// Manual scale depends on ActualWidth only, so height changes do not alter it.
				return _scaleFactor * ActualWidth;
			}
		}
				
		/// <summary>
		/// AutoSize pins the center to the middle; otherwise XCenter and YCenter are scaled by the
		/// actual size.
		/// </summary>
		private Point GetCenter()
		{
			if (_autoSize)
				return new Point(0.5*ActualWidth, 0.5*ActualHeight);
			else
				return new Point(ActualWidth * _xCenter, ActualHeight * _yCenter);
		}

		#endregion

		#region [WPF Interface] OnRender

		protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
						
			// first calculate center point:
			// AutoSize -- center point is the center.
			// AutoSize == false -- X%/Y% is relative to the size of the control.

			// and then the ScaleFactor applies

			double um = GetPixelsPerMicron();
			
			System.Windows.Point center = GetCenter();

			// Diameters become pixel radii, since DrawEllipse takes radii.
			double coreD = CoreDiameter * um / 2;
			double claddingD = CladdingDiameter * um / 2;  
            
            // draw the cladding ring
			if (claddingD > 0)
			{
				System.Windows.Media.Brush fillBrush = (_showCladdingDisk) ? (System.Windows.Media.Brush)CladdingFillBrush : System.Windows.Media.Brushes.Transparent;
				drawingContext.DrawEllipse(fillBrush, new Pen(CladdingRingBrush, 1), center, claddingD, claddingD);
			}

			double outerD = 0,innerD = 0;
						
			for (int i = 0; i < m_zones.Count; i++)
			{
				outerD = (m_zones[i].OuterDiameter) * um / 2;
				innerD = (m_zones[i].InnerDiameter) * um / 2;
				// Zones with both diameters zero are skipped entirely.
				if (outerD != 0 || innerD != 0)
				{
					Color zoneColor = m_zones[i].OuterDiameterColor.ToMediaColor();
					System.Windows.Media.Pen pen = new Pen(new SolidColorBrush(zoneColor), 1);

					// semi-transparent highlight if it's hte selected zone.
					if (m_zones[i] == this.SelectedZone)
					{
						// Two concentric circles in one GeometryGroup fill only the band between
						// them, because the group's default even-odd fill rule leaves the inner
						// disk empty. An alpha of 96 out of 255 keeps the view visible beneath.
						GeometryGroup geometry = new GeometryGroup();
						EllipseGeometry outer = new EllipseGeometry(center, outerD, outerD);
						EllipseGeometry inner = new EllipseGeometry(center, innerD, innerD);
						geometry.Children.Add(outer);
						geometry.Children.Add(inner);

						drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(96, zoneColor.R, zoneColor.G, zoneColor.B)), null, geometry);

						// exclusion zone.
						// if exclusion zone is enabled then highlight it on top of this zone.
						// the exclusion zone is only visibible in the selected zone
						if (m_zones[i].EnableExclusionZone && this.ShowExclusionZone)
						{
							double exInside = (m_zones[i].ExclusionZoneInnerDiameter) * um / 2;
							double exOutside = (m_zones[i].ExclusionZoneOuterDiameter) * um / 2;

							// don't try to draw invalid ranges
							Range<double> range = new Range<double>(exInside, exOutside);
							// The exclusion band is drawn only when Range reports its radii valid
							// and within the zone's inner and outer radii; otherwise nothing marks
							// it.
							if (range.IsValid() && ((new Range<double>(innerD, outerD)).ContainsRange(range)))
							{
								geometry = new GeometryGroup();
								inner = new EllipseGeometry(center, exInside, exInside);
								outer = new EllipseGeometry(center, exOutside, exOutside);
								geometry.Children.Add(outer);
								geometry.Children.Add(inner);

								drawingContext.DrawGeometry(_exclusionZoneBrush, null, geometry);

								// Gray outlines mark both edges of the band over the crosshatch.
								drawingContext.DrawEllipse(null, new Pen(System.Windows.Media.Brushes.Gray, 1), center, exInside, exInside);
								drawingContext.DrawEllipse(null, new Pen(System.Windows.Media.Brushes.Gray, 1), center, exOutside, exOutside);
							}
						}
					}

					// The outline is drawn after any highlight, so it stays visible on top of it.
					drawingContext.DrawEllipse(null, pen, center, outerD, outerD);
				}

			}

			// The core ring is drawn last, so it sits above every zone band.
			if (coreD > 0)
			{
				drawingContext.DrawEllipse(null, new Pen(CoreRingBrush, 1), center, coreD, coreD);
			}
		}

		#endregion


	}
}
