using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace DirectFiber2Lib
{
	/// <summary>
	/// ICameraCreator Interface
	/// </summary>
	[ComImport]
	[Guid("2D64C7C0-D094-4559-BCC7-B9488F3BC485")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICameraCreator
	{
		// ICameraCreator methods
		/// <summary>
		/// ICameraCreator.Error method
		/// </summary>
		/// <param name="pVal">string</param>
		/// <returns>void</returns>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Error([MarshalAs(UnmanagedType.BStr)] ref  string pVal);
	}
}
