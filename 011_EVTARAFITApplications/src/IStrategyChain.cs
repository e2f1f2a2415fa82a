using System;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Represents a strategy for multi-condition evaluation that supports strategy chaining.
    /// </summary>
    public interface IStrategyChain<T>
    {
        /// <summary>
        /// BaseValue is what PropertyEvaluator targets. EffectiveValue is what commands read as
        /// CanExecute and IsSupported.
        /// </summary>
        T BaseValue { get; set; }

        T EffectiveValue { get; }

        T GetEffectiveValue(T previousValue);

        event EventHandler EffectiveValueChanged;

        void Add(IStrategyChain<T> strategy);

        void Remove(IStrategyChain<T> strategy);
    }
}
