/*
 * Gathers shared application-layer declarations: event ID enums grouped by module, a bootstrap
 * mode enum, file dialog filter strings, and interfaces for the application model, captured
 * images, file menu items, focus metrics and live microscope views. EventIDs values act as keys
 * for the event scope, paired with a payload type. The firmware update service, for example,
 * resolves DeviceSetupOpened once with DeviceSetup and once with MicDeviceSetup.
 * ILiveMicroscopeView ties a video source to an ILiveMicroscopeControls, which exposes its actions
 * as commands and announces state changes through INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Graphix;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Contains IDs for events that will be raised by various modules (over the SubscriptionService).
    /// Each module should provide its own section of EventIDs.
    /// </summary>
    public static class EventIDs
    {
        /// <summary>
        /// Members take implicit values from their declaration order, so inserting one in the
        /// middle shifts the numeric value of every later member. The alias at the end shares
        /// PreviewAppShutdown's value, so converting that value to a string may yield either name.
        /// </summary>
        public enum Application
        {
            BootupCompleted,
            LanguageChanged,
            IsBusyChanged,
            OPMReadingsLogged,
            ActivateWindow,
            PreviewAppShutdown,
            FirstWindowShown,
            AppShutdownStarted,
            UnresponsiveDeviceConnected,
            StrataSyncPrepareFiles,
            DownloadFirmware,
            // Another name for PreviewAppShutdown.
            Preview_App_Shutdown = PreviewAppShutdown,
        }

        /// <summary>
        /// DeviceSetupOpened is the ID the firmware update service listens to, so it can find the
        /// FirmwareUpdateSetupBase child of a device setup that it opened.
        /// </summary>
        public enum Window
        {
            StatusMessagePosted,
            ImageCaptured,
            GoLive,
            FiberInserted,
            MicroscopeButtonEvent,
            AutoFocusEvent,
            InspectionStarted,
            InspectionImageCaptureComplete,
            InspectionPreviewCompleted,
            InspectionCompleted,
            ReportArchiveStarted,
            ReportArchived,
            ImageSaved,
            FileOpened,
            MicroscopeActivated,
            SoftwareSetupPreviewClosed,
            SoftwareSetupClosed,
            SoftwareSetupOpened,
            DeviceSetupPreviewClosed,
            DeviceSetupClosed,
            DeviceSetupOpened,
            WindowModelLoaded,
            PreviewWindowClosed,
            WindowClosed,
            SelectedTabChanged,
            ShowLanguageSetup,
            HideLanguageSetup,
            UIScalingApplied,
            UIScalingAppliedWarning,
        }
    }

    public enum FCProBootstrapMode
    {
        Normal,
        CoreServicesOnly,
        SmartClassFiberOnly,
    }

    /// <summary>
    /// Each constant uses the file dialog Filter syntax: a display label, a bar, then patterns
    /// separated by semicolons, with further label|pattern pairs joined by more bars. ImageFiles
    /// therefore gives three separate dropdown entries, while Images lists five patterns under one
    /// entry.
    /// </summary>
    public static class FileDialogFilters
    {
        public const string PNGFiles = "Portable Network Graphic Files (*.png)|*.png";
        public const string JPGFiles = "JPEG Files (*.jpg)|*.jpg";
        public const string BitmapFiles = "Bitmap Files (*.bmp)|*.bmp";
        public const string ImageFiles = PNGFiles + "|" + JPGFiles + "|" + BitmapFiles;
        public const string Images = "Images (*.png, *.jpg, *.jpeg, *.bmp, *.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
        public const string HTMLFiles = "Html Files (*.htm, *.html)|*.htm;*.html";
        public const string PDFFiles = "PDF Files (*.pdf)|*.pdf";
        /// <summary>
        /// Yields two entries, one per format, whereas Reports offers both formats under a single
        /// entry.
        /// </summary>
        public const string ReportFiles = HTMLFiles + "|" + PDFFiles;
        public const string Reports = "Reports (*.htm, *.html, *.pdf)|*.html;*.htm;*.pdf";
        /// <summary>
        /// This value has a label and no pattern. Inside AllFilters its pattern is appended
        /// right after it, so every entry stays a label|pattern pair.
        /// </summary>
        public const string OPMRecorts = "OPM Records (*.opm)";
        public const string AllFiles = "All Files (*.*)|*.*";
        /// <summary>
        /// Concatenates to four dropdown entries in this order: reports, images, OPM records, all
        /// files.
        /// </summary>
        public const string AllFilters = Reports + "|" + Images + "|" + OPMRecorts + "|*.opm|" + AllFiles;
        public const string FCProImages = "FCProImage Files (*.fcpi)|*.fcpi";
        public const string CIRFiles = "CombinedInspectionResult Files (*.fcir)|*.fcir";
        public const string XmlFiles = "Xml Files (*.xml)|*.xml";
        public const string Profiles = "Inspection Profile Files (*.pro)|*.pro";
        public const string ZipFiles = "Zip Files (*.zip)|*.zip";
        public const string Connectors = "Connector Definition Files (*.fccon)|*.fccon";
        public const string JSONFiles = "JSON Files (*.json)|*.json";
    }

    public interface IApplicationModel
    {
        bool IsBootupComplete { get; }
        void Startup();
        IUnityContainer Container { get; }
        ReadOnlyObservableCollection<IShellWindowModel> Windows { get; }
        ICATCommand<PropertyBag> NewWindow { get; }
        ICATCommand<string> OpenFile { get; }
        bool IsShutdown { get; }
        void Shutdown();
    }

    /// <summary>
    /// The attribute carries only a message, so code that uses this interface compiles with an
    /// obsolete warning rather than an error.
    /// </summary>
    [System.ObsoleteAttribute("Use INotificationService")]
    public interface IApplicationStatus : INotifyPropertyChanged
    {
        bool IsBusy { get; set; }
    }

    public interface ICapturedImageView
    {
        IEvent<FCProImage> ImageCapturedEvent { get; set; }

        FCProImage CapturedImage { get; set; }
    }

    public interface IFileMenuItemProvider
    {
        IEnumerable<IMenuItem> GetMenuItems();
    }

    public interface IFocusMetricsSource
    {
        event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

        double CurrentFocusQuality { get; }
        double CurrentFocusQualityMax { get; }
        FocusRegion CurrentFocusRegion { get; }
    }

    /// <summary>
    /// Magnification and IsAutoCenterOn are nullable, so callers must handle a missing value before
    /// using them. The view-center commands take a pair of doubles.
    /// </summary>
    public interface ILiveMicroscopeControls : INotifyPropertyChanged
    {
        ICATCommand<int> MoveFocusMotor { get; }
        ICATCommand RunAutoFocus { get; }
        ICATCommand<double, double> SetViewCenter { get; }
        ICATCommand<double, double> PanViewCenter { get; }
        MagnificationType? Magnification { get; }
        ICATCommand<MagnificationType> SetMagnification { get; }
        ICATCommand ToggleMagnification { get; }
        bool? IsAutoCenterOn { get; }
        ICATCommand<bool> SetIsAutoCenterOn { get; }
        bool IsLiveVideo { get; }
        ICATCommand<int> PhysicalPanX { get; }
        ICATCommand<int> AutoPanX { get; }
        ICATCommand ChamferFocus { get; }
    }

    /// <summary>
    /// Both members have setters, so a view can receive a new video source or control set after it
    /// is created.
    /// </summary>
    public interface ILiveMicroscopeView
    {
        IVideoSource VideoSource { get; set; }
        ILiveMicroscopeControls MicroscopeControls { get; set; }
    }
}
