/*
 * A WPF user control for the OPM view that also puts a companion tab button into a Prism region
 * for picking it. The two-argument constructor builds that button, links it back to this view and
 * the "ModuleViews" region, adds it to "ModuleViewSelectors", and subscribes to language changes.
 * On a language change the button label is localized again and two grid columns are measured
 * again. Hiding the view collapses both the control and its button, and a preview click on the
 * button is passed on through PreviewSelected so listeners can cancel it. The Model property,
 * injected by Unity through [Dependency], becomes the DataContext and is also handed to the
 * wavelength combo box.
 */
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;

using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Globalization;
using EVTARA.FIT.FiberChek.Application;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Interaction logic for OPMLargeView.xaml
    /// </summary>
    public partial class OPMLargeView : UserControl, ITabView
    {
        public event CancelEventHandler PreviewSelected;

        /// <summary>
        /// Created only by the two-argument constructor; the parameterless one leaves it null.
        /// </summary>
        TabButton _myTabButton = null;

        /// <summary>
        /// Backing value for IsHidden, compared first so visibility is only touched when the value
        /// really changes.
        /// </summary>
        bool _isHidden = false;

        public OPMLargeView()
        {
            // this is required for the loader's ConstructBase method

            ReferenceCounter.AddReference(this);

            InitializeComponent();
        }

        public OPMLargeView(
            IRegionManager regionMgr,
            IEventScope eventScope)
        {
            // this is required for the loader's ConstructBase method

            ReferenceCounter.AddReference(this);

            InitializeComponent();

            // instantiate the TabButton for this view

            _myTabButton = new TabButton();
            FTreeProps.SetNodeName(_myTabButton.button, "OPMTabBtn");
            _myTabButton.ButtonContent = "OPM".Localize();
            _myTabButton.Owner = this;
            _myTabButton.OwnersRegionManager = regionMgr;
            _myTabButton.OwnersRegionName = "ModuleViews";
            _myTabButton.SortIndex = 1;
            _myTabButton.PreviewClick += tabButton_PreviewClick;

            // The button goes into the selector region, while OwnersRegionName above records
            // "ModuleViews", the region this view belongs to.
            regionMgr.TryAddToRegion(
                "ModuleViewSelectors", _myTabButton);

            AutomationProperties.SetAutomationId(_myTabButton, "OPMTabBtn");


            // Subscribing on the root scope routes every language change to OnLanguageChanged for
            // the life of this view.
            eventScope.Root.GetEvent<CultureInfo>(EventIDs.Application.LanguageChanged)
                 .AddHandler(OnLanguageChanged, SubscriptionPrecedence.Regular);
            
        }

        private void tabButton_PreviewClick(object sender, CancelEventArgs e)
        {
            // With no subscribers the tab click goes ahead uncancelled.
            if (PreviewSelected != null)
            {
                // Listeners get a fresh CancelEventArgs and only its final Cancel value is copied
                // back, so any listener setting Cancel to true stops the tab button's click.
                CancelEventArgs args = new CancelEventArgs();
                PreviewSelected(this, args);
                e.Cancel = args.Cancel;
            }
        }

        void OnLanguageChanged(EVTARA.FIT.Applications.Events.CATEventArgs<CultureInfo> obj)
        {
            // Same localization call as the constructor, so the label follows the new culture.
            _myTabButton.ButtonContent = "OPM".Localize();

            // resetting the widths will force a recalculation
            _wavelengthCol.Width = GridLength.Auto;
            _unitsCol.Width = GridLength.Auto;
        }

        [Dependency]
        public IOPMDeviceManager Model
        {
            get
            {
                // A null DataContext gives null; a DataContext of any other type makes the cast
                // throw InvalidCastException.
                return (IOPMDeviceManager)DataContext;
            }
            set
            {
                DataContext = value;
                // The combo box gets the model through its own Model property as well as through
                // the inherited DataContext.
                wavelengthsCmbBx.Model = value;
            }
        }

        public bool IsHidden
        {
            get
            {
                return (_isHidden);
            }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    if (_isHidden)
                    {
                        this.Visibility = Visibility.Collapsed;
                        _myTabButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.Visibility = Visibility.Visible;
                        _myTabButton.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        public Size ActualSize
        {
            get
            {
                return (new Size(this.ActualWidth, this.ActualHeight));
            }
        }

        /// <summary>
        /// 460 x 240 is the minimum size required to show the reading without any 
        /// scrollbars appearing. The extension function ShowModalWithSizeConstraint 
        /// enforces this size.
        /// </summary>
        public Size MinimumSize
        {
            get
            {
                return (new Size(460, 240));
            }
        }

        public bool IsSelected { get; set; }

        private void cmbBx_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the tunnelling wheel event handled keeps the combo box from reacting to the
            // mouse wheel.
            e.Handled = true;
        }
    }
}
