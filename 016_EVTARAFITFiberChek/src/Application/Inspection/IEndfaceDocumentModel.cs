/*
 * Exposes an endface measurement for display. It reports which magnification images exist and
 * which image is selected, and it holds nullable display preferences with matching toggle
 * commands. Source holds the measurement and CurrentFiberImage the fiber image in view, while
 * change notification keeps bound views current.
 */
using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using System.ComponentModel;
using System.Xml.Serialization;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public interface IEndfaceDocumentModel : INotifyPropertyChanged, IFocusMetricsSource
    {
        //Current image
        bool HasLowMagImage { get; }
        bool HasHighMagImage { get; }
        bool HasScratchViewImage { get; }
        FCProImageBase SelectedImage { get; }


        //Display preferences
        Nullable<MagnificationType> Magnification { get; set; }
        /// <summary>
        /// Nullable preferences allow a no-value state that is distinct from both true and false.
        /// </summary>
        Nullable<bool> ShowOverlays { get; set; }
        Nullable<bool> ShowScratchView { get; set; }

        ICATCommand ToggleMagnification { get; }
        ICATCommand ToggleShowOverlays { get; }
        ICATCommand ToggleShowScratchView { get; }

        IEndfaceMeasurement Source { get; }

        IFiberImage CurrentFiberImage { get; }
    }
}
