namespace EVTARA.FIT.SmartClassFiber
{
	/// <summary>
	/// The outcome of a firmware update. (In the namespace its callers name; kept in this part, below the
	/// SmartClassFiber part, because the hosts of several parts report it.)
	/// </summary>
	public enum FirmwareResult
	{
		Unknown,
		Aborted,
		ApplicationStartFailure,
		BitmapFailure,
		BootFileFailure,
		Complete,
		Completed,
		ConnectionLost,
		CorruptFlash,
		DeleteFileFailure,
		Error,
		FirmwareNotFound,
		FirmwareSuccess,
		FontFailure,
		InvalidFirmware,
		NoFirmware,
		NotUpdated,
		OtherFailure,
		RecoverableError,
		SaveFileFailure,
		StringsFailure,
		Success,
		SuccessRebootRequired,
		UploadFailed,
		V2OpmUpdateFailure,
	}
}
