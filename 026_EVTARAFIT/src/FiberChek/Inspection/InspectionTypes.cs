using System;

namespace EVTARA.FIT.FiberChek.Inspection
{
    [Flags]
    public enum InspectionMagType
    {
        /// <summary>
        /// Both is Low | High, so a test for Low also matches Both.
        /// </summary>
        Low = 1,
        High = 2,
        Both = 3,
    }

    public enum ScratchType
    {
        Light,
        Dark
    }

    /// <summary>
    /// Values are fixed and may match native codes. Undefined means no result is available yet.
    /// </summary>
    public enum TestResult
    {
        /// <summary>
        /// Defect test passed
        /// </summary>
        Pass = 0,

        /// <summary>
        /// Defect test failed
        /// </summary>
        Fail = 1,

        /// <summary>
        /// Error code
        /// </summary>
        FindHole_Error = 6,

        /// <summary>
        /// Error code
        /// </summary>
        LowMag_Error = 10,

        /// <summary>
        /// Error code
        /// </summary>
        HighMag_Error = 18,

        /// <summary>
        /// Error code
        /// </summary>
        LowMagCore_Error = 34,

        /// <summary>
        /// Error code
        /// </summary>
        HighMagCore_Error = 66,

        /// <summary>
        /// Error code
        /// </summary>
        LowMagCentration_Error = 130,

        /// <summary>
        /// Error code
        /// </summary>
        NoCalibration = 258,

        /// <summary>
        /// Diagnostic Result: Cladding Diameter not definable for defect test
        /// </summary>
        CladdingDiameter = 514,

        /// <summary>
        /// Error code
        /// </summary>
        UnknownError = 1026,

        /// <summary>
        /// Inspection has not completed
        /// </summary>
        Undefined = -1
    }
}
