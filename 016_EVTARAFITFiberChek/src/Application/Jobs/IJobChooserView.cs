/*
 * Contract for a view that is given the available job definitions and returns the one chosen.
 */
using System.Collections.Generic;
namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface IJobChooserView
	{
		IJobDefinition Show(IEnumerable<IJobDefinition> availableJobDefinitions);
	}
}
