namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
	/// <summary>
	/// Server addresses and client registration values for the cloud asset service.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// This is the base URL (prefix) for the StrataSync server during PCMII testing
		/// </summary>
		public const string BaseUrl_Stage = @"https://stage.stratasync.example";
		/// <summary>
		/// Production server; API calls add APIPath to this.
		/// </summary>
		public const string BaseUrl_Production= @"https://stratasync.example";

		/// <summary>
		/// The Desktop Client ID and Secret are registered with StrataSync in a persistant
		/// manner and will not change.  (at least not without notice in advance).
		/// </summary>
		public const string ClientID_Stage = @"YOUR_STAGE_CLIENT_ID";
		/// <summary>
		/// Stage and production IDs and secrets must be used with the matching base URL.
		/// </summary>
		public const string ClientID_Production = @"YOUR_PRODUCTION_CLIENT_ID";

		public const string ClientSecret_Stage = @"YOUR_STAGE_CLIENT_SECRET";
		public const string ClientSecret_Production = @"YOUR_PRODUCTION_CLIENT_SECRET";
		/// <summary>
		/// This is the StrataSync API Path.  All client/server communications begin with this:
		/// </summary>
		public const string APIPath = @"/api/v1/";

		/// <summary>
		/// Sign-in redirects here; it must match the redirect address registered for the client.
		/// </summary>
		public const string LoginRedirectUrl = "https://localhost/fiberchekmobile/sslogin";
		/// <summary>
		/// Sent with the sign-in request; the redirect must return it unchanged.
		/// </summary>
		public const string LoginState = "aI2GuQovHUu7uMQX";
	}
}
