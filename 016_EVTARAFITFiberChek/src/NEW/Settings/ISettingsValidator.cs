/*
 * Validates one settings node of type T.
 */
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface ISettingsValidator<T> where T : ITreeSettingsNode
    {
        void Validate(T node);
    }
}
