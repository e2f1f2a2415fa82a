/*
 * Serializable pair of a microscope's full name and a Base64 password hash string.
 */
using System;

namespace EVTARA.FIT.FiberChek.Database
{
    [Serializable]
    internal class CalibrationSecurityEntry
    {
        public CalibrationSecurityEntry()
        {
        }

        public string MicroscopeFCProFullName { get; set; }

        public string PasswordHashBase64 { get; set; }
    }
}
