/*
 * Expands a placeholder at the start of a path string into the matching Windows special folder or
 * the userprofile environment variable, then turns forward slashes into backslashes.
 */
using System;

namespace EVTARA.FIT.FiberChek.BT
{
    public static class SyncAgentPathsExtension
    {
        public static String ExpandPathConstant(this String stringToExpand)
        {
            String retVal = stringToExpand;
            // Only a token at the start is checked and only the first matching branch runs, though
            // Replace swaps every copy of that token; "{appdata}/a/b" becomes the ApplicationData
            // path followed by "\a\b".
            if (stringToExpand.StartsWith("{commonappdata}"))
            {
                retVal = stringToExpand.Replace("{commonappdata}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
            else if (stringToExpand.StartsWith("{user.docs}"))
            {
                retVal = stringToExpand.Replace("{user.docs}", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            else if (stringToExpand.StartsWith("{appdata}"))
            {
                retVal = stringToExpand.Replace("{appdata}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            else if (stringToExpand.StartsWith("{programfiles}"))
            {
                retVal = stringToExpand.Replace("{programfiles}", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            }
			else if (stringToExpand.StartsWith("{userprofile}"))
			{
				retVal = stringToExpand.Replace("{userprofile}", Environment.GetEnvironmentVariable("userprofile"));
			}

            // This runs even when no token matched, so plain paths get backslashes too; a null
            // input throws at the first StartsWith.
            return retVal.Replace('/', '\\');
        }
    }
}
