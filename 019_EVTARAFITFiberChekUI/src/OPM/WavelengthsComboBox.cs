using EVTARA.FIT.DotNetCommons;
using System;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Applications.Utils;


namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// A combobox of Wavelengths, intended to be bound to a data source of Wavelengths,
    /// a la <see cref="IOPMDevice.Wavelength"/>
    /// </summary>
    public partial class WavelengthsComboBox : UserControl, IPreviewSelectionChangedHelper
    {
        /// <summary>
        /// Gets or sets the combo box style.
        /// </summary>
        /// <value>
        /// The combo box style.
        /// </value>
        public Style ComboBoxStyle
        {
            get { return (Style)GetValue(ComboBoxStyleProperty); }
            set { SetValue(ComboBoxStyleProperty, value); }
        }
        /// <summary>
        /// ComboBoxStyle
        /// </summary>
       public static readonly DependencyProperty ComboBoxStyleProperty = DependencyProperty.Register("ComboBoxStyle",
                                                                                               typeof(Style),
                                                                                               typeof(WavelengthsComboBox),
                                                                                               new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the drop down selection box template.
        /// </summary>
        /// <value>
        /// The selection box template.
        /// </value>
        public DataTemplate SelectionBoxTemplate
        {
            get { return (DataTemplate)GetValue(SelectionBoxTemplateProperty); }
            set { SetValue(SelectionBoxTemplateProperty, value); }
        }
        /// <summary>
        /// SelectionBoxTemplate.
        /// </summary>
        public static readonly DependencyProperty SelectionBoxTemplateProperty = DependencyProperty.Register("SelectionBoxTemplate",
                                                                                               typeof(DataTemplate),
                                                                                               typeof(WavelengthsComboBox),
                                                                                               new FrameworkPropertyMetadata(null));

        private PropertyChangeNotifier _propChangeNotifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="WavelengthsComboBox"/> class.
        /// </summary>
        public WavelengthsComboBox()
        {
            this.InitializeComponent();
            this.SelectionBoxTemplate = this.FindResource("SelectionBoxTemplate") as DataTemplate;
        }

        /// <summary>
        /// Gets or sets the OPM device manager model.
        /// </summary>
        internal IOPMDeviceManager Model
        {
            get { return (IOPMDeviceManager)this.DataContext; }
            set
            {
                this.DataContext = value;
                if (value != null)
                {
                    // Listen for when the combo's data is changed from the outside (by someone other than myself, I mean)                    
                    this._propChangeNotifier = new PropertyChangeNotifier(value, "SelectedOPM.Wavelength");
                    this._propChangeNotifier.AddPropertyPath("SelectedOPM.IsAutoWavelengthMode");
                    this._propChangeNotifier.PropertyChanged += notifier_PropertyChanged;
                }
            }
        }
        

        /// <summary>
        /// Called when a watched property of the selected OPM has changed
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="newValue">The new value.</param>
        void notifier_PropertyChanged(string path, object newValue)
        {
            // Quick sanity check
            IOPMDeviceManager model = Model;
            if (model == null || model.SelectedOPM == null)
                return;

            // Update data, if it's relevant
            if (path == "SelectedOPM.Wavelength" && newValue != null && newValue is int && !model.SelectedOPM.IsAutoWavelengthMode)
            {
                int intNewValue = (int)newValue;
                // A wavelength that isn't in the list clears the selection rather than showing a
                // wrong entry.
                if (wavelengthsCmbBx.Items.OfType<int>().Contains(intNewValue))
                {
                    wavelengthsCmbBx.SelectedItem = intNewValue;
                }
                else
                {
                    wavelengthsCmbBx.SelectedItem = null;
                }
            }

            // ..OR Update the Mode.
            if (path == "SelectedOPM.IsAutoWavelengthMode" && newValue is bool)
            {
                // Auto mode is expected to be the last item in the list, so that index is selected
                // when it turns on.
                if ((bool)newValue)
                    wavelengthsCmbBx.SelectedIndex = wavelengthsCmbBx.Items.Count - 1;
                else
                    wavelengthsCmbBx.SelectedItem = Model.SelectedOPM.Wavelength;
            }
        }




        #region IPreviewSelectionChangedHelper interface implementation
        /// <summary>
        /// Event for the object to raise when a selection has changed. Normally this should be raised before the list box is updated, though not necessarily.
        /// </summary>
        event EventHandler<PreviewSelectionChangedEventArgs> IPreviewSelectionChangedHelper.PreviewSelectionChanged
        {
            // The add and remove accessors are empty, so subscribers to this event are never
            // called.
            add { }
            remove { }
        }

        /// <summary>
        /// Raise the selection changed event.
        /// </summary>
        /// <param name="sender">The object whose selection is changing.</param>
        /// <param name="args">Details about the newly selected item in the list being raised.</param>
        void IPreviewSelectionChangedHelper.RaisePreviewSelectionChangedEvent(object sender, PreviewSelectionChangedEventArgs args)
        {
            IOPMDeviceManager model = MiscUtils.Cast<FrameworkElement>(sender).DataContext as IOPMDeviceManager;
            if (model != null && model.SelectedOPM != null)
            {
                // An integer is a concrete wavelength; any other item, such as the auto entry,
                // turns on auto wavelength mode.
                if (args.NewSelection is int)
                {
                    model.SelectedOPM.SetWavelength.Execute((int)args.NewSelection);
                }
                else
                {
                    model.SelectedOPM.SetIsAutoWavelengthMode.Execute(true);
                }
            }
            
            // The selection change is always cancelled; the box shows the device's new state only
            // when the notifier reports it back.
            args.Cancel = true;

            var itemContainer = wavelengthsCmbBx.ItemContainerGenerator.ContainerFromItem(args.NewSelection) as FrameworkElement;
            if (itemContainer != null)
            {
                var node = FTreeProps.GetPeerNode(itemContainer);
                if (node != null)
                    App.UserActionsLogger.Info("Clicked {0}", node.Path);
                else
                {
                    // When the item has no tree node, the click is logged as the auto entry on the
                    // combo box's own node.
                    node = FTreeProps.GetPeerNode(wavelengthsCmbBx);
                    if (node != null)
                        App.UserActionsLogger.Info("Clicked {0}.Auto", node.Path);
                }
            }
        }

        private void cmbBx_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
                // Wheel scrolling is swallowed so rolling the mouse over the box cannot change the
                // wavelength.
                e.Handled = true;
        }

        #endregion
    }
}
