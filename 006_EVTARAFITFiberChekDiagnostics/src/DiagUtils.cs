/*
 * Builds a short ID for an exception in the form HHHHHHHH-TTTTTTTTTTTTTTTT: eight hex digits of
 * the hash of the exception text, then sixteen hex digits of the timestamp's ToBinary value.
 */
using System;
using System.Linq;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	public static class DiagUtils
	{
		/// <summary>
		/// Stores the ID in e.Data under "ExceptionID", so later calls for the same exception
		/// return the same ID instead of one built from a new DateTime.Now.
		/// </summary>
		public static string GetExceptionID(Exception e)
		{
			string exceptionID = null;
			if (e.Data.Contains("ExceptionID"))
				exceptionID = e.Data["ExceptionID"] as string;

			if (exceptionID != null)
				return exceptionID;

			exceptionID = GetExceptionID(e, DateTime.Now);
			e.Data["ExceptionID"] = exceptionID;

			return exceptionID;
		}

		public static string GetExceptionID(Exception e, DateTime exceptionTimestamp)
		{
			return GetExceptionID(e.ToString(), exceptionTimestamp);
		}

		public static string GetExceptionID(string exceptionString, DateTime exceptionTimestamp)
		{
			string timestampString = exceptionTimestamp.ToBinary().ToString("X16", System.Globalization.CultureInfo.InvariantCulture);

			var sMayTruncatedException = exceptionString;
			// Only the first 750 characters feed the hash, so a long exception is identified by
			// its leading part.
			if (sMayTruncatedException.Length > 750)
				sMayTruncatedException = sMayTruncatedException.Substring(0, 750);

			string exceptionHashString = ((uint)sMayTruncatedException.GetHashCode()).ToString("X8", System.Globalization.CultureInfo.InvariantCulture);

			return string.Format("{0}-{1}", exceptionHashString, timestampString);
		}
	}
}
