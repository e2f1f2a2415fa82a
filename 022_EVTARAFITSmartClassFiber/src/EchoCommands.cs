/*
 * Holds fixed string constants named for completing a profile-map, calibration, wavelength or
 * import-file load, a calibration or wavelength save, an inspection run and a date-time sync.
 * Because they are const, callers compile in their values.
 */
namespace EVTARA.FIT.SmartClassFiber
{
    public class EchoCommands
    {
        public const string EchoLoadProfileMapComplete = "PROFILE_MAP_LOAD_COMPLETE";
        public const string EchoLoadCalsComplete = "CALIBRATIONS_LOAD_COMPLETE";
        public const string EchoSaveCalComplete = "CALIBRATION_SAVE_COMPLETE";
        public const string EchoLoadWaveComplete = "WAVLENGTH_LOAD_COMPLETE";
        public const string EchoSaveWaveComplete = "WAVLENGTH_SAVE_COMPLETE";
        public const string EchoLoadImportFileComplete = "IMPORT_FILE_COMPLETE";
        public const string EchoRunInspectionComplete = "RUN_INSPECTION_COMPLETE";
        public const string EchoSyncDateTimeComplete = "SYNC_DATETIME_COMPLETE";
    }
}
