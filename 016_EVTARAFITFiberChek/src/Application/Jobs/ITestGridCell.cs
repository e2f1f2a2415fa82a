/*
 * One cell of a test grid: its column and row, test name, emptiness flag, and a settable nullable
 * bool result.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface ITestGridCell
	{
		Nullable<bool> TestResult { get; set; }
		int Column { get; }
		int Row { get; }
		string TestName { get; }
		bool IsEmpty { get; }
	}
}
