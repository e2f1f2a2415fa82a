/*
 * Displays an endface image with a large pass/fail caption layered over it, and turns mouse
 * positions into image pixel or micron coordinates. It keeps that caption, the shown image,
 * overlay visibility and zoom in step with whichever document is current. The constructor wraps
 * the inherited content in a grid, then wires two parallel sets of binders and change notifiers:
 * one on CurrentDocument paths and one on CurrentEndfaceDocument paths. Either source therefore
 * drives the same ShowOverlays, CurrentImage, zoom reset and caption. An optional flash timer
 * blinks the caption and then fades it out. OpenFile and CloseFile switch an open-file mode that
 * silences the caption, and the IInspectedImageControls and IZoomPanView members forward to a
 * lazily built controls object and to the base class.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.UI.CustomControls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Color = System.Windows.Media.Color;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    public class FCProImageView : FCProImageViewBase, IImageView, IInspectedImageControls, INotifyPropertyChanged, IZoomPanView
    {
        #region Private instance variables

        /// <summary>
        /// Caption layered above the inherited content. ShowPass or ShowFail sets its Text, or the
        /// watchers clear it to empty. The flash timer and the fade animation drive its Opacity.
        /// </summary>
        private TextBlock _passFailTxt;
        /// <summary>
        /// Fallback colours. The constructor replaces them with the application's PASSColor and
        /// FAILColor resources when those exist as SolidColorBrush.
        /// </summary>
        private Brush PassColor = new SolidColorBrush(Color.FromRgb(12, 172, 73));
        private Brush FailColor = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        /// <summary>
        /// Horizontal scale of the enclosing Viewbox, taken from the transform's M11 in
        /// viewBox_SizeChanged. It stays 1 when there is no Viewbox ancestor, so ParentZoom then
        /// equals the plain zoom.
        /// </summary>
        private double _parentViewboxScale = 1;
        private DoubleAnimation _fadeAnimation;
        /// <summary>
        /// The first four watchers follow CurrentDocument paths and the four suffixed with 2 follow
        /// the matching CurrentEndfaceDocument paths. Each pair feeds the same target property or
        /// handler.
        /// </summary>
        private PropertyBinder _showOverlaysBinder;
        private PropertyBinder _currentImageBinder;
        private PropertyChangeNotifier _magChangeNotifier;
        private PropertyChangeNotifier _passFailChangeNotifier;
        private PropertyBinder _showOverlaysBinder2;
        private PropertyBinder _currentImageBinder2;
        private PropertyChangeNotifier _magChangeNotifier2;
        private PropertyChangeNotifier _passFailChangeNotifier2;
        /// <summary>
        /// Stays null when the parameterless constructor is used. In that case the caption text
        /// still changes, but nothing in this class raises its Opacity above 0.
        /// </summary>
        private IFlashTimer _flashTimer;
        IEndfaceDocumentModel _currentEndfaceDocument;
        /// <summary>
        /// OpenFile sets this when a document was built from a file, and CloseFile clears it. While
        /// it is set, ShowPass, ShowFail and flashTimer_Flash return at once, so an opened file
        /// shows no PASS or FAIL.
        /// </summary>
        private bool _openFileMode;
        #endregion

        #region Constructor

        /// <summary>
        /// Delegates with a null timer, so no flash handler is attached.
        /// </summary>
        public FCProImageView() : this(null) { }

        public FCProImageView(IFlashTimer flashTimer)
        {
            _passFailTxt = new TextBlock()
            {
                FontSize = 44,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,                          // The wrap is to handle Italian or other language when the word is too long.
                Margin = new Thickness(20),
                Opacity = 0
            };
            AutomationProperties.SetAutomationId(_passFailTxt, "PassFailLabel");

            _passFailTxt.Effect = new DropShadowEffect { ShadowDepth = 2, Opacity = 0.67 };

            // The inherited Content is detached before it goes into the new grid because a WPF
            // element can have only one logical parent. The caption is added second so it draws on
            // top of the image.
            var root = new Grid();
            var child = (UIElement)Content;
            Content = null;
            root.Children.Add(child);
            root.Children.Add(_passFailTxt);

            Content = root;

            // Only the To value of 0 is given, so the one-second fade starts from wherever the
            // last flash left the opacity.
            _fadeAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(1000)));
            _fadeAnimation.Completed += new EventHandler(fadeAnimation_Completed);

            if (System.Windows.Application.Current != null)
            {
                var c = default(SolidColorBrush);
                c = System.Windows.Application.Current.TryFindResource("PASSColor") as SolidColorBrush;
                if (c != null)
                {
                    PassColor = c;
                }

                c = System.Windows.Application.Current.TryFindResource("FAILColor") as SolidColorBrush;
                if (c != null)
                {
                    FailColor = c;
                }
            }

            // Binds the document's ShowOverlays and SelectedImage paths to this view's properties
            // of the same names. Switching documents or changing the selection then updates what
            // is displayed.
            _showOverlaysBinder = new PropertyBinder(this, "CurrentDocument.ShowOverlays", this, "ShowOverlays", PropertyBinderMode.LeftToRight);
            _currentImageBinder = new PropertyBinder(this, "CurrentDocument.SelectedImage", this, "CurrentImage", PropertyBinderMode.LeftToRight);

            _magChangeNotifier = new PropertyChangeNotifier(this, "CurrentDocument.SelectedMagnification");
            // A magnification change on the document resets zoom to one, so zoom set on one
            // magnification's image is not carried over to the other.
            _magChangeNotifier.PropertyChanged += (a, b) => SetZoomToOne();

            _passFailChangeNotifier = new PropertyChangeNotifier(this, "CurrentDocument.SourceInspectionResult.CombinedEvaluation.PassesAll");
            // The notifier passes the new PassesAll value as its second argument. True shows PASS,
            // false shows FAIL, and null blanks the caption. The null branch writes Text directly,
            // so open-file mode does not hold it back.
            _passFailChangeNotifier.PropertyChanged += (s, b) =>
                {
                    if (b != null)
                    {
                        if ((bool)b)
                        {
                            ShowPass();
                        }
                        else
                        {
                            ShowFail();
                        }
                    }
                    else
                    {
                        _passFailTxt.Text = "";
                    }
                };

            _showOverlaysBinder2 = new PropertyBinder(this, "CurrentEndfaceDocument.ShowOverlays", this, "ShowOverlays", PropertyBinderMode.LeftToRight);
            _currentImageBinder2 = new PropertyBinder(this, "CurrentEndfaceDocument.SelectedImage", this, "CurrentImage", PropertyBinderMode.LeftToRight);

            _magChangeNotifier2 = new PropertyChangeNotifier(this, "CurrentEndfaceDocument.Magnification");
            _magChangeNotifier2.PropertyChanged += (a, b) => SetZoomToOne();

            _passFailChangeNotifier2 = new PropertyChangeNotifier(this, "CurrentEndfaceDocument.Source.PassFailResult");
            // Same pass/fail handling as above, driven by the endface document's
            // Source.PassFailResult.
            _passFailChangeNotifier2.PropertyChanged += (s, b) =>
            {
                if (b != null)
                {
                    if ((bool)b)
                    {
                        ShowPass();
                    }
                    else
                    {
                        ShowFail();
                    }
                }
                else
                {
                    _passFailTxt.Text = "";
                }
            };

            if (flashTimer != null)
            {
                _flashTimer = flashTimer;
                _flashTimer.Flash += new Action<bool>(flashTimer_Flash);
            }

            // The Viewbox lookup waits for Loaded because visual ancestors exist only once the
            // control is in the visual tree.
            Loaded += new RoutedEventHandler(this_Loaded);
        }

        #endregion

        #region Public Properties

        public IEndfaceDocumentModel CurrentEndfaceDocument
        {
            get { return _currentEndfaceDocument; }
            set
            {
                // Raises the change only for a different reference. This lets the binders and
                // notifiers whose paths start at CurrentEndfaceDocument pick up the new document.
                if (_currentEndfaceDocument != value)
                {
                    _currentEndfaceDocument = value;
                    NotifyPropertyChanged("CurrentEndfaceDocument");
                }
            }
        }

        /// <summary>
        /// HACK: attempting to override automation name so "Current Image" doesn't overwrite this element's
        /// name during Enhance mode. Other calling code should make use of NotifyPropertyChanged instead.
        /// </summary>
        public override Graphix.FCProImageBase CurrentImage
        {
            get
            {
                return base.CurrentImage;
            }
            set
            {
                // Assigning the same image again raises no notification.
                if (base.CurrentImage != value)
                {
                    base.CurrentImage = value;
                    NotifyPropertyChanged("CurrentImage");
                }
            }
        }

        /// <summary>
        /// HACK: attempting to override automation name so "ShowOverlays" doesn't overwrite this element's
        /// name during Enhance mode. Other calling code should make use of NotifyPropertyChanged instead.
        /// </summary>
        public override bool ShowOverlays
        {
            get 
            { 
                return base.ShowOverlays; 
            }
            set
            {
                if (base.ShowOverlays != value)
                {
                    base.ShowOverlays = value;
                    NotifyPropertyChanged("ShowOverlays");
                }
            }
        }

        #endregion

        #region PassFail Indicator

        /// <summary>
        /// Once the fade ends, the local Opacity is set to 0 and the animation is removed. Without
        /// removing it, the animation's held end value would override later flash settings of
        /// Opacity, and the caption could not reappear.
        /// </summary>
        void fadeAnimation_Completed(object sender, EventArgs e)
        {
            _passFailTxt.Opacity = 0;
            _passFailTxt.BeginAnimation(UIElement.OpacityProperty, null);
        }

        private void ShowPass()
        {
            if (_openFileMode) return;
            // The text is looked up through the translation table on each call, so it follows the
            // current language.
            _passFailTxt.Text = TranslationTables.Lookup("PASS");
            _passFailTxt.Foreground = PassColor;
        }

        private void ShowFail()
        {
            if (_openFileMode) return;
            _passFailTxt.Text = TranslationTables.Lookup("FAIL");
            _passFailTxt.Foreground = FailColor;
        }

        /// <summary>
        /// Each tick turns the caption fully on or off. Once the tick count reaches the timer's
        /// maximum, the fade takes over from the last opacity. Example: if the last tick sets
        /// Opacity to 1, the caption fades from 1 to 0 over one second, and fadeAnimation_Completed
        /// then fixes it at 0.
        /// </summary>
        void flashTimer_Flash(bool on)
        {
            if (_openFileMode) return;
            _passFailTxt.Opacity = on ? 1 : 0;
            if (_flashTimer.CurrentTickCount >= _flashTimer.MaxTickCount)
            {
                _passFailTxt.BeginAnimation(UIElement.OpacityProperty, _fadeAnimation);
            }
        }

        #endregion

        #region Overlay transparency support

        double m_overlayOpacity = 1;

        public double OverlayOpacity
        {
            get { return m_overlayOpacity; }
            set
            {
                // The value is clamped to the range 0 to 1 before comparing, so 1.5 stores 1 and
                // -0.2 stores 0. A value that clamps to the current one raises nothing.
                double newval = Math.Min(Math.Max(0, value), 1);
                if (m_overlayOpacity != newval)
                {
                    m_overlayOpacity = newval;
                    overlayView.Opacity = m_overlayOpacity;
                    NotifyPropertyChanged("OverlayOpacity");
                }
            }
        }

        #endregion

        #region AutomationPeer

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomElementAutomationPeer(this);
        }

        #endregion

        #region coordinate transforms

        /// <summary>
        /// Scales the mouse position inside rootGrid by image size over displayed size. Example:
        /// rootGrid 500 wide, image 1000 pixels wide, mouse at X 100 gives 100 × 1000 / 500 = 200.
        /// Returns NaN, NaN when there is no image.
        /// </summary>
        public Point ToImagePixels(MouseEventArgs e)
        {
            if (CurrentImage != null)
            {
                var pos = e.GetPosition(rootGrid);

                pos.X = pos.X * CurrentImage.Width / rootGrid.ActualWidth;
                pos.Y = pos.Y * CurrentImage.Height / rootGrid.ActualHeight;

                return pos;
            }
            return new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Applies the same pixel scaling as ToImagePixels, then multiplies by the image's
        /// MicronsPerPixel. Example: 200 pixels at 0.5 microns per pixel gives 100. If the image is
        /// not an FCProImage, the result stays in pixels.
        /// </summary>
        public Point ToImageMicrons(MouseEventArgs e)
        {
            if (CurrentImage != null)
            {
                var pos = e.GetPosition(rootGrid);

                pos.X = pos.X * CurrentImage.Width / rootGrid.ActualWidth;
                pos.Y = pos.Y * CurrentImage.Height / rootGrid.ActualHeight;

                var imageRef = CurrentImage as FCProImage;
                if (imageRef != null)
                {
                    double mpp = imageRef.Metadata.MicronsPerPixel;
                    pos.X = pos.X * mpp;
                    pos.Y = pos.Y * mpp;
                }

                return pos;
            }
            return new Point(double.NaN, double.NaN);
        }

        #endregion

        #region "autozoom" mode

        /// <summary>
        /// Starts true, but the viewer's factor is not set here. The viewer therefore keeps its own
        /// initial factor until this property first changes.
        /// </summary>
        bool _enableZoomOnClick = true;

        public bool EnableZoomOnClick
        {
            get 
            { 
                return _enableZoomOnClick; 
            }
            set
            {
                if (_enableZoomOnClick != value)
                {
                    _enableZoomOnClick = value;
                    if (_enableZoomOnClick)
                    {
                        zoomPanViewer.MouseClickDeltaFactor = 1.2;
                    }
                    else
                    {
                        zoomPanViewer.MouseClickDeltaFactor = 1.0;
                    }
                }
            }
        }

        #endregion

        #region tooltips

        public event EventHandler<EventArgs<ImageHitInfo>> ImageHit;

        bool _enableTTOnClick = false;
        public bool EnableTTOnLeftClick
        {
            get { return _enableTTOnClick; }
            set
            {
                // The equality check means the LeftClick handler is attached at most once and is
                // detached only when it was attached.
                if (_enableTTOnClick != value)
                {
                    _enableTTOnClick = value;
                    if (_enableTTOnClick)
                    {
                        zoomPanViewer.LeftClick += zoomPanViewer_LeftClick;
                    }
                    else
                    {
                        zoomPanViewer.LeftClick -= zoomPanViewer_LeftClick;
                    }
                }
            }
        }

        void zoomPanViewer_LeftClick(object sender, InputEventArgs e)
        {
            // Stops the pending tooltip timer and runs the tooltip check at once at the current
            // search point, so the check happens on the click rather than on the timer.
            if (_enableTTOnClick)
            {
                ttTimer.Stop();
                CheckForToolTip(curTTSearchPoint, 1.0);
            }
        }

        #endregion
        #region new zoom-to-scale

        /// <summary>
        /// override to account for the root Viewbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void this_Loaded(object sender, RoutedEventArgs e)
        {
            // LAME: FCProImageView doesn't get resized when the Viewbox gets resized.
            var containerViewbox = this.VisualAncestors().OfType<Viewbox>().FirstOrDefault();
            // Calls the handler once straight after subscribing, so the scale is right before any
            // resize. With no Viewbox ancestor, the scale stays 1.
            if (containerViewbox != null)
            {
                containerViewbox.SizeChanged += new SizeChangedEventHandler(viewBox_SizeChanged);
                viewBox_SizeChanged(containerViewbox, null);
            }
        }

        void viewBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The transform from this control to the Viewbox includes the Viewbox's scaling, and
            // M11 is its horizontal part. Example: Viewbox scale 0.5 and zoom 2 give ParentZoom 1.
            // The e argument is not read, so the Loaded handler can pass null.
            var matrix = TransformToAncestor((Visual)sender);
            if (matrix is MatrixTransform)
            {
                var mt = (MatrixTransform)matrix;
                _parentViewboxScale = mt.Matrix.M11;
                overlayView.ParentZoom = zoomPanViewer.Zoom * _parentViewboxScale;
            }
        }

        /// <summary>
        /// Recomputes with the cached Viewbox scale, so ParentZoom stays zoom times Viewbox scale
        /// whichever of the two changes.
        /// </summary>
        protected override void OnZoomChanged()
        {
            overlayView.ParentZoom = zoomPanViewer.Zoom * _parentViewboxScale;
        }
        #endregion

        #region IImageView

        void IImageView.OpenFile(string filePath)
        {
            // The extension is lower-cased, so .PNG matches .png. Any other extension leaves the
            // view unchanged.
            string ext = System.IO.Path.GetExtension(filePath).ToLowerInvariant();
            if ((ext == ".png")
                || (ext == ".bmp")
                || (ext == ".gif")
                || (ext == ".jpg") || (ext == ".jpeg")
                || (ext == ".fcir"))
            {
                IEndfaceDocumentModel docModel = null;
                if (ext == ".fcir")
                {
                    CombinedInspectionResult r = null;
                    // If deserialization yields no result, docModel stays null. That clears
                    // open-file mode and clears the current document.
                    CombinedInspectionResult.Deserialize(filePath, out r);
                    if (r != null)
                    {
                        docModel = new EndfaceDocumentModel(new FiberInspection(r), null);
                    }
                }
                else
                {
                    docModel = new EndfaceDocumentModel(filePath);
                }

                // Open-file mode is set before the document is assigned. The caption watchers
                // fired by the new document then already see it and show no PASS or FAIL.
                _openFileMode = (docModel != null);
                ImageControls.EndfaceDocumentModel = docModel;
                CurrentEndfaceDocument = docModel;
            }
        }

        void IImageView.CloseFile()
        {
            _openFileMode = false;
            // Uses the field rather than ImageControls, so closing does not create a controls
            // object only to null its model.
            if (_imageControls != null)
                _imageControls.EndfaceDocumentModel = null;
            CurrentEndfaceDocument = null;
        }

        #endregion

        #region IInspectedImageControls

        InspectedImageControlsImpl _imageControls;

        /// <summary>
        /// Created on first use. OpenFile and every IInspectedImageControls member below go through
        /// it.
        /// </summary>
        InspectedImageControlsImpl ImageControls
        {
            get
            {
                if (_imageControls == null)
                {
                    _imageControls = new InspectedImageControlsImpl();
                }
                return _imageControls;
            }
        }

        Magnification? IInspectedImageControls.Magnification
        {
            get { return ImageControls.Magnification; }
        }

        void IInspectedImageControls.SetMagnification(Magnification mag)
        {
            ImageControls.SetMagnification(mag);
        }

        bool IInspectedImageControls.CanSetMagnification
        {
            get { return ImageControls.CanSetMagnification; }
        }

        void IInspectedImageControls.SetShowOverlays(bool show)
        {
            ImageControls.SetShowOverlays(show);
        }

        bool IInspectedImageControls.CanSetShowOverlays
        {
            get { return ImageControls.CanSetShowOverlays; }
        }

        bool IInspectedImageControls.ShowScratchView
        {
            get { return ImageControls.ShowScratchView; }
        }

        void IInspectedImageControls.SetShowScratchView(bool show)
        {
            ImageControls.SetShowScratchView(show);
        }

        bool IInspectedImageControls.CanSetShowScratchView
        {
            get { return ImageControls.CanSetShowScratchView; }
        }

        bool IInspectedImageControls.HasHighMagImage
        {
            get { return ImageControls.HasHighMagImage; }
        }

        bool IInspectedImageControls.HasLowMagImage
        {
            get { return ImageControls.HasLowMagImage; }
        }

        #region AFSL
        bool IInspectedImageControls.HasScratchViewImage
        {
            get { return ImageControls.HasScratchViewImage; }
        }
        #endregion
        #region AFSL
        double IInspectedImageControls.ImageFocusQuality
        {
            get { return ImageControls.ImageFocusQuality; }
        }
        #endregion

        #endregion

        #region IZoomPanView

        /// <summary>
        /// Explicit members forward straight to the base class, so callers using the interface see
        /// the same zoom, pan and image size as the base.
        /// </summary>
        double IZoomPanView.Zoom { get { return base.Zoom; } }
        int IZoomPanView.PanX { get { return base.PanX; } set { base.PanX = value; } }
        int IZoomPanView.PanY { get { return base.PanY; } set { base.PanY = value; } }

        void IZoomPanView.SetZoom(double zoom, int centerX, int centerY)
        {
            base.SetZoom(zoom, centerX, centerY);
        }

        bool IZoomPanView.IsUserZoomAndPanEnabled { get  {  return base.IsUserZoomAndPanEnabled;   } set { base.IsUserZoomAndPanEnabled = value; }  }
        int IZoomPanView.ImagePixelWidth { get { return base.ImagePixelWidth; } }
        int IZoomPanView.ImagePixelHeight { get { return base.ImagePixelHeight; } }

        #endregion
    }

    public class ImageHitInfoEx : ImageHitInfo
    {
        public object VectorOverlayItem;

        /// <summary>
        /// Copies Text, SearchPoint, HitPoint and Item from an existing hit. VectorOverlayItem
        /// starts null.
        /// </summary>
        public ImageHitInfoEx(ImageHitInfo info)
        {
            Text = info.Text;
            SearchPoint = info.SearchPoint;
            HitPoint = info.HitPoint;
            Item = info.Item;
        }
    }
}
