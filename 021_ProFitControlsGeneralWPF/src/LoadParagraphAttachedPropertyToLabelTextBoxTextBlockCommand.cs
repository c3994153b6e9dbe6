/*
 * Registers the ConvertToParagraphOnLoad attached property. Its change callback adds or removes a
 * Loaded handler, and that handler does the wrapping once the element has loaded. Setting the
 * property back to false only removes the handler, so wrapping already applied stays. Elements
 * that are not FrameworkElements are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// ConvertToParagraphOnLoad: once the element has loaded, a text block, text box or label shows its text as a
    /// wrapping paragraph (a label's plain text is put in a wrapping text block).
    /// </summary>
    public static class LoadParagraphAttachedPropertyToLabelTextBoxTextBlockCommand
    {
        public static readonly DependencyProperty ConvertToParagraphOnLoadProperty =
            DependencyProperty.RegisterAttached("ConvertToParagraphOnLoad", typeof(bool), typeof(LoadParagraphAttachedPropertyToLabelTextBoxTextBlockCommand),
                new PropertyMetadata(false, OnConvertToParagraphOnLoadChanged));

        public static bool GetConvertToParagraphOnLoad(DependencyObject element) => (bool)element.GetValue(ConvertToParagraphOnLoadProperty);

        public static void SetConvertToParagraphOnLoad(DependencyObject element, bool value) => element.SetValue(ConvertToParagraphOnLoadProperty, value);

        private static void OnConvertToParagraphOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Removing before adding keeps at most one handler attached however often the
                // property flips, and leaves none when it becomes false.
                element.Loaded -= Element_Loaded;
                if ((bool)e.NewValue)
                {
                    element.Loaded += Element_Loaded;
                }
            }
        }

        /// <summary>
        /// Loaded can fire again when an element re-enters the tree. A label wrapped earlier then
        /// holds a TextBlock rather than a string, so it is left alone. Labels with non-string
        /// content and all other element types are not touched.
        /// </summary>
        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            switch (sender)
            {
                case TextBlock textBlock:
                    textBlock.TextWrapping = TextWrapping.Wrap;
                    break;
                case TextBox textBox:
                    textBox.TextWrapping = TextWrapping.Wrap;
                    break;
                case Label label when label.Content is string text:
                    label.Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
                    break;
            }
        }
    }
}
