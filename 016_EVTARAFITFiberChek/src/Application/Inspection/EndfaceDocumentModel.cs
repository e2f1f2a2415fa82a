using System;
using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{ 
    /// <summary>
    /// Document Model, WPF binding, for manipulating endface documents.
    /// </summary>
    public class EndfaceDocumentModel : IEndfaceDocumentModel, INotifyPropertyChanged, IFocusMetricsSource
    {
        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        private static ILogger Logger = LoggingService.GetLogger("EndfaceDocumentModel");

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        ///  NotifyPropertyChanged, calls property report handlers.
        /// </summary>
        /// <param name="propertyName">Property Name</param>
        protected void NotifyPropertyChanged(String propertyName)
        {
            // Listeners are told first. The internal handlers below then update dependent state,
            // which can raise further notifications in turn: Source, then CurrentFiberImage, then
            // Magnification, then SelectedImage.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            switch (propertyName)
            {
                case "SelectedImage":
                    OnSelectedImageChanged();
                    break;
                case "Magnification":
                    OnMagnificationChanged();
                   
                    // Only non-null choices are saved to settings. Null means there is no image
                    // and must not overwrite the saved preference.
                    if (_selectionSettings != null && Magnification != null)
                        _selectionSettings.PreferredInspectedMag = (MagnificationType)Magnification; 
                    // notice use of "(MT)Magnification" in order to get the value out of the nullable type. only set the value if not null 
                    break;
                case "ShowScratchView":
                    // Switching scratch view changes which high-mag image is shown, so the image
                    // selection is run again. This does not recurse: the preference was just set
                    // to the same value, so the setter called from there sees no change.
                    OnMagnificationChanged();
                   
                    if (_selectionSettings != null && ShowScratchView != null)
                        _selectionSettings.ShowScratchView = (bool)ShowScratchView;   //see comments above 
                    break;
                case "ShowOverlays":
                  
                    if (_selectionSettings != null && ShowOverlays != null)
                        _selectionSettings.ShowOverlays = (bool)ShowOverlays;   //see comments above 
                    break;
                case "Source":
                    OnSourceChanged();
                    break;
                case "CurrentFiberImage":
                    OnCurrentFiberImageChanged();
                    break;
               
            }
        }

        private bool _hasLowMagImage;
        private bool _hasHighMagImage;
        private bool _hasScratchViewImage;
        private MagnificationType? _magnification;
        private bool? _showOverlays;
        private bool? _showScratchView;

        // On first ever inspection, prefer high/overlay/scratch view
        private MagnificationType _magnification_Preferred;
        private bool _showOverlays_Preferred;
        private bool _showScratchView_Preferred;

        private FCProImageBase _selectedImage;

        private IEndfaceMeasurement _source;
        private IFiberImage _currentFiberImage;

        private CATActionCommand _toggleMagnificationCmd;
        private CATActionCommand _toggleShowOverlaysCmd;
        private CATActionCommand _toggleShowScratchViewCmd;


        /// <summary>
        /// Default Constructor
        /// </summary>
        public EndfaceDocumentModel()
        { 
            // Magnification can only be toggled when both a low-mag and a high-mag (or scratch)
            // image exist.
            _toggleMagnificationCmd = new CATActionCommand(this, "ToggleMagnification", ToggleMagnificationImpl);
            var cae = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => HasLowMagImage && HasHighMagImage
            };
            cae.AddPropertyTrigger(this, "HasLowMagImage");
            cae.AddPropertyTrigger(this, "HasHighMagImage");
            _toggleMagnificationCmd.ConfigureCanExecuteStrategy(cae);

            _toggleShowOverlaysCmd = new CATActionCommand(this, "ToggleShowOverlays", ToggleShowOverlaysImpl);
            cae = new PropertyEvaluator<bool>()
            {
                EvaluateFunction = () => SelectedImage != null && SelectedImage.Overlay != null
            };
            cae.AddPropertyTrigger(this, "SelectedImage");
            _toggleShowOverlaysCmd.ConfigureCanExecuteStrategy(cae);

            _toggleShowScratchViewCmd = new CATActionCommand(this, "ToggleShowScratchView", ToggleShowScratchViewImpl);
            cae = new PropertyEvaluator<bool>()
            {
                    EvaluateFunction = () => Magnification == MagnificationType.High && HasScratchViewImage
            };
            cae.AddPropertyTrigger(this, "Magnification");
            cae.AddPropertyTrigger(this, "HasScratchViewImage");
            _toggleShowScratchViewCmd.ConfigureCanExecuteStrategy(cae);

            // Defaults for a first inspection. Settings or the file type may replace them before
            // the source is assigned.
            _magnification_Preferred = MagnificationType.High;
            _showOverlays_Preferred = true;
            _showScratchView_Preferred = false;
        }

        private ISelections _selectionSettings;
        
        public EndfaceDocumentModel(IEndfaceMeasurement source, ISelections selectionSettings)
            : this()
        {
            _selectionSettings = selectionSettings;
            if(_selectionSettings != null)
            {
                _magnification_Preferred = _selectionSettings.PreferredInspectedMag;
                _showOverlays_Preferred = _selectionSettings.ShowOverlays;
                _showScratchView_Preferred = _selectionSettings.ShowScratchView;
            }
            // Assigned last because it cascades into OnCurrentFiberImageChanged, which reads the
            // preferences loaded above.
            Source = source;
        }

        public EndfaceDocumentModel(String filePath)
            : this()
        {
            CombinedInspectionResult inspectionResult = null;
            // Filled in by LoadFromPngFile through ref. Legacy is only the starting value.
            CombinedInspectionResult.SerializationType serializationType = CombinedInspectionResult.SerializationType.Legacy;
            inspectionResult = CombinedInspectionResult.LoadFromPngFile(filePath, ref serializationType);

            if (inspectionResult != null)
            {
                switch (serializationType)
                {
                    // The preferred magnification only matters when the file holds both
                    // magnifications.
                    case CombinedInspectionResult.SerializationType.Legacy:
                        // A legacy file with either 5x or 10x in it.
                        _magnification_Preferred = MagnificationType.Low;
                        break;
                    case CombinedInspectionResult.SerializationType.DigiCore:
                        _magnification_Preferred = MagnificationType.High;
                        break;
                    case CombinedInspectionResult.SerializationType.DigiCoreScratchView:
                        _magnification_Preferred = MagnificationType.High;
                        _showScratchView_Preferred = true;
                        break;
                }

                Source = new FiberInspection(inspectionResult);
            }
            else
            {
                // Maybe this is a basic image from which we cannot unpack the rest of the inspection data.
                try
                {
                    // Fallback for a plain image file. If this throws, the error is swallowed and
                    // Source stays null, so the model shows nothing.
                    var image = GraphicsEngine.Current.FromFile(filePath);

                    // Wrap the image up in measurement-level aggregates. Not so important since we don't
                    // track the display of original images separately from IFiberInspections.
                    Source = new FiberImage(new FCProImage(image));
                }
                catch (Exception)
                {
                    // File must not be an image.
                }
            }
        }

        protected virtual void OnSourceChanged()
        {
            // A source that is not an IFiberImage gives null here, which clears every image and
            // state.
            CurrentFiberImage = Source as IFiberImage;
        }

        /// <summary>
        /// OnCurrentFiberImageChanged
        /// </summary>
        protected virtual void OnCurrentFiberImageChanged()
        {
            // The image fields are replaced before Magnification is set, so OnMagnificationChanged
            // picks from the new images.
            if (_currentFiberImage != null)
            {
                _lowMagImage = _currentFiberImage.LowMagImage;
                _highMagImage = _currentFiberImage.HighMagImage;
                _undefinedMagImage = _currentFiberImage.UnknownImage;

                var scratchInspection = _currentFiberImage as IFiberInspection;
                if (scratchInspection != null)
                {
                    _scratchViewImage = scratchInspection.HighMagScratchImage;
                }
                else
                {
                    _scratchViewImage = null;
                }

                HasLowMagImage = (_lowMagImage != null);
                // High is available with only a scratch image. In that case OnMagnificationChanged
                // forces scratch view on.
                HasHighMagImage = (_highMagImage != null || _scratchViewImage !=null);
                HasScratchViewImage = _scratchViewImage != null;

                MagnificationType? prevMag = _magnification;
                // A single-magnification image sets its own magnification. Through
                // SetMagnification this also becomes the preference saved to settings.
                switch (_currentFiberImage.MagType)
                {
                    case FiberImageMag.Mag10X:
                        Magnification = MagnificationType.High;
                        break;
                    case FiberImageMag.Mag5X:
                        Magnification = MagnificationType.Low;
                        break;
                    case FiberImageMag.MagBoth:
                        Magnification = _magnification_Preferred;
                        break;
                    default:
                        // The public setter rejects null, so the private setter is used.
                        SetMagnification(null);
                        break;
                }

                // When the magnification is unchanged no notification fires, so the new images
                // would never be selected. The handler is called directly instead.
                if (prevMag == _magnification) // i.e. Did OnMagnificationChanged NOT run because value is the same?
                {
                    OnMagnificationChanged();
                }

                // Runs after SelectedImage is chosen, so the overlay check sees the new image.
                if (SelectedImage != null && SelectedImage.Overlay != null)
                {
                    ShowOverlays = _showOverlays_Preferred;
                }
            }
            else
            {
                _undefinedMagImage = null;
                _lowMagImage = _highMagImage = _scratchViewImage = null;
                // If SelectedImage was already null, this raises no notification. The three
                // explicit clears below are therefore still needed.
                SelectedImage = null;
                SetMagnification(null);
                SetShowOverlays(null);
                SetShowScratchView(null);
            }
        }

        /// <summary>
        /// HasLowMagImage. whether or not the image is low mag
        /// </summary>
        public bool HasLowMagImage
        {
            get { return _hasLowMagImage; }
            private set
            {
                if (_hasLowMagImage != value)
                {
                    _hasLowMagImage = value;
                    NotifyPropertyChanged("HasLowMagImage");
                }
            }
        }

        /// <summary>
        /// Has Higmag image. whether or not image is high mag. 
        /// </summary>
        public bool HasHighMagImage
        {
            get { return _hasHighMagImage; }
            private set
            {
                if (_hasHighMagImage != value)
                {
                    _hasHighMagImage = value;
                    NotifyPropertyChanged("HasHighMagImage");
                }
            }
        }

        /// <summary>
        /// Whether or not an image has a ScrachView
        /// </summary>
        public bool HasScratchViewImage
        {
            get { return _hasScratchViewImage; }
            private set
            {
                if (_hasScratchViewImage != value)
                {
                    _hasScratchViewImage = value;
                    NotifyPropertyChanged("HasScratchViewImage");
                }
            }
        }

        /// <summary>
        /// Geti the SelectedImage. This gets set when the magnification is set
        /// </summary>
        public FCProImageBase SelectedImage
        {
            get { return _selectedImage; }
            private set
            {
                if (_selectedImage != value)
                {
                    _selectedImage = value;
                    NotifyPropertyChanged("SelectedImage");
                }
            }
        }

        /// <summary>
        /// How the images is decided to be Low or High Mag
        /// </summary>
        public MagnificationType? Magnification
        {
            get { return _magnification; }
            set
            {
                // Null is reserved for "no image" and can only be set through the private Set
                // methods. UI bindings may only pick a real value.
                if (value == null)
                    throw new ArgumentNullException("value");
                SetMagnification(value);
            }
        }

        private void SetMagnification(MagnificationType? value)
        {
            if (_magnification != value)
            {
                _magnification = value;
                if (_magnification != null)
                {
                    // Every non-null value becomes the preference carried to the next image this
                    // model shows.
                    _magnification_Preferred = (MagnificationType)_magnification;
                }
                NotifyPropertyChanged("Magnification");
            }
        }

        /// <summary>
        /// Whether or not to Show the Overlays. Sets the prefered overlay. 
        /// ShowOverlay is setup to get and set differently 
        /// SetOverlay sets the _overlay_Prefferd and notifies the overlay property changed 
        /// </summary>
        public bool? ShowOverlays
        {
            get { return _showOverlays; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                SetShowOverlays(value);
            }
        }

        private void SetShowOverlays(bool? value)
        {
            if (_showOverlays != value)
            {
                _showOverlays = value;
                if (_showOverlays != null)
                {
                    // Same preference rule as SetMagnification.
                    _showOverlays_Preferred = (bool)_showOverlays;
                }
                NotifyPropertyChanged("ShowOverlays");
            }
        }

        /// <summary>
        /// Whether or not to show the ScrachView
        /// ShowScratchView gets and sets the ShowScratchView
        /// SetShowScratchView sets the _showScrtachView_Preferred and notifies the PropertyChanged Handler
        /// </summary>
        public bool? ShowScratchView
        {
            get { return _showScratchView; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                SetShowScratchView(value);
            }
        }

        private void SetShowScratchView(bool? value)
        {
            if (_showScratchView != value)
            {
                _showScratchView = value;
                if (_showScratchView != null)
                {
                    // Same preference rule as SetMagnification.
                    _showScratchView_Preferred = (bool)_showScratchView;
                }
                NotifyPropertyChanged("ShowScratchView");
            }
        }

        /// <summary>
        ///  Command binding for toggling the magnification. 
        /// </summary>
        public ICATCommand ToggleMagnification
        {
            get { return _toggleMagnificationCmd; }
        }

        /// <summary>
        /// ICATCommand ToggleShowOverlays
        /// </summary>
        public ICATCommand ToggleShowOverlays
        {
            get { return _toggleShowOverlaysCmd; }
        }

        /// <summary>
        /// ICATCommand ToggleShowScratchView
        /// </summary>
        public ICATCommand ToggleShowScratchView
        {
            get { return _toggleShowScratchViewCmd; }
        }

        public IEndfaceMeasurement Source
        {
            get
            {
                return _source;
            }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    NotifyPropertyChanged("Source");
                }
            }
        }

        /// <summary>
        /// Gets the Fiber Image. Sets the FiberImage and Notifies the Current FiberImage Change Handler
        /// </summary>
        public IFiberImage CurrentFiberImage
        {
            get { return _currentFiberImage; }
            protected set
            {
                if (_currentFiberImage != value)
                {
                    _currentFiberImage = value;
                    NotifyPropertyChanged("CurrentFiberImage");
                }
            }
        }

        #region IFocusMetricsSource Members

        /// <summary>
        /// NewFocusMetrics Event Handler
        /// </summary>
        public event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

        private double _focusQuality;

        /// <summary>
        /// Get how focused the image is. Set the _focusQuality as value, notify the NewFocus metrics if it cant be null. Then Notify that the CurrentFocusQuality Has Changed
        /// </summary>
        public double CurrentFocusQuality
        {
            get { return _focusQuality; }
            private set
            {
                // NaN never equals NaN, so setting NaN again when the value is already NaN still
                // raises both events.
                if (_focusQuality != value)
                {
                    _focusQuality = value;
                    if (NewFocusMetrics != null)
                    {
                        // The maximum is reported as NaN, matching CurrentFocusQualityMax.
                        // OnSelectedImageChanged sets quality and then region, so the first event
                        // carries the new quality with the previous region.
                        NewFocusMetrics(this, new FocusMetricsEventArgs(
                            _focusQuality, double.NaN, _focusRegion));
                    }
                    NotifyPropertyChanged("CurrentFocusQuality");
                }
            }
        }

        private FocusRegion _focusRegion;

        /// <summary>
        /// Gets the current focus region. sets the Focus region and notifies that the newFocusMetrics is not null then notifies the address change 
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
                    {
                        NewFocusMetrics(this, new FocusMetricsEventArgs(
                            _focusQuality, double.NaN, _focusRegion));
                    }
                    NotifyPropertyChanged("CurrentFocusRegion");
                }
            }
        }

        /// <summary>
        /// Gets the Max focus. Currently always returns NaN.
        /// </summary>
        public double CurrentFocusQualityMax
        {
            get { return double.NaN; }
        }

        #endregion

        #region Implementations

        /// <summary>
        /// Toggles the Maginification based on what the Magnification currently is. Sets to low or High Mag. 
        /// </summary>
        private void ToggleMagnificationImpl()
        {
            // Does nothing when there is no image. The can-execute rule already requires both
            // magnifications.
            if (_magnification != null)
            {
                if (_magnification == MagnificationType.High)
                {
                    this.Magnification = MagnificationType.Low;
                }
                else
                {
                    this.Magnification = MagnificationType.High;
                }
            }
        }

        /// <summary>
        /// Toggles the ShowOverlay to the predefined ShowOverlay if there is a Preferred ShowOverLay
        /// </summary>
        private void ToggleShowOverlaysImpl()
        {
            if (_showOverlays != null)
            {
                this.ShowOverlays = !_showOverlays.Value;
            }
        }

        /// <summary>
        /// Toggles the Show Scratch View
        /// </summary>
        private void ToggleShowScratchViewImpl()
        {
            if (_showScratchView != null)
            {
                this.ShowScratchView = !_showScratchView.Value;
            }
        }

        /// <summary>
        /// Method is called when the Measurement causes a images to be selectd on the Edfacecanvas. The Image Can be focused by
        /// using the scratch view.
        /// </summary>
        private void OnSelectedImageChanged()
        {
            if (SelectedImage == null)
            {
                SetMagnification(null);
                SetShowOverlays(null);
                SetShowScratchView(null);
            }
            else
            {
                if (SelectedImage.Overlay != null)
                {
                    // Only filled in when unset, so an existing overlay choice stays in place when
                    // the image changes.
                    if (ShowOverlays == null)
                        ShowOverlays = _showOverlays_Preferred;
                }

                // Focus data comes only from FCProImage metadata. Other image types report NaN and
                // Undefined.
                FCProImage image = _selectedImage as FCProImage;
                if (image != null && image.Metadata != null)
                {
                    CurrentFocusQuality = image.Metadata.FocusQuality;
                    CurrentFocusRegion = image.Metadata.FocusRegion;
                }
                else
                {
                    CurrentFocusQuality = double.NaN;
                    CurrentFocusRegion = FocusRegion.Undefined;
                }
            }
        }
        /// <summary>
        /// Method is called when the Measurement causes a MagnificationChange on the Edfacecanvas. 
        /// </summary>
        private void OnMagnificationChanged()
        {
            if (_magnification != null)
            {
                switch ((MagnificationType)_magnification)
                {
                    case MagnificationType.Low:
                        SelectedImage = _lowMagImage;
                        // Scratch view has no meaning at low magnification. Null also keeps the
                        // scratch toggle's own rule false.
                        SetShowScratchView(null); // not on Low
                        break;
                    case MagnificationType.High:
                        if (_scratchViewImage != null)
                        {
                            if (_highMagImage == null)
                            {
                                // This also makes true the preference and the saved setting.
                                ShowScratchView = true; // we have no choice on High
                            }
                            else
                            {
                                ShowScratchView = _showScratchView_Preferred;
                            }
                        }
                        else
                        {
                            SetShowScratchView(null);
                        }
                        // With no scratch image, ShowScratchView is cleared to null, which selects
                        // the high-mag image.
                        if (ShowScratchView == true)
                        {
                            SelectedImage = _scratchViewImage;
                        }
                        else
                        {
                            SelectedImage = _highMagImage;
                        }
                        break;
                    default:
                        // Neither Low nor High: the image of unknown magnification is shown.
                        SelectedImage = _undefinedMagImage;
                        SetShowScratchView(null);
                        break;
                }
            }
            else
            {
                SelectedImage = _undefinedMagImage;
                SetShowScratchView(null);
            }
        }

        private FCProImageBase _lowMagImage;
        private FCProImageBase _highMagImage;
        private FCProImageBase _undefinedMagImage;
        private FCProImageBase _scratchViewImage;

        #endregion
    }
}; //end namespace
