/*
 * A Grid that answers WPF's request for its UI Automation peer with a GenericAutomationPeer built
 * from itself.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;

namespace ProFit.Controls.General.WPF
{
    public class AutomationGrid : System.Windows.Controls.Grid
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GenericAutomationPeer(this);
        }

    }
}
