using System;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    using EVTARA.FIT.Applications.Commanding;
    using EVTARA.FIT.FiberChek.Graphix;
    using EVTARA.FIT.FiberChek.Inspection;
    using EVTARA.FIT.FiberChek.Microscopes;

    /// <summary>
    ///   An implementation of IInspectionResultDocument for use in place of a concrete source that doesn't provide any
    ///   data.
    /// </summary>
    internal class NullInspectionDocumentModel : IInspectionDocumentModel, IFocusMetricsSource
    {
        #region " Construction "

        public NullInspectionDocumentModel()
        {
            // Each command is created once, so the same do-nothing instance is returned on every
            // read.
            this.SetMagnification = new NullCATCommand<MagnificationType>();
            
            this.SetShowOverlays = new NullCATCommand<bool>();

            this.SetShowScratchView = new NullCATCommand<bool>();

            this.ToggleMagnification = new NullCATCommand();
            
            this.ToggleShowOverlays = new NullCATCommand();

            this.ToggleShowScratchView = new NullCATCommand();
        }

        #endregion // Construction

        #region " Properties "

        /// <summary>
        /// Reports no images, so bound views have nothing to switch between.
        /// </summary>
        public bool HasLowMagImage { get { return false; } }

        public bool HasHighMagImage { get { return false; } }

        public bool HasScratchViewImage { get { return false; } }

        /// <summary>
        ///   Returns the null image
        /// </summary>
        public FCProImageBase SelectedImage { get { return null; } }

        /// <summary>
        ///   Gets and sets the currently selected inspection result magnification level
        /// </summary>
        public MagnificationType? SelectedMagnification { get; set; }

        /// <summary>
        /// This setting(hasn't got any meaning) for NullInspectionDocument
        /// </summary>
        public bool ShowOverlays
        {
            // The values are stored but raise no change notification and affect nothing else.
            get;
            set;
        }

        public bool ShowScratchView
        {
            get;
            set;
        }

        /// <summary>
        ///   Returns the null inspection result
        /// </summary>
        public CombinedInspectionResult SourceInspectionResult { get { return null; } }

        #endregion // Properties

        #region " Commands "

        /// <summary>
        ///   Returns a command that does nothing
        /// </summary>
        public ICATCommand<MagnificationType> SetMagnification { get; private set; }

        /// <summary>
        ///   Returns a command that does nothing
        /// </summary>
        public ICATCommand<bool> SetShowOverlays { get; private set; }

        public ICATCommand<bool> SetShowScratchView { get; private set; }

        /// <summary>
        ///   Returns a command that does nothing
        /// </summary>
        public ICATCommand ToggleMagnification { get; private set; }

        public ICATCommand ToggleShowOverlays { get; private set; }

        public ICATCommand ToggleShowScratchView { get; private set; }

        #endregion // Commands

        #region " IFocusMetricsSource "

        /// <summary>
        /// Occurs when a new set of focus metrics are available from the image. For 
        /// this class, this event is never fired.
        /// </summary>
        public event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

        ///<summary>
        ///Gets the current focus quality.
        ///</summary>
        public double CurrentFocusQuality
        {
            // Zero is returned here, whereas the real model reports NaN when no focus metrics are
            // available.
            get { return 0; }
        }

        /// <summary>
        /// Gets the current max focus quality.
        /// </summary>
        public double CurrentFocusQualityMax
        {
            // Zero is returned rather than the NaN that the real model always reports.
            get { return 0; }
        }

        /// <summary>
        /// Gets the region that the current <see cref="CurrentFocusQuality"/> metrics represent 
        /// </summary>
        public FocusRegion CurrentFocusRegion
        {
            // The whole image is reported as the focus region because there is no image to narrow
            // it to.
            get { return FocusRegion.WholeImage; }
        }
        #endregion
    }
}
