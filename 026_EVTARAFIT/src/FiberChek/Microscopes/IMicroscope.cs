using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using log4net;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SmartClassFiber.Firmware;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Off stops the stream, Standby freezes it, and On streams live frames.
    /// </summary>
    public enum VideoState
    {
        Off,
        Standby,
        On,
        Live = On,
        LiveImage = On,
        Running = On,
        Started = On,
        Continuous = On,
        STOPPED = Off
    }

    [Serializable]
    public enum MicroscopeType { FBP, FBPi, FV, FV400XL, FV200X, FV80X, FVi, FV400XLi, FV200Xi, FV80Xi, Default, ETM, Elements, FCQ200, FIDO, FiberView, IMAGINE_USB, NONE, VIDEO }
    /// <summary>
    /// Low, Medium and High alias the first three values, so Low equals _320x240 (0) and High
    /// equals _1280x960 (2). Reordering the named sizes changes what the aliases mean.
    /// </summary>
    public enum VideoResolution
    {
        _320x240,
        _640x480,
        _1280x960,
        Low = 0,
        Medium = 1,
        High = 2,
        Normal = Medium
    }
    public enum LightingCalMode { LowLive, LowStill, HighLive, HighStill, LowMagLive = LowLive, LowMagStill = LowStill, HighMagLive = HighLive, HighMagStill = HighStill }

    /// <summary>
    /// Explicit values keep the numbers stable if members are reordered.
    /// </summary>
    public enum LightingCalSupport
    {
        SingleLightingValue = 0,
        AllLightingValues = 1,
        None = SingleLightingValue,
        PerMode = AllLightingValues
    }

    /*This is an abstraction of a microscope. For the most part all microscopes can be treated the same,
     * except where accessing camera resolution related data. With this abstraction any supporting code can
     * handle any of the FBP, FV, FV400XL, and FV200X microscopes  
     */
    public interface IMicroscope : ICalibrationStore, INotifyPropertyChanged
    {
        string DisplayName { get; set; }
        string FullName { get; }
        string ShortName { get; }
        string Model { get; }
        string SerialNumber { get; }
        string Label { get; }
        DeviceFamily DeviceFamily { get; }
        SCFDeviceType DeviceType { get; }
        MicroscopeType MicroscopeType { get; }

        Version CurrentFirmware { get; }
        Version FirmwareVersion { get; }

        string HardwareAssembly { get; }
        string HardwareVersion { get; }
        DateTime ManufacturingDate { get; }
        object ConnectionPathID { get; }
        ConnectionType ConnectionType { get; }
        bool IsConnected { get; set; }
        bool IsNotResponding { get; }
        bool IsResetting { get; set; }
        string Sensor { get; }
        bool IsNoAnalogBufeo { get; }
        string ProductCode { get; }
        string SSID { get; }

        //Unique Device ID            
        string UniqueID { get; }

        bool SupportsAutoCenter { get; }
        bool SupportsAutoFocus { get; }
        bool SupportsCaptureMode { get; }
        bool SupportsInspection { get; }
        bool SupportsLightingCalibration { get; }
        bool SupportsMagnificationChange { get; }
        bool SupportsSpatialCalibration { get; set; }
        bool Supports1Dot7Focus { get; }
        bool SupportsCalibrationGain { get; }
        bool SupportsCentrationLimits { get; }
        bool SupportsConnectorImage { get; }

        //Indicates the state of the video
        VideoState VideoState { get; }
        //Start video stream - update LiveFrame
        void StartVideo();
        //Stop video stream - LiveFrame will be null
        void StopVideo();
        //Freeze Video
        void Standby();        

        /// <summary>
        /// This is settable, so it can differ from VideoState.
        /// </summary>
        bool IsLiveVideo { get; set; }

        /*Ways to adjust and read current magnification state of camera.
        Magnification   is a general indicator of if the microscope is in high magnification; IsHighMag() and IsHighMagStill() 
                        use this so that it will work on all microscopes including FBP. The distinction is that not all FV/FBP and 
                        clones have high and low mag modes. 
        */
        MagnificationType Magnification { get; set; }

        //Ways to store and read the latest frame aquired from camera
        MicroscopeFrameData LastLiveFrame { get; set; }

        //Ways to get camera resolution
        Size LiveFrameSize { get; }

        //Grab a still image from the camera
        MicroscopeFrameData Capture();
        /// <summary>
        /// The parameterless overload carries no findHole choice, so callers that care should pass
        /// it explicitly.
        /// </summary>
        MicroscopeFrameData Capture(bool findHole);

        //Exposure Control
        void MoveFocusMotor(int steps);
        /// <summary>
        /// Returns false when autofocus did not complete.
        /// </summary>
        bool RunAutoFocus();

        //Pan View
        void PanViewCenter(double delX, double delY);
        /// <summary>
        /// Both overloads take a target position. PanViewCenter takes a delta instead.
        /// </summary>
        void SetViewCenter(double relX, double relY);
        void SetViewCenter(FiberCircle center);
        
        int PanX { get; set; }
        int PanY { get; set; }

        //AutoCenter
        bool IsAutoCenterActive { get; }
        bool IsAutoCenterOn { get; set; }
        bool IsCheckFiberInsertionEnabled { get; set; }
        bool IsFiberTrackingEnabled { get; set; }

        //Fiber Metrics (if implemented updated with each live frame callback)
        FiberInfo FiberInfo { get; set; }

        //Focus
        double FocusQuality { get; }
        double FocusQualityMax { get; }
        FocusRegion FocusQualityRegion { get; }
        /// <summary>
        /// Maps a focus value to its region, which lets callers classify values other than the
        /// current FocusQuality.
        /// </summary>
        FocusRegion GetFocusRegion(double focusValue);
        void UpdateFocusSettings();

        //Profiles
        InspectionProfile Profile { get; set; }
        Calibration Calibration { get; set; }
        IConnectorDefinition Connector { get; set; }
        IProfileStore ProfileStore { get; }


        /* Image Enhancment parameters to be determined. 
         Adjust Color histogram,Contrast,Brightness
         call back for each new image
         */
        MicroscopeFrameData ApplyImageEnhancement(MicroscopeFrameData image);

        //Debug Only
        void AutoPanX(int steps);
        void PhysicalPanX(int steps);
        VideoResolution VideoResolution { get; }

        //Debug
        void ChamferFocusMove();
        int ChamferFocusOffset { get; set; }

        //Inspection
        bool RunInspection(out CombinedInspectionResult inspectioResult);
        /// <summary>
        /// Both images are passed by ref so the implementation can fill or replace them. The
        /// ErrorCode reports the outcome.
        /// </summary>
        ErrorCode GrabInspectionImages(ref MicroscopeFrameData lowMagImage, ref MicroscopeFrameData highMagImage, InspectionProfile profile);

        bool IsHostBusy { get; set; }
        bool PerformInspectionOnDevice { get; }

        StillImageCaptureType StillImageCapture { get; set; }
        /// <summary>
        /// Nullable, so null means no overlay mode has been chosen.
        /// </summary>
        OverlayMode? TestedImageOverlays { get; set; }

        //Connector Mode
        bool GetConnectorFiberTest(int index,out CombinedInspectionResult result,int timeout);
        bool GetConnectorImage(out IConnectorImage image, int timeout);
        RibbonConnectorCellState[] GetLastConnectorFiberStates();

        /// <summary>
        /// NewVideoFrame carries frames after any enhancement. NewVideoFrameRaw carries them
        /// without it.
        /// </summary>
        event Action<MicroscopeFrameData> NewVideoFrame;
        event Action<MicroscopeFrameData> NewVideoFrameRaw;
        event EventHandler<ButtonEventArgs> ButtonPressed;
        event EventHandler FiberInserted;
        event EventHandler<AutoFocusEventArgs> AutoFocusEvent;
        event EventHandler SaveButtonPressed;
        /// <summary>
        /// This uses the project's EventHandler45 delegate, not the framework
        /// EventHandler&lt;T&gt;.
        /// </summary>
        event EventHandler45<MicroscopeFrameData> StillImageReceived;
        event EventHandler TestStarted;
        event EventHandler45<CombinedInspectionResult> TestFinshed;

        bool AutoFocusOnInsert { get; set; }
        bool TestOnAutoFocus { get; set; }
        CaptureButtonMode CaptureButtonMode { get; set; }
        //BF-4744
        bool InspectOutsideZones { get; set; }

        bool IsFCMobileEnabled { get; }
        bool IsPassFailEnabled { get; }
        bool IsUSBVideoEnabled { get; }

        /// <summary>
        /// The bool return says whether the query succeeded. The status comes back through the out
        /// value.
        /// </summary>
        bool GetFCMobileEnabled(out bool status);
        bool EnableFCMobile(string code);
        bool EnablePassFail(string code);
        bool EnableUSBVideo(string code);

        /// <summary>
        /// Null means no minimum centration is set.
        /// </summary>
        int? MinCentrationUM { get; set; }
        bool? ShowCenteringLimit { get; set; }
        double NTSC_CladdingDiameter { get; set; }
        string NTSC_FiberKind { get; set; }
        double NTSC_MPP { get; set; }

        /// <summary>
        /// Returns false when the firmware update does not complete.
        /// </summary>
        bool UpdateFirmware(IP5000iFirmwarePackage firmwarePackage);

        CalibrationMode CurrentCalibrationMode { get; }

        //BF-276:
        IHoleFinder HoleFinder { get; }

        //BF-160:
        FiberCircle GetFiberLocation();

        //BF-3622:
        bool IsAutoLightingCalRunning { get; set; }
        bool IsInCalibrationMode { get; set; }
        LightingCalMode LightingCalMode { get; set; }
        LightingCalSupport LightingCalSupport { get; }
        int MaxNumCalibrations { get; }
        void CalibrateFocusMotor();
        void EnterCalibrationMode();
        void EnterLightingCalMode();
        void ExitCalibrationMode();
        void ExitLightingCalMode();

        //BF-3224:
        Calibration GetDefaultCalibration();
        /// <summary>
        /// Scale depends on both the magnification and whether the frame is live or still, so live
        /// and still images can differ at the same magnification.
        /// </summary>
        double GetMicronsPerPixel(MagnificationType mag, bool isLiveVideo);

        int Exp0Shutter { get; }
        int Exp1000Shutter { get; }
        double Exposure { get; set; }
        double ExposureStep { get; }
        double ExposureStill { get; set; }

        //BF-6166:
        bool NeedsLEDNormalization { get; }
        /// <summary>
        /// Only needed when NeedsLEDNormalization is true. The result detail comes back through the
        /// out value.
        /// </summary>
        bool LEDNormalize(out LEDNormalizeResult result);

        //BF-6166:
        StoredCalibration FindStoredCalibration(string name);
        bool PatchLEDandCals();

        //BF-4837:
        double LowMagUmpp { get; set; }

        //BF-5503:
        void ShowAdvancedDialog();

        //Used for sending ExternalTool Command Set Commands
        SCFCmdResponse SendAndReceive(string cmd, int timeout = -1);
        /// <summary>
        /// A timeout of -1 is the default when none is given.
        /// </summary>
        SCFCmdResponse SendAndReceive(string cmd, string arg, int timeout = -1);
        /// <summary>
        /// Sends without waiting for a response.
        /// </summary>
        void SendCommand(string command);

        /// <summary>
        /// Gets current autofocus count
        /// </summary>
        /// <param name="value"></param>
        /// <returns>True if all autofocus count is successfully parsed</returns>
        bool GetAutoFocusCount(out int value);

        /// <summary>
        /// Gets current focus motor step count
        /// </summary>
        /// <param name="value"></param>
        /// <returns>True if stepcount is successfully parsed</returns>
        bool GetFocusMotorStepCount(out long value);

        //BF-8722:
        SmartFiberFile GetCurrentCameraBuffer();

        //BF-7516:
        void Reset();
    }

    /// <summary>
    /// A microscope frame (still or live video) and any associated metadata
    /// </summary>
    public interface IVideoFrameData
    {
        /// <summary>
        /// Row length in bytes is Stride, which can exceed Width times bytes per pixel, so rows are
        /// indexed by Stride.
        /// </summary>
        byte[] ImageBytes { get; }
        PixelFormat PixelFormat { get; }
        int Width { get; }
        int Height { get; }
        int Stride { get; }
        /// <summary>
        /// Settable, so holders of a shared frame can count references.
        /// </summary>
        int ReferenceCount { get; set; }
    }

    public interface IMicroscopeSettingsStore
    {
        CaptureButtonMode CaptureButtonMode { get; set; }
        //BF-4744
        bool InspectOutsideZones { get; set; }

        /// <summary>
        /// Profile choice is stored per microscope type, while calibration choice is stored per
        /// microscope name and fiber type.
        /// </summary>
        string GetSelectedProfileName(MicroscopeType mt);
        void SetSelectedProfileName(MicroscopeType mt, string profileName);

        string GetSelectedCalibrationName(string microscopeName, FiberType fiberType);
        void SetSelectedCalibrationName(string microscopeName, FiberType fiberType, string calibrationName);
    }
}
