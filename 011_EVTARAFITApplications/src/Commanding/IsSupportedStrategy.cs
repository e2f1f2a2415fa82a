/*
 * A bool strategy chain for a command's IsSupported flag. It starts with a base value of true, so
 * a command counts as supported until a strategy changes that.
 */
using System;

namespace EVTARA.FIT.Applications.Commanding
{
    public class IsSupportedStrategy : StrategyChain<bool>, IIsSupportedStrategy
    {
        public IsSupportedStrategy()
            : base(ChainingFunctions.BaseValue, true)
        {
        }

        public IsSupportedStrategy(Func<bool, bool, bool> chainingFunction)
            : base(chainingFunction, true)
        {
        }

        /// <summary>
        /// Alias for EffectiveValueChanged; CATCommandBase subscribes here to raise its own
        /// IsSupported notifications.
        /// </summary>
        public event EventHandler IsSupportedChanged
        {
            add { this.EffectiveValueChanged += value; }
            remove { this.EffectiveValueChanged -= value; }
        }
    }
}
