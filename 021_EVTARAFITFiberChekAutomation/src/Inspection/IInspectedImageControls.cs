/*
 * Controls for the inspected image. Magnification, overlays and scratch view each come as an
 * observable read-only property, a Set method, and an observable CanSet flag that reports whether
 * the setter is available. Magnification is nullable. The Has flags report which images exist, and
 * ImageFocusQuality gives a focus figure for the image.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IInspectedImageControls : INotifyPropertyChanged
	{

		[ObservableProperty]
		Magnification? Magnification { get; }
		void SetMagnification( Magnification mag );
		[ObservableProperty]
		bool CanSetMagnification { get; }

		[ObservableProperty]
		bool ShowOverlays { get; }
		void SetShowOverlays( bool show );
		[ObservableProperty]
		bool CanSetShowOverlays { get; }

		[ObservableProperty]
		bool ShowScratchView { get; }
		void SetShowScratchView( bool show );
		[ObservableProperty]
		bool CanSetShowScratchView { get; }

		[ObservableProperty]
		bool HasHighMagImage { get; }
		[ObservableProperty]
		bool HasLowMagImage { get; }
		[ObservableProperty]
		bool HasScratchViewImage { get; }

		[ObservableProperty]
		double ImageFocusQuality { get; }
	}
}
