/*
 * Extends the multi-fiber workflow with a Start command that takes an IStartInfo carrying a group
 * name, a fiber name base and a starting index.
 */
using System;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
	public interface IMultiFiberWorkflowEx : IMultiFiberWorkflow
	{
		bool Started { get; }
		string GroupName { get; }
		IParameterizedCATCommand<IStartInfo> Start { get; }

		event EventHandler<StartEventArgs> OnStart;
	}

	public interface IStartInfo
	{
		string GroupName { get; set; }
		string FiberNameBase { get; set; }
		int StartingFiberIndex { get; set; }
	}
}
