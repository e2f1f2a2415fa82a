/*
 * Stores one access token and hands it back later, so a login can be reused.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IAccessTokenStore
    {
        // For Token Reuse:
        string GetAccessToken();
        void PutAccessToken(string accessToken);
    }
}
