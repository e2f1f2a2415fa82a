/*
 * Keeps the list of discovered microscopes for one window, chooses which of them the window
 * drives, and exposes that microscope's video, focus metrics, magnification, auto-center, focus
 * motor and pan controls as commands. Each command's availability is recomputed by evaluators
 * whenever the selection changes. Discovery arrivals and removals are moved onto the dispatcher
 * thread, and display names are rebuilt from the whole list each time. A selection passes through
 * SetMicroscope: it detaches the old microscope, claims the new one in an owner map shared with
 * other windows, applies saved settings and notifies listeners. It then starts video and keeps a
 * busy notice up until the first frame arrives or five seconds pass. Frames from the selected
 * microscope update the focus metrics and are forwarded to video subscribers, together with
 * placeholder frames when there is no microscope or it is connected by Bluetooth.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.UnityExtensions;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Graphix;
using IMicroscope = EVTARA.FIT.FiberChek.Microscopes.IMicroscope;

namespace EVTARA.FIT.FiberChek.Application {
	/// <summary>
	/// The explicitly implemented interface members all read the same _selectedMicroscope and
	/// command fields, so every view of this selector reports the same selection.
	/// </summary>
	public class MicroscopeSelector : IMicroscopeSelector, ISelector<IMicroscope>, INotifyPropertyChanged, IMicroscopeDecorator, IVideoSource, ILiveMicroscopeControls, IFocusMetricsSource, ISetupProvider, IDisposable, IDeviceSetupCommandProvider {
		
		#region constructors and initialization
		
		//call from object submits
		protected MicroscopeSelector(IUnityContainer container, INotificationService noteSvc, IMessageBoxService msgBoxSvc, IEventScope eventScope, ILoggerFactory loggerFactory, ISelections selectionSettings, EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope microscopeSettings, IMicroscopeOwnerMap microscopeOwnerMap) {

			ReferenceCounter.AddReference( this );
			
			_container = container;
			_noteSvc = noteSvc;
			_msgBoxSvc = msgBoxSvc;
			_micOwnerMap = microscopeOwnerMap;
			
			Logger = loggerFactory.CreateLogger("MPCSelector");
			var propertyLogger = loggerFactory.CreateLogger("MPCSelector.ObservableProperty");
			var commandLogger = loggerFactory.CreateLogger("MPCSelector.Command");

			// The marshaller obtained here is what later decides whether discovery callbacks must
			// be re-posted to the dispatcher, and it also posts auto-focus error dialogs there.
			_threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

			// Only this writable collection is changed; consumers get the read-only wrapper, so
			// additions and removals happen only in the constructor and in OnMicroscopeArrived and
			// OnMicroscopeRemoved.
			_availableMicroscopes = new ObservableCollection<IMicroscope>();
			AvailableMicroscopes = new ReadOnlyObservableCollection<IMicroscope>(_availableMicroscopes);
			
			// One notifier for "SelectedMicroscope" serves as the trigger for most evaluators
			// below; SetMicroscope raises that name through _selectedMicProperty.NotifyChange once
			// the new selection is fully set up.
			var selectedMicChange = new PropertyChangeNotifier(this, "SelectedMicroscope");
			
			_magProperty = new ObservableProperty<MagnificationType?>(this, "Magnification", NotifyPropertyChanged, propertyLogger);
			var magEval = new PropertyEvaluator<MagnificationType?>();
			// Yields null when nothing is selected, when the microscope is not responding, or when
			// it is an SCFMicroscope with USB video disabled; a non-SCF microscope counts as
			// video-enabled. For example, an SCFMicroscope with IsUSBVideoEnabled false yields
			// null, and that null in turn disables SetMagnification.
			magEval.EvaluateFunction = () => {
				var scfMic = _selectedMicroscope as SCFMicroscope;
				if ((_selectedMicroscope != null) && (!_selectedMicroscope.IsNotResponding) && ( (scfMic != null) ? (scfMic.IsUSBVideoEnabled) : ( true ) ) )
					return _selectedMicroscope.Magnification;
				return null;
			};
			magEval.AddPropertyTrigger(selectedMicChange);
			// The nested path also re-evaluates when the selected microscope changes its own
			// Magnification, not only when the selection changes.
			magEval.AddPropertyTrigger(this, "SelectedMicroscope.Magnification");
			_magProperty.SetPropertyEvaluator(magEval);
			// Evaluated once now so the property holds a value before any trigger fires; the
			// SetMagnification evaluator below reads it.
			magEval.Evaluate();

			_isAutoCenterOnProperty = new ObservableProperty<bool?>(this, "IsAutoCenterOn", NotifyPropertyChanged, propertyLogger);
			var autoCenterEval = new PropertyEvaluator<bool?>();
			// Takes the same responding and video gating as magnification, and additionally
			// requires SupportsAutoCenter, High magnification and a fiber type other than MM or
			// MTP. For example, High magnification with an MM fiber yields null, which leaves
			// SetIsAutoCenterOn unable to execute.
			autoCenterEval.EvaluateFunction = () => {
				var scfMic = _selectedMicroscope as SCFMicroscope;
				if (_selectedMicroscope != null && (!_selectedMicroscope.IsNotResponding) && ((scfMic != null) ? (scfMic.IsUSBVideoEnabled) : ( true )) && _selectedMicroscope.SupportsAutoCenter &&
					_selectedMicroscope.Magnification == MagnificationType.High && _selectedMicroscope.FiberInfo.FiberType != FiberType.MM  && _selectedMicroscope.FiberInfo.FiberType != FiberType.MTP)
					return _selectedMicroscope.IsAutoCenterOn;
				return null;
			};
			autoCenterEval.AddPropertyTrigger(selectedMicChange);
			autoCenterEval.AddPropertyTrigger(this, "SelectedMicroscope.Magnification");
			autoCenterEval.AddPropertyTrigger(this, "SelectedMicroscope.FiberInfo");
			autoCenterEval.AddPropertyTrigger(this, "SelectedMicroscope.IsAutoCenterOn");
			_isAutoCenterOnProperty.SetPropertyEvaluator(autoCenterEval);
			autoCenterEval.Evaluate();

			_isLiveVideoProperty = new ObservableProperty<bool>(this, "IsLiveVideo", NotifyPropertyChanged, propertyLogger);

			_selectedMicProperty = new ObservableProperty<IMicroscope>(this, "SelectedMicroscope", NotifyPropertyChanged, propertyLogger);

			// SetMicroscope is the body of the selection command; the evaluator below lets it
			// execute only while at least one microscope is listed.
			_setMicroscopeCmd = new SelectionCommand<IMicroscope>(this, "SetSelectedMicroscope", SetMicroscope, commandLogger);

			// The bool parameter selects whether the microscope name saved in the selection
			// settings is preferred over the first free microscope.
			_selectNextAvailableMicCmd = new ParameterizedCATActionCommand<bool>(this, "SelectNextAvailableMicroscope", SelectNextAvailableMicroscopeImpl, commandLogger);

			_setupMicroscopeCmd = new CATActionCommand<IMicroscope>(this, "SetupMicroscope", SetupMicroscopeImpl, commandLogger);

			var setMicEval = new PropertyEvaluator<bool>();
			// Re-evaluated on AvailableMicroscopes.Count, so adding the first microscope or
			// removing the last one flips the command's availability.
			setMicEval.EvaluateFunction = () => (_availableMicroscopes.Count > 0);
			setMicEval.AddPropertyTrigger(this, "AvailableMicroscopes.Count");
			_setMicroscopeCmd.ConfigureCanExecuteStrategy(setMicEval);
			
			// These three commands (MoveFocusMotor here, PhysicalPanX and AutoPanX below) are
			// built without the command logger.
			_moveFocusMotorCmd = new CATActionCommand<int>(this, "MoveFocusMotor", MoveFocusMotorImpl);
			_runAutoFocusCmd = new CATActionCommand(this, "RunAutoFocus", RunAutoFocusImpl, commandLogger);
			_zoomInCmd = new CATActionCommand<double, double>(this, "ZoomIn", ZoomInImpl, commandLogger);
			_panCmd = new CATActionCommand<double, double>(this, "Pan", PanImpl, commandLogger);
			_setMagnificationCmd = new CATActionCommand<MagnificationType>(this, "SetMagnification", SetMagnificationImpl, commandLogger);
			_toggleMagnificationCmd = new CATActionCommand(this, "ToggleMagnification", ToggleMagnificationImpl, commandLogger);
			_setIsAutoCenterOnCmd = new CATActionCommand<bool>(this, "SetIsAutoCenterOn", SetIsAutoCenterOnImpl, commandLogger);
			_physicalPanXCmd = new CATActionCommand<int>(this, "PhysicalPanX", PhysicalPanXImpl);
			_autoPanXCmd = new CATActionCommand<int>(this, "AutoPanX", AutoPanXImpl);
			_chamferFocusCmd = new CATActionCommand(this, "ChamferFocus", ChamferFocusImpl, commandLogger);

			_currentFocus = new FocusValue();	

			var moveFocusMotorEval = new PropertyEvaluator<bool>();
			moveFocusMotorEval.EvaluateFunction = () => { return (_selectedMicroscope != null) && _selectedMicroscope.SupportsAutoFocus; };
			moveFocusMotorEval.AddPropertyTrigger(selectedMicChange);
			_moveFocusMotorCmd.ConfigureCanExecuteStrategy(moveFocusMotorEval);

			var runAutoFocusEval = new PropertyEvaluator<bool>();
			runAutoFocusEval.EvaluateFunction = () => { return (_selectedMicroscope != null) && _selectedMicroscope.SupportsAutoFocus; };
			runAutoFocusEval.AddPropertyTrigger(selectedMicChange);
			_runAutoFocusCmd.ConfigureCanExecuteStrategy(runAutoFocusEval);
			// The same evaluator also drives IsSupported, so the auto-focus control can be hidden,
			// and not only disabled, when the microscope cannot auto-focus.
			_runAutoFocusCmd.ConfigureIsSupportedStrategy(runAutoFocusEval);

			var zoomInEval = new PropertyEvaluator<bool>();
			zoomInEval.EvaluateFunction = () => { return _selectedMicroscope != null; };
			zoomInEval.AddPropertyTrigger(selectedMicChange);
			_zoomInCmd.ConfigureCanExecuteStrategy(zoomInEval);

			var panEval = new PropertyEvaluator<bool>();
			panEval.EvaluateFunction = () => { return _selectedMicroscope != null; };
			panEval.AddPropertyTrigger(selectedMicChange);
			_panCmd.ConfigureCanExecuteStrategy(panEval);

			var setMagnificationEval = new PropertyEvaluator<bool>();
			// Needs a selection, a non-null value from _magProperty (so the microscope is
			// responding and video-enabled) and SupportsMagnificationChange.
			setMagnificationEval.EvaluateFunction = () => {
				if (_selectedMicroscope != null)
					if (_magProperty.Value.HasValue)
						return _selectedMicroscope.SupportsMagnificationChange;
				return false;
			};
			setMagnificationEval.AddPropertyTrigger(selectedMicChange);
			setMagnificationEval.AddPropertyTrigger(_magProperty, "Value");
			_setMagnificationCmd.ConfigureCanExecuteStrategy(setMagnificationEval);
			// The same evaluator also feeds ToggleMagnification's CanExecute strategy, so the two
			// magnification commands always enable and disable together.
			setMagnificationEval.AddTarget(_toggleMagnificationCmd.CanExecuteStrategy);
			setMagnificationEval.Evaluate();

			var canEval = new PropertyEvaluator<bool>();
			canEval.EvaluateFunction = () => {
				// Follows _isAutoCenterOnProperty, so the command is usable only while every
				// condition of the auto-center evaluator above holds.
				return (_selectedMicroscope != null) && _isAutoCenterOnProperty.Value.HasValue;
			};
			canEval.AddPropertyTrigger(selectedMicChange);
			canEval.AddPropertyTrigger(_isAutoCenterOnProperty, "Value");
			_setIsAutoCenterOnCmd.ConfigureCanExecuteStrategy(canEval);

			var physicalPanXCmdEval = new PropertyEvaluator<bool>();
			// Reads _curSCFMic, which SetMicroscope assigns before raising the selection
			// notification; pan commands are available only for an SCFMicroscope of the Cobra
			// device family.
			physicalPanXCmdEval.EvaluateFunction = () => { return (_curSCFMic != null) && (_curSCFMic.DeviceFamily == DeviceFamily.Cobra); };
			physicalPanXCmdEval.AddPropertyTrigger(selectedMicChange);
			_physicalPanXCmd.ConfigureCanExecuteStrategy(physicalPanXCmdEval);
			_autoPanXCmd.ConfigureCanExecuteStrategy(physicalPanXCmdEval);

			var chamferFocusCmdEval = new PropertyEvaluator<bool>();
			// This evaluator is also used as the IsSupported strategy, so chamfer focus is offered
			// only for that one device type.
			chamferFocusCmdEval.EvaluateFunction = () => { return (_selectedMicroscope != null) && (_selectedMicroscope.DeviceType ==  SCFDeviceType.Orca_5b00 ); }; // we support only for ORCA
			chamferFocusCmdEval.AddPropertyTrigger(selectedMicChange);
			_chamferFocusCmd.ConfigureCanExecuteStrategy(chamferFocusCmdEval);
			_chamferFocusCmd.ConfigureIsSupportedStrategy(chamferFocusCmdEval);

			// These events are raised by this selector toward the rest of the window;
			// activate-window is only obtained for raising, not registered under this type.
			_micButtonsEvent = eventScope.Register<ButtonEventArgs>(GetType(), EventIDs.Window.MicroscopeButtonEvent);
			_fiberInsertedEvent = eventScope.Register(GetType(), EventIDs.Window.FiberInserted);
			_micAutoFocusEvent = eventScope.Register<AutoFocusEventArgs>(GetType(), EventIDs.Window.AutoFocusEvent);
			_activateWindowEvent = eventScope.GetRaisableEvent<object>(EventIDs.Application.ActivateWindow);
			_deviceSetupEvent = eventScope.Register<MicDeviceSetup>(GetType(), EventIDs.Window.DeviceSetupOpened);
			// The shutdown handler is attached on the root scope, while the window-closed handler
			// below is attached on this window's scope.
			eventScope.Root.GetEvent(EventIDs.Application.AppShutdownStarted).AddHandler(OnAppShutdownStarted);
			
			_selectionSettings = selectionSettings;
			_microscopeSettings = microscopeSettings;

			eventScope.GetEvent( EventIDs.Window.WindowClosed ).AddHandler( OnWindowClosed );
			// Starts unsignalled; SetMicroscope resets it before each wait, and the first video
			// frame sets it.
			_videoFrameWaitHandle = new ManualResetEvent( false );
		}

		// call from object factories - won't work when called from object submits
		public MicroscopeSelector(IMicroscopeDeviceDiscovery microscopeDiscovery, IUnityContainer container, INotificationService noteSvc, IMessageBoxService msgBoxSvc, IEventScope eventScope, ILoggerFactory loggerFactory, ISelections selectionSettings, EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope microscopeSettings, IMicroscopeOwnerMap micOwnerMap) :
			this(container, noteSvc, msgBoxSvc, eventScope, loggerFactory, selectionSettings, microscopeSettings, micOwnerMap) {
				
			// Copies the items discovery already knows about before subscribing, so microscopes
			// found earlier still appear in the list.
			_micDeviceDiscovery = microscopeDiscovery;
			
			// copy the devices which were discovered by the device manager factory
			foreach ( var mic in _micDeviceDiscovery.GetAvailableItems() ) {
				_availableMicroscopes.Add( mic );
			}

			// Names are assigned for the initial list before any arrival handler can run.
			SetDisplayNames();

			_micDeviceDiscovery.ItemArrived += discovery_ItemArrived;
			_micDeviceDiscovery.ItemRemoved += discovery_ItemRemoved;
		}
		
		/// <summary>
		/// in case Discovery or Retrival is executed in other threads
		/// it is essential to sync writing property in calling thread
		/// </summary>
		protected void discovery_ItemArrived( object sender, IMicroscope e ) {
			OnMicroscopeArrived( e );
		}

		protected void OnMicroscopeArrived( IMicroscope mic ) {

			// On a foreign thread the method re-posts itself to the dispatcher and returns; the
			// posted call then passes this check and falls through, so the collection changes only
			// on the dispatcher thread.
			if ( _threadMarshaller.IsInvokeRequired() ) {
				_threadMarshaller.DispatcherBeginInvoke( (Action<IMicroscope>)OnMicroscopeArrived, mic );
				return;
			}
			// Names are computed over the current list plus the arriving microscope before it is
			// added, so duplicate handling already includes the newcomer.
			SetDisplayNames( mic );	//prevent setting display names to unused microscopes
			_availableMicroscopes.Add( mic );
		}

		protected void discovery_ItemRemoved( object sender, IMicroscope e ) {
			OnMicroscopeRemoved( e );
		}
		
		protected void OnMicroscopeRemoved( IMicroscope mic ) {
			if ( _threadMarshaller.IsInvokeRequired() ) {
				_threadMarshaller.DispatcherBeginInvoke( (Action<IMicroscope>)OnMicroscopeRemoved, mic );
				return;
			}
			// The removed microscope may have been auto-focusing, so its busy notice is dismissed
			// here, because its DoneFocusing event will not arrive.
			_noteSvc.TryDismissItem( ref _autoFocusBusyItem);
			
			// While this field is set, SetMicroscope refuses to select the departing microscope,
			// which is still in the list until the Remove below; the field is cleared once removal
			// is done.
			_removedMic = mic;
			// The selected microscope is owned by this window, so the next-microscope search,
			// which skips owned microscopes, never picks it again. When the command cannot
			// execute, the implementation is called directly with false, ignoring the saved
			// microscope name; if nothing is free, the selection becomes null.
			if ( mic == SelectedMicroscope ) {
				if ( SelectNextAvailableMicroscope.CanExecute ) {
					SelectNextAvailableMicroscope.ExecuteNow();
				}
				else {
					SelectNextAvailableMicroscopeImpl( false );
				}
			}

			_availableMicroscopes.Remove( mic );
			// The remaining microscopes are renamed, because the removal can change how duplicates
			// are resolved.
			SetDisplayNames();
			_removedMic = null;
		}

		protected void SetDisplayNames() {
			SetDisplayNames( _availableMicroscopes );
		}
		
		protected void SetDisplayNames( IMicroscope arrivedMic ) {
			// name update is required in this case. 
			// it's being called just by one thread so has no internal syncronization
			SetDisplayNames( _availableMicroscopes.Concat( new []{ arrivedMic } ) );
		}
		
		private static void SetDisplayNames( IEnumerable<IMicroscope> availableMicroscopes ) {
			// One fixer spans the whole sequence, so duplicate short names are resolved against
			// each other; a fresh fixer on every call means names are rebuilt from scratch each
			// time.
			var fixer = new DuplicateNameFixer(2);

			foreach ( var mic in availableMicroscopes ) {
				mic.DisplayName = fixer.Fix( GetDisplayName( mic ) );
			}
		}
		
		//SCFMicroscope: ShortName != SSId. If SSId is not empty it should be used 
		private static string GetDisplayName(IMicroscope mic) {
			// A blank ShortName becomes "(unknown)", and a non-blank SSID on an SCFMicroscope
			// overrides either; for example, ShortName "" with SSID "X" gives "X".
			var displayName = (mic.ShortName.IsNullOrWhiteSpace()) ? "(unknown)" : mic.ShortName; //Use short name unless it's empty.
			var scfMic = mic as SCFMicroscope;
			if (scfMic != null && !scfMic.SSID.IsNullOrWhiteSpace())	//Is SCFMicroscope and is bluetooth connection.
			{
				displayName = scfMic.SSID;
			}
			return displayName;
		}
		
		#endregion
		
		#region Microscope Selection & related functionality
		protected IUnityContainer _container;
		
		protected ILogger Logger;
		protected ILogger _propertyLogger;
		protected ILogger _commandLogger;
		
		// for multithreaded property syncronization 
		protected IThreadMarshaller _threadMarshaller;
		
		protected IMicroscope _selectedMicroscope;
		public IMicroscope SelectedMicroscope {
			get { return _selectedMicroscope; }
		}

		protected ObservableProperty<IMicroscope> _selectedMicProperty;
		protected ObservableCollection<IMicroscope> _availableMicroscopes;
		
		protected SelectionCommand<IMicroscope> _setMicroscopeCmd;
		public ICATCommand<IMicroscope> SetSelectedMicroscope {
			get { return _setMicroscopeCmd; }
		}

		public ReadOnlyObservableCollection<IMicroscope> AvailableMicroscopes { get; private set; }

		protected CATActionCommand<IMicroscope> _setupMicroscopeCmd;
		public ICATCommand<IMicroscope> SetupMicroscope {
			get { return _setupMicroscopeCmd; }
		}
		
		//to prevent autoselection of microscopes already owned by other windows
		protected IMicroscopeOwnerMap _micOwnerMap;
		protected IMicroscopeOwnerMap MicOwnerMap {
			get { return _micOwnerMap; }
		}

		protected ParameterizedCATActionCommand<bool> _selectNextAvailableMicCmd;
		public IParameterizedCATCommand<bool> SelectNextAvailableMicroscope {
			get { return _selectNextAvailableMicCmd; }
		}
		
		protected SCFMicroscope _curSCFMic;
		
		public event EventHandler SelectedMicroscopeInitialized;

		protected IMicroscopeDeviceDiscovery _micDeviceDiscovery;

		/// <summary>
		/// Candidates are microscopes with no owner in the shared map, so microscopes held by other
		/// windows and this window's current selection are skipped. The query is lazy and is
		/// evaluated anew by each FirstOrDefault. Example: saved name "B", with A free and B owned
		/// by another window; B is filtered out, the first lookup returns null, and A is chosen.
		/// </summary>
		private void SelectNextAvailableMicroscopeImpl( bool considerSelectionSettings ) {

			var mocMap = MicOwnerMap;

			//first removing occupied microscopes from selection
			var candidates = _availableMicroscopes.Where( m => mocMap.GetOwner( m ) == null );

			IMicroscope microscope = null;
			if ( considerSelectionSettings ) {
				microscope = candidates.FirstOrDefault( m => m.FullName == _selectionSettings.Microscope );
			}
			if ( microscope == null ) {
				microscope = candidates.FirstOrDefault();
			}

			SetMicroscope( microscope );
		}

		private IMicroscope _removedMic = null; //used when microscope is unexpectedly removed, temporary flag

		//activates window if microscope is already owned by another window
		private void SetMicroscope( IMicroscope value ) {
			// Selecting the microscope that is already selected does nothing at all: video is not
			// restarted and no notification is raised.
			if ( _selectedMicroscope != value ) {
				if ( _removedMic != null && value == _removedMic ) {
					//this can happen to bluetooth microscopes
					return;
				}

				try {
					// Cleared first, so that any early return leaves the finally block free to
					// dismiss the busy notice.
					_waitingForVideoFrames = false;

					//for the USB microscopes the following action does nothing (so no need to call it twice) 
					//but for ANGIE allows to stop any previous ongoing AF process to give time to READY microscope
					//to the final stage after the Angie Focus <-> Live Video switch
					_noteSvc.TryDismissItem( ref _initMicBusyItem );
					_initMicBusyItem = _noteSvc.PostBusyItem("InitializingMicroscope");

					System.Windows.Forms.Application.DoEvents()	;	//notifies UI to be ready for updating

					// Shift focus away from current window
					if (value != null)
					{
						// Another "owns" microscope
						var newOwner = MicOwnerMap.GetOwner( value );
						if (newOwner != null)
						{
							if( newOwner != this ) {
								_activateWindowEvent.RaiseEvent(this, newOwner);
								return;
							}
						}
					}

					// Decides the magnification below: the first selection restores the preferred
					// live magnification, while any later switch forces Low.
					var firstMicSet = (_selectedMicroscope == null);

					// Clean up current selection if there is one
					if (_selectedMicroscope != null) {
						// The old microscope is detached before the field is reassigned, so it
						// stops feeding frames and events into this selector; clearing its owner
						// lets other windows select it.
						_selectedMicroscope.StopVideo();
						_selectedMicroscope.NewVideoFrame -= selectedMicroscope_NewVideoFrame;
						_selectedMicroscope.PropertyChanged -= selectedMicroscope_PropertyChanged;
						_selectedMicroscope.ButtonPressed -= selectedMicroscope_ButtonPressed;
						_selectedMicroscope.FiberInserted -= selectedMicroscope_FiberInserted;
						_selectedMicroscope.AutoFocusEvent -= selectedMicroscope_AutoFocusEvent;
						MicOwnerMap.SetOwner( _selectedMicroscope, null );
					}

					// The save button exists only on SCFMicroscope and is tracked through
					// _curSCFMic, so it must be unhooked before _curSCFMic is reassigned below.
					if (_curSCFMic != null)
						_curSCFMic.SaveButtonPressed -= selectedMicroscope_SaveButtonPressed;
					
					
					_selectedMicroscope = value; // Need to assign it even if it is null			
					// Updated silently; the change notification waits until handlers, settings and
					// placeholder frames are in place, so evaluators see a complete state.
					_selectedMicProperty.SetValueWithoutNotify( value );
					_curSCFMic = _selectedMicroscope as SCFMicroscope;
					
					// Set up new one if a new one has been set
					if (_selectedMicroscope != null) {
						_initMicBusyItem.Message = LocalizationExtensions.Localize("Initializing microscope...");
						var mic = _selectedMicroscope as SCFMicroscope;

						// Video is stopped before the handlers are attached, and started only at
						// the end, after the first-frame waiter has been queued.
						_selectedMicroscope.StopVideo();
						_selectedMicroscope.NewVideoFrame += selectedMicroscope_NewVideoFrame;
						_selectedMicroscope.PropertyChanged += selectedMicroscope_PropertyChanged;
						_selectedMicroscope.ButtonPressed += selectedMicroscope_ButtonPressed;
						_selectedMicroscope.FiberInserted += selectedMicroscope_FiberInserted;
						_selectedMicroscope.AutoFocusEvent += selectedMicroscope_AutoFocusEvent;
						// Claims the microscope for this window in the shared owner map, then
						// applies the saved auto-center preference to it.
						MicOwnerMap.SetOwner(_selectedMicroscope, this);
						_selectedMicroscope.IsAutoCenterOn = _microscopeSettings.IsAutoCenterOn;
						
						if (firstMicSet)
						{
							// On the first selection the preferred live magnification is applied
							// only to a non-SCF microscope or to an SCFMicroscope with USB video
							// enabled; otherwise the magnification is left unchanged.
							mic = _selectedMicroscope as SCFMicroscope;
							if (mic == null || mic.IsUSBVideoEnabled)
								_selectedMicroscope.Magnification = _selectionSettings.PreferredLiveMag;
						}
						else
							_selectedMicroscope.Magnification = MagnificationType.Low;

						// Update setup object
						_selectionSettings.Microscope = _selectedMicroscope.FullName;
					} else {
						// Update setup object
						_selectionSettings.Microscope = "";
					}

					if (_curSCFMic != null)
						_curSCFMic.SaveButtonPressed += selectedMicroscope_SaveButtonPressed;
					
					// With no microscope, video not running, or a Bluetooth connection, no frames
					// will supply metrics, so they are reset to zeros with an Invalid region.
					if (_selectedMicroscope == null || _selectedMicroscope.VideoState != VideoState.Running ||
						_selectedMicroscope.ConnectionType == ConnectionType.Bluetooth) {
						updateFocusMetrics(0, 0, FocusRegion.Invalid);
					}

					// Video subscribers receive a placeholder frame instead of live video in these
					// two cases.
					if (_newVideoFrameHandlers != null)
					{
						if (_selectedMicroscope == null)
							_newVideoFrameHandlers(SpecialFrames.NoMicroscope);
						else if (_selectedMicroscope.ConnectionType == ConnectionType.Bluetooth)
							_newVideoFrameHandlers(SpecialFrames.Bluetooth);
					}

					// The deferred notification is raised now; it re-evaluates every command and
					// property that is triggered by the selection.
					_selectedMicProperty.NotifyChange();

					// Wait for consumer back-end to get called.
					PseudoWaitHandle.RunAndWait( () =>
					{
						OnSetSelectedMicroscopeComplete();
						if( SelectedMicroscopeInitialized != null )
							SelectedMicroscopeInitialized( this, EventArgs.Empty );
					} );

					if (_selectedMicroscope != null)
					{
						// The order matters: reset, set the flag, queue the waiter, then start
						// video. A frame that arrives immediately after StartVideo then already
						// sees the flag and signals the handle.
						_videoFrameWaitHandle.Reset();
						_waitingForVideoFrames = true;
						ThreadPoolHelper.Enqueue(WaitForVideoFrame);

						_selectedMicroscope.StartVideo();
					}
				}
				finally
				{
					// While frames are awaited, the busy notice stays up and WaitForVideoFrame
					// dismisses it later; on every other path it is dismissed here.
					if (!_waitingForVideoFrames)
						_noteSvc.TryDismissItem(ref _initMicBusyItem);
				}
			}
		}
		
		protected virtual void OnSetSelectedMicroscopeComplete() { }

		private bool _waitingForVideoFrames;
		private ManualResetEvent _videoFrameWaitHandle;
		private void WaitForVideoFrame()
		{
			// Runs on a thread-pool thread and returns when the first frame sets the handle or
			// after 5000 ms, whichever comes first; in both cases the busy notice is then removed.
			_videoFrameWaitHandle.WaitOne(5 * 1000);		//Wait up to 5 seconds for first video frame.

			_waitingForVideoFrames = false;
			_noteSvc.TryDismissItem(ref _initMicBusyItem);
		}

		protected virtual void OnWindowClosed(CATEventArgs e) {

			// The microscope is released only while other windows remain open; when none remain,
			// it stays attached and the shutdown handler stops it.
			if ( _selectedMicroscope != null && _container.Resolve<IApplicationModel>().Windows.Count != 0 ) {
				// Other windows remain open, so release the microscope from this window:
				// clean up all events and other adhesions from Microscope
				// that should normally be handled in SetMicroscope function.
				_selectedMicroscope.StopVideo();
				_selectedMicroscope.NewVideoFrame -= selectedMicroscope_NewVideoFrame;
				_selectedMicroscope.PropertyChanged -= selectedMicroscope_PropertyChanged;
				_selectedMicroscope.ButtonPressed -= selectedMicroscope_ButtonPressed;
				_selectedMicroscope.FiberInserted -= selectedMicroscope_FiberInserted;
				_selectedMicroscope.AutoFocusEvent -= selectedMicroscope_AutoFocusEvent;
				MicOwnerMap.SetOwner(_selectedMicroscope, null);
				_selectedMicroscope = null;
			}
		}
		#endregion
		
		#region Microscope Control
		protected ObservableProperty<MagnificationType?> _magProperty;
		protected ObservableProperty<bool?> _isAutoCenterOnProperty;
		protected ObservableProperty<bool> _isLiveVideoProperty;
		
		/// <summary>
		/// When true, the handler below drops every auto-focus event, including the ones that
		/// report errors.
		/// </summary>
		internal bool IgnoreAutoFocusEvents {
			get { return _ignoreAutoFocusEvents; }
			set { _ignoreAutoFocusEvents = value; }
		}
		protected bool _ignoreAutoFocusEvents;
		/// <summary>
		/// When focusing, do light notif; when DoneFocusing, show some msg near microscope.
		/// </summary>
		void selectedMicroscope_AutoFocusEvent(object sender, AutoFocusEventArgs e) {

			if (_ignoreAutoFocusEvents)
				return;

			// Focusing posts a busy notice and DoneFocusing removes it; only these two event types
			// are forwarded to the window's auto-focus event.
			if (e.EventType == AutoFocusEventType.Focusing || e.EventType == AutoFocusEventType.DoneFocusing)
			{
				if (e.EventType == AutoFocusEventType.Focusing)
					_autoFocusBusyItem = _noteSvc.PostBusyItem("AutoFocusRunning");
				else if (e.EventType == AutoFocusEventType.DoneFocusing)
					_noteSvc.TryDismissItem(ref _autoFocusBusyItem);

				_micAutoFocusEvent.RaiseEvent(new CATEventArgs<AutoFocusEventArgs>(this, e));
			}

			//If there is an error then show the user an error message.
			if (e.ErrorCode != ErrorCode.NoError)
			{
				//Don't want to show the message more then once in 2 seconds. - FCPro-768

				if ((DateTime.Now - _lastAFErrorTime).TotalSeconds > 2)
				{
					_lastAFErrorTime = DateTime.Now;

					// The event may arrive off the dispatcher thread, so the dialog is posted
					// there.
					_threadMarshaller.DispatcherBeginInvoke((Action)(() =>
					{
						_msgBoxSvc.Show(e.ErrorCode.Localize(), MessageBoxResponse.OkOnly, MessageBoxType.Critical);
					}));
				}
			}
		}
		
		protected virtual void OnMicroscopePropertyChanged( string propertyName ) {
			
			// A magnification change is saved as the preferred live magnification only while video
			// is live. A switch to Bluetooth clears the focus metrics and sends the Bluetooth
			// placeholder frame, as SetMicroscope does.
			switch ( propertyName ) {
				case "Magnification":
				   if ( (_selectedMicroscope != null) && _selectedMicroscope.IsLiveVideo )
							_selectionSettings.PreferredLiveMag = _selectedMicroscope.Magnification;
					break;
				case "ConnectionType":
					if (_selectedMicroscope != null && _selectedMicroscope.ConnectionType == ConnectionType.Bluetooth)
					{
						updateFocusMetrics(0, 0, FocusRegion.Invalid);
						if (_newVideoFrameHandlers != null)
							_newVideoFrameHandlers(SpecialFrames.Bluetooth);
					}
					break;
				default:
					break;
			}
		}
		#endregion

		#region ISetupProvider Members
		
		/// <summary>
		/// A new MicroscopeSetup child is added on every call, but only while the inspection module
		/// is registered.
		/// </summary>
		public void ProvideSetup( ISetupGroup setupGroup ) {
			// First check if we have inspection module available and if not dont change the setup object tree.
			var moduleRegistry = _container.Resolve<IModuleRegistry>();
			if ( moduleRegistry.AvailableModules.Contains( typeof(IInspectionModule) ) ) {
				var microscopeSetup = new MicroscopeSetup(_container.Resolve<IEventScope>(), _container.Resolve<ILoggerFactory>(), _container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope>());
				setupGroup.AddChild( microscopeSetup );
			}
		}
		#endregion

		#region IFocusMetricsSource Members

		public event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

		/// <summary>
		/// Backed by _currentFocus; PropertyChanged is raised only when the value actually differs.
		/// </summary>
		public double CurrentFocusQuality {
			get { return _currentFocus.Focus; }
			protected set {
				if (_currentFocus.Focus != value) {
					_currentFocus.Focus = value;
					NotifyPropertyChanged("CurrentFocusQuality");
				}
			}
		}

		public double CurrentFocusQualityMax {
			get { return _currentFocus.FocusHW; }
			protected set {
				if (_currentFocus.FocusHW != value) {
					_currentFocus.FocusHW = value;
					NotifyPropertyChanged("CurrentFocusQualityMax");
				}
			}
		}
		
		protected FocusRegion _currentFocusRegion = FocusRegion.Invalid;
		public FocusRegion CurrentFocusRegion {
			get { return _currentFocusRegion; }
			protected set {
				if (_currentFocusRegion != value) {
					_currentFocusRegion = value;
					NotifyPropertyChanged("CurrentFocusRegion");
				}
			}
		}
		
		/// <summary>
		/// NewFocusMetrics is raised before the properties are updated, so its handlers still read
		/// the old Current* values. Each setter then notifies only for the field it changed.
		/// Calling with (0, 0, Invalid) twice in a row does nothing the second time.
		/// </summary>
		private void updateFocusMetrics(double focusQuality, double focusQualityMax, FocusRegion region)
		{			
			if (CurrentFocusQuality != focusQuality ||
				CurrentFocusQualityMax != focusQualityMax ||
				CurrentFocusRegion != region)
			{
				if (NewFocusMetrics != null)
					NewFocusMetrics( this, new FocusMetricsEventArgs( focusQuality, focusQualityMax, region ) );

				CurrentFocusQuality = focusQuality;
				CurrentFocusQualityMax = focusQualityMax;
				CurrentFocusRegion = region;
			}
		}
		
		#endregion

		public void Dispose() {
		}
		
		/// <summary>
		/// Device Setup is not a KeypadApplicationSetup so it will open in a new window; as a result,
		/// we need to be able to notify the KeypadMgr when it is opened an closed in order to adjust
		/// the keypad-handling state accordingly.
		/// </summary>
		protected bool _isDeviceSetupOpen = false;

		#region Microscope Device Setup

		/// <summary>
		/// Acts only for a listed SCFMicroscope and ignores anything else. The setup object is
		/// resolved from the container with this microscope injected as its SCFMicroscope
		/// dependency, then published through the device-setup event.
		/// </summary>
		protected void SetupMicroscopeImpl( IMicroscope microscope ) {
			if ( _availableMicroscopes.Contains( microscope ) && (microscope is SCFMicroscope) ) {
				var mds = _container.Resolve<MicDeviceSetup>( new DependencyOverride<SCFMicroscope>( microscope ) );
				// make the event-args using the setup-object
				var ea = new CATEventArgs<MicDeviceSetup>( this, mds );

				_deviceSetupEvent.RaiseEvent( ea );

				_isDeviceSetupOpen = true;
			}
		}

		#region IDeviceSetupCommandProvider
		/// <summary>
		/// Produces one setup command per listed microscope. When an IOrcaDeviceMap can be
		/// resolved, microscopes for which it finds a physical device are excluded, and SCF
		/// microscopes that are not responding are skipped. Each wrapper binds the SetupMicroscope
		/// command to one microscope and its display name.
		/// </summary>
		public IEnumerable<ICATCommand> GetSetupCommands() {

			var list = new List<ICATCommand>();

			IEnumerable<IMicroscope> availableMicroscopes = AvailableMicroscopes;

			var deviceMap = _container.TryResolve<IOrcaDeviceMap>();

			if ( deviceMap != null ) {
				availableMicroscopes = AvailableMicroscopes.Where( m => deviceMap.TryFindPhysicalDevice( m ) == null );
			}

			foreach ( var m in availableMicroscopes ) {
				
				if ( !(m is SCFMicroscope) || !m.Cast<SCFMicroscope>().IsNotResponding ) {
					list.Add( new DeviceSetupCommandWrapper<IMicroscope>( SetupMicroscope, m, m.DisplayName) );
				}
			}
			return list;
		}
		#endregion
		#endregion

		#region ILiveMicroscopeControls Members
		/// <summary>
		/// Gives decorator users the selected microscope itself, or null when nothing is selected.
		/// </summary>
		IMicroscope IMicroscopeDecorator.Microscope {
			get { return _selectedMicroscope; }
		}

		event PropertyChangedEventHandler IMicroscopeDecorator.MicroscopePropertyChanged {
			add { _micPropertyChangedEvent += value; }
			remove { _micPropertyChangedEvent -= value; }
		}

		private PropertyChangedEventHandler _micPropertyChangedEvent;
		/// <summary>
		/// The internal hook runs first, then decorator subscribers receive the original arguments
		/// with this selector as sender.
		/// </summary>
		private void selectedMicroscope_PropertyChanged(object sender, PropertyChangedEventArgs e) {			
			OnMicroscopePropertyChanged(e.PropertyName);

			if (_micPropertyChangedEvent != null)
				_micPropertyChangedEvent(this, e);
		}

		/// <summary>
		/// A multicast delegate behind explicit event accessors; it is invoked with real frames and
		/// with the special placeholder frames.
		/// </summary>
		private Action<IVideoFrameData> _newVideoFrameHandlers;
		event Action<IVideoFrameData> IVideoSource.NewVideoFrame
		{
			add { _newVideoFrameHandlers += value; }
			remove { _newVideoFrameHandlers -= value; }
		}

		private void selectedMicroscope_NewVideoFrame( MicroscopeFrameData image ) {
			
			// Focus metrics are updated from every frame, whether or not anyone subscribes to
			// video.
			updateFocusMetrics(image.Metadata.FocusQuality, image.Metadata.FocusHighWaterMark, image.Metadata.FocusRegion);
			
			// Publish video frame
			if (_newVideoFrameHandlers != null)
			{
				// The count is raised around dispatch so the buffer survives the handlers; a
				// handler that keeps the frame adds its own reference. For example, starting from
				// 0, a keeping handler takes it to 2, and after the decrement 1 remains, so
				// nothing is released. With no keeper it returns to 0 and the pooled bytes are
				// released.
				++image.ReferenceCount;
				_newVideoFrameHandlers( image );
				--image.ReferenceCount;	//Always remove reference after new video frame is done.
				if (image.ReferenceCount == 0)
					ByteArrayPool.Release(image.ImageBytes);
			}
			// The first frame after a selection releases the waiter, which then dismisses the busy
			// notice.
			if (_waitingForVideoFrames)
			{
				_waitingForVideoFrames = false;
				_videoFrameWaitHandle.Set();
			}
		}

		ICATCommand<int> ILiveMicroscopeControls.MoveFocusMotor {
			get { return _moveFocusMotorCmd; }
		}
		protected CATActionCommand<int> _moveFocusMotorCmd;
		private void MoveFocusMotorImpl(int steps)
		{
			// Command availability is gated separately; the null-conditional call keeps this a
			// no-op if the selection has gone.
			_selectedMicroscope?.MoveFocusMotor(steps);
		}
		
		ICATCommand ILiveMicroscopeControls.RunAutoFocus {
			get { return _runAutoFocusCmd; }
		}
		protected CATActionCommand _runAutoFocusCmd;
		private DateTime _lastAFErrorTime = DateTime.MinValue; 
		private void RunAutoFocusImpl()
		{
			// Re-checks support, because the focus-button handler calls Execute on this command
			// directly.
			if (_selectedMicroscope != null && _selectedMicroscope.SupportsAutoFocus)
					_selectedMicroscope.RunAutoFocus();
		}
		
		ICATCommand<double, double> ILiveMicroscopeControls.SetViewCenter {
			get { return _zoomInCmd; }
		}
		ICATCommand<double, double> ILiveMicroscopeControls.PanViewCenter {
			get { return _panCmd; }
		}
		protected CATActionCommand<double, double> _zoomInCmd;
		protected CATActionCommand<double, double> _panCmd;
		private void PanImpl(double x, double y) {
			if (_selectedMicroscope != null)
				_selectedMicroscope.PanViewCenter(x, y);
		}
		private void ZoomInImpl(double x, double y) {
			if (_selectedMicroscope != null)
				_selectedMicroscope.SetViewCenter(x, y);
		}
		
		void selectedMicroscope_FiberInserted(object sender, EventArgs e) {
			var ea = new CATEventArgs(this);
			_fiberInsertedEvent.RaiseEvent(ea);
		}

		protected IRaisableEvent<ButtonEventArgs> _micButtonsEvent;
		/// <summary>
		/// Subscribers see the button first; auto-focus runs only if none of them marked the event
		/// Handled and the focus button was pressed.
		/// </summary>
		void selectedMicroscope_ButtonPressed( object sender, ButtonEventArgs e ) {
			var ea = new CATEventArgs<ButtonEventArgs>( this, e );
			_micButtonsEvent.RaiseEvent( ea );

			//if Focus Button pressed then run Auto Focus
			if ( !ea.Handled && ea.Arg.FocusButtonPressed )
				_runAutoFocusCmd.Execute();
		}

		/// <summary>
		/// The save button is translated into a ButtonEventArgs with SaveButtonPressed set, so
		/// subscribers handle it through the same microscope-button event; these event args carry
		/// no sender.
		/// </summary>
		void selectedMicroscope_SaveButtonPressed(object sender, EventArgs e) {
			var args = new ButtonEventArgs(false, false);
			args.SaveButtonPressed = true;
			_micButtonsEvent.RaiseEvent(new CATEventArgs<ButtonEventArgs>(args));
		}

		protected IRaisableEvent<FCProImage> _imageCaptured;

		protected IRaisableEvent _fiberInsertedEvent;
		protected IRaisableEvent<AutoFocusEventArgs> _micAutoFocusEvent;
		protected IRaisableEvent<object> _activateWindowEvent;
		protected IRaisableEvent<MicDeviceSetup> _deviceSetupEvent;
		
		ICATCommand<MagnificationType> ILiveMicroscopeControls.SetMagnification {
			get { return _setMagnificationCmd; }
		}
		protected CATActionCommand<MagnificationType> _setMagnificationCmd;
		/// <summary>
		/// The microscope's resulting PropertyChanged flows back through
		/// selectedMicroscope_PropertyChanged, which re-evaluates _magProperty and may save the
		/// preferred live magnification.
		/// </summary>
		private void SetMagnificationImpl(MagnificationType mag) {
			if (_selectedMicroscope != null)
				_selectedMicroscope.Magnification = mag;
		}
		
		ICATCommand ILiveMicroscopeControls.ToggleMagnification {
			get { return _toggleMagnificationCmd; }
		}
		protected CATActionCommand _toggleMagnificationCmd;
		/// <summary>
		/// Any value other than High becomes High, and High becomes Low.
		/// </summary>
		private void ToggleMagnificationImpl() {

			if ( _selectedMicroscope != null) {
				// Toggle magnification
				if (_selectedMicroscope.Magnification == MagnificationType.High) {
					_selectedMicroscope.Magnification = MagnificationType.Low;
				} else {
					_selectedMicroscope.Magnification = MagnificationType.High;
				}
			}
		}
		
		/// <summary>
		/// Returns the cached evaluated value, which is null whenever the evaluator's conditions
		/// fail.
		/// </summary>
		MagnificationType? ILiveMicroscopeControls.Magnification {
			get { return _magProperty.Value; }
		}
		
		bool? ILiveMicroscopeControls.IsAutoCenterOn
		{
			get { return _isAutoCenterOnProperty.Value; }
		}
		
		ICATCommand ILiveMicroscopeControls.ChamferFocus {
			get { return _chamferFocusCmd; }
		}
		
		ICATCommand<bool> ILiveMicroscopeControls.SetIsAutoCenterOn {
			get { return _setIsAutoCenterOnCmd; }
		}
		protected CATActionCommand<bool> _setIsAutoCenterOnCmd;
		/// <summary>
		/// The preference is saved even with no selection, so the next selected microscope receives
		/// it in SetMicroscope.
		/// </summary>
		private void SetIsAutoCenterOnImpl(bool value) {
			if (_selectedMicroscope != null)
				_selectedMicroscope.IsAutoCenterOn = value;

			_microscopeSettings.IsAutoCenterOn = value;
		}

		bool ILiveMicroscopeControls.IsLiveVideo { get { return _isLiveVideoProperty.Value; } }

		ICATCommand<int> ILiveMicroscopeControls.PhysicalPanX {
			get { return _physicalPanXCmd; }
		}
		protected CATActionCommand<int> _physicalPanXCmd;
		
		ICATCommand<int> ILiveMicroscopeControls.AutoPanX {
			get { return _autoPanXCmd; }
		}
		protected CATActionCommand<int> _autoPanXCmd;

		protected CATActionCommand _chamferFocusCmd;
		
		/// <summary>
		/// Both pan methods act only on an SCFMicroscope; a non-SCF selection makes them no-ops.
		/// </summary>
		private void PhysicalPanXImpl(int steps) {
			if (_curSCFMic != null)
				_curSCFMic.PhysicalPanX(steps);
		}
		
		private void AutoPanXImpl(int steps) {
			if (_curSCFMic != null)
				_curSCFMic.AutoPanX(steps);
		}
		
		/// <summary>
		/// Reached through the chamfer focus command, which requires the one supported device type;
		/// after the move, an activity event is recorded.
		/// </summary>
		private void ChamferFocusImpl() {
			_selectedMicroscope.ChamferFocusMove();
			Analytics.ActivityMonitor.Instance.TrackEvent("Inspection", "Chamfer Focus Move", (string)null);
		}

		#endregion

		#region ISelector<IMicroscope> Members

		/// <summary>
		/// The selector interface maps onto the same selection field, selection command and
		/// read-only list as the public members.
		/// </summary>
		IMicroscope ISelector<IMicroscope>.SelectedItem {
			get { return _selectedMicroscope; }
		}

		ICATCommand<IMicroscope> ISelector<IMicroscope>.SetSelectedItem {
			get { return _setMicroscopeCmd; }
		}

		ReadOnlyObservableCollection<IMicroscope> ISelector<IMicroscope>.AvailableItems {
			get { return AvailableMicroscopes; }
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised synchronously on the caller's thread; the observable properties and the focus
		/// setters report through it.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName) {
			if (PropertyChanged != null)
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}

		#endregion


		protected INotificationService _noteSvc;
		protected IMessageBoxService _msgBoxSvc;

		protected ISelections _selectionSettings;
		protected EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope _microscopeSettings;

		/// <summary>
		/// Iterates a copy of the list, stopping video on every microscope and disposing those that
		/// implement IDisposable.
		/// </summary>
		private void OnAppShutdownStarted(CATEventArgs args) {
			foreach (var micro in _availableMicroscopes.ToList()) {
				micro.StopVideo();

				if (micro is IDisposable)
					micro.Cast<IDisposable>().Dispose();
			}
		}

		protected FocusValue _currentFocus;

		/// <summary>
		/// These notices are passed by ref to TryDismissItem, and either one may be null when
		/// nothing is showing.
		/// </summary>
		protected BusyItem _initMicBusyItem = null;
		protected BusyItem _autoFocusBusyItem = null;
	}
}
