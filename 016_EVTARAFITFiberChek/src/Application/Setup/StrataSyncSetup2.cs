/*
 * Setup page for StrataSync account and server settings. The server host is edited without its
 * https prefix: the constructor strips it from the stored setting, BaseUrl trims and validates
 * edits and keeps ServerType in step with known hosts, and CommitChanges adds https back and
 * pushes the host to the settings and API configuration only when it changed and is valid. Load
 * blocks once to fetch the logged-in user, Login commits pending edits before logging in, and
 * Logout clears the user on success. Validation errors reach the UI through IDataErrorInfo for the
 * BaseUrl field.
 */
using EVTARA.FIT.Zalronex;
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using System.ComponentModel;
using EVTARA.FIT.Applications.Setup;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class StrataSyncSetup2 : SetupGroup, IStrataSyncSetup2, IDataErrorInfo
    {
        private IStrataSync _ssSettings;
        private StrataSyncServerType _serverType;
        private string _baseUrl;
        /// <summary>
        /// Host as of the last commit; CommitChanges compares against it to decide whether anything
        /// needs saving.
        /// </summary>
        private string _baseUrlInit;
        private IStrataSyncManager2 _strataSyncMgr;
        private IStrataSyncUser _loggedInUser;
        private INotificationService _noteSvc;
        private IMessageBoxService _msgBoxSvc;
        /// <summary>
        /// Validation message for the current BaseUrl, or null when it parses as a URI; a non-null
        /// value blocks Login and CommitChanges.
        /// </summary>
        private string _error;

        public StrataSyncSetup2(IStrataSync ssSettings, IStrataSyncManager2 strataSyncMgr, INotificationService noteSvc, IMessageBoxService msgBoxSvc, IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base((LocalizedString)"StrataSync", eventSvc, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            _ssSettings = ssSettings;
            // Only an https prefix is removed, so a stored address with an http prefix stays as
            // is.
            _baseUrl = RemoveHttps(_ssSettings.BaseUrl);
            _baseUrlInit = _baseUrl;
            _serverType = _ssSettings.ServerType;
            _strataSyncMgr = strataSyncMgr;
            _noteSvc = noteSvc;
            _msgBoxSvc = msgBoxSvc;
            IsLoaded = false;
        }

        public override void Load()
        {
            // IsLoaded makes repeat calls do nothing, so the user is fetched once per instance
            // unless RefreshLoggedInUser is called.
            if (!IsLoaded)
            {
                IsLoading = true;

                // force this to block here so that the UI does not display while we are trying to authenticate.

                IStrataSyncUser user = null;
                PseudoWaitHandle.RunAndWait(() =>
                {
                    user = _strataSyncMgr.GetLoggedInUser();
                });
                LoggedInUser = user;

                IsLoading = false;
                IsLoaded = true;
            }
        }

        public StrataSyncServerType ServerType
        {
            get { return _serverType; }
            set
            {
                if (_serverType != value)
                {
                    _serverType = value;
                    // Choosing a known server rewrites BaseUrl to its host; Custom leaves the
                    // current host alone. The BaseUrl setter then derives the same type, so
                    // ServerType is not notified twice.
                    if (_serverType == StrataSyncServerType.Default)
                    {
                        BaseUrl = "stratasync.example";
                    }
                    else if (_serverType == StrataSyncServerType.Europe)
                    {
                        BaseUrl = "eu.stratasync.example";
                    }
                    NotifyPropertyChanged("ServerType");
                }
            }
        }

        public string BaseUrl
        {
            get { return _baseUrl; }
            set
            {
                if (_baseUrl != value)
                {
                    _baseUrl = value;
                    // A null host falls back to the default server host, so BaseUrl is never null
                    // after going through this setter.
                    if (_baseUrl == null)
                    {
                        _baseUrl = "stratasync.example";
                    }
                    else
                    {
                        _baseUrl = _baseUrl.Trim();
                    }

                    NotifyPropertyChanged("BaseUrl");

                    // Validation runs after the change notice and updates Error as its own
                    // notification; an invalid host still stays in _baseUrl.
                    ValidateBaseUrl();

                    // Typing one of the known hosts switches the type to Default or Europe, and
                    // any other host switches it to Custom.
                    StrataSyncServerType derived = DeriveServerType(_baseUrl);
                    if (derived != _serverType)
                    {
                        _serverType = derived;
                        NotifyPropertyChanged("ServerType");
                    }
                }
            }
        }

        public IStrataSyncManager2 StrataSyncMgr
        {
            get { return _strataSyncMgr; }
        }

        public IStrataSyncUser LoggedInUser
        {
            get { return _loggedInUser; }
            private set
            {
                if (_loggedInUser != value)
                {
                    _loggedInUser = value;
                    NotifyPropertyChanged("LoggedInUser");
                }
            }
        }

        public void RefreshLoggedInUser()
        {
            LoggedInUser = _strataSyncMgr.GetLoggedInUser();
        }

        /// <summary>
        /// Does nothing while the host is invalid. Pending host edits are committed first so the
        /// login goes to the server shown on screen.
        /// </summary>
        public void Login()
        {
            if (_error != null)
            {
                return;
            }

            CommitChanges();           
            
            LoginResult result = _strataSyncMgr.PerformLogin();
            // A network error only warns; the token check below still runs.
            if (result.NetworkError)
            {
                string message = EVTARA.FIT.DotNetCommons.LocalizationExtensions.Localize("LoginFailedNetworkError");
                _msgBoxSvc.Show(message, String.Empty, MessageBoxResponse.OK, MessageBoxType.Warning);
            }

            // The user is refreshed only when a non-empty access token comes back; otherwise
            // LoggedInUser keeps its old value.
            if (!MiscUtils.IsNullOrEmpty(result.AccessToken))
            {
                LoggedInUser = _strataSyncMgr.GetLoggedInUser();
            }            
        }

        /// <summary>
        /// LoggedInUser is cleared only when the manager reports a successful logout; otherwise it
        /// is kept and a warning is shown.
        /// </summary>
        public void Logout()
        {
            if (_strataSyncMgr.Logout())
            {
                LoggedInUser = null;
            }
            else
            {
                _msgBoxSvc.Show(EVTARA.FIT.DotNetCommons.LocalizationExtensions.Localize("Failed to log out!"), String.Empty, MessageBoxResponse.OK, MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// Posts the model as indented JSON in a text body, to the environment's QuoteServiceUrl
        /// setting or a built-in address when that is unset. It counts as sent only on HTTP 200
        /// with a body equal to success, ignoring case; any exception is logged and treated as
        /// failure. The busy notice is dismissed before the success or no-connection message is
        /// shown.
        /// </summary>
        public void SendAccountRequest( IQuoteRequestModel model )
        {
            string serializedQuote = JsonConvert.SerializeObject(model, Formatting.Indented);
            bool success = false;

            EVTARA.FIT.Applications.Notification busy = _noteSvc.PostBusyItem("StrataSyncSetup.RequestQuote");
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(FCProEnvironment.GetString("QuoteServiceUrl") ?? "http://quotes.example/cmdline?cmd=request-ss-quote");
                request.Method = "POST";
                request.ContentType = "text/plain; charset=utf-8";
                request.KeepAlive = false;
                // Timeout is in milliseconds, so the request waits up to ten seconds.
                request.Timeout = 10000;

                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(serializedQuote);
                }

                HttpWebResponse webResp = request.GetResponse() as HttpWebResponse;
                if (webResp != null)
                {
                    if (webResp.StatusCode == HttpStatusCode.OK)
                    {
                        using (StreamReader reader = new StreamReader(webResp.GetResponseStream()))
                        {
                            String sresponse = reader.ReadToEnd();
                            Console.WriteLine(sresponse);
                            success = MiscUtils.EqualsIgnoreCase(sresponse, "success");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception sending StrataSync quote request.", e);
            }

            busy.Dismiss();

            if (success)
                _msgBoxSvc.Show(LocalizationExtensions.Localize("Request successfully sent."));
            else
                _msgBoxSvc.Show(LocalizationExtensions.Localize("NoInternetConnectionError"), MessageBoxResponse.OK, MessageBoxType.Error);
        }

        /// <summary>
        /// Skipped while the host is invalid or unchanged since the last commit, so repeated
        /// commits during setup do not reconfigure the API. ServerType is saved only in this
        /// branch, together with the host.
        /// </summary>
        public override void CommitChanges()
        {
            // check to see if the base URL has been modified
            if (_error == null && _baseUrl != _baseUrlInit)
            {
                _ssSettings.BaseUrl = AddHttps(_baseUrl);
                StrataSyncConfig.BaseUrl = _ssSettings.BaseUrl;
                StrataSyncAPI.Configure();
                _baseUrlInit = _baseUrl;
                _ssSettings.ServerType = _serverType;
            }
        }        

        /// <summary>
        /// The host is checked with https added, since a bare host would not parse as an absolute
        /// URI.
        /// </summary>
        private void ValidateBaseUrl()
        {
            try
            {
                Uri uri = new Uri(AddHttps(_baseUrl));
                Error = null;
            }
            catch ( UriFormatException )
            {
                Error = LocalizationExtensions.Localize("URLFormatError", _baseUrl);
            }
        }

        /// <summary>
        /// Matches exact, case-sensitive strings: the default or Europe host, bare or with an http
        /// or https prefix. Anything else, including a trailing slash or other casing, is Custom.
        /// </summary>
        public static StrataSyncServerType DeriveServerType(string url)
        {
            switch ( url )
            {
                case "http://stratasync.example":
                case "https://stratasync.example":
                case "stratasync.example":
                    return StrataSyncServerType.Default;
                case "http://eu.stratasync.example":
                case "https://eu.stratasync.example":
                case "eu.stratasync.example":
                    return StrataSyncServerType.Europe;
                default:
                    return StrataSyncServerType.Custom;
            }
        }

        /// <summary>
        /// An http prefix is swapped for https by dropping its seven characters, a bare host gets
        /// https prepended, and an https address or null is returned unchanged.
        /// </summary>
        private static string AddHttps(string url)
        {
            // scheme may be
            // http://hostname, https://hostname, or
            // hostname  -- add https.
            if (url != null)
            {
                if (url.StartsWith("http://"))
                {
                    return "https://" + url.Substring(7);
                }

                if (!url.StartsWith("https://"))
                {
                    return "https://" + url;
                }
            }

            // safety net - move on
            return url;
        }

        /// <summary>
        /// Drops the eight characters of an https prefix; anything else, including an http prefix,
        /// is returned as is.
        /// </summary>
        private static string RemoveHttps(string url)
        {
            if (url != null && url.StartsWith("https://"))
            {
                return url.Substring(8);                
            }

            return url;
        }

        #region IDataErrorInfo Members
        /// <summary>
        /// Only the BaseUrl field reports the validation message; every other field reports no
        /// error.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get 
            { 
                if (columnName == "BaseUrl")
                {
                    return _error;
                }
                else
                {
                    return null;
                }
            }
        }

        public string Error
        {
            get { return _error; }
            private set
            {
                if (_error != value)
                {
                    _error = value;
                    NotifyPropertyChanged("Error");
                }
            }
        }
        #endregion
    }
}
