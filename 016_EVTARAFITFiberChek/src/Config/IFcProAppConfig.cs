/*
 * Root app configuration node. It raises setting-changed notices and gives access to the OPM
 * settings.
 */
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Config
{
    public interface IFCProAppConfig : INotifySettingChanged, ITreeSettingsNode
    {
        IOPM OPM { get; }
    }
}
