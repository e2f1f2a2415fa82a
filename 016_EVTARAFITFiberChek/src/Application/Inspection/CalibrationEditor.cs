/*
 * Runs an interactive microscope calibration session. The constructor puts the given microscope
 * into calibration mode, wraps it in a selector that has its own event scope, and makes the four
 * stored exposures agree when the device has no per-mode lighting support. Start fills the fiber
 * list, checks microns per pixel and probes for the fiber. Each Mode change runs OnModeChanged,
 * which sets video, magnification and exposure for that step. An auto lighting run moves through
 * Lighting, then to Spatial or back to FocusFiber, while device and calibrator callbacks feed
 * exposure, magnification and focus values back into the edited calibration. Close is the last
 * call: it commits microns per pixel and focus limits, unhooks every handler and restores the
 * microscope's original calibration and fiber profile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Calibrations.Calibrator;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Edits a Calibration object in place while driving the microscope, and raises PropertyChanged
	/// for data binding. An editor is used once: Close sets a flag that turns any later Close call
	/// into a no-op.
	/// </summary>
	public class CalibrationEditor : ICalibrationEditorBase, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged with the given name; does nothing when no handler is attached.
		/// </summary>
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raised at the end of every RunAutoLightingCalibration, carrying the lighting result
		/// whether it succeeded or failed.
		/// </summary>
		public event EventHandler<EventArgs<LightingCalibrator.LightingResult>> AutoCalibrationFinished;
		/// <summary>
		/// Raised once, at the end of the first Close call.
		/// </summary>
		public event EventHandler Closed;

		private IUnityContainer _container;
		private IProfileStoreMap _profileStoreMap;
		private MicroscopeBase m_microscope;
		private IMicroscopeDecorator _micDecorator;
		private LightingCalibrator m_lightingCalibrator;
		//Used for restore on Cancel
		private Calibration _micsOriginalCal;
		/// <summary>
		/// Fiber type and diameters from the microscope profile before editing; Close copies them
		/// back into the profile.
		/// </summary>
		private FiberInfo _micsOriginalFiberInfo;
		/// <summary>
		/// Names of other calibrations; CheckName rejects a changed name that appears among them.
		/// </summary>
		private IEnumerable<string> _existingNames;
		/// <summary>
		/// Edges of the spatial measurement rectangle as fractions of image width and height, with
		/// 0 at the left or top and 1 at the right or bottom; the defaults mark the middle half of
		/// the image.
		/// </summary>
		private double m_top = 0.25;
		private double m_bottom = 0.75;
		private double m_left = 0.25;
		private double m_right = 0.75;
		/// <summary>
		/// Microns per pixel being edited. The Calibration setter copies it from the calibration,
		/// and Close writes it back only while _commitMPP is true.
		/// </summary>
		private double m_mpp = -1;
		private Calibration m_calibration;

		private CalMode m_mode = CalMode.FocusFiber;
		private bool m_isAutoLightingCalRunning = false;
		/// <summary>
		/// Non-null only while OnCurrentExposureTypeChanged waits for a frame; OnNewVideoFrame sets
		/// it so the wait ends early.
		/// </summary>
		private PseudoWaitHandle frameReceived;

		/// <summary>
		/// Set by CancelAutoLightingCalibration and handed to the calibrator through each progress
		/// callback's Abort flag.
		/// </summary>
		private bool m_abortAutoCal = false;
		/// <summary>
		/// True while the Mode setter runs OnModeChanged, so microscope_PropertyChanged ignores
		/// exposure and magnification changes that the mode switch itself causes.
		/// </summary>
		private bool m_calModeChanging = false;
		private LightingCalibrator.LightingResult m_lastLightingCalResult;

		private ObservableCollection<FiberInfo> m_availableFiberInfos;
		/// <summary>
		/// Private event scope for this editor, so the captured-image and go-live events raised
		/// here reach only listeners on this scope.
		/// </summary>
		private IEventScope _calEventScope;
		private IRaisableEvent<FCProImage> _imageCapturedEvent;
		private IRaisableEvent _goLiveEvent;
		private bool _closed;
		/// <summary>
		/// Magnification for spatial calibration. CaptureSpatialImage lowers it when no fiber is
		/// found, it follows the microscope while in Spatial mode, and a repeated
		/// FindBestSpatialCalMag overwrites it.
		/// </summary>
		private MagnificationType m_spatialCalMag = MagnificationType.High;
		/// <summary>
		/// Value of the focus limits editor setting; EnableFocusCalibration follows it for fiber
		/// types other than contact types.
		/// </summary>
		private bool _enableFocusLimitsSetting = false;
		private string _statusText;
		private bool _isBusy;
		private bool _applyGain;
		/// <summary>
		/// Still capture type of an SCF microscope at construction; Close restores it.
		/// </summary>
		private StillImageCaptureType _initialCapType;
		private static ILogger Logger;
		/// <summary>
		/// Writes one line per auto lighting run, and only in the manufacturing edition.
		/// </summary>
		private static ILogger MfgLogger = LoggingService.GetLogger("Mfg_Calibration");

		public CalibrationEditor(MicroscopeBase microscope, Calibration calibration,
            IEnumerable<string> existingNames, IUnityContainer container, ILoggerFactory loggerFactory, IProfileStoreMap profileStoreMap)
		{

			// Logger is static, so each new editor replaces the logger that every instance uses.
			Logger = loggerFactory.CreateLogger("CalibrationEditor");

			_container = container;

			_calEventScope = new DictionaryEventScope(loggerFactory);
			_imageCapturedEvent = _calEventScope.GetRaisableEvent<FCProImage>(EventIDs.Window.ImageCaptured);
			_goLiveEvent = _calEventScope.GetRaisableEvent(EventIDs.Window.GoLive);

			_profileStoreMap = profileStoreMap;

			m_availableFiberInfos = new ObservableCollection<FiberInfo>();
			AvailableFiberInfos = new ReadOnlyObservableCollection<FiberInfo>(m_availableFiberInfos);

			// Set before the selector is built; the Microscope setter sets it again.
			microscope.IsInCalibrationMode = true;
			// The selector sees only this microscope, through a single-microscope discovery, and
			// gets null services for notifications, settings and ownership. It is then told to
			// ignore auto-focus events and to select that microscope at once.
			_micDecorator = new MicroscopeSelector(
			   new SingleMicroscopeDiscovery((EVTARA.FIT.FiberChek.Microscopes.IMicroscope)microscope),
			   container,
			   new NullNotificationService(),
			   container.Resolve<IMessageBoxService>(),
			   _calEventScope, loggerFactory, new NullSelectionSettings(), new NullMicroscopeSettings(),
			   new NullMicroscopeOwnerMap());
			((MicroscopeSelector)_micDecorator).IgnoreAutoFocusEvents = true;
			((MicroscopeSelector)_micDecorator).SelectNextAvailableMicroscope.ExecuteNow();

			// A device without per-mode lighting has one exposure. The first nonzero value,
			// checked in the order low live, low still, high still, high live, is copied to all
			// four. For example, 0, 0, 12.5, 0 gives 12.5 everywhere. If all four are zero they
			// all stay zero.
			if (microscope.LightingCalSupport == LightingCalSupport.None)
			{
				double expo = calibration.LowMagExposureLive;
				if (expo == 0.0)
					expo = calibration.LowMagExposureStill;
				if (expo == 0.0)
					expo = calibration.HighMagExposureStill;
				if (expo == 0.0)
					expo = calibration.HighMagExposureLive;
				calibration.HighMagExposureStill = calibration.HighMagExposureLive = calibration.LowMagExposureStill = calibration.LowMagExposureLive = expo;
			}
			// Must come before Microscope is set, because the Microscope setter pushes this
			// calibration onto the device.
			Calibration = calibration;

			Microscope = microscope;

			// The LightingCalibrator setter subscribes to its progress events; Close removes the
			// subscription.
			LightingCalibrator = new LightingCalibrator(microscope);

			_existingNames = existingNames;

			// Gain control is offered only when the focus limits editor setting is on and, for SCF
			// microscopes, only when the device supports calibration gain.
			_enableFocusLimitsSetting = container.Resolve<EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope>().EnableFocusLimitsEditor;
			EnableGain = _enableFocusLimitsSetting;
			if (microscope is SCFMicroscope)
			{
				EnableGain &= ((SCFMicroscope)microscope).SupportsCalibrationGain;
				_initialCapType = ((SCFMicroscope)microscope).StillImageCapture; 
			}
		}

		#region Properties/ICalibrationEditorBase Members

		/// <summary>
		/// Writes straight into the calibration's Name and notifies only on an actual change.
		/// </summary>
		public string CalibrationName
		{
			get { return m_calibration.Name; }
			set
			{
				if (m_calibration.Name != value)
				{
					m_calibration.Name = value;
					NotifyPropertyChanged("CalibrationName");
				}
			}
		}

		/// <summary>
		/// The setter also loads m_mpp from the calibration. It sets ApplyGain's backing field to
		/// true only when the stored gain is exactly 8.0.
		/// </summary>
		public Calibration Calibration
		{
			get { return m_calibration; }
			private set
			{
				m_calibration = value;
				m_mpp = m_calibration.MicronsPerPixel;
				_applyGain = (m_calibration.Gain == 8.0);
			}
		}

		/// <summary>
		/// The setter records the device's current calibration and fiber info for Close, then puts
		/// the device into calibration mode with the edited calibration. It subscribes to property,
		/// button and frame events, which Close removes. Focus calibration is switched off for SCF
		/// devices whose Supports1Dot7Focus is false.
		/// </summary>
		public MicroscopeBase Microscope
		{
			get { return m_microscope; }
			private set
			{
				m_microscope = value;
			    if (m_microscope is SCFMicroscope && !((SCFMicroscope)m_microscope).Supports1Dot7Focus)
			        _enableFocusCalibration = false;
			    
                // Read before the device's calibration is replaced two lines below, so Close can
                // restore it.
                _micsOriginalCal = m_microscope.Calibration;
				_micsOriginalFiberInfo = m_microscope.Profile.GetFiberInfo();
				m_microscope.IsInCalibrationMode = true;
				m_microscope.Calibration = Calibration;
				m_microscope.PropertyChanged += microscope_PropertyChanged;
				m_microscope.ButtonPressed += microscope_ButtonPressed;
			    m_microscope.NewVideoFrame += OnNewVideoFrame;
				m_microscope.EnterCalibrationMode();
				// Null when called from the constructor; LoadFiberInfos sets the fiber later
				// through SelectedFiberInfo.
				if (m_selectedFiberInfo != null)
					m_microscope.FiberInfo = m_selectedFiberInfo;
				UpdateDefaultFocusLimits();
			}
		}

		public IMicroscopeDecorator MicroscopeDecorator { get { return _micDecorator; } }
		public IEventScope CalibrationEventScope { get { return _calEventScope; } }

		public LightingCalibrator LightingCalibrator
		{
			get { return m_lightingCalibrator; }
			private set
			{
				m_lightingCalibrator = value;
				if (m_lightingCalibrator != null)
					m_lightingCalibrator.ProgressUpdated += lightingCal_ProgressUpdated;
			}
		}

		/// <summary>
		/// The setter ignores an unchanged value and ignores any change during an auto lighting
		/// run. IsBusy and m_calModeChanging stay true while OnModeChanged runs synchronously.
		/// RunAutoLightingCalibration writes m_mode directly when it needs to get past this guard.
		/// </summary>
		public CalMode Mode
		{
			get { return m_mode; }
			set
			{
				Logger.Debug("Changing mode from \"{0}\" to \"{1}\"...", m_mode, value);
				if (!(m_mode == value) && !m_isAutoLightingCalRunning)
				{
					m_mode = value;
					m_calModeChanging = true;
					IsBusy = true;
					NotifyPropertyChanged("Mode");
				    OnModeChanged();
					    
                    m_calModeChanging = false;
					IsBusy = false;
				}
			}
		}

		#endregion

		#region Mode Specific Properties

		/// <summary>
		/// Read-only view over m_availableFiberInfos, which LoadFiberInfos fills.
		/// </summary>
		public ReadOnlyObservableCollection<FiberInfo> AvailableFiberInfos { get; private set; }

		private FiberInfo m_selectedFiberInfo;
		/// <summary>
		/// On a change, copies the fiber type and diameters into the microscope and its profile and
		/// records the type in the calibration. It then decides whether focus calibration is
		/// allowed: never for contact types, otherwise according to the setting and device support.
		/// Last, it reloads default focus limits and refreshes the device's focus settings.
		/// </summary>
		public FiberInfo SelectedFiberInfo
		{
			get { return m_selectedFiberInfo; }
			set
			{
				if (m_selectedFiberInfo != value)
				{
					m_selectedFiberInfo = value;
					NotifyPropertyChanged("SelectedFiberInfo");
					if (m_microscope != null && value != null)
					{
						m_microscope.FiberInfo = value;
						m_microscope.Profile.CladdingDiameter = value.CladdingDiameter;
						m_microscope.Profile.CoreDiameter = value.CoreDiameter;
						m_microscope.Profile.FiberType = value.FiberType;
					}
					if (value != null)
					    m_calibration.FiberType = value.FiberType;
					if (m_selectedFiberInfo != null)
					{
						// Contact fiber types turn off the focus limits editor whatever the
						// setting says.
						switch (m_selectedFiberInfo.FiberType)
						{
							case FiberType.CU_Contact:
							case FiberType.MD_Contact:
							case FiberType.SM_Contact:
								EnableFocusCalibration = false;
								break;
							default:
								EnableFocusCalibration = _enableFocusLimitsSetting;
								if (m_microscope is SCFMicroscope)
								{
									var scf = m_microscope as SCFMicroscope;

									if (!scf.Supports1Dot7Focus)
									    EnableFocusCalibration = false;

									// For a new calibration on this device family, the auto-focus
									// offset depends on the fiber type: 0 for MM and -15 for MD.
									// Other types keep their offset.
									if (scf.DeviceFamily == EVTARA.FIT.Devices.DeviceFamily.Freedom100 && m_calibration.Metadata.IsNewCalibration)
									{
										if (m_selectedFiberInfo.FiberType == FiberType.MM) // Part number 7119018
										    m_calibration.AutoFocusOffset = 0;
										else if (m_selectedFiberInfo.FiberType == FiberType.MD) // Part number 7119017
										    m_calibration.AutoFocusOffset = -15;
									}
								}
								break;
						}
					}
					UpdateDefaultFocusLimits();
				    Microscope.UpdateFocusSettings();
				}
			}
		}

		private FiberType _fiberType = new FiberType();
		/// <summary>
		/// Rebuilds SelectedFiberInfo with the new type and the current diameters, which re-applies
		/// them to the microscope. m_selectedFiberInfo must be non-null here; LoadFiberInfos always
		/// assigns one.
		/// </summary>
		public FiberType FiberType
		{
			get { return _fiberType; }
			set
			{
				if (_fiberType != value)
				{
					_fiberType = value;
					NotifyPropertyChanged("FiberType");
					this.SelectedFiberInfo = new FiberInfo(_fiberType, m_selectedFiberInfo.CladdingDiameter, m_selectedFiberInfo.CoreDiameter);
				}
			}
		}

		/// <summary>
		/// The default of 125 matches the diameter that LoadFiberInfos leaves out of display names.
		/// </summary>
		private double _claddingDiameter = 125;
		/// <summary>
		/// Works like FiberType but replaces the cladding diameter; the type and core diameter
		/// carry over.
		/// </summary>
		public double CladdingDiameter
		{
			get { return _claddingDiameter; }
			set
			{
				if (_claddingDiameter != value)
				{
					_claddingDiameter = value;
					NotifyPropertyChanged("CladdingDiameter");
					this.SelectedFiberInfo = new FiberInfo(m_selectedFiberInfo.FiberType, _claddingDiameter, m_selectedFiberInfo.CoreDiameter);
				}
			}
		}

		public string StatusText
		{
			get { return _statusText; }
			private set
			{
				if (_statusText != value)
				{
					_statusText = value;
					NotifyPropertyChanged("StatusText");
				}
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			private set
			{
				if (_isBusy != value)
				{
					_isBusy = value;
					NotifyPropertyChanged("IsBusy");
				}
			}
		}
	
		/// <summary>
		/// Example: with the original name "A" and existing names {"A", "B"}, the name "A" passes,
		/// "B" fails and "C" passes.
		/// </summary>
		public bool CheckName()
		{
			// If we're naming a NEW calibration (not a copy), then the Name must be different than the 
			// metadata original name.  If the calibration is a copy, there are no restrictions on 
			// what the name is.  IF the calibration already exists, the name can not be the same.
			bool result = true;
			if (m_calibration.Name != m_calibration.Metadata.OriginalName)
				result = !_existingNames.Contains(m_calibration.Name);
			
			return result;
		}
			

		#endregion

        /// <summary>
        /// Sets up the device for the current Mode. Only FocusFiber, Lighting, Spatial and
        /// FocusValues have a case; any other mode leaves the device unchanged.
        /// </summary>
        private void OnModeChanged()
		{
			switch (Mode)
			{
				case CalMode.FocusFiber:
					Microscope.StartVideo();
					Microscope.Magnification = m_spatialCalMag;
					_goLiveEvent.RaiseEvent();
					break;
				// Writes the edited microns per pixel into the calibration, then starts low
				// magnification live lighting. Setting CurrentExposureType applies the stored
				// exposure and waits for a frame, except during an auto run.
				case CalMode.Lighting:
					Calibration.MicronsPerPixel = m_mpp;
					Microscope.StartVideo();
					Microscope.Magnification = MagnificationType.Low;
					CurrentExposureType = ExposureType.LowMagLive;
					Microscope.EnterLightingCalMode();
					_goLiveEvent.RaiseEvent();
					break;
				// Captures a still frame and fills in the fiber circle if the hole finder did not.
				// It then stops video so the user measures a fixed image, and fits the measurement
				// rectangle around the fiber. _commitMPP is set true so Close keeps the measured
				// value even after ValidateMPP cleared it.
				case CalMode.Spatial:
					Microscope.ExitLightingCalMode();
					Microscope.Magnification = m_spatialCalMag;
				    MicroscopeFrameData lastFrame = CaptureSpatialImage();
				    // A null capture skips the rest, and video keeps running.
				    if (lastFrame == null)
				        break;

				    if (lastFrame.Metadata.FiberCircle == null)
					{
                        // if hole finder did not set FiberCircle, detect it using microscope method
						FiberCircle fiberCircle = Microscope.GetFiberLocation();
						if (fiberCircle != null)
						{
						    FiberCircle relativeFiberCircle = Microscope.HoleFinder.GetRelativeLocation(fiberCircle, lastFrame);
						    lastFrame.Metadata.FiberCircle = relativeFiberCircle;
						}
					}
					// Must come before SnapToEstimated, which reads this image's size and circle;
					// the edge setters it calls also recompute MicronsPerPixel.
					ImageOfInterest = new FCProImage(lastFrame);

					Microscope.StopVideo();
					SnapToEstimated();
					_imageCapturedEvent.RaiseEvent(ImageOfInterest);
					_commitMPP = true;
					break;
				// High magnification live view, used for setting focus limits.
				case CalMode.FocusValues:
					Microscope.ExitLightingCalMode();
					Microscope.StartVideo();
					Microscope.Magnification = MagnificationType.High;
					CurrentExposureType = ExposureType.HighMagLive;
					_goLiveEvent.RaiseEvent();
					break;
			}
		}

		/// <summary>
		/// Captures twice at the current magnification. If the hole finder finds nothing either
		/// time, it switches to Low magnification, remembers that in m_spatialCalMag and returns a
		/// third capture without checking it.
		/// </summary>
		private MicroscopeFrameData CaptureSpatialImage()
		{
			MicroscopeFrameData frame = Microscope.Capture();
			if (Microscope.HoleFinder.Find(frame, Microscope.Profile) == null)
			{
				frame = Microscope.Capture();
				if (Microscope.HoleFinder.Find(frame, Microscope.Profile) == null)
				{
					Microscope.Magnification = m_spatialCalMag = MagnificationType.Low;
					frame = Microscope.Capture();
				}
			}
			return frame;
		}

		/// <summary>
		/// Call once after construction, before the user interacts. Shows busy status, fills the
		/// fiber list and brings microns per pixel into range. For a new calibration on a device
		/// with spatial support, it asks the calibrator for the best spatial magnification;
		/// otherwise foundHole stays false and the magnification stays Low.
		/// </summary>
		public void Start()
		{
			Logger.Debug(string.Empty);

			StatusText = "Initializing...".Localize();
			IsBusy = true;
			Microscope.StartVideo();
			LoadFiberInfos();
			ValidateMPP();
			var optimalMag = MagnificationType.Low;
			bool foundHole = false;
			Logger.Debug("Running FindBestSpatialCalMag...");
			if (Microscope.SupportsSpatialCalibration && Calibration.Metadata.IsNewCalibration)
				LightingCalibrator.FindBestSpatialCalMag(out foundHole, out optimalMag);
			Logger.Debug("foundHold = {0}, bestMag = {1}", foundHole, optimalMag);

			Microscope.StartVideo();
			string message = "FocusFiberMessage";
			// For a new calibration with no hole found, m_findBestMagAgain makes a successful
			// lighting run search again. An initial exposure estimate is taken at low
			// magnification. A zero estimate leaves the exposures as they are and shows the
			// needs-lighting message; any other value goes into all four exposures.
			if (!foundHole && Calibration.Metadata.IsNewCalibration)
			{
                Logger.Debug("Didn't find hole and is new calibration");
				m_findBestMagAgain = true;
				Microscope.Magnification = MagnificationType.Low;
				optimalMag = MagnificationType.Low;
				double live;

				Logger.Debug("Running initial lighting estimate...");
				live = LightingCalibrator.FindInitialLighting();
				if (live == 0)
				{
					message = LightingCalibrator.LightingResult.NEEDS_LIGHTING.FullName();
				}
				else
				{
					Calibration.HighMagExposureLive = Calibration.HighMagExposureStill = Calibration.LowMagExposureStill = Calibration.LowMagExposureLive = live;
				}
				m_spatialCalMag = optimalMag;
			}
			else if (!foundHole)
			{
				// For an existing calibration, the search did not run, so the code switches
				// briefly to low magnification. It captures a frame, centres the view on the
				// detected fiber, and restores the previous magnification.
				var current = Microscope.Magnification;
				Microscope.Magnification = MagnificationType.Low;
				var data = Microscope.Capture();
                if (data != null && data.Metadata.FiberCircle != null)
                {
                    Microscope.SetViewCenter(data.Metadata.FiberCircle);
                }
				Microscope.Magnification = current;
			}
			IsBusy = false;
			StatusText = message.Localize();
			// Fiber tracking stays on for the session; Close turns it off.
			Microscope.IsFiberTrackingEnabled = true;
			Mode = CalMode.FocusFiber;
		}

		/// <summary>
		/// Builds the list from the device's inspection profiles. Each entry is named from the
		/// translation table, with the cladding diameter appended when it is not 125 µm. Entries
		/// are de-duplicated by that name and sorted by fiber type number, then name. For example,
		/// two SM 125 profiles give one entry, and an MM 250 profile gives the MM name followed by
		/// " (250 µm)".
		/// </summary>
		private void LoadFiberInfos()
		{
			if (m_microscope == null)
				return;

			m_availableFiberInfos.Clear();

			IEnumerable<InspectionProfile> profiles = _profileStoreMap.GetStore((EVTARA.FIT.FiberChek.Microscopes.IMicroscope)m_microscope).GetProfiles();
			FiberInfoVM selected = null;
			FiberInfoVM selectedProfile = null;
			var fiberInfoVMs = new List<FiberInfoVM>();
			IMPCSelector selector = _container.TryResolve<IMPCSelector>();
			foreach (InspectionProfile profile in profiles)
			{
				var fvm = new FiberInfoVM(profile.GetFiberInfo());
				fiberInfoVMs.Add(fvm);
				// Remembers the entry for the profile that the MPC selector currently has,
				// comparing by reference; without a selector nothing is remembered.
				if (selector == null || ((object)selector.SelectedProfile) != ((object)profile))
					continue;
				selectedProfile = fvm;
			}
			foreach (FiberInfoVM finfo in fiberInfoVMs)
			{
				finfo.Name = TranslationTables.Lookup(finfo.FiberType.ToString());
				if (finfo.CladdingDiameter != 125.0)
				{
					finfo.Name = finfo.Name + string.Format(" ({0} µm)", finfo.CladdingDiameter);
				}
			}
			IOrderedEnumerable<FiberInfoVM> orderedResult = fiberInfoVMs
				.DistinctBy(f => f.Name)
				.OrderBy(f => (int)f.FiberType)
				.ThenBy(f => f.Name);
			foreach (FiberInfoVM fvm2 in orderedResult)
			{
				m_availableFiberInfos.Add(fvm2);
			}
			// A new calibration that is not a copy starts from the selector's profile. Copies and
			// existing calibrations take the first entry whose type matches the fiber type in the
			// metadata.
			if (m_calibration.Metadata.IsNewCalibration && !m_calibration.Metadata.IsCopy)
			{
				if (selector != null)
				{
					selected = selectedProfile;
				}
			}
			else
			{
				selected = (FiberInfoVM)AvailableFiberInfos.Where(f => f.FiberType == m_calibration.Metadata.FiberType).FirstOrDefault();
			}
			// When nothing matched, a new entry is made for the metadata fiber type with a 9 µm
			// core. Its cladding is 250 µm if the calibration's type is MD or CU contact,
			// otherwise 125 µm.
			if (selected == null)
			{
				double cladDiameter = 125;
				if (m_calibration.FiberType == FiberType.MD_Contact 
					|| m_calibration.FiberType == FiberType.CU_Contact)
				{
					cladDiameter = 250;
				}
				selected = new FiberInfoVM(new FiberInfo(m_calibration.Metadata.FiberType, cladDiameter, 9.0));
				selected.Name = TranslationTables.Lookup(selected.FiberType.ToString());
			}
			// Assigning through the property pushes the fiber to the microscope. The FiberType and
			// CladdingDiameter backing fields are then set directly so their setters do not
			// rebuild SelectedFiberInfo.
			this.SelectedFiberInfo = selected;
			this._fiberType = selected.FiberType;
			NotifyPropertyChanged("FiberType");
			this._claddingDiameter = selected.CladdingDiameter;
			NotifyPropertyChanged("CladdingDiameter");
		}

		/// <summary>
		/// Adds a display name to FiberInfo. ToString falls back to the fiber type's name when Name
		/// is null. Its IEquatable equality compares names only and returns false for a plain
		/// FiberInfo.
		/// </summary>
		private class FiberInfoVM: FiberInfo, IEquatable<FiberInfo>
		{
			public FiberInfoVM(FiberInfo f) : base(f.FiberType,f.CladdingDiameter,f.CoreDiameter) { }
			public string Name { get; set; }
			public override string ToString()
			{
				return this.Name ?? FiberTypeUtils.GetName(this.FiberType);
			}
			bool IEquatable<FiberInfo>.Equals(FiberInfo other)
			{
				return other is FiberInfoVM ? this.Name == ((FiberInfoVM)other).Name : false;
			}
		}

		/// <summary>
		/// In Lighting mode, outside auto runs and mode switches, a user's exposure change is
		/// stored. With per-mode support it goes into the slot for the current exposure type;
		/// otherwise it goes into all four. A magnification change there moves the exposure type to
		/// the matching magnification. In Spatial mode a magnification change updates
		/// m_spatialCalMag. Every property change ends with a focus settings refresh.
		/// </summary>
		private void microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Exposure")
			{
				if (Mode == CalMode.Lighting && !IsAutoLightingCalRunning && !m_calModeChanging)
				{
					double newVal = Microscope.Exposure;
					if (Microscope.LightingCalSupport == LightingCalSupport.PerMode)
					{
						switch (CurrentExposureType)
						{
							case ExposureType.LowMagLive:
								Microscope.Calibration.LowMagExposureLive = newVal;
								break;
							case ExposureType.LowMagStill:
								Microscope.Calibration.LowMagExposureStill = newVal;
								break;
							case ExposureType.HighMagLive:
								Microscope.Calibration.HighMagExposureLive = newVal;
								break;
							case ExposureType.HighMagStill:
								Microscope.Calibration.HighMagExposureStill = newVal;
								break;
						}
					}
					else
						Microscope.Calibration.HighMagExposureLive = Microscope.Calibration.HighMagExposureStill = Microscope.Calibration.LowMagExposureStill = Microscope.Calibration.LowMagExposureLive = newVal;
				}
			}
			else if (e.PropertyName == "Magnification")
			{
				if (Mode == CalMode.Lighting && !IsAutoLightingCalRunning && !m_calModeChanging)
				{
					if (Microscope.Magnification == MagnificationType.High)
						CurrentExposureType = CurrentExposureType.MakeHigh();
					else
						CurrentExposureType = CurrentExposureType.MakeLow();
				}
				else if (Mode == CalMode.Spatial)
					m_spatialCalMag = Microscope.Magnification;
			}
			Microscope.UpdateFocusSettings();
		}

		/// <summary>
		/// A capture button press runs the whole auto lighting calibration synchronously inside
		/// this handler.
		/// </summary>
		private void microscope_ButtonPressed(object sender, ButtonEventArgs e)
		{
			Logger.Debug(string.Empty);
			if (e.CaptureButtonPressed)
			{
				RunAutoLightingCalibration();
			}
		}

		#region LightingCalibration

		private ExposureType m_curExposureType = ExposureType.LowMagLive;

		/// <summary>
		/// The four single flags LowMag, HighMag, Live and Still are turned into a full type by
		/// applying MakeLow, MakeHigh, MakeLive or MakeStill to the current type. Combined values
		/// are used as given. Changes notify and reconfigure the device.
		/// </summary>
		public ExposureType CurrentExposureType
		{
			get { return m_curExposureType; }
			set
			{
				if (value == ExposureType.LowMag)
				{
					value = m_curExposureType.MakeLow();
				}
				else if (value == ExposureType.HighMag)
				{
					value = m_curExposureType.MakeHigh();
				}
				else if (value == ExposureType.Live)
				{
					value = m_curExposureType.MakeLive();
				}
				else if (value == ExposureType.Still)
				{
					value = m_curExposureType.MakeStill();
				}

				Logger.Debug("Changing ExposureType from {0} to {1}...", m_curExposureType, value);
				if (!(m_curExposureType == value))
				{
					m_curExposureType = value;
					NotifyPropertyChanged("CurrentExposureType");
				    OnCurrentExposureTypeChanged();
				}
			}
		}

        /// <summary>
        /// Does nothing during an auto lighting run, when the calibrator drives the device.
        /// Otherwise it sets the magnification, the stored exposure for the type and the device's
        /// lighting cal mode. It then blocks for up to 2000 ms until OnNewVideoFrame signals a
        /// frame, so later steps see a frame taken with the new settings.
        /// </summary>
        private void OnCurrentExposureTypeChanged()
        {
            if (IsAutoLightingCalRunning)
                return;
            switch (m_curExposureType)
            {
                case ExposureType.LowMagLive:
                    Microscope.Magnification = MagnificationType.Low;
                    Microscope.Exposure = Calibration.LowMagExposureLive;
                    Microscope.LightingCalMode = LightingCalMode.LowMagLive;
                    frameReceived = new PseudoWaitHandle();
                    frameReceived.WaitOne(2000);
                    frameReceived = null;
                    break;
                case ExposureType.LowMagStill:
                    Microscope.Magnification = MagnificationType.Low;
                    Microscope.Exposure = Calibration.LowMagExposureStill;
                    Microscope.LightingCalMode = LightingCalMode.LowMagStill;
                    frameReceived = new PseudoWaitHandle();
                    frameReceived.WaitOne(2000);
                    frameReceived = null;
                    break;
                case ExposureType.HighMagLive:
                    Microscope.Magnification = MagnificationType.High;
                    Microscope.LightingCalMode = LightingCalMode.HighMagLive;
                    Microscope.Exposure = Calibration.HighMagExposureLive;
                    frameReceived = new PseudoWaitHandle();
                    frameReceived.WaitOne(2000);
                    frameReceived = null;
                    break;
                case ExposureType.HighMagStill:
                    Microscope.Magnification = MagnificationType.High;
                    Microscope.Exposure = Calibration.HighMagExposureStill;
                    Microscope.LightingCalMode = LightingCalMode.HighMagStill;
                    frameReceived = new PseudoWaitHandle();
                    frameReceived.WaitOne(2000);
                    frameReceived = null;
                    break;
            }
        }

		/// <summary>
		/// Set by Start when a new calibration found no hole; it makes the next successful auto run
		/// search for the spatial magnification once more.
		/// </summary>
		private bool m_findBestMagAgain = false;

		public bool IsAutoLightingCalRunning
		{
			get { return m_isAutoLightingCalRunning; }
			private set
			{
				if (m_isAutoLightingCalRunning != value)
				{
					m_isAutoLightingCalRunning = value;
					NotifyPropertyChanged("IsAutoLightingCalRunning");
				}
			}
		}

		/// <summary>
		/// Blocks until the calibrator finishes. It switches to Lighting and marks the run active
		/// on both the editor and the device, so the Mode setter, the property handler and exposure
		/// changes hold back. A success on a device with spatial support leads to Spatial mode; any
		/// other outcome returns to FocusFiber.
		/// </summary>
		public void RunAutoLightingCalibration()
		{
			Logger.Debug(string.Empty);
			// From Spatial or FocusValues the normal setter switches to Lighting first. Because
			// the run flag is not yet set, this also applies the low magnification live exposure
			// and waits for a frame.
			if ((this.Mode == CalMode.Spatial) || (this.Mode == (CalMode.FocusValues))) {
				Mode = CalMode.Lighting;
			}
			Microscope.IsAutoLightingCalRunning = IsAutoLightingCalRunning = true;
			IsBusy = true;

			ValidateMPP();
			// Written directly because the Mode setter ignores changes while the run flag is set;
			// OnModeChanged then sets up lighting again even if Mode was already Lighting.
			m_mode = CalMode.Lighting;
			NotifyPropertyChanged("Mode");
			OnModeChanged();

			if (Microscope is SCFMicroscope)
			{
				var scfMicroscope = (SCFMicroscope)Microscope;
				// Names are compared case-insensitively. Because && binds tighter than ||, the
				// histogram mean above 100 and focus quality above 10 checks apply only with the
				// second name; the first name alone meets the condition. When met, the device is
				// asked whether LED normalization is needed, and if so it is run and reported to
				// the activity monitor.
				if (
					String.Compare(Calibration.Name, "Standard Tips (with BAP1)", true) == 0 || (String.Compare(Calibration.Name, "Simplex Adapter (FMAE)", true)) == 0 // mfg sets different lighting cal next
					&& scfMicroscope.LastLiveFrame.Histogram.Mean > 100 && scfMicroscope.FocusQuality > 10)
				{
				    bool needsLEDNormalization = false;
				    PseudoWaitHandle.RunAndWait(() => needsLEDNormalization = scfMicroscope.NeedsLEDNormalization);
					if (needsLEDNormalization)
					{
						Logger.Debug("Running LED Normalization");
						PseudoWaitHandle.RunAndWait(() =>
						{
							var passed = scfMicroscope.PatchLEDandCals();
							var values = new Dictionary<string, string>();
							values.Add("dispName", scfMicroscope.DisplayName);
							values.Add("label", scfMicroscope.Label);
							values.Add("passes", passed ? "true" : "false");
							values.Add("exp0Shutter", scfMicroscope.Exp0Shutter.ToInvariantString());
							values.Add("exp1000Shutter", scfMicroscope.Exp1000Shutter.ToInvariantString());
							ActivityMonitor.Instance.TrackEvent("Device Setup", "LED Normalization", values);
						});
					}
				}
			}
			// Cleared before the run so an earlier cancel cannot abort it, and cleared again
			// afterwards so a late cancel does not carry into the next run.
			m_abortAutoCal = false;
		    m_lastLightingCalResult = LightingCalibrator.StartCalibration();

			m_abortAutoCal = false;
			Microscope.IsAutoLightingCalRunning = IsAutoLightingCalRunning = false;

			bool foundHole;
		    if (m_lastLightingCalResult == LightingCalibrator.LightingResult.SUCCESS && Microscope.SupportsSpatialCalibration)
			{
				if (m_findBestMagAgain)
				{
					Logger.Debug("Running FindBestSpatialCalMag again...");
					// The search writes its magnification straight into m_spatialCalMag, which the
					// Spatial case of OnModeChanged then uses.
					LightingCalibrator.FindBestSpatialCalMag(out foundHole, out m_spatialCalMag);
					m_findBestMagAgain = false;
				}
                // SCF devices leave lighting cal mode and pause 500 ms before the spatial capture.
                if (Microscope is SCFMicroscope)
                {
                    Microscope.ExitLightingCalMode();
                    PseudoWaitHandle.Sleep(500);
                }
                Mode = CalMode.Spatial;
			}
			else
			{
				Mode = CalMode.FocusFiber;
			}
			IsBusy = false;
			string statusText = null;
			// A success adds the "/NoSpatial" suffix to the status key before localizing; other
			// results use their own full name.
			if (m_lastLightingCalResult == LightingCalibrator.LightingResult.SUCCESS)
				statusText = m_lastLightingCalResult.FullName() + "/NoSpatial";
			else
				statusText = m_lastLightingCalResult.FullName();
				
			StatusText = statusText.Localize();

			if (AutoCalibrationFinished != null)
				AutoCalibrationFinished(this, new EventArgs<LightingCalibrator.LightingResult>(m_lastLightingCalResult));
			// Logs one comma-separated line: the serial ("--" for non-SCF devices), the quoted
			// calibration name, the fiber type name, and the low magnification live exposure and
			// microns per pixel to three decimals.
			if (FCProEnvironment.IsMfgEdition)
			{
				string serial = "--";
				SCFMicroscope scfMic = Microscope as SCFMicroscope;
				if (scfMic != null)
				    serial = scfMic.SerialNumber;
				MfgLogger.Debug("{0},\"{1}\",{2},{3:f3},{4:f3}", serial, CalibrationName,
					SelectedFiberInfo.FiberType.GetName(), Calibration.LowMagExposureLive, m_mpp);
			}
			Logger.Debug("Exiting method");
		}

		/// <summary>
		/// Only sets the flag; it takes effect at the calibrator's next progress callback, which
		/// copies it into e.Abort.
		/// </summary>
		public void CancelAutoLightingCalibration()
		{
			Logger.Debug(string.Empty);
			m_abortAutoCal = true;
		}

		/// <summary>
		/// Each listed stage gets the abort flag and an exposure type for its magnification and
		/// capture kind. Because the run flag is set, the type change only updates the bound
		/// property and does not touch the device. The status shows the localized stage name;
		/// DOING_SPATIAL leaves the status unchanged, and unlisted stages get neither the abort
		/// flag nor a status.
		/// </summary>
		private void lightingCal_ProgressUpdated(LightingCalibrator.ProgressEventArgs e)
		{
			System.Enum updatedMessage = null;
			switch (e.Type)
			{
				case LightingCalibrator.ProgressType.AUTOFOCUS_FIBER:
					e.Abort = m_abortAutoCal;
					CurrentExposureType = ExposureType.LowMagLive;
				    updatedMessage = e.Type;
					break;
				case LightingCalibrator.ProgressType.FOUND_SOME_LIGHT:
					e.Abort = m_abortAutoCal;
					CurrentExposureType = ExposureType.LowMagLive;
				    updatedMessage = e.Type;
					break;
				case LightingCalibrator.ProgressType.DOING_FINE_TUNE_PASS_1:
					e.Abort = m_abortAutoCal;
					CurrentExposureType = ExposureType.LowMagStill;
                    updatedMessage = e.Type;
					break;
				case LightingCalibrator.ProgressType.DOING_FINE_TUNE_PASS_2:
					e.Abort = m_abortAutoCal;
					CurrentExposureType = ExposureType.HighMagLive;
                    updatedMessage = e.Type;
					break;
				case LightingCalibrator.ProgressType.DOING_FINAL_LIGHTING_TUNE:
					e.Abort = m_abortAutoCal;
					CurrentExposureType = ExposureType.HighMagStill;
                    updatedMessage = e.Type;
					break;
				case LightingCalibrator.ProgressType.CALIBRATING_INITIAL_ESTIMATE:
					e.Abort = m_abortAutoCal;
					CurrentExposureType = ExposureType.HighMagStill;
					updatedMessage = e.Type;
					break;
                case LightingCalibrator.ProgressType.DOING_SPATIAL:
			        e.Abort = m_abortAutoCal;
			        break;
			}

            if (updatedMessage != null)
                StatusText = updatedMessage.Localize();
		}

		#endregion

		#region Spatial Calibration

		/// <summary>
		/// Decided once, in the constructor.
		/// </summary>
		public bool EnableGain { get; private set; }

		/// <summary>
		/// On SCF devices, turning this on sends "GAIN 16" and turning it off sends "GAIN 8". The
		/// calibration's gain is stored as 8.0 or 0.0, and the Calibration setter reads 8.0 back as
		/// true. Close sends "GAIN 8" if it is still on.
		/// </summary>
		public bool ApplyGain
		{
			get { return _applyGain; }
			set
			{
				if (_applyGain != value)
				{
					_applyGain = value;
					NotifyPropertyChanged("ApplyGain");
					var scf = m_microscope as SCFMicroscope;
					if (scf != null)
						scf.SendCommand(_applyGain ? "GAIN 16" : "GAIN 8");
					m_calibration.Gain = _applyGain ? 8.0 : 0.0;
				}
			}
		}

		/// <summary>
		/// Each edge setter recomputes MicronsPerPixel, so ImageOfInterest must already be set, as
		/// the Spatial case ensures before SnapToEstimated.
		/// </summary>
		public double Top
		{
			get { return m_top; }
			set
			{
				if (m_top != value)
				{
					this.m_top = value;
					NotifyPropertyChanged("Top");
					updateMPP();
				}
			}
		}

		public double Bottom
		{
			get { return m_bottom; }
			set
			{
				if (m_bottom != value)
				{
					this.m_bottom = value;
					NotifyPropertyChanged("Bottom");
					updateMPP();
				}
			}
		}

		public double Left
		{
			get { return m_left; }
			set
			{
				if (m_left != value)
				{
					this.m_left = value;
					NotifyPropertyChanged("Left");
					updateMPP();
				}
			}
		}

		public double Right
		{
			get { return m_right; }
			set
			{
				if (m_right != value)
				{
					this.m_right = value;
					NotifyPropertyChanged("Right");
					updateMPP();
				}
			}
		}

		public double MicronsPerPixel
		{
			get { return m_mpp; }
			private set
			{
				if (m_mpp != value)
				{
					m_mpp = value;
					NotifyPropertyChanged("MicronsPerPixel");
				}
			}
		}

		/// <summary>
		/// Cleared by ValidateMPP when it loads a default value, and set again when Spatial mode
		/// produces a measurement; Close commits m_mpp only while it is true.
		/// </summary>
		private bool _commitMPP = true;
		private FCProImage m_imageOfInterest;
		public FCProImage ImageOfInterest
		{
			get { return m_imageOfInterest; }
			set
			{
				Logger.Debug(string.Empty);
				if (m_imageOfInterest != value)
				{
					m_imageOfInterest = value;
					NotifyPropertyChanged("ImageOfInterest");
				}
			}
		}

		/// <summary>
		/// Divides the nominal cladding diameter by the average of the rectangle's pixel width and
		/// height, halving the result at low magnification. Example: in a 640x480 image with Left
		/// 0.4, Right 0.6, Top 0.35 and Bottom 0.65, w is 128 and h is 144, so pixels is 136. A 125
		/// µm fiber then gives 0.919, or 0.460 at Low magnification.
		/// </summary>
		private void updateMPP()
		{
			double w = Math.Abs(this.Right - this.Left) * ImageOfInterest.Width;
			double h = Math.Abs(this.Bottom - this.Top) * ImageOfInterest.Height;
			double nominalDia = Microscope.FiberInfo.CladdingDiameter;
			double pixels = (w + h) / 2;
			var mpp = nominalDia / pixels;
			if (Microscope.Magnification == MagnificationType.Low)
				mpp /= 2.0;
			MicronsPerPixel = mpp;
		}

		/// <summary>
		/// Centres the rectangle on the fiber circle, or on the image middle if there is none. The
		/// diameter is the circle's radius times two, or else the nominal cladding diameter divided
		/// by the device's microns per pixel. Example: 640x480, centre (320, 240), radius 68 gives
		/// 136 pixels. That yields Left 0.394, Right 0.606, Top 0.358 and Bottom 0.642, and 0.919
		/// µm per pixel once Bottom is set.
		/// </summary>
		public void SnapToEstimated()
		{
			double x, y;
			if (ImageOfInterest.Metadata.FiberCircle != null)
			{
				x = ImageOfInterest.Metadata.FiberCircle.XCenter / ImageOfInterest.Width;
				y = ImageOfInterest.Metadata.FiberCircle.YCenter / ImageOfInterest.Height;
			}
			else
			{
				x = y = 0.5;
			}

			// Try to use the width of the fiber for initial setup (if there's NOT a fiber, the estimate for magnification may be wrong)
			double mag = Microscope.GetMicronsPerPixel(ImageOfInterest.Metadata.Magnification,false);
			var circumPixels = ImageOfInterest.Metadata.FiberCircle != null ? ImageOfInterest.Metadata.FiberCircle.Radius * 2 : Microscope.FiberInfo.CladdingDiameter / mag;
			double wFrac = 0.5 * circumPixels / ImageOfInterest.Width;
			double hFrac = 0.5 * circumPixels / ImageOfInterest.Height;
			Left = x - wFrac;
			Right = x + wFrac;
			Top = y - hFrac;
			Bottom = y + hFrac;
			Logger.Debug("MPP = {0:f3}", m_mpp);
			Logger.Debug("Left {0:f3}, Right {1:f3}, Top {2:f3}, Bottom {3:f3}", Left, Right, Top, Bottom);
		}

		/// <summary>
		/// For values outside 0.1 to 2.0, such as the -1 or 0 left by an unset calibration, this
		/// loads the database default for this device and fiber type and writes it to the device
		/// calibration. SelectedFiberInfo must be set first, so Start calls LoadFiberInfos before
		/// this.
		/// </summary>
		private void ValidateMPP()
		{
			// maintain the low-mag microns-per-pixel value if possible...
			if (m_mpp < 0.1 || m_mpp > 2.0)
			{
				// set this flag so close code doesn't overwrite the low-mag value...
				_commitMPP = false;

				// here, m_mpp is outside of the spatial calibration range, so set it
				// to the default value...
				m_mpp = FCProCore.DB.GetDefaultMicronsPerPixel(Microscope.FullName, SelectedFiberInfo.FiberType);
				Microscope.Calibration.MicronsPerPixel = m_mpp;
			}

		}

		/// <summary>
		/// Uses the same inclusive range as ValidateMPP.
		/// </summary>
		public bool IsMPPValid()
		{
			return m_mpp >= 0.1 && m_mpp <= 2.0;
		}

		#endregion

		#region Focus Limits

		private double _rawFocus;
		/// <summary>
		/// Set from OnNewVideoFrame, so the notification goes through the application dispatcher's
		/// Invoke, which blocks until the handlers have run.
		/// </summary>
		public double LiveRawFocus
		{
			get { return _rawFocus; }
			private set
			{
				if (_rawFocus != value)
				{
					_rawFocus = value;
					System.Windows.Application.Current.Dispatcher.Invoke(new Action<string>(NotifyPropertyChanged), "LiveRawFocus");
				}
			}
		}

		/// <summary>
		/// Ends any pending exposure-change wait, then publishes the current focus quality.
		/// </summary>
		private void OnNewVideoFrame(IVideoFrameData frameData)
		{
			if (frameReceived != null)
				frameReceived.Set();
			LiveRawFocus = Microscope.FocusQuality;
		}

		private bool _grabFocus = false;
		private bool _enableFocusCalibration;
		private int _minimumFocus;
		private int _recommendedFocus;
		public bool EnableFocusCalibration
		{
			get { return _enableFocusCalibration; }
			private set
			{
				if (_enableFocusCalibration != value)
				{
					_enableFocusCalibration = value;
					NotifyPropertyChanged("EnableFocusCalibration");
				}
			}
		}

		/// <summary>
		/// An editor value of 0 is stored in the calibration as 255; other values pass through.
		/// _GetFCProLimit does the reverse and truncates fractions, so 0 becomes 255 and back to 0,
		/// while 42 stays 42.
		/// </summary>
		private int _GetProbeLimit(int limit)
		{
            if (limit == 0)
                return 255;
			return limit;
		}

		private int _GetFCProLimit(double limit)
		{
			return ((int)limit) == 255 ? 0 : (int)limit;
		}

		/// <summary>
		/// Values outside 0 to 99 are not stored, but the setter still notifies, rewrites the
		/// calibration and refreshes the device. A minimum at or above the recommended value pushes
		/// recommended up; for example, a minimum of 50 with recommended 40 makes recommended 51. A
		/// minimum of 0 leaves recommended alone.
		/// </summary>
		public int MinimumFocus
		{
			get { return _minimumFocus; }
			set
			{
				if (_minimumFocus != value)
				{
					if (0 <= value && value <= 99)
						_minimumFocus = value;
					NotifyPropertyChanged("MinimumFocus");
					m_calibration.MinRawFocus = _GetProbeLimit(_minimumFocus);
					if (_recommendedFocus <= _minimumFocus && _minimumFocus != 0)
						RecommendedFocus = _minimumFocus + 1;
				    Microscope.UpdateFocusSettings();
				}
			}
		}

		/// <summary>
		/// Accepts 0 to 100. A recommended value at or below the minimum pulls the minimum down;
		/// for example, recommended 30 with a minimum of 45 makes the minimum 29. The cross call
		/// stops because the other setter then finds the minimum below recommended.
		/// </summary>
		public int RecommendedFocus
		{
			get { return _recommendedFocus; }
			set
			{
				if (_recommendedFocus != value)
				{
					if (0 <= value && value <= 100)
						_recommendedFocus = value;
					NotifyPropertyChanged("RecommendedFocus");
					m_calibration.NominalRawFocus = _GetProbeLimit(_recommendedFocus);
					if (_recommendedFocus == 0) // in case low limit is equal to 1 and it tries to set MinimumFocus to 0
						MinimumFocus = 0;
					else if (_minimumFocus >= _recommendedFocus)
						MinimumFocus = _recommendedFocus - 1;
					Microscope.UpdateFocusSettings();
				}
			}
		}

		/// <summary>
		/// Runs only while focus calibration is enabled. It writes the backing fields directly, so
		/// the calibration and device are not touched. A zero limit in the calibration means the
		/// FocusBar default for the selected fiber is used, and a stored 255 is shown as 0.
		/// </summary>
		private void UpdateDefaultFocusLimits()
		{
			if (_enableFocusCalibration)
			{
				_minimumFocus = m_calibration.MinRawFocus == 0
					? _GetFCProLimit(FocusBar.GetDefaultMinimumFocus(m_selectedFiberInfo))
					: _GetFCProLimit(m_calibration.MinRawFocus);
				_recommendedFocus = m_calibration.NominalRawFocus == 0
					? _GetFCProLimit(FocusBar.GetDefaultRecommendedFocus(m_selectedFiberInfo)) 
					: _GetFCProLimit(m_calibration.NominalRawFocus);
                NotifyPropertyChanged("MinimumFocus");
                NotifyPropertyChanged("RecommendedFocus");
			}
		}

		#endregion

        /// <summary>
        /// Runs once. It clears focus limits when focus calibration is disabled, deselects the
        /// private selector, commits microns per pixel if allowed, and detaches the calibrator and
        /// device handlers. It then restores the profile's fiber fields. Connected devices also get
        /// gain reset, tracking off, modes exited and the original calibration back.
        /// </summary>
        public void Close()
		{
			if (_closed)
				return;

			_closed = true;
			Logger.Debug(string.Empty);

			// Both limits are zeroed in the calibration when the focus limits editor was not
			// available for this fiber and device.
			if (!EnableFocusCalibration)
				m_calibration.NominalRawFocus = m_calibration.MinRawFocus = 0;

			((MicroscopeSelector)_micDecorator).SetSelectedMicroscope.ExecuteNow(null);
			if (_commitMPP)
				m_calibration.MicronsPerPixel = m_mpp;
			// Set through the backing field, so no IsBusy notification is raised.
			_isBusy = false;

			// The calibrator is disposed before its progress handler is removed.
			m_lightingCalibrator.Dispose();
			m_lightingCalibrator.ProgressUpdated -= lightingCal_ProgressUpdated;
			m_microscope.PropertyChanged -= microscope_PropertyChanged;
			m_microscope.ButtonPressed -= microscope_ButtonPressed;
		    m_microscope.NewVideoFrame -= OnNewVideoFrame;
			m_microscope.Profile.FiberType = _micsOriginalFiberInfo.FiberType;
			m_microscope.Profile.CladdingDiameter = _micsOriginalFiberInfo.CladdingDiameter;
			m_microscope.Profile.CoreDiameter = _micsOriginalFiberInfo.CoreDiameter;
			if (m_microscope.IsConnected)
			{
				if (_applyGain && m_microscope is SCFMicroscope)
				{
					((SCFMicroscope)m_microscope).SendCommand("GAIN 8");
				}
				m_microscope.IsFiberTrackingEnabled = false;
				m_microscope.ExitLightingCalMode();
				m_microscope.ExitCalibrationMode();
				m_microscope.IsInCalibrationMode = false;
				// Checked before the original calibration goes back onto the device. If the edited
				// calibration's original name matches that calibration and an SCF device holds a
				// stored calibration with that name, "SEL" plus its memory slot selects it on the
				// device.
				var restoreOriginalName = m_microscope.Calibration.Metadata.OriginalName == _micsOriginalCal.Name;
				m_microscope.Calibration = _micsOriginalCal;
				if (restoreOriginalName && m_microscope is SCFMicroscope)
				{
					var storedCal = ((SCFMicroscope)m_microscope).FindStoredCalibration(m_microscope.Calibration.Name);
					if (storedCal != null)
					{
						((SCFMicroscope)m_microscope).SendCommand("SEL " + storedCal.MemorySlot.ToInvariantString());
					}
				}
                if (m_microscope is SCFMicroscope)
                    ((SCFMicroscope) m_microscope).StillImageCapture = _initialCapType;

			}
			StatusText = null;
			// When a selector profile exists and the device is connected, the device's fiber info
			// is set to follow that profile.
			var selector = _container.TryResolve<IMPCSelector>();
			if (selector != null && selector.SelectedProfile != null)
			{
				if (m_microscope.IsConnected)
				    m_microscope.FiberInfo = selector.SelectedProfile.GetFiberInfo();
			}

			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

        /// <summary>
        /// OnModeChanged has cases only for FocusFiber, Lighting, Spatial and FocusValues; other
        /// values change Mode without touching the device.
        /// </summary>
        public enum CalMode
        {
            Undefined = 0,
            FocusFiber = 1,
            Lighting = 2,
            Spatial = 3,
            FocusValues = 4,
            NebulaCentroid = 5,
            Manual = 6,
            FMR = 7,
            FiberSize = 8,
            New = 9,
            CalCentering = 10,
        }

        /// <summary>
        /// Each combined value is a magnification flag plus a capture flag; for example,
        /// LowMagStill is LowMag (1) plus Still (8), which is 9. The CurrentExposureType setter
        /// treats the four single flags as partial updates.
        /// </summary>
        [Flags]
        public enum ExposureType
        {
            LowMag = 1,
            HighMag = 2,
            Live = 4,
            Still = 8,
            LowMagLive = 5,
            LowMagStill = 9,
            HighMagLive = 6,
            HighMagStill = 10
        }
    }
}
