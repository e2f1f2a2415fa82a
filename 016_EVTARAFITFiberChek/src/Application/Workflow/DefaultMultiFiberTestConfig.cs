/*
 * Names the fibers of a multi-fiber test from the stored user info, serving both the application's
 * and the automation layer's configuration interfaces; the automation members forward to the
 * public ones.
 */
using System;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public class DefaultMultiFiberTestConfig : IMultiFiberTestConfiguration, Automation.Inspection.IMultiFiberTestConfiguration
    {
        private IUserInfoStore _userInfoStore;

        #region Constructor and Properties

        public DefaultMultiFiberTestConfig(IUserInfoStore userInfoStore)
        {
            if(userInfoStore == null)
                throw new ArgumentNullException("userInfoStore");
            _userInfoStore = userInfoStore;
            // The default is one digit; the multi-fiber workflow raises it to three after
            // construction.
            MinFiberNumberDigits = 1;
        }

        internal int MinFiberNumberDigits
        {
            get;
            set;
        }

        #endregion Constructor and Properties

        #region IMultiFiberTestConfiguration Members

        public int? FixedSize
        {
            get { return null; }
        }

        /// <summary>
        /// Joins the base name, the separator and the one-based fiber number zero-padded to
        /// MinFiberNumberDigits, reading user info afresh on each call. Example: with a blank base
        /// name, separator "_", three digits and index 4, the result is the localized "Fiber" text
        /// followed by "_005". Values below 1 are treated as 1.
        /// </summary>
        public string GetTestName(int fiberIndex)
        {
            var userInfo = _userInfoStore.GetUserInfo();
            var fiberIDName = userInfo.FiberID.Name;
            if (MiscUtils.IsNullOrWhiteSpace(fiberIDName))
                fiberIDName = "Fiber".Localize();

            var minFiberNumberDigits = Math.Max(1, MinFiberNumberDigits);
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2:d" + minFiberNumberDigits.ToInvariantString() + "}",
                fiberIDName,
                userInfo.FieldSeparatorField.Value,
                fiberIndex + 1);
        }

        public LocalizedString GetUILabel(int fiberIndex, bool isLive)
        {
            return new LocalizedString(GetTestName(fiberIndex), true);
        }

        #region IMultiFiberTestConfiguration Members (FiberChek.Automation)

        int? Automation.Inspection.IMultiFiberTestConfiguration.FixedSize
        {
            get { return FixedSize; }
        }

        string Automation.Inspection.IMultiFiberTestConfiguration.GetTestName(int fiberIndex)
        {
            return GetTestName(fiberIndex);
        }

        string Automation.Inspection.IMultiFiberTestConfiguration.GetUILabel(int fiberIndex, bool isLive)
        {
            var label = GetUILabel(fiberIndex, isLive);
            // Converts the localized label to plain text and passes null through unchanged.
            return label != null ? label.ToString() : null;
        }

        #endregion IMultiFiberTestConfiguration Members (FiberChek.Automation)

        #endregion IMultiFiberTestConfiguration Members
    }
}
