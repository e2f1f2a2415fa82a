/*
 * Contract for reading and writing the StrataSyncInfo settings object.
 */
namespace EVTARA.FIT.FiberChek.Database
{
    public interface IStrataSyncInfoStore
    {
        StrataSyncInfo GetStrataSyncInfo();
        void PutStrataSyncInfo(StrataSyncInfo strataSyncInfo);
    }
}
