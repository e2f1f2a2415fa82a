using System;

namespace EVTARA.FIT.Applications.Commanding
{
    /// <summary>
    /// The strategy chain that decides a command's IsSupported.
    /// </summary>
    public interface IIsSupportedStrategy : IStrategyChain<bool>
    {
        event EventHandler IsSupportedChanged;
    }
}
