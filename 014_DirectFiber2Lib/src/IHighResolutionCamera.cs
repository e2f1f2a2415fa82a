using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace DirectFiber2Lib
{
	/// <summary>
	/// IHighResolutionCamera Interface
	/// </summary>
	[ComImport]
	[Guid("08047543-A032-470F-AC67-64464A00E7A2")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IHighResolutionCamera: ICamera
	{
		// IHighResolutionCamera methods
		/// <summary>
		/// IHighResolutionCamera.get_Name method
		/// </summary>
		/// <returns>string</returns>
		[DispId(0x60010000)]
		string Name{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		/// <summary>
		/// IHighResolutionCamera.get_Brightness method
		/// </summary>
		/// <returns>double</returns>
		[DispId(0x60010001)]
		double Brightness{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.get_Contrast method
		/// </summary>
		/// <returns>double</returns>
		[DispId(0x60010003)]
		double Contrast{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.get_Owner method
		/// </summary>
		/// <returns>int</returns>
		[DispId(0x60010005)]
		int Owner{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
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
		/// IHighResolutionCamera.get_SerialNumber method
		/// </summary>
		/// <returns>string</returns>
		[DispId(0x6001000F)]
		string SerialNumber{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		/// <summary>
		/// ICamera.Show method
		/// </summary>
		/// <param name="Owner">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Show(int Owner);
		/// <summary>
		/// IHighResolutionCamera.get_FrameSize method
		/// </summary>
		/// <returns>FrameSizeType</returns>
		[DispId(0x60020000)]
		DirectFiber2Lib.FrameSizeType FrameSize{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.get_UpperFrameSize method
		/// </summary>
		/// <returns>FrameSizeType</returns>
		[DispId(0x60020002)]
		DirectFiber2Lib.FrameSizeType UpperFrameSize{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
		/// <summary>
		/// IHighResolutionCamera.get_VirtualFrameSize method
		/// </summary>
		/// <returns>FrameSizeType</returns>
		[DispId(0x60020003)]
		DirectFiber2Lib.FrameSizeType VirtualFrameSize{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
		/// <summary>
		/// IHighResolutionCamera.FrameSizeToSize method
		/// </summary>
		/// <param name="FrameSize">FrameSizeType</param>
		/// <param name="XSize">int</param>
		/// <param name="YSize">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void FrameSizeToSize([In] DirectFiber2Lib.FrameSizeType FrameSize, ref  int XSize, ref  int YSize);
		/// <summary>
		/// IHighResolutionCamera.get_Zoom method
		/// </summary>
		/// <returns>ZoomType</returns>
		[DispId(0x60020005)]
		DirectFiber2Lib.ZoomType Zoom{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.get_UpperZoom method
		/// </summary>
		/// <returns>ZoomType</returns>
		[DispId(0x60020007)]
		DirectFiber2Lib.ZoomType UpperZoom{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
		/// <summary>
		/// IHighResolutionCamera.get_XCenterP method
		/// </summary>
		/// <returns>double</returns>
		[DispId(0x60020008)]
		double XCenterP{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.get_YCenterP method
		/// </summary>
		/// <returns>double</returns>
		[DispId(0x6002000A)]
		double YCenterP{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.get_XCenter method
		/// </summary>
		/// <returns>int</returns>
		[DispId(0x6002000C)]
		int XCenter{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.get_YCenter method
		/// </summary>
		/// <returns>int</returns>
		[DispId(0x6002000E)]
		int YCenter{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IHighResolutionCamera.PutCenter method
		/// </summary>
		/// <param name="XCenter">int</param>
		/// <param name="YCenter">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void PutCenter(int XCenter, int YCenter);
		/// <summary>
		/// IHighResolutionCamera.PutZoomAndCenter method
		/// </summary>
		/// <param name="eZoom">ZoomType</param>
		/// <param name="XCenter">int</param>
		/// <param name="YCenter">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void PutZoomAndCenter(DirectFiber2Lib.ZoomType eZoom, int XCenter, int YCenter);
		/// <summary>
		/// IHighResolutionCamera.PutFrameSizeAndZoom method
		/// </summary>
		/// <param name="eFrameSize">FrameSizeType</param>
		/// <param name="eZoom">ZoomType</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void PutFrameSizeAndZoom(DirectFiber2Lib.FrameSizeType eFrameSize, DirectFiber2Lib.ZoomType eZoom);
		/// <summary>
		/// IHighResolutionCamera.PutFrameSizeZoomAndCenter method
		/// </summary>
		/// <param name="eFrameSize">FrameSizeType</param>
		/// <param name="eZoom">ZoomType</param>
		/// <param name="XCenter">int</param>
		/// <param name="YCenter">int</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void PutFrameSizeZoomAndCenter(DirectFiber2Lib.FrameSizeType eFrameSize, DirectFiber2Lib.ZoomType eZoom, int XCenter, int YCenter);
		/// <summary>
		/// IHighResolutionCamera.WaitCameraRequestComplete method
		/// </summary>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void WaitCameraRequestComplete();
		/// <summary>
		/// IHighResolutionCamera.get_MessageDrain method
		/// </summary>
		/// <returns>int</returns>
		[DispId(0x60020015)]
		int MessageDrain{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
	}
}
