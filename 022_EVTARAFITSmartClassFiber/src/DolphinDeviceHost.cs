/*
 * Wraps a fiber inspection unit, reached through an IDeviceInterface, as named device properties,
 * commands, functions and events. The constructor creates each of these, registers them with the
 * base host and links them to the public C# events. It then connects and reads the model to choose
 * a DolphinHardwareType. That type, together with _FirmwareVersion, decides how the pass/fail, USB
 * video and USB connect mode members behave. Most getters return the cached device value, query
 * the unit only when nothing is cached, and fall back to a fixed default or sentinel when the
 * query fails. The calibration members share _lastSentCalIndex and DeviceCalibrations, so
 * LoadCalibrations must run before MarkCalibrationInactive, and every exposure setter forces the
 * next SelectCalibration to be sent again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using FEHelpers;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Adds the members specific to this unit family on top of SCFDeviceHostBase. Most public
    /// members read or write a device member created in the constructor and stored in the fields
    /// near the end of the class.
    /// </summary>
    public class DolphinDeviceHost : SCFDeviceHostBase, IDisposable
    {
        /// <summary>
        /// Assigned by LoadCalibrations from the result of the load echo and keyed by calibration
        /// index. MarkCalibrationInactive writes into this dictionary, so it stays null until a
        /// load has run.
        /// </summary>
        public Dictionary<int, StoredCalibration> DeviceCalibrations { get; private set; }
        #region Constructors
        /// <summary>
        /// The cast to IDeviceInterface selects the protected constructor below. Passing the
        /// argument uncast would resolve back to this same constructor.
        /// </summary>
        public DolphinDeviceHost(SCFDeviceInterfaceBase2 deviceInterface) : this((IDeviceInterface)deviceInterface) { }

        [Obsolete("Use (SCFDeviceInterfaceBase2 deviceInterface) instead.")]
        public DolphinDeviceHost(SCFDeviceInterfaceBase deviceInterface) : this((IDeviceInterface)deviceInterface) { }

        /// <summary>
        /// Holds the index most recently sent by SelectCalibration. A value of -1 means no index
        /// counts as current, so the next SelectCalibration always sends. Each exposure setter puts
        /// it back to -1.
        /// </summary>
        private int _lastSentCalIndex = -1;

        /// <summary>
        /// The order here matters: every member is created and registered, and every handler
        /// attached, before Connect is called. Model detection runs after connecting, and the
        /// firmware query runs before the pass/fail and USB video checks that depend on it.
        /// </summary>
        protected DolphinDeviceHost(IDeviceInterface deviceInterface) : base(deviceInterface)
        {
            // NormalizeLED clears the cached values of these two read-only shutter values, so
            // their getters ask the unit again after each normalization.
            _Exp0Shutter = new ReadOnlyDeviceProperty<int>("Exp0Shutter", "Exp0Shutter", _deviceInterface, _abortAllWaitingHandle);
            _Exp1000Shutter = new ReadOnlyDeviceProperty<int>("Exp1000Shutter", "Exp1000Shutter", _deviceInterface, _abortAllWaitingHandle);
            // Video is writable, and its PropertyChanged is relayed further down as
            // LiveVideoModeChanged.
            _Video = new DeviceProperty<bool>("VideoState", "Video", _deviceInterface, _abortAllWaitingHandle);
            _Exposure = new DeviceProperty<double>("Exposure", "Exposure", _deviceInterface);
            _HighExposure = new DeviceProperty<double>("HighExposure", "HighExposure", _deviceInterface);
            _HighExposureStill = new DeviceProperty<double>("HighExposureStill", "HighExposureStill", _deviceInterface);
            _LowExposureStill = new DeviceProperty<double>("LowExposureStill", "LowExposureStill", _deviceInterface);
            _Magnification = new DeviceProperty<ZoomLevel>("Magnification", "Magnification", _deviceInterface);
            _FiberTracking = new DeviceProperty<FiberTracking>("FiberTracking", "FiberTracking", _deviceInterface);
            _CenterTracking = new DeviceProperty<bool>("CenterTracking", "CenterTracking", _deviceInterface);
            _ForceUSBFS = new DeviceProperty<bool>("ForceUSBFS", "ForceUSBFS", _deviceInterface);
            _LiveFrameSize = new DeviceProperty<LiveVideoParameters>("LiveFrameSize", "LiveFrameSize", _deviceInterface);
            _NTSCCladdingDiameter = new DeviceProperty<double>("NTSCCladdingDiameter", "NTSCCladdingDiameter", _deviceInterface);
            _NTSCFiberKind = new DeviceProperty<string>("NTSCFiberKind", "NTSCFiberKind", _deviceInterface);
            _NTSCMicronsPerPixel = new DeviceProperty<double>("NTSCMicronsPerPixel", "NTSCMicronsPerPixel", _deviceInterface);
            _EnhanceUSBContrast = new DeviceProperty<ImageContrast>("EnhanceUSBContrast", "EnhanceUSBContrast", _deviceInterface);
            _SupportsRepeatedCapture = new ReadOnlyDeviceProperty<bool>("SupportsRepeatedCapture", "SupportsRepeatedCapture", _deviceInterface);
            _FindCenterOnCapture = new DeviceProperty<bool>("FindCenterOnCapture", "FindCenterOnCapture", _deviceInterface);
            _SendFocus = new DeviceProperty<bool>("SendFocus", "SendFocus", _deviceInterface);
            _StillImageCapture = new DeviceProperty<StillImageCaptureType>("StillImageCaptureType", "StillImageCaptureType", _deviceInterface);
            _CaptureButtonMode = new DeviceProperty<CaptureButtonMode>("CaptureButtonMode", "CaptureButtonMode", _deviceInterface);
            _PanX = new DeviceProperty<int>("PanX", "PanX", _deviceInterface);
            _PanY = new DeviceProperty<int>("PanY", "PanY", _deviceInterface);
            _UMPerPixel = new DeviceProperty<double>("UMPerPixel", "UMPerPixel", _deviceInterface);
            _CladdingDiameter = new DeviceProperty<double>("CladdingDiameter", "CladdingDiameter", _deviceInterface);
            _CoreDiameter = new DeviceProperty<double>("CoreDiameter", "CoreDiameter", _deviceInterface);
            _FiberKind = new DeviceProperty<string>("FiberKind", "FiberKind", _deviceInterface);
            _FiberCenter = new DeviceProperty<FiberCenter>("FiberCenter", "FiberCenter", _deviceInterface);

            // These three feature flags are read-only here. The commands named EnablePassFail,
            // EnableFCMobile and EnableUSBVideo are built further down and take a code string.
            _FCMobileEnabled = new ReadOnlyDeviceProperty<bool>("FCMobileEnabled", "FCMobileEnabled", _deviceInterface, _abortAllWaitingHandle);
            _PassFailEnabled = new ReadOnlyDeviceProperty<bool>("PassFailEnabled", "PassFailEnabled", _deviceInterface, _abortAllWaitingHandle);
            _USBVideoEnabled = new ReadOnlyDeviceProperty<bool>("USBVideoEnabled", "USBVideoEnabled", _deviceInterface, _abortAllWaitingHandle);

            _HSFailure = new ReadOnlyDeviceProperty<bool>("HSFailure", "HSFailure", _deviceInterface, _abortAllWaitingHandle);

            _ResetCount = new ReadOnlyDeviceProperty<int>("ResetCount", "ResetCount", _deviceInterface, _abortAllWaitingHandle);

            // ProfileSet carries a whole SCFInspectionProfile. SetProfile sends it and then sends
            // the SET_PROFILE_COMPLETE echo.
            _setProfileCmd = new DeviceCommand<SCFInspectionProfile>("ProfileSet", _deviceInterface, _abortAllWaitingHandle);
            _testFiberCmd = new DeviceCommand("TestFiber", _deviceInterface, _abortAllWaitingHandle);

            // USBConnectMode is writable, but only through SetUSBConnectMode, and its getter
            // returns null rather than a default when the value is unknown.
            _USBConnectMode = new DeviceProperty<USBConnectMode>("USBConnectMode", "USBConnectMode", _deviceInterface, _abortAllWaitingHandle);

            _InspectOutsideZones = new DeviceProperty<bool>("InspectOutsideZones", "InspectOutsideZones", _deviceInterface, _abortAllWaitingHandle);

            RegisterMember(_InspectOutsideZones);
            RegisterMember(_USBConnectMode);
            RegisterMember(_ResetCount);
            RegisterMember(_Exp0Shutter);
            RegisterMember(_Exp1000Shutter);
            RegisterMember(_HSFailure);
            RegisterMember(_FCMobileEnabled);
            RegisterMember(_PassFailEnabled);
            RegisterMember(_USBVideoEnabled);
            RegisterMember(_FiberCenter);
            RegisterMember(_FiberKind);
            RegisterMember(_CoreDiameter);
            RegisterMember(_CladdingDiameter);
            RegisterMember(_UMPerPixel);
            RegisterMember(_PanX);
            RegisterMember(_PanY);
            RegisterMember(_CaptureButtonMode);
            RegisterMember(_StillImageCapture);
            RegisterMember(_SendFocus);
            RegisterMember(_FindCenterOnCapture);
            RegisterMember(_EnhanceUSBContrast);
            RegisterMember(_NTSCCladdingDiameter);
            RegisterMember(_NTSCFiberKind);
            RegisterMember(_NTSCMicronsPerPixel);
            RegisterMember(_LiveFrameSize);
            RegisterMember(_ForceUSBFS);
            RegisterMember(_FiberTracking);
            RegisterMember(_Magnification);
            RegisterMember(_Exposure);
            RegisterMember(_HighExposure);
            RegisterMember(_HighExposureStill);
            RegisterMember(_LowExposureStill);
            RegisterMember(_SupportsRepeatedCapture);
            RegisterMember(_setProfileCmd);
            RegisterMember(_testFiberCmd);
            RegisterMember(_CenterTracking);
            RegisterMember(_Video);

            // Both thresholds are read only from cache by their public getters. The GREENTHRESHOLD
            // and YELLOWTHRESHOLD ad hoc commands at the end of this constructor are what ask the
            // unit for them.
            _GreenThreshold = new ReadOnlyDeviceProperty<int>("GreenThreshold", "GreenThreshold", _deviceInterface, _abortAllWaitingHandle);
            _YellowThreshold = new ReadOnlyDeviceProperty<int>("YellowThreshold", "YellowThreshold", _deviceInterface, _abortAllWaitingHandle);

            RegisterMember(_GreenThreshold);
            RegisterMember(_YellowThreshold);

            // A change of the device property is raised again as a change of this host's own
            // USBAppState property. Listeners bound to the host therefore see it without
            // subscribing to the inner member.
            _usbAppState = new ReadOnlyDeviceProperty<USBAppState>("USBAppState", "USBAppState", deviceInterface, _abortAllWaitingHandle);
            _usbAppState.PropertyChanged += (o, e) =>
            {
                NotifyPropertyChanged("USBAppState");
            };
            RegisterMember(_usbAppState);

            // Reset, Capture, Calibrations and SelectCalibration are fired with Execute by their
            // public wrappers, which do not wait for an answer.
            _Reset = new DeviceCommand("Reset", _deviceInterface);
            _Capture = new DeviceCommand("Capture", _deviceInterface);
            _Calibrations = new DeviceCommand("Calibrations", _deviceInterface);
            _SelectCalibration = new DeviceCommand<int>("SelectCalibration", _deviceInterface);
            // Unlike commands, these functions are used with ExecuteAndWait and yield a typed
            // result. LEDNormalize yields a LEDNormalizeResult, and Memory yields one byte for an
            // int location.
            _LEDNormalize = new DeviceFunction<LEDNormalizeResult>("LEDNormalize", _deviceInterface, _abortAllWaitingHandle);
            _Memory = new DeviceFunction<byte, int>("Memory", _deviceInterface, _abortAllWaitingHandle);

            RegisterMember(_Memory);
            RegisterMember(_LEDNormalize);
            
            // LoadCalibrations fires the Calibrations command, then passes
            // CALIBRATIONS_LOAD_COMPLETE to this load echo and takes the calibration dictionary
            // from its result.
            _EchoLoadCalibrationsComplete = new DeviceFunction<Dictionary<int, StoredCalibration>, string>("EchoLoadCalibrationsComplete", _deviceInterface);
            _EchoSaveCalibrationComplete = new DeviceFunction<bool, string>("EchoSaveCalibrationComplete", _deviceInterface);
            _EchoRunInspectionComplete = new DeviceFunction<ImportedImagePackage, string>("EchoRunInspectionComplete", _deviceInterface);

            // Takes a text command such as 3 ACTIVE OFF (slot, parameter name, value) and yields
            // the calibration the unit returns. MarkCalibrationInactive and
            // SendCalibrationParameter both send through it.
            _UpdateCalibrationParameter = new DeviceFunction<StoredCalibration, string>("UpdateCalibrationParameter", _deviceInterface);
            _EnablePassFail = new DeviceCommand<string>("EnablePassFail", _deviceInterface);
            _EnableFCMobile = new DeviceCommand<string>("EnableFCMobile", _deviceInterface);
            _EnableUSBVideo = new DeviceCommand<string>("EnableUSBVideo", _deviceInterface);
            
            RegisterMember(_UpdateCalibrationParameter);
            RegisterMember(_EnableUSBVideo);
            RegisterMember(_EnablePassFail);
            RegisterMember(_EnableFCMobile);
            RegisterMember(_EchoRunInspectionComplete);
            RegisterMember(_EchoLoadCalibrationsComplete);
            RegisterMember(_EchoSaveCalibrationComplete);

            // Each event is named by the device message it listens for, and its type parameter is
            // the payload the handler receives. The three progress events deliver an int pair,
            // which the relays turn into ProgressEventArgs.
            _VideoFrameReceivedEvent = new DeviceEvent<VideoImage>("VideoFrame");
            _CaptureButtonPressedEvent = new DeviceEvent<byte>("CaptureButtonPress");
            _MagButtonPressedEvent = new DeviceEvent<byte>("MagButtonPress");
            _StillImageReceivedEvent = new DeviceEvent<VideoImage>("StillImageCapture");
            _featureMapReceivedDeviceEvent = new DeviceEvent<VideoImage>("FeatureMap");
            _inspectionResultReceivedDeviceEvent = new DeviceEvent<string>("InspectionResult");
            _testFinishedDeviceEvent = new DeviceEvent<ImportedImagePackage>("TestFinished");
            _stillImageProgressEvent = new DeviceEvent<Tuple<int, int>>("StillImageCaptureProgress");
            _featureMapProgressEvent = new DeviceEvent<Tuple<int, int>>("FeatureMapProgress");
            _inspectionXmlProgressEvent = new DeviceEvent<Tuple<int, int>>("InspectionResultProgress");

            RegisterMember(_CaptureButtonPressedEvent);
            RegisterMember(_MagButtonPressedEvent);
            RegisterMember(_VideoFrameReceivedEvent);
            RegisterMember(_StillImageReceivedEvent);
            RegisterMember(_featureMapReceivedDeviceEvent);
            RegisterMember(_inspectionResultReceivedDeviceEvent);
            RegisterMember(_testFinishedDeviceEvent);
            RegisterMember(_stillImageProgressEvent);
            RegisterMember(_featureMapProgressEvent);
            RegisterMember(_inspectionXmlProgressEvent);

            // Each device event gets a private relay method that raises the matching public event
            // with this host as sender.
            _Video.PropertyChanged += new PropertyChangeEventHandler<bool>(Video_PropertyChanged);
            _VideoFrameReceivedEvent.MessageReceived += _VideoFrameReceivedEvent_MessageReceived;
            _CaptureButtonPressedEvent.MessageReceived += _CaptureButtonPressedEvent_MessageReceived;
            _MagButtonPressedEvent.MessageReceived += _MagButtonPressedEvent_MessageReceived;
            _StillImageReceivedEvent.MessageReceived += _StillImageReceivedEvent_MessageReceived;

            _featureMapReceivedDeviceEvent.MessageReceived += featureMapEvent_MessageReceived;
            _inspectionResultReceivedDeviceEvent.MessageReceived += inspectionResultEvent_MessageReceived;
            _testFinishedDeviceEvent.MessageReceived += testFinishedDeviceEvent_MessageReceived;
            _stillImageProgressEvent.MessageReceived += stillImageProgressEvent_MessageReceived;
            _featureMapProgressEvent.MessageReceived += featureMapProgressEvent_MessageReceived;
            _inspectionXmlProgressEvent.MessageReceived += inspectionXmlProgressEvent_MessageReceived;

            // Magnification changes raise MagnificationChanged and, at high zoom, refresh the pan
            // position.
            _Magnification.PropertyChanged += _Magnification_PropertyChanged;

            // make proper connection
            Connect();

            string model;
            // GetModel fills model from the unit. A null model skips hardware detection
            // altogether, leaving _hardwareType at its enum default and the interface's model info
            // unchanged.
            GetModel(out model);

            string modelInfo = null;
            if (model != null)
            {
                // Lower-casing once lets each Contains check below match whatever case the unit
                // reports.
                model = model.ToLowerInvariant();

                // The checks run in order and the first substring match wins. For example, a
                // reported Bufeo-V lowers to bufeo-v, fails the first check and matches the
                // second, giving DolphinHardwareType.Bufeo. A model containing delphin is taken by
                // the first branch even if it also contains a later substring.
                if (model.Contains("delphin"))
                {
                    modelInfo = "SC-F (PCM) ";
                    _hardwareType = DolphinHardwareType.Boto;
                }
                else if (model.Contains("bufeo"))
                {
                    modelInfo = "FBP-P5000i";
                    _hardwareType = DolphinHardwareType.Bufeo;
                }
                else if (model.Contains("p5000i"))
                {
                    modelInfo = "FBP-P5000i";
                    _hardwareType = DolphinHardwareType.Dolphin;
                }
                else if (model.Contains("hd4i"))
                {
                    modelInfo = "HD4iP";
                    _hardwareType = DolphinHardwareType.OrcaPCM;
                }
                else if (model.Contains("olp-82"))
                {
                    if (modelInfo == null)
                        modelInfo = "OLP-82P";
                    _hardwareType = DolphinHardwareType.OrcaPCM;
                }
                else if (model.Contains("fvai") || model.Contains("fvdi"))
                {
                    // For these model families the display name is whatever the interface already
                    // reports as ModelInfo, and only the hardware type is chosen here.
                    if (modelInfo == null)
                        modelInfo = deviceInterface.ModelInfo;
                    _hardwareType = DolphinHardwareType.OrcaBTM;
                }
                else if (model.Contains("fiberchek"))
                {
                    if (modelInfo == null)
                        modelInfo = deviceInterface.ModelInfo;
                    _hardwareType = DolphinHardwareType.FiberChek;
                }
                else
                {
                    // No known substring matched, so the interface's HardwareID is checked
                    // instead. Only an SCFDeviceInterfaceBase exposes one here; for any other
                    // interface a default-constructed HardwareID is tested. A miss leaves
                    // _hardwareType at its default and sets modelInfo to Unknown.
                    HardwareID hwid = new HardwareID();
                    if (deviceInterface is SCFDeviceInterfaceBase)
                    {
                        hwid = (deviceInterface as SCFDeviceInterfaceBase).HardwareID;
                    }

                    if (HardwareIDs.Dolphin.Contains(hwid))
                    {
                        modelInfo = "FBP-P5000i";
                        _hardwareType = DolphinHardwareType.Dolphin;
                    }
                    else
                    {
                        modelInfo = "Unknown";
                    }
                }
                // The chosen display name is written back through whichever of the two interface
                // types was passed. After this the interface reports the name picked above.
                if (deviceInterface is SCFDeviceInterfaceBase)
                {
                    (deviceInterface as SCFDeviceInterfaceBase).SetModelInfo(modelInfo);
                }
                else if (deviceInterface is SCFDeviceInterfaceBase2)
                {
                    (deviceInterface as SCFDeviceInterfaceBase2).SetModelInfo(modelInfo);
                }
            }

            // IsNotResponding comes from the base host; when it is set after the model query, the
            // host disconnects.
            if (IsNotResponding)
            {
                Disconnect();
            }

            // The version is queried before the two enable checks below, whose hardware switches
            // compare _FirmwareVersion.Value against fixed version thresholds.
            GetVersion(out Version version);

            // The results are discarded, and the calls are made only to query the unit. For the
            // hardware types that reach the device read, this leaves the flags cached for
            // IsPassFailEnabled and IsUSBVideoEnabled.
            GetPassFailEnabled(out _);
            GetUSBVideoEnabled(out _);
            // Ad hoc commands are sent as raw text: the unit is set to low magnification and then
            // asked for the two thresholds.
            _AdHocCommand.Execute("MAG LOW");

            _AdHocCommand.Execute("GREENTHRESHOLD");
            _AdHocCommand.Execute("YELLOWTHRESHOLD");
        }

        #endregion // Constructors

        #region Local methods and parameters

        /// <summary>
        /// The three progress relays pass Item1 and Item2 into ProgressEventArgs in that order, and
        /// raise nothing when the event has no subscribers.
        /// </summary>
        private void inspectionXmlProgressEvent_MessageReceived(Tuple<int, int> tuple)
        {
            if (InspectionXmlProgress != null)
                InspectionXmlProgress(this, new ProgressEventArgs(tuple.Item1, tuple.Item2));
        }

        private void featureMapProgressEvent_MessageReceived(Tuple<int, int> tuple)
        {
            if (FeatureMapProgress != null)
                FeatureMapProgress(this, new ProgressEventArgs(tuple.Item1, tuple.Item2));
        }

        private void stillImageProgressEvent_MessageReceived(Tuple<int, int> tuple)
        {
            if (StillImageProgress != null)
                StillImageProgress(this, new ProgressEventArgs(tuple.Item1, tuple.Item2));
        }

        /// <summary>
        /// The error code is stored before TestFinished is raised, so handlers that read
        /// TestErrorCode during the event see the code of this test. The method is virtual, so a
        /// subclass can extend how finished tests are handled.
        /// </summary>
        protected virtual void testFinishedDeviceEvent_MessageReceived(ImportedImagePackage package)
        {
            _testErrorCode = package.TestErrorCode;

            if (TestFinished != null)
            {
                TestFinished(this, package);
            }
        }

        /// <summary>
        /// Wraps the still image in VideoImageEventArgs and raises NewStillImage with this host as
        /// sender.
        /// </summary>
        void _StillImageReceivedEvent_MessageReceived(VideoImage obj)
        {
            if (NewStillImage != null)
            {
                NewStillImage(this, new VideoImageEventArgs(obj));
            }
        }

        /// <summary>
        /// The byte payload of both button messages is dropped, because the public button events
        /// are parameterless Actions.
        /// </summary>
        void _MagButtonPressedEvent_MessageReceived(byte obj)
        {
            if (MagnificationButtonPressed != null)
            {
                MagnificationButtonPressed();
            }
        }

        void _CaptureButtonPressedEvent_MessageReceived(byte obj)
        {
            if (CaptureButtonPressed != null)
            {
                CaptureButtonPressed();
            }
        }

        /// <summary>
        /// MagnificationChanged fires first. Then, only at high zoom, both pan values are read from
        /// the unit again. One variable receives both discarded reads, because what matters is the
        /// refreshed values behind PanX and PanY.
        /// </summary>
        void _Magnification_PropertyChanged(object sender, PropertyChangedEventArgs<ZoomLevel> args)
        {
            if (MagnificationChanged != null)
                MagnificationChanged();

            if (args.NewValue == ZoomLevel.High)
            {
                int x;
                _PanX.GetValue(WaitTimeOut.Default, out x);
                _PanY.GetValue(WaitTimeOut.Default, out x);
            }
        }

        void _MagnificationChangedEvent_MessageReceived(ZoomLevel obj)
        {
            if (MagnificationChanged != null)
                MagnificationChanged();
        }

        /// <summary>
        /// The inspection result text is passed on unchanged inside InspectionReportEventArgs.
        /// </summary>
        void inspectionResultEvent_MessageReceived(string xml)
        {
            if (InspectionResultReceived != null)
            {
                InspectionResultReceived(this, new InspectionReportEventArgs(xml));
            }
        }

        void featureMapEvent_MessageReceived(VideoImage featureMap)
        {
            if (FeatureMapReceived != null)
                FeatureMapReceived(this, new VideoImageEventArgs(featureMap));
        }

        /// <summary>
        /// The new video state is not passed to listeners; they read VideoState to learn it.
        /// </summary>
        void Video_PropertyChanged(object sender, PropertyChangedEventArgs<bool> args)
        {
            if (LiveVideoModeChanged != null)
            {
                LiveVideoModeChanged();
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when the interface has no connection path, and
        /// otherwise the ToString text of the path.
        /// </summary>
        public string ComPort
        {
            get { return _deviceInterface.ConnectionPathID == null ? string.Empty : _deviceInterface.ConnectionPathID.ToString(); }
        }

        /// <summary>
        /// Every live frame is relayed as one NewVideoFrame event. Handlers run on whatever thread
        /// the device event delivers on.
        /// </summary>
        void _VideoFrameReceivedEvent_MessageReceived(VideoImage obj)
        {
            if (NewVideoFrame != null)
            {
                NewVideoFrame(this, new VideoImageEventArgs(obj));
            }
        }
        #endregion // Local methods and parameters
        #region Public methods and parameters
        /// <summary>
        /// Waits on LEDNormalize with 300000 cast to WaitTimeOut. Both shutter caches are then
        /// cleared whether or not the normalization succeeded, so the next Exp0Shutter and
        /// Exp1000Shutter reads go to the unit.
        /// </summary>
        public bool NormalizeLED(out LEDNormalizeResult result)
        {
            bool success = _LEDNormalize.ExecuteAndWait((WaitTimeOut)300000, out result);
            _Exp0Shutter.ClearCachedValue();
            _Exp1000Shutter.ClearCachedValue();
            return success;
        }

        /// <summary>
        /// Passes location as the Memory function's argument and returns false when the wait for
        /// the byte fails.
        /// </summary>
        public bool GetMemory(int location, out byte memValue)
        {
            return _Memory.ExecuteAndWait((WaitTimeOut)DEFAULT_TIMEOUT, out memValue, location);
        }

        /// <summary>
        /// These public events are raised by the private relay methods above, and each relay checks
        /// for subscribers before raising.
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewVideoFrame;
        public event EventHandler<VideoImageEventArgs> NewStillImage;
        public event EventHandler<VideoImageEventArgs> FeatureMapReceived;
        public event EventHandler<InspectionReportEventArgs> InspectionResultReceived;
        public event Action MagnificationChanged;
        public event Action CaptureButtonPressed;
        public event Action MagnificationButtonPressed;
        public event Action LiveVideoModeChanged;
        
        /// <summary>
        /// TestFinished hands over the ImportedImagePackage itself instead of wrapping it in event
        /// args.
        /// </summary>
        public event EventHandler45<ImportedImagePackage> TestFinished;

        public event EventHandler<ProgressEventArgs> StillImageProgress;
        public event EventHandler<ProgressEventArgs> FeatureMapProgress;
        public event EventHandler<ProgressEventArgs> InspectionXmlProgress;

        /// <summary>
        /// Queries the unit only when nothing is cached, waiting DEFAULT_UNLOCK_TIMEOUT. On timeout
        /// it logs a warning and still returns Value, where most getters here substitute a sentinel
        /// instead.
        /// </summary>
        public int Exp0Shutter
        {
            get
            {
                int value;
                if (!_Exp0Shutter.ValueInitialized && !_Exp0Shutter.GetValue(DEFAULT_UNLOCK_TIMEOUT, out value))
                {
                    Logger.Warn("Get Exp0Shutter timed out.");
                }
                return _Exp0Shutter.Value;
            }
        }

        public int Exp1000Shutter
        {
            get
            {
                int value;
                if (!_Exp1000Shutter.ValueInitialized && !_Exp1000Shutter.GetValue(DEFAULT_UNLOCK_TIMEOUT, out value))
                {
                    Logger.Warn("Get Exp1000Shutter timed out.");
                }
                return _Exp1000Shutter.Value;
            }
        }

        /// <summary>
        /// Returns false whenever the state cannot be obtained, so false stands for both video off
        /// and video state unknown.
        /// </summary>
        public bool VideoState
        {
            get
            {
                bool value;
                if (!_Video.ValueInitialized && !_Video.GetValue(DEFAULT_TIMEOUT, out value))
                    Logger.Error("Error retrieving Video from Device");

                // If the value has not been initialized return false.
                if (!_Video.ValueInitialized)
                    return false;

                return _Video.Value;
            }
            // On FiberChek hardware, turning video off sends the raw MsgFilter V UW Off command
            // instead of setting the Video property. Turning video on, or any value on other
            // hardware, sets the property with DEFAULT_TIMEOUT.
            set
            {
                if ((_hardwareType == DolphinHardwareType.FiberChek) && (value == false))
                    SendCommand("MsgFilter V UW Off");
                else
                    _Video.SetValue(DEFAULT_TIMEOUT, value);
            }
        }

        /// <summary>
        /// Stays null until the first read. After that the getter returns the stored answer for the
        /// life of this host without asking the unit again.
        /// </summary>
        private bool? _supportsRepeatedCapture = null;
        public bool SupportsRepeatedCapture
        {
            get
            {
                // Only probe the Dolphin for this once per usb connection since this is considered a static parameter per unit.
                // If we have already polled the Dolphin for this before, return the value we have previously retrieved.
                if (_supportsRepeatedCapture.HasValue)
                    return _supportsRepeatedCapture.Value;

                // Waits 250 instead of a named timeout. The out value is stored whether or not
                // GetValue reports success.
                _SupportsRepeatedCapture.GetValue(250, out bool value);
                _supportsRepeatedCapture = value;
                return _supportsRepeatedCapture.Value;
            }
        }

        /// <summary>
        /// Int32.MinValue marks an unknown pan, so callers must test for it before treating the
        /// value as a coordinate.
        /// </summary>
        public int PanX
        {
            get
            {
                int value;
                if (!_PanX.ValueInitialized && !_PanX.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving PanX from Device");

                if (!_PanX.ValueInitialized)
                    return Int32.MinValue;

                return _PanX.Value;
            }
            // Setting uses WaitTimeOut.Never, while most setters in this class use
            // WaitTimeOut.Default.
            set
            {
                _PanX.SetValue(WaitTimeOut.Never, value);
            }
        }

        public int PanY
        {
            get
            {
                int value;
                if (!_PanY.ValueInitialized && !_PanY.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving PanY from Device");

                if (!_PanY.ValueInitialized)
                    return Int32.MinValue;

                return _PanY.Value;
            }
            set
            {
                _PanY.SetValue(WaitTimeOut.Never, value);
            }
        }

        /// <summary>
        /// Queries both pan values from the unit. The results are discarded here and reach callers
        /// through PanX and PanY.
        /// </summary>
        public void UpdatePanXY()
        {
            int value;
            _PanX.GetValue(WaitTimeOut.Default, out value);
            _PanY.GetValue(WaitTimeOut.Default, out value);
        }

        /// <summary>
        /// double.MinValue marks an unknown scale. The NTSC, exposure and diameter getters use the
        /// same sentinel, so every caller of these doubles needs the same check.
        /// </summary>
        public double UMPerPixel
        {
            get
            {
                double value;
                if (!_UMPerPixel.ValueInitialized && !_UMPerPixel.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving UMPerPixel from Device");

                if (!_UMPerPixel.ValueInitialized)
                    return double.MinValue;

                return _UMPerPixel.Value;
            }
            set
            {
                _UMPerPixel.SetValue(WaitTimeOut.Default, value);
            }
        }




        /// <summary>
        /// When the unit does not answer, the getter falls back to CaptureButtonMode.CAPTURE.
        /// </summary>
        public CaptureButtonMode CaptureButtonMode
        {
            get
            {
                CaptureButtonMode value;
                if (!_CaptureButtonMode.ValueInitialized && !_CaptureButtonMode.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving CaptureButtonMode from Device");

                if (!_CaptureButtonMode.ValueInitialized)
                    return CaptureButtonMode.CAPTURE;

                return _CaptureButtonMode.Value;
            }
            set
            {
                _CaptureButtonMode.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// Unlike the property, this method reports failure instead of substituting a default. A
        /// cached value returns true at once; otherwise the result is that of one read using the
        /// caller's timeout.
        /// </summary>
        public bool GetCaptureButtonMode(WaitTimeOut timeout, out CaptureButtonMode value)
        {
            if (_CaptureButtonMode.ValueInitialized)
            {
                value = _CaptureButtonMode.Value;
                return true;
            }

            return _CaptureButtonMode.GetValue(timeout, out value);
        }

        /// <summary>
        /// The type is nullable so that failure shows: the getter returns null when the read with
        /// DEFAULT_UNLOCK_TIMEOUT fails or leaves nothing cached.
        /// </summary>
        public USBConnectMode? USBConnectMode
        {
            get
            {
                USBConnectMode value;
                if (!_USBConnectMode.ValueInitialized && !_USBConnectMode.GetValue(DEFAULT_UNLOCK_TIMEOUT, out value))
                {
                    Logger.Error("Error retrieving USBConnectMode from Device");
                    return null;
                }

                if (!_USBConnectMode.ValueInitialized)
                    return null;

                return _USBConnectMode.Value;
            }
        }

        /// <summary>
        /// This is a method rather than a setter. IsUSBConnectModeSupported tells separately
        /// whether the hardware and firmware support the mode.
        /// </summary>
        public void SetUSBConnectMode(USBConnectMode mode)
        {
            _USBConnectMode.SetValue(WaitTimeOut.Default, mode);
        }


        /// <summary>
        /// StillImageCaptureType.BOTH is returned when the value cannot be read.
        /// </summary>
        public StillImageCaptureType StillImageCapture
        {
            get
            {
                StillImageCaptureType value;
                if (!_StillImageCapture.ValueInitialized && !_StillImageCapture.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving StillImageCapture from Device");

                if (!_StillImageCapture.ValueInitialized)
                    return StillImageCaptureType.BOTH;

                return _StillImageCapture.Value;
            }
            set
            {
                _StillImageCapture.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// ImageContrast.OFF is returned when the value cannot be read.
        /// </summary>
        public ImageContrast EnhanceUSBContrast
        {
            get
            {
                ImageContrast value;
                if (!_EnhanceUSBContrast.ValueInitialized && !_EnhanceUSBContrast.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving StillImageCapture from Device");

                if (!_EnhanceUSBContrast.ValueInitialized)
                    return ImageContrast.OFF;

                return _EnhanceUSBContrast.Value;
            }
            set
            {
                _EnhanceUSBContrast.SetValue(WaitTimeOut.Default, value);
            }
        }


        /// <summary>
        /// Returns an empty string, not null, when the value cannot be read.
        /// </summary>
        public string NTSCFiberKind
        {
            get
            {
                string value;
                if (!_NTSCFiberKind.ValueInitialized && !_NTSCFiberKind.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving NTSCFiberKind from Device");
                if (!_NTSCFiberKind.ValueInitialized)
                    return String.Empty;

                return _NTSCFiberKind.Value;
            }
            set
            {
                _NTSCFiberKind.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// double.MinValue is returned when the value cannot be read.
        /// </summary>
        public double NTSCMicronsPerPixel
        {
            get
            {
                double value;
                if (!_NTSCMicronsPerPixel.ValueInitialized && !_NTSCMicronsPerPixel.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving NTSCMicronsPerPixel from Device");

                if (!_NTSCMicronsPerPixel.ValueInitialized)
                    return double.MinValue;

                return _NTSCMicronsPerPixel.Value;
            }
            set
            {
                _NTSCMicronsPerPixel.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// double.MinValue is returned when the value cannot be read.
        /// </summary>
        public double NTSCCladdingDiameter
        {
            get
            {
                double value;
                if (!_NTSCCladdingDiameter.ValueInitialized && !_NTSCCladdingDiameter.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving NTSCCladdingDiameter from Device");

                if (!_NTSCCladdingDiameter.ValueInitialized)
                    return double.MinValue;

                return _NTSCCladdingDiameter.Value;
            }
            set
            {
                _NTSCCladdingDiameter.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// FiberTracking.OFF is returned when the value cannot be read.
        /// </summary>
        public FiberTracking FiberTracking
        {
            get
            {
                FiberTracking value;
                if (!_FiberTracking.ValueInitialized && !_FiberTracking.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving FiberTracking from Device");

                if (!_FiberTracking.ValueInitialized)
                    return FiberTracking.OFF;

                return _FiberTracking.Value;
            }
            set
            {
                _FiberTracking.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// False is returned both when tracking is off and when the value is unknown.
        /// </summary>
        public bool CenterTracking
        {
            get
            {
                bool value;
                if (!_CenterTracking.ValueInitialized && !_CenterTracking.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving FiberTracking from Device");

                // If the value has not been initialized return false.
                if (!_CenterTracking.ValueInitialized)
                    return false;

                return _CenterTracking.Value;
            }
            set
            {
                _CenterTracking.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// LiveVideoParameters.LARGE is returned when the value cannot be read.
        /// </summary>
        public LiveVideoParameters FrameSize
        {
            get
            {
                LiveVideoParameters value;
                if (!_LiveFrameSize.ValueInitialized && !_LiveFrameSize.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving LiveFrameSize from Device");

                if (!_LiveFrameSize.ValueInitialized)
                    return LiveVideoParameters.LARGE;

                return _LiveFrameSize.Value;
            }
            set
            {
                _LiveFrameSize.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// False is returned both when the flag is off and when it is unknown.
        /// </summary>
        public bool SendFocus
        {
            get
            {
                bool value;
                if (!_SendFocus.ValueInitialized && !_SendFocus.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving SendFocus from Device");

                // If the value has not been initialized return false.
                if (!_SendFocus.ValueInitialized)
                    return false;

                return _SendFocus.Value;
            }
            set
            {
                _SendFocus.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// False is returned both when the flag is off and when it is unknown.
        /// </summary>
        public bool FindCenterOnCapture
        {
            get
            {
                bool value;
                if (!_FindCenterOnCapture.ValueInitialized && !_FindCenterOnCapture.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving FindCenterOnCapture from Device");

                // If the value has not been initialized return false.
                if (!_FindCenterOnCapture.ValueInitialized)
                    return false;

                return _FindCenterOnCapture.Value;
            }
            set
            {
                _FindCenterOnCapture.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// False is returned both when the flag is off and when it is unknown. The static
        /// ForceUSBFSDevices list further down is separate from this per-unit flag.
        /// </summary>
        public bool ForceUSBFS
        {
            get
            {
                bool value;
                if (!_ForceUSBFS.ValueInitialized && !_ForceUSBFS.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving ForceUSBFS from Device");

                // If the value has not been initialized return false.
                if (!_ForceUSBFS.ValueInitialized)
                    return false;

                return _ForceUSBFS.Value;
            }
            set
            {
                _ForceUSBFS.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// The camera buffer taken at the given magnification (the unit is switched to it first).
        /// </summary>
        public bool GetCameraBuffer(out SmartFiberFile file, ZoomLevel magnification)
        {
            // The one-argument GetCameraBuffer overload called next comes from the base host.
            Magnification = magnification;
            return GetCameraBuffer(out file);
        }

        /// <summary>
        /// ZoomLevel.Low is returned when the value cannot be read.
        /// </summary>
        public ZoomLevel Magnification
        {
            get
            {
                ZoomLevel value;
                if (!_Magnification.ValueInitialized && !_Magnification.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving Magnification from Device");

                if (!_Magnification.ValueInitialized)
                    return ZoomLevel.Low;

                return _Magnification.Value;
            }
            set
            {
                _Magnification.SetValue(WaitTimeOut.Default, value);
            }

        }



        /// <summary>
        /// Only the cached Value is returned. The local exp just receives the read and is then
        /// dropped.
        /// </summary>
        public double Exposure
        {
            get
            {
                if (!_Exposure.ValueInitialized)
                {
                    double exp = 0;
                    if (!_Exposure.GetValue(WaitTimeOut.Default, out exp))
                        Logger.Error("Error retrieving Exposure from Device");
                }

                if (!_Exposure.ValueInitialized)
                    return double.MinValue;

                return _Exposure.Value;
            }
            // Sets _lastSentCalIndex to -1 before the new exposure goes out, so the next
            // SelectCalibration sends its index even if it repeats the last one. For example,
            // SelectCalibration(3), then Exposure = x, then SelectCalibration(3) sends the index
            // both times.
            set
            {
                _lastSentCalIndex = -1; // send exposure
                _Exposure.SetValue(DEFAULT_UNLOCK_TIMEOUT, value);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can change how high exposure is read or written. Writing it
        /// resets _lastSentCalIndex to -1, as Exposure does.
        /// </summary>
        public virtual double HighExposure
        {
            get
            {
                if (!_HighExposure.ValueInitialized)
                {
                    double exp = 0;
                    if (!_HighExposure.GetValue(WaitTimeOut.Default, out exp))
                        Logger.Error("Error retrieving Exposure from Device");
                }

                if (!_HighExposure.ValueInitialized)
                    return double.MinValue;

                return _HighExposure.Value;
            }
            set
            {
                _lastSentCalIndex = -1; // send exposure
                _HighExposure.SetValue(DEFAULT_UNLOCK_TIMEOUT, value);
            }
        }

        /// <summary>
        /// Same pattern as HighExposure: double.MinValue when unknown, and a write resets the
        /// calibration index so the next selection is sent again.
        /// </summary>
        public virtual double HighExposureStill
        {
            get
            {
                if (!_HighExposureStill.ValueInitialized)
                {
                    double exp = 0;
                    if (!_HighExposureStill.GetValue(WaitTimeOut.Default, out exp))
                        Logger.Error("Error retrieving Exposure from Device");
                }

                if (!_HighExposureStill.ValueInitialized)
                    return double.MinValue;

                return _HighExposureStill.Value;
            }
            set
            {
                _lastSentCalIndex = -1; // send exposure
                _HighExposureStill.SetValue(DEFAULT_UNLOCK_TIMEOUT, value);
            }
        }

        /// <summary>
        /// Same pattern as HighExposure: double.MinValue when unknown, and a write resets the
        /// calibration index.
        /// </summary>
        public virtual double LowExposureStill
        {
            get
            {
                if (!_LowExposureStill.ValueInitialized)
                {
                    double exp = 0;
                    if (!_LowExposureStill.GetValue(WaitTimeOut.Default, out exp))
                        Logger.Error("Error retrieving Exposure from Device");
                }

                if (!_LowExposureStill.ValueInitialized)
                    return double.MinValue;

                return _LowExposureStill.Value;
            }
            set
            {
                _lastSentCalIndex = -1; // send exposure
                _LowExposureStill.SetValue(DEFAULT_UNLOCK_TIMEOUT, value);
            }
        }



        /// <summary>
        /// double.MinValue is returned when the value cannot be read.
        /// </summary>
        public double CladdingDiameter
        {
            get
            {
                double value;

                if (!_CladdingDiameter.ValueInitialized && !_CladdingDiameter.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving CladdingDiameter from Device");

                if (!_CladdingDiameter.ValueInitialized)
                    return double.MinValue;

                return _CladdingDiameter.Value;
            }
            set
            {
                _CladdingDiameter.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// double.MinValue is returned when the value cannot be read.
        /// </summary>
        public double CoreDiameter
        {
            get
            {
                double value;

                if (!_CoreDiameter.ValueInitialized && !_CoreDiameter.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving CoreDiameter from Device");

                if (!_CoreDiameter.ValueInitialized)
                    return double.MinValue;

                return _CoreDiameter.Value;
            }
            set
            {
                _CoreDiameter.SetValue(WaitTimeOut.Default, value);
            }
        }


        /// <summary>
        /// Returns an empty string, not null, when the value cannot be read.
        /// </summary>
        public string FiberKind
        {
            get
            {
                string value;

                if (!_FiberKind.ValueInitialized && !_FiberKind.GetValue(WaitTimeOut.Default, out value))
                    Logger.Error("Error retrieving _FiberKind from Device");

                if (!_FiberKind.ValueInitialized)
                    return String.Empty;

                return _FiberKind.Value;
            }
            set
            {
                _FiberKind.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// Returns new FiberCenter(-1, -1) when the value cannot be read, creating a fresh object
        /// on each such call.
        /// </summary>
        public FiberCenter FiberCenter
        {
            get
            {
                if (!_FiberCenter.ValueInitialized)
                {
                    FiberCenter fc = null;
                    if (!_FiberCenter.GetValue(WaitTimeOut.Default, out fc))
                        Logger.Error("Error retrieving _FiberCenter from Device");
                }

                if (!_FiberCenter.ValueInitialized)
                    return new FiberCenter(-1, -1);

                return _FiberCenter.Value;
            }
            set
            {
                _FiberCenter.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// The answer depends on the hardware type and, for two types, on the firmware version.
        /// Versions are compared component by component: a Dolphin unit at 1.6.1128.2147 is
        /// supported, while 1.6.1127.9999 is not, because the third component decides before the
        /// fourth. Boto, OrcaBTM and any unmatched type fall to the default of false.
        /// </summary>
        public bool IsUSBConnectModeSupported
        {
            get
            {
                switch (_hardwareType)
                {
                    case DolphinHardwareType.Dolphin:
                        return _FirmwareVersion.Value >= new Version(1, 6, 1128, 2147);

                    case DolphinHardwareType.Bufeo:
                        return _FirmwareVersion.Value >= new Version(1, 6, 175, 2147);

                    case DolphinHardwareType.OrcaPCM:
                        return false; // until HD4iLightHost exists

                    case DolphinHardwareType.FiberChek:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Dolphin and Bufeo below their version thresholds, and every other type, give true
        /// without asking the unit. Only Dolphin or Bufeo at or above the threshold read the flag.
        /// For example, Bufeo firmware 1.3.134.1075 is below 1.3.134.1076, so it returns true
        /// directly.
        /// </summary>
        public bool IsUSBVideoEnabled
        {
            get
            {
                switch (_hardwareType)
                {
                    case DolphinHardwareType.Dolphin:
                        if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
                            return true;
                        break;

                    case DolphinHardwareType.Bufeo:
                        if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
                            return true;
                        break;

                    case DolphinHardwareType.OrcaPCM:
                    default:
                        return true;
                }

                // When nothing is cached, the out value of one query is returned whatever GetValue
                // reported.
                if (!_USBVideoEnabled.ValueInitialized)
                {
                    _USBVideoEnabled.GetValue(WaitTimeOut.Default, out bool v);
                    return v;
                }

                return _USBVideoEnabled.Value;
            }
        }

        /// <summary>
        /// Uses the same gating as IsUSBVideoEnabled but reports through status and returns whether
        /// a value was obtained. The shortcut cases give status true and return true.
        /// </summary>
        public bool GetUSBVideoEnabled(out bool status)
        {
            switch (_hardwareType)
            {
                case DolphinHardwareType.Dolphin:
                    if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
                    {
                        status = true;
                        return true;
                    }
                    break;

                case DolphinHardwareType.Bufeo:
                    if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
                    {
                        status = true;
                        return true;
                    }
                    break;

                case DolphinHardwareType.OrcaPCM:
                default:
                    status = true;
                    return true;
            }

            return _USBVideoEnabled.GetValue(WaitTimeOut.Default, out status);
        }

        /// <summary>
        /// Sends the code only for Dolphin and Bufeo at or above their version thresholds. Every
        /// other case, including older firmware on those two, returns without sending.
        /// </summary>
        public void EnableUSBVideo(string code)
        {
            switch (_hardwareType)
            {
                case DolphinHardwareType.Dolphin:
                    if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
                        return;
                    break;

                case DolphinHardwareType.Bufeo:
                    if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
                        return;
                    break;

                case DolphinHardwareType.Boto:
                case DolphinHardwareType.OrcaPCM:
                default:
                    return;
            }

            _EnableUSBVideo.Execute(code);
        }


        /// <summary>
        /// Uses the same version gating as USB video, except that OrcaBTM also reads the flag from
        /// the unit. All other types apart from Dolphin and Bufeo are treated as enabled.
        /// </summary>
        public bool IsPassFailEnabled
        {
            get
            {
                switch (_hardwareType)
                {
                    case DolphinHardwareType.Dolphin:
                        if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
                            return true;
                        break;

                    case DolphinHardwareType.Bufeo:
                        if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
                            return true;
                        break;

                    case DolphinHardwareType.OrcaBTM:
                        break;

                    default:
                        return true;
                }

                if (!_PassFailEnabled.ValueInitialized)
                {
                    _PassFailEnabled.GetValue(WaitTimeOut.Default, out bool passFailEnabled);
                    return passFailEnabled;
                }

                return _PassFailEnabled.Value;
            }
        }

        /// <summary>
        /// Mirrors IsPassFailEnabled but returns whether the read succeeded. The constructor calls
        /// it and discards the result.
        /// </summary>
        public bool GetPassFailEnabled(out bool status)
        {
            switch (_hardwareType)
            {
                case DolphinHardwareType.Dolphin:
                    if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
                    {
                        status = true;
                        return true;
                    }
                    break;

                case DolphinHardwareType.Bufeo:
                    if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
                    {
                        status = true;
                        return true;
                    }
                    break;

                case DolphinHardwareType.OrcaBTM:
                    break;

                default:
                    status = true;
                    return true;
            }
            return _PassFailEnabled.GetValue(WaitTimeOut.Default, out status);
        }

        /// <summary>
        /// Sends the code for OrcaBTM, and for Dolphin or Bufeo at or above their thresholds.
        /// OrcaPCM, Boto, older firmware and any other type return without sending.
        /// </summary>
        public void EnablePassFail(string code)
        {
            switch (_hardwareType)
            {
                case DolphinHardwareType.Dolphin:
                    if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
                        return;
                    break;

                case DolphinHardwareType.Bufeo:
                    if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
                        return;
                    break;

                case DolphinHardwareType.OrcaPCM:
                case DolphinHardwareType.Boto:
                    return;

                case DolphinHardwareType.OrcaBTM:
                    break;

                default:
                    return;
            }
            _EnablePassFail.Execute(code);
        }

        /// <summary>
        /// On the first read the out value is returned directly, whatever GetValue reported.
        /// </summary>
        public bool InspectOutsideZones
        {
            get
            {
                if (!_InspectOutsideZones.ValueInitialized)
                {
                    _InspectOutsideZones.GetValue(WaitTimeOut.Default, out bool sendatfinish);
                    return sendatfinish;
                }
                return _InspectOutsideZones.Value;
            }
            set
            {
                _InspectOutsideZones.SetValue(WaitTimeOut.Default, value);
            }
        }

        /// <summary>
        /// On the first read the out value is returned directly. Later reads use the cache.
        /// </summary>
        public bool IsFCMobileEnabled
        {
            get
            {
                if (!_FCMobileEnabled.ValueInitialized)
                {
                    _FCMobileEnabled.GetValue(WaitTimeOut.Default, out bool status);
                    return status;
                }

                return _FCMobileEnabled.Value;
            }
        }

        /// <summary>
        /// A supplied timeout is cast to WaitTimeOut; null means WaitTimeOut.Default.
        /// </summary>
        public bool GetFCMobileEnabled(out bool status, int? timeout = null)
        {
            return _FCMobileEnabled.GetValue(timeout.HasValue ? (WaitTimeOut)timeout.Value : WaitTimeOut.Default, out status);
        }

        /// <summary>
        /// The code is sent regardless of hardware type or firmware, unlike EnablePassFail and
        /// EnableUSBVideo.
        /// </summary>
        public void EnableFCMobile(string code)
        {
            _EnableFCMobile.Execute(code);
        }

        /// <summary>
        /// Reads the HSFailure flag into status and returns false when the read fails.
        /// </summary>
        public bool GetHighSpeedFailure(out bool status)
        {
            return _HSFailure.GetValue(WaitTimeOut.Default, out status);
        }

        /// <summary>
        /// Reads the ResetCount value into count and returns false when the read fails.
        /// </summary>
        public bool GetResetCount(out int count)
        {
            return _ResetCount.GetValue(WaitTimeOut.Default, out count);
        }

        /// <summary>
        /// Static, so one list is shared by every host in the process.
        /// </summary>
        public static List<string> ForceUSBFSDevices = new List<string>();
        public static Version MinNTSCVersion = new Version(1, 1, 0, 508);
        public static Version MinRSUVersion = new Version(1, 2, 107, 1045);
        /// <summary>
        /// Both values are cast to WaitTimeOut. LoadCalsTimeout bounds the whole calibration load;
        /// SaveCalsTimeout bounds each single attempt at one calibration parameter.
        /// </summary>
        const int LoadCalsTimeout = 10000;
        const int SaveCalsTimeout = 2000;



        /// <summary>
        /// Fires the Calibrations command without waiting, then waits up to LoadCalsTimeout on the
        /// CALIBRATIONS_LOAD_COMPLETE echo, whose result is the calibration dictionary.
        /// DeviceCalibrations and the out value both take that result whether or not the wait
        /// succeeded, so callers check the return before using either.
        /// </summary>
        public bool LoadCalibrations(out Dictionary<int, StoredCalibration> calibrations)
        {
            Dictionary<int, StoredCalibration> calsOut = null;

            bool success = false;

            _Calibrations.Execute();

            success = _EchoLoadCalibrationsComplete.ExecuteAndWait((WaitTimeOut)LoadCalsTimeout, out calsOut, "CALIBRATIONS_LOAD_COMPLETE");

            DeviceCalibrations = calsOut;
            calibrations = calsOut;
            return success;
        }

        /// <summary>
        /// For calIndex 2 this sends 2 ACTIVE OFF and waits 400. Status becomes true only when the
        /// unit answers and the returned calibration is inactive. The matching DeviceCalibrations
        /// entry is then marked inactive, which needs LoadCalibrations to have filled the
        /// dictionary with that index.
        /// </summary>
        public bool MarkCalibrationInactive(int calIndex, out bool status)
        {
            StoredCalibration calibrationOut = null;
            status = false;
            if ((_UpdateCalibrationParameter.ExecuteAndWait((WaitTimeOut)400, out calibrationOut,
                                                            ("{0} {1} {2}".FormatInvariant(calIndex, "ACTIVE", "OFF"))))
                && (calibrationOut.Active == false))
            {
                DeviceCalibrations[calIndex].Active = false;
                status = true;
            }
            return (status);
        }

        /// <summary>
        /// Skips sending when calIndex equals the last index sent, so repeated selections cost
        /// nothing. Virtual, so subclasses can change how selection works.
        /// </summary>
        public virtual void SelectCalibration(int calIndex)
        {
            if (_lastSentCalIndex != calIndex)
            {
                _lastSentCalIndex = calIndex; // send exposure
                _SelectCalibration.Execute(calIndex);
            }
        }


        /// <summary>
        /// Retries one parameter command up to MAX_ATTEMPTS times, each attempt waiting
        /// SaveCalsTimeout, and returns true on the first answer. Three failed waits followed by an
        /// answer return true after four sends, while four failures return false. The calibration
        /// the unit returns is not used.
        /// </summary>
        private bool SendCalibrationParameter(StoredCalibration calibration, string commandString)
        {
            const int MAX_ATTEMPTS = 4;
            StoredCalibration calout;
            for (int retryCount = 0; retryCount < MAX_ATTEMPTS; retryCount++)
            {
                if (_UpdateCalibrationParameter.ExecuteAndWait((WaitTimeOut)SaveCalsTimeout, out calout, commandString))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the calibration to its MemorySlot one parameter at a time, in a fixed order
        /// starting with ACTIVE ON. The first parameter that fails every retry stops the sequence
        /// and returns false, leaving the earlier parameters already applied on the unit. For slot
        /// 5 and name X, the name goes out as 5 NAME "X".
        /// </summary>
        public bool SendCalibration(StoredCalibration calibration, bool isNewCal)
        {
            if (!SendCalibrationParameter(calibration, "{0} ACTIVE {1}".FormatInvariant(calibration.MemorySlot, BoolOnOff.ON))) return false;
            if (!SendCalibrationParameter(calibration, "{0} UMPERPIXEL {1}".FormatInvariant(calibration.MemorySlot, calibration.UMPP))) return false;
            if (!SendCalibrationParameter(calibration, "{0} NAME \"{1}\"".FormatInvariant(calibration.MemorySlot, calibration.Name))) return false;


            if (!SendCalibrationParameter(calibration, "{0} LOWMAGEXPLIVE {1}".FormatInvariant(calibration.MemorySlot, calibration.LowMagExpLive))) return false;

            // BTMDeviceHost instances also send the high-magnification live exposure and both
            // still exposures. Other hosts send only the low-magnification live exposure.
            if (this is BTMDeviceHost)
            {
                if (!SendCalibrationParameter(calibration, "{0} HIGHMAGEXPLIVE {1}".FormatInvariant(calibration.MemorySlot, calibration.HighMagExpLive))) return false;
                if (!SendCalibrationParameter(calibration, "{0} LOWMAGEXPSTILL {1}".FormatInvariant(calibration.MemorySlot, calibration.LowMagExpStill))) return false;
                if (!SendCalibrationParameter(calibration, "{0} HIGHMAGEXPSTILL {1}".FormatInvariant(calibration.MemorySlot, calibration.HighMagExpStill))) return false;
            }

            if (!SendCalibrationParameter(calibration, "{0} SUPPORTEDFIBERS {1}".FormatInvariant(calibration.MemorySlot, calibration.SupportedFibers))) return false;
            if (!SendCalibrationParameter(calibration, "{0} SORTINDEX {1}".FormatInvariant(calibration.MemorySlot, calibration.SortIndex))) return false;
            if (!SendCalibrationParameter(calibration, "{0} MINFOCUS {1}".FormatInvariant(calibration.MemorySlot, calibration.MinFocus))) return false;
            if (!SendCalibrationParameter(calibration, "{0} NOMINALFOCUS {1}".FormatInvariant(calibration.MemorySlot, calibration.NominalFocus))) return false;

            return true;
        }

        public void Reset()
        {
            _Reset.Execute();
        }

        public void Capture()
        {
            _Capture.Execute();
        }

        /// <summary>
        /// Picks a firmware image from the model name, trimmed and upper-cased, and flashes it
        /// through the base overload that takes the image data. A failed model query or an
        /// unrecognized model returns FirmwareResult.Unknown without flashing.
        /// </summary>
        public FirmwareResult UpdateFirmware(Version currentFirmwareVersion)
        {
            FirmwareResult result = FirmwareResult.Unknown;
            string model;
            if (GetModel(out model))
            {
                FirmwareData data = null;
                switch (model.Trim().ToUpperInvariant())
                {
                    case "P5000I":
                        if (currentFirmwareVersion.Major == 1 &&
                            currentFirmwareVersion.Minor < 5 &&
                            currentFirmwareVersion.Revision <= 860)
                        {
                            data = FirmwareResources.Dolphin141;
                        }
                        else
                        {
                            data = FirmwareResources.Dolphin;
                        }
                        break;
                    case "P5000I-V":
                        if (currentFirmwareVersion.Major == 1 &&
                            currentFirmwareVersion.Minor < 5 &&
                            currentFirmwareVersion.Revision <= 860)
                        {
                            data = FirmwareResources.Dolphin141;
                        }
                        else
                        {
                            data = FirmwareResources.DolphinVZ;
                        }
                        break;
                    case "BUFEO":
                        data = FirmwareResources.Bufeo;
                        break;
                    case "BUFEO-V":
                        data = FirmwareResources.BufeoVZ;
                        break;
                    case "DELPHIN":
                        data = FirmwareResources.Boto;
                        break;
                    case "DELPHIN-V":
                        data = FirmwareResources.BotoVZ;
                        break;
                }
                
                if (data != null) result = UpdateFirmware(data.Data);
            }

            return result;
        }

        /// <summary>
        /// True when the model ends in -v, the same suffix that selects the VZ images in
        /// UpdateFirmware. False when Model is null.
        /// </summary>
        public bool IsDalradexEdition
        {
            get
            {
                return Model != null && Model.ToLower().EndsWith("-v");
            }
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base Dispose. Either way the
        /// base cleanup runs.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Does nothing when a profile equal by == is passed again. A null profile is stored, so
        /// Profile then reads null, but nothing is sent. A later non-null profile is sent even if
        /// it matches one sent before the null, because _profile changed in between.
        /// </summary>
        public void SetProfile(SCFInspectionProfile profile)
        {
            if (_profile == profile)
                return;

            _profile = profile;

            // Do not issue this if profile is null.
            if (_profile != null)
            {
                // The echo follows ProfileSet, marking the end of the profile transfer.
                _setProfileCmd.Execute(_profile);

                _echoCommand.Execute("SET_PROFILE_COMPLETE");
            }
        }

        SCFInspectionProfile _profile;

        public SCFInspectionProfile Profile
        {
            get { return _profile; }
        }

        /// <summary>
        /// Only fires the command. The outcome arrives later through the TestFinished event, whose
        /// relay also updates TestErrorCode.
        /// </summary>
        public void TestFiber()
        {
            _testFiberCmd.Execute();
        }

        /// <summary>
        /// Holds the code from the package of the most recent TestFinished event, and its default
        /// value until a test finishes.
        /// </summary>
        TestErrorCode _testErrorCode;

        public TestErrorCode TestErrorCode
        {
            get { return _testErrorCode; }
        }

        #endregion // Public methods and parameters

        #region DevicePropertyMembers

        /// <summary>
        /// Assigned only in the constructor from model detection. It stays at the enum default when
        /// the model is null or matches no check.
        /// </summary>
        DolphinHardwareType _hardwareType;
        public DolphinHardwareType HardwareType { get { return _hardwareType; } }

        /// <summary>The SCF device type of the model the device reports.</summary>
        public SCFDeviceType DeviceType { get { return SCFUtils.GetDeviceType(Model ?? string.Empty); } }

        #endregion // DeviceProperties

        #region DeviceProperties
        /// <summary>
        /// Device members behind the public properties. All of them are created and registered in
        /// the constructor.
        /// </summary>
        private ReadOnlyDeviceProperty<bool> _SupportsRepeatedCapture;
        /// <summary>
        /// Protected, unlike the other fields here, so subclasses can use the video property
        /// directly.
        /// </summary>
        protected DeviceProperty<bool> _Video;
        private DeviceProperty<double> _Exposure;
        private DeviceProperty<double> _HighExposure;
        private DeviceProperty<double> _HighExposureStill;
        private DeviceProperty<double> _LowExposureStill;
        private DeviceProperty<ZoomLevel> _Magnification;
        private DeviceProperty<FiberTracking> _FiberTracking;
        private DeviceProperty<Boolean> _CenterTracking;
        private DeviceProperty<LiveVideoParameters> _LiveFrameSize;
        private DeviceProperty<bool> _ForceUSBFS;
        private DeviceProperty<double> _NTSCCladdingDiameter;
        private DeviceProperty<string> _NTSCFiberKind;
        private DeviceProperty<double> _NTSCMicronsPerPixel;
        private DeviceProperty<ImageContrast> _EnhanceUSBContrast;
        private DeviceProperty<bool> _FindCenterOnCapture;
        private DeviceProperty<bool> _SendFocus;
        private DeviceProperty<StillImageCaptureType> _StillImageCapture;
        private DeviceProperty<CaptureButtonMode> _CaptureButtonMode;
        private DeviceProperty<int> _PanY;
        private DeviceProperty<int> _PanX;
        private DeviceProperty<double> _UMPerPixel;
        private DeviceProperty<double> _CladdingDiameter;
        private DeviceProperty<double> _CoreDiameter;
        private DeviceProperty<string> _FiberKind;
        private DeviceProperty<FiberCenter> _FiberCenter;

        private DeviceProperty<bool> _InspectOutsideZones;

        private ReadOnlyDeviceProperty<bool> _FCMobileEnabled;
        private ReadOnlyDeviceProperty<bool> _PassFailEnabled;
        private ReadOnlyDeviceProperty<bool> _USBVideoEnabled;

        // Special commands
        private ReadOnlyDeviceProperty<bool> _HSFailure;
        private ReadOnlyDeviceProperty<int> _ResetCount;

        private ReadOnlyDeviceProperty<int> _GreenThreshold;

        private ReadOnlyDeviceProperty<int> _YellowThreshold;

        private ReadOnlyDeviceProperty<USBAppState> _usbAppState;

        private DeviceProperty<USBConnectMode> _USBConnectMode;

        #endregion // DeviceProperties

        #region DeviceCommands
        private DeviceCommand _Reset;

        private DeviceCommand _Capture;

        private DeviceCommand _Calibrations;

        /// <summary>
        /// Fired with the index only when it differs from _lastSentCalIndex.
        /// </summary>
        private DeviceCommand<int> _SelectCalibration;
        private DeviceFunction<StoredCalibration, string> _UpdateCalibrationParameter;

        private DeviceCommand<SCFInspectionProfile> _setProfileCmd;

        private DeviceCommand _testFiberCmd;
        private DeviceCommand<string> _EnablePassFail;
        private DeviceCommand<string> _EnableFCMobile;
        private DeviceCommand<string> _EnableUSBVideo;

        // Device Function
        private DeviceFunction<Dictionary<int, StoredCalibration>, string> _EchoLoadCalibrationsComplete;
        private DeviceFunction<bool, string> _EchoSaveCalibrationComplete;
        private DeviceFunction<ImportedImagePackage, string> _EchoRunInspectionComplete;
        #endregion // DeviceCommands

        #region DeviceEvents
        #region VideoFrameReceived
        private DeviceEvent<VideoImage> _VideoFrameReceivedEvent;
        #endregion
        #region CaptureButtonPressedEvent
        private DeviceEvent<byte> _CaptureButtonPressedEvent;
        private DeviceEvent<byte> _MagButtonPressedEvent;
        #endregion

        #region StillImageReceived
        private DeviceEvent<VideoImage> _StillImageReceivedEvent;
        #endregion

        /// <summary>
        /// Used only through ExecuteAndWait, by NormalizeLED and GetMemory.
        /// </summary>
        private DeviceFunction<LEDNormalizeResult> _LEDNormalize;
        private DeviceFunction<byte, int> _Memory;
        #region ShutterValue
        private ReadOnlyDeviceProperty<int> _Exp0Shutter;
        private ReadOnlyDeviceProperty<int> _Exp1000Shutter;
        #endregion

        #region FeatureMap
        private DeviceEvent<VideoImage> _featureMapReceivedDeviceEvent;
        private DeviceEvent<string> _inspectionResultReceivedDeviceEvent;
        private DeviceEvent<ImportedImagePackage> _testFinishedDeviceEvent;
        private DeviceEvent<Tuple<int, int>> _stillImageProgressEvent;
        private DeviceEvent<Tuple<int, int>> _featureMapProgressEvent;
        private DeviceEvent<Tuple<int, int>> _inspectionXmlProgressEvent;
        #endregion
        #endregion // DeviceEvents

        /// <summary>
        /// Returns the cached value without a fallback query, unlike most getters here. The
        /// constructor's ad hoc GREENTHRESHOLD command is what asks the unit for it.
        /// </summary>
        public int GreenThreshold
        {
            get { return _GreenThreshold.Value; }
        }

        /// <summary>
        /// Same as GreenThreshold, paired with the YELLOWTHRESHOLD command sent in the constructor.
        /// </summary>
        public int YellowThreshold
        {
            get { return _YellowThreshold.Value; }
        }

        /// <summary>
        /// Uses the cache when it is filled; otherwise it makes one query and returns the out value
        /// whatever GetValue reported.
        /// </summary>
        public USBAppState USBAppState
        {
            get
            {
                USBAppState value;
                if (_usbAppState.ValueInitialized)
                    value = _usbAppState.Value;
                else
                    _usbAppState.GetValue(WaitTimeOut.Default, out value);

                return value;
            }
        }

        /// <summary>
        /// The image of the connector last tested, in the layout SCFConnectorImage.FromBinary reads (the
        /// unit answers "CONNECTOR IMAGE" with it in Base64); false when the unit has none or does not answer.
        /// </summary>
        public bool GetConnectorImage(out byte[] imageBin)
        {
            imageBin = null;
            string response;
            // TryGetResponse waits DEFAULT_PAYLOAD_TIMEOUT. Text that is not valid Base64 returns
            // false with imageBin still null, and a decoded empty array also returns false.
            if (!TryGetResponse("CONNECTOR IMAGE", null, DEFAULT_PAYLOAD_TIMEOUT, out response))
                return false;
            try
            {
                imageBin = Convert.FromBase64String(response);
            }
            catch (FormatException)
            {
                return false;
            }
            return imageBin.Length > 0;
        }

        /// <summary>
        /// Flashes the unit with the image of its model from the factory reset package.
        /// </summary>
        public FactoryResetResult FactoryReset(EVTARA.FIT.SmartClassFiber.Firmware.IP5000iFactoryResetPackage package)
        {
            if (package == null)
                return FactoryResetResult.NoFirmware;
            // GetHex picks the image for the model and the current firmware version, with a null
            // Model passed as an empty string. The switch maps FirmwareNotFound to NoFirmware and
            // any result other than Success to Error.
            byte[] data = package.GetHex(Model ?? string.Empty, FirmwareVersion);
            if (data == null)
                return FactoryResetResult.NoFirmware;
            switch (UpdateFirmware(data))
            {
                case FirmwareResult.Success:
                    return FactoryResetResult.Success;
                case FirmwareResult.FirmwareNotFound:
                    return FactoryResetResult.NoFirmware;
                default:
                    return FactoryResetResult.Error;
            }
        }

        /// <summary>
        /// True for a Bufeo unit without analog video output (it answers "ANALOGVIDEO" with OFF).
        /// </summary>
        public bool IsNoAnalogBufeo
        {
            get
            {
                string response;
                // The && chain short-circuits, so only Bufeo units are asked. A failed query gives
                // false, and the reply is compared with the name of BoolOnOff.OFF, ignoring case.
                return DeviceType == SCFDeviceType.Bufeo
                    && TryGetResponse("ANALOGVIDEO", null, DEFAULT_TIMEOUT, out response)
                    && MiscUtils.EqualsIgnoreCase(response, BoolOnOff.OFF.ToString());
            }
        }

        /// <summary>
        /// True when the unit keeps a gain with each calibration (it knows the "CALGAIN" command).
        /// </summary>
        public bool SupportsCalibrationGain
        {
            get
            {
                // The CALGAIN probe runs on the first read only, and its answer is kept for the
                // life of this host.
                if (_supportsCalibrationGain == null)
                    _supportsCalibrationGain = IsCommandSupported("CALGAIN");
                return _supportsCalibrationGain.Value;
            }
        }
        private bool? _supportsCalibrationGain;
    }
}
