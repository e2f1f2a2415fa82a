using System;
using System.Collections.Generic;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications
{
	/// <summary>
	/// A <i>strategy chain</i> is a list of strategies that can be <see cref="Add">added</see> and <see cref="Remove">removed</see> from the chain
	/// dynamically as well as a method for resolving the chain (applying all strategies in order).
	/// </summary>
	public class StrategyChain<T> : IStrategyChain<T>
	{
		/// <summary>
		/// Used when the StrategyChain is constructed without specifying a chaining function.
		/// Only returns the <see cref="BaseValue"/>.
		/// </summary>
		public static readonly Func<T, T, T> BaseValueChainingFunction = (t1, t2) => t2;

		protected T _baseValue;
		protected WeakReferenceCollection<IStrategyChain<T>> _chainedStrategies;
		protected Func<T, T, T> _chainingFunction;
		protected T _effectiveValue;
		protected IEqualityComparer<T> _eqComp;

		/// <summary>
		/// Initializes a new instance of the <see cref="StrategyChain&lt;T&gt;"/> class where the <see cref="ChainingFunction"/> is initialized to <see cref="BaseValueChainingFunction"/>.
		/// </summary>
		public StrategyChain() :
			this(StrategyChain<T>.BaseValueChainingFunction, default(T))
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="StrategyChain&lt;T&gt;"/> class.
		/// </summary>
		public StrategyChain(Func<T, T, T> chainingFunction) :
			this(chainingFunction, default(T))
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="StrategyChain&lt;T&gt;"/> class.
		/// </summary>
		public StrategyChain(Func<T, T, T> chainingFunction, T baseValue) :
			this(chainingFunction, baseValue, EqualityComparer<T>.Default)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="StrategyChain&lt;T&gt;"/> class.
		/// </summary>
		public StrategyChain(Func<T, T, T> chainingFunction, T baseValue, IEqualityComparer<T> equalityComparer)
		{
			if (chainingFunction == null)
				throw new ArgumentNullException("chainingFunction");
			if (equalityComparer == null)
				throw new ArgumentNullException("equalityComparer");

			_chainingFunction = chainingFunction;
			_chainedStrategies = new WeakReferenceCollection<IStrategyChain<T>>();
			// The effective value starts equal to the base value, and no EffectiveValueChanged is
			// raised here.
			_effectiveValue = _baseValue = baseValue;
			_eqComp = equalityComparer;
		}

		#region IStrategyChain<T> Members

		/// <summary>
		/// Occurs when <see cref="EffectiveValue"/> of this strategy is changed.
		/// </summary>
		public event EventHandler EffectiveValueChanged;

		/// <summary>
		/// Gets a value of type <typeparamref name="T"/> that is the <b>base</b> value for this strategy.
		/// </summary>
		public T BaseValue
		{
			get { return _baseValue; }
			set
			{
				// Assigning a value equal to the current one by the comparer does not recompute
				// the chain.
				if (!_eqComp.Equals(_baseValue, value))
				{
					_baseValue = value;
					UpdateEffectiveValue();
				}
			}
		}

		/// <summary>
		/// Gets a value of type <typeparamref name="T"/> that is the <b>effective</b> value for this strategy.
		/// </summary>
		public T EffectiveValue
		{
			get { return _effectiveValue; }
			protected set
			{
				// EffectiveValueChanged fires only when the recomputed value differs by the
				// comparer.
				if (!_eqComp.Equals(_effectiveValue, value))
				{
					_effectiveValue = value;
					if (EffectiveValueChanged != null)
						EffectiveValueChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the effective value corresponding to the value chain.
		/// </summary>
		/// <param name="previousValue">The effective value of the previous strategy in the chain.</param>
		/// <returns>The effective value corresponding to the value chain.</returns>
		public T GetEffectiveValue(T previousValue)
		{
			// This chain's own base value is combined with the incoming value first, then passed
			// through each chained strategy in insertion order. Example with (a, b) => a + b, base
			// 1 and two children with bases 2 and 3: GetEffectiveValue(10) gives 11, then 13, then
			// 16.
			T ret = _chainingFunction(previousValue, _baseValue);
			foreach (var stgy in _chainedStrategies)
				ret = stgy.GetEffectiveValue(ret);
			return ret;
		}
		
		/// <summary>
		/// Adds a chained strategy
		/// </summary>
		/// <param name="strategy">A strategy to add.</param>
		/// <exception cref="ArgumentNullException"><para><paramref name="strategy"/> is <see langword="null"/>.</para></exception>
		public void Add(IStrategyChain<T> strategy)
		{
			// A chain must not be added to itself or to one of its descendants, or
			// GetEffectiveValue recurses without end.
			if (strategy == null)
				throw new ArgumentNullException("strategy");

			_chainedStrategies.Add(strategy);
			// Subscribing lets this chain recompute when a child's effective value changes. Adding
			// the same strategy twice subscribes twice, and each Remove drops one subscription.
			strategy.EffectiveValueChanged += chainedStgy_EffectiveValueChanged;
			UpdateEffectiveValue();
		}

		/// <summary>
		/// Removes the first occurrance of a specific value from the <see cref="StrategyChain&lt;T&gt;"/>.
		/// </summary>
		/// <param name="strategy">The strategy to remove.</param>
		/// <exception cref="ArgumentNullException"><para><paramref name="strategy"/> is <see langword="null"/>.</para></exception>
		public void Remove(IStrategyChain<T> strategy)
		{
			if (strategy == null)
				throw new ArgumentNullException("strategy");

			_chainedStrategies.Remove(strategy);
			strategy.EffectiveValueChanged -= chainedStgy_EffectiveValueChanged;
			UpdateEffectiveValue();
		}

		#endregion

		#region Private Methods

		protected void UpdateEffectiveValue()
		{
			// Starts from the raw base value and does not call this chain's own chaining function.
			// With the example above, the effective value is (1 + 2) + 3 = 6.
			T val = _baseValue;
			foreach (var stgy in _chainedStrategies)
				val = stgy.GetEffectiveValue(val);

			// This will fire EffectiveValueChanged event if new value is different than current
			EffectiveValue = val;
		}

		private void chainedStgy_EffectiveValueChanged(object sender, EventArgs e)
		{
			UpdateEffectiveValue();
		}

		#endregion
	}
}
