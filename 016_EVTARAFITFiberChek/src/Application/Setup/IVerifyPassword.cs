namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// Interface to a dialog  verifying a user's password.
	/// </summary>
	public interface IVerifyPassword
	{
		/// <summary>
		/// Shows the dialog and returns a value indicating whether the user successfully entered the password.
		/// </summary>
		/// <param name="passwordMD5HashBase64">The base64-encoded MD5 hash of password to be checked</param>
		bool DoVerify(string passwordMD5HashBase64, string messageText);
	}
}
