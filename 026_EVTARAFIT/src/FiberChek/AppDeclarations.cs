/*
 * Enumerations and one PDF interface shared across FiberChek: image magnification, operation error
 * codes, fiber kinds and types, view modes, report formats and layouts, and scratch sensitivity
 * profiles. Many enums define alias members equal to earlier values. Aliases compare equal, and
 * ToString or Enum.GetName may return either name for a shared value.
 */
using System;

namespace EVTARA.FIT.FiberChek
{
    public enum DocumentMagType
    {
        Low,

        High,

        HighScratchView,

        Undefined,
        /// <summary>
        /// This alias shares value 2 with HighScratchView.
        /// </summary>
        Scratch = HighScratchView
    }

    /// <summary>
    /// Members 0 to 26 have explicit values. Success, SUCCESS, NoError and Operation_Success are
    /// all 0. UserCanceled and Operation_ClientCanceled are both 26.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,

        Inspection_FindHole = 1,

        Inspection_LowMag = 2,

        Inspection_HighMag = 3,

        Inspection_LowMagCore = 4,

        Inspection_HighMagCore = 5,

        Inspection_LowMagCentration = 6,

        Inspection_NoHighMagImage = 7,

        Inspection_NoLowMagImage = 8,

        Inspection_NoImages = 9,

        Inspection_ImageFail = 10,

        AutoFocus_NoPower = 11,

        AutoFocus_LowContrast = 12,

        AutoFocus_NoFocus = 13,

        AutoFocus_NoMotorDefined = 14,

        AutoFocus_ConnectionProblems = 15,

        AutoFocus_NoFiber = 16,

        AutoFocus_HardwareError = 17,

        AutoFocus_UnknownError = 18,

        PrintError = 19,

        Calibration_DevDisconnected = 20,

        Inspection_HighMagFocusTooLow = 21,

        Inspection_UnknownError = 22,

        Inspection_AccessDenied = 23,

        Inspection_DevDisconnected = 24,

        Inspection_YAxisAlignment = 25,

        Inspection_UserCanceled = 26,
        Success = None,
        SUCCESS = None,
        NoError = None,
        Operation_Success = None,
        UserCanceled = Inspection_UserCanceled,
        Operation_ClientCanceled = Inspection_UserCanceled,
        /// <summary>
        /// Members without an initializer continue from the previous value, which is the alias 26,
        /// so this member is 27 and OperationAborted ends at 55. Inserting or reordering members
        /// here changes every stored number after that point.
        /// </summary>
        AutoFocusAborted,
        AutoFocusFailed,
        AutoFocusMotorMoveError,
        BlurryCertificate,
        CaptureFailed,
        FocusMotorHardLimitReached,
        FocusMotorStalled,
        HighMagCoreSaturated,
        ImageAcquisitionFailed,
        Inspection_Completed,
        Inspection_EmptyReference,
        Inspection_GroupZoneIncorrect,
        Inspection_InvalidConnector,
        Inspection_Invalid_Measurement_Mode,
        Inspection_MismatchZones,
        Inspection_PinNotDetected,
        Inspection_ProfileDetectionFailed,
        Inspection_TooBrightOrTooDim,
        LowFocusValue,
        LowMagCoreSaturated,
        OutOfRangeAutoFocus,
        Parameter_BlurImageLQ,
        Parameter_ConnectorNotRight,
        Parameter_FocusPointBroken,
        Parameter_LensNotCleanOrDefected,
        Parameter_TipSurfaceDirty,
        Parameter_TweezerInImage,
        UncalibratedFocusMotor,
        OperationAborted
    }

    /// <summary>
    /// FK_Simplex is 0 and FK_SFP is 7, so FK_Count equals 8, the number of kinds listed before it.
    /// The order matches the FiberKind flags, whose values are 1 shifted left by this index.
    /// </summary>
    public enum FiberKindType
    {
        FK_Simplex,

        FK_Ribbon,

        FK_Jewel,

        FK_BallLens,

        FK_Custom,

        FK_E2000,

        FK_FlatLens,

        FK_SFP,

        FK_Count
    }

    /// <summary>
    /// The first eight members have XmlEnum names, so XML text can contain spaces, as in "Ball
    /// Lens". Later members serialize under their member names. None is 15, so default(FiberType)
    /// is Simplex, not None.
    /// </summary>
    [Serializable]
    public enum FiberType
    {
        [System.Xml.Serialization.XmlEnum("Simplex")]
        Simplex,
        [System.Xml.Serialization.XmlEnum("Ribbon")]
        Ribbon,
        [System.Xml.Serialization.XmlEnum("Jewel")]
        Jewel,
        [System.Xml.Serialization.XmlEnum("Ball Lens")]
        BallLens,
        [System.Xml.Serialization.XmlEnum("Custom")]
        Custom,
        [System.Xml.Serialization.XmlEnum("E2000")]
        E2000,
        [System.Xml.Serialization.XmlEnum("Flat Lens")]
        FlatLens,
        [System.Xml.Serialization.XmlEnum("SFP Fiber Stub")]
        SFP,
        CU_Contact,
        Epoxy125,
        MD,
        MD_Contact,
        MM,
        MTP,
        MultiFiber,
        None,
        PM,
        SMF,
        SM_Contact,
        Singlemode,
        Unknown,
        PcDuplex,
        BendLossDatacenter,
        BendLossFieldRecorder
    }

    public enum FiberViewMode
    {
        Camera,

        Inspection,

        ImageFile,

        Calibration
    }

    public enum FirmwareUpgradeType
    {
        P5000I
    }

    public interface IPDFEngine
    {
        void HtmlToPdf(string htmlFilePath, string pdfFilePath);

        void AddPdfAttachment(string pdfFilePath, string key, byte[] attachment);

        void AddPdfPassword(string pdfFilePath, string password);
    }

    public enum InspectionState
    {
        None,

        Running,

        Completed
    }

    public enum LogEntryType
    {
        InspectionLog,
        ArchiveLog
    }

    /// <summary>
    /// Only Low and High have XML names. Fifty is an alias of _50x, and both are 3.
    /// </summary>
    public enum MagnificationType
    {
        [System.Xml.Serialization.XmlEnum("Low")]
        Low,

        [System.Xml.Serialization.XmlEnum("High")]
        High,
        X1,
        _50x,
        x80,
        Micro125xR5600,
        TwoHundredAndFifty,
        Fifty = _50x
    }

    /// <summary>
    /// Html and Pdf are aliases that share values with HTML and PDF.
    /// </summary>
    public enum ReportFormat
    {
        HTML,
        PDF,
        FCReport,
        Word2003,
        Html = HTML,
        Pdf = PDF
    }

    /// <summary>
    /// Several names share values. Single, Basic and Standard are all 0, Consolidate and Advanced
    /// equal Consolidated (1), SmartFiber equals SmartClassFiber and AlmeTraXml equals EldeLorXml.
    /// </summary>
    public enum ReportLayout
    {
        Standard,
        Consolidated,
        EldeLorXml,
        SmartClassFiber,
        Block,
        Group,
        Landscape,
        MPO,
        OnePerPage,
        Portrait,
        Table,
        Consolidate = Consolidated,
        SmartFiber = SmartClassFiber,
        AlmeTraXml = EldeLorXml,
        Single = Standard,
        Basic = Standard,
        Advanced = Consolidated
    }

    /// <summary>
    /// Values run from 0 to 9, so each value is its profile number minus one.
    /// </summary>
    public enum ScratchSensitivityType
    {
        ST_Profile1,

        ST_Profile2,

        ST_Profile3,

        ST_Profile4,

        ST_Profile5,

        ST_Profile6,

        ST_Profile7,

        ST_Profile8,

        ST_Profile9,

        ST_Profile10
    }
}
