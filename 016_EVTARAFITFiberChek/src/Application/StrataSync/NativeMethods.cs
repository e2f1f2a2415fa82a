/*
 * Declares the managed side of a binding to NativeStrataSyncClientLib.dll: a table of delegates
 * that the native library can call back into, structs and enums whose layouts and numbers must
 * match the native ones, and the P/Invoke entry points. tscInit is the only entry point that takes
 * the callback table, together with five asset identity strings. The other entry points take plain
 * strings, ints or enums and return a tscResult_e, an int, a description string or nothing. Most
 * strings cross the boundary as ANSI char pointers, and byte data crosses as a raw pointer plus a
 * length.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// Every member is a static declaration and the class holds no state. Any delegate put in the
    /// callback table must therefore stay referenced elsewhere for as long as the library may call
    /// it, or the garbage collector can reclaim it while native code still holds its pointer.
    /// </summary>
    internal static class NativeMethods
    {
        public struct FileData_t
        {
            private byte[] data;
            private int occupiedLength, readPos, allocatedLength;
        }

        /// <summary>
        /// Sequential layout keeps the delegate fields in declaration order, and the marshaler
        /// turns each one into a native function pointer. The order here has to match the native
        /// callback struct slot for slot, so inserting or moving a field shifts every later
        /// pointer. A field left null is passed as a null pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Managed_Callbacks_t
        {
            public Managed_StateChangeCallback_t StateChangeCallback; // StateChangeCallback
            public Managed_FileReceivedCallback_t FileReceivedCallback; // FileReceivedCallback
            public Managed_TempFileReceivedCallback_t TempFileReceivedCallback; // TempFileReceivedCallback
            public Managed_FileDeleteCallback_t FileDeleteCallback; // FileDeleteCallback
            public Managed_DirectoryCreateCallback_t DirectoryCreateCallback; // DirectoryCreateCallback
            public Managed_DirectoryDeleteCallback_t DirectoryDeleteCallback; // DirectoryDeleteCallback
            public Managed_GetSendFileOnlyCallback_t GetSendFileOnlyCallback; // GetSendFileOnlyCallback
            public Managed_GetSendFileDataCallback_t GetSendFileDataCallback; // GetSendFileDataCallback
            public Managed_FileSentCallback_t FileSentCallback; // FileSentCallback
            public Managed_DiagnosticCallback_t DiagnosticCallback; // DiagnosticCallback
            public Managed_SecureSyncCertificateCallback_t SecureSyncCertificateCallback; // SecureSyncCertificateCallback
            public Managed_RedirectionCallback_t RedirectionCallback; // RedirectionCallback
            public Managed_UpgradeVersionAvailableCallback_t UpgradeVersionAvailableCallback; // UpgradeVersionAvailableCallback
            public Managed_ModelCheckCallback_t ModelCheckCallback; // ModelCheckCallback
            public Managed_UpgradeAvailableCallback_t UpgradeAvailableCallback; // UpgradeAvailableCallback
            public Managed_UpgradeFileCallback_t UpgradeFileCallback; // UpgradeFileCallback
            public Managed_OptionReceivedCallback_t OptionReceivedCallback; // OptionReceivedCallback
            public Managed_SSOptionReceivedCallback_t SSOptionReceivedCallback; // SSOptionReceivedCallback
            public Managed_MarkAllFilesForSendCallback_t MarkAllFilesForSendCallback; // MarkAllFilesForSendCallback
            public Managed_TimeCallback_t TimeCallback; // TimeCallback
            public Managed_GetAssetInfoCallback_t GetAssetInfoCallback; // GetAssetInfoCallback
            public Managed_GetAssetVersionCallback_t GetAssetVersionCallback; // GetAssetVersionCallback
            public Managed_GetAssetOptionCallback_t GetAssetOptionCallback; // GetAssetOptionCallback
            public Managed_TPPVersionCallback_t TPPVersionCallback; // TPPVersionCallback
            public Managed_SyncTypeCallback_t SyncTypeCallback; // SyncTypeCallback
            public Managed_DSAMFileReceivedWithEchoCallback_t DSAMFileReceivedWithEchoCallback; // DSAMFileReceivedWithEchoCallback
            public Managed_DSAMFileSegmentReceivedWithEchoCallback_t DSAMFileSegmentReceivedWithEchoCallback; // DSAMFileSegmentReceivedWithEchoCallback
            public Managed_DSAMOnlyFlashFileReceived_t DSAMFlashFileReceivedCallback; // DSAMFlashFileReceivedCallback
            public Managed_DSAMUpgradeAvailableCallback_t DSAMUpgradeAvailableCallback; // DSAMUpgradeAvailableCallback
            public Managed_DSAMUpgradeFileWithIdCallback_t DSAMUpgradeFileWithIdCallback; // DSAMUpgradeFileWithIdCallback
            public Managed_DSAMGetAssetOptionCallback_t DSAMGetAssetOptionCallback; // DSAMGetAssetOptionCallback
            public Managed_DSAMFtpOpenCallback_t DSAMFtpOpenCallback; // DSAMFtpOpenCallback
            public Managed_DSAMFtpCloseCallback_t DSAMFtpCloseCallback; // DSAMFtpCloseCallback
            public Managed_DSAMFtpPutCallback_t DSAMFtpPutCallback; // DSAMFtpPutCallback
            public Managed_DSAMFtpGetCallback_t DSAMFtpGetCallback; // DSAMFtpGetCallback
            public Managed_DSAMFtpStartConnectionCheckTaskCallback_t DSAMFtpStartConnectionCheckCallback; // DSAMFtpStartConnectionCheckCallback
            /// <summary>
            /// The field name's spelling differs from its trailing comment. Only the slot position
            /// and the delegate signature reach native code, so renaming it leaves the native
            /// layout unchanged, while moving it does not.
            /// </summary>
            public Managed_DSAMFtpStopConnectionCheckTaskCallback_t DSAMFtpStopConectionCheckCallback; // DSAMFtpStopConnectionCheckCallback
            public Managed_DSAMFtpIsConnectionOkCallback_t DSAMFtpIsConnectionOkCallback; // DSAMFtpIsConnectionOkCallback
            public Managed_DSAMFtpCheckConnectionCallback_t DSAMFtpCheckConnectionCallback; // DSAMFtpCheckConnectionCallback
            public Managed_SyncCmdFileCallback_t SyncCmdFileCallback; // SyncCmdFileCallback
            public Managed_SyncLogFileCallback_t SyncLogFileCallback; // SyncLogFileCallback
            public Managed_AntiTheftCallback_t AntiTheftCallback; // AntiTheftCallback
        };

        #region ManagedCallbacks

        public delegate void Managed_StateChangeCallback_t(int state, int previousState);

        /// <summary>
        /// contents points to len bytes of native memory, not to a managed copy. A handler that
        /// keeps the data copies it during the call, for example with Marshal.Copy(contents,
        /// buffer, 0, len) into a byte[len]. The ANSI strings are converted into new managed
        /// strings before the handler runs, and the int return goes back to the native caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_FileReceivedCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string name,
            IntPtr contents, int len, int protect, [MarshalAs(UnmanagedType.LPStr)] string type,
            [MarshalAs(UnmanagedType.LPStr)] string format, [MarshalAs(UnmanagedType.LPStr)] string timestamp,
            int latitude, int longitude, [MarshalAs(UnmanagedType.LPStr)] string info);

        /// <summary>
        /// Takes the same metadata as FileReceivedCallback, but the file is given by the
        /// tempFilePath string instead of a contents pointer and len.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_TempFileReceivedCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string name,
            int protect, [MarshalAs(UnmanagedType.LPStr)] string type, [MarshalAs(UnmanagedType.LPStr)] string format,
            [MarshalAs(UnmanagedType.LPStr)] string timestamp, int latitude, int longitude,
            [MarshalAs(UnmanagedType.LPStr)] string info, [MarshalAs(UnmanagedType.LPStr)] string tempFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_FileDeleteCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string name);

        /// <summary>
        /// This callback, DirectoryDeleteCallback and FileDeleteCallback share one shape, a command
        /// id and one ANSI string, and differ only in the callback slot they fill.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DirectoryCreateCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string path);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DirectoryDeleteCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string path);

        /// <summary>
        /// Each ref string is marshaled as a pointer to a char pointer, so the handler can assign a
        /// new value, which is converted back to ANSI for the native caller when the handler
        /// returns. Here tag is an int, while GetSendFileDataCallback passes tag as an IntPtr.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_GetSendFileOnlyCallback_t(int cmdId, ref string name, ref int tag, ref string type,
            ref string format, ref string timestamp, ref string techId, ref int latitude, ref int longitude,
            ref string info, ref string fullPath);

        /// <summary>
        /// Unlike GetSendFileOnlyCallback, the handler returns the file body itself: it sets
        /// contents to a native pointer and len to the byte count, for example len 2048 for a
        /// 2048-byte file. The native caller reads these outputs after the handler returns. The
        /// memory behind contents must therefore be native memory, for example from
        /// Marshal.AllocHGlobal, and must still be valid at that point.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_GetSendFileDataCallback_t(int cmdId, ref string name, ref IntPtr contents, ref int len,
            ref IntPtr tag, ref string type, ref string format, ref string timestamp, ref string techId, ref int latitude,
            ref int longitude, ref string info);

        /// <summary>
        /// tag is pointer-sized, the same type that GetSendFileDataCallback writes through its tag
        /// argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_FileSentCallback_t(IntPtr tag);

        /// <summary>
        /// Delegate for our callback function to log a diagnostic entry into the F2SS log.
        /// </summary>
        /// <param name="logLevel">Diagnostic log level</param>
        /// <param name="message">Text of diagnostic log message</param>
        public delegate void Managed_DiagnosticCallback_t(int logLevel, [MarshalAs(UnmanagedType.LPWStr)] string message);

        /// <summary>
        /// certificates is passed by value, so the whole struct is copied into a fresh managed
        /// struct for the handler: 1024 + 4 + 2048 + 4 = 3080 bytes of inline arrays and lengths.
        /// Changes the handler makes to that copy do not reach native memory.
        /// </summary>
        public delegate int Managed_SecureSyncCertificateCallback_t(TSC_SSCertificates_t certificates);

        /// <summary>
        /// port arrives as a string, unlike the int port fields of tscServerProfile_t.
        /// </summary>
        public delegate int Managed_RedirectionCallback_t(
            [MarshalAs(UnmanagedType.LPStr)] string protocol,
            [MarshalAs(UnmanagedType.LPStr)] string host,
            [MarshalAs(UnmanagedType.LPStr)] string port,
            [MarshalAs(UnmanagedType.LPStr)] string uri);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_UpgradeVersionAvailableCallback_t(
            [MarshalAs(UnmanagedType.LPStr)] string version, [MarshalAs(UnmanagedType.LPStr)] string securityKey);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_ModelCheckCallback_t([MarshalAs(UnmanagedType.LPStr)] string family,
            [MarshalAs(UnmanagedType.LPStr)] string model, [MarshalAs(UnmanagedType.LPStr)] string hardware);

        /// <summary>
        /// Takes a length but no contents pointer, unlike UpgradeFileCallback, which receives the
        /// bytes themselves through contents and len.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_UpgradeAvailableCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string name, int length,
            [MarshalAs(UnmanagedType.LPStr)] string securityKey, [MarshalAs(UnmanagedType.LPStr)] string cData,
            [MarshalAs(UnmanagedType.LPStr)] string deployTime, int externalServer);

        /// <summary>
        /// contents points to len native bytes, so a handler that keeps them copies them during the
        /// call, as with FileReceivedCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_UpgradeFileCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string name,
            IntPtr contents, int len, [MarshalAs(UnmanagedType.LPStr)] string securityKey,
            [MarshalAs(UnmanagedType.LPStr)] string cData, [MarshalAs(UnmanagedType.LPStr)] string deployTime,
            int externalServer);

        /// <summary>
        /// Every option detail arrives as a separate ANSI string in this exact order. Swapping two
        /// string parameters here would still compile and bind, but each value would then reach the
        /// handler under the wrong name.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_OptionReceivedCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string securityKey,
            [MarshalAs(UnmanagedType.LPStr)] string cData, [MarshalAs(UnmanagedType.LPStr)] string type,
            [MarshalAs(UnmanagedType.LPStr)] string encryption, [MarshalAs(UnmanagedType.LPStr)] string expiryDate,
            [MarshalAs(UnmanagedType.LPStr)] string action, [MarshalAs(UnmanagedType.LPStr)] string name);

        /// <summary>
        /// option is an untyped pointer. Where it points at a tscSSOption_t,
        /// Marshal.PtrToStructure&lt;tscSSOption_t&gt;(option) reads it into managed fields.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_SSOptionReceivedCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string encryption,
            [MarshalAs(UnmanagedType.LPStr)] string securityKey, [MarshalAs(UnmanagedType.LPStr)] string json, IntPtr option);

        public delegate int Managed_MarkAllFilesForSendCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string type);

        /// <summary>
        /// time arrives as text, and any parsing is left to the handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_TimeCallback_t([MarshalAs(UnmanagedType.LPStr)] string time);

        /// <summary>
        /// Both arguments are ref strings, so the handler can assign them and the marshaler
        /// converts the results back to ANSI. The two asset callbacks that follow use the same
        /// in/out pattern.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_GetAssetInfoCallback_t(ref string name, ref string value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_GetAssetVersionCallback_t(ref string name, ref string value, ref string versionGroupId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_GetAssetOptionCallback_t(ref string description);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_TPPVersionCallback_t([MarshalAs(UnmanagedType.LPStr)] string tppVersion);

        /// <summary>
        /// type arrives as the enum itself, its int value mapped by position; for example, 2 reads
        /// as HTTPS_WITH_CERT. attempting is a plain int.
        /// </summary>
        public delegate void Managed_SyncTypeCallback_t(tscSyncType_e type, int attempting);

        /// <summary>
        /// Has the same shape as FileReceivedCallback plus a dest string after name and two
        /// trailing int flags, externalFlag and echoFlag. contents again points to len native
        /// bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFileReceivedWithEchoCallback_t(int cmdId,
            [MarshalAs(UnmanagedType.LPStr)] string name,
            [MarshalAs(UnmanagedType.LPStr)] string dest, IntPtr contents, int len,
            int protect, [MarshalAs(UnmanagedType.LPStr)] string type, [MarshalAs(UnmanagedType.LPStr)] string format,
            [MarshalAs(UnmanagedType.LPStr)] string timestamp, int latitude, int longitude,
            [MarshalAs(UnmanagedType.LPStr)] string info, int externalFlag, int echoFlag);

        /// <summary>
        /// Takes the same parameters as DSAMFileReceivedWithEchoCallback, with segmentNum and
        /// totalSegments added at the end.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFileSegmentReceivedWithEchoCallback_t(int cmdId,
            [MarshalAs(UnmanagedType.LPStr)] string name,
            [MarshalAs(UnmanagedType.LPStr)] string dest, IntPtr contents, int len,
            int protect, [MarshalAs(UnmanagedType.LPStr)] string type, [MarshalAs(UnmanagedType.LPStr)] string format,
            [MarshalAs(UnmanagedType.LPStr)] string timestamp, int latitude, int longitude,
            [MarshalAs(UnmanagedType.LPStr)] string info, int externalFlag, int echoFlag, int segmentNum, int totalSegments);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMOnlyFlashFileReceived_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string name,
            IntPtr contents, int len, [MarshalAs(UnmanagedType.LPStr)] string securityKey);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMUpgradeAvailableCallback_t(int cmdId, [MarshalAs(UnmanagedType.LPStr)] string name,
            [MarshalAs(UnmanagedType.LPStr)] string dest, int length,
            [MarshalAs(UnmanagedType.LPStr)] string securityKey, [MarshalAs(UnmanagedType.LPStr)] string cData,
            [MarshalAs(UnmanagedType.LPStr)] string deployTime, int externalServer);

        /// <summary>
        /// cmdId comes last here, whereas the other callbacks that take it put it first. Native
        /// code passes arguments by position, so moving cmdId would swap its value with a
        /// neighbouring int such as externalServer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMUpgradeFileWithIdCallback_t([MarshalAs(UnmanagedType.LPStr)] string name,
            [MarshalAs(UnmanagedType.LPStr)] string dest, IntPtr contents, int len,
            [MarshalAs(UnmanagedType.LPStr)] string securityKey, [MarshalAs(UnmanagedType.LPStr)] string cData,
            [MarshalAs(UnmanagedType.LPStr)] string deployTime, int externalServer, int cmdId);

        /// <summary>
        /// In and Out on the ref strings make the marshaler copy each string to the handler and
        /// copy the assigned values back after it returns. duration is a plain in/out int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMGetAssetOptionCallback_t(
            [MarshalAs(UnmanagedType.LPStr), In, Out] ref string description,
            [MarshalAs(UnmanagedType.LPStr), In, Out] ref string type, ref int duration);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpOpenCallback_t([MarshalAs(UnmanagedType.LPStr)] string ip,
            [MarshalAs(UnmanagedType.LPStr)] string login, [MarshalAs(UnmanagedType.LPStr)] string password);

        /// <summary>
        /// sendQuit is an int used as a C flag, where any nonzero value counts as true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpCloseCallback_t(int sendQuit);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpPutCallback_t([MarshalAs(UnmanagedType.LPStr)] string name,
            IntPtr contents, int len);

        /// <summary>
        /// The handler supplies the bytes for name by setting contents to native memory and len to
        /// its size. As with GetSendFileDataCallback, that memory must still be valid after the
        /// call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpGetCallback_t([MarshalAs(UnmanagedType.LPStr)] string name,
            ref IntPtr contents, ref int len);

        /// <summary>
        /// The four connection-check callbacks take no arguments and return an int, so whatever
        /// they report must come from state the handler keeps itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpStartConnectionCheckTaskCallback_t();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpStopConnectionCheckTaskCallback_t();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpIsConnectionOkCallback_t();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_DSAMFtpCheckConnectionCallback_t();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_SyncCmdFileCallback_t([MarshalAs(UnmanagedType.LPStr)] string syncCmdFile);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int Managed_SyncLogFileCallback_t([MarshalAs(UnmanagedType.LPStr)] string syncLogFile);

        #endregion



        /// <summary>
        /// Groups the same five identity strings that tscInit takes as separate arguments, in the
        /// same order. When marshaled, each field becomes a char pointer to its own ANSI copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct tscAssetProfile_t
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string UniqueId;
            [MarshalAs(UnmanagedType.LPStr)]
            public string Password;
            [MarshalAs(UnmanagedType.LPStr)]
            public string AssetFamily;
            [MarshalAs(UnmanagedType.LPStr)]
            public string AssetModel;
            [MarshalAs(UnmanagedType.LPStr)]
            public string AssetHardware;
        }

        /// <summary>
        /// Both arrays are embedded inline at fixed sizes of 1024 and 2048 bytes, each followed by
        /// an int. The length fields say how many bytes are in use; for example, a 900-byte
        /// certificate has CertificateLength 900, followed by 124 unused bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct TSC_SSCertificates_t
        {
            // SSV2_MAX_CERTIFICATE_SIZE 1024
            [MarshalAsAttribute(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 1024)]
            public byte[] SSCertificate;
            public int CertificateLength;

            // SSV2_MAX_PRIVATEKEY_SIZE 2048
            [MarshalAsAttribute(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 2048)]
            public byte[] SSPrivateKey;
            public int PrivateKeyLength;
        }

        /// <summary>
        /// Each ByValTStr field is an inline 255-char ANSI buffer that includes the terminating
        /// null. At most 254 characters fit, and longer strings are cut off when marshaled.
        /// Certificates is embedded whole and adds its 3080 bytes to the struct, and each of the
        /// two enums takes up an int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct tscServerProfile_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string syncServer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string lookupServer;
            public int port;
            public int altPort;
            public int lookupPort;
            public TSC_SSCertificates_t Certificates;
            public tscSyncType_e syncType;
            public tscServerType_e serverType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string serverUri;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string protocol;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string proxyUrl;
        }

        /// <summary>
        /// attributes is a pointer to ANSI text, and length is a separate int. The marshaler does
        /// not fill length from the string, so the caller sets it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct tscAssetAttributes_t
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string attributes;
            public int length;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct tscAssetParameters_t
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string techId;
            [MarshalAs(UnmanagedType.LPStr)]
            public string tenantCode;
            [MarshalAs(UnmanagedType.LPStr)]
            public string MacAddress;
            [MarshalAs(UnmanagedType.LPStr)]
            public string locale;
            [MarshalAs(UnmanagedType.LPStr)]
            public string os;
        }

        /// <summary>
        /// Mixes char pointer fields with two uint fields, deployTime and quantity. In a 64-bit
        /// process each uint is followed by 4 bytes of padding, so the next pointer stays 8-byte
        /// aligned; for example, deployTime sits at offset 24 and expire at 32. The native struct
        /// must have the same layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct tscSSOption_t
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string action;
            [MarshalAs(UnmanagedType.LPStr)]
            public string assetType;
            [MarshalAs(UnmanagedType.LPStr)]
            public string clear;
            public uint deployTime;
            [MarshalAs(UnmanagedType.LPStr)]
            public string expire;
            [MarshalAs(UnmanagedType.LPStr)]
            public string feature;
            [MarshalAs(UnmanagedType.LPStr)]
            public string id;
            [MarshalAs(UnmanagedType.LPStr)]
            public string model;
            [MarshalAs(UnmanagedType.LPStr)]
            public string optionName;
            public uint quantity;
            [MarshalAs(UnmanagedType.LPStr)]
            public string tag;
            [MarshalAs(UnmanagedType.LPStr)]
            public string time;
            [MarshalAs(UnmanagedType.LPStr)]
            public string type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string upgrade;
        }

        public delegate int Managed_AntiTheftCallback_t(int cmdId, int active, int expiryTime, int powerCycles, [MarshalAs(UnmanagedType.LPStr)] string message);

        #region Public Enums

        /// <summary>
        /// Numbered from 0 by position: ERROR_CODE_FATAL is 0, ERROR_CODE_SKIP is 1 and
        /// ERROR_CODE_INVALID is 2. Inserting a member renumbers every later one.
        /// </summary>
        public enum tscErrorCode_e
        {
            ERROR_CODE_FATAL,
            ERROR_CODE_SKIP,
            ERROR_CODE_INVALID
        }

        /// <summary>
        /// Values run from UNIVERSE at 0 to UNKNOWN_SERVER_TYPE at 4, in declaration order.
        /// </summary>
        public enum tscServerType_e
        {
            UNIVERSE,
            UNIVERSE_LOOKUP,
            TPP,
            LEGACY_TPP,
            UNKNOWN_SERVER_TYPE
        }

        /// <summary>
        /// Values run from 0 to 10 by position and come straight back from native calls, so the
        /// order must match the native enum; for example, a native 4 reads as
        /// TSC_ERR_NETWORK_ERROR. A native value above 10 still converts, just without a named
        /// member.
        /// </summary>
        public enum tscResult_e
        {
            TSC_STATUS_SUCCESS,
            TSC_STATUS_SUCCESS_UPGRADE_SKIPPED,
            TSC_STATUS_SUCCESS_HOLDING_BIN,
            TSC_ERR_SYNC_FAILURE,
            TSC_ERR_NETWORK_ERROR,
            TSC_ERR_TPP_BUSY_ERROR,
            TSC_ERR_GENERAL_ERROR,
            TSC_ERR_OPEN_ERROR,
            TSC_ERR_USER_SYNC_IMMEDIATE_ABORT_ERROR,
            TSC_ERR_USER_SYNC_ABORT_ERROR,
            UNKNOWN_RESULT
        }

        /// <summary>
        /// UNKNOWN_STATE is 11, and WRITING_UPLOAD_FILE_E shares 8 with TSC_SENDING_LOG_FILE.
        /// Enum.ToString and a switch on the value therefore cannot tell those two names apart.
        /// </summary>
        public enum tscStates_e
        {
            TSC_UNINITIALIZED,
            TSC_INITIALIZED,
            TSC_CONNECTING,
            TSC_DOWNLOADING_CMD_FILE,
            TSC_RECEIVING,
            TSC_SENDING,
            TSC_DOWNLOADING_UPGRADE,
            TSC_UPGRADING,
            TSC_SENDING_LOG_FILE,
            TSC_SYNC_COMPLETE,
            TSC_ERROR,
            UNKNOWN_STATE,
            // The state numbering StrataSyncClient follows names state 8 so.
            WRITING_UPLOAD_FILE_E = TSC_SENDING_LOG_FILE
        }

        /// <summary>
        /// Used as a field type in tscServerProfile_t and as a parameter type of SyncTypeCallback,
        /// so both read the same 0 to 3 numbering.
        /// </summary>
        public enum tscSyncType_e
        {
            FTP_DSAM_ONLY,
            HTTPS_WITHOUT_CERT,
            HTTPS_WITH_CERT,
            UNKNOWN_SYNC_TYPE
        }
        #endregion



        /// <summary>
        /// cb is passed as a pointer to a marshaled copy of the callback table. The string
        /// arguments are converted to ANSI; a character the code page cannot represent is replaced
        /// by a best-fit match where one exists, and otherwise raises an exception instead of
        /// becoming a question mark.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CharSet = CharSet.Ansi, BestFitMapping = true, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscInit(ref Managed_Callbacks_t cb, [MarshalAs(UnmanagedType.LPStr)] String uniqueId, [MarshalAs(UnmanagedType.LPStr)] String password, [MarshalAs(UnmanagedType.LPStr)] String family, [MarshalAs(UnmanagedType.LPStr)] String model, [MarshalAs(UnmanagedType.LPStr)] String hardware);

        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscDestroy();

        /// <summary>
        /// A null string argument is passed to native code as a null char pointer.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscLookup([MarshalAs(UnmanagedType.LPStr)] String baseDirPath, [MarshalAs(UnmanagedType.LPStr)] String lookupServer, [MarshalAs(UnmanagedType.LPStr)] String proxyServer, [MarshalAs(UnmanagedType.LPStr)] String attribsFile);

        /// <summary>
        /// Takes the same four ANSI string arguments as tscLookup, in the same order.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscSync([MarshalAs(UnmanagedType.LPStr)] String baseDirPath, [MarshalAs(UnmanagedType.LPStr)] String lookupServer, [MarshalAs(UnmanagedType.LPStr)] String proxyUrl, [MarshalAs(UnmanagedType.LPStr)] String attribsFile);

        /// <summary>
        /// immediate is an int used as a C flag, and errorString is passed as ANSI text.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscAbortSync(int immediate, [MarshalAs(UnmanagedType.LPStr)] string errorString);

        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscGetState();

        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscDiagnostics(int enable);

        /// <summary>
        /// The marshaler copies the returned char pointer into a managed ANSI string and then frees
        /// the native pointer with CoTaskMemFree. The same applies to the other functions here that
        /// return String.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern String tscGetStateDesc(tscStates_e state);

        [DllImport("NativeStrataSyncClientLib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern String tscGetSyncTypeDesc(tscSyncType_e syncType);

        [DllImport("NativeStrataSyncClientLib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern String tscGetServerTypeDesc(tscServerType_e serverType);

        [DllImport("NativeStrataSyncClientLib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern String tscGetResultDesc(tscResult_e result);

        /// <summary>
        /// cmdId is the same kind of int command id that most of the callbacks receive as their
        /// first argument.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscSkipUpgrade([MarshalAs(UnmanagedType.LPStr)] String reason, int cmdId);

        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscUpgradeComplete();

        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscSkipOption([MarshalAs(UnmanagedType.LPStr)] String reason, int id);

        [DllImport("NativeStrataSyncClientLib.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern String tscGetClientVersion();

        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern tscResult_e tscWriteErrorToLogFile(int id, int code, [MarshalAs(UnmanagedType.LPStr)] string desc);

        /// <summary>
        /// Returns a raw int rather than a tscResult_e.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fsSetPreferedTmpDir([MarshalAs(UnmanagedType.LPStr)] String tmpDirPath);

        /// <summary>
        /// This function and the next take no arguments and return nothing, so the caller gets no
        /// result back from either.
        /// </summary>
        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void fsGetSendFileSegmentDataCallbackCleanup();

        [DllImport("NativeStrataSyncClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void fsFileSegmentReceivedCallbackCleanup();
    }
}
