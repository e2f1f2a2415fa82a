using EVTARA.FIT.FiberChek.Application.StrataSync;

namespace EVTARA.FIT.Zalronex
{
    /// <summary>
    /// The signed-in StrataSync user.
    /// </summary>
    public class TechnicianInfo : JsonObject, IStrataSyncUser
    {
        /// <summary>
        /// Filled from the users/me response and returned by GetLoggedInUser in SingleResult.
        /// </summary>
        public string TechId { get; set; }
        public string AccountId { get; set; }
        public string LoginName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
