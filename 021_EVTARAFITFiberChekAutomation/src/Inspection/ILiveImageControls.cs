/*
 * Live-image controls. Magnification and auto-centering follow the pattern of a read-only
 * observable value, a Set method and a CanSet flag. Focus motor moves, autofocus, chamfer focus,
 * panning and zooming are commands, each gated by an observable Can flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface ILiveImageControls : INotifyPropertyChanged
	{
		[ObservableProperty]
		Magnification? Magnification { get; }
		void SetMagnification( Magnification mag );
		[ObservableProperty]
		bool CanSetMagnification { get; }

		[ObservableProperty]
		bool? IsAutoCenterOn { get; }
		void SetIsAutoCenterOn( bool on );
		[ObservableProperty]
		bool CanSetIsAutoCenterOn { get; }

		void MoveFocusMotor( int steps );
		[ObservableProperty]
		bool CanMoveFocusMotor { get; }

		void RunAutoFocus();
		[ObservableProperty]
		bool CanRunAutoFocus { get; }

		void ChamferFocus();
		[ObservableProperty]
		bool CanChamferFocus { get; }

		/// <summary>
		/// These focus readings are not marked ObservableProperty, so they are polled rather than
		/// watched through PropertyChanged.
		/// </summary>
		FocusRegion CurrentFocusRegion { get; }
		double CurrentFocusQuality { get; }
		double CurrentFocusQualityMax { get; }

		/// <summary>
		/// Raised with FocusMotorEventArgs when autofocus starts or finishes or a manual step
		/// occurs.
		/// </summary>
		event EventHandler<FocusMotorEventArgs> FocusMotorEvent;

		void PanViewport( int deltaPixX, int deltaPixY );
		[ObservableProperty]
		bool CanPanViewport { get; }
		void ZoomIn( int pixX, int pixY );
		[ObservableProperty]
		bool CanZoomIn { get; }
		Size PannableImageSize { get; }
		Rectangle Viewport { get; }
	}
}
