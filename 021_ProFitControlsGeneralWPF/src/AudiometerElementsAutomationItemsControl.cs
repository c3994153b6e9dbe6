/*
 * An ItemsControl that answers WPF's request for its UI Automation peer with a
 * GenericAutomationPeer built from this control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    public class AudiometerElementsAutomationItemsControl : ItemsControl
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The type list handed over holds Rectangle and GroupItem only.
            return new GenericAutomationPeer(
                this,
                new List<System.Type>()
                {
                    typeof(Rectangle),
                    typeof(GroupItem),
                });
        }
    }
}
