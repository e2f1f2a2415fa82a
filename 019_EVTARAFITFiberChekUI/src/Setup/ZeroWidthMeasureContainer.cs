/*
 * Decorator that measures its child one unit narrower than the width it may take.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    class ZeroWidthMeasureContainer : Decorator
    {
		protected override Size MeasureOverride(Size constraint) {
			// Width 200 with no MaxWidth measures the child at 199, and the width never goes below
			// 0.
			return base.MeasureOverride(new Size(Math.Max(0, Math.Min(constraint.Width, MaxWidth) - 1), constraint.Height));
		}
    }
}
