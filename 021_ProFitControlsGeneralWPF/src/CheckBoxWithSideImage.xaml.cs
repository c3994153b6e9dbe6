/*
 * Check box with an image for an ear side. The code-behind only loads the XAML and exposes
 * dependency-property wrappers for it to bind to. None of the wrappers add change callbacks or
 * validation, so all behaviour and layout live in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Interaction logic for CheckBoxWithSideImage.xaml
    /// </summary>
    public partial class CheckBoxWithSideImage : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// With BindsTwoWayByDefault, a binding that does not set Mode still writes user toggles
        /// back to the source; the value starts as false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(CheckBoxWithSideImage), 
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Selects which ear-side image is shown next to the check box; it defaults to
        /// FittingSide.Undefined.
        /// </summary>
        public static readonly DependencyProperty ShowImageSideProperty =
            DependencyProperty.Register(nameof(ShowImageSide), typeof(FittingSide), typeof(CheckBoxWithSideImage),
                new FrameworkPropertyMetadata(FittingSide.Undefined));

        /// <summary>
        /// Defaults to an empty string rather than null, so text bound to it never receives null.
        /// </summary>
        public static readonly DependencyProperty AdjustmentNameProperty =
            DependencyProperty.Register(nameof(AdjustmentName), typeof(string), typeof(CheckBoxWithSideImage),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Null by default, which means no replacement template is set.
        /// </summary>
        public static readonly DependencyProperty TextReplacementDataTemplateProperty =
            DependencyProperty.Register(nameof(TextReplacementDataTemplate), typeof(DataTemplate), typeof(CheckBoxWithSideImage), 
                new FrameworkPropertyMetadata(null));

        #endregion

        #region Constructor

        public CheckBoxWithSideImage()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The casts in these wrappers match the types each property was registered with, so
        /// reading the default value cannot fail.
        /// </summary>
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public FittingSide ShowImageSide
        {
            get => (FittingSide)GetValue(ShowImageSideProperty);
            set => SetValue(ShowImageSideProperty, value);
        }

        public string AdjustmentName
        {
            get => (string)GetValue(AdjustmentNameProperty);
            set => SetValue(AdjustmentNameProperty, value);
        }

        public DataTemplate TextReplacementDataTemplate
        {
            get => (DataTemplate)GetValue(TextReplacementDataTemplateProperty);
            set => SetValue(TextReplacementDataTemplateProperty, value);
        }
        #endregion
    }
}
