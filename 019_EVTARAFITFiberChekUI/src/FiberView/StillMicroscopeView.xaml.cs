/*
 * Shows a captured still image inside a ZoomPanViewer, with an overlay container in the same Grid
 * cell sized to the image's rendered size. Images arrive through the event assigned to
 * ImageCapturedEvent. Each one is marshalled to the UI thread, converted to a bitmap source, and
 * followed by a reset of the viewer. The viewer itself is exposed through the ZoomPanViewer
 * property.
 */
using System.Windows.Controls;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Graphix;
using System;
using System.Windows;
using System.Windows.Data;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Utils;
using ZoomPanViewer = EVTARA.FIT.FiberChek.Graphix.ZoomPanViewer;
using Image = System.Windows.Controls.Image;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    /// <summary>
    /// Interaction logic for StillMicroscopeView.xaml
    /// </summary>
    public partial class StillMicroscopeView : ProtectedContentControl, ICapturedImageView
    {
        #region Declarations

        FCProImage _capturedImage;
        Image _stillImageView;
        Decorator _auxChildContainer;
        private ZoomPanViewer _zoomPanViewer;
        IAddHandlerToken token;

        #endregion

        #region Constructor

        public StillMicroscopeView()
            : base()
        {
            ReferenceCounter.AddReference(this);
            _stillImageView = new Image();
            _auxChildContainer = new Decorator();
            // One-way bindings keep the overlay exactly the size of the rendered image, so overlay
            // content lines up with the image rather than with the grid.
            _auxChildContainer.SetupBinding(WidthProperty, _stillImageView, "ActualWidth", BindingMode.OneWay);
            _auxChildContainer.SetupBinding(HeightProperty, _stillImageView, "ActualHeight", BindingMode.OneWay);

            var grid = new Grid();
            // The image is added first, so the overlay container is drawn above it.
            grid.Children.Add(_stillImageView);
            grid.Children.Add(_auxChildContainer);

            _zoomPanViewer = new ZoomPanViewer();
            _zoomPanViewer.Child = grid;

            // The viewer, not the grid, becomes the protected content, so the image and overlay
            // zoom and pan together.
            ProtectedChild = _zoomPanViewer;
        }

        #endregion

        #region ICapturedImageView Members

        IEvent<FCProImage> _imageCapturedEvent;

        public IEvent<FCProImage> ImageCapturedEvent
        {
            get { return _imageCapturedEvent; }
            set
            {
                // The handler on the previous event is removed through its token before switching;
                // assigning null just unsubscribes.
                if (_imageCapturedEvent != null)
                {
                    token.RemoveHandler();
                }
                _imageCapturedEvent = value;

                if (_imageCapturedEvent != null)
                {
                    token = _imageCapturedEvent.AddHandler(OnImageCaptured);
                }
            }
        }

        private void OnImageCaptured(FCProImage image)
        {
            // Captures raised off the UI thread are reposted with BeginInvoke, and this call
            // returns without waiting for the image to be shown.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<FCProImage>(OnImageCaptured), image);
                return;
            }
            CapturedImage = image;
        }

        public FCProImage CapturedImage
        {
            get { return _capturedImage; }
            set
            {
                _capturedImage = value;
                // A null image clears the view, and any other image is converted to a bitmap
                // source.
                _stillImageView.Source = _capturedImage == null ? null : FCProImageViewBase.ToBitmapSource(((FCProImageBase)_capturedImage).Image);
                _zoomPanViewer.Reset();
            }
        }

        public Size ImageActualViewSize
        {
            get
            {
                // Before layout ActualWidth and ActualHeight can be NaN; non-finite sizes are
                // reported as 0.
                var width =  _stillImageView.ActualWidth.IsFinite() ? _stillImageView.ActualWidth : 0;
                var height = _stillImageView.ActualHeight.IsFinite() ? _stillImageView.ActualHeight : 0;
                return new Size(width, height);
            }
        }

        public UIElement AuxiliaryChild
        {
            get { return _auxChildContainer.Child; }
            set { _auxChildContainer.Child = value; }
        }

        public ZoomPanViewer ZoomPanViewer
        {
            get { return _zoomPanViewer; }
        }

        #endregion
    }
}
