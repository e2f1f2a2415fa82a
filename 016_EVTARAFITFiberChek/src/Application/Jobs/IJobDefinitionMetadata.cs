/*
 * Identity and version of a job definition: a Guid, an int version and a method that increments
 * it.
 */
using System;


namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface IJobDefinitionMetadata
	{
		Guid UID { get; }
		int Version { get; }

		void IncrementVersion();
	}
}
