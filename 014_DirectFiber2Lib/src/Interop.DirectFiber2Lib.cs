/*
 * Declares managed views of COM camera interfaces, plus three plain enums, so .NET code can call a
 * native camera object through its vtable. IOVCamera fixes the slot order. IOVHighResCamera
 * repeats that order and appends resolution, window and zoom members. IOV9630ColorCamera repeats
 * both and appends hue, saturation and white-balance members, so a call made through any of the
 * three lands in the same slot. Every member is InternalCall: the runtime forwards each call to
 * the native object and, because no member preserves its signature, turns a failing HRESULT into
 * an exception. Event sinks are attached by AdviseCameraEvents and detached by passing its
 * returned cookie to UnadviseCameraEvents.
 */
namespace DirectFiber2Lib {
    
    /// <summary>
    /// Color-camera view. It redeclares every IOVHighResCamera member in the same order, then adds
    /// Hue, Saturation and the three white-balance methods at the end. Because the interface is
    /// IUnknown-based, calls are bound by slot position, not by name or DispId. Moving, removing or
    /// inserting any member above Hue shifts every later slot, and calls would then reach the wrong
    /// native method. The GUID is the identity used when the runtime queries the native object for
    /// this interface, so it must not change while the slot layout stays the same.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("18F64FF9-94DE-411F-A2EF-F0BCE3E9528A")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOV9630ColorCamera : IOVHighResCamera {
        
        /// <summary>
        /// Read-only: only a getter slot exists. The native side returns a BSTR, which the
        /// marshaller turns into a System.String and then frees, so the caller never handles the
        /// native string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        string Name {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// The getter and the setter each take their own vtable slot. The setter's [In] means the
        /// double only travels from managed to native code. The accepted range is decided by the
        /// native object; an out-of-range value surfaces only if the native call reports a failing
        /// HRESULT, which then arrives as an exception.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        double Brightness {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Same shape as Brightness, a double read and written through two separate slots. The
        /// DispId plays no part in vtable calls; it only labels the member.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678275)]
        double Contrast {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Unlike the other settable properties, this setter carries no [In] on its value. For an
        /// int passed by value this makes no difference to marshalling.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        int Owner {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Four ints go by value, in the order X, Y, width, height. GetAcquirePosition reads the
        /// same four back in the same order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        
        /// <summary>
        /// Each ref int is marshalled as a pointer that the native side writes through. C# needs
        /// every ref variable assigned before the call, so a typical call is int x = 0, y = 0, w =
        /// 0, h = 0; GetAcquirePosition(ref x, ref y, ref w, ref h); after it returns, the four
        /// hold the native values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        
        /// <summary>
        /// Takes no arguments. On failure the runtime throws, usually a COMException carrying the
        /// HRESULT, instead of returning a code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StartAcquire();
        
        /// <summary>
        /// Counterpart of StartAcquire with the same error behaviour.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StopAcquire();
        
        /// <summary>
        /// The native result is an IUnknown pointer, which the runtime wraps in a runtime callable
        /// wrapper. A null pointer comes back as null. To use the result, the caller casts it to an
        /// interface the object implements; the cast issues QueryInterface and throws
        /// InvalidCastException when the interface is not supported.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)]
        object Grab();
        
        /// <summary>
        /// The managed sink is marshalled as a COM interface pointer to native code. The returned
        /// int is the only handle for this subscription: keep it, because UnadviseCameraEvents
        /// needs that exact value to detach the same sink.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AdviseCameraEvents([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] DirectFiber2Lib.ICameraEvents CameraEvents);
        
        /// <summary>
        /// Takes the cookie returned by AdviseCameraEvents. Passing any other value is judged by
        /// the native side, and a failure comes back as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void UnadviseCameraEvents(int Cookie);
        
        /// <summary>
        /// No arguments and no result. Any failure reaches the caller only as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Reset();
        
        /// <summary>
        /// Read-only BSTR string, marshalled like Name.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678287)]
        string SerialNumber {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// The int is passed by value. It is the same type as the Owner property, but this is a
        /// separate slot from that property's setter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show(int Owner);
        
        /// <summary>
        /// Reads one byte at a 32-bit unsigned offset. Value must be assigned before the call,
        /// because it is ref rather than out; the native side overwrites it. For example, byte v =
        /// 0; GetRegisterValue(0x10, ref v); leaves the register content in v.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetRegisterValue(uint Offset, ref byte Value);
        
        /// <summary>
        /// Writes one byte. To change several bytes, call once per offset.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetRegisterValue(uint Offset, byte Value);
        
        /// <summary>
        /// Has the same parameter shape as GetRegisterValue but is a separate vtable slot, so the
        /// two paths cannot be swapped by changing the declaration order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetI2CRegisterValue(uint Offset, ref byte Value);
        
        /// <summary>
        /// I2C counterpart of SetRegisterValue, taking one byte per offset.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetI2CRegisterValue(uint Offset, byte Value);
        
        /// <summary>
        /// First of a trio of calls: Enable passes a gain value, GetManualGain reads a gain back,
        /// and DisableManualGain takes no value. Their declared order is also their slot order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualGain(double Gain);
        
        /// <summary>
        /// The ref double must be initialised before the call, and the native side writes the
        /// current gain into it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualGain(ref double Gain);
        
        /// <summary>
        /// Takes no argument, so the previous manual value is not passed back when it is disabled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualGain();
        
        /// <summary>
        /// Same Enable/Get/Disable pattern as gain, applied to exposure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualExposure(double Exposure);
        
        /// <summary>
        /// As with GetManualGain, the caller supplies an initialised double that the native side
        /// overwrites.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualExposure(ref double Exposure);
        
        /// <summary>
        /// Ends the exposure trio. Any state restored afterwards is decided by the native object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualExposure();
        
        /// <summary>
        /// Read-only through a ref double, with no matching setter or enable call in any interface
        /// here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetBandingExposure(ref double Exposure);
        
        /// <summary>
        /// A plain int read and written through two slots. No enum in this file types it, so the
        /// valid values are whatever the native object accepts.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743819)]
        int SensorPattern {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Same int get/set shape as SensorPattern, with its own pair of slots.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743821)]
        int BridgePattern {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// The value crosses as the enum's underlying integer, so a cast integer that no
        /// FrameRateType member names still reaches native code unchecked on the managed side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743823)]
        DirectFiber2Lib.FrameRateType FrameRate {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// An int get/set pair. The unit and range are set by the native object, not by anything
        /// declared here.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743825)]
        int GrabDelay {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Returns a string, not SensorType. No member of these interfaces returns or takes
        /// SensorType, so mapping this string onto that enum needs code of the caller's own.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743827)]
        string Sensor {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// This property is typed with ExtendedResolutionType, not with
        /// ResolutionType. Moving between the two needs an explicit cast through the integer value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809344)]
        DirectFiber2Lib.ExtendedResolutionType Resolution {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Only the left and top edges are settable here; no width or height property exists in
        /// this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809346)]
        int WindowLeft {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Paired with WindowLeft, with a separate get and set slot each.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809348)]
        int WindowTop {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Takes two doubles by value and returns nothing. ZoomType does not appear in its
        /// signature.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ZoomIn(double XCenter, double YCenter);
        
        /// <summary>
        /// First member that IOV9630ColorCamera adds beyond IOVHighResCamera. Everything above it
        /// must mirror the base interfaces slot for slot, and new members belong below the last
        /// existing one.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610874880)]
        double Hue {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Double get/set pair, added after Hue.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610874882)]
        double Saturation {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Takes two doubles in the order red, blue; swapping the arguments silently swaps the
        /// channels at the native side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualWhiteBalance(double Red, double Blue);
        
        /// <summary>
        /// Both ref doubles need values before the call and are overwritten in the same red, blue
        /// order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualWhiteBalance(ref double Red, ref double Blue);
        
        /// <summary>
        /// Ends the white-balance trio. It takes no arguments, like the other Disable calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualWhiteBalance();
    }
}

namespace DirectFiber2Lib {
    
    /// <summary>
    /// This is the base camera interface of this library. It derives from ICamera, yet it
    /// declares its own members in full, and those declarations set its vtable order. The
    /// same-named members in the derived interfaces must repeat that order exactly.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("839C1B4A-40AB-4F0D-A8C8-AC5BB4BD89C9")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOVCamera : DirectFiber2Lib.ICamera {
        
        /// <summary>
        /// The slot list starts here, after whatever ICamera contributes. Because IUnknown-based
        /// interop interfaces do not flatten inherited members into one vtable, each derived
        /// interface below has to redeclare every member from this point with identical signatures
        /// and marshalling attributes.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        string Name {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Any change to an accessor here, such as dropping the setter, changes the slot count and
        /// must be mirrored in both derived interfaces.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        double Brightness {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678275)]
        double Contrast {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        int Owner {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Parameter order and types must match the derived interfaces exactly; a mismatch does not
        /// fail to compile, it only misroutes calls at run time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StartAcquire();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StopAcquire();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)]
        object Grab();
        
        /// <summary>
        /// The MarshalAs(Interface) on the sink must match the redeclarations, or the same slot
        /// would receive a differently marshalled argument depending on which interface the call
        /// was made through.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AdviseCameraEvents([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] DirectFiber2Lib.ICameraEvents CameraEvents);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void UnadviseCameraEvents(int Cookie);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Reset();
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678287)]
        string SerialNumber {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show(int Owner);
        
        /// <summary>
        /// The register accessors keep the same four-slot order, plain get and set and then I2C get
        /// and set, in all three interfaces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetRegisterValue(uint Offset, ref byte Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetRegisterValue(uint Offset, byte Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetI2CRegisterValue(uint Offset, ref byte Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetI2CRegisterValue(uint Offset, byte Value);
        
        /// <summary>
        /// Gain and exposure calls come as adjacent trios; keep each trio together and in the same
        /// position in every redeclaration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualGain(double Gain);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualGain(ref double Gain);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualGain();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualExposure(double Exposure);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualExposure(ref double Exposure);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualExposure();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetBandingExposure(ref double Exposure);
        
        /// <summary>
        /// Members from here to Sensor have DispIds in a higher range than those above, but the
        /// slot order alone decides which native method is reached.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743819)]
        int SensorPattern {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743821)]
        int BridgePattern {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Typed with FrameRateType in every interface, so the value crosses as a 32-bit integer in
        /// each.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743823)]
        DirectFiber2Lib.FrameRateType FrameRate {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743825)]
        int GrabDelay {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Last slot this interface defines. IOVHighResCamera's own members begin right after it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610743827)]
        string Sensor {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
}

namespace DirectFiber2Lib {
    
    /// <summary>
    /// High-resolution view. It repeats every IOVCamera member in order, then appends Resolution,
    /// WindowLeft, WindowTop and ZoomIn. IOV9630ColorCamera builds on this layout, so these four
    /// are followed directly by Hue there.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("B72374C1-AA92-4019-9B0A-74766AFF5581")]
    public interface IOVHighResCamera : IOVCamera {
        
        /// <summary>
        /// Redeclared from IOVCamera with the same BStr return marshalling. Leaving out the
        /// MarshalAs here would change how this slot's string is read.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610678272)]
        string Name {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678273)]
        double Brightness {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678275)]
        double Contrast {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678277)]
        int Owner {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        
        /// <summary>
        /// Same four by-value ints as the base declaration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAcquirePosition(int DestX, int DestY, int DestWidth, int DestHeight);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetAcquirePosition(ref int DestX, ref int DestY, ref int DestWidth, ref int DestHeight);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StartAcquire();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void StopAcquire();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)]
        object Grab();
        
        /// <summary>
        /// The cookie returned here is interchangeable with one from the same native object reached
        /// through another of these interfaces, because all three share the slot.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int AdviseCameraEvents([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] DirectFiber2Lib.ICameraEvents CameraEvents);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void UnadviseCameraEvents(int Cookie);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Reset();
        
        [System.Runtime.InteropServices.DispIdAttribute(1610678287)]
        string SerialNumber {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Show(int Owner);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetRegisterValue(uint Offset, ref byte Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetRegisterValue(uint Offset, byte Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetI2CRegisterValue(uint Offset, ref byte Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetI2CRegisterValue(uint Offset, byte Value);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualGain(double Gain);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualGain(ref double Gain);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualGain();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void EnableManualExposure(double Exposure);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetManualExposure(ref double Exposure);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DisableManualExposure();
        
        /// <summary>
        /// Kept in the same position as in IOVCamera, just before the pattern properties.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void GetBandingExposure(ref double Exposure);
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743819)]
        int SensorPattern {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743821)]
        int BridgePattern {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743823)]
        DirectFiber2Lib.FrameRateType FrameRate {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743825)]
        int GrabDelay {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(1610743827)]
        string Sensor {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Example: (ExtendedResolutionType)(int)ResolutionType.RT_1280x960 passes the integer 1.
        /// What 1 means in the extended enum is defined by that enum's own members, not by
        /// ResolutionType.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809344)]
        DirectFiber2Lib.ExtendedResolutionType Resolution {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// First of the window pair this interface adds; its getter and setter follow Resolution's
        /// two slots.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809346)]
        int WindowLeft {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Setter takes an int marked [In], like WindowLeft's setter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809348)]
        int WindowTop {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Last slot of this interface. Adding members to IOVHighResCamera after it would collide
        /// with the slots IOV9630ColorCamera uses for Hue onward.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ZoomIn(double XCenter, double YCenter);
    }
}

namespace DirectFiber2Lib {
    
    /// <summary>
    /// No explicit underlying type, so it is int. Its two values, 0 and 1, do not match the type of
    /// the Resolution property, which needs a cast through int.
    /// </summary>
    public enum ResolutionType {
        
        /// <summary>
        /// Value 0, which is also default(ResolutionType).
        /// </summary>
        RT_640x480 = 0,
        
        /// <summary>
        /// Value 1.
        /// </summary>
        RT_1280x960 = 1,
    }
}

namespace DirectFiber2Lib {
    
    /// <summary>
    /// The values are ordinals, not zoom factors: ZT_1 is 1, ZT_2 is 2, but ZT_4 is 3. Casting a
    /// factor directly, as in (ZoomType)4, gives an unnamed value. There is no member with value 0,
    /// so default(ZoomType) names no member either.
    /// </summary>
    public enum ZoomType {
        
        /// <summary>
        /// Value 1.
        /// </summary>
        ZT_1 = 1,
        
        /// <summary>
        /// Value 2.
        /// </summary>
        ZT_2 = 2,
        
        /// <summary>
        /// Value 3, though the name ends in 4; convert between factor and member explicitly.
        /// </summary>
        ZT_4 = 3,
    }
}

namespace DirectFiber2Lib {
    
    /// <summary>
    /// Members run 0, 1, 2, followed by ST_Count.
    /// </summary>
    public enum SensorType {
        
        /// <summary>
        /// Value 0, also default(SensorType).
        /// </summary>
        ST_OV9630 = 0,
        
        /// <summary>
        /// Value 1.
        /// </summary>
        ST_OV9120 = 1,
        
        /// <summary>
        /// Value 2.
        /// </summary>
        ST_OV7141 = 2,
        
        /// <summary>
        /// Equals 3, the number of sensor members before it, so a loop from 0 while less than
        /// ST_Count visits each of them once. It is not itself a sensor value, and adding a sensor
        /// means placing it above ST_Count so that the count stays correct.
        /// </summary>
        ST_Count = 3,
    }
}
