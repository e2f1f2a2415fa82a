/*
 * Report option setup contract: a left-right chooser of info fields, the reporting settings, an
 * example file name, and a settable field separator.
 */
using cat = EVTARA.FIT.Applications.Commanding;
using Analytics = EVTARA.FIT.Analytics;
using FCRDatabase = EVTARA.FIT.FiberChek.Database;
using NEW = EVTARA.FIT.FiberChek.NEW;
using Applications = EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IReportOptionsSetup
	{
		Applications.ILeftRightChooser<FCRDatabase.InfoField> FieldChooser { get; }

		NEW.Settings.IReporting Settings { get; }

		string FileNameExample { get; }

		FCRDatabase.FieldSeparator FieldSeparator { get; set; }
	}
}
