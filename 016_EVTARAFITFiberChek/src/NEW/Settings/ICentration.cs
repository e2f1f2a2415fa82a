/*
 * Settings for the centration test: whether it is enabled and its horizontal and vertical limits.
 */
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface ICentration : INotifySettingChanged, ITreeSettingsNode
    {
        bool EnableTest { get; set; }

        double HorizontalLimit { get; set; }

        double VerticalLimit { get; set; }
    }
}
