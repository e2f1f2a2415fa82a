/*
 * Displays live microscope video in a WPF control and turns mouse and touch input into commands on
 * the attached microscope controls. Frames from the video source are marshalled to the UI thread
 * and copied into a shared WriteableBitmap. Special frames swap in a "no microscope" or Bluetooth
 * placeholder instead, and these also turn input handling off until the next real frame arrives.
 * Drags show a translucent preview copy of the image and end in a pan or a set-view-center
 * command, whose coordinates are normalised by the displayed image size. The mouse wheel and
 * Ctrl/Shift mouse moves drive the focus motor. Side arrow repeat buttons step or auto-pan the
 * stage and are shown only while PhysicalPanX can execute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Microscopes;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
	public class LiveMicroscopeView : ProtectedContentControl, ILiveMicroscopeView, INotifyPropertyChanged
	{
		private IVideoSource _videoSource;
		public IVideoSource VideoSource
		{
			get { return _videoSource; }
			set
			{
				// Detaching the old source first stops a replaced source from still pushing frames
				// into this view.
				if (_videoSource != null)
				{
					_videoSource.NewVideoFrame -= OnVideoFrameReceived;
				}

				_videoSource = value;
				if (_videoSource != null)
				{
					_videoSource.NewVideoFrame += OnVideoFrameReceived;
					this.liveImage.Visibility = Visibility.Visible;
				}
				else
				{
					try
					{
						this.liveImage.Visibility = Visibility.Hidden;
					}
					catch (Exception)
					{
						//This happens when closing the app, after the UI thread is no longer available.
					}
				}
			}
		}

		private ILiveMicroscopeControls _microscopeControls;
		public ILiveMicroscopeControls MicroscopeControls
		{
			get { return _microscopeControls; }
			set
			{
				// Unhook the previous controls so their CanExecute changes no longer toggle the
				// arrows here.
				if (_microscopeControls != null)
				{
					_microscopeControls.PhysicalPanX.CanExecuteChanged -= physicalPanX_CanExecuteChanged;
				}

				_microscopeControls = value;
				if (_microscopeControls != null)
				{
					_microscopeControls.PhysicalPanX.CanExecuteChanged += physicalPanX_CanExecuteChanged;
				}

				// Called directly so the arrows match the new controls at once; with null controls
				// they end up hidden.
				physicalPanX_CanExecuteChanged(null, null);
			}
		}

		void physicalPanX_CanExecuteChanged(object sender, System.EventArgs e)
		{
			// CanExecuteChanged may be raised off the UI thread, so the call is re-posted to the
			// dispatcher before the buttons are touched.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action<object, EventArgs>(physicalPanX_CanExecuteChanged), sender, e);
			}
			else
			{
				if (_microscopeControls != null && _microscopeControls.PhysicalPanX.CanExecute)
				{
					_panLeftBtn.Visibility = _panRightBtn.Visibility = Visibility.Visible;
				}
				else
				{
					_panLeftBtn.Visibility = _panRightBtn.Visibility = Visibility.Hidden;
				}
			}
		}

		private Decorator noMicScreen;
		private Image liveImage;
		private Image draggableImage;
		private Grid draggableImageGrid;
		/// <summary>
		/// Shared by liveImage and draggableImage; null means the next real frame allocates a new
		/// bitmap.
		/// </summary>
		private WriteableBitmap bitmapSource;
		private Decorator _auxChildContainer;

		private  RepeatButton _panLeftBtn;
		private RepeatButton _panRightBtn;

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// MinValue makes the first wheel event see a huge interval, so it gets multiplier 1.
		/// </summary>
		private DateTime m_LastManualFocusEvent = DateTime.MinValue;

		public LiveMicroscopeView()
		{
			ReferenceCounter.AddReference(this);
			MouseLeftButtonDown += this_MouseLeftButtonDown;
			MouseLeftButtonUp += this_MouseLeftButtonUp;
			MouseWheel += this_MouseWheel;
			MouseMove += this_MouseMove;

			// Columns are left arrow (Auto), image area (Star) and right arrow (Auto); every image
			// layer goes into column 1.
			Grid mainGrid = new Grid();
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			mainGrid.HorizontalAlignment = HorizontalAlignment.Center;

			noMicScreen = new Decorator(); // placeholder for no scope image when scope unplugged
			Grid.SetColumn(noMicScreen, 1);
			mainGrid.Children.Add(noMicScreen);
			// Runs before liveImage exists, which is why ShowNoMicroscopeScreen checks liveImage
			// for null.
			ShowNoMicroscopeScreen();

			liveImage = new Image();
			liveImage.Visibility = Visibility.Hidden;
			Grid.SetColumn(liveImage, 1);
			mainGrid.Children.Add(liveImage);

			// Draggable image
			draggableImage = new Image { Opacity = 0.33 };
			Grid tempElem = new Grid();
			tempElem.Children.Add(draggableImage);

			draggableImageTransform = new TranslateTransform();
			tempElem.RenderTransform = draggableImageTransform;

			// Dashed outline drawn around the dragged preview.
			Rectangle border = new Rectangle();
			border.Stroke = System.Windows.Media.Brushes.Black;
			border.StrokeDashArray = new DoubleCollection();
			border.StrokeDashArray.Add(5);
			border.SnapsToDevicePixels = true;
			tempElem.Children.Add(border);

			// The clipping Border keeps the translated preview from drawing outside its cell.
			Border clip = new Border {ClipToBounds = true, Child = tempElem};
			clip.HorizontalAlignment = HorizontalAlignment.Center;
			clip.VerticalAlignment = VerticalAlignment.Center;
			draggableImage.Visibility = Visibility.Hidden;
			tempElem.Visibility = Visibility.Hidden;
			draggableImageGrid = tempElem;

			Grid.SetColumn(clip, 1);
			mainGrid.Children.Add(clip);


			//Panning arrows as repeat buttons
			_panLeftBtn = new RepeatButton()
			              	{
								Template = (ControlTemplate) System.Windows.Application.Current.Resources["LeftArrowCT"],
								 VerticalAlignment = VerticalAlignment.Center,
								 HorizontalAlignment = HorizontalAlignment.Right,
								 Width = 30,
								 Height = 40,
								 Margin = new Thickness(5),
								 Visibility = Visibility.Hidden,
								 ClickMode = ClickMode.Release,
								 Delay = 250,
								 Interval = 200
							  };
			_panLeftBtn.Click += panLeftBtn_Click;
			Grid.SetColumn(_panLeftBtn,0);
			mainGrid.Children.Add(_panLeftBtn);

			_panRightBtn = new RepeatButton()
			               	{
								Template = (ControlTemplate)System.Windows.Application.Current.Resources["RightArrowCT"],
			               		VerticalAlignment = VerticalAlignment.Center,
			               		HorizontalAlignment = HorizontalAlignment.Left,
			               		Width = 30,
			               		Height = 40,
			               		Margin = new Thickness(5), 
			               		Visibility = Visibility.Hidden,
			               		ClickMode = ClickMode.Release,
			               		Delay = 250,
			               		Interval = 200
			               	};
			_panRightBtn.Click += panRightBtn_Click;
			Grid.SetColumn(_panRightBtn, 2);
			mainGrid.Children.Add(_panRightBtn);

			// Child element container
			_auxChildContainer = new Decorator();
			// Sizing the overlay container to the rendered image keeps auxiliary visuals aligned
			// with the picture.
			_auxChildContainer.SetupBinding(FrameworkElement.WidthProperty, liveImage, "ActualWidth", BindingMode.OneWay);
			_auxChildContainer.SetupBinding(FrameworkElement.HeightProperty, liveImage, "ActualHeight", BindingMode.OneWay);
			Grid.SetColumn(_auxChildContainer, 1);
			mainGrid.Children.Add(_auxChildContainer);

			ProtectedChild = mainGrid;

			// Cached once so every cross-thread BeginInvoke reuses the same delegate.
			_onVideoFrameRecievedAction = _OnVideoFrameReceived;

			// Needed for the OnManipulationDelta and OnManipulationCompleted touch overrides to be
			// raised.
			IsManipulationEnabled = true;
			FTreeProps.SetNodeName(this, "LiveMicView"); // for user instrumentation
			FTreeProps.SetNodeName(_panLeftBtn, "LeftArrow");
			FTreeProps.SetNodeName(_panRightBtn, "RightArrow");
		}

		internal void ShowNoMicroscopeScreen()
		{
			Image scopeImage = new Image();
			scopeImage.Source = new BitmapImage(new Uri("/Images/MainWindowSplash2.png", UriKind.Relative));

			noMicScreen.Child = scopeImage;

			if (liveImage != null)
			{
				liveImage.Source = null;
			}
			bitmapSource = null;
			// Input stays ignored until a real frame sets this back to true.
			_handleMouseAndTouch = false;
		}

		private void ShowBluetoothScreen()
		{
			noMicScreen.Child = new BThVideoPlaceholder();

			if (liveImage != null)
			{
				liveImage.Source = null;
			}
			bitmapSource = null;
			_handleMouseAndTouch = false;
		}

		/// <summary>
		/// Used as the divisor that turns pixel offsets into fractions; for example, a 100 px drag
		/// over a 400 px wide image gives 0.25. Falls back to the placeholder's size when there is
		/// no source or the size is not finite, and to 0 if neither is finite.
		/// </summary>
		public double LiveImageActualHeight
		{
			get
			{
				double result = 0;
				if (_videoSource != null && liveImage.ActualHeight.IsFinite())
				{
					result = liveImage.ActualHeight;
				}
				else if (noMicScreen.ActualHeight.IsFinite())
				{
					result = noMicScreen.ActualHeight;
				}
				return result;
			}
		}

		public double LiveImageActualWidth
		{
			get
			{
				double result = 0;
				if (_videoSource != null && liveImage.ActualWidth.IsFinite())
				{
					result = liveImage.ActualWidth;
				}
				else if (noMicScreen.ActualWidth.IsFinite())
				{
					result = noMicScreen.ActualWidth;
				}
				return result;
			}
		}

		/// <summary>
		/// Pointer positions are measured relative to whichever element is currently showing: the
		/// placeholder while it has a child, the live image otherwise.
		/// </summary>
		private FrameworkElement LiveImageElement
		{
			get
			{
				if (noMicScreen.Child != null)
				{
					return noMicScreen;
				}
				else
				{
					return liveImage;
				}
			}
		} 

		/// <summary>
		/// Container that can be for adding non-standard visuals upon the standard ones
		/// </summary>
		public UIElement AuxiliaryChild
		{
			get { return _auxChildContainer.Child; }
			set { _auxChildContainer.Child = value; }
		}

		private Action<IVideoFrameData> _onVideoFrameRecievedAction;
		internal void OnVideoFrameReceived(IVideoFrameData frame)
		{
			// The count is raised before the possibly deferred handling and lowered once the
			// pixels are copied. The pooled byte array is released only when the count reaches
			// zero.
			frame.ReferenceCount++;
			if (!CheckAccess())
			{
				Dispatcher.BeginInvoke(_onVideoFrameRecievedAction, frame);
			}
			else
				_OnVideoFrameReceived(frame);
		}

		private void _OnVideoFrameReceived(IVideoFrameData frame)
		{
			// Special frames are recognised by reference identity, not by their content.
			if (frame == SpecialFrames.NoMicroscope)
			{
				ShowNoMicroscopeScreen();
			}
			else if (frame == SpecialFrames.Bluetooth)
			{
				ShowBluetoothScreen();
			}
			else
			{
				_handleMouseAndTouch = true;

				// 8 bpp indexed frames map to Gray8 and every other format is treated as Rgb24.
				PixelFormat fmt = (frame.PixelFormat == EVTARA.FIT.FiberChek.Graphix.PixelFormat.Format8bppIndexed ? PixelFormats.Gray8 : PixelFormats.Rgb24);
				// if first frame or resolution has changed
				if (bitmapSource == null || frame.Width != bitmapSource.PixelWidth || frame.Height != bitmapSource.PixelHeight ||
				    fmt != bitmapSource.Format)
				{
					bitmapSource = new WriteableBitmap(frame.Width, frame.Height, 96, 96, fmt, null);
					liveImage.Source = bitmapSource;
					draggableImage.Source = bitmapSource;
					// Clearing the placeholder switches LiveImageElement over to liveImage.
					noMicScreen.Child = null;
				}

				// Copies the whole frame, using the frame's own stride.
				bitmapSource.WritePixels(new Int32Rect(0, 0, frame.Width, frame.Height), frame.ImageBytes, frame.Stride, 0, 0);

				frame.ReferenceCount--;
				if (frame.ReferenceCount == 0)
				{
					ByteArrayPool.Release(frame.ImageBytes);
				}

				// firstFrameReceived is never cleared, so the event fires once for the life of the
				// view.
				if (!firstFrameReceived)
				{
					firstFrameReceived = true;
					if (FirstLiveFrameReceived != null)
					{
						FirstLiveFrameReceived();
					}
				}

			}
		}

		public event Action FirstLiveFrameReceived;

		/// <summary>
		/// Drags at least this long (in device-independent pixels) pan; shorter ones count as
		/// clicks. An offset of (3,4) has length 5 and pans.
		/// </summary>
		private const int MinMouseDragDistance = 5;
		private bool leftButtonDown;
		private Point leftButtonDownPoint;
		private TranslateTransform draggableImageTransform;

		private bool isMouseDoubleClick;
		private bool courseFocusInProgress;
		private bool fineFocusInProgress;
		private Point lastFocusPoint;
		private bool firstFrameReceived;
		private bool _handleMouseAndTouch;

		/// <summary>
		/// Latched to the finger count once more than one finger has been seen, and reset when the
		/// manipulation completes.
		/// </summary>
		private int _touchCount;

		#region Manipulation - Touch Support

		protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
		{
			base.OnManipulationDelta(e);

			if (!_handleMouseAndTouch)
			    return;

			if (_microscopeControls != null)
			{
				// After a second finger has touched, the gesture stays a focus gesture even if one
				// finger lifts.
				if (_touchCount < 2 && e.Manipulators.Count() > 1)
			{
					_touchCount = e.Manipulators.Count();
				}

				if (_microscopeControls.MoveFocusMotor.CanExecute && (_touchCount > 1))
				{
					// Each delta moves the focus by its vertical translation, truncated to int,
					// and hides any drag preview.
					_microscopeControls.MoveFocusMotor.Execute((int) e.DeltaManipulation.Translation.Y);
				
					draggableImageTransform.X = draggableImageTransform.Y = 0;
					draggableImage.Visibility = draggableImageGrid.Visibility = Visibility.Hidden;
				}
				else if (_microscopeControls.SetViewCenter.CanExecute)
				{
					// A one-finger drag offsets the preview by the cumulative translation since
					// the touch began.
					Vector translation = e.CumulativeManipulation.Translation;

					draggableImageTransform.X = translation.X;
					draggableImageTransform.Y = translation.Y;

					draggableImage.Visibility = Visibility.Visible;
					draggableImageGrid.Visibility = Visibility.Visible;
				}
			}
		}

		protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
		{
			base.OnManipulationCompleted(e);

			if (! _handleMouseAndTouch)
				return;

			double draggableX = draggableImageTransform.X;
			double draggableY = draggableImageTransform.Y;
			if (_microscopeControls != null)
			{
				// Mirrors the mouse logic: a long enough drag pans, while a short single-finger
				// tap sets the view center.
				if (Math.Sqrt(draggableX * draggableX + draggableY * draggableY) >= MinMouseDragDistance)
				{
					// pan if initial distance exceeded
					_microscopeControls.PanViewCenter.Execute(draggableX / LiveImageActualWidth, draggableY / LiveImageActualHeight);
				}
				else if (_touchCount < 2)
				{
					// else set new view center.

					Point p = e.ManipulationOrigin + e.TotalManipulation.Translation;

					// correct for scaling and offset of image within the scaled element
					p = TransformToDescendant(LiveImageElement).Transform(p);

					_microscopeControls.SetViewCenter.Execute(p.X / LiveImageActualWidth, p.Y / LiveImageActualHeight);
				}

			}

			// Clear the touch latch and preview so the next gesture starts fresh.
			_touchCount = 0;

			draggableImageTransform.X = draggableImageTransform.Y = 0;
			draggableImage.Visibility = draggableImageGrid.Visibility = Visibility.Hidden;
		}
		#endregion

		#region Mouse Handling
		private void this_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!_handleMouseAndTouch)
				return;

			if (_microscopeControls != null)
			{
				// Fast scrolling accelerates focus: gaps under 50, 100 and 150 ms multiply by 8, 4
				// and 2. For example, two notches 40 ms apart with delta 1 move the motor by 8.
				TimeSpan timeSinceLastEvent = DateTime.Now - m_LastManualFocusEvent;
				m_LastManualFocusEvent = DateTime.Now;

				int multiplyBy = 1;
				if (timeSinceLastEvent.TotalMilliseconds < 50)
				{
					multiplyBy = 8;
				}
				else if (timeSinceLastEvent.TotalMilliseconds < 100)
				{
					multiplyBy = 4;
				}
				else if (timeSinceLastEvent.TotalMilliseconds < 150)
				{
					multiplyBy = 2;
				}
				else
				{
					multiplyBy = 1;
				}

				// Integer arithmetic: with Delta 120, 3 scroll lines and a scroll delta of 120,
				// 360/120 = 3 and 3/4 = 0, so the result is forced to ±1 by the sign of Delta.
				int delta = e.Delta * System.Windows.Forms.SystemInformation.MouseWheelScrollLines / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta /4;
				if (delta == 0)
				{
					delta = (e.Delta > 0) ? 1 : -1;
				}
				_microscopeControls.MoveFocusMotor.ExecuteNow(delta*multiplyBy);
				// Marking fine focus means a following Ctrl move leaves fine mode but keeps the
				// previous lastFocusPoint.
				fineFocusInProgress = true;
			}
		}

		private void this_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!_handleMouseAndTouch)
				return;

			leftButtonDown = true;
			// Remembered so the release of a double click neither pans nor sets the center.
			isMouseDoubleClick = (e.ClickCount == 2);

			// Start point for drag deltas, in the same element the later positions use.
			leftButtonDownPoint = e.GetPosition(LiveImageElement);
		}
		private void this_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!_handleMouseAndTouch)
				return;

			if (leftButtonDown)
			{
				leftButtonDown = false;
				double draggableX = draggableImageTransform.X;
				double draggableY = draggableImageTransform.Y;
				if (_microscopeControls != null)
				{
					if (!isMouseDoubleClick)
					{
						if (Math.Sqrt(draggableX*draggableX + draggableY*draggableY) >= MinMouseDragDistance)
						{
							// pan if initial distance exceeded
							_microscopeControls.PanViewCenter.Execute(draggableX/LiveImageActualWidth,
							                                           draggableY/LiveImageActualHeight);
						}
						else
						{
							// else set new view center.
							Point p = e.GetPosition(LiveImageElement);

							_microscopeControls.SetViewCenter.Execute(p.X/LiveImageActualWidth, p.Y/LiveImageActualHeight);
						}
					}
				}

				// The preview is reset on every release, including double clicks and releases
				// without controls.
				draggableImageTransform.X = draggableImageTransform.Y = 0;
				draggableImage.Visibility = draggableImageGrid.Visibility = Visibility.Hidden;
			}
		}
		private void this_MouseMove(object sender, MouseEventArgs e)
		{
			if (!_handleMouseAndTouch)
				return;

			if (_microscopeControls != null)
			{
				if (leftButtonDown)
				{
					ProcessPanViewPort(e.GetPosition(LiveImageElement));
				}
				else
				{
					ProcessAutoFocus(e.GetPosition(LiveImageElement));
				}
			}
		}
		/// <summary>
		/// Ctrl gives coarse focus at 8 motor steps per pixel and Shift gives fine focus at 1 step.
		/// Only an exact modifier match counts, so Ctrl+Shift does neither. Moving from (100,100)
		/// to (95,98) gives 5+2 = 7: 56 coarse or 7 fine; moving left or up is positive.
		/// </summary>
		private void ProcessAutoFocus(Point p)
		{
			if (!_handleMouseAndTouch)
				return;

			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				if (!courseFocusInProgress)
				{
					if (fineFocusInProgress)
					{
						fineFocusInProgress = false;
					}
					else
					{
						lastFocusPoint = p;
					}

					courseFocusInProgress = true;
				}

				// The cast truncates before multiplying, so 7.6 px becomes 7*8 = 56.
				int result = (int)(lastFocusPoint.X - p.X + (lastFocusPoint.Y - p.Y)) * 8;
				_microscopeControls.MoveFocusMotor.ExecuteNow(result);
				lastFocusPoint = p;
			}
			else if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				if (!fineFocusInProgress)
				{
					if (courseFocusInProgress)
					{
						courseFocusInProgress = false;
					}
					else
					{
						lastFocusPoint = p;
					}

					fineFocusInProgress = true;
				}

				int result = (int)(lastFocusPoint.X - p.X + (lastFocusPoint.Y - p.Y));
				_microscopeControls.MoveFocusMotor.ExecuteNow(result);
				lastFocusPoint = p;
			}
			else if (courseFocusInProgress || fineFocusInProgress)
			{
				courseFocusInProgress = fineFocusInProgress = false;
			}
		}

		private void ProcessPanViewPort(Point point)
		{
			if (!_handleMouseAndTouch)
				return;
			
			if (_microscopeControls != null && _microscopeControls.SetViewCenter.CanExecute)
			{
				// The drag preview is shown only at x80 magnification; at other magnifications the
				// release sees no offset and sets the view center.
				if (_microscopeControls.Magnification == MagnificationType.x80)
				{
					Vector delta = point - leftButtonDownPoint;

					draggableImageTransform.X = delta.X;
					draggableImageTransform.Y = delta.Y;

					draggableImage.Visibility = Visibility.Visible;
					draggableImageGrid.Visibility = Visibility.Visible;
				}
			}
		}

		#endregion

		/// <summary>
		/// Store IsPressed from the previous Click, so the handlers can tell a quick click from the
		/// end of a hold.
		/// </summary>
		private bool _wasLeftBtnDown;
		private bool _wasRightBtnDown;

		/// <summary>
		/// Each Click raised while the button is held steps the stage by -1. On release, IsPressed
		/// is false: a quick click with no repeats (_wasLeftBtnDown false) starts AutoPanX, while
		/// the release after a hold does nothing.
		/// </summary>
		private void panLeftBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_microscopeControls != null)
			{
				if (_panLeftBtn.IsPressed)
				{
					if (_microscopeControls.PhysicalPanX.CanExecute)
					{
						_microscopeControls.PhysicalPanX.ExecuteNow(-1);
					}
				}
				else if (!_wasLeftBtnDown && _microscopeControls.AutoPanX.CanExecute)
				{
					_microscopeControls.AutoPanX.ExecuteNow(-1);
				}
				_wasLeftBtnDown = _panLeftBtn.IsPressed;
			}
		}

		/// <summary>
		/// Same as the left button with direction +1.
		/// </summary>
		private void panRightBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_microscopeControls != null)
			{
				if (_panRightBtn.IsPressed)
				{
					if (_microscopeControls.PhysicalPanX.CanExecute)
					{
						_microscopeControls.PhysicalPanX.ExecuteNow(1);
					}
				}
				else if (!_wasRightBtnDown && _microscopeControls.AutoPanX.CanExecute)
				{
					_microscopeControls.AutoPanX.ExecuteNow(1);
				}
				_wasRightBtnDown = _panRightBtn.IsPressed;
			}
		}
	}
}
