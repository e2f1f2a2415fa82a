/*
 * Editable job definition with a mutable name, a fiber map edit model and a job info dictionary,
 * plus GetErrors returning an array of error codes.
 */
using System.Collections.Generic;
namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface IJobDefinitionEditModel
	{
		IFiberMapDefinitionEditModel FiberMapDefinition { get; }
		string Name { get; set; }

		JobDefinitionEditModel.ErrorCode[] GetErrors();
		IDictionary<string, string> JobInfo { get; }
	}
}
