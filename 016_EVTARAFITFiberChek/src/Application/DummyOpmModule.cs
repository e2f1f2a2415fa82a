/*
 * Placeholder model and OPM module with empty bodies: constructing DummyModel and calling Load
 * have no effect.
 */
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.FiberChek.Application
{
    public class DummyModel : IDummyModel
    {
        public DummyModel()
        {
        }
    }

    public class DummyOPMModule : IOPMModule
    {
        public void Load()
        {
        }
	}
}
