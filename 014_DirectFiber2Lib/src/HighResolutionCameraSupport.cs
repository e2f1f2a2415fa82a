/*
 * Window message numbers for camera window and virtual frame-size notifications.
 */
namespace DirectFiber2Lib {
	public abstract class HighResolutionCameraSupport {
	public const int WM_APP_CAMERAWINDOWEVENT = 0x87C8;
	public const int WM_APP_CHANGEVIRTUALFRAMESIZE = 0x87C9;
	}
}
