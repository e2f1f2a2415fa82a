/*
 * Runs an OAuth implicit-grant sign-in inside an embedded browser and hands back the access token.
 * On load it builds an authorize URL with a fresh random state and navigates to it. Each later
 * navigation is inspected: pages under the configured base URL load normally, and a redirect to
 * the local callback address is parsed for a token whose state matches the one just generated.
 * Once a token is found, the navigation is cancelled and the window closes, so DoLogin, which
 * blocks in ShowDialog, returns it.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Navigation;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Zalronex;
using System.Web;

namespace EVTARA.FIT.FiberChek.UI.StrataSync
{
	/// <summary>
	/// Interaction logic for SSLoginDialog.xaml
	/// </summary>
	public partial class SSLoginDialog : CustomWindow
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(SSLoginDialog));

		private string _baseUrl;
		string _clientID;
		private string _accessToken;
		private static string _oauthState;


		public SSLoginDialog()
		{
			InitializeComponent();
			Loaded += this_Loaded;
			_browser.Navigated += browser_Navigated;
			_browser.Navigating += browser_Navigating;
			_baseUrl = StrataSyncConfig.BaseUrl;
			_clientID = StrataSyncConfig.ClientID;
		}

		/// <summary>
		/// Returns null when the window is closed before a callback carrying a valid token arrives.
		/// </summary>
		public string DoLogin()
		{
			ShowDialog();
			return _accessToken;
		}

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			_oauthState = CreateState();
			string loginUrl = string.Format("{0}/oauth/authorize?response_type=token&client_id={1}&state={2}&redirect_uri={3}",
				_baseUrl, _clientID, _oauthState, "https://localhost/fiberchekmobile/sslogin");
			_browser.Navigate(new Uri(loginUrl));
		}

		void browser_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			try
			{
				Logger.Debug("Navigating: {0}", StripFragment(e.Uri));
				// Pages on the sign-in server itself must load, so they are never checked for a
				// token.
				if (e.Uri.ToString().StartsWith(_baseUrl))
					return;
				_accessToken = GetAccessToken(e.Uri.ToString());
				if (!string.IsNullOrWhiteSpace(_accessToken))
				{
					// Cancelling keeps the browser from trying to load the local callback address
					// after the token has been read from it.
					e.Cancel = true;
					this.Close();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.ToString());
			}
		}

		private static string GetAccessToken(string uri)
		{
			if (!uri.StartsWith("https://localhost/fiberchekmobile/sslogin"))
				return null;

			int hpos = uri.IndexOf('#');
			// A URL ending in a bare '#' has an empty fragment, so it yields no token.
			if (hpos < 0 || hpos + 1 >= uri.Length)
				return null;

			var args = HttpUtility.ParseQueryString(uri.Substring(hpos + 1));
			string expectedState = _oauthState;
			if (string.IsNullOrEmpty(expectedState) || args.Get("state") != expectedState)
			{
				Logger.Warn("State parameter doesn't match, possibly because of cross-site attack.");
				return null;
			}
			return args.Get("access_token");
		}

		private static string CreateState()
		{
			byte[] bytes = new byte[32];
			using (var rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(bytes);
			}
			// 32 random bytes print as 95 characters such as "3F-A0-..."; dropping the dashes
			// leaves 64 hex digits.
			return BitConverter.ToString(bytes).Replace("-", "");
		}

		// the fragment may carry the access token, so it is kept out of the log
		private static string StripFragment(Uri uri)
		{
			if (uri == null)
				return null;
			string text = uri.ToString();
			int hpos = text.IndexOf('#');
			return hpos < 0 ? text : text.Substring(0, hpos);
		}

		void browser_Navigated(object sender, NavigationEventArgs e)
		{
			Logger.Debug("Navigated: {0}", StripFragment(e.Uri));
		}
	}
}
