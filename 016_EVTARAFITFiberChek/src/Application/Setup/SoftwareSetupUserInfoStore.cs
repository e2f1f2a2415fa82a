using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// This UserInfoStore is a very thin wrapper around another IUserInfoStore.
    /// GetUserInfo only fetches the user info once, and then stores it for future
    /// calls.  PutUserInfo is disabled, and instead CommitChanges performs the change.
    /// 
    /// This keeps us from needlessly writing out the user info many times during Software Setup.
    /// </summary>
    class SoftwareSetupUserInfoStore : IUserInfoStore
    {
        IUserInfoStore _innerStore;
        EVTARA.FIT.FiberChek.Database.UserInfo _sharedUserInfo;

        public SoftwareSetupUserInfoStore(IUserInfoStore innerStore)
        {
            _innerStore = innerStore;
        }

        public UserInfo GetUserInfo()
        {
            // Only the first call reads the inner store. Every later caller gets and edits this
            // same object, which CommitChanges writes back.
            if (_sharedUserInfo == null)
            {
                _sharedUserInfo = _innerStore.GetUserInfo();
            }
            return _sharedUserInfo;
        }

        public void PutUserInfo(UserInfo userInfo)
        {
            // disabled: we'll always be putting when commit changes is called
        }

        public void CommitChanges()
        {
            // Nothing is written if GetUserInfo was never called.
            if (_sharedUserInfo != null)
            {
                _innerStore.PutUserInfo(_sharedUserInfo);
            }
        }
    }
}
