using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	/// <summary>
	/// Persists job definitions and reports when a batch of changes has been written.
	/// </summary>
	public interface IJobDefinitionStore
	{
		IEnumerable<IJobDefinition> GetJobDefinitions();
		event EventHandler ChangesCommitted;

		/// <summary>
		/// Saves and deletes are applied in one call, after which ChangesCommitted is raised.
		/// </summary>
		void CommitChanges(IEnumerable<IJobDefinition> savedJobs, IEnumerable<IJobDefinition> deletedJobs);

		/// <summary>
		/// Tries to create an IJobDefinition by loading a file.
		/// </summary>
		/// <exception cref="Exception"/>
		IJobDefinition TryLoadFromFile(string filePath);
	}
}
#pragma warning restore 1591
