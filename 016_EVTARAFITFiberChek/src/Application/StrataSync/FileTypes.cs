/*
 * String constants that name the asset types of uploaded files. Each one starts with the
 * "TESTDATA." prefix.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public static class FileTypes
    {
        public const string InspectionReport = "TESTDATA.Inspection Report";
        public const string JobStatusReport = "TESTDATA.Job Status Report";
        public const string Image = "TESTDATA.Image";
        public const string OPM = "TESTDATA.Power";
    }
}
