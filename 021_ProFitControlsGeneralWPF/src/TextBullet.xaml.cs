/*
 * Code-behind for a user control that shows a bullet text. It exposes the text, its wrapping, its
 * trimming and a UID as dependency properties, so markup and bindings can set them.
 * InitializeComponent builds the layout from the compiled XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Interaction logic for TextBullet.xaml
    /// </summary>
    public partial class TextBullet : UserControl
    {
        /// <summary>
        /// nameof keeps the registered name equal to the CLR property name, which bindings and XAML
        /// use to find the property. No metadata is given, so the default is null.
        /// </summary>
        public static readonly DependencyProperty BulletTextProperty = DependencyProperty.Register(nameof(BulletText), typeof(string), typeof(TextBullet));
        /// <summary>
        /// Defaults to Wrap, so long bullet text breaks across lines unless the caller changes it.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(nameof(TextWrapping),
                                                                                                     typeof(TextWrapping),
                                                                                                     typeof(TextBullet),
                                                                                                     new PropertyMetadata(TextWrapping.Wrap));
        /// <summary>
        /// Defaults to None, so text is cut off without an ellipsis unless trimming is set.
        /// </summary>
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register(nameof(TextTrimming),
                                                                                                     typeof(TextTrimming),
                                                                                                     typeof(TextBullet),
                                                                                                     new PropertyMetadata(TextTrimming.None));
        /// <summary>
        /// Defaults to null like BulletText.
        /// </summary>
        public static readonly DependencyProperty TextBlockUidProperty = DependencyProperty.Register(nameof(TextBlockUid), typeof(string), typeof(TextBullet));

        public TextBullet()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Bindings and XAML set the value through SetValue directly, skipping these wrappers, so
        /// logic must not be added to the setters.
        /// </summary>
        public string BulletText
        {
            get { return (string)GetValue(BulletTextProperty); }
            set { SetValue(BulletTextProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public string TextBlockUid
        {
            get { return (string)GetValue(TextBlockUidProperty); }
            set { SetValue(TextBlockUidProperty, value); }
        }
    }
}
