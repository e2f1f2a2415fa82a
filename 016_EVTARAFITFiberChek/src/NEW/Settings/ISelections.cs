/*
 * Choices about the microscope and how it displays: the selected microscope, maps from profile and
 * calibration names, preferred magnifications, and overlay and scratch-view switches.
 */
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Microscopes;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface ISelections : INotifySettingChanged, ITreeSettingsNode
    {
        string Microscope { get; set; }
        
        IDictionary<MicroscopeType, string> MicTypeToProfNameMap { get; }

        /// <summary>
        /// A two-level map: the outer key is a microscope name and the inner key is a fiber type,
        /// each leading to a string. Check both levels when looking up a value.
        /// </summary>
        IDictionary<string, IDictionary<FiberType, string>> MicNameToCalsMap { get; }

        MagnificationType PreferredLiveMag { get; set; }

        MagnificationType PreferredInspectedMag { get; set; }

        bool ShowScratchView { get; set; }

        bool ShowOverlays { get; set; }
    }
}
