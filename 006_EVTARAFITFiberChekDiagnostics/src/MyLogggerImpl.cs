/*
 * Exposes log4net's protected Logger constructor publicly, adding no other behavior.
 */
using log4net;
using log4net.Repository.Hierarchy;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
    class MyLogggerImpl : Logger
    {
        public MyLogggerImpl(string name)
            : base(name)
        {
        }
    }
}
