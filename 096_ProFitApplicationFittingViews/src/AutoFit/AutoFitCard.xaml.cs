/*
 * A WPF user control whose content comes from four dependency properties. Body and Header take any
 * object, IconType picks a StatusGridIcon and defaults to None, and IconMargin is a Thickness. The
 * CLR properties only wrap GetValue and SetValue, so bindings, styles and the control's XAML all
 * read and write the same stored values.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AutoFit
{
    public partial class AutoFitCard : UserControl
    {
        public static readonly DependencyProperty BodyProperty = DependencyProperty.Register(nameof(Body),
            typeof(object), typeof(AutoFitCard));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header),
            typeof(object), typeof(AutoFitCard));

        /// <summary>
        /// The None default means IconType's unboxing cast always finds a StatusGridIcon, even when
        /// nothing has been set.
        /// </summary>
        public static readonly DependencyProperty IconTypeProperty = DependencyProperty.Register(nameof(IconType),
            typeof(StatusGridIcon), typeof(AutoFitCard), new FrameworkPropertyMetadata(StatusGridIcon.None));

        /// <summary>
        /// No metadata is given, so an unset IconMargin reads as a zero Thickness.
        /// </summary>
        public static readonly DependencyProperty IconMarginProperty = DependencyProperty.Register(nameof(IconMargin),
            typeof(Thickness), typeof(AutoFitCard));

        public AutoFitCard()
        {
            InitializeComponent();
        }

        public object Body
        {
            get { return GetValue(BodyProperty); }
            set { SetValue(BodyProperty, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public StatusGridIcon IconType
        {
            get { return (StatusGridIcon)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        public Thickness IconMargin
        {
            get { return (Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }
    }
}
