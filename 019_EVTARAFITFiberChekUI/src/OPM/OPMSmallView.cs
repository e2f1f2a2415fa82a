/*
 * Compact OPM widget that stays visible only while its filtered collection of available OPMs has
 * items. Assigning Model makes the device manager the DataContext and hands it to the wavelength
 * combo. It then keeps the OPM combo in step with the manager's SelectedOPM, both at once and on
 * each later change. Dispose unregisters that handler and clears the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Applications.Utils;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Compact OPM Display widget.
    /// </summary>
    public partial class OPMSmallView : UserControl, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OPMSmallView"/> class.
        /// </summary>
        public OPMSmallView()
        {
            this.InitializeComponent();
            
            // Only visible while the filtered collection of available OPMs is not empty.
            CollectionViewSource cvs = this.TryFindResource("availableOPMsCVS") as CollectionViewSource;
            // IsVisible tracks whether the view's Count is above 0, so a Count of 0 gives false
            // and 1 gives true.
            this.SetupBinding(VisibilityHelper.IsVisibleProperty,
                              cvs,
                              "Count",
                              BindingMode.OneWay,
                              new DoubleGreaterThanExtension(0.0));
        }

        /// <summary>
        /// The complete data model container.
        /// </summary>
        [Dependency]
        public IOPMDeviceManager Model
        {
            get
            {
                return (IOPMDeviceManager)this.DataContext;
            }
            set
            {
                this.DataContext = value;
                this.wavelengthsCmbBx.Model = value;
                if (value != null)
                {
                    // Called directly with null args so the combo shows the current selection
                    // before any change is raised. The handler reads only the sender.
                    opmMgr_SelectedOPMChanged(this.DataContext, null);
                    value.AddPropertyChangedHandler(opmMgr_SelectedOPMChanged, "SelectedOPM");
                }
            }
        }

        private void opmMgr_SelectedOPMChanged(object sender, PropertyChangedEventArgs e)
        {
            IOPMDeviceManager opmMgr = sender as IOPMDeviceManager;
            if (opmMgr != null)
            {
                // If the selected OPM is not among the combo's items, for example a TEST device
                // dropped by the filter, the selection is cleared rather than left stale.
                if (this.opmsCmbBx.Items.Contains(opmMgr.SelectedOPM))
                {
                    this.opmsCmbBx.SelectedItem = opmMgr.SelectedOPM;
                }
                else
                {
                    this.opmsCmbBx.SelectedItem = null;
                }

                // The wavelength combo stays enabled when no OPM is selected. It is disabled only
                // for a TEST device.
                wavesCmbBx.IsEnabled = (opmMgr.SelectedOPM == null || opmMgr.SelectedOPM.DeviceType != DeviceType.TEST);
            }
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // TEST devices are rejected from the filtered view. Every other item, including ones
            // that are not an IOPMDevice, is accepted.
            if (e.Item is IOPMDevice && (e.Item as IOPMDevice).DeviceType == DeviceType.TEST)
            {
                e.Accepted = false;
            }
            else
            {
                e.Accepted = true;
            }
        }

        #region IDisposable implementation

        /// <summary>
        /// Implementation of the IDIsposable pattern.  Releases the references held to the model
        /// </summary>
        public void Dispose()
        {
            // The handler is removed before Model is nulled. The setter's null branch then
            // registers nothing new.
            if (this.Model != null)
            {
                this.Model.RemovePropertyChangedHandler(this.opmMgr_SelectedOPMChanged, "SelectedOPM");
            }
            this.Model = null;
        }

        #endregion

        private void cmbBx_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps scrolling from reaching the combo box and
            // changing its selection.
            e.Handled = true;
        }
    }
}
