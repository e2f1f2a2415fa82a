/*
 * Shows an inspection image with its overlay inside a zoom-and-pan host, and shows tool tips that
 * describe the overlay features under the mouse or a tap. The image and overlay arrive as objects
 * through CurrentImage or as base64 strings. The overlay string is gzip-compressed JSON or
 * binary-serialized data, and MyDeserializationBinder resolves the types for binary data. Each
 * change of image or overlay goes through OnCurrentImageChanged, which converts the pixels to a
 * WPF bitmap, passes the overlay to the OverlayView and resets zoom and pan. Mouse moves restart a
 * 500 ms timer whose tick runs CheckForToolTip, while touch runs it at once and blocks mouse
 * handling for two seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// Base viewer control that derived classes extend through its virtual hooks; OnTTHit is empty
	/// here, so a subclass receives every hit result without changing the search logic.
	/// </summary>
	[ComVisible(false)]
	public class FCProImageViewBase : ContentControl, INotifyPropertyChanged, IDisposable
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged only when something has subscribed; it is used for the pixel-size
		/// properties and for zoom and pan names forwarded from the viewer.
		/// </summary>
		protected void NotifyPropertyChanged(String propertyName)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
#region Tool Tip Properties and Methods
		/// <summary>
		/// Decides whether overlayView is visible; changing it through ShowOverlays also runs
		/// OnShowOverlaysChanged.
		/// </summary>
		protected bool showOverlays = true;
		
		protected DateTime lastTTCheck = DateTime.Now;
		protected bool showToolTips = true;
		
		public FCProImageViewBase()
		{
			ttTxtBx = new TextBlock();
			toolTip = new ToolTip();
			toolTip.Closed += new RoutedEventHandler(toolTip_Closed);
			toolTip.Content = ttTxtBx;
			toolTip.IsOpen = false;
            toolTip.Placement = PlacementMode.Mouse;
			hitRegion = new EllipseGeometry();

			ttTimer = new DispatcherTimer();
			ttTimer.Interval = TimeSpan.FromMilliseconds( 500 );
			ttTimer.Tick += new EventHandler(ttTimer_Tick);
			
			// Children added later draw on top, so the stacking order is image, then overlay, then
			// auxiliary panel.
			inspectionImage = new System.Windows.Controls.Image();
			rootGrid = new Grid();
			rootGrid.Children.Add(inspectionImage);
			
			overlayView = new OverlayView();
			rootGrid.Children.Add(overlayView);
			auxiliaryContainer = new Decorator();
			rootGrid.Children.Add(auxiliaryContainer);
			
			this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			// The overlay is bound to the rendered size of the image so overlay coordinates line
			// up with the displayed pixels whatever the stretch.
			Binding overlayWidthBind = new Binding("ActualWidth");
			overlayWidthBind.Source = inspectionImage;
			overlayView.SetBinding(OverlayView.WidthProperty, overlayWidthBind);
			Binding overlayHeightBind = new Binding("ActualHeight");
			overlayHeightBind.Source = inspectionImage;
			overlayView.SetBinding(OverlayView.HeightProperty, overlayHeightBind);

			this.ClipToBounds = true;

			// The viewer wraps the whole grid, so image, overlay and auxiliary panel zoom and pan
			// together.
			zoomPanViewer = new ZoomPanViewer();
			zoomPanViewer.Child = rootGrid;
			
			zoomPanViewer.ZoomChanged += zoomPanViewer_ZoomChanged;
			zoomPanViewer.PropertyChanged += zoomPanViewer_PropertyChanged;
			this.Content = zoomPanViewer;
			
			setFocusOnMouseEnter = false;
			this.MouseEnter += new MouseEventHandler(this_MouseEnter);
			this.MouseMove += new MouseEventHandler(this_MouseMove);
			this.MouseLeave += new MouseEventHandler(this_MouseLeave);
			// Touch down and up use the preview events so this control sees them before any child
			// handles them.
			this.PreviewTouchDown += new EventHandler<TouchEventArgs>(this_TouchDown);
			this.PreviewTouchUp += new EventHandler<TouchEventArgs>(this_TouchUp);
			this.TouchMove += new EventHandler<TouchEventArgs>(this_TouchMove);
			
			// WPF also raises mouse events promoted from touch; this two-second timer ends the
			// window in which those mouse events are ignored.
			_ignoreMouseEventsTimer = new DispatcherTimer();
			_ignoreMouseEventsTimer.Interval = TimeSpan.FromSeconds(2);
			_ignoreMouseEventsTimer.Tick += new EventHandler(ignoreMouseEventsTimer_Tick);
			
			this.ShowToolTips = true;
			
			// If the style resource cannot be loaded, the exception is swallowed and the tool tip
			// keeps the default style.
			try
			{
				ResourceDictionary dict = Application.LoadComponent(
					new Uri("/FCProImageViewX;component/ToolTipStyle.xaml", UriKind.Relative))
						as ResourceDictionary;
				if(dict != null)
				{
					toolTip.Style = dict["ToolTipStyle"] as Style;
				}
			}
			catch
			{
				// Just use the standard WPF tool tip.
			}
		}
		
		public double ImageActualHeight
		{
			get { return inspectionImage.ActualHeight; }
		}
		
		public double ImageActualWidth
		{
			get { return inspectionImage.ActualWidth; }
		}
		
		public virtual bool SetFocusOnMouseEnter
		{
			get { return setFocusOnMouseEnter; }
			set { setFocusOnMouseEnter = value; }
		}
		
		public virtual bool ShowOverlays
		{
			get { return showOverlays; }
			set
			{
				if(showOverlays != value)
				{
					showOverlays = value;
					OnShowOverlaysChanged();
				}
			}
		}

		/// <summary>
		/// The flag is read in this_MouseMove to decide whether the hover timer starts.
		/// </summary>
		public virtual bool ShowToolTips
		{
			get { return showToolTips; }
			set
			{
				if(showToolTips != value)
				{
					showToolTips = value;
				}
			}
		}
		
		protected virtual void OnShowToolTipsChanged()
		{
			if(showToolTips)
			{
				this.ToolTip = toolTip;
			}
			else
			{
				this.ToolTip = null;
			}
		}

		/// <summary>
		/// Compares references only, so assigning the same instance again does nothing; call Redraw
		/// after changing its contents.
		/// </summary>
		public virtual FCProImageBase CurrentImage
		{
			get { return currentImage; }
			set
			{
				if(currentImage != value)
				{
					currentImage = value;
					OnCurrentImageChanged();
				}
			}
		}
		
		/// <summary>
		/// Holds a base64-encoded image stream. If no image exists, an empty one is created first,
		/// which already triggers a refresh. Null or empty text is stored but leaves the image as
		/// it is. A decode failure is written to the console and keeps the old pixels.
		/// </summary>
		public virtual string CurrentImageData
		{
			get
			{
				return currentImageData;
			}
			set
			{
				currentImageData = value;
				if(CurrentImage == null)
				{
					CurrentImage = new FCProImageBase();
				}
				if(currentImageData != null && currentImageData.Length > 0)
				{
					try
					{
						using(MemoryStream ims = new MemoryStream(Convert.FromBase64String(currentImageData)))
						{
							CurrentImage.Image = GraphicsEngine.Current.FromStream(ims);
							// Needed because changing Image on the existing object does not go
							// through the CurrentImage setter.
							OnCurrentImageChanged();
						}
					}
					catch(Exception ex)
					{
						Console.WriteLine(ex.Message, ex);
					}
				}
			}
		}

		/// <summary>
		/// Holds base64, gzip-compressed overlay data. Null or empty text is only stored. The
		/// overlay is attached only when CurrentImage exists, but the view is refreshed either way.
		/// Any decode error is traced and the previous overlay is kept.
		/// </summary>
		public virtual string CurrentOverlay
		{
			get
			{
				return currentOverlayData;
			}
			set
			{
				currentOverlayData = value;
				if(currentOverlayData != null && currentOverlayData.Length > 0)
				{
					try
					{
						using(MemoryStream ms = new MemoryStream(Convert.FromBase64String(currentOverlayData)))
						{
							using(GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
							{
								using(MemoryStream dms = new MemoryStream())
								{
									// The data is inflated in 4 KB chunks into memory so the first
									// byte can be inspected and the stream rewound.
									byte[] buffer = new byte[1024*4];
									int count = 0;
									do
									{
										count = zip.Read(buffer, 0, 1024 * 4);
										if(count > 0)
										{
											dms.Write(buffer, 0, count);
										}
									}while(count > 0);
									dms.Seek(0, SeekOrigin.Begin);

									// A leading '{' marks JSON; any other first byte is treated as
									// binary-serializer output.
									if (dms.ReadByte() == (int)'{')
									{
										MCOSSTSerializer sss = new MCOSSTSerializer();
										// ToArray returns the whole buffer regardless of position,
										// so the '{' consumed by ReadByte is still included.
										sss.SetRawJSON(Encoding.UTF8.GetString(dms.ToArray()));
										if (CurrentImage != null)
										{
											CurrentImage.Overlay =
													sss.Deserialize<GraphicOverlay>(FrameworkTypeMappers.Mappers);
										}
									}
									else
									{
										// Rewinds past the byte consumed by ReadByte so the
										// formatter reads from the start.
										dms.Seek(0, SeekOrigin.Begin);
										// Special case: the file was not JSON, therefore it was 
										// generated with the binary serializer.
										BinaryFormatter bf = new BinaryFormatter();
										// The binder limits which types the formatter may create;
										// anything else throws and lands in the catch below.
										bf.Binder = new MyDeserializationBinder();
										if (CurrentImage != null)
										{
											CurrentImage.Overlay = bf.Deserialize(dms) as GraphicOverlay;
										}
									}
									OnCurrentImageChanged();
								}
							}
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine(ex.ToString());
					}
				}
			}
		}
		
		public Decorator AuxiliaryOverlayPanel
		{
			get { return auxiliaryContainer; }
		}

		/// <summary>
		/// Returns zoom to its default, clears the tool tip text and re-renders the image and
		/// overlays if an image is set.
		/// </summary>
		protected virtual void Reset()
		{
			SetZoomToOne();
			ttTxtBx.Text = null;
			if(currentImage != null)
			{
				OnCurrentImageChanged();
				OnShowOverlaysChanged();
			}
		}
		
		public virtual void Redraw()
		{
			if(currentImage != null)
			{
				OnCurrentImageChanged();
				OnShowOverlaysChanged();
			}
		}
		
		/// <summary>
		/// Hiding overlays also closes any open tool tip, since there is nothing left to describe;
		/// showing them redraws the overlay view.
		/// </summary>
		protected virtual void OnShowOverlaysChanged()
		{
			overlayView.Visibility = showOverlays ? Visibility.Visible : Visibility.Collapsed;
			if(!showOverlays)
			{
				toolTip.IsOpen = false;
			}
			else
			{
				overlayView.Redraw();
			}
		}

		/// <summary>
		/// Central refresh: every new image or overlay resets zoom and pan. The pixel-size
		/// properties raise notifications only when their values change.
		/// </summary>
		protected virtual void OnCurrentImageChanged()
		{
			if(currentImage != null)
			{
				inspectionImage.Source = ToBitmapSource(currentImage.Image);
				overlayView.CurrentOverlay = currentImage.Overlay;
				ImagePixelWidth = currentImage.Width;
				ImagePixelHeight = currentImage.Height;
			}
			else
			{
				inspectionImage.Source = null;
				overlayView.CurrentOverlay = null;
				ImagePixelWidth = ImagePixelHeight = 0;
			}
			zoomPanViewer.Reset();
			this.InvalidateVisual();
		}

		/// <summary>
		/// The timer runs one shot per mouse pause. It stops if a touch happened recently, and
		/// closes the tip if the pointer has left.
		/// </summary>
		protected virtual void ttTimer_Tick(object sender, EventArgs e)
		{
			ttTimer.Stop();
			if(IgnoreMouseEvents)
			{
				return;
			}
			
			if(!this.IsMouseOver) 
			{ 
				toolTip.IsOpen = false;
				return;
			}
			CheckForToolTip(curTTSearchPoint, 1);
		}
		
		/// <summary>
		/// Maps the point from control units to image pixels. Example: ActualWidth 800, image width
		/// 1600, p.X 200 gives x = 400. The bitmap feature map is searched first, then vector
		/// overlays. Exceptions are only traced.
		/// </summary>
		protected virtual void CheckForToolTip(Point p, double searchRadiusMultiplier)
		{
			try
			{
				if (currentImage != null && showOverlays && currentImage.Overlay != null)
				{
					int x = (int)Math.Round(p.X / ActualWidth * currentImage.Image.Width);
					int y = (int)Math.Round(p.Y / ActualHeight * currentImage.Image.Height);
					ImageHitInfo info = new ImageHitInfo() { SearchPoint = new System.Drawing.Point(x, y) };
					int searchRadius = 0;
					if (currentImage.Overlay.FeatureInfoMap != null)
					{
						// The radius is 3 screen pixels times the multiplier, divided by zoom. At
						// zoom 2 with mouse multiplier 1, ceil(1.5) = 2; touch multiplier 2 gives
						// 3.
						searchRadius = (int)Math.Ceiling(3 * searchRadiusMultiplier / zoomPanViewer.Zoom);
						info = currentImage.Overlay.FeatureInfoMap.GetDescription(x, y, searchRadius);
						// Nothing was found in the bitmap map, but a tip is showing. A wider
						// 30/zoom search checks whether that same text is still nearby. If so, a
						// vector hit is preferred; otherwise the previous text and hit point are
						// kept so the tip does not flicker.
						if (string.IsNullOrEmpty(info.Text) && !string.IsNullOrEmpty(m_ttText))
						{
							// The above search found nothing, so perhaps the user has moved off the bitmap
							// overlay and now the cursor is over some vector line or shape. Check for that.
							searchRadius = (int)Math.Ceiling(30 / zoomPanViewer.Zoom);
							if (currentImage.Overlay.FeatureInfoMap.GetDescriptions(x, y, searchRadius).ContainsKey(m_ttText))
							{
								searchRadius = (int)Math.Round(3 * searchRadiusMultiplier);
								ImageHitInfo vectorInfo = SearchVectorOverlays(p, ref searchRadius);
								string t = vectorInfo != null ? vectorInfo.Text : null;
								if (!string.IsNullOrEmpty(t))
								{
									info.Text = t;
									info.Item = vectorInfo.Item;
								}
								else
								{
									info.Text = m_ttText;
									if(_lastHit != null)
									{
										info.HitPoint = _lastHit.HitPoint;
									}
								}
							}
						}
					}
					// Fallback vector search with a larger radius, 8 for mouse and 16 for touch,
					// before scaling by zoom.
					if (string.IsNullOrEmpty(info.Text))
					{
						searchRadius = (int)Math.Round(8 * searchRadiusMultiplier);
						ImageHitInfo vectorInfo = SearchVectorOverlays(p, ref searchRadius);
						info.Text = vectorInfo != null ? vectorInfo.Text : null;
						info.Item = vectorInfo != null ? vectorInfo.Item : null;
					}
					// ToolTipText receives the raw text, since raw texts are matched against
					// FeatureInfoMap keys above. Only the copy passed to OnTTHit has its suffix
					// stripped.
					ToolTipText = info.Text;
					if (!string.IsNullOrEmpty(info.Text))
					{
						// Removes a trailing "$number" suffix only at the end: "Scratch$12"
						// becomes "Scratch" and "Pit$-3" becomes "Pit".
						info.Text = Regex.Replace(info.Text, @"\$-?[0-9]+$", "");
					}
					// Kept so a later search can reuse its HitPoint when it keeps the same text.
					_lastHit = info;
					OnTTHit(info);
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}
		
		/// <summary>
		/// A change to null or empty closes the tip. Other text is shown without its "$number"
		/// suffix. An open tip is closed and reopened so it reappears at the mouse, because
		/// Placement is Mouse.
		/// </summary>
		protected string ToolTipText
		{
			get { return m_ttText; }
			set
			{
				if (m_ttText != value)
				{
					m_ttText = value;
					if (string.IsNullOrEmpty(value))
					{
						toolTip.IsOpen = false;
						return;
					}
					
					string text = value;
					text = Regex.Replace(value, @"\$-?[0-9]+$", "");

					if (toolTip.IsOpen)
					{
						toolTip.IsOpen = false;
						ttTxtBx.Text = text;
						toolTip.IsOpen = true;
					}
					else
					{
						ttTxtBx.Text = text;
						toolTip.IsOpen = true;
					}
				}
			}
		}
		
		protected virtual void OnTTHit(ImageHitInfo info)
		{
			
		}
		
		/// <summary>
		/// Clears only the displayed text; m_ttText keeps its value.
		/// </summary>
		void toolTip_Closed(object sender, RoutedEventArgs e)
		{
			ttTxtBx.Text = null;
		}
		
		/// <summary>
		/// Starts with an ellipse of searchRadius/zoom and shrinks it one unit at a time while
		/// several visuals match. Example at radius 8 with 3 hits: 7 is tried. If 7 gives 0, the
		/// loop restores the 3-hit set, sets the radius back to 7 and stops. Only an OverlayVisual
		/// supplies text and item.
		/// </summary>
		private ImageHitInfo SearchVectorOverlays(Point p, ref int searchRadius)
		{
			ImageHitInfo info = new ImageHitInfo();
			hitRegion.Center = p;
			hitRegion.RadiusX = hitRegion.RadiusY = searchRadius / zoomPanViewer.Zoom;
			List<DrawingVisual> visuals = overlayView.GetVisuals(hitRegion);
			List<DrawingVisual> newSet = visuals;
			if(visuals.Count > 1)
			{
				while (--searchRadius > 0)
				{
					if(visuals.Count > 1)
					{
						newSet = visuals;
						hitRegion.RadiusX = hitRegion.RadiusY = searchRadius / zoomPanViewer.Zoom;
						visuals = overlayView.GetVisuals(hitRegion);
						continue;
					}
					if(visuals.Count == 1)
					{
						break;
					}
					if(visuals.Count == 0 && newSet.Count > 0)
					{
						visuals = newSet;
						++searchRadius;
						break;
					}
				}
			}
			
			if(visuals.Count > 0)
			{
				OverlayVisual v = visuals[0] as OverlayVisual;
				if(v != null)
				{
					info.Text = v.Description;
					info.Item = v.Source;
				}
			}
			return info;
		}
		
		protected virtual void this_MouseEnter(object sender, MouseEventArgs e)
		{
			if(setFocusOnMouseEnter)
			{
				this.Focus();
			}
		}
		
		/// <summary>
		/// Clearing m_ttText means the next hover starts fresh and skips the "same text nearby"
		/// check in CheckForToolTip.
		/// </summary>
		void this_MouseLeave(object sender, MouseEventArgs e)
		{
			toolTip.IsOpen = false;
			m_ttText = null;
		}
		
		/// <summary>
		/// Each move restarts the timer, so a tip appears only after the pointer rests for 500 ms.
		/// The position is taken relative to overlayView.
		/// </summary>
		protected virtual void this_MouseMove(object sender, MouseEventArgs e)
		{
			if(setFocusOnMouseEnter)
			{
				this.Focus();
			}
			if(IgnoreMouseEvents)
			{
				return;
			}
			if(ShowToolTips)
			{
				ttTimer.Stop();
				ttTimer.Start();
				curTTSearchPoint = e.GetPosition(overlayView);
			}
		}
		
		/// <summary>
		/// Setting true restarts the two-second window; setting false does not stop the timer.
		/// </summary>
		bool IgnoreMouseEvents
		{
			get { return _ignoreMouseEvents; }
			set
			{
				_ignoreMouseEvents = value;
				// restart the timer
				if(_ignoreMouseEvents)
				{
					_ignoreMouseEventsTimer.Stop();
					_ignoreMouseEventsTimer.Start();
				}
			}
		}

		void ignoreMouseEventsTimer_Tick(object sender, EventArgs e)
		{
			_ignoreMouseEvents = false;
			_ignoreMouseEventsTimer.Stop();
		}
		
		void this_TouchDown(object sender, TouchEventArgs e)
		{
			IgnoreMouseEvents = true;
			_touchDownPoint = e.GetTouchPoint(this).Position;
		}
		
		/// <summary>
		/// A lift within 15 units of the touch-down point counts as a tap and runs the search at
		/// once with a doubled radius.
		/// </summary>
		void this_TouchUp(object sender, TouchEventArgs e)
		{
			IgnoreMouseEvents = true;
			
			Point p = e.GetTouchPoint(this).Position;
			curTTSearchPoint = e.GetTouchPoint(overlayView).Position;
			
			if((_touchDownPoint - p).Length <= 15)
			{
				CheckForToolTip(curTTSearchPoint, 2);
			}
		}
		
		/// <summary>
		/// A drag farther than 15 units from the touch-down point hides the tip.
		/// </summary>
		void this_TouchMove(object sender, TouchEventArgs e)
		{
			IgnoreMouseEvents = true;
			if((_touchDownPoint - e.GetTouchPoint(this).Position).Length > 15)
			{
				ToolTipText = null;
			}
		}
#endregion
		
#region Misc Tools

		
		/// <summary>
		/// The center is given in image pixels and converted to viewer units. Example: image width
		/// 1000 and viewer width 500 turn centerX 400 into 200. Nothing happens without an image of
		/// nonzero size.
		/// </summary>
		public void SetZoom(double zoomValue, int centerX, int centerY)
		{
			if(CurrentImage != null && IsNonZeroFinite(CurrentImage.Width) && IsNonZeroFinite(CurrentImage.Height))
			{
				double x = centerX * zoomPanViewer.ActualWidth / CurrentImage.Width;
				double y = centerY * zoomPanViewer.ActualHeight / CurrentImage.Height;
				zoomPanViewer.SetZoom(zoomValue, new Point(x, y));
			}
		}

		public double Zoom
		{
			get { return zoomPanViewer.Zoom; }
		}
		/// <summary>
		/// Converts between viewer pan units and image pixels. The getter returns 0 when there is
		/// no image or the viewer width is zero.
		/// </summary>
		public int PanX
		{
			get
			{
				if(CurrentImage != null && IsNonZeroFinite(zoomPanViewer.ActualWidth))
				{
					return (int)Math.Round( zoomPanViewer.PanX * CurrentImage.Width / zoomPanViewer.ActualWidth);
				}
				return 0;
			}
			set
			{
				if(CurrentImage != null && IsNonZeroFinite(CurrentImage.Width))
				{
					zoomPanViewer.PanX = value * zoomPanViewer.ActualWidth / CurrentImage.Width;
				}
			}
		}
		public int PanY
		{
			get
			{
				if(CurrentImage != null && IsNonZeroFinite(zoomPanViewer.ActualHeight))
				{
					return (int)Math.Round( zoomPanViewer.PanY * CurrentImage.Height / zoomPanViewer.ActualHeight);
				}
				return 0;
			}
			set
			{
				if(CurrentImage != null && IsNonZeroFinite(CurrentImage.Height))
				{
					zoomPanViewer.PanY = value * zoomPanViewer.ActualHeight / CurrentImage.Height;
				}
			}
		}
		
		public bool IsUserZoomAndPanEnabled
		{
			get { return zoomPanViewer.IsUserPanAndZoomEnabled; }
			set { zoomPanViewer.IsUserPanAndZoomEnabled = value; }
		}
		
		/// <summary>
		/// Only OnCurrentImageChanged sets it; 0 means no image.
		/// </summary>
		public int ImagePixelWidth
		{
			get { return _imagePixelWidth; }
			private set
			{
				if (_imagePixelWidth != value)
				{
					_imagePixelWidth = value;
					NotifyPropertyChanged("ImagePixelWidth");
				}
			}
		}

		public int ImagePixelHeight
		{
			get { return _imagePixelHeight; }
			private set
			{
				if (_imagePixelHeight != value)
				{
					_imagePixelHeight = value;
					NotifyPropertyChanged("ImagePixelHeight");
				}
			}
		}
		
		public void ResetZoomAndPan()
		{
			zoomPanViewer.Reset();
		}
		
		/// <summary>
		/// Guards the pixel/viewer ratios against division by zero and NaN or infinite results.
		/// </summary>
		private static bool IsNonZeroFinite(double value)
		{
			return value != 0.0
				   && !double.IsNaN(value)
				   && !double.IsInfinity(value)
				   && !double.IsNegativeInfinity(value)
				   && !double.IsPositiveInfinity(value);
		}

		private void zoomPanViewer_ZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
		    OnZoomChanged();
		}

		protected virtual void OnZoomChanged()
		{
			overlayView.ParentZoom = zoomPanViewer.Zoom;
		}

		protected virtual void SetZoomToOne()
		{
			zoomPanViewer.Reset();
		}

		/// <summary>
		/// Re-raises the listed viewer property names as this control's own, so bindings on the
		/// control update.
		/// </summary>
		private void zoomPanViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Zoom":
				case "PanX":
				case "PanY":
				case "IsUserZoomAndPanEnabled":
					NotifyPropertyChanged(e.PropertyName);
					break;
			}
		}
		
		/// <summary>
		/// Repeated calls return early. Afterwards most fields are null, so the control must not be
		/// used again. Removing handlers with new delegate instances works because delegates
		/// compare equal by target and method.
		/// </summary>
		public void Dispose()
		{
			if(_disposed == true)
			{
				return;
			}
			
			// Tool tip clean-up.
			toolTip.Closed -= new RoutedEventHandler(toolTip_Closed);
			toolTip.Content = null;
			toolTip = null;
			ttTxtBx = null;
			ttTimer.Tick -= new EventHandler(ttTimer_Tick);
			ttTimer = null;
			hitRegion = null;
			
			// Rest of the clean-up.
			rootGrid.Children.Clear();
			rootGrid = null;
			
			inspectionImage.Source = null;
			inspectionImage = null;
			
			BindingOperations.ClearAllBindings(overlayView);
			overlayView.CurrentOverlay = null;
			overlayView.Child = null;
			overlayView = null;
			
			auxiliaryContainer.Child = null;
			auxiliaryContainer = null;
			
			zoomPanViewer.ZoomChanged -= zoomPanViewer_ZoomChanged;
			zoomPanViewer.PropertyChanged -= zoomPanViewer_PropertyChanged;
			zoomPanViewer.Child = null;
			zoomPanViewer = null;
			
			Content = null;
			
			// Now disable the event handlers that this class created. This eliminates the need to have to
			// free this class explicitly. If something else has handlers, then we don't terminate it.
			this.MouseEnter              -= new MouseEventHandler(this_MouseEnter);
			this.MouseMove               -= new MouseEventHandler(this_MouseMove);
			this.MouseLeave              -= new MouseEventHandler(this_MouseLeave);
			this.PreviewTouchDown        -= new EventHandler<TouchEventArgs>(this_TouchDown);
			this.PreviewTouchUp          -= new EventHandler<TouchEventArgs>(this_TouchUp);
			this.TouchMove               -= new EventHandler<TouchEventArgs>(this_TouchMove);
			_ignoreMouseEventsTimer.Tick -= new EventHandler(ignoreMouseEventsTimer_Tick);
			_ignoreMouseEventsTimer = null;

			_disposed = true;
		}
		
		/// <summary>
		/// 8bpp indexed data becomes Gray8, with each index byte used directly as a gray level.
		/// Other formats become Bgra32 at 4 bytes per pixel. The stride is width times bytes per
		/// pixel, for example 640 pixels gives 2560, so rows must be tightly packed.
		/// </summary>
		public static BitmapSource ToBitmapSource(EVTARA.FIT.FiberChek.Graphix.Image image)
		{
			if (image == null)
			{
				return null;
			}
			System.Windows.Media.PixelFormat fmt;
			byte[] buffer = null;
			int perPixel = 1;
			if(image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
			{
				fmt = PixelFormats.Gray8;
				buffer = image.Data;
			}
			else
			{
				fmt = PixelFormats.Bgra32;
				perPixel = 4;
				// Image data comes from managed code with channels in ARGB order. GDI+ does things in BGRA
				// order. The GDI+ graphics in this control convert the byte orders back to ARGB. However
				// that first forces us to transform to ARGB and then we re-transform back to BGRA. This is
				// done here.
				buffer = GraphicsEngine.ReverseColorChannels(image.Data);
			}
			int buffWidth = image.Width * perPixel; 
			WriteableBitmap bmpsrc = new WriteableBitmap(image.Width, image.Height, 96.0, 96.0, fmt, null);
			bmpsrc.WritePixels(new Int32Rect(0, 0, image.Width, image.Height), buffer, buffWidth, 0, 0);
			return bmpsrc;
		}
#endregion

#region Private members
		protected FCProImageBase currentImage;
		protected string currentImageData;
		protected string currentOverlayData;
		
		protected Grid rootGrid;
		private System.Windows.Controls.Image inspectionImage;

		protected bool setFocusOnMouseEnter;
		
		protected Decorator auxiliaryContainer;
		protected OverlayView overlayView;
		
		protected ZoomPanViewer zoomPanViewer;
		
		protected ToolTip toolTip;
		protected TextBlock ttTxtBx;
		protected String m_ttText;
		protected EllipseGeometry hitRegion;
		protected Point curTTSearchPoint;
		protected DispatcherTimer ttTimer;
		
		protected ImageHitInfo _lastHit;
		private Point _touchDownPoint;
		
		private bool _ignoreMouseEvents;
		private DispatcherTimer _ignoreMouseEventsTimer;

		private int _imagePixelWidth, _imagePixelHeight;

		private bool _disposed;
#endregion
	}

	/// <summary>
	/// Binds types for BinaryFormatter, including List&lt;T&gt; names. It accepts types from this
	/// assembly matched by full name. From other assemblies it accepts value types, string and
	/// types from GraphicOverlay's assembly. Anything else throws SerializationException.
	/// </summary>
	internal class MyDeserializationBinder: SerializationBinder
	{
		private static Regex _ListTRegex = new Regex(@"^System\.Collections\.Generic\.List`1\[\[(.+)\]\]$");

		private static AssemblyName _myAssyName = typeof(MyDeserializationBinder).Assembly.GetName();
		
		public override Type BindToType(string assemblyName, string typeName)
		{
			try
			{
				bool isList = false;
				Match m = _ListTRegex.Match(typeName);
				if(m.Success && m.Groups.Count == 2)
				{
					// Splits only at the first comma: "Ns.Foo, Asm, Version=1" gives type "Ns.Foo"
					// and assembly "Asm, Version=1".
					string[] parts = m.Groups[1].Value.Split(new[] {','}, 2);
					typeName = parts[0].Trim();
					assemblyName = parts[1].Trim();
					isList = true;
				}
				
				var assyName = new AssemblyName(assemblyName);
				// Compares simple assembly names without case and ignores version, culture and
				// key.
				if (string.Compare(_myAssyName.Name, assyName.Name, true) == 0)
				{
					var tType = GetType().Assembly.GetTypes()
						.FirstOrDefault(t => t.FullName == typeName);

					if (tType != null && isList)
					{
						tType = typeof(List<>).MakeGenericType(tType);
					}
					if (tType != null)
					{
						return tType;
					}
				}
				else
				{
					Type fType = Type.GetType(typeName + ", " + assemblyName);
					if (fType != null && (fType.IsValueType || fType == typeof(string)
						|| fType.Assembly == typeof(GraphicOverlay).Assembly))
					{
						return isList ? typeof(List<>).MakeGenericType(fType) : fType;
					}
				}
			} catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}	
			// Also reached after a caught exception, so every failure surfaces as the same
			// SerializationException.
			throw new SerializationException("Type not permitted: " + typeName);
		}
	}
}
