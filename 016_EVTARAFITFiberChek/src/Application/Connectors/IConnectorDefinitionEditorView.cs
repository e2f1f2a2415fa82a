/*
 * Abstracts a view that shows a connector-definition edit model and returns a bool result.
 */
namespace EVTARA.FIT.FiberChek.Application.Connectors
{
    public interface IConnectorDefinitionEditorView
    {
        bool Show(IConnectorDefinitionEditModel model);
    }
}
