using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace DirectFiber2Lib
{
	/// <summary>
	/// IAdjustLED Interface
	/// </summary>
	[ComImport]
	[Guid("0C1D38CC-C09B-45B1-ACD4-121177701BA9")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAdjustLED
	{
		// IAdjustLED methods
		/// <summary>
		/// IAdjustLED.get_Rheostat method
		/// </summary>
		/// <returns>double</returns>
		[DispId(0x60010000)]
		double Rheostat{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		/// <summary>
		/// IAdjustLED.get_EEPROM method
		/// </summary>
		/// <returns>double</returns>
		[DispId(0x60010002)]
		double EEPROM{ [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }
		}
}
