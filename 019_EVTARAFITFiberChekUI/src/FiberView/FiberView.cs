/*
 * Hosts one of three views in a single control by swapping ProtectedChild: the microscope view,
 * the FCProImageView inspection view, or a connector document view created on first need. Zoom and
 * pan calls go to the inspection view, and its zoom, pan and image-size change notifications are
 * raised again from this control. Initialize must run before the Show methods or the zoom and pan
 * members, since the parameterless constructor leaves both views null. FiberViewInterfaceHub sends
 * each Show call to every registered view. It also remembers the last request, so a view added
 * later is brought to the same state.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.UI.CustomControls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    /// <summary>
    /// Provides a consolidated view of microscope viewer, image/data views from an acquired or opened image,
    /// and connector face images, etc, so that the client doesn't have to deal with multiple composited
    /// views. Internally composites the inspection view - which in turn may switch between inspecting a
    /// single-image viewer and a connector viewer - and the microscope live/captured viewer.
    /// </summary>
    public class FiberView : ProtectedContentControl, IFiberView, IDisposable, IZoomPanView, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by Initialize. ShowInspectionView creates the connector view lazily.
        /// </summary>
        MicroscopeView _micView;
        FCProImageView _inspectionView;
        ConnectorDocumentView _connectorDocView;

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FiberView()
        {
        }

        /// <summary>
        /// Unit test constructor for FiberView.
        /// </summary>
        /// <param name="container">Test fixture mock object for the class's creation context container.</param>
        internal FiberView(IUnityContainer container)
        {
            Initialize(container);
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Resolves both views from the container, subscribes to the inspection view's changes and
        /// gives the two views automation IDs. The overload that takes views directly sets no
        /// automation IDs.
        /// </summary>
        internal void Initialize(IUnityContainer container)
        {
            _micView = container.Resolve<MicroscopeView>();
            _inspectionView = container.Resolve<FCProImageView>();
            _inspectionView.PropertyChanged += new PropertyChangedEventHandler(inspectionView_PropertyChanged);
            AutomationProperties.SetAutomationId(_micView, "MicroscopeView");
            AutomationProperties.SetAutomationId(_inspectionView, "InspectionView");
        }

        internal void Initialize(MicroscopeView micView, FCProImageView imageView)
        {
            _micView = micView;
            _inspectionView = imageView;
            _inspectionView.PropertyChanged += new PropertyChangedEventHandler(inspectionView_PropertyChanged);
        }

        internal MicroscopeView MicroscopeView
        {
            get { return _micView; }
        }

        internal FCProImageView InspectionView
        {
            get { return _inspectionView; }
        }

        /// <summary>
        /// Show live microscope image.
        /// </summary>
        public void ShowLiveMicroscopeView()
        {
            // Live and captured modes share the same microscope view; only IsLive differs.
            ProtectedChild = _micView;
            _micView.IsLive = true;
        }

        /// <summary>
        /// Pause the live view and show the captured image.
        /// </summary>
        public void ShowCapturedMicroscopeView()
        {
            ProtectedChild = _micView;
            _micView.IsLive = false;
        }

        /// <summary>
        /// Show the inspection view using the supplied model. Connector views are subsumed
        /// by the "connector document" concept.
        /// </summary>
        /// <param name="docModel">The endface document model, which may require special handling if ConnectorDocumentModel
        /// inherits from it.</param>
        public void ShowInspectionView(IEndfaceDocumentModel docModel)
        {
            // The connector test comes first, so a model that is both a connector and an endface
            // model goes to the connector view. Anything else, including null, goes to the
            // inspection view.
            if (docModel is IConnectorDocumentModel)
            {
                if (_connectorDocView == null)
                {
                    // Created once and reused for later connector documents.
                    _connectorDocView = new ConnectorDocumentView();
                }
                ProtectedChild = _connectorDocView;
                _connectorDocView.CurrentDocument = (IConnectorDocumentModel)docModel;
            }
            else
            {
                ProtectedChild = _inspectionView;
                _inspectionView.CurrentEndfaceDocument = docModel;
            }
        }

        /// <summary>
        /// Dispose of WinForms control.
        /// </summary>
        public void Dispose()
        {
            // Only the microscope view is disposed; the inspection and connector views are left as
            // they are.
            if (_micView != null)
            {
                _micView.Dispose();
            }
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomElementAutomationPeer(this);
        }

        #endregion

        #region IZoomPanView

        /// <summary>
        /// Every zoom and pan member forwards to the inspection view, even while the microscope or
        /// connector view is shown.
        /// </summary>
        double IZoomPanView.Zoom { get { return _inspectionView.Zoom; } }
        int IZoomPanView.PanX { get { return _inspectionView.PanX; } set { _inspectionView.PanX = value; } }
        int IZoomPanView.PanY { get { return _inspectionView.PanY; } set { _inspectionView.PanY = value; } }

        void IZoomPanView.SetZoom(double zoom, int centerX, int centerY)
        {
            _inspectionView.SetZoom(zoom, centerX, centerY);
        }

        bool IZoomPanView.IsUserZoomAndPanEnabled { get { return _inspectionView.IsUserZoomAndPanEnabled; } set { _inspectionView.IsUserZoomAndPanEnabled = value; } }
        int IZoomPanView.ImagePixelWidth { get { return _inspectionView.ImagePixelWidth; } }
        int IZoomPanView.ImagePixelHeight { get { return _inspectionView.ImagePixelHeight; } }

        #endregion

        #region INotifyPropertyChanged implementations

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Passes on only the six zoom, pan and image-size names, under the same name. Other
        /// changes from the inspection view, such as CurrentImage or ShowOverlays, are not raised
        /// here.
        /// </summary>
        void inspectionView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Zoom":
                case "PanX":
                case "PanY":
                case "ImagePixelWidth":
                case "ImagePixelHeight":
                case "IsUserZoomAndPanEnabled":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        #endregion
    }

    public class FiberViewInterfaceHub : IInterfaceHub<IFiberView>, IFiberView
    {
        /// <summary>
        /// Registered views; each Show call is sent to all of them.
        /// </summary>
        WeakReferenceCollection<IFiberView> _views = new WeakReferenceCollection<IFiberView>();

        /// <summary>
        /// Last requested state. _showMicView picks microscope over inspection, _isLiveMicView
        /// picks live over captured, and _docModel2 is the last inspection document. Before any
        /// Show call, a newly added view receives nothing.
        /// </summary>
        bool _showMicView;
        bool _isLiveMicView = true;
        IEndfaceDocumentModel _docModel2;

        public FiberViewInterfaceHub() { }

        public void ShowLiveMicroscopeView()
        {
            _showMicView = true;
            _isLiveMicView = true;
            foreach (var view in _views)
            {
                view.ShowLiveMicroscopeView();
            }
        }

        public void ShowCapturedMicroscopeView()
        {
            _showMicView = true;
            _isLiveMicView = false;
            foreach (var view in _views)
            {
                view.ShowCapturedMicroscopeView();
            }
        }

        public void ShowInspectionView(IEndfaceDocumentModel docModel)
        {
            _showMicView = false;
            // The document is kept for views added later. A later microscope call leaves it
            // stored, but _showMicView then takes precedence.
            _docModel2 = docModel;
            foreach (var view in _views)
            {
                view.ShowInspectionView(docModel);
            }
        }

        public void AddImplementation(IFiberView impl)
        {
            // Adding the hub to itself is refused, because each Show call would then call itself
            // again without end.
            if (impl == this || impl == null)
            {
                return;
            }

            _views.Add(impl);

            // Replays the last request. Example: after ShowCapturedMicroscopeView, a new view gets
            // ShowCapturedMicroscopeView. After ShowInspectionView(null), it gets nothing, because
            // a null document is not replayed.
            if (_showMicView)
            {
                if (_isLiveMicView)
                {
                    impl.ShowLiveMicroscopeView();
                }
                else
                {
                    impl.ShowCapturedMicroscopeView();
                }
            }
            else if (_docModel2 != null)
            {
                impl.ShowInspectionView(_docModel2);
            }
        }

        public void RemoveImplementation(IFiberView impl)
        {
            _views.Remove(impl);
        }
    }
}
