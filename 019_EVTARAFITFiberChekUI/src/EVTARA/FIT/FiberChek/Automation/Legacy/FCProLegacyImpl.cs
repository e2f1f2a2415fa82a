/*
 * Exposes the running application to COM automation clients as a thin facade. Nearly every
 * property, method and event forwards to an FCProAppLegacyImpl layer built over the main shell
 * window's Unity container. That layer is wired in one of three ways: by the internal constructor
 * from an existing window, by Start after launching the app, or by Run when the model reports its
 * first new window. Until one of these has run, the forwarding members have no target. Work on WPF
 * or WinForms objects is marshalled to the application dispatcher, and hosts created for extra
 * fiber views are kept until Dispose releases them.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.Legacy;
using EVTARA.FIT.FiberChek.Automation.OPM;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.UI;
using System.Windows.Threading;
using log4net;
using EVTARA.FIT.FiberChek.Automation;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Windows.Forms.Integration;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices.Expando;
using log4net.Config;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Automation.Legacy
{
    /// <summary>
    ///  Container class for FCProLegacyCOM interface
    /// </summary>
    [ComSourceInterfaces(typeof(IFCProLegacyCOMEventsDisp))]
    public class FCProLegacyImpl : IFCProLegacyCOM, IFCProLegacyCOMEvents, IDisposable
    {
        #region Internal
        /// <summary>
        /// This is the Unity container of the main shell window. It supplies the logger factory,
        /// the layer's dependencies and the ShellWindow that GetStandardInterface looks up.
        /// </summary>
        private IUnityContainer _mainWinContainer = null;
        private ApplicationImpl _appModel = null;
        /// <summary>
        /// This is the target of every forwarded member. It is replaced each time wiring runs: in
        /// the internal constructor, in Start, or in the first new-window callback.
        /// </summary>
        private IFCProLegacyCOM _appLayer = null;
        /// <summary>
        /// This is the same object as _appEvents viewed as the events interface. Event add/remove
        /// accessors write to it, so handlers can be attached only after wiring.
        /// </summary>
        private IFCProLegacyCOMEvents _appEvents = null;
        /// <summary>
        /// If this is set, the new-window handler signals it and then clears it, so any waiter is
        /// released once.
        /// </summary>
        private PseudoWaitHandle _newWindowWaitHandle = null;
        /// <summary>
        /// These hosts are created in GetNewFiberViewHwndImpl and are disposed only in Dispose.
        /// </summary>
        private List<ElementHost> _fiberViewHosts = null;
        /// <summary>
        /// This is the dispatcher of the current WPF Application, captured during wiring. Close and
        /// GetNewFiberViewHwnd use it to reach the UI thread.
        /// </summary>
        private Dispatcher _dispatcher;

        #endregion

        /// <summary>
        /// This stays a no-op logger unless the internal constructor replaces it with one from the
        /// container's factory. On the Start and Run paths, the Trace call in GetNewFiberViewHwnd
        /// therefore records nothing.
        /// </summary>
        private ILogger Logger = new NullLogger();

        /// <summary>
        /// Creates only the application model. Start or Run must follow before any forwarded member
        /// is used.
        /// </summary>
        public FCProLegacyImpl()
        {
            _appModel = new ApplicationImpl();
            _fiberViewHosts = new List<ElementHost>();
        }

        /// <summary>
        /// Wraps a window that already exists, so it needs Application.Current to be set on the
        /// calling side. It hooks activation, takes the window's container and logger, and builds
        /// the layer at once.
        /// </summary>
        internal FCProLegacyImpl(ApplicationImpl appImpl, WindowImpl windowImpl)
        {
            _appModel = appImpl;
            _fiberViewHosts = new List<ElementHost>();
            _dispatcher = System.Windows.Application.Current.Dispatcher;

            windowImpl.ShellWindow.Activated += mainShellWin_Activated;


            _mainWinContainer = windowImpl.ShellWindow.Model.Container;

            Logger = _mainWinContainer.Resolve<ILoggerFactory>().CreateLogger(GetType());

            _appLayer = new FCProAppLegacyImpl(_mainWinContainer, _dispatcher, _appModel);
            _appEvents = _appLayer as IFCProLegacyCOMEvents;

            // Stores the shell window's native handle as an int so COM clients can use it.
            Hwnd = windowImpl.ShellWindow.GetHandle().ToInt32();
        }


        #region IFCProLegacyCOM Implementation

        /// <summary>
        /// The new-window handler is attached before the model runs. It builds the layer when the
        /// first window opens, so forwarded members are usable only after that point.
        /// </summary>
        public void Run()
        {
            FCProEnvironment.IsLegacyAutomationHosted = true;

            _appModel.NewWindowOpened += appModel_NewWindow;

            _appModel.Run();
        }

        /// <summary>
        /// Resolves the ShellWindow registered in this container and returns the model's WindowImpl
        /// that wraps it. It returns null when no window matches.
        /// </summary>
        public IWindow GetStandardInterface()
        {
            ShellWindow myShellWin = _mainWinContainer.Resolve<ShellWindow>();
            return _appModel.Windows.OfType<WindowImpl>().FirstOrDefault(w => w.ShellWindow == myShellWin);
        }

        /// <summary>
        /// Does the same wiring as Start, for the Run path. It detaches itself, so only the first
        /// window opened builds the layer, and later windows leave it unchanged.
        /// </summary>
        private void appModel_NewWindow(object sender, WindowEventArgs e)
        {
            _dispatcher = System.Windows.Application.Current.Dispatcher;

            _appModel.MainShellWindow.Activated += mainShellWin_Activated;

            _mainWinContainer = _appModel.MainShellWindow.Model.Container;

            _appLayer = new FCProAppLegacyImpl(_mainWinContainer, _dispatcher, _appModel);
            _appEvents = _appLayer as IFCProLegacyCOMEvents;

            Hwnd = _appModel.MainWinHwnd;

            _appModel.NewWindowOpened -= appModel_NewWindow;

            if (_newWindowWaitHandle != null)
            {
                _newWindowWaitHandle.Set();
            }

            _newWindowWaitHandle = null;
        }

        /// <summary>
        /// Raised for activations of each shell window that wiring hooked. The null check covers
        /// the case where no COM client has subscribed.
        /// </summary>
        private void mainShellWin_Activated(object sender, EventArgs e)
        {
            if (OnViewActivated != null)
            {
                OnViewActivated();
            }
        }

        /// <summary>
        /// StartLegacyCOM launches the application, and the wiring then runs through
        /// Dispatcher.Invoke on the UI thread because it touches the shell window. Invoke is
        /// synchronous, so Start returns only after _appLayer, _appEvents and Hwnd are set.
        /// </summary>
        public void Start(bool useCallingThread)
        {
            ExeMain.Logger.Log(string.Format("FCProLegacyImpl.Start({0})",useCallingThread));

            FCProEnvironment.IsLegacyAutomationHosted = true;

            _appModel.StartLegacyCOM(useCallingThread);

            _dispatcher = System.Windows.Application.Current.Dispatcher;
            _dispatcher.Invoke(new Action(() =>
            {
                _appModel.MainShellWindow.Activated += mainShellWin_Activated;

                _mainWinContainer = _appModel.MainShellWindow.Model.Container;

                _appLayer = new FCProAppLegacyImpl(_mainWinContainer, _dispatcher, _appModel);
                _appEvents = _appLayer as IFCProLegacyCOMEvents;

                Hwnd = _appModel.MainWinHwnd;
            }));
        }

        #region IFCProLegacyCOM

        #region Properties

        /// <summary>
        /// The properties from here to the Methods region read or write _appLayer at call time.
        /// They reflect whichever layer the latest wiring installed, and any validation or
        /// threading comes from that layer.
        /// </summary>
        public bool TestFiberEnabled
        {
            get { return _appLayer.TestFiberEnabled; }
        }

        public bool ArchiveEnabled
        {
            get { return _appLayer.ArchiveEnabled; }
        }

        public bool FreezeEnabled
        {
            get { return _appLayer.FreezeEnabled; }
        }

        public bool LiveEnabled
        {
            get { return _appLayer.LiveEnabled; }
        }

        public bool ShowOverlays
        {
            get { return _appLayer.ShowOverlays; }
            set { _appLayer.ShowOverlays = value; }
        }

        /// <summary>
        /// This is set by each wiring path and stays 0 until one has run.
        /// </summary>
        public int Hwnd { get; private set; }

        public int NumberOfProfiles
        {
            get { return _appLayer.NumberOfProfiles; }
        }

        public int ActiveProfile
        {
            get { return _appLayer.ActiveProfile; }
            set { _appLayer.ActiveProfile = value; }
        }

        public string GetProfileName(int Index)
        {
            return _appLayer.GetProfileName(Index);
        }

        public TestResult InspectionResult
        {
            get { return _appLayer.InspectionResult; }
        }

        public string Microscope
        {
            get { return _appLayer.Microscope; }
        }

        /// <summary>
        /// Every bar visibility and location accessor throws NotSupportedException for any index.
        /// </summary>
        public int GetBarVisible(int Index)
        {
            throw new System.NotSupportedException();
        }

        public void PutBarVisible(int Index, int pVal)
        {
            throw new System.NotSupportedException();
        }

        public int GetBarLocation(int index)
        {
            throw new System.NotSupportedException();
        }

        public void PutBarLocation(int Index, int pVal)
        {
            throw new System.NotSupportedException();
        }

        public Magnification Magnification
        {
            get { return _appLayer.Magnification; }
            set { _appLayer.Magnification = value; }
        }

        public bool GetInspectionImageAvailable(InspectionImage inspectionImage)
        {
            return _appLayer.GetInspectionImageAvailable(inspectionImage);
        }

        public InspectionImage InspectionImage
        {
            get { return _appLayer.InspectionImage; }
            set { _appLayer.InspectionImage = value; }
        }

        public double FocusMeterValue
        {
            get { return _appLayer.FocusMeterValue; }
        }

        public int NumberOfCalibrations
        {
            get { return _appLayer.NumberOfCalibrations; }
        }

        public int ActiveCalibration
        {
            get { return _appLayer.ActiveCalibration; }
            set { _appLayer.ActiveCalibration = value; }
        }

        public string GetCalibrationName(int Index)
        {
            return _appLayer.GetCalibrationName(Index);
        }

        public bool AutoCenter
        {
            get { return _appLayer.AutoCenter; }
            set { _appLayer.AutoCenter = value; }
        }

        public bool AutoMagnify
        {
            get { return _appLayer.AutoMagnify; }
            set { _appLayer.AutoMagnify = value; }
        }

        public double FocusMeterHighWaterMark
        {
            get { return _appLayer.FocusMeterHighWaterMark; }
        }

        public bool TestAfterAutoFocus
        {
            get { return _appLayer.TestAfterAutoFocus; }
            set { _appLayer.TestAfterAutoFocus = value; }
        }

        public bool AutoFocusOnInsert
        {
            get { return _appLayer.AutoFocusOnInsert; }
            set { _appLayer.AutoFocusOnInsert = value; }
        }

        public int ConnectedPowerMeterCount
        {
            get { return _appLayer.ConnectedPowerMeterCount; }
        }

        /// <summary>
        /// This is stored here and not forwarded, so setting it does not change the layer.
        /// </summary>
        public bool IsAutomation { get; set; }

        public bool AutoFocusEnabled
        {
            get { return _appLayer.AutoFocusEnabled; }
        }

        public OPMPowerUnits PowerMeterUnits
        {
            get { return _appLayer.PowerMeterUnits; }
            set { _appLayer.PowerMeterUnits = value; }
        }

        /// <summary>
        /// Write-only, so COM clients can set the notes but never read them back.
        /// </summary>
        public string PowerMeterNotes
        {
            set { _appLayer.PowerMeterNotes = value; }
        }

        public OPMDeviceType PowerMeterDeviceId
        {
            get { return _appLayer.PowerMeterDeviceId; }
        }

        public string FiberChek2Version
        {
            get { return _appLayer.FiberChek2Version; }
        }

        public CaptureButtonBehavior CaptureButtonBehavior
        {
            get { return _appLayer.CaptureButtonBehavior; }
            set { _appLayer.CaptureButtonBehavior = value; }
        }

        public bool StandBy
        {
            get { return _appLayer.StandBy; }
            set { _appLayer.StandBy = value; }
        }

        public string InspectionXML
        {
            get { return _appLayer.InspectionXML; }
        }

        public string MicroscopeSerialNo
        {
            get { return _appLayer.MicroscopeSerialNo; }
        }

        public bool IsFiberInserted
        {
            get { return _appLayer.IsFiberInserted; }
        }

        public bool StillImageZoomOnClick
        {
            get { return _appLayer.StillImageZoomOnClick; }
            set { _appLayer.StillImageZoomOnClick = value; }
        }

        public string GetProfileNameFromFile(string profilePath)
        {
            return _appLayer.GetProfileNameFromFile(profilePath);
        }

        public int GetProfileVersion(string profilePath)
        {
            return _appLayer.GetProfileVersion(profilePath);
        }

        public string GetCalibrationXML(int index)
        {
            return _appLayer.GetCalibrationXML(index);
        }

        public bool LowMagInspectionEnabled
        {
            get { return _appLayer.LowMagInspectionEnabled; }
            set { _appLayer.LowMagInspectionEnabled = value; }
        }

        public bool HighMagInspectionEnabled
        {
            get { return _appLayer.HighMagInspectionEnabled; }
            set { _appLayer.HighMagInspectionEnabled = value; }
        }

        public bool StitchInspectionResults
        {
            get { return _appLayer.StitchInspectionResults; }
            set { _appLayer.StitchInspectionResults = value; }
        }

        public bool HighlightFailures
        {
            get { return _appLayer.HighlightFailures; }
            set { _appLayer.HighlightFailures = value; }
        }

        public string FriendlyVersion
        {
            get { return _appLayer.FriendlyVersion; }
        }

        public string UnicodeArchiveName
        {
            get
            {
                return _appLayer.UnicodeArchiveName;
            }
            set
            {
                _appLayer.UnicodeArchiveName = value;
            }
        }

        public string PowerMeterNames
        {
            get { return _appLayer.PowerMeterNames; }
        }

        public OPMPowerUnits PowerMeterFormat
        {
            get
            {
                return _appLayer.PowerMeterFormat;
            }
            set
            {
                _appLayer.PowerMeterFormat = value;
            }
        }

        public string Wavelengths
        {
            get { return _appLayer.Wavelengths; }
        }

        public int ActiveMicroscope
        {
            get { return _appLayer.ActiveMicroscope; }
            set { _appLayer.ActiveMicroscope = value; }
        }

        public int NumberOfMicroscopes
        {
            get { return _appLayer.NumberOfMicroscopes; }
        }

        public bool EnableCentrationTest
        {
            get
            {
                return _appLayer.EnableCentrationTest;
            }

            set
            {
                _appLayer.EnableCentrationTest = value;
            }
        }

        public double HorizontalCentrationLimit
        {
            get
            {
                return _appLayer.HorizontalCentrationLimit;
            }

            set
            {
                _appLayer.HorizontalCentrationLimit = value;
            }
        }

        public double VerticalCentrationLimit
        {
            get
            {
                return _appLayer.VerticalCentrationLimit;
            }

            set
            {
                _appLayer.VerticalCentrationLimit = value;
            }
        }

        public string GetMicroscopeName(int index)
        {
            return _appLayer.GetMicroscopeName(index);
        }

        #endregion

        #region Methods

        public void Freeze()
        {
            _appLayer.Freeze();
        }

        public void Live()
        {
            _appLayer.Live();
        }

        public void PrintAs()
        {
        }

        public void Print()
        {
        }

        public void SaveAs()
        {
            _appLayer.SaveAs();
        }

        public void Save(string FileName)
        {
            _appLayer.Save(FileName);
        }

        public void TestFiber()
        {
            _appLayer.TestFiber();
        }

        public void ArchiveAs()
        {
            _appLayer.ArchiveAs();
        }

        public void Archive(string FolderName, string BaseName, string SerialNumber, string LotNumber, string IL, string RL)
        {
            _appLayer.Archive(FolderName, BaseName, SerialNumber, LotNumber, IL, RL);
        }

        public void Calibrate()
        {
            _appLayer.Calibrate();
        }

        public void FocusMotorMove(int lSteps)
        {
            _appLayer.FocusMotorMove(lSteps);
        }

        /// <summary>
        /// The solution step is passed straight through from the layer's out parameter.
        /// </summary>
        public void AutoFocus(out int solutionStep)
        {
            _appLayer.AutoFocus(out solutionStep);
        }

        public void SelectPowerMeter()
        {
            _appLayer.SelectPowerMeter();
        }

        public void SelectWavelength()
        {
            _appLayer.SelectWavelength();
        }

        public void SetDBReference()
        {
            _appLayer.SetDBReference();
        }

        public void LogPowerReading()
        {
            _appLayer.LogPowerReading();
        }

        /// <summary>
        /// The layer closes first, then the fiber-view hosts are disposed on the dispatcher's
        /// thread, because ElementHost is a WinForms control tied to its creating thread.
        /// CheckAccess avoids a redundant Invoke when the caller is already on that thread.
        /// </summary>
        public void Close()
        {
            _appLayer.Close();

            if (!_dispatcher.CheckAccess())
                _dispatcher.Invoke(new Action(this.Dispose));
            else
                this.Dispose();
        }

        public void SetQuickSaveNamePath(string newPath, string newFileName)
        {
            _appLayer.SetQuickSaveNamePath(newPath, newFileName);
        }

        public void ImportPowerMeterData()
        {
            _appLayer.ImportPowerMeterData();
        }

        public void ArchiveInspectionFiles(string path, string baseName)
        {
            _appLayer.ArchiveInspectionFiles(path, baseName);
        }

        public void ActivateProfile(string path, bool isActive)
        {
            _appLayer.ActivateProfile(path, isActive);
        }

        public void SetUnicodeCompanyInformation(string companyName, string location, string op, string productType, string userField1, string userField2)
        {
            _appLayer.SetUnicodeCompanyInformation(companyName, location, op, productType, userField1, userField2);
        }

        public void SetWavelength(int wavelength, bool autoMode)
        {
            _appLayer.SetWavelength(wavelength, autoMode);
        }

        public void SetPowerMeter(string deviceName)
        {
            _appLayer.SetPowerMeter(deviceName);
        }

        /// <summary>
        /// Runs the host creation on the UI thread. Dispatcher.Invoke returns the delegate's int
        /// boxed as object, which the cast unboxes.
        /// </summary>
        public int GetNewFiberViewHwnd()
        {
            Logger.Trace("");

            if (!_dispatcher.CheckAccess())
                return (int)_dispatcher.Invoke(new Func<int>(GetNewFiberViewHwndImpl));
            else
                return GetNewFiberViewHwndImpl();
        }

        /// <summary>
        /// Wraps a new WPF fiber view from the main window in an ElementHost so that a non-WPF
        /// client can parent it by handle. Reading Handle forces the native window to be created,
        /// and the host stays referenced in _fiberViewHosts until Dispose.
        /// </summary>
        private int GetNewFiberViewHwndImpl()
        {
            ElementHost host = new ElementHost();
            host.Child = _appModel.MainWindow.GetNewFiberView();

            _fiberViewHosts.Add(host);

            return host.Handle.ToInt32();
        }
        #endregion

        #region Events

        /// <summary>
        /// This reading and ImportStoredOPMReadings are plain pass-throughs to the layer, like the
        /// properties above.
        /// </summary>
        public OPMReading CurrentOPMReading
        {
            get { return _appLayer.CurrentOPMReading; }
        }

        public void ImportStoredOPMReadings(string filePath)
        {
            _appLayer.ImportStoredOPMReadings(filePath);
        }

        /// <summary>
        /// Handlers are stored on the layer that is current at subscription time. If wiring later
        /// builds a new layer, handlers already attached remain on the old one.
        /// </summary>
        public event OnCameraButtonDelegate OnCameraButton
        {
            add { _appEvents.OnCameraButton += value; }
            remove { _appEvents.OnCameraButton -= value; }
        }

        public event OnFocusChangedDelegate OnFocusChanged
        {
            add { _appEvents.OnFocusChanged += value; }
            remove { _appEvents.OnFocusChanged -= value; }
        }

        public event OnTestStartedDelegate OnTestStarted
        {
            add { _appEvents.OnTestStarted += value; }
            remove { _appEvents.OnTestStarted -= value; }
        }

        public event OnTestCompleteDelegate OnTestComplete
        {
            add { _appEvents.OnTestComplete += value; }
            remove { _appEvents.OnTestComplete -= value; }
        }

        public event OnFreezeCameraDelegate OnFreezeCamera
        {
            add { _appEvents.OnFreezeCamera += value; }
            remove { _appEvents.OnFreezeCamera -= value; }
        }

        public event OnLiveCameraDelegate OnLiveCamera
        {
            add { _appEvents.OnLiveCamera += value; }
            remove { _appEvents.OnLiveCamera -= value; }
        }

        public event OnClosingDelegate OnClosing
        {
            add { _appEvents.OnClosing += value; }
            remove { _appEvents.OnClosing -= value; }
        }


        public event OnPowerReadingChangedDelegate OnPowerReadingChanged
        {
            add { _appEvents.OnPowerReadingChanged += value; }
            remove { _appEvents.OnPowerReadingChanged -= value; }
        }

        public event OnReportCompleteDelegate OnReportComplete
        {
            add { _appEvents.OnReportComplete += value; }
            remove { _appEvents.OnReportComplete -= value; }
        }

        public event OnReportStartingDelegate OnReportStarting
        {
            add { _appEvents.OnReportStarting += value; }
            remove { _appEvents.OnReportStarting -= value; }
        }

        public event OnFocusingDelegate OnFocusing
        {
            add { _appEvents.OnFocusing += value; }
            remove { _appEvents.OnFocusing -= value; }
        }

        public event OnImageAcquisitionCompleteDelegate OnImageAcquisitionComplete
        {
            add { _appEvents.OnImageAcquisitionComplete += value; }
            remove { _appEvents.OnImageAcquisitionComplete -= value; }
        }

        /// <summary>
        /// Unlike the forwarded events, this delegate is held in this object itself, so it keeps
        /// its subscribers across layer rebuilds. It is raised from mainShellWin_Activated.
        /// </summary>
        public event OnViewActivatedDelegate OnViewActivated;

        public event OnFiberInsertedDelegate OnFiberInserted
        {
            add { _appEvents.OnFiberInserted += value; }
            remove { _appEvents.OnFiberInserted -= value; }
        }       

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Disposes each host made by GetNewFiberViewHwndImpl. It must run on the dispatcher's
        /// thread, which Close arranges.
        /// </summary>
        public void Dispose()
        {
            foreach (ElementHost host in _fiberViewHosts)
            {
                host.Dispose();
            }
        }
    }
}
