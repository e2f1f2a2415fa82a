/*
 * Provides four fixed functions that fold two booleans, b1 then b2, into one; PreviousValue keeps
 * b1 and BaseValue keeps b2, so for (false, true) they give false and true.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.Events;
using System.Windows;

namespace EVTARA.FIT.Applications.Commanding
{
	/// <summary>
	/// Predefined binary order dependent operations.
	/// </summary>
	public static class ChainingFunctions
	{
		public readonly static Func<bool, bool, bool> PreviousValue =
			(b1, b2) => b1;

		public readonly static Func<bool, bool, bool> BaseValue =
			(b1, b2) => b2;

		public readonly static Func<bool, bool, bool> AND =
			(b1, b2) => b1 && b2;

		public readonly static Func<bool, bool, bool> OR =
			(b1, b2) => b1 || b2;

	}
}
