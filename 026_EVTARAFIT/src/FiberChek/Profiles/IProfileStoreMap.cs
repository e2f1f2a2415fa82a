/*
 * Looks up a microscope's profile store, plus a default store.
 */
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Profiles
{
    public interface IProfileStoreMap
    {
        IProfileStore GetStore(IMicroscope microscope);
        IProfileStore GetDefaultStore();
    }
}
