/*
 * Plain data holders for stack-walk results. CallerInfo pairs a caller family with an optional
 * member name. APICallInfo collects the API type, the member name and up to two caller levels
 * filled in by AutomationUstats.GetAPICallInfo.
 */
using System;

namespace EVTARA.FIT.Analytics
{
    public class CallerInfo
    {
        public CallerInfo()
        {
        }

        public CallerInfo(string member, CallerFamily family)
        {
            Member = member;
            Family = family;
        }

        public string Member
        {
            get;
            set;
        }

        public CallerFamily Family
        {
            get;
            set;
        }

        /// <summary>
        /// These static instances are shared by every GetCallerInfo result. Only ExampleCode has a
        /// Member, and that text is what DoRecordAPICall looks for when adding "clr1".
        /// </summary>
        public static readonly CallerInfo Unknown = new CallerInfo(null, CallerFamily.Unknown);

        public static readonly CallerInfo Internal = new CallerInfo(null, CallerFamily.Internal);

        public static readonly CallerInfo External = new CallerInfo(null, CallerFamily.External);

        public static readonly CallerInfo ExampleCode = new CallerInfo("ExampleCode", CallerFamily.ExampleCode);

        public static readonly CallerInfo Remote = new CallerInfo(null, CallerFamily.Remote);
    }

    public class APICallInfo
    {
        public APICallInfo()
        {
        }

        public string Type
        {
            get;
            set;
        }

        public string Member
        {
            get;
            set;
        }

        public string Caller0
        {
            get;
            set;
        }

        public string Caller1
        {
            get;
            set;
        }

        /// <summary>
        /// The default value, 0, is Unknown, so a new instance reports neither IsInternal nor
        /// IsRemote.
        /// </summary>
        public CallerFamily Caller0Family
        {
            get;
            set;
        }

        public CallerFamily Caller1Family
        {
            get;
            set;
        }

        /// <summary>
        /// Only the first-level caller is checked. A helper called from internal code is therefore
        /// still recorded.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                return Caller0Family == CallerFamily.Internal;
            }
        }

        public bool IsRemote
        {
            get
            {
                return Caller0Family == CallerFamily.Remote;
            }
        }
    }
}
