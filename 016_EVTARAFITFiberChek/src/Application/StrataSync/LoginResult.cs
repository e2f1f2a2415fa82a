namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// Outcome of a StrataSync login: the access token, or null with NetworkError telling why.
    /// </summary>
    public class LoginResult
    {
        public LoginResult(string accessToken, bool networkError)
        {
            AccessToken = accessToken;
            NetworkError = networkError;
        }

        public string AccessToken { get; private set; }
        public bool NetworkError { get; private set; }
    }
}
