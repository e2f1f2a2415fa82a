/*
 * Wraps another sync info store and caches the first value read from it, so later reads return
 * that same object. Writes go straight to the inner store and never refresh the cached value.
 */
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    class SoftwareSetupStrataSyncInfoStore : IStrataSyncInfoStore
    {
        IStrataSyncInfoStore _innerStore;

        StrataSyncInfo _sharedStrataSyncInfo;

        public SoftwareSetupStrataSyncInfoStore(IStrataSyncInfoStore innerStore)
        {
            _innerStore = innerStore;
        }

        public StrataSyncInfo GetStrataSyncInfo()
        {
            if(_sharedStrataSyncInfo == null){
                _sharedStrataSyncInfo = _innerStore.GetStrataSyncInfo();
            }

            return _sharedStrataSyncInfo;
        }

        public void PutStrataSyncInfo(StrataSyncInfo strataSyncInfo)
        {
            _innerStore.PutStrataSyncInfo(strataSyncInfo);
        }
    }
}
