/*
 * Autofocus settings: whether it runs when a connector is inserted and whether a test follows
 * autofocus.
 */
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface IAutoFocus : INotifySettingChanged, ITreeSettingsNode
    {
        bool RunOnInsert { get; set; }   
        bool TestOnAutoFocus { get; set; }
    }
}
