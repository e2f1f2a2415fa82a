using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace DirectFiber2Lib
{
	/// <summary>
	/// ICaptureButton Interface
	/// </summary>
	[ComImport]
	[Guid("0F476ECE-8C28-4A8C-92E3-A22B591B0A6C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICaptureButton
	{
		// ICaptureButton methods
		/// <summary>
		/// ICaptureButton.get_CaptureButtonDrain method
		/// </summary>
		/// <returns>int</returns>
		[DispId(0x60010000)]
		int CaptureButtonDrain{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
	}
}
