using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// The user info page titled for the job (operator, customer, job ID, location, cable ID and
    /// two custom fields). Two custom fields may not share a name: closing with changes then
    /// raises ValidationFailed and keeps the page open.
    /// </summary>
    public class JobInfoSetup : UserInfoSetup
    {
        public JobInfoSetup(EVTARA.FIT.Applications.Events.IEventScope eventSvc, ILoggerFactory loggerFactory, IUserInfoStore userInfoStore, IReporting reportingSettings)
            : base(eventSvc, loggerFactory, userInfoStore, reportingSettings)
        {
            this._name = new LocalizedString("Job Info");
        }

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        protected override void CloseImpl(bool commitChanges)
        {
            if (commitChanges && CustomUserField1 != null && CustomUserField2 != null &&
                !String.IsNullOrEmpty(CustomUserField2.Name) && MiscUtils.EqualsIgnoreCase(CustomUserField1.Name, CustomUserField2.Name))
            {
                if (ValidationFailed != null)
                    ValidationFailed(this, new ValidationFailedEventArgs("CustomUserField2.Name", "The custom fields must have different names.".Localize()));
                return;
            }
            base.CloseImpl(commitChanges);
        }
    }
}
