/*
 * Read-only identity of the user who is logged in to the sync service.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IStrataSyncUser
    {
        string TechId { get; }

        string AccountId { get; }

        string LoginName { get; }

        string FirstName { get; }

        string LastName { get; }
    }
}
