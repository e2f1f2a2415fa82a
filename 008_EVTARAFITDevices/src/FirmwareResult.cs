namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// The outcome of a firmware update.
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
