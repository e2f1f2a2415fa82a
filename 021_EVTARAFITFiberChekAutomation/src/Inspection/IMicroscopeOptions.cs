/*
 * Observable microscope settings: the capture button behavior, the defect search outside zones,
 * and a centration test switch with horizontal and vertical limits. Two of the properties are kept
 * only for compatibility and are marked obsolete.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IMicroscopeOptions : INotifyPropertyChanged
	{
		[ObservableProperty]
		CaptureButtonBehavior CaptureButtonBehavior { get; set; }

		[ObservableProperty]
		bool P5kiFindDefectsOutsideZones { get; set; }

		[ObservableProperty, Obsolete( "This property is a no-op, and is no longer supported as of FiberChekPRO version 2.2." )]
		bool AutoFocusOnInsertFiber { get; set; }

		[ObservableProperty, Obsolete( "This property is a no-op, and is no longer supported as of FiberChekPRO version 2.2." )]
		bool TestOnAutoFocus { get; set; }

		[ObservableProperty]
		double HorizontalCentrationLimit { get; set; }
		[ObservableProperty]
		double VerticalCentrationLimit { get; set; }

		[ObservableProperty]
		bool EnableCentrationTest { get; set; }
	}
}
