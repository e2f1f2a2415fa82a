/*
 * Runs a login prompt and returns its LoginResult.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncLoginView
    {
        LoginResult DoLogin();
    }
}
