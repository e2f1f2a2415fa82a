/*
 * Declares managed views of several IUnknown-based COM interfaces, so .NET code can call native
 * live-overlay and camera objects through their vtables. Every member is marked InternalCall, so
 * the runtime sends each call to the native slot at the same position as the member's declaration,
 * and a failing HRESULT comes back as a thrown exception rather than a return value. The two
 * camera interfaces restate, in order, the members they take from their base interfaces, because
 * managed COM interop builds a derived interface's slots only from what that interface declares
 * itself. Warning 108, about members hiding inherited ones, is turned off so those restated
 * members compile without the new keyword.
 */
#pragma warning disable 108


namespace DirectFiber2Lib
{
    /// <summary>
    /// InterfaceType 1 is the IUnknown-only layout, so calls go through the vtable and never
    /// through IDispatch. The first declared member therefore sits in the slot right after
    /// QueryInterface, AddRef and Release, and the others follow in declaration order. The Guid is
    /// the IID that a cast of a runtime callable wrapper queries for, so a native object that does
    /// not answer to it makes the cast throw InvalidCastException.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("AFB0ACD3-FA56-4141-8C27-C772CE4EAD03")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(1)))]
    public interface ILiveOverlay
    {

        #region Methods and properties

        /// <summary>
        /// The overlay is passed as an interface pointer typed as FiberLib.IGraphicOverlay, not as
        /// a copy of its data. Width and height travel beside it as plain ints, and this method
        /// does no checking of its own on any of the three values.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PushOverlay(int ImageWidth, int ImageHeight, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::FiberLib.IGraphicOverlay Overlay);

        /// <summary>
        /// Takes no arguments. Because of the IUnknown layout, this is simply the second slot of
        /// ILiveOverlay, and its position matters more here than its name.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ResetOverlays();

        /// <summary>
        /// ComAliasName only records that the key is typed as OLE_COLOR in the type library. On the
        /// wire the key is a plain 32-bit unsigned value, and Background goes across as an
        /// interface pointer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void PutBackground([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::FiberLib.FiberBuffer Background, [global::System.Runtime.InteropServices.ComAliasName("stdole.OLE_COLOR")] uint SrcKey);

        /// <summary>
        /// Both arguments are in/out: C# requires the caller to initialise them, for example to
        /// null and 0. On return the marshaler replaces them with whatever the native side wrote,
        /// so Background may come back as a different wrapper object.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetBackground([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] ref global::FiberLib.FiberBuffer Background, [global::System.Runtime.InteropServices.ComAliasName("stdole.OLE_COLOR")] ref uint SrcKey);

        /// <summary>
        /// The marshaler allocates a BSTR from the managed string for the call and frees it
        /// afterwards, so the native side only borrows the file name.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LoadBackground([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);

        /// <summary>
        /// The getter and setter each take their own vtable slot, getter first, directly after
        /// LoadBackground. The DispId takes no part in these vtable calls, and the In attribute on
        /// the setter's value only marks its direction.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        double Alpha
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Here Show is an int property, whereas the camera interfaces below declare Show as a
        /// method taking an int. Its two accessors are the last slots of ILiveOverlay.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678279)]
        int Show
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }
        #endregion
    }

    /// <summary>
    /// Declared on its own, with no managed base interface, so its slot numbering starts again
    /// after the three IUnknown methods. It has no link to ILiveOverlay's layout.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("A61B1879-FAA7-4C5D-926E-A16B0D0CC418")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(1)))]
    public interface ILiveOverlayCamera
    {

        #region Methods and properties

        /// <summary>
        /// Takes the buffer, colour key and alpha in a single call. The alpha value can also be
        /// read or changed later through the Alpha property at the end of this interface.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableOverlay([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::FiberLib.FiberBuffer Overlay, [global::System.Runtime.InteropServices.ComAliasName("stdole.OLE_COLOR")] uint SrcKey, double Alpha);

        /// <summary>
        /// All three outputs are ref, so each must be initialised before the call and is
        /// overwritten on return. The Overlay reference may be replaced by a new wrapper for the
        /// buffer the native side returns.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetOverlay([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] ref global::FiberLib.FiberBuffer Overlay, [global::System.Runtime.InteropServices.ComAliasName("stdole.OLE_COLOR")] ref uint SrcKey, ref double Alpha);

        /// <summary>
        /// Takes no arguments. Its position after GetOverlay fixes its slot, so it must not be
        /// moved within the interface.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableOverlay();

        /// <summary>
        /// The file name is passed as a temporary BSTR that the marshaler frees after the call.
        /// Alpha goes across alongside it as a plain double.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void LoadOverlay([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName, double Alpha);

        /// <summary>
        /// The getter and setter take the two slots after LoadOverlay, getter first. Swapping their
        /// order would swap which native function each accessor reaches.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678276)]
        double Alpha
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }
        #endregion
    }

    /// <summary>
    /// Inherits from IOVCamera, but the interop layer does not build slots from a managed base
    /// interface's members. The full member list below therefore repeats the base members in their
    /// native order, and dropping one because the base already has it would shift every later slot
    /// onto the wrong native function.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("E2AC483C-803A-46BC-B319-CE9EF7DB8BC1")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(1)))]
    public interface IOV7141Camera : global::DirectFiber2Lib.IOVCamera
    {

        #region Methods and properties

        /// <summary>
        /// Getter only, so this property takes one slot. The marshaler turns the returned BSTR into
        /// a managed string and frees the BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        string Name
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Both accessors pass a double. Any range limits are enforced by the native side, and a
        /// rejected value is reported as a thrown exception.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        double Brightness
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Laid out like Brightness, with its getter then its setter in the two slots that follow
        /// Brightness's pair.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678275)]
        double Contrast
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Both accessors carry a plain int, the same type that the Show method further down takes.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        int Owner
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// All four values go across by value. The native side decides what combinations it
        /// accepts, and a refusal surfaces as an exception.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);

        /// <summary>
        /// Mirrors SetAcquirePosition with four ref ints that the caller must initialise and that
        /// the native side overwrites.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);

        /// <summary>
        /// Takes no arguments and has no return value, so success is known only from the absence of
        /// an exception.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StartAcquire();

        /// <summary>
        /// The pairing with StartAcquire is not enforced by this declaration, so any required call
        /// order lives in the native implementation.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StopAcquire();

        /// <summary>
        /// The result is marshaled as a bare IUnknown and handed back as object. The caller must
        /// cast it to a specific interface, which issues a QueryInterface and throws
        /// InvalidCastException if the object does not support that interface.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)]
        object Grab();

        /// <summary>
        /// When the sink is a managed object, the runtime wraps it in a COM callable wrapper before
        /// passing it. The int returned is the same type that UnadviseCameraEvents takes as its
        /// cookie.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AdviseCameraEvents([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::DirectFiber2Lib.ICameraEvents CameraEvents);

        /// <summary>
        /// Takes the int cookie and returns nothing.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void UnadviseCameraEvents(int Cookie);

        /// <summary>
        /// Takes no arguments. Its slot sits between UnadviseCameraEvents and SerialNumber.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Reset();

        /// <summary>
        /// Getter only; the returned BSTR is converted to a string and freed by the marshaler.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678287)]
        string SerialNumber
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// A method here, not a property as in ILiveOverlay, so it takes a single slot.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show(int Owner);

        /// <summary>
        /// Reads a single byte into the ref argument, which must be initialised first. Offset is
        /// unsigned, so a negative int cannot be passed without an explicit cast.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetRegisterValue(uint Offset, ref byte Value);

        /// <summary>
        /// Byte-wide write: a value wider than one byte must be narrowed by the caller before the
        /// call.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetRegisterValue(uint Offset, byte Value);

        /// <summary>
        /// A separate slot from GetRegisterValue, with the same signature, so mixing up the two
        /// names would still compile but reach a different native function.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetI2CRegisterValue(uint Offset, ref byte Value);

        /// <summary>
        /// Same shape as SetRegisterValue, but in its own slot.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetI2CRegisterValue(uint Offset, byte Value);

        /// <summary>
        /// Takes the gain value directly. The setting is read back through GetManualGain and turned
        /// off through DisableManualGain, each of which is a separate slot.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualGain(double Gain);

        /// <summary>
        /// The ref double must be initialised before the call and is overwritten with the native
        /// result.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualGain(ref double Gain);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualGain();

        /// <summary>
        /// Follows the same Enable, Get and Disable pattern as the gain methods, using a double.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualExposure(double Exposure);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualExposure(ref double Exposure);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualExposure();

        /// <summary>
        /// Has only a getter method, with no matching Enable or Disable call in this interface.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetBandingExposure(ref double Exposure);

        /// <summary>
        /// Plain int accessors. Which values are valid is not expressed in this declaration.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610743819)]
        int SensorPattern
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610743821)]
        int BridgePattern
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// The enum crosses as its underlying integer, so a value cast into FrameRateType that is
        /// not defined in that enum is still passed through unchanged.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610743823)]
        global::DirectFiber2Lib.FrameRateType FrameRate
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// A plain int property. Its unit is not stated in this declaration.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610743825)]
        int GrabDelay
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Getter only; this is the last slot of IOV7141Camera.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610743827)]
        string Sensor
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        #endregion
    }

    /// <summary>
    /// Inherits from IOVHighResCamera and, for the same layout reason, restates the inherited
    /// members. Its first block matches IOV7141Camera member for member, including DispIds, and the
    /// extra members after Sensor take the slots that follow.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("67B27EC6-3C85-4967-9765-9E7EB6373EE8")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(1)))]
    public interface IOV9120Camera : global::DirectFiber2Lib.IOVHighResCamera
    {

        #region Methods and properties

        /// <summary>
        /// From here to Sensor, the order must stay identical to the native layout, so any edit to
        /// this block has to keep the sequence intact.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        string Name
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        double Brightness
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610678275)]
        double Contrast
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        int Owner
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StartAcquire();

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StopAcquire();

        /// <summary>
        /// Same contract as in IOV7141Camera: the result is an IUnknown that the caller casts to
        /// the interface it needs.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)]
        object Grab();

        /// <summary>
        /// The sink is passed as an interface pointer. If the sink is a managed object, it is
        /// wrapped in a COM callable wrapper first.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AdviseCameraEvents([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::DirectFiber2Lib.ICameraEvents CameraEvents);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void UnadviseCameraEvents(int Cookie);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Reset();

        [global::System.Runtime.InteropServices.DispIdAttribute(1610678287)]
        string SerialNumber
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show(int Owner);

        /// <summary>
        /// Byte-wide register read through a ref argument, laid out exactly as in IOV7141Camera.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetRegisterValue(uint Offset, ref byte Value);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetRegisterValue(uint Offset, byte Value);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetI2CRegisterValue(uint Offset, ref byte Value);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetI2CRegisterValue(uint Offset, byte Value);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualGain(double Gain);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualGain(ref double Gain);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualGain();

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualExposure(double Exposure);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualExposure(ref double Exposure);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualExposure();

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetBandingExposure(ref double Exposure);

        [global::System.Runtime.InteropServices.DispIdAttribute(1610743819)]
        int SensorPattern
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610743821)]
        int BridgePattern
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610743823)]
        global::DirectFiber2Lib.FrameRateType FrameRate
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610743825)]
        int GrabDelay
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        [global::System.Runtime.InteropServices.DispIdAttribute(1610743827)]
        string Sensor
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The first member that IOV7141Camera lacks. Its getter and setter take the slots directly
        /// after Sensor's getter, and the enum crosses as its underlying integer.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610809344)]
        global::DirectFiber2Lib.ExtendedResolutionType Resolution
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Plain int accessors placed after Resolution. No bounds are checked on this side of the
        /// call.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610809346)]
        int WindowLeft
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Laid out like WindowLeft, taking the next two slots.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(1610809348)]
        int WindowTop
        {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Both coordinates are passed as doubles, and their valid range is left to the native
        /// side.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ZoomIn(double XCenter, double YCenter);

        /// <summary>
        /// Follows the Enable, Disable and Get pattern that the gain and exposure methods also use.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableImageOffset(double ImageOffset);

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableImageOffset();

        /// <summary>
        /// The ref double must be initialised before the call. This is the final slot of
        /// IOV9120Camera.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetImageOffset(ref double ImageOffset);
        #endregion
    }
}
