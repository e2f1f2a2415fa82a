/*
 * Password prompts for setup code. A password is handled as the Base64 text of the MD5 hash of its
 * UTF-16 (Encoding.Unicode) bytes, so GetPassword and PasswordVerifierHelper.DoVerify must hash
 * the same way for stored values to match. Both verify classes pass through
 * PasswordVerifierHelper. It opens a PasswordDialog owned by the app's active window and checks
 * the entry inside the dialog's verify callback.
 */
using System.Security.Cryptography;
using System.Text;
using System;
using System.Windows;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Setup;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public class ProfilePasswordVerifier : IVerifyProfilePassword
    {
        public bool DoVerify(string passwordMD5HashBase64, string profileName)
        {
            // The localized prompt marks the profile name as {N}; it is rewritten to {0} so
            // FormatAux can insert the name.
            string messageText = MiscUtils.FormatAux(LocalizationExtensions.Localize(@"Profile/EnterPassword").Replace("{N}", "{0}"), profileName);
            return PasswordVerifierHelper.DoVerify(passwordMD5HashBase64, messageText);
        }
    }

    public class PasswordVerifier : IVerifyPassword, IAddPasswordProtection
    {
        public bool DoVerify(string passwordMD5HashBase64, string messageText)
        {
            return PasswordVerifierHelper.DoVerify(passwordMD5HashBase64, messageText);
        }

        /// <summary>
        /// Returns true and sets the hash only when the dialog is confirmed; otherwise it returns
        /// false and the out value stays null.
        /// </summary>
        public bool GetPassword(string messageText, out string passwordMD5HashBase64)
        {
            passwordMD5HashBase64 = null;
            bool verified = false;
            PasswordDialog dlg = new PasswordDialog();
            dlg.ShowVerifyField = true;
            dlg.MessageText = messageText;

            Window owner = null;
            App app = System.Windows.Application.Current as App;
            if (app != null)
            {
                owner = app.ActiveWindow;
            }

            dlg.Owner = owner;
            // An empty entry is reported as an error and a mismatch with the verify field as a
            // warning; either one makes the callback return false.
            dlg.CustomVerifyCallback = () =>
            {
                bool ok = true;
                if (MiscUtils.IsNullOrEmpty(dlg.EnteredPassword))
                {
                    ((IMessageBoxService)System.Windows.Application.Current).Show(LocalizationExtensions.Localize("EmptyPasswordError"), "", MessageBoxResponse.OK, MessageBoxType.Error);
                    ok = false;
                }
                else if (dlg.EnteredPassword != dlg.VerifyPassword)
                {
                    ((IMessageBoxService)System.Windows.Application.Current).Show(LocalizationExtensions.Localize("UnmatchedPasswordError"), "", MessageBoxResponse.OK, MessageBoxType.Warning);
                    ok = false;
                }

                return ok;
            };

            if (dlg.ShowDialog() == true)
            {
                verified = true;

                // Example: "ab" becomes the four bytes 61 00 62 00 before hashing, and the 16-byte
                // digest encodes to a 24-character Base64 string.
                using (MD5 md5 = MD5.Create())
                {
                    byte[] buffer = md5.ComputeHash(Encoding.Unicode.GetBytes(dlg.EnteredPassword));
                    passwordMD5HashBase64 = Convert.ToBase64String(buffer);
                }
            }

            return verified;
        }
    }

	static class PasswordVerifierHelper
	{
		/// <summary>
		/// A null or empty stored hash means no password is set, so the method returns true without
		/// showing a dialog. Otherwise the result is the last value the callback stored, and it
		/// stays false if the callback never ran.
		/// </summary>
		public static bool DoVerify(string passwordMD5HashBase64, string text)
		{
			bool verified = false;
			if (!MiscUtils.IsNullOrEmpty(passwordMD5HashBase64))
			{
				PasswordDialog dlg = new PasswordDialog();
				dlg.MessageText = text;
				dlg.ShowVerifyField = false;
				Window owner = null;
				App app = System.Windows.Application.Current as App;
				if (app != null)
				{
					owner = app.ActiveWindow;
				}

				dlg.Owner = owner;
				dlg.CustomVerifyCallback = () =>
				{
					byte[] buffer;

					using (MD5 md5 = MD5.Create())
					{
						buffer = md5.ComputeHash(Encoding.Unicode.GetBytes(dlg.EnteredPassword));
					}

					string hashBase64 = Convert.ToBase64String(buffer);
					// The Base64 strings are compared with ordinal equality, so any change to the
					// encoding or hash in GetPassword breaks matching.
					verified = hashBase64 == passwordMD5HashBase64;

					if (!verified)
					{
						((IMessageBoxService)System.Windows.Application.Current).Show(LocalizationExtensions.Localize("IncorrectPasswordError"), "", MessageBoxResponse.OK, MessageBoxType.Warning);
					}

					return verified;
				};

				// The dialog's return value is ignored; the outcome comes from verified, which the
				// callback captures.
				dlg.ShowDialog();
			}
			else
			{
				verified = true;
			}

			return verified;
		}
	}
}
