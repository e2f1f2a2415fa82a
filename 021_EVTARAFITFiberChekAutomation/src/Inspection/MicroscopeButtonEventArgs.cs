/*
 * Serializable payload for microscope body button presses. It derives from HandledEventArgs, so a
 * handler can set Handled.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	[Serializable]
	public class MicroscopeButtonEventArgs : HandledEventArgs
	{
		/// <summary>
		/// The two-argument form leaves MagnificationButtonPressed false.
		/// </summary>
		public MicroscopeButtonEventArgs( bool focusButton, bool captureButton ) : this( focusButton, captureButton, false ) {}
		public MicroscopeButtonEventArgs( bool focusButton, bool captureButton, bool magnificationButton )
		{
			this.FocusButtonPressed = focusButton;
			this.CaptureButtonPressed = captureButton;
			this.MagnificationButtonPressed = magnificationButton;
		}

		/// <summary>
		/// The setters are public, so handlers can change these flags after construction.
		/// </summary>
		public bool FocusButtonPressed { get; set; }
		public bool CaptureButtonPressed { get; set; }
		public bool MagnificationButtonPressed { get; set; }
	}
}
