using System;
using EVTARA.FIT.Devices;
using EVTARA.FIT.ENI;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.ENI
{
    public class ErrorInfo
    {
        public int Level { get; set; }
        public string Message { get; set; }

        public ErrorInfo(int level, string message)
        {
            Level = level;
            Message = message;
        }
        public override string ToString()
        {
            return string.Format("{0}, {1}", Level, Message);
        }

        /// <summary>
        /// Splits at the first comma only, so commas inside the message are kept, e.g.
        /// "-113,\"Undefined header\"" gives level -113. A null, empty or comma-free input returns
        /// null, and a non-numeric level becomes 0.
        /// </summary>
        public static ErrorInfo Parse(string fromDevice)
        {
            ErrorInfo errInfo = null;
            if (!string.IsNullOrEmpty(fromDevice))
            {
                string[] parts = fromDevice.Split(new char[] { ','}, 2);
                if(parts.Length == 2)
                {
                    errInfo = new ErrorInfo(MiscUtils.TryParseInt(parts[0], 0), parts[1].Trim(new char[]{ '\"'}));
                }
            }
            return errInfo;
        }

        /// <summary>
        /// Error levels the device reports besides the negative SCPI error codes.
        /// </summary>
        public static class Levels
        {
            /// <summary>
            /// An information the device shows without blocking its screen (e.g. after a screen shot).
            /// </summary>
            public const int NON_MODAL_INFO = 1;
        }

        public static readonly ErrorInfo NoError = new ErrorInfo(0, "No error");
        public static readonly ErrorInfo Unknown = new ErrorInfo(int.MinValue, "Unknown");

        /// <summary>
        /// The hash is Level XOR the message hash; Equals and == compare only hashes, so distinct
        /// values can compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            // combine hashcode
            if(Message == null) return Level;
            return Level ^ Message.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is ErrorInfo && ((ErrorInfo)obj).GetHashCode() == this.GetHashCode();
        }

        public static bool operator==(ErrorInfo e1, ErrorInfo e2)
        {
            // covers case where both are null
            if(((object)e1 == null) && ((object)e2 == null)) return true;
            // covers case where one or the other is null
            if(((object)e1 == null) != ((object)e2 == null)) return false;
            // compare normally
            return e1.GetHashCode() == e2.GetHashCode();
        }

        public static bool operator !=(ErrorInfo e1, ErrorInfo e2)
        {
            return !(e1 == e2);
        }
    }
}
