/*
 * Supplies a UI Automation peer for framework elements that reports the owning control's runtime
 * type name as its class name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace EVTARA.FIT.FiberChek.UI.CustomControls
{
    public class CustomElementAutomationPeer : FrameworkElementAutomationPeer
    {
        public CustomElementAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }
    }
}
