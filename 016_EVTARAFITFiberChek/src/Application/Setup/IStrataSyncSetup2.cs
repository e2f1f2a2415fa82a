/*
 * Setup group for a remote server account: a settable server type and base URL, the logged-in
 * user, methods to log in, log out and refresh that user, and one that sends an account request
 * built from a quote request model.
 */
using EVTARA.FIT.FiberChek.Profiles;
using NEW = EVTARA.FIT.FiberChek.NEW;
using strataSync = EVTARA.FIT.FiberChek.Application.StrataSync;

using cat = EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IStrataSyncSetup2 : EVTARA.FIT.Applications.Setup.ISetupGroup
	{
		/// <summary>
		/// Interface to the setup manager.
		/// </summary>
		strataSync.IStrataSyncManager2 StrataSyncMgr { get; }

		NEW.Settings.StrataSyncServerType ServerType { get; set; }

		string BaseUrl { get; set; }

		strataSync.IStrataSyncUser LoggedInUser { get; }

		void Login();

		void Logout();

		void RefreshLoggedInUser();

		void SendAccountRequest(strataSync.IQuoteRequestModel request);
	}
}
