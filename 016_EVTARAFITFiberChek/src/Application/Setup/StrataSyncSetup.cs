/*
 * Backs the StrataSync settings page: it loads the stored sync settings once, exposes them for
 * editing, lists the devices that can be synced and sends quote requests. Validation errors come
 * from the private SSInfoModel, which wraps the same settings object and forwards its change
 * notifications. The page's IDataErrorInfo members delegate to that model. CommitChanges writes
 * the settings object back to the store, and DoFinalClose detaches the model from it. SyncDevice
 * and RequestQuote set the application busy flag around blocking work run through
 * PseudoWaitHandle.RunAndWait.
 */
using Newtonsoft.Json;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class StrataSyncSetup : SetupGroup, IDataErrorInfo
    {
        private IStrataSyncInfoStore _strataSyncInfoStore;
        private IStrataSyncManager _ssManager;
        private IUserInfoStore _userInfoStore;
        /// <summary>
        /// The one settings object shared by StrataSyncInfo, the validation model and
        /// CommitChanges; edits through any of them land here.
        /// </summary>
        private StrataSyncInfo _ssInfo;
        private SSInfoModel _ssInfoModel;
        private IApplicationStatus _appStatus;
        private Func<IQuoteRequestView> _quoteRequestViewFunc;
        /// <summary>
        /// Backing list for SyncableDevices; it is cleared and refilled in place, so views bound to
        /// the read-only wrapper see each rebuild.
        /// </summary>
        private ObservableCollection<IStrataSyncDevice> _ssDevices;
        private IMessageBoxService _msgBoxSvc;

        public StrataSyncSetup(IStrataSyncInfoStore strataSyncInfoStore, IStrataSyncManager ssManager, IUserInfoStore userInfoStore,
            Func<IQuoteRequestView> quoteRequestViewFunc, IApplicationStatus appStatus, IEventScope eventSvc, ILoggerFactory loggerFactory, IMessageBoxService msgBoxSvc)
            : base((LocalizedString)"StrataSync", eventSvc, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            _strataSyncInfoStore = strataSyncInfoStore;
            _ssManager = ssManager;
            _userInfoStore = userInfoStore;
            // Settings are read from the store only once, here.
            _ssInfo = _strataSyncInfoStore.GetStrataSyncInfo();
            _ssInfoModel = new SSInfoModel(_ssInfo);
            _appStatus = appStatus;
            _quoteRequestViewFunc = quoteRequestViewFunc;
            _msgBoxSvc = msgBoxSvc;

            _ssDevices = new ObservableCollection<IStrataSyncDevice>();
            PopulateSSDevicesList();
            SyncableDevices = new ReadOnlyObservableCollection<IStrataSyncDevice>(_ssDevices);
        }

        private void PopulateSSDevicesList()
        {
            _ssDevices.Clear();
            // Each device from the manager is wrapped in a new StrataSyncDevice, so the wrappers
            // from an earlier call are replaced.
            foreach (StrataSyncDevice ssDevice in _ssManager.GetSyncableDevices().Select(d => new StrataSyncDevice(d)))
            {
                //Special case: take care of migration from legacy AutoSave version (pre 0.2 versions):
                //Before this feature the ssDevice.ImportDirPath was defaulting to ssDevice.BaseDirPath
                //but it will never change from there and there's no way for the user to set it to different from it.
                //To continue supporting the default behavior the 'Importing folder' emult to base dir but we don't
                //offer the ability for the user to change that (same as before this feature).
                if (!string.IsNullOrWhiteSpace(ssDevice.BaseDirPath))
                {
                    // An empty import folder takes the base folder.
                    if (string.IsNullOrWhiteSpace(ssDevice.ImportDirPath))
                    {
                        ssDevice.ImportDirPath = ssDevice.BaseDirPath;
                    }
                    // Both paths are lowercased and made absolute before the prefix test, so
                    // letter case and relative segments do not matter; GetFullPath resolves
                    // relative paths against the current directory and throws on an invalid path,
                    // which ends the method with the list partly filled.
                    string importDir = ssDevice.ImportDirPath.ToLowerInvariant();
					//Relative paths may contain double quotes which is illegate: let's address this by ensure we always have full paths
					importDir = System.IO.Path.GetFullPath(importDir);
                    string baseDir = ssDevice.BaseDirPath.ToLowerInvariant();
					//Relative paths may contain double quotes which is illegate: let's address this by ensure we always have full paths
					baseDir = System.IO.Path.GetFullPath(baseDir);
                    // E.g. base C:\Data with import c:\data\in matches, so the import folder
                    // becomes C:\Data, while D:\Import stays as set.
                    if (importDir.StartsWith(baseDir))
                    {
                        // The original-case base path is stored, not the lowercased one.
                        ssDevice.ImportDirPath = ssDevice.BaseDirPath;
                    }
                }

                // Devices with a blank base folder are added untouched.
                _ssDevices.Add(ssDevice);
            }
        }

        public IStrataSyncInfo StrataSyncInfo { get { return _ssInfo; } }

        public ReadOnlyObservableCollection<IStrataSyncDevice> SyncableDevices { get; private set; }
        /// <summary>
        /// Runs the manager's sync with the shared settings and the caller's status callback, then
        /// rebuilds the device list from the manager.
        /// </summary>
        public void SyncDevice(IStrataSyncDevice device, Action<SyncStatusEventArgs> callbacks)
        {
            _appStatus.IsBusy = true;
            PseudoWaitHandle.RunAndWait(() =>
            {
                _ssManager.SyncDevice(device, _ssInfo, callbacks);
            });

			PopulateSSDevicesList();
            _appStatus.IsBusy = false;
        }

        #region SetupGroup Implementation

        public override void CommitChanges()
        {
            // Saves the shared settings object, so edits made through the validation model are
            // included.
            _strataSyncInfoStore.PutStrataSyncInfo(_ssInfo);
        }

        public override void DoFinalClose(bool changesCommitted)
        {
            base.DoFinalClose(changesCommitted);
            // Detaches the model from the settings object's PropertyChanged event after the base
            // close.
            _ssInfoModel.Dispose();
        }

        #endregion
        #region IDataErrorInfo Members
        /// <summary>
        /// Both members delegate to the model, so errors recorded with SSInfoModel.SetError show on
        /// this page.
        /// </summary>
        string IDataErrorInfo.Error { get { return _ssInfoModel.Error; } }
        string IDataErrorInfo.this[string columnName] { get { return _ssInfoModel[columnName]; } }

        #endregion

        public void RequestQuote()
        {
            QuoteRequestModel model = new QuoteRequestModel();
            IQuoteRequestView quoteRequestView = _quoteRequestViewFunc();
            // Nothing is sent when the view returns false.
            if (quoteRequestView.Show(model))
            {
                // The quote model is sent as indented JSON in a text/plain body; StreamWriter's
                // default encoding is UTF-8, matching the header.
                string json = JsonConvert.SerializeObject(model, Newtonsoft.Json.Formatting.Indented);
                bool success = false;
                _appStatus.IsBusy = true;
                PseudoWaitHandle.RunAndWait(() =>
                {
                    try
                    {
                        // The URL comes from the QuoteServiceUrl setting, with a built-in fallback
                        // when it is null; the request gives up after 10 seconds.
                        var httpWebRequest = (HttpWebRequest)WebRequest.Create(FCProEnvironment.GetString("QuoteServiceUrl") ?? "http://quotes.example/cmdline?cmd=request-ss-quote");
                        httpWebRequest.Method = "POST";
                        httpWebRequest.ContentType = "text/plain; charset=utf-8";
                        httpWebRequest.KeepAlive = false;
                        httpWebRequest.Timeout = 10000;
                        // Disposing the writer and stream finishes the body before GetResponse is
                        // called.
                        using (var jsonStream = httpWebRequest.GetRequestStream())
                        {
                            using (var streamWriter = new System.IO.StreamWriter(jsonStream))
                            {
                                streamWriter.Write(json);
                            }
                        }
                        HttpWebResponse serverResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                        if (serverResponse != null && serverResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var responseStream = new System.IO.StreamReader(serverResponse.GetResponseStream()))
                            {
                                // Success needs status 200 and a body equal to success in any
                                // letter case; other statuses usually surface as a WebException
                                // from GetResponse and are caught below.
                                success = responseStream.ReadToEnd().EqualsIgnoreCase("success");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged and leaves success false, which leads to the
                        // no-connection message.
                        Logger.Error("Exception sending StrataSync quote request.", ex);
                    }
                });
                _appStatus.IsBusy = false;
                if (success)
                {
                    _msgBoxSvc.Show("Quote request successfully sent".Localize());
                }
                else
                {
                    _msgBoxSvc.Show("NoInternetConnectionError".Localize(), MessageBoxResponse.Ok, MessageBoxType.Failure);
                }
            }
        }

        /// <summary>
        /// Wraps the settings object for the editor: every property reads and writes through to it,
        /// and it adds a per-property error map for IDataErrorInfo.
        /// </summary>
        private class SSInfoModel : IStrataSyncInfo, INotifyPropertyChanged, IDataErrorInfo
        {
            private IStrataSyncInfo _source;
            private Dictionary<string, string> _errorMap;
            private bool _shouldValidateProxySettings;

            #region IStrataSyncInfo Members
            public bool HadSuccessfulSync
            {
                get { return _source.HadSuccessfulSync; }
                set { _source.HadSuccessfulSync = value; }
            }
            
            public string TenantCode
            {
                get { return _source.TenantCode; }
                set { _source.TenantCode = value; }
            }

            public string AutoSyncingInterval
            {
                get { return _source.AutoSyncingInterval; }
                set { _source.AutoSyncingInterval = value; }
            }

            public string ProxyServer { get { return _source.ProxyServer; } set { _source.ProxyServer = value; } }
            public string ProxyPort { get { return _source.ProxyPort; } set { _source.ProxyPort = value; } }
            public string ProxyUsername { get { return _source.ProxyUsername; } set { _source.ProxyUsername = value; } }
            public string ProxyPassword { get { return _source.ProxyPassword; } set { _source.ProxyPassword = value; } }
            /// <summary>
            /// Read-only here; its value comes from the source.
            /// </summary>
            public string ProxyUrl
            {
                get
                {
                    return _source.ProxyUrl;
                }
            }
            #endregion

            #region IStrataSyncInfoStore Members

            public string StrataSyncServer
            {
                get
                {
                    return _source.StrataSyncServer;
                }
                set
                {
                    _source.StrataSyncServer = value;
                }
            }
            public bool IsStrataSyncEnabled { get { return _source.IsStrataSyncEnabled; } set { _source.IsStrataSyncEnabled = value; } }
            #endregion

            public bool ShouldValidateProxySettings
            {
                get
                {
                    return _shouldValidateProxySettings;
                }
                set
                {
                    if (_shouldValidateProxySettings != value)
                    {
                        _shouldValidateProxySettings = value;
                    }
                }
            }
            public void ValidateProxySettings()
            {
            }

           /// <summary>
           /// Stores or clears the error for one property and raises PropertyChanged for it so
           /// bindings re-read the indexer; passing the error already stored does nothing, and null
           /// removes the entry.
           /// </summary>
           public void SetError(string propertyName, string error)
            {
                if (_errorMap.Get(propertyName) != error)
                {
                    if (error == null)
                        _errorMap.Remove(propertyName);
                    else
                        _errorMap[propertyName] = error;
                    NotifyPropertyChanged(propertyName);
                }
            }

            #region INotifyPropertyChanged Members
            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion

            #region Constructors
            public SSInfoModel(IStrataSyncInfo source)
            {
                _source = source;
                // Forwarding the source's change events lets bindings on this model refresh when
                // the settings change elsewhere; Dispose removes the handler.
                _source.PropertyChanged += source_PropertyChanged;
                _errorMap = new Dictionary<string, string>();
            }
            #endregion
            public void Dispose()
            {
                _source.PropertyChanged -= source_PropertyChanged;
            }

            void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                NotifyPropertyChanged(e.PropertyName);
            }

            #region IDataErrorInfo Members
            /// <summary>
            /// Returns one stored error, or null when there are none.
            /// </summary>
            public string Error { get { return _errorMap.Values.FirstOrDefault(); } }
            public string this[string columnName] { get { return _errorMap.Get(columnName); } }

            #endregion
        }
    }
}
