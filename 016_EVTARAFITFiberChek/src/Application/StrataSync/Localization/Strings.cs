namespace EVTARA.FIT.FiberChek.Application.StrataSync.Localization
{
    /// <summary>
    /// Translation keys of the StrataSync status and result texts. The text is looked up in
    /// TranslationTables by key; a key that has no translation shows as itself.
    /// </summary>
    public static class Strings
    {
        public const string Initializing = "Initializing...";
        public const string Connecting = "Connecting...";
        public const string DownloadingFiles = "Downloading files...";
        public const string UploadingFiles = "Uploading files...";
        public const string SyncComplete = "Sync complete.";
        public const string Error = "Error";
        public const string Unknown = "Unknown";
        public const string Success = "Success";
        public const string SuccessHoldingBin = "Success. The device is in the holding bin.";
        public const string Error_SyncFailure = "Sync failure.";
        public const string Error_NetworkError = "Network error.";
        public const string Error_TPPBusy = "The server is busy.";
        public const string Error_GeneralError = "General error.";
        public const string Error_OpenError = "Open error.";
        public const string Error_SyncImmediatebortError = "Sync aborted.";
        public const string Error_UserAbort = "Cancelled by the user.";
        public const string Error_NoAccountID = "No account ID.";
    }
}
