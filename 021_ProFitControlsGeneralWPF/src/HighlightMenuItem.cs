/*
 * A MenuItem that generates its own type for child containers, numbering each level's Depth, and
 * swallows right-button presses. It also has an attached IsHighlightedItem property. When that
 * property changes on a HighlightMenuItem whose DataContext is an IOptionAdjustmentChoice, the
 * item's IsHighlighted state is copied into the choice's IsSelectionPreviewed.
 */
using ProFit.Resources.GlobalResources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(HighlightMenuItem))]
    public class HighlightMenuItem : MenuItem
    {
        public static readonly DependencyProperty IsHighlightedItemProperty =
            DependencyProperty.RegisterAttached("IsHighlightedItem", typeof(bool), typeof(HighlightMenuItem), new FrameworkPropertyMetadata(false, OnIsHighlightedItemPropertyChanged));

        public static bool GetIsHighlightedItem(DependencyObject obj) 
        {
            return (bool)obj.GetValue(IsHighlightedItemProperty);
        }

        public static void SetIsHighlightedItem(DependencyObject obj, bool value) 
        {
            obj.SetValue(IsHighlightedItemProperty, value);
        }

        private static void OnIsHighlightedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new attached value is not used; the change only triggers copying the item's
            // current IsHighlighted. Other element types and other DataContexts are ignored.
            if (d is HighlightMenuItem && (d as HighlightMenuItem).DataContext is IOptionAdjustmentChoice) 
            {
                (((HighlightMenuItem)d).DataContext as IOptionAdjustmentChoice).IsSelectionPreviewed = ((HighlightMenuItem)d).IsHighlighted;
            }
        }


        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is HighlightMenuItem || item is Separator;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each generated child is one level deeper than its parent. For example, a top-level
            // item at 0 gets submenu items at 1, and their children get 2.
            return new HighlightMenuItem
            {
                Depth = this.Depth + 1
            };
        }

        public static readonly DependencyProperty DepthProperty = DependencyProperty.Register("Depth", typeof(int), typeof(HighlightMenuItem), new FrameworkPropertyMetadata(0));

        public int Depth 
        {
            get { return (int)GetValue(DepthProperty); }
            set { SetValue(DepthProperty, value); }
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Marking the press handled in the preview phase means handlers that skip handled
            // events, including the bubbling MouseRightButtonDown ones, never act on it.
            e.Handled = true;
            base.OnPreviewMouseRightButtonDown(e);
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // Same treatment for the release, so neither half of a right click reaches ordinary
            // handlers.
            e.Handled = true;
            base.OnPreviewMouseRightButtonUp(e);
        }
    }
}
