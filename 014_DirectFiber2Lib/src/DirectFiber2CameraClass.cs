/*
 * A creatable COM class whose calls the runtime forwards to the native object activated from this
 * Guid. It implements IColorCamera, which extends ICamera and redeclares the same members, so the
 * calls and events match the black-and-white classes. Only the interface list and the Guid differ.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DirectFiber2Lib;

namespace DirectFiber2Lib
{
	/// <summary>
	/// Source interface names in the string are ended by the double null.
	/// </summary>
	[ClassInterface((short) 0)]
	[ComSourceInterfaces("DirectFiber2Lib.ICameraEvents\0\0")]
	[Guid("05061E50-DBBA-421F-913E-1745727E47F2")]
	[TypeLibType((short) 2)]
	[ComImport]
	public class DirectFiber2CameraClass : IColorCamera, DirectFiber2Camera, ICameraEvents_Event
	{
		/// <summary>
		/// Handlers attach through ICameraEvents_Event, which advises one sink per handler on the
		/// camera's connection point.
		/// </summary>
		public virtual extern event ICameraEvents_OnReceiveImageEventHandler OnReceiveImage;

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void StartAcquire();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void StopAcquire();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		public virtual extern object Grab();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern int AdviseCameraEvents([In, MarshalAs(UnmanagedType.Interface)] ICameraEvents CameraEvents);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void UnadviseCameraEvents(int Cookie);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void Reset();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		public virtual extern void Show(int Owner);
	}
}
