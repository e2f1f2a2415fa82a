namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// Interface to a dialog for entering a new pacu password.
	/// </summary>
	public interface IAddPasswordProtection
	{
		/// <summary>
		/// Shows the dialog and returns a value indicating whether the user successfully entered the password.
		/// </summary>
		/// <param name="passwordMD5HashBase64">The base64-encoded MD5 hash of the new password</param>
		bool GetPassword(string messageText, out string passwordMD5HashBase64);
	}
}
