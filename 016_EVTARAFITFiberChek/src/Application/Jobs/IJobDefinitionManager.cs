/*
 * Exposes the observable read-only list of jobs, a settable selected job, and commands to create,
 * duplicate, edit and delete jobs.
 */
using System.Collections.ObjectModel;
using cat = EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface IJobDefinitionManager
	{
		ReadOnlyObservableCollection<IJobDefinition> Jobs { get; }
		IJobDefinition SelectedJob { get; set; }

		cat.ICATCommand New { get; }
		cat.ICATCommand Duplicate { get; }
		cat.ICATCommand Edit { get; }
		cat.ICATCommand Delete { get; }
	}
}
