namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Keeps an access token for the current Windows user: a file named after the store in the user's
    /// application data folder, encrypted for that user (DPAPI), so that the token outlives the program.
    /// </summary>
    public class WindowsAccessTokenStore : IAccessTokenStore
    {
        private readonly string _path;

        public WindowsAccessTokenStore(string storeName)
        {
            _path = Path.Combine(FCProEnvironment.AppDataDirectory, storeName + ".dat");
        }

        public string GetAccessToken()
        {
            if (!File.Exists(_path))
                return null;
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(_path), null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public void PutAccessToken(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                File.Delete(_path);
                return;
            }
            File.WriteAllBytes(_path, ProtectedData.Protect(Encoding.UTF8.GetBytes(accessToken), null, DataProtectionScope.CurrentUser));
        }
    }
}
