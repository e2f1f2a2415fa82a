/*
 * A creatable COM class with a single Error call that replaces the caller's string through a BStr
 * ref parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace DirectFiber2Lib
{
	[ClassInterface((short) 0)]
	[Guid("0A47FE47-5CE8-4553-BFCE-E37B4986FB6D")]
	[TypeLibType((short) 2)]
	[ComImport]
	public class DirectFiber2CameraCreatorClass : ICameraCreator, DirectFiber2CameraCreator
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void Error([MarshalAs(UnmanagedType.BStr)] ref string pVal);
	}
}
