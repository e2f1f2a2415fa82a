/*
 * Runs the capture inspection mode: it tracks whether the selected microscope is live or showing a
 * frozen frame, freezes frames into LastCapturedImage, and saves that image to disk. A PNG can
 * carry embedded JSON metadata, and other formats are also supported. The Capture, GoLive and
 * SaveImage commands are gated by PropertyEvaluator-based can-execute strategies. These
 * re-evaluate when IsLive, IsActive or IsSelected change, or when the selector's
 * SelectedMicroscope changes, and the same flags also gate the shared live microscope controls.
 * Hardware input reaches these commands through app-wide events (microscope buttons, fiber
 * insertion), SCF device still-image and save-button events, and microscope VideoState changes.
 * Every observable property reports through NotifyPropertyChanged. After construction, that method
 * dispatches to change hooks that start or stop video, put the microscope in standby, raise the
 * go-live and home-state events and apply pending profile or calibration choices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.SST;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Utils;
using EVTARA.FIT.Analytics;
using IMicroscope = EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    #region ICaptureWorkflow
    /// <summary>
    /// Derived workflows override the virtual hooks. Several steps check GetType() ==
    /// typeof(CaptureWorkflow), so device button and still-image wiring applies only to this exact
    /// class and not to subclasses.
    /// </summary>
    public class CaptureWorkflow : ICaptureWorkflow
    {
        #region Construction

        /// <summary>
        /// Order matters here. The static loggers come first because the properties and commands
        /// take them. Observable properties come before the evaluators that read them. _initialized
        /// is set last, so change notifications raised during construction reach listeners but not
        /// the change hooks.
        /// </summary>
        public CaptureWorkflow(IUnityContainer container, IMPCSelector mpcSelector, IApplicationStatus appStatus, IMessageBoxService msgBoxSvc, IStatusMessageHandler statusMsgHandler, IUserInfoStore userInfoStore)
        {
            _container = container;

            // The loggers are static, so only the first instance creates them and later instances
            // reuse the same three.
            if (Logger == null)
            {
                Logger = _container.Resolve<ILoggerFactory>().CreateLogger("CaptureWorkflow");
                PropertyLogger = _container.Resolve<ILoggerFactory>().CreateLogger("CaptureWorkflow.ObservableProperty");
                CommandLogger = _container.Resolve<ILoggerFactory>().CreateLogger("CaptureWorkflow.Command");
            }

            _mpcSelector = mpcSelector;
            // Routes selector changes for microscope, calibration, profile and magnification into
            // mpcSelector_PropertyChanged.
            _mpcSelector.PropertyChanged += mpcSelector_PropertyChanged;

            _appStatus = appStatus;
            _msgBoxService = msgBoxSvc;
            _statusMsgHandler = statusMsgHandler;
            _userInfoStore = userInfoStore;
            _liveMicControls = _container.Resolve<ILiveMicroscopeControls>();

            // Evaluators whose results go only to strategy targets are added here so this object
            // keeps a reference to them after the local variable is reused for the next evaluator.
            _keepAliveRefs = new List<object>();

            //observable properties (must create before commands that use them in CanExecuteStrategies)
            _isLive = new ObservableProperty<bool>(this, "IsLive", NotifyPropertyChanged, PropertyLogger, true);
            _lastCapturedImage = new ObservableProperty<FCProImage>(this, "LastCapturedImage", NotifyPropertyChanged, PropertyLogger);
            _isActive = new ObservableProperty<bool>(this, "IsActive", NotifyPropertyChanged, PropertyLogger, false);
            _isInHomeState = new ObservableProperty<bool>(this, "IsInHomeState", NotifyPropertyChanged, PropertyLogger, true);
            _isSelected = new ObservableProperty<bool>(this, "IsSelected", NotifyPropertyChanged, PropertyLogger, false);
            _isLoaded = new ObservableProperty<bool>(this, "IsLoaded", NotifyPropertyChanged, PropertyLogger, false);
            _isLoading = new ObservableProperty<bool>(this, "IsLoading", NotifyPropertyChanged, PropertyLogger, false);
            
            //commands
           
            _captureCmd = new CATActionCommand(this, "Capture", CaptureImpl, CommandLogger);

            // Capture is allowed only while live, with a selected microscope that is responding.
            // An SCF microscope also needs USB video enabled, while any other type passes.
            // Example: live, SCF microscope responding, USB video off gives false.
            PropertyEvaluator<bool> decorationAccessEval = new PropertyEvaluator<bool>();

            decorationAccessEval.EvaluateFunction = () => 
            {
                if (!IsLive) 
                    return false;
                MicroscopeBase mic = MPCSelector.SelectedMicroscope;
                SCFMicroscope scfMic = mic as SCFMicroscope;
                if (mic != null && !mic.IsNotResponding)
                {
                    if (scfMic == null)
                        return true; //not an SCF device
                    return scfMic.IsUSBVideoEnabled;
                }
                return false;
            };
            
            // The triggers name the properties whose change makes the evaluator recompute; without
            // them the command's enabled state would not follow selection or live-mode changes.
            decorationAccessEval.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            decorationAccessEval.AddPropertyTrigger(this, "IsLive");
            _captureCmd.ConfigureCanExecuteStrategy(decorationAccessEval);

            _goLiveCmd = new CATActionCommand(this, "GoLive", GoLiveImpl, CommandLogger);
            decorationAccessEval = new PropertyEvaluator<bool>();
            // GoLive is offered only when a microscope is selected and the view is currently
            // frozen.
            decorationAccessEval.EvaluateFunction = () => { return MPCSelector.SelectedMicroscope != null && !IsLive; };
            decorationAccessEval.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            decorationAccessEval.AddPropertyTrigger(this, "IsLive");
            _goLiveCmd.ConfigureCanExecuteStrategy(decorationAccessEval);

            _saveCmd = new CATActionCommand<string>(this, "Save", SaveImpl, CommandLogger);
            decorationAccessEval = new PropertyEvaluator<bool>();
            // Uses the same microscope test as Capture but does not require live mode, because
            // SaveImpl captures a fresh frame itself when live.
            decorationAccessEval.EvaluateFunction = () => 
            {
                MicroscopeBase mb = MPCSelector.SelectedMicroscope;
                SCFMicroscope scfMic = mb as SCFMicroscope;
                if (mb != null && !mb.IsNotResponding)
                {
                    if (scfMic == null)
                        return true; //not an SCF device
                    return scfMic.IsUSBVideoEnabled;
                }
                else
                    return false;
            };

            decorationAccessEval.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            // Only SelectedMicroscope is a trigger here because this evaluator does not read
            // IsLive.
            _saveCmd.ConfigureCanExecuteStrategy(decorationAccessEval);;

            ILiveMicroscopeControls micCmds = _container.Resolve<ILiveMicroscopeControls>();
            // Each of these strategies combines the control's earlier result with a base value
            // through MyChainingFunction, so this workflow restricts the shared microscope
            // controls only while it is the selected workflow.
            _autoFocusCanExeStgy = new CanExecuteStrategy(MyChainingFunction);
            micCmds.RunAutoFocus.AddCanExecuteStrategy(_autoFocusCanExeStgy);
            _setMagCanExecStgy = new CanExecuteStrategy(MyChainingFunction);
            micCmds.SetMagnification.AddCanExecuteStrategy(_setMagCanExecStgy);
            micCmds.ToggleMagnification.AddCanExecuteStrategy(_setMagCanExecStgy);
            _setAutoCenterCanExecStgy = new CanExecuteStrategy(MyChainingFunction);
            micCmds.SetIsAutoCenterOn.AddCanExecuteStrategy(_setAutoCenterCanExecStgy);
            // SetViewCenter shares the magnification strategy, so it follows the same live, active
            // and selected gate.
            micCmds.SetViewCenter.AddCanExecuteStrategy(_setMagCanExecStgy);

            //Base access evaluator: microscope controls can execute when live, active and selected
            decorationAccessEval = new PropertyEvaluator<bool>();
            decorationAccessEval.EvaluateFunction = () =>
            {
                return IsLive && IsActive && IsSelected;
            };
            decorationAccessEval.AddPropertyTrigger(this, "IsLive");
            decorationAccessEval.AddPropertyTrigger(this, "IsActive");
            decorationAccessEval.AddPropertyTrigger(this, "IsSelected");
            // One evaluation result is written into the BaseValue of the auto-focus strategy and
            // of the two added targets, so all three controls follow IsLive && IsActive &&
            // IsSelected.
            decorationAccessEval.PropertyName = "BaseValue";
            decorationAccessEval.Target = _autoFocusCanExeStgy;
            decorationAccessEval.AddTarget(_setMagCanExecStgy);
            decorationAccessEval.AddTarget(_setAutoCenterCanExecStgy);
            _keepAliveRefs.Add(decorationAccessEval);

            // The master strategy ANDs IsActive into the chain. Capture, GoLive and Save are
            // therefore all disabled while this workflow is inactive, on top of their own
            // evaluators.
            _masterCanExecStgy = new CanExecuteStrategy(ChainingFunctions.AND);
            decorationAccessEval = new PropertyEvaluator<bool>();
            decorationAccessEval.EvaluateFunction = () =>
            {
                return IsActive;
            };
            decorationAccessEval.AddPropertyTrigger(this, "IsActive");
            decorationAccessEval.PropertyName = "BaseValue";
            decorationAccessEval.Target = _masterCanExecStgy;
            _keepAliveRefs.Add(decorationAccessEval);

            _captureCmd.CanExecuteStrategy.Add(_masterCanExecStgy);
            _goLiveCmd.CanExecuteStrategy.Add(_masterCanExecStgy);
            _saveCmd.CanExecuteStrategy.Add(_masterCanExecStgy);



            //events
            IEventScope gse = container.Resolve<IEventScope>();
            // Raisable events come from the shared event scope, so other components receive the
            // image-captured, go-live and image-saved notifications raised here.
            _imageCaptEvent = gse.GetRaisableEvent<FCProImage>(EventIDs.Window.ImageCaptured);
            _goLiveEvent = gse.GetRaisableEvent(EventIDs.Window.GoLive);
            _imageSavedEvent = gse.GetRaisableEvent<string>(EventIDs.Window.ImageSaved);
            _fileOpenedEvent = gse.GetRaisableEvent<string>(EventIDs.Window.FileOpened);
            // Hardware and fiber events are routed to the handlers below. Each handler marks the
            // event handled only when this workflow acts on it.
            gse.GetEvent<ButtonEventArgs>(EventIDs.Window.MicroscopeButtonEvent).EventRaised += OnMicroscopeButtonPressed;
            gse.GetEvent(EventIDs.Window.FiberInserted).EventRaised += OnFiberInserted;
            gse.GetEvent(EventIDs.Window.AutoFocusedOnFiberInserted).EventRaised += OnAutoFocusedOnFiberInserted;
            // A setup close only records a pending profile or calibration; OnIsActiveChanged
            // applies it once this workflow becomes active.
            gse.GetEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened).AddHandler(OnSoftwareSetupOpened);
            gse.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed).AddHandler(
                (args) => { OnSoftwareSetupClosed(args); }, SubscriptionPrecedence.Normal);
            gse.GetEvent<SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed).AddHandler(
                (args) => { OnDeviceSetupClosed(args); }, SubscriptionPrecedence.Normal);

            _reportingSettings = _container.Resolve<IReporting>();
            _selectionSettings = _container.Resolve<ISelections>();
            _microscopeSettings = container.Resolve<IMicroscope>();

            //microscope decorator is selectively running controls enabling/disabling code, so we need 
            //  to keep an eye on what it's doing to know when to re-enable
            IMicroscopeDecorator micDeco = container.Resolve<IMicroscopeDecorator>();
            // Only the VideoState property is acted on, in OnMicroscopePropertyChanged.
            micDeco.MicroscopePropertyChanged += (o, e) =>
                {
                    OnMicroscopePropertyChanged(e.PropertyName);
                };

            // Used to move device still-image callbacks onto the marshaller's thread before
            // OnCaptureCompleted runs.
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

            _initialized = true;
        }

        #endregion

        #region Autofocus and fiber inspection event handling

        /// <summary>
        /// Claims the event and auto-focuses when this workflow is active with a microscope that
        /// either supports auto-focus with RunOnInsert enabled, or lacks auto-focus on insert.
        /// Example: auto-focus supported, RunOnInsert false and SupportsAutoFocusOnInsert true
        /// leaves the event for other handlers.
        /// </summary>
        protected virtual void OnFiberInserted(CATEventArgs args)
        {
            if (IsActive && MPCSelector.SelectedMicroscope != null &&
                ((MPCSelector.SelectedMicroscope.SupportsAutoFocus && _microscopeSettings.AutoFocus.RunOnInsert) || !MPCSelector.SelectedMicroscope.SupportsAutoFocusOnInsert))
            {
                args.Handled = true;
                if (!IsLive)
                    GoLive.ExecuteNow(); //go-live first if not already
                // ExecuteNow, unlike the Execute calls elsewhere, is used for GoLive just above,
                // so live mode is entered before auto-focus is requested; auto-focus can only run
                // while live.
                _liveMicControls.RunAutoFocus.Execute();

                ActivityMonitor.Instance.TrackEvent("Inspection", "Fiber Inserted", "AutoFocusOnInsert");
            }
        }

        /// <summary>
        /// Maps the two microscope buttons to actions depending on live mode; an inactive workflow
        /// leaves the event unhandled. Live: capture alone freezes, focus alone auto-focuses, both
        /// auto-focus and then capture. Frozen: capture alone saves with a file prompt (null path),
        /// and focus alone or both buttons go live.
        /// </summary>
        protected virtual void OnMicroscopeButtonPressed(CATEventArgs<ButtonEventArgs> args)
        {
            if (!IsActive)
                return;

            args.Handled = true;
            bool captureButt = args.Arg.CaptureButtonPressed;
            bool focusButt = args.Arg.FocusButtonPressed;

            if (IsLive)
            {
                //live mode
                if (captureButt && !focusButt)
                    Capture.Execute();
                else if (focusButt && !captureButt)
                    _liveMicControls.RunAutoFocus.Execute();
                else if (captureButt)
                {
                    if (focusButt)
                    {
                        _liveMicControls.RunAutoFocus.ExecuteNow(); //we want them processed as close to the same time as possible
                        Capture.Execute();
                    }
                }
            }
            else
            {
                //not in live mode
                if (captureButt && !focusButt)
                    SaveImage.Execute(null);
                else if (focusButt && !captureButt)
                    GoLive.Execute();
                else if (captureButt)
                {
                    if (focusButt)
                        GoLive.Execute();
                }
            }
        }

        /// <summary>
        /// When the device already auto-focused on insert, this handler only makes sure the view is
        /// live.
        /// </summary>
        protected virtual void OnAutoFocusedOnFiberInserted(CATEventArgs args)
        {
            if (!IsActive)
                return;

            if (!IsLive)
                GoLive.Execute();
        }

        #endregion

        #region Commanding

        protected IUnityContainer _container;
        protected IApplicationStatus _appStatus;
        protected ILiveMicroscopeControls _liveMicControls;
        protected IUserInfoStore _userInfoStore;

        /// <summary>
        /// CanExecuteStrategies
        /// </summary>
        protected CanExecuteStrategy _autoFocusCanExeStgy;
        protected CanExecuteStrategy _setMagCanExecStgy;
        protected CanExecuteStrategy _setAutoCenterCanExecStgy;
        protected CanExecuteStrategy _masterCanExecStgy;

        /// <summary>
        /// Chaining rule for the shared control strategies. While this workflow is selected, its
        /// base value is ANDed in; otherwise the previous result passes through unchanged. Example:
        /// previous true and base false gives false when selected and true when not.
        /// </summary>
        protected bool MyChainingFunction(bool prevVal, bool baseVal)
        {
            if (IsSelected)
                return prevVal && baseVal;
            return prevVal;
        }

        /// <summary>
        /// Acts only with a selected microscope in live mode. A returned frame becomes the frozen
        /// image through OnCaptureCompleted. A null frame clears the image and posts a
        /// capture-failed status message.
        /// </summary>
        protected virtual void CaptureImpl()
        {
            if (MPCSelector.SelectedMicroscope != null && IsLive)
            {
                // Busy is set only for SCF microscopes, but the finally block clears it for every
                // type.
                if (MPCSelector.SelectedMicroscope is SCFMicroscope)
                    _appStatus.IsBusy = true;
                try
                {
                    // Marks the capture as host-initiated, so curSCFMic_StillImageReceived ignores
                    // still images reported during this call, and the analytics entry can record
                    // where the capture came from.
                    _hostInitiatedCapture = true;
                    MicroscopeFrameData frame = MPCSelector.SelectedMicroscope.Capture();
                    if (frame != null)
                    {
                        OnCaptureCompleted(frame);
                    }
                    else
                    {
                        //if the capture fails, we are to blank the display just as if a (forced) GoLive had occurred
                        LastCapturedImage = null;
                        // The flag set next lets a later successful capture or save clear this
                        // message.
                        _statusMsgHandler.PostMessage(new LocalizedString("ErrorCode.CaptureFailed"));
                        _hasErrorStatusMsg = true;
                    }
                    _hostInitiatedCapture = false;
                }
                finally { _appStatus.IsBusy = false; }
            }
        }

        /// <summary>
        /// Turns a frame into the frozen image. It stores the frame, raises the image-captured
        /// event, and leaves live mode, which puts the microscope in standby through
        /// OnIsLiveChanged. It also leaves the home state. Runs for host captures and for still
        /// images pushed by the device.
        /// </summary>
        private void OnCaptureCompleted(MicroscopeFrameData frame)
        {
            LastCapturedImage = new FCProImage(frame);
            _imageCaptEvent.RaiseEvent(new CATEventArgs<FCProImage>(this, LastCapturedImage));
            IsLive = false;
            IsInHomeState = false;
            // A capture made inside SaveImpl is not reported as a freeze; SaveImpl reports the
            // save instead.
            if (!_isInSaveImpl)
            {
                //GA collection
                Dictionary<string, string> args = new Dictionary<string, string>();
                MicroscopeBase mic = MPCSelector.SelectedMicroscope;
                if (mic != null)
                {
                    args.Add("mic", mic.FullName);
                    // Auto-focus support is not reported for the EMPC and EPMP microscope types.
                    if (mic.MicroscopeType != MicroscopeType.EMPC && mic.MicroscopeType != MicroscopeType.EPMP)
                        args.Add("af", mic.SupportsAutoFocus ? "1" : "0");
                    SCFMicroscope scfMic = mic as SCFMicroscope;
                    if (scfMic != null)
                    {
                        args.Add("lbl", scfMic.Label);
                        DolphinHardwareType hwt = scfMic.DolphinDevHost.HardwareType;
                        args.Add("hwt", hwt.ToString());
                        if (mic.CurrentFirmware != null)
                            args.Add("fw", mic.CurrentFirmware.ToString());
                        // hostInit records whether CaptureImpl started the capture; it is added
                        // only for BTM hardware.
                        if (hwt == DolphinHardwareType.BTM)
                            args.Add("hostInit", _hostInitiatedCapture.ToString());
                    }
                }

                ActivityMonitor.Instance.TrackEvent("Inspection", "Freeze Image", args);
            }

            // A successful freeze clears an earlier capture-failed status message.
            if (_hasErrorStatusMsg)
            {
                _hasErrorStatusMsg = false;
                _statusMsgHandler.ClearMessage();
            }
        }

        /// <summary>
        /// Starts video on the selected microscope, then sets IsLive and IsInHomeState. Through the
        /// change hooks, IsLive becoming true raises the go-live event and IsInHomeState becoming
        /// true raises EnteredHomeState. Without a microscope, only the flags change.
        /// </summary>
        protected virtual void GoLiveImpl()
        {
            //dolphin - needs to video-enable
            if (MPCSelector.SelectedMicroscope != null)
            {
                _hostInitiatedGoLive = true; //this will squelch OnMicroscopePropertyChanged, saving a roundtrip
                MPCSelector.SelectedMicroscope.StartVideo();
                // Cleared as soon as StartVideo returns, so only VideoState changes reported
                // during that call are ignored.
                _hostInitiatedGoLive = false;
            }
            IsLive = true;
            IsInHomeState = true;
            _hasErrorStatusMsg = false;
        }

        /// <summary>
        /// Resolves the destination path and writes device info for SCF microscopes. It then picks
        /// the format from the extension, captures a fresh frame if live, and saves GetImageToSave.
        /// A null or empty path prompts the user, and a relative path is placed under
        /// _reportingSettings.Folder. Example: "img1" becomes Folder\img1.png, saved as
        /// PNGWithMetadata.
        /// </summary>
        protected void SaveImpl(string filePath)
        {
            //Special handling for supported SCF devices
            SCFMicroscope scfMic = null;
            string uniqueID = "";
            if (MPCSelector.SelectedMicroscope is SCFMicroscope)
            {
                scfMic = (SCFMicroscope)MPCSelector.SelectedMicroscope;
                uniqueID = scfMic.UniqueID;
            }

            // An earlier capture-failed message is cleared once a save starts.
            if (_hasErrorStatusMsg)
            {
                _hasErrorStatusMsg = false;
                _statusMsgHandler.ClearMessage();
            }

            //Prompt for the filepath, if necessary
            if (MiscUtils.IsNullOrEmpty(filePath))
            {
                ImageFileDialogParams fileDlgParams = new ImageFileDialogParams();
                // Only a device with a non-blank ID that has not been saved before in this process
                // gets its per-device folder as the dialog's starting directory, created if
                // missing.
                string dir = GetSaveDirectory(uniqueID);
                if (dir != null)
                {
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    fileDlgParams.InitialDirectory = dir;
                }
                    
                // An empty result from the dialog means the user cancelled, and nothing is
                // written.
                filePath = _container.Resolve<IFileDialogService>().GetSaveFilePath(fileDlgParams);
                if (MiscUtils.IsNullOrEmpty(filePath))
                    return; //user cancelled
                // Recorded only after a path was chosen, so a cancelled dialog does not use up the
                // one-time starting directory.
                OnDeviceSaved(uniqueID);
            }
            // Paths passed in by callers without a root, such as a bare file name, are resolved
            // against the reporting folder.
            if (!Path.IsPathRooted(filePath))
                filePath = Path.Combine(_reportingSettings.Folder, filePath);

            //Write the StrataSync DeviceInfo.json file within the device save directory
            if (scfMic != null)
            {
                string deviceSaveDir = Path.Combine(_reportingSettings.Folder, uniqueID); //ignores any user-configured alternate device save dir
                if (!Directory.Exists(deviceSaveDir))
                    Directory.CreateDirectory(deviceSaveDir);

                StrataSyncDevice ssdevice = new StrataSyncDevice(scfMic);
                // An existing DeviceInfo.json is read before user info and paths are filled in and
                // the file is written back.
                string filename = Path.Combine(deviceSaveDir, "StrataSync\\DeviceInfo.json");
                if (File.Exists(filename))
                    ssdevice.readFromFile(filename);
                UserInfo userInfo = _userInfoStore.GetUserInfo();
                ssdevice.fillInUserInfo(userInfo);

                // ImportDirPath is the folder that holds the image, which differs from BaseDirPath
                // when the user saved elsewhere.
                DirectoryInfo directory = Directory.GetParent(filePath);
                ssdevice.ImportDirPath = directory.FullName;
                ssdevice.BaseDirPath = deviceSaveDir;
                ssdevice.writeToFile();
            }

            // Without an extension, .png is appended and PNGWithMetadata is used. Otherwise the
            // format comes from the extension, and an unsupported one shows a message and ends the
            // save.
            ImageFormat imgFormat = ImageFormat.PNG;
            if (!Path.HasExtension(filePath))
            {
                //Default to PNG since that is the default Windows graphics app's behavior
                filePath = filePath + ".png";
                imgFormat = ImageFormat.PNGWithMetadata;
            }
            else
            {
                try
                {
                    imgFormat = ImageFileDialogParams.GetImageFormat(filePath);
                }
                catch (ArgumentException argEx)
                {
                    // Only an ArgumentException carrying an "extension" entry is treated as an
                    // unsupported format; any other ArgumentException is rethrown.
                    if (argEx.Data.Contains("extension"))
                        _msgBoxService.Show(string.Format("{N} is not a supported image file format.".Localize().Replace("{N}", "{0}"), argEx.Data["extension"].ToString().ToUpperInvariant()), MessageBoxResponse.OK, MessageBoxType.Information);
                    else
                        throw;
                    return;
                }
            }

            //If we're live now, use _isInSaveImpl to cause the Save not to log a freeze
            if (IsLive)
            {
                // CaptureImpl leaves live mode on success, so the save works on the newly frozen
                // frame. If that capture fails, LastCapturedImage is null and nothing is saved.
                _isInSaveImpl = true;
                CaptureImpl(); //so the image to save is the latest and greatest
                _isInSaveImpl = false;
            }

            // A null image skips writing the file, the saved event and the analytics entry.
            FCProImageBase image = GetImageToSave();
            if (image != null)
            {
                if (imgFormat == ImageFormat.PNGWithMetadata)
                {
                    //We always want PNGs to include metadata in the file for comatibility with StrataSync which returns device data in textual metadata (Title, Author, etc.)
                    PngImageBase newImage = new PngImageBase();
                    // A new PngImageBase wraps the same bitmap so text tags can be attached before
                    // saving.
                    newImage.Image = image.Image;
                    if (MPCSelector.SelectedMicroscope is SCFMicroscope)
                    {
                        // The JSONData text tag is added only for SCF microscopes; other
                        // microscopes get a PNG with no tag.
                        string jsonString = CreateJsonString(DateTime.Now, _userInfoStore.GetUserInfo(), new StrataSyncDevice((SCFMicroscope)MPCSelector.SelectedMicroscope));
                        newImage.SetTextTag("JSONData", jsonString);
                    }
                    newImage.Save(filePath);
                }
                else
                {
                    //other image formats should be handled by .Net Save
                    GraphicsEngine.Current.Save(image.Image, filePath, imgFormat);
                }
                // Raised only after the write returns, with the final path including any added
                // extension.
                _imageSavedEvent.RaiseEvent(new CATEventArgs<String>(this, filePath));

                //GA collection
                Dictionary<string, string> args = new Dictionary<string, string>();
                MicroscopeBase mic = MPCSelector.SelectedMicroscope;
                if (mic != null)
                {
                    args.Add("mic", mic.FullName);
                    if (mic.MicroscopeType != MicroscopeType.EMPC && mic.MicroscopeType != MicroscopeType.EPMP)
                        args.Add("af", mic.SupportsAutoFocus ? "1" : "0");
                    SCFMicroscope savedScfMic = mic as SCFMicroscope;
                    if (savedScfMic != null)
                    {
                        args.Add("lbl", savedScfMic.Label);
                        args.Add("hwt", savedScfMic.DolphinDevHost.HardwareType.ToString());
                        if (mic.CurrentFirmware != null)
                            args.Add("fw", mic.CurrentFirmware.ToString());
                    }
                }
                ActivityMonitor.Instance.TrackEvent("Inspection", "Save Image", args);
            }
        }

        private string CreateJsonString(DateTime timestamp, UserInfo userInfo, StrataSyncDevice device)
        {
            //Invent the results data since we don't run on a fiber, but StrataSync likes to see a JSON file in the .png and with some basic metadata populated
            string addressParams = "NA,NA,NA";
            string language = "";

            PropertyMap map = new PropertyMap();
            // Common metadata is written under the TESTDATA.Image type with placeholder address
            // values, and the result fields are fixed to "none".
            AppUtils.WriteCommonMetadata("TESTDATA.Image", userInfo, timestamp, addressParams, language, device, map);
            map.SetString("OverallResult", "none");
            map.SetString("ResultDetails", "none");

            return SSTUtils.ToJSONString(map);
        }

        /// <summary>
        /// Virtual so a derived workflow can save an image other than the last freeze.
        /// </summary>
        protected virtual FCProImageBase GetImageToSave()
        {
            return LastCapturedImage;
        }

        #endregion

        #region Property Access

        /// <summary>
        /// Commands
        /// </summary>
        protected CATActionCommand _captureCmd;
        public ICATCommand Capture
        {
            get { return _captureCmd; }
        }

        protected CATActionCommand _goLiveCmd;
        public ICATCommand GoLive
        {
            get { return _goLiveCmd; }
        }

        protected CATActionCommand<string> _saveCmd;
        public ICATCommand<string> SaveImage
        {
            get { return _saveCmd; }
        }

        /// <summary>
        /// Properties
        /// </summary>
        protected ObservableProperty<bool> _isLive;
        /// <summary>
        /// Only this class and derived classes can set IsLive. Each change goes through
        /// NotifyPropertyChanged and then OnIsLiveChanged.
        /// </summary>
        public bool IsLive
        {
            get { return _isLive.Value; }
            protected set { _isLive.Value = value; }
        }

        protected ObservableProperty<FCProImage> _lastCapturedImage;
        /// <summary>
        /// Setting this to null, as a failed capture does, blanks the displayed frame for
        /// listeners.
        /// </summary>
        public virtual FCProImage LastCapturedImage
        {
            get { return _lastCapturedImage.Value; }
            protected set { _lastCapturedImage.Value = value; }
        }

        /// <summary>
        /// Events
        /// </summary>
        protected IRaisableEvent<FCProImage> _imageCaptEvent;
        public IEvent<FCProImage> ImageCapturedEvent
        {
            get { return _imageCaptEvent; }
        }

        protected IRaisableEvent _goLiveEvent;
        public IEvent GoLiveEvent
        {
            get { return _goLiveEvent; }
        }

        protected IRaisableEvent<string> _imageSavedEvent;
        protected IRaisableEvent<string> _fileOpenedEvent;

        /// <summary>
        /// MPC Selector
        /// </summary>
        protected IMPCSelector _mpcSelector;
        public IMPCSelector MPCSelector { get { return _mpcSelector; } }

        /// <summary>
        /// Other members, methods
        /// </summary>

        public virtual void GoToHomeState()
        {
            // Returning home means going live again, and GoLiveImpl also sets IsInHomeState.
            GoLive.Execute();
        }

        //one-time init
        protected List<object> _keepAliveRefs;
        /// <summary>
        /// Stays false until the constructor's last statement, holding back the change hooks in
        /// NotifyPropertyChanged.
        /// </summary>
        protected bool _initialized;

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged listeners are notified before the change hook for the same property
        /// runs.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            // During construction only listeners are notified.
            if (!_initialized)
                return;

            //NOTE:  there is dependence on the order in which the properties are being initialized
            switch (propertyName)
            {
                case "IsLive":
                    OnIsLiveChanged();
                    break;
                case "IsActive":
                    OnIsActiveChanged();
                    break;
                case "IsInHomeState":
                    OnIsInHomeStateChanged();
                    break;
                case "IsSelected":
                    OnIsSelectedChanged();
                    break;
            }
        }

        /// <summary>
        /// Going live raises the go-live event. Leaving live mode puts the selected microscope in
        /// standby, if one is selected.
        /// </summary>
        protected virtual void OnIsLiveChanged()
        {
            if (_isLive.Value)
                _goLiveEvent.RaiseEvent(this);
            else if (_mpcSelector.SelectedMicroscope != null)
                _mpcSelector.SelectedMicroscope.Standby();
        }

        /// <summary>
        /// When live, activation starts video and restores the configured auto-center setting, and
        /// deactivation stops video and turns auto-center off. Activation also applies any profile
        /// or calibration chosen in setup in the meantime. The pending value is then cleared, so it
        /// is applied only once.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            if (IsLive && _mpcSelector.SelectedMicroscope != null)
            {
                if (IsActive)
                {
                    _mpcSelector.SelectedMicroscope.StartVideo();
                    _mpcSelector.SelectedMicroscope.IsAutoCenterOn = _microscopeSettings.IsAutoCenterOn;
                }
                else
                {
                    _mpcSelector.SelectedMicroscope.StopVideo();
                    _mpcSelector.SelectedMicroscope.IsAutoCenterOn = false;
                }
            }

            if (IsActive)
            {
                if (_pendingProfileSelectionChange != null)
                {
                    _mpcSelector.SetSelectedProfile.Execute(_pendingProfileSelectionChange);
                    _pendingProfileSelectionChange = null;
                }
                if (_pendingCalibrationSelectionChange != null)
                {
                    _mpcSelector.SetSelectedCalibration.Execute(_pendingCalibrationSelectionChange);
                    _pendingCalibrationSelectionChange = null;
                }
            }
        }

        #endregion

        #region IWorkflow

        /// <summary>
        /// Settable only within the assembly; the explicit interface property exposes the same
        /// manager as IWorkflowManager.
        /// </summary>
        public IInspectionWorkflowManager WorkflowManager { get; internal set; }

        IWorkflowManager IWorkflow.WorkflowManager { get { return WorkflowManager; } }

        public bool IsLoading
        {
            get { return _isLoading.Value; }
            protected set
            {
                _isLoading.Value = value;
            }
        }
        protected ObservableProperty<bool> _isLoading;

        public bool IsLoaded
        {
            get { return _isLoaded.Value; }
            protected set
            {
                _isLoaded.Value = value;
            }
        }
        protected ObservableProperty<bool> _isLoaded;

        /// <summary>
        /// No loading work happens between the flag changes. IsLoading goes true, IsLoaded is set,
        /// and IsLoading goes back to false; calls after the first do nothing.
        /// </summary>
        public virtual void Load()
        {
            if (!IsLoaded)
            {
                IsLoading = true;
                IsLoaded = true;
                IsLoading = false;
            }
        }

        #endregion

        #region EVTARA.FIT.FiberChek.Application.Workflow.IInspectionWorkflow

        /// <summary>
        /// Settable from outside. Each change runs OnIsActiveChanged and re-evaluates the command
        /// gates triggered on IsActive.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive.Value; }
            set { _isActive.Value = value; }
        }
        protected ObservableProperty<bool> _isActive;

        public bool IsSelected
        {
            get { return _isSelected.Value; }
            set { _isSelected.Value = value; }
        }
        protected ObservableProperty<bool> _isSelected;
        #endregion

        #region LiveSCSF settings events

        /// <summary>
        /// An empty hook that derived workflows can override.
        /// </summary>
        protected virtual void OnSoftwareSetupOpened(ISetupGroup group)
        {
        }

        //Handler for Setup->Software getting exited. We only effect setting changes if the user clicked the "Save" button
        protected virtual void OnSoftwareSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            // Only a committed close from a profiles setup records a change. The profile is
            // matched by name among the selector's available profiles, and no match stores null.
            IProfilesSetupBase profSetup = e.Arg.Source as IProfilesSetupBase;
            if (profSetup != null && profSetup.SelectedProfile != null && e.Arg.CommitChanges)
                _pendingProfileSelectionChange = _mpcSelector.AvailableProfiles.Where(p => p.Name == profSetup.SelectedProfile.Name).FirstOrDefault();
        }

        protected virtual void OnDeviceSetupClosed(CATEventArgs<SetupCloseEventArgs> e)
        {
            ICalibrationsSetup calSetup = e.Arg.Source as ICalibrationsSetup;
            if (calSetup != null && calSetup.SelectedCalibration != null && e.Arg.CommitChanges)
            {
                // Matched by name as for profiles; a later committed close replaces an earlier
                // pending choice.
                _pendingCalibrationSelectionChange = _mpcSelector.AvailableCalibrations.Where(
                    c => c.Name == calSetup.SelectedCalibration.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// Pending choices wait here while the workflow is inactive and are consumed in
        /// OnIsActiveChanged.
        /// </summary>
        protected InspectionProfile _pendingProfileSelectionChange;
        protected Calibration _pendingCalibrationSelectionChange;

        #endregion

        #region Service vars
        protected IMessageBoxService _msgBoxService;
        protected IStatusMessageHandler _statusMsgHandler;
        /// <summary>
        /// Tracks whether the capture-failed message was posted, so later steps clear the status
        /// message only in that case.
        /// </summary>
        private bool _hasErrorStatusMsg = false;
        protected IThreadMarshaller _threadMarshaller;
        #endregion

        #region Home state
        /// <summary>
        /// True only while SaveImpl's own capture runs, which suppresses the freeze analytics
        /// entry.
        /// </summary>
        private bool _isInSaveImpl = false;
        #endregion

        #region Settings

        protected IReporting _reportingSettings;
        protected ISelections _selectionSettings;
        protected IMicroscope _microscopeSettings;
        public bool IsInHomeState
        {
            get { return _isInHomeState.Value; }
            protected set 
            { 
                _isInHomeState.Value = value;
            }
        }
        protected ObservableProperty<bool> _isInHomeState;

        public event EventHandler EnteredHomeState;

        /// <summary>
        /// Only entering the home state raises EnteredHomeState; leaving it raises nothing.
        /// </summary>
        protected virtual void OnIsInHomeStateChanged()
        {
            if (_isInHomeState.Value)
            {
                if (EnteredHomeState != null)
                    EnteredHomeState(this, EventArgs.Empty);
            }
        }
        #endregion

        #region MicroscopeBase handling

        /// <summary>
        /// _hostInitiatedGoLive silences the VideoState handler during StartVideo, and
        /// _hostInitiatedCapture makes the still-image handler ignore frames during CaptureImpl.
        /// </summary>
        protected bool _hostInitiatedGoLive = false, _hostInitiatedCapture = false;
        protected virtual void OnIsSelectedChanged()
        {
            OnSelectedMicChanged();
        }

        /// <summary>
        /// The SCF microscope and BTM device host whose events are currently subscribed; they are
        /// kept so the handlers can be detached when the selection changes.
        /// </summary>
        protected SCFMicroscope _curSCFMic = null;
        protected BTMDeviceHost _curBTMDevHost = null;

        /// <summary>
        /// Calibration and profile changes go to hooks that are empty in this class.
        /// </summary>
        protected virtual void mpcSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedMicroscope":            
                    OnSelectedMicChanged();
                    break;
                case "SelectedCalibration":
                    OnSelectedCalChanged();
                    break;
                case "SelectedProfile":
                    OnSelectedProfileChanged();
                    break;
                case "Magnification":
                    OnMagnificationChanged();
                    break;
            }
        }

        /// <summary>
        /// Must mimic what FCProMainWindowViewModel does when the magnification is toggled manually
        /// </summary>
        protected virtual void OnMagnificationChanged()
        {
            // Runs only for this exact class and a selected BTM device. High magnification maps to
            // full-resolution still capture, and any other magnification maps to wide.
            if (IsSelected && GetType() == typeof(CaptureWorkflow) &&
                _curSCFMic != null && _curSCFMic.DolphinDevHost.HardwareType == DolphinHardwareType.BTM)
            {
                //Keep the HW-triggered still image capture framesize in step with the current magnification
                StillImageCaptureType imgCapType = (_curSCFMic as MicroscopeBase).Magnification == MagnificationType.High ?
                    StillImageCaptureType.IsoFullResolution : StillImageCaptureType.Wide;
                _curSCFMic.DolphinDevHost.StillImageCapture = imgCapType;
            }
        }

        /// <summary>
        /// Runs both when the selector's microscope changes and when IsSelected changes. A selected
        /// but frozen workflow goes live first. For this exact class only, device handlers then
        /// move from the previous SCF microscope to the new one, or are dropped when not selected
        /// or not SCF.
        /// </summary>
        protected virtual void OnSelectedMicChanged()
        {
            Logger.Debug("OnSelectedMicChanged: IsLive = " + IsLive);
            if (IsSelected && !IsLive)
                _goLiveCmd.Execute();

            //For Capture Workfow, image Capture and Save functionality is provided by monitoring SCFMicroscope device event for button presses
            if (GetType() == typeof(CaptureWorkflow))
            {
                // Detaching first prevents duplicate handlers when the same microscope is selected
                // again.
                if (_curSCFMic != null)
                {
                    _curSCFMic.StillImageReceived -= curSCFMic_StillImageReceived;
                    _curSCFMic.StillImageProgress -= curSCFMic_StillImageProgress;
                }
                if (_curBTMDevHost != null)
                {
                    _curBTMDevHost.SaveButtonPressed -= curBTMDevHost_SaveButtonPressed;
                }

                // When not selected, no SCF microscope is tracked, so device events stop reaching
                // this workflow.
                _curSCFMic = IsSelected ? MPCSelector.SelectedMicroscope as SCFMicroscope : null;
                if (_curSCFMic != null)
                {
                    _curSCFMic.StillImageReceived += curSCFMic_StillImageReceived;
                    _curSCFMic.StillImageProgress += curSCFMic_StillImageProgress;
                    if (_curSCFMic.DolphinDevHost.HardwareType == DolphinHardwareType.BTM)
                    {
                        // BTM devices are put in video capture-button mode and their button is set
                        // to save, which curBTMDevHost_SaveButtonPressed turns into a save.
                        _curSCFMic.SetCaptureButtonMode(CaptureButtonMode.VIDEO);
                        //Force HW-trigger image capture to be of same framesize as current state rather than device's default
                        StillImageCaptureType imgCapType = (_curSCFMic as MicroscopeBase).Magnification == MagnificationType.High ?
                            StillImageCaptureType.IsoFullResolution : StillImageCaptureType.Wide;
                        _curSCFMic.DolphinDevHost.StillImageCapture = imgCapType;

                        //want the button event to always be the "Save"
                        ((SCFDeviceHostBase)_curSCFMic.DolphinDevHost).SendCommand("SAVEBUTTONMODE SAVE");
                    }
                    // The host is taken whenever it is a BTMDeviceHost, independent of the
                    // HardwareType check above.
                    _curBTMDevHost = _curSCFMic.DolphinDevHost as BTMDeviceHost;
                    if (_curBTMDevHost != null)
                    {
                        _curBTMDevHost.SaveButtonPressed += curBTMDevHost_SaveButtonPressed;
                    }
                }
                else
                {
                    _curBTMDevHost = null;
                }
            }
        }

        /// <summary>
        /// Handles frames the device pushes on its own. Frames that arrive during CaptureImpl or
        /// while this workflow is not selected are ignored. When called off the marshaller's
        /// thread, completion is posted asynchronously instead of run inline.
        /// </summary>
        private void curSCFMic_StillImageReceived(object sender, MicroscopeFrameData frame)
        {
            if (!_hostInitiatedCapture && IsSelected)
            {
                if (_threadMarshaller.IsInvokeRequired())
                {
                    _threadMarshaller.InvokeAsync(new Action<MicroscopeFrameData>(OnCaptureCompleted), frame);
                }
                else
                {
                    OnCaptureCompleted(frame);
                }
            }
        }

        /// <summary>
        /// Sets busy and posts a whole-number percentage while e.Current is above e.Target;
        /// otherwise the status message is cleared.
        /// </summary>
        protected virtual void curSCFMic_StillImageProgress(object sender, ProgressEventArgs e)
        {
            if (e.Current > e.Target)
            {
                _appStatus.IsBusy = true;
                double pct = 100.0 * e.Current / e.Target;
                _statusMsgHandler.PostText(string.Format("Capturing Image... {0:f0}%", pct));
            }
            else
                _statusMsgHandler.ClearMessage();
        }

        /// <summary>
        /// A save with a null path prompts for a file name, as with the microscope capture button
        /// while frozen.
        /// </summary>
        protected virtual void curBTMDevHost_SaveButtonPressed(object sender, EventArgs e)
        {
            SaveImage.Execute(null);
        }

        /// <summary>
        /// Empty hooks that derived workflows override to react to calibration or profile changes.
        /// </summary>
        protected virtual void OnSelectedCalChanged()
        {

        }

        protected virtual void OnSelectedProfileChanged()
        {

        }
        #endregion

        #region Image saved notification

        /// <summary>
        /// Returns the per-device folder under the reporting folder. It returns null for a blank ID
        /// or for a device already saved in this process, leaving the dialog to pick its own
        /// starting folder.
        /// </summary>
        protected string GetSaveDirectory(string deviceUniqueID)
        {
            if (MiscUtils.IsNullOrWhiteSpace(deviceUniqueID))
                return null;
            if (_savedDeviceIDs.Contains(deviceUniqueID))
                return null;

            string saveDir = Path.Combine(_reportingSettings.Folder, deviceUniqueID);
            return saveDir;
        }

        /// <summary>
        /// Marks the device so later save prompts no longer start in its per-device folder.
        /// </summary>
        protected void OnDeviceSaved(string deviceUniqueID)
        {
            _savedDeviceIDs.Add(deviceUniqueID);
        }

        /// <summary>
        /// Static, so the saved-device record is shared by all instances for the life of the
        /// process; nothing here removes entries.
        /// </summary>
        protected static HashSet<string> _savedDeviceIDs = new HashSet<string>();
        #endregion

        #region Logging
        private static ILogger Logger;
        private static ILogger PropertyLogger;
        private static ILogger CommandLogger;
        #endregion
    

        #region Hardware event handling

        /// <summary>
        /// Reacts only to VideoState; any other property name is ignored. Video that started
        /// without GoLiveImpl starting it brings this workflow into live mode.
        /// </summary>
        protected virtual void OnMicroscopePropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "VideoState":
                    //when live, if video state moves to 'started' because mic was started external to FCPro...
                    if (MPCSelector.SelectedMicroscope != null &&
                        MPCSelector.SelectedMicroscope.VideoState == VideoState.Started && !_hostInitiatedGoLive)
                    {
                        OnMicroscopeGoLive();
                    }
                    break;
            }
        }

        /// <summary>
        /// Virtual so derived workflows can react differently to video started elsewhere. Here it
        /// runs GoLive, which calls StartVideo again with the host flag set.
        /// </summary>
        protected virtual void OnMicroscopeGoLive()
        {
            GoLive.Execute();
        }

        #endregion        

    }
    #endregion
}
