/*
 * Code-behind for a WPF user control that exposes an int Level dependency property, which defaults
 * to 5.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Interaction logic for TierControl.xaml
    /// </summary>
    public partial class TierControl : UserControl
    {
        /// <summary>
        /// Registering Level as a dependency property lets XAML bind or style it; the Level
        /// property only forwards to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(
            nameof(Level), typeof(int), typeof(TierControl),
            new FrameworkPropertyMetadata(defaultValue: 5));        
        
        public TierControl()
        {
            InitializeComponent();
        }

        public int Level
        {
            get => (int)GetValue(LevelProperty);
            set => SetValue(LevelProperty, value);
        }
    }
}
