/*
 * Settings view that launches firmware update and factory reset wizards for a firmware updater
 * model. The model comes in through DataContext and is kept so that its Closed event can shut
 * whichever wizard window is open. The wizard window is tracked from when it opens until its own
 * Closed event clears it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Firmware
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateSetupView.xaml
    /// </summary>
    public partial class FirmwareUpdateSetupView : UserControl
    {
        protected IFirmwareUpdateSetup _model;
        private Window _dialog;

        private IMessageBoxService _msgBoxSvc;

        public FirmwareUpdateSetupView(IMessageBoxService msgBoxSvc)
        {
            InitializeComponent();
            // The Model setter also assigns DataContext, which raises this event again with the
            // same value. The equality check in the setter ends that loop.
            DataContextChanged += (o, e) => Model = e.NewValue as IFirmwareUpdateSetup;
            _msgBoxSvc = msgBoxSvc;
        }

        public IFirmwareUpdateSetup Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    if (_model != null)
                    {
                        _model.Closed -= model_Closed;
                    }

                    _model = value;
                    DataContext = value;

                    if (_model != null)
                    {
                        _model.Closed += model_Closed;
                    }
                    //Only an OPM Updater needs to display the hardware version
                    if ((_model is OPMFirmwareUpdateSetup) || (_model is OPMFirmwareUpdateSetupV2))  
                    {
                        _hardwareVersion.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        void model_Closed(object sender, EventArgs e)
        {
            // Without an open wizard, a Closed event from the model does nothing.
            if (_dialog != null)
            {
                _dialog.Close();
            }
        }

        private void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            FirmwareUpdateWizardDialog dialog = new FirmwareUpdateWizardDialog();
            dialog.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            dialog.StartupLocation = WindowStartupLocation.CenterOwner;
            // The wizard gets the same message box service that was passed into this view's
            // constructor.
            FirmwareUpdateWizard wiz = new FirmwareUpdateWizard((IFirmwareUpdateSetup)_model, _msgBoxSvc);
            dialog.Model = wiz;
            // The field is set before ShowDialog blocks, so model_Closed can reach the window
            // while it is open.
            _dialog = dialog;
            dialog.Closed += dialog_Closed;
            
            dialog.ShowDialog();
        }

        private void factoryResetBtn_Click(object sender, RoutedEventArgs e)
        {
            FirmwareUpdateWizardDialog dialog = new FirmwareUpdateWizardDialog();
            dialog.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            dialog.StartupLocation = WindowStartupLocation.CenterOwner;
            FactoryResetWizard wiz = new FactoryResetWizard((IFirmwareUpdateSetup)_model);
            dialog.Model = wiz;
            _dialog = dialog;
            dialog.Closed += dialog_Closed;
          
            dialog.ShowDialog();
        }

        void dialog_Closed(object sender, EventArgs e)
        {
            if (_dialog != null)
            {
                // The handler is removed and the field cleared so the closed window is not kept or
                // closed a second time.
                _dialog.Closed -= dialog_Closed;
               _dialog=null;
            }
        }
    }
}
