using System.Windows;

using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;


namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    #region IInspectionDocumentModel
    /// <summary>
    /// Represents a FiberChek inspection document. Allow selection of the source images and albums.
    /// </summary>
    public interface IInspectionDocumentModel
    {
        /// <summary>
        /// True if the document contains a low magnification image
        /// </summary>
        bool HasLowMagImage { get; }

        /// <summary>
        /// True if the document contains a high magnification image
        /// </summary>
        bool HasHighMagImage { get; }

        /// <summary>
        /// True if the document contains a scratch view image
        /// </summary>
        bool HasScratchViewImage { get; }

        /// <summary>
        /// Selected image
        /// </summary>
        FCProImageBase SelectedImage { get; }

        /// <summary>
        /// Whether defect overlays are drawn over the selected image.
        /// </summary>
        bool ShowOverlays { get; set; }
        /// <summary>
        /// Whether the scratch view image is shown in place of the normal one.
        /// </summary>
        bool ShowScratchView { get; set; }

        /// <summary>
        /// Selected magnification of the source image. Null when there is no source image for this document.
        /// </summary>
        MagnificationType? SelectedMagnification { get; set; }

        /// <summary>
        /// Gets the source inspection result
        /// </summary>
        CombinedInspectionResult SourceInspectionResult { get; }

        /// <summary>
        /// Parameterized setters for the settable properties above, so the UI can bind to commands.
        /// </summary>
        ICATCommand<MagnificationType> SetMagnification { get; }

        ICATCommand<bool> SetShowOverlays { get; }

        ICATCommand<bool> SetShowScratchView { get; }

        /// <summary>
        /// Toggle commands flip the current state and take no parameter.
        /// </summary>
        ICATCommand ToggleMagnification { get; }

        ICATCommand ToggleShowOverlays { get; }

        ICATCommand ToggleShowScratchView { get; }
    }
    #endregion // IInspectionDocumentModel
}
