/*
 * Button that raises a direct-routed PreviewClick event before its normal click handling. If any
 * handler marks that event handled, base OnClick, and with it Click, does not run.
 */
using System.Windows.Controls;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI
{
    public class PreviewClickButton : Button
    {
        public static readonly RoutedEvent PreviewClickEvent = EventManager.RegisterRoutedEvent(
            "PreviewClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PreviewClickButton));

        public event RoutedEventHandler PreviewClick
        {
            add { AddHandler(PreviewClickEvent, value); }
            remove { RemoveHandler(PreviewClickEvent, value); }
        }

        protected override void OnClick()
        {
            var args = new RoutedEventArgs(PreviewClickEvent, this);
            RaiseEvent(args);

            if (!args.Handled)
            {
                base.OnClick();
            }
        }
    }
}
