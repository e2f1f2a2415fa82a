/*
 * Carries the parameters for starting a workflow run; only FieldSeparator is fixed at
 * construction, and the other values, including Accepted, remain settable.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Workflow {
	public class StartEventArgs : EventArgs, IStartInfo {
		public StartEventArgs(string fieldSeparator) {
			FieldSeparator = fieldSeparator;
		}

		public string FieldSeparator { get; private set; }

		public string GroupName { get; set; }

		public string FiberNameBase { get; set; }

		public int StartingFiberIndex { get; set; }

		public bool Accepted { get; set; }
	}
}
