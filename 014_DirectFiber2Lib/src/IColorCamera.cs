using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace DirectFiber2Lib
{
	/// <summary>
	/// IColorCamera Interface
	/// </summary>
	[ComImport]
	[Guid("1AC7F598-194B-4B92-945C-718518E69935")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IColorCamera: ICamera
	{
		// IColorCamera methods
		/// <summary>
		/// ICamera.SetAcquirePosition method
		/// </summary>
		/// <param name="DestX">int</param>
		/// <param name="DestY">int</param>
		/// <param name="DestWidth">int</param>
		/// <param name="DestHeight">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
		/// <summary>
		/// ICamera.GetAcquirePosition method
		/// </summary>
		/// <param name="DestX">int</param>
		/// <param name="DestY">int</param>
		/// <param name="DestWidth">int</param>
		/// <param name="DestHeight">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void GetAcquirePosition(ref  int DestX, ref  int DestY, ref  int DestWidth, ref  int DestHeight);
		/// <summary>
		/// ICamera.StartAcquire method
		/// </summary>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StartAcquire();
		/// <summary>
		/// ICamera.StopAcquire method
		/// </summary>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void StopAcquire();
		/// <summary>
		/// ICamera.Grab method
		/// </summary>
		/// <returns>object</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object Grab();
		/// <summary>
		/// ICamera.AdviseCameraEvents method
		/// </summary>
		/// <param name="CameraEvents">ICameraEvents</param>
		/// <returns>int</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		int AdviseCameraEvents([In, MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
		/// <summary>
		/// ICamera.UnadviseCameraEvents method
		/// </summary>
		/// <param name="Cookie">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void UnadviseCameraEvents(int Cookie);
		/// <summary>
		/// ICamera.Reset method
		/// </summary>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Reset();
		/// <summary>
		/// ICamera.Show method
		/// </summary>
		/// <param name="Owner">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Show(int Owner);
	}
}
