using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IP5000i : INotifySettingChanged, ITreeSettingsNode
    {
        /// <summary>
        /// Flag for the P5000i defect search outside the zones.
        /// </summary>
        bool FindDefectsOutsizeZones { get; set; }
    }
}
