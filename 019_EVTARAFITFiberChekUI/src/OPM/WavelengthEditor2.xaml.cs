/*
 * An obsolete-marked user control that fills its data grid with a fixed list of nine
 * StoredWavelength entries and switches a clicked cell into edit mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


using Microsoft.Windows.Controls;
using Microsoft.Windows.Controls.Primitives;
using EVTARA.FIT.USBPowerMeter;
using System.Windows.Automation;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Interaction logic for WavelengthEditor2.xaml
    /// </summary>
    [Obsolete("Obsolete but kept here for reference until Orca wavelength management is finished.")]
    public partial class WavelengthEditor2 : UserControl
    {
        public WavelengthEditor2()
        {
            InitializeComponent();

            // The grid shows this hard-coded list in the order added, not data from a model.
            List<StoredWavelength> wavelengths = new List<StoredWavelength>();
            wavelengths.Add(new StoredWavelength(750));
            wavelengths.Add(new StoredWavelength(820));
            wavelengths.Add(new StoredWavelength(850));
            wavelengths.Add(new StoredWavelength(980));
            wavelengths.Add(new StoredWavelength(1300));
            wavelengths.Add(new StoredWavelength(1310));
            wavelengths.Add(new StoredWavelength(1480));
            wavelengths.Add(new StoredWavelength(1550));
            wavelengths.Add(new StoredWavelength(1625));
            _dataGrid.ItemsSource = wavelengths;
        }

        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement uie = sender as UIElement;
            if (uie != null)
            {
                // Editing is switched on in a later dispatcher pass, after the current mouse event
                // has finished.
                this.Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    // The sender is cast to the toolkit's DataGridCell, which throws for any other
                    // element type; read-only cells are left unchanged.
                    if (!((Microsoft.Windows.Controls.DataGridCell)uie).IsReadOnly)
                    {
                        ((Microsoft.Windows.Controls.DataGridCell)uie).IsEditing = true;
                    }
                }));

            }
        }
    }
}
