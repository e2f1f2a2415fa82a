/*
 * A device filter that takes its settings as JSON and has enable and filter-all switches.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
    public interface IDeviceFilter
    {
        void ApplyFilter(string json);

        bool IsEnabled { get; set; }

        bool FilterAll { get; set; }
    }
}
