/*
 * Finds the profile store for a microscope. A physical device found through the device map comes
 * first, then the named P5000 store for that device family, then FCProCore.DB.
 */
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using Microsoft.Practices.Prism.UnityExtensions;

namespace EVTARA.FIT.FiberChek.Application.Profiles {
    /// <summary>
    /// Maps instruments to profile stores.
    /// </summary>
    public class ProfileStoreMap : IProfileStoreMap {
        #region Privates

        private IUnityContainer _container;
        private IOrcaDeviceMap _orcaDeviceMap;

        #endregion Privates

        #region Constructors

        public ProfileStoreMap(IUnityContainer container) {
            _container = container;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// TryResolve yields null when nothing is registered. A null result is not cached, so each
        /// access tries again.
        /// </summary>
        private IOrcaDeviceMap DeviceMap {
            get {
                if (_orcaDeviceMap == null) {
                    _orcaDeviceMap = _container.TryResolve<IOrcaDeviceMap>();
                }
                return _orcaDeviceMap;
            }
        }
        #endregion Properties

        #region IProfileStoreMap implementation

        public IProfileStore GetStore(IMicroscope microscope) {
            IOrcaDevice orca = null;

            if (DeviceMap != null)
                orca = DeviceMap.TryFindPhysicalDevice(microscope);

            // The physical device itself serves as the profile store, because IOrcaDevice is
            // returned as IProfileStore.
            if (orca != null)
                return orca;

            // The microscope is dereferenced here, so a null microscope with no device match fails
            // at this line.
            if (microscope.DeviceFamily == DeviceFamily.P5000) {
                return _container.Resolve<IProfileStore>("P5000iProfileStore");
            }
            return FCProCore.DB;
        }

        /// <summary>
        /// Unlike GetStore, this ignores any device and always returns FCProCore.DB.
        /// </summary>
        public IProfileStore GetDefaultStore() {
            return FCProCore.DB;
        }
        #endregion IProfileStoreMap implementation
    }
}
