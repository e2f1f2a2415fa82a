using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace DirectFiber2Lib
{
	/// <summary>
	/// ICameraEvents Interface
	/// </summary>
	[ComImport]
	[Guid("941E572D-C9DC-4D07-9602-D05617153F31")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICameraEvents
	{
		// ICameraEvents methods
		/// <summary>
		/// ICameraEvents.OnReceiveImage method
		/// </summary>
		/// <param name="Image">object</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void OnReceiveImage([MarshalAs(UnmanagedType.IUnknown)] object Image);
	}

	/// <summary>
	/// Delegate ICameraEvents_OnReceiveImageEventHandler 
	/// </summary>
	[ComVisible(false)]
	public delegate void ICameraEvents_OnReceiveImageEventHandler([MarshalAs(UnmanagedType.IUnknown)] object Image);
}
