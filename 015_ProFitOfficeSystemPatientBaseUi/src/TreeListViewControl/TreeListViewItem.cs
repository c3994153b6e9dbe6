using System.Windows;
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.TreeListViewControl
{
    /// <summary>
    /// Item container of a TreeListView; its own children get TreeListViewItem containers too, so
    /// every level of the tree takes the TreeListViewItem style.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
