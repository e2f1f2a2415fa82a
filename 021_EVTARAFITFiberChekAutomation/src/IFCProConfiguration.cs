/*
 * Groups the language, microscope, report and OPM option sets and the user info into one
 * configuration object. IWindow hands it out through GetConfig and takes it back through
 * CommitConfig. GetProfiles is kept only for compatibility.
 */
using System;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.OPM;

namespace EVTARA.FIT.FiberChek.Automation
{
	public interface IFCProConfiguration
	{
		ILanguageOptions LanguageOptions { get; }
		IMicroscopeOptions MicroscopeOptions { get; }
		IReportOptions ReportOptions { get; }
		IOPMOptions OPMOptions { get; }

		[Obsolete( "This is no longer supported as of FiberChekPRO version 2.3. Changes to the returned profiles have no effect." )]
		IImmutableArray<IConfigurableProfile> GetProfiles( IMicroscope microscope );
		IUserInfo UserInfo { get; }

	}
}
