/*
 * A label provider that can load its labels from a persistence file and keeps that file's path.
 */
namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface IPersistableTestLabelProvider : ITestLabelProvider
    {
        string PersistenceFile { get; set; }

        void LoadFromFile(string persistenceFile);
    }
}
