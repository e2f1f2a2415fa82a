/*
 * Code-behind for a user control that shows or hides a scratch-view grid and its button for an
 * inspected endface document. Visibility depends on two flags: the current document's
 * HasScratchViewImage and the injected reporting settings' EnableScratchView. It is recomputed
 * when the control loads, when the document changes and when that setting changes. The document
 * arrives through DataContext changes, which feed CurrentDocument. The settings are watched
 * through PropertyChanged until the owning window closes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism;using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Application.Inspection;
using Window = System.Windows.Window;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for InspectedImageControls2.xaml
    /// </summary>
    public partial class InspectedImageControls2 : UserControl
    {
        #region Data Members

        IReporting _reportSettings;
        IEndfaceDocumentModel _currentDocument;

        #endregion Data Members

        #region Constructor

        /// <summary>
        /// Used alone, this constructor attaches no settings and no DataContext handler, so
        /// visibility then follows only a document assigned through CurrentDocument.
        /// </summary>
        public InspectedImageControls2()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(this_Loaded);
        }

        [InjectionConstructor]
        public InspectedImageControls2(IReporting reportingSettings)
            : this()
        {
            _reportSettings = reportingSettings;
            // This subscription is removed in this_Loaded's handler for the owner window's Closed
            // event.
            _reportSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
            // Setting CurrentDocument writes DataContext, which raises this event again; the
            // equality check in the setter ends that loop. A non-document context maps to null, so
            // if a document was current, DataContext is cleared.
            DataContextChanged += (o, e) => { CurrentDocument = e.NewValue as IEndfaceDocumentModel; };
        }

        #endregion Constructor

        #region Private Methods

        #region Event Handlers

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            var ownerWindow = Window.GetWindow(this);
            if (ownerWindow != null)
            {
                // Detaches the handler so the settings object no longer references this control
                // once the window is closed.
                ownerWindow.Closed += (o, a) =>
                {
                    if (_reportSettings != null)
                    {
                        _reportSettings.PropertyChanged -= settings_PropertyChanged;
                    }
                };
            }

            //Bind to the IsTopBarCondensed property on the DeviceModuleView.
            UpdateShowScratchView();
            Binding binding = new Binding();
            binding.Path = new PropertyPath("IsTopBarCondensed");
            binding.Source = this.VisualAncestors().OfType<DeviceModuleView>().FirstOrDefault();
            // The XAML element named bindingHelper takes the ancestor's IsTopBarCondensed value as
            // its IsEnabled.
            BindingOperations.SetBinding(bindingHelper, UIElement.IsEnabledProperty, binding);
        }

        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // All other setting names are ignored.
            if (e.PropertyName == "EnableScratchView" && _reportSettings != null)
            {
                UpdateShowScratchView();
            }
        }

        #endregion Event Handlers

        #endregion Private Methods

        #region Protected Methods

        /// <summary>
        /// Gets or sets the <see cref="IEndfaceDocumentModel"/>.
        /// </summary>
        public IEndfaceDocumentModel CurrentDocument
        {
            get
            {
                return (_currentDocument);
            }
            set
            {
                // Reassigning the same document does nothing, which also stops the re-entry from
                // DataContextChanged.
                if (_currentDocument != value)
                {
                    _currentDocument = value;
                    DataContext = value;
                    UpdateShowScratchView();
                }
            }
        }

        private void UpdateShowScratchView()
        {
            bool showScratchViewInDoc = false;
            if (_currentDocument != null)
            {
                showScratchViewInDoc = _currentDocument.HasScratchViewImage;
            }
            bool enableScratchViewSettings = false;
            if (_reportSettings != null)
            {
                enableScratchViewSettings = _reportSettings.EnableScratchView;
            }
            // Hidden only when both flags are false. For example, a document with no scratch image
            // still shows the grid and button if EnableScratchView is on. A missing document or
            // missing settings counts as false.
            bool hide = (!showScratchViewInDoc && !enableScratchViewSettings);
            _scratchViewGrid.Visibility = (hide ? Visibility.Collapsed : Visibility.Visible);
            _scratchViewBtn.Visibility = (hide ? Visibility.Collapsed : Visibility.Visible);
        }

        #endregion Protected Methods
    }
}
