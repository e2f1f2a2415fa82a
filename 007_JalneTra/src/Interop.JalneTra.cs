/*
 * Lets .NET code call two native COM interfaces through early-bound vtable calls; no member has a
 * managed body. IInspectionResultAux extends IInspectionResult and redeclares its two methods
 * where they sit in its own vtable. It adds read-only values, four read-write properties and a
 * group of overlay methods. The runtime matches a native object to each interface by its Guid
 * attribute and routes each call by slot position after the IUnknown entries. So the order of
 * declarations, not names or DispIds, decides which native entry runs.
 */
namespace JalneTra
{

	/// <summary>
	/// ComImport with InterfaceIsIUnknown makes this interface derive straight from IUnknown with
	/// no IDispatch slots, so the members below fill the vtable from slot 3 in written order.
	/// Casting a COM object to this type runs a QueryInterface for the GUID and throws
	/// InvalidCastException if the object does not support it.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport()]
	[global::System.Runtime.InteropServices.Guid("4A7726BE-DEF6-494C-95A3-B712F2EE5EBB")]
	[global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInspectionResult
	{
		/// <summary>
		/// InternalCall has the runtime supply the body, which forwards to the native slot. The
		/// returned interface pointer is wrapped in a runtime callable wrapper typed as Scratch,
		/// and Index reaches native code without any managed range check.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		Scratch get_Scratch(int Index);

		/// <summary>
		/// The native side returns a BSTR, which the marshaler copies into a managed string and
		/// then frees; Locale is handed over unchanged as a 32-bit integer.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
		string get_XMLSummary(int Locale);
	}

	/// <summary>
	/// A ComImport interface does not pick up its base interface's vtable layout, so each base
	/// member callable through this type is redeclared with new at its native position. Deleting or
	/// reordering any declaration here shifts every later slot and sends calls to the wrong native
	/// method.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport()]
	[global::System.Runtime.InteropServices.Guid("32BD0205-5148-4A88-8DDC-30FBC22A8AE8")]
	[global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInspectionResultAux : IInspectionResult
	{
		/// <summary>
		/// DispId values are dispatch identifiers only; on an IUnknown-only interface they do not
		/// choose the slot, which comes from declaration order alone.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610678272)]
		int ParticleCount
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// IndexerName makes the accessor compile as get_Particle(int), so metadata calls the
		/// indexer Particle while C# callers write result[i]. Each read is a separate native call
		/// that returns a wrapped Particle.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610678273)]
		[global::System.Runtime.CompilerServices.IndexerName("Particle")]
		Particle this[int Index]
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678274)]
		int ScratchCount
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// Redeclared base method whose slot is fixed by sitting between ScratchCount and
		/// XGlassPix; the DispIds on either side skip 1610678275 at this point.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		new Scratch get_Scratch(int Index);

		[global::System.Runtime.InteropServices.DispId(1610678276)]
		double XGlassPix
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678277)]
		double YGlassPix
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678278)]
		double XHolePix
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678279)]
		double YHolePix
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678280)]
		double XHoleUM
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678281)]
		double YHoleUM
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678282)]
		double HoleDiameterUM
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678283)]
		double CoreSaturationPercent
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678284)]
		ScratchSensitivityType ScratchSensitivity
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678285)]
		double CladdingDirtSensitivity
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678286)]
		double CladdingChipSensitivity
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678287)]
		double FerruleDirtSensitivity
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// As with each string getter here, a null BSTR from native code arrives as a null string,
		/// and a non-null one is copied and then freed.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610678288)]
		string AcquisitionDevice
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678289)]
		string Microscope
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678290)]
		string FiberKind
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678291)]
		string Magnification
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678292)]
		string Sensor
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// FindScratches, FindDarkScratches and MaximumScratches return plain 32-bit integers;
		/// nothing on the managed side turns them into bool or checks their range.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610678293)]
		int FindScratches
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678294)]
		int FindDarkScratches
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678295)]
		int MaximumScratches
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678296)]
		double CoreDiameterUM
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678297)]
		double CladdingDiameterUM
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678298)]
		double UMPerPixel
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678299)]
		double ElapsedTimeSec
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		[global::System.Runtime.InteropServices.DispId(1610678300)]
		string TimeStamp
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// Second redeclared base method, kept right after TimeStamp so the native order holds. It
		/// takes Locale and differs from the XMLSummary_2 property further down, which has no
		/// parameter and can also be set.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
		new string get_XMLSummary(int Locale);

		/// <summary>
		/// DispIds jump to a new numeric block here, but since slots follow order, this getter
		/// still comes directly after get_XMLSummary.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610743808)]
		int GraphicOverlayCount
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// Exposed as a method with an index parameter because C# allows one indexer per type and
		/// Particle holds it; the index is passed through unchecked.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		FiberLib.IGraphicOverlay get_GraphicOverlay(int Index);

		/// <summary>
		/// Returns a FiberLib interface, so callers also need that interop assembly; the wrapper
		/// keeps a COM reference until it is released or collected.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610743810)]
		FiberLib.IImageVPA LabelImage
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// Coexists with the string FiberKind property; the two getters reach different native
		/// slots and return different types.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610743811)]
		FiberKindType FiberKind_2
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// Each read-write property has a getter and a setter, each in its own slot in the order
		/// written, matching DispIds that advance by two: Passes 1610743812, PassesDirt 1610743814,
		/// XMLSummary_2 1610743816, Failures 1610743818. Swapping get and set would swap the native
		/// entries called.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610743812)]
		int Passes
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			// [In] marks the value as passed into the native call only; nothing is copied back to
			// the caller.
			[param: global::System.Runtime.InteropServices.In()]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			set;
		}

		[global::System.Runtime.InteropServices.DispId(1610743814)]
		int PassesDirt
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			[param: global::System.Runtime.InteropServices.In()]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			set;
		}

		[global::System.Runtime.InteropServices.DispId(1610743816)]
		string XMLSummary_2
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			// The setter marshals the managed string into a new BSTR for the call and frees it
			// afterwards; a null string passes a null BSTR.
			[param: global::System.Runtime.InteropServices.In()]
			[param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			set;
		}

		[global::System.Runtime.InteropServices.DispId(1610743818)]
		string Failures
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			[param: global::System.Runtime.InteropServices.In()]
			[param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			set;
		}

		/// <summary>
		/// PushOverlayAux and ResetOverlaysAux carry no DispId, yet they still take the two slots
		/// after the Failures setter. NumberOfOverlaysAux's DispId of 1610743822 leaves exactly
		/// that gap after Failures' 1610743818 pair. The overlay goes across as a
		/// FiberLib.IGraphicOverlay interface pointer.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void PushOverlayAux([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] FiberLib.IGraphicOverlay Overlay);
		/// <summary>
		/// Takes and returns nothing. As with each member here, a failing HRESULT from native code
		/// surfaces as a managed exception rather than a return value.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void ResetOverlaysAux();

		/// <summary>
		/// Reads a count from its own native slot, separate from GraphicOverlayCount; nothing here
		/// ties the two values together.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1610743822)]
		int NumberOfOverlaysAux
		{
			[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get ;
		}

		/// <summary>
		/// Fetches by index from the slot after NumberOfOverlaysAux and wraps the result as
		/// FiberLib.IGraphicOverlay. Like get_GraphicOverlay, it applies no managed bounds check.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		FiberLib.IGraphicOverlay get_OverlayAux(int Index);
	}
}
