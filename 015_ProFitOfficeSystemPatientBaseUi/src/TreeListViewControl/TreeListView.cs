/*
 * Tree view whose generated item containers are TreeListViewItem instances. It copies the current
 * selection into the TreeListViewSelectedItem dependency property, which can be bound two-way,
 * unlike the read-only TreeView.SelectedItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.TreeListViewControl
{
    public class TreeListView : TreeView
    {
        //Constructor
        public TreeListView()
        {
            SelectedItemChanged += OnSelectedItemChanged;            
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        /// <summary>
        /// Items that are already TreeListViewItem instances are used as their own containers
        /// instead of being wrapped.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }

        public static readonly DependencyProperty TreeListViewSelectedItemProperty =
            DependencyProperty.Register("TreeListViewSelectedItem", typeof(object), typeof(TreeListView));

        public object TreeListViewSelectedItem
        {
            get { return GetValue(TreeListViewSelectedItemProperty); }
            set { SetValue(TreeListViewSelectedItemProperty, value); }
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null selection is not copied, so the property keeps the last non-null item after
            // the selection clears.
            if (SelectedItem != null)
            {
                SetValue(TreeListViewSelectedItemProperty, SelectedItem);
            }
        }
    }
}
