/*
 * Read-only job definition: a name, its fiber map, identity and version metadata, and a read-only
 * string dictionary of job info.
 */
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface IJobDefinition
	{
		IFiberMapDefinition FiberMapDefinition { get; }
		string Name { get; }
		IJobDefinitionMetadata Metadata { get; }
		ReadOnlyDictionary<string, string> JobInfo { get; }
	}
}
