/*
 * An ItemsControl that answers WPF's request for its UI Automation peer with a
 * GenericAutomationPeer given only this control.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;

namespace ProFit.Controls.General.WPF
{
    public class AutomationItemsControl : System.Windows.Controls.ItemsControl
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new GenericAutomationPeer(this);
        }

    }
}
