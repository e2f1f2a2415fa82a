/*
 * Presents a remote inspection module to local automation code through client-side wrappers. The
 * constructor binds three collection clients to the remote AvailableMicroscopes, AvailableProfiles
 * and AvailableCalibrations lists. Each client turns incoming remote items into MicroscopeWrapper,
 * ProfileWrapper or CalibrationWrapper objects. The constructor also subscribes to the remote
 * PropertyChangedRemote event. Selection getters look up the matching wrapper in those collections
 * and cache it until a change to that selection property arrives, and selection setters unwrap a
 * wrapper back to its remote instance before forwarding. Child control wrappers are built lazily
 * on first access, and Dispose unhooks the event and releases the collection clients and the live
 * image and test workflow wrappers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using System.Runtime.Remoting.Services;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// Members that are not forwarded across the remoting boundary (InspectedImageView,
    /// MultiFiberTestWorkflow, FiberInserted, MicroscopeButtonPressed) throw NotSupportedException
    /// instead.
    /// </summary>
    class InspectionModuleWrapper : Wrapper<IInspectionModule>, IInspectionModule
    {
        /// <summary>
        /// Mirrors the remote AvailableMicroscopes list; its Target holds MicroscopeWrapper items,
        /// which GetWrapper relies on when it casts them.
        /// </summary>
        private ReadOnlyObservableCollectionClient<IMicroscope> _micsClient;
        private ReadOnlyObservableCollectionClient<IProfile> _profsClient;
        private ReadOnlyObservableCollectionClient<ICalibration> _calsClient;
        /// <summary>
        /// Cached wrapper for the current selection; null means it has not been looked up yet or
        /// was cleared by remote_PropertyChanged, so the next SelectedMicroscope read queries the
        /// remote again.
        /// </summary>
        private IMicroscope _selectedMicWrapper = null;
        /// <summary>
        /// Same caching rule as _selectedMicWrapper, applied to the selected profile and the
        /// selected calibration.
        /// </summary>
        private IProfile _selectedProfWrapper = null;
        private ICalibration _selectedCalWrapper = null;
        /// <summary>
        /// Created lazily by the matching properties below and reused on every later access.
        /// </summary>
        private LiveImageControlsWrapper _liveImageControlsWrapper;
        private InspectedImageControlsWrapper _inspectedImageControlsWrapper;
        private TestWorkflowWrapper _testWorkflowWrapper;

        public InspectionModuleWrapper(IInspectionModule remote, IApplicationServer obsCollServerProvider)
            : base(remote)
        {
            _remote = remote;
            // The conversion lambda wraps each item received from the server, so every entry in
            // AvailableMicroscopes is a MicroscopeWrapper rather than the raw remote object.
            _micsClient = new ReadOnlyObservableCollectionClient<IMicroscope>((r) => new MicroscopeWrapper((IMicroscope)r));
            // Assigning Server loads the server's current items and starts listening for its
            // changes (see SetServer in ReadOnlyObservableCollectionClient).
            _micsClient.Server = obsCollServerProvider.GetCollectionServer<IMicroscope>(remote, "AvailableMicroscopes");


            _profsClient = new ReadOnlyObservableCollectionClient<IProfile>((r) => new ProfileWrapper((IProfile)r));
            _profsClient.Server = obsCollServerProvider.GetCollectionServer<IProfile>(remote, "AvailableProfiles");

            _calsClient = new ReadOnlyObservableCollectionClient<ICalibration>((r) => new CalibrationWrapper((ICalibration)r));
            _calsClient.Server = obsCollServerProvider.GetCollectionServer<ICalibration>(remote, "AvailableCalibrations");

            ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote += new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
        }

        public override void Dispose()
        {
            // After a successful pass _remote is null, so a repeated Dispose goes straight to
            // base.Dispose.
            if (_remote != null)
            {
                // A RemotingException from any step is swallowed; the remaining steps in the block
                // are then skipped and _remote stays set.
                try
                {
                    ((INotifyPropertyChangedRemote)_remote).PropertyChangedRemote -= new EventHandler<RemotePropertyChangedEventArgs>(remote_PropertyChanged);
                    // Each client disposes its locally created wrappers and its server, as
                    // ReadOnlyObservableCollectionClient.Dispose shows.
                    _micsClient.Dispose();
                    _profsClient.Dispose();
                    _calsClient.Dispose();
                    if (_liveImageControlsWrapper != null) _liveImageControlsWrapper.Dispose();
                    if (_testWorkflowWrapper != null) _testWorkflowWrapper.Dispose();
                    _remote = null;
                }
                catch (System.Runtime.Remoting.RemotingException) { }
            }
            // Runs whether or not the remote cleanup succeeded.
            base.Dispose();
        }

        /// <summary>
        /// Clears the cached wrapper for the three selection properties and re-raises every remote
        /// change locally, with this wrapper as the sender and the same property name.
        /// </summary>
        public void remote_PropertyChanged(object sender, RemotePropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Clearing the cache makes the next getter call resolve the newly selected remote
                // object to its wrapper.
                case "SelectedMicroscope":
                    _selectedMicWrapper = null;
                    break;
                case "SelectedProfile":
                    _selectedProfWrapper = null;
                    break;
                case "SelectedCalibration":
                    _selectedCalWrapper = null;
                    break;
            }
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        /// <summary>
        /// Finds the wrapper in AvailableMicroscopes whose RemoteInstance is the same reference as
        /// the given object; returns null for null input or when no mirrored item matches.
        /// </summary>
        private MicroscopeWrapper GetWrapper(IMicroscope remote)
        {
            if (remote == null) return null;
            return _micsClient.Target.Cast<MicroscopeWrapper>().FirstOrDefault(w => w.RemoteInstance == remote);
        }

        /// <summary>
        /// Same lookup as the microscope overload, run over the profile client.
        /// </summary>
        private ProfileWrapper GetWrapper(IProfile remote)
        {
            if (remote == null) return null;
            return _profsClient.Target.Cast<ProfileWrapper>().FirstOrDefault(w => w.RemoteInstance == remote);
        }

        /// <summary>
        /// Same lookup as the microscope overload, run over the calibration client.
        /// </summary>
        private CalibrationWrapper GetWrapper(ICalibration remote)
        {
            if (remote == null) return null;
            return _calsClient.Target.Cast<CalibrationWrapper>().FirstOrDefault(w => w.RemoteInstance == remote);
        }

        /// <summary>
        /// Returns the client's read-only view; its contents change as the remote collection raises
        /// change events.
        /// </summary>
        public ReadOnlyObservableCollection<IMicroscope> AvailableMicroscopes
        {
            get { return _micsClient.Target; }
        }

        public ReadOnlyObservableCollection<IProfile> AvailableProfiles
        {
            get { return _profsClient.Target; }
        }

        public ReadOnlyObservableCollection<ICalibration> AvailableCalibrations
        {
            get { return _calsClient.Target; }
        }

        /// <summary>
        /// Resolves the remote selection to the wrapper instance held in AvailableMicroscopes. When
        /// no wrapper matches, null is cached, which counts as not cached, so each read asks the
        /// remote again.
        /// </summary>
        public IMicroscope SelectedMicroscope
        {
            get
            {
                if (_selectedMicWrapper == null)
                    _selectedMicWrapper = GetWrapper(_remote.SelectedMicroscope);
                return _selectedMicWrapper;
            }
        }

        public IProfile SelectedProfile
        {
            get
            {
                if (_selectedProfWrapper == null)
                    _selectedProfWrapper = GetWrapper(_remote.SelectedProfile);
                return _selectedProfWrapper;
            }
        }

        public ICalibration SelectedCalibration
        {
            get
            {
                if (_selectedCalWrapper == null)
                    _selectedCalWrapper = GetWrapper(_remote.SelectedCalibration);
                return _selectedCalWrapper;
            }
        }

        /// <summary>
        /// Passes the microscope's FixedName, or null, to AutomationUtils.APICall; any exception
        /// from reading the name or from that call is discarded so the selection still goes ahead.
        /// </summary>
        public void SetSelectedMicroscope(IMicroscope microscope)
        {
            try
            {
                AutomationUtils.APICall(microscope != null ? microscope.FixedName : null);
            }
            catch { }
            // A wrapper is unwrapped to its remote instance before forwarding; any other object,
            // including null, is passed to the remote as it is.
            var wrapper = microscope as MicroscopeWrapper;
            if (wrapper != null)
                _remote.SetSelectedMicroscope(wrapper.RemoteInstance);
            else
                _remote.SetSelectedMicroscope(microscope);
        }

        /// <summary>
        /// Forwards the index unchanged, with no local range check.
        /// </summary>
        public void SetSelectedMicroscope(int index)
        {
            AutomationUtils.APICall(index);
            _remote.SetSelectedMicroscope(index);
        }

        /// <summary>
        /// Same pattern as SetSelectedMicroscope, but reports the profile's Name.
        /// </summary>
        public void SetSelectedProfile(IProfile profile)
        {
            try
            {
                AutomationUtils.APICall(profile != null ? profile.Name : null);
            }
            catch { }
            var wrapper = profile as ProfileWrapper;
            if (wrapper != null)
                _remote.SetSelectedProfile(wrapper.RemoteInstance);
            else
                _remote.SetSelectedProfile(profile);
        }

        public void SetSelectedProfile(int index)
        {
            AutomationUtils.APICall(index);
            _remote.SetSelectedProfile(index);
        }

        /// <summary>
        /// Same pattern as SetSelectedMicroscope, but reports the calibration's Name.
        /// </summary>
        public void SetSelectedCalibration(ICalibration calibration)
        {
            try
            {
                AutomationUtils.APICall(calibration != null ? calibration.Name : null);
            }
            catch { }
            var wrapper = calibration as CalibrationWrapper;
            if (wrapper != null)
                _remote.SetSelectedCalibration(wrapper.RemoteInstance);
            else
                _remote.SetSelectedCalibration(calibration);
        }

        public void SetSelectedCalibration(int index)
        {
            AutomationUtils.APICall(index);
            _remote.SetSelectedCalibration(index);
        }

        /// <summary>
        /// Calls AutomationUtils.APICallOnce rather than APICall before reading the remote flag;
        /// the other two Can* properties here do the same.
        /// </summary>
        public bool CanSetSelectedMicroscope
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetSelectedMicroscope;
            }
        }

        public bool CanSetSelectedProfile
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetSelectedProfile;
            }
        }

        public bool CanSetSelectedCalibration
        {
            get
            {
                AutomationUtils.APICallOnce();
                return _remote.CanSetSelectedCalibration;
            }
        }

        /// <summary>
        /// Built on first access around the remote controls object and kept so that Dispose can
        /// release it.
        /// </summary>
        public ILiveImageControls LiveImageControls
        {
            get
            {
                if (_liveImageControlsWrapper == null)
                    _liveImageControlsWrapper = new LiveImageControlsWrapper(_remote.LiveImageControls);
                return _liveImageControlsWrapper;
            }
        }

        /// <summary>
        /// Created lazily on first access, like LiveImageControls.
        /// </summary>
        public IInspectedImageControls InspectedImageControls
        {
            get
            {
                if (_inspectedImageControlsWrapper == null)
                    _inspectedImageControlsWrapper = new InspectedImageControlsWrapper(_remote.InspectedImageControls);
                return _inspectedImageControlsWrapper;
            }
        }

        public IZoomPanView InspectedImageView
        {
            get { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        /// <summary>
        /// Created lazily; Dispose releases it only if it was ever created.
        /// </summary>
        public ITestWorkflow TestWorkflow
        {
            get
            {
                if (_testWorkflowWrapper == null)
                    _testWorkflowWrapper = new TestWorkflowWrapper(_remote.TestWorkflow);
                return _testWorkflowWrapper;
            }
        }

        public IMultiFiberTestWorkflow MultiFiberTestWorkflow
        {
            get { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public event HandledEventHandler FiberInserted
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        public event EventHandler<MicroscopeButtonEventArgs> MicroscopeButtonPressed
        {
            add { throw new NotSupportedException("This member is not supported in a remote automation context."); }
            remove { throw new NotSupportedException("This member is not supported in a remote automation context."); }
        }

        /// <summary>
        /// Raised from remote_PropertyChanged; subscribers attach to this wrapper, not to the
        /// remote object.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
