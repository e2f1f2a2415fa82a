/*
 * Contract for a view that shows a list of scope associations and returns a bool.
 */
using EVTARA.FIT.DotNetCommons;
using System.Collections.Generic;
namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IProfileToMicAssociationEditorView
	{
		bool Show(IList<ScopeAssociation> associations);
	}
}
