/*
 * Exposes a boolean strategy chain as a command's can-execute source. Both constructors pass true
 * to the base, the default one combines values with ChainingFunctions.BaseValue, and
 * CanExecuteChanged forwards its handlers to EffectiveValueChanged.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.Events;
using System.Windows;

namespace EVTARA.FIT.Applications.Commanding
{
	public class CanExecuteStrategy : StrategyChain<bool>, ICanExecuteStrategy
	{
		public CanExecuteStrategy() : base(ChainingFunctions.BaseValue, true)
		{
		}

		public CanExecuteStrategy(Func<bool, bool, bool> chainingFunction) : base(chainingFunction, true) {

		}

		#region ICanExecuteStrategy Members

		public event EventHandler CanExecuteChanged
		{
			add { EffectiveValueChanged += value; }
			remove { EffectiveValueChanged -= value; }
		}

		#endregion
	}
}
