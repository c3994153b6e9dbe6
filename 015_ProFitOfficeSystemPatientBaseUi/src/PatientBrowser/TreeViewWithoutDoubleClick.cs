/*
 * A TreeView that marks every preview double-click as handled, so normal double-click handlers
 * don't react.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    public class TreeViewWithoutDoubleClick : TreeView
    {
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
