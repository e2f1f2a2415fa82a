/*
 * Exposes the inspection setup (microscope, profile, calibration), image controls and test
 * workflows to automation clients through a by-reference remotable object. The selector's source
 * collections are mirrored into collections of automation wrappers, and the selector's current
 * choices flow one way into observable properties that raise both local and remote change
 * notifications. Set calls unwrap the wrapper and run the matching selector command, so the new
 * choice comes back through those bindings. Image controls, workflow wrappers and the zoom/pan
 * view are built lazily on first access and cached. Fiber-inserted and microscope-button events
 * from the event scope are re-raised as public events, and the subscribers' handled flag is copied
 * back.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Database;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    /// <summary>
    /// Inherits MarshalByRefObject so remoting clients call this instance by reference instead of
    /// receiving a copy.
    /// </summary>
    public class InspectionModuleImpl : MarshalByRefObject, IInspectionModule, INotifyPropertyChangedRemote
    {
        private readonly IThreadMarshaller _threadMarshaller;
        private readonly IUnityContainer _container;
        private readonly IMPCSelector _mpcSelector;
        private TestWorkflowImpl2 _testWorkflow;
        private MultiFiberTestWorkflowImpl2 _multiFiberWorkflow;
        private readonly IInspectionWorkflowManager _workflowMgr;
        private LiveImageControlsImpl _liveImageControls;
        private InspectedImageControlsImpl _inspectedImageControls;
        private IZoomPanView _inspectedImageView;
        /// <summary>
        /// Each binder exposes through Target a read-only collection produced from the selector's
        /// source collection by the conversion lambda given in the constructor; the GetWrapper
        /// lookups and the index overloads read these Target collections.
        /// </summary>
        private readonly ReadOnlyObservableCollectionBinder<Microscopes.IMicroscope, IMicroscope> _availableMics;
        private readonly ReadOnlyObservableCollectionBinder<Calibration, ICalibration> _availableCals;
        private readonly ReadOnlyObservableCollectionBinder<InspectionProfile, IProfile> _availableProfs;

        #region INotifyPropertyChanged / Remote
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<RemotePropertyChangedEventArgs> PropertyChangedRemote;
        /// <summary>
        /// Raises the local event directly, then the remote event through EventHelper.Raise, which
        /// takes the remote event field by reference.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (PropertyChangedRemote != null)
                EventHelper.Raise(ref PropertyChangedRemote, this, new RemotePropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged / Remote

        /// <summary>
        /// The collection binders are created before the property binders because the property
        /// binders' conversion lambdas find wrappers by searching the Available collections.
        /// </summary>
        public InspectionModuleImpl(IUnityContainer container)
        {
            _container = container;
            _mpcSelector = _container.Resolve<IMPCSelector>();
            _workflowMgr = _container.Resolve<IInspectionWorkflowManager>();

            _availableMics = new ReadOnlyObservableCollectionBinder<Microscopes.IMicroscope, IMicroscope>(_mpcSelector.AvailableMicroscopes,
                                    m => new MicroscopeImpl(m, container));
            _availableCals = new ReadOnlyObservableCollectionBinder<Calibration, ICalibration>(_mpcSelector.AvailableCalibrations,
                                    c => new CalibrationImpl(c));
            _availableProfs = new ReadOnlyObservableCollectionBinder<InspectionProfile, IProfile>(_mpcSelector.AvailableProfiles,
                                    p => new ProfileImpl(p));

            // marshal events to the UI (i.e. main) thread
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            // With no WPF Application (for example when hosted without one), no Dispatcher is
            // assigned to the binders.
            if (System.Windows.Application.Current != null)
            {
                var disp = System.Windows.Application.Current.Dispatcher;
                _availableMics.Dispatcher = disp;
                _availableCals.Dispatcher = disp;
                _availableProfs.Dispatcher = disp;
            }

            _microscopeProp = new ObservableProperty<IMicroscope>(this, "SelectedMicroscope", NotifyPropertyChanged);
            // One-way binding from the selector's SelectedMicroscope to _microscopeProp.Value; the
            // raw microscope is mapped to its wrapper, and if no wrapper matches, the exposed
            // value becomes null.
            var b = new PropertyBinder(_microscopeProp, "Value", _mpcSelector, "SelectedMicroscope",
                                    PropertyBinderMode.OneWay, null, src => GetWrapper((Microscopes.IMicroscope)src));
            // The binder is registered with this instance in KeepAliveRefs, because the local b is
            // reassigned just below and nothing else here keeps a reference to it.
            KeepAliveRefs.Add(this, b);
            _profileProp = new ObservableProperty<IProfile>(this, "SelectedProfile", NotifyPropertyChanged);
            b = new PropertyBinder(_profileProp, "Value", _mpcSelector, "SelectedProfile",
                                    PropertyBinderMode.OneWay, null, src => GetWrapper((InspectionProfile)src));
            KeepAliveRefs.Add(this, b);
            _calibrationProp = new ObservableProperty<ICalibration>(this, "SelectedCalibration", NotifyPropertyChanged);
            b = new PropertyBinder(_calibrationProp, "Value", _mpcSelector, "SelectedCalibration",
                                    PropertyBinderMode.OneWay, null, src => GetWrapper((Calibration)src));
            KeepAliveRefs.Add(this, b);

            // All three commands share one handler, which turns the command's Name into the
            // matching "Can..." property name.
            _mpcSelector.SetSelectedMicroscope.CanExecuteChanged += command_CanExecuteChanged;
            _mpcSelector.SetSelectedProfile.CanExecuteChanged += command_CanExecuteChanged;
            _mpcSelector.SetSelectedCalibration.CanExecuteChanged += command_CanExecuteChanged;

            // Both handlers subscribe with SubscriptionPrecedence.Last.
            var eventScope = _container.Resolve<IEventScope>();
            eventScope.GetEvent(EventIDs.Window.FiberInserted)
                .AddHandler(OnFiberInsertedEvent, SubscriptionPrecedence.Last);
            eventScope.GetEvent<ButtonEventArgs>(EventIDs.Window.MicroscopeButtonEvent)
                .AddHandler(OnMicroscopeButtonPressedEvent, SubscriptionPrecedence.Last);
        }

        /// <summary>
        /// Linear search that compares the wrapped Source by reference; every item is cast to
        /// MicroscopeImpl, which holds because the binder's factory creates only that type, and the
        /// result is null when nothing matches.
        /// </summary>
        private IMicroscope GetWrapper(Microscopes.IMicroscope microscope)
        {
            return AvailableMicroscopes.FirstOrDefault(m => ((MicroscopeImpl)m).Source == microscope);
        }

        private IProfile GetWrapper(InspectionProfile profile)
        {
            return AvailableProfiles.FirstOrDefault(p => ((ProfileImpl)p).Source == profile);
        }

        private ICalibration GetWrapper(Calibration calibration)
        {
            return AvailableCalibrations.FirstOrDefault(c => ((CalibrationImpl)c).Source == calibration);
        }

        /// <summary>
        /// For example, a sender named "SetSelectedProfile" raises a change for
        /// "CanSetSelectedProfile"; senders that are not ICATCommandBase, or that have any other
        /// name, are ignored.
        /// </summary>
        private void command_CanExecuteChanged(object sender, EventArgs e)
        {
            if (sender is ICATCommandBase)
            {
                var strName = ((ICATCommandBase)sender).Name;
                if (strName == "SetSelectedMicroscope" || strName == "SetSelectedProfile"
                    || strName == "SetSelectedCalibration")
                    NotifyPropertyChanged("Can" + ((ICATCommandBase)sender).Name);
            }
        }

        public ReadOnlyObservableCollection<IMicroscope> AvailableMicroscopes
        {
            get { return _availableMics.Target; }
        }

        public ReadOnlyObservableCollection<IProfile> AvailableProfiles
        {
            get { return _availableProfs.Target; }
        }

        public ReadOnlyObservableCollection<ICalibration> AvailableCalibrations
        {
            get { return _availableCals.Target; }
        }

        private readonly ObservableProperty<IMicroscope> _microscopeProp;
        /// <summary>
        /// Read-only here; it changes only when the selector's selection changes and the binder
        /// pushes the new wrapper.
        /// </summary>
        public IMicroscope SelectedMicroscope { get { return _microscopeProp.Value; } }

        private readonly ObservableProperty<IProfile> _profileProp;
        public IProfile SelectedProfile { get { return _profileProp.Value; } }

        private readonly ObservableProperty<ICalibration> _calibrationProp;
        public ICalibration SelectedCalibration { get { return _calibrationProp.Value; } }

        /// <summary>
        /// A null argument is passed to the command as null; otherwise the wrapper is unwrapped to
        /// its underlying microscope, and SelectedMicroscope is not set here directly.
        /// </summary>
        public void SetSelectedMicroscope(IMicroscope microscope)
        {
            AutomationUstats.RecordAPICall(new object[] { microscope == null ? null : microscope.FixedName });
            var m = microscope == null ? null : MiscUtils.Cast<MicroscopeImpl>(microscope).Source;
            _mpcSelector.SetSelectedMicroscope.ExecuteNow(m);
        }

        /// <summary>
        /// The index is checked against the current count before anything is recorded (with 3
        /// microscopes, index 3 throws). The call then goes on to the wrapper overload, which
        /// records a second API call.
        /// </summary>
        public void SetSelectedMicroscope(int index)
        {
            if (index < 0 || index >= AvailableMicroscopes.Count)
                throw new ArgumentOutOfRangeException("index");
            AutomationUstats.RecordAPICall(new object[] { index });
            SetSelectedMicroscope(AvailableMicroscopes[index]);
        }

        public void SetSelectedProfile(IProfile profile)
        {
            AutomationUstats.RecordAPICall(new object[] { profile==null ? null : profile.Name});
            var p = profile == null ? null : MiscUtils.Cast<ProfileImpl>(profile).Source;
            _mpcSelector.SetSelectedProfile.ExecuteNow(p);
        }

        public void SetSelectedProfile(int index)
        {
            if (index < 0 || index >= AvailableProfiles.Count)
                throw new ArgumentOutOfRangeException("index");
            AutomationUstats.RecordAPICall(new object[] { index });
            SetSelectedProfile(AvailableProfiles[index]);
        }

        public void SetSelectedCalibration(ICalibration calibration)
        {
            AutomationUstats.RecordAPICall(new object[] { calibration == null ? null : calibration.Name });
            var c = calibration == null ? null : MiscUtils.Cast<CalibrationImpl>(calibration).Source;
            _mpcSelector.SetSelectedCalibration.ExecuteNow(c);
        }

        public void SetSelectedCalibration(int index)
        {
            if (index < 0 || index >= AvailableCalibrations.Count)
                throw new ArgumentOutOfRangeException("index");
            AutomationUstats.RecordAPICall(new object[] { index });
            SetSelectedCalibration(AvailableCalibrations[index]);
        }

        /// <summary>
        /// Reads the command's CanExecute at call time; changes to it are announced through
        /// command_CanExecuteChanged.
        /// </summary>
        public bool CanSetSelectedMicroscope
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _mpcSelector.SetSelectedMicroscope.CanExecute;
            }
        }

        public bool CanSetSelectedProfile
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _mpcSelector.SetSelectedProfile.CanExecute;
            }
        }

        public bool CanSetSelectedCalibration
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                return _mpcSelector.SetSelectedCalibration.CanExecute;
            }
        }

        public ILiveImageControls LiveImageControls
        {
            get
            {
                // Built once: the microscope selector, live controls and focus metrics source are
                // resolved from the container only on the first access.
                if (_liveImageControls == null)
                {
                    var microscopeSelector = _container.Resolve<IMicroscopeSelector>();
                    var liveMicControls = _container.Resolve<ILiveMicroscopeControls>();
                    var focusMetricsSource = _container.Resolve<IFocusMetricsSource>();
                    _liveImageControls = new LiveImageControlsImpl(microscopeSelector, liveMicControls, focusMetricsSource);
                }
                return _liveImageControls;
            }
        }

        public IInspectedImageControls InspectedImageControls
        {
            get
            {
                if (_inspectedImageControls == null)
                {
                    // The first document model comes from the multi-fiber workflow when the
                    // selected workflow is an IJobWorkflow, and from the quick-test workflow
                    // otherwise; later changes arrive through the two PropertyChanged handlers,
                    // which act only when this field is non-null.
                    _inspectedImageControls = new InspectedImageControlsImpl();
                    // Create both workflow wrappers so their change handlers are subscribed.
                    var quickTestWorkflow = TestWorkflow;
                    var multiFiberWorkflow = MultiFiberTestWorkflow;
                    if (_workflowMgr.SelectedWorkflow is IJobWorkflow)
                        _inspectedImageControls.EndfaceDocumentModel
                            = MiscUtils.Cast<MultiFiberTestWorkflowImpl2>(MultiFiberTestWorkflow).Source.EndfaceDocumentModel;
                    else
                        _inspectedImageControls.EndfaceDocumentModel
                            = MiscUtils.Cast<TestWorkflowImpl2>(TestWorkflow).Source.EndfaceDocumentModel;
                }
                return _inspectedImageControls;
            }
        }

        public IZoomPanView InspectedImageView
        {
            get
            {
                AutomationUstats.RecordAPICallOnce();
                // Caches only a non-null result; when ResolveExisting returns null, the next
                // access tries again.
                return _inspectedImageView ?? (_inspectedImageView = _container.ResolveExisting<IZoomPanView>());
            }
        }

        public ITestWorkflow TestWorkflow
        {
            get
            {
                if (_testWorkflow == null)
                {
                    // Subscribes to the resolved quick-test workflow before building the wrapper;
                    // the handler compares the sender with _testWorkflow.Source, so only events
                    // from that instance count.
                    _container.Resolve<IQuickTestWorkflow>().PropertyChanged += realQuickTestWorkflow_PropertyChanged;
                    _testWorkflow = new TestWorkflowImpl2(_container);
                }
                return _testWorkflow;
            }
        }

        /// <summary>
        /// Copies the new endface document into the inspected-image controls only when those
        /// controls and the quick-test wrapper exist, its source is the selected workflow, and it
        /// raised the event; the unselected workflow therefore cannot replace the shown document.
        /// </summary>
        private void realQuickTestWorkflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EndfaceDocumentModel" && _inspectedImageControls != null && _testWorkflow != null
                && _testWorkflow.Source.IsSelected
                && sender == _testWorkflow.Source)
            {
                _inspectedImageControls.EndfaceDocumentModel = _testWorkflow.Source.EndfaceDocumentModel;
            }
        }

        /// <summary>
        /// Same rule as the quick-test handler, but for the multi-fiber wrapper and its job
        /// workflow source.
        /// </summary>
        private void realTestWorkflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EndfaceDocumentModel" && _inspectedImageControls != null &&
                _multiFiberWorkflow != null
                && _multiFiberWorkflow.Source.IsSelected
                && sender == _multiFiberWorkflow.Source)
            {
                _inspectedImageControls.EndfaceDocumentModel = _multiFiberWorkflow.Source.EndfaceDocumentModel;
            }
        }

        public IMultiFiberTestWorkflow MultiFiberTestWorkflow
        {
            get
            {
                if (_multiFiberWorkflow == null)
                {
                    // The resolved IJobWorkflow must be a JobWorkflow, because the subscription on
                    // the next line uses the result of the as-cast.
                    var trueRealReal = _container.Resolve<IJobWorkflow>() as JobWorkflow;
                    trueRealReal.PropertyChanged += realTestWorkflow_PropertyChanged;
                    _multiFiberWorkflow = new MultiFiberTestWorkflowImpl2(trueRealReal,
                                                                            _container.Resolve<IJobWorkflowManager>(),
                                                                            _container.Resolve<IUserInfoStore>());
                }
                return _multiFiberWorkflow;
            }
        }

        /* support for external events */

        public event HandledEventHandler FiberInserted;
        public event EventHandler<MicroscopeButtonEventArgs> MicroscopeButtonPressed;

        /// <summary>
        /// Runs only when FiberInserted has subscribers: each raise gets a new HandledEventArgs,
        /// and its Handled value is copied back to the originating event; with no subscribers,
        /// e.Handled stays unchanged.
        /// </summary>
        private void OnFiberInsertedEvent(CATEventArgs e)
        {
            if (FiberInserted != null)
            {
                var realArgs = new HandledEventArgs();
                FiberInserted(this, realArgs);
                e.Handled = realArgs.Handled;
            }
        }

        /// <summary>
        /// Copies the focus, capture and magnification button flags into the public args, and
        /// copies Handled back the same way as for fiber insertion.
        /// </summary>
        private void OnMicroscopeButtonPressedEvent(CATEventArgs<ButtonEventArgs> e)
        {
            if (MicroscopeButtonPressed != null)
            {
                var realArgs = new MicroscopeButtonEventArgs(e.Arg.FocusButtonPressed,
                                e.Arg.CaptureButtonPressed, e.Arg.MagnificationButtonPressed);
                MicroscopeButtonPressed(this, realArgs);
                e.Handled = realArgs.Handled;
            }
        }

    }
}
