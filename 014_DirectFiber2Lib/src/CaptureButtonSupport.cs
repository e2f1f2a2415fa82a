namespace DirectFiber2Lib {
	/// <summary>
	/// Holds the window message number for a capture-button press.
	/// </summary>
	public abstract class CaptureButtonSupport {
	/// <summary>
	/// Notification of button has been pushed.
	/// </summary>
	public const int WM_APP_CAPTUREBUTTON = 0x87A8;
	}
}
