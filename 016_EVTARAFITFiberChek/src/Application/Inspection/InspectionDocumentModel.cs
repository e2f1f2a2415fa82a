using System;
using System.ComponentModel;
using CommonServiceLocator;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    using Microsoft.Practices.Unity;

    /// <summary>
    ///   Provides support for working with an inspection document comprised of inspection results and related
    ///   information.
    /// </summary>
    /// <remarks>
    ///   <para>
    ///     This document model eases working with inspection documents comprised of inspection results and derived images
    ///     including annotations,
    ///     overlays, and histogram data. It supports navigation of the inspection results and manipulation of images and
    ///     overlays.
    ///     It also supports data-binding by implementing several CAT (Command–Action–Target) patterns, including both
    ///     read-write observable
    ///     properties and CAT-style commands, and implementing the standard INotifyPropertyChanged interface.
    ///   </para>
    ///   <para>
    ///     This document model is meant to be more generic than it was specifically designed to be. It is meant to address a
    ///     general need in
    ///     the application rather than to address needs of a particular situation. That said, the features provided all have
    ///     immediate need and
    ///     use in the Inspection page. They are listed below:
    ///   </para>
    ///   <para>
    ///     - It accepts an instance of CombinedInspectionResult and maintains a reference to the source instance.
    ///   </para>
    ///   <para>
    ///     - It provides as convenience properties references to the high- and low-magnification images, if available.
    ///     If either is not available, then their corresponding properties return <see langword="null"/>.
    ///   </para>
    ///   <para>
    ///     - It provides a property that may be bound to in order to easily work with whichever of the high- or 
    ///     low-magnification
    ///     image is presented to the user. That property is SelectedImage.
    ///   </para>
    ///   <para>
    ///     - It provides Commands corresponding to the set of user actions that are appropriate in a given context,
    ///     e.g. toggling magnification between low and high in the inspection page, or selecting and deselecting 
    ///     overlay
    ///     views from the Views menu of the OmniBar.
    ///   </para>
    ///   <para>
    ///     - It treats selected magnification as an observable property that is updated accordingly when a command is
    ///     exercised that
    ///     changes the magnification.
    ///   </para>
    ///   <para>
    ///     - Similar to selected magnification, it supports observable properties relating to view display options that
    ///     update their values
    ///     when a command is exercised that toggles presentation of an overlay view.
    ///   </para>
    /// </remarks>
    public class InspectionDocumentModel : IInspectionDocumentModel, INotifyPropertyChanged, IFocusMetricsSource
    {
        #region " Construction / Destruction "
        /// <summary>
        ///   When a property value changes, raises the PropertyChanged event, and ensures related file data states are
        ///   updated
        /// </summary>
        /// <param name="propertyName">The name of the property whose value has changed.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // Raise the actual event
            if (null != this.PropertyChanged)
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));

            // Ensure the settings are saved to file
            switch (propertyName)
            {
                // The event is raised before the image is reselected. Listeners to
                // SelectedMagnification or ShowScratchView therefore still see the previous
                // SelectedImage at that moment. Settings are written only when a settings object
                // was supplied, and a null magnification is never written.
                case "SelectedMagnification":
                    OnMagnificationChanged();
                    if (this._selectionSettings != null && SelectedMagnification.HasValue)
                        this._selectionSettings.PreferredInspectedMag = SelectedMagnification.Value;
                    break;
                case "ShowScratchView":
                    // Changing scratch view alters which high-magnification image is shown, so the
                    // image is reselected. Changing overlays does not reselect it.
                    OnMagnificationChanged();
                    if (this._selectionSettings != null)
                        this._selectionSettings.ShowScratchView = ShowScratchView;
                    break;
                case "ShowOverlays":
                    if (this._selectionSettings != null)
                        this._selectionSettings.ShowOverlays = ShowOverlays;
                    break;
            }
        }


        /// <param name = "filePath">
        ///   The full path to the inspection result file to load into the document model
        /// </param>
        public InspectionDocumentModel(string filePath) :
            this(filePath, DocumentModelState.Default)
        {
        }

        /// <summary>
        ///   Constructs a new inspection document model based on the inspection result data read from the file in which it
        ///   is serialized.
        /// </summary>
        public InspectionDocumentModel(string filePath, DocumentModelState initialState)
        {
            InitStaticLoggers(null);

            // Get visuals from the inspection result or the image file

            MagnificationType? startingMag = null;
            var scratchView = false;

            CombinedInspectionResult.SerializationType serializationType = default(CombinedInspectionResult.SerializationType);
            // A null result means the PNG holds no combined inspection result, and the same path
            // is then read as document visuals instead. Serialization types not listed below leave
            // startingMag null.
            var inspectionResult = CombinedInspectionResult.LoadFromPngFile(filePath, ref serializationType);

            if (inspectionResult != null)
            {
                InitImages(inspectionResult);

                switch (serializationType)
                {
                    case CombinedInspectionResult.SerializationType.LowMagImageOnly:
                        startingMag = MagnificationType.Low;
                        break;

                    case CombinedInspectionResult.SerializationType.HighMagOnly:
                        startingMag = MagnificationType.High;
                        break;

                    case CombinedInspectionResult.SerializationType.HighMagAndScratch:
                        startingMag = MagnificationType.High;
                        scratchView = true;
                        break;

                }
                
            }
            else
            {
                var visuals = new FCProDocumentVisuals(filePath);
                InitImages(visuals);

                switch (visuals.Magnification)
                {
                    case DocumentMagType.Low:
                        startingMag = MagnificationType.Low;
                        break;

                    case DocumentMagType.High:
                        startingMag = MagnificationType.High;
                        break;

                    case DocumentMagType.Scratch:
                        startingMag = MagnificationType.High;
                        scratchView = true;
                        break;

                    case DocumentMagType.Undefined:
                        startingMag = null;
                        break;
                }
            }

            // The observable properties and commands are created here, so the file-derived values
            // below can only be written after this call. They replace the magnification and
            // scratch choice that came from initialState. The overlay choice from initialState is
            // kept.
            InitPropertiesAndCommands(initialState);

            // Set local properties after commands set up

            this._selectedMagnificationProp.Value = startingMag;
            // Magnification and scratch flag come from the file content. An unrecognised
            // serialization type or an undefined visual leaves magnification null, and the
            // undefined-magnification image is then shown.
            this._showScratchViewProp.Value = scratchView;

            // This needs to be done after setting the underlying properties
            OnMagnificationChanged();
        }

        /// <param name="inspectionResult">
        ///   The inspection result that is the source for this document's image data
        /// </param>
        /// <param name = "loggerFactory">
        ///   A logger instance for recording property and command activity, or null to use the value registered with
        ///   Unity 
        /// </param>
        public InspectionDocumentModel(CombinedInspectionResult inspectionResult, ILoggerFactory loggerFactory) :
            this(inspectionResult, loggerFactory, DocumentModelState.Default)
        {
        }

        /// <param name="inspectionResult">
        ///   The inspection result that is the source for this document's image data
        /// </param>
        /// <param name="loggerFactory">
        ///   A logger instance for recording property and command activity, or null to use the value registered with
        ///   Unity 
        /// </param>
        /// <param name="initialState">
        ///   The settings to initializes the various document view states.
        /// </param>
        public InspectionDocumentModel(CombinedInspectionResult inspectionResult, ILoggerFactory loggerFactory, DocumentModelState initialState)
        {
            // The inspection result must not be null, because InitImages dereferences it.
            // OnMagnificationChanged is called explicitly because constructing the properties with
            // initial values does not select an image.
            InitStaticLoggers(loggerFactory);
            InitImages(inspectionResult);
            InitPropertiesAndCommands(initialState);
            OnMagnificationChanged();
        }

        public InspectionDocumentModel(CombinedInspectionResult inspectionResult, ILoggerFactory loggerFactory, ISelections selectionSettings) :
            this(inspectionResult, loggerFactory, DocStateFromSettings(selectionSettings))
        {
            // The settings object is assigned only after the chained constructor has finished. The
            // initial property values and the first image selection are therefore not written
            // back, and only later changes are persisted. selectionSettings must not be null,
            // because DocStateFromSettings reads it before this point.
            this._selectionSettings = selectionSettings;
        }

        private static DocumentModelState DocStateFromSettings(ISelections settings)
        {
            // Argument order is magnification, overlays, then scratch view.
            return new DocumentModelState(settings.PreferredInspectedMag, settings.ShowOverlays, settings.ShowScratchView);
        }

        /// <summary>
        ///   Sets up logger instances for the various components of the document model, using the logger factory given
        ///   or the one registered with Unity if the instance that was passed is null.
        /// </summary>
        /// <param name="loggerFactory">
        ///   The logger factory instance to use in creating loggers, or null if an instance should be retrieved from
        ///   the global service locator instance
        /// </param>
        static void InitStaticLoggers(ILoggerFactory loggerFactory)
        {
            // Ensure only done once (or if no global service locator)
            if (Logger != null)
                return;

            // Won't have a logger factory if using parameterless constructor
            if (loggerFactory == null)
                try
                {
                    // ServiceLocator.Current throws when no locator has been set, for example
                    // outside the Unity bootstrapped application. Logging then falls back to a
                    // factory whose loggers do nothing.
                    loggerFactory = ServiceLocator.Current.GetInstance<ILoggerFactory>();
                }
                catch
                {
                    loggerFactory = new NullLoggerFactory();
                }

            // The loggers are static, so the factory passed to the first instance is used by every
            // later instance, and factories passed afterwards are ignored.
            Logger = loggerFactory.CreateLogger("InspectionDocumentModel");
            PropertyLogger = loggerFactory.CreateLogger("InspectionDocumentModel.ObservableProperty");
            CommandLogger = loggerFactory.CreateLogger("InspectionDocumentModel.Command");
        }

        #endregion // Construction / Destruction


        #region " Private Methods for Setting Up Instance "

        /// <summary>
        /// Set the internal member references to each of the images from the inspection result
        /// </summary>
        /// <param name="inspectionResult">
        ///   The source inspection result for this document model
        /// </param>
        private void InitImages(CombinedInspectionResult inspectionResult)
        {
            this._inspectionResult = inspectionResult;

            // 
            // Initialize the internal members from which we draw our images
            // and angle information

            if (this._inspectionResult.LowMagResult != null)
                this._lowMagImage = this._inspectionResult.LowMagResult.Image;

            if (this._inspectionResult.HighMagResult != null)
                this._highMagImage = this._inspectionResult.HighMagResult.Image;

            // The scratch view is taken even when there is no high-magnification result. This is
            // why HasHighMagImage also counts a scratch image.
            this._scratchViewImage = this._inspectionResult.HighMagScratchView;

            this.HasLowMagImage = this._lowMagImage != null;
            // A document with only a scratch image still reports high magnification as available.
            // Selecting high magnification then shows the scratch image.
            this.HasHighMagImage = this._highMagImage != null || this._scratchViewImage != null;
            this.HasScratchViewImage = this._scratchViewImage != null;
        }

        /// <summary>
        /// Set the internal member references to each of the images from the document visual storage
        /// </summary>
        /// <param name="visuals">
        ///   The FCProDocumentVisual object containing the image information
        /// </param>
        private void InitImages(FCProDocumentVisuals visuals)
        {
            //
            // Get the images that go with the PNG results file.
            // 

            this._lowMagImage = visuals.LowMagImage;
            this._highMagImage = visuals.HighMagImage;
            this._scratchViewImage = visuals.HighMagScratchImage;
            // Only this path fills the undefined-magnification image. For a
            // CombinedInspectionResult it stays null, so an unset magnification shows no image.
            this._undefinedMagImage = visuals.UndefinedMagImage;

            this.HasLowMagImage = this._lowMagImage != null;
            this.HasHighMagImage = this._highMagImage != null || this._scratchViewImage != null;
            this.HasScratchViewImage = this._scratchViewImage != null;

        }

        /// <summary>
        /// Initializes observable properties and command objects to a well-defined state.
        /// </summary>
        /// <paramref name="initialState">
        /// The imput document state to be constructed
        /// </paramref>
        private void InitPropertiesAndCommands(DocumentModelState initialState)
        {
            // Start with no mag until we see which ones are available
            MagnificationType? mag = null;

            // Start with low mag if available and requested
            if (initialState.Magnification == MagnificationType.Low && HasLowMagImage)
            {
                // Example: low is requested and present, so low is used. When low is requested but
                // absent and high exists, high is used. When only low exists, low is used whatever
                // was requested. When no image exists at all, mag stays null.
                mag = MagnificationType.Low;
            }

            // Otherwise prefer high mag or scratch view if doc has it
            else if (this.HasHighMagImage || this.HasScratchViewImage)
            {
                mag = MagnificationType.High;
            }

            // Otherwise use low mag
            else if (this.HasLowMagImage)
            {
                mag = MagnificationType.Low;
            }

            // Obtain the requested scratch view state and adjust as needed
            var scratchView = initialState.ShowScratchView;

            // Ignore scratch view if requested but not present
            if (initialState.ShowScratchView && !this.HasScratchViewImage)
            {
                scratchView = false;
            }

            // Obtain the requested overlay state and adjust as needed
            var overlays = initialState.ShowOverlays;

            // In low-mag case, if show overlays is on but there's no overlay, we need to disable
            // overlays; the ShowOverlay property is shared between the low-mag and high-mag images, 
            // so without this adjustment we could end up with the high-mag images overlaid but not
            // the low-mag image
            if (initialState.ShowOverlays)
            {
                // _lowMagImage is non-null whenever mag is low, because low is chosen only when
                // HasLowMagImage is true.
                if ((mag == MagnificationType.Low) && (this._lowMagImage.Overlay == null))
                {
                    overlays = false;
                }

                // And same thing for high-mag/scratch view case 
                else if (mag == MagnificationType.High)
                {
                    // scratchView can be true here only when a scratch image exists, because it
                    // was cleared above otherwise.
                    if ((scratchView || this._highMagImage == null) && this._scratchViewImage.Overlay == null)
                    {
                        overlays = false;
                    }
                    else if (this._highMagImage != null && this._highMagImage.Overlay == null)
                    {
                        overlays = false;
                    }
                }

                // And same thing for the undefined-mag case
                else if (this._undefinedMagImage != null && this._undefinedMagImage.Overlay == null)
                {
                    // Reached when no magnification could be chosen. Without an
                    // undefined-magnification image, the requested overlay state is kept as given.
                    overlays = false;
                }
            }

            // This has no magnification set, though we'll adjust after initial constructor call
            this._selectedMagnificationProp = new ObservableProperty<MagnificationType?>(this, "SelectedMagnification",
                                                                                         NotifyPropertyChanged, PropertyLogger, mag);

            this._setMagnificationCmd = new CATActionCommand<MagnificationType>(this, "SetMagnification", SetMagnificationImpl,
                                                                                CommandLogger);

            // Only available if there are both low- and high-magnification images present in the inspection
            // results.
            this._setMagnificationCmd.CanExecuteStrategy.BaseValue = this.HasLowMagImage && this.HasHighMagImage;

            this._toggleMagnificationCmd = new CATActionCommand(this, "ToggleMagnification", ToggleMagnificationImpl,
                                                                CommandLogger);

            // Only available if there are both low- and high-magnification images present in the inspection
            // results.
            this._toggleMagnificationCmd.CanExecuteStrategy.BaseValue = this.HasLowMagImage && this.HasHighMagImage;

            this._showOverlaysProp = new ObservableProperty<bool>(this, "ShowOverlays",
                                                                  NotifyPropertyChanged, PropertyLogger, overlays);

            this._setShowOverlaysCmd = new CATActionCommand<bool>(this, "SetShowOverlays", SetShowOverlaysImpl,
                                                                  CommandLogger);

            // Conditions for availability are configured separately here than is done in other cases
            // in the application; this is because the condition for this command depend on more than
            // just a single value, but the current factory method only supports a single
            // condition. By obtaining access to the strategy object directly, we can address this
            // without requiring a new factory method at the framework level, and though this approach
            // takes a few extra lines than would the factory method approach, the call itself reads
            // simply enough that readability is maintained at the call site.
            var showOverlaysCmdEval = new PropertyEvaluator<bool>
                                      {
                                          EvaluateFunction = () => SelectedImage != null && SelectedImage.Overlay != null
                                      };

            // SelectedImage is re-raised on every image switch, so overlay commands become
            // unavailable whenever the shown image has no overlay.
            showOverlaysCmdEval.AddPropertyTrigger(this, "SelectedImage");

            this._setShowOverlaysCmd.ConfigureCanExecuteStrategy(showOverlaysCmdEval);

            this._toggleShowOverlaysCmd = new CATActionCommand(this, "ToggleShowOverlays", ToggleShowOverlaysImpl,
                                                               CommandLogger);

            this._toggleShowOverlaysCmd.ConfigureCanExecuteStrategy(showOverlaysCmdEval);

            this._showScratchViewProp = new ObservableProperty<bool>(this, "ShowScratchView",
                                                                     NotifyPropertyChanged, PropertyLogger, scratchView);

            this._setShowScratchViewCmd = new CATActionCommand<bool>(this, "SetShowScratchView", SetShowScratchViewImpl,
                                                                     PropertyLogger);

            // Both images are required so that the toggle always has something to switch between.
            // With only a scratch image, scratch view is forced on and this stays false.
            var showScratchViewCmdEval = new PropertyEvaluator<bool>
                                         {
                                             EvaluateFunction = () => this.SelectedMagnification == MagnificationType.High && HasScratchViewImage && _highMagImage != null
                                         };

            // Scratch view availability is re-evaluated only when magnification changes, because
            // the images it depends on are fixed.
            showScratchViewCmdEval.AddPropertyTrigger(this, "SelectedMagnification");

            this._setShowScratchViewCmd.ConfigureCanExecuteStrategy(showScratchViewCmdEval);

            this._toggleShowScratchViewCmd = new CATActionCommand(this, "ToggleShowScratchView", ToggleShowScratchViewImpl,
                                                                  CommandLogger);

            this._toggleShowScratchViewCmd.ConfigureCanExecuteStrategy(showScratchViewCmdEval);

        }

        #endregion // Private Methods for Setting Up Instance


        #region " Properties "

        public bool HasLowMagImage { get; private set; }

        public bool HasHighMagImage { get; private set; }

        public bool HasScratchViewImage { get; private set; }

        /// <summary>
        ///   Gets the currently selected image
        /// </summary>
        /// <remarks>
        ///   This property is designed to support data-binding to whichever image is displayed to the user.
        /// </remarks>
        public FCProImageBase SelectedImage
        {
            get { return this._selectedImage; }
            private set
            {
                if (!ReferenceEquals(this._selectedImage, value))
                {
                    this._selectedImage = value;
                    NotifyPropertyChanged("SelectedImage");

                    // Any image that is not an FCProImage, including null, reports NaN quality.
                    // The focus region is left at the value from the last FCProImage.
                    if (_selectedImage is FCProImage)
                    {
                        // Quality is assigned before region, so the first NewFocusMetrics event
                        // can carry the new quality with the previous image's region. When both
                        // values change, two events are raised.
                        CurrentFocusQuality = ((FCProImage)_selectedImage).Metadata.FocusQuality;
                        CurrentFocusRegion = ((FCProImage)_selectedImage).Metadata.FocusRegion;
                    }
                    else
                        CurrentFocusQuality = double.NaN;
                }
            }
        }

        /// <summary>
        ///   Gets and sets the image currently selected by user in high- or low-magnification
        /// </summary>
        /// <remarks>
        ///   <para>
        ///     This property is observable and when it is set to a value that does not match its current value, the
        ///     SelectedMagnification event is raised. In addition, when the value is changed, the SelectedImage property is
        ///     automatically updated to the image of the new selected magnification. Nothing-type values are disallowed.
        ///   </para>
        /// </remarks>
        public MagnificationType? SelectedMagnification 
        { 
            get
            {
                return this._selectedMagnificationProp.Value;
            }

            set
            {
                //
                // Disallow clearing the magnification property
                if (!value.HasValue)
                    throw new ArgumentNullException("value");

                this._selectedMagnificationProp.Value = value;
            }
        }

        /// <summary>
        ///   Gets and sets whether overlays are displayed to the user on the current images
        /// </summary>
        public bool ShowOverlays 
        { 
            get
            {
                return this._showOverlaysProp.Value;
            }

            set
            {
                this._showOverlaysProp.Value = value;
            }
        }

        /// <summary>
        ///   Gets and sets whether scratch view is considered if the selected image is displayed to the user, if available
        /// </summary>
        public bool ShowScratchView
        {
            get
            {
                return this._showScratchViewProp.Value;
            }

            set
            {
                this._showScratchViewProp.Value = value;
            }
        }

        /// <summary>
        ///   Gets the original inspection result that is the source this instance's information 
        /// </summary>
        public CombinedInspectionResult SourceInspectionResult { get { return this._inspectionResult; } }

        #endregion // Properties


        #region " Commands "

        /// <summary>
        ///   Generic interface to the command that sets the selected magnification.
        /// </summary>
        /// <remarks>
        ///   <para>
        ///     The command is meant to be called by any UI objects that support Command-style binding such as Buttons,
        ///     GestureControls, and DragDropItems. To bind it to such an object, bind the object
        ///     to the Command property.
        ///   </para>
        /// </remarks>
        public ICATCommand<MagnificationType> SetMagnification { get { return this._setMagnificationCmd; } }

        public ICATCommand<bool> SetShowOverlays { get { return this._setShowOverlaysCmd; } }

        public ICATCommand<bool> SetShowScratchView { get { return this._setShowScratchViewCmd; } }

        public ICATCommand ToggleMagnification { get { return this._toggleMagnificationCmd; } }

        public ICATCommand ToggleShowOverlays { get { return this._toggleShowOverlaysCmd; } }

        public ICATCommand ToggleShowScratchView { get { return this._toggleShowScratchViewCmd; } }

        #region " Private Impl Methods "

        private void SetMagnificationImpl(MagnificationType mag)
        {
            this._selectedMagnificationProp.Value = mag;
        }

        /// <summary>
        /// Selects the image for the current magnification and scratch state. This method runs on
        /// every magnification or scratch-view change and once at the end of each constructor.
        /// </summary>
        private void OnMagnificationChanged()
        {
            // The problem here is that there are cases where high mag is displayed (including possibly scratch view) but
            // the selected magnification is low mag; in this case when the user selects show scratch view - which the
            // app will do by default if there is a scratch view image - the magnification is unexpectedly changed. The
            // flow in this situation is this: the inspection view requests show scratch view; the document model receives
            // the request and sets the show scratch view property; since the selected mag is low mag, that's where the
            // switch statement defers to; so this doesn't even set the low mag image, but this presumes that if high mag
            // is available, scratch view should be used, so OnMagnificationChanged sets the selected mag to high mag.
            // 
            // Initial fix is to just special-case the ShowScratchView case.

            switch (_selectedMagnificationProp.Value)
            {
                // ============= L O W - M A G ============= //
                case MagnificationType.Low:
                {
                    SelectedImage = this._lowMagImage;
                    break;
                }

                // ============= H I G H - M A G ============= //
                case MagnificationType.High:
                {
                    // Scratch view only applies for high-mag/defects. If there is no high-mag image, 
                    if (this._highMagImage == null && this._scratchViewImage != null)
                    {
                        // Setting this property raises its change callback, and
                        // NotifyPropertyChanged calls back into this method for ShowScratchView.
                        // The inner call selects the scratch image. When control returns here, the
                        // flag is already true, so the same image is assigned again, and the
                        // reference check in SelectedImage keeps that from notifying twice. The
                        // net effect is that a document holding only a scratch image always shows
                        // it at high magnification.
                        this._showScratchViewProp.Value = true; // side-effect causes recursion
                    }

                    if (this._showScratchViewProp.Value)
                    {
                        SelectedImage = this._scratchViewImage;
                    }
                    else
                    {
                        SelectedImage = this._highMagImage;
                    }
                    break;
                }

                // ============= O T H E R      V A L U E S   N O T      H A N D L E D ============= //
                default:
                {
                    // Covers a null magnification.
                    SelectedImage = this._undefinedMagImage;
                    break;
                }
            }
        }

        private void SetShowOverlaysImpl(bool show)
        {
            this._showOverlaysProp.Value = show;
        }

        private void ToggleMagnificationImpl()
        {
            // With no magnification there is nothing to switch between, so toggling does nothing.
            if (!this._selectedMagnificationProp.Value.HasValue)
                return;

            // Any value other than high, including low, switches to high.
            if (this._selectedMagnificationProp.Value == MagnificationType.High)
            {
                this.SetMagnification.ExecuteNow(MagnificationType.Low);
            }
            else
            {
                this.SetMagnification.ExecuteNow(MagnificationType.High);
            }
        }

        private void ToggleShowOverlaysImpl()
        {
            this._showOverlaysProp.Value = !(this._showOverlaysProp.Value);
        }

        private void SetShowScratchViewImpl(bool show)
        {
            this._showScratchViewProp.Value = show;
        }

        private void ToggleShowScratchViewImpl()
        {
            this._showScratchViewProp.Value = !(this._showScratchViewProp.Value);
        }

        #endregion // Private Impl Methods

        #endregion // Commands
        #region " IFocusMetricsSource "

        /// <summary>
        /// Occurs when a new set of focus metrics are available from the image.
        /// </summary>
        public event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

        ///<summary>
        ///Gets the current focus quality.
        ///</summary>
        public double CurrentFocusQuality
        {
            get
            {
                return _focusQuality;
            }
            private set
            {
                // NaN never equals itself, so assigning NaN while the value is already NaN still
                // counts as a change. It raises NewFocusMetrics and PropertyChanged again.
                if (_focusQuality != value)
                {
                    _focusQuality = value;

                    // The focus quality maximum is unknown here, so NaN is sent for it, consistent
                    // with CurrentFocusQualityMax.
                    if (NewFocusMetrics != null)
                        NewFocusMetrics(this, new FocusMetricsEventArgs(_focusQuality, double.NaN, _focusRegion));

                    NotifyPropertyChanged("CurrentFocusQuality");
                }
            }
        }

        /// <summary>
        /// Gets the region that the current <see cref="CurrentFocusQuality"/> metrics represent 
        /// </summary>
        public FocusRegion CurrentFocusRegion
        {
            get { return _focusRegion; }
            private set
            {
                if (_focusRegion != value)
                {
                    _focusRegion = value;

                    if (NewFocusMetrics != null)
                        NewFocusMetrics(this, new FocusMetricsEventArgs(_focusQuality, double.NaN, _focusRegion));

                    NotifyPropertyChanged("CurrentFocusRegion");
                }
            }
        }

        /// <summary>
        /// Gets the max possible value of <see cref="CurrentFocusQuality"/>; this value is always NaN, as the 
        /// max value changes depending on camera configuration.
        /// </summary>
        public double CurrentFocusQualityMax
        {
            get { return double.NaN; }
        }
        #endregion

        #region " Private Data "

        private FCProImageBase _selectedImage;

        private ObservableProperty<MagnificationType?> _selectedMagnificationProp;

        private ObservableProperty<bool> _showOverlaysProp;

        private ObservableProperty<bool> _showScratchViewProp;

        // 
        // This is the initial container variable for the data that provides
        // almost all of the capabilities of this component.
        //

        private CombinedInspectionResult _inspectionResult;

        // 
        // Actions
        //

        private CATActionCommand<MagnificationType> _setMagnificationCmd;

        private CATActionCommand<bool> _setShowOverlaysCmd;

        private CATActionCommand<bool> _setShowScratchViewCmd;

        private CATActionCommand _toggleMagnificationCmd;

        private CATActionCommand _toggleShowOverlaysCmd;

        private CATActionCommand _toggleShowScratchViewCmd;


        // 
        // Supporting Data:
        // These variables are internal to InspectionDocumentModel
        //

        // Undefined Mag + Low Mag
        private FCProImageBase _undefinedMagImage;
        private FCProImageBase _lowMagImage;
        
        // High Mag + Overlay
        private FCProImageBase _highMagImage;

        // High Mag [Scratch Overlay]
        private FCProImageBase _scratchViewImage;

        // Stores the current Focus Quality + Region
        private double _focusQuality;
        private FocusRegion _focusRegion;

        // This persists the selections if the doc model is created from a real set of settings that is auto-saved
        readonly ISelections _selectionSettings;

        #endregion // Private Data

        #region " INotifyPropertyChanged Interface Implementation "

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region "Logging"
        //
        // The logging subsystem is still provisionally limited in its hierarchical nature. We want log events to
        // identify their source as components of this document model, but the infrastructure doesn't support it.
        // To provide as best a support as is available now, we create the instances of ILogger that we can once
        // and store these in static members, such that they appear to emanate from within the component, but are
        // truly instances supported for all. Logging support is done in much the same way as it is done in the
        // other components in this library.

        private static Logging.ILogger Logger;
        /// <summary>
        /// These loggers are shared by all instances and are set once by InitStaticLoggers.
        /// </summary>
        private static Logging.ILogger PropertyLogger;
        private static Logging.ILogger CommandLogger;

        #endregion // Logging
    }
}
