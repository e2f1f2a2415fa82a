/*
 * Gives a test label for each index. Count and IsFixedCount describe how many labels there are.
 */
namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public interface ITestLabelProvider
    {
        bool IsFixedCount { get; }
        int Count { get; }
        string GetTestLabel(int index);
    }
}
