/*
 * Presents NTSC settings held on an SCFMicroscope as a setup group and lets the user push the
 * selected profile and calibration onto the microscope. Apply is enabled only while the selector
 * has both a profile and a calibration. Running it writes the fiber kind, cladding diameter and a
 * microns-per-pixel value to the microscope's NTSC_ properties. The microscope's resulting change
 * notifications are forwarded with the NTSC_ prefix removed, so bindings to FiberKind and
 * CladdingDiameter refresh. The subscription made in the constructor is removed in DoDispose.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Microscopes;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class NTSCSetup : SetupGroup
    {
        private SCFMicroscope _microscope;
        private IUnityContainer _container;
        private IMPCSelector _mpcSelector;
        private CATActionCommand _applyCmd;

        public NTSCSetup(SCFMicroscope microscope, IMPCSelector mpcSelector, IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base("NTSC Settings:", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _microscope = microscope;
            _microscope.PropertyChanged += microscope_PropertyChanged;
            _container = container;
            _mpcSelector = mpcSelector;
            _applyCmd = new CATActionCommand(this, "Apply", ApplyImpl, loggerFactory.CreateLogger("NTSCSetup.Command"));
            // Re-evaluated whenever the profile or calibration selection changes. ApplyImpl checks
            // the same selections again before writing.
            var canApplyEval = new PropertyEvaluator<bool> { EvaluateFunction = () => _mpcSelector.SelectedProfile != null && _mpcSelector.SelectedCalibration != null };
            canApplyEval.AddPropertyTrigger(_mpcSelector, "SelectedProfile");
            canApplyEval.AddPropertyTrigger(_mpcSelector, "SelectedCalibration");
            _applyCmd.ConfigureCanExecuteStrategy(canApplyEval);
        }

        private void microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A name like NTSC_FiberKind is re-raised as FiberKind. The test has no underscore, so
            // a name starting with NTSC but lacking NTSC_ is forwarded unchanged.
            if (e.PropertyName.StartsWith("NTSC"))
            {
                this.NotifyPropertyChanged(e.PropertyName.Replace("NTSC_", ""));
            }
        }

        private void ApplyImpl()
        {
            if (_mpcSelector.SelectedProfile != null && _mpcSelector.SelectedCalibration != null)
            {
                _microscope.NTSC_FiberKind = FiberTypeUtils.GetName(_mpcSelector.SelectedProfile.FiberType).ToUpperInvariant();
                _microscope.NTSC_CladdingDiameter = _mpcSelector.SelectedProfile.CladdingDiameter;
                // The stored value is twice the calibration's microns per pixel; for example, 0.4
                // becomes 0.8.
                _microscope.NTSC_MPP = _mpcSelector.SelectedCalibration.MicronsPerPixel * 2;
            }
        }

        public ICATCommand Apply
        {
            get { return _applyCmd; }
        }

        public string FiberKind
        {
            get
            {
                return _microscope.NTSC_FiberKind;
            }
        }

        public string CladdingDiameter
        {
            get
            {
                // double.MinValue is treated as no value and shown as a single space rather than a
                // number.
                if (_microscope.NTSC_CladdingDiameter != double.MinValue)
                {
                    return _microscope.NTSC_CladdingDiameter.ToString();
                }

                return " ";
            }
        }


        /// <summary>
        /// Left empty because Apply writes straight to the microscope, and this group holds no
        /// pending edits of its own.
        /// </summary>
        public override void CommitChanges()
        {
        }

        protected override void DoDispose()
        {
            _microscope.PropertyChanged -= microscope_PropertyChanged;
        }
    }
}
