/*
 * Drives a fiber-inspection microscope through a device host object, turning the host's frame,
 * still-image, button, property and test events into microscope state, processed live frames,
 * captures and inspection results. Calibrations live in device memory slots and are converted in
 * both directions, with microns per pixel stored doubled on the device. The profile, calibration
 * and connector selections are each chosen once, lazily, from the device or the settings store,
 * and are then kept in step through device property changes. A capture blocks its caller while a
 * pool thread triggers the device and waits for the still-image handler to set an event. A shared
 * abort event, set when the host is disposed, releases every such wait. Live frames are discarded
 * until Initialize has run once, so video start, calibration loading or first profile access must
 * come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using static EVTARA.FIT.FiberChek.FCProCore;
using EVTARA.FIT.FiberChek.Graphix;
using System.Drawing;
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Logging;
using System.IO;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SmartClassFiber.Firmware;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.Communication;
using System.Threading;

namespace EVTARA.FIT.FiberChek.Microscopes {
	/// <summary>
	/// There are two construction paths. The Dolphin-host constructor leaves _btmDevHost null, so
	/// every member guarded by a _btmDevHost check stays inactive for those devices: auto-focus,
	/// connectors, auto calibration, SSID and the centration settings.
	/// </summary>
	public class SCFMicroscope : MicroscopeBase, IMicroscope, IConnectorDefinitionStore {
		/// <summary>
		/// Stored in a result's AuxInfoPersistent under INSPECTION_SOURCE_PROPERTY. IS_LIVE is an
		/// alias with the same value as LiveInspection, so the two compare equal.
		/// </summary>
		public enum INSPECTION_SOURCE { LiveInspection, Import, StoreAndForward, USB, MPO_12Fiber_12SecMode, IS_LIVE = LiveInspection }

		public const string INSPECTION_SOURCE_PROPERTY = "INSPECTIONSOURCE";

		/// <summary>
		/// Set through SuspendAutoCenter, and while true autoCenterTimer_Tick skips host-side
		/// centring. Video start clears it; video stop, leaving live mode and entering any
		/// calibration mode set it.
		/// </summary>
		private bool m_isAutoCenterSuspended = false;
		/// <summary>
		/// Static, so it is shared by every instance. It holds connection path IDs of devices that
		/// were reset to full-speed USB after an unlock, model read or calibration load failed.
		/// Entries are removed after a successful unlock or once more than 101 live frames have
		/// arrived.
		/// </summary>
		private static List<string> m_ForceFSDevices = new List<string>();
		private static object m_fsDevicesLock = new object();

		/// <summary>
		/// A pending reflash kept across instances. UpdateFirmware stores the serial and package
		/// for old firmware, and a later Initialize on a device with a matching serial flashes
		/// again, disposes the package and resets the device.
		/// </summary>
		private static string _deviceToUpdate = null;
		private static IP5000iFirmwarePackage _packageToUpdate = null;

		/// <summary>
		/// Every command goes through _deviceHost. _btmDevHost refers to the same object when the
		/// BTM constructor is used, and is null otherwise.
		/// </summary>
		private DolphinDeviceHost _deviceHost;
		private BTMDeviceHost _btmDevHost;
		private SCFMicroscopeOptions _micOptions;
		private IMicroscopeSettingsStore _settingsStore;
		private VideoResolution _videoResolution;
		private USBSpeed _currentUSBSpeed;
		private Size m_liveFrameSize = new Size(0, 0);
		/// <summary>
		/// Set whenever a live frame reaches the centre-tracking rate. The ribbon path of
		/// GrabInspectionImages resets it and waits up to one second for it after dropping to low
		/// magnification.
		/// </summary>
		private AutoResetEvent newFrameReceived = new AutoResetEvent(false);
		private object _autoCenterTimerLock = new object();

		public static SCFScriptletManager ScriptletMgr { get; set; }

		/// <summary>
		/// The last fiber centre pushed to the device, in live-frame pixels. New positions are
		/// compared against it so small moves are not re-sent.
		/// </summary>
		private SmartClassFiber.FiberCenter DeviceFiberCenter = new SmartClassFiber.FiberCenter(0, 0);

		/// <summary>
		/// Dolphin host path. Here _fiberCenter is set only by CommonConstruct for the probe and
		/// PCM type groups, and auto-focus stays off because CommonConstruct sets SupportsAutoFocus
		/// to false.
		/// </summary>
		public SCFMicroscope(SCFDeviceInterfaceBase SmartFiberDevInt, SCFMicroscopeOptions options, IMicroscopeSettingsStore settingsStore)
			: base(options.DeviceAutoCenter) {
			_micOptions = options;
			_settingsStore = settingsStore;
			_deviceHost = new DolphinDeviceHost(SmartFiberDevInt);
			CommonConstruct(SmartFiberDevInt.ModelInfo);
		}

		public SCFMicroscope(OrcaBTMDevInterface SmartFiberDevInt, SCFMicroscopeOptions options, IMicroscopeSettingsStore settingsStore)
			: base(options.DeviceAutoCenter) {
			_micOptions = options;
			_settingsStore = settingsStore;
			_deviceHost = _btmDevHost = new BTMDeviceHost(SmartFiberDevInt);
			// Sidewinder frames are handled with width and height swapped (480 by 640), matching
			// the Sidewinder pan normalisation in CommonConstruct. Other BTM devices use 640 by
			// 480.
			if (SmartFiberDevInt.DeviceFamily == DeviceFamily.Sidewinder) {
				_fiberCenter = new Inspection.PInvokeSupport.FiberCenter(480.0, 640.0, 1.0, 307200, _micOptions.UsePInvokeHoleFinder);
			} else {
				_fiberCenter = new Inspection.PInvokeSupport.FiberCenter(640.0, 480.0, 1.0, 307200, _micOptions.UsePInvokeHoleFinder);
			}
			// CommonConstruct runs after the hole finder is chosen. For the third type group it
			// does not replace _fiberCenter, so this choice survives.
			CommonConstruct(SmartFiberDevInt.ModelInfo);
			// Must follow CommonConstruct, which sets SupportsAutoFocus to false for every device.
			// The device's own flag then takes over.
			SupportsAutoFocus = SmartFiberDevInt.SupportsAutoFocus;
			// Insertion auto-focus, device-started tests and auto-focus start and finish are
			// subscribed only here. These handlers never fire for a Dolphin-host instance.
			_btmDevHost.NotifyAFOnInsert = true;
			_btmDevHost.AutoFocusedOnFiberInserted += sturgeon_AutoFocsedOnFiberInserted;
			Version firmware = CurrentFirmware;
			_btmDevHost.TestStarted += deviceHost_TestStarted;
			_btmDevHost.AutoFocusStarted += deviceHost_AutoFocusStarted;
			_btmDevHost.AutoFocusFinished += deviceHost_AutoFocusFinished;
			// Sidewinder devices inspect ribbon fiber, so any calibration and profile already held
			// are switched to Ribbon.
			if (_deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
				if (calibration != null) {
					calibration.FiberType = FiberType.Ribbon;
				}
				if (_profile != null) {
					_profile.FiberType = FiberType.Ribbon;
				}
			}
		}

		/// <summary>
		/// Shared construction, in this order: subscribe device events, map the device type to
		/// microscope type, focus optics and names, set capability flags, try an unlock, reset
		/// panning, and finally hook the property-change, test-finished and disposal events.
		/// </summary>
		private void CommonConstruct(string modelInfo) {
			DeviceAutoCenter = _micOptions.DeviceAutoCenter;
			_deviceHost.NewVideoFrame += OnVideoFrameReceived;
			_deviceHost.NewStillImage += OnNewStillImageReceived;
			_deviceHost.LiveVideoModeChanged += OnDeviceLiveVideoChanged;
			_deviceHost.MagnificationChanged += OnDeviceMagChanged;
			_deviceHost.CaptureButtonPressed += OnDeviceCaptureButtonPressed;
			_deviceHost.MagnificationButtonPressed += OnDeviceMagnificationButtonPressed;
			// Only BTM hosts report the combined test and auto-focus button. Its flags become the
			// two booleans of ButtonEventArgs.
			BTMDeviceHost btmHost = _deviceHost as BTMDeviceHost;
			if (btmHost != null) {
				btmHost.TestAutoFocusButtonPressed += OnDeviceTestAutoFocusButtonPressed;
			}
			ConnectionPathID = _deviceHost.ConnectionPathID;
			// Device types not listed in any case keep the MicroscopeType, names and _fiberCenter
			// they already had.
			switch (_deviceHost.DeviceType) {
				case SCFDeviceType.SCFDeviceP5000i:
				case SCFDeviceType.SCFDeviceP5000C:
				case SCFDeviceType.SCFDeviceP1000i:
				case SCFDeviceType.SCFDeviceBufeo: {
					MicroscopeType = MicroscopeType.FBPi;
					_fiberCenter = new Inspection.PInvokeSupport.FiberCenter(640.0, 480.0, 1.0, 307200, _micOptions.UsePInvokeHoleFinder);
					InitFocus(CLibFocusSupportedOptics.Probe_SCF);
					FullName = "Digital FBP Model 2000";
					ShortName = modelInfo;
					SupportsSpatialCalibration = SupportsLightingCalibration = true;
					break;
				}
				case SCFDeviceType.SCFDeviceMantaRay:
				case SCFDeviceType.SCFDeviceExceed:
				case SCFDeviceType.SCFDeviceExceedLL:
				case SCFDeviceType.SCFDeviceSXV: {
					MicroscopeType = MicroscopeType.FBPi;
					_fiberCenter = new Inspection.PInvokeSupport.FiberCenter(640.0, 480.0, 1.0, 307200, _micOptions.UsePInvokeHoleFinder);
					InitFocus(CLibFocusSupportedOptics.Probe_SCF);
					// PCM devices show the model with a suffix in both names. For example, a model
					// string M becomes M (PCM) for ShortName and FullName alike.
					ShortName = modelInfo + " (PCM)";
					FullName = ShortName;
					SupportsSpatialCalibration = SupportsLightingCalibration = true;
					break;
				}
				case SCFDeviceType.SCFDeviceFVA:
				case SCFDeviceType.SCFDeviceSurrey:
				case SCFDeviceType.SCFDeviceSandPiper:
				case SCFDeviceType.SCFDeviceSandPiperP:
				case SCFDeviceType.SCFDeviceGrayling:
				case SCFDeviceType.SCFDeviceVAF:
				case SCFDeviceType.SCFDeviceSandPiperCP:
				case SCFDeviceType.SCFDeviceSandPiperN:
				case SCFDeviceType.SCFDeviceEUSBSenior:
				case SCFDeviceType.SCFDeviceTribird:
				case SCFDeviceType.SCFDeviceGrison:
				case SCFDeviceType.SCFDeviceBlackBird: {
					// Picks the optics per model. Each of the twelve outer cases has a branch
					// here, so every outer case sets MicroscopeType and its focus optics.
					switch (_deviceHost.DeviceType) {
						case SCFDeviceType.SCFDeviceTribird:
						case SCFDeviceType.SCFDeviceGrison:
						case SCFDeviceType.SCFDeviceBlackBird: {
							MicroscopeType = MicroscopeType.FBPi;
							InitFocus(CLibFocusSupportedOptics.Probe_SCF);
							break;
						}
						case SCFDeviceType.SCFDeviceFVA:
						case SCFDeviceType.SCFDeviceGrayling: {
							MicroscopeType = MicroscopeType.FVi;
							InitFocus(CLibFocusSupportedOptics.Sturgeon_400X);
							break;
						}
						case SCFDeviceType.SCFDeviceSurrey:
						case SCFDeviceType.SCFDeviceVAF: {
							MicroscopeType = MicroscopeType.FV400XLi;
							InitFocus(CLibFocusSupportedOptics.Sturgeon_400X_LONG);
							break;
						}
						case SCFDeviceType.SCFDeviceSandPiper:
						case SCFDeviceType.SCFDeviceSandPiperCP: {
							MicroscopeType = MicroscopeType.FV200Xi;
							InitFocus(CLibFocusSupportedOptics.Sturgeon_200X);
							break;
						}
						case SCFDeviceType.SCFDeviceSandPiperP:
						case SCFDeviceType.SCFDeviceSandPiperN:
						case SCFDeviceType.SCFDeviceEUSBSenior: {
							MicroscopeType = MicroscopeType.FV80Xi;
							InitFocus(CLibFocusSupportedOptics.Sturgeon_80X);
							break;
						}
					}
					ShortName = modelInfo;
					// Probe-style (FBPi) devices in this group store one lighting value. The FV
					// scopes store separate values per magnification, which the Exposure property
					// uses to choose between low and high.
					if (MicroscopeType == MicroscopeType.FBPi) {
						FullName = ShortName;
						LightingCalSupport = LightingCalSupport.SingleLightingValue;
						if (_deviceHost.DeviceType == SCFDeviceType.SCFDeviceBlackBird) {
							FullName = "Sidewinder";
						}
					} else {
						// Only a leading FVA is tested, but Replace swaps every occurrence. A
						// ShortName of FVA-1 becomes FVD-1.
						FullName = ShortName.StartsWith("FVA") ? ShortName.Replace("FVA", "FVD") : ShortName;
						LightingCalSupport = LightingCalSupport.AllLightingValues;
					}
					break;
				}
			}
			// These flags override the per-type values set above. Spatial and lighting calibration
			// are forced on for every type, and capture mode stays off for Sidewinder.
			SupportsInspection = true;
			if (_deviceHost.DeviceFamily != DeviceFamily.Sidewinder) {
				SupportsCaptureMode = true;
			}
			SupportsAutoCenter = true;
			SupportsAutoFocus = false;
			SupportsMagnificationChange = true;
			SupportsSpatialCalibration = SupportsLightingCalibration = true;
			isLiveVideo = true;
			// A failed unlock may add the device to the forced full-speed list and reset its USB;
			// see AddDeviceToFSList.
			UnlockDevice();
			Version firmware = CurrentFirmware;
			string label = _deviceHost.Label;
			// Pan is reset to zero and pushed to the device before the normalised pan is derived.
			// With PanX 0 on a 640-wide frame, (0 + 160) / 640 gives 0.25; on Sidewinder, (0 +
			// 120) / 480 gives 0.25 as well.
			_deviceHost.PanX = 0;
			_deviceHost.PanY = 0;
			_deviceHost.UpdatePanXY();
			if (_deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
				_panXnormalized = (_deviceHost.PanX + 120.0) / 480.0;
				_panYnormalized = (_deviceHost.PanY + 160.0) / 640.0;
				liveFrameWidth = 480.0;
				liveFrameHeight = 640.0;
			} else {
				_panXnormalized = (_deviceHost.PanX + 160.0) / 640.0;
				_panYnormalized = (_deviceHost.PanY + 120.0) / 480.0;
				liveFrameWidth = 640.0;
				liveFrameHeight = 480.0;
			}
			// The live-video watchdog stays off until the device reports the application USB
			// state. deviceHost_PropertyChanged switches it again whenever USBAppState changes.
			if (_deviceHost.IsNotResponding || _deviceHost.USBAppState != USBAppState.Application) {
				EnableLiveVideoWatchdogTimer = false;
			}
			// Subscribed last, so the pan and unlock changes made above are not routed into these
			// handlers.
			_deviceHost.PropertyChanged += deviceHost_PropertyChanged;
			_deviceHost.TestFinished += deviceHost_TestFinished;
			_deviceHost.Disposed += deviceHost_Disposed;
		}

		/// <summary>
		/// Routes device property changes into microscope state. Names not listed are ignored.
		/// </summary>
		private void deviceHost_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case "USBAppState": {
					EnableLiveVideoWatchdogTimer = _deviceHost.USBAppState == USBAppState.Application;
					break;
				}
				// Same normalisation as in CommonConstruct: pan plus a quarter of the axis length,
				// divided by the axis length, with the Sidewinder axes swapped. A PanY of -40 on a
				// 480-high frame gives (-40 + 120) / 480, about 0.167.
				case "PanX": {
					if (_deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
						_panXnormalized = (_deviceHost.PanX + 120.0) / 480.0;
					} else {
						_panXnormalized = (_deviceHost.PanX + 160.0) / 640.0;
					}
					break;
				}
				case "PanY": {
					if (_deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
						_panYnormalized = (_deviceHost.PanY + 160.0) / 640.0;
					} else {
						_panYnormalized = (_deviceHost.PanY + 120.0) / 480.0;
					}
					break;
				}
				case "VideoState": {
					// Starts video only when the device turned it on and the microscope is not
					// already on. A device-side start is mirrored without a second start.
					if (_deviceHost.VideoState && this.VideoState != VideoState.On) {
						StartVideo();
					}
					break;
				}
				// Forwarding ConnectionType through NotifyPropertyChanged also triggers the
				// delayed OnConnectionTypeChanged in the override below.
				case "TestedImageOverlays":
				case "ConnectionType":
				case "CaptureButtonMode": {
					NotifyPropertyChanged(e.PropertyName);
					break;
				}
				case "SelectedProfileHandle": {
					OnSelectedProfileHandleChanged();
					break;
				}
				case "SelectedCalibrationIndex": {
					OnSelectedCalibrationIndexChanged();
					break;
				}
				case "IsAutoCalEnabled": {
					OnIsAutoCalEnabledChanged();
					break;
				}
				case "SelectedConnectorHandle": {
					OnSelectedConnectorHandleChanged();
					break;
				}
				case "LiveFrameSize":
				case "FrameSize": {
					// Small frames map to 640x480 and any other size to 1280x960. The setter
					// notifies only on a real change.
					this.VideoResolution = _deviceHost.FrameSize == LiveVideoParameters.Small ? VideoResolution._640x480 : VideoResolution._1280x960;
					break;
				}
			}
		}

		private void OnDeviceLiveVideoChanged() {
			this.VideoState = _deviceHost.VideoState ? VideoState.On : VideoState.Off;
			NotifyPropertyChanged("IsLiveVideo");
		}

		private void OnDeviceCaptureButtonPressed() {
			// The button event is queued with DispatcherBeginInvoke, so subscribers run on the
			// dispatcher rather than on the thread that delivered the device event.
			FCProCore.App.ThreadMarshaller.DispatcherBeginInvoke(new EventHandler<ButtonEventArgs>(RaiseButtonPressedEvent), this, new ButtonEventArgs(false, true));
		}

		private void OnDeviceTestAutoFocusButtonPressed(int flags) {
			// Bit 0 of flags fills the first ButtonEventArgs argument and bit 1 the second. Flags
			// 3 sets both; flags 2 sets only the second.
			FCProCore.App.ThreadMarshaller.DispatcherBeginInvoke(new EventHandler<ButtonEventArgs>(RaiseButtonPressedEvent), this, new ButtonEventArgs((flags & 1) == 1, (flags & 2) == 2));
		}

		private void OnDeviceMagnificationButtonPressed() {
			// Pressing the device magnification button cancels the forced auto-centre that
			// CheckLiveAutoCenter turns on after losing the fiber.
			m_bKeepAutoCenterOn = false;
			FCProCore.App.ThreadMarshaller.DispatcherBeginInvoke(new EventHandler<ButtonEventArgs>(RaiseButtonPressedEvent), this, new ButtonEventArgs(false, false, true));
		}

		private void OnDeviceMagChanged() {
			// Only ZoomLevel.P1000 counts as high; every other zoom level maps to low.
			Magnification = _deviceHost.Magnification == ZoomLevel.P1000 ? MagnificationType.High : MagnificationType.Low;
		}

		private void _UpdateDeviceFiberCenter() {
			// A threshold of -1 always passes the squared-distance test, because a sum of squares
			// is never negative. The centre is therefore sent unconditionally.
			_UpdateDeviceFiberCenterIfNecessary(-1.0);
		}

		/// <summary>
		/// True for every type except the four FV microscope types, whose fiber location is used
		/// unchanged.
		/// </summary>
		private bool _RequiresCoordinateTransform {
			get {
				return (MicroscopeType != MicroscopeType.FVi && MicroscopeType != MicroscopeType.FV80Xi && MicroscopeType != MicroscopeType.FV400XLi && MicroscopeType != MicroscopeType.FV200Xi);
			}
		}

		/// <summary>
		/// Pushes the found fiber centre to the device when its squared distance from the last sent
		/// centre exceeds threshold. For probe types the location is made absolute and multiplied
		/// by the frame size, so 0.5, 0.5 becomes 320, 240 on 640 by 480. With threshold 16, a move
		/// from 320,240 to 323,243 gives 18 and is sent; 322,242 gives 8 and is not.
		/// </summary>
		private void _UpdateDeviceFiberCenterIfNecessary(double threshold) {
			FiberCircle center = GetFiberLocation();
			if (center != null) {
				if (this._RequiresCoordinateTransform) {
					center = this._fiberCenter.GetAbsoluteLocation(center);
				}
				if (this._RequiresCoordinateTransform) {
					center.XCenter *= this.liveFrameWidth;
					center.YCenter *= this.liveFrameHeight;
				}
				if (Math.Pow(DeviceFiberCenter.XCenter - center.XCenter, 2.0) + Math.Pow(DeviceFiberCenter.YCenter - center.YCenter, 2.0) > threshold) {
					DeviceFiberCenter.XCenter = center.XCenter;
					DeviceFiberCenter.YCenter = center.YCenter;
					// The field is changed in place and then assigned to the device. It therefore
					// also holds the value last sent, ready for the next comparison.
					_deviceHost.FiberCenter = DeviceFiberCenter;
				}
			}
		}

		/// <summary>
		/// After the base notification, a FiberCircle change on devices with 1.7 focus queues a
		/// centre update with threshold 16 (a move of more than four pixels) on the thread pool.
		/// This happens only when the Milliseconds component of the time since the last
		/// magnification change exceeds 750.
		/// </summary>
		protected override void NotifyPropertyChanged(string propertyName) {
			base.NotifyPropertyChanged(propertyName);
			if (propertyName.Equals("FiberCircle") && this.Supports1Dot7Focus) {
				if ((DateTime.Now - this._lastMagnificationChange).Milliseconds > 750) {
					ThreadPool.QueueUserWorkItem((WaitCallback)(t =>
							 {
								 _UpdateDeviceFiberCenterIfNecessary(16);
							 }));
				}
			}
			// A ConnectionType change reconfigures frame size and compression after a one-second
			// delay on a pool thread.
			if (propertyName == "ConnectionType") {
				this.OnConnectionTypeChanged(true);
			}
		}

		/// <summary>
		/// Without a loaded calibration table the limit defaults to 10 slots. Otherwise it is the
		/// number of slots the device reported, active or not.
		/// </summary>
		public override int MaxNumCalibrations {
			get {
				return (_deviceHost.DeviceCalibrations == null) ? 10 : _deviceHost.DeviceCalibrations.Keys.Count;
			}
		}

		/// <summary>
		/// EUSBSenior gets fixed values without a database lookup. EUSBStd borrows the Tribird
		/// default. Sidewinder takes the database default but switches it to ribbon fiber with the
		/// Sidewinder ribbon microns per pixel.
		/// </summary>
		public override Calibration GetDefaultCalibration() { 
			MicroscopeBase.Logger.Debug("");

			if(DeviceType == SCFDeviceType.SCFDeviceEUSBSenior) {
				return new Calibration() {
					MicroscopeName = "FVDi-2030",
					MicronsPerPixel = 2.925,
					LowMagExposureLive = 25,
					LowMagExposureStill = 25,
					HighMagExposureLive = 33,
					HighMagExposureStill = 60,
					FiberType = FiberType.Simplex,
					Metadata = {IsNewCalibration = true},
				};
			}

			switch (_deviceHost.DeviceFamily) {
				case DeviceFamily.EUSBStd: {
					return FCProCore.DB.GetDefaultCalibration(this, SCFDeviceType.SCFDeviceTribird.ToString());
				}
				case DeviceFamily.Sidewinder: {
					Calibration calibration = DB.GetDefaultCalibration(this);
					calibration.MicronsPerPixel = DB.GetDefaultMicronsPerPixel("Sidewinder", FiberType.Ribbon);
					calibration.FiberType = FiberType.Ribbon;
					return calibration;
				}
				default: {
					return DB.GetDefaultCalibration(this);
				}
			}
		}

		/// <summary>
		/// Read from the options given at construction. It gates every profile push to the device.
		/// </summary>
		public bool PerformInspectionOnDevice {
			get {
				return _micOptions.PerformInspectionOnDevice;
			}
		}

		/// <summary>
		/// The three probe types keep this setting in the host-side settings store. Every other
		/// type reads and writes it on the device.
		/// </summary>
		public bool InspectOutsideZones {
			get {
				switch (DeviceType) {
					case SCFDeviceType.SCFDeviceP5000i:
					case SCFDeviceType.SCFDeviceP1000i:
					case SCFDeviceType.SCFDeviceP5000C: {
						return this._settingsStore.InspectOutsideZones;
					}
					default: {
						return this._deviceHost.InspectOutsideZones;
					}
				}
			}
			set {
				switch (DeviceType) {
					case SCFDeviceType.SCFDeviceP5000i:
					case SCFDeviceType.SCFDeviceP1000i:
					case SCFDeviceType.SCFDeviceP5000C: {
						_settingsStore.InspectOutsideZones = value;
						break;
					}
					default: {
						this._deviceHost.InspectOutsideZones = value;
						break;
					}
				}
			}
		}
		/// <summary>
		/// The three NTSC properties pass straight through to the device. Each raises a change
		/// notification only when the value actually differs.
		/// </summary>
		public double NTSC_MPP
		{
			get
			{
				return this._deviceHost.NTSCMicronsPerPixel;
			}
			set
			{
				if (this._deviceHost.NTSCMicronsPerPixel != value)
				{
					this._deviceHost.NTSCMicronsPerPixel = value;
					this.NotifyPropertyChanged("NTSC_MPP");
				}
			}
		}
		public string NTSC_FiberKind
		{
			get
			{
				return this._deviceHost.NTSCFiberKind;
			}
			set
			{
				if (this._deviceHost.NTSCFiberKind != value)
				{
					this._deviceHost.NTSCFiberKind = value;
					this.NotifyPropertyChanged("NTSC_FiberKind");
				}
			}
		}
		public double NTSC_CladdingDiameter
		{
			get
			{
				return this._deviceHost.NTSCCladdingDiameter;
			}
			set
			{
				if (this._deviceHost.NTSCCladdingDiameter != value)
				{
					this._deviceHost.NTSCCladdingDiameter = value;
					this.NotifyPropertyChanged("NTSC_CladdingDiameter");
				}
			}
		}

		public bool IsNoAnalogBufeo {
			get {
				return this._deviceHost.IsNoAnalogBufeo ;
			}
		}

		/// <summary>
		/// A null image gives null rather than a bitmap.
		/// </summary>
		public static Graphix.Image CreateBitmap(VideoImage image) {
			if(image != null) {
				return FCProImage.CreateBitmap(image.Image, image.Width, image.Height);
			}
			return null;
		}

		/// <summary>
		/// Written only from processed live frames in OnVideoFrameReceived here. It stays 0 by 0
		/// until the first processed frame arrives.
		/// </summary>
		public override Size LiveFrameSize {
			get {
				return m_liveFrameSize;
			}
			protected set {
				m_liveFrameSize = value;
			}
		}

		public VideoResolution VideoResolution {
			get {
				return _videoResolution;
			}
			protected set {
				if (_videoResolution != value) {
					_videoResolution = value;
					NotifyPropertyChanged("VideoResolution");
				}
			}
		}

		/// <summary>
		/// A fixed exposure increment of 0.1 for every device type.
		/// </summary>
		public override double ExposureStep {
			get { return 0.1; }
		}

		/// <summary>
		/// With per-magnification lighting, the low value lives in Exposure and the high value in
		/// HighExposure; otherwise one value serves both. A magnification other than Low or High
		/// falls through to Exposure.
		/// </summary>
		public override double Exposure {
			get {
				if (LightingCalSupport == LightingCalSupport.AllLightingValues) {
					switch (this.Magnification) {
						case MagnificationType.Low: {
							return _deviceHost.Exposure;
						}
						case MagnificationType.High: {
							return _deviceHost.HighExposure;
						}
					}
				}
				return _deviceHost.Exposure;
			}
			set {
				if (LightingCalSupport == LightingCalSupport.AllLightingValues) {
					switch (Magnification) {
						case MagnificationType.Low: {
							_deviceHost.Exposure = value;
							break;
						}
						case MagnificationType.High: {
							_deviceHost.HighExposure = value;
							break;
						}
					}
				} else {
					_deviceHost.Exposure = value;
				}
				// Notifies even when the value did not change.
				NotifyPropertyChanged("Exposure");
			}
		}

		/// <summary>
		/// Only BTM hosts keep separate still exposures per magnification. Dolphin hosts share the
		/// live Exposure value for stills.
		/// </summary>
		public double ExposureStill {
			get {
				if (_deviceHost is BTMDeviceHost) {
					switch (Magnification) {
						case MagnificationType.Low: {
							return _deviceHost.LowExposureStill;
						}
						case MagnificationType.High: {
							return _deviceHost.HighExposureStill;
						}
					}
				}
				return _deviceHost.Exposure;
			}
			set {
				if (_deviceHost is BTMDeviceHost) {
					switch (Magnification) {
						case MagnificationType.Low: {
							_deviceHost.LowExposureStill = value;
							break;
						}
						case MagnificationType.High: {
							_deviceHost.HighExposureStill = value;
							break;
						}
					}
				} else {
					_deviceHost.Exposure = value;
				}
				NotifyPropertyChanged("ExposureStill");
			}
		}

		/// <summary>
		/// The getter ignores any value stored through the setter and always reports the fixed
		/// sensor string.
		/// </summary>
		public override string Sensor {
			get { return "UI1543-M-WO"; }
			protected set {
				base.Sensor = value;
			}
		}

		public string Model {
			get { return _deviceHost.Model; }
		}

		/// <summary>
		/// Strips a leading 0x, so a serial reported as 0x1A2B reads 1A2B. Null and other values
		/// are returned unchanged.
		/// </summary>
		public override string SerialNumber
		{
			get
			{
				string serial = _deviceHost.SerialNumber;
				if ((serial != null) && serial.StartsWith("0x"))
				{
					return serial.Substring(2);
				}
				return serial;
			}
		}

		public string Label {
			get { return _deviceHost.Label; }
		}

		/// <summary>
		/// Builds the ID from the short name with underscores turned into dashes, collapsed to a
		/// family name when it contains one, followed by the label. A ShortName of P5000i_X with
		/// label L gives P5000i_L; a name such as Foo_Bar gives Foo-Bar_L.
		/// </summary>
		public string UniqueID {
			get {
				string unique = ShortName.Replace('_', '-');
				if (unique.Contains("P5000i")) {
					unique = "P5000i";
				} else if (unique.Contains("P1000i")) {
					unique = "P1000i";
				} else if (unique.Contains("FiberChek")) {
					unique = "FiberChek";
				}
				return unique + "_" + Label;
			}
		}

		/// <summary>
		/// Null for Dolphin hosts.
		/// </summary>
		public string SSID {
			get {
				if (_btmDevHost != null) {
					return _btmDevHost.SSID;
				}
				return null;
			}
		}

		public string ProductCode {
			get { return _deviceHost.ProductCode; }
		}

		public string HardwareAssembly {
			get { return _deviceHost.GetHardwareAssembly(); }
		}

		public string HardwareVersion {
			get { return _deviceHost.GetHardwareVersion(); }
		}

		public Version FirmwareVersion {
			get { return _deviceHost.FirmwareVersion; }
		}

		public DateTime ManufacturingDate {
			get { return _deviceHost.ManufacturingDate; }
		}

		public override bool IsNotResponding {
			get { return _deviceHost.IsNotResponding; }
		}

		/// <summary>
		/// The frame built by the still handler during a grab. GrabImage clears the reference
		/// first, so a timed-out grab leaves null behind.
		/// </summary>
		private VideoImage m_LastFrameReceived = null;
		private class CurrentGrabInfo {
			public MicroscopeFrameData Frame { get; set; }
		}

		private CurrentGrabInfo m_CurrentGrabInfo = null;
		private AutoResetEvent m_StillImageReceived = new AutoResetEvent(false);
		private AutoResetEvent m_InspectionImagesReceived = new AutoResetEvent(false);
		private List<MicroscopeFrameData> m_InspectionImages = new List<MicroscopeFrameData>();
		/// <summary>
		/// None ignores stills except for the public event. The two waiting states decide which
		/// buffer OnNewStillImageReceived fills and which event it sets.
		/// </summary>
		private enum StillImageState { WaitingForInspectionImages, WaitingForStillImage, None };
		private StillImageState m_StillImageState = StillImageState.None;

		/// <summary>
		/// True until Initialize runs once. Live frames are discarded while it is true.
		/// </summary>
		private bool NeedsInitialization = true;
		/// <summary>
		/// A manual-reset event set by deviceHost_Disposed and never reset in this class. Once set,
		/// every later wait for stills, inspection images or test results returns at once.
		/// </summary>
		private ManualResetEvent _abortAllWaitHandle = new ManualResetEvent(false);

		/// <summary>
		/// In inspection mode each still is stored, and the waiter is released when the count
		/// reaches exactly two; a third still would not signal again. In still mode the frame
		/// becomes the grab result, and the state returns to None before the waiter is woken, so
		/// later stills reach only StillImageReceived.
		/// </summary>
		private void OnNewStillImageReceived(object sender, VideoImageEventArgs args) {
			MicroscopeFrameData frame = null;
			if (m_StillImageState == StillImageState.WaitingForInspectionImages) {
				frame = new MicroscopeFrameData(args.Image);
				// High-magnification frames carry the current normalised pan.
				if (IsImageHighMag(frame)) {
					frame.PanX = this._panXnormalized;
					frame.PanY = this._panYnormalized;
				}
				m_InspectionImages.Add(frame);
				if (m_InspectionImages.Count == 2) {
					m_InspectionImagesReceived.Set();
				}
			} else if (m_StillImageState == StillImageState.WaitingForStillImage) {
				m_CurrentGrabInfo = new CurrentGrabInfo();

				frame = new MicroscopeFrameData(args.Image);
				// When the device reported a centre with a negative radius, the radius is derived
				// from the profile. A 125 µm cladding at 0.5 µm per pixel gives 0.5 × 125 / 0.5 =
				// 125 pixels.
				if (this._micOptions.DeviceAutoCenter && this._deviceHost.FindCenterOnCapture && frame != null && frame.Metadata != null && frame.Metadata.FiberCircle != null && frame.Metadata.FiberCircle.Radius < 0) {
					frame.Metadata.FiberCircle.Radius = 0.5 * this.Profile.CladdingDiameter / frame.Metadata.MicronsPerPixel;
				}
				if (IsImageHighMag(frame)) {
					frame.PanX = this._panXnormalized;
					frame.PanY = this._panYnormalized;
				}
				m_CurrentGrabInfo.Frame = frame;
				LastCapturedImage = frame;
				m_StillImageState = StillImageState.None;
				m_StillImageReceived.Set();
			}
			// Subscribers get every still. When no waiting state claimed it, a frame is built here
			// and tagged with the current magnification.
			if (StillImageReceived != null) {
				if (frame == null) {
					frame = new MicroscopeFrameData(args.Image);
					frame.Metadata.Magnification = magnification;
				}
				StillImageReceived(this, frame);
			}
		}

		public event Action<MicroscopeFrameData> NewVideoFrameRaw;

		private int frameCount = 0;

		/// <summary>
		/// Handles each live frame in order: update the frame-rate peak, feed raw subscribers, drop
		/// frames after a magnification change, and then, once initialised, build the processed
		/// frame with pan, histogram, focus and enhancement before publishing it.
		/// </summary>
		private void OnVideoFrameReceived(object sender, VideoImageEventArgs args) {
			// Frame rate is measured over windows of at least 1000 ms, and only the highest value
			// is kept. 31 frames over 1020 ms gives 1000 × 31 / 1020, about 30.4.
			if (LastLiveFrame != null) {
				_framesPerSecondCounter++;
				_framesPerSecondAccumulatorMS += (DateTime.Now - _lastLiveFrameTime).Milliseconds;
				if (_framesPerSecondAccumulatorMS >= 1000) {
					double calcedFramesPerSecond = 1000.0 * _framesPerSecondCounter / (double)_framesPerSecondAccumulatorMS;
					if (calcedFramesPerSecond > _framesPerSecond) {
						_framesPerSecond = calcedFramesPerSecond;
					}
					_framesPerSecondCounter = 0;
					_framesPerSecondAccumulatorMS = 0;
				}
			}
			_lastLiveFrameTime = DateTime.Now;
			
			// Raw subscribers see every frame, including those ignored below and those arriving
			// before initialisation.
			if (NewVideoFrameRaw != null) {
				NewVideoFrameRaw(new MicroscopeFrameData(args.Image));
			}

			// IgnoreFrames is 4 after a magnification change. Frames that leave it above zero are
			// dropped, so three frames are skipped and the fourth is processed.
			if (IgnoreFrames > 0) {
				if (--IgnoreFrames > 0) {
					return;
				}
			}

			
			// After 101 frames, each further frame calls RemoveDeviceFromFSList. That call changes
			// nothing unless the device is listed and the speed is FS.
			if(frameCount++ > 100) {
				RemoveDeviceFromFSList();
			}

			if (this.VideoState.IsOn() && !NeedsInitialization) {

				MicroscopeFrameData frame = new MicroscopeFrameData(args.Image);
				if (IsImageHighMag(frame, true)) {
					frame.PanX = this._panXnormalized;
					frame.PanY = this._panYnormalized;
				}
				SetHistogram(frame);
				// Assigned under the lock that CheckLiveAutoCenter and OnMagnificationChangedImpl
				// also take before touching the last live frame.
				lock(lastLiveFrameLock) {
					this._lastLiveFrame = frame;
				}
				// The centre-tracking request and newFrameReceived are signalled every
				// _centerTrackingRate + 1 frames, and the counter restarts. With a rate of 2 that
				// is every third frame.
				if (_numFramesSinceLastCenterTrack >= _centerTrackingRate) {
					requestWaiting.Set();
					newFrameReceived.Set();
					_numFramesSinceLastCenterTrack = 0;
				} else {
					_numFramesSinceLastCenterTrack++;
				}
				var devHost = _deviceHost;

				FocusValue focus;
				// When the device sends its own focus score, focus is read from frame metadata and
				// only the region is computed here. Otherwise focus is computed on the host, using
				// the last known fiber circle if there is one.
				if (!devHost.SendFocus) {
					focus = CalculateFocus(frame, _fiberCenter.Known() ? _fiberCenter.Last(frame) : null);
				} else {
					focus = new FocusValue();
					focus.Focus = frame.Metadata.FocusQuality;
					focus.FocusHW = frame.Metadata.FocusHighWaterMark;
					focus.Region = GetFocusRegion(focus.Focus);
					frame.Metadata.FocusRegion = focus.Region;
				}
				FocusQuality = focus.Focus;
				FocusQualityMax = focus.FocusHW;
				FocusQualityRegion = focus.Region;

				m_liveFrameSize.Height = args.Image.Height;
				m_liveFrameSize.Width = args.Image.Width;
				CalculateMPP(args.Image);
				// Host-side contrast enhancement runs only when the device applies none itself.
				if (devHost.EnhanceUSBContrast == ImageContrast.NoEnhancement) {
					ApplyImageEnhancement(frame);
				}

				if (IsCheckFiberInsertionEnabled) {
					CheckForFiberInsertion(frame);
				}

				LastLiveFrame = frame;
				RaiseNewVideoFrameEvent(frame, focus);
			}
		}

		private int _mppCalcFrameCounter = 0;
		/// <summary>
		/// Runs on frames 1, 11, 21 and so on while continuous MPP is enabled: the counter wraps at
		/// 10 and only the value 1 triggers. A computed 0.65 at high magnification is doubled to
		/// 1.3 and sent as UMPERPIXEL 1.3. Zero, negative or infinite results, and thrown errors,
		/// send nothing.
		/// </summary>
		private void CalculateMPP(VideoImage image) {
			if (_enableContinuousMPPCalc == false) return;
			_mppCalcFrameCounter++;
			_mppCalcFrameCounter %= 10;
			if (_mppCalcFrameCounter == 1) {
				lock (this) {
					float mpp = 0;
					try {
						mpp = MPPCalculator.ComputeUMPerPixel(image.Image, image.Width, image.Height, 125000);
						if (this.Magnification == MagnificationType.High) {
							mpp *= 2.0f;
						}
					} catch {
					}
					if ((mpp > 0) && (float.IsPositiveInfinity(mpp) == false)) {
						_deviceHost.SendCommand("UMPERPIXEL " + Math.Round((double)mpp, 3).ToInvariantString());
					}
				}
			}
		}

		/// <summary>
		/// Calibrations read from the device. Null means the list is rebuilt on the next
		/// GetCalibrations, which both commit paths force.
		/// </summary>
		private IList<Calibration> _cachedCalibrations = null;

		/// <summary>
		/// Becomes true once the device returns a calibration table. Until then, LoadCalibrations
		/// asks the device again on every call.
		/// </summary>
		private bool m_CalsLoaded = false;

		protected Calibration AutoCalibration { get; set; }

		private bool _enableContinuousMPPCalc = false;
		/// <summary>
		/// Continuous host MPP measurement applies only to dynamic-MPP simplex calibrations on
		/// MantaRay-family devices whose firmware is at or below a per-type version. Everything
		/// else returns false. It reads calibration directly, so a calibration must be set.
		/// </summary>
		private bool ShouldEnableContinuousMPPCalc() {
			if (calibration.DynamicMPP == false) return false;
			if (calibration.FiberType != FiberType.Simplex) return false;
			if (DeviceFamily == DeviceFamily.MantaRay) {
				if (DeviceType == SCFDeviceType.SCFDeviceP5000C || DeviceType == SCFDeviceType.SCFDeviceP1000i) {
					return FirmwareVersion <= new Version("2.0.273.3264");
				}
				return FirmwareVersion <= new Version("2.0.1213.3264");
			}
			return false;
		}

		/// <summary>
		/// The first call loads from the device, initialising it if needed. Later calls return the
		/// same list until a commit clears the cache.
		/// </summary>
		public override IEnumerable<Calibration> GetCalibrations() {
			if (_cachedCalibrations == null) {
				_cachedCalibrations = GetCalsFromDevice().ToList();
			}
			return _cachedCalibrations;
		}

		/// <summary>
		/// Saves one calibration with data and metadata, then drops the cache so the next read
		/// reflects device memory.
		/// </summary>
		protected override void CommitSingleImpl(Calibration savedCal) {
			SaveCalibration(savedCal, true, true, false);
			_cachedCalibrations = null;
		}

		/// <summary>
		/// Deletions run before the save. SaveCalibrations then marks every slot inactive and
		/// rewrites only the calibrations passed to it.
		/// </summary>
		protected override void CommitChangesImpl(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals) {
			foreach (Calibration cal in deletedCals) {
				DeleteCalibration(cal);
			}
			SaveCalibrations(savedCals.ToList(), true, true);
			_cachedCalibrations = null;
		}

		public override Version CurrentFirmware {
			get {
				if (this._deviceHost != null) {
					return _deviceHost.FirmwareVersion;
				}
				return base.CurrentFirmware;
			}
		}

		/// <summary>
		/// Null unless the firmware package is a FirmwarePackageBase. The version depends on the
		/// model and the current firmware.
		/// </summary>
		public override Version NewFirmware {
			get {
				var package = FirmwarePackage as FirmwarePackageBase;
				return package != null ? new SCFFirmwarePackageInfo(package.Info).GetVersion(Model, CurrentFirmware) : null;
			}
		}

		/// <summary>
		/// False when no package is set. Otherwise it returns the result of UpdateFirmware, which
		/// throws for a non-P5000i package family.
		/// </summary>
		public override bool UpgradeFirmware() {
			return FirmwarePackage != null && UpdateFirmware(FirmwarePackage);
		}

		/// <summary>
		/// Requires a P5000IBunny package, and the hex is read before the package may be disposed.
		/// For firmware 1.x with minor below 5 and revision at most 860, the package is kept and
		/// the serial remembered, and Initialize later flashes again. For any other firmware the
		/// package is disposed before flashing.
		/// </summary>
		public bool UpdateFirmware(IP5000iFirmwarePackage firmwarePackage) {
			if (firmwarePackage.Family != FirmwareFamily.P5000IBunny) {
				throw new ArgumentException("The given firmware package is not for P5000i.");
			}
			byte[] data = firmwarePackage.GetHex(Model, CurrentFirmware);

			//There is a problem while flashing.  The device stops responding after flash completes.  Done this way to workaround until the problem
			//can be solved.
			if (CurrentFirmware.Major == 1 && CurrentFirmware.Minor < 5 && CurrentFirmware.Revision <= 860) {
				_deviceToUpdate = SerialNumber;
				_packageToUpdate = firmwarePackage;
			} else {
				firmwarePackage.Dispose();
			}

			// Only Success counts as success.
			FirmwareResult result = _deviceHost.UpdateFirmware(data);
			return result == FirmwareResult.Success;
		}

		/// <summary>
		/// Low magnification doubles the calibration value, and small live frames double it again.
		/// A 0.7 calibration gives 1.4 at low magnification and 2.8 for small live video. Without a
		/// calibration the starting value is 0.5.
		/// </summary>
		public override double GetMicronsPerPixel(MagnificationType mag, bool isLiveVideo) {
			double mpp = 0.5;
			if (Calibration != null) {
				if (mag == MagnificationType.Low) {
					mpp = Calibration.MicronsPerPixel * 2.0;
				} else {
					mpp = Calibration.MicronsPerPixel;
				}
			}
			if (isLiveVideo && _deviceHost.FrameSize == LiveVideoParameters.Small) {
				mpp *= 2.0;
			}
			return mpp;
		}

		public bool GetFCMobileEnabled(out bool status) {
			return _deviceHost.GetFCMobileEnabled(out status);
		}

		public bool IsFCMobileEnabled {
			get {
				return _deviceHost.IsFCMobileEnabled;
			}
		}

		public bool IsPassFailEnabled {
			get {
				return _deviceHost.IsPassFailEnabled;
			}
		}

		public bool IsUSBVideoEnabled {
			get {
				return _deviceHost.IsUSBVideoEnabled;
			}
		}

		/// <summary>
		/// Returns the first active stored calibration whose name matches exactly. It returns null
		/// when none matches, when the table is empty or not loaded, or when reading it throws.
		/// </summary>
		public StoredCalibration FindStoredCalibration(string name) {
			try {
				if ((_deviceHost != null) && 
									   (_deviceHost.DeviceCalibrations != null) && 
									   (_deviceHost.DeviceCalibrations.Count > 0)) {
					return (from c in _deviceHost.DeviceCalibrations.Values where ((c.Name == name) && c.Active) select c).FirstOrDefault();
				}
			} catch {
				
			}
			return null;
		}

		/// <summary>
		/// Initialises first, so the device is unlocked before the table is read. A failed load may
		/// force the device to full-speed USB. The loaded flag is set only when a table came back,
		/// so a failed load is retried on the next call.
		/// </summary>
		private void LoadCalibrations() {
			Initialize();
			if (m_CalsLoaded == false) {
				Dictionary<int, StoredCalibration> cals;
				bool success = _deviceHost.LoadCalibrations(out cals);
				if (!success) {
					AddDeviceToFSList();
				}
				m_CalsLoaded = cals != null;
			}
		}

		/// <summary>
		/// Builds a Calibration from the named stored record. Microns per pixel is halved because
		/// the device stores the doubled value, and the fiber type is the first supported fiber, or
		/// Simplex when there is none.
		/// </summary>
		private Calibration GetStoredCal(string name) {
			Calibration calibration = null;
			StoredCalibration sc = FindStoredCalibration(name);
			if (sc != null) {
				calibration = new Calibration();
				calibration.HighMagExposureLive = sc.LowMagExpLive;
				calibration.HighMagExposureStill = sc.LowMagExpLive;
				calibration.LowMagExposureLive = sc.LowMagExpLive;
				calibration.LowMagExposureStill = sc.LowMagExpLive;
				calibration.MicronsPerPixel = sc.UMPP / 2.0;
				calibration.MicroscopeName = this.FullName;
				calibration.Name = sc.Name;
				calibration.NominalRawFocus = sc.NominalFocus;
				calibration.MinRawFocus = sc.MinFocus;
				calibration.DynamicMPP = sc.DynamicMPP;
				calibration.AutoFocusOffset = sc.AutoFocusOffset;
				List<FiberType> fibers = CLibSupport.ConvertSupportedFibersToFiberTypes(sc.SupportedFibers);
				calibration.FiberType = fibers.Count > 0 ? fibers[0] : FiberType.Simplex;
			}
			return calibration;
		}

		/// <summary>
		/// Live video is paused while the table is rewritten and restored in finally, even if a
		/// save throws. Every slot is first marked inactive, so calibrations missing from the list
		/// stay inactive; the rest are written in SortIndex order.
		/// </summary>
		internal override void SaveCalibrations(IList<Calibration> calibrations, bool includeData, bool includeMetadata) {
			bool wasLive = _deviceHost.VideoState;
			try {
				_deviceHost.VideoState = false;
				bool found;
				for (int i = 0; i < MaxNumCalibrations; i++) {
					_deviceHost.MarkCalibrationInactive(i, out found);
				}
				foreach (var calibration in calibrations.OrderBy(c => c.Metadata.SortIndex).ToList()) {
					SaveCalibration(calibration, includeData, includeMetadata, false);
				}
			} finally {
				_deviceHost.VideoState = wasLive;
			}
		}


		/// <summary>
		/// Auto calibrations are never written to the device. The device must be unlocked; if
		/// unlocking fails, nothing is saved and no error is raised.
		/// </summary>
		private void SaveCalibration(Calibration calibration, bool includeData, bool includeMetadata, bool saveToDisk) {
			if (calibration.IsAuto) {
				return;
			}
			{
				if (!_deviceHost.IsUnlocked) {
					_deviceHost.TryUnlock();
				}
				if (_deviceHost.IsUnlocked) {
					bool isNew = false;
					// The record is looked up by OriginalName, so a rename updates the existing
					// slot. A missing record, or a SortIndex that no longer matches the slot,
					// makes the record new and moves it to the slot named by SortIndex.
					StoredCalibration stored = this.FindStoredCalibration(calibration.Metadata.OriginalName);
					if ((stored == null) || (stored.MemorySlot != calibration.Metadata.SortIndex)) {
						if (stored == null) {
							stored = new StoredCalibration();
						}
						stored.MemorySlot = calibration.Metadata.SortIndex;
						// A SortIndex of 0x7fff asks for any free slot. The first inactive stored
						// slot becomes both MemorySlot and SortIndex; if no slot is inactive, the
						// slot stays 0x7fff.
						if (stored.MemorySlot == 0x7fff) {
							foreach (StoredCalibration stor1 in this._deviceHost.DeviceCalibrations.Values) {
								if (!stor1.Active) {
									stored.SortIndex = stored.MemorySlot = stor1.MemorySlot;
									break;
								}
							}
						}
						isNew = true;
					}
					if (includeData) {
						stored.Name = calibration.Name;
						stored.HighMagExpLive = calibration.HighMagExposureLive;
						stored.HighMagExpStill = calibration.HighMagExposureStill;
						stored.LowMagExpLive = calibration.LowMagExposureLive;
						stored.LowMagExpStill = calibration.LowMagExposureStill;
						// The device stores twice the microns per pixel. 0.7 is written as 1.4,
						// and GetCalsFromDevice halves it again.
						stored.UMPP = calibration.MicronsPerPixel * 2.0;
						stored.SupportedFibers = (int)CLibSupport.ConvertFiberTypeToFiberKind(calibration.FiberType);
						stored.MinFocus = calibration.MinRawFocus;
						stored.NominalFocus = calibration.NominalRawFocus;
						stored.DynamicMPP = calibration.DynamicMPP;
						stored.AutoFocusOffset = calibration.AutoFocusOffset;
						stored.Gain = (int)calibration.Gain;
					}
					if (includeMetadata) {
						stored.SortIndex = calibration.Metadata.SortIndex;
					}
					// Marked active here because SaveCalibrations deactivated every slot
					// beforehand.
					stored.Active = true;
					if (isNew) {
						stored.SupportedFibers = (int)CLibSupport.ConvertFiberTypeToFiberKind(calibration.FiberType);
					}
					_deviceHost.SendCalibration(stored, isNew);
					// If the saved record is the current selection, it is reselected with SEL so
					// the device picks up the new values. BTM hosts compare the device's selected
					// index; Dolphin hosts compare the current calibration name.
					bool selected = false;
					if (this._deviceHost is BTMDeviceHost) {
						if (((BTMDeviceHost)this._deviceHost).SelectedCalibrationIndex == stored.MemorySlot) {
							selected = true;
						}
					} else if ((this.Calibration != null) && (this.Calibration.Name == calibration.Metadata.OriginalName)) {
						selected = true;
					}
					if (selected) {
						_deviceHost.SendCommand(string.Format("SEL {0}", stored.MemorySlot));
					}
				}
			}
		}

		/// <summary>
		/// Converts every active stored record into a Calibration, halving microns per pixel and
		/// tagging the metadata with the original name and sort index. Focus limits are zeroed
		/// without 1.7 focus support, and a negative stored gain leaves the default gain. The auto
		/// calibration is appended last when it exists; with no table, the list is empty and has no
		/// auto entry.
		/// </summary>
		private IEnumerable<Calibration> GetCalsFromDevice() {
			LoadCalibrations();
			bool calsForFocus = Supports1Dot7Focus;
			List<Calibration> cals = new List<Calibration>();
			if (_deviceHost.DeviceCalibrations != null) {
				foreach (StoredCalibration stored in _deviceHost.DeviceCalibrations.Values.Where(c => c.Active)) {
					Calibration calibration = new Calibration();

					calibration.Name = stored.Name;
					calibration.HighMagExposureLive = stored.HighMagExpLive;
					calibration.HighMagExposureStill = stored.HighMagExpStill;
					calibration.LowMagExposureLive = stored.LowMagExpLive;
					calibration.LowMagExposureStill = stored.LowMagExpStill;
					calibration.MicronsPerPixel = stored.UMPP / 2.0;
					calibration.Metadata.MicroscopeName = FullName;
					calibration.Metadata.SortIndex = stored.SortIndex;
					calibration.MinRawFocus = stored.MinFocus;
					calibration.NominalRawFocus = stored.NominalFocus;
					calibration.DynamicMPP = stored.DynamicMPP;
					calibration.AutoFocusOffset = stored.AutoFocusOffset;
					if (stored.Gain >= 0) {
						calibration.Gain = stored.Gain;
					}

					if (calsForFocus == false) {
						calibration.MinRawFocus = calibration.NominalRawFocus = 0;
					}

					List<FiberType> fibers = CLibSupport.ConvertSupportedFibersToFiberTypes(stored.SupportedFibers);
					calibration.Metadata.FiberType = fibers.Count > 0 ? fibers[0] : FiberType.Simplex; 
					calibration.Metadata.IsNewCalibration = false;
					calibration.Metadata.OriginalName = calibration.Name;
					calibration.Metadata.IsFromP5000i = true;

					cals.Add(calibration);
				}
				if (AutoCalibration != null) {
					cals.Add(AutoCalibration);
				}
			}
			return cals;
		}

		/// <summary>
		/// Matches by OriginalName among active records and marks that slot inactive; unknown names
		/// do nothing. The device calibration table must already be loaded.
		/// </summary>
		internal override void DeleteCalibration(Calibration calibration) {
			StoredCalibration storedCalibration = (from c in _deviceHost.DeviceCalibrations.Values where c.Active && c.Name == calibration.Metadata.OriginalName select c).FirstOrDefault();
			if (storedCalibration != null) {
				bool wasInCalMode;
				_deviceHost.MarkCalibrationInactive(storedCalibration.MemorySlot, out wasInCalMode);
			}
		}

		/// <summary>
		/// The start order is: initialise, unlock, sync magnification from the device, lift the
		/// auto-centre suspension, turn on device video, and resync magnification in case it
		/// changed. Then the fiber centre is pushed unconditionally and, outside calibration mode,
		/// lighting is reselected and auto-centre recomputed.
		/// </summary>
		protected override void OnStartVideoImpl() {
			if (!IsConnected) {
				return;
			}

			if(!Initialize()) {
				return;
			}

			if (!_deviceHost.IsUnlocked) {
				_deviceHost.TryUnlock();
			}

			Magnification = _deviceHost.Magnification == ZoomLevel.P1000 ? MagnificationType.High : MagnificationType.Low;

			SuspendAutoCenter(false);
			_deviceHost.VideoState = true;

			if ((_deviceHost.Magnification == ZoomLevel.P1000 && Magnification != MagnificationType.High) ||
						 (_deviceHost.Magnification == ZoomLevel.Low && Magnification != MagnificationType.Low)) {
				Magnification = _deviceHost.Magnification == ZoomLevel.P1000 ? MagnificationType.High : MagnificationType.Low;
			}

			if (!_deviceHost.IsUnlocked) {
				_deviceHost.TryUnlock();
			}

			_UpdateDeviceFiberCenter();

			if (!IsInCalibrationMode) {
				UpdateLighting();
				UpdateIsAutoCenterActive();
			}
		}

		/// <summary>
		/// Returns the unlock result. A failure may force full-speed USB; a success removes the
		/// device from that list.
		/// </summary>
		private bool UnlockDevice() {
			bool result = _deviceHost.TryUnlock();
			if (!result) {
				AddDeviceToFSList();
				return result;
			}
			RemoveDeviceFromFSList();
			return result;
		}

		/// <summary>
		/// Acts only when the device is not yet listed and the last speed read in Initialize is FS.
		/// In that case the device is listed, flagged as not responding, and its USB is reset with
		/// the FS argument.
		/// </summary>
		private void AddDeviceToFSList() {
			if (m_ForceFSDevices.Contains(_deviceHost.ConnectionPathID.ToString()) == false && _currentUSBSpeed == USBSpeed.FS) {
				m_ForceFSDevices.Add(_deviceHost.ConnectionPathID.ToString());
				_deviceHost.IsNotResponding = true;
				_deviceHost.ResetUSB("FS");
			}
		}

		private void RemoveDeviceFromFSList() {
			if (_currentUSBSpeed == USBSpeed.FS && (m_ForceFSDevices.Contains(_deviceHost.ConnectionPathID.ToString()) == true)) {
				m_ForceFSDevices.Remove(_deviceHost.ConnectionPathID.ToString());
			}
		}

		/// <summary>
		/// NeedsInitialization is cleared whether or not the unlock succeeds, so configuration runs
		/// at most once per instance. Profile, connector and calibration loading all call this
		/// before talking to the device.
		/// </summary>
		private bool Initialize() {
			bool mounted = true;
			if (NeedsInitialization) {
				if (UnlockDevice()) {

					// Device state is set in this order: contrast mode, USB speed read,
					// centre-on-capture on, advanced focus off, forced full speed cleared for
					// types SCFUtils.IsSturgeon accepts, device focus reporting on, and
					// magnification pushed from the microscope.
					_deviceHost.EnhanceUSBContrast = _micOptions.EnhanceUSBContrast;
					_deviceHost.GetSpeed(out _currentUSBSpeed);

					_deviceHost.FindCenterOnCapture = true;
					_deviceHost.AdvancedFocus = false;

					if (SCFUtils.IsSturgeon(_deviceHost.DeviceType) && _deviceHost.ForceUSBFS) {
						_deviceHost.ForceUSBFS = false;
					}

					string model = _deviceHost.Model;
					// A null or empty model string is treated like a failed unlock.
					if (MiscUtils.IsNullOrEmpty(model)) {
						AddDeviceToFSList();
					}

					_deviceHost.SendFocus = true;
					_deviceHost.Magnification = (this.Magnification == MagnificationType.High) ? ZoomLevel.P1000 : ZoomLevel.Low;

					// The three types whose capture button mode lives on the device keep their own
					// setting. Every other type is forced to Always.
					switch (DeviceType) {
						case SCFDeviceType.SCFDeviceTribird:
						case SCFDeviceType.SCFDeviceGrison:
						case SCFDeviceType.SCFDeviceBlackBird:
							break;
						default:
							_deviceHost.CaptureButtonMode = CaptureButtonMode.Always;
							break;
					}
					// Completes a flash remembered by UpdateFirmware for this serial, compared
					// ignoring case. The static fields are cleared first, so the flash runs once.
					if (_deviceToUpdate != null && AnyCaseStringComparer.Instance.Equals(_deviceToUpdate, SerialNumber) && _packageToUpdate != null) {
						_deviceToUpdate = null;
						byte[] data = _packageToUpdate.GetHex(Model, CurrentFirmware);
						_packageToUpdate.Dispose();
						_packageToUpdate = null;
						_deviceHost.UpdateFirmware(data);
						Reset();
					}

					// Continuous-video auto-focus depends on the model text, matched ignoring
					// case, and on firmware. For those models the USB enumeration timeout comes
					// from the USBTimeout P5ki environment value, an unparsable value counting as
					// -1. A negative value becomes 0 when DisableUSBTimeout is set; if it stays
					// negative, non-LAN links get 5000.
					bool supportsContinuousVideoAF = false;
					if (model != null && model.ToLowerInvariant().Contains("p5000i")) {
						supportsContinuousVideoAF = CurrentFirmware >= new Version("1.6.1124.2067");
					}
					else if (model != null && model.ToLowerInvariant().Contains("bufeo")) {
						supportsContinuousVideoAF = CurrentFirmware >= new Version("1.6.168.2067");
					}
					else if (model != null && model.ToLowerInvariant().Contains("chum")) {
						supportsContinuousVideoAF = true;
					}
					if (supportsContinuousVideoAF) {
						int usbTimeout = MiscUtils.TryParseInt(FCProEnvironment.GetString("USBTimeout P5ki"), -1);
						if (usbTimeout < 0 && FCProEnvironment.GetBool("DisableUSBTimeout")) {
							usbTimeout = 0;
						}
						if (usbTimeout >= 0) {
							_deviceHost.SendCommand("USBENUM TIMEOUT " + usbTimeout.ToInvariantString());
						} else if (!ConnectionType.HasFlag(ConnectionType.LAN)) {
							_deviceHost.SendCommand("USBENUM TIMEOUT 5000");
						}
					}

					// Frame size and compression are configured immediately here, without the
					// one-second delay.
					OnConnectionTypeChanged();

					// Host fiber-insertion checking starts from the device's auto-focus-on-insert
					// setting.
					if (_btmDevHost != null) {
						IsCheckFiberInsertionEnabled = _btmDevHost.AutoFocusOnInsert;
					}

					// Devices with auto calibration get a synthetic calibration named with the
					// translated Auto label, or Auto if the lookup throws. It has sort index
					// 0x7fff and fiber type Ribbon on Sidewinder, Simplex otherwise, and
					// SaveCalibration never writes it to the device.
					if (_btmDevHost != null && _btmDevHost.SupportsAutoCal) {
						string autoName = "Auto";
						try {
							autoName = TranslationTables.Lookup("Auto");
						}
						catch {}
						Calibration cal = new Calibration(true);
						cal.Name = autoName;
						cal.Metadata.SortIndex = 0x7fff;
						if (DeviceFamily == DeviceFamily.Sidewinder) {
							cal.FiberType = FiberType.Ribbon;
						} else {
							cal.FiberType = FiberType.Simplex;
						}
						AutoCalibration = cal;
					}
					// Init scriptlets for the device family and model run after all other setup.
					if (ScriptletMgr != null) {
						foreach (SCFScriptlet scriptlet in ScriptletMgr.GetInitScriptlets(DeviceFamily, Model)) {
							ScriptletMgr.RunScriptlet(scriptlet, _deviceHost);
						}
					}

				}

				NeedsInitialization = false;
			}
			return mounted;
		}

		/// <summary>
		/// Turns device video off only when it is on, then suspends host auto-centring.
		/// </summary>
		protected override void OnStopVideo() {
			if (_deviceHost.VideoState) {
				_deviceHost.VideoState = false;
			}
			SuspendAutoCenter(true);
		}

		protected override void OnStandby() {
			StopVideo();
		}

		/// <summary>
		/// Only a change to disconnected is acted on.
		/// </summary>
		protected override void OnIsConnectedChanged() {
			if (!IsConnected) {
				_deviceHost.Disconnect();
			}
		}

		/// <summary>
		/// Forces device video on, picks the still capture type from the magnification and blocks
		/// in GrabImage. On success the metadata is filled, with host enhancement when the device
		/// applies none or only in-camera contrast. On timeout or abort the state is reset,
		/// centre-on-capture and video are switched back on, and null is returned.
		/// </summary>
		public override MicroscopeFrameData Capture(bool findHole) {
			_deviceHost.VideoState = true;
			_deviceHost.StillImageCapture = Magnification == MagnificationType.High ? StillImageCaptureType.P1000 : StillImageCaptureType.Low;
			GrabImage();
			if (m_CurrentGrabInfo != null && m_CurrentGrabInfo.Frame != null) {
				PopulateMetaData(_deviceHost.EnhanceUSBContrast == ImageContrast.NoEnhancement || _deviceHost.EnhanceUSBContrast == ImageContrast.ContrastInCamera, findHole, false);
				return m_CurrentGrabInfo.Frame;
			} else {
				m_StillImageState = StillImageState.None;
				_deviceHost.FindCenterOnCapture = true;
				_deviceHost.VideoState = true;
			}
			return null;
		}

		/// <summary>
		/// Used by the repeated-capture inspection path. Focus is copied from the latest live
		/// values rather than recomputed, and the hole is always searched for.
		/// </summary>
		private MicroscopeFrameData CaptureInspectionImage() {
			GrabImage();
			m_StillImageState = StillImageState.None;
			if (m_CurrentGrabInfo != null) {
				bool focus = false;
				PopulateMetaData(false, true, focus);

				return m_CurrentGrabInfo.Frame;
			}
			return null;
		}

		/// <summary>
		/// Fills the metadata of the current grab. With device centring active and the P/Invoke
		/// hole finder off, the device circle centre is divided by 10, so 3205, 2410 becomes 320.5,
		/// 241. Otherwise the host tracker finds the circle.
		/// </summary>
		private void PopulateMetaData(bool enhanceimage, bool findHole, bool calcFocus) {
			if (m_CurrentGrabInfo != null && m_CurrentGrabInfo.Frame != null) {
				MicroscopeFrameData frame = m_CurrentGrabInfo.Frame;
				if (findHole) {
					frame.Metadata.FiberCircle = _deviceHost.FindCenterOnCapture && _micOptions.DeviceAutoCenter && _micOptions.UsePInvokeHoleFinder == false ?
						new FiberCircle(frame.Metadata.FiberCircle.XCenter / 10.0, frame.Metadata.FiberCircle.YCenter / 10.0, frame.Metadata.FiberCircle.Radius) :
						_fiberCenter.Track(frame, Profile);
				}
				if (calcFocus) {
					UpdateFocusSettings(FiberInfo, calibration, magnification == MagnificationType.High, false);

					FiberCircle circle = _fiberCenter.Known() ? _fiberCenter.Last(frame) : null;
					CalculateStillFocus(frame, circle);
				} else {
					m_CurrentGrabInfo.Frame.Metadata.FocusQuality = FocusQuality;
					m_CurrentGrabInfo.Frame.Metadata.FocusHighWaterMark = FocusQualityMax;
					m_CurrentGrabInfo.Frame.Metadata.FocusRegion = FocusQualityRegion;
				}
				if (enhanceimage) {
					ApplyImageEnhancement(frame);
				}
				frame.Metadata.Magnification = magnification;
				frame.Metadata.MicroscopeType = MicroscopeType;
				frame.Metadata.MicroscopeFullName = FullName;
				frame.Metadata.MicroscopeSensor = Sensor;
				frame.Metadata.CaptureFrameSize = new Size(frame.Width, frame.Height);
			}
		}

		/// <summary>
		/// Blocks the caller while a pool thread triggers the capture and waits up to 15 s for the
		/// still or an abort. At high magnification outside calibration mode, centre-on-capture is
		/// off for the grab and restored afterwards. Exceptions are rethrown on the dispatcher as
		/// ThreadException, not on the caller.
		/// </summary>
		private void GrabImage() {
			m_StillImageState = StillImageState.WaitingForStillImage;
			bool doCapture = _deviceHost.FindCenterOnCapture;
			if(CurrentCalibrationMode == CalibrationMode.None && Magnification == MagnificationType.High) {
				_deviceHost.FindCenterOnCapture = false;
			}
			m_CurrentGrabInfo = null;
			PseudoWaitHandle wh = new PseudoWaitHandle();
			ThreadPool.QueueUserWorkItem(o => {
				try {
					_deviceHost.Capture();
					WaitHandle.WaitAny(new WaitHandle[] { m_StillImageReceived, _abortAllWaitHandle }, 15000);
				} catch (Exception ex) {
					_threadMarshaller.DispatcherBeginInvoke((Action)delegate() {
						throw new ThreadException(ex);
					});
				}
				wh.Set();
			});
			// The worker sets this handle after success, timeout or exception alike.
			wh.WaitOne();
			if (_deviceHost.FindCenterOnCapture != doCapture) {
				_deviceHost.FindCenterOnCapture = doCapture;
			}
		}

		/// <summary>
		/// Only BTM hosts with auto-focus support run the calibration, and its result is only
		/// logged.
		/// </summary>
		public override void CalibrateFocusMotor() {
			BTMDeviceHost host = _deviceHost as BTMDeviceHost;
			if(SupportsAutoFocus && host != null) {
				FocusMotorCalResult result;
				host.CalibrateFocusMotor(out result);
				if(result != null) {
					Logger.Info(result.ToString());
				}
			}
		}

		/// <summary>
		/// Steps of magnitude 3 or more are divided by 3 for EUSBStd and Sidewinder, truncating
		/// toward zero: 7 becomes 2, -5 becomes -1, and 2 stays 2. The ManualFocusStep event is
		/// raised in finally, even when nothing moved.
		/// </summary>
		public override void MoveFocusMotor(int steps) {
			ErrorCode code = ErrorCode.None;
			try {
				BTMDeviceHost host = _deviceHost as BTMDeviceHost;
				if (SupportsAutoFocus && host != null && steps != 0) {
					if (Math.Abs(steps) >= 3) {
						if (_deviceHost.DeviceFamily == DeviceFamily.EUSBStd || _deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
							steps = steps / 3;
						}
					}
					host.FocusMotorMoveRel(steps);
				}
			} finally {
				RaiseAutoFocusEvent(AutoFocusEventType.ManualFocusStep, code);
			}
		}

		public override void ShowAdvancedDialog() {
			_deviceHost.ShowDiagnostics(true);
		}

		/// <summary>
		/// Captures a low and a high magnification image and returns an error code. The starting
		/// magnification is restored in finally. Devices with repeated capture take two separate
		/// stills; the others get both images from one capture.
		/// </summary>
		public ErrorCode GrabInspectionImages(ref MicroscopeFrameData lowMagImage, ref MicroscopeFrameData highMagImage, InspectionProfile profile) {
			ErrorCode ret = ErrorCode.None;
			MagnificationType mag = Magnification;
			bool gotFrame;
			PseudoWaitHandle wh;
			try {
				// Repeated capture takes the low-magnification still first. Its circle recentres
				// the view and switches to high magnification for the second still, and both
				// images take focus values from the last live frame. No circle gives FindHole, and
				// no low still gives NoImages.
				if (_deviceHost.SupportsRepeatedCapture) {
					MicroscopeFrameData liveFrame = LastLiveFrame;
					SetupLowMagInspection();
					MicroscopeFrameData lowMagFrame = CaptureInspectionImage();
					if (lowMagFrame != null) {
						if (liveFrame != null) {
							lowMagFrame.Metadata.FocusQuality = liveFrame.Metadata.FocusQuality;
							lowMagFrame.Metadata.FocusHighWaterMark = liveFrame.Metadata.FocusHighWaterMark;
							lowMagFrame.Metadata.FocusRegion = liveFrame.Metadata.FocusRegion;
						}
						FiberCircle circle = lowMagFrame.Metadata.FiberCircle;
						if (circle != null) {
							lowMagImage = lowMagFrame;
							SetViewCenter(circle);
							SetupHighMagInspection();
							highMagImage = CaptureInspectionImage();
							if (highMagImage != null && liveFrame != null) {
								highMagImage.Metadata.FocusQuality = liveFrame.Metadata.FocusQuality;
								highMagImage.Metadata.FocusHighWaterMark = liveFrame.Metadata.FocusHighWaterMark;
								highMagImage.Metadata.FocusRegion = liveFrame.Metadata.FocusRegion;
							}
						} else {
							ret = ErrorCode.Inspection_FindHole;
						}
						UpdateLighting();
						Standby();
					} else {
						ret = ErrorCode.Inspection_NoImages;
					}
				} else {
					gotFrame = false;
					// For ribbon fiber, the host finds the ribbon on a fresh low-magnification
					// live frame, waiting up to one second for one after a magnification drop, and
					// recentres before capture. For other fibers the device finds the centre on
					// capture.
					if (profile.FiberType == FiberType.Ribbon) {
						_deviceHost.FiberTracking = FiberTracking.Continuous;
						_deviceHost.FindCenterOnCapture = false;
						if (this.magnification == MagnificationType.High) {
							Magnification = MagnificationType.Low;
							wh = new PseudoWaitHandle();
							ThreadPool.QueueUserWorkItem(delegate(object o) {
								newFrameReceived.Reset();
								_numFramesSinceLastCenterTrack = 0;
								gotFrame = newFrameReceived.WaitOne(1000);
								wh.Set();
							});
							wh.WaitOne();
						} else {
							gotFrame = true;
						}
						if (gotFrame && LastLiveFrame != null) {
							FiberCircle ribbonCircle = _fiberCenter.Find(LastLiveFrame, Profile);
							if (ribbonCircle != null) {
								SetViewCenter(ribbonCircle);
							}
						}
					} else {
						_deviceHost.FiberTracking = FiberTracking.Disabled;
						_deviceHost.FindCenterOnCapture = true;
					}
					// The larger microns-per-pixel image is the low-magnification one. Values 1.4
					// and 0.7 make index 0 low and index 1 high; 0.7 and 1.4 swap them; equal
					// values keep index 0 low and index 1 high.
					RequestInspectionImages();
					if(m_InspectionImages.Count == 2) {
						int lpfIndex = 1, hpfIndex = 0;
						double um0 = m_InspectionImages[0].Metadata.MicronsPerPixel, 
							   um1 = m_InspectionImages[1].Metadata.MicronsPerPixel;
						if(um0 > um1) {
							lpfIndex = 1;
							hpfIndex = 0;
						}
						else if(um0 < um1) {
							lpfIndex = 0;
							hpfIndex = 1;
						}
						lowMagImage = m_InspectionImages[hpfIndex];
						highMagImage = m_InspectionImages[lpfIndex];
						if (lowMagImage != null) {
							lowMagImage.Metadata.Magnification = MagnificationType.Low;
							lowMagImage.Metadata.MicroscopeType = MicroscopeType;
							lowMagImage.Metadata.MicroscopeFullName = FullName;
							lowMagImage.Metadata.MicroscopeSensor = Sensor;
							lowMagImage.Metadata.CaptureFrameSize = new Size(lowMagImage.Width, lowMagImage.Height);
							// Circles are tracked on the host for both images, even when
							// centre-on-capture is on.
							lowMagImage.Metadata.FiberCircle = _fiberCenter.Track(lowMagImage, Profile);
						}
						if (highMagImage != null) {
							highMagImage.Metadata.Magnification = MagnificationType.High;
							highMagImage.Metadata.MicroscopeType = MicroscopeType;
							highMagImage.Metadata.MicroscopeFullName = FullName;
							highMagImage.Metadata.MicroscopeSensor = Sensor;
							highMagImage.Metadata.CaptureFrameSize = new Size(highMagImage.Width, highMagImage.Height);
							highMagImage.Metadata.FiberCircle = _fiberCenter.Track(highMagImage, Profile);
						}
						m_InspectionImages.Clear();
					}
					_deviceHost.FiberTracking = FiberTracking.Continuous;
					Standby();
				}
			} finally {
				Magnification = mag;
			}
			return ret;
		}

		private void CaptureImages(object state) {

		}

		/// <summary>
		/// Makes up to three attempts. Each triggers a Both capture on a pool thread and waits up
		/// to 15 s for two stills or an abort. It stops early when two stills with different
		/// microns per pixel arrived, or when none arrived; equal scales or a single still cause
		/// another attempt.
		/// </summary>
		private void RequestInspectionImages() {
			const int retryCount = 3;
			for (int i = 0; i < retryCount; ++i) {
				PseudoWaitHandle wh = new PseudoWaitHandle();
				ThreadPool.QueueUserWorkItem(o => {
					try {
						_deviceHost.VideoState = true;
						_deviceHost.StillImageCapture = StillImageCaptureType.Both;
						// The list is cleared and the state set before Capture, so stills from
						// this capture land in the list.
						m_InspectionImages.Clear();
						m_StillImageState = StillImageState.WaitingForInspectionImages;
						_deviceHost.Capture();
						WaitHandle.WaitAny(new WaitHandle[] { m_InspectionImagesReceived, _abortAllWaitHandle }, 15000);
					} catch (Exception ex) {
						_threadMarshaller.DispatcherBeginInvoke((Action)delegate() {
							throw new ThreadException(ex);
						});
					}
					wh.Set();
				});
				wh.WaitOne();
				if (m_InspectionImages.Count == 2) {
					double um0 = m_InspectionImages[0].Metadata.MicronsPerPixel,
							um1 = m_InspectionImages[1].Metadata.MicronsPerPixel;
					if (um0 != um1) {
						break;
					}
				}
				if (m_InspectionImages.Count == 0) {
					break;
				}
			}
			m_StillImageState = StillImageState.None;
		}

		/// <summary>
		/// Prepares a high-magnification still with device tracking on and device centring off. BTM
		/// hosts get the calibration's high still exposure for both live and still.
		/// </summary>
		protected override void SetupHighMagInspection() {
			Magnification = MagnificationType.High;
			_deviceHost.StillImageCapture = StillImageCaptureType.P1000;
			_deviceHost.FiberTracking = FiberTracking.Continuous;
			_deviceHost.FindCenterOnCapture = false;
			if (_deviceHost is BTMDeviceHost) {
				_deviceHost.HighExposure = Calibration.HighMagExposureStill;
				_deviceHost.HighExposureStill = Calibration.HighMagExposureStill;
			}
		}

		/// <summary>
		/// The low-magnification counterpart, using the calibration's low still exposure on BTM
		/// hosts.
		/// </summary>
		protected override void SetupLowMagInspection() {
			Magnification = MagnificationType.Low;
			_deviceHost.StillImageCapture = StillImageCaptureType.Low;
			_deviceHost.FiberTracking = FiberTracking.Continuous;
			_deviceHost.FindCenterOnCapture = false;
			if (_deviceHost is BTMDeviceHost) {
				_deviceHost.Exposure = Calibration.LowMagExposureStill;
				_deviceHost.LowExposureStill = Calibration.LowMagExposureStill;
			}
		}

		public override void SetViewCenter(FiberCircle center) {
			this.SetViewCenter(center, true);
		}

		/// <summary>
		/// Clamps the absolute centre to 0.25–0.75 on each axis and turns it into a pixel pan
		/// offset from the frame centre. The normalised pan is that offset plus a quarter of the
		/// axis, divided by the axis. An x of 0.9 on a 640-wide frame clamps to 0.75, giving pan
		/// 160 and normalised (160 + 160) / 640 = 0.5.
		/// </summary>
		private void SetViewCenter(FiberCircle center, bool changeMagIfNecessary) {
			FiberCircle circle = _fiberCenter.GetAbsoluteLocation(center);
			circle.XCenter = Math.Min(Math.Max(circle.XCenter, .25), .75);
			circle.YCenter = Math.Min(Math.Max(circle.YCenter, .25), .75);
			int panX = (int)((circle.XCenter - 0.5) * liveFrameWidth);
			int panY = (int)((circle.YCenter - 0.5) * liveFrameHeight);
			this._deviceHost.PanX = panX;
			this._deviceHost.PanY = panY;
			this._deviceHost.UpdatePanXY();

			this._panXnormalized = (panX + (liveFrameWidth / 4.0)) / liveFrameWidth;
			this._panYnormalized = (panY + (liveFrameHeight / 4.0)) / liveFrameHeight;

			if (changeMagIfNecessary && Magnification != MagnificationType.High) {
				Magnification = MagnificationType.High;
			}
		}

		public int PanX {
			get { return _deviceHost.PanX; }
			set {
				_deviceHost.PanX = value;
			}
		}

		public int PanY {
			get { return _deviceHost.PanY; }
			set {
				_deviceHost.PanY = value;
			}
		}

		/// <summary>
		/// Enhances contrast in place on the image bytes and returns the same frame. Sidewinder
		/// always uses Simplex with the Sidewinder flag set; others use the calibration's fiber
		/// type, or Simplex without a calibration.
		/// </summary>
		public override MicroscopeFrameData ApplyImageEnhancement(MicroscopeFrameData image) {
			FiberType fiberType = FiberType.Simplex;
			if (calibration != null && DeviceFamily != DeviceFamily.Sidewinder) {
				fiberType = calibration.FiberType;
			}
			CLibSupport.EnhanceImageContrast(MicroscopeType, image.Width, image.Height, image.ImageBytes, image.ImageBytes, fiberType, DeviceFamily == DeviceFamily.Sidewinder);
			return image;
		}

		/// <summary>
		/// BTM hosts with auto-focus only. Families other than EUSBStd and Sidewinder get the
		/// started event here, and the call blocks until the device returns. A finished event is
		/// raised here only for the int.MinValue result. It returns true whenever the auto-focus
		/// ran.
		/// </summary>
		public override bool RunAutoFocus() {
			if (SupportsAutoFocus && (_deviceHost as BTMDeviceHost) != null) {
				if (_deviceHost.DeviceFamily != DeviceFamily.EUSBStd && _deviceHost.DeviceFamily != DeviceFamily.Sidewinder) {
					RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusStarted, ErrorCode.None);
				}
				AutoFocusResultCode result = default(AutoFocusResultCode);
				PseudoWaitHandle.RunAndWait(delegate {
					result = ((BTMDeviceHost)_deviceHost).AutoFocus();
				});
				if (result == (AutoFocusResultCode)int.MinValue) {
					RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusFinished, ErrorCode.None);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// After the device auto-focused on an inserted fiber, video is restarted and a successful
		/// finish is reported.
		/// </summary>
		private void sturgeon_AutoFocsedOnFiberInserted(object sender, EventArgs e) {
			StartVideo();
			RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusFinished, ErrorCode.None);
		}

		/// <summary>
		/// Drops the next three live frames and recomputes auto-centre. The new zoom is pushed only
		/// when the device differs, the last live frame is cleared under its lock, and device video
		/// is restarted for devices without repeated capture. Finally the fiber centre is resent.
		/// </summary>
		protected override void OnMagnificationChangedImpl() {
			IgnoreFrames = 4;
			UpdateIsAutoCenterActive();
			if ((this._deviceHost.Magnification == ZoomLevel.Low && this.magnification != MagnificationType.Low) || (this._deviceHost.Magnification == ZoomLevel.P1000 && this.magnification != MagnificationType.High)) {
				switch (this.magnification) {
					case MagnificationType.Low: {
						this._deviceHost.Magnification = ZoomLevel.Low;
						break;
					}
					case MagnificationType.High: {
						this._deviceHost.Magnification = ZoomLevel.P1000;
						break;
					}
				}
			}
			lock (lastLiveFrameLock) {
				this._lastLiveFrame = null;
			}
			if (!_deviceHost.SupportsRepeatedCapture) {
				_deviceHost.VideoState = true;
			}
			_UpdateDeviceFiberCenter();
			m_bKeepAutoCenterOn = false;
		}

		/// <summary>
		/// Leaving live mode captures a still and stores it as LastCapturedImage before video
		/// stops.
		/// </summary>
		protected override void OnIsLiveVideoChanged() {
			if (isLiveVideo) {
				SuspendAutoCenter(false);
				StartVideo();
			} else {
				SuspendAutoCenter(true);
				LastCapturedImage = Capture();
				StopVideo();
			}
		}

		protected override void OnCalibrationModeChanged() {
			this.SuspendAutoCenter(CurrentCalibrationMode != CalibrationMode.None);
		}

		/// <summary>
		/// Records whether this instance entered lighting calibration, so exiting restarts video
		/// and tracking only once.
		/// </summary>
		private bool inLightingCalMode = false;
		public override void EnterLightingCalMode() {
			base.EnterLightingCalMode();
			inLightingCalMode = true;
			_deviceHost.FiberTracking = FiberTracking.Disabled;
			StartVideo();
		}

		/// <summary>
		/// Tracking returns to continuous only for non-Sidewinder devices.
		/// </summary>
		public override void ExitLightingCalMode() {
			base.ExitLightingCalMode();
			if (inLightingCalMode) {
				StartVideo();
				if (_deviceHost.DeviceFamily != DeviceFamily.Sidewinder) {
					_deviceHost.FiberTracking = FiberTracking.Continuous;
				}
				UpdateIsAutoCenterActive();
				inLightingCalMode = false;
			}
		}

		/// <summary>
		/// Device auto-focus settings saved when entering calibration mode and restored on exit.
		/// </summary>
		private bool _deviceTestOnAutoFocus = false;
		private bool _deviceAFOnInsert = false;

		/// <summary>
		/// EUSBStd and Sidewinder get device contrast enhancement turned off during calibration.
		/// Auto-test and auto-focus on insert are switched off and remembered for
		/// ExitCalibrationMode.
		/// </summary>
		public override void EnterCalibrationMode() {
			base.EnterCalibrationMode();
			if (_deviceHost.DeviceFamily == DeviceFamily.EUSBStd || _deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
				this._deviceHost.EnhanceUSBContrast = ImageContrast.NoEnhancement;
			}
			if (SupportsAutoFocus && _btmDevHost != null) {
				_deviceTestOnAutoFocus = _btmDevHost.TestOnAutoFocus;
				_deviceAFOnInsert = _btmDevHost.AutoFocusOnInsert;
				_btmDevHost.TestOnAutoFocus = false;
				_btmDevHost.AutoFocusOnInsert = false;
			}
		}

		public override void ExitCalibrationMode() {
			base.ExitCalibrationMode();
			if (_deviceHost.DeviceFamily == DeviceFamily.EUSBStd || _deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
				this._deviceHost.EnhanceUSBContrast = _micOptions.EnhanceUSBContrast;
			}
			if (this.SupportsAutoFocus && _btmDevHost != null) {
				_btmDevHost.TestOnAutoFocus = _deviceTestOnAutoFocus;
				_btmDevHost.AutoFocusOnInsert = _deviceAFOnInsert;
			}
		}

		/// <summary>
		/// With host auto-centring, the timer runs while auto-centre is active, and device tracking
		/// returns to continuous when it stops. With device auto-centring, device tracking is
		/// disabled while auto-centre is active. Both paths take the timer lock.
		/// </summary>
		protected override void OnIsAutoCenterActiveChanged() {
			lock (_autoCenterTimerLock) {
				if (!DeviceAutoCenter) {
					m_autoCenterTimer.Enabled = IsAutoCenterActive;
					if (!IsAutoCenterActive) {
						_deviceHost.FiberTracking = FiberTracking.Continuous;
					}
				} else {
					_deviceHost.FiberTracking = IsAutoCenterActive ? FiberTracking.Disabled : FiberTracking.Continuous;
				}
			}
			base.OnIsAutoCenterActiveChanged();
		}

		/// <summary>
		/// Ticks do nothing while auto-centre is suspended or the device centres itself. Otherwise
		/// one centring step runs under the same lock that toggles the timer.
		/// </summary>
		protected override void autoCenterTimer_Tick(object sender, System.Timers.ElapsedEventArgs e) {
			if ((this.m_isAutoCenterSuspended == false) && (this.DeviceAutoCenter == false)) {
				lock (this._autoCenterTimerLock) {
					this.CheckLiveAutoCenter();
				}
			}
		}

		protected override void OnIsAutoCenterOnChanged() {
			UpdateIsAutoCenterActive();
		}

		/// <summary>
		/// Auto-centre is active only with a calibration. It needs auto-centre on, high
		/// magnification and a fiber type that allows it, or the forced flag set after the fiber
		/// was lost. The lost-centre counter restarts on every call.
		/// </summary>
		private void UpdateIsAutoCenterActive() {
			if (calibration != null) {
				IsAutoCenterActive = (IsAutoCenterOn && magnification == MagnificationType.High && IsFiberTypeValidForAutoCenter(calibration.FiberType)) || m_bKeepAutoCenterOn;
			}
			else {
				IsAutoCenterActive = false;
			}
			m_LostCenterCount = 0;
		}

		public override FiberInfo FiberInfo {
			get {
				return base.FiberInfo;
			}
			// A non-null fiber info is also pushed to the device as cladding, core and fiber kind
			// string.
			set {
				base.FiberInfo = value;
				if (value != null) {
					_deviceHost.CladdingDiameter = value.CladdingDiameter;
					_deviceHost.CoreDiameter = value.CoreDiameter;
					_deviceHost.FiberKind = CLibSupport.ConvertFiberTypeToFiberKind(value.FiberType).ToString(); 
				}
			}
		}

		internal void SuspendAutoCenter(bool suspend) {
			m_isAutoCenterSuspended = suspend;
		}

		private int m_LostCenterCount = 0;
		private bool m_bKeepAutoCenterOn = false;
		/// <summary>
		/// One host-side centring step. When the centre is known, tracking is made continuous, and
		/// the view is recentred if the circle is more than 5% of the smaller frame side from the
		/// centre, or at low magnification. On 640 by 480 the limit is 24 pixels, so a circle at
		/// 350, 240 is 30 off and triggers.
		/// </summary>
		private void CheckLiveAutoCenter() {
			if (_fiberCenter.Known()) {
				m_LostCenterCount = 0;
				m_bKeepAutoCenterOn = false;
				if(_deviceHost.FiberTracking != FiberTracking.Continuous) {
					_deviceHost.FiberTracking = FiberTracking.Continuous;
					_deviceHost.UpdatePanXY();
				}
				try {
					FiberCircle circle = null;
					lock(lastLiveFrameLock) {
						if(LastLiveFrame != null) {
							circle = _fiberCenter.Last(LastLiveFrame);
						}
					}
					if (circle != null) {
						int x = Convert.ToInt32(circle.XCenter + .5);
						int y = Convert.ToInt32(circle.YCenter + .5);

						int lscale = (Math.Min(LiveFrameSize.Width, LiveFrameSize.Height) * 5) / 100;

						if (Math.Abs(x - (LiveFrameSize.Width / 2)) > lscale || 
							Math.Abs(y - (LiveFrameSize.Height / 2)) > lscale ||
							Magnification == MagnificationType.Low) {
							SetViewCenter(circle, false);
						}
					}
				} catch (Exception ex) {
					FCProCore.Logger.Error(ex.Message, ex);
				}
			}
			else {
				// When the centre is unknown, sums histogram bins 101 and up of the last live
				// frame. Above 10000, the first pass disables device tracking. Once tracking is
				// off and more than five such passes are counted, high magnification drops to low
				// and auto-centre is kept on.
				uint neederBig = 0;
				lock(lastLiveFrameLock) {
					if(LastLiveFrame != null) {
						uint[] bins = Histogram.GetBins(LastLiveFrame.ImageBytes);
						for (uint i = 101; i < bins.Length; i++) {
							neederBig += bins[i];
						}
					}
				}
				m_PrevAutoCenterBrightCount = neederBig;
				if (neederBig > 10000 && m_PrevAutoCenterBrightCount > 10000) {
					m_LostCenterCount++;
					if(_deviceHost.FiberTracking != FiberTracking.Disabled) {
						_deviceHost.FiberTracking = FiberTracking.Disabled;
					} else {
						if (_deviceHost.Magnification != ZoomLevel.Low && m_LostCenterCount > 5) {
							_deviceHost.Magnification = ZoomLevel.Low;
							m_bKeepAutoCenterOn = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without a profile. With on-device inspection, the listed types apply a
		/// profile stored on the device through its DEVICEHANDLE with PROFILE APPLY handle NV;
		/// probe types and profiles without a handle are copied and sent whole. The MantaRay,
		/// Exceed and Surrey families then remember the profile name.
		/// </summary>
		protected override void OnProfileChangedImpl() {
			if (Profile == null) return;
			if (PerformInspectionOnDevice) {
				object handle = null;
				switch (this.DeviceType) {
					case SCFDeviceType.SCFDeviceMantaRay:
					case SCFDeviceType.SCFDeviceExceed:
					case SCFDeviceType.SCFDeviceExceedLL:
					case SCFDeviceType.SCFDeviceSXV:
					case SCFDeviceType.SCFDeviceFVA:
					case SCFDeviceType.SCFDeviceSurrey:
					case SCFDeviceType.SCFDeviceSandPiper:
					case SCFDeviceType.SCFDeviceSandPiperP:
					case SCFDeviceType.SCFDeviceGrayling:
					case SCFDeviceType.SCFDeviceVAF:
					case SCFDeviceType.SCFDeviceSandPiperCP:
					case SCFDeviceType.SCFDeviceSandPiperN:
					case SCFDeviceType.SCFDeviceEUSBSenior:
					case SCFDeviceType.SCFDeviceTribird:
					case SCFDeviceType.SCFDeviceGrison:
					case SCFDeviceType.SCFDeviceBlackBird: {
						handle = Profile.GetFromPropertyBag("DEVICEHANDLE");
						break;
					}
				}
				if (handle != null) {
					this._deviceHost.SendCommand("PROFILE APPLY " + handle.ToString() + " NV");
				} else {
					SCFInspectionProfile profile;
					Profile.CopyTo(out profile);
					this._deviceHost.SetProfile(profile);
				}
			}
			switch (DeviceFamily) {
				case DeviceFamily.MantaRay:
				case DeviceFamily.Exceed:
				case DeviceFamily.Surrey: {
					this._settingsStore.SetSelectedProfileName(MicroscopeType, Profile.Name);
					break;
				}
			}
		}

		/// <summary>
		/// An auto calibration enables device auto-cal when supported, and otherwise only logs a
		/// warning. A normal calibration re-evaluates continuous MPP and selects its device slot,
		/// or sends twice its microns per pixel when it has none. It then reselects lighting,
		/// recomputes auto-centre, enables device focus reporting and remembers the name per
		/// microscope and fiber type.
		/// </summary>
		protected override void OnCalibrationChangedImpl() {
			if (calibration != null) {
				if (calibration.IsAuto) {
					if ((_btmDevHost != null) && _btmDevHost.SupportsAutoCal) {
						_btmDevHost.IsAutoCalEnabled = true;
					} else {
						Logger.Warn("Cannot set auto calibration on device that doesn't support it.");
					}
				} else {
					_enableContinuousMPPCalc = ShouldEnableContinuousMPPCalc();
					StoredCalibration stored = FindStoredCalibration(calibration.Name);
					if (stored != null) {
						_deviceHost.SelectCalibration(stored.MemorySlot);
					} else {
						_deviceHost.UMPerPixel = this.calibration.MicronsPerPixel * 2.0;
					}
					UpdateLighting();
					UpdateIsAutoCenterActive();
					_deviceHost.SendFocus = true;
					_settingsStore.SetSelectedCalibrationName(this.FullName, calibration.FiberType, calibration.Name);
				}
			}
		}

		protected override void OnLastCapturedImageChanged() {
		}

		protected override void OnIsCheckFiberInsertiontEnabledChanged() {
		}

		/// <summary>
		/// Lighting is refreshed by reselecting the stored slot of the current calibration. A
		/// calibration without a stored slot sends nothing.
		/// </summary>
		private void UpdateLighting() {
			if (calibration != null) {
				StoredCalibration stored = FindStoredCalibration(calibration.Name);
				if (stored != null) {
					_deviceHost.SelectCalibration(stored.MemorySlot);
				}
			}
		}

		/// <summary>
		/// The delayed form waits one second on a pool thread, so the property-change caller is not
		/// blocked.
		/// </summary>
		private void OnConnectionTypeChanged(bool delay) {
			if (delay) {
			   ThreadPool.QueueUserWorkItem(o => {
					Thread.Sleep(1000);
					OnConnectionTypeChanged();
				});
			}
			else {
				OnConnectionTypeChanged();
			}
		}

		/// <summary>
		/// LAN links get large frames only at full USB speed, plus no compression on EUSBStd and
		/// Sidewinder. Other links always get small frames, with compression on EUSBStd and
		/// feature-map compression on Sidewinder firmware build 1422 or later. The resulting frame
		/// size sets VideoResolution.
		/// </summary>
		private void OnConnectionTypeChanged() {
			if (ConnectionType.HasFlag(ConnectionType.LAN)) {
				LiveVideoParameters size = LiveVideoParameters.Small;
				size = this._currentUSBSpeed == USBSpeed.FS ? LiveVideoParameters.Large : LiveVideoParameters.Small;
				_deviceHost.FrameSize = size;
				if (_deviceHost.DeviceFamily == DeviceFamily.EUSBStd || _deviceHost.DeviceFamily == DeviceFamily.Sidewinder) {
					_deviceHost.SendCommand("USECOMPRESSION NONE");
					_deviceHost.SendCommand("FEATUREMAPCOMPRESSION NONE");
				}
			} else {
				_deviceHost.FrameSize = LiveVideoParameters.Small;
				if (_deviceHost.DeviceFamily == DeviceFamily.EUSBStd) {
					_deviceHost.SendCommand("USECOMPRESSION FIBLL");
					_deviceHost.SendCommand("FEATUREMAPCOMPRESSION RLE");
				}
				if (_deviceHost.DeviceFamily == DeviceFamily.Sidewinder && _deviceHost.FirmwareVersion != null && _deviceHost.FirmwareVersion.Build >= 1422) {
					_deviceHost.SendCommand("FEATUREMAPCOMPRESSION RLE");
				}
			}
			this.VideoResolution = _deviceHost.FrameSize == LiveVideoParameters.Small ? VideoResolution._640x480 : VideoResolution._1280x960;
		}

		public bool LEDNormalize(out LEDNormalizeResult result) {
			return _deviceHost.NormalizeLED(out result);
		}

		public void Reset() {
			_deviceHost.Reset();
		}

		public void ResetUSB(string param)
		{
			_deviceHost.ResetUSB(param);
		}

		/// <summary>
		/// Each Enable method sends the code and returns the state read back from the device
		/// afterwards.
		/// </summary>
		public bool EnableFCMobile(string code) {
			_deviceHost.EnableFCMobile(code);
			bool status;
			_deviceHost.GetFCMobileEnabled(out status);
			return status;
		}

		public bool EnablePassFail(string code) {
			_deviceHost.EnablePassFail(code);
			bool status;
			_deviceHost.GetPassFailEnabled(out status);
			return status;
		}

		public bool EnableUSBVideo(string code) {
			_deviceHost.EnableUSBVideo(code);
			bool status;
			_deviceHost.GetUSBVideoEnabled(out status);
			return status;
		}

		public SmartClassFiber.SmartFiberFile GetCurrentCameraBuffer() {
			SmartFiberFile cambuf = null;
			if (!_deviceHost.GetCameraBuffer(out cambuf)) {
				return null;
			}
			return cambuf;
		}

		/// <summary>
		/// Firmware builds below 1266 return null without asking the device.
		/// </summary>
		public SmartClassFiber.SmartFiberFile GetCurrentCameraBuffer(MagnificationType mag) {
			if (FirmwareVersion.Build < 1266) {
				return null;
			}
			SmartFiberFile cambuf = null;
			if (!_deviceHost.GetCameraBuffer(out cambuf, mag == MagnificationType.High ? ZoomLevel.P1000 : ZoomLevel.Low)) {
				return null;
			}
			return cambuf;
		}

		protected override FocusRegion GetFocusRegionImpl(double focusValue) {
			return _focusBar.GetFocusRegion(focusValue, _deviceHost.GreenThreshold, _deviceHost.YellowThreshold);
		}

		/// <summary>
		/// For live video, the isLive1280 argument is true when the device frame size is Small;
		/// non-live callers pass false.
		/// </summary>
		protected override void UpdateFocusSettings(bool isLiveVideo, bool isHighMag) {
			bool isLive1280 = false;
			if (isLiveVideo) {
				isLive1280 = _deviceHost.FrameSize == LiveVideoParameters.Small;
			}
			UpdateFocusSettings(FiberInfo, calibration, isHighMag, isLive1280);
		}

		/// <summary>
		/// Base disposal runs first. When disposing, video stops and the frame, still, button and
		/// magnification handlers are removed before the host is disposed.
		/// </summary>
		protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
			if (disposing) {
				StopVideo();
				if(_deviceHost != null) {
					_deviceHost.NewVideoFrame -= OnVideoFrameReceived;
					_deviceHost.NewStillImage -= OnNewStillImageReceived;
					_deviceHost.CaptureButtonPressed -= OnDeviceCaptureButtonPressed;
					_deviceHost.MagnificationChanged -= OnDeviceMagChanged;
					_deviceHost.MagnificationButtonPressed -= OnDeviceMagnificationButtonPressed;
					_deviceHost.Dispose();
				}
			}
		}

		/// <summary>
		/// Cached per instance once a listed type sets it. P5000i, P5000C, P1000i and the PCM types
		/// depend on firmware; Bufeo and the BTM types are true. Unlisted types leave the cache
		/// empty, so they read false and are re-checked on every call.
		/// </summary>
		private bool? _supports1Dot7Focus = null;
		public bool Supports1Dot7Focus {
			get {
				if (!_supports1Dot7Focus.HasValue) {
					switch (DeviceType) {
						case SCFDeviceType.SCFDeviceP5000i: {
							_supports1Dot7Focus = _deviceHost.FirmwareVersion >= new Version(1, 6, 1133, 2211);
							break;
						}
						case SCFDeviceType.SCFDeviceP5000C: {
							_supports1Dot7Focus = _deviceHost.FirmwareVersion >= new Version(1, 6, 180, 2211);
							break;
						}
						case SCFDeviceType.SCFDeviceP1000i: {
							_supports1Dot7Focus = _deviceHost.FirmwareVersion >= new Version(1, 6, 180, 2211);
							break;
						}
						case SCFDeviceType.SCFDeviceBufeo: {
							_supports1Dot7Focus = true;
							break;
						}
						case SCFDeviceType.SCFDeviceMantaRay:
						case SCFDeviceType.SCFDeviceExceed:
						case SCFDeviceType.SCFDeviceExceedLL:
						case SCFDeviceType.SCFDeviceSXV: {
							_supports1Dot7Focus = _deviceHost.FirmwareVersion >= new Version(1, 6, 1059, 2211);
							break;
						}
						case SCFDeviceType.SCFDeviceFVA:
						case SCFDeviceType.SCFDeviceSurrey:
						case SCFDeviceType.SCFDeviceSandPiper:
						case SCFDeviceType.SCFDeviceSandPiperP:
						case SCFDeviceType.SCFDeviceGrayling:
						case SCFDeviceType.SCFDeviceVAF:
						case SCFDeviceType.SCFDeviceSandPiperCP:
						case SCFDeviceType.SCFDeviceSandPiperN:
						case SCFDeviceType.SCFDeviceEUSBSenior:
						case SCFDeviceType.SCFDeviceTribird:
						case SCFDeviceType.SCFDeviceGrison:
						case SCFDeviceType.SCFDeviceBlackBird: {
							_supports1Dot7Focus = true;
							break;
						}
					}
				}
				return _supports1Dot7Focus.GetValueOrDefault();
			}
		}



		#region PInvoke Support

		/// <summary>
		/// Exposes the host of either kind. BuildInspectionResult casts it to reach BTM-only
		/// results.
		/// </summary>
		public DolphinDeviceHost DolphinDevHost {
			get { return _deviceHost; }
		}

		/// <summary>
		/// P5000I models never need normalisation. Others need it when the high shutter equals the
		/// model limit: 500 for models starting HD4I or OLP-82, 400 otherwise. The model is
		/// upper-cased first, so the prefix test ignores case.
		/// </summary>
		public bool NeedsLEDNormalization {
			get {
				bool needs = false;
				string model = _deviceHost.Model;
				model = model.ToUpper();
				if (model.StartsWith("P5000I")) {
					return false;
				}
				int exp0 = _deviceHost.Exp1000Shutter;
				int shutterlimit = model.StartsWith("HD4I") || model.StartsWith("OLP-82") ? 500 : 400;
				needs = exp0 == shutterlimit;
				Logger.InfoFormat("LED Calibration {0} current values are Low Shutter {1} High Shutter {2}", needs ? "Needed" : "Not Needed", Exp0Shutter, exp0);
				return needs;
			}
		}

		/// <summary>
		/// Normalises the LED and rescales calibration exposures by the ratio of shutter spans
		/// before and after. Spans of 100–400 before and 200–350 after give 300 / 150 = 2, so 27.5
		/// becomes 55. Calibrations named like a standard entry (ignoring case) with the same
		/// exposure are skipped; others are scaled and saved. A failed result returns false; if
		/// NormalizeLED itself returns false, the result stays true.
		/// </summary>
		public bool PatchLEDandCals() {
			bool retVal = true;
			int exp0 = _deviceHost.Exp0Shutter;
			int exp1000 = _deviceHost.Exp1000Shutter;
			if (NeedsLEDNormalization) {
				LEDNormalizeResult result;
				if (_deviceHost.NormalizeLED(out result)) {
					if (result.Pass) {
						Logger.InfoFormat("Normalization Results {0}", result.ToString());
						List<Calibration> standardCals = new List<Calibration>(new Calibration[] {
										new Calibration(null, "Standard Tips (with BAP1)", 0, 0, 0, 0, 27.5, 0, 0, FiberType.Simplex),
										new Calibration(null,"Simplex Long Reach (-L) Tips", 0, 0, 0, 0, 29.6, 0, 0, FiberType.Simplex),
										new Calibration(null,"Ribbon Tips", 0, 0, 0, 0, 53.1, 0, 0, FiberType.Ribbon),
										new Calibration(null,"Ribbon Tips - Long Reach", 0, 0, 0, 0, 69.0, 0, 0, FiberType.Ribbon),
										new Calibration(null,"Simplex Adapter (FMAE)", 0, 0, 0, 0, 27.5, 0, 0, FiberType.Simplex),
										new Calibration(null,"Ribbon Adapter (FMAE)", 0, 0, 0, 0, 45.0, 0, 0, FiberType.Simplex)});
						double ratio = ((double)exp1000 - exp0) / 
									   ((double)result.HighShutter - result.LowShutter);
						var currentCals = GetCalsFromDevice();
						bool needsSave = false;
						foreach (var dev in currentCals) {
							var std = standardCals.Where(e => { return string.Compare(e.Name, dev.Name, true) == 0; }).SingleOrDefault();
							if (std != null && std.LowMagExposureLive != dev.LowMagExposureLive || std == null) {
								Logger.InfoFormat("Changing Calibration {0} exposure from {1} to {2}", dev.Name, dev.LowMagExposureLive, dev.LowMagExposureLive * ratio);
								dev.LowMagExposureLive *= ratio;
								needsSave = true;
							}
						}
						if (needsSave) {
							SaveCalibrations(currentCals.ToList(), true, true);
						}
					} else {
						retVal = false;
						Logger.ErrorFormat("Unable to perform LED Normalization, result = {0}", result.ToString());
					}
				}
			} else {
				Logger.InfoFormat("LED Already Calibrated, values are Low Shutter {0} High Shutter {1}", exp0, exp1000);
			}
			return retVal;
		}

		public int Exp0Shutter {
			get {
				return _deviceHost.Exp0Shutter;
			}
		}

		public int Exp1000Shutter {
			get {
				return _deviceHost.Exp1000Shutter;
			}
		}
		#endregion
		#region Run Inspection Test

		/// <summary>
		/// TestFinshed is raised both for finished tests and for device-started tests cut off by
		/// disposal.
		/// </summary>
		public event EventHandler TestStarted;
		public event EventHandler45<CombinedInspectionResult> TestFinshed;

		/// <summary>
		/// Marks a device-side test as running, so disposal can report a disconnect for it.
		/// </summary>
		private void deviceHost_TestStarted(object sender, EventArgs e) {
			this._testRunningOnDevice = true;
			if (this.TestStarted != null) {
				this.TestStarted(this, e);
			}
		}

		/// <summary>
		/// A null package only clears the running flag. Otherwise the result is built and stored,
		/// the RunInspection waiter is released and subscribers are notified.
		/// </summary>
		private void deviceHost_TestFinished(object sender, ImportedImagePackage package) {
			this._testRunningOnDevice = false;
			// Results are built whenever a package arrives, so a host-started test is released
			// whether or not anyone is subscribed.
			if (package != null) {
				this._lastInspectionResult = this.BuildInspectionResult(package);
				if (this._testFinishedWaitEvent != null) {
					this._testFinishedWaitEvent.Set();
				}
				if (this.TestFinshed != null) {
					this.TestFinshed(this, this._lastInspectionResult);
				}
			}
		}

		private ManualResetEvent _testFinishedWaitEvent = null;
		private CombinedInspectionResult _lastInspectionResult = null;
		private bool _testRunningOnDevice;
		private bool _testRunningHostInitiated;

		/// <summary>
		/// Starts a device test and blocks up to 100 s for the finish or an abort. On success the
		/// stored result is returned. On timeout or disposal it returns false with a
		/// DevDisconnected result, and the host-initiated flag keeps disposal from also raising
		/// TestFinshed.
		/// </summary>
		public bool RunInspection(out CombinedInspectionResult inspectioResult) {
			this._testRunningHostInitiated = true;
			this._testFinishedWaitEvent = new ManualResetEvent(false);
			this._lastInspectionResult = inspectioResult = null;
			this._deviceHost.TestFiber();
			bool result = WaitHandle.WaitAny(new WaitHandle[] { this._testFinishedWaitEvent, _abortAllWaitHandle }, 100000) == 0;
			if (result) {
				inspectioResult = this._lastInspectionResult;
			} else {
				inspectioResult = new CombinedInspectionResult();
				inspectioResult.InspectionCode = ErrorCode.Inspection_DevDisconnected;
			}
			this._testRunningHostInitiated = false;
			return result;
		}

		/// <summary>
		/// Focus comes from the low-magnification image, else the high one, scaled by 1/255, so a
		/// score of 204 gives 0.8; without either it stays double.MinValue. Successes are tagged as
		/// live inspection, and probe types get the current profile name. Failures map the device
		/// code to an inspection error, with TestAborted mapped to None. Every result records the
		/// calibration name as OpticalSetting.
		/// </summary>
		private CombinedInspectionResult BuildInspectionResult(ImportedImagePackage package) {
			UserInfo info;
			CombinedInspectionResult result;
			double overallImageFocus = double.MinValue;
			FocusRegion focusRegion = FocusRegion.NONE;
			if(package.LowMagImage != null) {
				overallImageFocus = package.LowMagImage.FocusQuality / 255.0;
			} else if(package.HighMagImage != null) {
				overallImageFocus = package.HighMagImage.FocusQuality / 255.0;
			}
			focusRegion = _focusBar.GetFocusRegion(overallImageFocus, _deviceHost.GreenThreshold, _deviceHost.YellowThreshold);
			bool success = SCFInspectionConverter.BuildInspectionResult(package, out info, out result, DateTime.Now, overallImageFocus, focusRegion, this.Label, this.Profile);
			BTMDeviceHost btmDevHost = this.DolphinDevHost as BTMDeviceHost;
			// Any stored connector test results set LiveMPOConnector on the result.
			if((btmDevHost != null) && (btmDevHost.LastConnectorTestResults.Length > 0) && (result != null)) {
				result.AuxInfoPersistent.Set("LiveMPOConnector", true);
			}
			if (package.TestErrorCode == TestErrorCode.TestSucceeded) {
				if (success && result != null) {
					result.AuxInfoPersistent.Set(SCFMicroscope.INSPECTION_SOURCE_PROPERTY, SCFMicroscope.INSPECTION_SOURCE.LiveInspection);
					SCFDeviceType deviceType = this.DolphinDevHost.DeviceType;
					bool isProbe = deviceType == SCFDeviceType.SCFDeviceP5000i || deviceType == SCFDeviceType.SCFDeviceP5000C ||
								   deviceType == SCFDeviceType.SCFDeviceP1000i || deviceType == SCFDeviceType.SCFDeviceBufeo;
					if (isProbe && (this._profile != null)) {
						if ((result.LowMagResult != null) && (result.LowMagResult.Profile != null)) {
							result.LowMagResult.Profile.Name = this._profile.Name;
						} else if ((result.HighMagResult != null) && (result.HighMagResult.Profile != null)) {
							result.HighMagResult.Profile.Name = this._profile.Name;
						}
					}
				} else {
					result = new CombinedInspectionResult();
					result.InspectionCode = ErrorCode.Inspection_UnknownError;
				}
			} else {
				result = new CombinedInspectionResult();
				switch (package.TestErrorCode) {
					case TestErrorCode.UserCanceled: {
						result.InspectionCode = ErrorCode.Inspection_UserCanceled;
						break;
					}
					case TestErrorCode.YAxisAlignmentFailure: {
						result.InspectionCode = ErrorCode.Inspection_YAxisAlignment;
						break;
					}
					case TestErrorCode.TestFailed: {
						result.InspectionCode = ErrorCode.Inspection_UnknownError;
						break;
					}
					case TestErrorCode.HighmagFocusScoreTooLowToPerformTest: {
						result.InspectionCode = ErrorCode.Inspection_HighMagFocusTooLow;
						break;
					}
					case TestErrorCode.LowMagCentrationFailure: {
						result.InspectionCode = ErrorCode.Inspection_LowMagCentration;
						break;
					}
					case TestErrorCode.AccessDenied:
					case TestErrorCode.DeviceLocked: {
						result.InspectionCode = ErrorCode.Inspection_AccessDenied;
						break;
					}
					case TestErrorCode.NoHoleFoundInLowMagImage: {
						result.InspectionCode = ErrorCode.Inspection_FindHole;
						break;
					}
					case TestErrorCode.HardwareAbnormal: {
						result.InspectionCode = ErrorCode.Inspection_ImageFail;
						break;
					}
					case TestErrorCode.TestAborted: {
						result.InspectionCode = ErrorCode.None;
						break;
					}
					default: {
						result.InspectionCode = ErrorCode.Inspection_UnknownError;
						break;
					}
				}
			}
			result.AuxInfoPersistent.Set("OpticalSetting", this.Calibration.Name);
			return result;
		}

		/// <summary>
		/// Null for Dolphin hosts; otherwise each stored result is cast to a cell state, in order.
		/// </summary>
		public RibbonConnectorCellState[] GetLastConnectorFiberStates() {
			BTMDeviceHost btmDevHost = this.DolphinDevHost as BTMDeviceHost;
			if(btmDevHost != null) {
				var results = btmDevHost.LastConnectorTestResults;
				var resultList = new List<RibbonConnectorCellState>();
				for (int i = 0; i < results.Length; ++i) {
					var result = (RibbonConnectorCellState)results[i];
					resultList.Add(result);
				}
				return resultList.ToArray();
			}
			return null;
		}

		/// <summary>
		/// False without a connected BTM host, or when the device does not deliver within timeout.
		/// Otherwise the package goes through the same result building as a finished test.
		/// </summary>
		public bool GetConnectorFiberTest(int index, out CombinedInspectionResult result, int timeout) {
			BTMDeviceHost btmDevHost = this.DolphinDevHost as BTMDeviceHost;
			result = null;
			if ((btmDevHost != null) && btmDevHost.IsConnected) {
				ImportedImagePackage package;
				if (!btmDevHost.GetConnectorFiberTest(index, out package, timeout)) {
					return false;
				}
				result = this.BuildInspectionResult(package);
				return true;
			}
			return false;
		}

		/// <summary>
		/// False without a connected BTM host or when the device fails to deliver; otherwise the
		/// device image is wrapped.
		/// </summary>
		public bool GetConnectorImage(out IConnectorImage image, int timeout) {
			image = null;
			if ((this._btmDevHost != null) && this._btmDevHost.IsConnected) {
				SmartClassFiber.SCFConnectorImage connectorImage;
				if (!this._btmDevHost.GetConnectorImage(out connectorImage, timeout)) {
					return false;
				}
				image = new ConnectorImage(connectorImage);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Cached on first read. Only Sidewinder BTM hosts with firmware 2.1.1840.3316 or later
		/// report support.
		/// </summary>
		private bool? _supportsConnectorImage;
		public bool SupportsConnectorImage {
			get {
				if (_supportsConnectorImage == null) {
					if ((this._btmDevHost != null) && (this._btmDevHost.DeviceFamily == DeviceFamily.Sidewinder)) {
						this._supportsConnectorImage = new bool?(this._btmDevHost.FirmwareVersion >= new Version("2.1.1840.3316"));
					} else {
						this._supportsConnectorImage = false;
					}
				}
				return _supportsConnectorImage.Value;
			}
		}

		public bool SupportsCalibrationGain { get { return _deviceHost.SupportsCalibrationGain; } }

		public OverlayMode? TestedImageOverlays {
			get {
				BTMDeviceHost host = this._deviceHost as BTMDeviceHost;
				if (host != null) {
					return host.TestedImageOverlays;
				}
				return null;
			}
			set {
				BTMDeviceHost host = this._deviceHost as BTMDeviceHost;
				if (host != null) {
					host.TestedImageOverlays = value;
				}
			}
		}

		private void deviceHost_AutoFocusStarted(object sender, EventArgs e) {
			base.RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusStarted, ErrorCode.None);
		}

		/// <summary>
		/// Maps device auto-focus status to error codes. Scratch and jiggle failures become
		/// hardware errors; the no-fiber codes and live video without high magnification become
		/// NoFiber. No power becomes NoPower, OK becomes None, and everything else becomes unknown.
		/// </summary>
		private void deviceHost_AutoFocusFinished(object sender, AutoFocusResultCode value) {
			ErrorCode code = ErrorCode.None;
			switch (value) {
				case AutoFocusResultCode.SCF_RSPSTAT_SCRATCH_FAIL:
				case AutoFocusResultCode.SCF_RSPSTAT_SCRATCH_DETECTION_FAILED:
				case AutoFocusResultCode.SCF_RSPSTAT_JIGGLE_DETECTION_FAILED: {
					code = ErrorCode.AutoFocus_HardwareError;
					break;
				}
				case AutoFocusResultCode.SCF_RSPSTAT_NO_FIBER:
				case AutoFocusResultCode.SCF_RSPSTAT_SCRATCH_NO_FIBER:
				case AutoFocusResultCode.SCF_RSPSTAT_LIVE_VID_WITH_HIGH_MAG_OFF: {
					code = ErrorCode.AutoFocus_NoFiber;
					break;
				}
				case AutoFocusResultCode.SCF_RSPSTAT_SIGNAL_LED_OFF:
				case AutoFocusResultCode.SCF_RSPSTAT_BAD_IOTP:
				case AutoFocusResultCode.SCF_RSPSTAT_NOT_SUPPORTED: {
					code = ErrorCode.AutoFocus_UnknownError;
					break;
				}
				case AutoFocusResultCode.SCF_RSPSTAT_NO_POWER: {
					code = ErrorCode.AutoFocus_NoPower;
					break;
				}
				case AutoFocusResultCode.SCF_CMDRSP_OK: {
					code = ErrorCode.None;
					break;
				}
				default: {
					code = ErrorCode.AutoFocus_UnknownError;
					break;
				}
			}
			base.RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusFinished, code);
		}

		public override ConnectionType ConnectionType {
			get { return _deviceHost.ConnectionType; }
		}

		/// <summary>
		/// Sets the shared abort event, releasing all current and later waits. A test started on
		/// the device rather than by RunInspection is finished here with a DevDisconnected result.
		/// </summary>
		private void deviceHost_Disposed(object sender, EventArgs e) {
			this._abortAllWaitHandle.Set();
			if (this._testRunningOnDevice && !this._testRunningHostInitiated) {
				CombinedInspectionResult result = new CombinedInspectionResult();
				result.InspectionCode = ErrorCode.Inspection_DevDisconnected;
				if (this.TestFinshed != null) {
					this.TestFinshed(this, result);
				}
			}
		}

		#endregion

		public event EventHandler45<MicroscopeFrameData> StillImageReceived;

		public SCFDeviceType DeviceType {
			get { return _deviceHost.DeviceType; }
		}

		public DeviceFamily DeviceFamily {
			get { return _deviceHost.DeviceFamily; }
		}

		/// <summary>
		/// Tribird, Grison and BlackBird read the mode from the device with a 500 ms timeout,
		/// falling back to the settings store on failure; their setter writes only to the device.
		/// The other types use the settings store and notify only on change.
		/// </summary>
		public CaptureButtonMode CaptureButtonMode {
			get
			{
				switch (this.DeviceType) {
					case SCFDeviceType.SCFDeviceTribird:
					case SCFDeviceType.SCFDeviceGrison:
					case SCFDeviceType.SCFDeviceBlackBird: {
						CaptureButtonMode captureButton = default(CaptureButtonMode);
						if (_deviceHost.GetCaptureButtonMode((WaitTimeOut)500, out captureButton)) {
							return captureButton;
						}
						break;
					}
				}
				return this._settingsStore.CaptureButtonMode;
			}
			set
			{
				switch (DeviceType) {
					case SCFDeviceType.SCFDeviceTribird:
					case SCFDeviceType.SCFDeviceGrison:
					case SCFDeviceType.SCFDeviceBlackBird: {
						_deviceHost.CaptureButtonMode = value;
						break;
					}
					default: {
						if(_settingsStore.CaptureButtonMode != value) {
							_settingsStore.CaptureButtonMode = value;
							NotifyPropertyChanged("CaptureButtonMode");
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Available only for the listed types with a BTM host. Elsewhere it reads false and
		/// ignores writes.
		/// </summary>
		public bool TestOnAutoFocus {
			get {
				switch (DeviceType) {
					case SCFDeviceType.SCFDeviceFVA:
					case SCFDeviceType.SCFDeviceSurrey:
					case SCFDeviceType.SCFDeviceSandPiper:
					case SCFDeviceType.SCFDeviceSandPiperP:
					case SCFDeviceType.SCFDeviceEUSBSenior:
					case SCFDeviceType.SCFDeviceTribird:
					case SCFDeviceType.SCFDeviceGrison:
					case SCFDeviceType.SCFDeviceBlackBird: {
						if (_btmDevHost != null) {
							return _btmDevHost.TestOnAutoFocus;
						}
						break;
					}
				}
				return false;
			}
			set {
				switch (DeviceType) {
					case SCFDeviceType.SCFDeviceFVA:
					case SCFDeviceType.SCFDeviceSurrey:
					case SCFDeviceType.SCFDeviceSandPiper:
					case SCFDeviceType.SCFDeviceSandPiperP:
					case SCFDeviceType.SCFDeviceEUSBSenior:
					case SCFDeviceType.SCFDeviceTribird:
					case SCFDeviceType.SCFDeviceGrison:
					case SCFDeviceType.SCFDeviceBlackBird: {
						if (_btmDevHost != null) {
							_btmDevHost.TestOnAutoFocus = value;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Same type rule as TestOnAutoFocus. Setting it also turns host fiber-insertion checking
		/// on or off, matching what Initialize reads from the device.
		/// </summary>
		public bool AutoFocusOnInsert {
			get {
				switch (DeviceType) {
					case SCFDeviceType.SCFDeviceFVA:
					case SCFDeviceType.SCFDeviceSurrey:
					case SCFDeviceType.SCFDeviceSandPiper:
					case SCFDeviceType.SCFDeviceSandPiperP:
					case SCFDeviceType.SCFDeviceEUSBSenior:
					case SCFDeviceType.SCFDeviceTribird:
					case SCFDeviceType.SCFDeviceGrison:
					case SCFDeviceType.SCFDeviceBlackBird: {
						if (_btmDevHost != null) {
							return _btmDevHost.AutoFocusOnInsert;
						}
						break;
					}
				}
				return false;
			}
			set {
				switch (DeviceType) {
					case SCFDeviceType.SCFDeviceFVA:
					case SCFDeviceType.SCFDeviceSurrey:
					case SCFDeviceType.SCFDeviceSandPiper:
					case SCFDeviceType.SCFDeviceSandPiperP:
					case SCFDeviceType.SCFDeviceEUSBSenior:
					case SCFDeviceType.SCFDeviceTribird:
					case SCFDeviceType.SCFDeviceGrison:
					case SCFDeviceType.SCFDeviceBlackBird: {
						if (_btmDevHost != null) {
							_btmDevHost.AutoFocusOnInsert = value;
							IsCheckFiberInsertionEnabled = value;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Reads every file fully into memory first, then hands the bytes to the other overload.
		/// </summary>
		public void TestWithCamBufs(IList<string> xbufFiles, int inputBufferTimeout = 3000, int tstTimeout = 5000) {
			List<byte[]> xbufs = (from s in xbufFiles select File.ReadAllBytes(s)).ToList();
			TestWithCamBufs(xbufs, inputBufferTimeout, tstTimeout);
		}
		/// <summary>
		/// Runs a device test on supplied camera buffers: simulation on, then the test started. For
		/// each buffer it waits for the Input Buffer prompt, uploads and commits it; a timed-out
		/// prompt skips the remaining buffers. Afterwards it waits for the TST reply and turns
		/// simulation off, even after a timeout.
		/// </summary>
		public void TestWithCamBufs(IList<byte[]> xbufs, int inputBufferTimeout = 3000, int tstTimeout = 5000) {
			_deviceHost.SendCommand("CAMBUF SIMULATE ON");
			_deviceHost.SendCommand("TST");
			for (int i = 0; i < xbufs.Count; ++i) {
				var response = _deviceHost.Receive("Input Buffer", inputBufferTimeout);
				if (response.TimedOut) {
					break;
				}
				SmartFiberFile cameraBuffer = new SmartFiberFile();
				cameraBuffer.Data = xbufs[i];
				_deviceHost.UploadPayload(cameraBuffer);
				_deviceHost.SendCommand("CAMBUF PUT XBUF");
			}
			_deviceHost.Receive("TST", tstTimeout);
			_deviceHost.SendCommand("CAMBUF SIMULATE OFF");
		}

		public void PhysicalPanX(int steps) {
			if (_btmDevHost != null) {
				_btmDevHost.PhysicalPanX(steps);
			}
		}

		public void AutoPanX(int steps) {
			if (_btmDevHost != null) {
				_btmDevHost.AutoPanX(steps);
			}
		}

		public bool GetAutoFocusCount(out int value) {
			if (_btmDevHost != null) {
				return _btmDevHost.GetAutoFocusCount(out value);
			}
			value = 0;
			return false;
		}

		public bool GetFocusMotorStepCount(out long value) {
			if (_btmDevHost != null) {
				return _btmDevHost.GetFocusMotorStepCount(out value);
			}
			value = 0;
			return false;
		}

		public SmartClassFiber.StillImageCaptureType StillImageCapture {
			get { return _deviceHost.StillImageCapture; }
			set { _deviceHost.StillImageCapture = value; }
		}

		public void SendCommand(string command){
			_deviceHost.SendCommand(command);
		}

		public SCFCmdResponse SendAndReceive(string cmd, string arg, int timeout = -1) {
			return _deviceHost.SendAndReceive(cmd, arg, timeout);
		}

		public SCFCmdResponse SendAndReceive(string cmd,  int timeout = -1) {
			return _deviceHost.SendAndReceive(cmd, timeout);
		}

		/// <summary>
		/// Handlers attach to the BTM host directly. On Dolphin hosts, add and remove do nothing.
		/// </summary>
		public event EventHandler SaveButtonPressed {
			add {
				if (_btmDevHost != null) {
					_btmDevHost.SaveButtonPressed += value;
				}
			}
			remove {
				if (_btmDevHost != null) {
					_btmDevHost.SaveButtonPressed -= value;
				}
			}
		}

		public bool IsHostBusy {
			get {
				return _btmDevHost != null && _btmDevHost.IsHostBusy;
			}
			set {
				if (_btmDevHost != null) {
					_btmDevHost.IsHostBusy = value;
				}
			}
		}

		public bool SupportsCentrationLimits {
			get {
				return _btmDevHost != null && _btmDevHost.SupportsCentrationLimits;
			}
		}

		public int? MinCentrationUM {
			get {
				if (_btmDevHost != null) {
					return _btmDevHost.MinCentrationUM;
				}
				return null;
			}
			set {
				if (_btmDevHost != null) {
					_btmDevHost.MinCentrationUM = value;
				}
			}
		}

		public bool? ShowCenteringLimit {
			get {
				if (_btmDevHost != null) {
					return _btmDevHost.ShowCenteringLimit;
				}
				return null;
			}
			set {
				if (_btmDevHost != null) {
					_btmDevHost.ShowCenteringLimit = value;
				}
			}
		}

		/// <summary>
		/// Passes through to the device value, which OnCalibrationChangedImpl writes as twice the
		/// calibration's microns per pixel.
		/// </summary>
		public double LowMagUmpp {
			get { return _deviceHost.UMPerPixel; }
			set { _deviceHost.UMPerPixel = value; }
		}

		public void ChamferFocusMove() {
			if (_btmDevHost != null) {
				_btmDevHost.ChamferFocusMove();
			}
		}

		public int ChamferFocusOffset {
			get {
				if (_btmDevHost != null) {
					return _btmDevHost.ChamferFocusOffset;
				}
				return 0;
			}
			set {
				if (_btmDevHost != null) {
					_btmDevHost.ChamferFocusOffset = value;
				}
			}
		}

		#region Profiles

		public IProfileStore ProfileStore { get; set; }

		/// <summary>
		/// One-time profile selection. EUSBStd and Sidewinder use the device's selected handle,
		/// retried once with 1500 ms, matched to a stored profile's DEVICEHANDLE. MantaRay, Exceed
		/// and Surrey use the remembered name, or else the lowest SortIndex. Only this second route
		/// pushes the choice to the device, and the flag is set even when nothing is found.
		/// </summary>
		private void InitSelectedProfile() {
			if (NeedsInitialization) {
				Initialize();
			}
			InspectionProfile profile = null;
			bool isDefault = false;
			if (this._btmDevHost != null) {
				DeviceFamily family = this.DeviceFamily;
				if ((family == DeviceFamily.EUSBStd) || (family == DeviceFamily.Sidewinder)) {
					string profHandle = this._btmDevHost.SelectedProfileHandle;
					if (profHandle == null) {
						MicroscopeBase.Logger.Warn("Failed to get selected profile handle. Retrying...");
						this._btmDevHost.GetSelectedProfileHandle(ref profHandle, 1500);
						if (profHandle == null) {
							MicroscopeBase.Logger.Warn("Failed to get selected profile handle on second try.");
						}
					}
					if ((profHandle != null) && (this.ProfileStore != null)) {
						profile = (from p in this.ProfileStore.GetProfiles() where MiscUtils.TryToString(p.GetFromPropertyBag("DEVICEHANDLE")) == profHandle select p).FirstOrDefault<InspectionProfile>();
					}
				}
			}
			if (profile == null) {
				DeviceFamily family = this.DeviceFamily;
				if ((family == DeviceFamily.MantaRay) || (family == DeviceFamily.Exceed) || (family == DeviceFamily.Surrey)) {
					string profileName = this._settingsStore.GetSelectedProfileName(this.MicroscopeType);
					if (this.ProfileStore != null) {
						isDefault = true;
						if (profileName != null) {
							profile = (from p in this.ProfileStore.GetProfiles()
									   where p.Name == profileName
									   select p).FirstOrDefault<InspectionProfile>();
						}
						if (profile == null) {
							profile = this.ProfileStore.GetProfiles().OrderBy<InspectionProfile, int>(delegate(InspectionProfile p) {
								return p.SortIndex;
							}).FirstOrDefault<InspectionProfile>();
						}
					}
				}
			}
			if (profile != null) {
				this.SetProfile(profile, isDefault, false);
			}
			this._profileSelectionInitialized = true;
		}

		private bool _profileSelectionInitialized = false;

		/// <summary>
		/// Reading triggers the one-time selection. Setting marks selection as done and pushes the
		/// profile to the device when on-device inspection is on.
		/// </summary>
		public override InspectionProfile Profile {
			get {
				if (!_profileSelectionInitialized) {
					InitSelectedProfile();
				}
				return _profile;
			}
			set {
				SetProfile(value, true, true);
				_profileSelectionInitialized = true;
			}
		}

		/// <summary>
		/// Assigning the same instance does nothing, so it neither pushes nor notifies.
		/// </summary>
		private void SetProfile(InspectionProfile profile, bool updateDevice, bool notify) {
			if (_profile == profile) return;
			_profile = profile;
			if (PerformInspectionOnDevice && updateDevice) {
				OnProfileChangedImpl();
			}
			if (notify) {
				NotifyPropertyChanged("Profile");
			}
		}

		/// <summary>
		/// Ignored until selection is initialised. On EUSBStd and Sidewinder, a device-side handle
		/// change selects the matching stored profile without pushing it back.
		/// </summary>
		private void OnSelectedProfileHandleChanged() {
			if (!_profileSelectionInitialized) return;
			if (this._btmDevHost != null) {
				DeviceFamily family = this.DeviceFamily;
				if ((family == DeviceFamily.EUSBStd) || (family == DeviceFamily.Sidewinder)) {
					string handle = _btmDevHost.SelectedProfileHandle;
					if (handle != null) {
						InspectionProfile profile = ProfileStore.GetProfiles().Where(p => MiscUtils.TryToString(p.GetFromPropertyBag("DEVICEHANDLE")) == handle).FirstOrDefault();
						if (profile != null) {
							SetProfile(profile, false, true);
						}
					}
				}
			}
		}

		#endregion

		#region Calibration Selection

		/// <summary>
		/// _calSelectionInitializing blocks re-entry while selection is in progress. The
		/// Calibration getter skips initialisation while it is set.
		/// </summary>
		private bool _calSelectionInitialized = false;
		private bool _calSelectionInitializing = false;

		/// <summary>
		/// Selection order, among active calibrations of the profile's fiber type (Ribbon on
		/// Sidewinder, Simplex otherwise when there is no profile). First the auto calibration if
		/// device auto-cal is on; then the device's selected slot on EUSBStd and Sidewinder,
		/// retried once with 1500 ms; then the remembered name; then the first available. The
		/// choice is applied without notification.
		/// </summary>
		private void InitSelectedCal() {
			if (_calSelectionInitializing || _calSelectionInitialized) return;
			_calSelectionInitializing = true;
			FiberType fiberType = DeviceFamily == DeviceFamily.Sidewinder ? FiberType.Ribbon : FiberType.Simplex;
			if (Profile != null) {
				fiberType = Profile.FiberType;
			}
			var availableCals = GetCalibrations().Where(c => c.Metadata.IsActive && c.FiberType == fiberType).ToList();
			Calibration calibration = null;
			if (_btmDevHost != null) {
				if (_btmDevHost.IsAutoCalEnabled) {
					calibration = AutoCalibration;
				} else {
					DeviceFamily family = this.DeviceFamily;
					if ((family == DeviceFamily.EUSBStd) || (family == DeviceFamily.Sidewinder)) {
						int index = this._btmDevHost.SelectedCalibrationIndex;
						if (index < 0) {
							MicroscopeBase.Logger.Warn("Failed to get selected calibration index. Retrying...");
							this._btmDevHost.GetSelectedCalibrationIndex(ref index, 1500);
							if (index < 0) {
								MicroscopeBase.Logger.Warn("Failed to get selected calibration index on second try.");
							}
						}
						if (index >= 0) {
							calibration = (from c in availableCals
										   where c.Metadata.SortIndex == index
										   select c).FirstOrDefault<Calibration>();
						}
					}
				}
			}
			if (calibration == null) {
				string calName = _settingsStore.GetSelectedCalibrationName(this.FullName, fiberType);
				if (calName != null) {
					calibration = (from c in availableCals where c.Name == calName
								   select c).FirstOrDefault<Calibration>();
				}
			}
			if (calibration == null) {
				calibration = availableCals.FirstOrDefault<Calibration>();
			}
			if (calibration != null) {
				SetCalibration(calibration, false);
			}
			_calSelectionInitialized = true;
			_calSelectionInitializing = false;
		}

		public override Calibration Calibration {
			get {
				if (!_calSelectionInitialized && !_calSelectionInitializing) {
					InitSelectedCal();
				}
				return calibration;
			}
			set {
				SetCalibration(value, true);
				_calSelectionInitialized = true;
			}
		}

		/// <summary>
		/// Reloads the hole finders and raises the calibration change only when the instance
		/// differs.
		/// </summary>
		private void SetCalibration(Calibration value, bool notify) {
			if (calibration != value) {
				calibration = value;
				reloadHoleFinders.Set();
				OnCalibrationChanged();
				if (notify) {
					NotifyPropertyChanged("Calibration");
				}
			}
		}

		/// <summary>
		/// Follows device-side slot changes on EUSBStd and Sidewinder outside calibration mode. It
		/// goes through the public setter, so the change is notified.
		/// </summary>
		private void OnSelectedCalibrationIndexChanged() {
			if (!_calSelectionInitialized) return;
			if (this._btmDevHost != null) {
				DeviceFamily family = this.DeviceFamily;
				if (((family == DeviceFamily.EUSBStd) || (family == DeviceFamily.Sidewinder)) && !IsInCalibrationMode) {
					int index = this._btmDevHost.SelectedCalibrationIndex;
					if (index >= 0) {
						Calibration calibration = GetCalibrations().Where(c => c.Metadata.IsActive && c.Metadata.SortIndex == index).FirstOrDefault();
						if (calibration != null) {
							Calibration = calibration;
						}
					}
				}
			}
		}

		/// <summary>
		/// Auto-cal switched on selects AutoCalibration. Switched off, it falls back to the
		/// device's selected slot.
		/// </summary>
		private void OnIsAutoCalEnabledChanged() {
			if (!_calSelectionInitialized) return;
			if (this._btmDevHost != null) {
				if (this._btmDevHost.IsAutoCalEnabled) {
					Calibration = AutoCalibration;
					return;
				}
				this.OnSelectedCalibrationIndexChanged();
			}
		}

		#endregion

		#region Connectors

		private IConnectorDefinitionStore _connectorStore;

		/// <summary>
		/// Created on first use, and only for Sidewinder BTM hosts; null elsewhere.
		/// </summary>
		private IConnectorDefinitionStore ConnectorStore {
			get {
				if ((this._connectorStore == null) && (this._btmDevHost != null) && (this.DeviceFamily == DeviceFamily.Sidewinder)) {
					this._connectorStore = new SCFConnectorDefinitionStore(this._btmDevHost);
				}
				return this._connectorStore;
			}
		}

		private bool _connSelectionInitialized = false;

		/// <summary>
		/// Chooses the connector whose SCFHandle matches the device handle and whose fiber type
		/// matches the profile (Ribbon without a profile). Failing that it takes the first
		/// connector of that fiber type and pushes it to the device. Non-Sidewinder devices end
		/// with no connector.
		/// </summary>
		private void InitSelectedConnector() {
			if (NeedsInitialization) {
				Initialize();
			}
			FiberType fiberType = FiberType.Ribbon;
			if (this._profile != null) {
				fiberType = this._profile.FiberType;
			}
			IConnectorDefinition def = null;
			bool isDefault = false;
			if ((this._btmDevHost != null) && (this.DeviceFamily == DeviceFamily.Sidewinder) && (this.ConnectorStore != null)) {
				string handle = this._btmDevHost.SelectedConnectorHandle;
				if (handle == null) {
					MicroscopeBase.Logger.Warn("Failed to get selected connector handle. Retrying...");
					this._btmDevHost.GetSelectedConnectorHandle(ref handle, 1500);
					if (handle == null) {
						MicroscopeBase.Logger.Warn("Failed to get selected connector handle on second try.");
					}
				}
				if (handle != null) {
					def = this.ConnectorStore.GetConnectorDefinitions().FirstOrDefault<IConnectorDefinition>(delegate(IConnectorDefinition c) {
						return (c.FiberType == fiberType) && (CollectionExtensions.Get<string, string>(c.AuxInfo, "SCFHandle") == handle);
					});
				}
				if (def == null) {
					def = this.ConnectorStore.GetConnectorDefinitions().FirstOrDefault<IConnectorDefinition>(delegate(IConnectorDefinition c) {
						return c.FiberType == fiberType;
					});
					isDefault = def != null;
				}
			}
			this.SetConnector(def, isDefault, false);
			this._connSelectionInitialized = true;
		}

		private IConnectorDefinition _connector = null;

		public IConnectorDefinition Connector {
			get {
				if (!_connSelectionInitialized) {
					InitSelectedConnector();
				}
				return this._connector;
			}
			set {
				SetConnector(value, true, true);
				_connSelectionInitialized = true;
			}
		}

		/// <summary>
		/// Pushes the connector's SCFHandle to the device only when asked to and when the handle is
		/// not blank. Assigning the same instance does nothing.
		/// </summary>
		private void SetConnector(IConnectorDefinition connector, bool updateDevice, bool notify) {
			if (this._connector == connector) return;
			this._connector = connector;
			if (updateDevice && (this._btmDevHost != null) && (this._connector != null)) {
				string handle = CollectionExtensions.Get<string, string>(this._connector.AuxInfo, "SCFHandle");
				if (!MiscUtils.IsNullOrWhiteSpace(handle)) {
					this._btmDevHost.SelectedConnectorHandle = handle;
				}
			}
			if (notify) {
				NotifyPropertyChanged("Connector");
			}
		}

		/// <summary>
		/// A device-side handle change selects the matching connector regardless of fiber type,
		/// without pushing it back.
		/// </summary>
		private void OnSelectedConnectorHandleChanged() {
			if (!_connSelectionInitialized) return;
			if (this._btmDevHost != null) {
				string handle = this._btmDevHost.SelectedConnectorHandle;
				if (handle != null) {
					IConnectorDefinition connector = this.ConnectorStore.GetConnectorDefinitions().FirstOrDefault<IConnectorDefinition>(delegate(IConnectorDefinition c) {
						return CollectionExtensions.Get<string, string>(c.AuxInfo, "SCFHandle") == handle;
					});
					if (connector != null) {
						SetConnector(connector, false, true);
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty sequence for devices without a connector store, whereas CommitChanges
		/// throws for them.
		/// </summary>
		IEnumerable<IConnectorDefinition> IConnectorDefinitionStore.GetConnectorDefinitions() {
			if (this.ConnectorStore != null) {
				return this.ConnectorStore.GetConnectorDefinitions();
			}
			return Enumerable.Empty<IConnectorDefinition>();
		}

		void IConnectorDefinitionStore.CommitChanges(IEnumerable<IConnectorDefinition> savedConnectors, IEnumerable<IConnectorDefinition> deletedConnectors) {
			if (this.ConnectorStore == null) {
				throw new NotSupportedException("This type of microscope does not support Connector Definitions");
			}
			this.ConnectorStore.CommitChanges(savedConnectors, deletedConnectors);
		}

		#endregion
	}
}
