/*
 * Adapts the stored microscope and selection settings to IMicroscopeSettingsStore. Every read and
 * write goes straight through to the two objects given to the constructor, and nothing is cached
 * here. The capture button mode is translated between two enums. Profile names are kept per
 * microscope type, and calibration names are nested by microscope name and then by fiber type.
 */
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.SmartClassFiber;
using IMicroscope = EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;


namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class MicroscopeSettingsStore : IMicroscopeSettingsStore
    {
        public MicroscopeSettingsStore(IMicroscope micSettings, ISelections selectionSettings)
        {
            _micSettings = micSettings;
            _selectionSettings = selectionSettings;
        }
        private IMicroscope _micSettings;
        private ISelections _selectionSettings;
        public CaptureButtonMode CaptureButtonMode
        {
            get
            {
                return Convert(_micSettings.CaptureButtonBehavior);
            }
            set
            {
                _micSettings.CaptureButtonBehavior = Convert(value);
            }
        }
        /// <summary>
        /// Focus maps to Wait, and every other mode maps to Standard.
        /// </summary>
        private static CaptureButtonBehavior Convert(CaptureButtonMode mode)
        {
            {
                if (mode == CaptureButtonMode.Focus)
                    return CaptureButtonBehavior.Wait;
                else
                    return CaptureButtonBehavior.Standard;
            }
        }
        /// <summary>
        /// Wait maps back to Focus, and every other behavior maps to Capture, so Focus and Capture
        /// survive a set followed by a get.
        /// </summary>
        private static CaptureButtonMode Convert(CaptureButtonBehavior mode)
        {
            {
                if (mode == CaptureButtonBehavior.Wait)
                    return CaptureButtonMode.Focus;
                else
                    return CaptureButtonMode.Capture;
            }
        }
        /// <summary>
        /// At the moment only 5000i microscopes use this.
        /// false = analyze only the endface. true = analyze the endface + everything outside.
        /// </summary>
        public bool InspectOutsideZones
        {
            // Writes here change the persisted 5000i settings object directly.
            get { return _micSettings.P5000i.FindDefectsOutsizeZones; }
            set { _micSettings.P5000i.FindDefectsOutsizeZones = value; }
        }
        public string GetSelectedProfileName(MicroscopeType mt)
        {
            return _selectionSettings.MicTypeToProfNameMap.Get(mt);
        }
        /// <summary>
        /// Assigning through the indexer replaces any profile name already stored for that type.
        /// </summary>
        public void SetSelectedProfileName(MicroscopeType mt, string profileName)
        {
            _selectionSettings.MicTypeToProfNameMap[mt] = profileName;
        }
        /// <summary>
        /// Reading a microscope name that has no entry yet has a side effect: it stores an empty
        /// inner map for that name, and null is returned. A later SetSelectedCalibrationName then
        /// finds that map and fills it.
        /// </summary>
        public string GetSelectedCalibrationName(string microscopeName, FiberType fiberType)
        {
            string selectedCalibrationFile = null;
            IDictionary<FiberType, string> selectedCalibrationsForThisMicroscope = _selectionSettings.MicNameToCalsMap.Get(microscopeName);
            if (selectedCalibrationsForThisMicroscope == null)
            {
                selectedCalibrationsForThisMicroscope = new Dictionary<FiberType, string>();
                _selectionSettings.MicNameToCalsMap.Put(microscopeName, selectedCalibrationsForThisMicroscope);
            }
            else
            {
                selectedCalibrationFile = selectedCalibrationsForThisMicroscope.Get(fiberType);
            }
            return selectedCalibrationFile;
        }
        /// <summary>
        /// The inner map is created and stored on first use, so it exists before the calibration
        /// name is put under the fiber type, replacing any earlier name.
        /// </summary>
        public void SetSelectedCalibrationName(string microscopeName, FiberType fiberType, string calibrationName)
        {
            IDictionary<FiberType, string> selectedCalibrationsForThisMicroscope = _selectionSettings.MicNameToCalsMap.Get(microscopeName);
            if (selectedCalibrationsForThisMicroscope == null)
            {
                selectedCalibrationsForThisMicroscope = new Dictionary<FiberType, string>();
                _selectionSettings.MicNameToCalsMap.Put(microscopeName, selectedCalibrationsForThisMicroscope);
            }
            selectedCalibrationsForThisMicroscope.Put(fiberType, calibrationName);
        }
    } //end class
} //end namespace
