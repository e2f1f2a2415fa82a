/*
 * Presents a remote OPM module to local callers as an ordinary IOPMModule that raises standard
 * PropertyChanged events. The constructor builds two collection clients, one for each remote
 * collection, fed by servers from the supplied IApplicationServer, and subscribes to the remote's
 * PropertyChangedRemote event; Dispose undoes both. Callers see devices only as OPMDeviceWrapper
 * instances made by the device client. SelectedOPM maps the remote selection back onto one of
 * those same instances and caches the match until the remote reports a SelectedOPM change. Scalar
 * properties and commands pass straight through to the remote, most of them after an
 * AutomationUtils call.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.FiberChek.Automation.OPM;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// A client-side wrapper over the remote IOPMModule
    /// </summary>
    class OPMModuleWrapper : Wrapper<IOPMModule>, IOPMModule, INotifyPropertyChanged
    {
        /// <summary>
        /// Mirrors the remote AvailableOPMs collection; its factory wraps each remote device in an
        /// OPMDeviceWrapper, which GetWrapper depends on.
        /// </summary>
        ReadOnlyObservableCollectionClient<IOPMDevice> _opmsClient = null;
        /// <summary>
        /// Mirrors StoredWavelengths; the identity factory keeps the ints as they arrive.
        /// </summary>
        ReadOnlyObservableCollectionClient<int> _wavesClient = null;
        /// <summary>
        /// Cached wrapper for the current selection; null means it has not been looked up yet or
        /// remote_PropertyChanged has invalidated it.
        /// </summary>
        IOPMDevice _selecteOPMWrapper = null;

        public OPMModuleWrapper(IOPMModule remote, IApplicationServer obsCollServerProvider)
            : base(remote)
        {
            // Each client is created before its Server is assigned; the second argument of
            // GetCollectionServer matches the name of the IOPMModule property the client backs.
            _opmsClient = new ReadOnlyObservableCollectionClient<IOPMDevice>(
                r => new OPMDeviceWrapper(r));
            _opmsClient.Server = obsCollServerProvider.GetCollectionServer<IOPMDevice>(remote, "AvailableOPMs");

            _wavesClient = new ReadOnlyObservableCollectionClient<int>(
                r => r);
            _wavesClient.Server = obsCollServerProvider.GetCollectionServer<int>(remote, "StoredWavelengths");

            // wire up remote property-changed event:
            ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote +=
                new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
        }

        /// <summary>
        /// A second call finds _remote null and goes straight to base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (_remote != null)
            {
                // The unsubscribe, both client disposals and the clearing of _remote share one
                // try, so a RemotingException from an earlier step skips the later ones.
                try
                {
                    ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote -=
                        new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
                    _opmsClient.Dispose();
                    _wavesClient.Dispose();
                    _remote = null;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // ignore errors if disposing a remote that has already been disposed or is 
                    // currently disposing. No big deal.
                }
            }
            base.Dispose();
        }

        /// <summary>
        /// Forwards a remote property change as a standard PropertyChangedEventArgs with this
        /// wrapper as sender. The selection cache is cleared first, so a handler that reads
        /// SelectedOPM during the event gets the new selection rather than the stale wrapper.
        /// </summary>
        public void remote_PropertyChanged(object sender, RemotePropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedOPM")
                _selecteOPMWrapper = null;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        #region IOPMModule Members

        /// <summary>
        /// Finds the local wrapper whose RemoteInstance is the given remote device, comparing by
        /// reference. Returns null for a null input or when no wrapper in the client's collection
        /// matches; Cast throws if the collection holds anything other than an OPMDeviceWrapper.
        /// </summary>
        private OPMDeviceWrapper GetWrapper(IOPMDevice remote)
        {
            if (remote == null) return null;
            return _opmsClient.Target.Cast<OPMDeviceWrapper>()
                .FirstOrDefault(w => w.RemoteInstance == remote);
        }

        /// <summary>
        /// Served from the local collection client, so reading it makes neither a remote call nor
        /// an AutomationUtils call.
        /// </summary>
        public ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs
        {
            get
            {
                return _opmsClient.Target;
            }
        }

        public IOPMDevice SelectedOPM
        {
            get
            {
                // A null result from GetWrapper leaves the cache empty, so the lookup runs again
                // on each read until a match is found.
                if (_selecteOPMWrapper == null)
                {
                    _selecteOPMWrapper = GetWrapper(_remote.SelectedOPM);
                }
                return _selecteOPMWrapper;
            }
            set
            {
                // Callers normally hand back a wrapper taken from AvailableOPMs; it is unwrapped
                // so the remote receives its own object. Anything else, including null, is passed
                // on unchanged. The cache is not touched here; it is reset when the remote raises
                // its SelectedOPM change.
                OPMDeviceWrapper w = value as OPMDeviceWrapper;
                if (w != null)
                {
                    _remote.SelectedOPM = w.RemoteInstance;
                }
                else
                {
                    _remote.SelectedOPM = value;
                }
            }
        }

        public bool CanSetSelectedOPM
        {
            get
            {
                // Reads of state and capability flags go through APICallOnce. Setters and commands
                // use APICall and pass the new value where there is one.
                AutomationUtils.APICallOnce();
                return _remote.CanSetSelectedOPM;
            }
        }

        public double CurrentReading
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CurrentReading;
            }
        }

        public int CurrentFrequency
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CurrentFrequency;
            }
        }

        public OPMReadingValueType CurrentReadingType
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CurrentReadingType;
            }
        }

        public IFormattedOPMReading CurrentFormattedReading
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CurrentFormattedReading;
            }
        }

        public OPMPowerUnits Units
        {
            get
            {
                // Forwards without an AutomationUtils call, as do the Wavelength,
                // IsAutoWavelengthMode and ReadingInterval getters.
                return _remote.Units;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.Units = value;
            }
        }

        public bool CanSetUnits
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetUnits;
            }
        }

        public ReadOnlyObservableCollection<int> StoredWavelengths
        {
            get
            {
                // Like AvailableOPMs, this is read from the local client.
                return _wavesClient.Target;
            }
        }

        public int Wavelength
        {
            get
            {
                return _remote.Wavelength;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.Wavelength = value;
            }
        }

        public bool CanSetWavelength
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetWavelength;
            }
        }

        public bool IsAutoWavelengthMode
        {
            get
            {
                return _remote.IsAutoWavelengthMode;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.IsAutoWavelengthMode = value;
            }
        }

        public bool CanSetAutoWavelengthMode
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetAutoWavelengthMode;
            }
        }

        /// <summary>
        /// Commands call APICall with no argument and then forward; any exception from the remote
        /// reaches the caller directly.
        /// </summary>
        public void SetReference()
        {
            AutomationUtils.APICall();
            _remote.SetReference();
        }

        public bool CanSetReference
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetReference;
            }
        }

        public void LogCurrentReading(string optionalNotes)
        {
            AutomationUtils.APICall();
            _remote.LogCurrentReading(optionalNotes);
        }

        public bool CanLogCurrentReading
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanLogCurrentReading;
            }
        }

        public double ReadingInterval
        {
            get
            {
                return _remote.ReadingInterval;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.ReadingInterval = value;
            }
        }

        public void StartReadings()
        {
            AutomationUtils.APICall();
            _remote.StartReadings();
        }

        public void StopReadings()
        {
            AutomationUtils.APICall();
            _remote.StopReadings();
        }

        public bool CanStartReadings
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanStartReadings;
            }
        }

        public bool CanStopReadings
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanStopReadings;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised only from remote_PropertyChanged, with property names exactly as the remote sent
        /// them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

}
