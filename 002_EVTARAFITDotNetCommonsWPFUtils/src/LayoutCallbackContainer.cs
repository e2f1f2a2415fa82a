using System;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Layout pass data. A handler may run the container's own pass (BaseLayoutOverride, whose result becomes
    /// OutputSize), change OutputSize, or set Handled to report OutputSize without the container's pass.
    /// </summary>
    public class LayoutCallbackEventArgs : EventArgs
    {
        private readonly Func<Size, Size> _baseLayout;

        public LayoutCallbackEventArgs(Size inputSize, Func<Size, Size> baseLayout)
        {
            InputSize = inputSize;
            OutputSize = inputSize;
            _baseLayout = baseLayout;
        }

        public Size InputSize { get; private set; }
        public Size OutputSize { get; set; }
        public bool Handled { get; set; }

        /// <summary>True once a handler ran the container's own layout pass.</summary>
        public bool BaseLayoutDone { get; private set; }

        /// <summary>Runs the container's own measure or arrange with the size and returns its result.</summary>
        public Size BaseLayoutOverride(Size size)
        {
            OutputSize = _baseLayout(size);
            BaseLayoutDone = true;
            return OutputSize;
        }
    }

    /// <summary>
    /// A decorator that lets its owner take part in the layout of its child through events.
    /// </summary>
    public class LayoutCallbackContainer : Decorator
    {
        public event EventHandler<LayoutCallbackEventArgs> OnMeasureOverride;
        public event EventHandler<LayoutCallbackEventArgs> OnArrangeOverride;

        protected override Size MeasureOverride(Size constraint)
        {
            return Run(OnMeasureOverride, constraint, base.MeasureOverride);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return Run(OnArrangeOverride, arrangeSize, base.ArrangeOverride);
        }

        private Size Run(EventHandler<LayoutCallbackEventArgs> handler, Size size, Func<Size, Size> baseLayout)
        {
            if (handler == null) return baseLayout(size);
            var args = new LayoutCallbackEventArgs(size, baseLayout);
            handler(this, args);
            return args.Handled || args.BaseLayoutDone ? args.OutputSize : baseLayout(size);
        }
    }
}
