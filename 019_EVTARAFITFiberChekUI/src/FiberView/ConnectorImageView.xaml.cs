/*
 * Lets the user pick a square region of a connector image and keeps that region in step with a
 * separate ZoomPanViewer in both directions. The region is held as _rectX, _rectY and _rectW, all
 * as fractions of the canvas width, so UpdateRectUI needs only one scale factor to map them to
 * pixels. Setting Index jumps to a square centred on one of the fiber centres loaded by
 * SetCurrentImage. Clicking the canvas or dragging one of the five thumbs moves or resizes the
 * square freely and resets Index to -1. Clicks, drags and Index changes push the region to the
 * viewer through UpdateZoomPanFromRect, and zoom or pan changes made in the viewer come back
 * through a dispatched UpdateRectFromZoomPan, with _suspendUpdate stopping the push from echoing
 * back.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Diagnostics;
using System.Linq;
using Color = System.Windows.Media.Color;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    /// <summary>
    /// Interaction logic for ConnectorImageView.xaml
    /// </summary>
    public partial class ConnectorImageView : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Left and top of the square, in fractions of the canvas width.
        /// </summary>
        double _rectX;
        double _rectY;
        /// <summary>
        /// _rectW is the current side of the square; _rectW0 is the side restored whenever an Index
        /// is chosen, and SetCurrentImage resets both.
        /// </summary>
        double _rectW = 0.1041;
        double _rectW0 = 0.1041;
        /// <summary>
        /// -1 means no fiber is selected.
        /// </summary>
        int _index = -1;
        SolidColorBrush _blueBrush = new SolidColorBrush(Color.FromRgb(0, 216, 255));
        Point _mouseDownPoint;
        private bool _suspendUpdate;
        private bool _updateDispatched;

        /// <summary>
        /// One row per fiber index holding the square's top-left (x, y) in width-relative units;
        /// SetCurrentImage replaces the whole table.
        /// </summary>
        double[,] _rectCoords
            = new double[12,2]{{0.016, 0.0638},{0.0932, 0.0616},{0.1715, 0.0632},
                {0.2487, 0.0616},{0.3264, 0.0616},{0.403, 0.0599},
                {0.4791, 0.061},{0.5574, 0.0599},{0.6329, 0.0605},
                {0.7101, 0.0594},{0.7862, 0.061},{0.8639, 0.0594}};

        public ConnectorImageView()
        {
            InitializeComponent();
            Loaded += this_Loaded;
            _canvas.MouseDown += canvas_MouseDown;
            _canvas.MouseUp += canvas_MouseUp;
        }

        public void SetCurrentImage(IConnectorImage connectorImage)
        {
            if (connectorImage != null)
            {
                _image.Source = FCProImageViewBase.ToBitmapSource(connectorImage.Image);
                double imageWidth = connectorImage.Image.Width;
                // The side is 240 image pixels expressed as a fraction of the image width; for a
                // 1200-pixel-wide image it becomes 0.2.
                _rectW0 = _rectW = 240.0 / imageWidth;

                // The row count follows FiberCenters.Count, so valid Index values run from 0 to
                // Count - 1.
                _rectCoords = new double[connectorImage.FiberCenters.Count,2];
                for (var i = 0; i < connectorImage.FiberCenters.Count; i++)
                {
                    double xc = (connectorImage.FiberCenters[i].XCenter / imageWidth);
                    // Y is divided by the width as well, matching the width-only scaling used for
                    // every coordinate.
                    double yc = (connectorImage.FiberCenters[i].YCenter / imageWidth);
                    // Subtracting half the side turns a centre into a top-left corner: a centre at
                    // 600 px in a 1200 px image gives 0.5 - 0.1 = 0.4.
                    _rectCoords[i, 0] = xc - _rectW / 2;
                    _rectCoords[i, 1] = yc - _rectW / 2;
                }
            }
            else
            {
                // A null image leaves the fiber table and side unchanged.
                _image.Source = null;
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                // Assigning the index already held does nothing, so it does not re-centre a box
                // that has since been moved.
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                    SetIndex(_index);
                }
            }
        }

        public Brush BoxColor
        {
            get
            {
                return _box.BorderBrush;
            }
            set
            {
                _box.BorderBrush = value;
            }
        }

        ZoomPanViewer _zoomPanViewer;

        public void SetZoomPanViewer(ZoomPanViewer zoomPanViewer)
        {
            _zoomPanViewer = zoomPanViewer;
            _zoomPanViewer.SizeChanged += zoomPanViewer_SizeChanged;
            _zoomPanViewer.PropertyChanged += zoomPanViewer_PropertyChanged;
        }

        private void canvas_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            _mouseDownPoint = e.GetPosition(_canvas);
        }
        private void canvas_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            // Presses that end on the box itself are left to the thumbs.
            if (!_box.IsMouseOver)
            {
                var currentMouse = e.GetPosition(_canvas);
                var p = _mouseDownPoint - currentMouse;
                // Only a press and release less than 2 pixels apart counts as a click; longer
                // movements do not move the box.
                if (p.Length < 2)
                {
                    SetBoxCenter(currentMouse.X, currentMouse.Y);
                }
            }
        }

        private void thumb_DragDelta(Object sender, DragDeltaEventArgs e)
        {
            // Both deltas are divided by the width because every rectangle value is
            // width-relative.
            double dx = e.HorizontalChange / _canvas.ActualWidth;
            double dy = e.VerticalChange / _canvas.ActualWidth;
            // The right and bottom thumbs both change the single side, so the box always stays
            // square.
            if (sender == _rightThumb)
            {
                _rectW += dx;
            }
            else if (sender == _bottomThumb)
            {
                _rectW += dy;
            }
            else if (sender == _leftThumb)
            {
                // Shrinking the side by dx while moving X by dx keeps the right edge fixed: dx =
                // -0.02 widens the box by 0.02 and shifts it left by 0.02.
                _rectW -= dx;
                _rectX += dx;
            }
            else if (sender == _topThumb)
            {
                _rectW -= dy;
                _rectY += dy;
            }
            else if (sender == _centerThumb)
            {
                _rectX += dx;
                _rectY += dy;
            }
            // Clamping comes before drawing and before pushing to the viewer, so both see the
            // coerced values.
            CoerceRect();
            UpdateRectUI();
            UpdateZoomPanFromRect();
            _box.BorderBrush = _blueBrush;
            // Any manual drag deselects the fiber index.
            Index = -1;
        }

        private void this_Loaded(Object sender, RoutedEventArgs e)
        {
            UpdateRectUI();
        }
        private void canvas_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            UpdateRectUI();
        }

        private void zoomPanViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A child width of 0 would make the zoom computation divide by zero, so the update
            // waits until the child has a width.
            if (ZoomPanViewerChildActualWidth > 0)
            {
                UpdateZoomPanFromRect();
            }
        }

        private void zoomPanViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // True only while UpdateZoomPanFromRect is writing, so the viewer's changes made on
            // this control's behalf are ignored.
            if (_suspendUpdate)
            {
                return;
            }
            string propertyName = e.PropertyName;
            if (propertyName == ("Zoom") || propertyName == ("PanX") || propertyName == ("PanY"))
            {
                // We need to dispatch this because when the zoom changes, panX and panY also change.
				if (!_updateDispatched)
				{
					_updateDispatched = true;
					Dispatcher.BeginInvoke(new Action(UpdateRectFromZoomPan));
				}
			}
        }

        private void SetIndex(int index)
        {
            // A negative index leaves the box where it is; a non-negative one must be below the
            // table's row count or the array access throws.
            if (index >= 0)
            {
                _rectX = _rectCoords[index, 0];
                _rectY = _rectCoords[index, 1];
                _rectW = _rectW0;
                UpdateRectUI();
                if (_zoomPanViewer != null && ZoomPanViewerChildActualWidth > 0)
                {
                    UpdateZoomPanFromRect();
                }
            }
        }

        private void SetBoxCenter(double x, double y)
        {
            // Canvas pixels become width-relative units for both axes.
            x /= _canvas.ActualWidth;
            y /= _canvas.ActualWidth;
            // Places the square so its centre lands on the clicked point.
            _rectX = x - 0.5 * _rectW;
            _rectY = y - 0.5 * _rectW;
            // Setting -1 runs SetIndex(-1), which does nothing, so the centring above is kept.
            Index = -1;
            CoerceRect();
            UpdateRectUI();
            UpdateZoomPanFromRect();
            _box.BorderBrush = _blueBrush;
        }

        private void UpdateRectUI()
        {
            // Before layout ActualWidth is 0, and the box is left unpositioned until Loaded or a
            // size change calls this again.
            if (_canvas.ActualWidth > 0 && !double.IsNaN(_canvas.ActualWidth))
            {
                _box.Width = _box.Height = _rectW * _canvas.ActualWidth;
                Canvas.SetLeft(_box, _rectX * _canvas.ActualWidth);
                Canvas.SetTop(_box, _rectY * _canvas.ActualWidth);
            }
        }

        private void CoerceRect()
        {
            // The side is kept between 20 canvas pixels and the canvas height, so the square
            // always fits vertically; a 400x300 canvas allows 0.05 to 0.75.
            double minRectW = 20.0 / (_canvas.ActualWidth);
            double maxRectW = _canvas.ActualHeight / _canvas.ActualWidth;
            _rectW = Math.Max(minRectW, _rectW);
            _rectW = Math.Min(_rectW, maxRectW);

            _rectX = Math.Max(0, _rectX);
            // X stays in [0, 1 - side] and Y in [0, height/width - side], so the whole square
            // stays on the canvas.
            _rectX = Math.Min(_rectX, 1 - _rectW);
            _rectY = Math.Max(0, _rectY);
            _rectY = Math.Min(_rectY, _canvas.ActualHeight / _canvas.ActualWidth - _rectW);
        }

        private void UpdateZoomPanFromRect()
        {
            // The zoom makes the square fill the viewer's width: viewer 800, child 400, side 0.25
            // gives a 100 px region and zoom 8.
            double newZoom = _zoomPanViewer.ActualWidth / (ZoomPanViewerChildActualWidth * _rectW);
            // The pan moves the square's corner to the viewer origin in zoomed pixels: x 0.5 gives
            // -400 * 8 * 0.5 = -1600.
            double newPanX = -ZoomPanViewerChildActualWidth * newZoom * _rectX;
            double newPanY = -ZoomPanViewerChildActualWidth * newZoom * _rectY;
            // The three writes each raise PropertyChanged; the flag makes
            // zoomPanViewer_PropertyChanged ignore them.
            _suspendUpdate = true;
            _zoomPanViewer.Zoom = newZoom;
            _zoomPanViewer.PanX = newPanX;
            _zoomPanViewer.PanY = newPanY;
            _suspendUpdate = false;
        }

        private void UpdateRectFromZoomPan()
        {
            // Cleared first so a later zoom or pan change can schedule another pass.
            _updateDispatched = false;
            double internalW = ZoomPanViewerChildActualWidth;
            if (internalW > 0)
            {
                // Inverse of UpdateZoomPanFromRect: PanX -1600 at zoom 8 with child width 400
                // gives 1600 / 3200 = 0.5.
                _rectX = -_zoomPanViewer.PanX / (internalW * _zoomPanViewer.Zoom);
                _rectY = -_zoomPanViewer.PanY / (internalW * _zoomPanViewer.Zoom);
                // These values skip CoerceRect, so the box mirrors whatever the viewer's zoom and
                // pan imply.
                _rectW = _zoomPanViewer.ActualWidth / (internalW * _zoomPanViewer.Zoom);
                UpdateRectUI();
            }
        }

        private double ZoomPanViewerChildActualWidth
        {
            get
            {
                // Returns 0 when the child is not a FrameworkElement, which callers treat as "not
                // ready".
                var child = _zoomPanViewer.Child as FrameworkElement;
                if (child != null)
                {
                    return child.ActualWidth;
                }
                return 0;
            }
        }
        
    }
}
