/*
 * Check box group whose labels toggle a boolean adjustment. Each label carries its
 * IBooleanAdjustmentViewModel through the attached AssociatedAdjustment property. A mouse-down on
 * an enabled label flips that adjustment's IsSelected, so clicking the label acts like clicking
 * the box.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    public partial class CheckBoxGroupControl : UserControl
    {
        /// <summary>
        /// No default value and no inheritance option, so the value must be set on the clicked
        /// element itself.
        /// </summary>
        public static readonly DependencyProperty AssociatedAdjustmentProperty = DependencyProperty.RegisterAttached(
                "AssociatedAdjustment",
                typeof(IBooleanAdjustmentViewModel),
                typeof(CheckBoxGroupControl),
                new UIPropertyMetadata());

        public CheckBoxGroupControl()
        {
            InitializeComponent();
        }

        public static IBooleanAdjustmentViewModel GetAssociatedAdjustment(DependencyObject obj) => (IBooleanAdjustmentViewModel)obj.GetValue(AssociatedAdjustmentProperty);
        public static void SetAssociatedAdjustment(DependencyObject obj, IBooleanAdjustmentViewModel value) => obj.SetValue(AssociatedAdjustmentProperty, value);
        
        #region Private Methods
        
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "sender is only being cast once so a throw...catch....rethrow will not result in a cleaner overall solution.")]
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The cast throws if the handler is attached to something that is not a
            // FrameworkElement.
            var frameworkElementSender = (FrameworkElement)sender;
            if (frameworkElementSender.IsEnabled)
            {
                // A label without an associated adjustment yields null here, and the next line
                // then dereferences it.
                var dataContext = GetAssociatedAdjustment(frameworkElementSender);
                dataContext.IsSelected = !dataContext.IsSelected;
            }
        }
        #endregion
    }
}
