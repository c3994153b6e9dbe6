/*
 * Code-behind for a WPF user control; it adds only a bindable CurrentSide dependency property and
 * otherwise relies on its XAML.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for TextToSpeechIndividualIndicatorView.xaml
    /// </summary>
    public partial class TextToSpeechIndividualIndicatorView : UserControl
    {
        #region CurrentSide

        /// <summary>
        /// Registered without property metadata, so no default value or change callback is set
        /// here.
        /// </summary>
        public static readonly DependencyProperty CurrentSideProperty = DependencyProperty.Register(nameof(CurrentSide), typeof(FittingSide), typeof(TextToSpeechIndividualIndicatorView));
        public FittingSide CurrentSide { get => (FittingSide)GetValue(CurrentSideProperty); set => SetValue(CurrentSideProperty, value); }

        #endregion CurrentSide
        
        public TextToSpeechIndividualIndicatorView()
        {
            // Loads the XAML-defined content, which must happen before any named element of the
            // view is used.
            InitializeComponent();
        }
    }
}
