/*
 * Sync server settings: a server type and a base URL.
 */
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IStrataSync : INotifySettingChanged, ITreeSettingsNode
    {
        StrataSyncServerType ServerType { get; set; }
        string BaseUrl { get; set; }
    }

    /// <summary>
    /// Default is 0, so a new settings object starts on Default.
    /// </summary>
    public enum StrataSyncServerType
    {
        Default,
        Europe,
        Custom
    }
}
